/*
 * Edits a CFDI 3.3/4.0 or retenciones XmlDocument in place to add or remove an Encabezado element
 * in the si namespace under the root's Addenda node. The insert method first works out the root
 * namespace. It then does one of three things: stamps an Origen attribute on an existing
 * Encabezado, appends a new Encabezado to an existing Addenda, or builds a whole new Addenda.
 * Through its ref flag it reports whether the header was already there. The delete method undoes
 * that work by qualified tag names and removes the Addenda when nothing else is left in it. Both
 * methods swallow every exception, so a failure shows only as an unchanged or partly changed
 * document.
 */
using System.Xml;

namespace MiteRia.Utils {
    internal class Addenda {
        /// <summary>
        ///     Obtiene el nodo de Adenda existente en el CFDI, o agrega uno nuevo si aun no existe
        /// </summary>
        /// <param name="doc">Xml del CFDI a modificar</param>
        /// <param name="boolAddendaBraladorExistente">Valor de retorno, TRUE si el XML recibido ya cuenta con Addenda BRALADOR</param>
        /// <param name="retenciones">Indica si el xml es de retenciones</param>
        protected internal static void PegaAddendaEstandarBralador(
            ref XmlDocument doc,
            ref bool boolAddendaBraladorExistente,
            bool retenciones = false)
        {
            // The flag is cleared first, so every early return or swallowed exception reports that
            // no header was found.
            boolAddendaBraladorExistente = false;
            string strVersionPaquete = typeof(Addenda).Assembly.GetName().Version.ToString();
            string strTagInicioRaiz = "";
            string nsUrl = "";
            try {
                // The prefixes registered here exist only for the XPath queries below. Matching is
                // by namespace URI, so the document itself may use other prefixes.
                XmlNamespaceManager oNs = new XmlNamespaceManager(doc.NameTable);
                if (!retenciones) {
                    strTagInicioRaiz = "cfdi";
                    // A root without a Version attribute throws here, and the catch leaves the
                    // document untouched. Any version other than 3.3 or 4.0 returns with no
                    // change.
                    switch (doc.DocumentElement.Attributes["Version"].Value) {
                        case "3.3":
                            nsUrl = "http://www.sat.gob.mx/cfd/3";
                            break;
                        case "4.0":
                            nsUrl = "http://www.sat.gob.mx/cfd/4";
                            break;
                        default:
                            return;
                    }
                }
                else {
                    // Retenciones documents are not checked for a version and always use the fixed
                    // retenciones namespace.
                    strTagInicioRaiz = "retenciones";
                    nsUrl = "http://www.sat.gob.mx/esquemas/retencionpago/2";
                }
                oNs.AddNamespace(strTagInicioRaiz, nsUrl);
                oNs.AddNamespace("si", "https://cfd.bralador.com.mx/publicar");
                // Only a direct Addenda child of the root is looked up. An Addenda deeper in the
                // tree is not seen, and a new one is appended instead.
                XmlNode oXmlAddenda = doc.DocumentElement.SelectSingleNode(strTagInicioRaiz + ":Addenda", oNs);
                if (oXmlAddenda != null) {
                    // The header is looked for only as a direct child of the Addenda, in the si
                    // namespace.
                    XmlNode oXmlAddendaBralador = oXmlAddenda.SelectSingleNode("si:Encabezado", oNs);
                    if (oXmlAddendaBralador != null) {
                        // El nodo del si:Encabezado ya existe, Agregamos un nuevo valor a la cadena del Origen
                        if (oXmlAddendaBralador.Attributes["Origen"] == null) {
                            // When there is no Origen yet, the attribute is created holding the
                            // package label and version alone.
                            oXmlAddendaBralador.Attributes.Append(doc.CreateAttribute("Origen"));
                            oXmlAddendaBralador.Attributes.GetNamedItem("Origen").Value = "MiteRia " + strVersionPaquete;
                        } else {
                            // An existing Origen keeps its text and gets " - " plus the label and
                            // version appended. Each call on the same document lengthens the
                            // chain; for example "X" becomes "X - <label> <version>".
                            oXmlAddendaBralador.Attributes["Origen"].Value = oXmlAddendaBralador.Attributes["Origen"].Value + " - MiteRia " + strVersionPaquete;
                        }
                        // The flag is set true only in this branch. A header added by this call
                        // leaves it false.
                        boolAddendaBraladorExistente = true;
                    }
                    else {
                        // se agrega el nodo de Encabezado al nodo de Addenda
                        XmlElement oXmlNodoBralador;
                        // Here the Addenda exists but has no header, so a new Encabezado is built
                        // and appended, and any other Addenda content is kept.
                        oXmlNodoBralador = doc.CreateElement("si", "Encabezado", "https://cfd.bralador.com.mx/publicar");
                        XmlAttribute oXmlAtributoBralador;
                        // se agrega el atributo xsi:schemaLocation
                        oXmlAtributoBralador = doc.CreateAttribute("xsi", "schemaLocation",
                            "http://www.w3.org/2001/XMLSchema-instance");
                        oXmlAtributoBralador.Value =
                            "https://cfd.bralador.com.mx/publicar https://cfd.bralador.com.mx/publicar/DocumentoBralador.xsd";
                        // schemaLocation and the xmlns:si declaration go on the Addenda element,
                        // not on the Encabezado. Append replaces an attribute of the same name, so
                        // an earlier schemaLocation value on the Addenda is replaced by this pair.
                        oXmlAddenda.Attributes.Append(oXmlAtributoBralador);
                        // se agrega el atributo xmlns:si
                        oXmlAtributoBralador = doc.CreateAttribute("xmlns:si");
                        // Writing xmlns:si as an ordinary attribute makes the serialized Addenda
                        // declare the si prefix used by the Encabezado.
                        oXmlAtributoBralador.Value = "https://cfd.bralador.com.mx/publicar";
                        oXmlAddenda.Attributes.Append(oXmlAtributoBralador);
                        // Agrega el atributo Origen
                        oXmlNodoBralador.Attributes.Append(doc.CreateAttribute("Origen"));
                        oXmlNodoBralador.Attributes.GetNamedItem("Origen").Value = "MiteRia " + strVersionPaquete;
                        // Se agrega el nodo de Encabezado
                        oXmlAddenda.AppendChild(oXmlNodoBralador);
                    }
                }
                else {
                    XmlElement oXmlAddendaNueva;
                    XmlElement oXmlNodoBralador;
                    // With no Addenda at all, one is created in the root's namespace with the cfdi
                    // or retenciones prefix, so the lookup above finds it on later calls.
                    oXmlAddendaNueva = doc.CreateElement(strTagInicioRaiz, "Addenda", nsUrl);
                    oXmlNodoBralador =
                        doc.CreateElement("si", "Encabezado",
                            "https://cfd.bralador.com.mx/publicar");
                    XmlAttribute oXmlAtributoBralador;
                    // se agrega el atributo xsi:schemaLocation
                    oXmlAtributoBralador = doc.CreateAttribute("xsi", "schemaLocation",
                        "http://www.w3.org/2001/XMLSchema-instance");
                    oXmlAtributoBralador.Value =
                        "https://cfd.bralador.com.mx/publicar https://cfd.bralador.com.mx/publicar/DocumentoBralador.xsd";
                    // These are the same attributes as in the existing-Addenda branch, here placed
                    // on the new Addenda.
                    oXmlAddendaNueva.Attributes.Append(oXmlAtributoBralador);
                    // se agrega el atributo xmlns:si
                    oXmlAtributoBralador = doc.CreateAttribute("xmlns:si");
                    oXmlAtributoBralador.Value = "https://cfd.bralador.com.mx/publicar";
                    oXmlAddendaNueva.Attributes.Append(oXmlAtributoBralador);
                    // Agrega el atributo Origen
                    oXmlNodoBralador.Attributes.Append(doc.CreateAttribute("Origen"));
                    oXmlNodoBralador.Attributes.GetNamedItem("Origen").Value = "MiteRia " + strVersionPaquete;
                    // Se agrega el nodo de Encabezado
                    oXmlAddendaNueva.AppendChild(oXmlNodoBralador);
                    // Se agrega el nodo de addenda
                    doc.DocumentElement.AppendChild(oXmlAddendaNueva);
                }
            } catch (System.Exception) {
            }
        }

