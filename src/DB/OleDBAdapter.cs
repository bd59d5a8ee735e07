/*
 * Wraps one OLE DB connection that is built on demand from the stored connection string, and keeps
 * the current reader, adapter and transaction in fields that every method shares. Each operation
 * calls Open first. Open closes any reader that is still open and opens the connection if it is
 * closed; the command then takes the current transaction whenever the in-transaction flag is set.
 * Unless keep-connection is on, most methods call Close in a finally block, which drops the
 * transaction, the reader and the connection. Reader-returning methods instead leave closing to
 * CommandBehavior.CloseConnection. DataSet fills and updates go through OpenConnection, which
 * stores each table's select command by table name so that UpdateDataSet can reuse it.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Collections;
using System.Data;
using System.Data.OleDb;


namespace Node.DEAdapter.DB
{
	/// <summary>
	/// OLE DB 数据库访问适配器
	/// </summary>
	public class OleDBAdapter : IDBAdapter
	{
		/// <summary>
		/// Maps a table name to the last select command that OpenConnection used for it; GetCommand
		/// reads it for the table-name-only UpdateDataSet.
		/// </summary>
		private System.Collections.Hashtable DBHash;

		/// <summary>
		/// Used each time Open has to build a new connection, which happens before the first call
		/// and after every Close, because Close sets the connection field to null.
		/// </summary>
		private string strSource;

		/// <summary>
		/// Created lazily by Open and set back to null by Close, so every open-close cycle uses a
		/// new connection object.
		/// </summary>
		private OleDbConnection connection;
		/// <summary>
		/// Holds the last reader handed out; Open and Close both close it, so a caller must finish
		/// reading before making any other call on this instance.
		/// </summary>
		private OleDbDataReader dataReader;
		/// <summary>
		/// Holds the adapter last built by OpenConnection or GetDataTable; GetDataSet and
		/// UpdateDataSet use it right after OpenConnection replaces it.
		/// </summary>
		private OleDbDataAdapter dataAdapter;

		/// <summary>
		/// BeginTransaction only assigns this when it is null. EndTransaction, Close, and a failed
		/// commit or rollback reset it.
		/// </summary>
		private OleDbTransaction transaction = null;

		/// <summary>
		/// When false, each operation closes the connection when it finishes, and Close also
		/// discards the transaction. A transaction that must span several calls therefore needs
		/// this set to true before BeginTransaction.
		/// </summary>
		private bool bKeepConnection  = false; //是否保持连接
		/// <summary>
		/// Commands take the transaction only while this is true; Close and EndTransaction clear
		/// it.
		/// </summary>
		private bool bInTranscation   = false; //是否正处于事务状态

		/// <summary>
		/// The timeout in seconds, as OleDbCommand.CommandTimeout uses it, applied to each command
		/// built here.
		/// </summary>
		private int iCommandTimeout	  = 300;

		/// <summary>
		/// 构造函数,默认有参
		/// 参数为数据库连接字符串
		/// </summary>
		/// <param name="source"></param>
		public OleDBAdapter(string source)
		{		  
		  DBHash = new System.Collections.Hashtable();
		  strSource = source;
		}

        /// <summary>
        /// 静态方法,得到数据库连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString(string server, string database, string userId, string password)
        {
            // Concatenates the values as they are, with SQL login keys; for example, server db1
            // and database Sales give Provider=SQLOLEDB;Data Source=db1;Initial
            // Catalog=Sales;uid=...;pwd=...
            return "Provider=SQLOLEDB;Data Source=" + server + ";Initial Catalog=" + database +
                ";uid=" + userId + ";pwd=" + password;
        }
        /// <summary>
        /// 静态方法,得到数据库连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetConnectionString(string server, string database)
        {
            // Same provider string, but Integrated Security=SSPI takes the place of the uid and
            // pwd keys.
            return "Provider=SQLOLEDB;Data Source=" + server + ";Initial Catalog=" + database + ";Integrated Security=SSPI";
        }
        /// <summary>
        /// 执行每条数据操作语句后, 是否继续保持连接
        /// </summary>
        /// <param name="isKeepConnection"></param>
        public void KeepConnectionAfterExecute(bool isKeepConnection)
        {
            // Affects every later call, including whether transactions survive between calls (see
            // the field).
            bKeepConnection = isKeepConnection;
        }
		/// <summary>
		/// 执行每个Command的超时时间， 默认为300;
		/// </summary>
		/// <param name="timeout"></param>
		public void SetCommandTimeout(int timeout)
		{
			// Only commands built after this call pick up the new value.
			iCommandTimeout = timeout;
		}

        /// <summary>
        /// 得到数据库链接类型
        /// </summary>
        /// <returns></returns>
        public byte GetDbType()
		{
			// Returns the same constant whatever the connection string is.
			return Phrase.ValueUnknown;
		}

        #region // 处理事务相关操作
        /// <summary>
        /// 开始事务
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <returns></returns>
        public bool BeginTransaction(IsolationLevel isolationLevel)
        {
            // If a transaction already exists it is kept and isolationLevel is ignored. On any
            // failure the flag and transaction are reset, and the connection is closed unless
            // kept, before the exception is rethrown.
            try
            {
                Open();
                bInTranscation = true;
                if (transaction == null)	transaction = connection.BeginTransaction(isolationLevel);
            }
            catch (Exception ex)
            {
                transaction = null;
                bInTranscation = false;
                if (!bKeepConnection)
                {
                    Close();
                }
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Same as the overload above, but uses the provider's default isolation level.
        /// </summary>
        public bool BeginTransaction()
        {
            try
            {
                Open();
                bInTranscation = true;
                if (transaction == null)	transaction = connection.BeginTransaction();
            }
            catch (Exception ex)
            {
                transaction = null;
                bInTranscation = false;
                if (!bKeepConnection)
                {
                    Close();
                }
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// 结束事务
        /// </summary>
        public void EndTransaction()
        {
            // Neither commits nor rolls back; it only forgets the transaction and closes the
            // connection unless kept, so CommitTransaction or RollBackTransaction should come
            // first.
            bInTranscation = false;
            transaction = null;
            if (!bKeepConnection)
            {
                Close();
            }
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        /// <returns></returns>
        public bool CommitTransaction()
        {
            bool result = false;
            try
            {
                // Returns true even when no transaction exists. With keep-connection on, the field
                // still refers to the committed transaction afterwards, so EndTransaction must
                // clear it before BeginTransaction can create a new one.
                if (transaction != null)	transaction.Commit();
                result = true;
            }
            catch (Exception ex)
            {
                // Clearing the field on failure lets a later BeginTransaction start a fresh
                // transaction.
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
            return result;
        }

        /// <summary>
        /// 撤消事务
        /// </summary>
        /// <returns></returns>
        public bool RollBackTransaction()
        {
            bool result = false;

            try
            {
                // With no transaction this does nothing and still returns true; the closing and
                // clearing rules match CommitTransaction.
                if (transaction != null)	transaction.Rollback();
                result = true;
            }
            catch (Exception ex)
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
            return result;
        }
        #endregion
        /// <summary>
        /// 增删改语句方法
        /// </summary>
        /// <param name="command"></param>
		[Obsolete("The method is deprecated", false)]
        public bool ExecuteNonQuery(string command)
        {
            // The result is true whenever execution does not throw, and errors propagate, so false
            // never comes back.
            bool result = false;
            try
            {
                Open();
                OleDbCommand cmd = new OleDbCommand(command, connection);
                cmd.CommandTimeout = iCommandTimeout;
                if (bInTranscation)  cmd.Transaction = transaction;
                cmd.ExecuteNonQuery();
                result = true;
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
            return result;
        }

        /// <summary>
        /// 增删改语句方法
        /// </summary>
        /// <param name="command"></param>
        public bool ExecuteNonQuery(string command, ArrayList parameters)
        {
            bool result = false;
            try
            {
                Open();
                OleDbCommand cmd = new OleDbCommand(command, connection);
                // Each element must be a Parameter. The converted parameters are added in list
                // order, which matters because OLE DB text commands bind parameters by position.
                foreach (Parameter para in parameters)
					cmd.Parameters.Add(para.ConvertToOleDbParameter());

	            cmd.CommandTimeout = iCommandTimeout;
				if (bInTranscation)	cmd.Transaction = transaction;
				cmd.ExecuteNonQuery();
                result = true;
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
            return result;
        }

        /// <summary>
        /// 返回第一行第一列数据
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
		[Obsolete("The method is deprecated", false)]
        public object ExecuteScalar(string command)
        {
            object result = null;

            try
            {
                Open();
                OleDbCommand cmd = new OleDbCommand(command, connection);
				cmd.CommandTimeout = iCommandTimeout;
				if (bInTranscation)	cmd.Transaction = transaction;
				// The provider returns the first column of the first row, or null when there are
				// no rows.
				result = cmd.ExecuteScalar();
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
            return result;
        }
        /// <summary>
        /// 返回第一行第一列数据(有参)
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public object ExecuteScalar(string command, ArrayList parameters)
        {
            object result = null;

            try
            {
                Open();
                OleDbCommand cmd = new OleDbCommand(command, connection);
				foreach (Parameter para in parameters)
					cmd.Parameters.Add(para.ConvertToOleDbParameter());

				cmd.CommandTimeout = iCommandTimeout;
				if (bInTranscation)	cmd.Transaction = transaction;
				result = cmd.ExecuteScalar();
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
            return result;
        }

        /// <summary>
        /// 执行查询语句,返回SqlReader
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        [Obsolete("The method is deprecated", false)]
        public OleDbDataReader ExecuteReader(string command)
        {
            try
            {
                Open();
                OleDbCommand cmd = new OleDbCommand(command, connection);
                cmd.CommandTimeout = iCommandTimeout;
                if (bInTranscation)  cmd.Transaction = transaction;
                
                // With keep-connection, KeyInfo leaves the connection open after the reader
                // closes. Otherwise CloseConnection shuts it when the caller closes the reader.
                // There is no finally Close here, because it would invalidate the reader being
                // returned.
                if (bKeepConnection) dataReader = cmd.ExecuteReader(CommandBehavior.KeyInfo);
                else dataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                // Failure leaves no reader behind, and the connection is closed unless kept.
                dataReader = null;
                if (!bKeepConnection) Close();
                throw ex;
            }
            // The reader is also stored in the field, so the next Open or Close on this instance
            // closes it.
            return dataReader;
        }

        /// <summary>
        /// 执行查询语句,返回SqlReader(有参)
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public OleDbDataReader ExecuteReader(string command, ArrayList parameters)
        {
            try
            {
                Open();
                OleDbCommand cmd = new OleDbCommand(command, connection);
                foreach (Parameter para in parameters)
					cmd.Parameters.Add(para.ConvertToOleDbParameter());

                cmd.CommandTimeout = iCommandTimeout;
                if (bInTranscation)  cmd.Transaction = transaction;
                
                // Same choice of behavior as the overload without parameters: the connection is
                // closed together with the reader unless kept.
                if (bKeepConnection) dataReader = cmd.ExecuteReader(CommandBehavior.KeyInfo);
                else dataReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                dataReader = null;
                if (!bKeepConnection) Close();
                throw ex;
            }
            return dataReader;
        }
        //调用存储过程
		private OleDbParameterCollection CallPorcedureNonQuery(OleDbCommand cmd)
		{
			try
			{
				if (bInTranscation)	cmd.Transaction = transaction;
				cmd.CommandTimeout = iCommandTimeout;
				cmd.CommandType = CommandType.StoredProcedure;
                cmd.UpdatedRowSource = UpdateRowSource.None;
                cmd.ExecuteNonQuery();
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return cmd.Parameters;
		}

		//调用存储过程
		private OleDbDataReader CallPorcedureReader(OleDbCommand cmd)
		{
			try
			{
				if (bInTranscation)	cmd.Transaction = transaction;
				cmd.CommandTimeout = iCommandTimeout;
				cmd.CommandType = CommandType.StoredProcedure;
                cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;//参数返回值填充的方式
				if (bKeepConnection) return cmd.ExecuteReader(CommandBehavior.KeyInfo);
				else return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch(Exception ex)
			{
				throw ex;	
			}
		}
        /// <summary>
        /// 调用存储过程,返回DataSet
        /// </summary>
        /// <param name="procedurename">存储过程名</param>
        /// <param name="parameterList">参数名列表</param>
        /// <param name="valueList">参数列表</param>
        /// <returns></returns>
		public DataSet CallProcedureDataSet(string procedurename,ArrayList parameterList,ArrayList valueList)
		{
			// parameterList holds OleDbParameter objects, and valueList assigns Value by position:
			// element k goes to parameter k. With two parameters and one value, the second
			// parameter keeps its existing Value. More values than parameters throw at the
			// indexer.
			int i=0; 
			DataSet dataSet = null;
			try
			{						
				OleDbCommand cmd = new OleDbCommand();
                cmd.CommandText = procedurename;
				cmd.CommandType = CommandType.StoredProcedure;
                foreach (OleDbParameter parameter in parameterList)
                {
                        // Adds the caller's objects themselves rather than clones, unlike the
                        // collection-based overloads.
                        cmd.Parameters.Add(parameter);
                }

				foreach (object o in valueList) 
				{
					cmd.Parameters[i++].Value = o;
				}
				
				// No connection is set here; the command overload opens the connection and
				// attaches it.
				dataSet = CallProcedureDataSet(cmd);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			finally
			{
				// Runs after the inner overload may already have closed; Close accepts fields that
				// are already null.
				if (!bKeepConnection)
				{
					Close();
				}
			}
			
			return dataSet;
		}

		
		public DataSet CallProcedureDataSet(OleDbCommand cmd)
		{
			
			// Open runs before the try block, so a failure to open skips the finally Close.
			Open();
			DataSet dataSet = new DataSet();
			try
			{
				cmd.Connection = connection;
				cmd.CommandTimeout = iCommandTimeout;
				if (bInTranscation)	cmd.Transaction = transaction;
				
				OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                // Each result set of the procedure becomes a table in the new DataSet, named
                // Table, Table1 and so on by Fill's defaults.
                da.Fill(dataSet);
			}
			catch(Exception ex)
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

			return dataSet;
		}
		/// <summary>
		/// 调用存储过程
		/// </summary>
		/// <param name="procedureName"></param>
		/// <param name="parameterCollection"></param>
		/// <returns></returns>
		public OleDbParameterCollection CallProcedureNonQuery(string procedureName,OleDbParameterCollection parameterCollection)
		{
			// Each parameter is cloned through ICloneable, so the caller's collection can be
			// reused. The returned collection holds the clones, which carry the output values; the
			// caller's originals do not.
			OleDbParameterCollection parameters = null;
			try
			{
                Open();
				OleDbCommand cmd = new OleDbCommand(procedureName,connection);
				foreach (OleDbParameter parameter in parameterCollection)
					cmd.Parameters.Add((OleDbParameter)((ICloneable)parameter).Clone());
				parameters = CallPorcedureNonQuery(cmd);
			}
			catch(Exception ex)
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
			return parameters;
		}
		//调用存储过程
		public OleDbParameterCollection CallProcedureNonQuery(string procedureName,ArrayList parameterList,ArrayList valueList)
		{
			// This overload adds the original parameter objects, so output values appear on the
			// caller's own parameter objects as well.
			OleDbParameterCollection parameters = null;
			int i=0;
			try
			{
                Open();
                OleDbCommand cmd = new OleDbCommand(procedureName, connection);
                foreach (OleDbParameter parameter in parameterList)
                {

                    cmd.Parameters.Add(parameter);
                }

                foreach (object o in valueList) 
                {
                    cmd.Parameters[i++].Value = o;
                }
                parameters = CallPorcedureNonQuery(cmd);
			}
			catch(Exception ex)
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
			return parameters;
		}
		public OleDbDataReader CallProcedureReader(string procedureName,OleDbParameterCollection parameterCollection)
		{
			try
			{
                Open();
				OleDbCommand cmd = new OleDbCommand(procedureName,connection);
				// Open has already closed an open reader, so this only handles a reader that was
				// stored but not yet closed by then.
				if (dataReader != null)  dataReader.Close();
				foreach (OleDbParameter parameter in parameterCollection)
					cmd.Parameters.Add((OleDbParameter)((ICloneable)parameter).Clone());
				// The reader is stored and returned without a finally Close, since closing would
				// end it; the connection's fate follows the keep-connection setting inside
				// CallPorcedureReader.
				dataReader = CallPorcedureReader(cmd);
			}
			catch(Exception ex)
			{
				throw ex;
			}
			return dataReader;
		}
        /// <summary>
        /// 调用存储过程,返回OleDbDataReader
        /// </summary>
        /// <param name="procedureName">存储过程名</param>
        /// <param name="parameterList">参数名列表</param>
        /// <param name="valueList">参数列表</param>
        /// <returns></returns>
		public OleDbDataReader CallProcedureReader(string procedureName,ArrayList parameterList,ArrayList valueList)
		{
			
			// Uses the same positional mapping from valueList to parameters as
			// CallProcedureDataSet, and adds the caller's parameter objects without cloning.
			int i=0;
			try
			{
                Open();
                OleDbCommand cmd = new OleDbCommand(procedureName, connection);
				
                foreach (OleDbParameter parameter in parameterList)
                {                  
                        cmd.Parameters.Add(parameter);
                }

                foreach (object o in valueList) 
                {
                    cmd.Parameters[i++].Value = o;
                }
                dataReader = CallPorcedureReader(cmd);          

			}
			catch(Exception ex)
			{
				throw ex;
			}
			return dataReader;
		}

        /// <summary>
        /// 关闭连接
        /// </summary>
        public void Close()
        {
            // Clears the flag and the transaction reference without calling Rollback, closes the
            // reader before the connection, and nulls both. Calling it twice is harmless, because
            // each step checks for null.
            try
            {
                bInTranscation = false;
                if (transaction != null) transaction = null;
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed) dataReader.Close();
                    dataReader = null;
                }
                if (connection != null)
                {
                    if (connection.State == ConnectionState.Open)  connection.Close();
                    connection = null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }		
		/// <summary>
		/// 执行查询语句, 自动填建DataSet
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="command"></param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated", false)]
        public bool GetDataSet(string tableName, string command, DataSet dataSet)
        {
            // OpenConnection either returns true or throws. Fill then adds rows to, or creates,
            // the table named tableName in dataSet.
            bool retValue = false;
            try
            {
                if (OpenConnection(tableName, new OleDbCommand(command)))
                {
                    if (dataAdapter == null) return retValue;

                    dataAdapter.Fill(dataSet, tableName);
                    retValue = true;
                }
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
            return retValue;
        }

        /// <summary>
        /// 执行查询语句, 自动填建DataSet
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="command"></param>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        public bool GetDataSet(string tableName, string command, ArrayList parameters, DataSet dataSet)
        {
            bool retValue = false;
            try
            {
                // The command has no connection yet; OpenConnection attaches the current one and
                // stores the command under tableName.
                OleDbCommand cmd = new OleDbCommand(command);
                foreach (Parameter para in parameters)
					cmd.Parameters.Add(para.ConvertToOleDbParameter());

                if (OpenConnection(tableName, cmd))
                {
					if (dataAdapter == null) return retValue;

                    dataAdapter.Fill(dataSet, tableName);

                    retValue = true;
                }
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
            return retValue;
        }

		/// <summary>
		/// 执行查询语句, 自动填建DataTable
		/// </summary>
		/// <param name="command"></param>
		/// <param name="dataTable"></param>
		/// <returns></returns>
		[Obsolete("The method is deprecated", false)]
		public bool GetDataTable(string command, DataTable dataTable)
		{            
			bool retValue = false;
			
			try
			{				
				Open();
				dataAdapter = new OleDbDataAdapter(command, connection);
				if (bInTranscation)
					dataAdapter.SelectCommand.Transaction = transaction;
				dataAdapter.Fill(dataTable);
				retValue = true;
			}
			catch(Exception ex)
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

			return retValue;
		}

        /// <summary>
        /// 执行查询语句, 自动填建DataTable
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public bool GetDataTable(string command, ArrayList parameters, DataTable dataTable)
        {
            bool retValue = false;

            try
            {
                Open();

                OleDbCommand cmd = new OleDbCommand(command, connection);
                foreach (Parameter para in parameters)
					cmd.Parameters.Add(para.ConvertToOleDbParameter());
                if (bInTranscation)  cmd.Transaction = transaction;

                dataAdapter = new OleDbDataAdapter(cmd);
                dataAdapter.Fill(dataTable);
                retValue = true;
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

            return retValue;
        }
		/// <summary>
		/// 刷新DataSet, 自动生成更新语句.
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="dataSet"></param>
		/// <returns></returns>
        public bool UpdateDataSet(string tableName, DataSet dataSet)
		{
			// Depends on an earlier OpenConnection call for the same table name on this instance,
			// such as GetDataSet. With no entry, GetCommand returns null and OpenConnection throws
			// when it sets Connection on null. The command builder derives the insert, update and
			// delete statements from that select, which needs a key column.
			bool retValue = false;
			
			try
			{								
				OpenConnection(tableName, GetCommand(tableName));                
				if (dataAdapter == null) return retValue;
				dataAdapter.Update(dataSet, tableName);
				retValue = true;
			}
			catch(Exception ex)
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

			return retValue;
		}

        /// <summary>
        /// 刷新DataSet, 自动生成更新语句.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="command"></param>
        /// <param name="dataSet"></param>
        /// <returns></returns>
		[Obsolete("The method is deprecated", false)]
        public bool UpdateDataSet(string tableName, string command, DataSet dataSet)
		{
			bool retValue = false;
			
			try
			{
				// Uses the given select text in place of the stored one, and it also replaces the
				// stored entry for tableName.
				OpenConnection(tableName, new OleDbCommand(command));
                
				if (dataAdapter == null) return retValue;
				dataAdapter.Update(dataSet, tableName);
				retValue = true;
			}
			catch(Exception ex)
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
			return retValue;
		}

        /// <summary>
        /// 刷新DataSet, 自动生成更新语句.
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="command"></param>
        /// <param name="dataSet"></param>
        /// <returns></returns>
        public bool UpdateDataSet(string tableName, string command, ArrayList parameters, DataSet dataSet)
        {
            bool retValue = false;

            try
            {
                OleDbCommand cmd = new OleDbCommand(command);
                foreach (Parameter para in parameters)
					cmd.Parameters.Add(para.ConvertToOleDbParameter());

                // The parameters are part of the select command the builder works from; the
                // command is stored for the table as well.
                OpenConnection(tableName, cmd);

                if (dataAdapter == null) return retValue;
                dataAdapter.Update(dataSet, tableName);
                retValue = true;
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
            return retValue;
        }

		/// <summary>
		/// 得到自动生成的命令
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public OleDbCommand GetCommand(string tableName)
		{
            // The Hashtable indexer returns null for a table name that has no entry.
            return (OleDbCommand) DBHash[tableName];
		}

		/// <summary>
		/// 打开连接
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="command"></param>
		/// <returns></returns>
        private bool OpenConnection(string tableName, OleDbCommand command)
        {
            bool result = false;
            try
            {
                // Attaches the current connection, so any command passed in runs on this
                // instance's connection.
                Open();
				command.Connection = connection;
				dataAdapter = new OleDbDataAdapter(command);
                //丢重要的过程, 解决 connection not hooked up to command 问题
				if (bInTranscation)
				{
					// Each adapter command that is non-null takes the current transaction while
					// the flag is set.
					if (dataAdapter.DeleteCommand != null) dataAdapter.DeleteCommand.Transaction = transaction;
					if (dataAdapter.InsertCommand != null) dataAdapter.InsertCommand.Transaction = transaction;
					if (dataAdapter.SelectCommand != null) dataAdapter.SelectCommand.Transaction = transaction;
					if (dataAdapter.UpdateCommand != null) dataAdapter.UpdateCommand.Transaction = transaction;
				}
                // The builder is not stored; constructing it with the adapter is what lets a later
                // Update generate its commands.
                OleDbCommandBuilder cb = new OleDbCommandBuilder(dataAdapter);
				// Removing first turns this into a replacement, because Hashtable.Add throws on a
				// duplicate key.
				if (DBHash.Contains(tableName))  DBHash.Remove(tableName);
                DBHash.Add(tableName, command);
				result = true;
            }
            catch (Exception ex)
            {
				throw ex;
            }
            return result;
        }
        /// <summary>
        /// 检查数据库连接状况,必要时自动重新连接
        /// </summary>
        public bool Open()
        {
            // Closes an open reader first, since the connection cannot run another command while
            // one is open. It creates the connection only if the field is null, and opens it only
            // from the Closed state.
            bool result = true;
            try
            {
                if (dataReader != null)
                {
                    if (!dataReader.IsClosed)
                        dataReader.Close();
                }
                if (connection == null) connection = new OleDbConnection(strSource);
                if (connection.State == ConnectionState.Closed)  connection.Open();
                result = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }
		/// <summary>
		/// 得到参数序列实例
		/// </summary>
		public OleDbParameterCollection CreateParameterCollection()
		{
			// Returns an empty collection from a throwaway command; the collection-based procedure
			// calls clone its entries, so it can be filled once and reused.
			return new OleDbCommand().Parameters;
		}
        /// <summary>
        /// 得到连接
        /// </summary>
        /// <returns></returns>
        public OleDbConnection GetConnection()
        {
            // Null before the first Open and after any Close.
            return connection;
        } 
        /// <summary>
        /// 转换为短日期格式
        /// </summary>
        /// <param name="aDate"></param>
        /// <returns></returns>
        public static string ShortDate(DateTime aDate)
        {
            // The date text follows the current culture's short date pattern, wrapped in single
            // quotes for use as a SQL literal.
            return "'" + aDate.ToShortDateString() + "'";
        }
        /// <summary>
        /// 得到数据库表列表
        /// </summary>
        /// <returns></returns>
        public DataTable GetTableList()
        {            
			DataTable dt = new DataTable();
			Open();
			
			// The restrictions are catalog, schema, table name and table type, so only the type is
			// filtered here. The connection is left open whatever the keep-connection setting.
			dt = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" }); 

			return dt;
        }
		/// <summary>
		/// 得到数据库视图列表
		/// </summary>
		/// <returns></returns>
		public DataTable GetViewList()
		{
			DataTable dt = new DataTable();
			Open();
			
			dt = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "VIEW" }); 

			return dt;
		}

		public DataTable GetFieldsByTable(string tableName)
		{
			// Only letters, digits, underscore, '.', '[', ']', '$' and '#' pass. For example,
			// dbo.[Orders] passes, while "Orders x" fails on the space and the method returns
			// null.
			if (tableName == null || !Regex.IsMatch(tableName, @"^[\w\.\[\]\$#]+$")) return null;
			string sql = "SELECT * FROM " + tableName;
			return GetSchemaTable(sql);
		}
        /// <summary>
        /// 执行sql, 得到表信息
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
		public DataTable GetSchemaTable(string command)
		{
			// The query really executes through ExecuteReader. The reader stays stored and open
			// after its schema is read, until the next Open or Close.
			dataReader = ExecuteReader(command);
			if (dataReader != null)  return dataReader.GetSchemaTable();
			return null;
		}
		/// <summary>
		/// 得到存储过程列表
		/// </summary>
		/// <returns></returns>
		public DataTable GetStoredProcedureList()
		{
			DataTable dt = new DataTable();
			
			Open();
			
			// All four restrictions are null, so every procedure the provider reports is listed;
			// the connection is left open.
			dt = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures, new object[] { null, null, null, null });
			return dt;
		}
        /// <summary>
        /// 调用存储过程, 并得到表格
        /// </summary>
        /// <param name="procedureName"></param>
        /// <param name="parameterList"></param>
        /// <param name="valueList"></param>
        /// <returns></returns>
		public DataTable GetSchemaTable(string procedureName, ArrayList parameterList,ArrayList valueList)
		{
			// Describes the columns of the procedure's first result set. The reader follows the
			// same lifecycle as in the SQL overload.
			dataReader = CallProcedureReader(procedureName, parameterList, valueList);
			if (dataReader != null)  return dataReader.GetSchemaTable();							
			return null;
		}
        public DataTable GetSchemaTable(string procedureName, OleDbParameterCollection parameterCollection)
        {
            // Same as above, but the parameters are cloned from the caller's collection.
            dataReader = CallProcedureReader(procedureName,parameterCollection);
            if (dataReader != null) return dataReader.GetSchemaTable();
            return null;
        }
	}
}
