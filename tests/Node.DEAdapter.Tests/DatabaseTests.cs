/*
 * Runs xUnit tests of the node's SQL data access, with each test getting a fresh StandIn because
 * xUnit builds a new DatabaseTests for every test and disposes it afterwards. Tests drive
 * SQLDBAdapter and the IBaseDB objects from ClsDBAdapter through statements, data sets, stored
 * procedures and catalog queries. They then read results back with StandIn's own Scalar and Query
 * calls, so what the adapter wrote is checked by a separate path. The transaction checks depend on
 * KeepConnectionAfterExecute holding one connection across calls, and DataBaseAccess and
 * XsltManager are checked for what they read from the TRI tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Node.DEAdapter.Biz;
using Node.DEAdapter.Data;
using Node.DEAdapter.DB;
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.DB;
using Xunit;

namespace Node.DEAdapter.Tests
{
	/// <summary>
	/// Database access through IDBAdapter, IBaseDB and the factories, against the stand-in.
	/// </summary>
	public class DatabaseTests : IDisposable
	{
		private StandIn db = new StandIn();

		public void Dispose()
		{
			db.Dispose();
		}

		/// <summary>
		/// Pairs alternate arguments as name and value, so Parameters("key", 7, "name", "x") gives
		/// two Parameter entries; an odd count throws IndexOutOfRangeException on the last name.
		/// </summary>
		private static ArrayList Parameters(params object[] nameValues)
		{
			ArrayList list = new ArrayList();
			for (int i = 0; i < nameValues.Length; i += 2)
				list.Add(new Parameter((string)nameValues[i], nameValues[i + 1]));
			return list;
		}

		[Fact]
		public void SqlAdapterRunsCommandsDataSetsProceduresAndCatalog()
		{
			IDBAdapter adapter = new SQLDBAdapter(db.ConnectionString("TRI"));
			// The names mix plain "key" and "name" with "@state", and the insert still succeeds,
			// so the adapter accepts both forms; the apostrophe in the value goes through as a
			// parameter value with no quoting.
			Assert.True(adapter.ExecuteNonQuery("insert into SYS_FACILITY (FACILITY_KEY, FACILITY_SITE_NAME, STATE_CODE) values (@key, @name, @state)",
				Parameters("key", 7, "name", "O'Hare Works", "@state", "IL")));
			Assert.Equal("O'Hare Works", adapter.ExecuteScalar("select FACILITY_SITE_NAME from SYS_FACILITY where FACILITY_KEY = @key", Parameters("key", 7)));

			DataSet ds = new DataSet();
			// The table in ds is named SYS_FACILITY here, and UpdateDataSet below is called with
			// that same name.
			Assert.True(adapter.GetDataSet("SYS_FACILITY", "select * from SYS_FACILITY where STATE_CODE = @state", Parameters("state", "IL"), ds));
			ds.Tables["SYS_FACILITY"].Rows[0]["CITY_NAME"] = "Chicago";
			DataRow row = ds.Tables["SYS_FACILITY"].NewRow();
			row["FACILITY_KEY"] = 8;
			row["FACILITY_SITE_NAME"] = "Second";
			ds.Tables["SYS_FACILITY"].Rows.Add(row);
			// One modified row (key 7, city set) and one added row (key 8) are written back
			// together; the ordered re-read then shows two rows, with key 7 first and holding
			// Chicago.
			Assert.True(adapter.UpdateDataSet("SYS_FACILITY", ds));
			DataTable table = new DataTable();
			Assert.True(adapter.GetDataTable("select * from SYS_FACILITY order by FACILITY_KEY", new ArrayList(), table));
			Assert.Equal(2, table.Rows.Count);
			Assert.Equal("Chicago", table.Rows[0]["CITY_NAME"]);

			// Scalar runs this DDL directly on TRI, outside the adapter, so the procedure and view
			// exist for the calls and catalog checks below.
			db.Scalar("TRI", "CREATE PROCEDURE spFacilityByState @State char(2) AS SELECT * FROM SYS_FACILITY WHERE STATE_CODE = @State");
			db.Scalar("TRI", "CREATE VIEW vFacility AS SELECT FACILITY_KEY FROM SYS_FACILITY");
			ArrayList procedureParameters = new ArrayList();
			procedureParameters.Add(new System.Data.SqlClient.SqlParameter("@State", SqlDbType.Char, 2));
			// Parameter definitions and values come in two lists paired by position: the @State
			// definition takes "IL", and the result holds facility 7.
			DataSet result = adapter.CallProcedureDataSet("spFacilityByState", procedureParameters, new ArrayList(new object[] { "IL" }));
			Assert.Equal(7, result.Tables[0].Rows[0]["FACILITY_KEY"]);

			db.Scalar("TRI", CountAbove);
			SQLDBAdapter sql = (SQLDBAdapter)adapter;
			// This collection is used without calling Open and the call still runs. Keys 7 and 8
			// are stored but only 7 is in IL, so counting keys above 0 gives 1.
			// CallProcedureNonQuery returns the collection, which is where the output @N is read
			// from.
			SqlParameterCollection unopened = sql.CreateParameterCollection();
			AddCountAbove(unopened, 0);
			Assert.Equal(1, sql.CallProcedureNonQuery("spCountAbove", unopened)["@N"].Value);
			// With the connection kept and opened once, both loop passes run on it, each with a
			// newly built collection.
			sql.KeepConnectionAfterExecute(true);
			sql.Open();
			for (int above = 6; above <= 7; above++)
			{
				SqlParameterCollection collection = sql.CreateParameterCollection();
				AddCountAbove(collection, above);
				// Only key 7 is in IL, so above = 6 gives 1 and above = 7 gives 0, which is 7 -
				// above.
				Assert.Equal(7 - above, sql.CallProcedureNonQuery("spCountAbove", collection)["@N"].Value);
			}
			sql.KeepConnectionAfterExecute(false);

			// GetTableList leaves the view out while GetViewList returns exactly vFacility. The
			// procedure list uses a NAME column and the field list a ColumnName column.
			// GetOneRowTable returns one row although the table holds two.
			Assert.Contains("SYS_FACILITY", Names(adapter.GetTableList(), "TABLE_NAME"));
			Assert.DoesNotContain("vFacility", Names(adapter.GetTableList(), "TABLE_NAME"));
			Assert.Equal(new string[] { "vFacility" }, Names(adapter.GetViewList(), "TABLE_NAME"));
			Assert.Contains("spFacilityByState", Names(adapter.GetStoredProcedureList(), "NAME"));
			Assert.Contains("STATE_CODE", Names(adapter.GetFieldsByTable("SYS_FACILITY"), "ColumnName"));
			Assert.Equal(1, ((SQLDBAdapter)adapter).GetOneRowTable("SYS_FACILITY").Rows.Count);
			adapter.Close();
		}

		private const string CountAbove = "CREATE PROCEDURE spCountAbove @State char(2), @Above int, @N int OUTPUT AS\n"
			+ "SELECT @N = count(*) FROM SYS_FACILITY WHERE STATE_CODE = @State AND FACILITY_KEY > @Above\nRETURN 0";

		private static void AddCountAbove(SqlParameterCollection collection, int above)
		{
			collection.AddWithValue("@State", "IL");
			collection.AddWithValue("@Above", above);
			collection.Add("@N", SqlDbType.Int).Direction = ParameterDirection.Output;
		}

		/// <summary>
		/// Collects one column of every row as strings, so catalog tables can be checked with
		/// Contains and Equal.
		/// </summary>
		private static List<string> Names(DataTable table, string column)
		{
			List<string> names = new List<string>();
			foreach (DataRow row in table.Rows)
				names.Add(row[column].ToString());
			return names;
		}

		/// <summary>
		/// One kept connection carries BeginTransaction, the statements and the rollback or commit;
		/// the first half rolls back and the second commits through a data set update.
		/// </summary>
		[Fact]
		public void KeptConnectionCommitsOrRollsBackItsTransaction()
		{
			IDBAdapter adapter = new SQLDBAdapter(db.ConnectionString("TRI"));
			adapter.KeepConnectionAfterExecute(true);
			adapter.BeginTransaction();
			adapter.ExecuteNonQuery("insert into SYS_FACILITY (FACILITY_KEY) values (@key)", Parameters("key", 1));
			// The count of 1 is read inside the open transaction on the same connection, so it
			// sees the uncommitted insert.
			Assert.Equal(1, Convert.ToInt32(adapter.ExecuteScalar("select count(*) from SYS_FACILITY", new ArrayList())));
			adapter.RollBackTransaction();
			adapter.EndTransaction();
			// After the rollback and EndTransaction, a query through db on its own connection
			// finds no rows, so key 1 never landed.
			Assert.Equal(0, Convert.ToInt32(db.Scalar("TRI", "select count(*) from SYS_FACILITY")));

			adapter.BeginTransaction();
			// A catalog query and a data set update also run inside the second transaction on the
			// kept connection.
			Assert.Contains("SYS_FACILITY", Names(adapter.GetTableList(), "TABLE_NAME"));
			DataSet ds = new DataSet();
			adapter.GetDataSet("SYS_FACILITY", "select * from SYS_FACILITY", new ArrayList(), ds);
			DataRow row = ds.Tables[0].NewRow();
			row["FACILITY_KEY"] = 2;
			ds.Tables[0].Rows.Add(row);
			adapter.UpdateDataSet("SYS_FACILITY", ds);
			adapter.CommitTransaction();
			adapter.EndTransaction();
			adapter.KeepConnectionAfterExecute(false);
			adapter.Close();
			// Key 2 is the only row left after key 1 was rolled back, so the single-value select
			// returns 2.
			Assert.Equal(2, db.Scalar("TRI", "select FACILITY_KEY from SYS_FACILITY"));
		}

		/// <summary>
		/// A data set filled under one table name can be written back only under that name.
		/// </summary>
		[Fact]
		public void UpdateNeedsTheCommandRememberedForTheTable()
		{
			IDBAdapter adapter = new SQLDBAdapter(db.ConnectionString("TRI"));
			DataSet ds = new DataSet();
			adapter.GetDataSet("facilities", "select * from SYS_FACILITY", new ArrayList(), ds);
			DataRow row = ds.Tables["facilities"].NewRow();
			row["FACILITY_KEY"] = 3;
			ds.Tables["facilities"].Rows.Add(row);
			// Nothing was filled under SYS_FACILITY, so updating by the database table's name
			// throws, while the name used at fill time, "facilities", succeeds.
			Assert.ThrowsAny<Exception>(() => adapter.UpdateDataSet("SYS_FACILITY", ds));
			Assert.True(adapter.UpdateDataSet("facilities", ds));
			Assert.Equal(3, db.Scalar("TRI", "select FACILITY_KEY from SYS_FACILITY"));
		}

		[Fact]
		public void FactoryHandsOutTheDatabaseOfEachTypeAndPurpose()
		{
			// The no-argument call and type code 7 both give ClsSqlDB, 6 gives ClsOracleDB and 8
			// gives ClsOleDB; code 9 and an unknown purpose name give null.
			Assert.IsType<ClsSqlDB>(ClsDBAdapter.EftGetDB());
			Assert.IsType<ClsSqlDB>(ClsDBAdapter.EftGetDB((byte)7));
			Assert.IsType<ClsOracleDB>(ClsDBAdapter.EftGetDB((byte)6, "Data Source=none"));
			Assert.IsType<ClsOleDB>(ClsDBAdapter.EftGetDB((byte)8, "Provider=none"));
			Assert.Null(ClsDBAdapter.EftGetDB((byte)9, "x"));
			Assert.Null(ClsDBAdapter.EftGetDB("NoSuchPurpose"));

			// The dbNode purpose reaches the NODE database, which the direct read through db
			// confirms after the data set update sets 6.
			IBaseDB node = ClsDBAdapter.EftGetDB(Node.DEAdapter.NodeBase.Phrase.ClsPhrase.dbNode);
			Assert.True(node.EftExecuteNonQuery("insert into SYS_SEQUENCE_NO (TABLE_NAME, LAST_USED_NUMBER) values ('T', 5)"));
			Assert.Equal(5, node.EftGetExecuteScaler("select LAST_USED_NUMBER from SYS_SEQUENCE_NO where TABLE_NAME = 'T'"));
			DataSet ds = new DataSet();
			Assert.True(node.EftGetDataSet("seq", "select * from SYS_SEQUENCE_NO where TABLE_NAME = 'T'", ds));
			ds.Tables["seq"].Rows[0]["LAST_USED_NUMBER"] = 6;
			Assert.True(node.EftUpdateDataSet("seq", ds));
			Assert.Equal(6, db.Scalar("NODE", "select LAST_USED_NUMBER from SYS_SEQUENCE_NO where TABLE_NAME = 'T'"));

			db.Scalar("TRI", "insert into SYS_FACILITY (FACILITY_KEY, STATE_CODE) values (7, 'IL')");
			db.Scalar("TRI", CountAbove);
			// This repeats the counting procedure of the adapter test through ClsSqlDB's Eft
			// methods, built from an explicit connection string; key 7 is the only TRI row, so the
			// counts are 1 and then 0.
			ClsSqlDB sqlDB = (ClsSqlDB)ClsDBAdapter.EftGetDB((byte)7, db.ConnectionString("TRI"));
			sqlDB.EftKeepConnectionAfterExecute(true);
			sqlDB.EftOpen();
			for (int above = 6; above <= 7; above++)
			{
				SqlParameterCollection collection = sqlDB.EftCreateParameterCollection();
				AddCountAbove(collection, above);
				Assert.Equal(7 - above, sqlDB.EftCallProcedureNonQuery("spCountAbove", collection)["@N"].Value);
			}
			sqlDB.EftKeepConnectionAfterExecute(false);
			sqlDB.Close();

			// Deleting every sequence row inside a rolled-back transaction leaves two rows: the
			// one NODE starts with and the 'T' row inserted above.
			IBaseDB kept = ClsDBAdapter.EftGetDB((byte)7, db.ConnectionString("NODE"));
			kept.EftKeepConnectionAfterExecute(true);
			kept.EftBeginTransaction();
			kept.EftExecuteNonQuery("delete from SYS_SEQUENCE_NO");
			kept.EftRollBack();
			kept.EftEndTransaction();
			kept.Close();
			Assert.Equal(2, Convert.ToInt32(db.Scalar("NODE", "select count(*) from SYS_SEQUENCE_NO")));

			// With the default settings: a reader after a reader that closed the connection, and a
			// transaction that holds its connection through a statement, a data set's update, a
			// procedure's reader and a procedure.
			ClsSqlDB plain = (ClsSqlDB)ClsDBAdapter.EftGetDB((byte)7, db.ConnectionString("NODE"));
			// The second reader runs after the first was closed and still returns a row.
			plain.EftGetExecuteReader("select * from SYS_SEQUENCE_NO").Close();
			SqlDataReader reader = plain.EftGetExecuteReader("select count(*) from SYS_SEQUENCE_NO");
			Assert.True(reader.Read());
			reader.Close();
			db.Scalar("NODE", "CREATE PROCEDURE spSequences AS SELECT * FROM SYS_SEQUENCE_NO");
			// The 'U' row is inserted at 1 and raised to 2 through the data set, and none of it is
			// committed until EftCommit.
			Assert.True(plain.EftBeginTransaction());
			Assert.True(plain.EftExecuteNonQuery("insert into SYS_SEQUENCE_NO (TABLE_NAME, LAST_USED_NUMBER) values ('U', 1)"));
			DataSet pending = new DataSet();
			Assert.True(plain.EftGetDataSet("seqU", "select * from SYS_SEQUENCE_NO where TABLE_NAME = 'U'", pending));
			pending.Tables["seqU"].Rows[0]["LAST_USED_NUMBER"] = 2;
			Assert.True(plain.EftUpdateDataSet("seqU", pending));
			plain.EftCallProcedureGetExecuteReader("spSequences", plain.EftCreateParameterCollection()).Close();
			plain.EftKeepConnectionAfterExecute(true);
			// Three rows are visible: the initial row, 'T' and the still uncommitted 'U'.
			Assert.Equal(3, plain.EftCallProcedureDataSet("spSequences", new ArrayList(), new ArrayList(), true).Tables[0].Rows.Count);
			Assert.True(plain.EftCommit());
			plain.Close();
			// After the commit and close, the 'U' row holds the 2 from the data set update.
			Assert.Equal(2, Convert.ToInt32(db.Scalar("NODE", "select LAST_USED_NUMBER from SYS_SEQUENCE_NO where TABLE_NAME = 'U'")));
		}

		/// <summary>
		/// DataBaseAccess over a TRI adapter reads a control table by name, a schema limited to
		/// four given columns, column sizes and the last record.
		/// </summary>
		[Fact]
		public void DataBaseAccessReadsControlTablesSchemasAndTheLastRecord()
		{
			DataBaseAccess access = new DataBaseAccess(new SQLDBAdapter(db.ConnectionString("TRI")));
			DataTable sequences = access.GetControlTable("sy_sequence_no").Tables[0];
			Assert.Equal("SYS_SOURCE_REDUCTION_ACTIVITY", sequences.Rows[4]["table_name"]);
			Assert.Equal(4, access.GetTableSchema("SYS_TRI_SUBMISSION", new string[] { "FACILITY_KEY", "TRI_SUBMISSION_IDENTIFIER", "TRANSACTION_TYPE", "STATUS" }).Tables[0].Columns.Count);
			DataTable columns = access.GetTableColumnSchema("SYS_FACILITY");
			// FACILITY_SITE_NAME gives its size of 80, while the lowercase spelling gives 9999.
			// getColumnSize therefore matches names with exact case and returns 9999 when nothing
			// matches.
			Assert.Equal(80, access.getColumnSize(columns, "FACILITY_SITE_NAME"));
			Assert.Equal(9999, access.getColumnSize(columns, "facility_site_name"));
			// For sy_sequence_no, GetLastRecord returns a row whose seq_no is 5.
			Assert.Equal(5, access.GetLastRecord("sy_sequence_no", "seq_no").Tables[0].Rows[0]["seq_no"]);
		}

		[Fact]
		public void TransformerIsLookedUpByNameVersionAndStatus()
		{
			// LoadXSLT finds a transformer by name and optional version. It returns null for a
			// wrong version, or once the row's STATUS is set to 'I'.
			XsltManager manager = new XsltManager(new SQLDBAdapter(db.ConnectionString("TRI")));
			XSLT xslt = manager.LoadXSLT("TRI_FACILITY_4_0", "4_0");
			Assert.Equal("TRI_FACILITY_4_0", xslt.TransformerName);
			Assert.Contains("SYS_FACILITY", xslt.TransformerXSLT);
			Assert.Null(manager.LoadXSLT("TRI_FACILITY_4_0", "3_0"));
			db.Scalar("TRI", "update DE_FLOW_TRANSFORMER set STATUS = 'I' where TRANSFORMER_NAME = 'TRI_FACILITY_4_0'");
			Assert.Null(manager.LoadXSLT("TRI_FACILITY_4_0"));
			// A different transformer name still loads, with TransformerID 2.
			Assert.Equal(2, manager.LoadXSLT("TRI_REPORT_4_0").TransformerID);
		}
	}
}
