using System;
using System.Data;
using System.Data.OracleClient;
using System.Collections;

namespace Node.DEAdapter.DB
{
	/// <summary>
	/// OracleDBAdapter: the IDBAdapter for Oracle over System.Data.OracleClient. It behaves as
	/// SQLDBAdapter does: the connection stays open between calls only while
	/// KeepConnectionAfterExecute(true) is in force, one transaction at a time, and the select
	/// command of each table is remembered so that UpdateDataSet(tableName, dataSet) can write the
	/// table back.
	/// </summary>
	public class OracleDBAdapter : IDBAdapter
	{
		private Hashtable			DBHash;
		private string				strSource;
		private OracleConnection	connection;
		private OracleDataReader	dataReader;
		private OracleDataAdapter	dataAdapter;
		private OracleTransaction	transaction = null;
		private bool				bKeepConnection = false;
		private bool				bInTranscation = false;
		private int					iCommandTimeout = 300;

		#region Construct Method
		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="source">the Oracle connection string</param>
		public OracleDBAdapter(string source)
		{
			DBHash = new Hashtable();
			strSource = source;
		}
		#endregion

		#region Settings
		public void KeepConnectionAfterExecute(bool isKeepConnection)
		{
			bKeepConnection = isKeepConnection;
		}

		public void SetCommandTimeout(int timeout)
		{
			iCommandTimeout = timeout;
		}

		/// <summary>
		/// GetDBType
		/// </summary>
		/// <returns>Phrase.ValueOracle</returns>
		public byte GetDbType()
		{
			return Phrase.ValueOracle;
		}
		#endregion

