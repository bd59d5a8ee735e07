/*
 * Copies data from an XML instance document into database tables by following a mapping script
 * held as XML text. Convert loads the script and calls Initialize to set up namespaces, key
 * tables, the database adapter and the sequence-table settings. It then hands each top-level
 * Mapping element to ParseMapping, which recurses into nested Mapping elements. For each node
 * selected from the instance, a mapping runs its SQL and then either edits the rows that came back
 * or inserts a new row. Column values come from instance XPaths, constants, keys, dates or
 * sequence numbers. Two hashtables carry state through the recursion: instanceKeys (script
 * variables and values read from the instance) and dbKeys (columns of the row being processed).
 * Both fill @key@ placeholders, and keys a mapping adds are removed once its child mappings have
 * run.
 */
namespace Node.DEAdapter.NodeBase.XML
{
	using System;
	using System.Data;
	using Node.DEAdapter.DB;
	using System.Xml;
	using System.Collections;
	
	/// <summary>
	/// Populates a Xml Document based on a mapping document.
	/// </summary>
	public class XmlDataPopulator
	{
		/// <summary>
		/// Sentinel that Convert, Initialize and the init helpers return on success; any other
		/// returned string is an error message or exception text, so callers compare against this
		/// value.
		/// </summary>
		public string SUCCESS = "SUCCESS";

		/// <summary>
		/// These four names describe the sequence table; they are read by
		/// InitializePrimaryKeyIdentity and concatenated into the SQL that GetSequenceNumber
		/// builds.
		/// </summary>
		private string tableName = null;
		private string tableNameColumnName = null;
		private string columnNameColumnName = null;
		private string lastUsedColumnName = null;

		/// <summary> Mapping (file contents) to be used.</summary>
		private string mapper = null;
		/// <summary>
		/// Adapter for every query, update and sequence lookup. It may be set through DB, but
		/// InitializeDataSource replaces it when the script has a DataSource element. Convert
		/// closes it in its finally block.
		/// </summary>
		private IDBAdapter db = null;
		/// <summary>
		/// Set only when the script has a PrimaryKeyIdentityTable element; while false, PrimaryKey
		/// nodes inside an insert are ignored.
		/// </summary>
		private bool hasPrimaryIdentityTable = false;

        private XmlDocument xmlInstance = null;
        /// <summary>
        /// Created in Initialize over the instance document's name table. Every XPath evaluated
        /// against the instance passes it, so prefixes declared under MetaData resolve.
        /// </summary>
        private XmlNamespaceManager namespaceMgr = null;
        /// <summary>
        /// Name-to-value table seeded from KeyValuePairs, then from Variable keys, then per
        /// instance node from a mapping's InstanceKeys.
        /// </summary>
        private Hashtable instanceKeys = null;
        /// <summary>
        /// Column-to-value table filled from the row being edited or inserted, using the column
        /// list in the SQL element's keys attribute; recreated empty by every Initialize.
        /// </summary>
        private Hashtable dbKeys = null;
		
		/// <summary>
		/// The mapping text is kept unparsed until Convert runs, so malformed XML shows up as the
		/// exception text Convert returns rather than as a constructor failure.
		/// </summary>
		public XmlDataPopulator(string mappingFile, XmlDocument xmlInstance)
		{
			mapper = mappingFile;
			this.xmlInstance = xmlInstance;
		}

		public IDBAdapter DB
		{
			get
			{
				return db;
			}
			set
			{
				// A null value is rejected with XmlExceptionHandler, so once an adapter is set it
				// can only be swapped for another adapter through this setter or
				// InitializeDataSource.
				if (value != null)
					db = value;
				else
					throw new XmlExceptionHandler("Invalid Database Object");
			}
		}

		public Hashtable KeyValuePairs
		{
			set
			{
				// Null becomes an empty table. Entries given here take priority over Variable keys
				// of the same name, because InitializeVariables skips names already present.
				if (value != null)
					instanceKeys = value;
				else
					instanceKeys = new Hashtable();			
			}
		}


		/// <summary>
		/// Connects to the data source and executes each mapping.
		/// </summary>
		/// <returns>returns SUCCESS if successful closes data connection.</returns>
		public string Convert()
		{
			// Ends as SUCCESS, as the message from a failed Initialize, or as the text of any
			// exception thrown while mapping.
			string result = "";

			try
			{
				XmlDocument mappingDoc = new XmlDocument();
				// LoadXml throws on malformed text; the catch below turns that into the returned
				// string instead of propagating it.
				mappingDoc.LoadXml(mapper);

				// Must run before any mapping: ParseMapping depends on namespaceMgr, both key
				// tables and db being ready.
				string initialized = Initialize(mappingDoc);
				if (!initialized.Equals(SUCCESS))
					return initialized;

				// Only mappings directly under the root are listed here; Mapping elements nested
				// inside them are reached through ParseMapping's recursion.
				XmlNodeList mappings = mappingDoc.SelectNodes("/MappingScript/Mapping");
				if (mappings != null && mappings.Count > 0)
				{
					for (int i = 0; i < mappings.Count; i++)
					{
						// Every top-level mapping starts from the instance document itself, so its
						// RootXPath expressions are evaluated from the document node.
						ParseMapping(mappings.Item(i), xmlInstance);
					}
				}
			
				result = SUCCESS;
			}
			catch(System.Exception ex)
			{
				// An exception in any mapping stops the remaining mappings. Database updates
				// already sent by earlier mappings are not rolled back here.
				result = ex.ToString();
			}
			finally
			{
				// Runs on success, on failure and on the early return after a failed Initialize.
				// db is null only if no DataSource element exists and DB was never set.
				if (db != null)
					db.Close();
			}

			return result;
		}

