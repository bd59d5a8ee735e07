using System;
using System.IO;
using System.Text;
using System.Xml; 
using System.Xml.Schema;

namespace Node.DEAdapter.Xml
{
	/// <summary>
	/// Helpers for escaping, formatting and validating xml.
	/// </summary>
	public class XmlUtility
	{
		string validateMessage = "";
    
		public XmlUtility()
		{
		}

        /// <summary>
        /// Replace '&lt;' by '&amp;lt;' etc to generate an XML document
        /// </summary>
        /// <param name="content"></param>
        /// <returns>string</returns>
		public static string replaceByEntityRef(string content)
		{
			// Ampersands must be escaped first, otherwise the entities added later would be
			// escaped again: "<" would end up as "&amp;lt;" instead of "&lt;".
			lock(content)
			{
				//note that the order is significant
				content = content.Replace("&", "&amp;");
				content =  content.Replace("<", "&lt;");
				content = content.Replace(">", "&gt;");
				content = content.Replace("\"", "&quot;");
				content = content.Replace("'", "&apos;");
			}

			return content;
		}


        /// <summary>
        /// Replace '&amp;lt;' by '&lt;' etc. for XsltTransform
        /// </summary>
        /// <param name="content"></param>
        /// <returns>string</returns>
		public static string replaceByCharacter(string content)
		{
			// Ampersands are restored last, so "&amp;lt;" becomes "&lt;" rather than being decoded
			// twice into "<".
			lock(content)
			{
				//note that the order is significant
				content = content.Replace("&lt;", "<");
				content = content.Replace("&gt;", ">");
				content = content.Replace("&quot;", "\""); 
				content = content.Replace("&apos;", "'");
				content = content.Replace("&amp;", "&");
			}
			return content;
		}

        /// <summary>
        /// generate xml date format, y-m-d
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns>string</returns>
		public static string toXmlDate(DateTime dateTime)
		{
			// Month and day are zero-padded to two digits, so month 3, day 7 gives "-03-07". The
			// year is written as is.
			string strXmlDate = "";
			
			strXmlDate = dateTime.Year + "-";
			if (dateTime.Month > 9)
				strXmlDate += dateTime.Month + "-";
			else
				strXmlDate += "0" + dateTime.Month + "-";
			
			if (dateTime.Day > 9)
				strXmlDate += dateTime.Day;
			else
				strXmlDate += "0" + dateTime.Day;

			return strXmlDate;
		}


        /// <summary>
        /// generate xml time format, h:m:s
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns>string</returns>
		public static string toXmlTime(DateTime dateTime)

		{
			// Uses the 24-hour clock with each part padded to two digits, for example 7:05:09
			// gives "07:05:09".
			string xmlTime = "";
			if (dateTime.Hour > 9)
				xmlTime += dateTime.Hour + ":";
			else
				xmlTime += "0" + dateTime.Hour + ":";
			if (dateTime.Minute > 9)
				xmlTime += dateTime.Minute + ":";
			else
				xmlTime += "0" + dateTime.Minute + ":";
			if (dateTime.Second > 9)
				xmlTime += dateTime.Second;
			else
				xmlTime += "0" + dateTime.Second;

			return xmlTime;
		}

        /// <summary>
        /// generate xml datetime format
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns>string</returns>
		public static string toXmlDateTime(DateTime dateTime)
		{
			string xmlDateTime = "";
			// Date and time are joined with the "T" separator of xs:dateTime.
			xmlDateTime = toXmlDate(dateTime) + "T" + toXmlTime(dateTime);
			return xmlDateTime;
		}

        /// <summary>
        /// return an xml string from xml doucment
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="indentation"></param>
        /// <returns>string</returns>
		public static string toXmlString( XmlDocument xmlDocument, int indentation )
		{
			// '\0' means no quote character is set, so the writer keeps its default double quote.
			return toXmlString( xmlDocument, indentation , '\0');
		}


        /// <summary>
        /// return an xml string from xml doucment
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="indentation"></param>
        /// <param name="quoteChar"></param>
        /// <returns>string</returns>
		public static string toXmlString(XmlDocument xmlDocument, int indentation, char quoteChar)
		{
			string xmlString = "";
			StringBuilder stringBuilder = new StringBuilder();
			StringWriter stringWriter = new StringWriter(stringBuilder);
			XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);

