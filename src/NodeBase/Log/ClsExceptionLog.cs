namespace Node.DEAdapter.NodeBase.Log
{
	using System;
	using Node.DEAdapter.Manageable;
	/// <summary>
	/// Summary description for ClsExceptionLog.
	/// </summary>
	[Serializable()]
	public class ClsExceptionLog : Node.DEAdapter.Log.ClsExceptionLog
	{
		/// <summary>
		/// Whether change the file name if the file size is outof range
		/// </summary>
		protected bool SizeMatter = false;

		#region Constructors
		/// <summary>
		/// Without an argument this log writes to ExceptionLog.txt.
		/// </summary>
		public ClsExceptionLog():base("ExceptionLog.txt")
		{
		}
			/// <summary>
			/// SingleTone / createableInstance()
			/// </summary>
			/// <returns></returns>
			public static ClsExceptionLog EftGetLogInstance()
		{
			return myLog;
		}
		#endregion

		#region ExceptionLog override methods
		/// <summary>
		/// This hides the inherited overload, which already appends a blank line, so each message
		/// ends with two blank lines.
		/// </summary>
		public bool EftAppend(string message)
		{
			return base.EftAppend(message + "\r\n\r\n");
		}
		/// <summary>
		/// Returns true only when writing the exception text did not throw.
		/// </summary>
		public bool EftAppend(Exception e)
		{
			bool retVal = false;
			try
			{
				EftAppend(e.ToString() + "\r\n\r\n");
				retVal = true;
			}
			catch(Exception ee)
			{
				EftAppend(ee.ToString() + "\r\n\r\n");
			}
			return retVal;
		}
		#endregion

		#region Instance
		/// <summary>
		/// Created once per process and handed out by EftGetLogInstance.
		/// </summary>
		private static ClsExceptionLog myLog = new ClsExceptionLog();
		#endregion
	}
}
