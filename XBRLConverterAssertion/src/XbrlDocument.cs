using XBRLConverter.Assertion.Utilities;
using System.Xml;
using System;
using System.IO;
using System.Net;
using System.Xml.Linq;
using XBRLConverter.Assertion.Taxonomy;

namespace XBRLConverter.Assertion
{
	/// <summary>
	/// Represents an XML document inside XBRL Taxonomy. Xbrl Document can be: Schema (XSD), Linkbase or XBRL Instance.
	/// </summary>
	public class XbrlDocument
	{
		/// <summary>
		/// Returns the XML content associated to the file.
		/// </summary>
		public System.Xml.Linq.XDocument ThisXDocument {get; set;}

		/// <summary>
		/// Returns the taxonomy where the document is included.
		/// </summary>
		public DTS Dts {
			get;
			private set;
		}

		/// <summary>
		/// Returns the namespace tree, it includes the prefix and the namespace associated to the document.
		/// </summary>
		[NonSerialized] internal XmlNamespaceManager namespaceManager;

		public XmlNamespaceManager NamespaceManager {
			get { return namespaceManager; }
			set { namespaceManager = value; }
		}

		/// <summary>
		/// Returns the target namespace associated with this document.
		/// </summary>
		public string TargetNamespace { get; protected set; }

		/// <summary>
		/// Returns the Uri of the document, it can be an URI or a file name.
		/// </summary>
		public string FileName { get; protected set; }

		// internal

		internal XbrlDocument(DTS dts)
		{
			Dts = dts;
		}

		/// <summary>
		/// The caller owns the stream; the reader created here is disposed, but the stream itself
		/// is not.
		/// </summary>
		public XbrlDocument(DTS dts, string fileName, Stream file, XmlUrlResolver resolver)
        {
            FileName = fileName;
			// DTDs are skipped rather than processed, and any external references are resolved
			// through the supplied resolver.
			XmlReaderSettings settings = new XmlReaderSettings
			{
				DtdProcessing = DtdProcessing.Ignore,
				XmlResolver = resolver,
			};

			using (XmlReader reader = XmlReader.Create(file, settings)) {
				Dts = dts;

				try
				{
                    // The base URI and line info are kept so that later errors can point to a
                    // location in the file.
                    ThisXDocument = System.Xml.Linq.XDocument.Load(reader, LoadOptions.SetBaseUri | LoadOptions.SetLineInfo);
                    // The target namespace is taken from the root's targetNamespace attribute,
                    // or from the root element's own namespace when that attribute is absent.
                    TargetNamespace = (string)ThisXDocument.Root.Attribute("targetNamespace") ?? ThisXDocument.Root.Name.NamespaceName;
					// Only the prefixes declared on the root element are registered.
					namespaceManager = ThisXDocument.CreateNamespaceManager();
				}
				catch (WebException e)
				{
					// Only web failures from resolving references are wrapped; XML parse errors
					// pass through unchanged.
					throw new XbrlException(e.Message.ToString(), e);
				}
			}
		}

        public override string ToString() {
			return FileName;
		}
	}
}
