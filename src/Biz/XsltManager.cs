using System;
using Node.DEAdapter.DB;

namespace Node.DEAdapter.Biz
{
	/// <summary>
	/// XsltManager 
	/// </summary>
	public class XsltManager
	{
		IDBAdapter		db			= null;
		
		/// <summary>
		/// the construct funtion
		/// </summary>
		/// <param name="db">A IDBAdapter instance</param>
		public XsltManager(IDBAdapter db)
		{
			this.db = db;
		}

		/// <summary>
		/// load a XSLT instance by the transformer name
		/// </summary>
		/// <param name="transformerName">XSLT name</param>
		/// <returns></returns>
		public XSLT LoadXSLT(String transformerName)
		{
			XSLT xslt = new XSLT(transformerName, db);
			// A null result means no stored row matches the name.
			if(xslt.isRowNull())
				return null;
			else
				return xslt;
		}

		/// <summary>
		/// load a XSLT instance by the transformer name and version
		/// </summary>
		/// <param name="transformerName">XSLT name</param>
		/// <param name="transformerVersion">XSLT version</param>
		/// <returns></returns>
		public XSLT LoadXSLT(String transformerName,String transformerVersion)
		{
			XSLT xslt = new XSLT(transformerName, db,transformerVersion);
			// A null result means no stored row matches both the name and the version.
			if(xslt.isRowNull()) return null;
			else return xslt;
		}
	}
}
