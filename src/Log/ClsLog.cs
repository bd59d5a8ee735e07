/*
 * Wraps a ClsLogWriter so text can be appended to a named log file, and routes SQL through an
 * IBaseDB to write log rows or read them back. The name and size setters update the writer first
 * and then keep a local copy, which EftGetLogName returns.
 */
using System;
using Node.DEAdapter.IO;
using Node.DEAdapter.Manageable;
using System.Data;

namespace Node.DEAdapter.Log
{
	[Serializable]
	public class ClsLog : IBaseLog
	{
		protected string logName = "MessageLog.txt";
		protected ClsLogWriter logWriter;
		protected bool activeDB = false;
		protected int fileSize = 0;
		protected string eftStrSource;
		protected byte eftDBType ;
		public ClsLog()
		{
			// The parameterless constructor replaces the field's initial value, so the default
			// writer targets LogException.txt.
			logName = "LogException.txt";
			logWriter = new ClsLogWriter(logName);
		}
		public ClsLog(string filename)
		{
			logName = filename;
			logWriter = new ClsLogWriter(logName);
		}
		public void EftSetLogName(string filename)
		{
			logWriter.EftSetLogFileName(filename);
			logName = filename;
		}
		public void EftSetFileSizeMB(int size)
		{
			logWriter.EftSetFileSize(size);
			fileSize = size;
		}
		public virtual bool EftAppend(string message)
		{
			try
			{
				return logWriter.EftAppend(message);
			}
			catch(Exception ex)
			{
				this.EftAppend(ex.ToString());
				return false;	
			}
		}
		public string EftGetLogName()
		{
			return logName;
		}
		public virtual bool EftAppend(IBaseDB db,string sql)
		{
			// SQL that is null, empty or only whitespace is rejected before db is touched, so db
			// only ever receives a non-blank statement.
			if(sql == null || sql.Trim() == "")
				return false;
			return db.EftExecuteNonQuery(sql);
		}

		public virtual DataSet EftGetDataSet(IBaseDB db, string sql)
		{
			DataSet dtSet = new DataSet();
			if(sql == null || sql.Trim() == "")
				return null;
			db.EftGetDataSet("log",sql,dtSet);
			return dtSet;
		}
		public virtual object EftGetObject(IBaseDB db, string sql)
		{
			if(sql == null || sql.Trim() == "")
				return null;
			return db.EftGetExecuteScaler(sql);
		}
	}
}