		/// <summary>
		/// Initialize the properties.
		/// </summary>
		/// <param name="mappingDoc">Mapping document.</param>
		/// <returns>SUCCESS if successful.</returns>
		private string Initialize(XmlDocument mappingDoc)
		{
			// Covers the case where KeyValuePairs was never assigned; the setter never leaves a
			// null table behind.
			if (instanceKeys == null)
				instanceKeys = new Hashtable();
			// dbKeys starts empty on each run, so keys cannot leak from one Convert call into the
			// next.
			dbKeys = new Hashtable();
			// The manager must exist before InitializeMetaData adds prefixes to it.
			namespaceMgr = new XmlNamespaceManager(xmlInstance.NameTable);
			string result = "";
			XmlNode metaData = mappingDoc.SelectSingleNode("/MappingScript/MetaData");
			if (metaData != null)
			{
				InitializeMetaData(metaData);			
			}

			XmlNode variable = mappingDoc.SelectSingleNode("/MappingScript/Variable");
			if (variable != null)
			{
				InitializeVariables(variable);
			}

			XmlNode dataSource = mappingDoc.SelectSingleNode("/MappingScript/DataSource");
			if (dataSource != null)
			{
				// A DataSource without providerName or Value yields an error string.
				// Sequence-table setup is then skipped, and Convert returns that message without
				// running any mapping.
				string isSuccessful = InitializeDataSource(dataSource);
				if (isSuccessful.Equals(SUCCESS))
				{
					result = InitializePrimaryKeyIdentity(mappingDoc);
				}
				else
					result = isSuccessful;
			}
			else
			{
				// With no DataSource element, db stays whatever the DB property set. If it is
				// null, the first ExecuteSQL call throws, and Convert's catch reports it.
				result = InitializePrimaryKeyIdentity(mappingDoc);
			}

			return result;
		}


		private void InitializeMetaData(XmlNode metaData)
		{
			// Each NameValues pair binds prefix Name to namespace URI Value. If either child is
			// absent, InnerText is read from null and throws.
			XmlNodeList namespaces = metaData.SelectNodes("Namespaces/NameValues");
			foreach (XmlNode nameValue in namespaces)
			{
				XmlNode name = nameValue.SelectSingleNode("Name");
				XmlNode value = nameValue.SelectSingleNode("Value");
				
				namespaceMgr.AddNamespace(name.InnerText, value.InnerText);
			}
		}

		private void InitializeVariables(XmlNode variable)
		{
			XmlNodeList keys = variable.SelectNodes("Key");
			foreach (XmlNode key in keys)
			{
				XmlAttribute keyName = key.Attributes["name"];
				// Keys without a name attribute are ignored, and an existing name wins, so a value
				// passed in through KeyValuePairs overrides the script's default.
				if (keyName != null && !instanceKeys.ContainsKey(keyName.Value))
				{
					instanceKeys.Add(keyName.Value, key.InnerText);
				}
			}
		}

		/// <summary>
		///	Initializes the data source.
		/// </summary>
		/// <param name="dataSource">
			/// <para>
			///		&lt;DataSource providerName="System.Data.OleDb"&gt; []
			/// </para>
		/// </param>
		/// <returns> Value of SUCCESS if successful.</returns>
		private string InitializeDataSource(XmlNode dataSource)
		{
			string result = "";

			// providerName chooses the adapter class, and the Value child's text is passed to its
			// constructor.
			XmlAttribute name = dataSource.Attributes["providerName"];
			
			if (name != null)
			{
				XmlNode value = dataSource.SelectSingleNode("Value");
				if (value != null)
				{
					// Only these two exact provider strings pick a specific adapter; every other
					// value, including a misspelling, falls through to OleDBAdapter.
					switch (name.Value)
					{
						case "System.Data.OracleClient":
							db = new OracleDBAdapter(value.InnerText);
							break;
						case "System.Data.SqlClient":
							db = new SQLDBAdapter(value.InnerText);
							break;
						default:
							db = new OleDBAdapter(value.InnerText);
							break;
					}
					result = SUCCESS;
				}
				else
					result = "No DataSource Value Found";
			}
			else
				result = "No DataSource Name Found";

			return result;
		}

		/// <summary>
		/// Initializes the Primary Key Table.
		/// </summary>
		/// <param name="mapper">Mapping document.</param>
		/// <returns>SUCCESS if successful.</returns>
		private string InitializePrimaryKeyIdentity(XmlDocument mapper)
		{
			string result = "";
			// When this element is present, all four child elements are required; a missing one
			// throws NullReferenceException, which reaches Convert's catch.
			XmlNode PrimaryKeyIdentityTable = mapper.SelectSingleNode("/MappingScript/PrimaryKeyIdentityTable");
			if (PrimaryKeyIdentityTable != null)
			{
				tableName = PrimaryKeyIdentityTable.SelectSingleNode("TableName").InnerText;
				tableNameColumnName = PrimaryKeyIdentityTable.SelectSingleNode("TableColumnName").InnerText;
				columnNameColumnName = PrimaryKeyIdentityTable.SelectSingleNode("ColumnColumnName").InnerText;
				lastUsedColumnName = PrimaryKeyIdentityTable.SelectSingleNode("LastUsedColumnName").InnerText;
				hasPrimaryIdentityTable = true;
				result = SUCCESS;
			}
			else
			{
				// Returns SUCCESS in both branches; the absence of a sequence table is not an
				// error.
				hasPrimaryIdentityTable = false;
				result = SUCCESS;
			}
			return result;
		}

