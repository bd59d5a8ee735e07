/*
 * Declares keyed get, set and remove, a context setter and two log-writing methods.
 */
namespace Node.DEAdapter.Manageable
{
	public interface IBaseClass
	{
		//internal methods
		object EftGet(object aKey);
		void EftRemove(object aKey);
		bool EftSet(object aKey, object aValue); 
		bool EftSetContext(ClsBaseContext context); 
		//write log methods
		bool EftLogException(string msg);
		bool EftLogMessage(string msg);
	}
}
