/*
 * Base web page that holds an optional message log, an optional exception log and a private copy
 * of the session. EftLogMessage and EftLogException put a timestamp in front of the text and
 * append it to the matching log. That log must first be set through EftSetMessageLog or
 * EftSetExceptionLog.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Node.DEAdapter.Manageable
{
	public class FrmManageable : Page
	{
		private Hashtable eftSessionHash;
		private ClsBaseContext eftContext;
		protected IBaseLog eftMsgLog;
		private IBaseLog eftExpLog;
		
		protected bool eftIsValidate = true;
		protected System.ComponentModel.Container components = null;
		public FrmManageable()
		{
			eftContext = new ClsContext();
		}
		public void EftSetSession(Hashtable aSession)
		{
		}
		public void EftSetSession(HttpSessionState aSession)
		{
			if(aSession == null)
				return;
			if(eftSessionHash == null)
				eftSessionHash = new Hashtable();
			ICollection keys = aSession.Keys;
			// The copy is cleared and refilled on each call, so it is a snapshot of the session at
			// that moment, and every key is read as a string.
			eftSessionHash.Clear();	
			foreach(string key in keys){
				eftSessionHash.Add(key,aSession[key]);
			}
		}
		
		public virtual bool EftLogException(string msg)
		{
			// With no log assigned, the text is raised as the message of an Exception.
			if(eftExpLog == null)
				throw new Exception(msg);
			return eftExpLog.EftAppend("[" + DateTime.Now + "]\r\n" + msg);
		}
		public virtual bool EftLogMessage(string msg)
		{
			if(eftMsgLog == null)
				throw new Exception(msg);
			return eftMsgLog.EftAppend("[" + DateTime.Now + "]\r\n" + msg);
		}
		
		public void EftSetMessageLog(IBaseLog msgLog)
		{
			this.eftMsgLog = msgLog;
		}
		public void EftSetExceptionLog(IBaseLog exceptionLog)
		{   
	    this.eftExpLog = exceptionLog;
		}
	}
}
