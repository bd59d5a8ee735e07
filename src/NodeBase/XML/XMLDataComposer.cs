/*
 * Fills an XML template from database query results according to an XML mapping script. Generate
 * copies the template and reads the script's MetaData namespaces, Variable keys and DataSource
 * into the namespace manager, the key table and a database adapter. It then hands each top-level
 * Mapping to ParseMapping. ParseMapping finds each indexed occurrence of the mapped template
 * element and runs the mapping's SQL with @name@ tokens filled from the key table and the instance
 * keys. It reuses or clones that element once per result row and fills it through Map, nested
 * Mapping and Conditional children, while Conditionals pick one branch and remove the Drop targets
 * of the others. The key table and the instance-key table are shared by all these methods; per-row
 * and per-occurrence entries are added to them and removed when that row or occurrence is done.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
using Node.DEAdapter;
using Node.DEAdapter.DB;

namespace Node.DEAdapter.NodeBase.XML
{
	/// <summary>
	/// A composer is built from the script text and the template, may have DB and KeyValues set,
	/// and is then run with Generate, which returns the filled copy as an XML string and never
	/// modifies the template document itself.
	/// </summary>
	public class XmlDataComposer
	{
		/// <summary>
		/// Adapter that runs the SQL queries. A DataSource section in the script replaces it during
		/// Generate, so setting it matters only for scripts without one. Assigning null throws
		/// instead of clearing it.
		/// </summary>
		public IDBAdapter DB
		{
			get
			{
				return db;
			}
			set
			{
				if(value != null)
					db = value;
				else
					throw(new XmlExceptionHandler("Invalid Database Object"));
			}
		}
		public Hashtable KeyValues
		{
			get
			{
				return hash;
			}
			set
			{
				if(value != null)
					hash = value;
				else
					hash = new Hashtable();
			}
		}

		/// <summary>
		/// Mapping script as XML text; Generate throws when it is null.
		/// </summary>
		protected string Mapper = null;

		private XmlDocument instance = null;
		/// <summary>
		/// Built on the output document's name table only when the script has a MetaData section;
		/// every relative lookup passes it so prefixed names in script paths resolve.
		/// </summary>
		private XmlNamespaceManager namespaceMgr = null;
		private IDBAdapter db = null;
		private Hashtable hash = null;
		/// <summary>
		/// Template values for the occurrence currently being mapped, keyed by InstanceKeys names;
		/// SQL tokens and AddDate read them after the key table.
		/// </summary>
		private Hashtable instanceKeys = null;

		/// <summary>
		/// Only stores its arguments; neither is parsed until Generate runs.
		/// </summary>
		public XmlDataComposer(string mapper, XmlDocument instance)
		{
			this.Mapper = mapper;
			this.instance = instance;
		}

		public string Generate()
		{
			string newInstance = null;
			if(Mapper != null)
			{
				// Instantiate XmlDocument Objects
				XmlDocument map = new XmlDocument();
				map.LoadXml(Mapper);
				XmlDocument newDoc = new XmlDocument();
				// Working on a reparsed copy keeps the caller's template untouched, so the same
				// composer can generate again from the same template.
				newDoc.LoadXml(instance.OuterXml);

				// Initialize the Mapping Data
				string result = Initialize(map, newDoc);
				// Initialize returns an empty string on success and a message when the DataSource
				// section is incomplete.
				if(!result.Equals(""))
				{
					throw(new XmlExceptionHandler(result));
				}

				//Get list of MappingChildren to the Mapping
				XmlNodeList subMap = map.SelectNodes("/MappingScript/Mapping");

				//Parse logic for each PayloadNameMapping nodes
				foreach (XmlNode subNode in subMap)
				{
					// Only top-level Mapping nodes start here; nested ones are reached through
					// ParseMapping and the conditional methods, each with the element chosen for
					// the current row as parent.
					ParseMapping(subNode, newDoc);
				}

				// Copy the New Instance to use to Mapping Output
				newInstance = newDoc.OuterXml;
			}
			else
			{
				throw(new XmlExceptionHandler("No Mapper Found"));
			}
			return newInstance;
		}

		/// <summary>
		/// Runs the three optional sections in the order MetaData, Variable, DataSource; only the
		/// DataSource step can report an error. The key table survives between calls, while the
		/// instance keys start empty each time.
		/// </summary>
		private string Initialize(XmlDocument mapper, XmlDocument result)
		{
			string result1 = "";
			if(hash == null)
				hash = new Hashtable();
			instanceKeys = new Hashtable();

			// MetaData Section
			XmlNode metaData = mapper.SelectSingleNode("/MappingScript/MetaData");
			if(metaData != null)
				InitializeMetaData(metaData, result);

			// Variables
			XmlNode variables = mapper.SelectSingleNode("/MappingScript/Variable");
			if(variables != null)
				InitializeVariables(variables);

			// Data Source
			XmlNode dataSource = mapper.SelectSingleNode("/MappingScript/DataSource");
			if(dataSource != null)
				result1 = InitializeDataSource(dataSource);

			return result1;
		}

		private void InitializeMetaData(XmlNode metaData, XmlDocument result)
		{
			// Namespaces
			namespaceMgr = new XmlNamespaceManager(result.NameTable);
			XmlNode namespaces = metaData.SelectSingleNode("Namespaces");
			if(namespaces != null)
			{
				XmlNodeList ns = namespaces.SelectNodes("NameValues");
				foreach(XmlNode n in ns)
				{
					XmlNode name = n.SelectSingleNode("Name");
					XmlNode value = n.SelectSingleNode("Value");

					if(name != null && value != null)
					{
						// Name is the prefix used in script paths and Value its namespace URI;
						// entries lacking either child are skipped.
						namespaceMgr.AddNamespace(name.InnerText, value.InnerText);
					}
				}
			}
		}

		private void InitializeVariables(XmlNode variables)
		{
			XmlNodeList keys = variables.SelectNodes("Key");
			foreach(XmlNode key in keys)
			{
				XmlAttribute name = key.Attributes["name"];
				// The first Key with a given name wins, and names already present, including ones
				// set through KeyValues, are not overwritten; keys without a name attribute are
				// ignored.
				if(name != null && !hash.ContainsKey(name.Value))
				{
					hash.Add(name.Value, key.InnerText);
				}
			}
		}

		/// <summary>
		/// Picks the adapter by providerName: the Oracle and SqlClient names get their own adapters
		/// and any other name gets the OLE DB one, each built with the Value text as connection
		/// string. A missing attribute or Value yields the message that Generate throws.
		/// </summary>
		private string InitializeDataSource(XmlNode dataSource)
		{
			string result = "";
			XmlAttribute provider = dataSource.Attributes["providerName"];
			if(provider != null)
			{
				XmlNode connectionString = dataSource.SelectSingleNode("Value");
				if(connectionString != null)
				{
					switch(provider.Value)
					{
						case "System.Data.OracleClient":
							db = new OracleDBAdapter(connectionString.InnerText);
							break;
						case "System.Data.SqlClient":
							db = new SQLDBAdapter(connectionString.InnerText);
							break;
						default:
							db = new OleDBAdapter(connectionString.InnerText);
							break;
					}
				}
				else
					result = "DataSource Connection String is Not Found";
			}
			else
				result = "DataSource Type is Not Specified";

			return result;
		}

		/// <summary>
		/// Repeats the template element named by the Mapping's Element/Name children once per SQL
		/// row, for each indexed occurrence under parent. Per occurrence it records InstanceKeys,
		/// runs the query, fills or clones the element for each row, then removes those instance
		/// keys again.
		/// </summary>
		private void ParseMapping(XmlNode mapping, XmlNode parent)
		{
			XmlNode element = mapping.SelectSingleNode("Element");

			if(element == null)
				return;

			bool exists = true;
			int count = 1;
			int index = 1;
			string indexString;
			XmlNodeList names;
			XmlNode[] existing;

			// Checks to see if the element is unique
			while(exists)
			{
				// Probes Name[1], Name[2] and so on until some name has no node at that index. For
				// one name Item with two Item children, index 1 and 2 succeed and index 3 fails
				// with count at 4; the decrement makes 3, so the mapping loop runs for index 1 and
				// 2. No occurrence leaves count at 1 and nothing runs.
				indexString = "[" + index + "]";
				names = element.SelectNodes("Name");
				existing = new XmlNode[names.Count];
				for(int i = 0; i < names.Count; i++)
				{
					// A name ending in a period is looked up without an index and ends the probe
					// after the first round, so such a mapping runs at most once.
					if(names.Item(i).InnerText.EndsWith("."))
					{
						existing[i] = parent.SelectSingleNode(names.Item(i).InnerText, namespaceMgr);
						exists = false;
						count++;
						break;
					}
					else
					{
						existing[i] = parent.SelectSingleNode(names.Item(i).InnerText + indexString, namespaceMgr);
						if(existing[i] == null)
						{
							exists = false;
							break;
						}
					}
				}
				count++;
				index++;
			}
			// Decrements count by 1 from the last iteration
			count--;

			// Begin mapping loop for mapping elements
			for(index = 1; index < count; index++)
			{
				exists = true;
				indexString = "[" + index + "]";
				names = element.SelectNodes("Name");
				existing = new XmlNode[names.Count];
				for(int i = 0; i < names.Count; i++)
				{
					if(names.Item(i).InnerText.EndsWith("."))
						existing[i] = parent.SelectSingleNode(names.Item(i).InnerText, namespaceMgr);
					else
						existing[i] = parent.SelectSingleNode(names.Item(i).InnerText + indexString, namespaceMgr); 
					if(existing[i] == null)
					{
						exists = false;
						break;
					}
				}

				// endElements holds deep copies of the first row's elements taken before any
				// filling, which later rows clone; endFirst is the node after which the next row's
				// copies are placed.
				XmlNode[] endElements = null;
				XmlNode endFirst = null;

				// The occurrence was resolved again for this index; if any name is missing the
				// whole method returns instead of trying the next index.
				if(!exists) return;

				string[] instKeys = null;

				// copy the instance keys to map to any sql needed
				XmlNode instanceKeysNode = mapping.SelectSingleNode("InstanceKeys");
				if(instanceKeysNode != null)
				{
					XmlNodeList instanceKeysList = instanceKeysNode.SelectNodes("Key");
					if(instanceKeysList.Count > 0)
					{
						instKeys = new String[instanceKeysList.Count];

						for(int i = 0; i < instanceKeysList.Count; i++)
						{
							XmlNode keyNode = instanceKeysList.Item(i);
							XmlAttribute nameAttr = keyNode.Attributes["name"];
							if(nameAttr != null)
							{
								// Each key's text is read at the key's relative path from the
								// element chosen by its index attribute, or the first element when
								// the attribute is absent or out of range.
								XmlNode intoNode = existing[0];
								XmlAttribute intoIndexAttr = keyNode.Attributes["index"];
								if(intoIndexAttr != null)
								{
									int intoIndex = int.Parse(intoIndexAttr.Value);
									if(intoIndex < existing.Length)
										intoNode = existing[intoIndex];
								}

								instKeys[i] = nameAttr.Value;
								// Hashtable.Add throws on a name already present, so instance key
								// names must differ between nested mappings active at the same
								// time.
								instanceKeys.Add(nameAttr.Value, intoNode.SelectSingleNode(keyNode.InnerText, namespaceMgr).InnerText);
							}
						}
					}
				}

				// Find SQL statement and execute
				XmlNode sql = mapping.SelectSingleNode("SQL");
				// ExecuteSQL returns null when the mapping has no SQL child.
				DataTable dt = ExecuteSQL(sql);
				if(dt.Rows.Count <= 0)
				{
					XmlAttribute mandatoryAttr = mapping.Attributes["mandatory"];
					XmlAttribute removeAttr = mapping.Attributes["remove"];

					// With no rows, the comma-separated remove paths are deleted only when
					// mandatory is exactly false and remove is present; otherwise the template
					// element stays as it was, unfilled.
					if(mandatoryAttr != null && mandatoryAttr.Value.Equals("false") && removeAttr != null)
					{
						String[] removeNodes = removeAttr.Value.Split(',');
						foreach(String removeNode in removeNodes)
						{
							// Paths resolve relative to the mapping's parent through ParseXPath,
							// so they may climb with ../; a path that finds nothing is skipped.
							XmlNode remove = ParseXPath(removeNode, parent);
							if(remove is XmlAttribute)
								((XmlAttribute)remove).OwnerElement.RemoveAttributeNode((XmlAttribute)remove);
							else if(remove != null) (remove.ParentNode).RemoveChild(remove);
						}
					}

				}

				for(int i = 0; i < dt.Rows.Count; i++)
				{

					// Columns named in keys are copied into the key table for this row only, so
					// nested SQL and DBKey lookups see them; Add throws if a name is already
					// there, for example from a Variable.
					XmlAttribute keysAttr = sql.Attributes["keys"];
					string[] keys = null;

					if(keysAttr != null)
					{
						keys = keysAttr.Value.Split(',');

						if(keys != null)
						{
							foreach (string key in keys)
							{
								hash.Add(key, dt.Rows[i][key]);
							}
						}
					}

					XmlNode[] endElementsCurrent = null;

					// need to copy if we just got some results and need to make more
					if(i == 0)
					{
						// set up the so that the first time we use exising nodes in the template
						endElementsCurrent = new XmlNode[existing.Length];
						endElements = new XmlNode[existing.Length];

						for(int j = 0; j < existing.Length; j++)
						{
							endElementsCurrent[j] = existing[j];
							// The clone is taken before any Map writes into the element, so later
							// rows start from the template's original content rather than from the
							// first row's values.
							endElements[j] = endElementsCurrent[j].CloneNode(true);
						}
					}
					// not the first instance in a map so make new copiesx of the original map element
					else
					{
						endElementsCurrent = new XmlNode[endElements.Length];
						for(int j = 0; j < endElements.Length; j++)
						{
							endElementsCurrent[j] = endElements[j].CloneNode(true);
							// Appending gives the copy a parent while its children are processed,
							// so ../ paths in Drop and remove work; the loop further down then
							// moves it next to the previous row.
							existing[j].ParentNode.AppendChild(endElementsCurrent[j]);
						}
					}

					// Maps and Mappings Section
					XmlNodeList children = mapping.ChildNodes;
					// Children other than Map, Mapping and Conditional, such as Element, SQL and
					// InstanceKeys, fall through the switch. An index attribute picks which mapped
					// element receives the child, falling back to the first when out of range;
					// int.Parse throws on non-numeric text.
					foreach (XmlNode child in children)
					{
						switch(child.Name)
						{
							case "Map":
							{
								XmlNode end = endElementsCurrent[0];
								XmlAttribute indexAttr = child.Attributes["index"];
								if(indexAttr != null)
								{
									int ind = int.Parse(indexAttr.Value);
									if(ind < endElementsCurrent.Length) end = endElementsCurrent[ind];
								}

								// i+1 is the 1-based row number that Count values write.
								ParseMap(child, end, dt.Rows[i], i+1);
							}
								break;
							case "Mapping":
							{
								XmlNode end = endElementsCurrent[0];
								XmlAttribute indexAttr = child.Attributes["index"];
								if(indexAttr != null)
								{
									int ind = int.Parse(indexAttr.Value);
									if(ind < endElementsCurrent.Length) end = endElementsCurrent[ind];
								}

								ParseMapping(child, end);
							}
								break;
							case "Conditional":
							{
								XmlNode end = endElementsCurrent[0];
								XmlAttribute indexAttr = child.Attributes["index"];
								if(indexAttr != null)
								{
									int ind = int.Parse(indexAttr.Value);
									if(ind < endElementsCurrent.Length) end = endElementsCurrent[ind];
								}
				
								ParseConditional(child, end, dt.Rows[i], i+1);
							}
								break;
						}
					}

					// reset the markers for inserting after the last element
					if(i != 0)
					{
						for(int j = 0; j < endElementsCurrent.Length; j++)
						{
							// InsertAfter moves each copy to just after endFirst: for the second
							// row that is the last template element, and each later copy follows
							// the one placed before it, keeping rows in query order.
							existing[j].ParentNode.InsertAfter(endElementsCurrent[j], endFirst);
							endFirst = endElementsCurrent[j];
						}
					}

					// remove keys for next iteration of mapping
					if(keys != null)
					{
						// Removing the row keys returns the key table to its state before the row,
						// so the next row can Add the same names.
						foreach(string key in keys)
							hash.Remove(key);
					}

					// we set the end of the current element to know where to put the next mapping
					endFirst = endElementsCurrent[endElementsCurrent.Length - 1];

				}

				// iterate and remove any instance keys that we copied for the mapping loop
				if(instKeys != null && instKeys.Length > 0)
				{
					foreach(string instKey in instKeys)
						instanceKeys.Remove(instKey);
				}
			}
		}

		/// <summary>
		/// Builds an unattached element in parent's document from an Element node: a prefix in Name
		/// is resolved through the namespace manager, and each Attribute child adds an attribute
		/// from its Name and Value texts.
		/// </summary>
		private XmlElement CreateElement(XmlNode element, XmlNode parent)
		{
			XmlNode name = element.SelectSingleNode("Name");
			XmlElement newElement = null;
			XmlDocument doc = null;
			if(parent is XmlDocument)
				doc = (XmlDocument)parent;
			else
				doc = parent.OwnerDocument;
			
			int nsIndex = name.InnerText.IndexOf(":");
			if(nsIndex >= 0)
				newElement = doc.CreateElement(name.InnerText, namespaceMgr.LookupNamespace(name.InnerText.Substring(0,nsIndex)));
			else
				newElement = doc.CreateElement(name.InnerText);

			XmlNodeList attributes = element.SelectNodes("Attribute");
			foreach(XmlNode attr in attributes)
			{
				XmlNode attrName = attr.SelectSingleNode("Name");
				XmlNode attrValue = attr.SelectSingleNode("Value");
				XmlAttribute copyAttr = null;
				if(parent is XmlDocument)
					copyAttr = ((XmlDocument)parent).CreateAttribute(attrName.InnerText);
				else
					copyAttr = parent.OwnerDocument.CreateAttribute(attrName.InnerText);

				copyAttr.Value = attrValue.InnerText;

				newElement.Attributes.Append(copyAttr);
			}
			return newElement;
		}

		/// <summary>
		/// ParseSQL rewrites the command and fills the parameters list that goes with it to the
		/// adapter, which loads the rows into the new table.
		/// </summary>
		private DataTable ExecuteSQL(XmlNode sql)
		{
			DataTable result = null;
			if(sql != null)
			{
				// Create the command, with its values as parameters
				ArrayList parameters = new ArrayList();
				string command = ParseSQL(sql.InnerText, parameters);
				result = new DataTable();
				db.GetDataTable(command,parameters, result);
			}

			return result;
		}

		private string ParseSQL(string configCommand, ArrayList parameters)
		{
			string newCommand = configCommand;
			int position = 0;
			int position2 = -1;

			do
			{
				position = newCommand.IndexOf("@", position2 + 1);
				// No further @, or an @ without a closing one, ends the scan.
				if(position >= position2 + 1)
				{
					position2 = newCommand.IndexOf("@", position+1);
					if(position2 >= position + 1)
					{
						string key = newCommand.Substring(position+1,position2 - position - 1);

						string value = null;

						if(hash.Contains(key)) value = hash[key] + "";
						else if(instanceKeys.Contains(key)) value = instanceKeys[key] + "";

						// Unknown names stay in the text: in @a@b@ with a unknown, position2 steps
						// back from 2 to 1, so the next search starts at 2 and reads the key b.
						if(value != null)
							newCommand = Parameter.Replace(newCommand, position, ref position2, value, db.GetDbType(), parameters);
						else
							position2--;	// the closing @ may open the next key
					}
					else
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
			while(position >=0 && position < newCommand.Length);
			
			return(newCommand);
		}

		/// <summary>
		/// Builds one string from the Map's Value children and writes it at Element's path below
		/// parent. Constant and column values append to the text so far, while AddDate, DBKey and
		/// Count replace it; an absent DBKey leaves it unchanged. A Constant ID- followed by a
		/// column holding 7 gives ID-7.
		/// </summary>
		private void ParseMap(XmlNode map, XmlNode parent, DataRow dr, int count)
		{
			XmlNode element = map.SelectSingleNode("Element");
			XmlAttribute elemAttr = element.Attributes["type"];
			String type = null;
			String format = null;
			if(elemAttr != null)
			{
				type = elemAttr.Value;
				// format is read only together with type and is used only by the Date type.
				XmlAttribute attr = element.Attributes["format"];
				if(attr != null)
					format = attr.Value;
			}

			// Enumerations for Data Types
			XmlNodeList values = map.SelectNodes("Value");
			string data = "";
			foreach (XmlNode value in values)
			{
				XmlAttribute appendSpacesAttr = value.Attributes["appendSpaces"];
				if(appendSpacesAttr != null)
				{
					// appendSpaces puts that many spaces before this Value's own text.
					int numSpaces = int.Parse(appendSpacesAttr.Value);
					for(int i=0; i<numSpaces; i++)
						data += " ";
				}
								
				XmlAttribute typeAttr = value.Attributes["type"];
				if(typeAttr != null)
				{
					switch(typeAttr.Value)
					{
						case "Constant":
							data += value.InnerText;
							break;
						case "AddDate":
							data = AddDate(value.SelectSingleNode("AddDate"), parent, dr) + "";
							break;
						case "DBKey":
							if(hash.ContainsKey(value.InnerText))
								data = hash[value.InnerText] + "";
							break;
						case "Count":
							data = count + "";
							break;
						default:
							data += dr[value.InnerText];
							break;
					}
				}
				else
					data += dr[value.InnerText];
			}

			// recursively parse xpath until and retrieve final node
			RecursiveParseMap(parent, element.InnerText, data, type, format);
			
		}

		/// <summary>
		/// Takes a start value from Source by its type: Constant text, template text relative to
		/// parent, the key table, the instance keys, or by default a row column, and parses it with
		/// DateTime.Parse under the current culture. Add children apply in document order, which
		/// matters since AddMonths clamps to the month's last day.
		/// </summary>
		private DateTime AddDate(XmlNode addDate, XmlNode parent, DataRow dr)
		{
			XmlNode startDate = addDate.SelectSingleNode("Source");
			XmlAttribute attr = startDate.Attributes["type"];
			string startDateData = "";

			if(attr != null)
			{
				switch(attr.Value)
				{
					case "Constant":
						startDateData = startDate.InnerText;
						break;
					case "Template":
						startDateData = parent.SelectSingleNode(startDate.InnerText, namespaceMgr).InnerText;
						break;
					case "DBKey":
						startDateData = hash[startDate.InnerText] + "";
						break;
					case "InstanceKey":
						startDateData = instanceKeys[startDate.InnerText] + "";
						break;
					default:
						startDateData = dr[startDate.InnerText] + "";
						break;
				}
			}
			else
				startDateData = dr[startDate.InnerText] + "";

			DateTime result = DateTime.Parse(startDateData);

			// Seconds through Days accept fractional text, Months and Years need whole numbers,
			// and any other type is ignored.
			XmlNodeList addList = addDate.SelectNodes("Add");
			foreach(XmlNode add in addList)
			{
				XmlAttribute typeAttr = add.Attributes["type"];
				if(typeAttr != null)
				{
					switch(typeAttr.Value)
					{
						case "Seconds":
							result = result.AddSeconds(double.Parse(add.InnerText));
							break;
						case "Minutes":
							result = result.AddMinutes(double.Parse(add.InnerText));
							break;
						case "Hours":
							result = result.AddHours(double.Parse(add.InnerText));
							break;
						case "Days":
							result = result.AddDays(double.Parse(add.InnerText));
							break;
						case "Months":
							result = result.AddMonths(int.Parse(add.InnerText));
							break;
						case "Years":
							result = result.AddYears(int.Parse(add.InnerText));
							break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Walks the path one slash-separated step at a time from parent and writes data as the
		/// final node's text, throwing with the failing step when a step finds nothing. For a/b/c
		/// it selects a, then b under it, then sets c's text.
		/// </summary>
		private void RecursiveParseMap(XmlNode parent, string xpath, string data, string type, string format)
		{		
			int period = xpath.IndexOf("/");
			if(period < 0)
			{
				XmlNode newElem = parent.SelectSingleNode(xpath, namespaceMgr);
				if(newElem != null)
				{
					if(type != null)
					{
						switch(type)
						{
							case "Date":
								// An empty value is written as is; anything else is parsed and
								// rewritten with format, where a null format gives the default
								// DateTime string.
								if(data.Equals(""))
								{
									newElem.InnerText = data;
									break;
								}
								DateTime date = DateTime.Parse(data);
								newElem.InnerText = date.ToString(format);
								break;
							default:
								newElem.InnerText = data;
								break;
						}
					}
					else
						newElem.InnerText = data;
				}
				else						
				{
					throw(new XmlExceptionHandler("Invalid xpath: " + xpath));
				}
			}
			else
			{
				string recursiveXPath = xpath.Substring(0,period);
				XmlNode temp = parent.SelectSingleNode(recursiveXPath, namespaceMgr);
				if(temp != null)
					RecursiveParseMap(temp, xpath.Substring(period + 1), data, type, format);
				else						
					throw(new XmlExceptionHandler("Invalid xpath: " + recursiveXPath));
			}		
		}

		/// <summary>
		/// Runs the first branch whose Column tests pass, trying if, each elseif in order, then
		/// else. A branch of type and needs every Column to pass, any other type needs one, and a
		/// branch with no Columns never passes. SelectConditional runs a chosen if or elseif and
		/// drops the others' paths; when else runs, the Drop paths of if and every elseif are
		/// removed here.
		/// </summary>
		private void ParseConditional(XmlNode conditional, XmlNode parent, DataRow dr, int count)
		{
			bool meetsConditionals = false;

			// <if> Section
			XmlNode ifNode = conditional.SelectSingleNode("if");
			string ifType;
			if(ifNode != null)
			{
				// Default type is if
				ifType = "if";
				XmlAttribute typeAttr = ifNode.Attributes["type"];
				if(typeAttr != null)
					ifType = typeAttr.Value;

				XmlNodeList columns = ifNode.SelectNodes("Column");
				for(int i=0; i<columns.Count; i++)
				{
					object[] conditionals = GetConditionalValues(columns.Item(i), parent, dr);
					bool not = false;
					XmlAttribute notAttr = columns.Item(i).Attributes["type"];
					// The same type attribute also picks the value source in GetConditionalValues,
					// so a negated Column always reads a row column.
					not = (notAttr != null && notAttr.Value.Equals("!")) ? true : false;
					if((!not && MeetsConditional(conditionals[0], conditionals[1] + "")) ||
						(not && !MeetsConditional(conditionals[0], conditionals[1] + "")))
					{
						if(!ifType.Equals("and"))
						{
							SelectConditional(ifNode, conditional.SelectNodes("elseif"), null, conditional.SelectSingleNode("else"), null, parent, dr, count);
							meetsConditionals = true;
							break;
						}
					}
					else
					{
						if (ifType.Equals("and"))
						{
							meetsConditionals = false;
							break;
						}
					}

					// Reached only after the current Column passed, since a failing one breaks
					// above, so being at the last Column means all of them passed.
					if(ifType.Equals("and") && i == columns.Count - 1)
					{
						SelectConditional(ifNode, conditional.SelectNodes("elseif"), null, conditional.SelectSingleNode("else"), null, parent, dr, count);
						meetsConditionals = true;
						break;
					}
				}
			}

			// <elseif> Section
			if(!meetsConditionals)
			{
				XmlNodeList elseIfs = conditional.SelectNodes("elseif");
				foreach (XmlNode elseIf in elseIfs)
				{
					if(meetsConditionals)
						break;

					string elseIfType = "elseif";
					XmlAttribute typeAttr = elseIf.Attributes["type"];
					if(typeAttr != null)
						elseIfType = typeAttr.Value;

					XmlNodeList columns = elseIf.SelectNodes("Column");
					for(int i=0; i<columns.Count; i++)
					{
						object[] conditionals = GetConditionalValues(columns.Item(i), parent, dr);
						bool not = false;
						XmlAttribute notAttr = columns.Item(i).Attributes["type"];
						not = (notAttr != null && notAttr.Value.Equals("!")) ? true : false;
						if((!not && MeetsConditional(conditionals[0], conditionals[1] + "")) ||
							(not && !MeetsConditional(conditionals[0], conditionals[1] + "")))
						{
							if(!elseIfType.Equals("and"))
							{
								// An elseif must carry an id attribute, which SelectConditional
								// uses to spare the chosen branch's own Drop paths.
								SelectConditional(elseIf, conditional.SelectNodes("elseif"), elseIf.Attributes["id"].Value, conditional.SelectSingleNode("if"), conditional.SelectSingleNode("else"), parent, dr, count);
								meetsConditionals = true;
								break;
							}
						}
						else
						{
							if (elseIfType.Equals("and"))
							{
								meetsConditionals = false;
								break;
							}
						}

						if(elseIfType.Equals("and") && i == columns.Count - 1)
						{
							SelectConditional(elseIf, conditional.SelectNodes("elseif"), elseIf.Attributes["id"].Value, conditional.SelectSingleNode("if"), conditional.SelectSingleNode("else"), parent, dr, count);
							meetsConditionals = true;
							break;
						}
					}

				}
			}

			// <else> Section
			if(!meetsConditionals)
			{
				XmlNode elseNode = conditional.SelectSingleNode("else");

				if(elseNode != null)
				{
					// Drop children of else are not run here; they are removed only when if or an
					// elseif is chosen.
					XmlNodeList children = elseNode.ChildNodes;
					foreach (XmlNode child in children)
					{
						switch(child.Name)
						{
							case "Map":
							{
								ParseMap(child, parent, dr, count);
							}
								break;
							case "Mapping":
							{
								ParseMapping(child, parent);
							}
								break;
							case "Conditional":
							{
								ParseConditional(child, parent, dr, count);
							}
								break;
						}
					}
				}

				// <Drop> Section
				if(ifNode != null)
				{
					XmlNodeList drops = ifNode.SelectNodes("Drop");
					foreach(XmlNode drop in drops)
					{
						XmlNode dropElem = ParseXPath(drop.InnerText, parent);
						if(dropElem != null)
						{
							if(dropElem is XmlAttribute)
								((XmlAttribute)dropElem).OwnerElement.RemoveAttributeNode((XmlAttribute)dropElem);
							else
								dropElem.ParentNode.RemoveChild(dropElem);
						}
					}
				}

				XmlNodeList elseIfs = conditional.SelectNodes("elseif");
				foreach (XmlNode elseIf in elseIfs)
				{
					XmlNodeList drops = elseIf.SelectNodes("Drop");
					foreach(XmlNode drop in drops)
					{
						XmlNode dropElem = ParseXPath(drop.InnerText, parent);
						if(dropElem != null)
						{
							if(dropElem is XmlAttribute)
								((XmlAttribute)dropElem).OwnerElement.RemoveAttributeNode((XmlAttribute)dropElem);
							else
								dropElem.ParentNode.RemoveChild(dropElem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the tested value first and the expected text second. Instance reads template
		/// text relative to parent, Instance-DB compares a row column against template text at the
		/// value attribute's path, DBKey reads the key table, and anything else reads a row column.
		/// Without a value attribute the expected entry stays null, making the test one of
		/// presence.
		/// </summary>
		private object[] GetConditionalValues(XmlNode column, XmlNode parent, DataRow dr)
		{
			object[] results = new object[2];

			XmlAttribute columnType = column.Attributes["type"];
			XmlAttribute colValue = column.Attributes["value"];

			if(columnType != null)
			{				
				switch(columnType.Value)
				{
					case "Instance":
						results[0] = parent.SelectSingleNode(column.InnerText, namespaceMgr).InnerText;
						if(colValue != null)
							results[1] = colValue.Value;
						break;
					case "Instance-DB":
						results[0] = dr[column.InnerText];
						results[1] = parent.SelectSingleNode(colValue.Value, namespaceMgr).InnerText;
						break;
					case "DBKey":
						results[0] = hash[column.InnerText];
						if(colValue != null)
							results[1] = colValue.Value;
						break;
					default:
						results[0] = dr[column.InnerText];
						if(colValue != null)
							results[1] = colValue.Value;
						break;
				}				
			}
			else
			{
				results[0] = dr[column.InnerText];
				if(colValue != null)
					results[1] = colValue.Value;
			}

			return results;
		}

		/// <summary>
		/// Runs the chosen branch's Map, Mapping and Conditional children against the same parent
		/// and row, then removes Drop paths of branches not taken: each listed elseif whose id
		/// differs from idNotDrop, or all of them when it is null, then toDrop1 and toDrop2 when
		/// given. Attributes are removed from their owner element, other nodes from their parent.
		/// </summary>
		private void SelectConditional(XmlNode ifNode, XmlNodeList toDrops, string idNotDrop, XmlNode toDrop1, XmlNode toDrop2, XmlNode parent, DataRow dr, int count)
		{
			// Parse then delete unecessary drop ifs
			XmlNodeList children = ifNode.ChildNodes;
			foreach (XmlNode child in children)
			{
				switch(child.Name)
				{
					case "Map":
					{
						ParseMap(child, parent, dr, count);
					}
						break;
					case "Mapping":
					{
						ParseMapping(child, parent);
					}
						break;
					case "Conditional":
					{
						ParseConditional(child, parent, dr, count);
					}
						break;
				}
			}

			foreach(XmlNode toDrop in toDrops)
			{
				XmlAttribute toDropId = toDrop.Attributes["id"];
				if(idNotDrop == null || (!toDropId.Value.Equals(idNotDrop)))
				{
					XmlNodeList drops = toDrop.SelectNodes("Drop");
					foreach(XmlNode drop in drops)
					{
						XmlNode dropElem = ParseXPath(drop.InnerText, parent);
						if(dropElem != null)
						{
							if(dropElem is XmlAttribute)
								((XmlAttribute)dropElem).OwnerElement.RemoveAttributeNode((XmlAttribute)dropElem);
							else
								dropElem.ParentNode.RemoveChild(dropElem);
						}
					}
				}
			}

			// deal with toDrop1 and 2
			if(toDrop1 != null)
			{
				XmlNodeList drops = toDrop1.SelectNodes("Drop");
				foreach(XmlNode drop in drops)
				{
					XmlNode dropElem = ParseXPath(drop.InnerText, parent);
					if(dropElem != null)
					{
						if(dropElem is XmlAttribute)
							((XmlAttribute)dropElem).OwnerElement.RemoveAttributeNode((XmlAttribute)dropElem);
						else
							dropElem.ParentNode.RemoveChild(dropElem);
			}
				}
			}
			if(toDrop2 != null)
			{
				XmlNodeList drops = toDrop2.SelectNodes("Drop");
				foreach(XmlNode drop in drops)
				{
					XmlNode dropElem = ParseXPath(drop.InnerText, parent);
					if(dropElem != null)
					{
						if(dropElem is XmlAttribute)
							((XmlAttribute)dropElem).OwnerElement.RemoveAttributeNode((XmlAttribute)dropElem);
						else
							dropElem.ParentNode.RemoveChild(dropElem);
					}
				}
			}
		}

		/// <summary>
		/// A null or DBNull value never passes. With expected text, the value's ToString must match
		/// it exactly and case-sensitively, so an integer 5 passes against 5 but not against 05.
		/// Null or empty expected text passes any present value, even an empty string.
		/// </summary>
		private bool MeetsConditional(object obj, string val)
		{
			// Handle DBNULLs

			if(obj == null || obj.Equals(System.DBNull.Value))
				return false;

			bool returnval = false;

			// checks based on a value of the data, compared as text
			if(val != null && !val.Equals(""))
			{
				if(obj.ToString().Equals(val))
					returnval = true;
			}
			// check if a data is empty
			else
				returnval = true;

			return returnval;
		}

		private XmlNode ParseXPath(string xpath, XmlNode parent)
		{
			if(xpath != null && parent != null)
			{
				if(xpath.StartsWith("."))
				{
					if(xpath.StartsWith(".."))
					{
						string nextXpath = null;
						// A bare .. leaves no rest, so the parent itself is returned through the
						// null-path case.
						if(xpath.Length > 3)
							nextXpath = xpath.Substring(3);
				
						return ParseXPath(nextXpath, parent.ParentNode);
					}
					else
					{
						string nextXpath = null;
						if(xpath.Length > 2)
							nextXpath = xpath.Substring(2);
				
						return ParseXPath(nextXpath, parent);
					}
				}
				else
				{
					int pos = xpath.IndexOf("/");
					string firstXpath = xpath;
					string nextXpath = null;
					if(pos > 0)
					{
						firstXpath = xpath.Substring(0,pos);
						if(xpath.Length > (pos + 1))
							nextXpath = xpath.Substring(pos+1);
					}
				
					XmlNode result = parent.SelectSingleNode(firstXpath, namespaceMgr);
					return ParseXPath(nextXpath, result);
				}
			}
			else
				return parent;
		}
	}
}
