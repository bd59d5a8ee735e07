/*
 * Declares one Execute call that passes documents and a ProcParam to an implementation.
 */
using Node.Core.Document;
using Node.Core.Biz.Manageable.Parameters;

namespace Node.DEAdapter.NodeBase.Manageable
{
	public interface IDllManager
	{
		string Execute(string securityToken,string transid,string dataflow,NodeDocument[] documents,ProcParam param);
	}

}
