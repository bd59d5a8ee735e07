/*
 * Declares a database facade whose members carry the Eft prefix: connection, transaction and
 * command control, DataSet fill and update, date formatting and stored-procedure calls. Unlike
 * IDBAdapter, its command methods take plain strings with no parameter lists, and transactions can
 * be begun or rolled back by name.
 */
using System;
using System.Data;
using System.Collections;

using Node.DEAdapter.DB;

namespace Node.DEAdapter.Manageable
{
    /// <summary>
    /// IBaseDB
    /// </summary>
    public interface IBaseDB
    {
        byte EftGetDbType();
        void EftKeepConnectionAfterExecute(bool isKeepConnection);

        bool EftBeginTransaction(string transactionName);

        bool EftBeginTransaction();

        void EftEndTransaction();

        bool EftCommit();

        bool EftRollBack(string transactionName);

        bool EftRollBack();

        bool EftExecuteNonQuery(string command);

        void Close();

        bool EftGetDataSet(string tableName, string command,
            DataSet dataSet);

        bool EftUpdateDataSet(string tableName, DataSet dataSet);

        bool EftUpdateDataSet(string tableName,
                 string command, DataSet dataSet);

        string EftGetCommand(string tableName);

        bool EftOpen();

        /// <summary>
        /// These two overloads turn either a DateTime or a date string into a string. The
        /// implementer decides the format of the result.
        /// </summary>
        string EftShortDate(DateTime aDate);

        string EftShortDate(string aDate);

        DataTable EftGetOneRowTable(string realTableName);

        object EftGetExecuteScaler( string command );

        DataSet EftCallProcedureDataSet(string procedurename, ArrayList parameterList, ArrayList valueList);

        /// <summary>
        /// This overload adds a flag that the other CallProcedureDataSet lacks; the flag is tied to
        /// whether the connection stays open when the reader closes.
        /// </summary>
        DataSet EftCallProcedureDataSet(string procedurename, ArrayList parameterList, ArrayList valueList, bool keepConnectWhenReaderClose);
    }
}
