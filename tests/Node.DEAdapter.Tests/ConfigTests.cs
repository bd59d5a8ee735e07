/*
 * Tests the node configuration loader in three ways: against a full settings document written to a
 * file, against the same document stored as a row in the node database that StandIn serves, and by
 * building stored-procedure descriptors from an sp element. xUnit creates a new instance of the
 * class for each test, so each test gets its own StandIn and disposes it afterwards. The StandIn's
 * port goes into the MSSQL connection entry, so database calls reach it. The file and database
 * tests also check write-back and polling: a change made through EftSelectSingleNode and
 * EftWriteToFile must reach the store, and UpdateConfigFile must reload only when the store is
 * newer.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using Node.DEAdapter.Cryptography;
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.Config;
using Node.DEAdapter.NodeBase.DB;
using Node.DEAdapter.NodeBase.Manageable;
using Xunit;

namespace Node.DEAdapter.Tests
{
	/// <summary>
	/// The node configuration from a file and from a database row, and the stored-procedure
	/// descriptors read from it.
	/// </summary>
	public class ConfigTests : IDisposable
	{
		private StandIn db = new StandIn();
		private ClsConfig config = ClsConfig.EftGetInstance();

		public void Dispose()
		{
			db.Dispose();
		}

		/// <summary>
		/// Builds one document that covers every section the first test reads, with active and
		/// inactive entries side by side, so the test can check that the inactive OLEDB and Old
		/// entries give empty or null results. The password is stored encrypted and flagged with
		/// cryptography="A".
		/// </summary>
		private string Settings()
		{
			string password = new ClsCrytographySymmetric().Encrypting("sa");
			return "<system>"
				+ "<dbType value=\"MSSQL\" status=\"A\" purpose=\"Node\"><connStr key=\"Server\" value=\"127.0.0.1," + db.Server.Port + "\"/>"
				+ "<connStr key=\"Database\" value=\"NODE\"/><connStr key=\"User ID\" value=\"sa\"/>"
				+ "<connStr key=\"Password\" value=\"" + password + "\" cryptography=\"A\"/><connStr key=\"Encrypt\" value=\"false\"/></dbType>"
				+ "<dbType value=\"ORACLE\" status=\"A\" purpose=\"transfer\"><connStr key=\"Data Source\" value=\"ora\"/></dbType>"
				+ "<dbType value=\"OLEDB\" status=\"I\" purpose=\"old\"><connStr key=\"Provider\" value=\"x\"/></dbType>"
				+ "<cdxDocumentSetting><uriPrefix value=\"urn:cdx\"/><dataset value=\"ds\"/></cdxDocumentSetting>"
				+ "<bizMode value=\"class\"/><bizComponent dllName=\"Biz.dll\" className=\"Biz.Manager\"/>"
				+ "<schemaSetting status=\"A\"><systemCurrentUse><version value=\"4_0\" mapperCategory=\"TRI\" schemaLocation=\"tri.xsd\">"
				+ "<SQLQueryService name=\"GetFacility\"/></version></systemCurrentUse></schemaSetting>"
				+ "<proxySetting><proxy url=\"http://proxy\" userID=\"u\"/></proxySetting>"
				+ "<transactionSetting status=\"A\"><transactiongPrefix value=\"TRI\"/></transactionSetting>"
				+ "<services><service name=\"NodeWS\" url=\"http://node/ws\"/></services><authenticate name=\"admin\" password=\"pw\" method=\"password\"/>"
				+ "<serviceType name=\"Query\"><!-- query services --><serviceValue value=\"GetFacility\"><serviceParm value=\"State\"/><serviceParm value=\"Year\"/></serviceValue></serviceType>"
				+ "<dllSetting status=\"A\"><dllService name=\"TRI\" status=\"A\"><dll name=\"Tri.dll\" class=\"Tri.Process\"/></dllService>"
				+ "<dllService name=\"Old\" status=\"I\"><dll name=\"Old.dll\" class=\"Old\"/></dllService></dllSetting>"
				+ "<NodeSetting status=\"A\"><NodeService name=\"Partner\" status=\"A\"><Node name=\"EPA\" url=\"http://epa\"/></NodeService></NodeSetting>"
				+ "<tokenLifeTime expire=\"N\" TokenLifeMinutes=\"30\"/><logSetting><SizeMB>4</SizeMB></logSetting>"
				+ "</system>";
		}

		/// <summary>
		/// Each call makes a new file in the StandIn folder, named by a new Guid, so no two calls
		/// share a file.
		/// </summary>
		private string Write(string content)
		{
			string file = Path.Combine(db.Folder, Guid.NewGuid() + ".config");
			File.WriteAllText(file, content);
			return file;
		}

		[Fact]
		public void FileSettingsAreParsedIntoEverySection()
		{
			Assert.True(config.EftInit(Write(Settings())));
			Assert.True(config.EftParseAll());
			// Without a purpose, the MSSQL entry, whose purpose is Node, is expected as type 7.
			// Asking for the transfer purpose gives 6, the Oracle entry.
			Assert.Equal(7, config.EftGetDbType());
			// The password is expected here in plain form, so the cryptography flag must make the
			// loader decrypt it.
			Assert.Contains("Password=sa;", config.EftGetConnectStr());
			Assert.Equal(6, config.EftGetDbType("transfer"));
			Assert.Equal("Data Source=ora;", config.EftGetConnectStr((byte)6));
			Assert.Equal("", config.EftGetConnectStr((byte)8));
			Assert.Equal("Biz.Manager", config.EftGetBizClassName());
			Assert.Equal(11, config.EftGetBizMode());
			Assert.True(config.EftGetSqlQueryServicesHash().ContainsKey("GetFacility"));
			Assert.Equal("http://proxy", config.EftGetProxyUrl());
			// The proxy has a userID but no password, and the pair is expected to come back empty.
			Assert.Equal("", config.EftGetProxyUserPass());
			Assert.Equal("TRI", config.EftGetTransPrefix());
			Assert.Equal("http://node/ws", config.EftGetWebServicesURL("NodeWS"));
			Assert.Equal("password", config.EftGetAuthMethod());
			// The XML comment inside serviceType is expected not to count as a parameter, leaving
			// only the two serviceParm values.
			Assert.Equal(new string[] { "State", "Year" }, config.EftGetServices("GetFacility"));
			Assert.Equal("Tri.Process", config.EftGetClassName("TRI"));
			// The Old service has status I, so its DLL name is expected to be null.
			Assert.Null(config.EftGetDLLName("Old"));
			Assert.Equal("http://epa", config.EftGetNodeURL("Partner"));
			Assert.False(config.EftGetTokenExpire());
			Assert.Equal(30, config.EftGetTokenLifeMinutes());
			Assert.Equal(4, config.GetlogSettingSizeMB());
		}

		[Fact]
		public void MissingSectionsKeepDefaultsAndFailAlone()
		{
			Assert.True(config.EftInit(Write(StandIn.NodeSettings(db.Server.Port))));
			Assert.True(config.EftParseAll());
			// These are the values expected when the settings from StandIn.NodeSettings give none
			// of their own.
			Assert.True(config.EftGetTokenExpire());
			Assert.Equal(60, config.EftGetTokenLifeMinutes());
			Assert.Equal(0, config.GetlogSettingSizeMB());
			// A file that does not exist makes EftInit return false rather than throw.
			Assert.False(config.EftInit(Path.Combine(db.Folder, "missing.config")));
		}

		[Fact]
		public void DatabaseSettingsAreSavedLoadedWrittenAndPolled()
		{
			IBaseDB node = ClsDBAdapter.EftGetDB("Node");
			Assert.True(config.EftSaveFileToDB(node, "system.config", "A", Settings(), "node"));
			// Saving the same config name a second time is expected to fail.
			Assert.False(config.EftSaveFileToDB(ClsDBAdapter.EftGetDB("Node"), "system.config", "A", Settings(), "node"));

			string sql = "select content, updated_dttm, config_name, updated_by from tblNodeConfiguration where config_name = 'system.config'";
			db.Scalar("NODE", "update tblNodeConfiguration set updated_dttm = NULL");
			Assert.True(config.EftInit(ClsDBAdapter.EftGetDB("Node"), "system.config", sql));
			Assert.True(config.FromDB());
			config.EftParseAll();
			Assert.Equal("TRI", config.EftGetTransPrefix());

			// The change is made on the loaded XML node. It reaches the database row only through
			// EftWriteToFile, which is expected to record ClsConfig.cs as updated_by.
			config.EftSelectSingleNode("transactiongPrefix").Attributes["value"].Value = "NEW";
			config.EftWriteToFile();
			Assert.Contains("NEW", (string)db.Scalar("NODE", "select content from tblNodeConfiguration"));
			Assert.Equal("ClsConfig.cs", db.Scalar("NODE", "select updated_by from tblNodeConfiguration"));

			// The row is changed outside the config object and given a far-future updated_dttm.
			// The first poll must see it as newer and reload; the second finds nothing newer and
			// returns false.
			db.Scalar("NODE", "update tblNodeConfiguration set content = replace(content, 'NEW', 'POLLED'), updated_dttm = '2030-01-01 00:00:00.000'");
			config.SetAutoUpdate(true);
			Assert.True(config.UpdateConfigFile());
			Assert.Equal("POLLED", config.EftGetTransPrefix());
			Assert.False(config.UpdateConfigFile());
			config.SetAutoUpdate(false);
		}

		[Fact]
		public void FileSettingsAreWrittenBackAndPolled()
		{
			string file = Write(Settings());
			Assert.True(config.EftInit(file));
			config.SetAutoUpdate(true);
			// Nothing has changed since EftInit, so the first poll is expected to report no
			// reload.
			Assert.False(config.UpdateConfigFile());
			config.EftSelectSingleNode("transactiongPrefix").Attributes["value"].Value = "FILE";
			config.EftWriteToFile();
			Assert.Contains("FILE", File.ReadAllText(file));
			// The last-write time is moved a minute ahead so the file counts as changed after the
			// write-back, and the poll then reloads the new prefix.
			File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
			Assert.True(config.UpdateConfigFile());
			Assert.Equal("FILE", config.EftGetTransPrefix());
			config.SetAutoUpdate(false);
		}

		/// <summary>
		/// An sp descriptor with two input parameters and one output parameter whose dataType
		/// matches no known type.
		/// </summary>
		private static XmlNode Procedure()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<sp name=\"spFacility\" tmpFileName=\"f.xml\" channel=\"c\" styleSheet=\"s.xsl\" finalSchema=\"f.xsd\">"
				+ "<parm name=\"@State\" dataType=\"Char\" valueDataType=\"System.String\" direction=\"Input\" size=\"2\"/>"
				+ "<parm name=\"@Year\" dataType=\"Int\" valueDataType=\"System.Int32\" direction=\"Input\" size=\"\"/>"
				+ "<parm name=\"@Count\" dataType=\"NoSuchType\" valueDataType=\"System.Int32\" direction=\"Output\" size=\"\"/></sp>");
			return doc.DocumentElement;
		}

		[Fact]
		public void StoredProcedureDescriptorsFollowTheDatabaseType()
		{
			IStoredProcedure sp = ClsStoredProcedureAdapter.EftGetStoredProcedure(Procedure());
			Assert.IsType<ClsSqlStoredProcedure>(sp);
			Assert.Equal("spFacility", sp.EftGetName());
			Assert.Equal("f.xml", sp.EftGetTmpFileName());
			Assert.Equal("f.xsd", sp.EftGetFinalSchema());
			ArrayList parameters = sp.EftGetParametersList();
			// parameters[0] is @State. @Year maps to Int, and @Count, whose dataType has no match,
			// is expected as Char with Output direction.
			Assert.Equal(SqlDbType.Int, ((SqlParameter)parameters[1]).SqlDbType);
			Assert.Equal(SqlDbType.Char, ((SqlParameter)parameters[2]).SqlDbType);
			Assert.Equal(ParameterDirection.Output, ((SqlParameter)parameters[2]).Direction);
			// Values are converted by valueDataType, so "2008" becomes the Int32 2008. In the
			// array form, the third, empty entry is expected to add no value.
			Assert.Equal(new object[] { "IL", 2008 }, sp.EftGetParametersValueList("IL,2008").ToArray());
			Assert.Equal(new object[] { "IL", 2008 }, sp.EftGetParametersValueList(new string[] { "IL", "2008", "" }).ToArray());

			// With an explicit type, 6 gives the Oracle form, 8 gives the OLE DB form, and 1 gives
			// no descriptor at all.
			Assert.IsType<ClsOracleStoredProcedure>(ClsStoredProcedureAdapter.EftGetData(6, Procedure()));
			Assert.IsType<ClsOleStoredProcedure>(ClsStoredProcedureAdapter.EftGetData(8, Procedure()));
			Assert.Null(ClsStoredProcedureAdapter.EftGetData(1, Procedure()));
		}
	}
}
