// Stand-in for SQL Server: the start of the TDS listener. It is not SQL Server; it answers the
// TDS requests of System.Data.SqlClient on 127.0.0.1 and runs their SQL through SQLite, one file
// per database name. See README.md.
//   mono SqlServer.exe --port 14330 --data <folder> [--init NAME=script.sql ...]
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
	/// <summary>
	/// Listens on 127.0.0.1 and serves each connection on a thread of its own.
	/// </summary>
	public class TdsServer
	{
		private TcpListener listener;
		private string folder;
		private Thread acceptThread;

		/// <summary>
		/// A server over the databases in folder; port 0 takes a free port.
		/// </summary>
		public TdsServer(int port, string folder)
		{
			this.folder = folder;
			Directory.CreateDirectory(folder);
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public int Port
		{
			get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// Runs a script into the database when the database is new; batches are separated by
		/// lines that hold only GO.
		/// </summary>
		public void Init(string database, string scriptFile)
		{
			if (File.Exists(SqliteEngine.FileOf(folder, database)))
				return;
			SqliteEngine engine = new SqliteEngine(folder, database);
			try
			{
				foreach (string batch in SqliteEngine.SplitScript(File.ReadAllText(scriptFile)))
					engine.Execute(batch, null, null);
			}
			finally
			{
				engine.Close();
			}
		}

		public void Start()
		{
			listener.Start();
			acceptThread = new Thread(Accept);
			acceptThread.IsBackground = true;
			acceptThread.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		private void Accept()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				TdsSession session = new TdsSession(client, folder);
				Thread thread = new Thread(session.Run);
				thread.IsBackground = true;
				thread.Start();
			}
		}

		public static int Main(string[] args)
		{
			int port = 14330;
			string folder = "data";
			ArrayList inits = new ArrayList();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);
				else if (args[i] == "--data")
					folder = args[i + 1];
				else if (args[i] == "--init")
					inits.Add(args[i + 1]);
				else
				{
					Console.Error.WriteLine("usage: SqlServer.exe --port N --data FOLDER [--init NAME=script.sql ...]");
					return 2;
				}
			}
			TdsServer server = new TdsServer(port, folder);
			foreach (string init in inits)
			{
				int eq = init.IndexOf('=');
				server.Init(init.Substring(0, eq), init.Substring(eq + 1));
			}
			server.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + server.Port + ", databases in " + Path.GetFullPath(folder));
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
