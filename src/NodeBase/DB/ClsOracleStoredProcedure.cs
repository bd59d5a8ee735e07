/*
 * Turns one stored-procedure node from an XML configuration into OracleParameter objects and
 * converts textual argument values to the .NET types that node declares. The constructor runs
 * EftInit, which reads every parm element into two lists filled side by side: the parameters and
 * their valueDataType names, so index i in one matches index i in the other. The value-list
 * methods pair caller strings with those type names by position. The remaining getters read
 * further attributes of the procedure node on each call, and the temporary file name can be
 * replaced after loading.
 */
namespace Node.DEAdapter.NodeBase.DB 
{
    using System;
    using Node.DEAdapter.NodeBase.Manageable;
    using System.Xml;
    using System.Data;
    using System.Collections;
    using System.Data.OracleClient; 

    /// <summary>
    /// 这是一个根据Node.xml中配置的存储过程的信息创建一个OracleParameter的类。
    /// </summary>
    public class ClsOracleStoredProcedure : ClsManageable, IStoredProcedure
    {
        private XmlNode eftSpNode;
        private ArrayList eftParmList;
        /// <summary>
        /// Holds each parm's valueDataType text, a type name that Type.GetType must resolve, such
        /// as System.Int32.
        /// </summary>
        private ArrayList eftDataTypeStringList;
        private string eftTmpFileName;

        public ClsOracleStoredProcedure(XmlNode spNode)
        {
            eftSpNode = spNode;
            eftParmList = new ArrayList();
            eftDataTypeStringList = new ArrayList();
            EftInit();
        }

        public ArrayList EftGetParametersList()
        {
            return eftParmList;
        }

        public ArrayList EftGetParametersValueList(string paramaters)
        {
            ArrayList arrParms = new ArrayList();
            // Values are split on every comma with no quoting, and position i is converted with
            // the type name at index i; more values than parms throws from the ArrayList index.
            string[] arrStr = paramaters.Split(',');
            for (int i = 0; i < arrStr.Length; i++)
            {
                // Type.GetType returns null for a name it cannot resolve, and Convert.ChangeType
                // then throws; "42" with "System.Int32" becomes the int 42.
                arrParms.Add(Convert.ChangeType(arrStr[i], Type.GetType(eftDataTypeStringList[i].ToString())));
            }
            return arrParms;
        }

        public ArrayList EftGetParametersValueList(String[] paramaters)
        {
            ArrayList arrParms = new ArrayList();
            // Output and ReturnValue parameters get no value, but the array is still read at the
            // parm's own index, so the caller's array needs a slot, even a placeholder, for every
            // parm up to the last input one.
            for (int i = 0; i < eftDataTypeStringList.Count; i++)
            {
                if (((OracleParameter) eftParmList[i]).Direction == ParameterDirection.Output)
                {
                    continue;
                }
                if (((OracleParameter) eftParmList[i]).Direction == ParameterDirection.ReturnValue)
                {
                    continue;
                }
                arrParms.Add(
                    Convert.ChangeType(paramaters[i], Type.GetType(eftDataTypeStringList[i].ToString())));
            }
            return arrParms;
        }

        private void EftInit()
        {
            String strDirection = "";
            // ".//parm" matches parm elements at any depth below the node in document order, which
            // fixes the parameter order.
            XmlNodeList parmNodeList = eftSpNode.SelectNodes(".//parm");
            try
            {
                foreach (XmlNode node in parmNodeList)
                {
                    XmlAttributeCollection attrCollection = node.Attributes;
                    OracleParameter oracleParm = new OracleParameter();
                    // GetNamedItem returns null for a missing attribute, so reading Value throws;
                    // the catch logs it, keeps the parms read before that point and leaves
                    // eftTmpFileName unset.
                    oracleParm.ParameterName = (attrCollection.GetNamedItem("name").Value ?? "").Trim();
                    oracleParm.OracleType = EftGetType(attrCollection.GetNamedItem("dataType").Value);
                    strDirection = (attrCollection.GetNamedItem("direction").Value ?? "").Trim();
                    // A direction outside these four leaves the OracleParameter default, Input.
                    if (strDirection.ToUpper() == "INPUT")
                        oracleParm.Direction = ParameterDirection.Input;
                    else if (strDirection.ToUpper() == "INPUTOUTPUT")
                        oracleParm.Direction = ParameterDirection.InputOutput;
                    else if (strDirection.ToUpper() == "OUTPUT")
                        oracleParm.Direction = ParameterDirection.Output;
                    else if (strDirection.ToUpper() == "RETURNVALUE")
                        oracleParm.Direction = ParameterDirection.ReturnValue;

                    // An empty size leaves Size at its default; a non-numeric size throws from
                    // int.Parse into the catch.
                    if ((attrCollection.GetNamedItem("size").Value ?? "").Trim() != "")
                        oracleParm.Size = int.Parse(
                            (attrCollection.GetNamedItem("size").Value ?? "").Trim());
                    // The type name and the parameter are added in the same iteration, which keeps
                    // the two lists aligned.
                    eftDataTypeStringList.Add((attrCollection.GetNamedItem("valueDataType").Value ?? "").Trim());
                    eftParmList.Add(oracleParm);
                }     
                eftTmpFileName = eftSpNode.Attributes.GetNamedItem("tmpFileName").Value.Trim();
            }
            catch (Exception e)
            {
                EftLogException(e.ToString());
            }
        }

