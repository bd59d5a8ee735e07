/*
 * Stores each inbound TRI document and loads it into the TRI database. Execute rewinds and parses
 * each document's stream, saves the XML text to NODE_FILE_CABIN through SaveToFileCabin, and
 * detects the schema version from the namespace declaration. It then passes the XML and version to
 * TransferXmlToDB. The transaction ID is set at the start of Execute and read later by
 * SaveToFileCabin, so that assignment must come before the loop. GetDBAdapter picks an adapter
 * class from the configured provider name, and SendEmail builds a failure mail from system
 * settings.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Configuration;
using Node.Core.Document;
using Node.Core.Biz.Interfaces.Logging;
using Node.Core.Biz.Objects;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.API;
using Node.DEAdapter.DB;
using Node.DEAdapter.NodeBase.XML;
using Node.DEAdapter.NodeBase.Data.Log;

namespace Node.DEAdapter
{
	public class ServiceManager : Node.Core.Biz.Interfaces.Submit.IProcess
	{
        #region Fields

        /// <summary>
        /// Holds the array from the latest Execute call; each call replaces it.
        /// </summary>
        private NodeDocument[] triDocs = null;
        private ClsLogTransaction transLog = new ClsLogTransaction();

        /// <summary>
        /// Backing field for transactionId; SaveToFileCabin writes it into TRANS_ID.
        /// </summary>
        private string transId = null;
        public string transactionId
        {
            get { return transId; }
            set { transId = value; }
        }

	    public ServiceManager(){}

        Logging logger = new Logging();

        #endregion

        #region Methods
        /// <summary>
        /// The Service Execution Process.
        /// </summary>
        /// <param name="securityToken">the token for this service</param>
        /// <param name="transid">parameters for this service</param>
        /// <param name="dataflow">parameters for this service</param>
        /// <param name="documents">the inbound document</param>
        /// <param name="param">the process parameters</param>
        /// <returns>the parameters for specific service</returns>
        public string Execute(string securityToken, string transid, string dataflow, NodeDocument[] documents, ProcParam param)
        {
            // The ID comes from param.TransactionID rather than the transid argument, and it is
            // the value returned on success.
            this.transactionId = param.TransactionID;
            triDocs = documents;
            try
            {
                foreach (NodeDocument doc in triDocs)
                {
                    XmlDocument xmldom = new XmlDocument();
                    // Rewinding lets the load start at the first byte even if the stream was read
                    // earlier; a non-seekable stream is read from its current position.
                    if (doc.Stream.CanSeek)
                        doc.Stream.Position = 0;
                    xmldom.Load(doc.Stream);
                    String xmlInst = xmldom.OuterXml;
                    // The file is saved before the version check, so a document with an unknown
                    // version is still stored in the cabin.
                    this.SaveToFileCabin(xmlInst, doc.name, dataflow);

                    String version = String.Empty;
                    if (xmlInst.IndexOf("xmlns:TRI=\"http://www.exchangenetwork.net/schema/TRI/1_2\"") != -1)
                        version = "1_2";
                    else if (xmlInst.IndexOf("xmlns:TRI=\"http://www.exchangenetwork.net/schema/TRI/2\"") != -1)
                        version = "2_0";
                    else if (xmlInst.IndexOf("xmlns:TRI=\"http://www.exchangenetwork.net/schema/TRI/3\"") != -1)
                        version = "3_0";
                    else if (xmlInst.IndexOf("xmlns:TRI=\"http://www.exchangenetwork.net/schema/TRI/4\"") != -1)
                        version = "4_0";
                    // An unknown version stops the loop at once: later documents are not
                    // processed, and earlier ones stay saved and transferred.
                    if (version == String.Empty)
                    {
                        logger.UpdateOperationLog(param.OpLogID, "ERROR", "Input XML version is not found", "TRISubmit", true);
                        return "Error occurred!";
                    }

                    // Both arguments use the "TRI" key, so the transfer gets two separate adapters
                    // on the same connection string.
                    TransferXmlToDB transfer = new TransferXmlToDB(GetDBAdapter("TRI"), GetDBAdapter("TRI"), xmlInst);
                    transfer.Version = version;
                    transfer.transactionId = this.transactionId;
                    transfer.AssignDataToTables();
                }

                return this.transactionId;
            }
            catch (Exception ex)
            {
                // Any exception from any document ends the whole call; the caller tells failure
                // from success only by the returned string.
                logger.UpdateOperationLog(param.OpLogID, "ERROR", ex.Message + "[" + ex.StackTrace + "]", "TRISubmit", true);
                return "TRI Submission failed!";
            }
        }
        /// <summary>
        /// To get the dbadapter from Web.Config to maintain dataset.
        /// </summary>
        /// <param name="key">connection string name</param>
        /// <returns></returns>
        private IDBAdapter GetDBAdapter(string key)
        {
            IDBAdapter adapter = null;
            // Both values come from the connection string entry named by key.
            string connectionString = ConfigurationManager.ConnectionStrings[key].ConnectionString;
            string providerName = ConfigurationManager.ConnectionStrings[key].ProviderName;
            if (connectionString == null)
                return adapter;

            // Provider names must match exactly; any other value, including an empty one, falls
            // back to the OLE DB adapter.
            if (providerName == "System.Data.SqlClient")
                adapter = new SQLDBAdapter(connectionString);
            else if (providerName == "System.Data.OracleClient")
                adapter = new OracleDBAdapter(connectionString);
            else
                adapter = new OleDBAdapter(connectionString);

            return adapter;
        }

        /// <summary>
        /// To save the submission file in NODE_FILE_CABIN
        /// </summary>
        /// <param name="xmlInst">xml file</param>
        /// <param name="fileName">file name</param>
        /// <param name="dataflow">dataflow name</param>
        private void SaveToFileCabin(string xmlInst, string fileName, string dataflow)
        {
            IDBAdapter adapter = GetDBAdapter("node");
            //To select the information from SYS_SEQUENCE_NO
            string strSQL = "select * from SYS_SEQUENCE_NO where table_name = 'NODE_FILE_CABIN'";
            DataSet ds = new DataSet();
            adapter.GetDataSet("SYS_SEQUENCE_NO", strSQL, ds);

            //To insert a new row in NODE_FILE_CABIN
            strSQL = "select * from NODE_FILE_CABIN where 1 = -1";
            // The condition 1 = -1 matches no rows, so this fill brings only the column schema,
            // giving an empty table for the new row.
            adapter.GetDataSet("NODE_FILE_CABIN", strSQL, ds);
            //To modify the sequence number in SYS_SEQUENCE_NO
            // Table order follows the fill order: index 0 is SYS_SEQUENCE_NO and index 1 is
            // NODE_FILE_CABIN.
            DataTable sequenceTable = ds.Tables[0];
            DataRow sequenceRow = sequenceTable.Rows[0];
            // The new file ID is the last used number plus one; for example, 41 gives FILE_ID 42,
            // and the sequence row is updated to 42.
            int iNum = int.Parse(sequenceRow["LAST_USED_NUMBER"].ToString()) + 1;
            sequenceRow["LAST_USED_NUMBER"] = iNum;

            DataTable cabinTable = ds.Tables[1];
            DataRow cabinRow = cabinTable.NewRow();
            cabinRow["FILE_ID"] = iNum;
            cabinRow["TRANS_ID"] = transactionId;
            cabinRow["FILE_NAME"] = fileName;
            cabinRow["FILE_TYPE"] = "xml";
            cabinRow["STATUS_CD"] = "Submit";
            cabinRow["DATAFLOW_NAME"] = dataflow;
            cabinRow["SUBMIT_DTTM"] = DateTime.Now;

            // The content is kept as UTF-8, and FILE_SIZE holds its byte count.
            byte[] content = Encoding.UTF8.GetBytes(xmlInst);
            cabinRow["FILE_CONTENT"] = content;
            cabinRow["FILE_SIZE"] = content.Length;
            cabinRow["CREATED_DTTM"] = DateTime.Now;
            cabinRow["CREATED_BY"] = "admin";
            cabinRow["UPDATED_DTTM"] = DateTime.Now;
            cabinRow["UPDATED_BY"] = "admin";

            cabinTable.Rows.Add(cabinRow);

            // The cabin row is written first and the sequence number second, both through the same
            // adapter.
            adapter.UpdateDataSet("NODE_FILE_CABIN", ds);
            adapter.UpdateDataSet("SYS_SEQUENCE_NO", ds);

            adapter.Close();
        }

        /// <summary>
        /// To send an Alert when submission is failed.
        /// </summary>
        /// <param name="message">Alerting message</param>
        /// <param name="opName">operation name</param>
        /// <param name="subject">mail subject</param>
        private void SendEmail(string message, string opName, string subject)
        {
            // Server settings come from SystemConfiguration, and the recipients are those of the
            // operation named by opName.
            SystemConfiguration config = new SystemConfiguration();
            Email email = new Email();
            email.Host = config.GetEmailServerHost();
            email.Port = config.GetEmailServerPort();
            email.UserName = config.GetEmailServerUserID();
            email.Password = config.GetEmailServerPassword();

            Operation operation = new Operation(opName);
            email.Subject = subject;
            email.ToList = operation.EmailReceivers;
            email.Sender = "SYMERIX TRI Node";
            // The body places the message after a fixed heading and ends it with a period.
            email.Body = "TRI Submission Failed:\r\n\r\n  " + message + ".";
            email.Send();
        }

        #endregion

    }
}
