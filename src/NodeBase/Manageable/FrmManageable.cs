/*
 * Page base that wires the shared message and exception log instances into each page instance at
 * construction.
 */
using Node.DEAdapter.NodeBase.Log;

namespace Node.DEAdapter.NodeBase.Manageable
{
	public class FrmManageable : Node.DEAdapter.Manageable.FrmManageable
	{
		public FrmManageable():base()
		{
			EftSetMessageLog(ClsMessageLog.EftGetLogInstance());
			EftSetExceptionLog(ClsExceptionLog.EftGetLogInstance());
		}
	}
}
