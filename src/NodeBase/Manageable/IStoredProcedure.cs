/*
 * Declares a stored procedure's name and parameter list, value lists built from one string or an
 * array, a settable temp file name, and schema, channel and stylesheet strings.
 */
using System.Collections;
namespace Node.DEAdapter.NodeBase.Manageable
{
	public interface IStoredProcedure
	{
        ArrayList EftGetParametersList();

        ArrayList EftGetParametersValueList(string parameters);

        ArrayList EftGetParametersValueList(string[] parameters);

        void EftSetTmpFileName(string name);

        string EftGetName();

        string EftGetTmpFileName();

        string EftGetFinalSchema();

        string EftGetChannel();

        string EftGetStyleSheet();
	}
}
