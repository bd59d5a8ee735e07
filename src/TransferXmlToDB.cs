/*
 * Reads one XML instance, stamps its Facility, Report, TransferLocation, WasteTreatmentDetails and
 * SourceReductionActivity elements with key numbers drawn from a sequence table, and then writes
 * the data into a series of database tables inside one transaction. AssignDataToTables drives the
 * run: it reserves the keys, saves the updated sequence rows, and calls TransformXml once per
 * target table. TransformXml runs a stored stylesheet, picked by name and the optional Version,
 * over the stamped document and turns the NewDataSet rows it produces into a DataSet shaped by
 * that table's schema. Version and transactionId should be set before AssignDataToTables, since
 * both are read during the run; progress and errors reach the transaction log only when a
 * transaction id is set.
 */
using System;
using System.Data;
using System.Web;
using System.IO;
using System.Xml;
using Node.DEAdapter.DB;
using Node.DEAdapter.Xml;
using Node.DEAdapter.Data;
using Node.DEAdapter.Biz;
using Node.DEAdapter.NodeBase.Data.Log;

namespace Node.DEAdapter
{
	public class TransferXmlToDB
	{
		/// <summary>
		/// Parsed input instance; AssignDataToTables appends key elements to it in place, and every
		/// later TransformXml call reads this modified document.
		/// </summary>
		private XmlDocument sourceDoc = null;
		/// <summary>
		/// One slot per target table, filled in a fixed order by AssignDataToTables; a slot stays
		/// null when no stylesheet or no row was found for that table.
		/// </summary>
		private DataSet[] intermediateDataSet;
		/// <summary>
		/// Sequence rows read from sy_sequence_no; they are used by position, row 0 for facility
		/// keys through row 4 for source reduction activity keys.
		/// </summary>
		private DataSet sequenceNumberTable;
		/// <summary>
		/// Rows built by the latest TransformXml call; the array is replaced on each call, so it
		/// only ever holds the table being processed.
		/// </summary>
		private DataRow[] dataRow;

		private XmlTransform translator = null;
		private DataBaseAccess DBA = null;
		/// <summary>
		/// Row count of the latest transform result, shared by the create, fill and add loops of
		/// TransformXml.
		/// </summary>
		private int rowNumber = 0;
		/// <summary>
		/// Database holding the stylesheet records, handed to XsltManager for every transform.
		/// </summary>
		private IDBAdapter xsltDB = null;
		/// <summary>
		/// Target database for both the sequence numbers and the submitted data.
		/// </summary>
		private IDBAdapter subDB = null;
		private string version = null;

		private string transId = null;
		private ClsLogTransaction transLog = new ClsLogTransaction();

		/// <summary>
		/// Only the target adapter is wrapped in a DataBaseAccess. A malformed xmlInst makes
		/// LoadXml throw here, before any database work starts.
		/// </summary>
		public TransferXmlToDB( IDBAdapter xsltdb , IDBAdapter subdb , string xmlInst )
		{
			xsltDB = xsltdb;
			subDB = subdb;

			DBA = new DataBaseAccess(subDB);
			translator = new XmlTransform();
			sourceDoc = new XmlDocument();
			// With no resolver, DTDs or external entities named in the instance are not fetched
			// while loading.
			sourceDoc.XmlResolver = null;
			sourceDoc.LoadXml( xmlInst );
		}

		/// <summary>
		/// Suffix appended to every stylesheet name and also passed to LoadXSLT: with Version "2",
		/// table SYS_FACILITY uses "TRI_FACILITY_2". When null, the name ending in "_" is looked up
		/// without a version.
		/// </summary>
		public string Version 
		{ 
			get 
			{ 
				return version; 
			} 

			set 
			{
				version = value;
			}
		}
		/// <summary>
		/// Switches logging on: writeLog stays silent while this is null or empty.
		/// </summary>
		public string transactionId 
		{ 
			get 
			{ 
				return transId; 
			} 

			set 
			{
				transId = value;
			}
		}