		/// <summary>
		/// Processes one Mapping against an instance node. For each node selected by the first
		/// RootXPath, it adds instance keys, runs SQL, and then updates the returned rows or
		/// inserts one new row. Child mappings run per row with that row's dbKeys in scope, and the
		/// instance keys are withdrawn afterwards.
		/// </summary>
		private void ParseMapping(XmlNode mapping, XmlNode xmlInstanceRoot)
		{
			if (mapping == null)
				return;

			// The type attribute is matched by substring, so one value can name several modes; for
			// example "INSERT,UPDATE" sets both flags. QUERY walks the rows like an update but
			// never writes them back.
			bool doInsert = false;
			bool doUpdate = false;
			bool useDataSet = false;

			XmlAttribute type = mapping.Attributes["type"];
			if (type != null)
			{
				if (type.Value.IndexOf("QUERY") >= 0)
				{
					useDataSet = true;
					doUpdate = true;
				}
				if (type.Value.IndexOf("INSERT") >= 0)
					doInsert = true;
				if (type.Value.IndexOf("UPDATE") >= 0)
					doUpdate = true;
			}


            // Check for nodes that contain data.
            System.Xml.XmlNodeList xmlInstanceRootList = mapping.SelectNodes("RootXPath");
            XmlNode SQL = mapping.SelectSingleNode("SQL");
			// A mapping without an SQL child does nothing, including its child mappings.
			if (xmlInstanceRootList != null && SQL != null)
			{
				// One node list per RootXPath, all evaluated from the current instance root; the
				// l-th node of each list together form one set of instance roots.
				XmlNodeList[] instanceRootList = new XmlNodeList[xmlInstanceRootList.Count];
				for (int i = 0; i < xmlInstanceRootList.Count; i++)
					instanceRootList[i] = xmlInstanceRoot.SelectNodes(xmlInstanceRootList.Item(i).InnerText, namespaceMgr);
				XmlAttribute mandatory = mapping.Attributes["mandatory"];

				// Check RootPaths for 0 count.
				bool zeroFound = false;
				foreach (XmlNodeList list in instanceRootList)
				{
					if (list.Count <= 0)
					{
						zeroFound = true;
						break;
					}
				}

				// When any RootXPath matched nothing and mandatory is "false" with an alternate
				// XPath, every child Mapping runs once per node that the alternate selects. The
				// main loop below still runs afterwards, driven by the first list's count.
				if (zeroFound)
				{
					// If mandatory == false, then goto alternate.
					if (mandatory != null && mandatory.Value.Equals("false"))
					{
						XmlAttribute alternate = mapping.Attributes["alternate"];
						if (alternate != null)
						{
							XmlNodeList next = mapping.SelectNodes("Mapping");
							foreach(XmlNode childMapping in next)
							{
								XmlNodeList nextMappings = xmlInstanceRoot.SelectNodes(alternate.Value, namespaceMgr);
								foreach (XmlNode mappingNode in nextMappings)
								{
									ParseMapping(childMapping, mappingNode);
								}
							}
						}
					}
				}

				// Iteration count comes from the first RootXPath only, and the other lists are
				// read at the same position. XmlNodeList.Item returns null past the end, so if the
				// first list has 3 nodes and the second has 2, instanceRoots[1] is null when l is
				// 2.
				for (int l = 0; l < instanceRootList[0].Count; l++)
				{
					// Get the instance node to start from and replace placeholders.
					XmlNode [] instanceRoots = new XmlNode[instanceRootList.Length];
					for (int r = 0; r < instanceRootList.Length; r++)
						instanceRoots[r] = instanceRootList[r].Item(l);

                    // Get instance keys.
                    XmlNode InstanceKeys = mapping.SelectSingleNode("InstanceKeys");
                    if (InstanceKeys != null)
                    {
                        XmlNodeList keys = InstanceKeys.SelectNodes("Key");
                        foreach (XmlNode key in keys)
                        {
                            XmlAttribute keyName = key.Attributes["name"];
                            XmlNode xmlInstanceRootNode = instanceRoots[0];
                            XmlAttribute which = key.Attributes["index"];
                            if (which != null)
                            {
                                // Int32.Parse throws FormatException on non-numeric text, and that
                                // ends the whole Convert call.
                                int idx = Int32.Parse(which.Value);
                                if (idx < instanceRoots.Length)
                                    xmlInstanceRootNode = instanceRoots[idx];
                            }                                
                            XmlNode xmlInstanceNode = xmlInstanceRootNode.SelectSingleNode(key.InnerText, namespaceMgr);
                            // Hashtable.Add throws ArgumentException when the name is already
                            // present, for example from a Variable or an enclosing mapping's
                            // InstanceKeys. Unmatched XPaths add nothing, so their placeholders
                            // stay unresolved in the SQL.
                            if (xmlInstanceNode != null)
                                instanceKeys.Add(keyName.Value, xmlInstanceNode.InnerText);
                        }
                    }

					// This local shadows the tableName field. It names the DataSet table and the
					// target of UpdateDataSet, and it is reassigned when UpdateSQL or InsertSQL
					// supplies its own table.
					string tableName = SQL.Attributes["tableName"].Value;
					DataSet existingData = ExecuteSQL(SQL, tableName);
					XmlNodeList nodes = mapping.ChildNodes;

					// Check if rows exist on which the queries were performed.
					if (doUpdate && existingData.Tables.Count > 0 && existingData.Tables[0].Rows.Count > 0)
					{
						foreach (DataRow editingDR in existingData.Tables[0].Rows)
						{
							XmlAttribute keysForDR = SQL.Attributes["keys"];
							if (keysForDR != null)
							{
								// The keys attribute is a comma list of column names. Each
								// column's value in this row is published in dbKeys so child SQL
								// and Value text can use @column@; a name already in dbKeys makes
								// Add throw.
								string[] specialKeys = keysForDR.Value.Split(',');
								if (specialKeys != null)
								{
									foreach (string key in specialKeys)
									{
										dbKeys.Add(key, editingDR[key]);
									}
								}
							}

							DataSet updateDataSet = null;
							DataRow updateDataRow = null;
							// With UpdateSQL, only the first row of its result is edited, and any
							// other rows are left as returned.
							XmlNode xmlUpdate = mapping.SelectSingleNode("UpdateSQL");
							if (xmlUpdate != null)
							{
								tableName = xmlUpdate.Attributes["tableName"].Value;
								updateDataSet = ExecuteSQL(xmlUpdate, tableName);
								if (updateDataSet.Tables.Count > 0 && updateDataSet.Tables[0].Rows.Count > 0)
									updateDataRow = updateDataSet.Tables[0].Rows[0];
							}
							else
							{
								// Without UpdateSQL, the row from the main SQL is edited in place,
								// and the whole result set is written back once for each row.
								updateDataSet = existingData;
								updateDataRow = editingDR;
							}

							foreach (XmlNode node in nodes)
							{
								// Comment nodes have no attribute collection, so they are skipped
								// before onlyInsert is read.
								if (node.GetType() == typeof(XmlComment))
									continue;
								XmlAttribute onlyInsert = node.Attributes["onlyInsert"];
								switch(node.Name)
								{
									case "Map":
										XmlNode xmlInstanceRootNode = instanceRoots[0];
                                        XmlAttribute which = node.Attributes["index"];
										if (which != null)
										{
                                            int idx = Int32.Parse(which.Value);
                                            if (idx < instanceRoots.Length)
                                                xmlInstanceRootNode = instanceRoots[idx];
										}
										// Maps marked onlyInsert="true" are skipped when editing
										// and apply only on the insert path, which ignores the
										// attribute.
										if (onlyInsert == null || !onlyInsert.Value.Equals("true"))
											ParseMap(node, xmlInstanceRootNode, updateDataRow);
										break;
									case "Conditional":
										xmlInstanceRootNode = instanceRoots[0];
										which = node.Attributes["index"];
										if (which != null)
										{
                                            int idx = Int32.Parse(which.Value);
                                            if (idx < instanceRoots.Length)
                                                xmlInstanceRootNode = instanceRoots[idx];
										}
										if (onlyInsert == null || !onlyInsert.Value.Equals("true"))
											ParseConditional(node, xmlInstanceRootNode, updateDataRow);
										break;
									default:
										break;
								}
							}

							// QUERY mappings never write back; their rows only seed dbKeys for the
							// child mappings.
							if (!useDataSet)
							{
								db.UpdateDataSet(tableName, updateDataSet);
							}

							// Child mappings run once per existing row, so their SQL sees this
							// row's dbKeys. Children marked onlyInsert are skipped on this path.
							XmlNodeList next = mapping.SelectNodes("Mapping");
							foreach(XmlNode childMapping in next)
							{
								XmlNode xmlInstanceRootNode = instanceRoots[0];
								XmlAttribute which = childMapping.Attributes["index"];
								if (which != null)
								{
                                    int idx = Int32.Parse(which.Value);
                                    if (idx < instanceRoots.Length)
                                        xmlInstanceRootNode = instanceRoots[idx];
								}
                                XmlAttribute OnlyInsert = childMapping.Attributes["onlyInsert"];
                                if (OnlyInsert == null || !OnlyInsert.Value.Equals("true"))
                                    ParseMapping(childMapping, xmlInstanceRootNode);
							}

							// Removes exactly the columns added above, so the next row (or the
							// parent's later work) sees dbKeys as it was before this row.
							if (keysForDR != null)
							{
								string[] specialKeys = keysForDR.Value.Split(',');
								if (specialKeys != null)
								{
									foreach (string key in specialKeys)
									{
										dbKeys.Remove(key);
									}
								}
							}
						}
					}
					else if (doInsert && (existingData.Tables.Count <= 0 || existingData.Tables[0].Rows.Count <= 0))
					{
						// Stays null when the condition fails, which also skips the key removal at
						// the end of this path.
						XmlAttribute keysForDR = null;

						bool meetsCondition = true;
						// Every instance root in the set must pass the SQL element's condition
						// before a row is created.
						foreach (XmlNode rootNode in instanceRoots)
						{
							if (!MeetsSQLCondtion(SQL, rootNode))
							{
								meetsCondition = false;
								break;
							}
						}
						
						// Create new row.
						if (meetsCondition)
						{
							// InsertSQL supplies the table whose schema the new row takes;
							// otherwise the (empty) result of the main SQL is used. Either way, at
							// least one table must exist for Tables[0].
							DataSet insertTable = null;
							XmlNode xmlInsert = mapping.SelectSingleNode("InsertSQL");
							if (xmlInsert != null)
							{
								tableName = xmlInsert.Attributes["tableName"].Value;
								insertTable = ExecuteSQL(xmlInsert, tableName);
							}
							else
								insertTable = existingData;

							// NewRow gives a detached row with the table's columns; PrimaryKey,
							// Map and Conditional fill it before it is added.
							DataRow insertDataRow = insertTable.Tables[0].NewRow();
                            foreach (XmlNode node in nodes)
                            {
                                // Reset for every child node, so an index attribute affects only
                                // the node that carries it.
                                XmlNode xmlInstanceRootNode = instanceRoots[0];
                                switch (node.Name)
                                {
                                    // Draws the next number from the sequence table; without a
                                    // configured table, the node is ignored.
                                    case "PrimaryKey":
                                        if (hasPrimaryIdentityTable)
                                            ParsePrimaryKey(node, insertDataRow);
                                        break;
                                    case "Map":
                                        XmlAttribute which = node.Attributes["index"];
                                        if (which != null)
                                        {
                                            int idx = Int32.Parse(which.Value);
                                            if (idx < instanceRoots.Length)
                                                xmlInstanceRootNode = instanceRoots[idx];
                                        }
                                        ParseMap(node, xmlInstanceRootNode, insertDataRow);
                                        break;
                                    case "Conditional":
                                        which = node.Attributes["index"];
                                        if (which != null)
                                        {
                                            int idx = Int32.Parse(which.Value);
                                            if (idx < instanceRoots.Length)
                                                xmlInstanceRootNode = instanceRoots[idx];
                                        }
                                        ParseConditional(node, xmlInstanceRootNode, insertDataRow);
                                        break;
                                    default:
                                        break;
                                }
                            }

							// LoadDataRow with acceptChanges false adds the values as a row in the
							// Added state, which is what lets UpdateDataSet insert it. If the
							// table has a primary key that matches an existing row, that row is
							// changed instead.
							insertTable.Tables[0].LoadDataRow(insertDataRow.ItemArray, false);

							db.UpdateDataSet(tableName, insertTable);

							// The keys columns are read from the new row, including any
							// sequence-generated key, so child mappings can refer to the inserted
							// row.
							keysForDR = SQL.Attributes["keys"];
							if (keysForDR != null)
							{
								string[] specialKeys = keysForDR.Value.Split(',');
								if (specialKeys != null)
								{
									foreach (string key in specialKeys)
									{
										dbKeys.Add(key, insertDataRow[key]);
									}
								}
							}

						}


						// Children run even when the SQL condition failed and no row was inserted.
						// Unlike the update path, onlyInsert is not checked here.
						XmlNodeList next = mapping.SelectNodes("Mapping");
						foreach(XmlNode childMapping in next)
						{
							XmlNode xmlInstanceRootNode = instanceRoots[0];
							XmlAttribute which = childMapping.Attributes["index"];
							if (which != null)
							{
                                int idx = Int32.Parse(which.Value);
                                if (idx < instanceRoots.Length)
                                    xmlInstanceRootNode = instanceRoots[idx];
							}
							ParseMapping(childMapping, xmlInstanceRootNode);
						}

						if (keysForDR != null)
						{
							string[] specialKeys = keysForDR.Value.Split(',');
							if (specialKeys != null)
							{
								foreach (string key in specialKeys)
								{
									dbKeys.Remove(key);
								}
							}
						}
						
					}


                    // Withdraws this node's instance keys so the next instance node can add the
                    // same names again; Hashtable.Remove ignores names that were never added.
                    if (InstanceKeys != null)
                    {
                        XmlNodeList keys = InstanceKeys.SelectNodes("Key");
                        foreach (XmlNode key in keys)
                        {
                            XmlAttribute keyName = key.Attributes["name"];
                            instanceKeys.Remove(keyName.Value);
                        }
                    }
                }
			}
		}

