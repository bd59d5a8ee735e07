using System;
using System.Data;
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.DB;

namespace Node.DEAdapter.NodeBase.Data.Log
{
	/// <summary>
	/// ClsLogTransaction records the status of a transaction in the node's transaction log.
	/// </summary>
	public class ClsLogTransaction : Node.DEAdapter.NodeBase.Manageable.ClsManageable
	{
		public ClsLogTransaction()
		{
		}

		/// <summary>
		/// Adds a status row for the transaction of a dataflow to tblNodeTransactionLog.
		/// </summary>
		/// <param name="transid">transaction id</param>
		/// <param name="userName">the user the transaction runs for; null when unknown</param>
		/// <param name="dataflow">dataflow name</param>
		/// <param name="status">status, such as Processing, Completed or ERROR</param>
		/// <param name="message">status detail</param>
		/// <returns>false when the row could not be written; the failure is logged</returns>
		public bool EftUpdate(string transid, string userName, string dataflow, string status, string message)
		{
			// Only the table's column layout is used from this fetch.
			string		sql = "select * from tblNodeTransactionLog where vchLogID='-99999'";
			DataSet		xDataSet = new DataSet();

			try
			{
				IBaseDB xBaseDB = ClsDBAdapter.EftGetDB(Phrase.ClsPhrase.dbNode);
				if (xBaseDB == null)
					throw(new Exception("The Node database is not configured."));
				if (!xBaseDB.EftGetDataSet("tblNodeTransactionLog", sql, xDataSet))
					throw(new Exception("Table [tblNodeTransactionLog] could not be read."));

				DataRow nRow = xDataSet.Tables["tblNodeTransactionLog"].NewRow();
				nRow["vchLogID"] = Guid.NewGuid().ToString();
				nRow["vchTransID"] = transid;
				nRow["vchUserName"] = userName;
				nRow["vchDataFlow"] = dataflow;
				nRow["vchStatus"] = status;
				nRow["vchMessage"] = message;
				nRow["dtmLogDate"] = DateTime.Now;
				xDataSet.Tables["tblNodeTransactionLog"].Rows.Add(nRow);

				if (!xBaseDB.EftUpdateDataSet("tblNodeTransactionLog", xDataSet))
					throw(new Exception("Database update did not complete successfully."));
				return (true);
			}
			catch (Exception e)
			{
				EftLogException("Transaction ID:" + transid + "\r\nStatus:" + status + " " + message
					+ "\r\nError Message:" + e.ToString());
			}
			return (false);
		}
	}
}
