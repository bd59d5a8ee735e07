/*
 * Each node log write is checked through db.Query or db.Scalar while the configured NODE database
 * is reachable. Unreachable then re-initialises the shared ClsConfig from settings built by
 * StandIn.NodeSettings(1), after which the same write reports false instead of throwing. ClsLog's
 * calls run the caller's SQL on the IBaseDB passed to them.
 */
using System;
using System.Data;
using System.IO;
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.Config;
using Node.DEAdapter.NodeBase.Data.Log;
using Node.DEAdapter.NodeBase.DB;
using Xunit;

namespace Node.DEAdapter.Tests
{
	/// <summary>
	/// The node's database logs: exceptions, notifications, transaction status and SQL run
	/// through ClsLog.
	/// </summary>
	public class NodeLogTests : IDisposable
	{
		private StandIn db = new StandIn();

		public void Dispose()
		{
			db.Dispose();
		}

		/// <summary>
		/// Writes the settings into the test's folder and re-initialises the ClsConfig singleton,
		/// so later node writes in this test use those settings.
		/// </summary>
		private void Unreachable()
		{
			string settings = Path.Combine(db.Folder, "unreachable.config");
			File.WriteAllText(settings, StandIn.NodeSettings(1));
			ClsConfig.EftGetInstance().EftInit(settings);
		}

		[Fact]
		public void ExceptionIsWrittenThroughItsProcedure()
		{
			Assert.True(new ClsLogException().EftWrite("_t1", "select 1", "short", "the whole message"));
			DataTable log = db.Query("NODE", "select * from tblNodeExceptionLog");
			Assert.Equal("_t1", log.Rows[0]["vchTransID"]);
			Assert.Equal("the whole message", log.Rows[0]["vchMesg"]);
			Unreachable();
			Assert.False(new ClsLogException().EftWrite("_t2", "q", "s", "m"));
		}

		[Fact]
		public void NotificationIsStored()
		{
			Assert.True(new ClsNotification().EftInsert("_t1", 2, "http://node", "TRI", "doc.xml", "XML", "<a/>"));
			DataTable rows = db.Query("NODE", "select * from tblNodeNotification");
			Assert.Equal(1, rows.Rows.Count);
			Assert.Equal(2, rows.Rows[0]["iSubID"]);
			Assert.Equal("<a/>", rows.Rows[0]["vchDocContent"]);
			Unreachable();
			Assert.False(new ClsNotification().EftInsert("_t2", 1, "http://node", "TRI", "doc.xml", "XML", "<b/>"));
		}

		[Fact]
		public void TransactionStatusIsLoggedOrReportedFalse()
		{
			Assert.True(new ClsLogTransaction().EftUpdate("_t1", null, "TRI", "Processing", "step"));
			Assert.Equal("step", db.Scalar("NODE", "select vchMessage from tblNodeTransactionLog where vchTransID = '_t1'"));
			Unreachable();
			Assert.False(new ClsLogTransaction().EftUpdate("_t1", null, "TRI", "Completed", "done"));
		}

		[Fact]
		public void LogRunsTheCallersSqlOnTheDatabaseGiven()
		{
			IBaseDB node = ClsDBAdapter.EftGetDB("Node");
			Node.DEAdapter.Log.ClsLog log = new Node.DEAdapter.NodeBase.Log.ClsExceptionLog();
			Assert.True(log.EftAppend(node, "insert into SYS_SEQUENCE_NO (TABLE_NAME, LAST_USED_NUMBER) values ('X', 3)"));
			// Blank SQL gives false, and an empty query gives null; the data set table is named
			// log and holds 2 rows, the initial row plus X.
			Assert.False(log.EftAppend(node, "  "));
			Assert.Equal(3, log.EftGetObject(node, "select LAST_USED_NUMBER from SYS_SEQUENCE_NO where TABLE_NAME = 'X'"));
			Assert.Equal(2, log.EftGetDataSet(node, "select * from SYS_SEQUENCE_NO").Tables["log"].Rows.Count);
			Assert.Null(log.EftGetDataSet(node, ""));
		}
	}
}
