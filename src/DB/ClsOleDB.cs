/*
 * Wraps one OleDb connection, built from the source string given to the constructor, and runs SQL
 * text, stored procedures, and DataSet fills and updates through it. The connection, the current
 * transaction, the last reader and the last data adapter live in fields that all methods share.
 * Each method opens the connection when it needs it. Unless EftKeepConnectionAfterExecute(true)
 * was called or a transaction is running, most methods close the connection again before
 * returning. After EftBeginTransaction, commands are enlisted in eftTx until EftEndTransaction or
 * Close clears it, and most failures are logged through EftLogException and reported as false or
 * null rather than thrown.
 */
namespace Node.DEAdapter.DB
{
	using System;
	using System.Data;
	using System.Data.OleDb;
	using System.Collections;
	using System.Globalization;
	using Node.DEAdapter.Manageable;
	/// <summary>
	/// OleDb database access class. 
	/// </summary>
	public class ClsOleDB : ClsManageable,IBaseDB
	{
		/// <summary>
		/// Column names used, in order, by the generated INSERT and UPDATE text; the value for
		/// position i is read from aRow[i], so the row's columns must follow the same order. Filled
		/// by EftGetSelectCommandColNames.
		/// </summary>
		protected string[] eftSelCols;
		/// <summary>
		/// Copy of the real table's columns without rows, from EftGetOneRowTable; used to list the
		/// columns when the SELECT text uses *.
		/// </summary>
		protected DataTable eftTmpTable;
		/// <summary>
		/// Upper-cased table name parsed from the SELECT text; empty when the FROM part lists
		/// several tables, and then the Get*Command methods return empty text.
		/// </summary>
		protected string eftRealTableName = "";
		/// <summary>
		/// WHERE clause of the SELECT text in its original case, including the WHERE word; appended
		/// to generated UPDATE and DELETE text so they stay within the same rows.
		/// </summary>
		protected string eftWhereTxt = "";

		#region Constructors

		private string eftStrSource;
		private OleDbConnection eftConn;
		private OleDbDataReader eftDataReader;
		private OleDbCommandBuilder eftCommandBuilder;
		private OleDbDataAdapter eftDataAdapter;

		private OleDbTransaction eftTx = null;
		/// <summary>
		/// When true, commands leave the connection open after they finish, and readers from the
		/// one-argument reader overloads keep it open when closed.
		/// </summary>
		private bool bKeepConnection = false;
		/// <summary>
		/// Set by EftBeginTransaction; while true, commands get eftTx and the connection is not
		/// closed after each call.
		/// </summary>
		private bool bInTranscation = false;

		public ClsOleDB(string source)
		{
			eftStrSource = source;
		}
		public void EftKeepConnectionAfterExecute(bool isKeepConnection)
		{
			bKeepConnection = isKeepConnection;
		}
		#endregion

		#region EftClose()
		~ClsOleDB()
		{
			Close();
		}
		#endregion

		#region OleDB method implementations
		public byte EftGetDbType()
		{
			return ClsPhrase.ValueUnknown;
		}

