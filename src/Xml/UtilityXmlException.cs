/*
 * Application exception whose message joins the given text and the inner exception's message with
 * a colon, so "Load" and "bad" give "Load:bad".
 */
using System;

namespace Node.DEAdapter.Xml
{
	public class UtilityXmlException:ApplicationException
	{
		public const string base_message="Utility Xml Exception";

		public UtilityXmlException(string message,Exception ex):base(message +":"+ ex.Message,ex)
		{
		}
	}
}
