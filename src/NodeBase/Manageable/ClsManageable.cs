/*
 * Connects the shared message and exception log instances to the inherited logging when
 * constructed, and adds helpers that append a database entry through a new log object.
 */
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.Log;

namespace Node.DEAdapter.NodeBase.Manageable
{
	public class ClsManageable:Node.DEAdapter.Manageable.ClsManageable
	{
		public ClsManageable() : base()
		{
			EftSetMessageLog(ClsMessageLog.EftGetLogInstance());
			EftSetExceptionLog(ClsExceptionLog.EftGetLogInstance());
		}

		public bool EftLogException(IBaseDB db, string sql)
		{
			ClsExceptionLog exceptionLog = new ClsExceptionLog();
			return exceptionLog.EftAppend(db, sql);
		}
		
		public bool EftLogMessage(IBaseDB db, string sql)
		{
			ClsMessageLog messageLog = new ClsMessageLog();

			return messageLog.EftAppend(db, sql);
		}
	}
}
