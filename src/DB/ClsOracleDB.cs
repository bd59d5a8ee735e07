/*
 * Runs SQL text, scalar queries, readers, stored procedures and DataSet fill and update against
 * Oracle through one shared connection, reader, data adapter and optional transaction, all built
 * from the connection string given to the constructor. After each call, a finally block closes and
 * drops the connection unless bKeepConnection or bInTranscation is set, so the next call opens a
 * fresh one. A transaction runs from EftBeginTransaction through EftCommit or EftRollBack, and
 * then needs EftEndTransaction or Close to clear its state. Most failures are caught, logged
 * through the inherited EftLogException, and reported by a false, null or empty return instead of
 * an exception. The parse and builder helpers read the adapter's SELECT to find the table name,
 * WHERE text and column list, and from these build INSERT, UPDATE and DELETE text.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OracleClient;
using System.Globalization;

namespace Node.DEAdapter.DB
{
	/// <summary>
	/// Oracle 数据库访问类。
	/// 该类用于对于Oracle SQL进行数据库查询、数据更新和数据库存储过程的访问．
	/// </summary>
	public class ClsOracleDB:Manageable.ClsManageable, Manageable.IBaseDB
	{	
		#region 实例权限
		/// <summary>
		/// Column names for the generated statements. The builders pair eftSelCols[i] with aRow[i],
		/// so position, not name, decides which value goes to which column.
		/// </summary>
		protected string[] eftSelCols;
		/// <summary>
		/// Upper-cased table name parsed from the SELECT. It is left empty when the FROM part lists
		/// several tables, and the builders then return "".
		/// </summary>
		protected string eftRealTableName="";
		/// <summary>
		/// WHERE clause of the SELECT from the keyword onward, in its original case and without any
		/// ORDER BY. EftGetUpdateCommand appends it to the UPDATE it builds.
		/// </summary>
		protected string eftWhereTxt="";
		/// <summary>
		/// One-row result from EftGetOneRowTable. Its columns give the names when the SELECT uses
		/// *.
		/// </summary>
		protected DataTable eftTmpTable;

		/// <summary>
		/// Transaction given to every command while bInTranscation is set. EftEndTransaction and
		/// Close reset it to null.
		/// </summary>
		private OracleTransaction eftTx=null;
		private string eftStrSource;
		/// <summary>
		/// Every method that closes the connection also sets this to null, so the next call builds
		/// a new connection from eftStrSource.
		/// </summary>
		private OracleConnection eftConn;
		/// <summary>
		/// At most one reader is held at a time. It is closed before a new one is created, and
		/// again by Close.
		/// </summary>
		private OracleDataReader eftDataReader;
		/// <summary>
		/// Builder attached to the current adapter, which lets Update generate insert, update and
		/// delete statements from the adapter's SELECT.
		/// </summary>
		private OracleCommandBuilder eftCommandBuilder;
		private OracleDataAdapter eftDataAdapter;
		/// <summary>
		/// When true, methods leave the connection open after they finish.
		/// </summary>
		private bool bKeepConnection = false;

		/// <summary>
		/// While set, commands join eftTx and the finally blocks leave the connection open.
		/// EftEndTransaction and Close clear it.
		/// </summary>
		private bool bInTranscation = false;
		#endregion

		#region 构造函数
		/// <summary>
		/// 构造函数：传递连接字符串
		/// </summary>
		/// <param name="source">连接字符串</param>
		public ClsOracleDB(string source) :base()
		{
			// The string is only stored here; no connection opens until a method needs one.
			eftStrSource = source;
		}
		#endregion

		#region 公共方法
		public void EftKeepConnectionAfterExecute(bool isKeepConnection)
		{
			bKeepConnection = isKeepConnection;
		}
		/// <summary>
		/// 析构函数
		/// </summary>
		~ClsOracleDB()
		{
			// Finalizer that drops the transaction reference and closes the connection and reader
			// through Close.
			Close();
		}

		/// <summary>
		/// 返回适配器对应的数据库Oracle类型
		/// </summary>
		public byte EftGetDbType()
		{
			return ClsPhrase.ValueOracle;
		}
		public bool EftBeginTransaction(string transactionName)
		{
			try
			{
				// The flag is set before opening, so the connection opened here stays open across
				// later calls until the transaction ends. On any failure the flag is cleared again
				// and false is returned.
				bInTranscation = true;
				if(eftConn==null) EftOpen();
				if(eftConn.State==ConnectionState.Closed) eftConn.Open();
				// If eftTx already exists, the existing transaction is reused instead of starting
				// a second one, and the call still returns true.
				if(eftTx==null)
					eftTx=eftConn.BeginTransaction();
			}
			catch(Exception ex)	
			{
				bInTranscation = false;
				EftLogException(ex.ToString());
				return false;
			}
			return true;
		}
		public bool EftBeginTransaction()
		{
			try
			{
				// Same steps as the named overload, so a failure also clears the flag and returns
				// false.
				bInTranscation = true;
				if(eftConn==null) EftOpen();
				if(eftConn.State==ConnectionState.Closed) eftConn.Open();
				if(eftTx==null)
					eftTx=eftConn.BeginTransaction();
			}
			catch(Exception ex)	
			{
				bInTranscation = false;
				EftLogException(ex.ToString());
				return false;
			}
			return true;

		}

		/// <summary>
		/// Only clears state; it neither commits nor rolls back, and the connection stays open.
		/// Call EftCommit or EftRollBack first.
		/// </summary>
		public void EftEndTransaction()
		{
			bInTranscation = false;
			eftTx = null;
		}
		public bool EftCommit() 
		{
			try
			{
				// With no transaction this returns true and does nothing. eftTx stays set after a
				// commit, so EftEndTransaction must come before the next begin, or that begin
				// reuses the finished transaction.
				if(eftTx!=null) eftTx.Commit();
			}
			catch(Exception ex)	
			{
				EftLogException(ex.ToString());
				return false;
			}
			return true;
		}
		public bool EftRollBack(string transactionName)
		{
			try
			{
				// As with commit, eftTx stays set afterwards until EftEndTransaction or Close.
				if(eftTx!=null) eftTx.Rollback();
			}
			catch(Exception ex)	
			{
				EftLogException(ex.ToString());
				return false;
			}
			return true;
		}
		public bool EftRollBack()
		{
			try
			{
				if(eftTx!=null) eftTx.Rollback();
			}
			catch(Exception ex)	
			{
				EftLogException(ex.ToString());
				return false;
			}
			return true;
		}

		/// <summary>
		/// 执行 SQL 语句.
		/// </summary>
		/// <param name="command">命令语句</param>
		/// <returns>返回是否执行成功</returns>
		public bool EftExecuteNonQuery(string command)
		{
			bool isSuccess = false;

			try
			{
				// A connection that is open, whether kept or held by a transaction, is reused
				// rather than reopened.
				if(eftConn==null || eftConn.State==ConnectionState.Closed) EftOpen();
				OracleCommand aCommand=new OracleCommand(command, eftConn);
				// Outside a transaction the command runs on its own, with no transaction attached.
				if(bInTranscation) aCommand.Transaction = eftTx;
				aCommand.ExecuteNonQuery();
				isSuccess = true;

			}
			catch(Exception ex)	
			{				
				// The exception is logged and not rethrown, so a failure shows only as a false
				// return.
				EftLogException(ex.ToString());
			}
			finally
			{
				// A connection that holds a transaction is kept until the transaction ends.
				if(! bKeepConnection && ! bInTranscation)
				{
					if(eftConn!=null) eftConn.Close();
					eftConn = null;
				}

			}
			return isSuccess;
		}


		/// <summary>
		/// 执行 SQL 语句,获取单一值
		/// </summary>
		/// <param name="command">SQL语句</param>
		/// <returns>返回单一值</returns>
		public object EftGetExecuteScaler(string command)
		{
			// Null is returned both on failure and when the query yields no row.
			object aObject=null;
			try
			{
				if(eftConn==null || eftConn.State==ConnectionState.Closed) EftOpen();
				OracleCommand aCommand=new OracleCommand(command, eftConn);
				if(bInTranscation) aCommand.Transaction = eftTx;
				aObject=aCommand.ExecuteScalar();
				
			}
			catch(Exception ex)	
			{
				EftLogException(ex.ToString());
			}			
			finally
			{
				if(! bKeepConnection && ! bInTranscation)
				{
					if(eftConn!=null) eftConn.Close();
					eftConn = null;

				}
			}
			return aObject;
		}


		/// <summary>
		/// 执行 SQL 语句，返回查询指针
		/// </summary>
		/// <param name="command">SQL语句</param>
		/// <returns>返回查询指针</returns>
		public OracleDataReader EftGetExecuteReader(string command)
		{
			// The instance keep-connection setting decides whether closing the reader also closes
			// the connection.
			return EftGetExecuteReader(command, bKeepConnection);
		}

		/// <summary>
		/// 执行 SQL 语句，返回查询指针
		/// </summary>
		/// <param name="command">SQL语句</param>
		/// <param name="keepConnectWhenReaderClose">关闭指针时是否维持连接</param>
		/// <returns>返回查询指针</returns>
		public OracleDataReader EftGetExecuteReader(string command, bool keepConnectWhenReaderClose)
		{
			try
			{
				if(eftConn==null) EftOpen();
				// The previous reader is closed before the new command runs, so a caller still
				// reading it loses it.
				if(eftDataReader!=null) eftDataReader.Close();
				// Closing a reader opened with CloseConnection closed the connection too.
				if(eftConn.State==ConnectionState.Closed) eftConn.Open();
				OracleCommand aCommand=new OracleCommand(command, eftConn);
				if(bInTranscation) aCommand.Transaction = eftTx;
				// KeyInfo leaves the connection open after the reader closes. CloseConnection
				// closes it together with the reader, so a transaction does not take it. On failure
				// the method returns null.
				if(keepConnectWhenReaderClose || bInTranscation)
					eftDataReader=aCommand.ExecuteReader(CommandBehavior.KeyInfo);
				else
					eftDataReader=aCommand.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch( Exception ex)	
			{
				eftDataReader=null;
				EftLogException(ex.ToString());
			}
			finally
			{
			}

			return eftDataReader;
		}


		public DataSet EftCallProcedureDataSet(string procedurename, 
			ArrayList parameterList,ArrayList valueList)
		{
			return EftCallProcedureDataSet(procedurename, parameterList, valueList, false);
		}
		/// <summary>
		/// 调用存储过程，取数据集
		/// </summary>
		/// <param name="procedurename">存储过程名称</param>
		/// <param name="parameterList">存储过程参数</param>
		/// <param name="valueList">参数对应的值</param>
		/// <returns>返回存储过程中取回的数据集</returns>
		public DataSet EftCallProcedureDataSet(string procedurename, 
			ArrayList parameterList,ArrayList valueList, bool keepConnectWhenReaderClose)
		{
			// Values are matched to parameters by position. For example, parameters (P1,P2,P3)
			// with values (5,"x") give P1=5 and P2="x", and P3 keeps its own value.
			int i=0;
			OracleCommand cmd = new OracleCommand();
			cmd.CommandText = procedurename;
			cmd.CommandType = CommandType.StoredProcedure;
			// The caller's parameter objects are added as they are, not cloned, so values set
			// after the call are visible through them.
			foreach(OracleParameter aParameter in parameterList)
			{
				cmd.Parameters.Add(aParameter);
			}
			foreach(object aValue in valueList)
			{
				cmd.Parameters[i++].Value=aValue;
			}

			return EftCallProcedureDataSet(cmd, keepConnectWhenReaderClose);
		}
		public DataSet EftCallProcedureDataSet(OracleCommand cmd)
		{
			return EftCallProcedureDataSet(cmd, false);
		}
		/// <summary>
		/// 调用存储过程，取数据集
		/// </summary>
		/// <param name="cmd">OracleCommand对象,指定存储过程名称及参数信息</param>
		/// <returns>返回存储过程中取回的数据集</returns>
		public DataSet EftCallProcedureDataSet(OracleCommand cmd, bool keepConnectWhenReaderClose)
		{
			// The open runs before the try. EftOpen logs its own failure and returns false, so a
			// failed open surfaces later as a logged Fill error.
			if(eftConn==null || eftConn.State==ConnectionState.Closed) EftOpen();
			DataSet ds=null;
			
			// On failure an empty DataSet comes back, never null.
			ds = new DataSet();
			try
			{
				cmd.Connection=eftConn;
				if(bInTranscation) cmd.Transaction = eftTx;
				OracleDataAdapter da = new OracleDataAdapter(cmd);
				// Each result set becomes its own table in ds: Table, Table1, and so on.
				da.Fill(ds);
			}
			catch( Exception ex)	
			{
				EftLogException(ex.ToString());
			}
			finally
			{
				if(! bKeepConnection && ! bInTranscation)
				{
					if(eftConn!=null) eftConn.Close();
					eftConn = null;

				}

			}
			return ds;
		}

		/// <summary>
		/// 执行一次不返回结果集的存储过程
		/// </summary>
		/// <param name="cmd">OracleCommand对象,指定存储过程名称及参数信息</param>
		/// <returns>返回存储过程中输出参数的集合</returns>
		private OracleParameterCollection EftCallPorcedureNonReader(OracleCommand cmd)
		{
			try
			{
				// The command type is set here, so callers that pass only a name still run it as a
				// procedure.
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.UpdatedRowSource=UpdateRowSource.None;
				cmd.ExecuteNonQuery();
				// The command's own collection is returned, which holds output and return values
				// after execution. The collection overload passes clones, so the caller's
				// collection is left unchanged.
				return cmd.Parameters;
			}
			catch( Exception ex)	
			{
				if(! bKeepConnection)
				{
					if(eftConn!=null) eftConn.Close();
					eftConn = null;
				}

				EftLogException(ex.ToString());
				return null;
			}
			finally
			{
			}

		}

		/// <summary>
		/// 返回游标指针所指记录.用于存储过程中没有定义数据库游标返回值情况.
		/// </summary>
		/// <param name="cmd">OracleCommand对象,指定存储过程名称及参数信息</param>
		/// <returns>返回查询指针</returns>
		private OracleDataReader EftCallProcedureReader(OracleCommand cmd, bool keepConnectWhenReaderClose)
		{
			try
			{
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.UpdatedRowSource=UpdateRowSource.OutputParameters;
				if(keepConnectWhenReaderClose || bInTranscation)
					return cmd.ExecuteReader(CommandBehavior.KeyInfo);
				else
					return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			catch( Exception ex)	
			{
				if(eftConn!=null) eftConn.Close();
				eftConn = null;
				EftLogException(ex.ToString());
				return null;
			}
			finally
			{
			}
        }

		/// <summary>
		/// 调用存储过程，执行后不需要返回值
		/// </summary>
		/// <param name="procedureName">存储过程名称</param>
		/// <param name="parameterCollection">存储过程参数</param>
		/// <returns>返回存储过程中输出参数的集合</returns>
		public OracleParameterCollection EftCallProcedureNonQuery(string procedureName,OracleParameterCollection parameterCollection)
		{
			try
			{
				// The command type is not set here; EftCallPorcedureNonReader sets it to
				// StoredProcedure.
				if(eftConn==null || eftConn.State==ConnectionState.Closed) EftOpen();
				OracleCommand cmd=new OracleCommand(procedureName, eftConn);
				if(bInTranscation) cmd.Transaction = eftTx;
				// Each parameter is cloned, so the caller's collection stays detached from this
				// command and can be passed in again.
				foreach(OracleParameter aParameter in parameterCollection)
					cmd.Parameters.Add((OracleParameter)((ICloneable)aParameter).Clone());

				// On failure the helper returns null, and the finally below still closes the
				// connection unless it is being kept or holds a transaction.
				return EftCallPorcedureNonReader(cmd);
			}
			catch( Exception ex)	
			{
				EftLogException(ex.ToString());
				return null;
			}			
			finally
			{
				if(! bKeepConnection && ! bInTranscation)
				{
					if(eftConn!=null) eftConn.Close();
					eftConn = null;
				}
				
			}

		}

		
		/// <summary>
		/// 调用存储过程，执行后不需要返回值
		/// </summary>
		/// <param name="procedureName">存储过程名称</param>
		/// <param name="parameterList">存储过程参数</param>
		/// <param name="valueList">参数对应的值</param>
		/// <returns>返回存储过程中输出参数的集合</returns>
		public OracleParameterCollection EftCallProcedureNonQuery(string procedureName,ArrayList parameterList,ArrayList valueList)
		{
			int i=0;

			try
			{
				if(eftConn==null || eftConn.State==ConnectionState.Closed) EftOpen();
				OracleCommand cmd=new OracleCommand(procedureName, eftConn);
				if(bInTranscation) cmd.Transaction = eftTx;
				// Parameters and values are added by position, as in EftCallProcedureDataSet.
				cmd.CommandType = CommandType.StoredProcedure;
				foreach(OracleParameter aParameter in parameterList)
				{
					cmd.Parameters.Add(aParameter);
				}
				foreach(object aValue in valueList)
				{
					cmd.Parameters[i].Value=aValue;
					i++;
				}
				return EftCallPorcedureNonReader(cmd);
			}
			catch( Exception ex)	
			{
				if(eftConn!=null) eftConn.Close();
				eftConn = null;
				EftLogException(ex.ToString());
				return null;
			}			
			finally
			{
				if(! bKeepConnection && ! bInTranscation)
				{
					if(eftConn!=null) eftConn.Close();
					eftConn = null;
				}

			}
		}


		/// <summary>
		/// 调用存储过程，执行后不需要返回值
		/// </summary>
		/// <param name="procedureName">存储过程名称</param>
		/// <param name="parameterCollection">存储过程参数</param>
		/// <returns>返回存储过程中输出参数的集合</returns>
		public OracleParameterCollection EftCallProcedureExecuteScaler(string procedureName,OracleParameterCollection parameterCollection)
		{
			// Runs the procedure as a non-query. A single result has to be read from an output or
			// return-value parameter in the returned collection.
			return EftCallProcedureNonQuery(procedureName,parameterCollection);			
		}
		
		/// <summary>
		/// 调用存储过程，执行后不需要返回值
		/// </summary>
		/// <param name="procedureName">存储过程名称</param>
		/// <param name="parameterList">存储过程参数</param>
		/// <param name="valueList">参数对应的值</param>
		/// <returns>返回存储过程中输出参数的集合</returns>
		public OracleParameterCollection EftCallProcedureExecuteScaler(string procedureName,ArrayList parameterList,ArrayList valueList)
		{
			return EftCallProcedureNonQuery(procedureName,parameterList,valueList);
		}


		/// <summary>
		/// 调用存储过程，取数据指针
		/// </summary>
		/// <param name="procedureName">存储过程名称</param>
		/// <param name="parameterCollection">存储过程参数</param>
		/// <returns>返回存储过程中取回的数据指针</returns>
		public OracleDataReader EftCallProcedureGetExecuteReader(string procedureName, 
																OracleParameterCollection parameterCollection)
		{
			// Unlike the list overload, this one defaults to closing the connection together with
			// the reader, not to bKeepConnection.
			return EftCallProcedureGetExecuteReader(procedureName, parameterCollection, false);
		}
		/// <summary>
		/// 调用存储过程，取数据指针
		/// </summary>
		/// <param name="procedureName">存储过程名称</param>
		/// <param name="parameterCollection">存储过程参数</param>
		/// <param name="keepConnectWhenReaderClose">关闭指针时是否维持连接</param>
		/// <returns>返回存储过程中取回的数据指针</returns>
		public OracleDataReader EftCallProcedureGetExecuteReader(string procedureName, 
			OracleParameterCollection parameterCollection, bool keepConnectWhenReaderClose)
		{
			try
			{
				// Outside a transaction each call starts from a fresh connection; Close also drops
				// any held reader.
				if(!bInTranscation) Close();
				// After the Close above, EftOpen builds a new connection object. Inside a
				// transaction it keeps the current one.
				EftOpen();
				// Outside a transaction Close has already set the reader to null. Inside one, the
				// earlier reader is closed here.
				if(eftDataReader!=null) eftDataReader.Close();
				OracleCommand cmd=new OracleCommand(procedureName, eftConn);
				if(bInTranscation) cmd.Transaction = eftTx;
				cmd.CommandType = CommandType.StoredProcedure;
				foreach(OracleParameter aParameter in parameterCollection)
					cmd.Parameters.Add((OracleParameter)((ICloneable)aParameter).Clone());
				// With CloseConnection, the connection closes when the caller closes the returned
				// reader. Otherwise it stays open until Close.
				eftDataReader=EftCallProcedureReader(cmd, keepConnectWhenReaderClose);
			}
			catch( Exception ex)	
			{
				EftLogException(ex.ToString());
				return null;
			}
			// Null when EftCallProcedureReader failed, since it returns null then.
			return eftDataReader;

		}

		/// <summary>
		/// 调用存储过程，取数据指针
		/// </summary>
		/// <param name="procedureName">存储过程名称</param>
		/// <param name="parameterList">存储过程参数</param>
		/// <param name="valueList">参数对应的值</param>
		/// <returns>返回存储过程中取回的数据指针</returns>
		public OracleDataReader EftCallProcedureGetExecuteReader(string procedureName, 
			ArrayList parameterList,ArrayList valueList)
		{
			return EftCallProcedureGetExecuteReader(procedureName, parameterList, valueList, bKeepConnection);
		}

		public OracleDataReader EftCallProcedureGetExecuteReader(string procedureName, 
			ArrayList parameterList,ArrayList valueList, bool keepConnectWhenReaderClose)
		{
			int i=0;

			try
			{
				// Same connection handling as the collection overload; parameters and values are
				// then matched by position.
				if(!bInTranscation) Close();
				EftOpen();
				if(eftDataReader!=null) eftDataReader.Close();
				OracleCommand cmd=new OracleCommand(procedureName, eftConn);
				if(bInTranscation) cmd.Transaction = eftTx;
				cmd.CommandType = CommandType.StoredProcedure;
				foreach(OracleParameter aParameter in parameterList)
				{
					cmd.Parameters.Add(aParameter);
				}
				foreach(object aValue in valueList)
				{
					cmd.Parameters[i].Value=aValue;
					i++;
				}
				eftDataReader=EftCallProcedureReader(cmd, keepConnectWhenReaderClose);
			}
			catch( Exception ex)	
			{
				EftLogException(ex.ToString());
				return null;
			}
			return eftDataReader;
		}

		/// <summary>
		/// 关闭数据连接.
		/// </summary>
		public void Close()
		{
			try
			{
				// Dropping the reference neither commits nor rolls back the transaction.
				bInTranscation = false;
				if( eftTx!=null) eftTx=null;
				if( eftConn!=null)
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
			catch(Exception ex)	
			{
				// The cleanup is repeated here so that a failure part-way still clears every
				// field.
				bInTranscation = false;
				if( eftTx!=null) eftTx=null;
				if( eftConn!=null) eftConn.Close();
				eftConn = null;
				if(eftDataReader!=null) eftDataReader.Close();
				eftDataReader = null;
				EftLogException(ex.ToString());
			}
			finally
			{

			}
		}

		/// <summary>
		/// 取数据集.
		/// </summary>
		/// <param name="tableName">表名称</param>
		/// <param name="command">Select SQL语句</param>
		/// <param name="dataSet">数据集，获取的数据将通过该参数返回</param>
		/// <returns>返回是否获取成功</returns>
		/// <remarks>
		/// 在该函数中可确定SQL语句到具体表或视图的映射关系
		/// </remarks>
		public bool EftGetDataSet(string tableName, string command, DataSet dataSet)
		{
			bool isSuccess = false;
			try
			{
				// EftOpenConnection builds a new adapter for command and remembers command under
				// tableName through EftSet. A later EftUpdateDataSet(tableName, dataSet) finds it
				// again through EftGetCommand.
				if(EftOpenConnection(tableName, command))
				{
					if(eftDataAdapter==null) return false;
					// Rows go into the table named tableName, which is created if the DataSet does
					// not have it yet.
					eftDataAdapter.Fill(dataSet,tableName);
					isSuccess = true;
				}
			}
			catch( Exception ex)	
			{
				if(eftConn!=null) eftConn.Close();
				eftConn = null;
				EftLogException(ex.ToString());
				return false;
			}
			finally
			{
				if( bKeepConnection == false && ! bInTranscation)
				{
					Close();
				}

			}
			return isSuccess;
		}
		/// <summary>
		/// 更新数据集
		/// </summary>
		/// <param name="tableName">表名称</param>
		/// <param name="dataSet">数据集，获取的数据将通过该参数返回</param>
		/// <returns>返回是否更新成功</returns>
		public bool EftUpdateDataSet(string tableName, DataSet dataSet)
		{

			DataTable modifiedDataTable = null;

			// The SELECT remembered for tableName rebuilds the adapter and command builder that
			// Update uses. This call is outside the try, and it logs its own failure.
			EftOpenConnection(tableName, EftGetCommand(tableName));
			try
			{
				// Added and modified rows are sent first, then deleted rows. GetChanges returns
				// copies, so the blanking below changes only the copy sent to the database.
				modifiedDataTable = dataSet.Tables[tableName].GetChanges(DataRowState.Added | DataRowState.Modified);
				if( modifiedDataTable != null)
				{
					// '' can't insert to database on string field
					foreach(DataRow aRow in modifiedDataTable.Rows)
					{
						// Each value whose string form is empty becomes DBNull. For example, a row
						// ("A1","",3) is sent as ("A1",NULL,3).
						for(int ii=0;ii<modifiedDataTable.Columns.Count;ii++)
							if(aRow[ii] + "" == "")
							{
								aRow[ii] = System.DBNull.Value;
							}
					}
					eftDataAdapter.Update(modifiedDataTable);
				}
				modifiedDataTable = dataSet.Tables[tableName].GetChanges(DataRowState.Deleted);
				if( modifiedDataTable != null) eftDataAdapter.Update(modifiedDataTable);
				modifiedDataTable = dataSet.Tables[tableName].GetChanges(DataRowState.Detached);
				if( modifiedDataTable != null) eftDataAdapter.Update(modifiedDataTable);

				// This runs only after every batch succeeded. It marks all rows unchanged and
				// removes deleted rows; on failure the changes stay pending.
				dataSet.Tables[tableName].AcceptChanges();
				return true;
			}
			catch( Exception ex)	
			{
				if(eftConn!=null) eftConn.Close();
				eftConn = null;
				EftLogException(ex.ToString());
				return false;
			}
			finally
			{
				if( bKeepConnection == false && ! bInTranscation)
				{
					Close();
				}

			}
		}

		/// <summary>
		/// 更新数据集
		/// </summary>
		/// <param name="tableName">表名称</param>
		/// <param name="command">SQL语句</param>
		/// <param name="dataSet">数据集，获取的数据将通过该参数返回</param>
		/// <returns>返回是否更新成功</returns>
		public bool EftUpdateDataSet(string tableName, string command, DataSet dataSet)
		{
			try
			{
				// Unlike the other overload, the whole table goes to Update in one call, with no
				// conversion of blank values to DBNull.
				EftOpenConnection(tableName, command);
				eftDataAdapter.Update(dataSet, tableName);
				return true;
			}
			catch( Exception ex)	
			{
				if(eftConn!=null) eftConn.Close();
				eftConn = null;
				EftLogException(ex.ToString());
				return false;
			}
			finally
			{
				if( bKeepConnection == false && ! bInTranscation)
				{
					Close();
				}

			}
		}

		/// <summary>
		/// 获取SQl语句
		/// </summary>
		/// <param name="tableName">表名称</param>
		/// <returns>返回相应的SQL语句</returns>
		public string EftGetCommand(string tableName)
		{
			// Returns the text that EftSet stored for tableName through the inherited store.
			return (string)EftGet(tableName);
		}

		/// <summary>
		/// 建立数据库连接， 并取数据集 
		/// </summary>
		/// <param name="tableName">表名称</param>
		/// <param name="command">SQL语句</param>
		/// <returns>返回是否建立成功</returns>
		private bool EftOpenConnection(string tableName, string command)
		{
			try
			{
				if(eftConn == null) 
					eftConn = new OracleConnection(eftStrSource);
				if(eftConn.State == ConnectionState.Closed) eftConn.Open();

				// A new adapter is built on each call, replacing the previous adapter and any
				// commands it held.
				eftDataAdapter =new OracleDataAdapter(command, eftConn);

				// A freshly built adapter holds only a SelectCommand, so only that command gets
				// the transaction here.
				if(this.bInTranscation)
				{
					if(eftDataAdapter.DeleteCommand!=null) eftDataAdapter.DeleteCommand.Transaction = eftTx;
					if(eftDataAdapter.InsertCommand!=null) eftDataAdapter.InsertCommand.Transaction = eftTx;
					if(eftDataAdapter.SelectCommand!=null) eftDataAdapter.SelectCommand.Transaction = eftTx;
					if(eftDataAdapter.UpdateCommand!=null) eftDataAdapter.UpdateCommand.Transaction = eftTx;
				}

				// The builder generates insert, update and delete statements from the SELECT when
				// Update runs. That needs a SELECT over one table with a key.
				eftCommandBuilder=new OracleCommandBuilder(eftDataAdapter);
					
				EftSet(tableName, command);
				return true;			
			}
			catch( Exception ex)	
			{
				EftLogException(ex.ToString());
				return false;
			}	
		}

		/// <summary>
		/// 建立数据库连接
		/// </summary>
		/// <returns>返回是否建立成功</returns>
		public bool EftOpen()
		{
			try
			{
				if(eftConn == null) 
					eftConn = new OracleConnection(eftStrSource);
				// Reuses the existing connection object; only a closed one is reopened.
				if(eftConn.State == ConnectionState.Closed) eftConn.Open();
				return true;			
			}
			catch( Exception ex)	
			{
				EftLogException(ex.ToString());
				return false;
			}	
		}

		/// <summary>
		/// 创建参数集合
		/// </summary>
		/// <returns>OracleParameterCollection</returns>
		public OracleParameterCollection EftCreateParameterCollection()
		{
			// The Parameters collection of a throwaway command, to be filled and passed to the
			// collection overloads, which clone each entry.
			return new OracleCommand().Parameters;
		}
		/// <summary>
		/// 得到当前的OracleConnection数据库连接
		/// 注意：不对该对象进行任何操作，否则有可能出现不可预料的问题。
		/// </summary>
		public OracleConnection EftGetSqlConnection()
		{
			// Methods close this object and set the field to null, so a reference obtained here
			// can go stale.
			return eftConn;
		}

		/// <summary>
		/// 把日期格化为Oracle的日期格式
		/// </summary>
		/// <param name="aDate">日期</param>
		/// <returns>返回加上to_date的日期</returns>
		public string EftShortDate(DateTime aDate)
		{
			// The invariant culture keeps the digits and the "/" separator whatever the thread
			// culture is. For example, month 3 and day 5 give '03/05/yyyy'.
			return "to_date('"+aDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)+"','MM/DD/YYYY')";
		}

		/// <summary>
		/// 把前台格式化好的日期字符串转换为Oracle数据库表达的日期数据类型
		/// </summary>
		/// <param name="aDate">前台格式化好的日期字符串</param>
		/// <returns>返回Oracle数据库表达的日期数据类型</returns>
		public string EftShortDate(string aDate)
		{
			// Single quotes are doubled so the text stays inside the literal; for example, O'X
			// becomes O''X.
			string literal = (aDate == null) ? "" : aDate.Replace("'", "''");
			return "to_date('"+ literal + "','MM/DD/YYYY')";
		}
	
		/// <summary>
		/// 根据一个临时表名取出其表结构中的一行
		/// </summary>
		/// <param name="realTableName">临时表名</param>
		/// <returns>DataTable</returns>
		public DataTable EftGetOneRowTable(string realTableName)
		{
			DataSet ds=new DataSet();
			// rownum<=1 yields at most one row. Even with an empty table the result still carries
			// the column schema.
			string commandText="select * from "+realTableName+" where rownum<=1";

			try
			{
				// The current adapter's SelectCommand is reused and its text overwritten, so
				// EftOpenConnection must have run before this.
				eftDataAdapter.SelectCommand.CommandText=commandText;
				if(eftConn.State == ConnectionState.Closed) 
					eftConn.Open();
				// The __Eft_ prefix keeps this lookup table apart from the caller's tables in the
				// DataSet.
				eftDataAdapter.Fill(ds,"__Eft_"+realTableName);
			}
			catch( Exception ex)	
			{
				// The connection is closed but the field is kept. Later callers test State and
				// reopen it.
				if(eftConn!=null) eftConn.Close();
				EftLogException(ex.ToString());
				return null;
			}
			
			return ds.Tables["__Eft_"+realTableName];
		}

		
		/// <summary>
		/// 将DataRow的当前值生成用于Insert的SQL语句
		/// </summary>
		/// <param name="aRow">DataRow</param>
		/// <returns>Insert语句</returns>
		protected string EftGetInsertCommand(DataRow aRow)
		{
			if(eftDataAdapter.InsertCommand==null)
				eftDataAdapter.InsertCommand=new OracleCommand();
			// Parameters are cleared before the table-name check, so a "" return leaves the
			// command with no parameters.
			if(eftDataAdapter.InsertCommand.Parameters!=null)
				eftDataAdapter.InsertCommand.Parameters.Clear();

			if(eftRealTableName=="")
				return "";

			// For columns A and B this builds: INSERT INTO T(A,B) Values(:A,:B).
			string commandText="INSERT INTO "+eftRealTableName+"(";
			string parText="";

			for(int i=0;i<eftSelCols.Length;i++)
			{
				// The value is the row's i-th column, paired by position with eftSelCols[i].
				eftDataAdapter.InsertCommand.Parameters.Add(
					new OracleParameter(eftSelCols[i],aRow[i]));
				commandText=commandText+eftSelCols[i]+",";
				parText=parText+":"+eftSelCols[i]+",";
			}
			
			// Removes the trailing comma from both lists.
			parText=parText.Substring(0,parText.Length-1);
			commandText=commandText.Substring(0,commandText.Length-1)+")";
			commandText=commandText+" Values("+parText+")";
			return commandText;
		}


		/// <summary>
		/// 将DataRow的当前值生成用于Update的SQL语句
		/// </summary>
		/// <param name="aRow">DataRow</param>
		/// <returns>Update语句</returns>
		protected string EftGetUpdateCommand(DataRow aRow)
		{
			if(eftDataAdapter.UpdateCommand==null)
				eftDataAdapter.UpdateCommand=new OracleCommand();
			if(eftDataAdapter.UpdateCommand.Parameters!=null)
				eftDataAdapter.UpdateCommand.Parameters.Clear();
			
			if(eftRealTableName=="")
				return "";
			// Rows of a table without a primary key cannot be matched, so an exception is thrown.
			DataColumn[] priCols=aRow.Table.PrimaryKey;
			if(priCols.Length<1)
				throw new Exception(aRow.Table.TableName+" does not have any primary key.");

			string commandText="UPDATE "+eftRealTableName+" SET ";

			for(int i=0;i<eftSelCols.Length;i++)
			{
				eftDataAdapter.UpdateCommand.Parameters.Add(
					new OracleParameter(eftSelCols[i],aRow[i]));
				// For columns A and B with key A this builds: UPDATE T SET A=:A,B=:B followed by
				// the WHERE text parsed from the SELECT and A=:KEY_A.
				commandText=commandText+eftSelCols[i]+"=:"+eftSelCols[i]+",";
			}

			commandText=commandText.Substring(0,commandText.Length-1)+" "+eftWhereTxt;
			// WHERE or AND is chosen by whether the SELECT already had a WHERE clause.
			commandText+=(eftWhereTxt=="") ? " WHERE " : " AND ";
			for(int j=0;j<priCols.Length;j++)
			{
				// The KEY_ prefix keeps key parameters apart from the SET parameter of the same
				// column.
				eftDataAdapter.UpdateCommand.Parameters.Add(
					new OracleParameter("KEY_"+priCols[j].ColumnName,aRow[priCols[j]]));
				commandText=commandText+priCols[j].ColumnName+"=:KEY_"+priCols[j].ColumnName+" AND ";
			}
			// Removes the final " AND ".
			commandText=commandText.Substring(0,commandText.Length-" AND ".Length);

			return commandText;
		}
		/// <summary>
		/// 将DataRow的当前值生成用于Delete的SQL语句
		/// </summary>
		/// <param name="aRow">DataRow</param>
		/// <returns>Delete语句</returns>
		protected string EftGetDeleteCommand(DataTable aTable,DataRow aRow)
		{
			if(eftDataAdapter.DeleteCommand==null)
				eftDataAdapter.DeleteCommand=new OracleCommand();
			if(eftDataAdapter.DeleteCommand.Parameters!=null)
				eftDataAdapter.DeleteCommand.Parameters.Clear();
			
			if(eftRealTableName=="")
				return "";

			string commandText="DELETE FROM "+eftRealTableName+" WHERE ";
			for(int i=0;i<eftSelCols.Length;i++)
			{
				eftDataAdapter.DeleteCommand.Parameters.Add(
					new OracleParameter(eftSelCols[i],aRow[i]));
				commandText=commandText+eftSelCols[i]+"=:"+eftSelCols[i]+" and ";
				// The loop stops after the first column, so the statement is for example DELETE
				// FROM T WHERE A=:A.
				if(i==0)
				{ 
					break; 
				}
			}

			// The loop appends " and " whenever there is at least one column, so the else branch
			// is reached only with an empty column list.
			if(commandText.IndexOf(" and ")!=-1)
				commandText=commandText.Substring(0,
					commandText.Length-" and ".Length);
			else
				throw new Exception("Invalid delete command:\r\n"+commandText+"\r\n");
			
			return commandText;
		}

		/// <summary>
		/// Derives eftWhereTxt, eftRealTableName and then eftSelCols from the adapter's current
		/// SELECT. Searches run on an upper-cased copy whose positions match the original text, so
		/// WHERE text can be cut from the original.
		/// </summary>
		protected void EftParseSelectCommandText()
		{

			string sourceCmdText=
				eftDataAdapter.SelectCommand.CommandText.Trim();
			string cmdText = sourceCmdText.ToUpper();
			// An ORDER BY clause belongs to neither the table name nor the WHERE text.
			int i = cmdText.IndexOf("ORDER BY");
			if(i!=-1)
			{
				sourceCmdText = sourceCmdText.Substring(0,i).Trim();
				cmdText = cmdText.Substring(0,i).Trim();
			}
			i = cmdText.IndexOf("WHERE");

			if(i!=-1)
				eftWhereTxt = sourceCmdText.Substring(i); 
			else
				eftWhereTxt="";
			// Takes the text after the first FROM. For example, "SELECT A,B FROM T WHERE X=1"
			// gives "T WHERE X=1", which the next step cuts to "T".
			eftRealTableName=cmdText.Substring(cmdText.IndexOf("FROM")+4).Trim();

			//取出表名称
			int wherePos = eftRealTableName.IndexOf("WHERE");
			if(wherePos != -1)
				eftRealTableName=eftRealTableName.Substring(0,wherePos).Trim();
				
			// A comma means several tables, for example "T1,T2"; the name is cleared so no
			// statements are built.
			if(eftRealTableName.IndexOf(",")!=-1)
				eftRealTableName="";
			//取出需要操作的列名称
			EftGetSelectCommandColNames();
		}


		protected void EftGetSelectCommandColNames()
		{
			// Without a table name, eftSelCols keeps its previous value.
			if(eftRealTableName == "" ) return;
			// The SELECT text is read before the one-row lookup replaces it.
			string cmdText=eftDataAdapter.SelectCommand.CommandText.Trim().ToUpper();
			//取出第一行
			eftTmpTable=EftGetOneRowTable(eftRealTableName);

			int selectPos = cmdText.IndexOf("SELECT") +6;
			int fromPos = cmdText.IndexOf("FROM");
			// The select list between SELECT and FROM. For example, "A, B B2" becomes ["A","B"],
			// because only the first word of each item is kept.
			string tmpString = cmdText.Substring(selectPos,fromPos-selectPos).Trim();

			// An explicit column list is split on commas, each column without its alias. With *,
			// the column names come from the one-row table instead.
			if(tmpString.IndexOf("*")==-1)
			{				
				eftSelCols=tmpString.Split(',');
				for(int c=0;c<eftSelCols.Length;c++)
					eftSelCols[c]=eftSelCols[c].Trim().Split(' ')[0];
			}
			else
			{
				// If the one-row lookup failed, eftSelCols keeps its previous value.
				if(eftTmpTable !=null)
				{
					DataColumnCollection columns=eftTmpTable.Columns;

					//数据库列
					eftSelCols=new String[columns.Count];
					int i=0;
					while(i<columns.Count)
					{
						// For these filled columns, the string form of each column is its name.
						eftSelCols[i] = columns[i]+"";
						i++;
					}
				}
			}
		}
		#endregion

	}
}
