/*
 * Checks a CFDI 4.0 payment receipt (TipoDeComprobante P with a Pagos complement) against a list
 * of numbered rules. It does not stop at the first failure: each failure is collected as a coded
 * text line. The constructor fixes the thread culture, rejects any version other than 4.0, builds
 * catalog lookups tied to the receipt's Fecha, and registers the XPath prefixes that every later
 * query uses. esComprobantePagos20ValidoReglasSAT is the entry point: it clears msgError and
 * checks the Comprobante header nodes. It then checks the complement, recomputing Totales from
 * every Pago before validating each Pago, its related documents and their tax lines in turn. All
 * checks share the single msgError string, and a missing required attribute or an unparsable
 * number throws instead of being reported.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using MiteRia;
using MiteRia.Utils;
using MiteRia.Extensiones;
using MiteRia.DAL;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// Holds one parsed CFDI and validates it. An instance is tied to the document and connection
    /// string it was built with, and its msgError buffer is reused across calls; each call to
    /// esComprobantePagos20ValidoReglasSAT clears it first.
    /// </summary>
    public class ValidaPagos20
    {
        /// <summary>
        /// The receipt as given by the caller. Every rule reads it through XPath with the nms
        /// prefixes, and nothing here modifies it.
        /// </summary>
        XmlDocument xmlCfdi = null;
        /// <summary>
        /// LINQ to XML copy of xmlCfdi, made once in the constructor. Because it is loaded through
        /// an XmlNodeReader it is a separate tree, so changes made to xmlCfdi after construction do
        /// not show up in it.
        /// </summary>
        XDocument xDocCfdi = null;
        /// <summary>
        /// Line terminator that formaMsgError appends, so each reported rule ends its own line in
        /// the final message. It follows the running platform, so callers that split the text
        /// should split on Environment.NewLine.
        /// </summary>
        internal static readonly string vbCrLf = System.Environment.NewLine;
        /// <summary>
        /// Set to "4.0" by the constructor, which throws for any other value, so it is never null
        /// on a constructed instance.
        /// </summary>
        string version = null;
        /// <summary>
        /// Prefix map shared by every XPath query, so XPath matches by namespace whatever prefixes
        /// the document uses. The Name, Prefix and indexer lookups elsewhere in the class do not
        /// use this map and depend on the document's own prefixes.
        /// </summary>
        XmlNamespaceManager nms = null;
        CatalogosBdSat_DAL consultaCatSat = null;
        /// <summary>
        /// Catalog lookups used by the payment rules. It is built from the connection string and
        /// the receipt's Fecha.
        /// </summary>
        Catalogos40BdSAT_DAL consultaCatSat40 = null;
        #region Constructor
        /// <summary>
        /// Requires a non-empty XmlDocument whose root carries Version "4.0" and a Fecha attribute,
        /// plus a non-empty connection string. Any failure throws before the document or the
        /// lookups are stored, so no partly built instance is ever returned.
        /// </summary>
        public ValidaPagos20(XmlDocument xml, string pCadConex, MidpointRounding pTipoRedondeo)
        {
            tipoRedondeo = pTipoRedondeo;
            // Changes the culture of the calling thread, not just this object, and the change
            // outlives the constructor. Convert.ToDateTime and every Convert.ToDecimal below parse
            // with es-MX rules, where '.' is the decimal separator, which matches the XML
            // attribute format.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            msgError = "";
            // The null test must come first because the || short-circuits; otherwise InnerXml
            // would throw NullReferenceException. InnerXml.Length catches a document that was
            // created but never loaded.
            if (xml == null || xml.InnerXml.Length == 0 || String.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }
            // Only the exact string "4.0" is accepted. A missing Version attribute and any other
            // value both end in the exception below, so no rule has to handle another schema.
            if (xml.DocumentElement.HasAttribute("Version") && xml.DocumentElement.Attributes["Version"].Value.Equals("4.0"))
            {
                version = "4.0";
            }
            else
            {
                throw new Exception("Version de CFDI no implementada");
            }
            // Fecha must exist and parse as a date under es-MX rules. A missing attribute throws
            // NullReferenceException and a bad value throws FormatException, both before the
            // document is stored.
            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            consultaCatSat40 = new Catalogos40BdSAT_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            xmlCfdi = xml;
            xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));
            // Must run after xmlCfdi is assigned, because the manager is created on that
            // document's NameTable.
            getXmlNamespaceManager();
            
        }

        #endregion
        /// <summary>
        /// Formats one report line as code, " - ", description, a period and vbCrLf; for example
        /// ("CRP20101", "X") gives "CRP20101 - X." followed by a newline. Callers append the line
        /// to msgError, so the order of lines follows the order in which the rules run.
        /// </summary>
        string formaMsgError(string codigoError, string descripcion)
        {
            return String.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }
        /// <summary>
        /// Rounds value to precision places with Math.Round in the given MidpointRounding mode. At
        /// 2 places, AwayFromZero turns 2.345 into 2.35 and ToEven turns it into 2.34. A negative
        /// precision is rejected here, and Math.Round itself rejects a precision above 28.
        /// </summary>
        static decimal RedondeaADecimales(decimal value, int precision, MidpointRounding pTipoRedondeo)
        {
            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            return Math.Round(value, precision, pTipoRedondeo);
        }
        /// <summary>
        /// Registers the four prefixes used by the XPath expressions. XPath has no default
        /// namespace, so every element step in the queries needs one of these prefixes to match
        /// namespaced nodes.
        /// </summary>
        void getXmlNamespaceManager()
        {
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
            nms.AddNamespace("pago20", "http://www.sat.gob.mx/Pagos20");
            nms.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            nms.AddNamespace("registrofiscal", "http://www.sat.gob.mx/registrofiscal");

        }
        //Regla 2.2.1
        public bool esComprobantePagos20ValidoReglasSAT(ref string strMsgError)
        {
            // Clears the results of any earlier call so the same instance can validate again;
            // without this, messages would pile up across calls.
            msgError = "";
            //Regla 2.2.1.1
            validaComprobante();
            //Regla 2.2.1.2
            validaComplementoPagos();
            
            // Hands back every accumulated line, or an empty string when all rules pass.
            strMsgError = msgError;
            // The outcome depends only on whether any rule appended text. Exceptions thrown by a
            // rule are not caught here, so they reach the caller instead of a false result.
            return msgError == "";
        }
        /// <summary>
        /// Runs the header checks in a fixed order, which sets the order of their lines in
        /// msgError. Each check appends on its own, so one failure does not stop the others.
        /// </summary>
        void validaComprobante()
        {
            //Regla 2.2.1.1.1
            validaNodoComprobante();
            //Regla 2.2.1.1.2
            validaNodoInformacionGlobal();
            //Regla 2.2.1.1.3
            validaNodoCfdiRelacionados();
            //Regla 2.2.1.1.4
            validaNodoEmisor();
            //Regla 2.2.1.1.5
            validaNodoReceptor();
            //Regla 2.2.1.1.6
            validaNodosConcepto();
            //Regla 2.2.1.1.7
            validaNodoImpuestos();

        }
        /// <summary>
        /// Checks the root Comprobante attributes against the fixed values a payment receipt needs.
        /// TipoDeComprobante, Exportacion, SubTotal, Moneda and Total are read without a null test,
        /// so a receipt lacking any of them throws NullReferenceException instead of getting a
        /// message. The attributes that must not appear are tested with HasAttribute, and only
        /// their presence is reported.
        /// </summary>
        void validaNodoComprobante()
        {
            //Regla 2.2.1.1.1.1
            string tipoComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            // String.Equals is ordinal and case-sensitive, so "p" is reported like any other
            // value.
            if (!tipoComprobante.Equals("P"))
            {
                msgError += formaMsgError("CRP20101", String.Format("El valor del campo TipoDeComprobante <{0}> debe ser <P>", tipoComprobante));
            }

            //Regla 2.2.1.1.1.2
            string objImpuesto40 = xmlCfdi.DocumentElement.Attributes["Exportacion"].Value;
            if (!objImpuesto40.Equals("01"))
            {
                msgError += formaMsgError("CRP20102", String.Format("El valor del campo Exportacion <{0}> debe ser <01>", objImpuesto40));
            }
            //Regla 2.2.1.1.1.3
            if(xmlCfdi.DocumentElement.Attributes["SubTotal"].Value != "0")
            {
                // SubTotal is compared as text, not as a number: "0" passes, while "0.00" or "00"
                // is reported even though it has the same value.
                msgError += formaMsgError("CRP20103", String.Format("El valor del campo SubTotal <{0}> debe ser cero <0>", xmlCfdi.DocumentElement.Attributes["SubTotal"].Value));
            }
            //Regla 2.2.1.1.1.5
            if (!xmlCfdi.DocumentElement.Attributes["Moneda"].Value.Equals("XXX"))
            {
                msgError += formaMsgError("CRP20104", String.Format("El valor del campo Moneda <{0}> debe ser <XXX>", xmlCfdi.DocumentElement.Attributes["Moneda"].Value));
            }

            //Regla 2.2.1.1.1.6
            if (xmlCfdi.DocumentElement.HasAttribute("FormaPago"))
            {
                // Presence alone is the error, whatever the value, and that includes an empty
                // string.
                msgError += formaMsgError("CRP20105", String.Format("El campo FormaPago no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.1.7
            if (xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
            {
                msgError += formaMsgError("CRP20106", String.Format("El campo MetodoPago no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.1.8
            if (xmlCfdi.DocumentElement.HasAttribute("CondicionesDePago"))
            {
                msgError += formaMsgError("CRP20107", String.Format("El campo CondicionesDePago no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.1.9
            if (xmlCfdi.DocumentElement.HasAttribute("Descuento"))
            {
                msgError += formaMsgError("CRP20108", String.Format("El campo Descuento no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.1.10
            if (xmlCfdi.DocumentElement.HasAttribute("TipoCambio"))
            {
                msgError += formaMsgError("CRP20109", String.Format("El campo TipoCambio no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.1.11
            if (xmlCfdi.DocumentElement.Attributes["Total"].Value != "0")
            {
                // Like SubTotal, Total must be the literal text "0".
                msgError += formaMsgError("CRP20110", String.Format("El valor del campo Total <{0}> debe ser cero <0>", xmlCfdi.DocumentElement.Attributes["Total"].Value));
            }
        }

        /// <summary>
        /// Reports the node when it exists directly under Comprobante in the registered cfdi
        /// namespace; only its presence matters.
        /// </summary>
        void validaNodoInformacionGlobal()
        {
            //Regla 2.2.1.1.2.1
            XmlNode nodoExiste = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:InformacionGlobal", nms);
            if (nodoExiste != null)
            {
                msgError += formaMsgError("CRP20999", string.Format("Error no clasificado. El nodo InformacionGlobal no debe existir", ""));
            }
        }

        /// <summary>
        /// Every CfdiRelacionados block must use TipoRelacion "04", and a receipt with no such
        /// block passes. Each offending block adds its own line, so two blocks with "01" give two
        /// messages.
        /// </summary>
        void validaNodoCfdiRelacionados()
        {
            //Regla 2.2.1.1.3.1
            XmlNodeList nodoCfdiRels = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:CfdiRelacionados", nms);
            if (nodoCfdiRels != null && nodoCfdiRels.Count > 0)
            {
                foreach (XmlNode cfdiRel in nodoCfdiRels)
                {
                    // TipoRelacion is read without a null test, so a block that lacks it throws
                    // NullReferenceException.
                    string tipoRelacion = cfdiRel.Attributes["TipoRelacion"].Value;
                    if (!tipoRelacion.Equals("04"))
                    {
                        msgError += formaMsgError("CRP20999", string.Format("Error no clasificado: El campo TipoRelacion <{0}> debe registrar la clave <04>", tipoRelacion));
                    }

                }
            }

        }

        void validaNodoEmisor()
        {
            //Regla 2.2.1.1.4.1
            XmlNode nodoEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms);
        }

        /// <summary>
        /// UsoCFDI must be exactly "CP01". A receipt without a Receptor node, or a Receptor without
        /// UsoCFDI, throws NullReferenceException instead of being reported.
        /// </summary>
        void validaNodoReceptor()
        {
            //Regla 2.2.1.1.5.1
            XmlNode nodoReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string usoCfdi = nodoReceptor.Attributes["UsoCFDI"].Value;
            if (!usoCfdi.Equals("CP01"))
            {
                msgError += formaMsgError("CRP20999", string.Format("Error no clasificado: El valor del campo UsoCFDI <{0}> debe ser <CP01>", usoCfdi));
            }

        }

        /// <summary>
        /// Exactly one Concepto is allowed. Zero or several give a single CRP20111 line and the
        /// method returns, so the per-attribute checks below only run on a single element. With one
        /// Concepto, ClaveProdServ, Cantidad, ClaveUnidad, Descripcion, ValorUnitario, Importe and
        /// ObjetoImp are read without null tests.
        /// </summary>
        void validaNodosConcepto()
        {
            //Regla 2.2.1.1.6.1
            XmlNodeList nodoConceptos = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms);
            if (nodoConceptos == null || nodoConceptos.Count == 0 || nodoConceptos.Count > 1)
            {
                msgError += formaMsgError("CRP20111", String.Format("Solo debe existir un Concepto en el CFDI",""));
                return;
            }

            // Any child of the Concepto other than ACuentaTerceros is reported once per child, so
            // a Concepto holding ACuentaTerceros and two other nodes yields two CRP20112 lines.
            if(nodoConceptos[0].HasChildNodes)
            {
                foreach (XmlNode ndHijoConc in nodoConceptos[0].ChildNodes)
                {
                    // The comparison uses the qualified Name, so it recognises ACuentaTerceros
                    // only when the document writes it with the prefix cfdi. Unlike the XPath
                    // queries, it does not go through nms.
                    if(ndHijoConc.Name != "cfdi:ACuentaTerceros")
                    {
                        msgError += formaMsgError("CRP20112", String.Format("Si no existe el nodo AcuentaTerceros, no se deben registrar apartados dentro de Conceptos ()", ndHijoConc.Name));
                    }
                }
            }

            //Regla 2.2.1.1.6.2
            string claveProdServ = nodoConceptos[0].Attributes["ClaveProdServ"].Value;
            // ClaveProdServ, Cantidad, ClaveUnidad, Descripcion, ValorUnitario, Importe and
            // ObjetoImp are all compared as exact text, so "1.0" in Cantidad or "0.00" in Importe
            // is reported.
            if (!claveProdServ.Equals("84111506"))
            {
                msgError += formaMsgError("CRP20113", String.Format("El valor del campo ClaveProdServ <{0}> debe ser <84111506>", claveProdServ));
            }

            //Regla 2.2.1.1.6.3
            if (nodoConceptos[0].Attributes["NoIdentificacion"] != null)
            {
                msgError += formaMsgError("CRP20114", String.Format("El campo NoIdentificacion no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.6.4
            if (!nodoConceptos[0].Attributes["Cantidad"].Value.Equals("1"))
            {
                msgError += formaMsgError("CRP20115", String.Format("El valor del campo Cantidad <{0}> debe ser <1>", nodoConceptos[0].Attributes["Cantidad"].Value));
            }

            //Regla 2.2.1.1.6.5
            if (!nodoConceptos[0].Attributes["ClaveUnidad"].Value.Equals("ACT"))
            {
                msgError += formaMsgError("CRP20116", String.Format("El valor del campo ClaveUnidad <{0}> debe ser <ACT>", nodoConceptos[0].Attributes["ClaveUnidad"].Value));
            }

            //Regla 2.2.1.1.6.6
            if (nodoConceptos[0].Attributes["Unidad"] != null)
            {
                msgError += formaMsgError("CRP20117", String.Format("El campo Unidad no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.6.7
            if (!nodoConceptos[0].Attributes["Descripcion"].Value.Equals("Pago"))
            {
                msgError += formaMsgError("CRP20118", String.Format("El valor del campo Descripcion <{0}> debe ser <Pago>", nodoConceptos[0].Attributes["Descripcion"].Value));
            }

            //Regla 2.2.1.1.6.8
            if (!nodoConceptos[0].Attributes["ValorUnitario"].Value.Equals("0"))
            {
                msgError += formaMsgError("CRP20119", String.Format("El valor del campo ValorUnitario <{0}> debe ser <0>", nodoConceptos[0].Attributes["ValorUnitario"].Value));
            }

            //Regla 2.2.1.1.6.9
            if (!nodoConceptos[0].Attributes["Importe"].Value.Equals("0"))
            {
                msgError += formaMsgError("CRP20120", String.Format("El valor del campo Importe <{0}> debe ser <0>", nodoConceptos[0].Attributes["Importe"].Value));
            }

            //Regla 2.2.1.1.6.10
            if (nodoConceptos[0].Attributes["Descuento"] != null)
            {
                msgError += formaMsgError("CRP20121", String.Format("El campo Descuento no se debe registrar en el CFDI", ""));
            }

            //Regla 2.2.1.1.6.11
            if (!nodoConceptos[0].Attributes["ObjetoImp"].Value.Equals("01"))
            {
                msgError += formaMsgError("CRP20122", String.Format("El valor del campo ObjetoImp <{0}> debe ser <01>", nodoConceptos[0].Attributes["ObjetoImp"].Value));
            }

        }

        /// <summary>
        /// Only the presence of a root-level Impuestos node matters. The Pagos complement carries
        /// its own ImpuestosP, which this query does not touch.
        /// </summary>
        void validaNodoImpuestos()
        {
            //Regla 2.2.1.1.7.1
            XmlNode nodoImpuestos = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms);
            if (nodoImpuestos != null)
            {
                msgError += formaMsgError("CRP20123",String.Format("No se debe registrar el apartado de Impuestos en el CFDI", ""));
            }
        }

        /// <summary>
        /// Checks the complement as a whole, then recomputes Totales, then validates each Pago. The
        /// count below spans every Complemento node under the root, so a Pagos element in a second
        /// Complemento also counts.
        /// </summary>
        void validaComplementoPagos()
        {
            //Regla 2.2.1.1.8.1
            int numPagos = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/pago20:Pagos", nms).Count;
            // With zero or several Pagos the method stops after one message. validaNodoTotales and
            // validaNodoPago assume a single Pagos node and would otherwise read a missing or
            // ambiguous Totales.
            if (numPagos != 1)
            {
                msgError += formaMsgError("CRP20999", string.Format("Error no clasificado. El CFDI que se emita solo debe contener un complemento para recepción de pagos (Contiene {0})", numPagos));
                return;
            }

            // Collects the prefixes of other complements as "a, b, " so they can be listed in one
            // message.
            String complementos = "";
            // Only the first Complemento node is scanned. The test uses the document's own
            // prefixes, not namespaces, so a node in the Pagos namespace written with another
            // prefix is listed as a separate complement.
            if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms) != null)
            {
                foreach (XmlNode ndCompl in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
                {
                    if (ndCompl.Prefix != "tfd" && ndCompl.Prefix != "pago20" && ndCompl.Prefix != "registrofiscal")
                    {
                        complementos += ndCompl.Prefix + ", ";
                    }
                }
            }
            if (complementos != "")
            {
                // Drops the trailing ", " added after the last prefix; for children with prefixes
                // abc and xyz, "abc, xyz, " becomes "abc, xyz".
                complementos = complementos.Remove(complementos.Length - 2);
                msgError += formaMsgError("CRP20999", string.Format("Error no clasificado. El complemento para recepción de pagos solo puede convivir con los complementos Timbre Fiscal Digital y CFDI registro fiscal. (Existen: <{0}>)", complementos));
            }

            //Validando todos los nodos de pagos
            XmlNode nodoPagos = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/pago20:Pagos", nms);
            // Totales are checked before the individual Pago nodes, so total mismatches appear in
            // msgError ahead of per-payment errors.
            validaNodoTotales(nodoPagos);
            XmlNodeList nodosPago = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/pago20:Pagos/pago20:Pago", nms);
            foreach (XmlNode ndPago in nodosPago)
            {
                // The indexer looks up Totales by the qualified name "pago20:Totales", so it
                // relies on the document using that prefix. The same node is then passed to every
                // Pago check, which only tests which attributes it declares.
                validaNodoPago(ndPago, nodoPagos["pago20:Totales"]);
            }

        }

        /// <summary>
        /// Recomputes each Totales attribute from the Pago nodes and compares it with the declared
        /// value. For every Pago, the amounts of each tax group are summed through XPath,
        /// multiplied by that Pago's TipoCambioP (1 when absent) and added to a running total.
        /// After the loop, each total goes through CustomRound_5A9_RoundHalfUp and is compared.
        /// Totales must exist and carry MontoTotalPagos; otherwise a NullReferenceException ends
        /// the call.
        /// </summary>
        void validaNodoTotales(XmlNode ndPagos)
        {           
            XmlNode nodoTotales = ndPagos["pago20:Totales"];
            //Saca sumatorias de detalle de impuestos
            decimal? totalRetencionesIVA = null;
            // Each accumulator stays null while no Pago has a matching tax line. Null means the
            // tax is absent, which is reported differently from a sum that happens to be zero.
            decimal? totalRetencionesISR = null;
            decimal? totalRetencionesIEPS = null;
            decimal? totalTrasladosBaseIVA16 = null;
            decimal? totalTrasladosImpuestoIVA16 = null;
            decimal? totalTrasladosBaseIVA8 = null;
            decimal? totalTrasladosImpuestoIVA8 = null;
            decimal? totalTrasladosBaseIVA0 = null;
            decimal? totalTrasladosImpuestoIVA0 = null;
            decimal? totalTrasladosBaseIVAExento = null;

            // Not nullable, because MontoTotalPagos is always required and always compared.
            decimal totalImportePagos = 0;
            foreach (XmlNode ndPago in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/pago20:Pagos/pago20:Pago",nms))
            {
                // The XmlNode is turned into an XElement through GetXElement so that XPathEvaluate
                // can run count() and sum() expressions relative to this Pago.
                XElement elPago = ndPago.GetXElement();
                // Defaults to 1, so payments without TipoCambioP add their amounts unchanged.
                decimal TipoCambioP = 1;
                object countImportes = null;
                if (ndPago.Attributes["TipoCambioP"] != null)
                {
                    // Parsed under the thread culture set in the constructor; a non-numeric value
                    // throws FormatException.
                    TipoCambioP = Convert.ToDecimal(ndPago.Attributes["TipoCambioP"].Value);
                }
                //Sumas Retenciones

                //IVA
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '002']/@ImporteP)", nms);
                // count() runs before sum() because sum() over an empty node set returns 0. That
                // would turn the accumulator from null to 0 and trigger a mismatch message when
                // Totales rightly omits the attribute. XPathEvaluate returns a double here, which
                // is converted to Int16.
                if (Convert.ToInt16(countImportes) > 0)
                {
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '002']/@ImporteP)", nms);
                    // Worked example: a Pago with TipoCambioP 20 and IVA retentions of 10.00 and
                    // 5.50 adds (10.00 + 5.50) × 20 = 310. A second Pago with no TipoCambioP and a
                    // retention of 4 adds 4, giving 314.
                    totalRetencionesIVA = (totalRetencionesIVA ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                //ISR
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '001']/@ImporteP)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '001']/@ImporteP)", nms);
                    totalRetencionesISR = (totalRetencionesISR ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                //IEPS
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '003']/@ImporteP)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '003']/@ImporteP)", nms);
                    totalRetencionesIEPS = (totalRetencionesIEPS ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                //Sumas Traslados
                //IVA 16%
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.160000')]/@BaseP)", nms);
                // The 16% group matches on the literal TasaOCuotaP text "0.160000". A line written
                // as "0.16" falls into none of the transfer groups and is left out of every total.
                if(Convert.ToInt16(countImportes) > 0)
                {
                    //BaseP
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.160000')]/@BaseP)", nms);
                    // BaseP and ImporteP are gathered separately, each with its own count guard,
                    // so a declared base total and a declared tax total are judged independently.
                    totalTrasladosBaseIVA16 = (totalTrasladosBaseIVA16 ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.160000')]/@ImporteP)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    //ImporteP
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.160000')]/@ImporteP)", nms);
                    totalTrasladosImpuestoIVA16 = (totalTrasladosImpuestoIVA16 ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                //IVA 8%
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.080000')]/@BaseP)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    //BaseP
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.080000')]/@BaseP)", nms);
                    totalTrasladosBaseIVA8 = (totalTrasladosBaseIVA8 ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.080000')]/@ImporteP)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    //ImporteP
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.080000')]/@ImporteP)", nms);
                    totalTrasladosImpuestoIVA8 = (totalTrasladosImpuestoIVA8 ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                //IVA 0%
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.000000')]/@BaseP)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    //BaseP
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.000000')]/@BaseP)", nms);
                    totalTrasladosBaseIVA0 = (totalTrasladosBaseIVA0 ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.000000')]/@ImporteP)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    //ImporteP
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Tasa') and (@TasaOCuotaP = '0.000000')]/@ImporteP)", nms);
                    totalTrasladosImpuestoIVA0 = (totalTrasladosImpuestoIVA0 ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }
                //IVA Exento
                countImportes = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Exento')]/@BaseP)", nms);
                // The exempt group has no TasaOCuotaP condition, and only BaseP is summed; Totales
                // has only a base total for exempt IVA, so there is no tax amount to compare.
                if (Convert.ToInt16(countImportes) > 0)
                {
                    //BaseP
                    countImportes = elPago.XPathEvaluate("sum(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[(@ImpuestoP = '002') and (@TipoFactorP = 'Exento')]/@BaseP)", nms);
                    totalTrasladosBaseIVAExento = (totalTrasladosBaseIVAExento ?? 0) + ((TipoCambioP) * Convert.ToDecimal(countImportes));
                }


                // Monto is required on every Pago. It is converted with TipoCambioP just like the
                // taxes, so Monto 100 at TipoCambioP 18.5 adds 1850.
                totalImportePagos += Convert.ToDecimal(ndPago.Attributes["Monto"].Value) * TipoCambioP;

            }

            // Each total follows the same four cases. Computed and declared must be equal after
            // rounding. Computed but not declared is reported with NO EXISTE, and declared but not
            // computed gets the second message. Neither computed nor declared is accepted
            // silently.
            if (totalRetencionesIVA != null)
            {
                // The precision handed to CustomRound_5A9_RoundHalfUp is the number of digits
                // after the point in the declared value, or 2 when the attribute is missing. A
                // declared "314.5" gives 1 and "314" gives 0.
                totalRetencionesIVA = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalRetencionesIVA.Value, (nodoTotales.Attributes["TotalRetencionesIVA"] == null)? 2: getLongitudDecimales(nodoTotales.Attributes["TotalRetencionesIVA"].Value));
                // Decimal equality ignores trailing zeros, so a computed 314 equals a declared
                // "314.00".
                if (nodoTotales.Attributes["TotalRetencionesIVA"] == null || totalRetencionesIVA.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalRetencionesIVA"].Value))
                {
                    msgError += formaMsgError("CRP20201", string.Format("El valor del campo TotalRetencionesIVA <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos retenidos registrados en el elemento RetencionP donde el atributo ImpuestoP " +
                        "contenga el valor IVA por el valor registrado en el atributo TipoCambioP de cada nodo Pago.", (nodoTotales.Attributes["TotalRetencionesIVA"] == null)? "NO EXISTE": nodoTotales.Attributes["TotalRetencionesIVA"].Value, totalRetencionesIVA.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalRetencionesIVA"] != null)
            {
                msgError += formaMsgError("CRP20201", string.Format("El valor del campo TotalRetencionesIVA <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos retenidos registrados en el elemento RetencionP donde el atributo ImpuestoP " +
                        "contenga el valor IVA por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen retenciones de IVA en elementos RetencionP)", nodoTotales.Attributes["TotalRetencionesIVA"].Value));
            }
            
            if (totalRetencionesISR != null)
            {
                totalRetencionesISR = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalRetencionesISR.Value, (nodoTotales.Attributes["TotalRetencionesISR"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalRetencionesISR"].Value));
                if (nodoTotales.Attributes["TotalRetencionesISR"] == null || totalRetencionesISR.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalRetencionesISR"].Value))
                {
                    msgError += formaMsgError("CRP20202", string.Format("El valor del campo TotalRetencionesISR <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos retenidos registrados en el elemento RetencionP donde el atributo ImpuestoP " +
                        "contenga el valor ISR por el valor registrado en el atributo TipoCambioP de cada nodo Pago.", (nodoTotales.Attributes["TotalRetencionesISR"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalRetencionesISR"].Value, totalRetencionesISR.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalRetencionesISR"] != null)
            {
                msgError += formaMsgError("CRP20202", string.Format("El valor del campo TotalRetencionesISR <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos retenidos registrados en el elemento RetencionP donde el atributo ImpuestoP " +
                        "contenga el valor ISR por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen retenciones de ISR en elementos RetencionP)", nodoTotales.Attributes["TotalRetencionesISR"].Value));
            }

            if (totalRetencionesIEPS != null)
            {
                totalRetencionesIEPS = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalRetencionesIEPS.Value, (nodoTotales.Attributes["TotalRetencionesIEPS"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalRetencionesIEPS"].Value));
                if (nodoTotales.Attributes["TotalRetencionesIEPS"] == null || totalRetencionesIEPS.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalRetencionesIEPS"].Value))
                {
                    msgError += formaMsgError("CRP20203", string.Format("El valor del campo TotalRetencionesIEPS <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos retenidos registrados en el elemento RetencionP donde el atributo ImpuestoP " +
                        "contenga el valor IEPS por el valor registrado en el atributo TipoCambioP de cada nodo Pago.", (nodoTotales.Attributes["TotalRetencionesIEPS"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalRetencionesIEPS"].Value, totalRetencionesIEPS.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalRetencionesIEPS"] != null)
            {
                msgError += formaMsgError("CRP20203", string.Format("El valor del campo TotalRetencionesIEPS <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos retenidos registrados en el elemento RetencionP donde el atributo ImpuestoP " +
                        "contenga el valor IEPS por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen retenciones de IEPS en elementos RetencionP)", nodoTotales.Attributes["TotalRetencionesIEPS"].Value));
            }

            if (totalTrasladosBaseIVA16 != null)
            {
                totalTrasladosBaseIVA16 = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalTrasladosBaseIVA16.Value, (nodoTotales.Attributes["TotalTrasladosBaseIVA16"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalTrasladosBaseIVA16"].Value));
                if (nodoTotales.Attributes["TotalTrasladosBaseIVA16"] == null || totalTrasladosBaseIVA16 != Convert.ToDecimal(nodoTotales.Attributes["TotalTrasladosBaseIVA16"].Value))
                {
                    msgError += formaMsgError("CRP20204", string.Format("El valor del campo TotalTrasladosBaseIVA16 <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.160000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago.", (nodoTotales.Attributes["TotalTrasladosBaseIVA16"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalTrasladosBaseIVA16"].Value, totalTrasladosBaseIVA16.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalTrasladosBaseIVA16"] != null)
            {
                msgError += formaMsgError("CRP20204", string.Format("El valor del campo TotalTrasladosBaseIVA16 <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.160000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen traslados IVA Tasa 0.160000)", nodoTotales.Attributes["TotalTrasladosBaseIVA16"].Value));
            }

            if (totalTrasladosImpuestoIVA16 != null)
            {
                totalTrasladosImpuestoIVA16 = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalTrasladosImpuestoIVA16.Value, (nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"].Value));
                if (nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"] == null || totalTrasladosImpuestoIVA16.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"].Value))
                {
                    msgError += formaMsgError("CRP20205", string.Format("El valor del campo TotalTrasladosImpuestoIVA16 <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.160000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago", (nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"].Value, totalTrasladosImpuestoIVA16.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"] != null)
            {
                msgError += formaMsgError("CRP20205", string.Format("El valor del campo TotalTrasladosImpuestoIVA16 <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.160000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen traslados IVA Tasa 0.160000)", nodoTotales.Attributes["TotalTrasladosImpuestoIVA16"].Value));
            }

            if (totalTrasladosBaseIVA8 != null)
            {
                totalTrasladosBaseIVA8 = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalTrasladosBaseIVA8.Value, (nodoTotales.Attributes["TotalTrasladosBaseIVA8"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalTrasladosBaseIVA8"].Value));
                if (nodoTotales.Attributes["TotalTrasladosBaseIVA8"] == null || totalTrasladosBaseIVA8 != Convert.ToDecimal(nodoTotales.Attributes["TotalTrasladosBaseIVA8"].Value))
                {
                    msgError += formaMsgError("CRP20206", string.Format("El valor del campo TotalTrasladosBaseIVA8 <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.080000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago", (nodoTotales.Attributes["TotalTrasladosBaseIVA8"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalTrasladosBaseIVA8"].Value, totalTrasladosBaseIVA8.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalTrasladosBaseIVA8"] != null)
            {
                msgError += formaMsgError("CRP20206", string.Format("El valor del campo TotalTrasladosBaseIVA8 <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.080000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen traslados IVA Tasa 0.080000)", nodoTotales.Attributes["TotalTrasladosBaseIVA8"].Value));
            }

            if (totalTrasladosImpuestoIVA8 != null)
            {
                totalTrasladosImpuestoIVA8 = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalTrasladosImpuestoIVA8.Value, (nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"].Value));
                if (nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"] == null || totalTrasladosImpuestoIVA8.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"].Value))
                {
                    msgError += formaMsgError("CRP20207", string.Format("El valor del campo TotalTrasladosImpuestoIVA8 <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.080000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago", (nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"].Value, totalTrasladosImpuestoIVA8.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"] != null)
            {
                msgError += formaMsgError("CRP20207", string.Format("El valor del campo TotalTrasladosImpuestoIVA8 <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.080000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen traslados IVA Tasa 0.080000)", nodoTotales.Attributes["TotalTrasladosImpuestoIVA8"].Value));
            }

            if (totalTrasladosBaseIVA0 != null)
            {
                totalTrasladosBaseIVA0 = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalTrasladosBaseIVA0.Value, (nodoTotales.Attributes["TotalTrasladosBaseIVA0"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalTrasladosBaseIVA0"].Value));
                if (nodoTotales.Attributes["TotalTrasladosBaseIVA0"] == null || totalTrasladosBaseIVA0.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalTrasladosBaseIVA0"].Value))
                {
                    msgError += formaMsgError("CRP20208", string.Format("El valor del campo TotalTrasladosBaseIVA0 <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.000000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago", (nodoTotales.Attributes["TotalTrasladosBaseIVA0"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalTrasladosBaseIVA0"].Value, totalTrasladosBaseIVA0.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalTrasladosBaseIVA0"] != null)
            {
                msgError += formaMsgError("CRP20208", string.Format("El valor del campo TotalTrasladosBaseIVA0 <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.000000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen traslados IVA Tasa 0.000000)", nodoTotales.Attributes["TotalTrasladosBaseIVA0"].Value));
            }

            if (totalTrasladosImpuestoIVA0 != null)
            {
                totalTrasladosImpuestoIVA0 = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalTrasladosImpuestoIVA0.Value, (nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"].Value));
                if (nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"] == null || totalTrasladosImpuestoIVA0.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"].Value))
                {
                    msgError += formaMsgError("CRP20209", string.Format("El valor del campo TotalTrasladosImpuestoIVA0 <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.000000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago", (nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"].Value, totalTrasladosImpuestoIVA0.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"] != null)
            {
                msgError += formaMsgError("CRP20209", string.Format("El valor del campo TotalTrasladosImpuestoIVA0 <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos ImporteP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA, en TipoFactorP el valor Tasa y en TasaOCuotaP el valor 0.000000, por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen traslados IVA Tasa 0.000000)", nodoTotales.Attributes["TotalTrasladosImpuestoIVA0"].Value));
            }

            if (totalTrasladosBaseIVAExento != null)
            {
                totalTrasladosBaseIVAExento = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalTrasladosBaseIVAExento.Value, (nodoTotales.Attributes["TotalTrasladosBaseIVAExento"] == null) ? 2 : getLongitudDecimales(nodoTotales.Attributes["TotalTrasladosBaseIVAExento"].Value));
                if (nodoTotales.Attributes["TotalTrasladosBaseIVAExento"] == null || totalTrasladosBaseIVAExento.Value != Convert.ToDecimal(nodoTotales.Attributes["TotalTrasladosBaseIVAExento"].Value))
                {
                    msgError += formaMsgError("CRP20210", string.Format("El valor del campo TotalTrasladosBaseIVAExento <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA y en TipoFactorP el valor Exento, por el valor registrado en el atributo TipoCambioP de cada nodo Pago.", (nodoTotales.Attributes["TotalTrasladosBaseIVAExento"] == null) ? "NO EXISTE" : nodoTotales.Attributes["TotalTrasladosBaseIVAExento"].Value, totalTrasladosBaseIVAExento.Value));
                }
            }
            else if(nodoTotales.Attributes["TotalTrasladosBaseIVAExento"] != null)
            {
                msgError += formaMsgError("CRP20210", string.Format("El valor del campo TotalTrasladosBaseIVAExento <{0}> no es igual al redondeo de la suma del resultado " +
                        "de multiplicar cada uno de los importes de los atributos BaseP de los impuestos trasladados registrados en el elemento TrasladoP donde los atributos contengan en" +
                        " ImpuestoP el valor IVA y en TipoFactorP el valor Exento, por el valor registrado en el atributo TipoCambioP de cada nodo Pago. (No existen traslados IVA Exento)", nodoTotales.Attributes["TotalTrasladosBaseIVAExento"].Value));
            }

            // MontoTotalPagos is read without a null test, so a Totales lacking it throws. Its
            // decimal count sets the precision for the recomputed sum.
            totalImportePagos = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(totalImportePagos, getLongitudDecimales(nodoTotales.Attributes["MontoTotalPagos"].Value));
            if (totalImportePagos != Convert.ToDecimal(nodoTotales.Attributes["MontoTotalPagos"].Value))
            {
                msgError += formaMsgError("CRP20211", string.Format("El valor del campo MontoTotalPagos <{0}> no es igual al redondeo <{1}> de la suma del resultado " +
                        "de multiplicar cada uno de los atributos Monto por el valor registrado en el atributo TipoCambioP de cada nodo Pago", nodoTotales.Attributes["MontoTotalPagos"].Value, totalImportePagos));
            }
        }

        /// <summary>
        /// Validates one Pago in this order: amounts, currency and exchange rate, bank-account
        /// fields and the payment signature fields. It then checks each DoctoRelacionado and
        /// finally the ImpuestosP summary against the related documents. ndTotales is the shared
        /// Totales node, used only to see which totals are declared. Catalog values are fetched
        /// first because several rules below depend on them.
        /// </summary>
        void validaNodoPago(XmlNode ndPago,  XmlNode ndTotales)
        {
            // MonedaP and Monto are required attributes. A missing one throws
            // NullReferenceException, and an unparsable Monto throws FormatException, before any
            // rule runs.
            string MonedaP = ndPago.Attributes["MonedaP"].Value;
            decimal limSupTipoCambioP = 0;
            decimal limInfTipoCambioP = 0;
            string TipoCambioP = null;
            decimal montoPago = Convert.ToDecimal(ndPago.Attributes["Monto"].Value);
            short numDecimPorMonedaP = 0;
            decimal montoMaximoPermitido = 0;
            decimal limiteMontoConfirmacionPago = 0;
            string cadPatronCtaOrdenante = null;
            string cadPatronCtaBeneficiario = null;
            XmlNodeList nodosDoctosRels = null;
            decimal numDecimalCalculoImppag = 0;
            decimal totalImpPagados = 0;
            // Becomes false as soon as one DoctoRelacionado uses a currency other than MonedaP. It
            // only chooses which of two messages reports an overpayment.
            bool todasDoctosRelacionadosTienenMonedaPago = true;
            // Only these four currencies have reference limits. For any other currency
            // limInfTipoCambioP and limSupTipoCambioP stay 0, and the range check below is not
            // applied.
            if (MonedaP == "EUR" || MonedaP == "JPY" || MonedaP == "USD" || MonedaP == "GBP")
            {
                consultaCatSat40.getTipoCambioOficialPorMoneda(MonedaP, ref limSupTipoCambioP, ref limInfTipoCambioP);
            }
            // TipoCambioP is kept as text, null when absent, so the MXN rule can compare it
            // literally and the amount rules can parse it later.
            if (ndPago.Attributes["TipoCambioP"] != null)
            {
                TipoCambioP = ndPago.Attributes["TipoCambioP"].Value;
            }
            
            //Extrae cantidad de decimales para la moneda actual
            numDecimPorMonedaP = consultaCatSat40.getDecimalesPorMoneda(MonedaP);

            //Extrae valor máximo de PAGOS por tipo de comprobante
            montoMaximoPermitido = consultaCatSat40.getValorMaximoPorTipoComprobante("P", ref limiteMontoConfirmacionPago, ref numDecimalCalculoImppag);

            // FormaDePagoP is required. The lookup fills the CtaOrdenante and CtaBeneficiario
            // patterns for that payment form through ref; a null or empty pattern later switches
            // the matching check off.
            consultaCatSat40.getPatronCuentaOrdenanteYBenefByFormaPago(ndPago.Attributes["FormaDePagoP"].Value, ref cadPatronCtaOrdenante, ref cadPatronCtaBeneficiario);
            
            // The relative path limits the selection to direct DoctoRelacionado children of this
            // Pago. The same list is reused for the document rules and for the ImpuestosP sums.
            nodosDoctosRels = ndPago.SelectNodes("./pago20:DoctoRelacionado", nms);
            totalImpPagados = 0;
            Decimal EquivalenciaDR;
            foreach (XmlNode docRel in nodosDoctosRels)
            {
                // Reset for every document, so a missing EquivalenciaDR means 1 rather than the
                // previous document's value.
                EquivalenciaDR = 1;
                if (docRel.Attributes["EquivalenciaDR"] != null)
                {
                    EquivalenciaDR = Convert.ToDecimal(docRel.Attributes["EquivalenciaDR"].Value);
                }
                // MonedaDR is required; a missing one throws NullReferenceException here.
                if (docRel.Attributes["MonedaDR"].Value != MonedaP)
                {
                    todasDoctosRelacionadosTienenMonedaPago = false;
                }
                Decimal impPagado = Convert.ToDecimal(docRel.Attributes["ImpPagado"].Value);
                // Dividing by EquivalenciaDR converts each paid amount into the payment currency.
                // For a USD payment with one USD document paying 50 (no EquivalenciaDR) and one
                // MXN document paying 200 with EquivalenciaDR 20, the total is 50 + 10 = 60. An
                // EquivalenciaDR of 0 throws DivideByZeroException.
                totalImpPagados += (impPagado / EquivalenciaDR);
            }
            // Truncates rather than rounds to the payment currency's decimals: 60.009 at 2 places
            // becomes 60.00, so fractions below the smallest unit never push the sum over Monto.
            totalImpPagados = TruncateDecimalPlaces(totalImpPagados, numDecimPorMonedaP);

            //Regla 2.2.1.1.8.2.1
            if (ndPago.Attributes["FormaDePagoP"].Value.Equals("99"))
            {
                msgError += formaMsgError("CRP20212", string.Format("El valor del campo FormaDePagoP <{0}> debe ser distinto de <99>", ndPago.Attributes["FormaDePagoP"].Value));
            }
            //Regla 2.2.1.1.8.2.2
            if (MonedaP.Equals("XXX"))
            {
                msgError += formaMsgError("CRP20213", string.Format("El valor del campo MonedaP <{0}> debe ser distinto de <XXX>", MonedaP));
            }
            // For MXN the rate must be the literal text "1"; a missing TipoCambioP or a value such
            // as "1.0" is reported.
            if (MonedaP.Equals("MXN"))
            {
                if (ndPago.Attributes["TipoCambioP"] == null || ndPago.Attributes["TipoCambioP"].Value != "1")
                {
                    msgError += formaMsgError("CRP20215", string.Format("El campo TipoCambioP <{0}> debe contener el valor <1>. (Para MonedaP MXN)", (ndPago.Attributes["TipoCambioP"] == null) ? "NO EXISTE" : ndPago.Attributes["TipoCambioP"].Value));
                }
            }
            else
            {
                // For any other currency the rate must be present and non-empty. The range check
                // runs only when it is, and only for the four currencies that received catalog
                // limits.
                if (ndPago.Attributes["TipoCambioP"] == null || String.IsNullOrEmpty(ndPago.Attributes["TipoCambioP"].Value))
                {
                    msgError += formaMsgError("CRP20214", string.Format("El campo TipoCambioP se debe registrar (Para MonedaP <{0}>)", MonedaP));
                }
                else if (MonedaP == "EUR" || MonedaP == "JPY" || MonedaP == "USD" || MonedaP == "GBP")
                {
                    // A rate below limInf or above limSup is allowed only when the root carries
                    // Confirmacion. The bounds are inclusive, so a rate equal to either limit
                    // passes.
                    if (Convert.ToDecimal(TipoCambioP) < limInfTipoCambioP || Convert.ToDecimal(TipoCambioP) > limSupTipoCambioP)
                    {
                        if (!xmlCfdi.DocumentElement.HasAttribute("Confirmacion"))
                        {
                            msgError += formaMsgError("CRP20216", string.Format("Cuando el valor del campo TipoCambioP <{0}> se encuentre fuera de los límites establecidos (<{1}> - <{2}>), debe existir el campo Confirmacion", TipoCambioP, limInfTipoCambioP, limSupTipoCambioP));
                        }
                    }
                }

            }
            //Fin Regla 2.2.1.1.8.2.2
            //Regla 2.2.1.1.8.2.3
            if (totalImpPagados > montoPago)
            {
                // The choice between CRP20217 and CRP20275 depends only on whether any document
                // used another currency. Both compare the truncated, converted sum with the
                // unconverted Monto.
                if (todasDoctosRelacionadosTienenMonedaPago)
                {
                    msgError += formaMsgError("CRP20217", string.Format("La suma de los valores registrados en el campo ImpPagado de los apartados DoctoRelacionado <{0}> no es menor o igual que el valor del campo Monto <{1}>", totalImpPagados, montoPago));
                }
                else
                {
                    msgError += formaMsgError("CRP20275", string.Format("La suma de los valores registrados en el campo ImpPagado del nodo DoctoRelacionado, convertidos a la moenda del pago, <{0}> no es menor o igual que el valor del campo Monto <{1}>", totalImpPagados, montoPago));
                }
            }
            //Fin Regla 2.2.1.1.8.2.3

            //Regla 2.2.1.1.8.2.4
            if (!(montoPago > 0)) 
            {
                msgError += formaMsgError("CRP20218", string.Format("El valor del campo Monto <{0}> no es mayor que cero <0>", montoPago));
            }
            //Regla 2.2.1.1.8.2.5
            if (!esNumDecimalesCorrectoPorMoneda(ndPago.Attributes["Monto"].Value, numDecimPorMonedaP))
            {
                // esNumDecimalesCorrectoPorMoneda throws when the catalog gives -1 decimals for
                // MonedaP, so such a currency ends the whole validation with an exception.
                msgError += formaMsgError("CRP20219", string.Format("El valor del campo Monto <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaP <{0}> (<{1}>)", MonedaP, numDecimPorMonedaP, ndPago.Attributes["Monto"].Value));

            }
            //Regla 2.2.1.1.8.2.6
            if (TipoCambioP != null) 
            {
                // Monto is converted only after the rules above, which need it in the payment
                // currency. For example, Monto 1000 with TipoCambioP 19.5 is checked against the
                // maximum as 19500.
                montoPago = montoPago * Convert.ToDecimal(TipoCambioP);
            }
            // Without Confirmacion, a converted amount strictly above the catalog maximum is
            // reported; an amount equal to the maximum passes.
            if (montoPago > montoMaximoPermitido && !xmlCfdi.DocumentElement.HasAttribute("Confirmacion"))
            {
                msgError += formaMsgError("CRP20220", string.Format("Cuando el valor del campo Monto (en MXN) <{0}> se encuentre fuera de los límites establecidos <{1}>, debe existir el campo Confirmacion", montoPago, montoMaximoPermitido));

            }
            //Regla 2.2.1.1.8.2.7
            string[] valsFormaPagoP_NecesaCta = { "02", "03", "04", "05", "06", "28", "29" };
            // RfcEmisorCtaOrd is allowed only for the payment forms listed above. Array.IndexOf
            // returns -1 for any other FormaDePagoP value.
            if (Array.IndexOf(valsFormaPagoP_NecesaCta, ndPago.Attributes["FormaDePagoP"].Value) == -1 && ndPago.Attributes["RfcEmisorCtaOrd"] != null)
            {
                msgError += formaMsgError("CRP20221", string.Format("El campo RfcEmisorCtaOrd <{0}> no se debe registrar", ndPago.Attributes["RfcEmisorCtaOrd"].Value));
            }
            //Regla 2.2.1.1.8.2.8
            if (ndPago.Attributes["RfcEmisorCtaOrd"] != null && ndPago.Attributes["RfcEmisorCtaOrd"].Value != "XEXX010101000" && ndPago.Attributes["RfcEmisorCtaOrd"].Value == "XAXX010101000") 
            {
                // Reached only when RfcEmisorCtaOrd is exactly "XAXX010101000"; the message always
                // prints that value.
                msgError += formaMsgError("CRP20222", string.Format("El RFC del campo RfcEmisorCtaOrd <{0}> no se encuentra en la lista de RFC",  "XAXX010101000"));
            }
            //Regla 2.2.1.1.8.2.9
            if (ndPago.Attributes["RfcEmisorCtaOrd"] != null && ndPago.Attributes["RfcEmisorCtaOrd"].Value == "XEXX010101000" && ndPago.Attributes["NomBancoOrdExt"] == null)
            {
                // When RfcEmisorCtaOrd is "XEXX010101000", NomBancoOrdExt must be present; an
                // empty value counts as present.
                msgError += formaMsgError("CRP20223", string.Format("El campo NomBancoOrdExt se debe registrar (Para RfcEmisorCtaOrd <XEXX010101000>)"));
            }
            //Regla 2.2.1.1.8.2.10
            if (Array.IndexOf(valsFormaPagoP_NecesaCta, ndPago.Attributes["FormaDePagoP"].Value) == -1 && ndPago.Attributes["CtaOrdenante"] != null)
            {
                msgError += formaMsgError("CRP20224", string.Format("El campo CtaOrdenante <{0}> no se debe registrar", ndPago.Attributes["CtaOrdenante"].Value));
            }
            //Regla 2.2.1.1.8.2.11
            if (ndPago.Attributes["CtaOrdenante"] != null && !String.IsNullOrEmpty(cadPatronCtaOrdenante) && !Regex.IsMatch(ndPago.Attributes["CtaOrdenante"].Value, String.Format(@"^{0}$", cadPatronCtaOrdenante)))
            {
                // The catalog pattern is wrapped in ^ and $, so the whole account value must
                // match, not just part of it. When the catalog gives no pattern, the check is
                // skipped.
                msgError += formaMsgError("CRP20225", string.Format("El campo CtaOrdenante <{0}> no cumple con el patrón requerido <{1}>", ndPago.Attributes["CtaOrdenante"].Value, cadPatronCtaOrdenante));
            }
            //Regla 2.2.1.1.8.2.12
            string[] valsFormaPagoP_NecesaCta2 = { "02", "03", "04", "05", "28", "29" };
            // This list lacks "06", so with that payment form CtaOrdenante and RfcEmisorCtaOrd are
            // accepted, while RfcEmisorCtaBen and CtaBeneficiario are reported.
            if (Array.IndexOf(valsFormaPagoP_NecesaCta2, ndPago.Attributes["FormaDePagoP"].Value) == -1)
            {
                if (ndPago.Attributes["RfcEmisorCtaBen"] != null)
                {
                    msgError += formaMsgError("CRP20227", string.Format("El campo RfcEmisorCtaBen <{0}> no se debe registrar", ndPago.Attributes["RfcEmisorCtaBen"].Value));
                }
                if(ndPago.Attributes["CtaBeneficiario"] != null)
                {
                    msgError += formaMsgError("CRP20228", string.Format("El campo CtaBeneficiario <{0}> no se debe registrar", ndPago.Attributes["CtaBeneficiario"].Value));
                }
            }
            //Regla 2.2.1.1.8.2.13
            if (ndPago.Attributes["CtaBeneficiario"] != null && !String.IsNullOrEmpty(cadPatronCtaBeneficiario) && !Regex.IsMatch(ndPago.Attributes["CtaBeneficiario"].Value, String.Format(@"^{0}$", cadPatronCtaBeneficiario)))
            {
                // Uses the same anchored match as CtaOrdenante, with the beneficiary pattern
                // returned for the payment form.
                msgError += formaMsgError("CRP20226", string.Format("El campo CtaBeneficiario <{0}> no cumple con el patrón requerido <{1}>", ndPago.Attributes["CtaBeneficiario"].Value, cadPatronCtaBeneficiario));
            }
            //Regla 2.2.1.1.8.2.14
            if (ndPago.Attributes["FormaDePagoP"].Value != "03" && ndPago.Attributes["TipoCadPago"] != null)
            {
                // TipoCadPago is accepted only with FormaDePagoP "03".
                msgError += formaMsgError("CRP20229", string.Format("El campo TipoCadPago <{0}> no se debe registrar", ndPago.Attributes["TipoCadPago"].Value));
            }
            //Regla 2.2.1.1.8.2.15
            if(ndPago.Attributes["TipoCadPago"] != null)
            {
                // TipoCadPago, CertPago, CadPago and SelloPago go together. With TipoCadPago all
                // three others are required, and without it none may appear; each missing or extra
                // field gives its own line.
                if(ndPago.Attributes["CertPago"] == null)
                {
                    msgError += formaMsgError("CRP20230", string.Format("El campo CertPago se debe registrar (Existe TipoCadPago)", ""));
                }
                if (ndPago.Attributes["CadPago"] == null)
                {
                    msgError += formaMsgError("CRP20232", string.Format("El campo CadPago se debe registrar (Existe TipoCadPago)", ""));
                }
                if (ndPago.Attributes["SelloPago"] == null)
                {
                    msgError += formaMsgError("CRP20234", string.Format("El campo SelloPago se debe registrar (Existe TipoCadPago)", ""));
                }
            }
            else
            {
                if (ndPago.Attributes["CertPago"] != null)
                {
                    msgError += formaMsgError("CRP20231", string.Format("El campo CertPago no se debe registrar (No existe TipoCadPago)", ""));
                }
                if (ndPago.Attributes["CadPago"] != null)
                {
                    msgError += formaMsgError("CRP20233", string.Format("El campo CadPago no se debe registrar (No existe TipoCadPago)", ""));
                }
                if (ndPago.Attributes["SelloPago"] != null)
                {
                    msgError += formaMsgError("CRP20235", string.Format("El campo SelloPago no se debe registrar (No existe TipoCadPago)", ""));
                }
            }

            //Regla 2.2.1.1.8.3 y 2.2.1.1.8.4
            foreach (XmlNode ndDoctoRel in nodosDoctosRels)
            {
                // Each document gets the payment currency and its decimals, because the conversion
                // rule inside needs both.
                validaNodoDoctoRelacionado(ndDoctoRel, MonedaP, ndPago, numDecimPorMonedaP);
            }

            //Regla 2.2.1.1.8.5
            if (ndPago.SelectNodes("./pago20:ImpuestosP",nms).Count == 1)
            {
                // The ImpuestosP rules run only when exactly one ImpuestosP node exists; a Pago
                // with none, or with two, skips them entirely. An ImpuestosP with no children at
                // all gets the CRP20999 line in the else branch.
                object contadorImps = null;
                int cuentaIEPS = 0;
                int cuentaIVA = 0;
                int cuentaISR = 0;
                if (ndPago.SelectSingleNode("./pago20:ImpuestosP",nms).HasChildNodes )
                {
                    XmlNodeList ndsHijoImps = ndPago.SelectNodes("./pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP", nms);
                    if (ndsHijoImps != null && ndsHijoImps.Count > 0)
                    {
                        // Counting per ImpuestoP value finds repeated tax types: two RetencionP
                        // with ImpuestoP "002" give cuentaIVA 2 and a CRP20263 line.
                        XElement elPago = ndPago.GetXElement();
                        
                        contadorImps = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '001'])", nms);
                        cuentaISR = Convert.ToInt16(contadorImps);

                        contadorImps = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '002'])", nms);
                        cuentaIVA = Convert.ToInt16(contadorImps);

                        contadorImps = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '003'])", nms);
                        cuentaIEPS = Convert.ToInt16(contadorImps);

                        if (cuentaIVA > 1 || cuentaISR > 1 || cuentaIEPS > 1)
                        {
                            msgError += formaMsgError("CRP20263", string.Format("Debe haber sólo un registro por cada tipo de impuesto retenido <IVA-{0}, IEPS-{1}, ISR-{2}>", cuentaIVA, cuentaIEPS, cuentaISR));
                        }
                        // Totales must declare at least one retention total whenever this Pago has
                        // retentions. The check repeats for every Pago with retentions, so two
                        // such Pagos give two lines.
                        if(ndTotales.Attributes["TotalRetencionesIVA"] == null && ndTotales.Attributes["TotalRetencionesISR"] == null && ndTotales.Attributes["TotalRetencionesIEPS"] == null)
                        {
                            msgError += formaMsgError("CRP20264", string.Format("Debe existir al menos uno de los campos TotalRetencionesIVA, TotalRetencionesISR, TotalRetencionesIEPS"));
                        }
                        // Each RetencionP is compared with the sum of matching RetencionDR amounts
                        // over this Pago's documents.
                        foreach (XmlNode ndHijoImp in ndsHijoImps)
                        {
                            validaNodoRetencionP(ndHijoImp, nodosDoctosRels);
                        }

                    }
                    ndsHijoImps = ndPago.SelectNodes("./pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP", nms);
                    if (ndsHijoImps != null && ndsHijoImps.Count > 0)
                    {
                        XElement elPago = ndPago.GetXElement();
                        // cuentaIVA is reused here for IVA transfer lines; the retention count is
                        // no longer needed at this point.
                        contadorImps = elPago.XPathEvaluate("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[@ImpuestoP = '002'])", nms);
                        cuentaIVA = Convert.ToInt16(contadorImps);
                        if (cuentaIVA > 0)
                        {
                            // Any IVA transfer in this Pago requires at least one of the four IVA
                            // base totals in Totales.
                            if (ndTotales.Attributes["TotalTrasladosBaseIVA16"] == null && ndTotales.Attributes["TotalTrasladosBaseIVA8"] == null && ndTotales.Attributes["TotalTrasladosBaseIVA0"] == null && ndTotales.Attributes["TotalTrasladosBaseIVAExento"] == null)
                            {
                                msgError += formaMsgError("CRP20267", string.Format("Debe existir al menos uno de los campos TotalTrasladosBaseIVA16 y/o TotalTrasladosBaseIVA8 y/o TotalTrasladosBaseIVA0 y/o TotalTrasladosBaseIVAExento"));
                            }
                        }
                        
                        // Computed once per Pago and handed to each TrasladoP. Only non-exempt IVA
                        // transfers are reported when this flag is false.
                        bool existeTotalTrasladosImpuestoIVA_DiferenteExento = false;
                        if (ndTotales.Attributes["TotalTrasladosImpuestoIVA16"] != null || ndTotales.Attributes["TotalTrasladosImpuestoIVA8"] != null || ndTotales.Attributes["TotalTrasladosImpuestoIVA0"] != null)
                        {
                            existeTotalTrasladosImpuestoIVA_DiferenteExento = true;
                        }
                        foreach (XmlNode ndHijoImp in ndsHijoImps)
                        {
                            validaNodoTrasladoP(ndHijoImp, nodosDoctosRels, elPago, existeTotalTrasladosImpuestoIVA_DiferenteExento);
                        }

                        
                    }
                }
                else
                {
                    msgError += formaMsgError("CRP20999", string.Format("Error no clasificado. Si se registra información en el nodo ImpuestosP, debe existir al menos una de las dos secciones siguientes: TrasladosP o RetencionesP (NO EXISTEN)", ""));
                }

            }
        }

        /// <summary>
        /// Validates one DoctoRelacionado: currency and EquivalenciaDR, the three amounts and their
        /// decimals, and the converted paid amount against a tolerance band. It then checks the
        /// balance arithmetic, the ObjetoImpDR rules and finally the tax node. ImpSaldoAnt,
        /// ImpPagado, ImpSaldoInsoluto, MonedaDR and ObjetoImpDR are read without null tests, so a
        /// missing one throws.
        /// </summary>
        void validaNodoDoctoRelacionado(XmlNode doctoRel, string MonedaP, XmlNode ndPago, short numDecimPorMonedaP)
        {
            short numDecimPorMonedaDR = 0;
            // Expected remaining balance, computed exactly: ImpSaldoAnt 1000.00 and ImpPagado
            // 250.50 give 749.50, which ImpSaldoInsoluto must later equal.
            decimal saldoInsoluto = Convert.ToDecimal(doctoRel.Attributes["ImpSaldoAnt"].Value) - Convert.ToDecimal(doctoRel.Attributes["ImpPagado"].Value);
            string objImpDR = doctoRel.Attributes["ObjetoImpDR"].Value;
          
            //Extrae cantidad de decimales para la moneda actual
            numDecimPorMonedaDR = consultaCatSat40.getDecimalesPorMoneda(doctoRel.Attributes["MonedaDR"].Value);


            //Regla 2.2.1.1.8.3.1
            if (doctoRel.Attributes["MonedaDR"].Value.Equals("XXX"))
            {
                msgError += formaMsgError("CRP20236", string.Format("El valor del campo MonedaDR <{0}> debe ser distinto de <XXX>", doctoRel.Attributes["MonedaDR"].Value));
            }
            //Regla 2.2.1.1.8.3.2 y 2.2.1.1.8.3.3
            if (doctoRel.Attributes["MonedaDR"].Value.Equals(MonedaP))
            {
                // With matching currencies, EquivalenciaDR must be the literal text "1"; a missing
                // attribute or "1.00" is reported. With different currencies it only has to exist,
                // and its value is judged by the conversion rule below.
                if (doctoRel.Attributes["EquivalenciaDR"] == null || doctoRel.Attributes["EquivalenciaDR"].Value != "1")
                {
                    msgError += formaMsgError("CRP20238", string.Format("El campo EquivalenciaDR <{0}> debe contener el valor <1>", (doctoRel.Attributes["EquivalenciaDR"] == null) ? "NO EXISTE":doctoRel.Attributes["EquivalenciaDR"].Value));
                }
            }
            else
            {
                if (doctoRel.Attributes["EquivalenciaDR"] == null)
                {
                    msgError += formaMsgError("CRP20237", string.Format("El campo EquivalenciaDR se debe registrar (MonedaDR <{0}> distinta a MonedaP <{1}>)", doctoRel.Attributes["MonedaDR"].Value, MonedaP));
                }
                
            }
            //Regla 2.2.1.1.8.3.4
            if (Convert.ToDecimal(doctoRel.Attributes["ImpSaldoAnt"].Value) <= 0)
            {
                msgError += formaMsgError("CRP20239", string.Format("El campo ImpSaldoAnt <{0}> debe mayor a cero", doctoRel.Attributes["ImpSaldoAnt"].Value));
            }
            //Regla 2.2.1.1.8.3.5
            if (!esNumDecimalesCorrectoPorMoneda(doctoRel.Attributes["ImpSaldoAnt"].Value, numDecimPorMonedaDR))
            {
                msgError += formaMsgError("CRP20240", string.Format("El valor del campo ImpSaldoAnt <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaDR <{0}> (<{1}>)", doctoRel.Attributes["MonedaDR"].Value, numDecimPorMonedaDR, doctoRel.Attributes["ImpSaldoAnt"].Value));
            }
            //Regla 2.2.1.1.8.3.6
            if (Convert.ToDecimal(doctoRel.Attributes["ImpPagado"].Value) <= 0)
            {
                msgError += formaMsgError("CRP20241", string.Format("El campo ImpPagado <{0}> debe mayor a cero", doctoRel.Attributes["ImpPagado"].Value));
            }
            //Regla 2.2.1.1.8.3.7
            if (!esNumDecimalesCorrectoPorMoneda(doctoRel.Attributes["ImpPagado"].Value, numDecimPorMonedaDR))
            {
                msgError += formaMsgError("CRP20242", string.Format("El valor del campo ImpPagado <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaDR <{0}> (<{1}>)", doctoRel.Attributes["MonedaDR"].Value, numDecimPorMonedaDR, doctoRel.Attributes["ImpPagado"].Value));
            }
            //Regla 2.2.1.1.8.3.8
            if(!doctoRel.Attributes["MonedaDR"].Value.Equals(MonedaP) && ((doctoRel.Attributes["ImpPagado"] != null) && (doctoRel.Attributes["EquivalenciaDR"] != null)))
            {
                // Runs only when the currencies differ and EquivalenciaDR exists, so the division
                // never uses the default of 1.
                decimal ImpPagado = Convert.ToDecimal(doctoRel.Attributes["ImpPagado"].Value);
                decimal EquivalenciaDR = Convert.ToDecimal(doctoRel.Attributes["EquivalenciaDR"].Value);
                // The converted amount is truncated to the payment currency's decimals, as in the
                // sum in validaNodoPago.
                decimal resultadoConversA_P = (ImpPagado / EquivalenciaDR);
                resultadoConversA_P = TruncateDecimalPlaces(resultadoConversA_P, numDecimPorMonedaP);
                // One unit in the last written digit of each input, taken from its text: "100.00"
                // gives 0.01, and an EquivalenciaDR of "0.050000" gives 0.000001.
                decimal unoPorDiezALimPosImpPagado = Convert.ToDecimal(Math.Pow(10, getLongitudDecimales(doctoRel.Attributes["ImpPagado"].Value) * -1));
                decimal unoPorDiezALimPosEquivalenciaDR = Convert.ToDecimal(Math.Pow(10, getLongitudDecimales(doctoRel.Attributes["EquivalenciaDR"].Value) * -1));
                // The band lets each input be off by up to half its last digit. The low end
                // divides the smallest possible paid amount by the largest possible equivalence,
                // and the high end does the opposite. The 0.0000000001 terms keep the exact
                // half-unit edges out of the band.
                decimal limiteInfCalculado = (ImpPagado - (unoPorDiezALimPosImpPagado / 2)) / (EquivalenciaDR + ((unoPorDiezALimPosEquivalenciaDR / 2)) - (Convert.ToDecimal(0.0000000001)));
                decimal limiteSupCalculado = ((ImpPagado + (unoPorDiezALimPosImpPagado / 2)) - Convert.ToDecimal(0.0000000001)) / (EquivalenciaDR - ((unoPorDiezALimPosEquivalenciaDR / 2)));
                // Worked example: ImpPagado 100.00 and EquivalenciaDR 0.050000 convert to 2000.00.
                // The lower end, about 99.995 / 0.0500005 ≈ 1999.88, is truncated; the upper end,
                // about 100.005 / 0.0499995 ≈ 2000.12, is rounded up to 2000.13. Both ends are
                // inclusive, so 2000.00 lies inside.
                limiteInfCalculado = TruncateDecimalPlaces(limiteInfCalculado, numDecimPorMonedaP);
                limiteSupCalculado = RoundUpDecimalPlaces(limiteSupCalculado, numDecimPorMonedaP);
                if (!((limiteInfCalculado <= resultadoConversA_P) && (resultadoConversA_P <= limiteSupCalculado)))
                {
                    msgError += formaMsgError("CRP20276", string.Format("El valor del campo ImpPagado <{0}> del nodo DoctoRelacionado no se encuentra entre el limite inferior y superior permitido. ImpPagado <{0}> en MonedaP <{1}> no está en los limites permitidos <{2}> - <{3}>", doctoRel.Attributes["ImpPagado"].Value, resultadoConversA_P, limiteInfCalculado, limiteSupCalculado));
                }
            }
            //Regla 2.2.1.1.8.3.9
            if (!esNumDecimalesCorrectoPorMoneda(doctoRel.Attributes["ImpSaldoInsoluto"].Value, numDecimPorMonedaDR))
            {
                msgError += formaMsgError("CRP20243", string.Format("El valor del campo ImpSaldoInsoluto <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaDR <{0}> (<{1}>)", doctoRel.Attributes["MonedaDR"].Value, numDecimPorMonedaDR, doctoRel.Attributes["ImpSaldoInsoluto"].Value));

            }
            //Regla 2.2.1.1.8.3.10
            if (Convert.ToDecimal(doctoRel.Attributes["ImpSaldoInsoluto"].Value) < 0 || Convert.ToDecimal(doctoRel.Attributes["ImpSaldoInsoluto"].Value) != saldoInsoluto)
            {
                // ImpSaldoInsoluto must be non-negative and equal ImpSaldoAnt minus ImpPagado as
                // decimals, so "749.5" matches a computed 749.50 but 749.49 does not.
                msgError += formaMsgError("CRP20244", string.Format("El campo ImpSaldoInsoluto <{0}> debe mayor o igual a cero y calcularse con la suma de los campos ImpSaldoAnt <{1}>  menos el ImpPagado <{2}> (Valor calculado: <{3}>)", doctoRel.Attributes["ImpSaldoInsoluto"].Value, doctoRel.Attributes["ImpSaldoAnt"].Value, doctoRel.Attributes["ImpPagado"].Value, saldoInsoluto));
            }
            //Regla 2.2.1.1.8.4.1
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_ObjetoImp, objImpDR))
            {
                msgError += formaMsgError("CRP20245", string.Format("El campo ObjetoImpDR <{0}> debe tener un valor del catálogo c_ObjetoImp", objImpDR));
            }
            //Regla 2.2.1.1.8.4.2
            switch (objImpDR)
            {
                // "02" requires a child node, and "01", "03", "04" and "05" forbid one. Any other
                // value, such as "06", "07" or "08", is not constrained by this switch.
                case "02":
                    // HasChildNodes looks at any child, not specifically at ImpuestosDR.
                    if (!doctoRel.HasChildNodes)
                    {
                        msgError += formaMsgError("CRP20246", String.Format("El nodo hijo ImpuestosDR del nodo DoctoRelacionado debe existir. (ObjetoImpDR <{0}>)", objImpDR));
                    }
                    break;
                case "01":
                case "03":
                case "04":
                case "05":
                    if (doctoRel.HasChildNodes)
                    {
                        msgError += formaMsgError("CRP20247", String.Format("El nodo hijo ImpuestosDR del nodo DoctoRelacionado no debe existir. (ObjetoImpDR <{0}>)", objImpDR));
                    }
                    break;
            }
            //Regla 2.2.1.1.8.4.3
            if(objImpDR == "07" && !doctoRel.HasChildNodes)
            {
                // For "07" without any child, the message is added here. validaNodoImpuestosDR is
                // then not called, so this code is reported only once for that document.
                msgError += formaMsgError("CRP20279", String.Format("Cuando se registre  el valor <07> en el campo ObjetoImpDR, el valor del campo ImpuestoDR de los nodos hijo RetencionDR y/o TrasladoDR del nodo DoctoRelacionado debe ser distinto del valor <002> (IVA); debe existir al menos un nodo hijo TrasladoDR con el valor <003> (IEPS). (ObjetoImpDR <{0}>)", objImpDR));
            }

            if (doctoRel.HasChildNodes)
            {
                // FirstChild is passed as the ImpuestosDR node. Its name is not checked here, so
                // the call relies on the tax node being the document's first child.
                validaNodoImpuestosDR(doctoRel.FirstChild, ndPago, objImpDR);
            }
        }

        /// <summary>
        /// Checks the ImpuestosDR node of one document. An empty node is reported and nothing else
        /// runs. Otherwise each RetencionDR and TrasladoDR is validated against the Pago, and for
        /// ObjetoImpDR "07" at least one TrasladoDR must carry ImpuestoDR "003".
        /// </summary>
        void validaNodoImpuestosDR(XmlNode ndImpuestosDR, XmlNode ndPago, string ObjetoImpDR)
        {
            if (!ndImpuestosDR.HasChildNodes)
            {
                msgError += formaMsgError("CRP20248", string.Format("En caso de utilizar el nodo Impuestos en un documento relacionado, se deben incluir impuestos " +
                    " de traslados y/o retenciones", ""));
                return;
            }
            // Paths are relative to ImpuestosDR, so only its own RetencionesDR/RetencionDR
            // children are visited.
            XmlNodeList nodosHijosImp = ndImpuestosDR.SelectNodes("./pago20:RetencionesDR/pago20:RetencionDR", nms);
            foreach (XmlNode ndHijoImp in nodosHijosImp)
            {
                validaNodoRetencionDR(ndHijoImp, ndPago, ObjetoImpDR);
            }
            nodosHijosImp = ndImpuestosDR.SelectNodes("./pago20:TrasladosDR/pago20:TrasladoDR", nms);
            // Set by validaNodoTrasladoDR through ref when it meets a "003" transfer under
            // ObjetoImpDR "07"; it starts false for each document.
            bool existeImpuestoDR003_objImp07 = false;
            foreach (XmlNode ndHijoImp in nodosHijosImp)
            {
                validaNodoTrasladoDR(ndHijoImp, ndPago, ObjetoImpDR, ref existeImpuestoDR003_objImp07);
            }
            // Evaluated after all transfers have been seen, so a "003" line anywhere in the list
            // satisfies the rule; a "07" document with only retentions is reported.
            if(ObjetoImpDR == "07" && !existeImpuestoDR003_objImp07)
            {
                msgError += formaMsgError("CRP20279", String.Format("Cuando se registre  el valor <07> en el campo ObjetoImpDR, el valor del campo ImpuestoDR de los nodos hijo RetencionDR y/o TrasladoDR del nodo DoctoRelacionado debe ser distinto del valor <002> (IVA); debe existir al menos un nodo hijo TrasladoDR con el valor <003> (IEPS) (NO EXISTE).", ""));
            }
        }

        /// <summary>
        /// Validates one RetencionDR: a positive base, a catalog tax key with a matching RetencionP
        /// in the Pago, the ObjetoImpDR restrictions, the factor and the rate. It also checks that
        /// ImporteDR lies within the rounding band of BaseDR × TasaOCuotaDR. BaseDR, ImpuestoDR,
        /// TipoFactorDR, TasaOCuotaDR and ImporteDR are all read without null tests, so a missing
        /// one throws NullReferenceException.
        /// </summary>
        void validaNodoRetencionDR(XmlNode ndRetencionDR, XmlNode ndPago, string ObjetoImpDR)
        {
            // Kept as text because its number of decimals sets the half-unit tolerance below.
            string baseDR = ndRetencionDR.Attributes["BaseDR"].Value;
            decimal baseDREnDecimal = Convert.ToDecimal(ndRetencionDR.Attributes["BaseDR"].Value);
            //Regla 2.2.1.1.8.4.2.1
            if (baseDREnDecimal <= 0)
            {
                msgError += formaMsgError("CRP20249", string.Format("El valor del campo BaseDR <{0}> que corresponde a Retención debe ser mayor que cero", baseDREnDecimal));
            }
            //Regla 2.2.1.1.8.4.2.2
            string ImpuestoDR = ndRetencionDR.Attributes["ImpuestoDR"].Value;
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Impuesto, ImpuestoDR ))
            {
                msgError += formaMsgError("CRP20250", string.Format("El valor del campo ImpuestoDR <{0}> que corresponde a Retención no contiene un valor del catálogo c_Impuesto", ImpuestoDR));
            }
            else
            {
                // The Pago-level check runs only for a key found in the catalog, so an unknown
                // ImpuestoDR yields CRP20250 alone, without a second CRP20999 line.
                object exitenImportes = null;
                XElement elPago = ndPago.GetXElement();
                // A RetencionP with the same ImpuestoP text must exist under this Pago's
                // ImpuestosP. Counting on the XElement view of the Pago keeps the search inside
                // this payment.
                exitenImportes = elPago.XPathEvaluate(string.Format("count(.//pago20:ImpuestosP/pago20:RetencionesP/pago20:RetencionP[@ImpuestoP = '{0}'])", ImpuestoDR), nms);
                if (exitenImportes == null || Convert.ToInt16(exitenImportes) == 0)
                {
                    msgError += formaMsgError("CRP20999", string.Format("Error no clasificado. Deben existir los campos para sumarizar el detalle de impuestos Retenidos para el Impuesto <{0}>", ImpuestoDR));
                }
            }

            //Regla 2.2.1.1.8.4.2.3
            if ((ObjetoImpDR == "06" || ObjetoImpDR == "08") && (ImpuestoDR == "002" || ImpuestoDR == "003"))
            {
                msgError += formaMsgError("CRP20278", string.Format("Cuando se registre el valor <06> o <08> en el campo ObjetoImpDR <{0}>, el valor del campo ImpuestoDR <{1}> de los nodos hijo *RetencionDR y/o TrasladoDR del nodo DoctoRelacionado debe ser distinto de los valores <002> (IVA) y/o <003> (IEPS).", ObjetoImpDR, ImpuestoDR));
            }

            //Regla 2.2.1.1.8.4.2.4
            if (ObjetoImpDR == "07" && ImpuestoDR == "002")
            {
                msgError += formaMsgError("CRP20279", String.Format("Cuando se registre  el valor <07> en el campo ObjetoImpDR, el valor del campo ImpuestoDR <{0}> de los nodos hijo *RetencionDR y/o TrasladoDR del nodo DoctoRelacionado debe ser distinto del valor <002> (IVA); debe existir al menos un nodo hijo TrasladoDR con el valor <003> (IEPS).", ImpuestoDR));
            }
            

            //Regla 2.2.1.1.8.4.2.5
            string cadTipoFactorDR = ndRetencionDR.Attributes["TipoFactorDR"].Value;
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoFactor, cadTipoFactorDR))
            {
                msgError += formaMsgError("CRP20251", String.Format("El valor del campo TipoFactorDR <{0}> que corresponde a Retención no contiene un valor del catálogo c_TipoFactor", cadTipoFactorDR));
            }
            //Regla 2.2.1.1.8.4.2.6
            if (cadTipoFactorDR == "Exento")
            {
                msgError += formaMsgError("CRP20252", String.Format("El valor registrado en el campo TipoFactorDR <{0}> que corresponde a Retención debe ser distinto de Exento", cadTipoFactorDR));
            }
            //Regla 2.2.1.1.8.4.2.7
            string TasaOCuotaDR = ndRetencionDR.Attributes["TasaOCuotaDR"].Value;
            decimal TasaOCuotaDREnDecimal = Convert.ToDecimal(ndRetencionDR.Attributes["TasaOCuotaDR"].Value);
            // When esTasaOCuotaCorrectaParaRetencionFijoYFactor returns true, the rate is
            // accepted. Otherwise getRangoParaTasaOCuotaRetencion is asked for bounds; if it
            // returns false, the rate is reported with limits 0 and 0 in the message.
            if (!consultaCatSat40.esTasaOCuotaCorrectaParaRetencionFijoYFactor(TasaOCuotaDR, ImpuestoDR, cadTipoFactorDR))
            {

                decimal limSup = 0, limInf = 0;
                if (consultaCatSat40.getRangoParaTasaOCuotaRetencion(ImpuestoDR, cadTipoFactorDR, ref limInf, ref limSup))
                {
                    // Both bounds are inclusive, so a rate equal to limInf or limSup passes.
                    if (!((limInf <= TasaOCuotaDREnDecimal) && (TasaOCuotaDREnDecimal <= limSup)))
                    {
                        msgError += formaMsgError("CRP20253", string.Format("El valor del campo TasaOCuotaDR <{0}> que corresponde a Retención <{3}> no contiene un valor del catálogo c_TasaOcuota o se encuentra fuera de rango (<{1}>-<{2}>)", TasaOCuotaDR, limInf, limSup, ImpuestoDR));
                    }
                }
                else
                {
                    msgError += formaMsgError("CRP20253", string.Format("El valor del campo TasaOCuotaDR <{0}> que corresponde a Retención <{3}> no contiene un valor del catálogo c_TasaOcuota o se encuentra fuera de rango (<{1}>-<{2}>)", TasaOCuotaDR, limInf, limSup, ImpuestoDR));
                }

            }
            //Regla 2.2.1.1.8.4.2.8
            string importeDR = ndRetencionDR.Attributes["ImporteDR"].Value;
            decimal ImporteDREnDecimal = Convert.ToDecimal(ndRetencionDR.Attributes["ImporteDR"].Value);
            // The decimals of BaseDR set the tolerance on the base, and the decimals of ImporteDR
            // set the precision of the band ends.
            int numDecBaseDR = getLongitudDecimales(baseDR);
            int numDecImporteDR = getLongitudDecimales(importeDR);
            decimal epsilon = Convert.ToDecimal(Math.Pow(10, -12));
            decimal unoPorDiezALimPosBaseP = Convert.ToDecimal(Math.Pow(10, (numDecBaseDR * -1)));
            // Worked example: with BaseDR 1000.00 and TasaOCuotaDR 0.100000, the lower end is
            // (1000.00 − 0.005) × 0.1 = 99.9995, truncated to 99.99. The upper end is just under
            // 1000.005 × 0.1 = 100.0005, rounded up to 100.01. So ImporteDR 100.00 passes and
            // 100.02 is reported.
            decimal limiteInfCalculado = TruncateDecimalPlaces((baseDREnDecimal - (unoPorDiezALimPosBaseP / 2)) * TasaOCuotaDREnDecimal, numDecImporteDR);
            // Taking 1e-12 off excludes the exact upper half-unit of BaseDR, which would itself
            // round up to the next cent.
            decimal limiteSupCalculado = RoundUpDecimalPlaces(((baseDREnDecimal + (unoPorDiezALimPosBaseP / 2)) - epsilon) * TasaOCuotaDREnDecimal, numDecImporteDR);
            // The band precision follows ImporteDR's own text: written as "100" with no decimals,
            // the same base and rate give a band of 99 to 101.
            if (!((limiteInfCalculado <= ImporteDREnDecimal) && (ImporteDREnDecimal <= limiteSupCalculado)))
            {
                msgError += formaMsgError("CRP20254", string.Format("El valor del campo ImporteDR <{0}> que corresponde a Retención <{3}> no se encuentra entre el limite inferior <{1}> y superior <{2}> permitido", ImporteDREnDecimal, limiteInfCalculado, limiteSupCalculado, ImpuestoDR));
            }
            
        }

        /// <summary>
        /// Validates one TrasladoDR in the same order as validaNodoRetencionDR, with two
        /// differences. TasaOCuotaDR and ImporteDR are optional here and depend on TipoFactorDR,
        /// and an unknown ImpuestoDR does not stop the Pago lookup at the end.
        /// existeImpuestoDR003_objImp07 is only ever set to true, so the caller learns whether any
        /// transfer in its list qualified.
        /// </summary>
        void validaNodoTrasladoDR(XmlNode ndTrasladoDR, XmlNode ndPago, string ObjetoImpDR, ref bool existeImpuestoDR003_objImp07)
        {
            string baseDR = ndTrasladoDR.Attributes["BaseDR"].Value;
            decimal baseDREnDecimal = Convert.ToDecimal(baseDR);
            //Regla 2.2.1.1.8.4.2.9
            if (baseDREnDecimal <= 0)
            {
                msgError += formaMsgError("CRP20255", string.Format("El valor del campo BaseDR <{0}> que corresponde a Traslado debe ser mayor que cero", baseDREnDecimal));
            }
            //Regla 2.2.1.1.8.4.2.10
            string cadImpuestoDR = ndTrasladoDR.Attributes["ImpuestoDR"].Value;
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Impuesto, cadImpuestoDR))
            {
                msgError += formaMsgError("CRP20256", string.Format("El valor del campo ImpuestoDR <{0}> que corresponde a Traslado no contiene un valor del catálogo c_Impuesto", cadImpuestoDR));
            }
            //Regla 2.2.1.1.8.4.2.11
            if ((ObjetoImpDR == "06" || ObjetoImpDR == "08") && (cadImpuestoDR == "002" || cadImpuestoDR == "003"))
            {
                msgError += formaMsgError("CRP20278", string.Format("Cuando se registre el valor <06> o <08> en el campo ObjetoImpDR <{0}>, el valor del campo ImpuestoDR <{1}> de los nodos hijo RetencionDR y/o *TrasladoDR del nodo DoctoRelacionado debe ser distinto de los valores <002> (IVA) y/o <003> (IEPS)", ObjetoImpDR, cadImpuestoDR));
            }
            //Regla 2.2.1.1.8.4.2.12
            if (ObjetoImpDR == "07")
            {
                if (cadImpuestoDR == "002")
                {
                    msgError += formaMsgError("CRP20279", string.Format("Cuando se registre  el valor <07> en el campo ObjetoImpDR, el valor del campo ImpuestoDR <{0}> de los nodos hijo RetencionDR y/o *TrasladoDR del nodo DoctoRelacionado debe ser distinto del valor <002> (IVA); debe existir al menos un nodo hijo TrasladoDR con el valor <003> (IEPS)", cadImpuestoDR));
                }
                if (cadImpuestoDR == "003")
                {
                    existeImpuestoDR003_objImp07 = true;
                }
            }
            
            //Regla 2.2.1.1.8.4.2.13
            string cadTipoFactorDR = ndTrasladoDR.Attributes["TipoFactorDR"].Value;
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoFactor, cadTipoFactorDR))
            {
                msgError += formaMsgError("CRP20257", String.Format("El valor del campo TipoFactorDR <{0}> que corresponde a Traslado no contiene un valor del catálogo c_TipoFactor", cadTipoFactorDR));
            }
            //Regla 2.2.1.1.8.4.2.14
            if(cadTipoFactorDR == "Exento")
            {
                // For Exento, TasaOCuotaDR and ImporteDR must both be absent; for Tasa or Cuota,
                // both must be present. Any other factor value only gets the catalog message
                // above.
                if (ndTrasladoDR.Attributes["TasaOCuotaDR"] != null || ndTrasladoDR.Attributes["ImporteDR"] != null)
                {
                    msgError += formaMsgError("CRP20258", String.Format("Si el valor registrado en el campo TipoFactorDR <{0}> es Exento no se deben registrar los campos TasaOCuotaDR <{1}> ni ImporteDR <{2}>", cadTipoFactorDR, (ndTrasladoDR.Attributes["TasaOCuotaDR"] != null) ? ndTrasladoDR.Attributes["TasaOCuotaDR"].Value : "NO EXISTE", (ndTrasladoDR.Attributes["ImporteDR"] != null) ? ndTrasladoDR.Attributes["ImporteDR"].Value : "NO EXISTE"));
                }
            }
            else if(cadTipoFactorDR == "Tasa" || cadTipoFactorDR == "Cuota")
            {
                if (ndTrasladoDR.Attributes["TasaOCuotaDR"] == null || ndTrasladoDR.Attributes["ImporteDR"] == null)
                {
                    msgError += formaMsgError("CRP20259", String.Format("Si el valor registrado en el campo TipoFactorDR <{0}> que corresponde a Traslado es Tasa o Cuota, se deben registrar los campos TasaOCuotaDR <{1}> e ImporteDR <{2}>", cadTipoFactorDR, (ndTrasladoDR.Attributes["TasaOCuotaDR"] != null) ? ndTrasladoDR.Attributes["TasaOCuotaDR"].Value : "NO EXISTE", (ndTrasladoDR.Attributes["ImporteDR"] != null) ? ndTrasladoDR.Attributes["ImporteDR"].Value : "NO EXISTE"));
                }
            }
            // Stays 0 when TasaOCuotaDR is absent. If ImporteDR is present anyway, the band below
            // is computed with rate 0 and becomes 0 to 0, so any non-zero ImporteDR is reported.
            decimal TasaOCuotaDREnDecimal = 0;
            string TasaOCuotaDR;
            //Regla 2.2.1.1.8.4.2.7
            if (ndTrasladoDR.Attributes["TasaOCuotaDR"] != null)
            {
                TasaOCuotaDR = ndTrasladoDR.Attributes["TasaOCuotaDR"].Value;
                TasaOCuotaDREnDecimal = Convert.ToDecimal(ndTrasladoDR.Attributes["TasaOCuotaDR"].Value);
                // Uses the same accept-then-range logic as for retentions, through the transfer
                // catalog calls.
                if (!consultaCatSat40.esTasaOCuotaCorrectaParaTrasladoYFactor(TasaOCuotaDR, cadImpuestoDR, cadTipoFactorDR))
                {

                    decimal limSup = 0, limInf = 0;
                    if (consultaCatSat40.getRangoParaTasaOCuotaTraslado(cadImpuestoDR, cadTipoFactorDR, ref limInf, ref limSup))
                    {
                        if (!((limInf <= TasaOCuotaDREnDecimal) && (TasaOCuotaDREnDecimal <= limSup)))
                        {
                            msgError += formaMsgError("CRP20260", string.Format("El valor del campo TasaOCuotaDR <{0}> que corresponde a Traslado <{3}> no contiene un valor del catálogo c_TasaOcuota o se encuentra fuera de rango (<{1}>-<{2}>)", TasaOCuotaDR, limInf, limSup, cadImpuestoDR));
                        }
                    }
                    else
                    {
                        msgError += formaMsgError("CRP20260", string.Format("El valor del campo TasaOCuotaDR <{0}> que corresponde a Traslado <{3}> no contiene un valor del catálogo c_TasaOcuota o se encuentra fuera de rango (<{1}>-<{2}>)", TasaOCuotaDR, limInf, limSup, cadImpuestoDR));
                    }

                }
            }
            //Regla 2.2.1.1.8.4.2.8
            string ImporteDR;
            decimal ImporteDREnDecimal;
            int numDecBaseDR, numDecImporteDR;
            decimal epsilon, unoPorDiezALimPosBaseP, limiteInfCalculado, limiteSupCalculado;
            // The ImporteDR band is checked only when ImporteDR exists, with the same half-unit
            // tolerance as validaNodoRetencionDR.
            if (ndTrasladoDR.Attributes["ImporteDR"] != null)
            {
                ImporteDR = ndTrasladoDR.Attributes["ImporteDR"].Value;
                ImporteDREnDecimal = Convert.ToDecimal(ndTrasladoDR.Attributes["ImporteDR"].Value);
                numDecBaseDR = getLongitudDecimales(baseDR);
                numDecImporteDR = getLongitudDecimales(ImporteDR);
                epsilon = Convert.ToDecimal(Math.Pow(10, -12));
                unoPorDiezALimPosBaseP = Convert.ToDecimal(Math.Pow(10, (numDecBaseDR * -1)));
                limiteInfCalculado = TruncateDecimalPlaces((baseDREnDecimal - (unoPorDiezALimPosBaseP / 2)) * TasaOCuotaDREnDecimal, numDecImporteDR);
                // For BaseDR 250.00 at 0.160000, the band runs from 39.9992 truncated to 39.99 up
                // to just under 40.0008 rounded up to 40.01, so ImporteDR 40.00 passes.
                limiteSupCalculado = RoundUpDecimalPlaces(((baseDREnDecimal + (unoPorDiezALimPosBaseP / 2)) - epsilon) * TasaOCuotaDREnDecimal, numDecImporteDR);
                if (!((limiteInfCalculado <= ImporteDREnDecimal) && (ImporteDREnDecimal <= limiteSupCalculado)))
                {
                    msgError += formaMsgError("CRP20261", string.Format("El valor del campo ImporteDR <{0}> que corresponde a Traslado <{3}> no se encuentra entre el limite inferior <{1}> y superior <{2}> permitido", ImporteDREnDecimal, limiteInfCalculado, limiteSupCalculado, cadImpuestoDR));
                }
            }
            //Regla 2.2.1.1.8.4.2.23
            object exitenImportes = null;
            XElement elPago = ndPago.GetXElement();
            // Builds the XPath predicate from this transfer's values. The rate is compared as
            // text, so TasaOCuotaDR "0.160000" does not match a TasaOCuotaP written as "0.16".
            string pCadXpath = string.Format("@ImpuestoP = '{0}' and @TipoFactorP = '{1}'", cadImpuestoDR, cadTipoFactorDR);
            // Exempt lines, and non-exempt lines lacking TasaOCuotaDR, match on tax and factor
            // only.
            if(cadTipoFactorDR != "Exento" && ndTrasladoDR.Attributes["TasaOCuotaDR"] != null)
            {
                pCadXpath += String.Format(" and @TasaOCuotaP = '{0}'", ndTrasladoDR.Attributes["TasaOCuotaDR"].Value);
            }
            exitenImportes = elPago.XPathEvaluate(string.Format("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[{0}])", pCadXpath), nms);
            if (exitenImportes == null || Convert.ToInt16(exitenImportes) == 0)
            {
                msgError += formaMsgError("CRP20999", string.Format("Error no clasificado. Deben existir los campos para sumarizar el detalle de impuestos Trasladados para el Impuesto <{0}>, TipoFactor <{1}>, TasaOCuotaP <{2}>", cadImpuestoDR, cadTipoFactorDR, ndTrasladoDR.Attributes["TasaOCuotaDR"] != null ? ndTrasladoDR.Attributes["TasaOCuotaDR"].Value : "NO EXISTE"));
            }
        }

        /// <summary>
        /// Checks one RetencionP. The tax key must be in the catalog, and ImporteP must equal the
        /// sum of the RetencionDR ImporteDR amounts with the same key over this Pago's documents.
        /// Each document's sum is divided by its EquivalenciaDR, and the total goes through
        /// CustomRound_5A9_RoundHalfUp at ImporteP's decimal count. ImpuestoP and ImporteP are
        /// required attributes.
        /// </summary>
        void validaNodoRetencionP(XmlNode ndRetencionP, XmlNodeList ndsDoctosRels)
        {
            //Regla 2.2.1.1.8.5.2.1
            string ImpuestoP = ndRetencionP.Attributes["ImpuestoP"].Value;
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Impuesto, ImpuestoP))
            {
                msgError += formaMsgError("CRP20262", string.Format("El campo ImpuestoP <{0}> no contiene un valor del catálogo c_Impuesto.", ImpuestoP));
            }
            //Regla 2.2.1.1.8.5.2.2
            decimal ImporteP = Convert.ToDecimal(ndRetencionP.Attributes["ImporteP"].Value);
            int longitudDecimales = getLongitudDecimales(ndRetencionP.Attributes["ImporteP"].Value);
            // Null until some document has a matching retention. It stays null when none does, and
            // then the NO EXISTE message is used.
            decimal? sumImpDRs = null;
            foreach (XmlNode doctoRel in ndsDoctosRels)
            {
                XElement elDoctoRel = doctoRel.GetXElement();
                object countImportes = null;
                decimal EquivalenciaDR = 1;
                if (doctoRel.Attributes["EquivalenciaDR"] != null)
                {
                    EquivalenciaDR = Convert.ToDecimal(doctoRel.Attributes["EquivalenciaDR"].Value);
                }
                // The tax key is inserted into the expression as text, so the match is on the
                // literal ImpuestoDR value.
                countImportes = elDoctoRel.XPathEvaluate("count(.//pago20:ImpuestosDR/pago20:RetencionesDR/pago20:RetencionDR[@ImpuestoDR = '" + ImpuestoP + "']/@ImporteDR)", nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    countImportes = elDoctoRel.XPathEvaluate("sum(.//pago20:ImpuestosDR/pago20:RetencionesDR/pago20:RetencionDR[@ImpuestoDR = '" + ImpuestoP + "']/@ImporteDR)", nms);
                    // Worked example: a USD document with ImporteDR 10.00 and an MXN document with
                    // ImporteDR 40.00 and EquivalenciaDR 20 give 10 + 2 = 12. ImporteP must then
                    // equal 12.00 after the rounding step at its 2 places.
                    sumImpDRs = (sumImpDRs ?? 0) + ((Convert.ToDecimal(countImportes)) / EquivalenciaDR);
                }
            }
            if (sumImpDRs != null)
            {
                sumImpDRs = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(sumImpDRs.Value, longitudDecimales);
                if (ImporteP != sumImpDRs.Value)
                {
                    msgError += formaMsgError("CRP20265", string.Format("El campo ImporteP <{0}> que corresponde a Retención, no es igual a la suma <{1}> de los importes de los impuestos retenidos registrados en el documento relacionado donde el impuesto sea igual al campo ImpuestoP <{2}> de este elemento.", ImporteP, sumImpDRs.Value, ImpuestoP));
                }
            }
            else
            {
                msgError += formaMsgError("CRP20265", string.Format("El campo ImporteP <{0}> que corresponde a Retención, no es igual a la suma <NO EXISTE> de los importes de los impuestos retenidos registrados en el documento relacionado donde el impuesto sea igual al campo ImpuestoP <{1}> de este elemento.", ImporteP, ImpuestoP));
            }
        }

        /// <summary>
        /// Checks one TrasladoP: which of TasaOCuotaP and ImporteP may appear for its factor, and
        /// BaseP and ImporteP against the converted sums of matching TrasladoDR lines. It also
        /// checks the catalog key and rate, duplicates within the Pago, and whether an IVA tax
        /// total is declared. elNdPago is the XElement of the Pago and is used for the duplicate
        /// count. TipoFactorP, BaseP and ImpuestoP are required.
        /// </summary>
        void validaNodoTrasladoP(XmlNode ndTrasladoP, XmlNodeList ndsDoctosRels, XElement elNdPago, bool existeTotalTrasladosImpuestoIVA_DiferenteExento)
        {
            //Regla 2.2.1.1.8.5.3.1
            string TipoFactorP = ndTrasladoP.Attributes["TipoFactorP"].Value;
            // Exento may carry neither TasaOCuotaP nor ImporteP, and every other factor needs
            // both. One message code covers either direction.
            if (TipoFactorP == "Exento")
            {
                if(ndTrasladoP.Attributes["TasaOCuotaP"] != null || ndTrasladoP.Attributes["ImporteP"] != null)
                {
                    msgError += formaMsgError("CRP20266", string.Format("Deben existir los campos BaseP, ImpuestoP y TipoFactorP (Únicamente, ya que TipoFactorP <{0}>)", TipoFactorP));
                }
            }
            else if(ndTrasladoP.Attributes["TasaOCuotaP"] == null || ndTrasladoP.Attributes["ImporteP"] == null)
            {
                msgError += formaMsgError("CRP20266", string.Format("Deben existir los campos BaseP, ImpuestoP y TipoFactorP (Debe existir TasaOCuotaP e ImporteP, ya que TipoFactorP <{0}>)", TipoFactorP));
            }
            //Regla 2.2.1.1.8.5.3.2
            decimal BaseP = Convert.ToDecimal(ndTrasladoP.Attributes["BaseP"].Value);
            int longitudDecimales = getLongitudDecimales(ndTrasladoP.Attributes["BaseP"].Value);
            string ImpuestoP = ndTrasladoP.Attributes["ImpuestoP"].Value;
            // Empty string rather than null when absent, so the format calls below can embed it
            // and IsNullOrEmpty can test it.
            string TasaOCuotaP = "";
            if (ndTrasladoP.Attributes["TasaOCuotaP"] != null)
            {
                TasaOCuotaP = ndTrasladoP.Attributes["TasaOCuotaP"].Value;
            }

            // Separate nullable sums for bases and for tax amounts; each stays null until a
            // document has a matching line.
            decimal? sumImpDRsBasesP = null;
            decimal? sumImpDRsImportesP = null;
            foreach (XmlNode doctoRel in ndsDoctosRels)
            {
                XElement elDoctoRel = doctoRel.GetXElement();
                object countImportes = null;
                string xpathDocRel = "";
                // Exempt lines match on tax and factor; the others must also have the same
                // TasaOCuotaDR text as TasaOCuotaP.
                if (TipoFactorP == "Exento")
                {
                    xpathDocRel = string.Format(@"sum(.//pago20:ImpuestosDR/pago20:TrasladosDR/pago20:TrasladoDR[@ImpuestoDR = '{0}' and @TipoFactorDR = '{1}']/@BaseDR)", ImpuestoP, TipoFactorP);
                }
                else
                {
                    xpathDocRel = string.Format(@"sum(.//pago20:ImpuestosDR/pago20:TrasladosDR/pago20:TrasladoDR[@ImpuestoDR = '{0}' and @TipoFactorDR = '{1}' and @TasaOCuotaDR = '{2}']/@BaseDR)", ImpuestoP, TipoFactorP, TasaOCuotaP);
                }
                decimal EquivalenciaDR = 1;
                if (doctoRel.Attributes["EquivalenciaDR"] != null)
                {
                    EquivalenciaDR = Convert.ToDecimal(doctoRel.Attributes["EquivalenciaDR"].Value);
                }
                // Replacing "sum(" with "count(" reuses the same path to test for matches first,
                // so a document with no matching lines does not turn the sum from null into 0.
                countImportes = elDoctoRel.XPathEvaluate(xpathDocRel.Replace("sum(", "count("), nms);
                if (Convert.ToInt16(countImportes) > 0)
                {
                    countImportes = elDoctoRel.XPathEvaluate(xpathDocRel, nms);
                    // As with the retention sums, each document's base total is divided by its
                    // EquivalenciaDR before being added.
                    sumImpDRsBasesP = (sumImpDRsBasesP ?? 0) + ((Convert.ToDecimal(countImportes)) / EquivalenciaDR);
                }
                // Tax amounts are summed only when ImporteP exists and a rate is known, because
                // the ImporteP comparison below is skipped otherwise.
                if (TipoFactorP != "Exento"  && !String.IsNullOrEmpty(TasaOCuotaP) && ndTrasladoP.Attributes["ImporteP"] != null)
                {
                    string xpathDocRel2 = string.Format(@"sum(.//pago20:ImpuestosDR/pago20:TrasladosDR/pago20:TrasladoDR[@ImpuestoDR = '{0}' and @TipoFactorDR = '{1}' and @TasaOCuotaDR = '{2}']/@ImporteDR)", ImpuestoP, TipoFactorP, TasaOCuotaP);
                    countImportes = elDoctoRel.XPathEvaluate(xpathDocRel2.Replace("sum(", "count("), nms);
                    if (Convert.ToInt16(countImportes) > 0)
                    {
                        countImportes = elDoctoRel.XPathEvaluate(xpathDocRel2, nms);
                        sumImpDRsImportesP = (sumImpDRsImportesP ?? 0) + (Convert.ToDecimal(countImportes) / EquivalenciaDR);
                    }
                }
            }
            // Both branches compare the rounded base sum with BaseP. They differ only in the error
            // code: CRP20268 for non-exempt lines and CRP20269 for exempt ones.
            if(TipoFactorP != "Exento")
            {
                if (sumImpDRsBasesP != null)
                {
                    sumImpDRsBasesP = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(sumImpDRsBasesP.Value, longitudDecimales);
                    if (BaseP != sumImpDRsBasesP.Value)
                    {
                        msgError += formaMsgError("CRP20268", string.Format("El campo BaseP <{0}> que corresponde a Traslado, no es igual a la suma <{1}> de los importes de las bases registrados en los documentos relacionados donde el impuesto del documento relacionado sea igual al campo ImpuestoP <{2}> de este elemento y la TasaOCuotaDR del documento relacionado sea igual al campo TasaOCuotaP <{3}> de este elemento. (TipoFactorP <{4}>)", BaseP, sumImpDRsBasesP.Value, ImpuestoP, TasaOCuotaP, TipoFactorP));
                    }
                }
                else
                {
                    msgError += formaMsgError("CRP20268", string.Format("El campo BaseP <{0}> que corresponde a Traslado, no es igual a la suma <NO EXISTE> de los importes de las bases registrados en los documentos relacionados donde el impuesto del documento relacionado sea igual al campo ImpuestoP <{1}> de este elemento y la TasaOCuotaDR del documento relacionado sea igual al campo TasaOCuotaP <{2}> de este elemento. (TipoFactorP <{3}>)", BaseP, ImpuestoP, TasaOCuotaP, TipoFactorP));
                }
            }
            else
            {
                if (sumImpDRsBasesP != null)
                {
                    sumImpDRsBasesP = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(sumImpDRsBasesP.Value, longitudDecimales);
                    if (BaseP != sumImpDRsBasesP.Value)
                    {
                        msgError += formaMsgError("CRP20269", string.Format("El importe del campo BaseP <{0}> que corresponde a Traslado, no es igual a la suma <{1}> de los importes de las bases registrados en los documentos relacionados.", BaseP, sumImpDRsBasesP.Value));
                    }
                }
                else
                {
                    msgError += formaMsgError("CRP20269", string.Format("El importe del campo BaseP <{0}> que corresponde a Traslado, no es igual a la suma <NO EXISTE> de los importes de las bases registrados en los documentos relacionados.", BaseP));
                }
            }


                //Regla 2.2.1.1.8.5.3.3
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Impuesto, ImpuestoP))
            {
                msgError += formaMsgError("CRP20270", string.Format("El campo ImpuestoP <{0}> que corresponde a Traslado no contiene un valor del catálogo c_Impuesto", ImpuestoP));
            }
            //Regla 2.2.1.1.8.5.3.6
            string strNotExistTasaOCuotaP = "";
            // For Exento, the duplicate count requires the TasaOCuotaP attribute to be absent, so
            // an exempt line that carries a rate is not counted against other exempt lines.
            if(TipoFactorP == "Exento")
            {
                strNotExistTasaOCuotaP = " and not (@TasaOCuotaP)";
            }
            else
            {
                strNotExistTasaOCuotaP = String.Format(" and @TasaOCuotaP = '{0}'", TasaOCuotaP);
            }
            object contadorImportes = null;
            // Counts TrasladoP lines in the whole Pago with the same tax, factor and rate. Because
            // every TrasladoP runs this check, two identical lines give two CRP20271 lines.
            contadorImportes = elNdPago.XPathEvaluate(string.Format("count(.//pago20:ImpuestosP/pago20:TrasladosP/pago20:TrasladoP[@ImpuestoP = '{0}' and @TipoFactorP = '{1}'{2}])", ImpuestoP, TipoFactorP, strNotExistTasaOCuotaP), nms);
            if (contadorImportes != null && Convert.ToInt16(contadorImportes) > 1)
            {
                msgError += formaMsgError("CRP20271", string.Format("Debe haber sólo un registro con la misma combinación de impuesto <{0}>, factor <{1}> y tasa <{2}> por cada traslado.", ImpuestoP, TipoFactorP, TasaOCuotaP));

            }

            //Regla 2.2.1.1.8.5.3.4
            if (!String.IsNullOrEmpty(TasaOCuotaP) && !consultaCatSat40.esTasaOCuotaCorrectaParaTrasladoYFactor(TasaOCuotaP, ImpuestoP, TipoFactorP))
            {

                // Reached only when TasaOCuotaP is present and
                // esTasaOCuotaCorrectaParaTrasladoYFactor rejected it. A missing rate on a
                // non-exempt factor was already reported by the first check.
                decimal limSup = 0, limInf = 0;
                if (consultaCatSat40.getRangoParaTasaOCuotaTraslado(ImpuestoP, TipoFactorP, ref limInf, ref limSup))
                {
                    if (!((limInf <= Convert.ToDecimal(TasaOCuotaP)) && (Convert.ToDecimal(TasaOCuotaP) <= limSup)))
                    {
                        msgError += formaMsgError("CRP20272", string.Format("El valor seleccionado (TasaOCuotaP <{0}> debe corresponder a un valor del catálogo Tasa O Cuota donde la columna impuesto corresponda con el campo ImpuestoP <{1}> y la columna factor corresponda con el campo TipoFactorP <{2}> rango (<{3}>-<{4}>)", TasaOCuotaP, ImpuestoP, TipoFactorP, limInf, limSup));
                    }
                }
                else
                {
                    msgError += formaMsgError("CRP20272", string.Format("El valor seleccionado (TasaOCuotaP <{0}> debe corresponder a un valor del catálogo Tasa O Cuota donde la columna impuesto corresponda con el campo ImpuestoP <{1}> y la columna factor corresponda con el campo TipoFactorP <{2}> rango (<{3}>-<{4}>)", TasaOCuotaP, ImpuestoP, TipoFactorP, limInf, limSup));
                }

            }

            //Regla 2.2.1.1.8.4.2.22
            if (ImpuestoP == "002" && TipoFactorP != "Exento" && !existeTotalTrasladosImpuestoIVA_DiferenteExento)
            {
                // Only non-exempt IVA transfers need a declared IVA tax total; the flag was
                // computed once per Pago in validaNodoPago.
                msgError += formaMsgError("CRP20273", string.Format("Deben existir al menos uno de los campos TotalTrasladosImpuestoIVA16, TotalTrasladosImpuestoIVA8, TotalTrasladosImpuestoIVA0 cuando existan conceptos con un TipoFactor distinto a Exento", ImpuestoP));
            }

            //Regla 2.2.1.1.8.5.3.7
            if (ndTrasladoP.Attributes["ImporteP"] != null)
            {
                // Compared only when ImporteP exists, and its own decimal count sets the rounding
                // of the summed document amounts. A null sum means no document had a matching
                // TrasladoDR amount.
                decimal ImporteP = Convert.ToDecimal(ndTrasladoP.Attributes["ImporteP"].Value);
                int longitudDecimales2 = getLongitudDecimales(ndTrasladoP.Attributes["ImporteP"].Value);
                if (sumImpDRsImportesP != null)
                {
                    sumImpDRsImportesP = csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(sumImpDRsImportesP.Value, longitudDecimales2);
                    if (ImporteP != sumImpDRsImportesP.Value)
                    {
                        msgError += formaMsgError("CRP20274", string.Format("El campo ImporteP <{0}> que corresponde a Traslado, no es igual a la suma <{1}> de los importes de los impuestos registrados en el documento relacionado donde el impuesto del documento relacionado sea igual al campo ImpuestoP <{2}> de este elemento y la TasaOCuotaDR del documento relacionado sea igual al campo TasaOCuotaP <{3}> de este elemento. (TipoFactorP <{4}>)", ImporteP, sumImpDRsImportesP.Value, ImpuestoP, TasaOCuotaP, TipoFactorP));
                    }
                }
                else
                {
                    msgError += formaMsgError("CRP20274", String.Format("El campo ImporteP <{0}> que corresponde a Traslado, no es igual a la suma <NO EXISTE> de los importes de los impuestos registrados en el documento relacionado donde el impuesto del documento relacionado sea igual al campo ImpuestoP <{1}> de este elemento y la TasaOCuotaDR del documento relacionado sea igual al campo TasaOCuotaP <{2}> de este elemento. (TipoFactorP <{3}>)", ImporteP, ImpuestoP, TasaOCuotaP, TipoFactorP));
                }
            }
            
        }

        #region Funciones de calculo y Redondeo segun norma SAT LCO 5.A.9
        /// <summary>        
        /// Truncate a decimal value to a specified number of decimal places.
        /// This function is useed instead of Floor
        /// </summary>
        private static decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            // Multiplies by 10^precision, drops the fraction with Math.Truncate and divides back,
            // so the result moves toward zero: 12.3456 at 2 places gives 12.34, and −12.3456 gives
            // −12.34. A value of zero skips the arithmetic and returns 0.
            decimal step = (decimal)0.0;

            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            try
            {
                if (value != (decimal)0.0)
                {
                    // The double power is cast to decimal. A precision above 28 overflows that
                    // cast and throws OverflowException, as does a product too large for decimal;
                    // either exception reaches the caller.
                    decimal tmp = (decimal)Math.Pow(10, precision);
                    decimal tmp1 = Math.Truncate(tmp * value);

                    step = tmp1 / tmp;
                }
            }

            catch(Exception)
            {
                throw;
            }

            return step;
        }

        /// <summary>
        /// Round up a decimal value to a specified number of decimal places.
        /// This function is used instead of ceiling
        /// </summary>
        private static decimal RoundUpDecimalPlaces(decimal value, int precision)
        {
            // Uses the same scaling as TruncateDecimalPlaces but with Math.Ceiling, so the result
            // moves toward positive infinity: 12.341 at 2 places gives 12.35, and −12.349 gives
            // −12.34. It supplies the upper ends of the tolerance bands.
            decimal step = (decimal)0.0;

            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            try
            {
                if (value != (decimal)0.0)
                {
                    decimal tmp = (decimal)Math.Pow(10, precision);
                    decimal tmp1 = Math.Ceiling(tmp * value);

                    step = tmp1 / tmp;
                }
            }

            catch (Exception)
            {
                throw;
            }

            return step;
        }
        #endregion

        /// <summary>
        /// Counts the characters after the first '.' of the raw text, whatever the culture:
        /// "100.50" gives 2, "100" gives 0 and "-1.5" gives 1. Text after a second '.' is ignored,
        /// and exponent forms such as "1E-2" give 0.
        /// </summary>
        int getLongitudDecimales(string valor)
        {
            int decDecimales = 0;
            if (valor.Split('.').Count() > 1)
            {
                decDecimales = valor.Split('.').ToList().ElementAt(1).Length;
            }
            else decDecimales = 0;
            return decDecimales;
        }

        /// <summary>
        /// Returns false when the text has more digits after the '.' than the currency allows,
        /// trailing zeros included: "10.500" fails for 2 decimals although it equals 10.50. A value
        /// without a point always passes, and a catalog answer of -1 throws instead of returning.
        /// </summary>
        bool esNumDecimalesCorrectoPorMoneda(string valor, short cantDecimMoneda)
        {
            if (cantDecimMoneda == -1)
            {
                throw new ArgumentOutOfRangeException("Moneda no reconocida");
            }
            if (valor.Split('.').Count() > 1)
            {
                if (valor.Split('.').ToList().ElementAt(1).Length > cantDecimMoneda)
                {
                    return false;
                }
            }
            return true;
        }

        #region Propiedades
        /// <summary>
        /// Rounding mode given to the constructor, which always overwrites this default.
        /// </summary>
        private MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;
        /// <summary>
        /// Shared error buffer. Every rule appends a formaMsgError line to it, and
        /// esComprobantePagos20ValidoReglasSAT clears it before running and returns its final text.
        /// </summary>
        private string msgError = "";
        #endregion
        

    }
}
