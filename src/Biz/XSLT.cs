using System.Data;
using System.Web;
using System.Xml.Xsl;

using Node.DEAdapter.Data;
using Node.DEAdapter.DB;
using Node.DEAdapter.Xml;

namespace Node.DEAdapter.Biz
{
	/// <summary>
	/// A transformer (XSLT) record loaded from the xslt database.
	/// </summary>
	public class XSLT
	{
		//XSLT Data Access component
		private ControlDataAccess XDA = null;

		// XSLT data row 
		private System.Data.DataRow dataRow = null;

		#region Constructors

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="transformerName">the name of the XSLT selected from, xslt database</param>
      /// <param name="db">xslt database configuration</param>
		public XSLT(string transformerName, IDBAdapter db)
		{
			// Only the first matching row is kept. When there is none, dataRow stays null and the
			// properties throw, so callers should check isRowNull first.
			XDA = new ControlDataAccess(db);
			DataSet xsltDataSet = XDA.GetXSLT(transformerName);
			if(xsltDataSet.Tables[0].Rows.Count>0)
			{
				dataRow = xsltDataSet.Tables[0].Rows[0];
			}
		}

        /// <summary>
        /// Constructor with version
        /// </summary>
        /// <param name="transformerName">the name of the XSLT selected from, xslt database</param>
        /// <param name="db">xslt database configuration</param>
        /// <param name="version">the transformer version</param>
		public XSLT(string transformerName, IDBAdapter db, string version)
		{
			XDA = new ControlDataAccess(db);
			// Looks up the named transformer at the given version. The same rule applies: first
			// row, or null when nothing matches.
			DataSet xsltDataSet = XDA.GetXSLT(transformerName, version);
			if (xsltDataSet.Tables[0].Rows.Count > 0)
			{
				dataRow = xsltDataSet.Tables[0].Rows[0];
			}
		}
		#endregion

		#region properties

        /// <summary>
        /// return the transformer id
        /// </summary>
        /// <returns>int</returns>
		public int TransformerID
		{
			get
			{
				// The cast requires the column to hold an int, and DBNull throws. FlowID and
				// TransformerVersion follow the same rule.
				return (int)dataRow["TRANSFORMER_ID"];
			}
			set
			{
				dataRow["TRANSFORMER_ID"] = value;
			}

		}

        /// <summary>
        /// return the flow id
        /// </summary>
        /// <returns>int</returns>
		public int FlowID
		{
			get
			{
				return (int)dataRow["FLOW_ID"];
			}
			set
			{
				dataRow["FLOW_ID"] = value;
			}
		}


        /// <summary>
        /// return the transformer version
        /// </summary>
        /// <returns>int</returns>
		public int TransformerVersion
		{
			get
			{
				return (int)dataRow["VERSION"];
			}
			set
			{
				dataRow["VERSION"] = value;
			}
		}

        /// <summary>
        /// return the transformer status
        /// </summary>
        /// <returns>string</returns>
		public string TransformerStatus
		{
			get
			{
				// Concatenating with "" turns DBNull into an empty string, so the string
				// properties never return null while a row exists.
				return dataRow["STATUS"] + "";
			}
			set
			{
				dataRow["STATUS"] = value;
			}
		}

        /// <summary>
        /// return the transformer name
        /// </summary>
        /// <returns>string</returns>
		public string TransformerName
		{
			get
			{
				return dataRow["TRANSFORMER_NAME"] + "";
			}
			set
			{
				dataRow["TRANSFORMER_NAME"] = value;
			}

		}

        /// <summary>
        /// return the transformer xslt content
        /// </summary>
        /// <returns>string</returns>
		public string TransformerXSLT
		{
			get
			{
				return dataRow["XSLT"] + "";
			}
			set
			{
				dataRow["XSLT"] = value;
			}

		}


        /// <summary>
        /// return the transformer description
        /// </summary>
        /// <returns>string</returns>
		public string TransformerDesc
		{
			get
			{
				return dataRow["DESCRIPTION"] + "";
			}
			set
			{
				dataRow["DESCRIPTION"] = value;
			}
		}
		#endregion

        /// <summary>
        /// return true if the data row is null
        /// </summary>
        /// <returns>bool</returns>
		public bool isRowNull()
		{
			if(dataRow == null)return true;
			return false;
		}		
	}
}
