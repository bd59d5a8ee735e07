/*
 * Holds the shared constants of the adapter: byte keys and selector values, database names, web
 * method names, status texts, error messages and document type labels. The byte constants form a
 * single sequence from 0 to 29 across both the Key and Value names, so no two of them share a
 * number. Other classes refer to these by name, for example when choosing a stored procedure class
 * or a database.
 */
namespace Node.DEAdapter.NodeBase.Phrase
{
	/// <summary>
	/// This class defines the constants used in the Data Exchange Adapter.
	/// </summary>
	public class ClsPhrase
	{
		/// <summary>
		/// These are const, so callers compile the numbers into their own code; renumbering a key
		/// means rebuilding every assembly that uses it, and each key must stay unique within the
		/// byte range.
		/// </summary>
		public const byte KeyAppRoot = 0;
		public const byte KeySystemConfig = 1;
		public const byte KeySession = 2;
		public const byte KeyConfigFileName = 3;
		public const string TokenExpire = "TokenExpire";
		public const string TokenLifeMinutes = "TokenLifeMinutes";
		public const byte KeyConnectStr = 4;
		public const byte KeyDBType = 5;
		/// <summary>
		/// ClsStoredProcedureAdapter compares the configured database type byte against these three
		/// values to create the SQL Server, Oracle or OLE DB procedure class; a byte that matches
		/// none of them leaves the result null.
		/// </summary>
		public const byte ValueOracle = 6;
		public const byte ValueMSSql = 7;
		public const byte ValueOther = 8;
		/// <summary>
		/// Names passed to ClsDBAdapter.EftGetDB to pick a database; ClsNotification passes dbNode
		/// when it stores notifications.
		/// </summary>
		public const string dbBiz = "Biz";
		public const string dbNode = "Node";
		public const byte KeyBizMode = 9;
		public const byte ValueByBizTalk = 10;
		public const byte ValueByWebMethod = 11;
		public const byte KeyBizDllName = 12;
		public const byte KeyBizClassName = 13;
		public const byte KeyWebMethodMapHash = 14;
		/// <summary>
		/// Because each web method name is a const string, a caller can use it directly as a switch
		/// case label.
		/// </summary>
		public const string webMethodPing = "NodePing";
		public const string webMethodAuth = "Authenticate";
		public const string webMethodSubmit = "Submit";
		public const string webMethodGetStatus = "GetStatus";
		public const string webMethodQuery = "Query";
		public const string webMethodSQLQuery = "SQLQuery";
		public const string webMethodSQLQuery1="SQLQuery1";
		public const string webMethodSQLExecute="Execute";
		public const string webMethodNotify = "Notify";
		public const string webMethodDownload="Download";
		public const string webMethodSolicit="Solicit";
		public const string webMethodGetServices="GetServices";
		public const string webMethodVerifyToken="VerifyToken";
		public const string webMethodGetTransID="GetTransactionID";
		public const byte KeyCurrentSchemaVer = 15;
		public const byte KeyCurrentSchemaLocation = 16;
		public const byte KeyCurrentSchemaMapper = 17;
		public const byte KeySqlQuerySvcsNodes = 18;
		public const string ValueGetFacilityByChangeDate = "GetFacilityByChangeDate";
		public const string EventNotify="http://www.exchangenetwork.net/node/event";
		public const string StatusNotify="http://www.exchangenetwork.net/node/status";
		public const string QueryNotify="http://www.exchangenetwork.net/node/query";
		public const byte KeyCdxDocUriPrefix=19;
		public const byte KeyDataSet=20;
		public const byte KeyProxyUrl=21;
		public const byte KeyProxyUserID=22;
		public const byte KeyProxyPassword=23;
		public const byte KeyTransPrefix=24;
		public const byte KeyWebServices=25;
		public const byte KeyAuthenticate=26;
		public const byte KeyServiceType=27;
		public const byte KeyDLLSetting=28;
		public const byte KeyNodeSetting=29;

		public const string CLIENT_HOST_IP = "192.168.0.1";
		/// <summary>
		/// The CM_ values are status and mode texts; the trailing comments name the response status
		/// that two of them belong to.
		/// </summary>
		public const string CM_FAILED="Failed";
		public const string CM_COMPLETED="Completed";
		public const string CM_ERROR="ERROR";
		public const string CM_ACCEPTED = "Accepted";  // Within SubmissionResponseStatus
		public const string CM_PROCESSING="Processing";
		public const string CM_RECEIVED = "Received";  // Within ImportStatusResponseStatus
		public const string CM_PENDING="Pending";
		public const string CM_PROCESSED="Processed";
		public const string CM_REMOTE_TOKEN="Get Token From Remote Server";
		public const string CM_LOCAL_TOKEN="Get Token From Local";
		/// <summary>
		/// The E_ values are fixed message texts; as const strings they are copied into each
		/// assembly that uses them, so changing one takes effect there only after a rebuild.
		/// </summary>
		public const string E_UnknownUser = "User authentication failed.";
		public const string E_Query = "The supplied database logic failed.";
		public const string E_TransactId = "A transaction Id could not be found.";
		public const string E_UnknownMethod = "The requested mehtod is not suppored.";
		public const string E_ServiceUnavailable = "The requested service is unavailable.";
		public const string E_AccessDenied = "The operation could not be performed due to lack of privilege.";
		public const string E_InvalidToken = "The security token is invalid.";
		public const string E_TokenExpired = "The security Token has expired.";
		
		public const string E_FileNotFound = "The requested file could not be located.";
		public const string E_ValidationFailed = "DET validation error.";
		public const string E_ServerBusy = "The service is too busy to handle the request at this time, please try later.";
		public const string E_RowIdOutofRange = "The rowId parameter is out of range.";
		public const string E_FeatureUnsupported = "The requested feature is not supported.";
		public const string E_VersionMismatch = "The request is a different version of the protocal.";
		public const string E_InvalidFileName = "The name element in the nodeDocument structure is invalid.";
		public const string E_InvalidFileType = "The type element in the nodeDocument structure is invalid or not supported.";
		public const string E_InvalidDataFlow = "The dataflow element in a request message is not supported.";
		public const string E_InvalidParameter = "One of the input parameters in invalid.";
		public const string E_InternalError = "An unrecoverable error occurred during processing the request.";
		public const string E_InvalidSQL = "Syntax error in the SQL statement.";
		public const string E_AuthMethod = "The authentication method is not supported.";
		public const string E_AccessRight = "User privilege is insufficient for the operation.";
		public const string E_FAILED = "Process Failed.";
		/// <summary>
		/// Document type labels with their exact casing; a case-sensitive comparison must match
		/// these spellings.
		/// </summary>
		public const string TYPE_XML = "XML";
		public const string TYPE_FLAT = "Flat";
		public const string TYPE_BIN = "Bin";
		public const string TYPE_ZIP = "ZIP";
		public const string TYPE_OTHER = "OTHER";

	}
}
