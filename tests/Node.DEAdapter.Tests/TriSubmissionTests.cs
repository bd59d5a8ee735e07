using System;
using System.Data;
using System.IO;
using System.Text;
using Node.Core.Biz.Interfaces.Submit;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.Document;
using Xunit;

namespace Node.DEAdapter.Tests
{
	/// <summary>
	/// The plug-in's job: the host runs ServiceManager through IProcess with a TRI submission.
	/// </summary>
	public class TriSubmissionTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new class instance for every test, so each test gets its own server, temp
		/// folder and freshly parsed node configuration, and Dispose stops that server.
		/// </summary>
		private StandIn db = new StandIn();

		public void Dispose()
		{
			db.Dispose();
		}

		/// <summary>
		/// The transaction id goes both as an argument and in ProcParam, and the flow name "TRI"
		/// selects the TRI load path.
		/// </summary>
		private string Submit(string name, string xml)
		{
			NodeDocument document = new NodeDocument();
			document.name = name;
			document.Stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
			ProcParam param = new ProcParam();
			param.TransactionID = "_trans-1";
			param.OpLogID = "1";
			IProcess process = new ServiceManager();
			return process.Execute("token", "_trans-1", "TRI", new NodeDocument[] { document }, param);
		}

		private static string Sample()
		{
			return File.ReadAllText(Path.Combine(StandIn.Base, "Data", "TRI4Submission.xml"));
		}

		private int Count(string table)
		{
			return Convert.ToInt32(db.Scalar("TRI", "select count(*) from " + table));
		}

		[Fact]
		public void SubmissionIsArchivedStampedAndLoaded()
		{
			// The first archived file takes FILE_ID 1, which matches SYS_SEQUENCE_NO ending at 1.
			Assert.Equal("_trans-1", Submit("TRI4Submission.xml", Sample()));

			DataTable cabin = db.Query("NODE", "select * from NODE_FILE_CABIN");
			Assert.Equal(1, cabin.Rows.Count);
			Assert.Equal(1, cabin.Rows[0]["FILE_ID"]);
			Assert.Equal("_trans-1", cabin.Rows[0]["TRANS_ID"]);
			Assert.Equal("TRI", cabin.Rows[0]["DATAFLOW_NAME"]);
			Assert.Contains("Compañía Plant Two", Encoding.UTF8.GetString((byte[])cabin.Rows[0]["FILE_CONTENT"]));
			Assert.Equal(1, db.Scalar("NODE", "select LAST_USED_NUMBER from SYS_SEQUENCE_NO"));

			DataTable reports = db.Query("TRI", "select * from SYS_REPORT order by REPORT_KEY");
			// The sample yields three reports: the first two belong to facility 1 and the third to
			// facility 2.
			Assert.Equal(new object[] { 1, 1, 2 }, new object[] { reports.Rows[0]["FACILITY_KEY"], reports.Rows[1]["FACILITY_KEY"], reports.Rows[2]["FACILITY_KEY"] });
			Assert.Equal(DBNull.Value, reports.Rows[1]["CERTIFICATION_DATE"]);
			Assert.Equal("Compañía Plant Two", db.Scalar("TRI", "select FACILITY_SITE_NAME from SYS_FACILITY where FACILITY_KEY = 2"));
			Assert.Equal(2, Count("SYS_TRI_SUBMISSION"));
			Assert.Equal(3, db.Scalar("TRI", "select REPORT_KEY from SYS_TRANSFER_LOCATION where TRANSFER_LOCATION_KEY = 4"));
			Assert.Equal(3, Count("SYS_WASTE_TREATMENT_DETAILS"));
			Assert.Equal(3, Count("SYS_SOURCE_REDUCTION_ACTIVITY"));
			DataTable sequences = db.Query("TRI", "select last_used from sy_sequence_no order by seq_no");
			// These are the five TRI key counters after one load, read in seq_no order.
			Assert.Equal(new object[] { 3, 4, 5, 4, 4 }, new object[] { sequences.Rows[0][0], sequences.Rows[1][0], sequences.Rows[2][0], sequences.Rows[3][0], sequences.Rows[4][0] });

			// Rows are ordered by log date, so the first entry is the start of processing and the
			// last is the final outcome.
			DataTable log = db.Query("NODE", "select vchStatus, vchMessage from tblNodeTransactionLog where vchTransID = '_trans-1' order by dtmLogDate");
			Assert.Equal("Processing", log.Rows[0]["vchStatus"]);
			Assert.Equal("Completed", log.Rows[log.Rows.Count - 1]["vchStatus"]);
		}