		/// <summary>
		/// Records a status and message against the current transaction id with the fixed "TRI"
		/// argument; without an id the call does nothing, so processing never depends on logging
		/// being set up.
		/// </summary>
		public void writeLog(string logType, string logMessage)
		{
			if (transId != null && transId != "")
				transLog.EftUpdate(transId, null, "TRI", logType,logMessage);
		}

		/// <summary>
		/// Runs the whole load in one database transaction: key stamping and the sequence-table
		/// save come first, then each table's transform and update in a fixed order. Any exception
		/// ends in RollBackTransaction instead of CommitTransaction and is rethrown wrapped.
		/// </summary>
		public void AssignDataToTables()
		{
			try
			{                 
				writeLog("Processing", "Connect to database");
				// The connection is kept open between executes so the transaction begun next spans
				// the reads, the sequence save and every table update; it is released again before
				// commit or rollback.
				DBA.dbAdapter.KeepConnectionAfterExecute(true);
				DBA.dbAdapter.SetCommandTimeout(300);
				DBA.dbAdapter.BeginTransaction();


				sequenceNumberTable = DBA.GetControlTable("sy_sequence_no");

				int sequenceNumber = 0;     
        
				// Row 0 gives the start value for facility keys; a missing or non-numeric value
				// makes int.Parse throw, which sends the run to the rollback path.
				sequenceNumber 
					= int.Parse(sequenceNumberTable.Tables[0].Rows[0]["last_used"].ToString());

				// Add FACILITY_KEY to TRI:Facility element
				// The xml instances come from multiple sources, which may or may not use the namespace prefix.
				writeLog("Processing", "Get element TRI:Facility");
				// The prefixed name is tried first and the unprefixed one only when no prefixed
				// element exists, so a document mixing both forms stamps just the prefixed
				// elements.
				XmlNodeList facilityNodeList = sourceDoc.GetElementsByTagName("TRI:Facility");
				if (facilityNodeList.Count <= 0 )
					facilityNodeList = sourceDoc.GetElementsByTagName("Facility");
				if (facilityNodeList.Count > 0 )
				{
					// Each element gets the current number and the counter moves on: with a stored
					// value of 100 and three Facility elements, keys 100, 101 and 102 are
					// appended.
					for( int i = 0; i <  facilityNodeList.Count; i ++ )
					{			
						XmlElement element = sourceDoc.CreateElement("FACILITY_KEY");
						element.InnerText = sequenceNumber+"";
						facilityNodeList.Item(i).AppendChild(element);
						sequenceNumber ++;
					}
				}
				
				// The number after the last one handed out is stored, 103 in that example, so the
				// next run starts where this one stopped; with no matching elements the value is
				// written back unchanged.
				sequenceNumberTable.Tables[0].Rows[0]["last_used"] = sequenceNumber;

				// Add REPORT_KEY to TRI:Report element
				sequenceNumber 
					= int.Parse(sequenceNumberTable.Tables[0].Rows[1]["last_used"].ToString());

				writeLog("Processing", "Get element TRI:Report");
				// Report keys follow the same scheme, drawing on sequence row 1.
				XmlNodeList reportNodeList = sourceDoc.GetElementsByTagName("TRI:Report");
				if (reportNodeList.Count <= 0 )
					reportNodeList = sourceDoc.GetElementsByTagName("Report");
				if (reportNodeList.Count > 0 )
				{
					for( int i = 0; i <  reportNodeList.Count; i ++ )
					{			
						XmlElement element = sourceDoc.CreateElement("REPORT_KEY");
						element.InnerText = sequenceNumber+"";
						reportNodeList.Item(i).AppendChild(element);
						sequenceNumber ++;
					}
				}

				sequenceNumberTable.Tables[0].Rows[1]["last_used"] = sequenceNumber;

				// Add TRANSFER_LOCATION_KEY to TransferLocation element
				sequenceNumber 
					= int.Parse(sequenceNumberTable.Tables[0].Rows[2]["last_used"].ToString());

				writeLog("Processing", "Get element TRI:TransferLocation");
				// Transfer locations use sequence row 2 in the same way.
				XmlNodeList transferLoacationNodeList 	= sourceDoc.GetElementsByTagName("TRI:TransferLocation");
				if (transferLoacationNodeList.Count <= 0 )
					transferLoacationNodeList = sourceDoc.GetElementsByTagName("TransferLocation");
				if( transferLoacationNodeList.Count > 0 )
				{
					for( int i = 0; i <  transferLoacationNodeList.Count; i ++ )
					{			
						XmlElement element = sourceDoc.CreateElement("TRANSFER_LOCATION_KEY");
						element.InnerText = sequenceNumber+"";
						transferLoacationNodeList.Item(i).AppendChild(element);
						sequenceNumber ++;
					}
				}

				sequenceNumberTable.Tables[0].Rows[2]["last_used"] = sequenceNumber;

				// Add WASTE_TREATMENT_DETAILS_KEY to WasteTreatmentDetails element
				sequenceNumber 
					= int.Parse(sequenceNumberTable.Tables[0].Rows[3]["last_used"].ToString());

				writeLog("Processing", "Get element TRI:WasteTreatmentDetails");
				// Waste treatment details use sequence row 3.
				XmlNodeList wasteTreatmentDetailsNodeList 
					= sourceDoc.GetElementsByTagName("TRI:WasteTreatmentDetails");
				if (wasteTreatmentDetailsNodeList.Count <= 0 )
					wasteTreatmentDetailsNodeList = sourceDoc.GetElementsByTagName("WasteTreatmentDetails");
				if( wasteTreatmentDetailsNodeList.Count > 0 )
				{
					for( int i = 0; i <  wasteTreatmentDetailsNodeList.Count; i ++ )
					{			
						XmlElement element = sourceDoc.CreateElement("WASTE_TREATMENT_DETAILS_KEY");
						element.InnerText = sequenceNumber+"";
						wasteTreatmentDetailsNodeList.Item(i).AppendChild(element);
						sequenceNumber ++;
					}
				}

				sequenceNumberTable.Tables[0].Rows[3]["last_used"] = sequenceNumber;

				// Add SOURCE_REDUCTION_ACTIVITY_KEY to SourceReductionActivity element
				sequenceNumber 
					= int.Parse(sequenceNumberTable.Tables[0].Rows[4]["last_used"].ToString());

				writeLog("Processing", "Get element TRI:SourceReductionActivity");
				// Source reduction activities use row 4, the last sequence row this method
				// touches.
				XmlNodeList sourceReductionActivityNodeList 
					= sourceDoc.GetElementsByTagName("TRI:SourceReductionActivity");
				if (sourceReductionActivityNodeList.Count <= 0 )
					sourceReductionActivityNodeList = sourceDoc.GetElementsByTagName("SourceReductionActivity");
				if (sourceReductionActivityNodeList.Count > 0 )
				{
					for( int i = 0; i <  sourceReductionActivityNodeList.Count; i ++ )
					{			
						XmlElement element = sourceDoc.CreateElement("SOURCE_REDUCTION_ACTIVITY_KEY");
						element.InnerText = sequenceNumber+"";
						sourceReductionActivityNodeList.Item(i).AppendChild(element);
						sequenceNumber ++;
					}
				}

				sequenceNumberTable.Tables[0].Rows[4]["last_used"] = sequenceNumber;

				// The sequence table is saved before any data table, inside the same transaction
				// as the rows that carry the stamped keys.
				writeLog("Processing", "Update sequence number table");
				// save the sequence number table
				DBA.UpdateDataSet(sequenceNumberTable,"sy_sequence_no");
        
				sequenceNumber = 0; 


				// Thirty-two slots, matching indexes 0 to 31 below.
				intermediateDataSet = new DataSet[32];

                // The transforms read sourceDoc, which now carries the appended key elements, so
                // the stamping above must finish first. Each pair transforms and then saves one
                // table; a null result skips that table's update without failing the run.
                intermediateDataSet[0] = TransformXml(
                "SYS_FACILITY", "TRI_FACILITY_" + Version);
                if (intermediateDataSet[0] != null) DBA.UpdateDataSet(intermediateDataSet[0], "SYS_FACILITY");

                intermediateDataSet[1] = TransformXml(
                "SYS_REPORT", "TRI_REPORT_" + Version);
                if (intermediateDataSet[1] != null) DBA.UpdateDataSet(intermediateDataSet[1], "SYS_REPORT");

                // TransformXml builds this table's schema with its own list of key columns.
                intermediateDataSet[2] = TransformXml(
                "SYS_TRI_SUBMISSION", "TRI_SUBMISSION_" + Version);
                if (intermediateDataSet[2] != null) DBA.UpdateDataSet(intermediateDataSet[2], "SYS_TRI_SUBMISSION");



                intermediateDataSet[3] = TransformXml(
                    "SYS_FACILITY_SIC", "TRI_FACILITY_SIC_" + Version);
                if (intermediateDataSet[3] != null) DBA.UpdateDataSet(intermediateDataSet[3], "SYS_FACILITY_SIC");

                intermediateDataSet[4] = TransformXml(
                    "SYS_FACILITY_NAICS", "TRI_FACILITY_NAICS_" + Version);
                if (intermediateDataSet[4] != null) DBA.UpdateDataSet(intermediateDataSet[4], "SYS_FACILITY_NAICS");

                intermediateDataSet[5] = TransformXml(
                    "SYS_FACILITY_DUN_BRADSTREET_CODE", "TRI_FACILITY_DUN_BRADSTREET_CODE_" + Version);
                if (intermediateDataSet[5] != null) DBA.UpdateDataSet(intermediateDataSet[5], "SYS_FACILITY_DUN_BRADSTREET_CODE");

                intermediateDataSet[6] = TransformXml(
                    "SYS_RCRA_IDENTIFICATION", "TRI_FACILITY_RCRA_IDENTIFICATION_" + Version);
                if (intermediateDataSet[6] != null) DBA.UpdateDataSet(intermediateDataSet[6], "SYS_RCRA_IDENTIFICATION");

                intermediateDataSet[7] = TransformXml(
                    "SYS_NPDES_IDENTIFICATION", "TRI_FACILITY_NPDES_IDENTIFICATION_" + Version);
                if (intermediateDataSet[7] != null) DBA.UpdateDataSet(intermediateDataSet[7], "SYS_NPDES_IDENTIFICATION");

                intermediateDataSet[8] = TransformXml(
                    "SYS_UIC_IDENTIFICATION", "TRI_FACILITY_UIC_IDENTIFICATION_" + Version);
                if (intermediateDataSet[8] != null) DBA.UpdateDataSet(intermediateDataSet[8], "SYS_UIC_IDENTIFICATION");

                intermediateDataSet[9] = TransformXml(
                    "SYS_REPORT_VALIDATION", "TRI_REPORT_VALIDATION_" + Version);
                if (intermediateDataSet[9] != null) DBA.UpdateDataSet(intermediateDataSet[9], "SYS_REPORT_VALIDATION");

                intermediateDataSet[10] = TransformXml(
                    "SYS_REPLACED_REPORT_IDENTIFIER", "TRI_REPORT_REPLACED_REPORT_IDENTIFIER_" + Version);
                if (intermediateDataSet[10] != null) DBA.UpdateDataSet(intermediateDataSet[10], "SYS_REPLACED_REPORT_IDENTIFIER");

                intermediateDataSet[11] = TransformXml(
                    "SYS_CHEMICAL_IDENTIFICATION", "TRI_REPORT_CHEMICAL_IDENTIFICATION_" + Version);
                if (intermediateDataSet[11] != null) DBA.UpdateDataSet(intermediateDataSet[11], "SYS_CHEMICAL_IDENTIFICATION");

                intermediateDataSet[12] = TransformXml(
                    "SYS_ONSITE_RELEASE_QUANTITY", "TRI_REPORT_ONSITE_RELEASE_QUANTITY_" + Version);
                if (intermediateDataSet[12] != null) DBA.UpdateDataSet(intermediateDataSet[12], "SYS_ONSITE_RELEASE_QUANTITY");

                intermediateDataSet[13] = TransformXml(
                    "SYS_TRANSFER_LOCATION", "TRI_REPORT_TRANSFER_LOCATION_" + Version);
                if (intermediateDataSet[13] != null) DBA.UpdateDataSet(intermediateDataSet[13], "SYS_TRANSFER_LOCATION");

                intermediateDataSet[14] = TransformXml(
                    "SYS_TRANSFER_QUANTITY", "TRI_REPORT_TRANSFER_QUANTITY_" + Version);
                if (intermediateDataSet[14] != null) DBA.UpdateDataSet(intermediateDataSet[14], "SYS_TRANSFER_QUANTITY");

                intermediateDataSet[15] = TransformXml(
                    "SYS_WASTE_TREATMENT_DETAILS", "TRI_REPORT_WASTE_TREATMENT_DETAILS_" + Version);
                if (intermediateDataSet[15] != null) DBA.UpdateDataSet(intermediateDataSet[15], "SYS_WASTE_TREATMENT_DETAILS");

                intermediateDataSet[16] = TransformXml(
                    "SYS_WASTE_TREATMENT_METHOD", "TRI_REPORT_WASTE_TREATMENT_METHOD_" + Version);
                if (intermediateDataSet[16] != null) DBA.UpdateDataSet(intermediateDataSet[16], "SYS_WASTE_TREATMENT_METHOD");

                intermediateDataSet[17] = TransformXml(
                    "SYS_ONSITE_RECOVERY_PROCESS", "TRI_REPORT_ONSITE_RECOVERY_PROCESS_" + Version);
                if (intermediateDataSet[17] != null) DBA.UpdateDataSet(intermediateDataSet[17], "SYS_ONSITE_RECOVERY_PROCESS");

                intermediateDataSet[18] = TransformXml(
                    "SYS_ONSITE_RECYCLING_PROCESS", "TRI_REPORT_ONSITE_RECYCLING_PROCESS_" + Version);
                if (intermediateDataSet[18] != null) DBA.UpdateDataSet(intermediateDataSet[18], "SYS_ONSITE_RECYCLING_PROCESS");

                intermediateDataSet[19] = TransformXml(
                    "SYS_ONSITE_UIC_DISPOSAL_QUANTITY", "TRI_REPORT_ONSITE_UIC_DISPOSAL_QUANTITY_" + Version);
                if (intermediateDataSet[19] != null) DBA.UpdateDataSet(intermediateDataSet[19], "SYS_ONSITE_UIC_DISPOSAL_QUANTITY");

                intermediateDataSet[20] = TransformXml(
                    "SYS_ONSITE_OTHER_DISPOSAL_QUANTITY", "TRI_REPORT_ONSITE_OTHER_DISPOSAL_QUANTITY_" + Version);
                if (intermediateDataSet[20] != null) DBA.UpdateDataSet(intermediateDataSet[20], "SYS_ONSITE_OTHER_DISPOSAL_QUANTITY");

                intermediateDataSet[21] = TransformXml(
                    "SYS_OFFSITE_UIC_DISPOSAL_QUANTITY", "TRI_REPORT_OFFSITE_UIC_DISPOSAL_QUANTITY_" + Version);
                if (intermediateDataSet[21] != null) DBA.UpdateDataSet(intermediateDataSet[21], "SYS_OFFSITE_UIC_DISPOSAL_QUANTITY");

                intermediateDataSet[22] = TransformXml(
                    "SYS_OFFSITE_OTHER_DISPOSAL_QUANTITY", "TRI_REPORT_OFFSITE_OTHER_DISPOSAL_QUANTITY_" + Version);
                if (intermediateDataSet[22] != null) DBA.UpdateDataSet(intermediateDataSet[22], "SYS_OFFSITE_OTHER_DISPOSAL_QUANTITY");

                intermediateDataSet[23] = TransformXml(
                    "SYS_ONSITE_ENERGY_RECOVERY_QUANTITY", "TRI_REPORT_ONSITE_ENERGY_RECOVERY_QUANTITY_" + Version);
                if (intermediateDataSet[23] != null) DBA.UpdateDataSet(intermediateDataSet[23], "SYS_ONSITE_ENERGY_RECOVERY_QUANTITY");

                intermediateDataSet[24] = TransformXml(
                    "SYS_OFFSITE_ENERGY_RECOVERY_QUANTITY", "TRI_REPORT_OFFSITE_ENERGY_RECOVERY_QUANTITY_" + Version);
                if (intermediateDataSet[24] != null) DBA.UpdateDataSet(intermediateDataSet[24], "SYS_OFFSITE_ENERGY_RECOVERY_QUANTITY");

                intermediateDataSet[25] = TransformXml(
                    "SYS_ONSITE_RECYCLED_QUANTITY", "TRI_REPORT_ONSITE_RECYCLED_QUANTITY_" + Version);
                if (intermediateDataSet[25] != null) DBA.UpdateDataSet(intermediateDataSet[25], "SYS_ONSITE_RECYCLED_QUANTITY");

                intermediateDataSet[26] = TransformXml(
                    "SYS_OFFSITE_RECYCLED_QUANTITY", "TRI_REPORT_OFFSITE_RECYCLED_QUANTITY_" + Version);
                if (intermediateDataSet[26] != null) DBA.UpdateDataSet(intermediateDataSet[26], "SYS_OFFSITE_RECYCLED_QUANTITY");

                intermediateDataSet[27] = TransformXml(
                    "SYS_ONSITE_TREATED_QUANTITY", "TRI_REPORT_ONSITE_TREATED_QUANTITY_" + Version);
                if (intermediateDataSet[27] != null) DBA.UpdateDataSet(intermediateDataSet[27], "SYS_ONSITE_TREATED_QUANTITY");

                intermediateDataSet[28] = TransformXml(
                    "SYS_OFFSITE_TREATED_QUANTITY", "TRI_REPORT_OFFSITE_TREATED_QUANTITY_" + Version);
                if (intermediateDataSet[28] != null) DBA.UpdateDataSet(intermediateDataSet[28], "SYS_OFFSITE_TREATED_QUANTITY");

                intermediateDataSet[29] = TransformXml(
                    "SYS_SOURCE_REDUCTION_ACTIVITY", "TRI_REPORT_SOURCE_REDUCTION_ACTIVITY_" + Version);
                if (intermediateDataSet[29] != null) DBA.UpdateDataSet(intermediateDataSet[29], "SYS_SOURCE_REDUCTION_ACTIVITY");

                intermediateDataSet[30] = TransformXml(
                    "SYS_SOURCE_REDUCTION_METHOD_CODE", "TRI_REPORT_SOURCE_REDUCTION_METHOD_CODE_" + Version);
                if (intermediateDataSet[30] != null) DBA.UpdateDataSet(intermediateDataSet[30], "SYS_SOURCE_REDUCTION_METHOD_CODE");

                // The submission type table is the last one written before commit.
                intermediateDataSet[31] = TransformXml(
                    "SYS_TRI_SUBMISSION_TYPE", "TRI_SUBMISSION_TYPE_" + Version);
                if (intermediateDataSet[31] != null) DBA.UpdateDataSet(intermediateDataSet[31], "SYS_TRI_SUBMISSION_TYPE");

				// Connection keeping is switched off before commit, just as on the rollback path.
				DBA.dbAdapter.KeepConnectionAfterExecute(false);
				DBA.dbAdapter.CommitTransaction();
				DBA.dbAdapter.EndTransaction();
				writeLog("Completed", "Submit Successfully!");
			}
			catch( Exception ex )
			{
				// The error is logged before rolling back, so it is recorded even if the rollback
				// itself throws.
				writeLog("ERROR", ex.Message);
				try
				{
					DBA.dbAdapter.KeepConnectionAfterExecute(false);
					DBA.dbAdapter.RollBackTransaction();
					DBA.dbAdapter.EndTransaction();
				}
				catch( Exception exRollback )
				{
					// If rollback also fails, both exception texts are joined into one message so
					// neither is lost.
					throw new Exception( ex.ToString()+"\r\n"+exRollback.ToString());
				}
				// After a successful rollback the original exception's full text, stack trace
				// included, becomes the message of a new exception.
				throw new Exception( ex.ToString() );
			}       	
 
		}

