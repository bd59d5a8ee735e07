/*
 * Declares a service that reports a DLL name and a class name, runs queries in three forms and
 * accepts submitted documents.
 */
using Node.DEAdapter.NodeBase.CDX;
namespace Node.DEAdapter.NodeBase.Manageable
{
	public interface IDllQueryService
	{
		string EftGetDllName();

		string EftGetClassName();

        void EftQueryDll(string request, string[] parameters);

        void EftQueryDll(string request, string[] parameters, string[] tmpFiles);

        string EftQueryDllXML(string request, string[] parameters, int rowId, int maxRows);

        void EftSubmit(string transid, string dataflow, NodeDocument[] documents);
	}
}
