using System;
using System.Data;
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.DB;

namespace Node.DEAdapter.NodeBase.Data.Log
{
	/// <summary>
	/// Summary description for ClsNotification.
	/// </summary>
	public class ClsNotification : Node.DEAdapter.NodeBase.Manageable.ClsManageable
	{
		public ClsNotification()
		{ 
		}

		/// <summary>
		/// Stores a received notification document in the node's notification table.
		/// </summary>
		/// <param name="transid"></param>
		/// <param name="index"></param>
		/// <param name="nodeAddress"></param>
		/// <param name="dataflow"></param>
		/// <param name="docName"></param>
		/// <param name="docType"></param>
		/// <param name="docContent"></param>
		/// <returns></returns>
		public bool EftInsert(string transid, int index, string nodeAddress, string dataflow, 
			string docName, string docType, string docContent)
		{
			// Only the table's column layout is used from this fetch. NewRow below takes its
			// columns from what it returns.
			string		sql = "select * from tblNodeNotification where tblNodeNotification='-99999'";
			DataSet		xDataSet = new DataSet();

			try
			{
				IBaseDB xBaseDB = ClsDBAdapter.EftGetDB(Phrase.ClsPhrase.dbNode);
				xBaseDB.EftGetDataSet("tblNodeNotification", sql, xDataSet);
				if (xDataSet.Tables["tblNodeNotification"] == null) 
					throw(new Exception("Table [tblNodeNotification] does not exist"));

				DataRow nRow = xDataSet.Tables["tblNodeNotification"].NewRow();
				xDataSet.Tables["tblNodeNotification"].Rows.Add(nRow);

				nRow["vchTransID"] = transid;
				nRow["iSubID"] = index;
				nRow["vchNodeAddress"] = nodeAddress;
				nRow["vchDataFlow"] = dataflow;
				nRow["vchDocName"] = docName;
				nRow["vchDocType"] = docType;			
				nRow["vchDocContent"] = docContent;

                // The table is saved through the command stored under its name by the fetch above.
                // The row added above is the only one it holds when the fetch returned no rows.
                if (!xBaseDB.EftUpdateDataSet("tblNodeNotification", xDataSet))
					throw(new Exception("Database update did not complete successfully."));
				return (true);
			}
			catch (Exception e)
			{
				// The values are appended to the SQL text only so the log shows what was being
				// inserted. Nothing is re-run.
				sql += "(" + transid + ", " + index + ", " + nodeAddress + ", " 
					+ dataflow + ", " + docName + ", " +  docType + ", " + docContent + ")";
				EftLogException("Transaction ID:" + transid + "\r\nSQL:" + sql 
					+ "\r\nError Message:" + e.ToString());
			}
			// Failures are logged and reported as false, never thrown, so the caller must check
			// the result.
			return (false);
		}
	}
}
