using System;

namespace Node.DEAdapter.Manageable
{
	/// <summary>
	/// The context every manageable object and page starts with: the keys and values that EftSet
	/// and EftGet keep through ClsBaseContext.
	/// </summary>
	[Serializable]
	public class ClsContext : ClsBaseContext
	{
		public ClsContext() : base()
		{
		}
	}
}
