/*
 * Wraps one SQL Server connection string in a stateful object that runs text commands, stored
 * procedures, data readers and DataSet fill and update. A single connection, transaction and
 * current reader are held in fields and shared by every call, and the connection is opened on
 * demand. Commands close and drop the connection afterwards unless the keep-connection flag is set
 * or a transaction is open. Transactions run in this order: EftBeginTransaction, then commands,
 * then EftCommit or EftRollBack, then EftEndTransaction or Close. Most methods catch errors, pass
 * the text to EftLogException, and return false, null or an empty result instead of throwing.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using Node.DEAdapter;
using Node.DEAdapter.Manageable;

namespace Node.DEAdapter.DB {
	/// <summary>
	/// Summary description for ClsSqlDB.
	/// </summary>
	public class ClsSqlDB : ClsManageable, IBaseDB {
		private string eftStrSource;
		/// <summary>
		/// The one connection all methods share; null means none has been made yet, or the last one
		/// was closed and dropped.
		/// </summary>
		private SqlConnection eftConn;
		/// <summary>
		/// The last reader handed out, kept so it can be closed before the next command reuses the
		/// connection.
		/// </summary>
		private SqlDataReader eftSqlDataReader;
		private SqlCommandBuilder eftCommandBuilder;
		private SqlDataAdapter eftDataAdapter;
		/// <summary>
		/// Set only by the EftBeginTransaction overloads, and cleared again by EftEndTransaction
		/// and Close.
		/// </summary>
		private SqlTransaction eftTx = null;
		/// <summary>
		/// When true, commands leave the connection open after they run; EftCallProcedureDataSet
		/// overwrites it with its own argument.
		/// </summary>
		private bool bKeepConnection = false;
		/// <summary>
		/// True from a successful begin until EftEndTransaction or Close; while true, commands
		/// enlist eftTx and the finally blocks do not close the connection.
		/// </summary>
		private bool bInTranscation  = false;
		/// <summary>
		/// Constructor
		/// </summary>
		public ClsSqlDB(string source) {
			eftStrSource = source;
		}

		public void EftKeepConnectionAfterExecute(bool isKeepConnection) {
			bKeepConnection = isKeepConnection;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~ClsSqlDB() {
			Close();
		}

		public byte EftGetDbType() {
			return ClsPhrase.ValueMSSql;
		}
		/// <summary>
		/// If a transaction already exists it is reused, so a second begin ignores the new name and
		/// returns true.
		/// </summary>
		public bool EftBeginTransaction(string transactionName) {
			try		{
				// The flag is raised before opening so the state is set up in order; the catch
				// lowers it again if opening or beginning fails.
				bInTranscation = true;
				if (eftConn == null) EftOpen();
				if (eftConn.State==ConnectionState.Closed) eftConn.Open();
				if (eftTx == null) eftTx= eftConn.BeginTransaction(transactionName);
				return true;
			} catch (Exception aException) {
				bInTranscation = false;
				EftLogException(aException.ToString());
				return false;
			}
		}
		public bool EftBeginTransaction() {
			try		{
				bInTranscation = true;
				if (eftConn == null) EftOpen();
				if (eftConn.State==ConnectionState.Closed) eftConn.Open();
				if (eftTx == null) eftTx= eftConn.BeginTransaction();
				return true;
			} catch (Exception aException) {
				bInTranscation = false;
				EftLogException(aException.ToString());
				return false;
			}
		}
		
		/// <summary>
		/// Only forgets the transaction; it neither commits nor rolls back, so call EftCommit or
		/// EftRollBack first.
		/// </summary>
		public void EftEndTransaction() {
			bInTranscation = false;
			eftTx = null;
		}

		/// <summary>
		/// With no transaction open there is nothing to commit, and the method still returns true.
		/// </summary>
		public bool EftCommit() {
			try {
				if (eftTx != null) eftTx.Commit();
				return true;
			} catch (Exception aException) {
				EftLogException(aException.ToString());
				return false;
			}
		}

		public bool EftRollBack(string transactionName) {
			try {
				if (eftTx != null) eftTx.Rollback(transactionName);
				return true;
			} catch (Exception aException) {
				EftLogException(aException.ToString());
				return false;
			}
		}

		public bool EftRollBack() {
			try {
				if (eftTx != null) eftTx.Rollback();
				return true;
			} catch (Exception aException) {
				EftLogException(aException.ToString());
				return false;
			}
		}

		/// <summary>
		/// Returns true only if the command ran without throwing; the affected row count is
		/// discarded.
		/// </summary>
		public bool EftExecuteNonQuery(string command) {
			bool retValue = false;
			try	{
				// A connection left open by the keep flag or a transaction is reused; otherwise a
				// new one is opened.
				if (eftConn == null || eftConn.State == ConnectionState.Closed) EftOpen();
				SqlCommand dbCommand = new SqlCommand(command, eftConn);
				if (bInTranscation) dbCommand.Transaction = eftTx;
				dbCommand.ExecuteNonQuery();
				retValue = true;
			}
			catch (Exception eftSqlException) {
				EftLogException(eftSqlException.ToString());
			}
			finally {
				// A connection that holds a transaction is kept until the transaction ends.
				if (!bKeepConnection && !bInTranscation) {
					if (eftConn != null)  eftConn.Close();
					eftConn = null;
				}
			}
			return retValue;
		}

		public object EftGetExecuteScaler(string command) {
			object dbObject = null;
			try	{
				if (eftConn == null || eftConn.State == ConnectionState.Closed) EftOpen();
				SqlCommand dbCommand = new SqlCommand(command, eftConn);
				if (bInTranscation) dbCommand.Transaction = eftTx;
				// ExecuteScalar gives the first column of the first row, null when there are no
				// rows and DBNull.Value for an SQL NULL. Because the catch also leaves null, a
				// null result can mean either an empty result or a failure.
				dbObject = dbCommand.ExecuteScalar();
			}
			catch (Exception eftSqlException) {
				EftLogException(eftSqlException.ToString());
			}
			finally {
				if (!bKeepConnection && !bInTranscation) {
					if (eftConn != null)  eftConn.Close();
					eftConn = null;
				}
			}
			return dbObject;
		}

		/// <summary>
		/// Uses the current keep-connection flag to choose how the reader treats the connection
		/// when it closes.
		/// </summary>
		public SqlDataReader EftGetExecuteReader(string command) {
			return EftGetExecuteReader(command,bKeepConnection);
		}

		public SqlDataReader	EftGetExecuteReader(string command, bool keepConnectWhenReaderClose) {
			try {
				if (eftConn == null) EftOpen();
				// By default a SqlConnection allows only one open reader, so the previous reader
				// is closed before a new command runs.
				if (eftSqlDataReader != null) eftSqlDataReader.Close();
				// Closing a reader opened with CloseConnection closed the connection too.
				if (eftConn.State == ConnectionState.Closed) eftConn.Open();
				SqlCommand dbCommand = new SqlCommand(command, eftConn);
				if (bInTranscation)	dbCommand.Transaction = eftTx;
				// KeyInfo leaves the connection open when the reader closes; CloseConnection
				// closes it along with the reader, and so is not used inside a transaction.
				if (keepConnectWhenReaderClose || bInTranscation)
					eftSqlDataReader=dbCommand.ExecuteReader(CommandBehavior.KeyInfo);
				else
					eftSqlDataReader=dbCommand.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (Exception eftSqlException) {
				// On failure the stored reader is cleared and the caller gets null; the connection
				// is left as it is.
				eftSqlDataReader = null;
				EftLogException(eftSqlException.ToString());
			}
			finally	{
				// Process Nothing.
			}
			return eftSqlDataReader;
		}

		/// <summary>
		/// Runs a prepared command as a stored procedure and hands back its parameter collection,
		/// so callers can read output and return values; on failure it returns null.
		/// </summary>
		private SqlParameterCollection EftCallPorcedureNonReader(SqlCommand cmd) {
			try {
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.UpdatedRowSource = UpdateRowSource.None;
				cmd.ExecuteNonQuery();
				return cmd.Parameters;
			}
			catch (Exception eftSqlException) {
				// Unlike the finally blocks in the public methods, this test looks only at
				// bKeepConnection.
				if (!bKeepConnection) {
					if (eftConn != null)  eftConn.Close();
					eftConn = null;
				}
				EftLogException(eftSqlException.ToString());
				return null;
			}
		}

		private SqlDataReader EftCallPorcedureReader(SqlCommand cmd,bool keepConnectWhenReaderClose) {
			try {
				cmd.CommandType = CommandType.StoredProcedure;
				// Output parameter values of a procedure read through a reader become available
				// only after that reader is closed.
				cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;
				if (keepConnectWhenReaderClose || bInTranscation)
					return cmd.ExecuteReader(CommandBehavior.KeyInfo);
				else
					return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch (Exception eftSqlException) {
				// Any failure here closes and drops the shared connection, whatever the keep and
				// transaction flags are.
				if (eftConn != null)  eftConn.Close();
				eftConn = null;
				EftLogException(eftSqlException.ToString());
				return null;
			}
			finally {
			}
		}

		public DataSet EftCallProcedureDataSet(string procedurename,ArrayList parameterList, ArrayList valueList) {
			return EftCallProcedureDataSet(procedurename,parameterList,valueList,false);
		}
		public DataSet EftCallProcedureDataSet(string procedurename,ArrayList parameterList, ArrayList valueList,bool keepConnectWhenReaderClose) {
			int i = 0;
			SqlCommand sqlCommand = new SqlCommand();
			sqlCommand.CommandText = procedurename;
			sqlCommand.CommandType = CommandType.StoredProcedure;
			// The caller's own parameter objects are added, not clones. A SqlParameter can belong
			// to only one collection, so the same objects cannot be used in a second command until
			// they are removed from this one.
			foreach (SqlParameter aParam in parameterList) {
				sqlCommand.Parameters.Add(aParam);
			}
			foreach (object aValue in valueList) {
				sqlCommand.Parameters[i++].Value = aValue;
			}		
			return EftCallProcedureDataSet(sqlCommand,keepConnectWhenReaderClose);
		}

		public DataSet EftCallProcedureDataSet(SqlCommand cmd) {
			return EftCallProcedureDataSet(cmd,false);
		}
		public DataSet EftCallProcedureDataSet(SqlCommand cmd,bool keepConnectWhenReaderClose) {
			// The argument is stored in the shared flag and stays in force for later calls; the
			// shorter overloads pass false, which turns keeping off.
			bKeepConnection = keepConnectWhenReaderClose;
			if (eftConn == null || eftConn.State == ConnectionState.Closed) EftOpen();
			DataSet retDataSet = new DataSet();
			try {
				cmd.Connection = eftConn;
				if (bInTranscation) cmd.Transaction = eftTx;
				SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(cmd);
				// Fill adds one table to the DataSet for each result set; on failure the caller
				// gets the empty or partly filled DataSet, not null.
				sqlDataAdapter.Fill(retDataSet);
			}
			catch (Exception eftException) {
				EftLogException(eftException.ToString());
			}
			finally {
				if (!bKeepConnection && !bInTranscation) {
					if (eftConn != null)  eftConn.Close();
					eftConn = null;
				}
			}
			return retDataSet;
		}
		
		public SqlParameterCollection EftCallProcedureNonQuery(string procedureName, SqlParameterCollection parameterCollection) {
			try {
				if (eftConn == null || eftConn.State == ConnectionState.Closed) EftOpen();
				SqlCommand dbCommand = new SqlCommand(procedureName, eftConn);
				if (bInTranscation) dbCommand.Transaction = eftTx;
				foreach (SqlParameter aParameter in parameterCollection) {
					// Clones are added so the caller's collection is left unchanged and can be
					// reused; output values must be read from the returned collection, not from
					// the one passed in.
					dbCommand.Parameters.Add((SqlParameter)((ICloneable)aParameter).Clone());
				}
				return EftCallPorcedureNonReader(dbCommand);
			}
			catch (Exception eftException) {
				EftLogException(eftException.ToString());
				return null;
			}
			finally {
				if (!bKeepConnection && !bInTranscation) {
					if (eftConn != null)  eftConn.Close();
					eftConn = null;
				}
			}
		}

		/// <summary>
		/// Same as the overload above, except that the caller's parameter objects are added
		/// directly and values are assigned by position.
		/// </summary>
		public SqlParameterCollection EftCallProcedureNonQuery(string procedureName, ArrayList parameterList, ArrayList valueList) {
			int i = 0;
			try {
				if (eftConn == null || eftConn.State == ConnectionState.Closed) EftOpen();
				SqlCommand dbCommand = new SqlCommand(procedureName, eftConn);
				if (bInTranscation) dbCommand.Transaction = eftTx;
				dbCommand.CommandType = CommandType.StoredProcedure;
				foreach (SqlParameter aParameter in parameterList) {
					dbCommand.Parameters.Add(aParameter);
				}
				foreach (object aValue in valueList) {
					dbCommand.Parameters[i].Value = aValue;
					i++;
				}
				return EftCallPorcedureNonReader(dbCommand);
			}
			catch (Exception eftException) {
				if (eftConn != null)  eftConn.Close();
				eftConn = null;
				EftLogException(eftException.ToString());
				return null;
			}
			finally {
				if (!bKeepConnection && !bInTranscation) {
					if (eftConn != null)  eftConn.Close();
					eftConn = null;
				}
			}
		}

		/// <summary>
		/// Despite the name, it runs as a non-query and returns only the parameter collection, not
		/// a scalar value.
		/// </summary>
		public SqlParameterCollection EftCallProcedureExecuteScaler(string procedureName, SqlParameterCollection parameterCollection) {
			return EftCallProcedureNonQuery(procedureName, parameterCollection);
		}

		public SqlParameterCollection EftCallProcedureExecuteScaler(string procedureName, ArrayList parameterList, ArrayList valueList) {
			return EftCallProcedureNonQuery(procedureName, parameterList, valueList);
		}

		public SqlDataReader EftCallProcedureGetExecuteReader(string procedureName, SqlParameterCollection parameterCollection) {
			return EftCallProcedureGetExecuteReader(procedureName, parameterCollection,false);
		}

		/// <summary>
		/// Outside a transaction, Close drops any earlier reader and connection, and EftOpen then
		/// makes a fresh connection.
		/// </summary>
		public SqlDataReader EftCallProcedureGetExecuteReader(string procedureName, SqlParameterCollection parameterCollection,bool keepConnectWhenReaderClose) {
			try {
				// Outside a transaction each call starts on a new connection, which also throws
				// away any reader left from before.
				if (!bInTranscation) Close();
				EftOpen();
				// Inside a transaction the connection is kept, so an earlier reader on it must be
				// closed before this command can run.
				if (eftSqlDataReader != null) eftSqlDataReader.Close();
				SqlCommand dbCommand = new SqlCommand(procedureName, eftConn);
				if (bInTranscation) dbCommand.Transaction = eftTx;
				dbCommand.CommandType = CommandType.StoredProcedure;
				foreach (SqlParameter aParameter in parameterCollection) {
					dbCommand.Parameters.Add((SqlParameter)((ICloneable)aParameter).Clone());
				}
				// Stored so that the next reader call, or Close, can close it; the caller gets the
				// same reader object.
				eftSqlDataReader = EftCallPorcedureReader(dbCommand, keepConnectWhenReaderClose);
				return eftSqlDataReader;
			}
			catch (Exception eftException) {
				EftLogException(eftException.ToString());
				return null;
			}
		}

		public SqlDataReader EftCallProcedureGetExecuteReader(string procedureName, ArrayList parameterList, ArrayList valueList) {
			return EftCallProcedureGetExecuteReader(procedureName, parameterList, valueList,bKeepConnection);
		}
		
		public SqlDataReader EftCallProcedureGetExecuteReader(string procedureName, ArrayList parameterList, ArrayList valueList,bool keepConnectWhenReaderClose) {
			int i = 0;
			try {
				if (!bInTranscation) Close();
				EftOpen();
				if (eftSqlDataReader != null) eftSqlDataReader.Close();
				SqlCommand dbCommand = new SqlCommand(procedureName, eftConn);
				if (bInTranscation) dbCommand.Transaction = eftTx;
				dbCommand.CommandType = CommandType.StoredProcedure;
				foreach (SqlParameter aParameter in parameterList) {
					dbCommand.Parameters.Add(aParameter);
				}
				foreach (Object aValue in valueList) {
					dbCommand.Parameters[i].Value = aValue;
					i ++;
				}
				eftSqlDataReader = EftCallPorcedureReader(dbCommand, keepConnectWhenReaderClose);
				return eftSqlDataReader;
			}
			catch (Exception eftException) {
				EftLogException(eftException.ToString());
				return null;
			}
		}

		/// <summary>
		/// Resets all shared state. The transaction reference is dropped without a commit, and
		/// closing the SqlConnection rolls back any transaction still pending on it.
		/// </summary>
		public void Close() {
			try	{
				bInTranscation  = false;
				if (eftTx != null) eftTx = null;
				if (eftSqlDataReader != null) {
					eftSqlDataReader.Close();
					eftSqlDataReader=null;
				}
				if (eftConn != null) {
					eftConn.Close();
					eftConn = null;
				}
			}
			catch (Exception SqlException) {
				// Repeats the cleanup so the fields are reset even if closing the reader or the
				// connection threw part way through.
				bInTranscation  = false;
				if (eftTx != null) eftTx = null;
				if (eftSqlDataReader != null) eftSqlDataReader.Close();
				eftSqlDataReader = null;
				if (eftConn != null) eftConn.Close();
				eftConn = null;
				EftLogException(SqlException.ToString());
			}
			finally	{
				// Process Nothing.
			}
		}

		/// <summary>
		/// Fills dataSet under tableName and returns whether that worked; the finally block runs
		/// even on the early return below.
		/// </summary>
		public bool EftGetDataSet(string tableName, string command, DataSet dataSet) {
			bool retValue = false;
			try {
				if (EftOpenConnection(tableName, command)) {
					if (eftDataAdapter == null) return false;
					eftDataAdapter.Fill(dataSet, tableName);
					retValue = true;
				}
			}
			catch (Exception aException) {
				if (eftConn != null)  eftConn.Close();
				eftConn = null;
				EftLogException(aException.ToString());
				retValue = false;
			}
			finally {
				if (!bKeepConnection && !bInTranscation) {
					Close();
				}
			}
			return retValue;
		}

		public bool EftUpdateDataSet(string tableName, DataSet dataSet) {
			bool retValue = false;
			try {
				// Reuses the command given to EftSet under this table name by an earlier
				// EftOpenConnection call, so the table must have been loaded or updated before.
				if (!EftOpenConnection(tableName, EftGetCommand(tableName))) return false;
				// Writes the DataSet changes back with the insert, update and delete commands that
				// the SqlCommandBuilder makes from the select, which needs the select to return
				// key or unique column information.
				eftDataAdapter.Update(dataSet, tableName);
				return true;
			}
			catch (Exception aException) {
				if (eftConn != null)  eftConn.Close();
				eftConn = null;
				EftLogException(aException.ToString());
				retValue = false;
			}
			finally {
				if (!bKeepConnection && !bInTranscation) {
					Close();
				}
			}
			return retValue;
		}

		/// <summary>
		/// Same as the overload above, but with the select command supplied by the caller and
		/// recorded again under tableName.
		/// </summary>
		public bool EftUpdateDataSet(string tableName, string command, DataSet dataSet) {
			bool retValue = false;
			try	{
				if (!EftOpenConnection(tableName, command)) return false;
				eftDataAdapter.Update(dataSet, tableName);
				return true;
			}
			catch (Exception aException) {
				if (eftConn != null)  eftConn.Close();
				eftConn = null;
				EftLogException(aException.ToString());
				retValue = false;
			}
			finally {
				if (!bKeepConnection && !bInTranscation) {
					Close();
				}
			}
			return retValue;
		}

		public string EftGetCommand(string tableName) {
			return (string)EftGet(tableName);
		}

		/// <summary>
		/// Opens the shared connection and builds a new adapter and command builder for the given
		/// select text, replacing the ones kept in fields. It returns false after logging if any
		/// step throws.
		/// </summary>
		private bool EftOpenConnection(string tableName, string command) {
			bool result = false;
			try {
				if (eftConn == null) eftConn = new SqlConnection(eftStrSource);
				if (eftConn.State==ConnectionState.Closed) eftConn.Open();
				eftDataAdapter = new SqlDataAdapter(command, eftConn);
				// Append Transaction to Commands
				if (bInTranscation) {
					// Only the adapter commands that already exist at this point get the
					// transaction.
					if (eftDataAdapter.DeleteCommand != null) eftDataAdapter.DeleteCommand.Transaction = eftTx;
					if (eftDataAdapter.InsertCommand != null) eftDataAdapter.InsertCommand.Transaction = eftTx;
					if (eftDataAdapter.SelectCommand != null) eftDataAdapter.SelectCommand.Transaction = eftTx;
					if (eftDataAdapter.UpdateCommand != null) eftDataAdapter.UpdateCommand.Transaction = eftTx;
				}
				// The builder is attached to the adapter and supplies its insert, update and
				// delete commands when Update runs.
				eftCommandBuilder = new SqlCommandBuilder(eftDataAdapter);
				// add to the hashtable
				EftSet(tableName, command);
				result = true;
			}
			catch (Exception SqlException) {
				result = false;
				EftLogException(SqlException.ToString());
			}
			return result;
		}
		/// <summary>
		/// Returns false on failure, but most callers ignore the result and go on to use eftConn.
		/// </summary>
		public bool EftOpen() {
			bool bRet = true;
			try	{
				if (eftConn == null) eftConn = new SqlConnection(eftStrSource);
				if (eftConn.State==ConnectionState.Closed) eftConn.Open();
				bRet = true;
			}
			catch (Exception SqlException) {
				bRet = false;
				EftLogException(SqlException.ToString());
			}
			return bRet;
		}
		/// <summary>
		/// Gives an empty SqlParameterCollection to fill and pass to the procedure methods that
		/// take a collection, whose parameters are cloned.
		/// </summary>
		public SqlParameterCollection EftCreateParameterCollection() {
			return new SqlCommand().Parameters;
		}
		public SqlConnection EftGetSqlConnection() {
			return eftConn;
		}
		
		//Utk mentransfer DateTime Ke SQl
		//Format MS SQl ToShortDateString()
		public string EftShortDate(DateTime aDate) {
			// The date text follows the current thread culture and is wrapped in single quotes so
			// it can go straight into SQL text.
			return "'"+aDate.ToShortDateString()+"'"; 
		}
		/// <summary>
		/// The string is returned unchanged, so the caller must already have formatted and quoted
		/// it.
		/// </summary>
		public string EftShortDate(string aDate) {
			return aDate; 
		}
		/// <summary>
		/// Reads at most one row, which is enough to get the table's columns. For example, "Orders"
		/// runs "select top 1 * from Orders" into a DataSet table named "__Eft_Orders". It returns
		/// null if the fill fails.
		/// </summary>
		public DataTable EftGetOneRowTable(string realTableName) {
			DataSet dataSet = new DataSet();
			string sql = "select top 1 * from "+realTableName;
			// The prefix keeps this table's name, and the command stored under it, apart from a
			// normal EftGetDataSet call made with the real table name.
			if (EftGetDataSet("__Eft_"+realTableName,sql,dataSet)) return dataSet.Tables["__Eft_"+realTableName];
			else return null;
		}
	}
}
