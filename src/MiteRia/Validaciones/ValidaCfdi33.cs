/*
 * Checks a CFDI 3.3 XML document against structural, arithmetic and catalog rules, collecting rule
 * violations as coded messages instead of stopping at the first one. The constructor accepts only
 * Version 3.3. It keeps the XmlDocument for SelectNodes queries and loads an XDocument copy for
 * XPath count and sum expressions, and it opens a catalog accessor keyed by the document's Fecha.
 * esCfdi33ValidoReglasSAT then runs the section validators in a fixed order. ValidaNodoComprobante
 * must run first, because it sets the currency, its decimal count and the comprobante type that
 * the concept and tax checks read. Every rule appends through formaMsgError to one shared string,
 * and the document passes when that string stays empty.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using MiteRia.DAL;
using MiteRia.Utils;
using MiteRia.Extensiones;
using System.Security.Cryptography.X509Certificates;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// Each instance works on the one document passed to its constructor. The fields below are
    /// filled by the constructor and by ValidaNodoComprobante, then read by the later validators.
    /// Messages build up in msgError during a call to the public entry point.
    /// </summary>
    public class ValidaCfdi33
    {
        /// <summary>
        /// Line separator that formaMsgError appends after each message, so the combined text holds
        /// one message per line. It is Environment.NewLine, not a fixed CR LF pair.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Live DOM of the CFDI given to the constructor. All SelectNodes and SelectSingleNode
        /// queries and all attribute reads go through it.
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// Prefix map built by getXmlNamespaceManager. Every XPath in the class, on both xmlCfdi
        /// and xDocCfdi, resolves its prefixes here, so a query using a prefix not registered here
        /// throws an XPathException.
        /// </summary>
        private XmlNamespaceManager nms;
        /// <summary>
        /// Catalog accessor created from the connection string and the CFDI's Fecha. Every catalog
        /// membership, range, pattern, limit and decimal lookup goes through it.
        /// </summary>
        private CatalogosBdSat_DAL consultaCatSat;
        /// <summary>
        /// Separate LINQ to XML tree loaded once in the constructor. XPathEvaluate runs on it for
        /// the count() and sum() expressions. Changes made to xmlCfdi after construction do not
        /// show up here.
        /// </summary>
        private XDocument xDocCfdi;
        /// <summary>
        /// Scratch slot shared by every method for the latest XPathEvaluate result. Each use
        /// converts it right away, so its value means nothing between statements. count() and sum()
        /// return a double, which the callers pass to Convert.
        /// </summary>
        private object resulOperXpath;
        /// <summary>
        /// Decimal places allowed for Moneda, set from the catalog by ValidaNodoComprobante. It
        /// stays 0 until then, and esNumDecimalesCorrectoPorMoneda throws when it holds -1.
        /// </summary>
        private short cantDecimMoneda;
        /// <summary>
        /// True when Comprobante/Complemento holds a ComercioExterior element in either the cce or
        /// the cce11 namespace. It is set in the constructor and read by ValidaNodoReceptor.
        /// </summary>
        private Boolean existeComplComExt;
        /// <summary>
        /// Set by ValidaNodoComprobante when any concept has a Traslado with Impuesto '002',
        /// TipoFactor 'Tasa' and TasaOCuota written as '0.080000'. When set, LugarExpedicion must
        /// also pass the border postal-code check.
        /// </summary>
        private Boolean usaIvaTrasFronterizo;
        /// <summary>
        /// Set by ValidaNodoComprobante when any concept has a Retencion with Impuesto '002',
        /// TipoFactor 'Tasa' and a numeric TasaOCuota of 0.08 or less.
        /// </summary>
        private Boolean usaIvaRetFronterizo;

        #region "Inicializadores de objetos"
        /// <summary>
        /// Registers the prefixes that every query uses and derives existeComplComExt. The
        /// constructor calls it last because it needs xmlCfdi's NameTable and DocumentElement.
        /// </summary>
        void getXmlNamespaceManager()
        {
            // The manager is built on the document's own NameTable so its atomized names match
            // those in xmlCfdi. Matching goes by namespace URI, so the prefixes below are this
            // class's own aliases and need not match the prefixes written in the XML.
            nms = new System.Xml.XmlNamespaceManager(xmlCfdi.NameTable);
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            nms.AddNamespace("pago10", "http://www.sat.gob.mx/Pagos");
            nms.AddNamespace("iedu", "http://www.sat.gob.mx/iedu");
            nms.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
            nms.AddNamespace("cce", "http://www.sat.gob.mx/ComercioExterior");
            nms.AddNamespace("cce11", "http://www.sat.gob.mx/ComercioExterior11");
            nms.AddNamespace("aerolineas", "http://www.sat.gob.mx/aerolineas");
            nms.AddNamespace("donat", "http://www.sat.gob.mx/donat");
            nms.AddNamespace("divisas", "http://www.sat.gob.mx/divisas");
            nms.AddNamespace("obrasarte", "http://www.sat.gob.mx/arteantiguedades");
            nms.AddNamespace("implocal", "http://www.sat.gob.mx/implocal");

            // Both namespace versions are checked, so a comercio exterior complement of either
            // version counts. The absolute paths require the complement to sit directly under
            // Comprobante/Complemento.
            existeComplComExt = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce:ComercioExterior", nms).Count > 0 ||
                                xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms).Count > 0;

        }
        #endregion

        /// <summary>
        /// Collects every formatted violation. esCfdi33ValidoReglasSAT clears it at the start and
        /// treats an empty string as success.
        /// </summary>
        string msgError = "";

        /// <summary>
        /// Currency code read from Comprobante.Moneda by ValidaNodoComprobante. It appears in
        /// messages and drives the TipoCambio rules and the rule that type N must use MXN.
        /// </summary>
        string Moneda = "";
        /// <summary>
        /// Comprobante.TipoDeComprobante, set by ValidaNodoComprobante. It stays empty until then,
        /// and an empty value makes the T/P/N and I/E/N branches in the impuestos and concept
        /// checks do nothing.
        /// </summary>
        string strTipoComprob = "";
        /// <summary>
        /// Midpoint mode used when summed amounts are rounded to currency decimals. With
        /// AwayFromZero, 2.345 becomes 2.35; with ToEven, it becomes 2.34.
        /// </summary>
        MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Throws a plain Exception for input that cannot be validated at all, before any rule
        /// runs. The rounding mode defaults to AwayFromZero.
        /// </summary>
        public ValidaCfdi33(XmlDocument xml, string pCadConex, MidpointRounding pTipoRedondeo = MidpointRounding.AwayFromZero)
        {
            tipoRedondeo = pTipoRedondeo;
            msgError = "";
            // A null document, a document with no content and a missing connection string all fail
            // with the same message. The DocumentElement reads below depend on this check passing.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido");
            }

            // A missing Version and a Version other than the exact text "3.3" are reported
            // separately. "3.30" fails the second check because the comparison is textual.
            if (!xml.DocumentElement.HasAttribute("Version"))
            {
                throw new Exception("Imposible determinar la versión del CFDI.");
            }
            if (xml.DocumentElement.Attributes["Version"].Value != "3.3")
            {
                throw new Exception("Versión de Cfdi no soportada para validación de Cfdi 3.3. <" + xml.DocumentElement.Attributes["Version"].Value + ">");
            }
            // The catalog accessor is tied to the emission date. Fecha must exist and be
            // convertible by Convert.ToDateTime; otherwise construction throws before xmlCfdi is
            // stored.
            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            xmlCfdi = xml;

            // Reads xmlCfdi through an XmlNodeReader into a new XDocument, which gives the
            // XPathEvaluate calls their own tree.
            xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));
            // Must come after xmlCfdi is assigned, since the namespace manager is built on its
            // NameTable.
            getXmlNamespaceManager();
        }

        /// <summary>
        /// Runs the section validators in order and returns true only when none of them added a
        /// message. The full text goes back through strMsgError. Exceptions raised inside the
        /// validators, such as a NullReferenceException when a required attribute is missing, are
        /// not caught here and reach the caller.
        /// </summary>
        public Boolean esCfdi33ValidoReglasSAT(ref string strMsgError)
        {
            // Cleared so that a repeated call reports only the current run and does not append to
            // an earlier one.
            msgError = "";
            // Must run first because it sets Moneda, cantDecimMoneda and strTipoComprob, which
            // ValidaNodosConcepto and ValidaNodoImpuestos read. In any other order, the decimal
            // checks would use 0 places and the type-dependent branches would not fire.
            ValidaNodoComprobante();
            ValidaCfdiRelacionados();
            ValidaNodoEmisor();
            ValidaNodoReceptor();
            ValidaNodosConcepto();
            ValidaNodoImpuestos();

            // Assigned even when empty, so callers can show it without checking the return value
            // first.
            strMsgError = msgError;
            return msgError == "";
        }

        #region "Validaciones Comprobante"
        /// <summary>
        /// Checks only the optional CfdiRelacionados node. When that node is present, its
        /// TipoRelacion attribute is read without a null check and must be a c_TipoRelacion key;
        /// otherwise CFDI33129 is added.
        /// </summary>
        void ValidaCfdiRelacionados()
        {
            XmlNode cfdiRelacionados = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:CfdiRelacionados", nms);
            
            if (cfdiRelacionados != null)
            {
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catTipoRelacion, cfdiRelacionados.Attributes["TipoRelacion"].Value))
                {
                    msgError += formaMsgError("CFDI33129", String.Format("El campo TipoRelacion <{0}>, no contiene un valor del catálogo c_TipoRelacion.", cfdiRelacionados.Attributes["TipoRelacion"].Value));
                }
            }
        }
        /// <summary>
        /// Reconciles the Comprobante-level Impuestos totals with their child rows, then hands the
        /// row-level checks to ValidaNodosRetencion and ValidaNodosTraslado.
        /// </summary>
        void ValidaNodoImpuestos()
        {
            // For T, P and N documents, any Impuestos element at Comprobante or concept level is
            // an error. ValidaNodoComprobante also reports the Comprobante-level case under
            // CFDI33196, so such a document gets both codes.
            if(strTipoComprob == "T" || strTipoComprob == "P" || strTipoComprob == "N")
            {
                if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Impuestos", nms).Count>0 ||
                    xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos", nms).Count>0)
                {
                    msgError += formaMsgError("CFDI33179", String.Format("Cuando el TipoDeComprobante <{0}> sea T, N o P, el elemento cfdi:Impuestos no debe existir", strTipoComprob));
                }
            }

            // The totals and row checks run only when exactly one Comprobante Impuestos exists.
            // With none, or with more than one, this whole part is skipped.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Impuestos", nms).Count == 1)
            {
                XmlNode impuestos = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms);
                decimal sumaImpRetenidos = 0;
                decimal sumaImpTrasladados = 0;
                int cantNodosRetenciones = 0;
                int cantNodosTraslado = 0;
                //Obtener objeto para hacer operaciones XPath
                XElement conceptoAux = impuestos.GetXElement(); //non-live, model copy

                // Each total is optional. When a total is absent, no sum check runs for it, and
                // ValidaNodosRetencion or ValidaNodosTraslado then reports it as missing if rows
                // exist.
                if (impuestos.Attributes["TotalImpuestosRetenidos"]!=null)
                {
                    // This is only the decimal check; the sum comparison below still runs if it
                    // fails.
                    if(!esNumDecimalesCorrectoPorMoneda(impuestos.Attributes["TotalImpuestosRetenidos"].Value))
                    {
                        msgError += formaMsgError("CFDI33180", String.Format("El valor del campo TotalImpuestosRetenidos <{0}> debe tener hasta la cantidad de decimales que soporte la moneda <{1}>: <{2}>", impuestos.Attributes["TotalImpuestosRetenidos"].Value, Moneda, cantDecimMoneda));
                    }
                    // Counts Retencion rows under the XElement taken from the Impuestos node. A
                    // total with no rows is reported as CFDI33181 with <NO EXISTEN>, without any
                    // comparison against 0.
                    resulOperXpath = conceptoAux.XPathEvaluate("count(./cfdi:Retenciones/cfdi:Retencion)", nms);
                    cantNodosRetenciones = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;
                    if (cantNodosRetenciones == 0)
                    {
                        msgError += formaMsgError("CFDI33181", String.Format("El valor del campo TotalImpuestosRetenidos <{0}> no es igual a la suma de los Importes registrados en el elemento hijo Retencion <NO EXISTEN>", impuestos.Attributes["TotalImpuestosRetenidos"].Value));
                    }
                    else
                    {
                        // XPath sum() turns each Importe into a number. A non-numeric Importe
                        // makes the sum NaN, which Convert.ToDecimal rejects with an
                        // OverflowException.
                        resulOperXpath = conceptoAux.XPathEvaluate("sum(./cfdi:Retenciones/cfdi:Retencion/@Importe)", nms);
                        sumaImpRetenidos = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
                        // The raw sum is rounded to currency decimals with the shared mode. For
                        // example, rows 10.125 and 5 sum to 15.125, which becomes 15.13 with
                        // AwayFromZero or 15.12 with ToEven. The total must then match exactly.
                        sumaImpRetenidos = RedondeaADecimalesMoneda(sumaImpRetenidos, cantDecimMoneda, tipoRedondeo);

                        // This is a decimal comparison, so "24.10" equals 24.1. The attribute text
                        // is parsed with the current culture's number format.
                        if (Convert.ToDecimal(impuestos.Attributes["TotalImpuestosRetenidos"].Value) != sumaImpRetenidos)
                        {
                            msgError += formaMsgError("CFDI33181", String.Format("El valor del campo TotalImpuestosRetenidos <{0}> debe ser igual a la suma de los Importes registrados en el elemento hijo Retencion <{1}>", impuestos.Attributes["TotalImpuestosRetenidos"].Value, sumaImpRetenidos));
                        }
                    }
                }

                if (impuestos.Attributes["TotalImpuestosTrasladados"]!=null)
                {
                    if (!esNumDecimalesCorrectoPorMoneda(impuestos.Attributes["TotalImpuestosTrasladados"].Value))
                    {
                        msgError += formaMsgError("CFDI33182", String.Format("El valor del campo TotalImpuestosTrasladados <{0}> debe tener hasta la cantidad de decimales que soporte la moneda <{1}>: <{2}>", impuestos.Attributes["TotalImpuestosTrasladados"].Value, Moneda, cantDecimMoneda));
                    }
                    // Same pattern as the retention total. With no Traslado rows, CFDI33183 is
                    // reported with <NO EXISTEN>; otherwise TotalImpuestosTrasladados must equal
                    // the rounded row sum.
                    resulOperXpath = conceptoAux.XPathEvaluate("count(./cfdi:Traslados/cfdi:Traslado)", nms);
                    cantNodosTraslado = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;

                    if (cantNodosTraslado == 0)
                    {
                        msgError += formaMsgError("CFDI33183", String.Format("El valor del campo TotalImpuestosTrasladados <{0}> no es igual a la suma de los Importes registrados en el elemento hijo Traslado <NO EXISTEN>", impuestos.Attributes["TotalImpuestosTrasladados"].Value));
                    }
                    else
                    {
                        resulOperXpath = conceptoAux.XPathEvaluate("sum(./cfdi:Traslados/cfdi:Traslado/@Importe)", nms);
                        sumaImpTrasladados = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
                        sumaImpTrasladados = RedondeaADecimalesMoneda(sumaImpTrasladados, cantDecimMoneda, tipoRedondeo);

                        if (Convert.ToDecimal(impuestos.Attributes["TotalImpuestosTrasladados"].Value) != sumaImpTrasladados)
                        {
                            msgError += formaMsgError("CFDI33183", String.Format("El valor del campo TotalImpuestosTrasladados <{0}> no es igual a la suma de los Importes registrados en el elemento hijo Traslado <{1}>", impuestos.Attributes["TotalImpuestosTrasladados"].Value, sumaImpTrasladados));
                        }
                    }
                }

                // The row-level checks run only inside this exactly-one-Impuestos branch, so a
                // document with no Comprobante Impuestos never reaches them.
                ValidaNodosRetencion();
                ValidaNodosTraslado();
            }

        }

        /// <summary>
        /// Checks each Comprobante-level Traslado row. It tests catalog validity and the uniqueness
        /// of the Impuesto, TipoFactor and TasaOCuota combination, and checks TasaOCuota against
        /// the catalog fixed values or range. It also tests the Importe decimals and checks that
        /// Importe equals the rounded sum of the matching concept-level traslados.
        /// </summary>
        void ValidaNodosTraslado()
        {
            string impuesto = "";

            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms).Count > 0)
            {
                // Reported once, before the loop, when rows exist but TotalImpuestosTrasladados
                // does not.
                if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["TotalImpuestosTrasladados"] == null)
                {
                    msgError += formaMsgError("CFDI33190", String.Format("Debe existir el campo TotalImpuestosTrasladados", ""));
                }
                decimal rangoInferior = 0;
                decimal rangoSuperior = 0;

                foreach (XmlNode child in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms))
                {
                    // Reset for each row, so a range fetched for an earlier row cannot satisfy the
                    // check for this one.
                    rangoInferior = 0;
                    rangoSuperior = 0;

                    // Impuesto, TipoFactor, TasaOCuota and Importe are read without null checks in
                    // this loop, so every row must have all four.
                    impuesto = child.Attributes["Impuesto"].Value;
                    getLongitudDecimales(child.Attributes["Importe"].Value);
                    int numNodosIgual = 0;

                    // The catalog decides validity by tax kind, so Impuesto is checked here as a
                    // transferred tax and in ValidaNodosRetencion as a withheld one.
                    if (!consultaCatSat.esImpuestoDeTipoCorrecto(impuesto, CatalogosBdSat_DAL.tipoImpuesto.Trasladado))
                    {
                        msgError += formaMsgError("CFDI33191", String.Format("El campo Traslado.Impuesto <{0}> no contiene un valor del catálogo c_Impuesto", impuesto));
                    }
                    // Counts rows in the whole document that have the same three attribute texts.
                    // literalXPath quotes each value so that a quote inside an attribute cannot
                    // break the expression. XPath compares the text, so "0.160000" and "0.16"
                    // count as different rates. Two identical rows each trigger CFDI33192, so the
                    // message appears twice.
                    resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = {0} and @TipoFactor = {1} and @TasaOCuota =  {2}])", literalXPath(impuesto), literalXPath(child.Attributes["TipoFactor"].Value), literalXPath(child.Attributes["TasaOCuota"].Value)), nms);
                    if (resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 1)
                    {
                        msgError += formaMsgError("CFDI33192", String.Format("Debe haber sólo un registro con la misma combinación de impuesto <{0}>, factor <{1}> y tasa <{2}> por cada traslado", impuesto, child.Attributes["TipoFactor"].Value, child.Attributes["TasaOCuota"].Value));
                    }


                    // A TasaOCuota that is not a fixed catalog value gets a second chance. If the
                    // catalog defines a range for this Impuesto and TipoFactor, any value inside
                    // it passes; if there is no range, the value is rejected.
                    if (!consultaCatSat.esTasaOCuotaCorrectaParaTrasladoYFactor(child.Attributes["TasaOCuota"].Value, impuesto, child.Attributes["TipoFactor"].Value))
                    {
                        if (consultaCatSat.getRangoParaTasaOCuotaTraslado(child.Attributes["Impuesto"].Value, child.Attributes["TipoFactor"].Value, ref rangoInferior, ref rangoSuperior))
                        {
                            // The bounds are inclusive: with a range of 0 to 0.3, 0.3 passes and
                            // 0.300001 fails.
                            if (!(rangoInferior <= Convert.ToDecimal(child.Attributes["TasaOCuota"].Value) && Convert.ToDecimal(child.Attributes["TasaOCuota"].Value) <= rangoSuperior))
                            {
                                msgError += formaMsgError("CFDI33193", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a Traslado debe corresponder a un valor del catálogo c_TasaOCuota donde la columna impuesto corresponda con el campo impuesto <{1}> y la columna factor corresponda con el campo TipoFactor <{2}>",
                                                                        child.Attributes["TasaOCuota"].Value, impuesto, child.Attributes["TipoFactor"].Value));
                            }
                        }
                        else
                        {
                            msgError += formaMsgError("CFDI33193", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a Traslado debe corresponder a un valor del catálogo c_TasaOCuota donde la columna impuesto corresponda con el campo impuesto <{1}> y la columna factor corresponda con el campo TipoFactor <{2}>",
                                                                child.Attributes["TasaOCuota"].Value, impuesto, child.Attributes["TipoFactor"].Value));
                        }
                    }

                    if (!esNumDecimalesCorrectoPorMoneda(child.Attributes["Importe"].Value))
                    {
                        msgError += formaMsgError("CFDI33194", String.Format("El valor del campo Importe <{0}> correspondiente a Traslado <{3}> debe tener hasta la cantidad de decimales que soporte la moneda <{1}>: <{2}>", child.Attributes["Importe"].Value, Moneda, cantDecimMoneda, impuesto));
                    }

                    // Concept-level traslados are matched by the Impuesto and TasaOCuota text
                    // only, not by TipoFactor. With no match, the Importe cannot be reconciled and
                    // CFDI33195 is reported with <NO EXISTEN>.
                    resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = {0} and @TasaOCuota = {1}])", literalXPath(impuesto), literalXPath(child.Attributes["TasaOCuota"].Value)), nms);
                    numNodosIgual = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;

                    if (numNodosIgual == 0)
                    {
                        msgError += formaMsgError("CFDI33195", String.Format("El campo Importe <{0}> correspondiente a Traslado no es igual a la suma de los importes de los impuestos trasladados registrados en los conceptos <NO EXISTEN> donde el impuesto del concepto sea igual al campo impuesto de este elemento <{2}> y la TasaOCuota del concepto sea igual al campo TasaOCuota de este elemento <{3}>",
                                                            child.Attributes["Importe"].Value, resulOperXpath, impuesto, child.Attributes["TasaOCuota"].Value));
                    }
                    else
                    {
                        // The matching concept Importes are summed and rounded to currency
                        // decimals before the comparison. For example, concept rows 8.004 and
                        // 8.004 sum to 16.008, which rounds to 16.01 at two places, so this row's
                        // Importe must be 16.01.
                        resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = {0} and @TasaOCuota = {1}]/@Importe)", literalXPath(impuesto), literalXPath(child.Attributes["TasaOCuota"].Value)), nms);
                        decimal resIvaTrasTasa16C = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
                        if (Convert.ToDecimal(child.Attributes["Importe"].Value) !=
                            RedondeaADecimalesMoneda(resIvaTrasTasa16C, cantDecimMoneda, tipoRedondeo))
                        {
                            msgError += formaMsgError("CFDI33195", String.Format("El campo Importe <{0}> correspondiente a Traslado no es igual a la suma de los importes de los impuestos trasladados registrados en los conceptos <{1}> donde el impuesto del concepto sea igual al campo impuesto de este elemento <{2}> y la TasaOCuota del concepto sea igual al campo TasaOCuota de este elemento <{3}>",
                                                            child.Attributes["Importe"].Value, resulOperXpath, impuesto, child.Attributes["TasaOCuota"].Value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks each Comprobante-level Retencion row. It requires the total to exist and the same
        /// Impuesto code not to repeat, and checks catalog validity and Importe decimals. Importe
        /// must equal the rounded sum of the concept-level retenciones with the same Impuesto.
        /// </summary>
        void ValidaNodosRetencion()
        {
            int cantNodosIgual = 0;
            int cantNodos002 = 0;
            int cantNodos003 = 0;

            XmlNodeList nodosImpuestosRetencion = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion", nms);
            string impuesto = "";
            decimal importeRetenciones = 0;
            string importeRetencionString = "";
            if (nodosImpuestosRetencion.Count > 0)
            {
                // Reported once, before any row checks, when rows exist but
                // TotalImpuestosRetenidos does not.
                if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["TotalImpuestosRetenidos"] == null)
                {
                    msgError += formaMsgError("CFDI33184", String.Format("Debe existir el campo TotalImpuestosRetenidos", ""));
                }
                //Obtener cantidad de Retenciones por Impuesto
                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '001'])", nms);
                // cantNodosIgual first holds the number of '001' rows. Inside the loop below, it
                // is reused for each row's concept-level count.
                cantNodosIgual = resulOperXpath != null ? Convert.ToInt16(resulOperXpath) : 0;

                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '002'])", nms);
                cantNodos002 = resulOperXpath != null ? Convert.ToInt16(resulOperXpath) : 0;

                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '003'])", nms);
                cantNodos003 = resulOperXpath != null ? Convert.ToInt16(resulOperXpath) : 0;

                // Any of the three codes appearing more than once triggers a single CFDI33186. The
                // message lists the counts for '002', '003' and '001' under the labels IVA, IEPS
                // and ISR. Impuesto codes other than these three are not counted here.
                if (cantNodosIgual > 1 || cantNodos002 > 1 || cantNodos003 > 1)
                {
                    msgError += formaMsgError("CFDI33186", String.Format("Debe haber sólo un registro por cada tipo de impuesto retenido <IVA-{0}, IEPS-{1}, ISR-{2}>", cantNodos002, cantNodos003, cantNodosIgual));
                }


                foreach (XmlNode nodoImp in nodosImpuestosRetencion)
                {
                    impuesto = nodoImp.Attributes["Impuesto"].Value;
                    importeRetencionString = nodoImp.Attributes["Importe"].Value;
                    // Importe must parse as a decimal; otherwise Convert.ToDecimal throws a
                    // FormatException and validation stops.
                    importeRetenciones = Convert.ToDecimal(nodoImp.Attributes["Importe"].Value);
                    getLongitudDecimales(importeRetencionString);
                    cantNodosIgual = 0;

                    if (!consultaCatSat.esImpuestoDeTipoCorrecto(impuesto, CatalogosBdSat_DAL.tipoImpuesto.Retencion))
                    {
                        msgError += formaMsgError("CFDI33185", String.Format("El campo Retencion.Impuesto <{0}> no contiene un valor del catálogo c_Impuesto", impuesto));
                    }

                    if (!esNumDecimalesCorrectoPorMoneda(importeRetencionString))
                    {
                        msgError += formaMsgError("CFDI33188", String.Format("El valor del campo Importe <{0}> correspondiente a Retención <{3}> debe tener hasta la cantidad de decimales que soporte la moneda <{1}>: <{2}>", importeRetencionString, Moneda, cantDecimMoneda, impuesto));
                    }

                    // Concept-level retenciones are matched by Impuesto alone, whereas traslados
                    // are also matched by TasaOCuota. All rates of one withheld tax are therefore
                    // pooled into one sum.
                    resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = {0}])", literalXPath(impuesto)), nms);
                    cantNodosIgual = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;

                    if (cantNodosIgual == 0)
                    {
                        msgError += formaMsgError("CFDI33189", String.Format("El campo Importe <{0}> correspondiente a Retención no es igual a la suma de los importes de los impuestos retenidos registrados en los conceptos <NO EXISTEN> donde el impuesto sea igual al campo impuesto de este elemento <{2}>", nodoImp.Attributes["Importe"].Value, resulOperXpath, nodoImp.Attributes["Impuesto"].Value));
                    }
                    else
                    {
                        // The sum is rounded with the shared mode and currency decimals, then
                        // compared for exact decimal equality with this row's Importe.
                        resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = {0}]/@Importe)", literalXPath(impuesto)), nms);
                        if (importeRetenciones !=
                            RedondeaADecimalesMoneda(resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0, cantDecimMoneda, tipoRedondeo))
                        {
                            msgError += formaMsgError("CFDI33189", String.Format("El campo Importe <{0}> correspondiente a Retención no es igual a la suma de los importes de los impuestos retenidos registrados en los conceptos <{1}> donde el impuesto sea igual al campo impuesto de este elemento <{2}>", nodoImp.Attributes["Importe"].Value, resulOperXpath, nodoImp.Attributes["Impuesto"].Value));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks every Concepto. It parses Cantidad, ValorUnitario and Importe and derives the
        /// allowed Importe interval. It then checks the catalogs, required complements and taxes,
        /// the border-rate conditions and Descuento. Finally it passes the concept to the tax,
        /// customs and Parte validators.
        /// </summary>
        void ValidaNodosConcepto()
        {
            string claveProdServ = "";
            string claveUnidad = "";
            string cantidadSt = "";
            decimal cantidad = 0;
            string valUnitSt = "";
            decimal valUnit = 0;
            string importeSt = "";
            string descuentoSt = "";
            int numDecimImporte = 0;
            int numDecimCant = 0;
            int numDecimValUnit = 0;

            decimal importeMinimo = 0;
            decimal importeMaximo = 0;

            // These hold half-unit tolerances based on how many decimals each input was written
            // with, not on the currency.
            decimal presición_minima_valor_unitario;
            decimal precisión_minima_cantidad;
            decimal precisión_mínima;

            // Complement kind and appearance rule that the catalog returns for the concept's
            // ClaveProdServ; aparicionComplemento is filled through ref.
            CatalogosBdSat_DAL.cfdiComplementos complementoConcepto;
            CatalogosBdSat_DAL.tipoAparicionComplemento aparicionComplemento = CatalogosBdSat_DAL.tipoAparicionComplemento.Opcional;
            CatalogosBdSat_DAL.tipoAparicionImpuesto apareceTrasladoIVA = CatalogosBdSat_DAL.tipoAparicionImpuesto.Opcional;
            CatalogosBdSat_DAL.tipoAparicionImpuesto apareceTrasladoIEPS = CatalogosBdSat_DAL.tipoAparicionImpuesto.Opcional;
            // Records whether the complement the catalog demands was found in the document; the
            // switch below sets it.
            bool existeComplementRequerido = false;
            // Per-concept flag for a Traslado with Impuesto '002', TipoFactor 'Tasa' and
            // TasaOCuota '0.080000'. It turns on the border checks further down.
            bool usaIvaTrasTasa8Porc;

            foreach (XmlNode concepto in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
            {
                // ClaveProdServ, ClaveUnidad, Cantidad, ValorUnitario and Importe are read without
                // null checks, so every concept must have them.
                claveProdServ = concepto.Attributes["ClaveProdServ"].Value;
                claveUnidad = concepto.Attributes["ClaveUnidad"].Value;

                //cantidad
                cantidadSt = concepto.Attributes["Cantidad"].Value;
                // The decimal count comes from the text, so "2.50" counts two places even though
                // its value equals 2.5. That count sets the tolerance below.
                cantidad = Convert.ToDecimal(concepto.Attributes["Cantidad"].Value);
                numDecimCant = getLongitudDecimales(cantidadSt);

                //valor unitario
                valUnitSt = concepto.Attributes["ValorUnitario"].Value;
                valUnit = Convert.ToDecimal(concepto.Attributes["ValorUnitario"].Value);
                numDecimValUnit = getLongitudDecimales(valUnitSt);

                //importe
                importeSt = concepto.Attributes["Importe"].Value;
                numDecimImporte = getLongitudDecimales(importeSt);

                // One unit in the last written decimal place: ValorUnitario "10.5" gives 0.1, and
                // "10" gives 1.
                presición_minima_valor_unitario = Convert.ToDecimal(Math.Pow(10, numDecimValUnit * -1));
                precisión_minima_cantidad = Convert.ToDecimal(Math.Pow(10, numDecimCant * -1));
                precisión_mínima = Convert.ToDecimal(Math.Pow(10, -12));
                // The lower bound lowers both inputs by half a unit. Cantidad "2" (unit 1) and
                // ValorUnitario "10.5" (unit 0.1) give (2 - 0.5) × (10.5 - 0.05) = 15.675.
                importeMinimo = (cantidad - precisión_minima_cantidad / 2) * (valUnit - presición_minima_valor_unitario / 2);
                // The upper bound raises each input by half a unit and subtracts 10^-12, which
                // keeps the exact half-way point just outside. Here (2.5 - 1e-12) × (10.55 -
                // 1e-12) is slightly under 26.375.
                importeMaximo = (cantidad + precisión_minima_cantidad / 2 - precisión_mínima) * (valUnit + presición_minima_valor_unitario / 2 - precisión_mínima);

                // Truncated to currency decimals, 15.675 becomes 15.67.
                importeMinimo = TruncateDecimalPlaces(importeMinimo, cantDecimMoneda);
                // Rounded up to currency decimals, the value just under 26.375 becomes 26.38. With
                // a two-decimal currency, an Importe of 21.00 falls inside 15.67 to 26.38 and
                // passes.
                importeMaximo = RoundUpDecimalPlaces(importeMaximo, cantDecimMoneda);

                // Descuento is optional, and null marks it as absent for the checks further down.
                descuentoSt = concepto.Attributes["Descuento"] != null ?
                              concepto.Attributes["Descuento"].Value : null;
                #region "IVA Frontera"
                usaIvaTrasTasa8Porc = false;
                XElement conceptoAux2 = concepto.GetXElement();
                // The relative path is evaluated from this concept's own XElement, so it only sees
                // this concept's Impuestos. TasaOCuota must be written exactly as '0.080000' to
                // match.
                resulOperXpath = conceptoAux2.XPathEvaluate("count(./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[(@Impuesto='002') and (@TipoFactor='Tasa') and (@TasaOCuota='0.080000')])", nms);
                usaIvaTrasTasa8Porc = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;
                #endregion


                // The complement, tax and border checks need a catalog row, so they run only when
                // ClaveProdServ is a c_ClaveProdServ key.
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catClaveprodserv, claveProdServ))
                    msgError += formaMsgError("CFDI33142", String.Format("El campo ClaveProdServ <{0}> no contiene un valor del catálogo c_ClaveProdServ", claveProdServ));
                else
                {
                    #region "Ver aparicion del complemento" 
                    // The catalog reports which complement applies and whether it is required. A
                    // no_encontrado result is reported as CFDI33196.
                    complementoConcepto = consultaCatSat.getComplementoPorClaveProdServ(claveProdServ, ref aparicionComplemento);

                    // Each case looks for the complement where it belongs: iedu under this
                    // concept's ComplementoConcepto, and the others under Comprobante/Complemento.
                    switch (complementoConcepto)
                    {
                        case CatalogosBdSat_DAL.cfdiComplementos.no_encontrado:
                            msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. No se encontró el campo ClaveProdServ <{0}> para analizar complementos aplicables", claveProdServ));
                            break;

                        case CatalogosBdSat_DAL.cfdiComplementos.aerolineas:
                            existeComplementRequerido = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/aerolineas:Aerolineas", nms).Count > 0;
                            break;

                        case CatalogosBdSat_DAL.cfdiComplementos.donat:
                            existeComplementRequerido = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/donat:Donatarias", nms).Count > 0;
                            break;

                        case CatalogosBdSat_DAL.cfdiComplementos.divisas:
                            existeComplementRequerido = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/divisas:Divisas", nms).Count > 0;
                            break;

                        case CatalogosBdSat_DAL.cfdiComplementos.iedu:
                            existeComplementRequerido = concepto.SelectNodes("./cfdi:ComplementoConcepto/iedu:instEducativas", nms).Count > 0;
                            break;

                        case CatalogosBdSat_DAL.cfdiComplementos.obrasarte:
                            existeComplementRequerido = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/obrasarte:obrasarteantiguedades", nms).Count > 0;
                            break;
                    }

                    // The missing-complement error requires all of these: a real complement kind,
                    // a Requerido appearance rule, and no matching element found.
                    if(complementoConcepto != CatalogosBdSat_DAL.cfdiComplementos.no_encontrado && 
                        complementoConcepto != CatalogosBdSat_DAL.cfdiComplementos.ninguno &&
                        aparicionComplemento == CatalogosBdSat_DAL.tipoAparicionComplemento.Requerido &&
                        !existeComplementRequerido)
                        msgError += formaMsgError("CFDI33143", String.Format("No existe el complemento <{0}> requerido para el valor de ClaveProdServ <{1}>", Enum.GetName(typeof(CatalogosBdSat_DAL.cfdiComplementos), complementoConcepto), claveProdServ));

                    #endregion

                    #region "Ver aparicion del impuesto"
                    // The catalog returns false when it has no tax-appearance data for the key.
                    // Otherwise it fills the IVA and IEPS appearance rules through ref.
                    if (!consultaCatSat.getImpuestosPorClaveProdServ(claveProdServ, ref apareceTrasladoIVA, ref apareceTrasladoIEPS))
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. No se encontró el campo ClaveProdServ <{0}> para analizar impuestos aplicables", claveProdServ));
                    }
                    else
                    {
                        // IVA is checked only in the mandatory case. A Si rule requires at least
                        // one Traslado with Impuesto '002' on this concept, and an Opcional rule
                        // requires nothing.
                        if(apareceTrasladoIVA == CatalogosBdSat_DAL.tipoAparicionImpuesto.Si && concepto.SelectNodes("./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto='002']", nms).Count == 0)
                        {
                            msgError += formaMsgError("CFDI33144", String.Format("No está declarado el impuesto <IVA Trasladado> relacionado con el valor de ClaveProdServ <{0}>", claveProdServ));
                        }
                        // IEPS is checked only in the forbidden case. A No rule rejects any
                        // Traslado with Impuesto '003' on this concept.
                        if(apareceTrasladoIEPS == CatalogosBdSat_DAL.tipoAparicionImpuesto.No && concepto.SelectNodes("./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto='003']", nms).Count > 0)
                        {
                            msgError += formaMsgError("CFDI33144", String.Format("Está declarado el impuesto <IEPS Trasladado> relacionado con el valor de ClaveProdServ <{0}>", claveProdServ));
                        }
                    }
                    #endregion

                    #region "Ver si aplica Estímulo Franja Fronteriza"
                    // Runs only for concepts that use the '0.080000' IVA traslado. The key
                    // '01010101' is handled apart from the catalog lookup used for other keys.
                    if (usaIvaTrasTasa8Porc)
                    {
                        //Validar si la clave de producto o servicio es la correspondiente a CFD Global (Genéricos)
                        if (claveProdServ == "01010101")
                        {
                            //Debe ser un CFD Global (Debe tener registrado en el campo Receptor.RFC el valor XAXX010101000)
                            string sRfcReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;
                            // The receptor Rfc is compared as exact text. Any other value,
                            // including one that differs only in case, adds a CFDI33196 for this
                            // concept.
                            if (sRfcReceptor != "XAXX010101000")
                            {
                                msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. No aplica Estímulo Franja Fronteriza para la clave de producto o servicio <{0}> (No es CFDI Global)", claveProdServ));
                            }
                        }
                        else
                        {                            
                            // Any other key must be listed in the catalog as eligible for the
                            // border stimulus.
                            if (!consultaCatSat.esClaveProdServConEstimuloFranjaFronteriza(claveProdServ))
                            {
                                msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. No aplica Estímulo Franja Fronteriza para la clave de producto o servicio <{0}>", claveProdServ));
                            }
                        }
                    }
                    #endregion
                }


                // ClaveUnidad is checked even when ClaveProdServ failed its own catalog check.
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catClaveUnidad, claveUnidad))
                    msgError += formaMsgError("CFDI33145", String.Format("El campo ClaveUnidad <{0}> no contiene un valor del catálogo c_ClaveUnidad", claveUnidad));

                // A positive ValorUnitario is required only for types I, E and N; other types skip
                // this rule, so zero passes for them.
                if (strTipoComprob == "I" || strTipoComprob == "E" || strTipoComprob == "N")
                {
                    if(!(Convert.ToDecimal(valUnitSt) > 0))
                        msgError += formaMsgError("CFDI33147", String.Format("El valor valor del campo ValorUnitario <{0}> debe ser mayor que cero (0) cuando el tipo de comprobante es Ingreso, Egreso o Nomina", valUnitSt));
                }

                // The check is inclusive against the interval computed above from Cantidad and
                // ValorUnitario.
                if (!(importeMinimo <= Convert.ToDecimal(importeSt) && Convert.ToDecimal(importeSt) <= importeMaximo))
                    msgError += formaMsgError("CFDI33149", String.Format("El valor del atributo Importe <{0}> no se encuentra entre el límite inferior <{1}> y superior permitido <{2}>", importeSt, importeMinimo, importeMaximo));

                if (descuentoSt != null)
                {
                    // Descuento may not have more decimals than the concept's Importe text. With
                    // Importe "100.50" (two places), a Descuento of "1.005" fails.
                    if (!esNumDecimalesCorrecto(descuentoSt, numDecimImporte))
                        msgError += formaMsgError("CFDI33150", String.Format("El valor del campo Descuento <{0}> debe tener hasta la cantidad de decimales que tenga registrado el atributo importe del concepto <{1}>", descuentoSt, numDecimImporte));

                    // A Descuento equal to Importe passes; only a larger value fails.
                    if(!(Convert.ToDecimal(descuentoSt) <= Convert.ToDecimal(importeSt)) )
                        msgError += formaMsgError("CFDI33151", String.Format("El valor del campo Descuento <{0}> es mayor que el campo Importe <{1}>", descuentoSt, importeSt));
                }

                // concepto["cfdi:Impuestos"] finds the child by its literal qualified name, so
                // this rule applies when the document writes that element with the cfdi prefix. An
                // Impuestos element with no Traslado and no Retencion is then rejected.
                if (concepto["cfdi:Impuestos"] != null && concepto.SelectNodes("./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms).Count == 0 
                    && concepto.SelectNodes("./cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion", nms).Count == 0)
                    msgError += formaMsgError("CFDI33152", String.Format("En caso de utilizar el nodo Impuestos en un concepto, se deben incluir impuestos  de traslado y/o retenciones", ""));

                // The sub-validators run after the concept's own checks and append to the same
                // message string. The true argument marks customs data that comes from a concept
                // rather than from a Parte.
                ValidaNodoConceptoImpuestosTraslado(concepto, numDecimCant);
                ValidaNodoConceptoImpuestosRetencion(concepto);
                ValidaInformacionAduanera(concepto, true);
                ValidaParte(concepto);
            }
        }

        /// <summary>
        /// Checks each Parte of a concept: its ClaveProdServ against the catalog, a positive
        /// ValorUnitario, and an Importe inside the interval derived from quantity and
        /// ValorUnitario. It then checks the Parte's customs data under the Parte error codes.
        /// </summary>
        void ValidaParte(XmlNode concepto)
        {            
            // Same 10^-12 margin as in ValidaNodosConcepto, which keeps the upper bound just below
            // the half-way point.
            decimal precisión_mínima = Convert.ToDecimal(Math.Pow(10, -12));

            foreach (XmlNode parte in concepto.SelectNodes("./cfdi:Parte", nms))
            {
                //cantidad
                var claveProdServ = parte.Attributes["ClaveProdServ"].Value;
                var cantidad = parte.Attributes["Cantidad"] != null ? parte.Attributes["Cantidad"].Value : parte.Attributes["ValorUnitario"].Value;
                decimal dblCantidad = Convert.ToDecimal(cantidad);
                
                // The decimal count comes from the quantity text: "3" gives a unit of 1, and
                // "3.25" gives 0.01.
                int numDecimCant = getLongitudDecimales(cantidad);
                decimal precisión_minima_cantidad = Convert.ToDecimal(Math.Pow(10, numDecimCant * -1));

                string strValUnitario = null;
                decimal dblValorUnitarioRec = 0;
                int lDecimValorUnitario = 0;
                decimal dblPrecisiónMínimaValorUnitario = 0;
                decimal importeMinimo = 0;
                decimal importeMaximo = 0;

                // Without ValorUnitario both bounds stay 0, and the Importe check below is skipped
                // in that case.
                if (parte.Attributes["ValorUnitario"] != null)
                {
                    strValUnitario = parte.Attributes["ValorUnitario"].Value;
                    dblValorUnitarioRec = Convert.ToDecimal(strValUnitario);
                    lDecimValorUnitario = getLongitudDecimales(strValUnitario);
                    dblPrecisiónMínimaValorUnitario = Convert.ToDecimal(Math.Pow(10, lDecimValorUnitario * -1));                    
                    // Uses the same truncate-down, round-up interval as for concepts, at currency
                    // decimals. For quantity "1" and ValorUnitario "9.99", the lower bound is 0.5
                    // × 9.985 = 4.9925, which truncates to 4.99. The upper bound is just under 1.5
                    // × 9.995 = 14.9925, which rounds up to 15.00.
                    importeMinimo = TruncateDecimalPlaces((dblCantidad - precisión_minima_cantidad / 2) * (dblValorUnitarioRec - dblPrecisiónMínimaValorUnitario / 2), cantDecimMoneda);
                    importeMaximo = RoundUpDecimalPlaces((dblCantidad + precisión_minima_cantidad / 2 - precisión_mínima) * (dblValorUnitarioRec + dblPrecisiónMínimaValorUnitario / 2 - precisión_mínima), cantDecimMoneda);
                }

                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catClaveprodserv, claveProdServ))
                    msgError += formaMsgError("CFDI33172", String.Format("El campo Parte.ClaveProdServ <{0}> no contiene un valor del catálogo c_ClaveProdServ", claveProdServ));
                // A ValorUnitario of zero or less fails, and an absent one passes this rule.
                if (parte.Attributes["ValorUnitario"] != null && Convert.ToDecimal(parte.Attributes["ValorUnitario"].Value) <= 0)
                    msgError += formaMsgError("CFDI33174", String.Format("El valor del campo Parte.ValorUnitario <{0}> debe ser mayor que 0", parte.Attributes["ValorUnitario"].Value));
                // The range check needs both Importe and ValorUnitario; if either is missing,
                // Importe is not compared.
                if (parte.Attributes["Importe"] != null && parte.Attributes["ValorUnitario"] != null)
                {
                    if (!(importeMinimo <= Convert.ToDecimal(parte.Attributes["Importe"].Value) && Convert.ToDecimal(parte.Attributes["Importe"].Value) <= importeMaximo))
                        msgError += formaMsgError("CFDI33176", String.Format("El valor del campo Parte.Importe <{0}> no se encuentra entre el límite inferior <{1}> y superior <{2}> permitido", parte.Attributes["Importe"].Value, importeMinimo, importeMaximo));
                }

                // false selects the Parte codes CFDI33177 and CFDI33178 and adds the Parte suffix
                // to the messages.
                ValidaInformacionAduanera(parte, false);
            }
        }

        /// <summary>
        /// Checks each InformacionAduanera under a concept or a Parte by cutting NumeroPedimento
        /// into fixed-position pieces and testing each piece. vieneDeConcepto chooses between the
        /// concept codes 33170/33171 and the Parte codes 33177/33178.
        /// </summary>
        void ValidaInformacionAduanera(XmlNode concepto, bool vieneDeConcepto)
        {
            // Same comercio exterior test as existeComplComExt, repeated here on each call.
            bool complementoComExterior = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce:ComercioExterior", nms).Count > 0 ||
                                            xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms).Count > 0;

            foreach (XmlNode infoAduanera in concepto.SelectNodes("./cfdi:InformacionAduanera", nms))
            {
                // NumeroPedimento is cut by position: characters 1-2 are the year, 5-6 the aduana,
                // 9-12 the patente and 16-21 the consecutivo. The text therefore needs at least 21
                // characters; a shorter one makes Substring throw ArgumentOutOfRangeException.
                string numPedimento = infoAduanera.Attributes["NumeroPedimento"].Value;
                string anio = numPedimento.Substring(0, 2);
                string aduana = numPedimento.Substring(4, 2);
                string patente = numPedimento.Substring(8, 4);
                string consecutivo = numPedimento.Substring(15, 6);

                // The year window comes from the machine clock, not from the CFDI Fecha. If the
                // current year formats as 25 and ten years earlier as 15, a year piece of 14 or 26
                // fails.
                Int16 añoMax = Convert.ToInt16(DateTime.Now.ToString("yy"));
                Int16 añoMin = Convert.ToInt16(DateTime.Now.AddYears(-10).ToString("yy"));
                int numRecords = 0;

                //se busca que el concepto se relacione (si existe) solo con un complemento de comercio exterior
                if (complementoComExterior && infoAduanera.Attributes["NumeroPedimento"] != null)
                {
                    // Any pedimento combined with a comercio exterior complement is an error.
                    msgError += formaMsgError(vieneDeConcepto ? "CFDI33171" : "CFDI33178", String.Format("El {0}NumeroPedimento <{1}> no debe existir si se incluye el complemento de comercio exterior", vieneDeConcepto ? "" : "campo Parte.InformacioAduanera.", numPedimento));
                }

                // The two-digit pieces are compared as numbers. A year piece that is not a number
                // makes Convert.ToInt16 throw a FormatException.
                if ((añoMin > Convert.ToInt16(anio)) || (Convert.ToInt16(anio) > añoMax))
                {
                    msgError += formaMsgError(vieneDeConcepto ? "CFDI33170" : "CFDI33177", String.Format("El número de pedimento es inválido{3}. El valor de las posiciones uno y dos del NumeroPedimento <{0}> deben ser menor o igual que los últimos dos dígitos del año de la fecha actual <{1}> y deben ser mayor o igual que los últimos dos dígitos del año de la fecha actual menos diez <{2}>", anio, añoMax, añoMin, vieneDeConcepto?"" : " (Parte.InformacioAduanera)"));
                }

                //verificar que la aduana corresponde a una clave del catálogo de aduanas
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catAduana, aduana))
                    msgError += formaMsgError(vieneDeConcepto ? "CFDI33170" : "CFDI33177", String.Format("El número de pedimento es inválido{1}. Las posiciones cinco y seis del NumeroPedimento <{0}> deben corresponder con una clave del catálogo de aduanas (catCFDI:c_Aduanas)", aduana, vieneDeConcepto ? "" : " (Parte.InformacioAduanera)"));

                //verificar que la patente corresponde a una patente del catálogo de patentes aduanales
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catPatenteAduanal, patente))
                    msgError += formaMsgError(vieneDeConcepto ? "CFDI33170" : "CFDI33177", String.Format("El número de pedimento es inválido{1}. Las posiciones nueve a la doce <{0}> deben corresponder con un número de patente del catálogo de patentes aduanales (catCFDI:c_PatenteAduanal)", patente, vieneDeConcepto ? "" : " (Parte.InformacioAduanera)"));

                //verificar que el consecutivo (ultimos 6 numeros) esta entre el valor minimo y el valor maximo del catalogo (catCFDI:c_NumPedimenoAduana)
                if (!consultaCatSat.getMaximoConsecutivo_PedimentoAduanal(aduana, patente, "20" + anio, ref numRecords) ||
                    1 > Convert.ToInt32(consecutivo) || Convert.ToInt32(consecutivo) > numRecords)
                    msgError += formaMsgError(vieneDeConcepto ? "CFDI33170" : "CFDI33177", String.Format("El número de pedimento es inválido{5}. El valor de los últimos seis dígitos <{0}> debe estar entre el valor mínimo 1 y el valor máximo de números consecutivos de la columna cantidad del catálogo catCFDI:c_NumPedimentoAduana <{1}> que correspondan a los usados por la aduana <{2}> en ese año <{3}> - <{4}>", consecutivo, numRecords, aduana, "20" + anio, patente, vieneDeConcepto ? "" : " (Parte.InformacioAduanera)"));
            }

        }

        /// <summary>
        /// Checks each concept-level Retencion. It requires a positive Base, a catalog Impuesto,
        /// and the matching Comprobante-level total and row. TipoFactor must be in the catalog and
        /// not Exento, and TasaOCuota must be a fixed value or inside a range. Importe must lie
        /// within the Base × TasaOCuota tolerance.
        /// </summary>
        void ValidaNodoConceptoImpuestosRetencion(XmlNode concepto)
        {
            XmlNodeList nodosRetenciones = concepto.SelectNodes("./cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion", nms);

            // 10^-12 is subtracted from the raised Base so that a value exactly half a unit above
            // Base stays outside the upper bound.
            decimal presicionMinima = Convert.ToDecimal(Math.Pow(10, -12));

            string _base = "";
            string impuesto = "";
            decimal dblBase = 0;

            decimal tasaOCuota2;
            int lDecimales;
            decimal numMinimoPasoMov;
            decimal limiteInferior;
            decimal limiteSuperior;

            bool necesarioTotImpRetenido = false;
            bool existeTotalImpRetenido = false;
            decimal rangoInferior = 0;
            decimal rangoSuperior = 0;

            int numDecimImporte = 0;

            foreach (XmlNode child in nodosRetenciones)
            {
                _base= child.Attributes["Base"].Value;
                impuesto = child.Attributes["Impuesto"].Value;
                dblBase = Convert.ToDecimal(_base);
                lDecimales = getLongitudDecimales(_base);
                tasaOCuota2 = Convert.ToDecimal(child.Attributes["TasaOCuota"].Value);
                // The tolerance unit is one step in the Base text's last decimal place: Base
                // "1000.00" gives 0.01.
                numMinimoPasoMov = Convert.ToDecimal(Math.Pow(10, lDecimales * -1));
                necesarioTotImpRetenido = false;
                existeTotalImpRetenido = false;
                rangoInferior = 0;
                rangoSuperior = 0;
                // The bounds are cut at the Importe text's own decimal count, not the currency's,
                // so an Importe written with six places is judged at six places.
                numDecimImporte = getLongitudDecimales(child.Attributes["Importe"].Value);

                // A zero or negative Base fails. Base must also parse, or Convert.ToDecimal
                // throws.
                if (Convert.ToDecimal(_base) <= 0)
                {
                    msgError += formaMsgError("CFDI33163", String.Format("El valor del campo Base que corresponde a Retención <{1}> debe ser mayor que cero <{0}>", _base, impuesto));
                }

                if (!consultaCatSat.esImpuestoDeTipoCorrecto(impuesto, CatalogosBdSat_DAL.tipoImpuesto.Retencion))
                {
                    msgError += formaMsgError("CFDI33164", String.Format("El valor del campo Impuesto <{0}> que corresponde a Retención no contiene un valor del catálogo c_Impuesto", impuesto));
                }

                // Requires TotalImpuestosRetenidos on the Comprobante Impuestos. The check runs
                // for every row, so each failing row adds its own CFDI33196.
                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosRetenidos)", nms);
                existeTotalImpRetenido = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

                resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = {0}])", literalXPath(child.Attributes["Impuesto"].Value)), nms);
                // Also requires a Comprobante-level Retencion with the same Impuesto text.
                necesarioTotImpRetenido = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

                if (!existeTotalImpRetenido || !necesarioTotImpRetenido)
                {
                    msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Deben existir los campos para sumarizar el total de impuestos Retenidos y el detalle de impuestos Retenidos para el Impuesto <{0}>", child.Attributes["Impuesto"].Value));
                }
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catTipoFactor, child.Attributes["TipoFactor"].Value))
                {
                    msgError += formaMsgError("CFDI33165", String.Format("El valor del campo TipoFactor <{0}> que corresponde a Retención <{1}> no contiene un valor del catálogo c_TipoFactor", child.Attributes["TipoFactor"].Value, impuesto));
                }
                // Exento is rejected for retenciones whatever the catalog check just above
                // decided.
                if (child.Attributes["TipoFactor"].Value == "Exento")
                {
                    msgError += formaMsgError("CFDI33166", String.Format("El valor registrado en el campo TipoFactor <{0}> que corresponde a Retención <{1}> debe ser distinto de Exento", child.Attributes["TipoFactor"].Value, impuesto));
                }

               
                // Uses the retention versions of the fixed-value and range lookups. The range
                // fallback works as in ValidaNodosTraslado, with inclusive bounds.
                if (!consultaCatSat.esTasaOCuotaCorrectaParaRetencionFijoYFactor(child.Attributes["TasaOCuota"].Value, child.Attributes["Impuesto"].Value, child.Attributes["TipoFactor"].Value))
                {
                    if (consultaCatSat.getRangoParaTasaOCuotaRetencion(child.Attributes["Impuesto"].Value, child.Attributes["TipoFactor"].Value, ref rangoInferior, ref rangoSuperior))
                    {
                        if (!(rangoInferior <= Convert.ToDecimal(child.Attributes["TasaOCuota"].Value) && Convert.ToDecimal(child.Attributes["TasaOCuota"].Value) <= rangoSuperior))
                        {
                            msgError += formaMsgError("CFDI33167", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a Retención <{3}> no contiene un valor del catálogo c_TasaOcuota o se encuentra fuera de rango (<{1}>-<{2}>)", child.Attributes["TasaOCuota"].Value, rangoInferior, rangoSuperior, impuesto));
                        }
                    }
                    else
                    {
                        msgError += formaMsgError("CFDI33167", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a Retención <{3}> no contiene un valor del catálogo c_TasaOcuota o se encuentra fuera de rango (<{1}>-<{2}>)", child.Attributes["TasaOCuota"].Value, rangoInferior, rangoSuperior, impuesto));
                    }

                    
                }

                //VALIDAR IMPORTE  

                limiteInferior = TruncateDecimalPlaces((dblBase - numMinimoPasoMov / 2) * tasaOCuota2, numDecimImporte);
                limiteSuperior = RoundUpDecimalPlaces((dblBase + numMinimoPasoMov / 2 - presicionMinima) * tasaOCuota2, numDecimImporte);               

                // Inclusive check against the interval. Base "1000.00", TasaOCuota 0.100000 and a
                // two-place Importe give Truncate(999.995 × 0.1) = 99.99 and a rounded-up bound
                // just under 1000.005 × 0.1, which is 100.01. So 100.00 passes and 100.02 fails.
                if (!(limiteInferior <= Convert.ToDecimal(child.Attributes["Importe"].Value) && Convert.ToDecimal(child.Attributes["Importe"].Value) <= limiteSuperior))
                {
                    msgError += formaMsgError("CFDI33169", String.Format("El valor del campo Importe <{0}> que corresponde a Retención <{3}> no se encuentra entre el limite inferior <{1}> y superior <{2}> permitido", child.Attributes["Importe"].Value, limiteInferior, limiteSuperior, impuesto));
                }
            }
        }

        /// <summary>
        /// Checks each concept-level Traslado. Unlike retenciones, TasaOCuota and Importe are
        /// optional here, because an Exento row must leave them out. Exento rows also skip the
        /// requirement for Comprobante-level totals.
        /// </summary>
        void ValidaNodoConceptoImpuestosTraslado(XmlNode concepto, int numDecimCant)
        {
            XmlNodeList nodosTraslados = concepto.SelectNodes("./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms);

            decimal presicionMinima = Convert.ToDecimal(Math.Pow(10, -12));

            decimal limiteInferior;
            decimal limiteSuperior;

            string _base = "";
            string impuesto = "";
            string tipoFactor = "";

            decimal dblBase = 0;
            // Nullable because Exento rows have no TasaOCuota; null later skips the Importe
            // interval check.
            decimal? dblTasa = null;

            int numDecimBase;
            decimal numMinimoPasoMov;

            decimal rangoInferior = 0;
            decimal rangoSuperior = 0;

            int numDecimImporte;

            foreach (XmlNode child in nodosTraslados)
            {
                _base = child.Attributes["Base"].Value;
                impuesto = child.Attributes["Impuesto"].Value;
                tipoFactor = child.Attributes["TipoFactor"].Value;

                dblBase = Convert.ToDecimal(_base);

                numDecimBase = getLongitudDecimales(_base);
                // Reset for each row so that an earlier row's rate never carries over to this one.
                dblTasa = null;
                if (child.Attributes["TasaOCuota"] != null)
                    dblTasa = Convert.ToDecimal(child.Attributes["TasaOCuota"].Value);

                numMinimoPasoMov = Convert.ToDecimal(Math.Pow(10, numDecimBase * -1));

                bool existeTotImTras = false;
                bool necesarioTotImpTraslado = false;

                rangoInferior = 0;
                rangoSuperior = 0;

                if (Convert.ToDecimal(_base) <= 0)
                {
                    msgError += formaMsgError("CFDI33154", String.Format("El valor del campo Base <{0}> que corresponde a Traslado <{1}> debe ser mayor que cero", _base, impuesto));
                }
                if (!consultaCatSat.esImpuestoDeTipoCorrecto(impuesto, CatalogosBdSat_DAL.tipoImpuesto.Trasladado))
                {
                    msgError += formaMsgError("CFDI33155", String.Format("El valor del campo Impuesto <{0}> que corresponde a Traslado no contiene un valor del catálogo c_Impuesto", impuesto));
                }
                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosTrasladados)", nms);
                existeTotImTras = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

                resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = {0}])", literalXPath(child.Attributes["Impuesto"].Value)), nms);
                necesarioTotImpTraslado = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

                // Exento rows need no Comprobante-level totals. Every other TipoFactor needs
                // TotalImpuestosTrasladados and a Comprobante Traslado with the same Impuesto.
                if (tipoFactor != "Exento")
                {
                    if (!existeTotImTras || !necesarioTotImpTraslado)
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Deben existir los campos para sumarizar el total de impuestos trasladados y el detalle de impuestos trasladados para el Impuesto <{0}>", child.Attributes["Impuesto"].Value));
                    }
                }

                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catTipoFactor, tipoFactor))
                {
                    msgError += formaMsgError("CFDI33156", String.Format("El valor del campo TipoFactor <{0}> que corresponde a Traslado <{1}> no contiene un valor del catálogo c_TipoFactor", tipoFactor, impuesto));
                }

                // Tasa and Cuota require both TasaOCuota and Importe, and Exento must have
                // neither. Any other TipoFactor text matches no case here.
                switch (tipoFactor)
                {
                    case "Tasa":
                    case "Cuota":
                        if (child.Attributes["TasaOCuota"] == null || child.Attributes["Importe"] == null) 
                            msgError += formaMsgError("CFDI33158", String.Format("Si el valor registrado en el campo TipoFactor <{0}> que corresponde a Traslado <{3}> es Tasa o Cuota, se deben registrar los campos TasaOCuota <{1}> e Importe <{2}>", tipoFactor, child.Attributes["TasaOCuota"] != null ? child.Attributes["TasaOCuota"].Value : "nulo", child.Attributes["Importe"] != null ? child.Attributes["Importe"].Value : "nulo", impuesto));

                        break;

                    case "Exento":
                        // Exento with either attribute gives one error, and the message shows
                        // 'nulo' for whichever attribute is absent.
                        if (child.Attributes["TasaOCuota"] != null || child.Attributes["Importe"] != null)
                            msgError += formaMsgError("CFDI33157", String.Format("Si el valor registrado en el campo TipoFactor que corresponde a Traslado <{2}> es <Exento> no se deben registrar los campos TasaOCuota <{0}> ni Importe <{1}>", child.Attributes["TasaOCuota"] != null ? child.Attributes["TasaOCuota"].Value : "nulo", child.Attributes["Importe"] != null ? child.Attributes["Importe"].Value : "nulo", impuesto));

                        break;
                }

                // TasaOCuota is judged only when present; its absence is handled by the TipoFactor
                // switch above.
                if(child.Attributes["TasaOCuota"] != null)
                {
                    if (!consultaCatSat.esTasaOCuotaCorrectaParaTrasladoYFactor(child.Attributes["TasaOCuota"].Value, child.Attributes["Impuesto"].Value, child.Attributes["TipoFactor"].Value))
                    {
                        if (consultaCatSat.getRangoParaTasaOCuotaTraslado(child.Attributes["Impuesto"].Value, child.Attributes["TipoFactor"].Value, ref rangoInferior, ref rangoSuperior))
                        {

                            if (!(rangoInferior <= Convert.ToDecimal(child.Attributes["TasaOCuota"].Value) && Convert.ToDecimal(child.Attributes["TasaOCuota"].Value) <= rangoSuperior))
                            {
                                msgError += formaMsgError("CFDI33159", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a Traslado <{1}> no contiene un valor del catálogo c_TasaOCuota  o se encuentra fuera de rango (<{2}>-<{3}>)", child.Attributes["TasaOCuota"].Value, impuesto, rangoInferior, rangoSuperior));
                            }
                        }
                        else
                        {
                            msgError += formaMsgError("CFDI33159", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a Traslado <{1}> no contiene un valor del catálogo c_TasaOCuota  o se encuentra fuera de rango (<{2}>-<{3}>)", child.Attributes["TasaOCuota"].Value, impuesto, rangoInferior, rangoSuperior));
                        }
                    }
                }   
                                
                if(child.Attributes["Importe"] != null)
                {
                    // The interval precision comes from the Importe text. Base "100.00", rate
                    // 0.160000 and Importe "16.00" give Truncate(99.995 × 0.16 = 15.9992) = 15.99
                    // and a rounded-up upper bound of 16.01.
                    numDecimImporte = getLongitudDecimales(child.Attributes["Importe"].Value);
                    // Without a rate there is no expected amount, so Importe is not range-checked.
                    // For Tasa, Cuota and Exento rows the switch above has already reported that
                    // combination.
                    if (dblTasa != null)
                    {
                        limiteInferior = TruncateDecimalPlaces((dblBase - numMinimoPasoMov / 2) * dblTasa.Value, numDecimImporte);
                        limiteSuperior = RoundUpDecimalPlaces((dblBase + numMinimoPasoMov / 2 - presicionMinima) * dblTasa.Value, numDecimImporte);

                        if (!(limiteInferior <= Convert.ToDecimal(child.Attributes["Importe"].Value) && Convert.ToDecimal(child.Attributes["Importe"].Value) <= limiteSuperior))
                        {
                            msgError += formaMsgError("CFDI33161", String.Format("El valor del campo Importe <{0}> que corresponde a Traslado <{3}> no se encuentra entre el límite inferior <{1}> y superior <{2}> permitido", child.Attributes["Importe"].Value, limiteInferior, limiteSuperior, impuesto));
                        }
                    }
                }                
            }
        }

        /// <summary>
        /// Cuts a value toward zero at the given number of decimal places: 15.675 at 2 gives 15.67,
        /// and -1.239 gives -1.23. Zero returns 0 at once. A negative precision throws
        /// ArgumentOutOfRangeException, with the text passed in as the parameter name.
        /// </summary>
        private static decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            decimal returnVal = 0;

            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            try
            {
                if (value != 0)
                {
                    decimal tmp = (decimal)Math.Pow(10, precision);
                    // Shift, truncate, shift back: 15.675 × 100 = 1567.5, which truncates to 1567,
                    // giving 15.67.
                    decimal tmp2 = Math.Truncate(tmp * value);
                    returnVal = tmp2 / tmp;
                }
            }
            catch (Exception)
            {
                // Any arithmetic exception, such as an OverflowException for a very large value,
                // reaches the caller unchanged.
                throw;
            }

            return returnVal;
        }
        /// <summary>
        /// Rounds up toward positive infinity at the given number of decimal places: 26.37499 at 2
        /// gives 26.38, while -1.239 gives -1.23 because the ceiling moves negative values toward
        /// zero. Zero returns 0, and a negative precision throws.
        /// </summary>
        private static decimal RoundUpDecimalPlaces(decimal value, int precision)
        {
            decimal returnVal = 0;

            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            try
            {
                //Aplica la funcion techo
                if (value != 0)
                {
                    decimal tmp = (decimal)Math.Pow(10, precision);
                    // Ceiling after shifting: 26.37499 × 100 = 2637.499, whose ceiling is 2638,
                    // giving 26.38.
                    decimal tmp2 = Math.Ceiling(tmp * value);
                    returnVal = tmp2 / tmp;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return returnVal;
        }

        /// <summary>
        /// Checks the Receptor. ResidenciaFiscal and NumRegIdTrib are allowed only with Rfc
        /// 'XEXX010101000', and then must match the country catalog and its NumRegIdTrib pattern.
        /// UsoCFDI must be a catalog key that fits the person type inferred from the RFC length.
        /// </summary>
        void ValidaNodoReceptor()
        {
            string claveRfc = "";
            string claveResidenciaFiscal = "";
            Boolean existeNumRegIdTrib = false;
            string strnumRegIdTrib = "";
            string strPatronFiscal = "";
            string claveUsoCatSat = "";

            CatalogosBdSat_DAL.tipoPersona tp = CatalogosBdSat_DAL.tipoPersona.Fisica;

            // A Receptor with Rfc and UsoCFDI is required; a missing node or attribute throws a
            // NullReferenceException.
            claveRfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;
            claveUsoCatSat = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["UsoCFDI"].Value;

            existeNumRegIdTrib = ((XmlElement)xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms)).HasAttribute("NumRegIdTrib");

            if (existeNumRegIdTrib)
            {
                strnumRegIdTrib = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["NumRegIdTrib"].Value;
            }
            if (((XmlElement)xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms)).HasAttribute("ResidenciaFiscal"))
            {
                claveResidenciaFiscal = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["ResidenciaFiscal"].Value;
            }

            // The length decides the person type: 12 characters means Moral and 13 means Fisica.
            // Any other length keeps the Fisica default.
            switch (claveRfc.Length)
            {
                case 12:
                    tp = CatalogosBdSat_DAL.tipoPersona.Moral;
                    break;

                case 13:
                    tp = CatalogosBdSat_DAL.tipoPersona.Fisica;
                    break;
            }

            // ResidenciaFiscal is allowed only with Rfc 'XEXX010101000'; any other Rfc that has it
            // gets CFDI33134.
            if (claveRfc != "XEXX010101000" &&
                ((XmlElement)xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms)).HasAttribute("ResidenciaFiscal"))
            {
                msgError += formaMsgError("CFDI33134", String.Format("El RFC del receptor <{0}> es de un RFC registrado en el SAT o un RFC genérico nacional y EXISTE el campo ResidenciaFiscal <{1}>", claveRfc, claveResidenciaFiscal));
            }
            // Whatever the Rfc, a ResidenciaFiscal that is present must be a c_Pais key and may
            // not be 'MEX'.
            if (((XmlElement)xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms)).HasAttribute("ResidenciaFiscal"))
            {
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, claveResidenciaFiscal))
                {
                    msgError += formaMsgError("CFDI33133", String.Format("El campo ResidenciaFiscal, <{0}> no contiene un valor del catálogo c_Pais", claveResidenciaFiscal));
                }

                if (claveResidenciaFiscal == "MEX")
                {
                    msgError += formaMsgError("CFDI33135", String.Format("El valor del campo ResidenciaFiscal no puede ser MEX", ""));
                }
            }

            // With Rfc 'XEXX010101000', either a comercio exterior complement or a NumRegIdTrib
            // makes ResidenciaFiscal mandatory.
            if (claveRfc == "XEXX010101000")
            {
                //Se valida si existe ya sea el complemento de comercio exterior o el NumRegIdTrib
                if (existeComplComExt || existeNumRegIdTrib)
                {
                    if (!((XmlElement)xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms)).HasAttribute("ResidenciaFiscal"))
                    {
                        msgError += formaMsgError("CFDI33136", String.Format("Se debe registrar un valor de acuerdo al catálogo c_Pais en en el campo ResidenciaFiscal, cuando en el en el campo NumRegIdTrib se registre información", ""));
                    }
                }
            }

            // NumRegIdTrib is rejected for every Rfc other than 'XEXX010101000'.
            if (claveRfc != "XEXX010101000")
            {
                if (existeNumRegIdTrib)
                {
                    msgError += formaMsgError("CFDI33137", String.Format("El valor del campo Receptor.RFC <{0}> es un RFC inscrito no cancelado en el SAT o un RFC genérico nacional, y se registró el campo NumRegIdTrib <{1}>", claveRfc, strnumRegIdTrib));
                }
            }
            // In the other direction, that Rfc combined with a comercio exterior complement
            // requires NumRegIdTrib.
            if (claveRfc == "XEXX010101000" && existeComplComExt)
            {
                if (!existeNumRegIdTrib)
                {
                    msgError += formaMsgError("CFDI33138", String.Format("Para registrar el campo NumRegIdTrib, el CFDI debe contener el complemento de comercio exterior y el RFC del receptor debe ser un RFC genérico extranjero", ""));
                }
            }

            // The pattern check runs only when both fields are present. The catalog returns the
            // country's pattern through strPatronFiscal so that the message can show it.
            if (existeNumRegIdTrib &&
                ((XmlElement)xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms)).HasAttribute("ResidenciaFiscal")
                && !consultaCatSat.esNumRegIdTribAcordeAPatronDePais(strnumRegIdTrib, claveResidenciaFiscal, ref strPatronFiscal))
            {
                msgError += formaMsgError("CFDI33139", String.Format("El campo NumRegIdTrib <{0}> no cumple con el patrón correspondiente (<{1}>: <{2}>)", strnumRegIdTrib, claveResidenciaFiscal, strPatronFiscal));
            }

            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catUsoCfdi, claveUsoCatSat))
            {
                msgError += formaMsgError("CFDI33140", String.Format("El campo UsoCFDI <{0}> no contiene un valor del catálogo c_UsoCFDI", claveUsoCatSat));
            }

            // Uses the person type from the length switch, which is Fisica for an Rfc of any
            // unexpected length.
            if (!consultaCatSat.esUsoCfdiAcordeATipoPersona(claveUsoCatSat, tp))
            {
                msgError += formaMsgError("CFDI33141", String.Format("La clave del campo UsoCFDI <{0}> debe corresponder con el tipo de persona (fisica o moral) <{1}>", claveUsoCatSat, tp == CatalogosBdSat_DAL.tipoPersona.Fisica ? "Fisica" : "Moral"));
            }

        }

        /// <summary>
        /// Checks the Emisor. RegimenFiscal must be a catalog key, and it must fit the Moral type
        /// for a 12-character RFC or the Fisica type for a 13-character one. RFCs of other lengths
        /// skip the person-type check.
        /// </summary>
        void ValidaNodoEmisor()
        {
            string claveRegimenFiscal = "";
            string rfcEmisor = "";

            claveRegimenFiscal = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["RegimenFiscal"].Value;
            rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;

            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_RegimenFiscal, claveRegimenFiscal))
            {
                msgError += formaMsgError("CFDI33130", String.Format("El campo RegimenFiscal <{0}> no contiene un valor del catálogo c_RegimenFiscal.", claveRegimenFiscal));
            }

            switch (rfcEmisor.Length)
            {
                case 12:
                    if (!consultaCatSat.esRegimenAcordeATipoPersona(claveRegimenFiscal, CatalogosBdSat_DAL.tipoPersona.Moral))
                    {
                        msgError += formaMsgError("CFDI33131", String.Format("La clave del campo Emisor.RegimenFiscal <{0}> debe corresponder con el tipo de Persona Moral", claveRegimenFiscal));
                    }
                    break;

                case 13:
                    if (!consultaCatSat.esRegimenAcordeATipoPersona(claveRegimenFiscal, CatalogosBdSat_DAL.tipoPersona.Fisica))
                    {
                        msgError += formaMsgError("CFDI33131", String.Format("La clave del campo Emisor.RegimenFiscal <{0}> debe corresponder con el tipo de Persona Fisica", claveRegimenFiscal));
                    }
                    break;
            }

        }
        #endregion
        /// <summary>
        /// Returns the maximum Total, in MXN, for a comprobante type. The catalog returns a general
        /// maximum and, through ref, separate salary and separation/retirement maxima. For type N,
        /// the payroll totals present decide which of these applies.
        /// </summary>
        decimal getMaximoParaTotalPorTipoComprobante(string pTipoComprobante, Boolean existeNominaTotalSueldos, Boolean existeNominaTotalSeparacionIndemnizacion, Boolean existeNominaTotalJubilacionPensionRetiro)
        {
            decimal resultado = 0;
            decimal sueldosMaximo = 0;
            decimal separacionJubMaximo = 0;

            resultado = consultaCatSat.getValorMaximoPorTipoComprobante(pTipoComprobante, ref sueldosMaximo, ref separacionJubMaximo);

            // Example for N with sueldosMaximo 100 and separacionJubMaximo 50. TotalSueldos alone
            // gives 100, and separation or retirement alone gives 50. TotalSueldos together with
            // either gives 150. With none of the three, the general maximum from the catalog is
            // kept.
            if (pTipoComprobante == "N")
            {
                if (existeNominaTotalSueldos && !existeNominaTotalJubilacionPensionRetiro && !existeNominaTotalSeparacionIndemnizacion)
                {
                    resultado = sueldosMaximo;
                }
                else
                {
                    if ((!existeNominaTotalSueldos && (existeNominaTotalSeparacionIndemnizacion || existeNominaTotalJubilacionPensionRetiro)))
                    {
                        resultado = separacionJubMaximo;
                    }
                    else
                    {
                        if (existeNominaTotalSueldos && (existeNominaTotalSeparacionIndemnizacion || existeNominaTotalJubilacionPensionRetiro))
                        {
                            resultado = sueldosMaximo + separacionJubMaximo;
                        }
                    }
                }
            }
            return resultado;
        }

        /// <summary>
        /// Rounds with the caller's midpoint mode. A negative precision throws here before
        /// Math.Round is reached; Math.Round itself also rejects more than 28 places.
        /// </summary>
        private static decimal RedondeaADecimalesMoneda(decimal value, int precision, MidpointRounding pTipoRedondeo)
        {
            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            return Math.Round(value, precision, pTipoRedondeo);
        }

        /// <summary>
        /// Checks the Comprobante root and sets Moneda, cantDecimMoneda and strTipoComprob, which
        /// the later validators depend on. It first gathers attribute values and XPath counts and
        /// sums. It then applies rules in blocks: Fecha, FormaPago, certificate, SubTotal,
        /// Descuento, Moneda and TipoCambio, Total, type-specific omissions, MetodoPago,
        /// LugarExpedicion and Confirmacion.
        /// </summary>
        void ValidaNodoComprobante()
        {
            string formaPago = null;
            bool tieneComplementoPagos;
            X509Certificate2 cerEmisor;
            string noCertificado = null;
            DateTime fhEmision = new DateTime();

            string rfcEmisor = "";
            string rfcReceptorDelCert = "";
            decimal tipoCambioMaximo = 0;
            decimal tipoCambioMinimo = 0;
            string valSubTotal = "";
            decimal sumaImportesConceptos = 0;
            string sDescuento = null;
            decimal valDescuento = 0;
            bool existeAtributoDescuento = false;
            decimal sumaDescuentosConceptos = 0;
            string sTipoCambio = null;
            string sTotal = null;
            decimal totImpRetenidosImpuestos = 0;
            decimal totImpTrasladadosImpuestos = 0;
            bool tipoCambioValido = false;
            bool totalValido = false;

            decimal valSDD;
            bool existeNominaTotalSueldos;
            bool existeNominaTotalSeparacionIndemnizacion;
            bool existeNominaTotalJubilacionPensionRetiro;
            bool existeAtributoConfirmacion;
            decimal valorMaximoPorTipoComprobante;
            decimal ComplLocal_TotDeTrasladosNum;
            decimal ComplLocal_TotDeRetencionesNum = 0;

            // FormaPago is optional, and null stands for absent in every rule that follows.
            formaPago = xmlCfdi.DocumentElement.HasAttribute("FormaPago") ?
                        xmlCfdi.DocumentElement.Attributes["FormaPago"].Value : null;
            // XmlConvert parses Fecha as an XML date-time for the certificate validity check;
            // malformed text throws a FormatException.
            fhEmision = XmlConvert.ToDateTime(xmlCfdi.DocumentElement.Attributes["Fecha"].Value);

            rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;

            if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Nombre"] != null)
            {
                string sNombreEmisor = "";
                sNombreEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Nombre"].Value;
            }

            // Moneda, SubTotal, TipoDeComprobante, Total, Certificado's neighbour NoCertificado
            // and LugarExpedicion are read without presence checks and must exist.
            Moneda = xmlCfdi.DocumentElement.Attributes["Moneda"].Value.ToString();
            // Official exchange-rate bounds are fetched only for these four codes. For every other
            // currency both bounds stay 0, and the range check further down is skipped.
            if (Moneda == "EUR" || Moneda == "JPY" || Moneda == "USD" || Moneda == "GBP")
                consultaCatSat.getTipoCambioOficialPorMoneda(Moneda, ref tipoCambioMaximo, ref tipoCambioMinimo);
            
            // The catalog's decimal count for Moneda drives every currency-decimal check;
            // esNumDecimalesCorrectoPorMoneda throws if the count is -1.
            cantDecimMoneda = consultaCatSat.getDecimalesPorMoneda(Moneda);

            valSubTotal = xmlCfdi.DocumentElement.Attributes["SubTotal"].Value.ToString();

            // Stored in the field so that ValidaNodoImpuestos and ValidaNodosConcepto can branch
            // on it later.
            strTipoComprob = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value.ToString();

            //Obtener objeto para hacer operaciones XPath
            resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/@Importe)", nms);
            sumaImportesConceptos = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
            // Concept Importes are summed unrounded and then rounded once: 10.004 + 10.004 =
            // 20.008, which gives 20.01 at two places. For I, E and N, SubTotal must equal that
            // value.
            sumaImportesConceptos = RedondeaADecimalesMoneda(sumaImportesConceptos, cantDecimMoneda, tipoRedondeo);

            ComplLocal_TotDeTrasladosNum = 0;

            sDescuento = xmlCfdi.DocumentElement.HasAttribute("Descuento") ?
                                                xmlCfdi.DocumentElement.Attributes["Descuento"].Value : null;

            if(sDescuento != null)
                valDescuento = Convert.ToDecimal(sDescuento);
            
            // Records whether any concept has a Descuento. It is used both for the sum rule and
            // for the rule that T and P must leave Descuento out.
            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/@Descuento)", nms);
            existeAtributoDescuento = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

            // The concept Descuento sum is rounded later, only in the branch that compares it.
            if (existeAtributoDescuento)
            {
                resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/@Descuento)", nms);
                sumaDescuentosConceptos = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
            }

            sTipoCambio = xmlCfdi.DocumentElement.HasAttribute("TipoCambio") ?
                                                xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value : null;

            sTotal = xmlCfdi.DocumentElement.Attributes["Total"].Value.ToString();

            // sum() over a single optional attribute gives 0 when Impuestos or the total is
            // absent, so the Total equation below simply leaves it out.
            resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosRetenidos)", nms);
            totImpRetenidosImpuestos = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;

            resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosTrasladados)", nms);
            totImpTrasladadosImpuestos = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;

            existeAtributoConfirmacion = xmlCfdi.DocumentElement.HasAttribute("Confirmacion");

            // Flags for the payroll totals that exist. They choose the maximum in
            // getMaximoParaTotalPorTipoComprobante and decide whether a maximum applies to type N
            // at all.
            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Percepciones/@TotalSueldos)", nms);
            existeNominaTotalSueldos = (resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false);


            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Percepciones/@TotalSeparacionIndemnizacion)", nms);
            existeNominaTotalSeparacionIndemnizacion = (resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false);

            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Percepciones/@TotalJubilacionPensionRetiro)", nms);
            existeNominaTotalJubilacionPensionRetiro = (resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false);

            // Presence of the pago10 Pagos complement. It forbids FormaPago and MetodoPago, and it
            // satisfies the PIP rule.
            tieneComplementoPagos = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/pago10:Pagos", nms).Count > 0;

            valorMaximoPorTipoComprobante = getMaximoParaTotalPorTipoComprobante(
                                                                    xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value,
                                                                    existeNominaTotalSueldos,
                                                                    existeNominaTotalSeparacionIndemnizacion,
                                                                    existeNominaTotalJubilacionPensionRetiro);

            // Local tax totals enter the Total equation only when an ImpuestosLocales complement
            // exists; otherwise both stay 0.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/implocal:ImpuestosLocales", nms).Count > 0)
            {
                resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/implocal:ImpuestosLocales/@TotaldeRetenciones)", nms);
                ComplLocal_TotDeRetencionesNum = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;

                resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/implocal:ImpuestosLocales/@TotaldeTraslados)", nms);
                ComplLocal_TotDeTrasladosNum = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
            }

            // Same border-rate traslado test as in ValidaNodosConcepto, applied across all
            // concepts at once. The result feeds the LugarExpedicion check.
            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[(@Impuesto='002') and (@TipoFactor='Tasa') and (@TasaOCuota='0.080000')])", nms);
            usaIvaTrasFronterizo = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

            // Here TasaOCuota is compared as a number (<=), unlike the exact text match used for
            // traslados.
            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[(@Impuesto='002') and (@TipoFactor='Tasa') and (@TasaOCuota<=0.080000)])", nms);
            usaIvaRetFronterizo = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

            #region Fecha
            // The pattern check goes through ValidaRegex; the pattern text in the message is only
            // there to show the user.
            if (!ValidaRegex.es_33_FechaEmisionValida(xmlCfdi.DocumentElement.Attributes["Fecha"].Value))
            {
                msgError += formaMsgError("CFDI33101", String.Format("El campo Fecha <{0}> no cumple con el patrón requerido <{1}>", xmlCfdi.DocumentElement.Attributes["Fecha"].Value, "[0-9]{4}-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])"));
            }            
            #endregion

            #region FormaPago
            // With a pagos complement FormaPago must be absent. A FormaPago that is present must
            // also be a catalog key, so both errors can appear together.
            if (tieneComplementoPagos && formaPago != null)
            {
                msgError += formaMsgError("CFDI33103", String.Format("Si existe el complemento para recepción de pagos el atributo FormaPago <{0}> no debe existir", formaPago));
            }

            if (formaPago != null && !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catFormaPago, formaPago))
            {
                msgError += formaMsgError("CFDI33104", String.Format("El campo FormaPago <{0}> no contiene un valor del catálogo c_FormaPago", formaPago));
            }
            #endregion

            #region Certificado
            // Certificado holds Base64 certificate bytes. A CryptographicException, a Base64
            // FormatException or any other failure, including a missing attribute, adds CFDI33105
            // and leaves cerEmisor null. The certificate rules below are then skipped.
            try
            {
                //Conversion de certificado y validaciones del mismo
                cerEmisor = new X509Certificate2(Convert.FromBase64String(xmlCfdi.DocumentElement.Attributes["Certificado"].Value));
            }
            catch (System.Security.Cryptography.CryptographicException cryptEx)
            {
                msgError += formaMsgError("CFDI33105", String.Format("El Certificado no cumple con alguno de los valores permitidos: El campo Certificado no contiene un archivo .cer válido.", cryptEx.Message));
                cerEmisor = null;
            }
            catch (Exception ex)
            {
                msgError += formaMsgError("CFDI33105", String.Format("El Certificado no cumple con alguno de los valores permitidos: El campo Certificado no contiene un archivo .cer válido.", ex.Message));
                cerEmisor = null;
            }

            if (cerEmisor != null)
            {
                // The serial taken from the certificate must be non-empty and must equal
                // NoCertificado as text.
                noCertificado = UtilsCerts.getSerieCertificado(cerEmisor);
                if (noCertificado == "" || noCertificado != xmlCfdi.DocumentElement.Attributes["NoCertificado"].Value.ToString())
                {
                    msgError += formaMsgError("CFDI33105", String.Format("El Certificado no cumple con alguno de los valores permitidos: El número de certificado registrado en el archivo <{0}> debe ser igual al registrado en el campo 'NoCertificado' <{1}>", noCertificado, xmlCfdi.DocumentElement.Attributes["NoCertificado"].Value));
                }
                // Validity is judged at the CFDI's Fecha, not at the time of validation.
                if (!UtilsCerts.esCertificadoVigenteAFechaEmision(cerEmisor, fhEmision))
                {
                    msgError += formaMsgError("CFDI33105", String.Format("El Certificado no cumple con alguno de los valores permitidos: El Certificado no es vigente para la fecha de emisión <{0}>", fhEmision));
                }
                // The owner RFC found in the certificate comes back through rfcReceptorDelCert and
                // is quoted in the message.
                if (!UtilsCerts.esCertificadoDeContribuyente(cerEmisor, rfcEmisor, ref rfcReceptorDelCert))
                {
                    msgError += formaMsgError("CFDI33105", String.Format("El Certificado no cumple con alguno de los valores permitidos: El Certificado no pertenece a <{0}> sino a <{1}>", rfcEmisor, rfcReceptorDelCert));
                }
                // Only a certificate of the CSD type is accepted.
                if (UtilsCerts.getTipoCertificado(cerEmisor) != UtilsCerts.tipoCertificado.CSD)
                {
                    msgError += formaMsgError("CFDI33105", String.Format("El Certificado no cumple con alguno de los valores permitidos: El certificado debe ser del tipo 'Certificado de Sello Digital'", ""));
                }
            }
            #endregion

            // SubTotal may have at most as many decimals as the currency allows.
            if (!(esNumDecimalesCorrectoPorMoneda(valSubTotal)))
            {
                msgError += formaMsgError("CFDI33106", String.Format("El valor del campo SubTotal <{2}> excede la cantidad de decimales que soporta la Moneda <{0}> (<{1}>)", Moneda, cantDecimMoneda, valSubTotal));
            }

            // For I, E and N, SubTotal must equal the rounded concept sum; for T and P it must be
            // zero. Any other type code is reported as unknown.
            switch (strTipoComprob)
            {
                case "I":
                case "E":
                case "N":
                    if (Convert.ToDecimal(valSubTotal) != sumaImportesConceptos)
                    {
                        msgError += formaMsgError("CFDI33107", String.Format("El TipoDeComprobante <{0}> es I, E o N, el importe registrado en el atributo SubTotal <{1}> no es igual a la suma de los importes de los conceptos registrados <{2}>", strTipoComprob, valSubTotal, sumaImportesConceptos));
                    }
                    break;

                case "T":
                case "P":
                    if (Convert.ToDecimal(valSubTotal) != 0)
                    {
                        msgError += formaMsgError("CFDI33108", String.Format("El TipoDeComprobante <{0}> es T o P y el importe registrado en el atributo SubTotal <{1}> no es igual a 0, o cero con decimales", strTipoComprob, valSubTotal));
                    }
                    break;

                default:
                    msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. TipoDeComprobante desconocido <{0}>", strTipoComprob));
                    break;
            }
            // The Comprobante Descuento must fit the currency decimals and must not exceed
            // SubTotal; equality passes.
            if (sDescuento != null)
            {
                if (!(esNumDecimalesCorrectoPorMoneda(sDescuento)))
                {
                    msgError += formaMsgError("CFDI33111", String.Format("El valor del campo Descuento <{0}> excede la cantidad de decimales que soporta la Moneda <{1}>: <{2}>", sDescuento, Moneda, cantDecimMoneda));
                }

                if (!(Convert.ToDecimal(sDescuento) <= Convert.ToDecimal(valSubTotal)))
                {
                    msgError += formaMsgError("CFDI33109", String.Format("El valor registrado en atributo Descuento <{0}> no es menor o igual que el atributo Subtotal <{1}>", sDescuento, valSubTotal));
                }
            }

            // For I, E and N, the root Descuento must exist exactly when some concept has one, and
            // it must then equal the concept Descuento sum rounded to currency decimals. Other
            // types may not have Descuento at either level.
            switch (strTipoComprob)
            {
                case "I":
                case "E":
                case "N":
                    if (existeAtributoDescuento)
                    {
                        if (sDescuento == null)
                        {
                            msgError += formaMsgError("CFDI33110", String.Format("Cuando el TipoDeComprobante <{0}> sea I, E o N y algún concepto incluya el atributo Descuento, debe existir el atributo Descuento", strTipoComprob));
                        }
                        else
                        {
                            sumaDescuentosConceptos = RedondeaADecimalesMoneda(sumaDescuentosConceptos, cantDecimMoneda, tipoRedondeo);
                            if (!(Convert.ToDecimal(sDescuento) == sumaDescuentosConceptos))
                            {
                                msgError += formaMsgError("CFDI33110", String.Format("Cuando el TipoDeComprobante <{2}> sea I, E o N y algún concepto incluya el atributo Descuento, el atributo Descuento <{0}> debe ser igual a la suma de los atributos Descuento registrados en los conceptos <{1}>", sDescuento, sumaDescuentosConceptos, strTipoComprob));
                            }
                        }
                    }
                    else
                    {
                        if (sDescuento != null)
                        {
                            msgError += formaMsgError("CFDI33110", String.Format("Cuando el TipoDeComprobante <{0}> sea I, E o N y ningun concepto incluya el atributo Descuento, no debe existir el atributo Descuento <{1}>", strTipoComprob, sDescuento));
                        }
                    }
                    break;

                default:
                    if (existeAtributoDescuento || sDescuento != null)
                    {
                        msgError += formaMsgError("CFDI33110", String.Format("El TipoDeComprobante <{0}> NO es I,E o N, y un concepto incluye el campo descuento", strTipoComprob));
                    }
                    break;
            }

            //Validar clave de moneda en catalogo de SAT  
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Moneda, Moneda))
            {
                msgError += formaMsgError("CFDI33112", String.Format("El campo Moneda <{0}> no contiene un valor del catálogo c_Moneda", Moneda));
            }

            // XXX forbids TipoCambio, and MXN allows it only as the exact text "1", so "1.00"
            // fails. Every other code requires it.
            switch (Moneda)
            {
                case "XXX":
                    if (sTipoCambio != null)
                    {
                        msgError += formaMsgError("CFDI33115", String.Format("El atributo TipoCambio <{0}> no se debe registrar cuando el campo Moneda tiene el valor <XXX>", sTipoCambio));
                    }
                    break;

                case "MXN":
                    if (sTipoCambio != null && sTipoCambio != "1")
                    {
                        msgError += formaMsgError("CFDI33113", String.Format("El campo TipoCambio <{0}> no tiene el valor <1> y la Moneda indicada es <MXN>", sTipoCambio));
                    }
                    break;

                default:
                    //Validar la no falta de TipoCambio
                    if (sTipoCambio == null)
                    {
                        msgError += formaMsgError("CFDI33114", String.Format("El campo TipoCambio se debe registrar cuando el campo Moneda <{0}> tiene un valor distinto de MXN y XXX", Moneda));
                    }
                    break;
            }

            // Payroll (type N) must be in MXN.
            if (strTipoComprob == "N" && Moneda != "MXN")
            {
                msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Si el TipoDeComprobante es N, el atributo Moneda <{0}> debe tener el valor MXN.", Moneda));
            }
            //Validar valores de TipoCambio
            if (sTipoCambio != null)
            {
                // The TipoCambio pattern is checked for any currency that has one. The range check
                // below then parses the value with Convert.ToDecimal.
                if (!(ValidaRegex.es_33_TipoCambioValido(sTipoCambio)))
                {
                    msgError += formaMsgError("CFDI33116", String.Format("El campo TipoCambio <{0}> no cumple con el patrón requerido <{1}>", sTipoCambio, "[0-9]{1,14}(.([0-9]{1,6}))?"));
                }


                // Applies only to the four codes with fetched bounds. Outside the bounds,
                // Confirmacion is required and tipoCambioValido stays false.
                if (Moneda == "EUR" || Moneda == "JPY" || Moneda == "USD" || Moneda == "GBP")
                {
                    if ((Convert.ToDecimal(sTipoCambio) < tipoCambioMinimo || Convert.ToDecimal(sTipoCambio) > tipoCambioMaximo))
                    {
                        tipoCambioValido = false;
                        if (!xmlCfdi.DocumentElement.HasAttribute("Confirmacion"))
                        {
                            msgError += formaMsgError("CFDI33117", String.Format("Cuando el valor del campo TipoCambio <{0}> se encuentre fuera de los límites establecidos (<{1}> - <{2}>), debe existir el campo Confirmacion", sTipoCambio, tipoCambioMinimo, tipoCambioMaximo));
                        }
                    }
                    else
                    {
                        tipoCambioValido = true;
                    }
                }
            }

            // Total must fit the currency decimals, and for T and P it must be zero. Both failures
            // use CFDI33196.
            if (!esNumDecimalesCorrectoPorMoneda(sTotal))
            {
                msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. El Total <{0}> debe tener hasta la cantidad de decimales que soporte la Moneda <{1}>: <{2}>", sTotal, Moneda, cantDecimMoneda));
            }

            if ((strTipoComprob == "T" || strTipoComprob == "P") && Convert.ToDecimal(sTotal) != 0)
            {
                msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Cuando el TipoDeComprobante sea T o P, el importe registrado en el atributo Total <{0}> debe ser igual a '0'", sTotal));
            }


            // Exact decimal equation: SubTotal - Descuento + TotalImpuestosTrasladados + local
            // traslados - TotalImpuestosRetenidos - local retenciones. For example, 100.00 - 10.00
            // + 14.40 - 0 = 104.40, so Total must be 104.40.
            if (Convert.ToDecimal(sTotal) != Convert.ToDecimal(valSubTotal) - valDescuento + totImpTrasladadosImpuestos + ComplLocal_TotDeTrasladosNum - totImpRetenidosImpuestos - ComplLocal_TotDeRetencionesNum)
            {
                msgError += formaMsgError("CFDI33118", String.Format("El campo Total <{0}> no corresponde con la suma del subtotal, menos los descuentos aplicables, más las contribuciones recibidas (impuestos trasladados - federales o locales, derechos, productos, aprovechamientos, aportaciones de seguridad social, contribuciones de mejoras) menos los impuestos retenidos <{1}>", sTotal, Convert.ToDecimal(valSubTotal) - valDescuento + totImpTrasladadosImpuestos + ComplLocal_TotDeTrasladosNum - totImpRetenidosImpuestos - ComplLocal_TotDeRetencionesNum));
            }

            // Converts Total to MXN for the maximum check: Total 1000 with TipoCambio 20 gives
            // 20000. Without a TipoCambio, Total is used as it is.
            if (sTipoCambio != null)
            {
                valSDD = Convert.ToDecimal(sTotal) * Convert.ToDecimal(sTipoCambio);
            }
            else
            {
                valSDD = Convert.ToDecimal(sTotal);
            }

            // Type N is exempt from the maximum when it has no payroll total; every other type is
            // compared against the maximum. Above it, Confirmacion is required, and totalValido
            // records the outcome for the final Confirmacion rule.
            if (strTipoComprob != "N" || (strTipoComprob == "N" && (existeNominaTotalSueldos || existeNominaTotalSeparacionIndemnizacion || existeNominaTotalJubilacionPensionRetiro)))
            {
                if (valSDD > valorMaximoPorTipoComprobante)
                {
                    totalValido = false;
                    if (!existeAtributoConfirmacion)
                    {
                        msgError += formaMsgError("CFDI33119", String.Format("Cuando el valor del campo Total (en MXN) <{0}> se encuentre fuera de los límites establecidos <{1}>, debe existir el campo Confirmacion", valSDD, valorMaximoPorTipoComprobante));
                    }
                }
                else
                {
                    totalValido = true;
                }
            }
            else
            {
                totalValido = true;
            }
            #region TipoComprobante

            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catTipoComprobante, strTipoComprob))
            {
                msgError += formaMsgError("CFDI33120", String.Format("El campo TipoDeComprobante <{0}> no contiene un valor del catálogo c_TipoDeComprobante", strTipoComprob));
            }


            // T, P and N must leave out CondicionesDePago and the Comprobante Impuestos.
            switch (strTipoComprob)
            {
                case "T":
                case "P":
                case "N":
                    if (xmlCfdi.DocumentElement.HasAttribute("CondicionesDePago"))
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Se debe omitir el atributo CondicionesDePago cuando el TipoDeComprobante es T, P o N", ""));
                    }
                    if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms) != null)
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Se debe omitir el elemento Impuestos cuando el TipoDeComprobante es T, P o N", ""));
                    }
                    break;

                default:
                    break;
            }

            // T and P must also leave out concept Descuento and FormaPago.
            switch (strTipoComprob)
            {
                case "T":
                case "P":
                    if (existeAtributoDescuento)
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Se debe omitir el atributo Descuento de los conceptos cuando el TipoDeComprobante es T o P", ""));
                    }
                    if (xmlCfdi.DocumentElement.HasAttribute("FormaPago"))
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. Se debe omitir los atributos FormaPago cuando el TipoDeComprobante es T o P", ""));
                    }
                    break;
            }

            // I, E and N need both FormaPago and MetodoPago.
            switch (strTipoComprob)
            {
                case "I":
                case "E":
                case "N":
                    if (formaPago == null)
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. El atributo FormaPago es requerido cuando el TipoDeComprobante es I, E o N", ""));
                    }
                    if (!(xmlCfdi.DocumentElement.HasAttribute("MetodoPago")))
                    {
                        msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. El atributo MetodoPago es requerido cuando el TipoDeComprobante es I, E o N", ""));
                    }
                    break;
            }
            #endregion

            // The MetodoPago rules apply only when it is a catalog key. PUE needs a FormaPago,
            // which must be "99" for type N, and PPD needs FormaPago "99".
            if (xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
            {
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catMetodoPago, xmlCfdi.DocumentElement.Attributes["MetodoPago"].Value))
                {
                    msgError += formaMsgError("CFDI33121", String.Format("El campo MetodoPago <{0}> no contiene un valor del catálogo c_MetodoPago", xmlCfdi.DocumentElement.Attributes["MetodoPago"].Value));
                }
                else
                {
                    switch (xmlCfdi.DocumentElement.Attributes["MetodoPago"].Value)
                    {
                        case "PUE":
                            if (formaPago == null)
                            {
                                msgError += formaMsgError("CFDI33196", String.Format("Error no identificado: En caso de que se haya recibido el pago de la contraprestación al momento de la emisión se deberá consignar la clave de la forma en que se recibió el pago.", ""));
                            }
                            else
                            {
                                if (strTipoComprob == "N" && formaPago != "99")
                                {
                                    msgError += formaMsgError("CFDI33196", String.Format("Error no identificado: En el caso de Comprobante de nomina debe existir la combinación PUE-99 (Existe PUE-{0}).", formaPago));
                                }
                            }
                            break;

                        case "PPD":
                            if (formaPago == null ||( formaPago != "99"))
                            {
                                msgError += formaMsgError("CFDI33196", String.Format("Error no identificado: En el caso de que no se reciba el pago de la contraprestación al momento de la emisión del comprobante fiscal (pago en parcialidades o diferido), los contribuyentes deberán seleccionar la clave 99 (Por definir) del catálogo c_FormaPago publicado en el Portal del SAT", ""));
                            }
                            break;
                    }
                }
            }


            // A pagos complement forbids MetodoPago, whatever its value.
            if (tieneComplementoPagos &&                
                xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
            {
                msgError += formaMsgError("CFDI33124", String.Format("Si existe el complemento para recepción de pagos en este CFDI el campo MetodoPago <{0}> no debe existir.", xmlCfdi.DocumentElement.Attributes["MetodoPago"].Value));
            }

            if(xmlCfdi.DocumentElement.HasAttribute("MetodoPago") &&
                xmlCfdi.DocumentElement.Attributes["MetodoPago"].Value == "PIP" &&
                !tieneComplementoPagos)
            {
                if(strTipoComprob == "I" || strTipoComprob == "E")
                {
                    msgError += formaMsgError("CFDI33122", String.Format("Cuando se tiene el valor PIP en el campo MetodoPago y el valor en el campo TipoDeComprobante es I ó E, el CFDI debe contener un complemento de recibo de pago", ""));
                }                
            }

            if(strTipoComprob == "T" || strTipoComprob == "P")
            {
                if(xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
                    msgError += formaMsgError("CFDI33123", String.Format("Se debe omitir el campo MetodoPago cuando el TipoDeComprobante <{0}> es T o P", strTipoComprob));
            }

            // LugarExpedicion must be a postal-code key. When any concept uses the border IVA
            // rate, it must also be a border postal code.
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_CodigoPostal, xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value))
            {
                msgError += formaMsgError("CFDI33125", String.Format("El campo LugarExpedicion <{0}>, no contiene un valor del catálogo c_CodigoPostal", xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value));
            }
            else
            {
                if(usaIvaTrasFronterizo && !consultaCatSat.esCodigoPostalFranjaFronteriza(xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value))
                {
                    msgError += formaMsgError("CFDI33196", String.Format("Error no identificado. El Código Postal <{0}> no corresponde a Franja Fronteriza", xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value));
                }
            }

            // Confirmacion is forbidden only when both the Total and the TipoCambio were judged in
            // range. tipoCambioValido is set only for the four currencies with bounds, so other
            // currencies never reach this error.
            if (totalValido)
            {
                if (tipoCambioValido && existeAtributoConfirmacion)
                {
                    msgError += formaMsgError("CFDI33126", String.Format("El campo Confirmacion no debe existir cuando los atributios TipoCambio y/o Total están dentro del rango permitido", ""));
                }
            }
        }

        /// <summary>
        /// Wraps a value as an XPath 1.0 string literal. With no apostrophe it gives 'value'; with
        /// an apostrophe but no double quote it gives "value". With both, it gives a concat() of
        /// pieces, so a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string literalXPath(string valor)
        {
            if (valor.IndexOf('\'') < 0)
                return "'" + valor + "'";
            if (valor.IndexOf('"') < 0)
                return "\"" + valor + "\"";
            return "concat('" + valor.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Counts the characters after the first '.': "12.340" gives 3, "12." gives 0, "12" gives 0
        /// and "1.2.3" gives 1. Trailing zeros count, so the result reflects the text, not the
        /// value.
        /// </summary>
        private int getLongitudDecimales(string valor)
        {
            int lDecimales = 0;

            if (valor.Split('.').Count() > 1)
            {
                lDecimales = valor.Split('.').ToList().ElementAt(1).Length;
            }
            else
            {
                lDecimales = 0;
            }
            return lDecimales;
        }
        /// <summary>
        /// True when the text has no more than cantDecimMoneda digits after the first '.'. With two
        /// decimals, "10.1" and "10" pass and "10.125" fails.
        /// </summary>
        private Boolean esNumDecimalesCorrectoPorMoneda(string valor)
        {
            // -1 is treated as an unrecognized currency, and the method throws rather than
            // returning false.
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
        /// <summary>
        /// Same test as esNumDecimalesCorrectoPorMoneda, but against an explicit maximum; -1
        /// throws.
        /// </summary>
        private Boolean esNumDecimalesCorrecto(string valor, int numDecimalesMax)
        {
            if (numDecimalesMax == -1)
            {
                throw new ArgumentOutOfRangeException("Máximo numero de decimales inválido");
            }

            if (valor.Split('.').Count() > 1)
            {
                if (valor.Split('.').ToList().ElementAt(1).Length > numDecimalesMax)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one message line: the code, " - ", the description, a period and vbCrLf. For
        /// example, CFDI33112 with its text becomes "CFDI33112 - El campo Moneda &lt;...&gt; ...."
        /// followed by the line separator.
        /// </summary>
        string formaMsgError(string codigoError, string descripcion)
        {
            return String.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }

    }
}
