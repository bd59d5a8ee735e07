/*
 * Records an exception row in the database by calling the spNode_InsExceptionLog stored procedure
 * with four string fields. If that call fails, the method logs the failure instead and returns
 * false rather than throwing.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using Node.DEAdapter.NodeBase.Manageable;
using Node.DEAdapter.NodeBase.DB;
using Node.DEAdapter.Manageable;

namespace Node.DEAdapter.NodeBase.Data.Log
{
	/// <summary>
	/// ClsLogException 记录系统异常。
	/// </summary>
	public class ClsLogException:Node.DEAdapter.NodeBase.Manageable.ClsManageable
	{
		public ClsLogException()
		{ }		
		public bool EftWrite(string transID,string query,string shortMesg ,string mesg)
		{
			// Uses the SQL Server connection of the configuration.
			IBaseDB		DBA					= ClsDBAdapter.EftGetDB(Phrase.ClsPhrase.ValueMSSql);
			string			storedProcedureName	= "spNode_InsExceptionLog";
			try
			{
				// Parameter order must match the order of valueList, since the two lists are
				// passed side by side; the sizes declare each field's length.
				ArrayList	fieldsList			=new ArrayList();
				fieldsList.Add(new SqlParameter("@TransID",SqlDbType.VarChar,50));
				fieldsList.Add(new SqlParameter("@Query",SqlDbType.VarChar,300));
				fieldsList.Add(new SqlParameter("@ShrtMesg",SqlDbType.VarChar,300));
				fieldsList.Add(new SqlParameter("@Mesg",SqlDbType.VarChar,1000));
				ArrayList   valueList			=new ArrayList();
				valueList.Add(transID);
				valueList.Add(query);
				valueList.Add(shortMesg);
				valueList.Add(mesg);
				((Node.DEAdapter.DB.ClsSqlDB)DBA).EftCallProcedureNonQuery(storedProcedureName,fieldsList,valueList);
				return true;
			}
			catch(Exception exp)
			{
				// On failure the entry goes to EftLogException, prefixed with transID and query,
				// and the method returns false.
				EftLogException(transID+" : "+query + " - "+exp.ToString());
			}
			return false;
		}
	}
}
