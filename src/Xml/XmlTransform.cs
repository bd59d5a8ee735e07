/*
 * Applies an XSLT stylesheet to XML input and returns the output as a string. Each stream or
 * string overload reads or parses its input and hands it on, until the XmlDocument overload runs
 * the transform on the document element.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace Node.DEAdapter.Xml
{
	public class XmlTransform
	{
		public XmlTransform()
		{
		}
		
		public string Transform(XmlDocument doc, string xsltSource) 
		{
			StringReader xsltReader = new StringReader(xsltSource);
			XmlTextReader xsltXmlReader = new XmlTextReader(xsltReader);
			// A null resolver stops the stylesheet reader from fetching external resources such as
			// DTDs.
			xsltXmlReader.XmlResolver = null;

			StringWriter strWriter=new StringWriter();
			XmlTextWriter xmlWriter=new XmlTextWriter(strWriter);

			XmlElement elem= doc.DocumentElement;
			XPathNavigator nav=elem.CreateNavigator();

			XslTransform xf=new XslTransform();
			xf.Load(xsltXmlReader,null,null);
			xf.Transform(nav,null,xmlWriter,null);
			return strWriter.ToString();
		}

		public string Transform(string xmlSource, string xsltSource) 
		{
			// Only this overload returns null for a null input. The stream overloads read their
			// streams to the end first, and a null stream fails in the StreamReader.
			if (xmlSource == null || xsltSource == null)
				return null;
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.LoadXml(xmlSource);
			return Transform(doc, xsltSource);
		}

		public string Transform(string xmlSource, Stream xsltSource) 
		{
			StreamReader reader = new StreamReader(xsltSource);
			return Transform(xmlSource, reader.ReadToEnd());
		}

		public string Transform(Stream xmlSource, Stream xsltSource) 
		{
			StreamReader reader = new StreamReader(xmlSource);
			return Transform(reader.ReadToEnd(), xsltSource);
		}
	}
}
