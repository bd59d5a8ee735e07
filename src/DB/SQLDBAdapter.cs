using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace Node.DEAdapter.DB
{
	/// <summary>
	/// SQLDBAdapter 
	/// </summary>
	public class SQLDBAdapter : IDBAdapter
	{
		private Hashtable	 DBHash;
		private string strSource;
		private SqlConnection    connection;
		private SqlDataReader    dataReader;
		private SqlDataAdapter   dataAdapter;
		private SqlTransaction		transaction = null;
		/// <summary>
		/// When true, every public method leaves the connection open after it runs, and the caller
		/// must call Close; when false, each call closes the connection, and the transaction with
		/// it, in its finally block.
		/// </summary>
		private bool             bKeepConnection = false; //if true, i cannot colse connection after execute A statement. 
		/// <summary>
		/// Set by BeginTransaction and cleared by EndTransaction and Close; while true, every
		/// command is enlisted in the current transaction.
		/// </summary>
		private bool			 bInTranscation = false;
		// command timeout setting
		private int				 iCommandTimeout = 300;				
		#region Construct Method
		/// <summary>
		/// Construct
		/// </summary>
		/// <param name="source"></param>
		public SQLDBAdapter(string source)
		{
			// Caches the last command used per table name, so that UpdateDataSet(tableName,
			// dataSet) can rebuild an adapter for a table that was loaded earlier.
			DBHash = new Hashtable();
			strSource = source;
		}
		#endregion

		#region Common Static function
		/// <summary>
		/// static GetConnectionString
		/// </summary>
		/// <param name="server"></param>
		/// <param name="database"></param>
		/// <param name="userId"></param>
		/// <param name="password"></param>
		/// <returns></returns>
		public static string GetConnectionString(String server, String database,
			String userId, string password) 
		{
			// Values are concatenated as given, so a value containing ';' or '=' changes the
			// meaning of the string.
			return "server=" + server 
				+ ";database=" + database 
				+ ";uid=" + userId
				+ ";pwd=" + password;
		}

		/// <summary>
		/// static GetConnectionString
		/// </summary>
		/// <param name="server"></param>
		/// <param name="database"></param>
		/// <returns></returns>
		public static String GetConnectionString(String server, String database) 
		{
			// Uses Windows integrated security, so no credentials are put in the string.
			return "Persist Security Info=False" +
				";Integrated Security=SSPI" + 
				";database=" + database + 
				";server=" + server;
		}

		public void KeepConnectionAfterExecute(bool isKeepConnection) 
		{
			bKeepConnection = isKeepConnection;
		}
		
		public void SetCommandTimeout(int timeout)
		{
			iCommandTimeout = timeout;
		}
		#endregion

		#region Public function
		/// <summary>
		/// GetDBType
		/// </summary>
		/// <returns></returns>
		public byte GetDbType()
		{
			// Identifies this adapter type to callers of IDBAdapter.
			return	Phrase.ValueMSSql;
		}
		#endregion

		#region Transcation
		/// <summary>
		/// begin a transaction
		/// </summary>
		/// <param name="transactionName">transaction name</param>
		/// <returns></returns>
		public bool BeginTransaction(string transactionName)
		{
			try
			{
				// The transaction must be started on an open connection, so Open comes first.
				Open();
				bInTranscation = true;
				// A second Begin while a transaction exists reuses it rather than nesting a new
				// one.
				if (transaction == null)
					transaction = connection.BeginTransaction(transactionName);
			}
			catch (Exception ex)
			{
				// On failure the state is reset so that later commands do not enlist in a
				// transaction that was never started.
				transaction = null;
				bInTranscation = false;
				if(!bKeepConnection)
				{
					Close();
				}
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// begin a transaction
		/// </summary>
		/// <returns></returns>
		public bool BeginTransaction()
		{
			try
			{
				Open();
				bInTranscation = true;
				if(transaction ==null)
					transaction = connection.BeginTransaction();
			}
			catch(Exception ex)
			{
				transaction = null;
				bInTranscation = false;
				if(!bKeepConnection)
				{
					Close();
				}
				throw ex;
			}
			return true;
		}

		/// <summary>
		/// End the transaction.
		/// </summary>
		public void EndTransaction()
		{
			// This only forgets the transaction; it neither commits nor rolls back. Call Commit or
			// RollBack first.
			bInTranscation = false;
			transaction = null;
			if(!bKeepConnection)
			{
				Close();
			}
		}

		/// <summary>
		/// commit a transaction
		/// </summary>
		/// <returns></returns>
		public bool CommitTransaction()
		{
			bool isOk = false;
			try
			{
				// With no transaction this is a no-op and still reports success.
				if (transaction != null)
					transaction.Commit();
				isOk = true;
			}
			catch(Exception ex)
			{
				// The transaction is dropped on failure, so a retry needs a new BeginTransaction.
				transaction = null;
				throw ex;
			}
			finally
			{
				// Unless the connection is kept, this closes it and Close also clears the
				// transaction state.
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// rollback a transaction
		/// </summary>
		/// <param name="transactionName"></param>
		/// <returns></returns>
		public bool RollBackTransaction(string transactionName)
		{
			bool isOk = false;
			try
			{
				// Rolls back to the named savepoint or transaction, not necessarily the whole
				// transaction.
				if (transaction != null)
					transaction.Rollback(transactionName);
				isOk = true;
			}
			catch(Exception ex)
			{
				transaction = null;
				throw ex;
			}
			finally
			{
				if (!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// rollback a transaction
		/// </summary>
		/// <returns></returns>
		public bool RollBackTransaction()
		{
			bool isOk = false;
			try
			{
				// A reader left open by GetSchemaTable would make the rollback fail.
				if (dataReader != null && !dataReader.IsClosed)
					dataReader.Close();
				if (transaction != null)
					transaction.Rollback();
				isOk = true;
			}
			catch(Exception ex)
			{
				transaction = null;
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}
		#endregion

		#region ExecuteNonQuery
		/// <summary>
		/// execute a command which will not return recordset, such as delete,update and insert
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated")]
		public bool ExecuteNonQuery(string command)
		{
			bool isOk = false;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(command,connection);
				cmd.CommandTimeout = iCommandTimeout;
				// Inside a transaction the command must carry it, or SQL Server rejects it on that
				// connection.
				if(bInTranscation)
					cmd.Transaction = transaction;
				cmd.ExecuteNonQuery();
				isOk = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// execute a command which will not return recordset, such as delete,update and insert
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameters">parameters list, with end ,</param>
		/// <returns></returns>
		public bool ExecuteNonQuery(string command,ArrayList parameters)
		{
			bool isOk = false;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(command,connection);
				// Each element must be a Parameter; any other type in the list makes the cast in
				// foreach throw.
				foreach (Parameter p in parameters)
					cmd.Parameters.Add(p.ConvertToSqlParameter());
				cmd.CommandTimeout = iCommandTimeout;
				if(bInTranscation)
					cmd.Transaction = transaction;
				cmd.ExecuteNonQuery();
				isOk = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}
		#endregion

		#region ExecuteScalar
		/// <summary>
		/// execute a scalar command,which will return the first cell of the first row
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated")]
		public Object ExecuteScalar(string command)
		{
			object result = null;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(command,connection);
				cmd.CommandTimeout = iCommandTimeout;
				if(bInTranscation)
					cmd.Transaction = transaction;
				result = cmd.ExecuteScalar();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return result;
		}

		/// <summary>
		/// execute a scalar command,which will return the first cell of the first row
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameters">parameters list, with end ,</param>
		/// <returns></returns>
		public Object ExecuteScalar(string command,ArrayList parameters)
		{
			object result = null;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(command,connection);
				foreach (Parameter p in parameters)
					cmd.Parameters.Add(p.ConvertToSqlParameter());
				cmd.CommandTimeout = iCommandTimeout;
				if(bInTranscation)
					cmd.Transaction = transaction;
				result = cmd.ExecuteScalar();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return result;
		}
		#endregion

		#region ExecuteReader
		/// <summary>
		/// execute a command which will return SqlDataReader
		/// Please don't forget to  dataReader.Close() 
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated")]
		public SqlDataReader ExecuteReader(string command)
		{
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(command,connection);
				cmd.CommandTimeout = iCommandTimeout;
				if(bInTranscation)
					cmd.Transaction = transaction;
				// With the connection kept, the reader leaves it open; otherwise closing the
				// reader closes the connection. The reader is not closed here, so the caller owns
				// it.
				if (bKeepConnection)
					dataReader = cmd.ExecuteReader(CommandBehavior.KeyInfo);
				else
					dataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch(Exception ex)
			{
				dataReader = null;
				if(!bKeepConnection)
					Close();
				throw ex;
			}
			return dataReader;
		}

		/// <summary>
		/// execute a command which will return SqlDataReader
		/// Please don't forget to  dataReader.Close() 
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameters">parameters list, with end ,</param>
		/// <returns></returns>
		public SqlDataReader ExecuteReader(string command, ArrayList parameters)
		{
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(command,connection);
				foreach (Parameter p in parameters)
					cmd.Parameters.Add(p.ConvertToSqlParameter());
				cmd.CommandTimeout = iCommandTimeout;
				if(bInTranscation)
					cmd.Transaction = transaction;
				if (bKeepConnection)
					dataReader = cmd.ExecuteReader(CommandBehavior.KeyInfo);
				else
					dataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch(Exception ex)
			{
				dataReader = null;
				if(!bKeepConnection)
					Close();
				throw ex;
			}
			return dataReader;
		}
		#endregion

		#region ExecuteProcedure
		private SqlParameterCollection CallPorcedureNonQuery(SqlCommand cmd)
		{
			try
			{
				if(bInTranscation)
					cmd.Transaction = transaction;
				cmd.CommandType = CommandType.StoredProcedure;
				// No output values are written back into a row.
				cmd.UpdatedRowSource = UpdateRowSource.None;
				cmd.CommandTimeout = iCommandTimeout;
				cmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return cmd.Parameters;
		}

		private SqlDataReader CallPorcedureReader(SqlCommand cmd)
		{
			try
			{
				if(bInTranscation)
					cmd.Transaction = transaction;
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;
				cmd.CommandTimeout = iCommandTimeout;
				// kepp this connection open!
				if(bKeepConnection)
					return cmd.ExecuteReader(CommandBehavior.KeyInfo);
				// Closing the returned reader closes the connection, so the caller must close it.
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);

			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		#endregion

		#region Execute Procedure to Dataset
		/// <summary>
		/// CallProcedureDataSet
		/// </summary>
		/// <param name="procedurename"></param>
		/// <param name="parameterList"></param>
		/// <param name="valueList"></param>
		/// <returns></returns>
		public DataSet  CallProcedureDataSet(string procedurename, ArrayList parameterList ,ArrayList valueList)
		{
			int i=0;
			DataSet ds=null;
			try
			{
				SqlCommand cmd=new SqlCommand();
				cmd.CommandText=procedurename;
				cmd.CommandType=CommandType.StoredProcedure;
				// Parameters are added in list order and values are then assigned by index, so
				// valueList[n] goes to parameterList[n]; a valueList longer than the parameter
				// list throws.
				foreach(SqlParameter p1 in parameterList)
				{
					cmd.Parameters.Add(p1);
				}
				foreach(Object ob in valueList)
				{
					cmd.Parameters[i++].Value=ob ;
				}
				//call procedure to SqlDataset
				ds=CallProcedureDataSet(cmd);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return ds;
		}
		
		/// <summary>
		/// CallProcedureDataSet
		/// </summary>
		/// <param name="cmd"></param>
		/// <returns></returns>
		public DataSet  CallProcedureDataSet(SqlCommand  cmd)
		{
			Open();
			DataSet ds=new DataSet();
			try
			{
				// Any connection set on cmd by the caller is replaced with this adapter's
				// connection.
				cmd.Connection=connection;
				cmd.CommandTimeout =iCommandTimeout;
				if(bInTranscation)
					cmd.Transaction = transaction;
				SqlDataAdapter sqldb=new SqlDataAdapter(cmd);
				sqldb.Fill(ds);
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (!bKeepConnection)
				{
					Close();
				}
			}
			return ds;
		}
		#endregion

		#region Execute Procedure with Output Parameter
		/// <summary>
		/// call a procedure which will return parameterCollection
		/// </summary>
		/// <param name="procedureName"></param>
		/// <param name="parameterCollection"></param>
		/// <returns></returns>
		public SqlParameterCollection CallProcedureNonQuery(string procedureName,
			SqlParameterCollection parameterCollection)
		{
			SqlParameterCollection result = null;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(procedureName,connection);
				// A parameter belongs to one collection only, so the command gets a copy of each;
				// the output values are read from the collection returned.
				foreach (SqlParameter p in parameterCollection)
					cmd.Parameters.Add((SqlParameter)((ICloneable)p).Clone());
				result = CallPorcedureNonQuery(cmd);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return result;
		}

		/// <summary>
		/// call a procedure which will return parameterCollection
		/// </summary>
		/// <param name="procedureName"></param>
		/// <param name="parameterList">SqlParameter ArrayList</param>
		/// <param name="valueList">value ArrayList</param>
		/// <returns></returns>
		public SqlParameterCollection CallProcedureNonQuery(string procedureName,
			ArrayList parameterList ,ArrayList valueList)
		{
			SqlParameterCollection result = null;
			int i=0;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(procedureName, connection);
				foreach (SqlParameter p1 in parameterList)
				{
					cmd.Parameters.Add(p1);
				}
				foreach (Object ob in valueList)
				{
					cmd.Parameters[i++].Value=ob ;
				}
				result = CallPorcedureNonQuery(cmd);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return result;
		}

		/// <summary>
		///call a procedure which will return  SqlDataReader
		/// </summary>
		/// <param name="procedureName"></param>
		/// <param name="parameterCollection"></param>
		/// <returns></returns>
		public SqlDataReader CallProcedureReader(string procedureName, 
			SqlParameterCollection parameterCollection)
		{
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(procedureName,connection);
				// Open has already closed any open reader, so this only acts on a reader that is
				// already closed.
				if(dataReader!=null)dataReader.Close();
				foreach (SqlParameter p in parameterCollection)
					cmd.Parameters.Add((SqlParameter)((ICloneable)p).Clone());
				dataReader = CallPorcedureReader(cmd);

			}
			catch(Exception ex)
			{
				throw ex;
			}
			return dataReader;
		}

		/// <summary>
		/// call a procedure which will return  DataReader
		/// </summary>
		/// <param name="procedureName"></param>
		/// <param name="parameterList"></param>
		/// <param name="valueList"></param>
		/// <returns></returns>
		public SqlDataReader CallProcedureReader(string procedureName, 
			ArrayList parameterList,ArrayList valueList)
		{
			int i=0;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(procedureName,connection);
				foreach (SqlParameter p1 in parameterList)
				{
					cmd.Parameters.Add(p1);
				}
				foreach (Object ob in valueList)
				{
					cmd.Parameters[i++].Value=ob ;
				}
				dataReader = CallPorcedureReader(cmd);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return dataReader;
		}
		#endregion

		#region Close
		/// <summary>
		/// close DB
		/// </summary>
		/// <returns></returns>
		public void Close()
		{
			try
			{
				// Dropping the reference does not roll back; closing the connection ends any open
				// transaction on the server, which rolls it back.
				bInTranscation = false;
				if(transaction!=null) transaction = null;
				if(dataReader!=null)
				{
					if(!dataReader.IsClosed)
						dataReader.Close();
					dataReader=null;
				}		
				if(connection != null)
				{
					// The reader is closed before the connection, because a reader opened with
					// CloseConnection would otherwise act on a closed connection.
					if(connection.State == ConnectionState.Open)
						connection.Close();
					connection = null;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
		#endregion

		#region DataSet
		/// <summary>
		/// GetDataSet
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="command"></param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated")]
		public bool GetDataSet(string tableName, string command, DataSet dataSet)
		{
			bool isOk = false;
			try
			{
				// OpenConnection sets dataAdapter as a side effect; the Fill below depends on it.
				if(OpenConnection(tableName,new SqlCommand(command)))				
				{
					if((dataAdapter==null))return isOk;
					dataAdapter.Fill(dataSet,tableName);
					isOk = true;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// GetDataSet
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="command"></param>
		/// <param name="parameters">parameters list, with end ,</param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		public bool GetDataSet(string tableName, string command,
			ArrayList parameters,DataSet dataSet)
		{
			bool isOk = false;
			try
			{
				SqlCommand cmd = new SqlCommand(command);
				foreach (Parameter p in parameters)
					cmd.Parameters.Add(p.ConvertToSqlParameter());
				if(OpenConnection(tableName,cmd))
				{
					if((dataAdapter==null))return isOk;
					dataAdapter.Fill(dataSet,tableName);
					isOk = true;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// GetDataTable
		/// </summary>
		/// <param name="command"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated")]
		public bool GetDataTable(string command, DataTable dataTable)
		{
			bool	result = false;
			try
			{
				Open();
				dataAdapter = new SqlDataAdapter(command, connection);
				if(bInTranscation)
					dataAdapter.SelectCommand.Transaction = transaction;
				dataAdapter.Fill(dataTable);
				result = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return result;
		}

		/// <summary>
		/// GetDataTable
		/// </summary>
		/// <param name="command"></param>
		/// <param name="parameters">parameters list, with end ,</param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		public bool GetDataTable(string command, ArrayList parameters,DataTable dataTable)
		{
			bool result = false;
			try
			{
				Open();
				SqlCommand cmd = new SqlCommand(command,connection);
				foreach (Parameter p in parameters)
					cmd.Parameters.Add(p.ConvertToSqlParameter());
				if(bInTranscation)
					cmd.Transaction = transaction;
				dataAdapter = new SqlDataAdapter(cmd);
				dataAdapter.Fill(dataTable);
				result = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return result;
		}

		/// <summary>
		/// UpdateDataSet
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		public bool UpdateDataSet(string tableName, DataSet dataSet)
		{
			bool isOk = false;
			try
			{
				// Throws if no command was cached for tableName by an earlier GetDataSet or
				// UpdateDataSet call.
				OpenConnection(tableName, this.GetCommand(tableName));
				if((dataAdapter==null))return isOk;
				dataAdapter.Update(dataSet,tableName);
				isOk = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// UpdateDataSet
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="command"></param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated")]
		public bool UpdateDataSet(string tableName, string command, DataSet dataSet)
		{
			bool isOk = false;
			try
			{
				OpenConnection(tableName,new SqlCommand(command));
				if((dataAdapter==null))return isOk;
				dataAdapter.Update(dataSet,tableName);
				isOk = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// UpdateDataSet
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="command"></param>
		/// <param name="parameters">parameters list, with end ,</param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		public bool UpdateDataSet(string tableName, string command,
			ArrayList parameters, DataSet dataSet)
		{
			bool isOk = false;
			try
			{
				SqlCommand cmd = new SqlCommand(command);
				foreach (Parameter p in parameters)
					cmd.Parameters.Add(p.ConvertToSqlParameter());
				OpenConnection(tableName,cmd);
				if((dataAdapter==null))return isOk;
				dataAdapter.Update(dataSet,tableName);
				isOk = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				if(!bKeepConnection)
				{
					Close();
				}
			}
			return isOk;
		}

		/// <summary>
		/// GetCommand
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public SqlCommand GetCommand(string tableName)
		{
			return (SqlCommand)DBHash[tableName];
		}

		/// <summary>
		/// OpenConnection
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="command"></param>
		/// <returns></returns>
		private bool OpenConnection(string tableName,SqlCommand command)
		{
			bool isOK = false;
			try
			{
				Open();
				command.Connection = connection;
				dataAdapter = new SqlDataAdapter(command);
				// A fresh adapter built from one command has only SelectCommand set; the other
				// three stay null, so only the select is enlisted here.
				if (bInTranscation)
				{
					if (dataAdapter.DeleteCommand != null)
						dataAdapter.DeleteCommand.Transaction = transaction;
					if (dataAdapter.InsertCommand != null)
						dataAdapter.InsertCommand.Transaction = transaction;
					if (dataAdapter.SelectCommand != null)
						dataAdapter.SelectCommand.Transaction = transaction;
					if (dataAdapter.UpdateCommand != null)
						dataAdapter.UpdateCommand.Transaction = transaction;
				}
				// The builder attaches to the adapter and creates insert, update and delete
				// commands when Update runs; it needs a select that returns key columns.
				SqlCommandBuilder cmdBuilder = new SqlCommandBuilder(dataAdapter);
				// Replaces any earlier command for the table, so the cache holds only the latest
				// one.
				if (DBHash.Contains(tableName))
					DBHash.Remove(tableName);
				DBHash.Add(tableName,command);
				isOK = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return isOK;
		}
		#endregion

		#region Open/Close/
		public bool Open()
		{
			bool isOk = true;
			try
			{
				// SqlConnection allows only one open reader at a time, so any open reader is
				// closed before a new command runs.
				if(dataReader!=null && !dataReader.IsClosed)dataReader.Close();
				if(connection == null)
					connection = new SqlConnection(strSource);
				if(connection.State == ConnectionState.Closed)
					connection.Open();
				isOk = true;
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return isOk;
		}

		/// <summary>
		/// CreateParameterCollection
		/// </summary>
		/// <returns></returns>
		public SqlParameterCollection CreateParameterCollection()
		{
			return new SqlCommand().Parameters;
		}

		/// <summary>
		/// GetConnector
		/// </summary>
		/// <returns></returns>
		public SqlConnection GetConnection()
		{
			return connection;
		}

		/// <summary>
		/// ShortDate
		/// </summary>
		/// <param name="aDate"></param>
		/// <returns></returns>
		public static String ShortDate(DateTime aDate)
		{
			// Uses the current culture's short date format, so the literal SQL Server accepts
			// depends on the locale.
			return  "'" + aDate.ToShortDateString() + "'";
		}

		/// <summary>
		/// get a one row table
		/// </summary>
		/// <param name="realTableName"></param>
		/// <returns></returns>
		public DataTable GetOneRowTable(string realTableName)
		{	
			DataSet ds=new DataSet();
			// Doubling ']' keeps the name inside one bracketed identifier; a null name becomes an
			// empty identifier.
			string sqlString=@"select top 1 * from [" + (realTableName ?? "").Replace("]", "]]") + "]";
			if(GetDataSet(realTableName, sqlString, ds))
				return ds.Tables[realTableName];
			else 
				return null;
		}

		/// <summary>
		/// GetTableList
		/// </summary>
		/// <returns></returns>
		public DataTable GetTableList()
		{
			DataTable dt = new DataTable();
			string sql = @"SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME";
			GetDataTable(sql, dt);

			return dt;
		}

		/// <summary>
		/// GetViewList
		/// </summary>
		/// <returns></returns>
		public DataTable GetViewList()
		{
			DataTable dt = new DataTable();
			string sql = @"SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'VIEW' ORDER BY TABLE_NAME";
			GetDataTable(sql, dt);

			return dt;
		}
		
		/// <summary>
		/// get all fields' information of the table by given table's name
		/// </summary>
		/// <param name="tableName">table name</param>
		/// <returns>DataTable</returns>
		public DataTable GetFieldsByTable(string tableName)
		{
			string command = @"SELECT * FROM ["+(tableName ?? "").Replace("]", "]]")+"]";
			return GetSchemaTable(command);
		}
		
		/// <summary>
		/// get Schema Table by command
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		public DataTable GetSchemaTable(string command)
		{
			// The reader is left open and stored in the field; the next Open or Close closes it.
			dataReader = this.ExecuteReader(command);
			if (dataReader != null)
				return dataReader.GetSchemaTable();
			else
				return null;		
		}

		/// <summary>
		/// GetStoredProcedureList
		/// </summary>
		/// <returns></returns>
		public DataTable GetStoredProcedureList()
		{
			DataTable dt = new DataTable();
			// XTYPE 'P' selects stored procedures only.
			string sql = @" SELECT * FROM SYSOBJECTS WHERE XTYPE='P' ";
			GetDataTable(sql, dt);

			return dt;
		}

		/// <summary>
		/// get Schema Table by procedure schema ,parameterList and valueList
		/// </summary>
		/// <param name="procedureName"></param>
		/// <param name="parameterList"></param>
		/// <param name="valueList"></param>
		/// <returns></returns>
		public DataTable GetSchemaTable(string procedureName, ArrayList parameterList ,ArrayList valueList)
		{
			dataReader = CallProcedureReader(procedureName, parameterList, valueList);
			if (dataReader != null)
				return dataReader.GetSchemaTable();
			else
				return null;		
		}
		
		/// <summary>
		/// get Schema Table by procedure schema and  parameterCollection
		/// </summary>
		/// <param name="procedureName"></param>
		/// <param name="parameterCollection"></param>
		/// <returns></returns>
		public DataTable GetSchemaTable(string procedureName,SqlParameterCollection parameterCollection)
		{
			dataReader = CallProcedureReader(procedureName,parameterCollection);
			if (dataReader != null)
				return dataReader.GetSchemaTable();
			else
				return null;		
		}
    	#endregion
	}
}