        /// <summary>
        /// Maps a dataType attribute to OracleType by exact, case-sensitive name; an unknown, null
        /// or differently cased name, such as "varchar", falls back to Char.
        /// </summary>
        public OracleType EftGetType(String typeStr)
        {

            OracleType type = OracleType.Char;
            switch (typeStr)
            {
                case "BFile":
                    type = OracleType.BFile;
                    break;
                case "Blob":
                    type = OracleType.Blob;
                    break;
                case "Byte":
                    type = OracleType.Byte;
                    break;
                case "Char":
                    type = OracleType.Char;
                    break;
                case "Clob":
                    type = OracleType.Clob;
                    break;
                case "Cursor":
                    type = OracleType.Cursor;
                    break;
                case "DateTime":
                    type = OracleType.DateTime;
                    break;
                case "Double":
                    type = OracleType.Double;
                    break;
                case "Float":
                    type = OracleType.Float;
                    break;
                case "Int16":
                    type = OracleType.Int16;
                    break;
                case "Int32":
                    type = OracleType.Int32;
                    break;
                case "IntervalDayToSecond":
                    type = OracleType.IntervalDayToSecond;
                    break;
                case "IntervalYearToMonth":
                    type = OracleType.IntervalYearToMonth;
                    break;
                case "LongRaw":
                    type = OracleType.LongRaw;
                    break;
                case "LongVarChar":
                    type = OracleType.LongVarChar;
                    break;
                case "NChar":
                    type = OracleType.NChar;
                    break;
                case "NClob":
                    type = OracleType.NClob;
                    break;
                case "Number":
                    type = OracleType.Number;
                    break;
                case "NVarChar":
                    type = OracleType.NVarChar;
                    break;
                case "Raw":
                    type = OracleType.Raw;
                    break;
                case "RowId":
                    type = OracleType.RowId;
                    break;
                case "SByte":
                    type = OracleType.SByte;
                    break;
                case "Timestamp":
                    type = OracleType.Timestamp;
                    break;
                case "TimestampLocal":
                    type = OracleType.TimestampLocal;
                    break;
                case "TimestampWithTZ":
                    type = OracleType.TimestampWithTZ;
                    break;
                case "UInt16":
                    type = OracleType.UInt16;
                    break;
                case "UInt32":
                    type = OracleType.UInt32;
                    break;
                case "VarChar":
                    type = OracleType.VarChar;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Replaces the name read from the tmpFileName attribute; EftGetTmpFileName returns
        /// whichever was set last.
        /// </summary>
        public void EftSetTmpFileName(String name)
        {
            eftTmpFileName = name;
        }

        /// <summary>
        /// Unlike the cached lists, this and the getters below read the node's attributes on every
        /// call and throw if the attribute is missing.
        /// </summary>
        public string EftGetName()
        {
            return eftSpNode.Attributes.GetNamedItem("name").Value.Trim();
        }

        public string EftGetTmpFileName()
        {
            return eftTmpFileName;
        }

        public String EftGetChannel()
        {
            return eftSpNode.Attributes.GetNamedItem("channel").Value.Trim();
        }

        public String EftGetStyleSheet()
        {
            return eftSpNode.Attributes.GetNamedItem("styleSheet").Value.Trim();
        }

        public String EftGetFinalSchema()
        {
            return eftSpNode.Attributes.GetNamedItem("finalSchema").Value.Trim();
        }

    }
}
