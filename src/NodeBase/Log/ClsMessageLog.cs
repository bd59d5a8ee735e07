/*
 * Shared message log writing to MessageLog.txt, and each entry gets two line breaks appended so
 * entries are separated by a blank line.
 */
using System;
using Node.DEAdapter.Log;

namespace Node.DEAdapter.NodeBase.Log
{
	[Serializable]
	public class ClsMessageLog:ClsLog
	{
		private static ClsMessageLog myLog = new ClsMessageLog();
		public ClsMessageLog():base("MessageLog.txt")
		{
		}

		public static ClsMessageLog EftGetLogInstance()
		{
			return myLog;
		}

		public override bool EftAppend(string message)
		{
			return base.EftAppend(message + "\r\n\r\n");
		}
	}
}
