/*
 * Declares a smaller set of node calls: ping, authentication, query, download, solicit and status.
 * Every method except NodePing and Authenticate takes a security token as its first argument.
 */
using Node.DEAdapter.NodeBase.CDX;

namespace Node.DEAdapter.NodeBase.Manageable
{
	public interface IWSQueryService
	{
		/// <summary>
		/// Core Services
		/// </summary>
		string NodePing(string hello);
		string Authenticate(string userId,    string password,    string  authMethod);
        /// <summary>
        /// As in IBizManager.Query, rowId and maxRows come after source and request.
        /// </summary>
        string Query(string securityToken, string source, string request,
			int rowId, int maxRows, string[] parameters);
		/// <summary>
		/// Via Service
		/// </summary>   
        NodeDocument[] Download(string securityToken, string transactionId,
			string dataflow, NodeDocument[] documents);
		/// <summary>
		/// Others
		/// </summary>
        string Solicit(string securityToken,string returnURL,string request,string[] parameters);
		string GetStatus(string securityToken, string transactionId);

    }
}
