/*
 * Reads the stored procedure's XML configuration node into OLE DB parameter descriptions, and
 * turns strings supplied by callers into typed parameter values. The constructor calls EftInit,
 * which reads each nested parm element into two parallel lists: one of OleDbParameter objects and
 * one of .NET type names used for conversion. Index i in one list matches index i in the other.
 * The two value-list methods depend on that pairing. The name, channel, style sheet and schema
 * getters read attributes of the procedure node itself each time they are called.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.OleDb;
using System.Collections;

using Node.DEAdapter.NodeBase.Manageable;

namespace Node.DEAdapter.NodeBase.DB
{
	/// <summary>
	/// this class provides functions to access Stored Procedures, based on OLE Database.
	/// OLE Database provides great flexibility in handling different database connection.
	/// 
	/// Before compile, make sure the referenced assemblies are accessiable by the project.
	/// </summary>
	public class ClsOleStoredProcedure : ClsManageable, IStoredProcedure
	{
		#region 

		/// <summary>
		/// The procedure node given to the constructor; EftInit and the attribute getters below all
		/// read from it.
		/// </summary>
		private XmlNode					eftSpNode;
		private ArrayList				eftParmList;
		/// <summary>
		/// Type names that Type.GetType must resolve, one for each entry of eftParmList at the same
		/// index; for example, System.Int32 converts the matching string to an int.
		/// </summary>
		private ArrayList				eftDataTypeStringList;
		private	string					eftTmpFileName;

		#endregion

		#region BaseClass 

		/// <summary>
		/// Constructor.
		/// </summary>
		public  ClsOleStoredProcedure( XmlNode spNode )
		{
			eftSpNode					=spNode;
			eftParmList					=new ArrayList();
			eftDataTypeStringList		=new ArrayList();
			// Both lists must exist before this call, because EftInit appends to them.
			EftInit();
		}

		#endregion

		#region User Methods 

		public ArrayList EftGetParametersList()
		{
			return eftParmList;
		}

		public ArrayList EftGetParametersValueList( string paramaters )
		{
			ArrayList	array	=new ArrayList();
			// Values are split at every comma, so no single value can contain a comma. Piece i is
			// converted to the type at index i whatever that parameter's direction is, so "5,abc"
			// with System.Int32 and System.String gives 5 and "abc". Having more pieces than
			// declared parameters makes the list indexer throw.
			string[]	nArray	=paramaters.Split( ',' );
			for ( int i=0; i<nArray.Length; i++ )
				array.Add( Convert.ChangeType( nArray[i], Type.GetType( (string)eftDataTypeStringList[i] ) ) );
			
			return array;
		}


		public ArrayList EftGetParametersValueList( string[] paramaters )
		{
			ArrayList	array	=new ArrayList();
			// The loop runs over the declared parameters, not over the input array, so the array
			// needs a slot for every parameter. Output and ReturnValue slots are skipped: in
			// Int32, out, in String with {"7", "", "x"} yields 7 and "x".
			for ( int i=0; i<eftDataTypeStringList.Count; i++ )
			{
				if ( ( (OleDbParameter) eftParmList[i] ).Direction == ParameterDirection.Output)
				{}
				else if ( ( (OleDbParameter) eftParmList[i] ).Direction == ParameterDirection.ReturnValue)
				{}
				else
					array.Add( Convert.ChangeType( paramaters[i], Type.GetType( (string) eftDataTypeStringList[i] ) ) );
			}
			return array;
		}
		#endregion

		#region Internal Methods 

		private void EftInit()
		{
			string					direction=""; 
			XmlNodeList				nList;
			XmlNode					node;
			XmlAttributeCollection	attColl;
			OleDbParameter			parm;		

			// Each descendant parm element, in document order, becomes one parameter, and each one
			// needs name, dataType, direction, size and valueDataType attributes.
			nList		=eftSpNode.SelectNodes( ".//parm" );
			try
			{
				foreach ( XmlNode tempNode in nList )
				{
					node			=tempNode;
					attColl			=node.Attributes;
					parm			=new OleDbParameter();
					parm.ParameterName=(attColl.GetNamedItem( "name" ).Value +"").Trim();
					parm.OleDbType	=EftGetType( attColl.GetNamedItem( "dataType" ).Value );
					direction		=( attColl.GetNamedItem( "direction" ).Value +"" ).Trim();
					// A direction that matches none of these names, compared without regard to
					// case, leaves the parameter's default direction of Input.
					if ( direction.ToUpper()=="INPUT" )
						parm.Direction=ParameterDirection.Input;
					else if ( direction.ToUpper()=="INPUTOUTPUT" )
						parm.Direction=ParameterDirection.InputOutput;
					else if ( direction.ToUpper()=="OUTPUT" )
						parm.Direction=ParameterDirection.Output;
					else if ( direction.ToUpper()=="RETURNVALUE" )
						parm.Direction=ParameterDirection.ReturnValue;
					
					// An empty size leaves the provider's default; a size that is not a number
					// makes int.Parse throw.
					if ( (attColl.GetNamedItem( "size" ).Value +"").Trim()!="" )
						parm.Size		=int.Parse( ( attColl.GetNamedItem( "size" ).Value +"" ).Trim() );
					// Added right beside its parameter so that both lists keep the same index.
					eftDataTypeStringList.Add( ( attColl.GetNamedItem( "valueDataType" ).Value +"" ).Trim() );
					eftParmList.Add( parm );
				}
				eftTmpFileName			=eftSpNode.Attributes.GetNamedItem( "tmpFileName" ).Value.Trim();
			}
			catch(Exception ex)
			{
				// A missing attribute makes GetNamedItem return null, and dereferencing it throws.
				// The failure is only logged, so parameters read before it stay in the lists and
				// eftTmpFileName is left null, because that attribute is read only after the loop.
				EftLogException( ex.ToString() );
			}
		}

		public OleDbType EftGetType( string typeStr )
		{
			// Names that are unknown or differ in case fall through to this Char default, because
			// the switch compares exact strings.
			OleDbType	dbType=OleDbType.Char;
			switch( typeStr )
			{
				case "BigInt":
					dbType=OleDbType.BigInt;
					break;
				case "Binary":
					dbType=OleDbType.Binary;
					break;
				case "Boolean":
					dbType=OleDbType.Boolean;
					break;
				case "BSTR":
					dbType=OleDbType.BSTR;
					break;
				case "Char":
					dbType=OleDbType.Char;
					break;
				case "Currency":
					dbType=OleDbType.Currency;
					break;
				case "Date":
					dbType=OleDbType.Date;
					break;
				case "DBDate":
					dbType=OleDbType.DBDate;
					break;
				case "DBTime":
					dbType=OleDbType.DBTime;
					break;
				case "DBTimeStamp":
					dbType=OleDbType.DBTimeStamp;
					break;
				case "Decimal":
					dbType=OleDbType.Decimal;
					break;
				case "Double":
					dbType=OleDbType.Double;
					break;
				case "Empty":
					dbType=OleDbType.Empty;
					break;
				case "Error":
					dbType=OleDbType.Error;
					break;
				case "Filetime":
					dbType=OleDbType.Filetime;
					break;
				case "Guid":
					dbType=OleDbType.Guid;
					break;
				case "IDispatch":
					dbType=OleDbType.IDispatch;
					break;
				case "Integer":
					dbType=OleDbType.Integer;
					break;
				case "IUnknown":
					dbType=OleDbType.IUnknown;
					break;
				case "LongVarBinary":
					dbType=OleDbType.LongVarBinary;
					break;
				case "LongVarChar":
					dbType=OleDbType.LongVarChar;
					break;
				case "LongVarWChar":
					dbType=OleDbType.LongVarWChar;
					break;
				case "Numeric":
					dbType=OleDbType.Numeric;
					break;
				case "PropVariant":
					dbType=OleDbType.PropVariant;
					break;
				case "Single":
					dbType=OleDbType.Single;
					break;	
				case "SmallInt":
					dbType=OleDbType.SmallInt;
					break;
				case "TinyInt":
					dbType=OleDbType.TinyInt;
					break;
				case "UnsignedBigInt":
					dbType=OleDbType.UnsignedBigInt;
					break;
				case "UnsignedInt":
					dbType=OleDbType.UnsignedInt;
					break;
				case "UnsignedSmallInt":
					dbType=OleDbType.UnsignedSmallInt;
					break;
				case "UnsignedTinyInt":
					dbType=OleDbType.UnsignedTinyInt;
					break;
				case "VarBinary":
					dbType=OleDbType.VarBinary;
					break;
				case "VarChar":
					dbType=OleDbType.VarChar;
					break;
				case "Variant":
					dbType=OleDbType.Variant;
					break;
				case "VarNumeric":
					dbType=OleDbType.VarNumeric;
					break;
				case "VarWChar":
					dbType=OleDbType.VarWChar;
					break;
				case "WChar":
					dbType=OleDbType.WChar;
					break;
			}
			return dbType;
		}

		public void EftSetTmpFileName( string name )
		{
			// Replaces the value read from the tmpFileName attribute.
			eftTmpFileName=name;
		}

		public string EftGetName()
		{
			// These getters read the attribute on each call; if it is absent, the dereference
			// throws and nothing here catches it.
			return eftSpNode.Attributes.GetNamedItem( "name" ).Value.Trim();
		}

		public string EftGetTmpFileName()
		{
			return eftTmpFileName;
		}

		public string EftGetChannel()
		{
			return eftSpNode.Attributes.GetNamedItem( "channel" ).Value.Trim();
		}

		public string EftGetStyleSheet()
		{
			return eftSpNode.Attributes.GetNamedItem( "styleSheet" ).Value.Trim();
		}

		public string EftGetFinalSchema()
		{
			return eftSpNode.Attributes.GetNamedItem( "finalSchema" ).Value.Trim();
		}
		#endregion
	}
}