		/// <summary>
		///	Parses a Primary Key element
		/// </summary>
		/// <param name="primaryKey">
		///	Primary Key element.
			/// <para>
			///		&lt;PrimaryKey&gt;
			///		  &lt;Table&gt;MetaData&lt;/Table&gt;
			///		  &lt;Column&gt;miClaimID&lt;/Column&gt; 
			///		&lt;/PrimaryKey&gt;
			/// </para>
		/// </param>
		/// <param name="dr">DataRow to set the key column on.</param>

		private void ParsePrimaryKey(XmlNode primaryKey, DataRow dr)
		{
			// If either Table or Column is absent, the row's key column is left untouched.
			XmlNode pkTable = primaryKey.SelectSingleNode("Table");
			XmlNode pkColumn = primaryKey.SelectSingleNode("Column");
			if (pkTable != null && pkColumn != null)
			{
				dr[pkColumn.InnerText] = GetSequenceNumber(this.db, pkTable.InnerText, pkColumn.InnerText);
			}
		}

		/// <summary>
		/// Resolves placeholders in the node's text and fills a new DataSet through the adapter,
		/// collecting parameters along the way. A replaceWithNull="true" attribute lets unresolved
		/// placeholders become "is null". Returns null when sql is null.
		/// </summary>
		private DataSet ExecuteSQL(XmlNode sql, string tableName)
		{
			DataSet dataSet = null;
			if (sql != null)
			{
				XmlNode replaceWithNull = sql.Attributes["replaceWithNull"];
				bool replace = (replaceWithNull != null && replaceWithNull.Value.Equals("true"));
				ArrayList parameters = new ArrayList();
				string sqlStatement = ParseSQL(sql.InnerText, replace, parameters);
				dataSet = new DataSet();
				db.GetDataSet(tableName, sqlStatement, parameters, dataSet);
			}
			return dataSet;
		}