		// Assign parent value to child, eg: ChemicalDetail element to OnsiteReleaseQuantity element
		public DataSet AssignParentValue( DataSet childDataset, DataSet[] parentDataset, string[] foreignKey )
		{
			// Copies, into every row of the child table, the foreignKey[j] column from the first
			// row of parentDataset[j]. foreignKey needs at least as many entries as there are
			// parents, and each parent needs a row; otherwise the index error is logged and
			// rethrown.
			try
			{
				// For each row in the table
				for(int i=0;i < childDataset.Tables[0].Rows.Count; i++)
				{
					for (int j=0; j< parentDataset.Length; j++)
					{
						// Example: with parents {report, facility} and keys {"REPORT_KEY",
						// "FACILITY_KEY"}, each child row gets REPORT_KEY from the first report
						// row and FACILITY_KEY from the first facility row; later parent rows are
						// ignored.
						childDataset.Tables[0].Rows[i][foreignKey[j]] 
							= parentDataset[j].Tables[0].Rows[0][foreignKey[j]];
					}
				}
				return childDataset;
			}
			catch ( Exception ex )
			{
				writeLog("ERROR","Exception when try to assign parent table values, " + ex.Message );
				// The child dataset is changed in place, so rows updated before a failure keep
				// their new values.
				throw new Exception( "Exception when try to assign parent table values, " + ex.ToString() );
			}
		}

