/*
 * Loads one XML configuration, either from a file or from the first row of a database query, into
 * a single shared instance, and turns its sections into properties stored through the inherited
 * EftSet and read back through EftGet by the getter methods. One of the two EftInit overloads must
 * run first: it creates the document, records where it came from and parses only the connection
 * strings. EftParseAll then parses every other section. UpdateConfigFile, once SetAutoUpdate(true)
 * has been called, compares a stored timestamp with the source's and reparses everything when they
 * differ. EftWriteToFile writes the in-memory document back to whichever source EftInit chose.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Web;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Collections;
using System.Collections.Generic;

using System.Text;

using Node.DEAdapter.IO;
using Node.DEAdapter.DB;
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.Manageable;
using Node.DEAdapter.NodeBase.Property;
using Node.DEAdapter.Cryptography;


namespace Node.DEAdapter.NodeBase.Config
{
	/// <summary>
	/// Outside code cannot construct this class, so every caller works on the same document and the
	/// same property set through EftGetInstance.
	/// </summary>
	public class ClsConfig : Node.DEAdapter.NodeBase.Manageable.ClsManageable
	{
		/// <summary>
		/// Created once when the type is initialised, before any EftInit call, so getters used
		/// before initialisation find no document or properties.
		/// </summary>
		private static readonly ClsConfig eftCfg = new ClsConfig();
		
		/// <summary>
		/// Stays null until an EftInit call reaches its document creation. EftSelectSingleNode and
		/// EftSelectNodes check for null; the other readers use it directly.
		/// </summary>
		private XmlDocument doc;
		/// <summary>
		/// Set only by the file-based EftInit, and only after the file has loaded, so a failed load
		/// keeps the earlier path. EftWriteToFile and UpdateConfigFile read it.
		/// </summary>
		private string eftFileLocation = "";

		/// <summary>
		/// Defaults used by EftParseTokenLife when the tokenLifeTime element or its attributes are
		/// absent: "60" becomes 60 minutes and "Y" becomes true.
		/// </summary>
		private string defaultTokenLifeMinutes = "60";
		private string defaultTokenExpire = "Y";
		
		/// <summary>
		/// Chooses the source for EftWriteToFile and UpdateConfigFile; the two EftInit overloads
		/// set it to true or false.
		/// </summary>
		private bool fromDB = false;
		/// <summary>
		/// Kept from the database EftInit so later reloads and writes can run the same query
		/// against the same object.
		/// </summary>
		private IBaseDB db = null;
		/// <summary>
		/// Reused by EftWriteToFile, which clears it and refills table "db" before editing row 0.
		/// </summary>
		private DataSet ds = null;
		private string dbSql = "";
		/// <summary>
		/// Starts as the construction time and is then replaced by the file's LastWriteTime or the
		/// database row's second column. UpdateConfigFile reloads on any inequality, not only when
		/// the source is newer.
		/// </summary>
		protected DateTime lastUpdate = DateTime.Now;
		/// <summary>
		/// While false, UpdateConfigFile returns false at once without looking at the source.
		/// </summary>
		protected bool				AutoUpdate	= false;

		/// <summary>
		/// Private, so EftGetInstance is the only way to reach an instance.
		/// </summary>
		private ClsConfig()
		{
		}

		//Get the last Update Date of configuration
		public DateTime GetLastUpdateDate(){
			// Holds the timestamp of the last successful load or reload, or the construction time
			// if neither has set it.
			return lastUpdate;
		}
		


		//save the config file content into the database table.
		public bool EftSaveFileToDB(IBaseDB db, string fileName, string status, string content, string category){
			// Inserts a new tblNodeConfiguration row and returns true only if EftUpdateDataSet
			// reports success. Any failure, including a duplicate name, is logged and gives false.
			bool retCode = false;
			DataSet dsLocal = new DataSet();
			String sql = "";
			
			try{
				// The throw is caught below, so a null database is logged and returns false rather
				// than reaching the caller.
				if(db == null) throw new Exception("Database is null, please check system.config file and make sure the database connection string is entered correctly.");
				
				// Single quotes in the name are doubled to keep the SQL literal intact; for
				// example a'b becomes 'a''b'. A null name becomes an empty string.
				sql = "select * from tblNodeConfiguration where config_name = '" + (fileName ?? "").Replace("'", "''") + "'";
				// Loading the query into the same table name gives NewRow the table's column
				// schema, and the row count shows whether the name already exists.
				db.EftGetDataSet("tblNodeConfiguration", sql, dsLocal);
				
				// The method only inserts: an existing row with this name is never overwritten,
				// and the call returns false.
				if(dsLocal.Tables["tblNodeConfiguration"].Rows.Count>0) throw new Exception("File [" + fileName + "] already exist in table tblNodeConfiguration.");
				DataRow dr = dsLocal.Tables["tblNodeConfiguration"].NewRow();
				dr["config_name"] = fileName;
				dr["status"] = status;
				dr["content"] = content;
				dr["category"] = category;
				dr["created_by"] = "Node.WebServices";
				// Both timestamps are written as DateTime.Now.ToString(), so their text follows
				// the current culture's format.
				dr["created_dttm"] = System.DateTime.Now.ToString();
				dr["updated_by"] = "Node.WebServices";
				dr["updated_dttm"] = System.DateTime.Now.ToString();
				dsLocal.Tables["tblNodeConfiguration"].Rows.Add(dr);
				// The row is added in memory first; only this call sends it to the database.
				retCode = db.EftUpdateDataSet("tblNodeConfiguration", dsLocal);
			}
			catch(Exception e){
				this.EftLogException("There is error while saving configuration file [" + fileName + "] to database. " + e.ToString());
				return retCode = false;
			}
			return retCode;
		}


		//Overwrite the content of existing config file(Original one or Memory copy)
		//In case of memory copy, this will loss the memory copy or update the DB table
		public void EftWriteToFile(){
			// All errors are logged and not rethrown, and the method returns nothing, so callers
			// cannot tell whether the write happened.
			try{
				// In file mode the whole document is saved back to the path from the file-based
				// EftInit, replacing that file's content.
				if(!fromDB){
					//if system.config file in file
					doc.Save(eftFileLocation);				
				}
				else{
					//if system.config file in DB
					//load the config content from database
					if(db != null){
						// The row is reread with the stored query so the update applies to the
						// current database row 0, not to the copy loaded at EftInit.
						this.ds.Clear();
						db.EftGetDataSet("db", dbSql, this.ds);
						
						// If the query now returns no rows, nothing is written and nothing is
						// logged.
						if(ds.Tables["db"]!=null && ds.Tables["db"].Rows.Count > 0){
							//Save file content in table
							ds.Tables["db"].Rows[0]["content"] = doc.OuterXml;
							//Save file content in table
							ds.Tables["db"].Rows[0]["updated_by"] = "ClsConfig.cs";
							ds.Tables["db"].Rows[0]["updated_dttm"] = System.DateTime.Now.ToString();
							// Only row 0 is changed: content gets doc.OuterXml, plus the
							// updated_by and updated_dttm columns.
							db.EftUpdateDataSet("db", ds);
						}
					}
				}
			}
			catch(Exception e){
				// Also catches a null doc or a null ds if this runs before either EftInit
				// overload.
				this.EftLogException(e.ToString());
			}
		}

		/// <summary>
		/// Returns the instance created in the static field.
		/// </summary>
		public static ClsConfig EftGetInstance()
		{
			return eftCfg;
		}

		//Used to noticed that this config file is from database.
		public bool EftInit(IBaseDB database, string fileName, string sql)
		{	
            // Loads the configuration from the first row of sql: column 0 is the XML text and
            // column 1 the last update time. It parses connection strings only. Returns false and
            // logs on any failure.
            bool retFlag = true;
			// These fields are assigned before validation, so even a failed call leaves the
			// instance in database mode with this db and sql.
			this.fromDB = true;
			this.db = database;
			this.dbSql = sql;
			this.ds = new DataSet();
			try
			{
				// A null database or an empty sql is thrown and caught below, which gives false.
				if(db == null || sql == "")
					throw new Exception("Database object or sql string is null.");
				
				// Clears the entry for the config file location left by a file-based load, since
				// database mode has no path.
				ClsGlobalBag.EftGetInstance().Remove((byte)ClsGlobalProperty.ConstPropNameConfigFileLocation);
				// A fresh empty document replaces the old one before loading, so a failed load
				// leaves an empty document, not the previous configuration.
				doc = new XmlDocument();			
				// Records the given name as the config file name even though the content comes
				// from the database.
				EftSet((byte)ClsGlobalProperty.ConstPropNameConfigFile, fileName);
				

				//load the config content from database
				db.EftGetDataSet("db", sql, this.ds);

				// The query must yield a table named "db" with at least one row; only row 0 is
				// used.
				if(ds.Tables["db"] == null || ds.Tables["db"].Rows.Count <= 0)
					throw new Exception("Error while processing sql statement: " + sql + ".");

				// Concatenating with "" turns a DBNull into an empty string, which LoadXml
				// rejects, so that case also ends in the catch and returns false.
				string configContent = ds.Tables["db"].Rows[0][0] + "";
				// Parsing connection strings here makes the database properties available before
				// EftParseAll runs.
				doc.LoadXml(configContent);
				//load the connection string from database
				EftParseConnectStr();
				
				// A NULL update time (DBNull) leaves lastUpdate as it was.
				if(!Convert.IsDBNull(ds.Tables["db"].Rows[0][1]))
					this.lastUpdate =  Convert.ToDateTime(ds.Tables["db"].Rows[0][1] + "");
				
			}
			catch(Exception e1)
			{
				// The sql text is appended to the logged message so the failing query can be
				// identified.
				EftLogException("Can not load Node.WebServices configuration.\r\n" + e1.ToString() + ". [sql=" + sql + "]");
				retFlag = false;
			}
			return retFlag;
		}




		//Used to noticed that this config file is a file.
		public bool EftInit(String fileName)
		{	
			// Loads the configuration from a file path, parses connection strings and records the
			// file's LastWriteTime as the baseline for UpdateConfigFile. A missing or malformed
			// file is logged and returns false.
			bool retFlag = true;
			this.fromDB = false;
			try
			{
				// As in the database overload, the stored file location is cleared and the
				// document replaced before anything loads.
				ClsGlobalBag.EftGetInstance().Remove((byte)ClsGlobalProperty.ConstPropNameConfigFileLocation);
				doc = new XmlDocument();			
				EftSet((byte)ClsGlobalProperty.ConstPropNameConfigFile, fileName);
				// Load throws for a missing file or bad XML; eftFileLocation is assigned only
				// after this succeeds.
				doc.Load(fileName);
				eftFileLocation = fileName;
				// Its return value is not checked, so a config without an active dbType still
				// returns true here.
				EftParseConnectStr();
				
				//get last update time of this file.
				FileInfo fi = new FileInfo(fileName);
				// The timestamp becomes the baseline that UpdateConfigFile compares against in
				// file mode.
				if(fi != null)
					lastUpdate = fi.LastWriteTime;
				
				fi = null;
			}
			catch(Exception e)
			{
				EftLogException("Can not load Node.WebServices configuration.\r\n" + e.ToString());
				retFlag = false;
			}
			return retFlag;
		}


		//Calling this method to get to all sections are stored in configuration file
		public bool EftParseAll()
		{
			// Each parser logs its own failures and returns false, and those results are not
			// checked here. rFlag is false only if an exception escapes one of them. A section
			// missing from the XML is skipped before EftSet, so on a reload its properties keep
			// their earlier values.
			bool rFlag = true;
			try
			{
				EftParseTokenLife();
				EftParseCdxDocUriPrefix();
				EftParseBizSetting();
				EftParseSchemaSetting();
				EftParseProxySetting();
				EftParseTransactionSetting();
				EftParseWebServicesSetting();
				EftParseServicesSetting();
				EftParseDLLSetting();
				EftParseNodeSetting();
			}
			catch(Exception e)
			{
				EftLogException("Can not parse Node.WebServices configuration.\r\n" + e.ToString());
				rFlag = false;
			}
			return rFlag;
		}

		//check the config file to see if it has been updated since last update
		//If it has changes, then call parse all, else will return a false value.
		public void SetAutoUpdate(bool autoUpdate){
			// Only toggles the flag; nothing is reloaded until UpdateConfigFile is called.
			AutoUpdate = autoUpdate;
			return;
		}
		/// <summary>
		/// Returns true only when the source timestamp differs from lastUpdate and the reload
		/// succeeds. It returns false when AutoUpdate is off, nothing changed, or an error was
		/// logged. On a change it reloads doc, then runs EftParseConnectStr and EftParseAll, then
		/// stores the new timestamp.
		/// </summary>
		public bool UpdateConfigFile()
		{
			bool retCode = false;
			try
			{
				//if the config is not auto update, then there is no need to perform the update.
				if(!AutoUpdate)	return retCode;
					
				if(fromDB){
					//if the config is from database, then query DB for changes
					if(db == null || dbSql == "")
						throw new Exception("Database object or sql string is null.");

					// Uses the type of the first active dbType from the current config to pick the
					// reader. db must be that concrete class, or the cast throws and the error is
					// logged. A type matching none of the three branches leaves thisTime equal to
					// lastUpdate, so nothing reloads.
					byte dbtype = ClsConfig.EftGetInstance().EftGetDbType();

					// Starting from the stored time means a query with no rows does not trigger a
					// reload.
					DateTime thisTime = lastUpdate;
					string config = "";

					if(dbtype == (byte)ClsGlobalProperty.ConstPropValueConfigDbMSSQLServer)
					{
						ClsSqlDB db1 = (ClsSqlDB)db;
						SqlDataReader dr = null;

						try{
							// Expects the same column layout as the database EftInit: column 1
							// holds the timestamp and column 0 the XML text.
							dr = db1.EftGetExecuteReader(dbSql, false);
							if(dr != null){
								if(dr.Read()){
									thisTime = dr.GetDateTime(1);
									config = dr.GetString(0);
								}
							}
							else
								throw new Exception(dbSql + ", record not found. UpdateSchduleManager() fail.");
						}
						catch(Exception e2)
						{
							throw e2;
						}
						finally
						{
							// The reader is closed first, then Close is called on the database
							// object, whether or not the read succeeded.
							if(dr != null) 
								dr.Close();
							dr = null;
							if(db1 != null) 
								db1.Close();
							db1 = null;
						}					
					}

					// Same read as the SQL Server branch, using the Oracle reader types.
					if(dbtype == (byte)ClsGlobalProperty.ConstPropValueConfigDbOracle)
					{
						ClsOracleDB db1 = (ClsOracleDB)db;
						OracleDataReader dr = null;

						try
						{
							dr = db1.EftGetExecuteReader(dbSql, false);
							if(dr != null){
								if(dr.Read()){
									thisTime = dr.GetDateTime(1);
									config = dr.GetString(0);
								}
							}
							else
								throw new Exception(dbSql + ", record not found. UpdateSchduleManager() fail.");
						}
						catch(Exception e2)
						{
							throw e2;
						}
						finally
						{
							if(dr != null) 
								dr.Close();
							dr = null;
							if(db1 != null) 
								db1.Close();
							db1 = null;
						}
					}

					// Same read again for the OLE DB reader types.
					if(dbtype == (byte)ClsGlobalProperty.ConstPropValueConfigDbOLEDB)
					{
						ClsOleDB db1 = (ClsOleDB)db;
						OleDbDataReader dr = null;
						
						try
						{
							dr = db1.EftGetExecuteReader(dbSql, false);
							if(dr != null){
								if(dr.Read()){
									thisTime = dr.GetDateTime(1);
									config = dr.GetString(0);
								}
							}
							else
								throw new Exception(dbSql + ", record not found. UpdateSchduleManager() fail.");
						}
						catch(Exception e2)
						{
							throw e2;
						}
						finally
						{
							if(dr != null) 
								dr.Close();
							dr = null;
							if(db1 != null) 
								db1.Close();
							db1 = null;
						}
					}

					// Any difference, earlier or later, counts as a change. lastUpdate is set only
					// after LoadXml and parsing, so if LoadXml throws, the timestamp stays and the
					// next call tries again.
					if(thisTime != lastUpdate){
						//if there is changes, need to reprocess the config content
						doc.LoadXml(config);						
						this.EftParseConnectStr();
						this.EftParseAll();
						lastUpdate = thisTime;
						this.EftLogMessage("system.config file has been updated.");
						retCode = true;
					}
				}
				else{
					//if the config is file, then check the file can be updated.
					FileInfo fi = new FileInfo(eftFileLocation);
					
					if(fi != null)
					{
						// A file that no longer exists has a different LastWriteTime, so Load is
						// attempted, throws and is logged, and lastUpdate stays unchanged.
						if(lastUpdate != fi.LastWriteTime)
						{
							doc.Load(eftFileLocation);
							this.EftParseConnectStr();
							this.EftParseAll();
							lastUpdate = fi.LastWriteTime;
							this.EftLogMessage("system.config file has been updated.");
							retCode = true;
						}
					}

					fi = null;
				}
			}
			catch(Exception e)
			{
				this.EftLogException("There is error while checking version of config file. " + e.ToString());
			}
			return retCode;
		}

		/// <summary>
		/// True after the database EftInit overload, false after the file overload.
		/// </summary>
		public bool FromDB(){
			return fromDB;
		}
		/// <summary>
		/// Reads the text of logSetting/SizeMB. It returns 0 when the element is missing, blank or
		/// not an integer, because the exception is swallowed; for example " 5 " gives 5.
		/// ClsLogWriter.EftAppend checks size only when its fileSize is above 0, so a 0 passed to
		/// EftSetFileSize turns that check off.
		/// </summary>
		public  int GetlogSettingSizeMB(){
			int logsize = 0;
			try{
				XmlNode nd = doc.SelectSingleNode(".//logSetting/SizeMB");
				if(nd == null)	return logsize;
				if((nd.InnerText).Trim() != "")
					logsize = Convert.ToInt32((nd.InnerText).Trim());
			}
			catch(Exception){		}
			return logsize;
		}
		//Parse CDX document setting
		private bool EftParseCdxDocUriPrefix(){
			// A missing cdxDocumentSetting returns false without storing anything. A missing
			// uriPrefix or dataset child, or a missing value attribute, throws and is logged; if
			// only dataset fails, the uriPrefix value is already stored.
			bool retFlag = true;
			try
			{
				XmlNode node = doc.SelectSingleNode(".//cdxDocumentSetting");
				if(node == null)
					return false;

                XmlNode  node1 = node.SelectSingleNode(".//uriPrefix");
				EftSet((byte)ClsGlobalProperty.ConstPropNameCdxUriPrefix, node1.Attributes.GetNamedItem("value").Value.Trim());
				node1 = node.SelectSingleNode(".//dataset");
				EftSet((byte)ClsGlobalProperty.ConstPropNameCdxServiceDataSet , node1.Attributes.GetNamedItem("value").Value.Trim());
				
			}
			catch(Exception e){
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}
		//
		//Parse connection string
		//purpose and database type are key
		//cryptography = "A"
		private bool EftParseConnectStr()
		{
			// Builds one connection string for each dbType element whose status is exactly "A", in
			// document order. It returns false when there is none, leaving earlier values in
			// place, or when any element failed.
			bool retFlag = true;
			// Only matters if an element fails before its value is read.
			byte dbType = (byte)ClsGlobalProperty.ConstPropValueConfigDbMSSQLServer;  //default set as MSSQL server
			string connStr = "";
			string key = "";
			string value = "";
			
			// The XPath requires the attribute to be the exact text "A"; other statuses are not
			// processed.
			XmlNodeList tempNodeList = doc.SelectNodes(".//dbType[@status = \"A\"]");
			
			if(tempNodeList != null && tempNodeList.Count >= 1)
			{
				bool isNeedToBeDecodecd = false;
				int count = tempNodeList.Count;
				for(int eftIndex = 0; eftIndex < count; eftIndex ++ )
				{
					try 
					{				
						// Reset for each element so a partly built string from a failed element is
						// not carried into the next.
						connStr = "";

						XmlElement node = (XmlElement) tempNodeList[eftIndex];
						//dbType is either "MSSQL" or "ORACLE" or "OLEDB"
						value = node.Attributes.GetNamedItem("value").Value.ToUpper();
						// The comparison uses the upper-cased value, so "mssql" and "MsSql" both
						// mean SQL Server; any text other than MSSQL or ORACLE is treated as OLE
						// DB.
						if(value == "MSSQL")
							dbType = (byte) ClsGlobalProperty.ConstPropValueConfigDbMSSQLServer;
						else if(value == "ORACLE")
							dbType = (byte) ClsGlobalProperty.ConstPropValueConfigDbOracle;
						else
							dbType = (byte) ClsGlobalProperty.ConstPropValueConfigDbOLEDB;

						// Each connStr descendant adds one key=value pair. For example, pairs
						// Server/db1 and Database/cfg give "Server=db1;Database=cfg;".
						XmlNodeList nodeList = node.SelectNodes(".//connStr");

						ClsCrytographySymmetric cryptography =new ClsCrytographySymmetric();
                        foreach (XmlElement node2 in nodeList)
						{
							isNeedToBeDecodecd =false;
							// Only a cryptography value of exactly "A" is decrypted; any other
							// value, or no attribute, uses the text as written.
							if(node2.Attributes["cryptography"]!=null && node2.Attributes.GetNamedItem("cryptography").Value =="A")
								isNeedToBeDecodecd =true;
							
							// A connStr without key or value attributes throws here, which
							// abandons the whole dbType element.
							key = node2.Attributes.GetNamedItem("key").Value;
							value = node2.Attributes.GetNamedItem("value").Value;

							if(isNeedToBeDecodecd)
								value =cryptography.Decrypting(value);

							// Every pair ends with ";", including the last one.
							connStr += key + "=" + value + ";";
						}
						//Save the first connection string and dbtype
						if(eftIndex == 0)
						{
							// Only the first active element becomes the default returned by
							// EftGetConnectStr() and EftGetDbType(). If that element throws, no
							// later element takes its place.
							EftSet((byte)ClsGlobalProperty.ConstPropNameConfigDbType, dbType);
							EftSet((byte)ClsGlobalProperty.ConstPropNameConnStr, connStr);
						}
						// A byte plus a string concatenates into a string key: the key byte's
						// decimal digits, "_", then the dbType byte's digits. Later elements of
						// the same type overwrite earlier ones.
						EftSet((byte)ClsGlobalProperty.ConstPropNameConnStr + "_" + dbType, connStr);
						// With no purpose attribute the key ends in "_" alone, so such elements
						// share one entry.
						string purpose = (node.Attributes.GetNamedItem("purpose") == null)?"": node.Attributes.GetNamedItem("purpose").Value;
						EftSet((byte)ClsGlobalProperty.ConstPropNameConnStr + "_" + purpose, connStr);
						EftSet((byte)ClsGlobalProperty.ConstPropNameConfigDbType + "_" + purpose, dbType);
					} 
					catch(Exception e) 
					{
						// The failure is logged and the loop moves on to the next element; the
						// method still returns false at the end.
						retFlag = false;
						connStr = "";
						EftLogException(e.ToString());
					}
				}
				return retFlag;							   
			}
			return false;
		}

		//Parse biz 
		//bizMode
		// value, method: name - bizEntry
		//bizComponent
		// dllName - className
		private bool EftParseBizSetting()
		{			
			// Reads bizMode and bizComponent. For BIZTALK mode it also builds a table mapping each
			// method name to an entry path under the node base folder. Any exception is logged and
			// gives false.
			bool retFlag = true;
			byte bizMode = (byte)ClsGlobalProperty.ConstPropValueSchemaBizModeFromClass;  //default is internal.

			try
			{
				XmlNode node = doc.SelectSingleNode(".//bizMode");
				if(node == null)
					return false;

				Hashtable ht = new Hashtable();
				
				string mode = node.Attributes.GetNamedItem("value").Value.ToUpper();
				// The mode is upper-cased before comparing; any other value keeps the default
				// stored below.
				if(mode == "BIZTALK")							
				{
					bizMode = (byte) ClsGlobalProperty.ConstPropValueSchemaBizModeFromBiztalk;
					
					XmlNode nodeL = null;
					// Convert.ToString turns a missing NodeBase entry into "", so paths would then
					// start with \config\biztalk\.
					string str = Convert.ToString((ClsGlobalBag.EftGetInstance())[(byte)(ClsGlobalProperty.ConstPropNameNodeBase)]);
					XmlNodeList nodeL1 = node.SelectNodes(".//method");
					for(int i = 0; i < nodeL1.Count; i ++)
					{
						nodeL = nodeL1[i];
						// For example, NodeBase C:\n and bizEntry a.xml give
						// C:\n\config\biztalk\a.xml. A repeated method name makes Hashtable.Add
						// throw, so neither the table nor the mode is stored.
						ht.Add(nodeL.Attributes.GetNamedItem("name").Value, (str +	"\\config\\biztalk\\" + nodeL.Attributes.GetNamedItem("bizEntry").Value));
					}
					EftSet((byte)ClsGlobalProperty.ConstPropNameHashMapBizMethodForBiztalkEntry, ht);
				}
				// Stored before bizComponent is checked, so a missing component still leaves the
				// mode set.
				EftSet((byte)ClsGlobalProperty.ConstPropNameConfigBizMode, bizMode);
				
				// A missing bizComponent is thrown and caught, and the method returns false.
				node = doc.SelectSingleNode(".//bizComponent");
				if(node == null)
					throw new Exception("No bizComponent setting in system.config"); 
				
				string dllName = node.Attributes.GetNamedItem("dllName").Value;
				string className = node.Attributes.GetNamedItem("className").Value;
				EftSet((byte)ClsGlobalProperty.ConstPropNameBizAdapterDLLName, dllName);
				EftSet((byte)ClsGlobalProperty.ConstPropNameBizClassName, className);
				
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}

		//Parse schema 
		private bool EftParseSchemaSetting()
		{
			// Reads schemaSetting/systemCurrentUse/version, stores its schemaLocation,
			// mapperCategory and value attributes, and maps each SQLQueryService name under that
			// version to its XML node.
			bool retFlag = true;
			Hashtable ht = new Hashtable();

			string ver = "";
			string mapperCategory = "";
			//location of schema file
			string schemaLocation = "";

			string biztalkPath = Convert.ToString((ClsGlobalBag.EftGetInstance())[(byte)(ClsGlobalProperty.ConstPropNameNodeBase)]);

			try
			{
				XmlNode node = doc.SelectSingleNode(".//schemaSetting");
				if(node == null)
					return false;

				// A status of "I" turns the section off; a missing status attribute throws and is
				// logged.
				if(node.Attributes.GetNamedItem("status").Value.Trim() == "I")
					return false;

				node = node.SelectSingleNode(".//systemCurrentUse");
				if(node == null)
					throw new Exception("No systemCurrentUse in system.config");

				node = node.SelectSingleNode(".//version");
				if(node == null)
					return false;
				// Missing attributes come back as "" through EftGetAttributeValue and are stored
				// as empty strings.
				ver = EftGetAttributeValue(node, "value");

				mapperCategory = EftGetAttributeValue(node, "mapperCategory");
				schemaLocation = EftGetAttributeValue(node, "schemaLocation");
				
				//Keep the schema paramerters from config 
				EftSet((byte)ClsGlobalProperty.ConstPropNameSchemaLocation, schemaLocation);
				EftSet((byte)ClsGlobalProperty.ConstPropNameSchemaMapperCategory, mapperCategory);
				
				//Keep the version for mapping
				EftSet((byte)ClsGlobalProperty.ConstPropNameSchemaType, ver);
				
				//Get service element list for determine which service need to	parsing
				XmlNodeList nodeList = node.SelectNodes(".//SQLQueryService");

				XmlNode nodeL = null;

				for(int i = 0; i < nodeList.Count; i ++)
				{
					nodeL = nodeList[i];
					// The stored values are nodes of the current doc; after a reload they belong
					// to the replaced document until this runs again. A repeated name throws,
					// leaving the location, category and type already stored.
					ht.Add(nodeL.Attributes.GetNamedItem("name").Value, nodeL);
				}				
				EftSet((byte)ClsGlobalProperty.ConstPropNameHashMapSchemaService, ht);
				
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}

		//return attribute value of node
		//parameters:
		// node - Xml node
		// name - attribute name
		protected string EftGetAttributeValue(XmlNode node, string name)
		{
			// Returns the attribute's trimmed value, or "" when the node is null or has no such
			// attribute.
			string value = "";

			if(node != null)
			{
				if(node.Attributes[name] != null)
					value = node.Attributes[name].Value.Trim();
			}

			return value;
		}

		//Parse proxy
		//url
		//userId
		//password
		private bool EftParseProxySetting()
		{
			// Each of url, userID and password is optional and stored as "" when absent, so a
			// proxy element with no attributes clears earlier values. Attribute names are matched
			// case-sensitively.
			bool retFlag = true;

			string url = "";
			string userId = "";
			string pass = "";

			try
			{
				XmlNode node = doc.SelectSingleNode(".//proxySetting");
				if(node == null)
					return false;

				XmlNode nodeL = node.SelectSingleNode(".//proxy");
				if(nodeL == null)
					return false;

				
				if(nodeL.Attributes["url"] != null)
					url = nodeL.Attributes.GetNamedItem("url").Value.Trim();
				if(nodeL.Attributes["userID"] != null)	
					userId = nodeL.Attributes.GetNamedItem("userID").Value.Trim();
				if(nodeL.Attributes["password"] != null)
					pass = nodeL.Attributes.GetNamedItem("password").Value.Trim();
				
				EftSet((byte)ClsGlobalProperty.ConstPropNameProxyUrl, url);
				EftSet((byte)ClsGlobalProperty.ConstPropNameProxyUserId, userId);
				EftSet((byte)ClsGlobalProperty.ConstPropNameProxyPassword, pass);
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}

			return retFlag;
		}

		//set <transactionSetting> section
		//<transactionSetting status="A">
        //          <transactiongPrefix value="ABC" />
		//</transactionSetting>
		private bool EftParseTransactionSetting()
		{
			// Once transactionSetting exists, its transactiongPrefix child with a value attribute
			// is required; if either is missing, the error is logged and false is returned.
			bool retFlag = true;

			try
			{
				XmlNode node = doc.SelectSingleNode(".//transactionSetting");
				if(node == null)
					return false;
				XmlNode nodeL = node.SelectSingleNode(".//transactiongPrefix");
				string prefix = nodeL.Attributes.GetNamedItem("value").Value.Trim();
				//cdx transaction ID prefix
				EftSet((byte)ClsGlobalProperty.ConstPropNameTransactionPrefix,prefix);
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}
		
		//set <services> section
		private bool EftParseWebServicesSetting()
		{
			// Maps every element named service, at any depth, from name to url, with a missing
			// attribute giving "". Two services with the same name, or two without names, make Add
			// throw, so nothing is stored. Then it stores the authenticate name, password and
			// method.
			bool retFlag = true;

			try
			{
				//Get services element list

				Hashtable ht = new Hashtable();
				XmlNodeList nodeList = doc.SelectNodes(".//service");
				if(nodeList == null)
					return false;

				if(nodeList.Count == 0)
					return false;

				string name;
				string url;
				
				foreach(XmlNode node in nodeList)
				{
				    name = "";
				    url = "";
					if(node.Attributes["name"] != null)
						name = node.Attributes.GetNamedItem("name").Value.Trim();
					if(node.Attributes["url"] != null)
						url = node.Attributes.GetNamedItem("url").Value.Trim();
					ht.Add(name, url);
				}
				EftSet((byte)ClsGlobalProperty.ConstPropNameHashMapServices, ht);

				//set authenticate 
				Hashtable authht = new Hashtable();
				// The services table is already stored when this check runs, so a missing
				// authenticate returns false but keeps it.
				XmlNode nodeL = doc.SelectSingleNode(".//authenticate");
				if(nodeL == null)
					return false;

				string userName = nodeL.Attributes.GetNamedItem("name").Value.Trim();
				string userpassword = nodeL.Attributes.GetNamedItem("password").Value.Trim();
				string method = nodeL.Attributes.GetNamedItem("method").Value.Trim();

				authht.Add("name", userName);
				authht.Add("password", userpassword);
				authht.Add("method", method);

				EftSet((byte)ClsGlobalProperty.ConstPropNameHashMapAuthenticate, authht);
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}

		//set <BSL services> section
		private bool EftParseServicesSetting()
		{
			// Builds a two-level table: serviceType name, then serviceValue value, then a list of
			// serviceParm values. For example, type A with value q1 and parameters p1 and p2 gives
			// ht["A"]["q1"] = [p1, p2]. A repeated key at either level throws, and nothing is
			// stored.
			bool retFlag = true;

			try
			{
				//Get service element list
				Hashtable ht = new Hashtable();

				// An empty result returns false and leaves any earlier table in place.
				XmlNodeList nodeList = doc.SelectNodes(".//serviceType");
				if(nodeList.Count == 0)
					return false;

				XmlNodeList nodeL;
				Hashtable ht1;
				string serviceValue;
				XmlNodeList nodeLL;
				ArrayList list1;
				
				foreach(XmlNode node in nodeList)
				{
					nodeL = node.SelectNodes(".//serviceValue");
					ht1 = new Hashtable();

				    foreach(XmlNode node1 in nodeL)
					{
						serviceValue = node1.Attributes.GetNamedItem("value").Value.Trim();
						
						nodeLL = node1.SelectNodes(".//serviceParm");
						list1 = new ArrayList();
						if(nodeLL != null){
							foreach(XmlNode node2 in nodeLL)
								list1.Add( node2.Attributes.GetNamedItem("value").Value.Trim());
						}
						else
							list1 = null;

						ht1.Add(serviceValue, list1);
					}
					string serviceName = node.Attributes.GetNamedItem("name").Value.Trim();
					ht.Add(serviceName, ht1);
				}
				EftSet((byte)ClsGlobalProperty.ConstPropNameHashMapBSLServices, ht);
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}

		//set <DLL setting> section
		private bool EftParseDLLSetting()
		{
			bool retFlag = true;

			try
			{
				//Get dllTables element list
				XmlNode node = doc.SelectSingleNode(".//dllSetting");
				if(node == null)
					return false;

				string dllTablestatus = node.Attributes.GetNamedItem("status").Value.Trim();
				if(dllTablestatus.Trim() != "A")
					return false;

				Hashtable ht = new Hashtable();
				XmlNodeList nodeL = node.SelectNodes(".//dllService");
				string dllStatus;
				XmlNode node1;
				string dllName;
				string dllClass;
				foreach(XmlNode node2 in nodeL)
				{
					dllStatus = node2.Attributes.GetNamedItem("status").Value.Trim();
					// Services with any status other than "A" are skipped rather than rejected.
					if(dllStatus.Trim() != "A"){
						continue;
					}

					//service name is key
					string service = node2.Attributes.GetNamedItem("name").Value.Trim();
					node1 = node2.SelectSingleNode(".//dll");

					dllName = node1.Attributes.GetNamedItem("name").Value.Trim();
					dllClass = node1.Attributes.GetNamedItem("class").Value.Trim();
					Hashtable h1 = new Hashtable();
					h1.Add("dllname", dllName);
					h1.Add("classname", dllClass);
					// A repeated service name throws, so the whole table is left unstored.
					ht.Add(service, h1);
				}
				EftSet((byte)ClsGlobalProperty.ConstPropNameHashMapDLLTables, ht);
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}

		//
		//set <Node setting> section
		private bool EftParseNodeSetting()
		{
			// Same shape as EftParseDLLSetting for NodeSetting/NodeService/Node, storing nodename
			// and url for each active service.
			bool retFlag = true;

			try
			{
				//Get NodeTables element list
				XmlNode node = doc.SelectSingleNode(".//NodeSetting");
				if(node == null)
					return false;

				string dllTablestatus = node.Attributes.GetNamedItem("status").Value.Trim();
				if(dllTablestatus.Trim() != "A")
					return false;

				Hashtable ht = new Hashtable();
				XmlNodeList nodeL = node.SelectNodes(".//NodeService");
				string dllStatus;
				XmlNode node1;
				string dllName;
				string dllClass;
				foreach(XmlNode node2 in nodeL)
				{
					dllStatus = node2.Attributes.GetNamedItem("status").Value.Trim();
					if(dllStatus.Trim() != "A"){
						continue;
					}

					//service name is key
					string service = node2.Attributes.GetNamedItem("name").Value.Trim();
					node1 = node2.SelectSingleNode(".//Node");

					dllName = node1.Attributes.GetNamedItem("name").Value.Trim();
					dllClass = node1.Attributes.GetNamedItem("url").Value.Trim();
					Hashtable h1 = new Hashtable();
					h1.Add("nodename", dllName);
					h1.Add("url", dllClass);
					ht.Add(service, h1);
				}
				EftSet((byte)ClsGlobalProperty.ConstPropNameHashMapNodeTables, ht);
			}
			catch(Exception e)
			{
				retFlag = false;
				EftLogException(e.ToString());
			}
			return retFlag;
		}
		
		public XmlNodeList EftGetNodeList(String tagName)
		{
			// Matches elements by tag name at any depth; with a null doc this throws.
			XmlNodeList nl = doc.GetElementsByTagName(tagName);
			return nl;
		}

		//Call it AFTER calling eftInit()
		//EftGetConnectStr() will return the FIRST connstr added to configruation
		public  string EftGetConnectStr()
		{
			// Returns the string from the first active dbType element, or "" when none was stored.
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameConnStr));
		}
		
		//Call it AFTER calling eftInit()
		//Obtain connstr After intializing e.g. setting propertis.
		public string EftGetConnectStr(byte dbType)
		{
			// Reads the key built from the dbType byte, which holds the last active element of
			// that type.
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameConnStr+"_" + dbType));
		}

		//Call it AFTER calling eftInit()
		//Obtain connstr After intializing e.g. setting propertis.
		public string EftGetConnectStr(string	purpose)
		{
			// An empty purpose reads the entry shared by elements without a purpose attribute.
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameConnStr+"_" + purpose));
		}

		//Call it AFTER calling eftInit()
		//Obtain dbtype of the purpose e.g. eftquery
		//puropse = dbtype in config file
		public byte EftGetDbType(string purpose)
		{
			// Unboxes the stored value, so it must have been stored as a byte, as
			// EftParseConnectStr and EftSetDbType do.
			return (byte)EftGet((byte)ClsGlobalProperty.ConstPropNameConfigDbType + "_" + purpose);
		}

		//Call it AFTER calling eftInit()
		//Overide purpose's connstr After intializing e.g. setting propertis.
		public void EftSetConnectStr(string purpose, string connStr)
		{
			// Only the property changes, not the XML; a later EftParseConnectStr replaces it if
			// the config has an element with this purpose.
			EftSet((byte)ClsGlobalProperty.ConstPropNameConnStr + "_" + purpose, connStr);
		}
		
		//Call it AFTER calling eftInit()
		//Overide purpose's  dbtype After intializing e.g. setting propertis.
		public void EftSetDbType(string purpose, byte dbType)
		{
			// As with EftSetConnectStr, a reload can overwrite this value.
			EftSet((byte)ClsGlobalProperty.ConstPropNameConfigDbType + "_" + purpose, dbType);
		}

		public byte EftGetDbType()
		{
			// Returns the type of the first active dbType element.
			return (byte)EftGet((byte)ClsGlobalProperty.ConstPropNameConfigDbType);
		}
		public string EftGetConfigFileName()
		{
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameConfigFile));
		}
		public string EftGetConfigStr(){
			// Returns the current in-memory XML, including any changes not yet written by
			// EftWriteToFile.
			return doc.OuterXml;
		}
		public  byte EftGetBizMode()
		{
			return (byte)EftGet((byte)ClsGlobalProperty.ConstPropNameConfigBizMode);
		}
		public string EftGetBizDllName()
		{
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameBizAdapterDLLName));
		}
		public string EftGetBizClassName()
		{
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameBizClassName));
		}

		public Hashtable EftGetWebMethodMapHash()
		{
			// This table is stored only when bizMode is BIZTALK.
			return (Hashtable)EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapBizMethodForBiztalkEntry);
		}

		public Hashtable EftGetSqlQueryServicesHash()
		{
			return (Hashtable)EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapSchemaService);
		}

		public string EftGetProxyUrl()
		{
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameProxyUrl));
		}
		public string EftGetProxyUserId()
		{
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameProxyUserId));
		}
		public string EftGetProxyUserPass()
		{
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameProxyPassword));
		}
		public string EftGetTransPrefix()
		{
			return Convert.ToString(EftGet((byte)ClsGlobalProperty.ConstPropNameTransactionPrefix));
		}

		public String EftGetWebServicesURL(String name)
		{
			Hashtable servicesHash = (Hashtable)EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapServices);
			// A name that was not configured gives null.
			return (string)servicesHash[name];
		}

		public string EftGetAuthUserName()
		{
			Hashtable authHash = (Hashtable)EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapAuthenticate);
			return (string) authHash["name"];
		}
		public string EftGetAuthPassword()
		{
			Hashtable authHash = (Hashtable)EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapAuthenticate);
			return (string) authHash["password"];
		}
		public string EftGetAuthMethod()
		{
			Hashtable authHash = (Hashtable)EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapAuthenticate);
			return (string) authHash["method"];
		}

		/// <summary>
		/// First treats the argument as a serviceType name and returns its serviceValue keys, in
		/// Hashtable order. Otherwise it searches every type for a serviceValue with that name and
		/// returns its parameters, and the last match found wins. With ht["A"]["q1"] = [p1, p2],
		/// "A" gives ["q1"] and "q1" gives ["p1", "p2"]. No match, or a logged error, gives null.
		/// </summary>
		public string[] EftGetServices(string service)
		{
			string[] serviceL = null;
			try
			{
				Hashtable servicesHash = (Hashtable)EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapBSLServices);
				Hashtable temp;
				if(servicesHash.ContainsKey(service))
				{
					temp = (Hashtable)servicesHash[service];
					ArrayList listL = new ArrayList(temp.Keys);
					serviceL = new string[listL.Count];
					for(int i = 0; i < listL.Count; i ++)
						serviceL[i] = (string)listL[i];
				}
				else
				{
					ArrayList listLL = new ArrayList(servicesHash.Values);
					for(int i = 0; i < listLL.Count; i ++)
					{
						temp = (Hashtable)listLL[i];
						if(temp.ContainsKey(service))
						{
							ArrayList listLLL = (ArrayList)temp[service];
							if(listLLL != null)
							{
								serviceL = new string[listLLL.Count];
								for(int j = 0; j < listLLL.Count; j ++)
									serviceL[j] = (string)listLLL[j];
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
			}
			return serviceL;    
		}

		/// <summary>
		/// Returns null when the DLL table was never stored or has no entry for srvName.
		/// </summary>
		public string EftGetDLLName(string srvName)
		{
			object o = EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapDLLTables);
			if(o==null)
				return null;
			Hashtable ht = (Hashtable)o;
			Hashtable ht1 = (Hashtable)ht[srvName];
			if(ht1==null)
				return null;	
			return (string)ht1["dllname"];
		}

		public string EftGetClassName(string srvName)
		{
			object o = EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapDLLTables);
			if(o==null)
				return null;
			Hashtable ht = (Hashtable)o;
			Hashtable ht1 = (Hashtable)ht[srvName];
			if(ht1==null)
				return null;	
			return (string)ht1["classname"];
		}

		/// <summary>
		/// Reads the node table built by EftParseNodeSetting, with the same null results for
		/// missing data.
		/// </summary>
		public string EftGetNodeName(string srvName)
		{
			object o = EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapNodeTables);
			if(o==null)
				return null;
			Hashtable ht = (Hashtable)o;
			Hashtable ht1 = (Hashtable)ht[srvName];
			if(ht1==null)
				return null;	
			return (string)ht1["nodename"];
		}

		public string EftGetNodeURL(string srvName)
		{
			object o = EftGet((byte)ClsGlobalProperty.ConstPropNameHashMapNodeTables);
			if(o==null)
				return null;
			Hashtable ht = (Hashtable)o;
			Hashtable ht1 = (Hashtable)ht[srvName];
			if(ht1==null)
				return null;	
			return (string)ht1["url"];
		}

		public XmlNode EftSelectSingleNode(String name)
		{
			if(doc==null)
				return null;
				
			// The ".//" prefix searches at any depth, and name may itself be an XPath path such as
			// a/b.
			return doc.SelectSingleNode(".//"+name);
		}
		public XmlNodeList EftSelectNodes(String name)
		{
			if(doc==null)
				return null;

			return doc.SelectNodes(".//"+name);
		}
		public string EftGetLogoImg(string key)
		{
			try
			{
				// Takes the first pageLayout element and its direct logoImage child. Any missing
				// element or attribute throws and gives "".
				XmlNode node = this.EftGetNodeList("pageLayout")[0];
				XmlAttributeCollection attrList= node.SelectSingleNode("logoImage").Attributes;
				return attrList.GetNamedItem(key).Value;				
			}
			catch(Exception)
			{
				return "";  //the defaul value for the logo image
			}			
		}
		//
		//parse token life cycle
		//
		private bool EftParseTokenLife()
		{
			// Stores TokenExpire and TokenLifeMinutes under string keys. Without a tokenLifeTime
			// element, it stores the defaults (true and 60) and returns false.
			bool retFlag = true;
			try
			{
				
				XmlNodeList nlist = doc.SelectNodes(".//tokenLifeTime");
				//if can't find the node setting, apply default
				if(nlist.Count < 1){
					this.EftSet("TokenExpire",this.defaultTokenExpire=="Y"? true:false);
					this.EftSet("TokenLifeMinutes",Convert.ToInt32(this.defaultTokenLifeMinutes));
					return false;
				}
				XmlElement node = (XmlElement) nlist[0];
				//apply default setting if no value setting in config file
				String expire = (""+node.Attributes.GetNamedItem("expire"))==""?this.defaultTokenExpire:node.Attributes.GetNamedItem("expire").Value;
				this.EftSet("TokenExpire",expire=="Y"? true:false);
				
				// A non-integer value makes Convert.ToInt32 throw. The error is logged and false
				// returned, with TokenExpire already stored.
				String lifeTime = (""+node.Attributes.GetNamedItem("TokenLifeMinutes")) == ""?this.defaultTokenLifeMinutes:node.Attributes.GetNamedItem("TokenLifeMinutes").Value;
				EftSet("TokenLifeMinutes",Convert.ToInt32(lifeTime));
				
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
				return false;
			}
			return retFlag;
		}
		//
		//get if token turn on expire
		public bool EftGetTokenExpire()
		{
			// The value must have been stored by EftParseTokenLife, which EftParseAll runs.
			return (bool)EftGet("TokenExpire");
		}
		//
		//get token life time
		public int EftGetTokenLifeMinutes()
		{
			// Unboxes the int stored by EftParseTokenLife, either the configured minutes or the
			// default 60.
			return (int)EftGet("TokenLifeMinutes");
		}


	}
}
