/*
 * Builds a database access object for SQL Server, Oracle or OLE DB from a type code and a
 * connection string. The four EftGetDB overloads differ in where those two values come from: the
 * configured default, the configuration entry for a given type, the configuration entry for a
 * purpose, or the caller. Each compares the type code with the ClsPhrase constants, and any other
 * code returns null. Every exception, whether from reading the configuration or from a
 * constructor, is swallowed and also yields null, so callers must check the result for null.
 */
namespace Node.DEAdapter.NodeBase.DB 
{
    using System;
    using Node.DEAdapter.DB;
    using Node.DEAdapter.NodeBase.Config;
    using Node.DEAdapter.NodeBase.Manageable;
    using Node.DEAdapter.Manageable;
    using ClsPhrase = Node.DEAdapter.NodeBase.Phrase.ClsPhrase;

    /// <summary>
    /// 这是一个数据库工厂类
    /// </summary>
    public class ClsDBAdapter : Node.DEAdapter.NodeBase.Manageable.ClsManageable
    {
        /// <summary>
        /// The constructor is private, so code outside the class cannot create further instances.
        /// </summary>
        private static ClsDBAdapter dbAdapter = new ClsDBAdapter();

        private ClsDBAdapter()
        { }

        /// <summary>
        /// 获取一个默认类型的数据库实例 
        /// </summary>
        /// <returns></returns>
        public static IBaseDB EftGetDB()
        {
            // Type codes other than SQL Server, Oracle and OLE DB return null.
            IBaseDB db = null ;
            try
            {
                // The configuration singleton supplies the default type code and connection
                // string; a failure while reading them falls to the catch and returns null.
                ClsConfig config = ClsConfig.EftGetInstance();
                byte dbType = config.EftGetDbType();
                string connStr = config.EftGetConnectStr();
                if (dbType == ClsPhrase.ValueMSSql)
                {
                    db = new ClsSqlDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOracle)
                {
                    db = new ClsOracleDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOther)
                {
                    db = new ClsOleDB(connStr) ;
                }
            }
            catch (Exception)
            {
                db = null;
            }
            return db;
        }

        /// <summary>
        /// 以指定的数据库类型获取一个数据库实例 
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static IBaseDB EftGetDB(byte dbType)
        {
            IBaseDB db = null;
            try
            {
                ClsConfig config = ClsConfig.EftGetInstance();
                // Only the connection string is looked up by type; the caller's code alone picks
                // the class, so an unrecognised code still reads the configuration but returns
                // null.
                string connStr = config.EftGetConnectStr(dbType);
                if (dbType == ClsPhrase.ValueMSSql)
                {
                    db = new ClsSqlDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOracle)
                {
                    db = new ClsOracleDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOther)
                {
                    db = new ClsOleDB(connStr);
                }
            }
            catch (Exception)
            {
                db = null;
            }
            return db;
        }

        /// <summary>
        /// 以指定的数据库用途获取一个数据库实例 
        /// </summary>
        /// <param name="dbPurpose">数据库用途：normal 或者 transfer </param>
        /// <returns></returns>
        public static IBaseDB EftGetDB(string dbPurpose)
        {
            IBaseDB db = null;
            try
            {
                ClsConfig config = ClsConfig.EftGetInstance();
                // The purpose string selects both the type code and the connection string from the
                // configuration.
                byte dbType = config.EftGetDbType(dbPurpose);
                string connStr = config.EftGetConnectStr(dbPurpose);
                if (dbType == ClsPhrase.ValueMSSql)
                {
                    db = new ClsSqlDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOracle)
                {
                    db = new ClsOracleDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOther)
                {
                    db = new ClsOleDB(connStr);
                }
            }
            catch (Exception)
            {
                db = null;
            }
            return db;
        }

        /// <summary>
        /// 以指定的数据库类型，连接字符串索引一个数据数据实例 
        /// </summary>
        /// <param name="dbType">数据库类型</param>
        /// <param name="connStr">连接字符串</param>
        /// <returns></returns>
        public static IBaseDB EftGetDB(byte dbType, string connStr)
        {
            IBaseDB db = null;
            try
            {
                // No configuration is read here; connStr goes to the constructor unchanged, and a
                // constructor that throws gives null.
                if (dbType == ClsPhrase.ValueMSSql)
                {
                    db = new ClsSqlDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOracle)
                {
                    db = new ClsOracleDB(connStr);
                }
                else if (dbType == ClsPhrase.ValueOther)
                {
                    db = new ClsOleDB(connStr);
                }
            }
            catch (Exception)
            {
                db = null;
            }
            return db;
        }
    }
}
