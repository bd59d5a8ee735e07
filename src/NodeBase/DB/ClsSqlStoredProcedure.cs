/*
 * Builds the parameter descriptions for one stored procedure from an XML node whose parm children
 * each give a name, dataType, direction, optional size and valueDataType. The constructor parses
 * these once through EftInit into two parallel lists, eftParmList and eftDataTypeStringList, kept
 * in the same order, so index i in one matches index i in the other. The value-list methods rely
 * on that order to turn caller strings into typed values. The getters read further attributes of
 * the node on every call.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using Node.DEAdapter.NodeBase.Manageable;
using Node.DEAdapter.NodeBase.Data.Log;

namespace Node.DEAdapter.NodeBase.DB
{
	/// <summary>
	/// ClsSqlStoredProcedure 用于NodeFrameWork 类引擎数据库存取调用存储过程数据结构。
	/// </summary>
	public class ClsSqlStoredProcedure:ClsManageable,IStoredProcedure
	{
		private XmlNode					eftSpNode;
		/// <summary>
		/// SqlParameter objects in the document order of the parm nodes, parallel to
		/// eftDataTypeStringList.
		/// </summary>
		private ArrayList				eftParmList;
		/// <summary>
		/// Type names from each valueDataType attribute, later passed to Type.GetType, so they must
		/// be names that method resolves, such as System.Int32.
		/// </summary>
		private ArrayList				eftDataTypeStringList;
		private string					eftTmpFileName;

		public ClsSqlStoredProcedure(XmlNode spNode)
		{
			eftSpNode			= spNode;
			eftParmList			= new ArrayList();
			eftDataTypeStringList= new ArrayList();
			// Parsing runs during construction; a failure is logged, not thrown, so the lists may
			// hold fewer entries than there are parm nodes.
			EftInit();
		}

		/// <summary>
		/// 取得参数列表
		/// </summary>
		/// <returns></returns>
		public ArrayList EftGetParametersList()
		{
			return eftParmList;
		}

		/// <summary>
		/// 运用本方法格式化要存取得参数列表
		/// 返回的ArrayList 可以直接用于SqlStoredProcedure的参数
		/// </summary>
		/// <param name="paramaters">参数列表</param>
		/// <returns>ArrayList</returns>
		public ArrayList EftGetParametersValueList(string paramaters)
		{	
			ArrayList valueList=new ArrayList();

			// Splits on commas with no quoting, so no value may contain a comma; piece i is
			// converted with the type at index i, and Output or ReturnValue parameters are not
			// skipped. Example: "5,abc" with types System.Int32 and System.String gives 5 and
			// "abc".
			for(int i=0;i<paramaters.Split(',').Length; i++)
			{
				valueList.Add(Convert.ChangeType(paramaters.Split(',')[i],Type.GetType(""+eftDataTypeStringList[i])));
			}
			return valueList;
		}

		public ArrayList EftGetParametersValueList(string[] paramaters)
		{	
			ArrayList valueList=new ArrayList();
			// Visits every declared parameter but adds only the input ones, reading the array by
			// parameter position, so callers keep slots for the skipped ones. Example: parameters
			// Input, Output, Input read paramaters[0] and paramaters[2].
			for(int i=0;i<eftDataTypeStringList.Count;i++)
			{
				if(((SqlParameter)eftParmList[i]).Direction==ParameterDirection.Output) continue;
				if(((SqlParameter)eftParmList[i]).Direction==ParameterDirection.ReturnValue) continue;
				//数据类型与对应的SqlDbType不匹配,如果Stored Procedure的参数序列中包含Output类型的参数,运行时会产生错误
				valueList.Add(Convert.ChangeType(paramaters[i],Type.GetType(""+eftDataTypeStringList[i])));
			}
			return valueList;
		}
		/// <summary>
		/// 初始化参数 (加入Stored Procedure所需的Open Query for Enterprise
		/// 结构中所定义参数 以符合存储过程执行(出错)处理.)
		/// </summary>
		private void EftInit()
		{
			string	direction		="";
			// .//parm matches parm elements at any depth under the node, in document order.
			XmlNodeList paramNodeList	= eftSpNode.SelectNodes(".//parm");
			try
			{
				foreach(XmlNode	paramNode in paramNodeList)
				{
					XmlAttributeCollection	aList	= paramNode.Attributes;
					SqlParameter			eParm	= new SqlParameter();
					eParm.ParameterName				= (aList.GetNamedItem("name").Value==null?"":aList.GetNamedItem("name").Value).Trim();
					eParm.SqlDbType					= EftGetType(aList.GetNamedItem("dataType").Value);
					direction=(aList.GetNamedItem("direction").Value==null?"":aList.GetNamedItem("direction").Value).Trim();
					// The comparison ignores case; any other text leaves the SqlParameter at its
					// default Input direction.
					if(direction.ToUpper()== "INPUT")
					{
						eParm.Direction				= ParameterDirection.Input;
					}
					else if(direction.ToUpper()== "INPUTOUTPUT")
					{
						eParm.Direction				= ParameterDirection.InputOutput;
					}
					else if(direction.ToUpper()== "OUTPUT")
					{
						eParm.Direction				= ParameterDirection.Output;
					}
					else if(direction.ToUpper()== "RETURNVALUE")
					{
						eParm.Direction				= ParameterDirection.ReturnValue;
					}

					// A blank size leaves Size unset; a non-numeric one makes int.Parse throw,
					// which stops parsing of the remaining parm nodes.
					if((aList.GetNamedItem("size").Value==null?"":aList.GetNamedItem("size").Value).Trim()!="")
						eParm.Size					= int.Parse((aList.GetNamedItem("size").Value==null?"":aList.GetNamedItem("size").Value).Trim());

					eftDataTypeStringList.Add((aList.GetNamedItem("valueDataType").Value==null?"":aList.GetNamedItem("valueDataType").Value).Trim());
					eftParmList.Add(eParm);
				}
				// Read after the loop, so a failure on any parm node leaves the temporary file
				// name unset.
				eftTmpFileName					= eftSpNode.Attributes.GetNamedItem("tmpFileName").Value.Trim();
			}
			catch(Exception e)
			{
				EftLogException(e.ToString());
			}
		}

		public SqlDbType EftGetType(string typeStr)
		{
			// Unmatched names, including different casing such as "int", fall back to Char.
			SqlDbType	dataType =	SqlDbType.Char;
			switch(typeStr)
			{
				case "BigInt":		dataType = SqlDbType.BigInt;			break;
				case "Binary":		dataType = SqlDbType.Binary;			break;
				case "Bit":			dataType = SqlDbType.Bit;				break;
				case "Char":		dataType = SqlDbType.Char;				break;
				case "DateTime":	dataType = SqlDbType.DateTime;			break;
				case "Decimal":		dataType = SqlDbType.Decimal;			break;
				case "Float":		dataType = SqlDbType.Float;				break;
				case "Image":		dataType = SqlDbType.Image;				break;
				case "Int":			dataType = SqlDbType.Int;				break;
				case "Money":		dataType = SqlDbType.Money;				break;
				case "NChar":		dataType = SqlDbType.NChar;				break;
				case "NText":		dataType = SqlDbType.NText;				break;
				case "NVarChar":	dataType = SqlDbType.NVarChar;			break;
				case "Real":		dataType = SqlDbType.Real;				break;
				case "SmallDateTime":dataType= SqlDbType.SmallDateTime;		break;
				case "SmallInt":	dataType = SqlDbType.SmallInt;			break;
				case "SmallMoney":	dataType = SqlDbType.SmallMoney;		break;
				case "Text":		dataType = SqlDbType.Text;				break;
				case "Timestamp":	dataType = SqlDbType.Timestamp;			break;
				case "TinyInt":		dataType = SqlDbType.TinyInt;			break;
				case "UniqueIdentifier":dataType =SqlDbType.UniqueIdentifier;break;
				case "VarBinary":	dataType = SqlDbType.VarBinary;			break;
				case "VarChar":		dataType = SqlDbType.VarChar;			break;
				case "Variant":		dataType = SqlDbType.Variant;			break;
			}
			return dataType;
		}
		
		public void EftSetTmpFileName(string name)
		{
			eftTmpFileName = name;
		}
		/// <summary>
		/// Each getter reads its attribute again on every call and throws if the attribute is
		/// absent.
		/// </summary>
		public string EftGetName()
		{
			return eftSpNode.Attributes.GetNamedItem("name").Value.Trim();
		}
		
		public string EftGetTmpFileName()
		{
			return eftTmpFileName;
		}
		
		public string EftGetChannel()
		{
			return eftSpNode.Attributes.GetNamedItem("channel").Value.Trim();
		}
		
		public string EftGetStyleSheet()
		{
			return eftSpNode.Attributes.GetNamedItem("styleSheet").Value.Trim();
		}
		
		public string EftGetFinalSchema()
		{
			return eftSpNode.Attributes.GetNamedItem("finalSchema").Value.Trim();
		}
	}
}