        /// <summary>
        ///     Elimina el nodo de la Addenda Bralador del XML indicado
        /// </summary>
        /// <param name="xmlDoc">Xml del cfdi a eliminar la addenda existente</param>
        /// <param name="retenciones">Indica si el xml es de retenciones</param> 
        protected internal static void DeleteAddendaEstandarBralador(ref XmlDocument xmlDoc, bool retenciones = false)
        {
            // The whole removal runs under a catch-all, so a failure at any step leaves the
            // earlier edits in place and is not reported.
            try {
                XmlNodeList nodeList = null;
                string tag = "";
                if (!retenciones) {
                    tag = "cfdi";
                }
                else {
                    tag = "retenciones";
                }
                // This matches the literal qualified name anywhere in the document, so an Addenda
                // written with another prefix is not found.
                nodeList = xmlDoc.GetElementsByTagName(tag + ":Addenda");
                // The method acts only when exactly one Addenda matches. Zero or several matches
                // leave the document unchanged.
                if (nodeList.Count == 1) {
                    foreach (XmlNode oXmlNodoBralador in nodeList[0].ChildNodes) {
                        // Children are matched by qualified name, so only an Encabezado written
                        // with the si prefix is removed.
                        if (oXmlNodoBralador.Name == "si:Encabezado") {
                            nodeList[0].RemoveChild(oXmlNodoBralador);
                        }
                    }
                    // Only the header's schema pair is cut out of schemaLocation, and any other
                    // pairs are kept. For example, "A a.xsd <pair>" becomes "A a.xsd " with a
                    // trailing space.
                    if (nodeList[0].Attributes.GetNamedItem("xsi:schemaLocation") != null) {
                        nodeList[0].Attributes.GetNamedItem("xsi:schemaLocation").Value = nodeList[0].Attributes
                            .GetNamedItem("xsi:schemaLocation").Value.Replace(
                            "https://cfd.bralador.com.mx/publicar https://cfd.bralador.com.mx/publicar/DocumentoBralador.xsd", "");
                    }
                    XmlElement el = (XmlElement)nodeList[0];
                    // This drops the si prefix declaration that the insert method added.
                    el.RemoveAttribute("xmlns:si");
                    XmlNode schemaLocation = nodeList[0].Attributes.GetNamedItem("xsi:schemaLocation");
                    // A schemaLocation that is empty or only spaces after the cut is removed
                    // entirely.
                    if (schemaLocation != null && schemaLocation.Value.Trim() == "") {
                        el.RemoveAttribute("xsi:schemaLocation");
                    }
                    // The Addenda itself is removed only when no attribute and no child remain, so
                    // other addenda content survives. The Addenda must be a direct child of the
                    // root for this call to succeed.
                    if (!el.HasAttributes && !el.HasChildNodes) {
                        xmlDoc.DocumentElement.RemoveChild(nodeList[0]);
                    }
                }
            } catch (System.Exception) {
            }
        }
    }
}
