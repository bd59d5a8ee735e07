// Stand-in for the node host (Node.Core), which loads this plug-in: the submission contract, the
// document and the process parameters that the host hands to ServiceManager.Execute.
using System.IO;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.Document;

namespace Node.Core.Biz.Interfaces.Submit
{
	/// <summary>
	/// A submission process that the host runs for a dataflow.
	/// </summary>
	public interface IProcess
	{
		string Execute(string securityToken, string transid, string dataflow, NodeDocument[] documents, ProcParam param);
	}
}

namespace Node.Core.Document
{
	/// <summary>
	/// A document of a submission: its file name and content.
	/// </summary>
	public class NodeDocument
	{
		public string name;
		public Stream Stream;
	}
}

namespace Node.Core.Biz.Manageable.Parameters
{
	/// <summary>
	/// What the host knows of the running process.
	/// </summary>
	public class ProcParam
	{
		public string TransactionID;
		public string OpLogID;
	}
}
