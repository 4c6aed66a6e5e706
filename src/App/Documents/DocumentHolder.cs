/*
 * Declares document state in both XmlDocument and XDocument forms, alongside a namespace manager,
 * options, text and a rounding mode, and shares the platform newline.
 */
using System;
using System.ServiceModel;
using System.Xml;
using MySql.Data.MySqlClient;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Security.Cryptography;

using System.Runtime.Serialization.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
namespace App.Documents
{
    sealed class DocumentHolder
    {
        private XmlDocument xmlDocument;
        private XDocument xDocument;
        private XmlNamespaceManager namespaceManager;
        private DocumentOptions options;
        private string text = "";
        /// <summary>
        /// AwayFromZero rounds 2.5 to 3 and -2.5 to -3, where the default ToEven gives 2 and -2.
        /// </summary>
        private MidpointRounding roundingMode = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Sets nothing itself, so the XML fields and options stay null.
        /// </summary>
        public DocumentHolder()
        {
        }

        /// <summary>
        /// Read once from Environment.NewLine, so it is "\r\n" on Windows and "\n" on Unix-like
        /// systems.
        /// </summary>
        internal static readonly string NewLineText = Environment.NewLine;
    }
}
