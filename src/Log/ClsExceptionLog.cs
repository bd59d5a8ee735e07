/*
 * Writes exception entries through ClsLog to ExceptionLog.txt unless another file name is given.
 * EftAppend(string) adds two line breaks after each message. EftAppend(Exception) passes the
 * exception text with its own two breaks through that override, so such entries end with four.
 */
#region Using directives

using System;
using Node.DEAdapter.Manageable;
#endregion

namespace Node.DEAdapter.Log
{
	/// <summary>
	/// Exception log written to a text file.
	/// </summary>
	[Serializable()]
	public class ClsExceptionLog : ClsLog
	{
		public ClsExceptionLog():
			base("ExceptionLog.txt")
		{
		}
		public ClsExceptionLog(string fileName):
			base(fileName)
		{
		}
		#region ExceptionLog override methods
		public override bool EftAppend(string message)
		{
			return base.EftAppend(message + "\r\n\r\n");
		}
		public bool EftAppend(Exception e)
		{
			bool retVal = false;
			try
			{
				EftAppend(e.ToString() + "\r\n\r\n");
				retVal = true;
			}
			catch(Exception ee)
			{
				EftAppend(ee.ToString() + "\r\n\r\n");
			}
			return retVal;
		}
		public override bool EftAppend(IBaseDB db, string sql)
		{
			return base.EftAppend(db,sql);
		}
		public override System.Data.DataSet EftGetDataSet(IBaseDB db, string sql)
		{
			return base.EftGetDataSet(db,sql);
		}
		public override object EftGetObject(IBaseDB db, string sql)
		{
			return base.EftGetObject(db,sql);
		}
		#endregion
	}
}
