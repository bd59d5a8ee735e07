using System;
using System.Xml;

using Node.DEAdapter.NodeBase.Manageable;
using Node.DEAdapter.NodeBase.Config;

namespace Node.DEAdapter.NodeBase.DB
{
	/// <summary>
	///  this class is an adapter to access Stored Procedue 
	/// </summary>
	public class ClsStoredProcedureAdapter : ClsManageable
	{
		#region  

		private static		ClsStoredProcedureAdapter		spAdapter=new ClsStoredProcedureAdapter();

		#endregion

		#region  

		/// <summary>
		/// private constructor, to forbid instantiation from external
		/// access to its method is via property: SpAdapter
		/// </summary>
		private ClsStoredProcedureAdapter()
		{}
		#endregion

		#region  

		/// <summary>
		/// The database type comes from the shared configuration. An unmatched type or a
		/// constructor exception returns null, so callers must check for it.
		/// </summary>
		public static IStoredProcedure EftGetStoredProcedure(XmlNode spNode)
		{
			IStoredProcedure	sp=null;
			try
			{
				ClsConfig		config=ClsConfig.EftGetInstance();
				byte			type=config.EftGetDbType();			

				if ( type==Phrase.ClsPhrase.ValueMSSql )
				{
					sp=new ClsSqlStoredProcedure( spNode );
				}
				else if ( type==Phrase.ClsPhrase.ValueOracle )
				{
					sp=new ClsOracleStoredProcedure( spNode );
				}
				else if ( type==Phrase.ClsPhrase.ValueOther )
				{
					sp=new ClsOleStoredProcedure( spNode );
				}
			}
			catch (Exception)
			{
				sp=null;
			}
			return sp;
		}

		// this helper method return the database access object in the supplied type.

		public static IStoredProcedure EftGetData(byte dbType, XmlNode spNode)
		{
			IStoredProcedure sp = null;
			
			try
			{
				if (dbType == Phrase.ClsPhrase.ValueMSSql)
				{
					sp = new ClsSqlStoredProcedure(spNode);
				}
				else if (dbType == Phrase.ClsPhrase.ValueOracle)
				{
					sp = new ClsOracleStoredProcedure(spNode);
				}
                else if (dbType == Phrase.ClsPhrase.ValueOther)
                {
                   sp = new ClsOleStoredProcedure(spNode);
                }
			}
			catch(Exception) 
			{
				sp=null;
			}
			return sp;
		}

        #endregion
    }
}