		// Transform Xml to intermediate Dataset
		public DataSet TransformXml( string tableName, string xsltName )
		{         
			// Builds the DataSet for tableName from the stylesheet xsltName: null means there is
			// nothing to save, a filled DataSet is ready for UpdateDataSet, and any failure is
			// logged and rethrown with only its message.
			DataSet newDataSet = null;			
			DataTable tableMetadata = null;
			
			try
			{
				writeLog("Processing", "Transform XML to "+tableName+"with XSLT:"+xsltName);

				// A new manager is made on each call; the versioned lookup is used whenever
				// Version is set.
				XsltManager xsltManager = new XsltManager( xsltDB );
				XSLT xslt = null;
				if (Version != null)
					xslt = xsltManager.LoadXSLT(xsltName, Version);
				else
				 	xslt = xsltManager.LoadXSLT(xsltName);
				// A missing stylesheet is not an error here; the caller skips the table.
				if (xslt == null)
				{
					return null;
				}

				XmlDocument intermediateXml = new XmlDocument();
				string tempXml = "";
				// The stylesheet text taken from the transformer record is handed to Transform.
				string xsltText = xslt.TransformerXSLT;
					try
					{
						// The stylesheet runs over the whole key-stamped source document, and its
						// output text is parsed next.
						tempXml = translator.Transform(sourceDoc,
							xsltText);
					}
					catch( Exception x )
					{
						writeLog("ERROR","XSLT error:" + x.Message);
						throw new Exception("XSLT error:"+x.Message);
					}
					// The output must be well-formed XML, or LoadXml throws and the table fails.
					intermediateXml.LoadXml(tempXml);

					// Get row number from xml to create table for each row				
					XmlNode dataSetRoot = intermediateXml.SelectSingleNode(".//NewDataSet");
					// Every child node of the first NewDataSet element found becomes one row; if
					// there is no NewDataSet element, dataSetRoot is null and this line throws.
					XmlNodeList rootNodeList = dataSetRoot.ChildNodes;

					rowNumber = rootNodeList.Count;
					// No rows means nothing to save, so null is returned before any schema is
					// fetched.
					if (rowNumber == 0)
					{
						return null;
					}

					// Build the table schema based on the xml
					if( tableName.ToUpper().Equals("SYS_TRI_SUBMISSION"))
					{
						// The submission table alone gets its schema with this key column list;
						// the name test above ignores case.
						string[] foreignKey = 
							{"FACILITY_KEY","TRI_SUBMISSION_IDENTIFIER","TRANSACTION_TYPE","STATUS"};
						newDataSet = DBA.GetTableSchema(tableName, foreignKey);
					}
					else
						newDataSet = DBA.GetTableSchema(tableName);
	     
					// Column metadata supplies the string sizes used for truncation below.
					tableMetadata = DBA.GetTableColumnSchema(tableName);
	     
					// Only the first row element's name is checked against tableName, and the
					// comparison below is case-sensitive.
					string tableNameNode  = rootNodeList.Item(0).Name;

					dataRow = new DataRow[rootNodeList.Count];
   
					//Create dataRow according to intermediate xml instance
					for (int i=0;i<rowNumber;i++)
					{
						// Rows are created up front but added only after all are filled, so a bad
						// column leaves the new table without partial rows.
						dataRow[i] = newDataSet.Tables[0].NewRow();
					}

					int size=0;
					// assign value for dataRow
					if (tableName == tableNameNode)
					{
						for (int i=0; i< rowNumber; i++)
						{
							XmlNode fieldNode = rootNodeList.Item(i);
							//Process the child nodes and put the values in the row
					
							for (int j=0; j<fieldNode.ChildNodes.Count; j++)
							{
								XmlNode fieldChildNode = fieldNode.ChildNodes.Item(j);
								string columnName = fieldChildNode.Name;
						
								// Each child element name must match a schema column; an unknown
								// element aborts the whole table.
								if (dataRow[i].Table.Columns[columnName] == null)
								{
									throw new Exception("Column name '" + columnName + "' doesn't exist in table '" + tableName + "'.");
								}
								// String columns are cut to the column size, and 9999 means no
								// limit. For example, with size 10, text of 12 characters keeps
								// its first 10. For other column types, blank text leaves the
								// column unset, because it cannot be converted.
								if ( dataRow[i].Table.Columns[columnName].DataType
									== System.Type.GetType("System.String" ) )
								{
									size = DBA.getColumnSize( tableMetadata, columnName );

									if (( size != 9999 ) && ( fieldChildNode.InnerText.Length > size))
										dataRow[i][columnName]= fieldChildNode.InnerText.Substring( 0, size );
									else
										dataRow[i][columnName] = fieldChildNode.InnerText;
								}
								//datetime can't be empty string 
								else if (fieldChildNode.InnerText.Trim() != ""  )
									dataRow[i][columnName] = fieldChildNode.InnerText;
							}
						}
					}
					else
					{
						// A stylesheet whose row elements are named differently from the target
						// table is rejected instead of being loaded into the wrong table.
						writeLog("ERROR", "Table Name specified in XSLT doesn't match the one specified in program!");
						throw new Exception("Table Name specified in XSLT doesn't match the one specified in program!");
					}

					for (int i=0;i<rowNumber;i++)
					{
						// Rows join the table only here, after every field has been assigned.
						newDataSet.Tables[0].Rows.Add(dataRow[i]);
					}
					return newDataSet;
			}
			catch( Exception ex )
			{
				// The full exception text is logged, but only the message travels upward, so the
				// caller's wrapped exception carries this message rather than the first stack
				// trace.
				writeLog("ERROR", ex.ToString());
				throw new Exception( ex.Message );
			}
		}

        //Log file is written to the log directory under the application base directory
		private void Log( string status, string message )
		{
			// Appends one entry per call: a blank line, a bracketed timestamp from DateTime.Now,
			// the status under the label Method, then the message; the file is opened and closed
			// each time.
			StreamWriter logWriter 
				= new StreamWriter(AppDomain.CurrentDomain.BaseDirectory+"log\\TRIMessageLog.txt", true);
			logWriter.WriteLine();
			logWriter.WriteLine("["+DateTime.Now+"]");
			logWriter.WriteLine("Method: "+ status);
			logWriter.WriteLine("Message: "+ message);
			logWriter.Close();
		}
	}
}
