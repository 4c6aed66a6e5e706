/*
 * Serializes objects to XML, edits attributes in XML documents, checks text and numeric limits,
 * validates documents against folders of XSD files, and seals CFDI and retention documents. The
 * sealing methods all run the same sequence. They check the tool and certificate files under
 * ApplicationPath and validate the certificate. Next they write the certificate data, and
 * optionally the current date, into both the XML and the passed object. Then they build the
 * original string with an XSLT, validate against the schemas, rebuild a .pfx next to the .cer,
 * sign the original string and write the seal back. Every failure in them returns a ReturnXML
 * marked by errorSellado with a numeric code, while the attribute-editing helpers return false or
 * an empty string instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Reflection;
using System.Xml.Schema;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;

namespace MiteRia.Utils
{
    /// <summary>
    /// Static helpers with no fields; the only state they touch is the calling thread's culture,
    /// set by the two serializing methods, and files on disk such as the .pfx that sealing writes
    /// next to the certificate.
    /// </summary>
    public static class UtilsXml
    {
        #region Complements XML

        /// <summary>
        /// Serializes objComplemento as type tipoCompl into an in-memory UTF-8 stream, reparses
        /// that text into a new XmlDocument and hands back its root element. On failure pMsg
        /// receives the exception message and the result is null; on success pMsg is left as the
        /// caller passed it.
        /// </summary>
        public static XmlElement creaXmlComplemento(object objComplemento, string prefijo, string strNS, Type tipoCompl, ref string pMsg)
        {
            // This changes the culture of the whole calling thread, not just this call, so number
            // and date formatting and parsing done later on the same thread also follow es-MX.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);

            try
            {
                MemoryStream memInp = new MemoryStream();

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Registering prefijo for strNS makes the serializer write elements of that
                // namespace with this prefix instead of choosing its own.
                ns.Add(prefijo, strNS);

                XmlTextWriter xwInp = new XmlTextWriter(memInp, Encoding.UTF8);
                XmlDocument objXmlDocInp = new XmlDocument();

                xwInp.Formatting = Formatting.Indented;
                xwInp.Indentation = 4;

                // objComplemento must be serializable as tipoCompl; if not, the constructor or
                // Serialize throws and the catch below turns that into a null result with the
                // message in pMsg.
                XmlSerializer serializer = new XmlSerializer(tipoCompl);

                serializer.Serialize(xwInp, objComplemento, ns);

                StreamReader srInp = new StreamReader(memInp);
                // Serialization leaves the stream positioned at its end; without rewinding to the
                // start, ReadToEnd would read nothing and LoadXml would fail on empty text.
                memInp.Seek(0, SeekOrigin.Begin);
                objXmlDocInp.LoadXml(srInp.ReadToEnd());
                xwInp.Close();

                // The element still belongs to objXmlDocInp, so placing it in another XmlDocument
                // requires ImportNode there first; appending it directly would throw.
                return (objXmlDocInp.DocumentElement);
            }
            catch (Exception ex)
            {
                pMsg = ex.Message;
                return null;
            }
        }


        /// <summary>
        /// Same steps as creaXmlComplemento, but every prefix and namespace pair in arrNs is
        /// registered and the whole reparsed document is returned rather than only its root.
        /// </summary>
        public static XmlDocument creaXmlDocumento(object objXml, namespaces[] arrNs, Type tipoCompl, ref string pMsg)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);

            try
            {
                MemoryStream memInp = new MemoryStream();

                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();

                // A null arrNs throws inside the try, so it ends as a null result with the message
                // in pMsg rather than an exception.
                foreach (var nss in arrNs)
                {
                    ns.Add(nss.Prefijo, nss.UrlNS);
                }

                XmlTextWriter xwInp = new XmlTextWriter(memInp, Encoding.UTF8);
                XmlDocument objXmlDocInp = new XmlDocument();

                xwInp.Formatting = Formatting.Indented;
                xwInp.Indentation = 4;

                XmlSerializer serializer = new XmlSerializer(tipoCompl);

                serializer.Serialize(xwInp, objXml, ns);

                StreamReader srInp = new StreamReader(memInp);
                memInp.Seek(0, SeekOrigin.Begin);
                objXmlDocInp.LoadXml(srInp.ReadToEnd());
                xwInp.Close();

                return objXmlDocInp;
            }
            catch (Exception ex)
            {
                pMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Removes attribute attrib from the element named nodo, matched by qualified name such as
        /// "cfdi:Emisor", among the descendants of pXmlDoc only; the element itself is never
        /// matched. It returns true only when exactly one such element exists.
        /// </summary>
        public static bool EliminaAtributoEnXml(ref XmlElement pXmlDoc, string nodo, string attrib)
        {
            try
            {
                XmlNodeList nl = pXmlDoc.GetElementsByTagName(nodo);

                // Zero or several matching elements leave the XML untouched and return false; any
                // exception during removal is also reported as false.
                if (nl.Count == 1)
                {
                    XmlAttribute atribute = nl[0].Attributes[attrib];
                    nl[0].Attributes.Remove(atribute);

                    return true;
                }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the XmlElement overload, but the search covers every element of the document,
        /// the root included.
        /// </summary>
        public static bool EliminaAtributoEnXml(ref XmlDocument pXmlDoc, string nodo, string attrib)
        {
            try
            {
                XmlNodeList nl = pXmlDoc.GetElementsByTagName(nodo);

                if (nl.Count == 1)
                {
                    XmlAttribute atribute = nl[0].Attributes[attrib];
                    nl[0].Attributes.Remove(atribute);

                    return true;
                }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the value of an attribute that already exists on the single element named nodo;
        /// it never creates one.
        /// </summary>
        public static bool CambiaValorAtributoEnXml(ref XmlDocument pXmlDoc, string nodo, string attrib, string value)
        {
            try
            {
                XmlNodeList nl = pXmlDoc.GetElementsByTagName(nodo);

                if (nl.Count == 1)
                {
                    // A missing attribute makes the indexer return null, so this line throws and
                    // the catch reports false.
                    nl[0].Attributes[attrib].Value = value;

                    return true;
                }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Turns free text into an attribute value: the pipe becomes a slash, tabs and line breaks
        /// become spaces, and whitespace runs collapse to one space with the ends trimmed. Example:
        /// " a|b\t\tc " becomes " a/b  c " after the replacements, then "a/b  c" after Trim, then
        /// "a/b c" after the regex. A null pCadena throws on the first Replace.
        /// </summary>
        public static string escribeAtributoConReglasA20CFDI(string pNombreAttrib, string pCadena, bool pRequerido)
        {
            pCadena = pCadena.Replace("|", "/");
            pCadena = pCadena.Replace("\t", " ");
            pCadena = pCadena.Replace("\n", " ");
            pCadena = pCadena.Replace("\r", " ");
            pCadena = pCadena.Trim();

            Regex espacios = new Regex(@"\s+");
            pCadena = espacios.Replace(pCadena, " ").Trim();

            // Only a required attribute that ends up empty throws, and its message names the
            // attribute; an optional one comes back as "".
            if (pRequerido && pCadena.Length == 0)
                throw new Exception("Falta atributo " + pNombreAttrib + " requerido para la formación del CFDI");

            return pCadena;
        }

        #region Restricciones de los complementos

        /// <summary>
        /// Kinds of numeric restriction that TieneRestriccionNumerica checks.
        /// </summary>
        public enum TipoRestriccionNumero
        {
            decimales
        }

        /// <summary>
        /// Kinds of text restriction that TieneRestriccionAlfa checks.
        /// </summary>
        public enum tipoRestriccionAlfa
        {
            longitud
        }

        /// <summary>
        /// True when pValor breaks the restriction: for decimales, it is not an unsigned number with
        /// up to pEnteros integer digits (exactly pEnteros when pEnterosExactos) and up to
        /// pDecimales decimals after a dot (the decimals may be left out when pDecimalesOpcionales).
        /// </summary>
        public static bool TieneRestriccionNumerica(string pValor, TipoRestriccionNumero pTipo, int pEnteros, bool pEnterosExactos, int pDecimales, bool pDecimalesOpcionales)
        {
            // Example: pEnteros 3, pEnterosExactos false, pDecimales 2, pDecimalesOpcionales true
            // gives ^[0-9]{1,3}(\.[0-9]{1,2})?$, so "123.45" and "7" pass while "1234" and "1.234"
            // break the restriction. With pEnterosExactos true the quantifier becomes {3}.
            string patron = string.Format(@"^[0-9]{{{0}{1}}}(\.[0-9]{{1,{2}}}){3}$", pEnterosExactos ? "" : "1,", pEnteros, pDecimales, pDecimalesOpcionales ? "?" : "");
            // A null value always counts as breaking the restriction, whatever the other arguments
            // say.
            return pValor == null || !Regex.IsMatch(pValor, patron);
        }

        /// <summary>
        /// True when pValor breaks the restriction: for longitud, it is longer than pLongitud, or
        /// null or empty when pPermiteVacio is false.
        /// </summary>
        public static bool TieneRestriccionAlfa(string pValor, tipoRestriccionAlfa pTipo, int pLongitud, bool pPermiteVacio)
        {
            if (string.IsNullOrEmpty(pValor))
                return !pPermiteVacio;
            // Example: with pLongitud 5, "abcde" passes and "abcdef" breaks; the count is in
            // UTF-16 chars.
            return pValor.Length > pLongitud;
        }

        /// <summary>
        /// Leaves the namespace declarations of the two prefixes to the Comprobante that receives
        /// the complement: removes xmlns:pPrefijo1 and xmlns:pPrefijo2 from the element, where the
        /// serializer may have repeated them.
        /// </summary>
        public static void SubeTfd_ComprobanteYClaveUSA(ref XmlElement pElemento, string pPrefijo1, string pPrefijo2)
        {
            // RemoveAttribute matches the qualified name, so "xmlns:" plus the prefix hits the
            // declaration as written; an absent declaration leaves the element unchanged.
            pElemento.RemoveAttribute("xmlns:" + pPrefijo1);
            pElemento.RemoveAttribute("xmlns:" + pPrefijo2);
        }

        #endregion

        /// <summary>
        /// Appends the full path of nameXsd.xsd in pathXsdsDir to the list, keeping call order. A
        /// missing file throws ArgumentException instead, which the validators catch to stop before
        /// any validation.
        /// </summary>
        private static void addXsdFileToList(ref List<string> lsXsds, string pathXsdsDir, string nameXsd)
        {
            string rutaXsd = Path.Combine(pathXsdsDir, nameXsd + ".xsd");

            if (File.Exists(rutaXsd))
            {
                lsXsds.Add(rutaXsd);
                return;
            }

            // The message holds the full path that was looked for, and it becomes the caller's
            // msgError.
            throw new ArgumentException(string.Format("Archivo <{0}> no encontrado.", rutaXsd));
        }

        /// <summary>
        /// Validates a CFDI 3.3 document against the main schema named by rutaXsds plus a fixed
        /// list of companion schemas that must all sit in the same folder. It returns false with
        /// the first missing file in msgError, or validates and appends every validation message to
        /// msgError.
        /// </summary>
        public static bool EsXmlValidoContraEsquema(XmlDocument xml, ref string msgError, string rutaXsds)
        {
            // Example: rutaXsds "C:\App\SAT\Xsd\cfdv33.xsd" gives pathXsds "C:\App\SAT\Xsd", and
            // the main schema is re-added below as "cfdv33" in that folder.
            string pathXsds = Path.GetDirectoryName(rutaXsds);
            List<string> lsXsds = new List<string>();

            XmlSchemaSet schemas = new XmlSchemaSet();

            bool isValid = true;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Loaded before the try blocks, so a failure here propagates to the caller; the
            // sealing methods turn it into error code 100.
            XDocument doc = XDocument.Load(new XmlNodeReader(xml));
            try
            {
                addXsdFileToList(ref lsXsds, pathXsds, Path.GetFileNameWithoutExtension(rutaXsds));
                // Every name here must exist as a .xsd file in pathXsds; one missing file ends the
                // method with false before any schema is loaded.
                addXsdFileToList(ref lsXsds, pathXsds, "ecc11");
                addXsdFileToList(ref lsXsds, pathXsds, "donat11");
                addXsdFileToList(ref lsXsds, pathXsds, "divisas");
                addXsdFileToList(ref lsXsds, pathXsds, "implocal");
                addXsdFileToList(ref lsXsds, pathXsds, "leyendasFisc");
                addXsdFileToList(ref lsXsds, pathXsds, "pfic");
                addXsdFileToList(ref lsXsds, pathXsds, "TuristaPasajeroExtranjero");
                addXsdFileToList(ref lsXsds, pathXsds, "nomina12");
                addXsdFileToList(ref lsXsds, pathXsds, "cfdiregistrofiscal");
                addXsdFileToList(ref lsXsds, pathXsds, "pagoenespecie");
                addXsdFileToList(ref lsXsds, pathXsds, "aerolineas");
                addXsdFileToList(ref lsXsds, pathXsds, "valesdedespensa");
                addXsdFileToList(ref lsXsds, pathXsds, "consumodecombustibles");
                addXsdFileToList(ref lsXsds, pathXsds, "notariospublicos");
                addXsdFileToList(ref lsXsds, pathXsds, "vehiculousado");
                addXsdFileToList(ref lsXsds, pathXsds, "servicioparcialconstruccion");
                addXsdFileToList(ref lsXsds, pathXsds, "renovacionysustitucionvehiculos");
                addXsdFileToList(ref lsXsds, pathXsds, "certificadodedestruccion");
                addXsdFileToList(ref lsXsds, pathXsds, "obrasarteantiguedades");
                addXsdFileToList(ref lsXsds, pathXsds, "ComercioExterior11");
                addXsdFileToList(ref lsXsds, pathXsds, "ine11");
                addXsdFileToList(ref lsXsds, pathXsds, "iedu");
                addXsdFileToList(ref lsXsds, pathXsds, "ventavehiculos11");
                addXsdFileToList(ref lsXsds, pathXsds, "terceros11");
                addXsdFileToList(ref lsXsds, pathXsds, "Pagos10");
                addXsdFileToList(ref lsXsds, pathXsds, "CartaPorte");
                addXsdFileToList(ref lsXsds, pathXsds, "CartaPorte20");
                addXsdFileToList(ref lsXsds, pathXsds, "catCartaPorte");
                addXsdFileToList(ref lsXsds, pathXsds, "catCFDI");
                addXsdFileToList(ref lsXsds, pathXsds, "catComExt");
                addXsdFileToList(ref lsXsds, pathXsds, "catNomina");
                addXsdFileToList(ref lsXsds, pathXsds, "tdCFDI");
                addXsdFileToList(ref lsXsds, pathXsds, "detallista");
            }
            catch (ArgumentException ex)
            {
                // Replaces msgError instead of appending, and the document is never validated in
                // this case.
                msgError = ex.Message;
                return false;
            }
            
            // A null target namespace makes each schema register under its own targetNamespace.
            // Errors while reading a schema are not XmlSchemaValidationException, so they escape
            // this method.
            foreach (string xsdFile in lsXsds) { schemas.Add(null, xsdFile); }
            try
            {
                // The handler receives every event, warnings included, and each one marks the
                // document invalid. Because a handler is given, validation goes on past the first
                // problem and collects them all.
                doc.Validate(schemas, (s, e) =>
                {
                    isValid = false;
                    sb.AppendLine($"Line: {e.Exception.LineNumber}, Message: {e.Exception.Message} ");
                });
            }
            catch (XmlSchemaValidationException ex)
            {
                // Reached only for validation exceptions raised outside the handler; its message
                // is appended ahead of the collected lines.
                msgError = msgError + ex.Message;
                isValid = false;
            }
            // Appended to whatever msgError held on entry, so callers reset it to "" first to get
            // only this run's messages.
            msgError = msgError + sb.ToString();

            return isValid;
        }

        /// <summary>
        /// Same flow as EsXmlValidoContraEsquema, with the companion schema list used for CFDI 4.0
        /// documents.
        /// </summary>
        public static bool EsCFDI40ValidoContraEsquema(XmlDocument xml, ref string msgError, string rutaXsds)
        {
            string pathXsds = Path.GetDirectoryName(rutaXsds);
            List<string>lsXsds = new List<string>();

            XmlSchemaSet schemas = new XmlSchemaSet();

            bool isValid = true;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            XDocument doc = XDocument.Load(new XmlNodeReader(xml));
            try
            {
                // The list differs from the 3.3 one: later complement versions such as Pagos20,
                // ComercioExterior20 and CartaPorte30/31 are required here, and several catalogs
                // and tdCFDI are not.
                addXsdFileToList(ref lsXsds, pathXsds, Path.GetFileNameWithoutExtension(rutaXsds));
                addXsdFileToList(ref lsXsds, pathXsds, "donat11");
                addXsdFileToList(ref lsXsds, pathXsds, "divisas");
                addXsdFileToList(ref lsXsds, pathXsds, "implocal");
                addXsdFileToList(ref lsXsds, pathXsds, "leyendasFisc");
                addXsdFileToList(ref lsXsds, pathXsds, "pfic");
                addXsdFileToList(ref lsXsds, pathXsds, "TuristaPasajeroExtranjero");
                addXsdFileToList(ref lsXsds, pathXsds, "nomina12");
                addXsdFileToList(ref lsXsds, pathXsds, "cfdiregistrofiscal");
                addXsdFileToList(ref lsXsds, pathXsds, "pagoenespecie");
                addXsdFileToList(ref lsXsds, pathXsds, "aerolineas");
                addXsdFileToList(ref lsXsds, pathXsds, "valesdedespensa");
                addXsdFileToList(ref lsXsds, pathXsds, "notariospublicos");
                addXsdFileToList(ref lsXsds, pathXsds, "vehiculousado");
                addXsdFileToList(ref lsXsds, pathXsds, "servicioparcialconstruccion");
                addXsdFileToList(ref lsXsds, pathXsds, "renovacionysustitucionvehiculos");
                addXsdFileToList(ref lsXsds, pathXsds, "certificadodedestruccion");
                addXsdFileToList(ref lsXsds, pathXsds, "obrasarteantiguedades");
                addXsdFileToList(ref lsXsds, pathXsds, "ComercioExterior11");
                addXsdFileToList(ref lsXsds, pathXsds, "ine11");
                addXsdFileToList(ref lsXsds, pathXsds, "iedu");
                addXsdFileToList(ref lsXsds, pathXsds, "ventavehiculos11");
                addXsdFileToList(ref lsXsds, pathXsds, "detallista");
                addXsdFileToList(ref lsXsds, pathXsds, "ecc12");
                addXsdFileToList(ref lsXsds, pathXsds, "consumodeCombustibles11");
                addXsdFileToList(ref lsXsds, pathXsds, "GastosHidrocarburos10");
                addXsdFileToList(ref lsXsds, pathXsds, "IngresosHidrocarburos");
                addXsdFileToList(ref lsXsds, pathXsds, "CartaPorte20");
                addXsdFileToList(ref lsXsds, pathXsds, "Pagos20");
                addXsdFileToList(ref lsXsds, pathXsds, "CartaPorte30");
                addXsdFileToList(ref lsXsds, pathXsds, "ComercioExterior20");
                addXsdFileToList(ref lsXsds, pathXsds, "CartaPorte31");
            }
            catch (ArgumentException ex)
            {
                msgError = ex.Message;
                return false;
            }

            foreach (string xsdFile in lsXsds) { schemas.Add(null, xsdFile); }
            try
            {
                doc.Validate(schemas, (s, e) =>
                {
                    isValid = false;
                    sb.AppendLine($"Line: {e.Exception.LineNumber}, Message: {e.Exception.Message} ");
                });
            }
            catch (XmlSchemaValidationException ex)
            {
                msgError = msgError + ex.Message;
                isValid = false;
            }
            msgError = msgError + sb.ToString();

            return isValid;
        }

        /// <summary>
        /// Validates a retention document against its main schema and retention catalogs. tdCFDI is
        /// taken from the CFDI schema folder that sits beside the retention schema folder.
        /// </summary>
        public static bool EsXmlRetencionesValidoContraEsquema(XmlDocument xml, ref string msgError, string rutaXsds)
        {
            string pathXsds = Path.GetDirectoryName(rutaXsds);
            List<string> lsXsds = new List<string>();

            XmlSchemaSet schemas = new XmlSchemaSet();

            bool isValid = true;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            XDocument doc = XDocument.Load(new XmlNodeReader(xml));

            // Example: rutaXsds "C:\App\SAT\XsdRetenciones\retencionpagov1.xsd" gives pathXsds
            // "C:\App\SAT\XsdRetenciones", its parent "C:\App\SAT", and so xsdCFDI
            // "C:\App\SAT\Xsd".
            var xsdCFDI = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pathXsds), "Xsd");

            try
            {
                addXsdFileToList(ref lsXsds, pathXsds, Path.GetFileNameWithoutExtension(rutaXsds));
                addXsdFileToList(ref lsXsds, pathXsds, "catRetenciones");
                addXsdFileToList(ref lsXsds, pathXsds, "ServiciosPlataformasTecnologicas10");
                addXsdFileToList(ref lsXsds, pathXsds, "CatPlataformasTecnologicas");
                // The only schema read from xsdCFDI; the other four come from the retention
                // folder.
                addXsdFileToList(ref lsXsds, xsdCFDI, "tdCFDI");
            }
            catch (ArgumentException ex)
            {
                msgError = ex.Message;
                return false;
            }

            foreach (string xsdFile in lsXsds) { schemas.Add(null, xsdFile); }
            try
            {
                doc.Validate(schemas, (s, e) =>
                {
                    isValid = false;
                    sb.AppendLine($"Line: {e.Exception.LineNumber}, Message: {e.Exception.Message} ");
                });
            }
            catch (XmlSchemaValidationException ex)
            {
                msgError = msgError + ex.Message;
                isValid = false;
            }
            msgError = msgError + sb.ToString();

            return isValid;
        }

        /// <summary>
        /// Same as EsXmlRetencionesValidoContraEsquema, but catCFDI is also loaded from the sibling
        /// CFDI schema folder.
        /// </summary>
        public static bool EsReten20ValidoContraEsquema(XmlDocument xml, ref string msgError, string rutaXsds)
        {
            string pathXsds = Path.GetDirectoryName(rutaXsds);
            List<string> lsXsds = new List<string>();

            XmlSchemaSet schemas = new XmlSchemaSet();

            bool isValid = true;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            XDocument doc = XDocument.Load(new XmlNodeReader(xml));

            var xsdCFDI = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(pathXsds), "Xsd");

            try
            {
                addXsdFileToList(ref lsXsds, pathXsds, Path.GetFileNameWithoutExtension(rutaXsds));
                addXsdFileToList(ref lsXsds, pathXsds, "catRetenciones");
                addXsdFileToList(ref lsXsds, pathXsds, "ServiciosPlataformasTecnologicas10");
                addXsdFileToList(ref lsXsds, pathXsds, "CatPlataformasTecnologicas");
                addXsdFileToList(ref lsXsds, xsdCFDI, "tdCFDI");
                // Added after tdCFDI, so a missing catCFDI is reported only once tdCFDI has been
                // found.
                addXsdFileToList(ref lsXsds, xsdCFDI, "catCFDI");
            }
            catch (ArgumentException ex)
            {
                msgError = ex.Message;
                return false;
            }

            foreach (string xsdFile in lsXsds) { schemas.Add(null, xsdFile); }
            try
            {
                doc.Validate(schemas, (s, e) =>
                {
                    isValid = false;
                    sb.AppendLine($"Line: {e.Exception.LineNumber}, Message: {e.Exception.Message} ");
                });
            }
            catch (XmlSchemaValidationException ex)
            {
                msgError = msgError + ex.Message;
                isValid = false;
            }
            msgError = msgError + sb.ToString();

            return isValid;
        }

        /// <summary>
        /// Sets an existing attribute on the single element named prefijo:nodo and returns whether
        /// it did; the attribute is never created.
        /// </summary>
        public static bool actualizaAtributoEnCFDI(ref XmlDocument pCfdi, string prefijo, string nodo, string attrib, string valor)
        {
            try
            {
                XmlNodeList nl = null;
                // Example: "cfdi" becomes "cfdi:", "cfdi:" stays as it is, and a null or empty
                // prefix searches for the bare nodo.
                if (!String.IsNullOrEmpty(prefijo) && !prefijo.EndsWith(":"))
                    prefijo = prefijo + ":";

                nl = pCfdi.GetElementsByTagName(prefijo + nodo);
                // Zero or several matching elements, or a missing attribute, return false and
                // leave the document as it was.
                if (nl != null && nl.Count == 1)
                {
                    XmlAttribute atribute = nl[0].Attributes[attrib];
                    if (atribute != null)
                    {
                        atribute.Value = valor;
                        return true;
                    }
                    else
                        return false;
                }
                else
                    return false;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Seals a CFDI 3.3 XmlDocument and keeps objCfdi in step with it. Result codes: 100 for
        /// missing tool, schema, XSLT, certificate or key files and for any exception; 101 for a
        /// certificate that fails validation; 102 for an empty original string; 103 for schema
        /// errors; 104 when the .pfx cannot be built or the signature is empty.
        /// </summary>
        public static Returns.ReturnXML sellaComprobante33(XmlDocument xml, string rutaCert, string rutaKey, string pwdCert, bool asignaFechaEmisionActual, bool validaXsds, ref Version3_3.Comprobante objCfdi)
        {
            Returns.ReturnXML res = new Returns.ReturnXML();

            try
            {
                string rfcEmisor = "";
                DateTime fechaEmision = DateTime.MinValue;
                string msg = "";
                string cadenaOriginal = "";
                string sello = "";
                XmlDocument xmlCfdSinAddenda = new XmlDocument();
                // All tool, schema and XSLT paths are resolved under the folder of the running
                // assembly, so the SAT subfolders must ship next to it.
                string rutaOpenSSL = Path.Combine(ApplicationPath(), @"SAT\Openssl\openssl.exe");
                string rutaXsd = Path.Combine(ApplicationPath(), @"SAT\Xsd\cfdv33.xsd");
                string rutaXslt = Path.Combine(ApplicationPath(), @"SAT\Xslt\cadenaoriginal_3_3.xslt");

                if (!File.Exists(rutaOpenSSL) || !File.Exists(rutaXsd) || !File.Exists(rutaXslt))
                {
                    res.errorSellado("100", rutaOpenSSL + Environment.NewLine + rutaXsd + Environment.NewLine + rutaXslt);

                    return res;
                }

                // Fails with code 100 listing both paths when either file fails the check, before
                // the XML is read.
                if (!Archivos.esTipoArchivoCorrectoYExiste(rutaCert, "cer") || !Archivos.esTipoArchivoCorrectoYExiste(rutaKey, "key"))
                {
                    res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey);

                    return res;
                }

                #region Verifica Certificado

                // The RFC and date used to validate the certificate are read from the XML, not
                // from objCfdi.
                obtenInfoGeneralCfdi33(xml, ref rfcEmisor, ref fechaEmision);

                if (!UtilsCerts.EsCertificadoValido(rutaCert, rutaKey, pwdCert, rfcEmisor, fechaEmision, rutaOpenSSL, ref msg))
                {
                    res.errorSellado("101", msg);

                    return res;
                }

                #endregion

                // Neither return value is checked, so NoCertificado and Certificado must already
                // exist on the root cfdi:Comprobante for the values to reach the XML.
                actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "NoCertificado", UtilsCerts.getSerieCertificado(rutaCert));

                actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "Certificado", UtilsCerts.getContentCertificado(rutaCert));

                // objCfdi is updated as the steps run, so after a later failure it keeps the
                // certificate data, and possibly the date, already set here.
                objCfdi.NoCertificado = UtilsCerts.getSerieCertificado(rutaCert);
                objCfdi.Certificado = UtilsCerts.getContentCertificado(rutaCert);

                // When asked, the date is replaced after the certificate check, so the certificate
                // was checked against the date originally in the XML.
                if (asignaFechaEmisionActual)
                {
                    DateTime fechaAhora = DateTime.Now;

                    actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "Fecha", fechaAhora.ToString("yyyy-MM-dd'T'HH:mm:ss"));

                    objCfdi.Fecha = fechaAhora;
                }

                msg = "";
                // Built only after every attribute change above, because the signed text must
                // match the final attribute values; changing one afterwards would make the seal
                // disagree with the document.
                cadenaOriginal = CreateOriginalString(ref msg, xml, rutaXslt);

                // An empty string, which CreateOriginalString returns on any failure, or exactly
                // "|||" stops sealing with code 102 and the transform's message.
                if (cadenaOriginal.Equals("", StringComparison.OrdinalIgnoreCase) || cadenaOriginal.Equals("|||", StringComparison.OrdinalIgnoreCase))
                {
                    res.errorSellado("102", msg);

                    return res;
                }

                res.CadenaOriginal = cadenaOriginal;

                // The copy is made through OuterXml, so removing the addenda from it leaves the
                // XML that is returned untouched.
                xmlCfdSinAddenda.LoadXml(xml.OuterXml);

                // Only a single addenda is removed. The root must be cfdi:Comprobante in the
                // registered namespace, or SelectSingleNode returns null and the resulting
                // exception ends as code 100.
                if (xmlCfdSinAddenda.GetElementsByTagName("cfdi:Addenda").Count == 1)
                {
                    XmlNamespaceManager NamespaceMgr = new XmlNamespaceManager(xmlCfdSinAddenda.NameTable);
                    NamespaceMgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");

                    xmlCfdSinAddenda.SelectSingleNode("cfdi:Comprobante", NamespaceMgr).RemoveChild(xmlCfdSinAddenda.GetElementsByTagName("cfdi:Addenda")[0]);
                }

                // Schema checks run on the copy without addenda, so an addenda's content is never
                // validated against the schemas.
                if (validaXsds == true)
                {
                    msg = "";
                    if (!EsXmlValidoContraEsquema(xmlCfdSinAddenda, ref msg, rutaXsd))
                    {
                        res.errorSellado("103", msg);

                        return res;
                    }

                }

                // The .pfx path is the certificate path with its last three characters swapped:
                // "C:\c\emisor.cer" becomes "C:\c\emisor.pfx". Any old file there is deleted
                // first.
                if (File.Exists(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx"))
                {
                    File.Delete(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx");
                }

                // pwdCert is passed by reference, so whatever value the conversion leaves in it is
                // the one used to open the .pfx below.
                if (!UtilsCerts.convierteCertificadoAPFX(rutaCert, rutaKey, ref pwdCert, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", ref msg, rutaOpenSSL))
                {
                    res.errorSellado("104", msg);

                    return res;
                }

                // Exceptions from signing are rethrown and end in the catch below as code 100.
                sello = GetSignature256_net(cadenaOriginal, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", pwdCert);


                if (string.IsNullOrEmpty(sello))
                {
                    res.errorSellado("104", @"No se pudo generar el sello.");

                    return res;
                }

                // Written last and outside the original string, so setting the seal does not
                // change the signed text already computed.
                actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "Sello", sello);

                objCfdi.Sello = sello;

                res.XML = xml;
                res.EstaSellado = true;
                return res;
            }
            catch (Exception ex)
            {
                // Any unexpected exception, including those from the helpers, is reported with
                // both key file paths, the message and the stack trace.
                res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);

                return res;
            }
        }

        /// <summary>
        /// Same sequence as sellaComprobante33, using the CFDI 4.0 schema and XSLT, the 4.0
        /// companion schema list and the 4.0 namespace for removing the addenda, with a timestamped
        /// console line before each major step.
        /// </summary>
        public static Returns.ReturnXML sellaComprobante40(XmlDocument xml, string rutaCert, string rutaKey, string pwdCert, bool asignaFechaEmisionActual, bool validaXsds, ref Version3_3.Comprobante objCfdi)
        {
            Returns.ReturnXML res = new Returns.ReturnXML();

            try
            {
                string rfcEmisor = "";
                DateTime fechaEmision = DateTime.MinValue;
                string msg = "";
                string cadenaOriginal = "";
                string sello = "";
                XmlDocument xmlCfdSinAddenda = new XmlDocument();
                string rutaOpenSSL = Path.Combine(ApplicationPath(), @"SAT\Openssl\openssl.exe");
                string rutaXsd = Path.Combine(ApplicationPath(), @"SAT\Xsd\cfdv40.xsd");
                string rutaXslt = Path.Combine(ApplicationPath(), @"SAT\Xslt\cadenaoriginal_4_0.xslt");

                if (!File.Exists(rutaOpenSSL) || !File.Exists(rutaXsd) || !File.Exists(rutaXslt))
                {
                    res.errorSellado("100", rutaOpenSSL + Environment.NewLine + rutaXsd + Environment.NewLine + rutaXslt);

                    return res;
                }

                if (!Archivos.esTipoArchivoCorrectoYExiste(rutaCert, "cer") || !Archivos.esTipoArchivoCorrectoYExiste(rutaKey, "key"))
                {
                    res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey);

                    return res;
                }

                #region Verifica Certificado

                Console.WriteLine($"{DateTime.Now} - obtenInfoGeneralCfdi33");
                // The same reader serves 4.0 documents: it looks for cfdi:Emisor with Rfc and a
                // Fecha attribute on the root.
                obtenInfoGeneralCfdi33(xml, ref rfcEmisor, ref fechaEmision);

                Console.WriteLine($"{DateTime.Now} - " + "EsCertificadoValido");
                if (!UtilsCerts.EsCertificadoValido(rutaCert, rutaKey, pwdCert, rfcEmisor, fechaEmision, rutaOpenSSL, ref msg))
                {
                    res.errorSellado("101", msg);

                    return res;
                }

                #endregion

                actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "NoCertificado", UtilsCerts.getSerieCertificado(rutaCert));

                actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "Certificado", UtilsCerts.getContentCertificado(rutaCert));

                objCfdi.NoCertificado = UtilsCerts.getSerieCertificado(rutaCert);
                objCfdi.Certificado = UtilsCerts.getContentCertificado(rutaCert);

                if (asignaFechaEmisionActual)
                {
                    DateTime fechaAhora = DateTime.Now;

                    actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "Fecha", fechaAhora.ToString("yyyy-MM-dd'T'HH:mm:ss"));

                    objCfdi.Fecha = fechaAhora;
                }

                msg = "";
                Console.WriteLine($"{DateTime.Now} - " + "CreateOriginalString");
                cadenaOriginal = CreateOriginalString(ref msg, xml, rutaXslt);

                if (cadenaOriginal.Equals("", StringComparison.OrdinalIgnoreCase) || cadenaOriginal.Equals("|||", StringComparison.OrdinalIgnoreCase))
                {
                    res.errorSellado("102", msg);

                    return res;
                }

                res.CadenaOriginal = cadenaOriginal;
                Console.WriteLine($"{DateTime.Now} - " + "quita la addenda");
                xmlCfdSinAddenda.LoadXml(xml.OuterXml);

                if (xmlCfdSinAddenda.GetElementsByTagName("cfdi:Addenda").Count == 1)
                {
                    XmlNamespaceManager NamespaceMgr = new XmlNamespaceManager(xmlCfdSinAddenda.NameTable);
                    // The prefix must map to the namespace the document actually uses, or
                    // SelectSingleNode finds no Comprobante.
                    NamespaceMgr.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");

                    xmlCfdSinAddenda.SelectSingleNode("cfdi:Comprobante", NamespaceMgr).RemoveChild(xmlCfdSinAddenda.GetElementsByTagName("cfdi:Addenda")[0]);
                }
                Console.WriteLine($"{DateTime.Now} - " + "valida xsd");
                if (validaXsds == true)
                {
                    msg = "";
                    // Validated with the 4.0 list; the 3.3 validator would require a different set
                    // of files.
                    if (!EsCFDI40ValidoContraEsquema(xmlCfdSinAddenda, ref msg, rutaXsd))
                    {
                        res.errorSellado("103", msg);

                        return res;
                    }

                }

                if (File.Exists(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx"))
                {
                    File.Delete(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx");
                }
                Console.WriteLine($"{DateTime.Now} - " + "convierteCertificadoAPFX");
                if (!UtilsCerts.convierteCertificadoAPFX(rutaCert, rutaKey, ref pwdCert, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", ref msg, rutaOpenSSL))
                {
                    res.errorSellado("104", msg);

                    return res;
                }
                Console.WriteLine($"{DateTime.Now} - " + "GetSignature256_net");
                sello = GetSignature256_net(cadenaOriginal, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", pwdCert);

                if (string.IsNullOrEmpty(sello))
                {
                    res.errorSellado("104", @"No se pudo generar el sello.");

                    return res;
                }
                Console.WriteLine($"{DateTime.Now} - " + "actualizaAtributoEnCFDI");
                actualizaAtributoEnCFDI(ref xml, "cfdi", "Comprobante", "Sello", sello);

                objCfdi.Sello = sello;

                res.XML = xml;
                res.EstaSellado = true;
                return res;
            }
            catch (Exception ex)
            {
                res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);

                return res;
            }
        }

        /// <summary>
        /// Opens the .pfx, copies its RSA private key into a new provider, signs the UTF-8 bytes of
        /// the original string with SHA-256, and returns the signature in Base64. It returns null
        /// when the signature fails its own check.
        /// </summary>
        private static string GetSignature256_net(string OriginString, string rutaPfx, string pwdPfx)
        {
            try
            {
                // Both letters are removed from the password before opening the .pfx, so the .pfx
                // must have been protected with that stripped form of the password.
                if (pwdPfx.Contains("ñ"))
                {
                    pwdPfx = pwdPfx.Replace("ñ", "");
                }

                if (pwdPfx.Contains("Ñ"))
                {
                    pwdPfx = pwdPfx.Replace("Ñ", "");
                }

                // Exportable is required so that ExportParameters(true) below can read the private
                // parameters.
                X509Certificate2 cert = new X509Certificate2(rutaPfx, pwdPfx, X509KeyStorageFlags.Exportable);

                RSACryptoServiceProvider Key = (RSACryptoServiceProvider)cert.PrivateKey;

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

                rsa.ImportParameters(Key.ExportParameters(true));

                // RSACryptoServiceProvider.SignData with a hash name signs with PKCS#1 v1.5
                // padding.
                byte[] signatureBytes = rsa.SignData(Encoding.UTF8.GetBytes(OriginString), "SHA256");

                string signature = System.Convert.ToBase64String(signatureBytes);

                // The signature is checked with the same key before it is returned; a mismatch
                // gives null, which callers report as code 104.
                if (rsa.VerifyData(Encoding.UTF8.GetBytes(OriginString), "SHA256", signatureBytes))
                {
                    return signature;
                }

                return null;
            }
            catch (System.Exception)
            {
                // Errors go to the caller unchanged, where the sealing methods report them as code
                // 100.
                throw;
            }
        }

        /// <summary>
        /// Applies the XSLT at XsltPath to the whole document and returns the text it writes. A
        /// missing XSLT file or any transform error returns "" with the reason in pResultMsg.
        /// </summary>
        public static string CreateOriginalString(ref string pResultMsg, XmlDocument pXml, string XsltPath)
        {
            pResultMsg = "";
            try
            {
                if (System.IO.File.Exists(XsltPath))
                {
                    Encoding oKeyEncoding = Encoding.UTF8;

                    XslCompiledTransform oTransform = new XslCompiledTransform();
                    System.IO.StringWriter oStringWriter = new System.IO.StringWriter();

                    oTransform = new XslCompiledTransform();
                    
                    oTransform.Load(new XPathDocument(XsltPath));
                    // The output is whatever text the stylesheet writes; this method does not trim
                    // or post-process it.
                    oTransform.Transform(pXml, null, oStringWriter);

                    return oStringWriter.ToString();
                }
                else
                {
                    // Callers tell failure apart only by the empty result; the reason is in
                    // pResultMsg.
                    pResultMsg = pResultMsg + @"No se encontró el archivo de inicio del Xslt." + "\r\n";

                    return "";
                }
            }
            catch (Exception ex)
            {
                pResultMsg = pResultMsg + "Error al formar la Cadena Original del CFDI 3.3: " + ex.Message + "\r\n";

                return "";
            }
        }

        /// <summary>
        /// Reads the emitter RFC from the single cfdi:Emisor and the issue date from the root Fecha
        /// attribute. The RFC stays null and the date DateTime.MinValue when they are missing, or
        /// when Emisor is absent or repeated.
        /// </summary>
        private static void obtenInfoGeneralCfdi33(XmlDocument cfdi, ref string rfcEmisor, ref DateTime fechaEmision)
        {
            rfcEmisor = null;
            fechaEmision = DateTime.MinValue;

            XmlNodeList nl = cfdi.GetElementsByTagName("cfdi:Emisor");
            if (nl != null && nl.Count == 1 && nl[0].Attributes.GetNamedItem("Rfc") != null)
            {
                rfcEmisor = nl[0].Attributes.GetNamedItem("Rfc").Value;
            }

            if (cfdi.DocumentElement.Attributes.GetNamedItem("Fecha") != null)
            {
                // Parsed with the current thread culture, which creaXmlComplemento or
                // creaXmlDocumento may have set to es-MX. An unparsable value throws, and the
                // sealing caller reports it as code 100.
                fechaEmision = Convert.ToDateTime(cfdi.DocumentElement.Attributes.GetNamedItem("Fecha").Value);
            }
        }

        /// <summary>
        /// Returns the attribute from the first element named prefijo:elemento, unlike the editing
        /// helpers that demand exactly one match. The colon is always added, so callers pass the
        /// prefix bare, for example "cfdi" with "Emisor". A missing element, missing attribute or
        /// error all give "", indistinguishable from an empty value.
        /// </summary>
        public static string GetAttribute(XmlDocument pCfd, string elemento, string attrib, string prefijo)
        {
            try
            {
                XmlNodeList nl = pCfd.GetElementsByTagName(prefijo + ":" + elemento);

                if (nl.Count > 0)
                {
                    XmlAttribute atribute = nl[0].Attributes[attrib];
                    if (atribute != null)
                    {
                        return atribute.Value;
                    }
                    else
                        return "";
                }
                else
                    return "";

            }
            catch (Exception)
            {
                return "";
            }
        }

        public static string ApplicationPath()
        {   //' ---Funcion para obtener el path donde se encuentra la aplicación.
            return System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        }

        /// <summary>
        /// Builds the original string of a stamp node with the fixed TFD 1.1 XSLT under
        /// ApplicationPath. The node is transformed as passed, so callers can hand over just the
        /// stamp element. Failure returns "" with the message in pResultMsg.
        /// </summary>
        public static string CreateOriginalString(XmlNode pXml, ref string pResultMsg)
        {
            pResultMsg = "";
            try
            {
                Encoding oKeyEncoding = Encoding.UTF8;

                //CARGA FICHERO XSLT
                XslCompiledTransform oTransform = new XslCompiledTransform();
                System.IO.StringWriter oStringWriter = new System.IO.StringWriter();

                //TRANSFORMA INFORMACION
                oTransform = new XslCompiledTransform();


                string pathXSLT = Path.Combine(ApplicationPath(), @"SAT\Xslt\cadenaoriginal_TFD_1_1.xslt");

                // The stylesheet is read and compiled again on every call; a missing file throws
                // here and ends in the catch.
                oTransform.Load(new XPathDocument(pathXSLT));
                oTransform.Transform(pXml, null, oStringWriter);

                return oStringWriter.ToString();

            }
            catch (Exception ex)
            {


                pResultMsg = pResultMsg + "Error al formar la Cadena Original del Timbre: " + ex.Message + "\r\n";

                return "";
            }
        }

        /// <summary>
        /// Same as the TFD 1.1 overload, but it uses the TFD 1.0 stylesheet kept in the retention
        /// XSLT folder.
        /// </summary>
        public static string CreateOriginalStringTimbre10(XmlNode pXml, ref string pResultMsg)
        {
            pResultMsg = "";
            try
            {
                Encoding oKeyEncoding = Encoding.UTF8;

                //CARGA FICHERO XSLT
                XslCompiledTransform oTransform = new XslCompiledTransform();
                System.IO.StringWriter oStringWriter = new System.IO.StringWriter();

                //TRANSFORMA INFORMACION
                oTransform = new XslCompiledTransform();


                string pathXSLT = Path.Combine(ApplicationPath(), @"SAT\XsltRetenciones\cadenaoriginal_TFD_1_0.xslt");

                oTransform.Load(new XPathDocument(pathXSLT));
                oTransform.Transform(pXml, null, oStringWriter);

                return oStringWriter.ToString();

            }
            catch (Exception ex)
            {
                pResultMsg = pResultMsg + "Error al formar la Cadena Original del Timbre: " + ex.Message + "\r\n";

                return "";
            }
        }

        /// <summary>
        /// Adds the attribute name="value" to the root element of doc; an attribute of the same
        /// name already there is replaced.
        /// </summary>
        public static void addAttribute(ref XmlDocument doc, string name, string value)
        {
            // The document must already have a root element, or DocumentElement is null and this
            // throws.
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            doc.DocumentElement.Attributes.Append(attr);
        }

        /// <summary>
        /// Moves the single cfdi:Complemento so it sits right before a single cfdi:Addenda, or at
        /// the end of the root when there is no addenda. Zero or several Complemento elements leave
        /// the document unchanged.
        /// </summary>
        public static void CorrigePosicionNodoComplemento(ref XmlDocument pCfdi)
        {
            System.Xml.XmlNodeList nCompls = null;
            System.Xml.XmlNodeList nAddendas = null;

            nCompls = pCfdi.GetElementsByTagName("cfdi:Complemento");
            nAddendas = pCfdi.GetElementsByTagName("cfdi:Addenda");

            if (nCompls.Count == 1)
            {

                if (nAddendas.Count == 1)
                {
                    // Inserting a node that is already in the tree moves it, so no copy is left
                    // behind. The addenda must share Complemento's parent, or InsertBefore throws.
                    nCompls[0].ParentNode.InsertBefore(nCompls[0], nAddendas[0]);
                }
                else
                {
                    // Uses the root's last child as the anchor under Complemento's parent, so this
                    // works only when Complemento is a direct child of the root.
                    nCompls[0].ParentNode.InsertAfter(nCompls[0], pCfdi.DocumentElement.LastChild);
                }
            }
        }

        /// <summary>
        /// Checks a Base64 SHA-256 RSA seal against the original string using the public key of a
        /// Base64 DER certificate, such as the content of the Certificado attribute. It returns
        /// false for a valid certificate whose key did not produce the seal.
        /// </summary>
        public static bool verifySigned(string sello, string cadena, string cer)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(cer));

                byte[] signatureFromOpenssl = Convert.FromBase64String(sello);

                RSACryptoServiceProvider Key = (RSACryptoServiceProvider)cert.PublicKey.Key;

                SHA256Managed sha = new SHA256Managed();

                // The string is hashed as UTF-8, the same encoding the signing methods use, so the
                // text must be byte-for-byte what was signed.
                byte[] data = sha.ComputeHash(new UTF8Encoding().GetBytes(cadena));

                return Key.VerifyHash(data, System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA256"), signatureFromOpenssl);
            }
            catch (System.Exception ex)
            {
                // Bad Base64, an unreadable certificate or a non-RSA key are rethrown as a plain
                // Exception that keeps only the message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Same check as verifySigned with SHA-1, for seals produced by GetSignatureSHA1_net.
        /// </summary>
        public static bool verifySignedSha1(string sello, string cadena, string cer)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(cer));

                byte[] signatureFromOpenssl = Convert.FromBase64String(sello);

                RSACryptoServiceProvider Key = (RSACryptoServiceProvider)cert.PublicKey.Key;

                SHA1Managed sha = new SHA1Managed();

                byte[] data = sha.ComputeHash(new UTF8Encoding().GetBytes(cadena));

                return Key.VerifyHash(data, System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA1"), signatureFromOpenssl);
            }
            catch (System.Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Seals a retention 1.0 document using the same steps and result codes as the CFDI sealing
        /// methods. The differences: the RFC and date come from objRetencion, the attributes are
        /// NumCert and Cert, schema validation runs on the full XML, and the seal uses SHA-1.
        /// </summary>
        public static Returns.ReturnXML sellaRetencion10(XmlDocument xml, string rutaCert, string rutaKey, string pwdCert,
            bool asignaFechaEmisionActual, bool validaXsds, ref ClasesRetenciones.Retenciones objRetencion)
        {
            Returns.ReturnXML res = new Returns.ReturnXML();

            try
            {
                string msg = "";
                string cadenaOriginal = "";
                string sello = "";
                XmlDocument xmlCfdSinAddenda = new XmlDocument();
                string rutaOpenSSL = Path.Combine(ApplicationPath(), @"SAT\Openssl\openssl.exe");
                string rutaXsd = Path.Combine(ApplicationPath(), @"SAT\XsdRetenciones\retencionpagov1.xsd");
                string rutaXslt = Path.Combine(ApplicationPath(), @"SAT\XsltRetenciones\retenciones.xslt");

                if (!File.Exists(rutaOpenSSL) || !File.Exists(rutaXsd) || !File.Exists(rutaXslt))
                {
                    res.errorSellado("100", rutaOpenSSL + Environment.NewLine + rutaXsd + Environment.NewLine + rutaXslt);

                    return res;
                }

                if (!Archivos.esTipoArchivoCorrectoYExiste(rutaCert, "cer") || !Archivos.esTipoArchivoCorrectoYExiste(rutaKey, "key"))
                {
                    res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey);

                    return res;
                }

                #region Verifica Certificado

                // The certificate is checked against FechaExp from objRetencion before that date
                // may be replaced with the current one.
                if (!UtilsCerts.EsCertificadoValido(rutaCert, rutaKey, pwdCert, objRetencion.Emisor.RFCEmisor, objRetencion.FechaExp, rutaOpenSSL, ref msg))
                {
                    res.errorSellado("101", msg);

                    return res;
                }

                #endregion

                // The attributes must already exist on the single retenciones:Retenciones element;
                // the return values are not checked.
                actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "NumCert", UtilsCerts.getSerieCertificado(rutaCert));

                actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "Cert", UtilsCerts.getContentCertificado(rutaCert));

                objRetencion.NumCert = UtilsCerts.getSerieCertificado(rutaCert);
                objRetencion.Cert = UtilsCerts.getContentCertificado(rutaCert);

                if (asignaFechaEmisionActual)
                {
                    DateTime fechaAhora = DateTime.Now;

                    // The K specifier appends the local UTC offset, such as "-06:00", because
                    // DateTime.Now is local; the CFDI and retention 2.0 methods write no offset.
                    actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "FechaExp", fechaAhora.ToString("yyyy-MM-dd'T'HH:mm:ssK"));

                    objRetencion.FechaExp = fechaAhora;
                }

                msg = "";
                cadenaOriginal = CreateOriginalString(ref msg, xml, rutaXslt);

                if (cadenaOriginal.Equals("", StringComparison.OrdinalIgnoreCase) || cadenaOriginal.Equals("|||", StringComparison.OrdinalIgnoreCase))
                {
                    res.errorSellado("102", msg);

                    return res;
                }

                res.CadenaOriginal = cadenaOriginal;

                #region Valida Estructura

                if (validaXsds == true)
                {
                    msg = "";
                    // Validated on the XML as it stands; no addenda is removed for retentions.
                    if (!EsXmlRetencionesValidoContraEsquema(xml, ref msg, rutaXsd))
                    {
                        res.errorSellado("103", msg);

                        return res;
                    }

                }

                #endregion

                if (File.Exists(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx"))
                {
                    File.Delete(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx");
                }

                if (!UtilsCerts.convierteCertificadoAPFX(rutaCert, rutaKey, ref pwdCert, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", ref msg, rutaOpenSSL))
                {
                    res.errorSellado("104", msg);

                    return res;
                }

                // SHA-1 is used here; sellaRetencion20 and the CFDI methods sign with SHA-256.
                sello = GetSignatureSHA1_net(cadenaOriginal, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", pwdCert);


                if (string.IsNullOrEmpty(sello))
                {
                    res.errorSellado("104", @"No se pudo generar el sello.");

                    return res;
                }

                actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "Sello", sello);

                objRetencion.Sello = sello;

                res.XML = xml;
                res.EstaSellado = true;
                return res;
            }
            catch (Exception ex)
            {
                // Unlike the CFDI methods, the stack trace is not included in the message.
                res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey + Environment.NewLine + ex.Message + Environment.NewLine);

                return res;
            }
        }

        /// <summary>
        /// Same as GetSignature256_net, but it hashes with SHA-1 for both signing and the
        /// self-check.
        /// </summary>
        private static string GetSignatureSHA1_net(string OriginString, string rutaPfx, string pwdPfx)
        {
            try
            {
                if (pwdPfx.Contains("ñ"))
                {
                    pwdPfx = pwdPfx.Replace("ñ", "");
                }

                if (pwdPfx.Contains("Ñ"))
                {
                    pwdPfx = pwdPfx.Replace("Ñ", "");
                }

                X509Certificate2 cert = new X509Certificate2(rutaPfx, pwdPfx, X509KeyStorageFlags.Exportable);

                RSACryptoServiceProvider Key = (RSACryptoServiceProvider)cert.PrivateKey;

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

                rsa.ImportParameters(Key.ExportParameters(true));

                byte[] signatureBytes = rsa.SignData(Encoding.UTF8.GetBytes(OriginString), "SHA1");

                string signature = System.Convert.ToBase64String(signatureBytes);

                if (rsa.VerifyData(Encoding.UTF8.GetBytes(OriginString), "SHA1", signatureBytes))
                {
                    return signature;
                }

                return null;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Seals a retention 2.0 document. It follows sellaRetencion10 but writes NoCertificado and
        /// Certificado, formats FechaExp without an offset, validates with the 2.0 schema plus
        /// catCFDI, and signs with SHA-256.
        /// </summary>
        public static Returns.ReturnXML sellaRetencion20(XmlDocument xml, string rutaCert, string rutaKey, string pwdCert, 
            bool asignaFechaEmisionActual, bool validaXsds, ref ClasesRetenciones.Ver20.Retenciones objRetencion)
        {
            Returns.ReturnXML res = new Returns.ReturnXML();

            try
            {
                string msg = "";
                string cadenaOriginal = "";
                string sello = "";
                XmlDocument xmlCfdSinAddenda = new XmlDocument();
                string rutaOpenSSL = Path.Combine(ApplicationPath(), @"SAT\Openssl\openssl.exe");
                string rutaXsd = Path.Combine(ApplicationPath(), @"SAT\XsdRetenciones\retencionpagov2.xsd");
                string rutaXslt = Path.Combine(ApplicationPath(), @"SAT\XsltRetenciones\retenciones20.xslt");

                if (!File.Exists(rutaOpenSSL) || !File.Exists(rutaXsd) || !File.Exists(rutaXslt))
                {
                    res.errorSellado("100", rutaOpenSSL + Environment.NewLine + rutaXsd + Environment.NewLine + rutaXslt);

                    return res;
                }

                if (!Archivos.esTipoArchivoCorrectoYExiste(rutaCert, "cer") || !Archivos.esTipoArchivoCorrectoYExiste(rutaKey, "key"))
                {
                    res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey);

                    return res;
                }

                #region Verifica Certificado

                // Uses RfcE and FechaExp from objRetencion, before any replacement of the date
                // below.
                if (!UtilsCerts.EsCertificadoValido(rutaCert, rutaKey, pwdCert, objRetencion.Emisor.RfcE, objRetencion.FechaExp, rutaOpenSSL, ref msg))
                {
                    res.errorSellado("101", msg);

                    return res;
                }

                #endregion

                actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "NoCertificado", UtilsCerts.getSerieCertificado(rutaCert));

                actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "Certificado", UtilsCerts.getContentCertificado(rutaCert));

                objRetencion.NoCertificado = UtilsCerts.getSerieCertificado(rutaCert);
                objRetencion.Certificado = UtilsCerts.getContentCertificado(rutaCert);

                if (asignaFechaEmisionActual)
                {
                    DateTime fechaAhora = DateTime.Now;

                    // No offset is appended here, unlike the 1.0 format with K.
                    actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "FechaExp", fechaAhora.ToString("yyyy-MM-dd'T'HH:mm:ss"));

                    objRetencion.FechaExp = fechaAhora;
                }

                msg = "";
                cadenaOriginal = CreateOriginalString(ref msg, xml, rutaXslt);

                if (cadenaOriginal.Equals("", StringComparison.OrdinalIgnoreCase) || cadenaOriginal.Equals("|||", StringComparison.OrdinalIgnoreCase))
                {
                    res.errorSellado("102", msg);

                    return res;
                }

                res.CadenaOriginal = cadenaOriginal;

                #region Valida Estructura
                if (validaXsds == true)
                {
                    msg = "";
                    if (!EsReten20ValidoContraEsquema(xml, ref msg, rutaXsd))
                    {
                        res.errorSellado("103", msg);

                        return res;
                    }

                }

                #endregion

                // Any old pfx is removed so a fresh one is built from the current certificate,
                // key and password.
                if (File.Exists(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx"))
                {
                    File.Delete(rutaCert.Substring(0, rutaCert.Length - 3) + "pfx");
                }

                if(!UtilsCerts.convierteCertificadoAPFX(rutaCert, rutaKey, ref pwdCert, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", ref msg, rutaOpenSSL))
                {
                    res.errorSellado("104", msg);

                    return res;
                }

                // Signs with SHA-256 through the same helper as the CFDI methods.
                sello = GetSignature256_net(cadenaOriginal, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", pwdCert);


                if (string.IsNullOrEmpty(sello))
                {
                    res.errorSellado("104", @"No se pudo generar el sello.");

                    return res;
                }

                actualizaAtributoEnCFDI(ref xml, "retenciones", "Retenciones", "Sello", sello);

                objRetencion.Sello = sello;

                res.XML = xml;
                res.EstaSellado = true;
                return res;
            }
            catch (Exception ex)
            {
                res.errorSellado("100", rutaCert + Environment.NewLine + rutaKey + Environment.NewLine + ex.Message + Environment.NewLine);

                return res;
            }
        }

    }
}
