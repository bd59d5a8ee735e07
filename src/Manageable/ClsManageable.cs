/*
 * Holds a replaceable context (a new ClsContext at first), a session snapshot in a hashtable and
 * two optional logs. Context reads and writes pass straight to the held context, and EftSet
 * overwrites an existing key by removing it and then adding it. The logging methods add a
 * timestamp prefix, and they throw the message as an exception when no log has been assigned. So
 * unless an exception log is set first, an EftSet failure still surfaces as an exception.
 */
using System;
using System.Collections;

using System.Web;
using System.Web.SessionState;
using System.Security.Principal;


namespace Node.DEAdapter.Manageable
{
	/// <summary>
	/// 可管理对象基类: 上下文, Session 与日志
	/// </summary>
	[Serializable()]
	public class ClsManageable : IBaseClass 
	{
		private Hashtable eftSessionHash;
		private ClsBaseContext eftContext;
		private IBaseLog eftExpLog;
		protected IBaseLog eftMsgLog;

		public ClsManageable()
		{
			eftContext = new ClsContext();
		}

		/// <summary>
		/// 得到Context中的一个key的值
		/// </summary>
		/// <param name="aKey">key名</param>
		public object EftGet(object aKey)
		{
			return  eftContext.EftGet(aKey);
		}

		/// <summary>
		/// 删除Context中的某个key的Value
		/// </summary>
		/// <param name="aKey">key名</param>
		public void EftRemove(object aKey)
		{
            eftContext.EftRemove(aKey);
		}

		/// <summary>
		/// 判断当前会话上下文是否含有指定Key
		/// </summary>
		/// <param name="aKey">key名</param>
		public bool EftContainsKey(object aKey)
		{
			return eftContext.EftContainsKey(aKey);
		}
        /// <summary>
        /// 添加值到上下文
        /// </summary>
        /// <param name="aKey"></param>
        /// <param name="aValue"></param>
        /// <returns></returns>
		public bool EftSet(object aKey, object aValue)
		{
			bool returnValue = false;
			try
			{
				// Removing first makes the set an overwrite instead of a failure when the key
				// already exists.
				if (eftContext.EftContainsKey(aKey))
				{
					eftContext.EftRemove(aKey);
				}
                eftContext.EftAdd(aKey, aValue);
				returnValue = true;
			}
			catch (Exception ex)
			{				
				// With no exception log set, EftLogException throws, so this path raises a new
				// exception instead of returning false.
				EftLogException(ex.ToString());
				returnValue = false;
			}
			return returnValue;
		}

		public virtual bool EftSetContext(ClsBaseContext context)
		{
			bool returnValue = true;

			try
			{
				eftContext = context;
			}
			catch (Exception ex)
			{
				returnValue = false;
				EftLogException(ex.ToString());
			}
			return returnValue;
		}

		public virtual ClsContext EftGetContext()
		{
			// Throws InvalidCastException if EftSetContext stored a context that does not derive
			// from ClsContext.
			return (ClsContext) eftContext;
		}
        /// <summary>
        /// Session
        /// </summary>
        public Hashtable eftSession
        {
            get
            {
                return eftSessionHash;
            }
        }
        /// <summary>
        /// 设置Session
        /// </summary>
        /// <param name="aSession"></param>
		public void EftSetSession(Hashtable aSession)
		{
			// Stores the reference itself, so the HttpSessionState overload later clears and
			// refills this same table.
			eftSessionHash = aSession;
		}
		/// <summary>
		/// 设置Session
		/// </summary>
		/// <param name="aSession"></param>
		public  void EftSetSession(HttpSessionState aSession)
		{
			if (aSession == null) return;
			if (eftSessionHash == null)  eftSessionHash = new Hashtable();
			ICollection keys = aSession.Keys;

			// Clearing first keeps keys removed from the HTTP session from lingering. The result
			// is a snapshot, and later session changes do not show in it.
			eftSessionHash.Clear();
			foreach(string key in keys)
			{
				eftSessionHash.Add(key, aSession[key]);
			}
		}
      
		/// <summary>
		/// 记录异常日志
		/// </summary>
		/// <param name="msg"></param>
        public virtual bool EftLogException(string msg)
        {
            // Throwing instead of logging means callers that expect a bool get an exception until
            // an exception log is assigned.
            if (eftExpLog == null) throw new System.Exception(msg);
			
			return eftExpLog.EftAppend("[" + DateTime.Now + "]\r\n" + msg);
        }
		/// <summary>
		/// 记录运行动态日志
		/// </summary>
		/// <param name="msg"></param>
        public virtual bool EftLogMessage(string msg)
        {
			if (eftMsgLog == null) throw new System.Exception(msg);
			
            return eftMsgLog.EftAppend("[" + DateTime.Now + "]\r\n" + msg);
        }
		/// <summary>
		/// 设置消息日志
		/// </summary>
		/// <param name="msgLog"></param>
		public void EftSetMessageLog(IBaseLog msgLog)
		{
			eftMsgLog = msgLog;
		}
		/// <summary>
		/// 设置异常日志
		/// </summary>
		/// <param name="exceptionLog"></param>
		public void EftSetExceptionLog(IBaseLog exceptionLog)
		{
			eftExpLog = exceptionLog;
		}
	}
}
