/*
 * Checks an XML document against its rules and gathers problems as text. The constructor rejects
 * empty input or a root whose version attribute is missing or different from the expected value.
 * It then builds option and comparison-period objects from the configuration and the root's date
 * attribute, loads an XDocument copy and registers namespace prefixes. BuildReport clears the
 * message buffer, resets state and runs the header check, then the amount checks. Any instance
 * that constructs successfully can be validated more than once.
 */
using System;
using System.Data;
using System.Xml;
using System.Xml.Linq;


namespace App.Documents
{
    internal sealed partial class ReportCalculator
    {
        private ParseState state;

        private XmlDocument xmlDocument;
        private XDocument xDocument;
        private XmlNamespaceManager namespaceManager;
        private DocumentOptions documentOptions;
        private ComparisonPeriod comparisonPeriod;
        private string auxiliaryText;
        private string messages = "";
        private MidpointRounding rounding = MidpointRounding.AwayFromZero;
        private bool stateFlag1;
        private bool stateFlag2;
        private bool stateFlag3;
        private bool stateFlag4;
        private bool stateFlag5;

        public ReportCalculator(XmlDocument document, string configuration, MidpointRounding roundingMode)
        {
            auxiliaryText = "";
            rounding = roundingMode;
            // The thread culture is set before Convert.ToDateTime below, so the root date is
            // parsed under this culture; the change stays in effect for the whole calling thread.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(StringResources.GetString(93), false);
            messages = "";

            if (document == null || document.InnerXml.Length == 0 || string.IsNullOrEmpty(configuration))
            {
                throw new Exception(StringResources.GetString(251570));
            }

            // Any version value other than the one expected sets Unsupported and throws, so a
            // constructed instance is always in the Supported state.
            if (document.DocumentElement.HasAttribute(StringResources.GetString(45957)))
            {
                string version = document.DocumentElement.Attributes[StringResources.GetString(45957)].Value;
                if (version == StringResources.GetString(10868))
                {
                    state = ParseState.Supported;
                }
                else
                {
                    state = ParseState.Unsupported;
                    throw new Exception(StringResources.GetString(251677));
                }
            }
            else
            {
                state = ParseState.Unsupported;
                throw new Exception(StringResources.GetString(251677));
            }


            // Both objects receive the same configuration text and the same root date, so they are
            // built from identical inputs.
            documentOptions = new DocumentOptions(configuration,
                                                                     Convert.ToDateTime(document.DocumentElement.Attributes[StringResources.GetString(1696)].Value));
            comparisonPeriod = new ComparisonPeriod(configuration,
                                                                     Convert.ToDateTime(document.DocumentElement.Attributes[StringResources.GetString(1696)].Value));


            xmlDocument = document;
            // XDocument.Load builds a separate tree, so later edits to xmlDocument do not show up
            // in xDocument.
            xDocument = XDocument.Load(new XmlNodeReader(xmlDocument));

            InitializeNamespaces();
        }


        internal static readonly String LineSeparator = Environment.NewLine;



        private void InitializeNamespaces()
        {
            namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            // Only Supported adds the version-specific prefix; because the constructor has already
            // thrown on every other state, the default branch cannot be reached from it.
            switch (state)
            {
                case ParseState.Supported:
                    namespaceManager.AddNamespace(StringResources.GetString(16808), StringResources.GetString(19908));
                    break;
                default:
                    throw new InvalidOperationException();
            }

            namespaceManager.AddNamespace(StringResources.GetString(125852), StringResources.GetString(126297));
            namespaceManager.AddNamespace(StringResources.GetString(20334), StringResources.GetString(20359));
            namespaceManager.AddNamespace(StringResources.GetString(183785), StringResources.GetString(183802));
        }

        public bool BuildReport(ref string result)
        {
            messages = "";

            ResetState();

            ValidateHeader();

            ValidateAmounts();

            // result receives the messages whether or not validation passed.
            result = messages;

            // Returns true only when the collected messages are empty or whitespace, for example
            // "" or "  ".
            return string.IsNullOrEmpty(messages.Trim());
        }

        private void ValidateAmounts()
        {
            // The checks run in a fixed order: concepts, taxes, local taxes, then totals.
            ValidateConcepts();
            ValidateTaxes();
            ValidateLocalTaxes();
            ValidateTotals();
        }
    }
}
