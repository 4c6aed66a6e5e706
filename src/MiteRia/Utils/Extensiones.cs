using System.Xml;
using System.Xml.Linq;

namespace MiteRia.Extensiones
{
    static class XmlNodeExtensiones
    {
        /// <summary>
        /// A detached XElement copy of the node's subtree (names keep their namespaces), for the
        /// validators' relative XPath and LINQ queries.
        /// </summary>
        public static XElement GetXElement(this XmlNode node)
        {
            using (XmlNodeReader reader = new XmlNodeReader(node))
            {
                return XElement.Load(reader);
            }
        }
    }
}