		#region Transcation
		/// <summary>
		/// begin a transaction; a second Begin while one exists reuses it
		/// </summary>
		public bool BeginTransaction()
		{
			try
			{
				Open();
				bInTranscation = true;
				if (transaction == null)
					transaction = connection.BeginTransaction();
			}
			catch (Exception ex)
			{
				transaction = null;
				bInTranscation = false;
				if (!bKeepConnection)
					Close();
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// Forgets the transaction; call Commit or RollBack first.
		/// </summary>
		public void EndTransaction()
		{
			bInTranscation = false;
			transaction = null;
			if (!bKeepConnection)
				Close();
		}

		/// <summary>
		/// commit a transaction
		/// </summary>
		public bool CommitTransaction()
		{
			return Finish(true);
		}

		/// <summary>
		/// rollback a transaction
		/// </summary>
		public bool RollBackTransaction()
		{
			return Finish(false);
		}

		/// <summary>
		/// Commits or rolls back the transaction, if there is one; on failure it is dropped, so a
		/// retry needs a new BeginTransaction.
		/// </summary>
		private bool Finish(bool commit)
		{
			try
			{
				if (transaction != null && commit)
					transaction.Commit();
				else if (transaction != null)
					transaction.Rollback();
			}
			catch (Exception ex)
			{
				transaction = null;
				throw ex;
			}
			finally
			{
				if (!bKeepConnection)
					Close();
			}
			return true;
		}
		#endregion

		#region Execute
		/// <summary>
		/// execute a command which will not return recordset, such as delete,update and insert
		/// </summary>
		[Obsolete("The method is deprecated")]
		public bool ExecuteNonQuery(string command)
		{
			return ExecuteNonQuery(command, new ArrayList());
		}

		/// <summary>
		/// execute a command which will not return recordset, with a list of Parameter
		/// </summary>
		public bool ExecuteNonQuery(string command, ArrayList parameters)
		{
			try
			{
				CreateCommand(command, parameters).ExecuteNonQuery();
			}
			finally
			{
				if (!bKeepConnection)
					Close();
			}
			return true;
		}

		/// <summary>
		/// execute a scalar command,which will return the first cell of the first row
		/// </summary>
		[Obsolete("The method is deprecated")]
		public object ExecuteScalar(string command)
		{
			return ExecuteScalar(command, new ArrayList());
		}

		/// <summary>
		/// execute a scalar command with a list of Parameter
		/// </summary>
		public object ExecuteScalar(string command, ArrayList parameters)
		{
			try
			{
				return CreateCommand(command, parameters).ExecuteScalar();
			}
			finally
			{
				if (!bKeepConnection)
					Close();
			}
		}

		/// <summary>
		/// execute a command which will return OracleDataReader; the caller closes it, or the
		/// next Open or Close does
		/// </summary>
		public OracleDataReader ExecuteReader(string command, ArrayList parameters)
		{
			OracleCommand cmd = CreateCommand(command, parameters);
			dataReader = cmd.ExecuteReader(bKeepConnection ? CommandBehavior.KeyInfo : CommandBehavior.CloseConnection);
			return dataReader;
		}

		/// <summary>
		/// Opens the connection and makes a command on it, enlisted in the current transaction,
		/// with the Parameter list converted.
		/// </summary>
		private OracleCommand CreateCommand(string command, ArrayList parameters)
		{
			Open();
			OracleCommand cmd = new OracleCommand(command, connection);
			if (parameters != null)
			{
				foreach (Parameter p in parameters)
					cmd.Parameters.Add(p.ConvertToOracleParameter());
			}
			cmd.CommandTimeout = iCommandTimeout;
			if (bInTranscation)
				cmd.Transaction = transaction;
			return cmd;
		}
		#endregion

		#region Procedure
		/// <summary>
		/// Makes a procedure command from OracleParameters, valueList[n] going to
		/// parameterList[n].
		/// </summary>
		private OracleCommand CreateProcedureCommand(string procedureName, ArrayList parameterList, ArrayList valueList)
		{
			OracleCommand cmd = CreateCommand(procedureName, null);
			cmd.CommandType = CommandType.StoredProcedure;
			foreach (OracleParameter p in parameterList)
				cmd.Parameters.Add(p);
			int i = 0;
			foreach (object ob in valueList)
				cmd.Parameters[i++].Value = ob;
			return cmd;
		}

		/// <summary>
		/// CallProcedureDataSet
		/// </summary>
		public DataSet CallProcedureDataSet(string procedurename, ArrayList parameterList, ArrayList valueList)
		{
			DataSet ds = new DataSet();
			try
			{
				OracleDataAdapter procedureAdapter = new OracleDataAdapter(CreateProcedureCommand(procedurename, parameterList, valueList));
				procedureAdapter.Fill(ds);
			}
			finally
			{
				if (!bKeepConnection)
					Close();
			}
			return ds;
		}

		/// <summary>
		/// call a procedure which will return OracleDataReader
		/// </summary>
		public OracleDataReader CallProcedureReader(string procedureName, ArrayList parameterList, ArrayList valueList)
		{
			OracleCommand cmd = CreateProcedureCommand(procedureName, parameterList, valueList);
			dataReader = cmd.ExecuteReader(bKeepConnection ? CommandBehavior.KeyInfo : CommandBehavior.CloseConnection);
			return dataReader;
		}
		#endregion

		#region Close
		/// <summary>
		/// close DB; an open transaction ends with the connection
		/// </summary>
		public void Close()
		{
			bInTranscation = false;
			transaction = null;
			if (dataReader != null)
			{
				if (!dataReader.IsClosed)
					dataReader.Close();
				dataReader = null;
			}
			if (connection != null)
			{
				if (connection.State == ConnectionState.Open)
					connection.Close();
				connection = null;
			}
		}
		#endregion

		#region DataSet
		/// <summary>
		/// GetDataSet
		/// </summary>
		[Obsolete("The method is deprecated")]
		public bool GetDataSet(string tableName, string command, DataSet dataSet)
		{
			return GetDataSet(tableName, command, new ArrayList(), dataSet);
		}

		/// <summary>
		/// Fills dataSet's table tableName and remembers the command for the table.
		/// </summary>
		public bool GetDataSet(string tableName, string command, ArrayList parameters, DataSet dataSet)
		{
			return Adapt(tableName, CreateCommand(command, parameters), dataSet, false);
		}

		/// <summary>
		/// GetDataTable
		/// </summary>
		[Obsolete("The method is deprecated")]
		public bool GetDataTable(string command, DataTable dataTable)
		{
			return GetDataTable(command, new ArrayList(), dataTable);
		}

		/// <summary>
		/// GetDataTable
		/// </summary>
		public bool GetDataTable(string command, ArrayList parameters, DataTable dataTable)
		{
			try
			{
				dataAdapter = new OracleDataAdapter(CreateCommand(command, parameters));
				dataAdapter.Fill(dataTable);
			}
			finally
			{
				if (!bKeepConnection)
					Close();
			}
			return true;
		}

		/// <summary>
		/// Writes the table back through the command remembered for tableName, with its
		/// parameters.
		/// </summary>
		public bool UpdateDataSet(string tableName, DataSet dataSet)
		{
			OracleCommand command = GetCommand(tableName);
			Open();
			command.Connection = connection;
			command.Transaction = bInTranscation ? transaction : null;
			return Adapt(tableName, command, dataSet, true);
		}

		/// <summary>
		/// UpdateDataSet
		/// </summary>
		[Obsolete("The method is deprecated")]
		public bool UpdateDataSet(string tableName, string command, DataSet dataSet)
		{
			return UpdateDataSet(tableName, command, new ArrayList(), dataSet);
		}

		/// <summary>
		/// Writes the table back with insert, update and delete commands built from the select.
		/// </summary>
		public bool UpdateDataSet(string tableName, string command, ArrayList parameters, DataSet dataSet)
		{
			return Adapt(tableName, CreateCommand(command, parameters), dataSet, true);
		}

		/// <summary>
		/// GetCommand
		/// </summary>
		/// <returns>the select command last used for the table</returns>
		public OracleCommand GetCommand(string tableName)
		{
			return (OracleCommand)DBHash[tableName];
		}

		/// <summary>
		/// Builds the adapter of the table over the select, with a command builder for the
		/// insert, update and delete commands, remembers the select for the table, and fills or
		/// updates the table.
		/// </summary>
		private bool Adapt(string tableName, OracleCommand command, DataSet dataSet, bool update)
		{
			try
			{
				dataAdapter = new OracleDataAdapter(command);
				new OracleCommandBuilder(dataAdapter);
				DBHash[tableName] = command;
				if (update)
					dataAdapter.Update(dataSet, tableName);
				else
					dataAdapter.Fill(dataSet, tableName);
			}
			finally
			{
				if (!bKeepConnection)
					Close();
			}
			return true;
		}
		#endregion

		#region Open and the catalog
		public bool Open()
		{
			if (dataReader != null && !dataReader.IsClosed)
				dataReader.Close();
			if (connection == null)
				connection = new OracleConnection(strSource);
			if (connection.State == ConnectionState.Closed)
				connection.Open();
			return true;
		}

		/// <summary>
		/// GetTableList: the tables of the login's schema
		/// </summary>
		public DataTable GetTableList()
		{
			DataTable dt = new DataTable();
			GetDataTable("SELECT * FROM USER_TABLES ORDER BY TABLE_NAME", new ArrayList(), dt);
			return dt;
		}

		/// <summary>
		/// GetViewList: the views of the login's schema
		/// </summary>
		public DataTable GetViewList()
		{
			DataTable dt = new DataTable();
			GetDataTable("SELECT * FROM USER_VIEWS ORDER BY VIEW_NAME", new ArrayList(), dt);
			return dt;
		}

		/// <summary>
		/// get all fields' information of the table by given table's name, as Oracle's catalog
		/// spells it
		/// </summary>
		public DataTable GetFieldsByTable(string tableName)
		{
			return GetSchemaTable("SELECT * FROM \"" + (tableName ?? "").Replace("\"", "\"\"") + "\"");
		}

		/// <summary>
		/// get Schema Table by command; the reader stays open until the next Open or Close
		/// </summary>
		public DataTable GetSchemaTable(string command)
		{
			return ExecuteReader(command, new ArrayList()).GetSchemaTable();
		}

		/// <summary>
		/// GetStoredProcedureList: the procedures of the login's schema
		/// </summary>
		public DataTable GetStoredProcedureList()
		{
			DataTable dt = new DataTable();
			GetDataTable("SELECT * FROM USER_OBJECTS WHERE OBJECT_TYPE = 'PROCEDURE' ORDER BY OBJECT_NAME", new ArrayList(), dt);
			return dt;
		}

		/// <summary>
		/// get Schema Table by procedure, parameterList and valueList
		/// </summary>
		public DataTable GetSchemaTable(string procedureName, ArrayList parameterList, ArrayList valueList)
		{
			return CallProcedureReader(procedureName, parameterList, valueList).GetSchemaTable();
		}

		/// <summary>
		/// get a one row table
		/// </summary>
		public DataTable GetOneRowTable(string realTableName)
		{
			DataSet ds = new DataSet();
			GetDataSet(realTableName, "SELECT * FROM \"" + (realTableName ?? "").Replace("\"", "\"\"") + "\" WHERE ROWNUM = 1", new ArrayList(), ds);
			return ds.Tables[realTableName];
		}
		#endregion
	}
}
