/*
 * Loads and compiles XML Schemas from a URL, optionally with credentials, or from a string, and
 * can write a loaded schema back out as text. Compile errors go to ValidationCallback instead of
 * being thrown, and the last one is kept for GetValidationMessage and GetSchemaString. Other
 * failures are wrapped in UtilityXmlException.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Net;


namespace Node.DEAdapter.Xml
{
	public class XmlSchemaUtility
	{
		/// <summary>
		/// Never reset, so after a successful load it may still hold a message from an earlier one.
		/// </summary>
		private string validationMessage="";

		public XmlSchemaUtility()
		{
            
		}
        
		public XmlSchema GetXmlSchema(string url,
			string userName,string password)
		{
			// Credentials are used, and go through the proxy path, only when both are non-null;
			// otherwise none are used at all.
			if(userName!=null && password!=null)
				return GetXmlSchema(url,userName,password,true);
			else
				return GetXmlSchema(url,null,null,false);
		}
		
		public XmlSchema GetXmlSchema(string url,
			string userName,string password,bool bProxy)
		{
			XmlTextReader myXmlTextReader=null;
			try
			{
				WebProxy myProxy=null;

				XmlUrlResolver resolver = new XmlUrlResolver();

				if(userName!=null && password!=null && bProxy)
				{
					// Sets the credentials on the default proxy and installs it process-wide
					// through GlobalProxySelection, so other web requests in the process use it
					// too. The resolver itself gets the default credentials.
					myProxy = WebProxy.GetDefaultProxy ();
					myProxy.Credentials = new
						NetworkCredential(userName,password);
					GlobalProxySelection.Select = myProxy;
					resolver.Credentials = CredentialCache.DefaultCredentials;
				}
				else if(userName!=null && password!=null && bProxy==false)
				{
					// Without a proxy, the credentials go straight to the resolver that fetches
					// url.
					resolver.Credentials = new
						NetworkCredential(userName,password);
				}

				myXmlTextReader = new XmlTextReader(url );

				myXmlTextReader.XmlResolver = resolver;
				// DTD processing is prohibited, so a schema document containing a DTD fails and is
				// wrapped below.
				myXmlTextReader.DtdProcessing = DtdProcessing.Prohibit;

				XmlTextReader[] xmlTxtReaders=new XmlTextReader []
				{
					myXmlTextReader
				};

				// Returns the first slot, which is null when the schema did not compile.
				return this.GetSchemas(xmlTxtReaders)[0];
			}
			catch(Exception ex)
			{
				throw new UtilityXmlException(UtilityXmlException.base_message,ex);
			}
			finally
			{
				if(myXmlTextReader!=null)
					myXmlTextReader.Close();
			}
		}
		
		public XmlSchema GetXmlSchema(string schemaSource)
		{
            
			try
			{
				TextReader textReader=new StringReader(schemaSource);
				XmlTextReader myXmlTextReader=new XmlTextReader(textReader);
				myXmlTextReader.DtdProcessing = DtdProcessing.Prohibit;

				XmlTextReader[] xmlTxtReaders=new XmlTextReader []
				{
					myXmlTextReader
				};
				return this.GetSchemas(xmlTxtReaders)[0];
			}
			catch(Exception ex)
			{
				throw new UtilityXmlException(UtilityXmlException.base_message,ex);
			}
		}
		
		public string GetSchemaString(string url,bool bFormat,
			int identation)
		{
			return GetSchemaString(url,null,null,
				bFormat,identation);
		}

		public string GetSchemaString(string url,
			string userName,string password,bool bFormat,
			int indentation)
		{
			if(userName!=null && password!=null)
				return GetSchemaString(url,userName,password,
					true,bFormat,indentation);
			else
				return GetSchemaString(url,null,null,
					false,bFormat,indentation);
		}

		public string GetSchemaString(string url,
			string userName,string password,bool bProxy,
			bool bFormat,int indentation)
		{
            
			XmlSchema mySchema=GetXmlSchema(url,
				userName,password,bProxy);
			// A schema that did not compile is not in the collection; its last message tells why.
			if(mySchema==null)
				throw new UtilityXmlException(UtilityXmlException.base_message,new XmlSchemaException(validationMessage));
			StringWriter myWriter=new StringWriter();

			// Create an XML TextWriter using the StringWriter.
			XmlTextWriter myXmlTextWriter=new XmlTextWriter(myWriter);

			if(bFormat)
			{
				myXmlTextWriter.Formatting=Formatting.Indented;
				myXmlTextWriter.Indentation=indentation;
			}
			mySchema.Write(myXmlTextWriter);
            
			return myWriter.ToString();
		}
		
		public XmlSchema[] GetSchemas(XmlTextReader[] readers)
		{
			try
			{
				int i=0;
				// One slot per reader. Slots beyond the number of compiled schemas stay null; for
				// example, one reader and no compiled schema leave schemas[0] null.
				XmlSchema[] schemas=new XmlSchema[readers.Length];

				XmlNameTable nameTable=new NameTable();

				XmlSchemaCollection mySchemaCollection=new
					XmlSchemaCollection(nameTable);

				// With a handler attached, compile errors reach ValidationCallback instead of
				// throwing.
				mySchemaCollection.ValidationEventHandler += new 
					ValidationEventHandler(ValidationCallback);

				foreach(XmlTextReader r in readers)
				{
					// A null namespace lets each schema's own target namespace apply.
					mySchemaCollection.Add(null,r);
				}

				XmlSchema mySchema;
				XmlSchemaCollectionEnumerator myEnumerator =
					mySchemaCollection.GetEnumerator();
				while(myEnumerator.MoveNext())
				{
					mySchema=(XmlSchema)myEnumerator.Current;
					schemas[i++]=mySchema;
				}
				return schemas;
			}
			catch(Exception ex)
			{
				throw new UtilityXmlException(UtilityXmlException.base_message,ex);
			}
		}

		public string GetValidationMessage()
		{
			return validationMessage;
		}
		
		private void ValidationCallback(object sender, 
			ValidationEventArgs args) 
		{
			validationMessage=args.Message;
		}
	}
}
