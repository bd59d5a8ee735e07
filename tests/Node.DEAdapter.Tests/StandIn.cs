using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using Node.DEAdapter.NodeBase.Config;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Node.DEAdapter.Tests
{
	/// <summary>
	/// The SQL Server stand-in on a free loopback port over a fresh folder, with the shipped Node
	/// and TRI schemas; the connections "node" and "TRI" and the node configuration point at it.
	/// </summary>
	public class StandIn : IDisposable
	{
		public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
		public TdsServer Server;
		public string Folder;

		public StandIn()
		{
			Folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
			Server = new TdsServer(0, Folder);
			Server.Init("NODE", Path.Combine(Base, "Database", "Node.sql"));
			Server.Init("TRI", Path.Combine(Base, "Database", "TRI.sql"));
			Server.Start();
			SetConnection("node", ConnectionString("NODE"));
			SetConnection("TRI", ConnectionString("TRI"));
			string settings = Path.Combine(Folder, "node.config");
			File.WriteAllText(settings, NodeSettings(Server.Port));
			Assert.True(ClsConfig.EftGetInstance().EftInit(settings));
			ClsConfig.EftGetInstance().EftParseAll();
		}

		public string ConnectionString(string database)
		{
			return "Server=127.0.0.1," + Server.Port + ";Database=" + database + ";User ID=sa;Password=sa;Encrypt=false";
		}

		/// <summary>
		/// Node settings with the Node database at port as an MSSQL dbType of purpose Node.
		/// </summary>
		public static string NodeSettings(int port)
		{
			return "<system><dbType value=\"MSSQL\" status=\"A\" purpose=\"Node\">"
				+ "<connStr key=\"Server\" value=\"127.0.0.1," + port + "\"/><connStr key=\"Database\" value=\"NODE\"/>"
				+ "<connStr key=\"User ID\" value=\"sa\"/><connStr key=\"Password\" value=\"sa\"/><connStr key=\"Encrypt\" value=\"false\"/><connStr key=\"Connect Timeout\" value=\"2\"/>"
				+ "</dbType></system>";
		}

		/// <summary>
		/// Sets a connection string of the running program's configuration, as App.config would.
		/// </summary>
		public static void SetConnection(string name, string connectionString)
		{
			ConnectionStringSettingsCollection settings = ConfigurationManager.ConnectionStrings;
			FieldInfo readOnly = typeof(ConfigurationElement).GetField("readOnly", BindingFlags.Instance | BindingFlags.NonPublic);
			readOnly.SetValue(settings, false);
			settings.Remove(name);
			settings.Add(new ConnectionStringSettings(name, connectionString, "System.Data.SqlClient"));
		}

		public DataTable Query(string database, string sql)
		{
			DataTable table = new DataTable();
			using (SqlConnection connection = new SqlConnection(ConnectionString(database)))
				new SqlDataAdapter(sql, connection).Fill(table);
			return table;
		}

		public object Scalar(string database, string sql)
		{
			using (SqlConnection connection = new SqlConnection(ConnectionString(database)))
			{
				connection.Open();
				return new SqlCommand(sql, connection).ExecuteScalar();
			}
		}

		public void Dispose()
		{
			Server.Stop();
			SqlConnection.ClearAllPools();
		}
	}
}
