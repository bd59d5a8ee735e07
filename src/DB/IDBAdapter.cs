/*
 * Declares a database adapter contract covering connection and transaction control, commands and
 * scalar queries, filling and updating DataSets and DataTables, and schema lookups. Parameters
 * travel as untyped ArrayLists. Each overload marked Obsolete has a twin that also takes an
 * ArrayList of parameters, so callers can move to the twin without other changes.
 */
using System;
using System.Data;
using System.Collections;

namespace Node.DEAdapter.DB
{
	public interface IDBAdapter
	{
        void KeepConnectionAfterExecute(bool isKeepConnection);
        void SetCommandTimeout(int timeout);
        byte GetDbType();

        bool BeginTransaction();
        void EndTransaction();
        bool CommitTransaction();
        bool RollBackTransaction();
        
        /// <summary>
        /// The Obsolete attribute makes the compiler warn at each call of this overload. The
        /// ArrayList overload below is the unmarked alternative.
        /// </summary>
        [Obsolete("The method is deprecated")]
		bool ExecuteNonQuery(string command);
        bool ExecuteNonQuery(string command, ArrayList parameters);
        
        [Obsolete("The method is deprecated")] 
        object ExecuteScalar(string command);
        object ExecuteScalar(string command, ArrayList parameters);

        /// <summary>
        /// Procedure parameter names and their values are passed as two separate ArrayLists, not as
        /// one keyed collection.
        /// </summary>
        DataSet CallProcedureDataSet(string procedurename, ArrayList parameterList, ArrayList valueList);

        void Close();
        
        [Obsolete("The method is deprecated")] 
        bool GetDataSet(string tableName, string command, DataSet dataSet);
        
        /// <summary>
        /// The method returns only a bool, so the caller-supplied DataSet is the only place any
        /// fetched rows can land.
        /// </summary>
        bool GetDataSet(string tableName, string command, ArrayList parameters, DataSet dataSet);
        
        [Obsolete("The method is deprecated")] 
        bool GetDataTable(string command, DataTable dataTable);
        
        bool GetDataTable(string command, ArrayList parameters, DataTable dataTable);

        bool UpdateDataSet(string tableName, DataSet dataSet);
        
        [Obsolete("The method is deprecated")] 
        bool UpdateDataSet(string tableName, string command, DataSet dataSet);
        
        bool UpdateDataSet(string tableName, string command, ArrayList parameters, DataSet dataSet);

        bool Open();

        DataTable GetTableList();

        DataTable GetViewList();

        DataTable GetFieldsByTable(string tableName);

        DataTable GetSchemaTable(string command);

        DataTable GetStoredProcedureList();

        /// <summary>
        /// This GetSchemaTable overload takes a procedure name with the same pair of name and value
        /// lists that CallProcedureDataSet takes.
        /// </summary>
        DataTable GetSchemaTable(string procedureName,ArrayList parameterList,   ArrayList valueList);
	}
}
