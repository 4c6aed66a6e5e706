/*
 * Validates an XML report document. The constructor checks its inputs and accepts only a root
 * attribute with one specific value. It then reads a date attribute on the root to build the
 * options and comparison period, copies the document into an XDocument, and registers query
 * namespaces. ValidateReport clears the shared validationMessage field and runs preparation,
 * variant-specific checks and the common checks in a fixed order. The report counts as valid when
 * no step has left non-blank text in that message.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Timers;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using MySql.Data.MySqlClient;
using ZXing;
using ZXing.QrCode;
using ICSharpCode.SharpZipLib.Checksums;

namespace App.Documents
{
    internal sealed partial class XmlReportProcessor
    {
        /// <summary>
        /// The document as passed in; it is the source for the LINQ copy and for the namespace
        /// manager's NameTable.
        /// </summary>
        private XmlDocument xmlDocument;

        /// <summary>
        /// A separate LINQ tree loaded from xmlDocument at construction, so later edits to
        /// xmlDocument do not show up here.
        /// </summary>
        private XDocument xDocument;

        // XmlNamespaceManager with the namespace(s) of the XML representation.
        private XmlNamespaceManager namespaceManager;

        private DocumentOptions documentOptions;

        private ComparisonPeriod comparisonPeriod;

        /// <summary>
        /// Only Standard can survive construction, because every other path through the constructor
        /// throws.
        /// </summary>
        private XmlReportProcessor.DocumentVariant documentVariant;

        // Current validation message.
        private string validationMessage = "";

        // Current rounding MidpointRounding.
        private MidpointRounding roundingMode = MidpointRounding.AwayFromZero;

        private string identifier = "";

        private bool optionFlag1 = false;

        private bool optionFlag2 = false;

        private bool optionFlag3 = false;

        private bool optionFlag4 = false;

        private bool optionFlag5 = false;

        internal static readonly String LineBreak = Environment.NewLine;

        public XmlReportProcessor(XmlDocument document, string code, MidpointRounding rounding)
        {
            identifier = "";
            roundingMode = rounding;
            // This sets the culture of the calling thread, not just of this object. It comes
            // before the Convert.ToDateTime calls below, which parse with that culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(StringResources.GetString(93), false);
            validationMessage = "";
            // Rejects a null document, a document with empty InnerXml, or a null or empty code
            // before DocumentElement is touched.
            if (document == null || document.InnerXml.Length <= 0 || String.IsNullOrEmpty(code))
            {
                throw new Exception(StringResources.GetString(251570));
            }

            // A missing attribute, or any value other than the expected one, ends construction
            // with an exception.
            if (document.DocumentElement.HasAttribute(StringResources.GetString(45957)))
            {
                String kind = document.DocumentElement.Attributes[StringResources.GetString(45957)].Value;
                if (kind == StringResources.GetString(10868))
                {
                    this.documentVariant = XmlReportProcessor.DocumentVariant.Standard;
                }
                else
                {
                    this.documentVariant = XmlReportProcessor.DocumentVariant.Legacy;
                    throw new Exception(StringResources.GetString(251677));
                }
            }
            else
            {
                this.documentVariant = XmlReportProcessor.DocumentVariant.Legacy;
                throw new Exception(StringResources.GetString(251677));
            }
            // The root date attribute must be present, since Attributes returns null for an absent
            // name. It is parsed separately for the options and for the comparison period.
            this.documentOptions = new DocumentOptions(code, Convert.ToDateTime(document.DocumentElement.Attributes[StringResources.GetString(1696)].Value));
            this.comparisonPeriod = new ComparisonPeriod(code, Convert.ToDateTime(document.DocumentElement.Attributes[StringResources.GetString(1696)].Value));
            this.xmlDocument = document;
            this.xDocument = XDocument.Load(new XmlNodeReader(this.xmlDocument));
            this.InitializeNamespaces();
        }

        // Initializes the namespace manager used to query the XML representation.
        private void InitializeNamespaces()
        {
            // The manager is built on the document's own NameTable, so prefixes resolve in XPath
            // queries against xmlDocument. One namespace is added only for Standard, and the other
            // four are always added.
            this.namespaceManager = new XmlNamespaceManager(this.xmlDocument.NameTable);
            switch (this.documentVariant)
            {
                case XmlReportProcessor.DocumentVariant.Standard:
                    this.namespaceManager.AddNamespace(StringResources.GetString(16808), StringResources.GetString(19908));
                    break;
            }
            this.namespaceManager.AddNamespace(StringResources.GetString(125852), StringResources.GetString(126297));
            this.namespaceManager.AddNamespace(StringResources.GetString(20520), StringResources.GetString(20545));
            this.namespaceManager.AddNamespace(StringResources.GetString(183785), StringResources.GetString(183802));
            this.namespaceManager.AddNamespace(StringResources.GetString(20614), StringResources.GetString(20665));
        }

        // Main validation method. Receives the ref parameter with the validation message if the XML is not valid.
        // Returns true if the XML is valid; otherwise, it returns false.
        public bool ValidateReport(ref string message)
        {
            // Clearing first keeps text from an earlier call out of this result, because each step
            // appends to this shared field.
            validationMessage = "";
            this.PrepareValidation();
            this.ValidateDocumentSpecific();
            this.ValidateCommonElements();

            message = this.validationMessage;

            // A message that holds only whitespace still counts as valid.
            return String.IsNullOrEmpty(this.validationMessage.Trim());
        }

        private void ValidateCommonElements()
        {
            this.ValidateCommonStep1();
            this.ValidateCommonStep2();
            this.ValidateCommonStep3();
            this.ValidateCommonStep4();
        }

        private static Func<XElement, Boolean> cachedElementFilter;
        private static Func<XElement, Decimal> cachedAmountSelector;
        private static Func<XElement, Decimal> cachedValueSelector;
    }
}