		/// <summary>
		/// Scans the SQL for @...@ pairs. The content is either a key or key|start|end. Known keys
		/// (instanceKeys first, then dbKeys) go to Parameter.Replace, which rewrites the text,
		/// records a parameter and moves firstEndIndex through ref. With replaceWithNull, an
		/// unknown key that has start and end markers has the text from the start marker before the
		/// placeholder through the end marker after it replaced by "is null".
		/// </summary>
		private string ParseSQL(string configCommand, bool replaceWithNull, ArrayList parameters)
		{
			string parsedSQL = configCommand;
			int firstStartIndex = 0;
			int firstEndIndex = -1;
			int oldPrevFirststartIndex = firstStartIndex;
			int oldPrevFirstEndIndex = firstEndIndex;
			while ((firstStartIndex = parsedSQL.IndexOf("@", firstEndIndex + 1)) >= (firstEndIndex + 1))
			{
				if ((firstEndIndex = parsedSQL.IndexOf("@",firstStartIndex+1)) >= (firstStartIndex+1))
				{
					string key = parsedSQL.Substring(firstStartIndex+1,firstEndIndex-firstStartIndex-1);

					string[] keys = key.Split('|');
					if (keys != null && keys.Length > 0)
					{
						string realKey = keys[0];
						string isSQLCriteriaNotMetStart = null;
						string isSQLCriteriaNotMetEnd = null;
						if (keys.Length == 3)
						{
							isSQLCriteriaNotMetStart = keys[1];
							isSQLCriteriaNotMetEnd = keys[2];
						}

						string value = null;

						// instanceKeys is consulted before dbKeys, so a variable named id wins
						// over a row column named id.
						if ((instanceKeys.Contains(realKey)))
							value = string.Concat(instanceKeys[realKey]);
						else if ((dbKeys.Contains(realKey)))
							value = string.Concat(dbKeys[realKey]);

	
						if (value != null)
						{
							parsedSQL = Parameter.Replace(parsedSQL, firstStartIndex, ref firstEndIndex, value, db.GetDbType(), parameters);
						}
						else
						{
							if (replaceWithNull && isSQLCriteriaNotMetStart != null && isSQLCriteriaNotMetEnd != null)
							{
								bool foundStart = false;
								while (!foundStart)
								{
									// Walks left from the opening @ to the nearest character equal
									// to the marker's first character, then checks the whole
									// marker there; on a mismatch, it steps one left and tries
									// again.
									while (firstStartIndex >= 0)
									{
										if (parsedSQL[firstStartIndex] == isSQLCriteriaNotMetStart[0]) // We've found our first letter.
											break;
										firstStartIndex--;
									}
									int index = 0;
									while (index < isSQLCriteriaNotMetStart.Length && parsedSQL[index + firstStartIndex] == isSQLCriteriaNotMetStart[index])
										index++;
									if (index == isSQLCriteriaNotMetStart.Length)  // We've found it.
										foundStart = true;
									else if (firstStartIndex > 0)
										firstStartIndex--;  // We haven't found it yet, but there is more string to find.
									else
										break;
								}


								bool foundEnd = false;
								while (!foundEnd)
								{
									// Walks right from the closing @ in the same way; on success,
									// firstEndIndex moves past the end marker so the replaced span
									// includes it.
									while (firstEndIndex < parsedSQL.Length)
									{
										if (parsedSQL[firstEndIndex] == isSQLCriteriaNotMetEnd[0]) // We've found our first letter.
											break;
										firstEndIndex++;
									}
									int index = 0;
									while (index < isSQLCriteriaNotMetEnd.Length && parsedSQL[index + firstEndIndex] == isSQLCriteriaNotMetEnd[index])
										index++;
									if (index == isSQLCriteriaNotMetEnd.Length)  // We've found it.
									{
										firstEndIndex = firstEndIndex + index;
										foundEnd = true;
									}
									else if (firstEndIndex < parsedSQL.Length)
										firstEndIndex++;  // We haven't found it yet, but there is more string to find.
									else
										break;
								}

								if (foundStart && foundEnd)
								{
									string temp = parsedSQL.Substring(firstStartIndex, firstEndIndex - firstStartIndex);
									// string.Replace substitutes every occurrence of that span in
									// the statement, not only this one; scanning resumes just
									// after the inserted "is null".
									parsedSQL = parsedSQL.Replace(temp, "is null");
									firstEndIndex = firstStartIndex + "is null".Length;
								}
							}
						}
					}

				}
				// If a pass leaves both positions where the previous pass left them, no new
				// placeholder was consumed, and the scan stops.
				if (firstStartIndex == oldPrevFirststartIndex && firstEndIndex == oldPrevFirstEndIndex)
				{
					// Found no more matches.
					break;
				}
				else
				{
					oldPrevFirststartIndex = firstStartIndex;
					oldPrevFirstEndIndex = firstEndIndex;
				}

				// Stops when the last closing @ sits at or past the final character, since no
				// further pair can start after it.
				if (!(firstStartIndex >= 0 && firstEndIndex+1 < parsedSQL.Length))
					break;
			}
			return parsedSQL;
		}

