using Node.DEAdapter.NodeBase.CDX;

namespace Node.DEAdapter.NodeBase.Manageable
{
	/// <summary>
	/// Same operations as IBizManager but without a requestor IP; NodePing takes a greeting, and
	/// Execute has no source argument.
	/// </summary>
	public interface INodeServices 
	{
		// attributes
		string EftGetUserID() ;
		string EftGetCredential();
		string EftGetAuthMethod();
		string EftGetURL();
		//Core services
		string NodePing(string hello);
		string Authenticate(string uid, string cred, string authMethod);
        string Query(string token,string source, string request,int rowId, int maxRows,string[] sqlParams);
		//Solicit is a special query, call other bank and return result o return URL
        string Solicit(string token, string returnURL,string request,string[] sqlParams);
		string Submit(string token, string transactionId, string dataflow, NodeDocument[] documents);
		string GetStatus(string token, string transid);
        string Execute(string token, string request, string[] sqlParams);
		//Via services
		string Notify(string token, string nodeAddress,string dataflow, NodeDocument[] documents);
		NodeDocument[] Download(string token, string transid, string  dataflow, NodeDocument[] documents);
		//Other services
		string[] GetServices(string token, string serviceType);
	}
}