			xmlWriter.Formatting = Formatting.Indented;

			xmlWriter.Indentation = indentation;
			if (quoteChar != '\0')
				xmlWriter.QuoteChar = quoteChar;
			xmlDocument.WriteTo(xmlWriter);
			// The builder is read before the writers close. Indentation counts indent characters
			// per level.
			xmlString = stringBuilder.ToString();
			xmlWriter.Close();
			stringWriter.Close();
			return xmlString;
		}

        /// <summary>
        /// return the validation message for xml validation
        /// </summary>
        /// <returns>string</returns>
		public string ValidateMessage
		{
			get
			{
				return validateMessage;
			}
		}

        /// <summary>
        /// return the well formation check result
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>bool</returns>
		public bool CheckWellFormed( string xml )
		{
			try
			{
				XmlDocument reader = new XmlDocument();
				reader.XmlResolver = null;
				reader.LoadXml(xml);
				return true;
			}
			catch( Exception  ex )
			{
				// Replaces any earlier message with the parse error.
				validateMessage = "Not a well formed xml instance: " + ex.Message;
				return false;
			}
		}

        /// <summary>
        /// return the validation check result
        /// </summary>
        /// <param name="xml"></param>
        /// <returns>bool</returns>
		public bool CheckValidation( string xml )
		{
			if( !CheckWellFormed( xml ))
				return false;

			// Messages from the event handler accumulate from here. Any non-blank message makes
			// the result false.
			validateMessage = "";
			try
			{
				System.IO.StringReader strReader = new System.IO.StringReader(xml);
				XmlTextReader reader = new XmlTextReader(strReader);
				reader.XmlResolver = null;

				XmlValidatingReader xValidator = new XmlValidatingReader( reader );
				xValidator.XmlResolver = null;
				// Auto validates against whatever DTD or schema the document itself declares. With
				// resolvers off, external ones are not fetched.
				xValidator.ValidationType = System.Xml.ValidationType.Auto;
				xValidator.ValidationEventHandler += new ValidationEventHandler(xValidator_ValidationEventHandler);
				while( xValidator.Read() )
				{
					;
				}
				xValidator.Close(); 
				if( validateMessage.Trim().Equals( "" ) )
					return true;
				else
					return false;
			}
			catch( Exception ex )
			{				
				validateMessage += ex.Message;
				return false;
			}
		}


        /// <summary>
        /// xml file validity check. 
        /// </summary>
        /// <param name="xml">xml string</param>
        /// <param name="schema">validated xml schame</param>
        /// <returns>bool</returns>
		public bool CheckValidation( string xml, string schema )
		{
			XmlSchemaUtility xsu = new XmlSchemaUtility();
			XmlSchema xScheman = xsu.GetXmlSchema( schema );
			return CheckValidation( xml, xScheman );
		}

        /// <summary>
        /// xml file validity check against an XmlSchema object.
        /// </summary>
        /// <param name="xml">xml string</param>
        /// <param name="schema">validated xml schame</param>
        /// <returns>bool</returns>
		public bool CheckValidation( string xml, System.Xml.Schema.XmlSchema schema )
		{
			//xml well formedness test
			if (!CheckWellFormed(xml))
				return false;

			validateMessage = "";
			try
			{
				System.IO.StringReader strReader = new System.IO.StringReader(xml);
				XmlTextReader reader = new XmlTextReader(strReader);
				XmlValidatingReader xValidator = new XmlValidatingReader(reader);
				xValidator.Schemas.Add(schema);
				// Validates against the supplied schema, and errors are gathered through the same
				// handler; the readers keep their resolvers, without which the schema goes unused.
				xValidator.ValidationType = System.Xml.ValidationType.Schema;
				xValidator.ValidationEventHandler += new ValidationEventHandler(xValidator_ValidationEventHandler);
				while (xValidator.Read())
				{
					;
				}
				xValidator.Close(); 

				if( validateMessage.Trim().Equals( "" ) )
					return true;
				else
					return false;
			}
			catch( Exception ex )
			{				
				validateMessage += ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Messages are appended with no separator between them.
		/// </summary>
		private void xValidator_ValidationEventHandler(object sender, ValidationEventArgs e)
		{
			validateMessage += e.Message;
		}
	}
}