		private string ParseValue(string configCommand)
		{
			string parsedValue = configCommand;
			int firstStartIndex = 0;
			int firstEndIndex = -1;
			while ((firstStartIndex = parsedValue.IndexOf("@", firstEndIndex + 1)) >= (firstEndIndex + 1))
			{
				if ((firstEndIndex = parsedValue.IndexOf("@",firstStartIndex+1)) >= (firstStartIndex+1))
				{
					string key = parsedValue.Substring(firstStartIndex+1,firstEndIndex-firstStartIndex-1);
					string value = null;

					if ((instanceKeys.Contains(key)))
						value = string.Concat(instanceKeys[key]);
					else if ((dbKeys.Contains(key)))
						value = string.Concat(dbKeys[key]);

					if (value != null)
					{
						// string.Replace replaces every occurrence of the same placeholder at
						// once, so later repeats are already resolved.
						parsedValue = parsedValue.Replace("@" + key + "@", value);
						firstEndIndex = firstStartIndex + value.Length - 1;
					}
				}
				else
					break;
				if (!(firstStartIndex >= 0 && firstStartIndex < parsedValue.Length))
					break;
			}
			return parsedValue;
		}

		/// <summary>
		/// Sets one column of dr. The column name comes from the Value child after placeholder
		/// substitution, so it can be built from keys. The Element's type picks the source:
		/// Constant, Date, InstanceKey, DBKey, Complex, or (with no type) an XPath into the
		/// instance. An unknown type leaves the column untouched.
		/// </summary>
		private void ParseMap(XmlNode map, XmlNode xmlInstanceRoot, DataRow dr)
		{
			string columnName = GetColumnValue(map);
			XmlNode element = map.SelectSingleNode("Element");
			XmlAttribute maxLength = map.Attributes["maxLength"];
			int length = -1;
			// maxLength truncates InstanceKey, DBKey and plain XPath values, not Constants or
			// dates; for example, maxLength 5 turns "ABCDEFG" into "ABCDE". Non-numeric text makes
			// int.Parse throw.
			if (maxLength != null)
				length = int.Parse(maxLength.Value);


            XmlAttribute elemType = element.Attributes["type"];
            if (elemType != null)
            {
                switch (elemType.Value)
                {
                    case "Constant":
                        dr[columnName] = element.InnerText;
                        break;
                    case "Date":
                        // Empty Element text means "now". Otherwise the text is an XPath, and a
                        // missing node, an empty node or unparsable text all yield DBNull.
                        // DateTime.Parse uses the current culture.
                        try
                        {
                            if (!element.InnerText.Equals(""))
                            {
                                XmlNode xmlInstanceNode = xmlInstanceRoot.SelectSingleNode(GetXPathValue(map), namespaceMgr);
                                if (xmlInstanceNode != null && !xmlInstanceNode.InnerText.Equals(""))
                                    dr[columnName] = System.DateTime.Parse(xmlInstanceNode.InnerText);
                                else
                                    dr[columnName] = System.DBNull.Value;
                            }
                            else
                                dr[columnName] = System.DateTime.Now;
                        }
                        catch
                        {
                            dr[columnName] = System.DBNull.Value;
                        }
                        break;
                    case "InstanceKey":
                        // A key that is absent stores DBNull rather than leaving the column alone.
                        if (instanceKeys.Contains(element.InnerText))
                        {
                            string fromInstanceKeys = string.Concat(instanceKeys[element.InnerText]);
                            if (length < 0 || fromInstanceKeys.Length <= length)
                                dr[columnName] = fromInstanceKeys;
                            else
                                dr[columnName] = fromInstanceKeys.Substring(0, length);
                        }
                        else
                            dr[columnName] = System.DBNull.Value;
                        break;
                    case "DBKey":
                        if (dbKeys.Contains(element.InnerText))
                        {
                            string frmDBKeys = string.Concat(dbKeys[element.InnerText]);
                            if (length < 0 || frmDBKeys.Length <= length)
                                dr[columnName] = frmDBKeys;
                            else
                                dr[columnName] = frmDBKeys.Substring(0, length);
                        }
                        else
                            dr[columnName] = System.DBNull.Value;
                        break;
                    case "Complex":
                        dr[columnName] = GetComplexElementResult(element, xmlInstanceRoot, dr);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // Unlike Date and the key types, an XPath that matches nothing leaves the column's
                // current value in place.
                XmlNode xmlInstanceNode = xmlInstanceRoot.SelectSingleNode(GetXPathValue(map), namespaceMgr);
                if (xmlInstanceNode != null)
                {
                    if (length >= 0 && xmlInstanceNode.InnerText.Length > length)
                        dr[columnName] = xmlInstanceNode.InnerText.Substring(0, length);
                    else
                        dr[columnName] = xmlInstanceNode.InnerText;
                }
            }
		}

		/// <summary>
		/// Only AddDate children are recognised. With several, the last one's result wins, and with
		/// none the result is null.
		/// </summary>
		private object GetComplexElementResult(XmlNode element, XmlNode xmlInstance, DataRow dr)
		{
			object result = null;
			XmlNodeList subElements = element.ChildNodes;
			foreach (XmlNode subElement in subElements)
			{
				switch(subElement.Name)
				{
					case "AddDate":
						result = AddDate(subElement, xmlInstance, dr);
						break;
					default:
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Starts from a date taken from the row (Source type "DB") or from an XPath into the
		/// instance, then applies each Add child in document order. A DB source must already be set
		/// earlier in the same row, so Map order matters, and the column must hold a DateTime or
		/// the cast throws. Without a source value, the result is DBNull.
		/// </summary>
		private object AddDate(XmlNode addDate, XmlNode xmlInstance, DataRow dr)
		{
			object result = System.DBNull.Value;
			XmlNode source = addDate.SelectSingleNode("Source");
			bool foundSource = false;
			DateTime dt = System.DateTime.Now;
			XmlAttribute type = source.Attributes["type"];
			if (type != null && type.Value.Equals("DB"))
			{
				object tempDateTime = dr[source.InnerText];
				if (tempDateTime != null && tempDateTime != DBNull.Value)
				{
					dt = (System.DateTime)tempDateTime;
					foundSource = true;
				}
			}
			else
			{
				XmlNode xmlInstanceSourceNode = xmlInstance.SelectSingleNode(source.InnerText, namespaceMgr);
				if (xmlInstanceSourceNode != null)
				{
					dt = System.DateTime.Parse(xmlInstanceSourceNode.InnerText);
					foundSource = true;
				}
			}

			if (foundSource)
			{
				// Seconds through Days accept fractions; for example, "Days" with 1.5 adds 36
				// hours. Months and Years use int.Parse, so "1.5" there throws FormatException.
				XmlNodeList addOptions = addDate.SelectNodes("Add");
				foreach (XmlNode addOption in addOptions)
				{
					XmlAttribute addType = addOption.Attributes["type"];
					if (addType != null)
					{
						switch(addType.Value)
						{
							case "Seconds":
								dt = dt.AddSeconds(double.Parse(addOption.InnerText));
								break;
							case "Minutes":
								dt = dt.AddMinutes(double.Parse(addOption.InnerText));
								break;
							case "Hours":
								dt = dt.AddHours(double.Parse(addOption.InnerText));
								break;
							case "Days":
								dt = dt.AddDays(double.Parse(addOption.InnerText));
								break;
							case "Months":
								dt = dt.AddMonths(int.Parse(addOption.InnerText));
								break;
							case "Years":
								dt = dt.AddYears(int.Parse(addOption.InnerText));
								break;
							default:
								break;
						}

					}
				}
				result = dt;
			}

			return result;
		}

		/// <summary>
		/// Returns the SQL child's raw text with placeholders unresolved, or null when there is
		/// none.
		/// </summary>
		private string GetSQLValue(XmlNode mapping)
		{
			string result = null;
			XmlNode outputType = mapping.SelectSingleNode("SQL");
			if (outputType != null)
				result = outputType.InnerText;
			return result;
		}

		/// <summary>
		/// The Element child's text, used by ParseMap as an XPath relative to the instance root;
		/// null when there is no Element.
		/// </summary>
		private string GetXPathValue(XmlNode map)
		{
			string result = null;
			XmlNode element = map.SelectSingleNode("Element");
			if (element != null)
				result = element.InnerText;
			return result;
		}

		private string GetColumnValue(XmlNode map)
		{
			string result = null;
			XmlNode columnValue = map.SelectSingleNode("Value");
			if (columnValue != null)
			{
				result = ParseValue(columnValue.InnerText);
			}
			return result;
		}

		/// <summary>
		/// Evaluates an if / elseif / else chain and applies the first branch whose Element tests
		/// pass. Type "or" (the default) selects on the first true Element. Type "and" stops at the
		/// first false one and selects only when the last Element is true; for example, true, true,
		/// false does not select. Any other type, and a branch with no Elements, never selects.
		/// </summary>
		private void ParseConditional(XmlNode conditional, XmlNode parent, DataRow dr)
		{
			bool foundIf = false;
			XmlNode ifNode = conditional.SelectSingleNode("if");
			if (ifNode != null)
			{
				string type = "or";
				XmlAttribute ifNodeType = ifNode.Attributes["type"];
				if (ifNodeType != null)
					type = ifNodeType.Value;
				XmlNodeList ifElements = ifNode.SelectNodes("Element");
				for (int i = 0; i < ifElements.Count; i++)
				{
					if (MeetsConditional(ifElements.Item(i), parent, dr))
					{
						if (type.Equals("or") || (type.Equals("and") && i == ifElements.Count - 1))
						{
							SelectConditional(ifNode, parent, dr);
							foundIf = true;
							break;
						}
					}
					else
					{
						if (type.Equals("and"))
							break;
					}
				}
			}

			if (!foundIf)
			{
				XmlNodeList elseIfs = conditional.SelectNodes("elseif");
				if (elseIfs != null)
				{
					foreach (XmlNode elseIf in elseIfs)
					{
						string type = "or";
						XmlAttribute elseIfType = elseIf.Attributes["type"];
						if (elseIfType != null)
							type = elseIfType.Value;
						XmlNodeList elseIfElements = elseIf.SelectNodes("Element");
						for (int i = 0; i < elseIfElements.Count; i++)
						{
							if (MeetsConditional(elseIfElements.Item(i), parent, dr))
							{
								if (type.Equals("or") || (type.Equals("and") && i == elseIfElements.Count - 1))
								{
									SelectConditional(elseIf, parent, dr);
									foundIf = true;
									break;
								}
							}
							else
							{
								if (type.Equals("and"))
									break;
							}
						}
						if (foundIf)
							break;
					}
				}
			}

			if (!foundIf)
			{
				XmlNode elseNode = conditional.SelectSingleNode("else");
				if (elseNode != null)
					SelectConditional(elseNode, parent, dr);
			}

		}

		/// <summary>
		/// Applies a chosen branch's children in document order: Map writes to the same row,
		/// Mapping starts a full nested mapping from parent, and Conditional recurses.
		/// </summary>
		private void SelectConditional(XmlNode ifNode, XmlNode parent, DataRow dr)
		{
			XmlNodeList nodes = ifNode.ChildNodes;
			foreach (XmlNode node in nodes)
			{
				switch(node.Name)
				{
					case "Map":
						ParseMap(node, parent, dr);
						break;
					case "Mapping":
						ParseMapping(node, parent);
						break;
					case "Conditional":
						ParseConditional(node, parent, dr);
						break;
					default:
						break;
				}
			}
		}

		private object GetValue(XmlNode element)
		{
			object value = null;
			XmlAttribute attr = element.Attributes["value"];
			if (attr != null)
			{
				string val = attr.Value;
				if (val.IndexOf("@") == 0)
				{
					if ((instanceKeys.Contains(val.Substring(1,val.Length-2))))
						value = instanceKeys[val.Substring(1,val.Length-2)];
					else if ((dbKeys.Contains(val.Substring(1,val.Length-2))))
						value = dbKeys[val.Substring(1,val.Length-2)];
				} else
					value = val;
			}
			return value;
		}

		/// <summary>
		/// A DB element tests the named column of dr; any other element tests an XPath from parent,
		/// which must match non-blank text. A null expected value means any non-empty value
		/// matches. DB values are compared by ToString. XPath text uses string.Equals(object),
		/// which is true only for a string with the same text, so a non-string value from dbKeys
		/// never matches.
		/// </summary>
		private bool MeetsConditional(XmlNode element, XmlNode parent, DataRow dr)
		{
			bool meetsCondition = false;
			XmlAttribute elementType = element.Attributes["type"];
			if (elementType != null && elementType.Value.Equals("DB"))
			{
				object dbValue = dr[element.InnerText];
				if (dbValue != null && dbValue != DBNull.Value)
				{
					object val = GetValue(element);
					if (val != null)
					{
						if (dbValue.ToString().Equals(val.ToString()))
							meetsCondition = true;
					}
					else
						meetsCondition = true;
				}
			}
			else
			{
				XmlNode contextNode = parent.SelectSingleNode(element.InnerText, namespaceMgr);
				if (contextNode != null && !contextNode.InnerText.Trim().Equals(""))
				{
					object val = GetValue(element);
					if (val != null)
					{
						if (contextNode.InnerText.Equals(val))
							meetsCondition = true;
					}
					else
						meetsCondition = true;
				}
			}

			return meetsCondition;
		}

		/// <summary>
		/// The condition attribute is a comma list of XPaths evaluated from parent; a leading "!"
		/// means the node must be missing or blank. Any single satisfied condition passes, because
		/// the flag is never reset. For example, "A,!B" passes when B is absent even if A is blank.
		/// No attribute means pass.
		/// </summary>
		private bool MeetsSQLCondtion(XmlNode sql, XmlNode parent)
		{
			bool meetsCondition = false;
			XmlAttribute conditions = sql.Attributes["condition"];
			if (conditions != null)
			{
				string[] allConditions = conditions.Value.Split(',');
				if (allConditions != null && allConditions.Length > 0)
				{
					foreach (string condition in allConditions)
					{
						string actualCondition = condition;
						bool negativeCond = false;
						if (condition.StartsWith("!"))
						{
							actualCondition = condition.Substring(1);
							negativeCond = true;
						}
						XmlNode element = parent.SelectSingleNode(actualCondition, this.namespaceMgr);
						if (negativeCond && (element == null || element.InnerText.Trim().Equals("")))
							meetsCondition = true;
						else if (!negativeCond && element != null && !element.InnerText.Trim().Equals(""))
							meetsCondition = true;
					}
				}
			}
			else
				meetsCondition = true;

			return meetsCondition;
		}

		/// <summary>
		/// Reads the largest last-used value recorded for this table and column, stores that value
		/// + 1, and returns it, with the read and the write inside one adapter transaction. For
		/// example, a stored 41 becomes 42, and 42 is returned. Commit happens only when
		/// ExecuteNonQuery reports success; otherwise the result stays -1, which rolls back and
		/// throws.
		/// </summary>
		private int GetSequenceNumber(IDBAdapter db, string table, string column)
		{
			if (db == null || table == null || column == null)
				return -1;

			int result = -1;

			try
			{
				db.BeginTransaction();

				// Get max value
				string sql = "select max(" + this.lastUsedColumnName;
				sql += ") MAX from " + this.tableName;
				// Each parameter placeholder is the column name prefixed with @, matching the
				// names given to the Parameter objects below.
				sql += " where " + this.tableNameColumnName + " = @" + this.tableNameColumnName;
				sql += " and " + this.columnNameColumnName + " = @" + this.columnNameColumnName;

				ArrayList parameterList = new ArrayList();
				parameterList.Add(new Parameter(this.tableNameColumnName,table));
				parameterList.Add(new Parameter(this.columnNameColumnName,column));
				DataTable dataTable = new DataTable();
				db.GetDataTable(sql,parameterList,dataTable);

				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					// When no row matches, MAX comes back as DBNull, whose text is empty;
					// int.Parse then throws, and the catch rolls back.
					object obj = dataTable.Rows[0]["MAX"];
					if (obj != null)
					{
						int max = int.Parse(obj.ToString());

						// Update value.
						sql = "update " + this.tableName + " set ";
						sql += this.lastUsedColumnName + " = @" + this.lastUsedColumnName;
						sql += " where " + this.tableNameColumnName + " = @" + this.tableNameColumnName;
						sql += " and " + this.columnNameColumnName + " = @" + this.columnNameColumnName;

						parameterList = new ArrayList();
						parameterList.Add(new Parameter(this.lastUsedColumnName,max+1));
						parameterList.Add(new Parameter(this.tableNameColumnName,table));
						parameterList.Add(new Parameter(this.columnNameColumnName,column));

						if (db.ExecuteNonQuery(sql,parameterList))
						{
							db.CommitTransaction();
							result = max +1;
						}
					}
				}
			}
			catch(Exception exc)
			{
				// Any failure inside the transaction is rolled back before the exception is
				// rethrown to the caller and on to Convert's catch.
				db.RollBackTransaction();
				throw exc;
			}
			// Reached without an exception only when the update reported failure or the query
			// returned no rows; both undo the transaction and raise an error naming the table and
			// column.
			if (result < 0)
			{
				db.RollBackTransaction();
				throw new XmlExceptionHandler("No sequence number for " + table + "." + column);
			}

			return result;
		
		}





	}
}
