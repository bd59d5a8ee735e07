using System;
using System.IO;
using Node.Core.Biz.Interfaces.Submit;
using Node.Core.Biz.Manageable.Parameters;
using Node.Core.Document;
using Node.DEAdapter;
using Node.DEAdapter.NodeBase.Config;

namespace Node.DEAdapter.Examples
{
	/// <summary>
	/// Does the node host's part for a TRI submission: loads the node configuration, wraps each
	/// XML file named on the command line in a NodeDocument and runs ServiceManager through
	/// IProcess.
	///   mono TriSubmit.exe submission.xml [more.xml ...]
	/// </summary>
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: TriSubmit.exe submission.xml [more.xml ...]");
				return 2;
			}
			ClsConfig config = ClsConfig.EftGetInstance();
			if (!config.EftInit(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "node.config")) || !config.EftParseAll())
			{
				Console.Error.WriteLine("The node configuration could not be loaded; see ExceptionLog.txt.");
				return 1;
			}

			NodeDocument[] documents = new NodeDocument[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				documents[i] = new NodeDocument();
				documents[i].name = Path.GetFileName(args[i]);
				documents[i].Stream = File.OpenRead(args[i]);
			}
			ProcParam param = new ProcParam();
			param.TransactionID = "_" + Guid.NewGuid();
			param.OpLogID = DateTime.Now.Ticks.ToString();

			IProcess process = new ServiceManager();
			Console.WriteLine(process.Execute("token", param.TransactionID, "TRI", documents, param));
			foreach (NodeDocument document in documents)
				document.Stream.Close();
			return 0;
		}
	}
}
