/*
 * Declares a service that lists IStoredProcedure objects and runs a stored procedure with string,
 * array, temp-file or row-range XML arguments.
 */
namespace Node.DEAdapter.NodeBase.Manageable
{
	public interface ISqlQueryService
	{
        IStoredProcedure[] EftGetStoredProcedure();

        void EftExcuteStoredProcedure(string parameters);
        
        void EftExcuteStoredProcedure(string[] parameters);

        void EftExcuteStoredProcedure(string[] parameters, string[] tmpFiles);

        string EftExcuteStoredProcedureXML(string[] parameters, int rowId, int maxRows);
	}
}
