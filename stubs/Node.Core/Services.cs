// Stand-in for the node host (Node.Core): its operation log, its e-mail settings and sender, and
// the operations with their alert receivers. Settings come from the running program's
// appSettings (EmailServerHost, EmailServerPort, EmailServerUserID, EmailServerPassword, and
// "<operation>.EmailReceivers").
using System;
using System.Configuration;
using System.Net;
using System.Net.Mail;

namespace Node.Core.Biz.Interfaces.Logging
{
	/// <summary>
	/// The host's operation log; each entry goes to the standard error of the running program.
	/// </summary>
	public class Logging
	{
		public void UpdateOperationLog(string opLogId, string status, string message, string operationName, bool isError)
		{
			Console.Error.WriteLine("[" + DateTime.Now + "] " + operationName + " " + opLogId + " " + status + ": " + message);
		}
	}
}

namespace Node.Core.API
{
	/// <summary>
	/// The host's mail server settings.
	/// </summary>
	public class SystemConfiguration
	{
		public string GetEmailServerHost()
		{
			return ConfigurationManager.AppSettings["EmailServerHost"];
		}

		public int GetEmailServerPort()
		{
			string port = ConfigurationManager.AppSettings["EmailServerPort"];
			return port == null ? 25 : int.Parse(port);
		}

		public string GetEmailServerUserID()
		{
			return ConfigurationManager.AppSettings["EmailServerUserID"];
		}

		public string GetEmailServerPassword()
		{
			return ConfigurationManager.AppSettings["EmailServerPassword"];
		}
	}

	/// <summary>
	/// A mail that Send hands to the mail server.
	/// </summary>
	public class Email
	{
		public string Host;
		public int Port;
		public string UserName;
		public string Password;
		public string Subject;
		public string ToList;
		public string Sender;
		public string Body;

		public void Send()
		{
			SmtpClient client = new SmtpClient(Host, Port);
			if (UserName != null)
				client.Credentials = new NetworkCredential(UserName, Password);
			MailMessage mail = new MailMessage();
			mail.From = new MailAddress(ConfigurationManager.AppSettings["EmailServerUserID"] ?? "node@localhost", Sender);
			mail.To.Add(ToList);
			mail.Subject = Subject;
			mail.Body = Body;
			client.Send(mail);
		}
	}
}

namespace Node.Core.Biz.Objects
{
	/// <summary>
	/// A node operation and who is told when it fails.
	/// </summary>
	public class Operation
	{
		private string name;

		public Operation(string name)
		{
			this.name = name;
		}

		public string EmailReceivers
		{
			get { return ConfigurationManager.AppSettings[name + ".EmailReceivers"]; }
		}
	}
}
