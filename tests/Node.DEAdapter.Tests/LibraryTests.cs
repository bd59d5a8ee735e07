/*
 * Tests library code that needs no database: XSLT transformation, XML escaping, formatting and
 * schema validation, schema loading from text, file or HTTP, and sample documents generated from
 * schemas. They also cover hashing and symmetric ciphers, file logs with a size cap, stream and
 * document content, and the keyed values, context, session and exception logs of the manageable
 * objects. The Schema and Xslt constants are the shared XML inputs. Each test builds its own
 * objects, writing only to temporary files and, in one test, serving a single request from a
 * loopback HTTP listener.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;
using Node.DEAdapter.Cryptography;
using Node.DEAdapter.IO;
using Node.DEAdapter.Manageable;
using Node.DEAdapter.NodeBase.CDX;
using Node.DEAdapter.NodeBase.Property;
using Node.DEAdapter.Xml;
using Xunit;

namespace Node.DEAdapter.Tests
{
	/// <summary>
	/// The library's jobs that need no database.
	/// </summary>
	public class LibraryTests
	{
		/// <summary>
		/// Target namespace urn:s with a Root holding one or more int Item elements followed by one
		/// string Name; because elements are qualified, instances must place Root and its children
		/// in urn:s.
		/// </summary>
		private const string Schema = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:s\" xmlns=\"urn:s\" elementFormDefault=\"qualified\">"
			+ "<xs:element name=\"Root\"><xs:complexType><xs:sequence>"
			+ "<xs:element name=\"Item\" type=\"xs:int\" maxOccurs=\"unbounded\"/><xs:element name=\"Name\" type=\"xs:string\"/>"
			+ "</xs:sequence></xs:complexType></xs:element></xs:schema>";
		/// <summary>
		/// Outputs the number of b elements anywhere in the input, so each transform result shows
		/// which input was read.
		/// </summary>
		private const string Xslt = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">"
			+ "<xsl:template match=\"/\"><out><xsl:value-of select=\"count(//b)\"/></out></xsl:template></xsl:stylesheet>";

		/// <summary>
		/// Wraps text as UTF-8 bytes in a MemoryStream positioned at the start, for the stream
		/// overloads.
		/// </summary>
		private static Stream Text(string text)
		{
			return new MemoryStream(Encoding.UTF8.GetBytes(text));
		}

		[Fact]
		public void TransformRunsAStylesheetFromTextOrStreams()
		{
			XmlTransform transform = new XmlTransform();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<a><b/><b/></a>");
			// Document, string and stream inputs count 2, 1, 0 and 3 b elements; a null string
			// input returns null rather than throwing.
			Assert.Equal("<out>2</out>", transform.Transform(doc, Xslt));
			Assert.Equal("<out>1</out>", transform.Transform("<a><b/></a>", Xslt));
			Assert.Equal("<out>0</out>", transform.Transform("<a/>", Text(Xslt)));
			Assert.Equal("<out>3</out>", transform.Transform(Text("<a><b/><b/><b/></a>"), Text(Xslt)));
			Assert.Null(transform.Transform((string)null, Xslt));
		}

		[Fact]
		public void XmlUtilityEscapesFormatsAndValidates()
		{
			// The ampersand is escaped first, so an existing &lt; becomes &amp;lt; while a bare <
			// becomes &lt;; replaceByCharacter reverses exactly this.
			Assert.Equal("&amp;lt;&lt;&quot;&apos;", XmlUtility.replaceByEntityRef("&lt;<\"'"));
			Assert.Equal("&lt;<\"'", XmlUtility.replaceByCharacter("&amp;lt;&lt;&quot;&apos;"));
			DateTime t = new DateTime(2008, 3, 7, 7, 5, 9);
			// Date-times come out as year-month-day T hour:minute:second with no fraction or
			// offset, and dates as year-month-day.
			Assert.Equal("2008-03-07T07:05:09", XmlUtility.toXmlDateTime(t));
			Assert.Equal("2008-12-17", XmlUtility.toXmlDate(new DateTime(2008, 12, 17)));
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<a x='1'><b/></a>");
			// toXmlString indents with 3 spaces and quotes attributes with the given character;
			// CRLF is folded to LF so the comparison does not depend on the platform's newline.
			Assert.Equal("<a x='1'>\n   <b />\n</a>", XmlUtility.toXmlString(doc, 3, '\'').Replace("\r\n", "\n"));

			XmlUtility utility = new XmlUtility();
			// On failure the message starts with a fixed phrase; CheckValidation with no schema
			// accepts the well-formed <a/>.
			Assert.False(utility.CheckWellFormed("<a>"));
			Assert.StartsWith("Not a well formed xml instance", utility.ValidateMessage);
			Assert.True(utility.CheckValidation("<a/>"));
			Assert.True(utility.CheckValidation("<Root xmlns=\"urn:s\"><Item>1</Item><Name>n</Name></Root>", Schema));
			// ValidateMessage is empty after a passing validation, and it names the Item element
			// when x fails the int type.
			Assert.Equal("", utility.ValidateMessage);
			Assert.False(utility.CheckValidation("<Root xmlns=\"urn:s\"><Item>x</Item><Name>n</Name></Root>", Schema));
			Assert.Contains("Item", utility.ValidateMessage);
		}

		[Fact]
		public void SchemaIsReadFromTextAFileOrAUrl()
		{
			XmlSchemaUtility utility = new XmlSchemaUtility();
			Assert.Equal("urn:s", utility.GetXmlSchema(Schema).TargetNamespace);
			// Schema text that cannot be parsed surfaces as UtilityXmlException.
			Assert.Throws<UtilityXmlException>(() => utility.GetXmlSchema("<xs:schema"));

			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xsd");
			File.WriteAllText(file, Schema);
			// Reading from a file returns schema text that contains Item, while a schema that
			// refers to an undefined type throws UtilityXmlException instead of returning text.
			Assert.Contains("Item", utility.GetSchemaString(file, true, 2));
			File.WriteAllText(file, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"E\" type=\"NoSuchType\"/></xs:schema>");
			Assert.Throws<UtilityXmlException>(() => utility.GetSchemaString(file, true, 2));

			// Binding to port 0 lets the system pick a free port, which is released and then
			// claimed by the HttpListener.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			// Serves one request with the schema text and then ends; Join waits for it after the
			// schema has been fetched.
			Thread server = new Thread(delegate()
			{
				HttpListenerContext context = listener.GetContext();
				byte[] body = Encoding.UTF8.GetBytes(Schema);
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			});
			server.Start();
			// The URL form, with two null arguments, downloads and parses the schema and gives the
			// same target namespace.
			Assert.Equal("urn:s", utility.GetXmlSchema("http://127.0.0.1:" + port + "/tri.xsd", null, null).TargetNamespace);
			server.Join();
			listener.Stop();
		}

		[Fact]
		public void SampleInstanceRepeatsParticlesAndCanLeaveValuesEmpty()
		{
			// With a repeat count of 3, the unbounded Item appears three times; subtracting one
			// child leaves out the single Name.
			XmlDocument sample = new XmlSchemaSample(3).WriteSample(Schema);
			Assert.Equal("Root", sample.DocumentElement.LocalName);
			Assert.Equal(3, sample.DocumentElement.ChildNodes.Count - 1);
			XmlSchemaSample empty = new XmlSchemaSample(1);
			// With EmptyValue set and one repeat, the only text is "0", so the int Item still gets
			// 0 while the string Name stays empty.
			empty.EmptyValue = true;
			Assert.Equal("0", empty.WriteSample(Schema).DocumentElement.InnerText);

			string restricted = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"R\"><xs:complexType><xs:sequence>"
				+ "<xs:element name=\"Code\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:pattern value=\"[A-Z]{2}[0-9]\"/></xs:restriction></xs:simpleType></xs:element>"
				+ "<xs:element name=\"Unit\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:pattern value=\"[0-9][A-Z]\"/></xs:restriction></xs:simpleType></xs:element>"
				+ "<xs:element name=\"Level\"><xs:simpleType><xs:restriction base=\"xs:int\"><xs:minInclusive value=\"1\"/><xs:maxInclusive value=\"5\"/></xs:restriction></xs:simpleType></xs:element>"
				+ "</xs:sequence></xs:complexType></xs:element></xs:schema>";
			// The patterns [A-Z]{2}[0-9] and [0-9][A-Z] yield AA1 and 1A, and the 1-to-5 range
			// yields 1, its minInclusive bound; the sample then passes validation against the same
			// schema.
			XmlDocument values = new XmlSchemaSample(1).WriteSample(restricted);
			Assert.Equal("AA1", values.DocumentElement["Code"].InnerText);
			Assert.Equal("1A", values.DocumentElement["Unit"].InnerText);
			Assert.Equal("1", values.DocumentElement["Level"].InnerText);
			Assert.True(new XmlUtility().CheckValidation(values.OuterXml, restricted));

			// Attributes of a derived type and of simple content come before content, a list and a
			// counted range give valid values, and the first of two global elements is the root.
			string derived = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">"
				+ "<xs:complexType name=\"Base\"><xs:sequence><xs:element name=\"Id\" type=\"xs:int\"/></xs:sequence></xs:complexType>"
				+ "<xs:element name=\"D\"><xs:complexType><xs:complexContent><xs:extension base=\"Base\"><xs:sequence>"
				+ "<xs:element name=\"Price\"><xs:complexType><xs:simpleContent><xs:extension base=\"xs:decimal\"><xs:attribute name=\"currency\" type=\"xs:string\"/></xs:extension></xs:simpleContent></xs:complexType></xs:element>"
				+ "<xs:element name=\"Tags\"><xs:simpleType><xs:list itemType=\"xs:int\"/></xs:simpleType></xs:element>"
				+ "<xs:element name=\"Zip\"><xs:simpleType><xs:restriction base=\"xs:string\"><xs:pattern value=\"[0-9]{2,4}\"/></xs:restriction></xs:simpleType></xs:element>"
				+ "</xs:sequence><xs:attribute name=\"kind\" type=\"xs:string\"/></xs:extension></xs:complexContent></xs:complexType></xs:element>"
				+ "<xs:element name=\"Other\" type=\"xs:string\"/></xs:schema>";
			XmlDocument derivedSample = new XmlSchemaSample(1).WriteSample(derived);
			Assert.Equal("D", derivedSample.DocumentElement.LocalName);
			// The pattern [0-9]{2,4} produces 11, the lower count of the range; D is the root
			// because it is declared before Other.
			Assert.Equal("11", derivedSample.DocumentElement["Zip"].InnerText);
			// The generated XML is passed as the failure message, so a failed validation shows the
			// document.
			Assert.True(new XmlUtility().CheckValidation(derivedSample.OuterXml, derived), derivedSample.OuterXml);
		}

		[Fact]
		public void HashesAndSymmetricCiphersRoundTrip()
		{
			ClsCryptography hashes = new ClsCryptography();
			// The default hash of "abc" must match the fixed hex digest and SHA1 gives 20 bytes;
			// an empty byte array converts to an empty string.
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", hashes.EftToHexString(hashes.EftComputHash("abc")));
			Assert.Equal(20, hashes.EftComputHash("abc", SHA1.Create()).Length);
			Assert.Equal("", hashes.EftToHexString(new byte[0]));

			// Each provider in SymmProvEnum must round-trip text with non-ASCII characters through
			// a second, fresh instance, so decryption does not depend on the instance that
			// encrypted.
			foreach (ClsCrytographySymmetric.SymmProvEnum provider in Enum.GetValues(typeof(ClsCrytographySymmetric.SymmProvEnum)))
			{
				ClsCrytographySymmetric cipher = new ClsCrytographySymmetric(provider);
				string secret = cipher.Encrypting("Password=nöde;");
				Assert.NotEqual("Password=nöde;", secret);
				Assert.Equal("Password=nöde;", new ClsCrytographySymmetric(provider).Decrypting(secret));
			}
			// A default-constructed cipher decrypts Rijndael output, and empty text encrypts to
			// empty text.
			Assert.Equal("x", new ClsCrytographySymmetric().Decrypting(new ClsCrytographySymmetric(ClsCrytographySymmetric.SymmProvEnum.Rijndael).Encrypting("x")));
			Assert.Equal("", new ClsCrytographySymmetric().Encrypting(""));
		}

		[Fact]
		public void FileLogsAppendAndEmptyAtTheirSizeCap()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "message.txt");
			Node.DEAdapter.NodeBase.Log.ClsMessageLog log = new Node.DEAdapter.NodeBase.Log.ClsMessageLog();
			log.EftSetLogName(file);
			Assert.True(log.EftAppend("first"));
			// Each append writes the message followed by a blank line; ClsLog's default log name
			// is LogException.txt.
			Assert.StartsWith("first\r\n\r\n", File.ReadAllText(file));
			Assert.Equal("LogException.txt", new Node.DEAdapter.Log.ClsLog().EftGetLogName());

			// A file of exactly 1048576 bytes under a 1 MB cap is emptied on the next append,
			// leaving only the new message.
			File.WriteAllText(file, new string('x', 1048576));
			log.EftSetFileSizeMB(1);
			Assert.True(log.EftAppend("after cap"));
			Assert.True(new FileInfo(file).Length < 100);

			Node.DEAdapter.Log.ClsExceptionLog exceptions = new Node.DEAdapter.Log.ClsExceptionLog(Path.Combine(folder, "exceptions.txt"));
			Assert.True(exceptions.EftAppend(new Exception("boom")));
			Assert.Contains("boom", File.ReadAllText(Path.Combine(folder, "exceptions.txt")));
			// A writer with an empty file name reports false instead of throwing.
			Assert.False(new ClsLogWriter("").EftAppend("nowhere"));
		}

		[Fact]
		public void StreamsAndDocumentsGiveTheirWholeContent()
		{
			// A stream that was written to and left at its end still yields all 25000 bytes, so
			// EftGetBytes reads from the start.
			byte[] data = new byte[25000];
			new Random(1).NextBytes(data);
			Assert.Equal(data, new ClsStreamReader(new MemoryStream(data)).EftGetBytes());
			MemoryStream filled = new MemoryStream();
			filled.Write(data, 0, data.Length);
			Assert.Equal(data, new ClsStreamReader(filled).EftGetBytes());
			ClsStreamReader reader = new ClsStreamReader(new MemoryStream(data));
			reader.EftClose();
			// After EftClose the reader no longer holds a stream.
			Assert.Null(reader.EftGetStream());

			NodeDocument document = new NodeDocument();
			// Setting content makes it readable again through Stream, and href is non-null on a
			// new document.
			document.content = Encoding.UTF8.GetBytes("<a/>");
			Assert.Equal("<a/>", new StreamReader(document.Stream).ReadToEnd());
			Assert.Equal("<a/>", Encoding.UTF8.GetString(document.content));
			Assert.NotNull(document.href);
			// SOAP-mapped serialization writes content as base64 inside a content element; setting
			// the _content field directly also feeds Stream.
			System.Xml.Serialization.XmlSerializer soap = new System.Xml.Serialization.XmlSerializer(
				new System.Xml.Serialization.SoapReflectionImporter().ImportTypeMapping(typeof(NodeDocument)));
			StringWriter written = new StringWriter();
			soap.Serialize(written, document);
			Assert.Contains(">" + Convert.ToBase64String(document.content) + "</content>", written.ToString());
			NodeDocument read = new NodeDocument();
			read._content = document.content;
			Assert.Equal("<a/>", new StreamReader(read.Stream).ReadToEnd());
		}

		[Fact]
		public void ManageableObjectsKeepContextSessionAndLogs()
		{
			ClsManageable manageable = new ClsManageable();
			// Setting an existing key overwrites it, and EftGet also finds values in the context
			// attached with EftSetContext.
			Assert.True(manageable.EftSet("k", 1));
			Assert.True(manageable.EftSet("k", 2));
			Assert.Equal(2, manageable.EftGet("k"));
			manageable.EftRemove("k");
			Assert.False(manageable.EftContainsKey("k"));
			ClsContext shared = new ClsContext();
			shared.EftAdd("s", "v");
			manageable.EftSetContext(shared);
			Assert.Same(shared, manageable.EftGetContext());
			Assert.Equal("v", manageable.EftGet("s"));
			// A plain ClsBaseContext can be attached, but EftGetContext then throws
			// InvalidCastException.
			manageable.EftSetContext(new ClsBaseContext());
			Assert.Throws<InvalidCastException>(() => manageable.EftGetContext());
			Hashtable session = new Hashtable();
			manageable.EftSetSession(session);
			Assert.Same(session, manageable.eftSession);
			// A null HttpSessionState leaves the stored session unchanged.
			manageable.EftSetSession((System.Web.SessionState.HttpSessionState)null);
			Assert.Same(session, manageable.eftSession);
			// With no exception log set, EftLogException throws rather than returning false; once
			// a log file is set, it appends the message.
			Assert.Throws<Exception>(() => manageable.EftLogException("no log"));

			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			manageable.EftSetExceptionLog(new Node.DEAdapter.Log.ClsExceptionLog(file));
			Assert.True(manageable.EftLogException("logged"));
			Assert.Contains("logged", File.ReadAllText(file));

			// The NodeBase ClsManageable logs messages without any setup, and ClsGlobalBag returns
			// the same instance on every call.
			Node.DEAdapter.NodeBase.Manageable.ClsManageable node = new Node.DEAdapter.NodeBase.Manageable.ClsManageable();
			Assert.True(node.EftLogMessage("node message"));
			Assert.Same(ClsGlobalBag.EftGetInstance(), ClsGlobalBag.EftGetInstance());

			// FrmManageable starts with a working exception log, and setting it to null brings
			// back the throw.
			Node.DEAdapter.NodeBase.Manageable.FrmManageable page = new Node.DEAdapter.NodeBase.Manageable.FrmManageable();
			Assert.True(page.EftLogException("page exception"));
			page.EftSetExceptionLog(null);
			Assert.Throws<Exception>(() => page.EftLogException("no log"));
		}
	}
}
