/*
 * Declares a log whose file name can be set and read, and which messages can be appended to.
 */
namespace Node.DEAdapter.Manageable
{
	public interface IBaseLog
	{
        void EftSetLogName(string filename);
		bool EftAppend(string message);
        string EftGetLogName();           
	}
}
