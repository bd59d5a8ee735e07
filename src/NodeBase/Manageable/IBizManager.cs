/*
 * Declares the node's business operations: ping, authentication, queries, solicit, submit, status,
 * execute, notify, download and service listing. Most methods take a token, and most also take the
 * requestor's IP.
 */
using Node.DEAdapter.NodeBase.CDX;

namespace Node.DEAdapter.NodeBase.Manageable
{
    public interface IBizManager
    {
        string NodePing();
        string Authenticate(string uid, string cred, string authMethod, string requestorIP);
        /// <summary>
        /// SQLQuery1 takes its SQL parameters as one string, while SQLQuery takes them as a string
        /// array.
        /// </summary>
        string SQLQuery1(string token, string source, string request, string sqlParams, string requestorIP);
        string SQLQuery(string token, string source, string request, string[] sqlParams, string requestorIP);
        /// <summary>
        /// Query adds rowId and maxRows to the SQLQuery arguments.
        /// </summary>
        string Query(string token, string source, string request, int rowId, int maxRows, string[] sqlParams, string requestorIP);
        string Solicit(string token, string returnURL, string request, string[] sqlParams, string requestorIP);
        string Submit(string token, string transactionId, string dataflow, NodeDocument[] documents, string requestorIP);
        string GetStatus(string token, string transid);
        string Execute(string token, string source, string request, string[] sqlParams);
        string Notify(string token, string nodeAddress, string dataflow, NodeDocument[] documents, string requestorIP);
        NodeDocument[] Download(string token, string transid, string dataflow, NodeDocument[] documents);
        string[] GetServices(string token, string serviceType, string requestorIP);
    }
}
