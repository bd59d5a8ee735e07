/*
 * Builds SELECT text for control tables, table schemas and the last record, and passes it to the
 * IDBAdapter given to the constructor, which fills and updates the DataSets. Table, column and key
 * names are joined into the SQL text as given.
 */
#region Imports
using System;
using System.Data;
using System.Collections;

using Node.DEAdapter.DB;
#endregion

namespace Node.DEAdapter.Data
{
	public class DataBaseAccess
	{
		public IDBAdapter dbAdapter = null;

		protected internal DataBaseAccess(IDBAdapter db)
	    {
			dbAdapter = db;
		}

		protected internal DataSet GetControlTable(string tableName)
		{
			// Rows come back sorted by seq_no, so the table must have that column.
			string sqlStr = "SELECT * FROM " + tableName + " ORDER BY seq_no";
			DataSet ds = new DataSet();
			dbAdapter.GetDataSet(tableName, sqlStr, new ArrayList(), ds);
			return ds;
		}

		protected internal DataSet GetTableSchema(string tableName)
		{
			// The condition 1 = -1 is never true, so the DataSet gets the table's columns but no
			// rows.
			string sqlStr = "SELECT * FROM " + tableName + " WHERE 1 = -1";
			DataSet ds = new DataSet();
			dbAdapter.GetDataSet(tableName, sqlStr, new ArrayList(), ds);
			return ds;
		}
		protected internal DataSet GetTableSchema(string tableName,string[] columns)
		{
			string sqlStr = "SELECT ";
			if(columns !=null && columns.Length >0)
			{
				for(int i = 0;i<columns.Length;i++)
				{
					if(i!=0)
						sqlStr += ", ";
					sqlStr += columns[i];
				}
			}else
				sqlStr += "*";
			sqlStr += " FROM " + tableName + " WHERE 1 = -1";
			DataSet ds = new DataSet();
			dbAdapter.GetDataSet(tableName, sqlStr, new ArrayList(), ds);
			return ds;
		}

		protected internal DataTable GetTableColumnSchema(string tableName)
		{
			string sqlStr = "SELECT * FROM " + tableName + " WHERE 1 = -1";
			return dbAdapter.GetSchemaTable(sqlStr);
		}

		protected internal bool UpdateDataSet(DataSet ds, string tableName)
		{
			if (ds == null)
				return false;
			return dbAdapter.UpdateDataSet(tableName,ds);
		}

		protected internal DataSet GetLastRecord(string tableName, string primaryKey)
		{
			string sqlStr = "SELECT TOP 1 * FROM " + tableName +
				" ORDER BY " + primaryKey + " DESC";
			DataSet ds = new DataSet();
			ArrayList alParam = new ArrayList();
			dbAdapter.GetDataSet(tableName, sqlStr, alParam, ds);
			return ds;
		}
		/// <summary>
		/// Reads a schema table that has ColumnName and ColumnSize columns, one row per column.
		/// Names are compared exactly, case included, and 9999 is returned when no row matches.
		/// </summary>
		public int getColumnSize(DataTable sourceTable, string columnName)
		{
			int rowCount = sourceTable.Rows.Count;
            int nameIdx = sourceTable.Columns.IndexOf("ColumnName");
            int sizeIndex = sourceTable.Columns.IndexOf("ColumnSize");
			for(int i = 0;i < rowCount;i++)
			{
				if(sourceTable.Rows[i][nameIdx].ToString() == columnName)
					return int.Parse(sourceTable.Rows[i][sizeIndex].ToString());
			}
			return 9999;
		}
	}
}
