using System;
using System.IO;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Xml.XPath;
using Node.DEAdapter.IO;

namespace Node.DEAdapter.NodeBase.CDX
{
	#region NodeDocument

	/// <summary>
	/// Represents document content and header information.
	/// </summary>
	public class NodeDocument
	{
		#region Private data

		private string		ID			= null;
		private string		Name		= null;
		private string		Type		= null;
		private Stream		Content 	= null;
		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public NodeDocument() 
		{
			// ID is always null here because the field initialiser has already run, so every new
			// document gets a fresh GUID. Deserialisation then overwrites it through href.
			if ( ID == null || ID.Trim().Equals("") ) 
				ID = System.Guid.NewGuid().ToString();
		}
		#endregion

		#region Public data members

		/// <summary>
		/// GUID of the document
		/// </summary>
		[SoapAttribute("href")]
		public string href 
		{
			get
			{
				return ID;
			}					
			set
			{
				ID = value;
			}
		}

		/// <summary>
		/// File name for documnet content
		/// </summary>
		[SoapElement("name")]
		public string name 
		{
			get
			{
				return Name;
			}
			set
			{
				Name = value;
			}
		}

		/// <summary>
		/// MIME type for document content.
		/// </summary>
		[SoapElement("type")]
		public string type 
		{
			get
			{
				return Type;
			}								
			set
			{
				Type = value;
			}
		}

		/// <summary>
		/// Document content as base64Binary string; the same content as content and Stream.
		/// </summary>
		[SoapElement("content")]
		public byte[] _content 
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}

		/// <summary>
		/// Document content as byte array.
		/// </summary>
		[SoapIgnore()]
		[XmlIgnore()]
		public byte[] content 
		{
			get
			{
				if ( Content != null ) 
				{
					// Every get returns the whole stream, not just what follows the last read. The
					// stream must support seeking.
					return new ClsStreamReader( Content ).EftGetBytes();
				} 
				else
					return null;
			} 
			set 
			{
				if ( value != null )
					Content = new MemoryStream(value);
				else
					Content = null;

			}
		}

		/// <summary>
		/// Document content as System.IO.Stream.
		/// </summary>
		[SoapIgnore()]
		[XmlIgnore()]
		public Stream Stream 
		{
			get
			{
				return Content;
			}
			set 
			{
				// Whatever is assigned here becomes what content returns.
				Content = value;
			}
		}
		#endregion
	}
	#endregion
}