		/// <summary>
		/// The flag is set before opening so a failure can put it back. The name is not passed to
		/// the provider, and the steps match the overload without it. If eftTx is already set, that
		/// transaction is reused and no second one is started.
		/// </summary>
		public bool EftBeginTransaction(string transactionName)
		{
			try
			{
				bInTranscation = true;
				if(eftConn==null)
					EftOpen();
				if(eftConn.State == ConnectionState.Closed)
					eftConn.Open();
				if(eftTx==null)
					eftTx = eftConn.BeginTransaction();
				return true;
			}
			catch(Exception e)
			{
				bInTranscation = false;
				EftLogException(e.ToString());
				return false;
			}
		}
		public bool EftBeginTransaction()
		{
			try
			{
				bInTranscation = true;
				if(eftConn==null)
					EftOpen();
				if(eftConn.State == ConnectionState.Closed)
					eftConn.Open();
				if(eftTx==null)
					eftTx = eftConn.BeginTransaction();
				return true;
			}
			catch(Exception e)
			{
				bInTranscation = false;
				EftLogException(e.ToString());
				return false;
			}
		}
		/// <summary>
		/// Neither commits nor rolls back, so call EftCommit or EftRollBack first. Until this is
		/// called, bInTranscation stays true after a commit and the connection stays open.
		/// </summary>
		public void EftEndTransaction()
		{
			bInTranscation = false;
			eftTx = null;
		}
		/// <summary>
		/// Also returns true when no transaction was started, since there is then nothing to
		/// commit.
		/// </summary>
		public bool EftCommit()
		{
			try
			{
				if(eftTx!=null)
					eftTx.Commit();
				return true;
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return false;
			}
		}
		/// <summary>
		/// The name is not used; rolls back eftTx like the overload without it.
		/// </summary>
		public bool EftRollBack(string transactionName)
		{
			try
			{
				if(eftTx!=null)
					eftTx.Rollback();
				return true;
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return false;
			}
		}
		public bool EftRollBack()
		{
			try
			{
				if(eftTx!=null)
					eftTx.Rollback();
				return true;
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return false;
			}
		}
		/// <summary>
		/// Execute non query sql string
		/// </summary>
		/// <param name="command">Sql string</param>
		/// <returns>if success, return true; else, return false</returns>
		public bool EftExecuteNonQuery(string command)
		{
			bool retVal = false;
			try
			{
				// Reopens when an earlier call closed and dropped the connection.
				if(eftConn==null || eftConn.State == ConnectionState.Closed)
					EftOpen();

				OleDbCommand cmd = new OleDbCommand(command,eftConn);
				// OleDb refuses to run a command on a connection with a pending transaction unless
				// the command carries that transaction.
				if(bInTranscation)
					cmd.Transaction = eftTx;
				cmd.ExecuteNonQuery();
				retVal = true;
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
			}
			finally
			{
				// A connection that holds a transaction is kept until the transaction ends.
				if(!bKeepConnection && !bInTranscation)
				{
					if(eftConn!=null)
						eftConn.Close();
					eftConn = null;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Returns the first column of the first row. The result is null both when the query fails
		/// and when it returns no rows, and DBNull when that value is a database null.
		/// </summary>
		public object EftGetExecuteScaler(string command)
		{
			object retVal = null;
			try
			{
				if(eftConn==null || eftConn.State == ConnectionState.Closed)
					EftOpen();

				OleDbCommand cmd = new OleDbCommand(command,eftConn);
				if(bInTranscation)
					cmd.Transaction = eftTx;
				retVal = cmd.ExecuteScalar();
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());

			}
			finally
			{
				if(!bKeepConnection && !bInTranscation)
				{
					if(eftConn!=null)
						eftConn.Close();
					eftConn = null;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Get sql data reader of given string
		/// </summary>
		/// <param name="command">sequal string</param>
		/// <returns>sql data reader</returns>
		public OleDbDataReader EftGetExecuteReader(string command)
		{
			// Uses the keep-connection setting for the reader: with it false, closing the reader
			// also closes the connection.
			return EftGetExecuteReader(command,bKeepConnection);
		}
		/// <summary>
		/// Get sql data reader of given string
		/// </summary>
		/// <param name="command">sequal string</param>
		/// <returns>sql data reader</returns>
		public OleDbDataReader EftGetExecuteReader(string command,bool keepConnectWhenReaderClose)
		{
			try
			{
				if(eftConn==null)
					EftOpen();
				// Only one reader is kept, and an OleDb connection allows only one open reader, so
				// a reader from an earlier call is closed here even if its caller still holds it.
				if (eftDataReader!=null)
					eftDataReader.Close();
				// Closing a reader opened with CloseConnection closed the connection too.
				if(eftConn.State == ConnectionState.Closed)
					eftConn.Open();
				OleDbCommand cmd = new OleDbCommand(command,eftConn);
				if(bInTranscation)
					cmd.Transaction = eftTx;
				// KeyInfo leaves the connection open after the reader closes, which a running
				// transaction needs; CloseConnection ties the connection's life to the reader. The
				// reader stays in eftDataReader so Close and the next reader call can close it.
				if(keepConnectWhenReaderClose || bInTranscation)
					eftDataReader = cmd.ExecuteReader(CommandBehavior.KeyInfo);
				else
					eftDataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch(Exception e)
			{
				eftDataReader = null;
				EftLogException(e.ToString());
			}
			return eftDataReader;
		}
		/// <summary>
		/// Runs a command already given its connection, transaction and parameters. It returns the
		/// command's parameter collection so that output and return values can be read, or null on
		/// failure.
		/// </summary>
		private OleDbParameterCollection EftCallPorcedureNonReader(OleDbCommand cmd)
		{
			try
			{
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.UpdatedRowSource = UpdateRowSource.None;
				cmd.ExecuteNonQuery();
				return cmd.Parameters;
			}
			catch(Exception e)
			{
				if(!bKeepConnection)
				{
					if(eftConn!=null)
						eftConn.Close();
					eftConn = null;
				}
				EftLogException(e.ToString());
				return null;
			}
		}
		/// <summary>
		/// On failure, closes and drops the connection whatever the keep-connection setting, and
		/// returns null. With CloseConnection, the caller's closing of the reader also closes
		/// eftConn, which later calls reopen.
		/// </summary>
		private OleDbDataReader EftCallPorcedureReader(OleDbCommand cmd,bool keepConnectWhenReaderClose)
		{
			try
			{
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;
				if(keepConnectWhenReaderClose || bInTranscation)
					return cmd.ExecuteReader(CommandBehavior.KeyInfo);
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch(Exception e)
			{
				if(eftConn!=null)
					eftConn.Close();
				eftConn = null;
				EftLogException(e.ToString());
				return null;
			}
		}

		public DataSet EftCallProcedureDataSet(string procedurename, ArrayList parameterList, ArrayList valueList)
		{
			return EftCallProcedureDataSet( procedurename,parameterList,valueList,false);
		}
		/// <summary>
		/// Value i is assigned to parameter i, so the two lists must line up; a value with no
		/// parameter at its position throws out of this method, since nothing here catches it. The
		/// parameter objects are added as they are, so they belong to this command afterwards.
		/// </summary>
		public DataSet EftCallProcedureDataSet(string procedurename, ArrayList parameterList, ArrayList valueList,bool keepConnectWhenReaderClose)
		{
			int i=0;
			OleDbCommand cmd = new OleDbCommand();
			
			cmd.CommandText=procedurename;
			cmd.CommandType=CommandType.StoredProcedure;

			foreach(OleDbParameter parm in parameterList)
			{
				cmd.Parameters.Add(parm);
			}

			foreach(object value in valueList)
			{
				cmd.Parameters[i++].Value=value;
			}
			return EftCallProcedureDataSet(cmd,keepConnectWhenReaderClose);
		}

		public DataSet EftCallProcedureDataSet(OleDbCommand cmd)
		{
			return EftCallProcedureDataSet(cmd,false);
		}

		/// <summary>
		/// The open happens before the try, so a failed open is logged by EftOpen and the fill then
		/// fails on the missing or closed connection. On failure the DataSet is returned as far as
		/// it was filled, possibly empty, and never null; Fill adds one table per result set.
		/// </summary>
		public DataSet EftCallProcedureDataSet(OleDbCommand cmd,bool keepConnectWhenReaderClose)
		{
			if(eftConn==null || eftConn.State == ConnectionState.Closed)
				EftOpen();

			DataSet returnDS = new DataSet();
			try
			{
				cmd.Connection = eftConn;
				if(bInTranscation)
					cmd.Transaction = eftTx;
				OleDbDataAdapter dataAdapter = new OleDbDataAdapter(cmd);
				dataAdapter.Fill(returnDS);
				return returnDS;
			}	
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return returnDS;
			}
			finally
			{
				if(!bKeepConnection && !bInTranscation)
				{
					if(eftConn!=null)
						eftConn.Close();
					eftConn = null;
				}
			}
		}
	
		/// <summary>
		/// Each parameter is cloned before it is added, because an OleDbParameter can belong to
		/// only one collection. The caller's collection therefore stays reusable, but output values
		/// appear only in the returned collection.
		/// </summary>
		public OleDbParameterCollection EftCallProcedureNonQuery(string procedureName, OleDbParameterCollection parameterCollection)
		{
			try
			{
				if(eftConn==null || eftConn.State == ConnectionState.Closed)
					EftOpen();
				OleDbCommand cmd = new OleDbCommand(procedureName,eftConn);
				if(bInTranscation)
					cmd.Transaction = eftTx;
				foreach(OleDbParameter parm in parameterCollection)
					cmd.Parameters.Add((OleDbParameter)((ICloneable)parm).Clone());

				return EftCallPorcedureNonReader(cmd);
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return null;
			}
			finally
			{
				if(!bKeepConnection && !bInTranscation)
				{
					if(eftConn!=null)
						eftConn.Close();
					eftConn = null;
				}
			}
		}

		/// <summary>
		/// List parameters are added directly, so each object can sit in only one command's
		/// collection at a time. Value i goes to parameter i, and extra values throw and are
		/// logged.
		/// </summary>
		public OleDbParameterCollection EftCallProcedureNonQuery(string procedureName, ArrayList parameterList, ArrayList valueList)
		{
			int parmCounter = 0;
			try
			{
				if(eftConn==null || eftConn.State == ConnectionState.Closed)
					EftOpen();
				OleDbCommand cmd = new OleDbCommand(procedureName,eftConn);
				if(bInTranscation)
					cmd.Transaction = eftTx;
				cmd.CommandType=CommandType.StoredProcedure;
				foreach(OleDbParameter parm in parameterList)
				{
					cmd.Parameters.Add(parm);
				}

				foreach(object value in valueList)
				{
					cmd.Parameters[parmCounter].Value=value;
					parmCounter++;
				}
				return EftCallPorcedureNonReader(cmd);
			}
			catch(Exception e)
			{
				if(eftConn!=null)
					eftConn.Close();
				eftConn = null;
				EftLogException(e.ToString());
				return null;
			}
			finally
			{
				if(!bKeepConnection && !bInTranscation)
				{
					if(eftConn!=null)
						eftConn.Close();
					eftConn = null;
				}
			}
		}
	
		/// <summary>
		/// Runs the procedure as a non-query; any result comes back only through output or return
		/// parameters in the returned collection.
		/// </summary>
		public OleDbParameterCollection EftCallProcedureExecuteScaler(string procedureName, OleDbParameterCollection parameterCollection)
		{
			return EftCallProcedureNonQuery(procedureName,parameterCollection);
		}

		public OleDbParameterCollection EftCallProcedureExecuteScaler(string procedureName, ArrayList parameterList, ArrayList valueList)
		{
			return EftCallProcedureNonQuery(procedureName,parameterList,valueList);

		}
	
		public OleDbDataReader EftCallProcedureGetExecuteReader(string procedureName, OleDbParameterCollection parameterCollection)
		{
			return EftCallProcedureGetExecuteReader(procedureName,parameterCollection,false);
		}

		/// <summary>
		/// This overload defaults to closing the connection along with the reader, while the list
		/// overload defaults to the keep-connection setting. The reader is kept in eftDataReader,
		/// so the next reader call or Close closes it.
		/// </summary>
		public OleDbDataReader EftCallProcedureGetExecuteReader(string procedureName, OleDbParameterCollection parameterCollection,bool keepConnectWhenReaderClose)
		{
			try
			{
				// Outside a transaction each call starts on a new connection.
				if(!bInTranscation)
					Close();
				EftOpen();
				// During a transaction the same connection is reused, and OleDb allows one open
				// reader per connection, so the earlier reader must be closed first.
				if (eftDataReader!=null)
					eftDataReader.Close();
				OleDbCommand cmd = new OleDbCommand(procedureName,eftConn);
				if(bInTranscation)
					cmd.Transaction = eftTx;
				cmd.CommandType=CommandType.StoredProcedure;
				foreach(OleDbParameter parm in parameterCollection)
					cmd.Parameters.Add((OleDbParameter)((ICloneable)parm).Clone());

				eftDataReader = EftCallPorcedureReader(cmd,keepConnectWhenReaderClose);
				return 	eftDataReader;
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return null;
			}
		}

		public OleDbDataReader EftCallProcedureGetExecuteReader(string procedureName, ArrayList parameterList, ArrayList valueList)
		{
			return EftCallProcedureGetExecuteReader(procedureName, parameterList,valueList,bKeepConnection);
		}

		/// <summary>
		/// Same steps as the collection overload, except that list parameters are added without
		/// cloning and values are assigned by position.
		/// </summary>
		public OleDbDataReader EftCallProcedureGetExecuteReader(string procedureName, ArrayList parameterList, ArrayList valueList,bool keepConnectWhenReaderClose)
		{
			int parmCounter = 0;
			try
			{
				if(!bInTranscation)
					Close();
				EftOpen();
				if (eftDataReader!=null)
					eftDataReader.Close();
				OleDbCommand cmd = new OleDbCommand(procedureName,eftConn);
				if(bInTranscation)
					cmd.Transaction = eftTx;
				cmd.CommandType=CommandType.StoredProcedure;
				foreach(OleDbParameter parm in parameterList)
				{
					cmd.Parameters.Add(parm);
				}
				foreach(object value in valueList)
				{
					cmd.Parameters[parmCounter].Value=value;
					parmCounter++;
				}
				eftDataReader = EftCallPorcedureReader(cmd,keepConnectWhenReaderClose);
				return 	eftDataReader;
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return null;
			}
		}

		#endregion

		#region Close
		/// <summary>
		/// Close all connection and readers
		/// </summary>
		public void Close()
		{
			try
			{
				// Clearing the transaction fields first means later commands are no longer
				// enlisted; closing the connection rolls back a transaction still pending on it.
				bInTranscation = false;
				if(eftTx!=null)
					eftTx = null;
				if(eftConn!=null)
				{
					eftConn.Close();
					eftConn = null;
				}
				if(eftDataReader!=null)
				{
					eftDataReader.Close();
					eftDataReader = null;
				}
			}
			catch(Exception e)
			{
				// Repeats each step so that the fields are cleared even when closing failed
				// part-way.
				bInTranscation = false;
				if(eftTx!=null)
					eftTx = null;
				if(eftConn!=null)
					eftConn.Close();
				eftConn = null;
				if(eftDataReader!=null)
					eftDataReader.Close();
				eftDataReader = null;
				EftLogException(e.ToString());
			}
		}
		#endregion

		#region Open dataset

		/// <summary>
		/// Builds a fresh adapter for the command and stores the command under tableName for later
		/// updates. It then fills the table named tableName in dataSet, adding rows to that table
		/// if it already exists. Returns false when the connection could not be opened or the fill
		/// failed.
		/// </summary>
		public bool EftGetDataSet(string tableName,string command,DataSet dataSet)
		{
			bool retVal = false;
			try
			{
				if(EftOpenConnection(tableName,command))
				{
					if(eftDataAdapter==null)
						return false;
					eftDataAdapter.Fill(dataSet,tableName);
					retVal = true;
				}
			}
			catch(Exception e)
			{
				if(eftConn!=null)
					eftConn.Close();
				eftConn=null;
				EftLogException(e.ToString());
				retVal = false;
			}
			finally
			{
				if(!bKeepConnection && !bInTranscation)
				{
					Close();
				}
			}
			return retVal;
		}
		#endregion 

		#region Update dataset

		/// <summary>
		/// Update dataset (the select command of datatable in dataset must be set as 
		/// select * from specifyed table)
		/// Automaticly build insert,modified and delete command only
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		public bool EftUpdateDataSet(string tableName,DataSet dataSet)
		{
			bool retVal = true;
			string errorSql="";
			try
			{
				// Reuses the SELECT text stored for this table by an earlier EftOpenConnection,
				// for example through EftGetDataSet. EftParseSelectCommandText then derives the
				// table name, WHERE text and column list from it.
				EftOpenConnection(tableName,EftGetCommand(tableName));
				EftParseSelectCommandText();
				// EftGetOneRowTable, run during parsing, replaces the adapter's SELECT text, so
				// the stored text is put back here.
				eftDataAdapter.SelectCommand.CommandText = EftGetCommand(tableName);
				
				// Only these three command objects are used below; their text and parameters are
				// rebuilt for every row.
				if(eftDataAdapter.InsertCommand==null)
					eftDataAdapter.InsertCommand = new OleDbCommand();
				if(eftDataAdapter.UpdateCommand==null)
					eftDataAdapter.UpdateCommand = new OleDbCommand();
				if(eftDataAdapter.DeleteCommand==null)
					eftDataAdapter.DeleteCommand = new OleDbCommand();
				if(bInTranscation)
				{
					eftDataAdapter.InsertCommand.Transaction = eftTx;
					eftDataAdapter.UpdateCommand.Transaction = eftTx;
					eftDataAdapter.DeleteCommand.Transaction = eftTx;
				}

				DataRow[] changedrows = null;
				DataTable aTable;
				// GetChanges returns copies; AcceptChanges on the original table after writing
				// keeps a later update from resending these rows.
				if (dataSet.Tables[tableName].GetChanges(DataRowState.Added)!=null)
				{
					// One INSERT runs per added row, with text and parameters from
					// EftGetInsertCommand.
					changedrows = dataSet.Tables[tableName].GetChanges(DataRowState.Added).Select();
					eftDataAdapter.InsertCommand.Connection = eftConn;
					foreach (DataRow aRow in changedrows)
					{
						errorSql = EftGetInsertCommand(aRow);
                        eftDataAdapter.InsertCommand.CommandText = errorSql;
						if(eftConn.State ==ConnectionState.Closed)
							eftConn.Open();
						eftDataAdapter.InsertCommand.ExecuteNonQuery();
					}
				}
				if (
					 dataSet.Tables[tableName].GetChanges(DataRowState.Modified)!=null 
					 || dataSet.Tables[tableName].GetChanges(DataRowState.Deleted)!=null
					)
				{
					// The inner catch rethrows unchanged, so the outer catch logs the failure.
					// Rows already written stay written unless a surrounding transaction is rolled
					// back.
					try
					{
						if (dataSet.Tables[tableName].GetChanges(DataRowState.Modified)!=null)
						{
							changedrows = dataSet.Tables[tableName].GetChanges(DataRowState.Modified).Select();
							eftDataAdapter.UpdateCommand.Connection = eftConn;
							foreach (DataRow aRow in changedrows)
							{
								errorSql = EftGetUpdateCommand(aRow);
                                eftDataAdapter.UpdateCommand.CommandText = errorSql;
								if(eftConn.State ==ConnectionState.Closed)
									eftConn.Open();
								eftDataAdapter.UpdateCommand.ExecuteNonQuery();
							}
						}
						if (dataSet.Tables[tableName].GetChanges(DataRowState.Deleted)!=null)
						{
							// A deleted row's current values cannot be read, so RejectChanges on
							// the copied row restores them for reading the key. Delete then marks
							// the copy deleted again, and the original table is not affected.
							aTable = dataSet.Tables[tableName].GetChanges(DataRowState.Deleted);
							eftDataAdapter.DeleteCommand.Connection = eftConn;
							foreach (DataRow aRow in aTable.Rows)
							{
								aRow.RejectChanges();
								errorSql = EftGetDeleteCommand(aRow);
								eftDataAdapter.DeleteCommand.CommandText = errorSql;
								if(eftConn.State ==ConnectionState.Closed)
									eftConn.Open();
								eftDataAdapter.DeleteCommand.ExecuteNonQuery();
								aRow.Delete();
							}
						}
					}
					catch(Exception)
					{
						throw;
					}
				}
				// Reached only when every statement succeeded; after a failure the table keeps its
				// pending changes.
				dataSet.Tables[tableName].AcceptChanges();
			}
			catch(Exception e)
			{
				if(eftConn!=null)
					eftConn.Close();
				eftConn=null;
				EftLogException(e.ToString());
				retVal = false;
			}
			finally
			{
				if(!bKeepConnection && !bInTranscation)
				{
					Close();
				}
			}
			return retVal;
		}
		/// <summary>
		/// The adapter writes the changes through commands generated by the OleDbCommandBuilder
		/// made in EftOpenConnection. Update and delete commands can be generated only when the
		/// SELECT text returns a key column.
		/// </summary>
		public bool EftUpdateDataSet(string tableName,string command,DataSet dataSet)
		{
			bool retVal = false;
			try
			{

				EftOpenConnection(tableName,command);
				eftDataAdapter.Update(dataSet,tableName);
				return true;
			}
			catch(Exception e)
			{
				if(eftConn!=null)
					eftConn.Close();
				eftConn=null;
				EftLogException(e.ToString());
				retVal = false;
			}
			finally
			{
				if(!bKeepConnection && !bInTranscation)
				{
					Close();
				}
			}
			return retVal;
		}
		#endregion

		#region Local methods

		/// <summary>
		/// Returns the value stored under tableName through EftGet, cast to string;
		/// EftOpenConnection stores each table's SELECT text with EftSet.
		/// </summary>
		public string EftGetCommand(string tableName)
		{
			return (string)EftGet(tableName);
		}

		/// <summary>
		/// Builds a new adapter and command builder on every call, replacing the previous ones.
		/// </summary>
		private bool EftOpenConnection(string tableName,string command)
		{
			bool retVal = false;
			try
			{
				if(eftConn==null)
					eftConn = new OleDbConnection(eftStrSource);
				if(eftConn.State == ConnectionState.Closed)
					eftConn.Open();

				eftDataAdapter = new OleDbDataAdapter(command,eftConn);
				// A new adapter has only its select command set, so the other three checks find
				// null here and only the SELECT is enlisted.
				if(bInTranscation)
				{
					if(eftDataAdapter.DeleteCommand!=null)
						eftDataAdapter.DeleteCommand.Transaction=eftTx;
					if(eftDataAdapter.InsertCommand!=null)
						eftDataAdapter.InsertCommand.Transaction=eftTx;
					if(eftDataAdapter.SelectCommand!=null)
						eftDataAdapter.SelectCommand.Transaction=eftTx;
					if(eftDataAdapter.UpdateCommand!=null)
						eftDataAdapter.UpdateCommand.Transaction=eftTx;
				}
				eftCommandBuilder = new OleDbCommandBuilder(eftDataAdapter);
				// Storing the command lets EftUpdateDataSet(tableName, dataSet) rebuild the same
				// SELECT later.
				EftSet(tableName,command);
				retVal = true;
			}
			catch(Exception e)
			{
				retVal = false;
				EftLogException(e.ToString());
			}
			return retVal;
		}

		#endregion
		#region Others

		/// <summary>
		/// Returns false and logs when creating or opening the connection fails; a connection that
		/// is already open is left as it is.
		/// </summary>
		public bool EftOpen()
		{
			bool retVal = true;
			try
			{
				if(eftConn==null)
					eftConn = new OleDbConnection(eftStrSource);
				if(eftConn.State == ConnectionState.Closed)
					eftConn.Open();
				retVal = true;
			}
			catch(Exception e)
			{
				retVal = false;
				EftLogException(e.ToString());
			}
			return retVal;
		}

		/// <summary>
		/// Gives an empty collection to fill with parameters for the collection overloads, which
		/// clone each parameter before use.
		/// </summary>
		public OleDbParameterCollection EftCreateParameterCollection()
		{
            return new OleDbCommand().Parameters;
		}

		/// <summary>
		/// May return null, or a closed connection, after a call that closed it.
		/// </summary>
		public OleDbConnection EftGetSqlConnection()
		{
			return eftConn;
		}

		public string EftShortDate(DateTime aDate)
		{
			// The invariant culture keeps the text in the pattern's MM/DD/YYYY form.
			return "to_date('"+ aDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "','MM/DD/YYYY')";
		}
		public string EftShortDate(string aDate)
		{
			// Single quotes are doubled so they stay inside the SQL literal, for example O'B
			// becomes O''B, and null gives an empty literal. The text is not checked against the
			// MM/DD/YYYY pattern.
			string literal = (aDate == null) ? "" : aDate.Replace("'", "''");
			return "to_date('"+ literal + "','MM/DD/YYYY')";
		}

		/// <summary>
		/// Get table schema of given table name
		/// </summary>
		/// <param name="realTableName"></param>
		/// <returns></returns>
		public DataTable EftGetOneRowTable(string realTableName)
		{
			// Needs eftDataAdapter and eftConn from an earlier EftOpenConnection, and replaces the
			// adapter's SELECT text. It reads every row of the table and then clears them, keeping
			// only the columns. The name prefix keeps the result apart from the caller's tables,
			// and on failure the connection is closed but not dropped.
			DataSet retVal = new DataSet();
			string sql = "select * from " +realTableName;
			try
			{
				eftDataAdapter.SelectCommand.CommandText = sql;
				if(eftConn.State ==ConnectionState.Closed)
					eftConn.Open();
				eftDataAdapter.Fill(retVal,"__Eft_" + realTableName);
				retVal.Tables["__Eft_" + realTableName].Rows.Clear();
				return retVal.Tables["__Eft_" + realTableName];
			}
			catch(Exception e)
			{
				if(eftConn!=null)
					eftConn.Close();
				EftLogException(e.ToString());
				return null;
			}
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Example: with eftSelCols {A, B} and table T this returns INSERT INTO T(A,B) Values(?,?)
		/// and adds parameters A and B holding aRow[0] and aRow[1]. OleDb binds ? markers by
		/// position, so parameters follow the order of the names. When the row has fewer columns,
		/// the missing values become DBNull.
		/// </summary>
		protected string EftGetInsertCommand(DataRow aRow)
		{
			if(eftDataAdapter.InsertCommand.Parameters!=null)
				eftDataAdapter.InsertCommand.Parameters.Clear();
			if(eftRealTableName=="")
				return "";
			string com = "INSERT INTO " + eftRealTableName + "(";
			string values = "";
			for(int i=0;i<eftSelCols.Length;i++)
			{
				try
				{
					eftDataAdapter.InsertCommand.Parameters.Add(new OleDbParameter(eftSelCols[i],aRow[i]));
				}
				catch
				{
					eftDataAdapter.InsertCommand.Parameters.Add(new OleDbParameter(eftSelCols[i],DBNull.Value));
				}
				com += eftSelCols[i] + ",";
				values += "?,";
			}
			values = values.Substring(0,values.Length-1);
			com = com.Substring(0,com.Length-1) + ") Values(" + values + ")";
			return com;
		}
		/// <summary>
		/// Example: with columns {A, B}, key ID and no WHERE text, this returns UPDATE T SET
		/// A=?,B=? where ID=?, with parameters A, B, ID in that order. It throws when the row's
		/// table has no primary key. When WHERE text is present, the key conditions are joined to
		/// it with and.
		/// </summary>
		protected string EftGetUpdateCommand(DataRow aRow)
		{
			if(eftDataAdapter.UpdateCommand.Parameters!=null)
				eftDataAdapter.UpdateCommand.Parameters.Clear();
			if(eftRealTableName=="")
				return "";
			DataColumn[] priCols = aRow.Table.PrimaryKey;
			if(priCols.Length<1)
				throw new Exception(aRow.Table.TableName + " does not have any primary key.");
			string com = "UPDATE " + eftRealTableName + " SET ";
			for(int j=0;j<eftSelCols.Length;j++)
			{
				try
				{
					eftDataAdapter.UpdateCommand.Parameters.Add(new OleDbParameter(eftSelCols[j],aRow[j]));
				}
				catch
				{
					eftDataAdapter.UpdateCommand.Parameters.Add(new OleDbParameter(eftSelCols[j],DBNull.Value));
				}
				com += eftSelCols[j] + "=?,";
			}
			com = com.Substring(0,com.Length-1) + " " +  eftWhereTxt;
			string secondSql;
			secondSql = com;
			if(eftWhereTxt=="")
				secondSql += " where ";
			else
				secondSql += " and ";
			for(int j=0;j<priCols.Length;j++)
			{
				try
				{
					eftDataAdapter.UpdateCommand.Parameters.Add(new OleDbParameter(priCols[j].ColumnName,aRow[priCols[j]]));
				}
				catch
				{
					eftDataAdapter.UpdateCommand.Parameters.Add(new OleDbParameter(priCols[j].ColumnName,DBNull.Value));
				}
				// Key conditions are joined with " and ".
				secondSql += priCols[j].ColumnName + "=? and ";
			}
			// Removes the trailing " and ".
			secondSql = secondSql.Substring(0,secondSql.Length-" and ".Length);
			return secondSql;
		}
		/// <summary>
		/// Example: with key ID and WHERE text where X=1, this returns DELETE FROM T where X=1 and
		/// ID=? with one parameter. The key is read by column name, so the row must be readable;
		/// EftUpdateDataSet ensures this by rejecting the deletion first.
		/// </summary>
		protected string EftGetDeleteCommand(DataRow aRow)
		{
			if(eftDataAdapter.DeleteCommand.Parameters!=null)
				eftDataAdapter.DeleteCommand.Parameters.Clear();
			if(eftRealTableName=="")
				return "";
			DataColumn[] priCols = aRow.Table.PrimaryKey;
			if(priCols.Length<1)
				throw new Exception(aRow.Table.TableName + " does not have any primary key.");
			string com = "DELETE FROM " + eftRealTableName + " " + eftWhereTxt;
			string seconedSql = com;
			if(eftWhereTxt=="")
				seconedSql += " where ";
			else
				seconedSql += " and ";

			for(int j=0;j<priCols.Length;j++)
			{
				try
				{
					eftDataAdapter.DeleteCommand.Parameters.Add(new OleDbParameter(priCols[j].ColumnName,aRow[priCols[j].ColumnName]));
				}
				catch
				{
					eftDataAdapter.DeleteCommand.Parameters.Add(new OleDbParameter(priCols[j].ColumnName,DBNull.Value));
				}
				seconedSql += priCols[j].ColumnName + "=? and ";
			}
			seconedSql = seconedSql.Substring(0,seconedSql.Length-" and ".Length);
			return seconedSql;
		}
		/// <summary>
		/// Example: select a, b from T where x = 1 order by a gives the WHERE text where x = 1, the
		/// table name T and the columns A and B. The WHERE position found in the upper-case text is
		/// used to cut the original text, so the WHERE text keeps its case; for each keyword, only
		/// the first occurrence is used.
		/// </summary>
		protected void EftParseSelectCommandText()
		{
			string striped = eftDataAdapter.SelectCommand.CommandText.Trim();
			string upper = striped.ToUpper();
			// An ORDER BY clause belongs to neither the table name nor the WHERE text.
			int indexof = upper.IndexOf("ORDER BY");
			if(indexof!=-1)
			{
				striped = striped.Substring(0,indexof).Trim();
				upper = upper.Substring(0,indexof).Trim();
			}
			indexof = upper.IndexOf("WHERE");
			if(indexof!=-1)
				eftWhereTxt = striped.Substring(indexof);
			else
				eftWhereTxt = "";
			eftRealTableName = upper.Substring(upper.IndexOf("FROM")+4).Trim();
			indexof = eftRealTableName.IndexOf("WHERE");
			if(indexof!=-1)
				eftRealTableName = eftRealTableName.Substring(0,indexof).Trim();
			if(eftRealTableName.IndexOf(",")!=-1)
				eftRealTableName = "";
			EftGetSelectCommandColNames();
		}
		protected void EftGetSelectCommandColNames()
		{
			// Leaves eftSelCols unchanged when no single table name was parsed.
			if(eftRealTableName=="")
				return;
			// The SELECT text is read before the one-row lookup replaces it.
			string upper = eftDataAdapter.SelectCommand.CommandText.Trim().ToUpper();
			eftTmpTable = EftGetOneRowTable(eftRealTableName);
			int startIndex = upper.IndexOf("SELECT")+6;
			int endIndex  = upper.IndexOf("FROM");
			string columnList = upper.Substring(startIndex,endIndex-startIndex).Trim();
			// Each listed column gives its name without an alias ("a as b" gives A); column names
			// come out upper case.
			if(columnList.IndexOf("*")==-1)
			{
				eftSelCols = columnList.Split(',');
				for(int i=0;i<eftSelCols.Length;i++)
					eftSelCols[i] = eftSelCols[i].Trim().Split(' ')[0];
			}
			else
			{
				// When the lookup failed, eftSelCols keeps its previous value.
				if(eftTmpTable!=null)
				{
					DataColumnCollection cols = eftTmpTable.Columns;
					this.eftSelCols = new string[cols.Count];
					for(int i=0;i<cols.Count;i++)
					{
						eftSelCols[i] = cols[i] + "";
					}
				}
			}
		}

		#endregion
	}
}
