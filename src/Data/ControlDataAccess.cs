using System;
using System.Collections;
using System.Data;
using Node.DEAdapter;
using Node.DEAdapter.DB;

namespace Node.DEAdapter.Data
{
	/// <summary>
	/// Usefull for suplly transformer and exchange schema information
	/// </summary>
	public class ControlDataAccess
	{	
		private IDBAdapter dbAdapter = null;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="db">IDBAdapter</param>
		protected internal ControlDataAccess(IDBAdapter db)
		{
			dbAdapter = db;
		}

		/// <summary>
		/// This method will get the first XSLT found in transformer table
		/// </summary>
		/// <param name="transformerName">string</param>
		/// <returns>System.Data.DataSet</returns>
		protected internal DataSet GetXSLT(string transformerName)
		{
			DataSet outDs = new DataSet();
			string fullQuery;

			// Single quotes are doubled so the name stays inside the SQL string literal; a null
			// name becomes empty and matches only an empty TRANSFORMER_NAME.
			fullQuery = "SELECT * FROM DE_FLOW_TRANSFORMER WHERE STATUS = 'A' AND TRANSFORMER_NAME = '" + EscapeLiteral(transformerName) + "'" ;
			
			try
			{
				dbAdapter.GetDataSet("DE_FLOW_TRANSFORMER", fullQuery, new ArrayList(), outDs);				

				// An empty result is returned as is, so callers must check the row count and not
				// assume a row exists.
				if(outDs.Tables[0].Rows.Count == 0) return outDs;
			}
			catch (Exception e)
			{
				throw(e);
			}
			
			return outDs;
		}

		/// <summary>
		/// This method will get xslt by transformer name and version
		/// </summary>
		/// <param name="transformerName"></param>
		/// <param name="version"></param>
		/// <returns>System.Data.DataSet</returns>
		protected internal DataSet GetXSLT(string transformerName, string version)
		{
			DataSet outDs = new DataSet();
			string fullQuery;
			
			// Both the name and the version are matched as text, so a version of "1.0" will not
			// match a stored "1".
			fullQuery = "SELECT * FROM DE_FLOW_TRANSFORMER WHERE STATUS = 'A' AND TRANSFORMER_NAME = '" + EscapeLiteral(transformerName) + "' AND VERSION='" + EscapeLiteral(version) + "'" ;
			 
			try
			{
				dbAdapter.GetDataSet("DE_FLOW_TRANSFORMER", fullQuery, new ArrayList(), outDs);				

				if(outDs.Tables[0].Rows.Count == 0) return outDs;
			}
			catch (Exception e)
			{
				throw(e);
			}
			
			return outDs;
		}

		private static string EscapeLiteral(string value)
		{
			return (value ?? string.Empty).Replace("'", "''");
		}
	}
}