		[Fact]
		public void UnknownNamespaceIsArchivedButNotLoaded()
		{
			// Changing the schema version from 4 to 9 still archives the file, but nothing reaches
			// the TRI tables and counter 1 stays at 1.
			string xml = Sample().Replace("schema/TRI/4", "schema/TRI/9");
			Assert.Equal("Error occurred!", Submit("unknown.xml", xml));
			Assert.Equal("unknown.xml", db.Scalar("NODE", "select FILE_NAME from NODE_FILE_CABIN"));
			Assert.Equal(0, Count("SYS_FACILITY"));
			Assert.Equal(1, db.Scalar("TRI", "select last_used from sy_sequence_no where seq_no = 1"));
		}

		[Fact]
		public void FailingTransformRollsTheWholeLoadBack()
		{
			// Both the opening and the closing tag are renamed so the XSLT stays well-formed. Only
			// the output column is wrong, which makes the load fail partway.
			db.Scalar("TRI", "update DE_FLOW_TRANSFORMER set XSLT = replace(XSLT, '<CAS_NUMBER>', '<NO_SUCH_COLUMN>') where TRANSFORMER_NAME = 'TRI_REPORT_4_0'");
			db.Scalar("TRI", "update DE_FLOW_TRANSFORMER set XSLT = replace(XSLT, '</CAS_NUMBER>', '</NO_SUCH_COLUMN>') where TRANSFORMER_NAME = 'TRI_REPORT_4_0'");
			Assert.Equal("TRI Submission failed!", Submit("TRI4Submission.xml", Sample()));
			// No facility rows remain and counter 1 is unchanged, so the rows and keys written
			// before the failure were undone.
			Assert.Equal(0, Count("SYS_FACILITY"));
			Assert.Equal(1, db.Scalar("TRI", "select last_used from sy_sequence_no where seq_no = 1"));
			Assert.Equal("ERROR", db.Scalar("NODE", "select vchStatus from tblNodeTransactionLog order by dtmLogDate desc limit 1"));
		}

		[Fact]
		public void LoadGoesOnWithoutTheNodeDatabaseLog()
		{
			string settings = Path.Combine(db.Folder, "unreachable.config");
			File.WriteAllText(settings, StandIn.NodeSettings(1));
			Node.DEAdapter.NodeBase.Config.ClsConfig.EftGetInstance().EftInit(settings);
			Assert.Equal("_trans-1", Submit("TRI4Submission.xml", Sample()));
			Assert.Equal(2, Count("SYS_FACILITY"));
			Assert.Equal(0, Convert.ToInt32(db.Scalar("NODE", "select count(*) from tblNodeTransactionLog")));
		}

		[Fact]
		public void LongTextIsCutToTheColumnSize()
		{
			// The identifier grows from 15 to 20 characters, and the stored value is cut back to
			// the first 15.
			string xml = Sample().Replace("46307CMPNY100MA", "46307CMPNY100MAXXXXX");
			Assert.Equal("_trans-1", Submit("TRI4Submission.xml", xml));
			Assert.Equal("46307CMPNY100MA", db.Scalar("TRI", "select FACILITY_IDENTIFIER from SYS_FACILITY where FACILITY_KEY = 1"));
		}
	}
}
