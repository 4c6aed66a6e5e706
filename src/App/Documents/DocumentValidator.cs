/*
 * Checks an XML document for consistency and collects every problem found as formatted text
 * instead of stopping at the first one. The constructor rejects empty input or an unaccepted root
 * version, builds the two lookup objects from the URI and the root date attribute, and registers
 * the namespace prefixes the XPath queries rely on. Validate then clears the shared _result buffer
 * and runs CheckHashMethods and CheckIds in turn. Each check appends one FormatMessage entry per
 * issue, and Validate reports success only when nothing was appended.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Xml.Linq;

namespace App.Documents
{
    internal sealed class DocumentValidator
    {
        /// <summary>
        /// The DOM tree that every XPath query in this class runs against; it is set once in the
        /// constructor.
        /// </summary>
        private XmlDocument _xmlDoc;
        private XDocument _xmlDocLinq;
        /// <summary>
        /// Only ever set to the single accepted root version value; any other value makes the
        /// constructor throw before this is assigned.
        /// </summary>
        private string _version;
        /// <summary>
        /// Bound to _xmlDoc's NameTable; the SelectNodes and SelectSingleNode calls need its
        /// prefixes to resolve.
        /// </summary>
        private XmlNamespaceManager _nsmgr;
        private DocumentOptions _documentOptions;
        private ComparisonPeriod _comparisonPeriod;
        /// <summary>
        /// Shared buffer for error text; each check appends to it and Validate empties it first.
        /// </summary>
        private string _result = "";
        private MidpointRounding _rounding = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Throws on a null or empty document, an empty uri, or a root whose version attribute is
        /// missing or unaccepted; only then are the fields filled.
        /// </summary>
        public DocumentValidator(XmlDocument xml, string uri)
        {
            // Sets the current thread's culture from a resource name, so the Convert.ToDateTime
            // calls below parse the root date attribute under that culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(StringResources.Get(93), false);
            _result = "";
            // The null test comes first so that xml.InnerXml is never read on a null reference.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(uri))
            {
                throw new Exception(StringResources.Get(251570));
            }
            else if (xml.DocumentElement.HasAttribute(StringResources.Get(45957)) && xml.DocumentElement.Attributes[StringResources.Get(45957)].Value.Equals(StringResources.Get(10868)))
            {
                _version = StringResources.Get(10868);
            }
            else
            {
                throw new Exception(StringResources.Get(251677));
            }
            // Both helpers get the same uri and the same root date attribute; if that attribute is
            // missing, reading .Value throws NullReferenceException.
            _documentOptions = new DocumentOptions(uri, Convert.ToDateTime(xml.DocumentElement.Attributes[StringResources.Get(1696)].Value));
            _comparisonPeriod = new ComparisonPeriod(uri, Convert.ToDateTime(xml.DocumentElement.Attributes[StringResources.Get(1696)].Value));
            _xmlDoc = xml;
            // A separate LINQ to XML tree, read through an XmlNodeReader over the DOM that was
            // just stored.
            _xmlDocLinq =
                XDocument.Load(new XmlNodeReader(_xmlDoc));
            // Runs last because it needs _xmlDoc's NameTable, and every later query depends on the
            // manager it builds.
            BuildNamespaceManager();
        }

        internal static readonly string LineBreak = Environment.NewLine;

        /// <summary>
        /// Turns a title and a detail into one entry through a resource format string, passing
        /// LineBreak as the third argument.
        /// </summary>
        private string FormatMessage(string str1, string str2)
        {
            return string.Format(StringResources.Get(141774), str1, str2, LineBreak);
        }

        private void BuildNamespaceManager()
        {
            // Ten prefix-to-URI pairs are registered below; several of those URIs are matched
            // again directly in CheckIds.
            _nsmgr = new XmlNamespaceManager(_xmlDoc.NameTable);
            //添加需要使用的名称空间
            _nsmgr.AddNamespace(StringResources.Get(16808), StringResources.Get(19908));
            _nsmgr.AddNamespace(StringResources.Get(20614), StringResources.Get(20665));
            _nsmgr.AddNamespace(StringResources.Get(125852), StringResources.Get(126297));
            _nsmgr.AddNamespace(StringResources.Get(536667), StringResources.Get(536714));
            _nsmgr.AddNamespace(StringResources.Get(134712), StringResources.Get(536805));
            _nsmgr.AddNamespace(StringResources.Get(20520), StringResources.Get(20545));
            _nsmgr.AddNamespace(StringResources.Get(20428), StringResources.Get(20439));
            _nsmgr.AddNamespace(StringResources.Get(17484), StringResources.Get(17491));
            _nsmgr.AddNamespace(StringResources.Get(73474), StringResources.Get(73491));
            _nsmgr.AddNamespace(StringResources.Get(76614), StringResources.Get(76639));
        }

        /// <summary>
        /// Runs the checks against a fresh buffer; message receives all the collected text, and the
        /// result is true only if that text is empty.
        /// </summary>
        public bool Validate(ref
            string message)
        {
            // Clearing here means a second call does not carry over errors from the constructor or
            // from an earlier run.
            _result = "";
            CheckHashMethods();
            CheckIds();
            message = _result;
            return (_result == "");
        }

        private void CheckHashMethods()
        {
            CheckSignatureMethod();
            CheckReferenceDigests();
        }

        /// <summary>
        /// Appends one fixed message when the root's method attribute equals any of three listed
        /// values; a missing attribute throws on .Value.
        /// </summary>
        private void CheckSignatureMethod()
        {
            string method =
                _xmlDoc.
                DocumentElement.Attributes[StringResources.Get(18923)].Value;
            if (method.Equals(StringResources.Get(18958)) ||
                method.Equals(StringResources.Get(27234)) ||
                method.Equals(StringResources.Get(348872)))
            {
                _result += FormatMessage(
                    StringResources.Get(536904),
                    StringResources.Get(536921));
            }
        }

        /// <summary>
        /// For each matched reference that has a digest-method child, checks that the reference
        /// type equals the child's algorithm, that the reference URI is valid and is the one
        /// expected for that algorithm, and that no digest-value node is present.
        /// </summary>
        private void CheckReferenceDigests()
        {
            XmlNodeList references =
                _xmlDoc.DocumentElement.SelectNodes(
                    StringResources.Get(300200), _nsmgr);
            foreach (XmlNode item in references)
            {
                XmlNode digestMethod = item.SelectSingleNode(StringResources.Get(537209), _nsmgr);
                if (digestMethod != null)
                {
                    string type = item.Attributes[StringResources.Get(131041)].Value;
                    string algorithm =
                        digestMethod.Attributes[StringResources.Get(537334)].Value;
                    // Uses an exact, case-sensitive string comparison, so values that differ only
                    // in letter case are reported.
                    if (!type.Equals(algorithm))
                    {
                        _result += FormatMessage(StringResources.Get(537351),
                            string.Format(StringResources.Get(537368), type, algorithm));
                    }
                    string uri = item.Attributes[StringResources.Get(131085)].Value;
                    // The expected-URI lookup runs only when the URI passes the Concept check, so
                    // an invalid URI gives one message and not two.
                    if (!_comparisonPeriod.IsValid(AttributeNames.Mode.Concept, uri))
                    {
                        _result += FormatMessage(StringResources.Get(537622),
                            string.Format(StringResources.Get(538427), uri));
                    }
                    else
                    {
                        string expectedUri = _comparisonPeriod.GetExpectedUri(algorithm);
                        // A null result means _comparisonPeriod has no entry for this algorithm,
                        // which is reported separately from a mismatch.
                        if (expectedUri == null)
                        {
                            _result += FormatMessage(StringResources.Get(537622),
                                string.Format(StringResources.Get(537639), uri, algorithm));
                        }
                        else
                        {
                            if (!(uri.Equals(expectedUri)))
                            {
                                _result += FormatMessage(StringResources.Get(537622),
                                    string.Format(StringResources.Get(538027), uri, expectedUri, algorithm));
                            }
                        }
                    }
                    // Merely finding this child node is reported; its content is never read.
                    XmlNode digestValue = item.SelectSingleNode(StringResources.Get(405629), _nsmgr);
                    if (digestValue != null)
                    {
                        _result += FormatMessage(StringResources.Get(538803),
                            StringResources.Get(538820));
                    }
                }
            }
        }

        /// <summary>
        /// Compares two node counts, gathers the prefixes of elements in unexpected namespaces, and
        /// then checks the first digest-method child of every reference against the pattern, mode
        /// and allowed-value data from _comparisonPeriod.
        /// </summary>
        private void CheckIds()
        {
            XmlNodeList idNodes = _xmlDoc.SelectNodes(
                StringResources.Get(538899), _nsmgr);
            XmlNodeList signatureNodes = _xmlDoc.SelectNodes(
                StringResources.Get(538978), _nsmgr);
            // Only the two totals are compared, so nodes are not paired one to one.
            if (idNodes.Count != signatureNodes.Count)
            {
                _result += FormatMessage(StringResources.Get(539200),
                    StringResources.Get(539217));
            }

            // Builds a list by appending each flagged prefix followed by a resource separator, and
            // reports it once after both loops.
            string prefixes = "";
            XmlNode signature =
                _xmlDoc.DocumentElement.SelectSingleNode(
                    StringResources.Get(187632), _nsmgr);
            if (signature != null)
            {
                foreach (XmlNode node in
                    _xmlDoc.DocumentElement.SelectSingleNode(
                        StringResources.Get(187632), _nsmgr).ChildNodes)
                {
                    // Only element nodes are considered; text, comment and other node types fall
                    // through the switch untouched.
                    switch (node.NodeType)
                    {
                        case XmlNodeType.Element:
                            // These eight URIs all appear in BuildNamespaceManager; the URIs
                            // registered under resources 19908 and 20665 are not part of this
                            // list.
                            if (!node.NamespaceURI.Equals(StringResources.Get(126297)) &&
                                !node.NamespaceURI.Equals(StringResources.Get(536714)) &&
                                !node.NamespaceURI.Equals(StringResources.Get(536805)) &&
                                !node.NamespaceURI.Equals(StringResources.Get(20439)) &&
                                !node.NamespaceURI.Equals(StringResources.Get(17491)) &&
                                !node.NamespaceURI.Equals(StringResources.Get(73491)) &&
                                !node.NamespaceURI.Equals(StringResources.Get(76639)) &&
                                !node.NamespaceURI.Equals(StringResources.Get(20545)))
                            {
                                prefixes = prefixes + node.Prefix + StringResources.Get(152109);
                            }
                            break;
                    }
                }
            }
            XmlNodeList signatures = _xmlDoc.DocumentElement.SelectNodes(
                StringResources.Get(503506), _nsmgr);
            if (signatures != null)
            {
                foreach (XmlNode node in
                    _xmlDoc.DocumentElement.SelectNodes(
                        StringResources.Get(503506), _nsmgr))
                {
                    switch (node.NodeType)
                    {
                        case XmlNodeType.Element:
                            // In this second pass only the single URI from resource 20665 counts
                            // as expected.
                            if (!node.NamespaceURI.Equals(StringResources.Get(20665)))
                            {
                                prefixes = prefixes + node.Prefix + StringResources.Get(152109);
                            }
                            break;
                    }
                }
            }
            if (prefixes != "")
            {
                // Drops the last two characters of the accumulated list before it is placed into
                // the message.
                prefixes = prefixes.Remove(prefixes.Length - 2);
                _result += FormatMessage(StringResources.Get(539481),
                    string.Format(StringResources.Get(539498), prefixes));
            }

            XmlNodeList references = _xmlDoc.DocumentElement.SelectNodes(
                StringResources.Get(300200), _nsmgr);
            foreach (XmlNode item in references)
            {
                XmlNodeList digestMethods = item.SelectNodes(
                StringResources.Get(537209), _nsmgr);
                if (digestMethods != null && digestMethods.Count != 0)
                {
                    // Reports extra digest-method children, but processing still goes on using
                    // only the first one.
                    if (digestMethods.Count > 1)
                    {
                        _result += FormatMessage(StringResources.Get(539200),
                            StringResources.Get(539217));
                    }

                    XmlNode digestMethod = digestMethods[0];
                    string digestValue = digestMethod.Attributes[StringResources.Get(540090)].Value;
                    string digestKey = digestMethod.Attributes[StringResources.Get(92330)].Value;
                    // A null pattern means there is no entry for digestKey; otherwise the value
                    // must match the pattern wrapped between two resource strings.
                    string digestPattern = _comparisonPeriod.GetDigestPattern(digestKey);
                    if (digestPattern == null)
                    {
                        _result += FormatMessage(StringResources.Get(540117),
                            string.Format(StringResources.Get(540134), digestValue, digestKey));
                    }
                    else if (!(System.Text.RegularExpressions.Regex.IsMatch(digestValue,
                        StringResources.Get(71675) + digestPattern + StringResources.Get(71678))))
                    {
                        _result += FormatMessage(StringResources.Get(540117),
                            string.Format(StringResources.Get(540648), digestValue, digestKey, digestPattern));
                    }

                    string algorithm = digestMethod.Attributes[StringResources.Get(537334)].Value;
                    // Unlike CheckReferenceDigests, this check uses Mode.Unit and tests the
                    // algorithm, not the URI.
                    if (!_comparisonPeriod.IsValid(AttributeNames.Mode.Unit, algorithm))
                    {
                        _result += FormatMessage(StringResources.Get(541174),
                            string.Format(StringResources.Get(541191), algorithm));
                    }

                    string value = digestMethod.Attributes[StringResources.Get(541507)].Value;
                    string allowedValues = _comparisonPeriod.GetAllowedValues(algorithm);
                    if (allowedValues == null)
                    {
                        _result += FormatMessage(StringResources.Get(541536),
                            string.Format(StringResources.Get(541553), value, algorithm));
                    }
                    else
                    {
                        // Splits the comma list and trims each item. For example, "a, b" becomes
                        // ["a","b"], so "b" passes, but " b" fails because value itself is not
                        // trimmed and Contains is case-sensitive.
                        List<string> values = new List<string>(allowedValues.Split(','));
                        values = values.
                            ConvertAll<string>(TrimItem);
                        if (!(values.Contains(value)))
                        {
                            _result += FormatMessage(StringResources.Get(541536),
                                string.Format(StringResources.Get(541901), value, algorithm, allowedValues));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used as the ConvertAll delegate; a null entry would throw, but Split never produces one.
        /// </summary>
        private static string TrimItem(string str)
        {
            return str.Trim();
        }
    }
}
