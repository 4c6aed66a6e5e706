using System.Collections.Generic;
using System;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Security.Cryptography.X509Certificates;
using MiteRia.Utils;
using MiteRia.DAL;
using MiteRia.Extensiones;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// One instance wraps one document and also keeps the per-run state (type, currency, flags,
    /// messages) in fields, so every run on the instance reads and overwrites the same fields.
    /// </summary>
    public class ValidaCfdi40
    {
        /// <summary>
        /// DOM form of the comprobante; every SelectNodes and SelectSingleNode query and every
        /// attribute read goes through it. Assigned once in the constructor and never replaced
        /// afterwards.
        /// </summary>
        XmlDocument xmlCfdi = null;

        /// <summary>
        /// LINQ to XML copy of xmlCfdi, used wherever an XPath count() or sum() is needed, because
        /// XPathEvaluate returns the numeric result directly. It is a separate tree built at
        /// construction, so it holds the content as it was then.
        /// </summary>
        XDocument xDocCfdi = null;

        /// <summary>
        /// Scratch slot for the last XPathEvaluate result, shared by many methods. Each use reads
        /// it right after assigning it, so no value is meant to survive from one step to the next;
        /// for count() and sum() it holds a double that is then converted.
        /// </summary>
        object resulOperXpath = null;

        /// <summary>
        /// Namespace manager shared by the XmlDocument queries and the XDocument XPathEvaluate
        /// calls; every prefix those queries use must be registered here before any validation
        /// runs.
        /// </summary>
        XmlNamespaceManager nms = null;
        /// <summary>
        /// Builds the manager over xmlCfdi's NameTable, so it can only run after xmlCfdi is
        /// assigned. A query that uses a prefix not registered here makes the XPath engine throw
        /// instead of returning an empty result.
        /// </summary>
        void getXmlNamespaceManager()
        {
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);
            // Every path begins with cfdi:Comprobante, so only elements in this namespace are
            // found by the queries.
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
            nms.AddNamespace("implocal", "http://www.sat.gob.mx/implocal");
            nms.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
            // Both Comercio Exterior versions are registered because ObtenInformacionGeneralCfdi
            // accepts either one as the foreign-trade complement.
            nms.AddNamespace("cce11", "http://www.sat.gob.mx/ComercioExterior11");
            nms.AddNamespace("cce20", "http://www.sat.gob.mx/ComercioExterior20");
            // Used only to detect the Pagos complement, which decides the required UsoCFDI for the
            // foreign generic RFC in ValidaNodoReceptor.
            nms.AddNamespace("pago20", "http://www.sat.gob.mx/Pagos20");
            // From here down the prefixes serve the per-concept complement lookup in
            // ValidaNodosConcepto; iedu is the only one searched inside the concept's
            // ComplementoConcepto rather than under Comprobante/Complemento.
            nms.AddNamespace("iedu", "http://www.sat.gob.mx/iedu");
            nms.AddNamespace("aerolineas", "http://www.sat.gob.mx/aerolineas");
            nms.AddNamespace("donat", "http://www.sat.gob.mx/donat");
            nms.AddNamespace("divisas", "http://www.sat.gob.mx/divisas");
            nms.AddNamespace("obrasarte", "http://www.sat.gob.mx/arteantiguedades");
        }

        /// <summary>
        /// Internal form of the TipoDeComprobante letter: ObtenInformacionGeneralCfdi maps I, E, T,
        /// N and P onto these values and getStringTipoComprobante maps them back for messages and
        /// catalog lookups.
        /// </summary>
        enum ComprobanteType
        {
            Ingreso = 0,
            Egreso = 1,
            Traslado = 2,
            Pago = 3,
            Nomina = 4
        }
        /// <summary>
        /// Set by ObtenInformacionGeneralCfdi at the start of each run; almost every validator
        /// branches on it, so none of them may run before that call.
        /// </summary>
        ComprobanteType TipoComprobante;

        /// <summary>
        /// Accumulated result text: each failed rule appends one formaMsgError line. It is cleared
        /// in the constructor and again at the start of each esCfdi40ValidoReglasSAT run, so
        /// repeated runs don't mix their messages.
        /// </summary>
        string msgError = "";
        /// <summary>
        /// Decimal places allowed for Moneda, read from the catalog. It drives both the rounding in
        /// RedondeaADecimalesMonedaCfdi and the decimal-length checks; if it holds -1,
        /// esNumDecimalesCorrectoPorMoneda throws instead of returning.
        /// </summary>
        short cantDecimMoneda = 0;
        string Moneda = "";

        /// <summary>
        /// Redondeo a los valores a guardar en la cfdis40.
        /// </summary>
        MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Crea una instancia de la validación a CFDI 4.0 sobre el comprobante dado.
        /// </summary>
        /// <param name="xml">Documento Xml con el comprobante a validar.</param>
        /// <param name="pCadConex">Cadena de conexion a la base de datos que contiene catalogos sat indispensables para resolver las validaciones.</param>
        /// <param name="pTipoRedondeo">Tipo de redondeo que usarán las operaciones internas para resolver las validaciones.</param>
        public ValidaCfdi40(XmlDocument xml, string pCadConex, MidpointRounding pTipoRedondeo)
        {
            // The rounding mode is stored before any input check and affects every later
            // comparison against a rounded sum. With two currency decimals, 0.625 becomes 0.63
            // under AwayFromZero but 0.62 under ToEven, which can decide whether a SubTotal or tax
            // total matches.
            tipoRedondeo = pTipoRedondeo;
            msgError = "";
            // Invalid construction input raises a plain Exception; coded validation messages are
            // only produced later, once construction has succeeded.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido");

            // The Version attribute must exist and equal the exact string 4.0; any other value
            // throws here rather than producing a coded message.
            if (!xml.DocumentElement.HasAttribute("Version"))
                throw new Exception("Imposible determinar la versión del CFDI.");

            // The comparison is textual, so only the literal 4.0 passes.
            if (xml.DocumentElement.Attributes["Version"].Value != "4.0")
                throw new Exception("Versión de Cfdi no soportada para validación de Cfdi 4.0. <" + xml.DocumentElement.Attributes["Version"].Value + ">");

            // The catalog gateway is built with the connection string and the document's Fecha,
            // parsed with Convert.ToDateTime, so its lookups are made for the emission date.
            consultaCatSat40 = new Catalogos40BdSAT_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));

            // Order matters: xmlCfdi must be set before the XDocument copy is loaded from it and
            // before getXmlNamespaceManager reads its NameTable.
            xmlCfdi = xml;
            // XmlNodeReader streams the existing DOM into a new XDocument, giving the
            // XPathEvaluate calls their own tree with the same content and namespaces.
            xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));
            getXmlNamespaceManager();
        }

        /// <summary>
        /// True when a Comercio Exterior complement of either version is present; read by the
        /// Exportacion, Receptor and InformacionAduanera rules.
        /// </summary>
        bool existeComplComExt = false;

        /// <summary>
        /// True when any concept has an IVA (Impuesto 002) Traslado with TipoFactor Tasa and
        /// TasaOCuota 0.080000; makes ValidaNodoComprobante require a LugarExpedicion inside the
        /// Franja Fronteriza.
        /// </summary>
        bool usaIvaTrasFronterizo = false;

        DateTime fechaCfdi;

        /// <summary>
        /// True when Complemento holds a pago20:Pagos element; only ValidaNodoReceptor reads it.
        /// </summary>
        bool existeComplPagos = false;


        /// <summary>
        /// Catalog gateway created in the constructor; every catalog key, range, limit and decimal
        /// lookup in this class goes through it.
        /// </summary>
        Catalogos40BdSAT_DAL consultaCatSat40;

        /// <summary>
        /// Runs the whole rule set and returns true only when no rule added a message; strMsgError
        /// receives the accumulated text in both cases. Exceptions from the preparation step, such
        /// as an unknown TipoDeComprobante, or from unparseable numbers propagate to the caller
        /// instead of becoming messages.
        /// </summary>
        public bool esCfdi40ValidoReglasSAT(ref string strMsgError)
        {
            // Clearing first lets the same instance be validated again without carrying old
            // messages into the new result.
            msgError = "";

            // Must run first: it sets TipoComprobante, Moneda, cantDecimMoneda, the complement
            // flags and fechaCfdi that every validator below depends on.
            ObtenInformacionGeneralCfdi();

            //nodo comprobante
            ValidaNodoComprobante();

            //nodo informacionglobal
            if (TipoComprobante != ComprobanteType.Nomina)
            {
                // Nómina documents skip the InformacionGlobal rules; for every other type, the
                // presence or absence of that node is checked against the receptor's RFC and name.
                ValidaInformacionGlobal();
            }

            //nodo cfdirelacionados
            ValidaCfdiRelacionados();

            //nodo emisor
            ValidaNodoEmisor();

            //nodo receptor
            ValidaNodoReceptor();

            //nodo conceptos
            ValidaNodosConcepto();

            //nodo impuestos
            ValidaNodoImpuestos();

            // The ref parameter gets the full multi-line text, one line per failed rule, in the
            // order the validators ran.
            strMsgError = msgError;
            // Validity is defined solely by an empty message string, so any rule that appends text
            // makes the document invalid.
            return msgError == "";
        }

        /// <summary>
        /// Obtiene toda la información general del CFDI que requieran validaciones SAT.
        /// </summary>
        private void ObtenInformacionGeneralCfdi()
        {   //obtenemos información importante.
            // Only the five letters below are accepted; any other value throws
            // NotSupportedException, which escapes the public method instead of being reported as
            // a coded message.
            switch (xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value.ToString())
            {
                case "I": { TipoComprobante = ComprobanteType.Ingreso; break; }
                case "E": { TipoComprobante = ComprobanteType.Egreso; break; }
                case "T": { TipoComprobante = ComprobanteType.Traslado; break; }
                case "N": { TipoComprobante = ComprobanteType.Nomina; break; }
                case "P": { TipoComprobante = ComprobanteType.Pago; break; }
                default:
                    { throw new NotSupportedException(); }
            }
            // The currency is read and its decimal count looked up here, before Moneda itself is
            // checked against c_Moneda in ValidaNodoComprobante.
            Moneda = xmlCfdi.DocumentElement.Attributes["Moneda"].Value.ToString();
            // This count governs all currency rounding and decimal-length checks for the rest of
            // the run.
            cantDecimMoneda = consultaCatSat40.getDecimalesPorMoneda(Moneda);

            // Version 1.1 of the complement is looked for first; version 2.0 is searched only when
            // 1.1 is absent, and either one sets the same flag.
            existeComplComExt = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms).Count > 0;
            if (!existeComplComExt)
            {
                existeComplComExt = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior", nms).Count > 0;
            }
            // Presence check only; the contents of the Pagos complement are not examined anywhere
            // in this class.
            existeComplPagos = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/pago20:Pagos", nms).Count > 0;

            // Counts IVA traslados at Tasa 0.080000 across all concepts. XPath count() yields a
            // double, hence the null test and integer conversion on the next line.
            resulOperXpath = xDocCfdi.XPathEvaluate(@"count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[(@Impuesto='002') and (@TipoFactor='Tasa') and (@TasaOCuota='0.080000')])", nms);

            // A single matching concept is enough to set the flag for the whole document.
            usaIvaTrasFronterizo = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

            // XmlConvert parses the ISO-style Fecha for the date rules; the constructor parsed the
            // same attribute separately with Convert.ToDateTime for the catalog.
            fechaCfdi = XmlConvert.ToDateTime(xmlCfdi.DocumentElement.Attributes["Fecha"].Value);
        }

        /// <summary>
        /// Valida el nodo comprobante del documento cfdi 4.0.
        /// </summary>
        private void ValidaNodoComprobante()
        {
            //COMPROBANTE - formapago (0..1)
            string FormaPago = xmlCfdi.DocumentElement.HasAttribute("FormaPago") ? xmlCfdi.DocumentElement.Attributes["FormaPago"].Value : null;

            //COMPROBANTE - certificado
            X509Certificate2 x509Cer;
            // The certificate rules need the serial read from the certificate (numCertificado),
            // the emission date and the issuer RFC, all gathered here before any rule runs.
            string numCertificado = null;
            DateTime fechaEmision = XmlConvert.ToDateTime(xmlCfdi.DocumentElement.Attributes["Fecha"].Value); //está validado por esquema
            // Emisor/@Rfc is read directly with .Value, so the Emisor element and its Rfc must
            // exist; it is passed to the ownership check on the certificate.
            string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
            // Filled through ref by esCertificadoDeContribuyente so the message can name the party
            // the certificate actually belongs to.
            string nombreDelContribuyente = "";

            //COMPROBANTE - subtotal
            string subTotalStr = xmlCfdi.DocumentElement.Attributes["SubTotal"].Value.ToString();
            decimal subTotalSumaConcept = 0;

            // XPath sum() adds every concept Importe as a double.
            resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/@Importe)", nms);
            // Formatting to six decimals before converting removes binary noise from the double
            // sum: 10.10 + 20.205 is printed as 30.305000 and converts to exactly 30.305.
            subTotalSumaConcept = resulOperXpath != null ? Convert.ToDecimal(String.Format("{0:#.000000}", resulOperXpath)) : 0;
            // Rounded to the currency's decimals with the chosen mode: with two decimals, 30.305
            // becomes 30.31 under AwayFromZero, and for I, E and N the SubTotal must then equal
            // that value exactly.
            subTotalSumaConcept = RedondeaADecimalesMonedaCfdi(subTotalSumaConcept);


            //COMPROBANTE - Descuento
            string DescuentoStr = xmlCfdi.DocumentElement.HasAttribute("Descuento") ? xmlCfdi.DocumentElement.Attributes["Descuento"].Value : null;

            //DescuentoSumaConcepto
            bool existeDescuentoEnAlgunConcepto = false;
            // Concept discounts are summed only when at least one exists; whether one exists
            // decides later if the comprobante Descuento is required or forbidden. The sum stays
            // unrounded until the I/E/N branch below.
            decimal DescuentoSumaConceptos = 0;
            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/@Descuento)", nms);
            existeDescuentoEnAlgunConcepto = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;
            if (existeDescuentoEnAlgunConcepto)
            {
                resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/@Descuento)", nms);
                DescuentoSumaConceptos = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
            }

            //COMPROBANTE - TipoCambio
            string TipoCambioStr = xmlCfdi.DocumentElement.HasAttribute("TipoCambio") ? xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value : null;
            // Official range for the exchange rate, filled only for EUR, JPY, USD and GBP; for
            // other currencies both limits remain 0.
            decimal TipoCambioMinPerm = 0;
            decimal TipoCambioMaxPerm = 0;
            // Starts false and becomes true when TipoCambio is absent or inside the official
            // range; together with totalEsValido2 it decides whether Confirmacion is reported as
            // unnecessary at the end.
            bool cumpleConLimiteTipoCamToleranciaPerm = false;

            //COMPROBANTE - Total
            bool totalEsValido2 = false;
            string totalStr = xmlCfdi.DocumentElement.Attributes["Total"].Value.ToString();
            // Descuento defaults to 0 when absent so it can enter the Total formula directly.
            decimal DescuentoNum = string.IsNullOrEmpty(DescuentoStr) ? 0 : Convert.ToDecimal(DescuentoStr);

            //COMPROBANTE - Impuestos
            resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosRetenidos)", nms);
            decimal Impuestos_TotalImpRetenidosNum = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
            resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosTrasladados)", nms);
            decimal Impuestos_TotalImpTrasladadosNum = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;

            // Local-tax totals from the implocal complement; they stay 0 unless that complement
            // exists and enter the Total formula beside the federal traslados and retenciones.
            decimal ComplLocal_TotDeTrasladosNum = 0;
            decimal ComplLocal_TotDeRetencionesNum = 0;

            if (xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/implocal:ImpuestosLocales", nms).Count > 0)
            {
                resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/implocal:ImpuestosLocales/@TotaldeRetenciones)", nms);
                // Local totals are rounded to the currency decimals before use, unlike the federal
                // totals above.
                ComplLocal_TotDeRetencionesNum = resulOperXpath != null ? RedondeaADecimalesMonedaCfdi(Convert.ToDecimal(resulOperXpath)) : 0;
                resulOperXpath = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/implocal:ImpuestosLocales/@TotaldeTraslados)", nms);
                ComplLocal_TotDeTrasladosNum = resulOperXpath != null ? RedondeaADecimalesMonedaCfdi(Convert.ToDecimal(resulOperXpath)) : 0;
            }

            //VALIDACIONES PARA DOCUMENTO
            //VALIDA FECHA DE EMISIÓN:
            if (!ValidaRegex.es_33_FechaEmisionValida(xmlCfdi.DocumentElement.Attributes["Fecha"].Value))
            {
                // The pattern shown in the message is only text for the reader; the actual test is
                // ValidaRegex.es_33_FechaEmisionValida.
                msgError += formaMsgError("CFDI40101", string.Format("El campo Fecha <{0}> no cumple con el patrón requerido <{1}>", xmlCfdi.DocumentElement.Attributes["Fecha"].Value, "(20[1-9][0-9])-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])"));
            }
            //VALIDA FORMA DE PAGO:
            if (TipoComprobante == ComprobanteType.Traslado || TipoComprobante == ComprobanteType.Nomina || TipoComprobante == ComprobanteType.Pago)
            {//si existe
                if (existeAtributo(xmlCfdi.DocumentElement, "FormaPago"))
                {
                    msgError += formaMsgError("CFDI40103", string.Format("Si existe el tipo de comprobante T, N o P el campo FormaPago no debe existir."));
                }
            }
            else
            {
                if (!existeAtributo(xmlCfdi.DocumentElement, "FormaPago"))
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado: Si existe el tipo de comprobante I o E, el campo FormaPago debe existir."));
                }
            }
            // The catalog test runs whenever FormaPago exists, so a T, N or P document with an
            // unknown FormaPago gets both the presence message and the catalog message.
            if (existeAtributo(xmlCfdi.DocumentElement, "FormaPago") && !consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_FormaPago, FormaPago))
            {
                msgError += formaMsgError("CFDI40104", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "FormaPago", FormaPago));
            }
            // With MetodoPago PPD, FormaPago must be exactly 99; a missing FormaPago also fails
            // because it is null here. The METODOPAGO block further down reports the same
            // condition again under CFDI40999 when PPD is in the catalog.
            if (existeAtributo(xmlCfdi.DocumentElement, "MetodoPago") && getValorAtributo(xmlCfdi.DocumentElement, "MetodoPago") == "PPD")
            {
                if (FormaPago == null || FormaPago != "99")
                {
                    msgError += formaMsgError("CFDI40105", String.Format("El campo {0} <{1}> no contiene el valor <99> (Para {2} <{3}>)", "FormaPago", FormaPago, "MetodoPago", getValorAtributo(xmlCfdi.DocumentElement, "MetodoPago")));
                }
            }

            //VALIDA CERTIFICADO:
            //--certificado, nocertificado y vigente a la fecha de emisión.
            if (getValorAtributo(xmlCfdi.DocumentElement, "NoCertificado") != "00000000000000000000")
            {
                // Certificate rules run unless NoCertificado equals the literal twenty-zero
                // string. Any exception while reading, decoding or parsing Certificado records
                // CFDI40106 and leaves x509Cer null, so the dependent checks below are skipped.
                try
                {
                    // The attribute holds the certificate as base64 text; it is decoded to DER
                    // bytes and parsed into an X509Certificate2.
                    x509Cer = new X509Certificate2(Convert.FromBase64String(xmlCfdi.DocumentElement.Attributes["Certificado"].Value));
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    msgError += formaMsgError("CFDI40106", string.Format("El Certificado no cumple con alguno de los valores permitidos: El campo Certificado no contiene un archivo .cer válido."));
                    x509Cer = null;
                }
                catch (Exception ex)
                {
                    msgError += formaMsgError("CFDI40106", string.Format("El Certificado no cumple con alguno de los valores permitidos: El campo Certificado no contiene un archivo .cer válido."));
                    x509Cer = null;
                }

                // Four independent checks follow, each adding its own CFDI40106 line: serial
                // equals NoCertificado, validity on the emission date, ownership by the Emisor
                // RFC, and certificate type CSD.
                if (x509Cer != null)
                {
                    numCertificado = UtilsCerts.getSerieCertificado(x509Cer);
                    // An empty serial returned from the certificate always fails, whatever
                    // NoCertificado holds.
                    if (numCertificado == "" || numCertificado != getValorAtributo(xmlCfdi.DocumentElement, "NoCertificado"))
                    {
                        msgError += formaMsgError("CFDI40106", string.Format("El Certificado no cumple con alguno de los valores permitidos: El número de certificado registrado en el archivo <{0}> debe ser igual al registrado en el campo 'NoCertificado' <{1}>", numCertificado, getValorAtributo(xmlCfdi.DocumentElement, "NoCertificado")));
                    }
                    if (!UtilsCerts.esCertificadoVigenteAFechaEmision(x509Cer, fechaEmision))
                    {
                        msgError += formaMsgError("CFDI40106", string.Format("El Certificado no cumple con alguno de los valores permitidos: El Certificado no es vigente para la fecha de emisión <{0}>", fechaEmision));
                    }
                    if (!UtilsCerts.esCertificadoDeContribuyente(x509Cer, rfcEmisor, ref nombreDelContribuyente))
                    {
                        msgError += formaMsgError("CFDI40106", string.Format("El Certificado no cumple con alguno de los valores permitidos: El Certificado no pertenece a <{0}> sino a <{1}>", rfcEmisor, nombreDelContribuyente));
                    }
                    if (UtilsCerts.getTipoCertificado(x509Cer) != UtilsCerts.tipoCertificado.CSD)
                    {
                        msgError += formaMsgError("CFDI40106", string.Format("El Certificado no cumple con alguno de los valores permitidos: El certificado debe ser del tipo 'Certificado de Sello Digital'"));
                    }
                }
            }
            //VALIDA SUBTOTAL:
            if (!esNumDecimalesCorrectoPorMoneda(subTotalStr))
            {
                // Only the maximum number of decimals is enforced: with two allowed, 100, 100.1
                // and 100.10 pass while 100.125 fails.
                msgError += formaMsgError("CFDI40107", string.Format("El valor del campo {0} <{3}> excede la cantidad de decimales que soporta la Moneda <{1}> (<{2}>)", "SubTotal", Moneda, cantDecimMoneda, subTotalStr));
            }
            // I, E and N compare SubTotal with the rounded concept sum; T and P require SubTotal
            // to be zero.
            switch (TipoComprobante)
            {
                case ComprobanteType.Ingreso:
                case ComprobanteType.Egreso:
                case ComprobanteType.Nomina:
                    {
                        // Exact decimal comparison: 30.31 and 30.310 are equal as decimals, so
                        // trailing zeros don't matter, but 30.30 against 30.31 fails.
                        if (Convert.ToDecimal(subTotalStr) != subTotalSumaConcept)
                        {
                            msgError += formaMsgError("CFDI40108", string.Format("El TipoDeComprobante <{0}> es I, E o N, el importe registrado en el atributo {2} <{1}> no es igual al redondeo de la suma de los importes de los conceptos registrados <{3}>", getStringTipoComprobante(), subTotalStr, "SubTotal", subTotalSumaConcept));
                        }
                        break;
                    }
                case ComprobanteType.Traslado:
                case ComprobanteType.Pago:
                    {
                        // Any written form of zero passes, such as 0 or 0.00.
                        if (Convert.ToDecimal(subTotalStr) != 0)
                        {
                            msgError += formaMsgError("CFDI40109", string.Format(@"El TipoDeComprobante <{0}> es T o P y el importe registrado en el atributo {2} <{1}> no es igual a 0, o cero con decimales", getStringTipoComprobante(), subTotalStr, "SubTotal"));
                        }
                        break;
                    }
                default:
                    {
                        msgError += formaMsgError("CFDI40999", string.Format(@"Error no clasificado. TipoDeComprobante desconocido <{0}>", getStringTipoComprobante()));
                        break;
                    }
            }
            //VALIDA DESC:
            if (DescuentoStr != null)
            {
                // Descuento above SubTotal fails; an equal value is allowed.
                if (!(Convert.ToDecimal(DescuentoStr) <= Convert.ToDecimal(subTotalStr)))
                {
                    msgError += formaMsgError("CFDI40110", string.Format("El valor registrado en atributo {2} <{0}> no es menor o igual que el atributo {3} <{1}>", DescuentoStr, subTotalStr, "Descuento", "Subtotal"));
                }
                // Same currency-decimal rule as SubTotal.
                if (!(esNumDecimalesCorrectoPorMoneda(DescuentoStr)))
                {
                    msgError += formaMsgError("CFDI40112", string.Format("El valor del campo {2} <{0}> excede la cantidad de decimales que soporta la Moneda <{1}>: <{3}>", DescuentoStr, Moneda, "Descuento", cantDecimMoneda));
                }
            }
            // Second switch over the type: I, E and N tie the comprobante Descuento to the concept
            // discounts, while T and P forbid discounts at either level.
            switch (TipoComprobante)
            {
                case ComprobanteType.Ingreso:
                case ComprobanteType.Egreso:
                case ComprobanteType.Nomina:
                    {   //deberá existir el campo Descuento en comprobante el cual
                        //debe corresponder con la suma de descuentos de los conceptos
                        if (existeDescuentoEnAlgunConcepto)
                        {   //debe existir el campo descuento en comprobante.
                            // Some concept carries Descuento but the comprobante does not.
                            if (DescuentoStr == null)
                            {
                                msgError += formaMsgError("CFDI40111", string.Format("El TipoDeComprobante <{0}> no es I,E o N, y un concepto incluye el campo descuento. (Debe existir el atributo {1})", getStringTipoComprobante(), "Descuento"));
                            }
                            else
                            {//validamos que la suma de descuentos de conceptos = desc comprobante.
                                // The concept sum is rounded only now, with the configured mode,
                                // and compared exactly: concept discounts 0.125 and 0.50 sum to
                                // 0.625, which must appear as 0.63 under AwayFromZero or 0.62
                                // under ToEven.
                                DescuentoSumaConceptos = RedondeaADecimalesMonedaCfdi(DescuentoSumaConceptos);
                                if (Convert.ToDecimal(DescuentoStr) != DescuentoSumaConceptos)
                                {
                                    msgError += formaMsgError("CFDI40111", string.Format("El TipoDeComprobante <{2}> no es I, E o N y un concepto incluye el campo Descuento. (El atributo {3} <{0}> debe ser igual a la suma de los atributos Descuento registrados en los conceptos <{1}>)", DescuentoStr, DescuentoSumaConceptos, getStringTipoComprobante(), "Descuento"));
                                }
                            }
                        }
                        else
                        {   //si no existe descuento en ningún concepto entonces no puede existir
                            //el campo descuento en comprobante.
                            if (DescuentoStr != null)
                            {
                                msgError += formaMsgError("CFDI40111", string.Format("El TipoDeComprobante <{0}> no es I,E o N, y un concepto incluye el campo descuento. (Ningun concepto incluye Descuento, no debe existir el atributo {2} <{1}>)", getStringTipoComprobante(), DescuentoStr, "Descuento"));
                            }
                        }
                        break;
                    }
                case ComprobanteType.Traslado:
                case ComprobanteType.Pago:
                default:
                    {   //ningún concepto.descuento puede existir.
                        // Either a concept discount or a comprobante Descuento triggers the single
                        // T/P message.
                        if (existeDescuentoEnAlgunConcepto || DescuentoStr != null)
                        {
                            msgError += formaMsgError("CFDI40111", string.Format("El TipoDeComprobante <{0}> NO es I, E o N, y un concepto incluye el campo descuento", getStringTipoComprobante()));
                        }
                        break;
                    }

            }
            //VALIDA MONEDA:
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Moneda, Moneda))
            {
                // Catalog test for Moneda; the decimal count was already taken from the catalog in
                // ObtenInformacionGeneralCfdi.
                msgError += formaMsgError("CFDI40113", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "Moneda", Moneda));
            }
            // TipoCambio presence depends on the currency: MXN allows it only as the exact string
            // 1, XXX forbids it, and every other currency requires it.
            switch (Moneda)
            {
                case "MXN":
                    {
                        // Compared as text, so 1.0 or 1.000000 is reported here although
                        // numerically equal to 1.
                        if (TipoCambioStr != null && TipoCambioStr != "1")
                        {
                            msgError += formaMsgError("CFDI40114", string.Format("El campo {2} <{0}> no tiene el valor <{3}> y la {1} indicada es <{4}>", TipoCambioStr, "Moneda", "TipoCambio", 1, "MXN"));
                        }
                        break;
                    }
                case "XXX":
                    {
                        // XXX rejects TipoCambio in any form, including 1.
                        if (TipoCambioStr != null)
                        {
                            msgError += formaMsgError("CFDI40116", string.Format("El campo {0} <{1}> no se debe registrar cuando el campo {2} tiene el valor <{3}>", "TipoCambio", TipoCambioStr, "Moneda", "XXX"));
                        }
                        break;
                    }
                default:
                    {
                        // Missing TipoCambio for a currency other than MXN or XXX.
                        if (TipoCambioStr == null)
                        {
                            msgError += formaMsgError("CFDI40115", string.Format("El campo TipoCambio se debe registrar cuando el campo {1} <{2}> tiene un valor distinto de MXN y XXX", "TipoCambio", "Moneda", Moneda));
                        }
                        break;
                    }
            }
            // Pattern and range checks apply only when TipoCambio exists; an absent TipoCambio
            // counts as within tolerance in the else branch.
            if (TipoCambioStr != null)
            {
                // Pattern check delegated to ValidaRegex; the pattern in the message is only shown
                // text.
                if (!ValidaRegex.es_CFDI40_TipoCambioValido(TipoCambioStr))
                {
                    msgError += formaMsgError("CFDI40117", string.Format("El campo {0} <{1}> no cumple con el patrón requerido <{2}>", "TipoCambio", TipoCambioStr, "[0-9]{1,18}(.[0-9]{1,6})?"));
                }
                // Only these four currencies get an official range lookup. Other currencies with
                // TipoCambio skip the range test and leave cumpleConLimiteTipoCamToleranciaPerm
                // false, so the final Confirmacion rule never reports Confirmacion for them.
                if (Moneda == "EUR" || Moneda == "JPY" || Moneda == "USD" || Moneda == "GBP")
                {
                    // Note the argument order: the maximum comes back through the first ref, the
                    // minimum through the second.
                    consultaCatSat40.getTipoCambioOficialPorMoneda(Moneda, ref TipoCambioMaxPerm, ref TipoCambioMinPerm);
                    // Bounds are inclusive; a rate outside them is accepted only when Confirmacion
                    // exists, and the flag is cleared either way.
                    if (Convert.ToDecimal(TipoCambioStr) < TipoCambioMinPerm || Convert.ToDecimal(TipoCambioStr) > TipoCambioMaxPerm)
                    {
                        cumpleConLimiteTipoCamToleranciaPerm = false;
                        if (!xmlCfdi.DocumentElement.HasAttribute("Confirmacion"))
                        {
                            msgError += formaMsgError("CFDI40118", string.Format("Cuando el valor del campo {0} <{1}> se encuentre fuera de los límites establecidos (<{2}> - <{3}>), debe existir el campo {4}", "TipoCambio", TipoCambioStr, TipoCambioMinPerm, TipoCambioMaxPerm, "Confirmacion"));
                        }
                    }
                    else
                    {
                        cumpleConLimiteTipoCamToleranciaPerm = true;
                    }
                }
            }
            else
            {
                // No TipoCambio means nothing to confirm for the exchange rate.
                cumpleConLimiteTipoCamToleranciaPerm = true;
            }

            //VALIDA TOTAL:
            if (!esNumDecimalesCorrectoPorMoneda(totalStr))
            {
                // Total follows the same decimal limit as SubTotal and Descuento, under an
                // unclassified code.
                msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. El {1} <{0}> debe tener hasta la cantidad de decimales que soporte la {2} <{3}>: <{4}>", totalStr, "Total", "Moneda", Moneda, cantDecimMoneda));
            }
            // T and P must have a Total of zero, in addition to the general formula below.
            if (TipoComprobante == ComprobanteType.Traslado || TipoComprobante == ComprobanteType.Pago)
            {
                if (Convert.ToDecimal(totalStr) != 0)
                {
                    msgError += formaMsgError("CFDI40999", string.Format(@"Error no clasificado. Cuando el {0} sea T o P, el importe registrado en el atributo {1} <{2}> debe ser igual a '0'", "TipoDeComprobante", "Total", totalStr));
                }
            }
            // Total must equal SubTotal − Descuento + federal traslados + local traslados −
            // federal retenciones − local retenciones, compared exactly. Example: 1000.00 − 100.00
            // + 144.00 + 0 − 10.00 − 0 = 1034.00, so Total 1034.00 passes while 1034.01 fails.
            if (Convert.ToDecimal(totalStr) !=
                ((Convert.ToDecimal(subTotalStr) -
                    DescuentoNum +
                    Impuestos_TotalImpTrasladadosNum
                    + ComplLocal_TotDeTrasladosNum)
                    - Impuestos_TotalImpRetenidosNum
                    - ComplLocal_TotDeRetencionesNum
                    ))
            {
                // The message shows the expected value computed from the same formula.
                msgError += formaMsgError("CFDI40119", string.Format("El campo {0} <{1}> no corresponde con la suma del subtotal, menos los descuentos aplicables, más las contribuciones recibidas (impuestos trasladados - federales o locales, derechos, productos, aprovechamientos, aportaciones de seguridad social, contribuciones de mejoras) menos los impuestos retenidos <{2}>", "Total", totalStr, Convert.ToDecimal(subTotalStr) - DescuentoNum + Impuestos_TotalImpTrasladadosNum + ComplLocal_TotDeTrasladosNum - Impuestos_TotalImpRetenidosNum - ComplLocal_TotDeRetencionesNum));
            }

            var Total_enMXN = new decimal();
            // These three Nómina flags only change which ceiling
            // getMaximoParaTotalPorTipoComprobante picks; each is true when the attribute appears
            // under nomina12:Percepciones.
            bool existe_NominaTotalSueldos = false;
            bool existe_NominaTotalSeparacionIndemnizacion = false;
            bool existe_NominaTotalJubilacionPensionRetiro = false;
            resulOperXpath = xDocCfdi.XPathEvaluate(@"count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Percepciones/@TotalSueldos)", nms);
            existe_NominaTotalSueldos = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;
            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Percepciones/@TotalSeparacionIndemnizacion)", nms);
            existe_NominaTotalSeparacionIndemnizacion = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;
            resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Percepciones/@TotalJubilacionPensionRetiro)", nms);
            existe_NominaTotalJubilacionPensionRetiro = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

            //Validamos que total sea igual a total en MXN
            if (TipoCambioStr != null)
            {
                // Total is converted to MXN for the ceiling test: Total 100.00 with TipoCambio
                // 17.5 gives 1750.000. Without TipoCambio (MXN or XXX) Total is used as is.
                Total_enMXN = Convert.ToDecimal(totalStr) * Convert.ToDecimal(TipoCambioStr);
            }
            else
            {
                Total_enMXN = Convert.ToDecimal(totalStr);
            }
            // Only I, E and N have a ceiling; T and P are treated as within range.
            if (TipoComprobante == ComprobanteType.Ingreso || TipoComprobante == ComprobanteType.Egreso || TipoComprobante == ComprobanteType.Nomina)
            {   //validamos total vs monto máximo para el tipo de comprobante
                //(total)
                decimal Total_MaximoEnMXN;
                // The ceiling comes from the catalog for the document's type letter, adjusted for
                // Nómina by which percepción totals are present.
                Total_MaximoEnMXN = getMaximoParaTotalPorTipoComprobante(existe_NominaTotalSueldos, existe_NominaTotalSeparacionIndemnizacion, existe_NominaTotalJubilacionPensionRetiro);

                // Exceeding the ceiling is tolerated only when Confirmacion exists, mirroring the
                // exchange-rate rule.
                if (Total_enMXN > Total_MaximoEnMXN)
                {
                    totalEsValido2 = false;
                    if (!existeAtributo(xmlCfdi.DocumentElement, "Confirmacion"))
                    {
                        msgError += formaMsgError("CFDI40120", string.Format("Cuando el valor del campo {0} (en MXN) <{1}> se encuentre fuera de los límites establecidos <{2}>, debe existir el campo {3}", "Total", Total_enMXN, Total_MaximoEnMXN, "Confirmacion"));
                    }
                }
                else
                {
                    totalEsValido2 = true;
                }
            }
            else
            {
                // T and P never fail the ceiling, so they never block the Confirmacion rule at the
                // end.
                totalEsValido2 = true;
            }

            //VALIDA TIPO DE COMPROBANTE:
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoDeComprobante, getStringTipoComprobante()))
            {
                // The letter is derived from TipoComprobante, so this only repeats the five
                // accepted values against the catalog.
                msgError += formaMsgError("CFDI40121", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "TipoDeComprobante", getStringTipoComprobante()));
            }
            // T, P and N forbid CondicionesDePago and the comprobante Impuestos element; N also
            // forbids FormaPago, which the FormaPago block above already reports.
            if (TipoComprobante == ComprobanteType.Traslado || TipoComprobante == ComprobanteType.Pago || TipoComprobante == ComprobanteType.Nomina)
            {   //se debe omitir CondicionesDePago si T,P o N en comprobante.
                if (xmlCfdi.DocumentElement.HasAttribute("CondicionesDePago"))
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. Se debe omitir el atributo {0} cuando el TipoDeComprobante es T, P o N", "CondicionesDePago"));
                }
                // ValidaNodoImpuestos checks the same element again, together with concept-level
                // Impuestos, under CFDI40201.
                if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms) != null)
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. Se debe omitir el elemento {0} cuando el TipoDeComprobante es T, P o N", "Impuestos"));
                }
                // Nómina only: a second, unclassified report for FormaPago.
                if (TipoComprobante == ComprobanteType.Nomina && xmlCfdi.DocumentElement.HasAttribute("FormaPago"))
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. No debe existir el campo {0} cuando el campo {1} es <{2}> (Nómina)", "FormaPago", "TipoDeComprobante", "N"));
                }
            }
            // T and P repeat the discount and payment-attribute prohibitions under unclassified
            // codes, so one problem can produce several lines.
            if (TipoComprobante == ComprobanteType.Traslado || TipoComprobante == ComprobanteType.Pago)
            {   //se debe omitir descuento si T o P.
                if (existeDescuentoEnAlgunConcepto)
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. Se debe omitir el atributo {0} de los conceptos cuando el TipoDeComprobante es T o P", "Descuento"));
                }
                // Either attribute alone triggers this message.
                if (xmlCfdi.DocumentElement.HasAttribute("FormaPago") || xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. Se debe omitir los atributos {0} y {1} cuando el TipoDeComprobante es T o P", "FormaPago", "MetodoPago"));
                }
            }

            //VALIDA EXPORTACION:
            string exportacionStr = getValorAtributo(xmlCfdi.DocumentElement, "Exportacion");
            // Exportacion is checked against the catalog first; 02 then requires the foreign-trade
            // complement, while 01 and 03 forbid it. Other catalog values are not tied to the
            // complement.
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Exportacion, exportacionStr))
            {
                msgError += formaMsgError("CFDI40123", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "Exportacion", exportacionStr));
            }
            // The catalog result doesn't stop this test, so an unknown Exportacion is still
            // compared with 02, 01 and 03.
            if (exportacionStr == "02" && !existeComplComExt)
            {
                msgError += formaMsgError("CFDI40122", string.Format("El campo {0} contiene el valor <{1}>, el CFDI debe contener el complemento para Comercio Exterior.", "Exportacion", "02"));
            }
            // Exportacion values 01 and 03 each forbid the complement.
            if (exportacionStr == "01" || exportacionStr == "03")
            {   //no debe existir complemento de comex.
                if (existeComplComExt)
                {
                    msgError += formaMsgError("CFDI40222", string.Format("El complemento de Comercio Exterior no debe existir cuando el campo {0} contenga un valor igual  a <{1}> o <{2}> del catálogo de CFDI c_{0}.", "Exportacion", "01", "03"));
                }
            }

            //VALIDA METODOPAGO:
            if (existeAtributo(xmlCfdi.DocumentElement, "MetodoPago"))
            {
                // exportacionStr is reused to hold MetodoPago here and LugarExpedicion further
                // down.
                exportacionStr = getValorAtributo(xmlCfdi.DocumentElement, "MetodoPago");
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_MetodoPago, exportacionStr))
                {
                    msgError += formaMsgError("CFDI40124", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "MetodoPago", exportacionStr));
                }
                else
                {
                    // The PPD rule below only runs when MetodoPago is in the catalog.
                    if (exportacionStr == "PPD")
                    {
                        if (FormaPago == null || FormaPago != "99")
                        {
                            msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado: En el caso de que no se reciba el pago de la contraprestación al momento de la emisión del comprobante fiscal (pago en parcialidades o diferido), los contribuyentes deberán seleccionar la clave {0} (Por definir) del catálogo {1} publicado en el Portal del SAT", "99", "c_FormaPago"));
                        }
                    }
                }
            }
            // T and P forbid MetodoPago; I, E and N require it.
            if (TipoComprobante == ComprobanteType.Traslado || TipoComprobante == ComprobanteType.Pago)
            {   //se omite MetodoPago si T o P.
                if (existeAtributo(xmlCfdi.DocumentElement, "MetodoPago"))
                {
                    msgError += formaMsgError("CFDI40125", string.Format("Se debe omitir el campo {0} cuando el TipoDeComprobante <{1}> es T o P", "MetodoPago", getStringTipoComprobante()));
                }
            }
            else
            {
                // Missing MetodoPago for I, E or N.
                if (!existeAtributo(xmlCfdi.DocumentElement, "MetodoPago"))
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado: El atributo {2} debe existir si el valor registrado en el atributo {0} <{1}> no es T o P", "TipoDeComprobante", getStringTipoComprobante(), "MetodoPago"));
                }
            }
            //VALIDA LUGAR EXPEDICION:
            exportacionStr = getValorAtributo(xmlCfdi.DocumentElement, "LugarExpedicion");
            // LugarExpedicion must be a c_CodigoPostal key. The Franja Fronteriza test runs only
            // when the code is in the catalog and some concept uses the 0.080000 IVA rate.
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_CodigoPostal, exportacionStr))
            {
                msgError += formaMsgError("CFDI40126", String.Format("El campo {0} <{1}>, no contiene un valor del catálogo c_CodigoPostal", "LugarExpedicion", exportacionStr));
            }
            else if (usaIvaTrasFronterizo && !consultaCatSat40.esCodigoPostalFranjaFronteriza(exportacionStr))
            {
                msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. El Código Postal <{0}> no corresponde a Franja Fronteriza", exportacionStr));
            }

            //VALIDA QUE CONFIRMACION NO SE USE:
            if (totalEsValido2)
            {
                // Confirmacion is reported as unnecessary only when Total is within its ceiling
                // and the exchange rate is absent or within range; when either limit was exceeded,
                // Confirmacion is expected instead.
                if (cumpleConLimiteTipoCamToleranciaPerm && xmlCfdi.DocumentElement.HasAttribute("Confirmacion"))
                {
                    msgError += formaMsgError("CFDI40127", string.Format("El campo {0} no debe existir cuando los atributios TipoCambio y/o Total están dentro del rango permitido", "Confirmacion"));
                }
            }
        }

        /// <summary>
        /// Valida la información general del comprobante.
        /// </summary>
        private void ValidaInformacionGlobal()
        {   //si tipo de documento = ingreso
            //y rfc =XAXX010101000 y nombre=PUBLICO EN GENERAL 
            //entonces existe nodo información global
            string Rfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;
            // Receptor Nombre is read with .Value, so the Receptor must carry Nombre for this
            // method to run.
            string Nombre = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Nombre"].Value;
            // Null when the comprobante has no InformacionGlobal element.
            XmlNode InformacionGlobal = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:InformacionGlobal", nms);
            // The node is required exactly for Ingreso documents to XAXX010101000 with the name
            // PUBLICO EN GENERAL; for any other combination it must be absent. Both directions
            // report CFDI40130.
            if (TipoComprobante == ComprobanteType.Ingreso && Rfc == "XAXX010101000" && Nombre == "PUBLICO EN GENERAL")
            {
                if (InformacionGlobal == null)
                {
                    msgError += formaMsgError("CFDI40130", string.Format("Cuando el tipo de comprobante sea Ingreso y el campo {3} del nodo receptor corresponda al valor <{0}> y el campo {4} del nodo Receptor contenga la descripción <{1}>, el nodo Información Global debe existir.", "XAXX010101000", "PUBLICO EN GENERAL", "", "Rfc", "Nombre"));
                }
            }
            else
            {
                // Any other type, RFC or name with the node present is reported, for example an
                // Egreso to XAXX010101000.
                if (InformacionGlobal != null)
                {
                    msgError += formaMsgError("CFDI40130", string.Format("Cuando el tipo de comprobante <{5}> sea Ingreso y el campo {2} del nodo receptor <{0}> corresponda al valor <{3}> y el campo {4} del nodo Receptor <{1}> contenga la descripción <{6}>, el nodo Información Global debe existir.", Rfc, Nombre, "Rfc", "XAXX010101000", "Nombre", xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value.ToString(), "PUBLICO EN GENERAL"));
                }
            }

            // The content checks run whenever the node exists, even when it was just reported as
            // not allowed.
            if (InformacionGlobal != null)
            {
                string Periodicidad = getValorAtributo(InformacionGlobal, "Periodicidad");
                string Meses = getValorAtributo(InformacionGlobal, "Meses");
                // A missing Año converts to 0, because Convert.ToInt16 on a null string returns 0,
                // and then fails the year-range test below.
                short Anio = Convert.ToInt16(getValorAtributo(InformacionGlobal, "Año"));

                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Periodicidad, Periodicidad))
                {
                    msgError += formaMsgError("CFDI40131", String.Format("El campo {0} <{1}>, no contiene un valor del catálogo c_{0}. ", "Periodicidad", Periodicidad));
                }
                // Periodicidad 05 ties the node to emisor RegimenFiscal 621 and to Meses 13
                // through 18; every other Periodicidad requires Meses 01 through 12.
                if (Periodicidad == "05")
                {
                    string RegimenFiscal = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["RegimenFiscal"].Value;
                    if (RegimenFiscal != "621")
                    {
                        msgError += formaMsgError("CFDI40132", string.Format("El campo {0} <{1}>, no contiene el valor <621>. (Cuando {2} <{3}>)", "RegimenFiscal", RegimenFiscal, "Periodicidad", "05"));
                    }
                }
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Meses, Meses))
                {
                    msgError += formaMsgError("CFDI40133", string.Format("El campo {0} <{1}>, no contiene un valor del catálogo c_{0}. ", "Meses", Meses));
                }
                // The month lists are compared as exact strings, so 1 without the leading zero is
                // rejected.
                if (Periodicidad != "05")
                {
                    List<string> mesesPermitidos = new List<string> { "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12" };
                    if (!mesesPermitidos.Contains(Meses))
                    {
                        msgError += formaMsgError("CFDI40134", string.Format("El campo {0} <{1}>, no contiene alguno de los valores <01>, <02>, <03>, <04>, <05>, <06>, <07>, <08>, <09>, <10>, <11> o <12>.", "Meses", Meses));
                    }
                }
                else
                {
                    List<string> mesesPermitidos = new List<string> { "13", "14", "15", "16", "17", "18" };
                    if (!mesesPermitidos.Contains(Meses))
                    {
                        msgError += formaMsgError("CFDI40135", string.Format("El campo {0} <{1}>, no contiene alguno de los valores <13>, <14>, <15>, <16>, <17> o <18>.", "Meses", Meses));
                    }
                }
                // Año must lie between the emission year minus five and the emission year,
                // inclusive: six accepted values. It is compared with fechaCfdi, not with the
                // current clock.
                if ((Anio > fechaCfdi.Year || Anio < fechaCfdi.Year - 5))
                {
                    msgError += formaMsgError("CFDI40136", string.Format("El valor registrado en el campo {0} <{1}>, no es igual al año en curso o no contiene un valor de hasta 5 ejercicios anteriores. (Respecto a la Fecha de emisión del comprobante)", "Año", Anio));
                }
            }
        }

        /// <summary>
        /// Valida todos los nodos cfdirelacionados existentes en el comprobante.
        /// </summary>
        private void ValidaCfdiRelacionados()
        {
            //COMPROBANTE - cfdirelacionados (0...n)
            //lista de nodos tipo cfdirelacionados
            XmlNodeList nodosCfdirelacionados = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:CfdiRelacionados", nms);
            // SelectNodes yields a list; when there are no CfdiRelacionados elements the loop
            // below simply has nothing to visit.
            if (nodosCfdirelacionados == null)
            {   //no existen nodos cfdi relacionados
                //no hay nada que validar...
                return;
            }
            string TipoRelacion;
            // Only TipoRelacion is checked for each CfdiRelacionados node; the related documents
            // inside it are not examined here.
            foreach (XmlNode cfdiRelacionado in nodosCfdirelacionados)
            {
                // getValorAtributo returns null for a missing TipoRelacion, and the catalog lookup
                // then decides the outcome.
                TipoRelacion = getValorAtributo(cfdiRelacionado, "TipoRelacion");
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoRelacion, TipoRelacion))
                {
                    msgError += formaMsgError("CFDI40137", String.Format("El campo {0} <{1}>, no contiene un valor del catálogo c_{0}.", "TipoRelacion", TipoRelacion));
                }
            }
        }

        /// <summary>
        /// Valida todos los nodos del emisor existentes en el comprobante.
        /// </summary>
        private void ValidaNodoEmisor()
        {
            // RegimenFiscal, Rfc and Nombre are read with .Value, so all three attributes must
            // exist on Emisor.
            string RegimenFiscal = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["RegimenFiscal"].Value;
            string Rfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
            string Nombre = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Nombre"].Value;
            //Emisor.RegimenFiscal
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_RegimenFiscal, RegimenFiscal))
            {
                msgError += formaMsgError("CFDI40140", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}.", "RegimenFiscal", RegimenFiscal));
            }
            // RFC length selects the person type: 12 characters are checked as Moral, 13 as
            // Física; any other length skips the régimen match, though the catalog test above
            // still applies.
            switch (Rfc.Length)
            {
                case 12:
                    {   //persona moral
                        if (!consultaCatSat40.esRegimenAcordeATipoPersona(RegimenFiscal, Catalogos40BdSAT_DAL.tipoPersona.Moral))
                        {
                            msgError += formaMsgError("CFDI40141", string.Format("La clave del campo {1}.RegimenFiscal <{0}> debe corresponder con el tipo de Persona Moral", RegimenFiscal, "Emisor"));
                        }
                        break;
                    }
                case 13:
                    {   //persona fisica
                        if (!consultaCatSat40.esRegimenAcordeATipoPersona(RegimenFiscal, Catalogos40BdSAT_DAL.tipoPersona.Fisica))
                        {
                            msgError += formaMsgError("CFDI40141", string.Format("La clave del campo {1}.RegimenFiscal <{0}> debe corresponder con el tipo de Persona Fisica", RegimenFiscal, "Emisor"));
                        }
                        break;
                    }
                default:
                    {   //no validar
                        break;
                    }
            }
        }

        /// <summary>
        /// Valida todos los nodos del receptor existentes en el comprobante.
        /// </summary>
        private void ValidaNodoReceptor()
        {
            // Receptor attributes are read through getValorAtributo, so missing optional ones come
            // back as null; Rfc is dereferenced below for its length, so it must exist.
            XmlNode receptorNodo = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string Rfc = getValorAtributo(receptorNodo, "Rfc");

            string Nombre = getValorAtributo(receptorNodo, "Nombre");
            string DomicilioFiscalReceptor = getValorAtributo(receptorNodo, "DomicilioFiscalReceptor");

            string ResidenciaFiscal = getValorAtributo(receptorNodo, "ResidenciaFiscal");
            string NumRegIdTrib = getValorAtributo(receptorNodo, "NumRegIdTrib");

            string numRegIdTribPatternStr = "";

            string RegimenFiscalReceptor = getValorAtributo(receptorNodo, "RegimenFiscalReceptor");

            string UsoCFDI = getValorAtributo(receptorNodo, "UsoCFDI");

            // Receptor type for the UsoCFDI rule: 12 characters mean Moral, every other length
            // means Física, including the 13-character generic RFCs.
            Catalogos40BdSAT_DAL.tipoPersona TipoReceptor = (Rfc.Length == 12 ? Catalogos40BdSAT_DAL.tipoPersona.Moral : Catalogos40BdSAT_DAL.tipoPersona.Fisica);


            //---VALIDA NOMBRE
            if (Nombre == "PUBLICO EN GENERAL" && Rfc != "XAXX010101000")
            {
                // A receptor named PUBLICO EN GENERAL must use the generic RFC XAXX010101000.
                msgError += formaMsgError("CFDI40146", String.Format("El campo {0} <{1}> debe contener el valor <{2}>. (Cuando {3} <{4}>)", "RFC del receptor", Rfc, "XAXX010101000", "Nombre", "PUBLICO EN GENERAL"));
            }
            // For either generic RFC, DomicilioFiscalReceptor must repeat LugarExpedicion exactly
            // as text.
            if (Rfc == "XAXX010101000" || Rfc == "XEXX010101000")
            {
                if (DomicilioFiscalReceptor != getValorAtributo(xmlCfdi.DocumentElement, "LugarExpedicion"))
                {
                    msgError += formaMsgError("CFDI40149", string.Format("El campo {0} <{1}>, no es igual al valor del campo {2} <{3}>.", "DomicilioFiscalReceptor", DomicilioFiscalReceptor, "LugarExpedicion", getValorAtributo(xmlCfdi.DocumentElement, "LugarExpedicion")));
                }
            }

            // ResidenciaFiscal, when present, must be in c_Pais and must not be MEX; both failures
            // can be reported together.
            if (ResidenciaFiscal != null)
            {
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Pais, ResidenciaFiscal))
                {
                    msgError += formaMsgError("CFDI40150", string.Format("El campo {0}, <{1}> no contiene un valor del catálogo c_Pais", "ResidenciaFiscal", ResidenciaFiscal));
                }
                if (ResidenciaFiscal == "MEX")
                {
                    msgError += formaMsgError("CFDI40152", string.Format("El valor del campo {0} no puede ser {1}", "ResidenciaFiscal", "MEX"));
                }
            }
            // ResidenciaFiscal is allowed only with the foreign generic RFC XEXX010101000.
            if (Rfc != "XEXX010101000" && ResidenciaFiscal != null)
            {
                msgError += formaMsgError("CFDI40151", string.Format("El {0} del receptor <{1}> es de un {0} registrado en el SAT o un {0} genérico nacional y EXISTE el campo {2} <{3}>", "RFC", Rfc, "ResidenciaFiscal", ResidenciaFiscal));
            }
            // With the foreign generic RFC, ResidenciaFiscal becomes mandatory once NumRegIdTrib
            // or a Comercio Exterior complement is present.
            if (Rfc == "XEXX010101000")
            {
                // si se registra informacion en el campo NumRegIdTrib o se incluye el complemento de comercio el campo ResidenciaFiscal debe existir.
                if (existeComplComExt || existeAtributo(receptorNodo, "NumRegIdTrib"))
                {
                    if (!existeAtributo(receptorNodo, "ResidenciaFiscal"))
                    {
                        msgError += formaMsgError("CFDI40153", string.Format("Se debe registrar un valor de acuerdo al catálogo c_Pais en en el campo ResidenciaFiscal, cuando en el en el campo {0} se registre información", "NumRegIdTrib"));
                    }
                }
            }
            // NumRegIdTrib is likewise reserved for XEXX010101000.
            if (Rfc != "XEXX010101000" && existeAtributo(receptorNodo, "NumRegIdTrib"))
            {
                msgError += formaMsgError("CFDI40154", string.Format("El valor del campo {0} <{1}> es {4}, y se registró el campo {2} <{3}>", "Receptor.RFC", Rfc, "NumRegIdTrib", NumRegIdTrib, "un RFC inscrito no cancelado en el SAT o un RFC genérico nacional"));
            }
            if (Rfc == "XEXX010101000")
            {
                // With XEXX010101000 and a Comercio Exterior complement, NumRegIdTrib must be
                // present.
                if (existeComplComExt == true && !existeAtributo(receptorNodo, "NumRegIdTrib"))
                {   //si indica el complemento de comex y  RFC es el genérico de extranjero,
                    //este campo si esta sujeto a validación
                    msgError += formaMsgError("CFDI40155", string.Format("Para registrar el campo {0}, el CFDI debe contener el complemento de comercio exterior y el RFC del receptor debe ser un RFC genérico extranjero", "NumRegIdTrib"));
                }
            }
            // The pattern check needs both NumRegIdTrib and ResidenciaFiscal; the catalog returns
            // the pattern it applied through ref so the message can show it.
            if (existeAtributo(receptorNodo, "NumRegIdTrib") && existeAtributo(receptorNodo, "ResidenciaFiscal") && !consultaCatSat40.esNumRegIdTribAcordeAPatronDePais(NumRegIdTrib, ResidenciaFiscal, ref numRegIdTribPatternStr))
            {
                msgError += formaMsgError("CFDI40156", String.Format("El campo {0} <{1}> no cumple con el patrón correspondiente (<{2}>: <{3}>)", "NumRegIdTrib", NumRegIdTrib, ResidenciaFiscal, numRegIdTribPatternStr));
            }

            //VALIDAMOS REGIMEN FISCAL DEL RECEPTOR
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_RegimenFiscal, RegimenFiscalReceptor))
            {
                msgError += formaMsgError("CFDI40157", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}.", "RegimenFiscalR", RegimenFiscalReceptor));
            }
            // Same RFC-length rule as for the emisor, applied to RegimenFiscalReceptor.
            switch (Rfc.Length)
            {
                case 12:
                    {   //persona moral
                        if (!consultaCatSat40.esRegimenAcordeATipoPersona(RegimenFiscalReceptor, Catalogos40BdSAT_DAL.tipoPersona.Moral))
                        {
                            msgError += formaMsgError("CFDI40158", string.Format("La clave del campo {0} <{1}> debe corresponder con el tipo de Persona Moral", "RegimenFiscalR", RegimenFiscalReceptor));
                        }
                        break;
                    }
                case 13:
                    {   //persona fisica
                        if (!consultaCatSat40.esRegimenAcordeATipoPersona(RegimenFiscalReceptor, Catalogos40BdSAT_DAL.tipoPersona.Fisica))
                        {
                            msgError += formaMsgError("CFDI40158", string.Format("La clave del campo {0} <{1}> debe corresponder con el tipo de Persona Fisica", "RegimenFiscalR", RegimenFiscalReceptor));
                        }
                        break;
                    }
                default:
                    {   //no validar
                        break;
                    }
            }
            //si es un rfc generico
            if (Rfc == "XAXX010101000" || Rfc == "XEXX010101000")
            {
                // Generic RFCs override the régimen: XAXX010101000 on a Nómina document needs 605;
                // in every other case either generic RFC needs 616. These lines can add to the
                // CFDI40158 result above.
                if (Rfc == "XAXX010101000" && TipoComprobante == ComprobanteType.Nomina)
                {   //regfiscal del receptor debe ser 605 solo para comprobantede nomina.
                    if (RegimenFiscalReceptor != "605")
                    {
                        msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. La clave del campo {0} <{1}> para {2} en Comprobantes de Nómina debe ser <{3}>", "RegimenFiscalR", RegimenFiscalReceptor, "RFC Genérico", "605"));
                    }
                }
                else
                {   //reg del receptor debe ser 616 para ambos genericos (extanjero o nacional).
                    // Covers XEXX010101000 in every type and XAXX010101000 outside Nómina.
                    if (RegimenFiscalReceptor != "616")
                    {
                        msgError += formaMsgError("CFDI40159", string.Format("La clave del campo {0} <{1}> no corresponde de acuerdo al RFC del receptor (RFC Genérico - 616)", "RegimenFiscalR", RegimenFiscalReceptor));
                    }
                }

            }

            //VALIDAMOS USO DEL CFDI
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_UsoCFDI, UsoCFDI))
            {
                msgError += formaMsgError("CFDI40160", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}.", "UsoCFDI", UsoCFDI));
            }
            // UsoCFDI must suit the receptor's person type and RegimenFiscalReceptor according to
            // the catalog; this runs even when UsoCFDI already failed the catalog test above.
            if (!consultaCatSat40.esUsoCfdiAcordeATipoPersonaYRegimen(UsoCFDI, TipoReceptor, RegimenFiscalReceptor))
            {
                msgError += formaMsgError("CFDI40161", string.Format("La clave del campo {0} <{1}> debe corresponder con el tipo de persona (fisica o moral) <{2}> y el régimen <{3}> correspondiente conforme al catálogo c_{0}.", "UsoCFDI", UsoCFDI, (TipoReceptor == Catalogos40BdSAT_DAL.tipoPersona.Fisica ? "Fisica" : "Moral"), RegimenFiscalReceptor));
            }
            // For XEXX010101000 a Pagos complement requires UsoCFDI CP01; without it, S01 is
            // required.
            if (Rfc == "XEXX010101000")
            {
                if (existeComplPagos)
                {
                    if (UsoCFDI != "CP01")
                    {
                        msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. El campo {0} <{1}> debe contener el valor <{2}> cuando existe el Complemento de Recepción de Pagos", "UsoCFDI", UsoCFDI, "CP01"));
                        // Leaves the method right after the CP01 message; no other rule follows in
                        // this method.
                        return;
                    }
                }
                else if (UsoCFDI != "S01")
                {
                    msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. El campo {0} <{1}> debe contener el valor <{2}> cuando el receptor sea <{3}>", "UsoCFDI", UsoCFDI, "S01", "XEXX010101000"));
                }
            }
        }

        /// <summary>
        /// Valida todos los nodos concepto existentes en el comprobante.
        /// </summary>
        private void ValidaNodosConcepto()
        {
            //COMPROBANTE - conceptos: validando todos los nodos concepto.
            string cProdServ = "";
            // These locals are reassigned for each concept inside the loop below.
            string cUnidad = "";
            string cantidadStr;
            decimal cantidadNum;
            int cantidadNumDecLong;

            string valorUnitStr;
            decimal valorUnitNum;
            int valorUnitNumDecLong;

            string importeStr;
            int importeNumDecLong;

            decimal limInfImportePermitido;
            decimal limSupImportePermitido;

            decimal cantidadNumDecLongSuma1;
            decimal valorUnitNumDecLongSuma1;
            // Tiny amount subtracted inside the upper-bound factors so a product landing exactly
            // on a half-unit boundary is not lifted to the next step by Ceiling.
            decimal precision = 0.000000000001m;

            string Descuento = null;


            bool conceptoConTrasladosTasaIva_8por100;
            // Set only for the complement kinds handled in the switch below.
            bool existeComplementoConcepto = false;

            //VALIDA CONCEPTOS:
            foreach (XmlNode parte in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
            {
                // ClaveProdServ and ClaveUnidad are read with .Value, so every concept must carry
                // both.
                cProdServ = parte.Attributes["ClaveProdServ"].Value;

                cUnidad = parte.Attributes["ClaveUnidad"].Value;

                // Cantidad, ValorUnitario and Importe are kept as text too, because the number of
                // written decimals defines each value's uncertainty.
                cantidadStr = parte.Attributes["Cantidad"].Value;
                cantidadNum = Convert.ToDecimal(parte.Attributes["Cantidad"].Value);
                cantidadNumDecLong = getLongitudDecimales(cantidadStr);

                valorUnitStr = parte.Attributes["ValorUnitario"].Value;
                valorUnitNum = Convert.ToDecimal(parte.Attributes["ValorUnitario"].Value);
                valorUnitNumDecLong = getLongitudDecimales(valorUnitStr);

                importeStr = parte.Attributes["Importe"].Value;
                importeNumDecLong = getLongitudDecimales(importeStr);


                // One unit in the last written decimal place, 10 to the minus decimals: Cantidad 2
                // gives 1, ValorUnitario 10.5 gives 0.1.
                cantidadNumDecLongSuma1 = Convert.ToDecimal(Math.Pow(10, cantidadNumDecLong * -1));
                valorUnitNumDecLongSuma1 = Convert.ToDecimal(Math.Pow(10, valorUnitNumDecLong * -1));

                // Lower bound: (Cantidad − half unit) × (ValorUnitario − half unit), truncated to
                // Importe's decimals. With Cantidad 2, ValorUnitario 10.5 and Importe 21.00: 1.5 ×
                // 10.45 = 15.675, truncated to 15.67.
                limInfImportePermitido = TruncateDecimalPlaces((cantidadNum - cantidadNumDecLongSuma1 / 2) * (valorUnitNum - valorUnitNumDecLongSuma1 / 2), importeNumDecLong);
                // Upper bound: the same with half units added, less precision, rounded up: about
                // 2.5 × 10.55 = 26.375, which becomes 26.38, so 21.00 is accepted within 15.67 to
                // 26.38.
                limSupImportePermitido = RoundUpDecimalPlaces((cantidadNum + cantidadNumDecLongSuma1 / 2 - precision) * (valorUnitNum + valorUnitNumDecLongSuma1 / 2 - precision), importeNumDecLong);

                // Null when the concept has no discount.
                Descuento = parte.Attributes["Descuento"] == null ? null : parte.Attributes["Descuento"].Value;


                conceptoConTrasladosTasaIva_8por100 = false;
                // The GetXElement extension provides this concept as an XElement, so the relative
                // XPath count below starts at the concept.
                XElement parteXElement = parte.GetXElement();

                // Per-concept form of the 0.080000 IVA test, used to apply the Franja Fronteriza
                // conditions to this concept alone.
                resulOperXpath = parteXElement.XPathEvaluate(@"count(./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[(@Impuesto='002') and (@TipoFactor='Tasa') and (@TasaOCuota='0.080000')])", nms);
                conceptoConTrasladosTasaIva_8por100 = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

                // Complement, tax and Franja Fronteriza rules for the clave run only when
                // ClaveProdServ is in the catalog; the remaining concept checks run either way.
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_ClaveProdServ, cProdServ))
                {
                    msgError += formaMsgError("CFDI40162", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "ClaveProdServ", cProdServ));
                }
                else
                {   //si clav ya existe en catalogo validamos:
                    //ver si un complemento aplica:
                    Catalogos40BdSAT_DAL.cfdiComplementos complRequerido;
                    Catalogos40BdSAT_DAL.tipoAparicionComplemento aparicionDelComplemento = Catalogos40BdSAT_DAL.tipoAparicionComplemento.Opcional;
                    // The catalog tells which complement belongs to this clave and, through the
                    // ref argument, whether it is required or optional.
                    complRequerido = consultaCatSat40.getComplementoPorClaveProdServ(cProdServ, ref aparicionDelComplemento);
                    // Each case looks for that complement's element; only the iedu case searches
                    // inside the concept, the others search Comprobante/Complemento.
                    switch (complRequerido)
                    {
                        case Catalogos40BdSAT_DAL.cfdiComplementos.no_encontrado:
                            {   //esto no debería suceder, significa que la clave cprodserv no está en catalogo c_complemento
                                msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. No se encontró el campo {1} <{0}> para analizar complementos aplicables", cProdServ, "ClaveProdServ"));
                                break;
                            }
                        case Catalogos40BdSAT_DAL.cfdiComplementos.aerolineas:
                            {
                                existeComplementoConcepto = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/aerolineas:Aerolineas", nms).Count > 0;
                                break;
                            }
                        case Catalogos40BdSAT_DAL.cfdiComplementos.donat:
                            {
                                existeComplementoConcepto = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/donat:Donatarias", nms).Count > 0;
                                break;
                            }
                        case Catalogos40BdSAT_DAL.cfdiComplementos.divisas:
                            {
                                existeComplementoConcepto = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/divisas:Divisas", nms).Count > 0;
                                break;
                            }
                        case Catalogos40BdSAT_DAL.cfdiComplementos.iedu:
                            {
                                // iedu lives inside this concept's ComplementoConcepto, so the
                                // search is relative to the concept.
                                existeComplementoConcepto = parte.SelectNodes(@"./cfdi:ComplementoConcepto/iedu:instEducativas", nms).Count > 0;
                                break;
                            }
                        case Catalogos40BdSAT_DAL.cfdiComplementos.obrasarte:
                            {
                                existeComplementoConcepto = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Complemento/obrasarte:obrasarteantiguedades", nms).Count > 0;
                                break;
                            }
                    }
                    // A missing complement is an error only when the catalog marks it Requerido
                    // and names a complement other than ninguno.
                    if (complRequerido != Catalogos40BdSAT_DAL.cfdiComplementos.ninguno && aparicionDelComplemento == Catalogos40BdSAT_DAL.tipoAparicionComplemento.Requerido)
                    {
                        if (!existeComplementoConcepto)
                        {
                            msgError += formaMsgError("CFDI40163", String.Format("No existe el complemento <{0}> requerido para el valor de {1} <{2}>", Enum.GetName(typeof(Catalogos40BdSAT_DAL.cfdiComplementos), complRequerido), "ClaveProdServ", cProdServ));
                        }
                    }
                    //obtener posibilidad de que:
                    //iva trasladado sea obligatorio u no.
                    Catalogos40BdSAT_DAL.tipoAparicionImpuesto ivaTrasladadoPosibilidadParaClaveProdServ = Catalogos40BdSAT_DAL.tipoAparicionImpuesto.Opcional;
                    //ieps trasladado sea obligatorio u no.
                    Catalogos40BdSAT_DAL.tipoAparicionImpuesto iepsTrasladadoPosibilidadParaClaveProdServ = Catalogos40BdSAT_DAL.tipoAparicionImpuesto.Opcional;
                    // The catalog states, for this clave, whether IVA traslado is mandatory (Si)
                    // and whether IEPS traslado is forbidden (No); a failed lookup is reported in
                    // place of both checks.
                    if (!consultaCatSat40.getImpuestosPorClaveProdServ(cProdServ, ref ivaTrasladadoPosibilidadParaClaveProdServ, ref iepsTrasladadoPosibilidadParaClaveProdServ))
                    {
                        msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. No se encontró el campo {1} <{0}> para analizar impuestos aplicables", cProdServ, "ClaveProdServ"));
                    }
                    else
                    {
                        // Impuesto 002 is IVA, as the messages name it; at least one such Traslado
                        // must be declared in the concept.
                        if (ivaTrasladadoPosibilidadParaClaveProdServ == Catalogos40BdSAT_DAL.tipoAparicionImpuesto.Si)
                        {   //verificamos que exista el iva trasladado.
                            if (parte.SelectNodes(@"./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto='002']", nms).Count == 0)
                            {
                                msgError += formaMsgError("CFDI40164", String.Format("No está declarado el impuesto <{0}> relacionado con el valor de {1} <{2}>", "IVA Trasladado", "ClaveProdServ", cProdServ));
                            }
                        }
                        // Impuesto 003 is IEPS; any such Traslado is rejected when the catalog
                        // returns No.
                        if (iepsTrasladadoPosibilidadParaClaveProdServ == Catalogos40BdSAT_DAL.tipoAparicionImpuesto.No)
                        {   //la clave de Prod Serv no permite ieps trasladado
                            //verificamos que no exista el ieps trasladado
                            if (parte.SelectNodes(@"./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto='003']", nms).Count > 0)
                            {
                                msgError += formaMsgError("CFDI40164", String.Format("Está declarado el impuesto <{0}> relacionado con el valor de {1} <{2}>", "IEPS Trasladado", "ClaveProdServ", cProdServ));
                            }
                        }
                    }

                    //estimulo frontera de iva por c_ProdServ
                    if (conceptoConTrasladosTasaIva_8por100)
                    {
                        // The clave 01010101 can use the 0.080000 rate only in a global document,
                        // meaning receptor XAXX010101000 and an InformacionGlobal node; any other
                        // clave must be flagged in the catalog as eligible.
                        if (cProdServ == "01010101")
                        {   //solo aplica con los siguientes requisitos..
                            var receptorRfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;
                            var existeInformacionGlobal = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:InformacionGlobal", nms) != null;
                            if (!(receptorRfc == "XAXX010101000" && existeInformacionGlobal))
                            {   //error en el cumplimiento de requisitos
                                msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. No aplica {0} para la clave de producto o servicio <{1}> (No es CFDI Global)", "Estímulo Franja Fronteriza", cProdServ));
                            }
                        }
                        else
                        {
                            // Eligibility for claves other than 01010101 comes only from the
                            // catalog.
                            if (!consultaCatSat40.esClaveProdServConEstimuloFranjaFronteriza(cProdServ))
                            {
                                msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. No aplica {0} para la clave de producto o servicio <{1}>", "Estímulo Franja Fronteriza", cProdServ));
                            }
                        }
                        //si en acuenterceros el domicilio fiscal no es de franja fronteriza, entonces no aplica estimulo..
                        if (parte.SelectNodes("./cfdi:ACuentaTerceros", nms).Count > 0)
                        {
                            // When the concept is billed on behalf of a third party, that party's
                            // DomicilioFiscalACuentaTerceros must also be a Franja Fronteriza
                            // postal code; the attribute is read with .Value, so it must exist.
                            string domicilioFiscalACuentaTerceros = parte.SelectSingleNode("./cfdi:ACuentaTerceros", nms).Attributes["DomicilioFiscalACuentaTerceros"].Value;
                            if (!consultaCatSat40.esCodigoPostalFranjaFronteriza(domicilioFiscalACuentaTerceros))
                            {
                                msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. El {1} <{0}> del nodo ACuentaTerceros no está autorizado para {2}.", domicilioFiscalACuentaTerceros, "DomicilioFiscalACuentaTerceros", "Estímulo Franja Fronteriza"));
                            }
                        }
                    }
                }

                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_ClaveUnidad, cUnidad))
                {
                    msgError += formaMsgError("CFDI40165", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "ClaveUnidad", cUnidad));
                }

                // I, E and N need ValorUnitario above zero, P needs exactly zero, and T has no
                // ValorUnitario constraint.
                if (TipoComprobante == ComprobanteType.Ingreso || TipoComprobante == ComprobanteType.Egreso || TipoComprobante == ComprobanteType.Nomina)
                {
                    if (!(Convert.ToDecimal(valorUnitStr) > 0))
                    {
                        msgError += formaMsgError("CFDI40166", string.Format("El valor del campo {0} <{1}> debe ser mayor que cero (0) cuando el tipo de comprobante es {2}", "ValorUnitario", valorUnitStr, "Ingreso, Egreso o Nomina"));
                    }
                }
                else if (TipoComprobante == ComprobanteType.Pago)
                {
                    // Any nonzero value, positive or negative, fails for Pago.
                    if (Convert.ToDecimal(valorUnitStr) != 0)
                    {
                        msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. El valor del campo {0} <{1}> debe ser igual a cero (0) cuando el tipo de comprobante es {2}", "ValorUnitario", valorUnitStr, "Pago"));
                    }
                }

                // Importe must lie inside the tolerance window computed above, with both bounds
                // included.
                if (!(limInfImportePermitido <= Convert.ToDecimal(importeStr)
                     && Convert.ToDecimal(importeStr) <= limSupImportePermitido))
                {
                    msgError += formaMsgError("CFDI40167", string.Format("El valor del campo {0} <{1}> no se encuentra entre el límite inferior <{2}> y superior permitido <{3}>", "Importe", importeStr, limInfImportePermitido, limSupImportePermitido));
                }

                if (Descuento != null)
                {
                    // Descuento may have at most as many decimals as Importe; fewer are accepted.
                    // With Importe 21.00, 1.5 and 1.50 pass but 1.505 fails.
                    if (!(esNumDecimalesCorrecto(Descuento, importeNumDecLong)))
                    {
                        msgError += formaMsgError("CFDI40168", string.Format("El valor del campo {0} <{1}> no contiene la misma cantidad de decimales registrados en el campo {2} del concepto <{3}>", "Descuento", Descuento, "Importe", importeNumDecLong));
                    }
                    // Descuento may equal Importe but not exceed it.
                    if (!(Convert.ToDecimal(Descuento) <= Convert.ToDecimal(importeStr)))
                    {
                        msgError += formaMsgError("CFDI40169", string.Format("El valor del campo {0} <{1}> es mayor que el campo {2} <{3}>", "Descuento", Descuento, "Importe", importeStr));
                    }
                }

                // ObjetoImp controls whether the concept may carry Impuestos: 02 and 07 require
                // it, 01, 03, 04 and 05 forbid it, and other values such as 06 and 08 are left to
                // the traslado and retención methods.
                string objetoImp = getValorAtributo(parte, "ObjetoImp");
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_ObjetoImp, objetoImp))
                {
                    msgError += formaMsgError("CFDI40162", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{0}", "ObjetoImp", objetoImp));
                }
                // Matched as exact strings; an ObjetoImp missing from the catalog falls to default
                // after the catalog message.
                switch (objetoImp)
                {
                    case "02":
                        {
                            // The string indexer finds a child element by its qualified name, so
                            // it matches an Impuestos child written with the cfdi prefix.
                            if (parte["cfdi:Impuestos"] == null)
                            {   //debe existir.
                                msgError += formaMsgError("CFDI40171", string.Format("El nodo concepto, no contiene el nodo hijo {0}. ({1} <{2}>)", "Impuestos", "ObjetoImp", objetoImp));
                            }
                            break;
                        }
                    case "01":
                    case "03":
                    case "04":
                    case "05":
                        {
                            if (parte["cfdi:Impuestos"] != null)
                            {   //no debe existir.
                                msgError += formaMsgError("CFDI40172", string.Format("El nodo hijo {0} del nodo concepto, no debe existir. ({1} <{2}>)", "Impuestos", "ObjetoImp", objetoImp));
                            }
                            break;
                        }
                    // 07 also requires an IEPS traslado; ValidaNodoConceptoImpuestosTraslado
                    // checks that after its loop, so a concept without Impuestos receives this
                    // line and that one.
                    case "07":
                        {
                            if (parte["cfdi:Impuestos"] == null)
                            {
                                msgError += formaMsgError("CFDI140227", string.Format("Cuando en el campo {1} se registre el valor <{2}>, el valor <{3}> (IVA) en el campo {4} de los nodos hijo {5} y/o {6} del elemento {7} y/o {8} a nivel {9} no debe existir; debe existir el valor <{10}> (IEPS) en el campo {4} del nodo hijo {6} del elemento {8} a nivel {9}. ({1} <{0}>, NO EXISTE NODO Impuestos)", objetoImp, "ObjetoImp", "07", "002", "Impuesto", "Retencion", "Traslado", "Retenciones", "Traslados", "Concepto", "003"));
                            }
                            break;
                        }
                    // Any other ObjetoImp value adds nothing at this point.
                    default:
                        break;
                }

                //concepto.impuestos.traslados(subnodo)... existen impuestos de tipo retencion o traslados??
                if (parte["cfdi:Impuestos"] != null)
                {
                    // An Impuestos node must contain at least one Traslado or Retencion.
                    if (parte.SelectNodes("./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms).Count == 0 && parte.SelectNodes("./cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion", nms).Count == 0)
                    {
                        msgError += formaMsgError("CFDI40173", string.Format("En caso de utilizar el nodo {0} en un concepto, se deben incluir impuestos  de traslado y/o retenciones", "Impuestos"));
                    }
                }
                // Tax-detail, third-party, customs and Parte checks follow; each appends to
                // msgError on its own, and none depends on the earlier results for this concept.
                ValidaNodoConceptoImpuestosTraslado(parte, cantidadNumDecLong, objetoImp);

                //concepto.impuestos.retenciones(subnodo)
                ValidaNodoConceptoImpuestosRetencion(parte, objetoImp);


                // Returns at once when the concept has no ACuentaTerceros child.
                ValidaNodoConceptoACuentaTerceros(parte);


                // true selects the concept-level error codes and wording for customs data.
                ValidaInformacionAduanera(parte, true);

                // Runs the Parte checks, which in turn validate the customs data of each Parte.
                ValidaParte(parte);
            }
        }
        /// <summary>
        /// Checks each concept Traslado: positive Base, catalog codes, a matching global summary,
        /// ObjetoImp restrictions, TipoFactor attribute rules, TasaOCuota value or range, and the
        /// Importe tolerance window.
        /// </summary>
        private void ValidaNodoConceptoImpuestosTraslado(XmlNode concepto, int numDecimCant, string objetoImp)
        {
            XmlNodeList conceptosTraslados = concepto.SelectNodes("./cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms);
            // Same 10^-12 margin as in ValidaNodosConcepto, trimming the upper-bound Base before
            // Ceiling.
            decimal precision = Convert.ToDecimal(Math.Pow(10, -12));
            //Concepto.Impuestos.Traslados.Traslado        
            {
                // Records whether any traslado of this concept is IEPS (003); ObjetoImp 07 demands
                // one and is checked after the loop.
                bool impuestoDelConceptoEsIepsTrasladado003 = false;
                // Base, Impuesto and TipoFactor are read with .Value, so every Traslado must carry
                // them.
                foreach (XmlNode conceptoTraslado in conceptosTraslados)
                {

                    string Base = conceptoTraslado.Attributes["Base"].Value;
                    string Impuesto = conceptoTraslado.Attributes["Impuesto"].Value;
                    string TipoFactor = conceptoTraslado.Attributes["TipoFactor"].Value;
                    decimal baseTrasladadoNum = Convert.ToDecimal(Base);

                    int baseTrasladadoNumDecLong = getLongitudDecimales(Base);
                    // One unit in the last written decimal of Base: Base 100.00 gives 0.01.
                    decimal baseTrasladadoNumDecLongSuma1 = Convert.ToDecimal(Math.Pow(10, baseTrasladadoNumDecLong * -1));
                    //@TasaOCuota.
                    decimal? trasTasaOCuotaNum = null;
                    // TasaOCuota is optional here, because Exento has none; it stays null when
                    // absent and the Importe window below is then skipped.
                    if (conceptoTraslado.Attributes["TasaOCuota"] != null)
                    {
                        trasTasaOCuotaNum = Convert.ToDecimal(conceptoTraslado.Attributes["TasaOCuota"].Value);
                    }
                    decimal trasTasaOCuotaMinPermitida = 0;
                    decimal trasTasaOCuotaMaxPermitida = 0;

                    bool totalImpuestosTrasladados_existe;
                    bool trasladoCorrectoDelImpuesto_existe;

                    // Zero and negative bases both fail.
                    if (Convert.ToDecimal(Base) <= 0)
                    {
                        msgError += formaMsgError("CFDI40174", string.Format("El valor del campo {1} <{0}> que corresponde a {3} <{2}> debe ser mayor que cero", Base, "Base", Impuesto, "Traslado"));
                    }
                    // The catalog decides whether the code is valid as a trasladado tax.
                    if (!consultaCatSat40.esImpuestoDeTipoCorrecto(Impuesto, Catalogos40BdSAT_DAL.tipoImpuesto.Trasladado))
                    {
                        msgError += formaMsgError("CFDI40175", string.Format("El valor del campo {1} <{0}> que corresponde a {2} no contiene un valor del catálogo c_Impuesto", Impuesto, "Impuesto", "Traslado"));
                    }

                    // Every concept traslado needs a global Traslado with the same Impuesto;
                    // TotalImpuestosTrasladados is also needed unless this traslado is Exento.
                    resulOperXpath = xDocCfdi.XPathEvaluate(@"count(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosTrasladados)", nms);
                    totalImpuestosTrasladados_existe = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

                    resulOperXpath = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = '{0}'])", Impuesto), nms);
                    trasladoCorrectoDelImpuesto_existe = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;
                    // One message covers either missing piece.
                    if (!trasladoCorrectoDelImpuesto_existe || (TipoFactor != "Exento" && !totalImpuestosTrasladados_existe))
                    {
                        msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. Deben existir los campos para sumarizar el total de impuestos trasladados y el detalle de impuestos trasladados para el Impuesto <{0}>", Impuesto));
                    }

                    // ObjetoImp 06 and 08 forbid IVA (002) and IEPS (003) traslados; 07 forbids
                    // IVA and records IEPS as found.
                    switch (objetoImp)
                    {
                        //...registre el valor 06 o 08
                        case "06":
                        case "08":
                            {   //si existe IVA o IEPS y es impuesto = 002  o 003 entonces error
                                if (Impuesto == "002" || Impuesto == "003")
                                {
                                    msgError += formaMsgError("CFDI140226", string.Format("Cuando en el campo {2} <{1}> se registre el valor <{3}> o <{4}>, los valores <{5}> (IVA) y/o <{6}> (IEPS) en el campo {7} <{0}> de los nodo hijos {8} y/o {9} del elemento {10} y/o {11} a nivel {12} no deben existir", Impuesto, objetoImp, "ObjetoImp", "06", "08", "002", "003", "Impuesto", "Retencion", "*Traslado", "Retenciones", "*Traslados", "Concepto"));
                                }
                                break;
                            }
                        case "07":
                            {   //si existe IVA entonces error. si existe IEPS entonces esta bien
                                if (Impuesto == "002")
                                {
                                    msgError += formaMsgError("CFDI140227", string.Format("Cuando en el campo {2} <{1}> se registre el valor <{3}>, el valor <{4}> (IVA) en el campo {5} <{0}> de los nodos hijo {6} y/o {7} del elemento {8} y/o {9} a nivel {10} no debe existir; debe existir el valor <{11}> (IEPS) en el campo {5} del nodo hijo {7} del elemento {9} a nivel {10}", Impuesto, objetoImp, "ObjetoImp", "07", "002", "Impuesto", "Retencion", "*Traslado", "Retenciones", "*Traslados", "Concepto", "003"));
                                }
                                if (Impuesto == "003")
                                {
                                    //marcamos que ya existe iepstrasladado... para descartar luego la posibilidad de error de cfdi... 
                                    //el error cuanod no venga impuesto iepstraslado003
                                    impuestoDelConceptoEsIepsTrasladado003 = true;
                                }
                                break;
                            }
                        default:
                            break;
                    }


                    if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoFactor, TipoFactor))
                    {
                        msgError += formaMsgError("CFDI40176", string.Format("El valor del campo {1} <{0}> que corresponde a {2} <{3}> no contiene un valor del catálogo c_{1}", TipoFactor, "TipoFactor", "Traslado", Impuesto));
                    }
                    // Tasa and Cuota need both TasaOCuota and Importe; Exento must have neither.
                    // Any other value only receives the catalog message above.
                    switch (TipoFactor)
                    {
                        case "Tasa":
                        case "Cuota":
                            {
                                // The message prints the literal nulo for whichever attribute is
                                // absent.
                                if (conceptoTraslado.Attributes["TasaOCuota"] == null || conceptoTraslado.Attributes["Importe"] == null)
                                {
                                    msgError += formaMsgError("CFDI40178", string.Format("Si el valor registrado en el campo {1} <{0}> que corresponde a {4} <{5}> es {8} o {9}, se deben registrar los campos {2} <{6}> e {3} <{7}>", TipoFactor, "TipoFactor", "TasaOCuota", "Importe", "Traslado", Impuesto, conceptoTraslado.Attributes["TasaOCuota"] != null ? conceptoTraslado.Attributes["TasaOCuota"].Value : "nulo", conceptoTraslado.Attributes["Importe"] != null ? conceptoTraslado.Attributes["Importe"].Value : "nulo", "Tasa", "Cuota"));
                                }
                                break;
                            }
                        case "Exento":
                            {   //verificar que no exitan los atributos 
                                // Either attribute alone is enough to fail for Exento.
                                if (conceptoTraslado.Attributes["TasaOCuota"] != null || conceptoTraslado.Attributes["Importe"] != null)
                                {
                                    msgError += formaMsgError("CFDI40177", string.Format("Si el valor registrado en el campo {0} que corresponde a {1} <{2}> es <{3}> no se deben registrar los campos {4} <{6}> ni {5} <{7}>", "TipoFactor", "Traslado", Impuesto, "Exento", "TasaOCuota", "Importe", conceptoTraslado.Attributes["TasaOCuota"] != null ? conceptoTraslado.Attributes["TasaOCuota"].Value : "nulo", conceptoTraslado.Attributes["Importe"] != null ? conceptoTraslado.Attributes["Importe"].Value : "nulo"));
                                }
                                break;
                            }
                        default:
                            break;
                    }


                    // A TasaOCuota not listed as a fixed catalog value can still pass when the
                    // catalog gives a range for this Impuesto and TipoFactor and the value falls
                    // inside it; with no range it fails.
                    if (conceptoTraslado.Attributes["TasaOCuota"] != null &&
                        !consultaCatSat40.esTasaOCuotaCorrectaParaTrasladoYFactor(conceptoTraslado.Attributes["TasaOCuota"].Value, Impuesto, TipoFactor))
                    {   //verificamos los limites permitidos..si es tazaok
                        if (consultaCatSat40.getRangoParaTasaOCuotaTraslado(Impuesto, TipoFactor, ref trasTasaOCuotaMinPermitida, ref trasTasaOCuotaMaxPermitida))
                        {
                            if (!(trasTasaOCuotaMinPermitida <= Convert.ToDecimal(conceptoTraslado.Attributes["TasaOCuota"].Value) && Convert.ToDecimal(conceptoTraslado.Attributes["TasaOCuota"].Value) <= trasTasaOCuotaMaxPermitida))
                            {
                                msgError += formaMsgError("CFDI40179", string.Format("El valor del campo {3} <{0}> que corresponde a {4} <{5}> no contiene un valor del catálogo c_{3}  o se encuentra fuera de rango (<{1}>-<{2}>)", conceptoTraslado.Attributes["TasaOCuota"].Value, trasTasaOCuotaMinPermitida, trasTasaOCuotaMaxPermitida, "TasaOCuota", "Traslado", Impuesto));
                            }
                        }
                        else
                        {
                            msgError += formaMsgError("CFDI40179", string.Format("El valor del campo {3} <{0}> que corresponde a {4} <{5}> no contiene un valor del catálogo c_{3}  o se encuentra fuera de rango (<{1}>-<{2}>)", conceptoTraslado.Attributes["TasaOCuota"].Value, trasTasaOCuotaMinPermitida, trasTasaOCuotaMaxPermitida, "TasaOCuota", "Traslado", Impuesto));
                        }
                    }


                    //traslado.
                    if (conceptoTraslado.Attributes["Importe"] != null)
                    {
                        // The window is rounded to Importe's own decimal count.
                        int impuestoTrasladadoEnConcepto_NumDecLong = getLongitudDecimales(conceptoTraslado.Attributes["Importe"].Value);
                        if (trasTasaOCuotaNum.HasValue)
                        {
                            // Window: Base ± half a unit of its last decimal, times the rate,
                            // truncated and rounded up. Base 100.00 at 0.160000 gives 99.995 ×
                            // 0.16 = 15.9992 → 15.99 and 100.005 × 0.16 ≈ 16.0008 → 16.01, so
                            // Importe 16.00 passes.
                            decimal limInfTras = TruncateDecimalPlaces((baseTrasladadoNum - baseTrasladadoNumDecLongSuma1 / 2) * trasTasaOCuotaNum.Value, impuestoTrasladadoEnConcepto_NumDecLong);
                            // precision is subtracted from the Base, not from the rate, before
                            // Ceiling.
                            decimal limSupTras = RoundUpDecimalPlaces((baseTrasladadoNum + baseTrasladadoNumDecLongSuma1 / 2 - precision) * trasTasaOCuotaNum.Value, impuestoTrasladadoEnConcepto_NumDecLong);

                            if (!(limInfTras <= Convert.ToDecimal(conceptoTraslado.Attributes["Importe"].Value)
                                 && Convert.ToDecimal(conceptoTraslado.Attributes["Importe"].Value) <= limSupTras))
                            {
                                msgError += formaMsgError("CFDI40180", string.Format("El valor del campo {3} <{0}> que corresponde a {4} <{5}> no se encuentra entre el límite inferior <{1}> y superior <{2}> permitido", conceptoTraslado.Attributes["Importe"].Value, limInfTras, limSupTras, "Importe", "Traslado", Impuesto));
                            }
                        }
                    }
                }

                // ObjetoImp 07 needs at least one IEPS traslado in this concept; checked only
                // after every traslado has been seen.
                if (objetoImp == "07" && !impuestoDelConceptoEsIepsTrasladado003)
                {
                    msgError += formaMsgError("CFDI140227", string.Format("Cuando en el campo {1} <{0}> se registre el valor <{2}>, el valor <{3}> (IVA) en el campo {4} de los nodos hijo {5} y/o {6} del elemento {7} y/o {8} a nivel {9} no debe existir; debe existir el valor <{10}> (IEPS) en el campo {4} del nodo hijo {6} del elemento {8} a nivel {9} (NO EXISTE)", objetoImp, "ObjetoImp", "07", "002", "Impuesto", "Retencion", "*Traslado", "Retenciones", "*Traslados", "Concepto", "003"));
                }
            }
        }
        /// <summary>
        /// Checks each concept Retencion the same way as traslados, except that Exento is always
        /// rejected and the Importe window is always computed.
        /// </summary>
        private void ValidaNodoConceptoImpuestosRetencion(XmlNode concepto, string objetoImp)
        {
            // An empty list when the concept has no Retenciones, so nothing below runs.
            XmlNodeList conceptosRetenciones = concepto.SelectNodes("./cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion", nms);
            decimal precision = Convert.ToDecimal(Math.Pow(10, -12));

            foreach (XmlNode conceptosRetencion in conceptosRetenciones)
            {

                string Base = conceptosRetencion.Attributes["Base"].Value;
                string Impuesto = conceptosRetencion.Attributes["Impuesto"].Value;
                string TipoFactor = conceptosRetencion.Attributes["TipoFactor"].Value;
                decimal Base_Num = Convert.ToDecimal(Base);

                int Base_NumDecLong = getLongitudDecimales(Base);
                decimal Base_NumDecLongSuma1 = Convert.ToDecimal(Math.Pow(10, Base_NumDecLong * -1));
                //@TasaOCuota.
                decimal retTasaOCuota = Convert.ToDecimal(conceptosRetencion.Attributes["TasaOCuota"].Value);
                bool totalImpuestosRetenidos_existe;
                bool retencionCorrectaDelImpuesto_existe;
                decimal retTasaOCuotaMinPermitida = 0;
                decimal retTasaOCuotaMaxPermitida = 0;
                // TasaOCuota and Importe are read with .Value without a null test, so each
                // Retencion must carry both.
                int retencionImporteDecLongitud = getLongitudDecimales(conceptosRetencion.Attributes["Importe"].Value);

                // Zero and negative bases both fail.
                if (Convert.ToDecimal(Base) <= 0)
                {
                    msgError += formaMsgError("CFDI40181", String.Format("El valor del campo {1} que corresponde a {2} <{3}> debe ser mayor que cero <{0}>", Base, "Base", "Retención", Impuesto));
                }
                // The catalog decides whether the code is valid as a retención tax.
                if (!consultaCatSat40.esImpuestoDeTipoCorrecto(Impuesto, Catalogos40BdSAT_DAL.tipoImpuesto.Retencion))
                {
                    msgError += formaMsgError("CFDI40182", String.Format("El valor del campo {1} <{0}> que corresponde a {2} no contiene un valor del catálogo c_Impuesto", Impuesto, "Impuesto", "Retención"));
                }


                resulOperXpath = xDocCfdi.XPathEvaluate(@"count(/cfdi:Comprobante/cfdi:Impuestos/@TotalImpuestosRetenidos)", nms);
                totalImpuestosRetenidos_existe = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;

                resulOperXpath = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '{0}'])", conceptosRetencion.Attributes["Impuesto"].Value), nms);
                retencionCorrectaDelImpuesto_existe = resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 0 ? true : false;
                // Both TotalImpuestosRetenidos and a global Retencion with the same Impuesto are
                // required; either missing yields one message.
                if (!totalImpuestosRetenidos_existe || !retencionCorrectaDelImpuesto_existe)
                {
                    msgError += formaMsgError("CFDI40999", String.Format("Error no clasificado. Deben existir los campos para sumarizar el total de impuestos Retenidos y el detalle de impuestos Retenidos para el Impuesto <{0}>", Impuesto));
                }

                // Same ObjetoImp restrictions as for traslados: 06 and 08 forbid 002 and 003, 07
                // forbids 002.
                switch (objetoImp)
                {
                    case "06":
                    case "08":
                        {   //si existe IVA o IEPS y es impuesto = 002  o 003 entonces error
                            if (Impuesto == "002" || Impuesto == "003")
                            {
                                msgError += formaMsgError("CFDI140226", String.Format("Cuando en el campo {2} <{0}> se registre el valor <{3}> o <{4}>, los valores <{5}> (IVA) y/o <{6}> (IEPS) en el campo {7} <{1}> de los nodo hijos {8} y/o {9} del elemento {10} y/o {11} a nivel {12} no deben existir", objetoImp, Impuesto, "ObjetoImp", "06", "08", "002", "003", "Impuesto", "*Retencion", "Traslado", "*Retenciones", "Traslados", "Concepto"));
                            }
                            break;
                        }
                    case "07":
                        {   //si existe IVA entonces error. si existe IEPS entonces esta bien
                            if (Impuesto == "002")
                            {
                                msgError += formaMsgError("CFDI140227", String.Format("Cuando en el campo {2} <{0}> se registre el valor <{3}>, el valor <{4}> (IVA) en el campo {5} <{1}> de los nodos hijo {6} y/o {7} del elemento {8} y/o {9} a nivel {10} no debe existir; debe existir el valor <{11}> (IEPS) en el campo {5} del nodo hijo {7} del elemento {9} a nivel {10}", objetoImp, Impuesto, "ObjetoImp", "07", "002", "Impuesto", "*Retencion", "Traslado", "*Retenciones", "Traslados", "Concepto", "003"));
                            }
                            break;
                        }
                    default:
                        break;
                }

                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoFactor, TipoFactor))
                {
                    msgError += formaMsgError("CFDI40183", String.Format("El valor del campo {1} <{0}> que corresponde a {2} <{3}> no contiene un valor del catálogo c_{1}", TipoFactor, "TipoFactor", "Retención", Impuesto));
                }
                // A retención cannot be Exento.
                if (TipoFactor == "Exento")
                {
                    msgError += formaMsgError("CFDI40184", String.Format("El valor registrado en el campo {1} <{0}> que corresponde a {2} <{3}> debe ser distinto de {0}", TipoFactor, "TipoFactor", "Retención", Impuesto));
                }
                // Fixed catalog value first, catalog range second, with the same fallback as for
                // traslados.
                if (!consultaCatSat40.esTasaOCuotaCorrectaParaRetencionFijoYFactor(conceptosRetencion.Attributes["TasaOCuota"].Value, conceptosRetencion.Attributes["Impuesto"].Value, conceptosRetencion.Attributes["TipoFactor"].Value))
                {
                    //consultar los limites permitidos...
                    if (consultaCatSat40.getRangoParaTasaOCuotaRetencion(conceptosRetencion.Attributes["Impuesto"].Value, conceptosRetencion.Attributes["TipoFactor"].Value, ref retTasaOCuotaMinPermitida, ref retTasaOCuotaMaxPermitida))
                    {
                        if (!(retTasaOCuotaMinPermitida <= Convert.ToDecimal(conceptosRetencion.Attributes["TasaOCuota"].Value) && Convert.ToDecimal(conceptosRetencion.Attributes["TasaOCuota"].Value) <= retTasaOCuotaMaxPermitida))
                        {
                            msgError += formaMsgError("CFDI40185", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a {4} <{5}> no contiene un valor del catálogo c_{3} o se encuentra fuera de rango (<{1}>-<{2}>)", conceptosRetencion.Attributes["TasaOCuota"].Value, retTasaOCuotaMinPermitida, retTasaOCuotaMaxPermitida, "TasaOcuota", "Retención", Impuesto));
                        }
                    }
                    else
                    {
                        msgError += formaMsgError("CFDI40185", String.Format("El valor del campo TasaOCuota <{0}> que corresponde a {4} <{5}> no contiene un valor del catálogo c_{3} o se encuentra fuera de rango (<{1}>-<{2}>)", conceptosRetencion.Attributes["TasaOCuota"].Value, retTasaOCuotaMinPermitida, retTasaOCuotaMaxPermitida, "TasaOcuota", "Retención", Impuesto));
                    }
                }

                // Importe window: (Base ± half unit) × rate, truncated and rounded up to Importe's
                // decimals. Base 1000.00 at 0.100000 gives 99.9995 → 99.99 and 100.0005 → 100.01,
                // so Importe 100.00 passes.
                decimal limInfRet = TruncateDecimalPlaces((Base_Num - Base_NumDecLongSuma1 / 2) * retTasaOCuota, retencionImporteDecLongitud);
                // The upper factor uses the Base plus half a unit minus precision, as for
                // traslados.
                decimal limSupRet = RoundUpDecimalPlaces((Base_Num + Base_NumDecLongSuma1 / 2 - precision) * retTasaOCuota, retencionImporteDecLongitud);

                if (!(limInfRet <= Convert.ToDecimal(conceptosRetencion.Attributes["Importe"].Value)
                     && Convert.ToDecimal(conceptosRetencion.Attributes["Importe"].Value) <= limSupRet))
                {
                    msgError += formaMsgError("CFDI40186", String.Format("El valor del campo {3} <{0}> que corresponde a {4} <{5}> no se encuentra entre el limite inferior <{1}> y superior <{2}> permitido", conceptosRetencion.Attributes["Importe"].Value, limInfRet, limSupRet, "Importe", "Retención", Impuesto));
                }
            }
        }
        /// <summary>
        /// Validates the third-party node of a concept: its RFC must differ from both emisor and
        /// receptor, and its régimen must be in c_RegimenFiscal.
        /// </summary>
        private void ValidaNodoConceptoACuentaTerceros(XmlNode concepto)
        {
            // Qualified-name lookup, as for Impuestos; with no such node there is nothing to
            // check.
            XmlNode ACuentaTerceros = concepto["cfdi:ACuentaTerceros"];
            if (ACuentaTerceros == null)
            {
                //no existe ese.
                return;
            }

            // Null when the attribute is missing; null then differs from both RFCs.
            string RfcACuentaTerceros = getValorAtributo(ACuentaTerceros, "RfcACuentaTerceros");
            string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
            string rfcReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;

            // Equality with either side fails; the message lists both RFCs.
            if (RfcACuentaTerceros == rfcEmisor || RfcACuentaTerceros == rfcReceptor)
            {
                msgError += formaMsgError("CFDI40188", string.Format("El valor del campo {0} <{1}>, debe ser diferente de los valores de los campos {2} <{3}> y {4} <{5}>", "RfcACuentaTerceros", RfcACuentaTerceros, "Rfc del Emisor", rfcEmisor, "Receptor", rfcReceptor));
            }

            string RegimenFiscalACuentaTerceros = getValorAtributo(ACuentaTerceros, "RegimenFiscalACuentaTerceros");
            // Catalog test against c_RegimenFiscal, the same catalog used for emisor and receptor.
            if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_RegimenFiscal, RegimenFiscalACuentaTerceros))
            {
                msgError += formaMsgError("CFDI40191", string.Format("El campo {0} <{1}> no contiene un valor del catálogo c_{2}.", "RegimenFiscalACuentaTerceros", RegimenFiscalACuentaTerceros, "RegimenFiscal"));
            }
        }
        /// <summary>
        /// Checks every InformacionAduanera child of a concept or of a Parte. vieneDeConcepto picks
        /// the error codes and a message suffix, so the same logic serves both levels.
        /// </summary>
        private void ValidaInformacionAduanera(XmlNode concepto, bool vieneDeConcepto)
        {
            // Concept level uses CFDI40194 and Parte level CFDI40199 for the pedimento-number
            // rules.
            string codigoErrorPedimento = vieneDeConcepto ? "CFDI40194" : "CFDI40199";
            string origenPedimento = vieneDeConcepto ? "" : " (Parte.InformacioAduanera)";

            foreach (XmlNode infoAduanera in concepto.SelectNodes("./cfdi:InformacionAduanera", nms))
            {
                // NumeroPedimento is read with .Value, so each InformacionAduanera must carry it.
                string pedimento = infoAduanera.Attributes["NumeroPedimento"].Value;
                // Fixed positions: two-digit year at 0, two-digit aduana at 4, four-digit patente
                // at 8 and six-digit consecutive at 15. The value must be at least 21 characters
                // long, otherwise Substring throws ArgumentOutOfRangeException.
                string pedimentoStrAnio = pedimento.Substring(0, 2);
                string pedimentoStrAduana = pedimento.Substring(4, 2);
                string pedimentoStrPatent = pedimento.Substring(8, 4);
                string pedimentoStrMovimiento = pedimento.Substring(15, 6);

                // The limit comes from the current system clock as a two-digit year, not from the
                // comprobante's Fecha.
                Int16 Anio = Convert.ToInt16(DateTime.Now.ToString("yy"));

                int pedimentoMaxCantidadMovimientos = 0;

                // With Comercio Exterior, customs data in concepts or partes is reported whenever
                // a NumeroPedimento exists.
                if (existeComplComExt && infoAduanera.Attributes["NumeroPedimento"] != null)
                {
                    msgError += formaMsgError(vieneDeConcepto ? "CFDI40195" : "CFDI40200", string.Format("El {0}NumeroPedimento <{1}> no debe existir si se incluye el complemento de comercio exterior", vieneDeConcepto ? "" : "campo Parte.InformacioAduanera.", pedimento));
                }
                // Compared as two-digit numbers: a pedimento year above the current two-digit year
                // fails.
                if (Convert.ToInt16(pedimentoStrAnio) > Anio)
                {
                    msgError += formaMsgError(codigoErrorPedimento, string.Format("El número de pedimento es inválido{2}. El valor de las posiciones uno y dos del NumeroPedimento <{0}> deben ser menor o igual que los últimos dos dígitos del año de la fecha actual <{1}>", pedimentoStrAnio, Anio, origenPedimento));
                }
                // Positions five and six must be an aduana key.
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_Aduana, pedimentoStrAduana))
                {
                    msgError += formaMsgError(codigoErrorPedimento, string.Format("El número de pedimento es inválido{1}. Las posiciones cinco y seis del NumeroPedimento <{0}> deben corresponder con una clave del catálogo de aduanas (catCFDI:c_Aduanas)", pedimentoStrAduana, origenPedimento));
                }
                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_PatenteAduanal, pedimentoStrPatent))
                {
                    msgError += formaMsgError(codigoErrorPedimento, string.Format("El número de pedimento es inválido{1}. Las posiciones nueve a la doce <{0}> deben corresponder con un número de patente del catálogo de patentes aduanales (catCFDI:c_PatenteAduanal)", pedimentoStrPatent, origenPedimento));
                }
                // The catalog returns the highest consecutive for that aduana, patente and year,
                // built as 20 plus the two digits; the last six digits must lie from 1 to that
                // maximum. A failed lookup also produces the message.
                if (!consultaCatSat40.getMaximoConsecutivo_PedimentoAduanal(pedimentoStrAduana, pedimentoStrPatent, "20" + pedimentoStrAnio, ref pedimentoMaxCantidadMovimientos)
                    || 1 > Convert.ToInt32(pedimentoStrMovimiento)
                    || Convert.ToInt32(pedimentoStrMovimiento) > pedimentoMaxCantidadMovimientos)
                {
                    msgError += formaMsgError(codigoErrorPedimento, string.Format("El número de pedimento es inválido{5}. El valor de los últimos seis dígitos <{0}> debe estar entre el valor mínimo 1 y el valor máximo de números consecutivos de la columna cantidad del catálogo catCFDI:c_NumPedimentoAduana <{1}> que correspondan a los usados por la aduana <{2}> en ese año <{3}> - <{4}>", pedimentoStrMovimiento, pedimentoMaxCantidadMovimientos, pedimentoStrAduana, "20" + pedimentoStrAnio, pedimentoStrPatent, origenPedimento));
                }
            }
        }
        /// <summary>
        /// Checks each Parte of a concept: catalog clave, ValorUnitario above zero, Importe inside
        /// the same tolerance window used for concepts, then the Parte's customs data.
        /// </summary>
        private void ValidaParte(XmlNode concepto)
        {
            decimal precision = Convert.ToDecimal(Math.Pow(10, -12));

            // ClaveProdServ and ValorUnitario are read with .Value, so each Parte must carry both.
            foreach (XmlNode parte in concepto.SelectNodes("./cfdi:Parte", nms))
            {
                string cProdServ = parte.Attributes["ClaveProdServ"].Value;
                string valorUnitStr = parte.Attributes["ValorUnitario"].Value;
                decimal valorUnitNum = Convert.ToDecimal(parte.Attributes["ValorUnitario"].Value);
                int valorUnitStrDecLong = getLongitudDecimales(valorUnitStr);
                // One unit in ValorUnitario's last written decimal, as for concepts.
                decimal valorUnitStrPuntosAsPotencia = Convert.ToDecimal(Math.Pow(10, valorUnitStrDecLong * -1));
                string cantidadStr = null;
                decimal cantidadNum = 0;
                int cantidadStrNumDecLong = 0;
                decimal cantidadPuntosAsPotencia = 0;
                int valorImporteStrNumDecLong = 0;

                decimal Factotor_MarguenInf = 0;
                decimal Factotor_MarguenSup = 0;
                // The window is built only when ValorUnitario, Importe and Cantidad all exist;
                // otherwise both bounds stay 0.
                if (parte.Attributes["ValorUnitario"] != null && parte.Attributes["Importe"] != null && parte.Attributes["Cantidad"] != null)
                {
                    valorImporteStrNumDecLong = getLongitudDecimales(parte.Attributes["Importe"].Value);

                    cantidadStr = parte.Attributes["Cantidad"].Value;
                    cantidadNum = Convert.ToDecimal(cantidadStr);
                    cantidadStrNumDecLong = getLongitudDecimales(cantidadStr);
                    cantidadPuntosAsPotencia = Convert.ToDecimal(Math.Pow(10, cantidadStrNumDecLong * -1));

                    // Same formula as for concepts with the factors in the other order, which
                    // gives the same product.
                    Factotor_MarguenInf = TruncateDecimalPlaces((valorUnitNum - valorUnitStrPuntosAsPotencia / 2) * (cantidadNum - cantidadPuntosAsPotencia / 2), valorImporteStrNumDecLong);
                    Factotor_MarguenSup = RoundUpDecimalPlaces((valorUnitNum + valorUnitStrPuntosAsPotencia / 2 - precision) * (cantidadNum + cantidadPuntosAsPotencia / 2 - precision), valorImporteStrNumDecLong);
                }

                if (!consultaCatSat40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_ClaveProdServ, cProdServ))
                {
                    msgError += formaMsgError("CFDI40196", String.Format("El campo {0}.{1} <{2}> no contiene un valor del catálogo c_{1}", "Parte", "ClaveProdServ", cProdServ));
                }

                // Zero and negative values both fail.
                if (parte.Attributes["ValorUnitario"] != null && Convert.ToDecimal(parte.Attributes["ValorUnitario"].Value) <= 0)
                {
                    msgError += formaMsgError("CFDI40197", string.Format("El valor del campo {0}.{1} <{2}> debe ser mayor que 0", "Parte", "ValorUnitario", parte.Attributes["ValorUnitario"].Value));
                }

                if (parte.Attributes["Importe"] != null)
                {   //debe existir precio unitario para poder evaluar su importe
                    // Importe without ValorUnitario cannot be checked and is reported instead.
                    if (parte.Attributes["ValorUnitario"] == null)
                    {
                        msgError += formaMsgError("CFDI40999", string.Format("Error no clasificado. Se requiere el atributo {0}.{1} para validar el atributo {0}.{2}", "Parte", "ValorUnitario", "Importe"));
                    }
                    else
                    {
                        if (!(Factotor_MarguenInf <= Convert.ToDecimal(parte.Attributes["Importe"].Value) && Convert.ToDecimal(parte.Attributes["Importe"].Value) <= Factotor_MarguenSup))
                        {
                            msgError += formaMsgError("CFDI40198", string.Format("El valor del campo {0}.{1} <{2}> no se encuentra entre el límite inferior <{3}> y superior <{4}> permitido", "Parte", "Importe", parte.Attributes["Importe"].Value, Factotor_MarguenInf, Factotor_MarguenSup));
                        }
                    }
                }
                // false selects the Parte-level codes and adds the Parte suffix to the messages.
                ValidaInformacionAduanera(parte, false);
            }
        }

        /// <summary>
        /// Valida el nodo impuestos existente en el comprobante.
        /// </summary>
        private void ValidaNodoImpuestos()
        {
            // T, P and N forbid Impuestos at both comprobante and concept level; one message
            // covers either.
            if ((TipoComprobante == ComprobanteType.Traslado || TipoComprobante == ComprobanteType.Pago || TipoComprobante == ComprobanteType.Nomina))
            {   //COMPROBANTE - impuestos. no debe existir elemento impuestos si el comprobante =T o P o N.
                if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Impuestos", nms).Count > 0 || xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos", nms).Count > 0)
                {
                    msgError += formaMsgError("CFDI40201", string.Format("Cuando el {0} <{1}> sea T, N o P, el elemento {2} no debe existir", "TipoDeComprobante", getStringTipoComprobante(), "cfdi:Impuestos"));
                }
            }
            // Detail checks run only with exactly one comprobante Impuestos node;
            // ValidaNodosRetencion and ValidaNodosTraslado read that node's attributes directly
            // and rely on it existing.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Impuestos", nms).Count == 1)
            {
                XmlNode impuestos = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms);
                decimal impRetenidos = 0;
                decimal impTrasladados = 0;
                int impRetencion_existeNumDeIvaIsrIeps = 0;
                int impTraslado_existeNumDeIvaIsrIeps = 0;


                System.Xml.Linq.XElement impuestosXElement = impuestos.GetXElement();
                // TotalImpuestosRetenidos must respect the currency decimals and equal the rounded
                // sum of the global Retencion importes.
                if (impuestos.Attributes["TotalImpuestosRetenidos"] != null)
                {
                    if (!(esNumDecimalesCorrectoPorMoneda(impuestos.Attributes["TotalImpuestosRetenidos"].Value)))
                    {
                        msgError += formaMsgError("CFDI40202", string.Format("El valor del campo {0} <{1}> debe tener hasta la cantidad de decimales que soporte la moneda <{2}>: <{3}>", "TotalImpuestosRetenidos", impuestos.Attributes["TotalImpuestosRetenidos"].Value, Moneda, cantDecimMoneda));
                    }

                    resulOperXpath = impuestosXElement.XPathEvaluate(@"count(./cfdi:Retenciones/cfdi:Retencion)", nms);
                    impRetencion_existeNumDeIvaIsrIeps = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;

                    // With no Retencion children the total cannot be matched and is reported
                    // outright.
                    if (impRetencion_existeNumDeIvaIsrIeps == 0)
                    {
                        msgError += formaMsgError("CFDI40203", string.Format("El valor del campo {0} <{1}> no es igual a la suma de los Importes registrados en el elemento hijo {2} <{3}>", "TotalImpuestosRetenidos", impuestos.Attributes["TotalImpuestosRetenidos"].Value, "Retencion", "NO EXISTEN"));
                    }
                    else
                    {
                        // Summed as a double, converted, then rounded to currency decimals before
                        // the exact comparison.
                        resulOperXpath = impuestosXElement.XPathEvaluate(@"sum(./cfdi:Retenciones/cfdi:Retencion/@Importe)", nms);
                        impRetenidos = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
                        impRetenidos = RedondeaADecimalesMonedaCfdi(impRetenidos);
                        if (Convert.ToDecimal(impuestos.Attributes["TotalImpuestosRetenidos"].Value) != impRetenidos)
                        {
                            msgError += formaMsgError("CFDI40203", string.Format("El valor del campo {0} <{1}> debe ser igual a la suma de los Importes registrados en el elemento hijo {2} <{3}>", "TotalImpuestosRetenidos", impuestos.Attributes["TotalImpuestosRetenidos"].Value, "Retencion", impRetenidos));
                        }
                    }
                }
                // Same checks for TotalImpuestosTrasladados against the global Traslado importes.
                if (impuestos.Attributes["TotalImpuestosTrasladados"] != null)
                {
                    // validamos que importe en impuestos sea igual a la suma de importes en traslado/traslado.@Importe
                    if (!(esNumDecimalesCorrectoPorMoneda(impuestos.Attributes["TotalImpuestosTrasladados"].Value)))
                    {
                        msgError += formaMsgError("CFDI40204", string.Format("El valor del campo {0} <{1}> debe tener hasta la cantidad de decimales que soporte la moneda <{2}>: <{3}>", "TotalImpuestosTrasladados", impuestos.Attributes["TotalImpuestosTrasladados"].Value, Moneda, cantDecimMoneda));
                    }

                    // Only non-Exento global traslados count toward the requirement.
                    resulOperXpath = impuestosXElement.XPathEvaluate(@"count(./cfdi:Traslados/cfdi:Traslado[@TipoFactor != 'Exento'])", nms);
                    impTraslado_existeNumDeIvaIsrIeps = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;

                    if (impTraslado_existeNumDeIvaIsrIeps == 0)
                    {
                        msgError += formaMsgError("CFDI40205", string.Format("El valor del campo {0} <{1}> no es igual a la suma de los Importes registrados en el elemento hijo {2} <{3}>", "TotalImpuestosTrasladados", impuestos.Attributes["TotalImpuestosTrasladados"].Value, "Traslado", "NO EXISTEN"));
                    }
                    else
                    {
                        // Exento entries have no Importe, so summing every Traslado gives the same
                        // result as summing the taxed ones.
                        resulOperXpath = impuestosXElement.XPathEvaluate(@"sum(./cfdi:Traslados/cfdi:Traslado/@Importe)", nms);
                        impTrasladados = resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0;
                        impTrasladados = RedondeaADecimalesMonedaCfdi(impTrasladados);
                        if (Convert.ToDecimal(impuestos.Attributes["TotalImpuestosTrasladados"].Value) != impTrasladados)
                        {
                            msgError += formaMsgError("CFDI40205", string.Format("El valor del campo {0} <{1}> no es igual a la suma de los Importes registrados en el elemento hijo {2} <{3}>", "TotalImpuestosTrasladados", impuestos.Attributes["TotalImpuestosTrasladados"].Value, "Traslado", impTrasladados));
                        }
                    }
                }
                ValidaNodosRetencion();
                ValidaNodosTraslado();
            }
        }
        /// <summary>
        /// Cross-checks the global Retenciones: TotalImpuestosRetenidos must exist, each Impuesto
        /// may appear once, each code must be a retención tax with allowed decimals, and each
        /// Importe must equal the rounded sum of concept retenciones with the same Impuesto.
        /// </summary>
        private void ValidaNodosRetencion()
        {
            int ivaRetenidos_resultNum = 0;
            int isrRetenidos_resultNum = 0;
            int iepsRetenidos_resultNum = 0;



            //Traslado/Impuesto/Importe
            XmlNodeList impuesto_retenciones = xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion", nms);
            string impRetIndexImp = "";
            decimal impRetIndexImporte = Convert.ToDecimal(0);
            string impRetIndexImporteStr = "";

            // Nothing is checked when there are no global Retencion elements.
            if (impuesto_retenciones.Count > 0)
            {   //si existe elemento hijo...retenciones (al menos un hijo de tipo retencion.)
                //debe existir el campo totalImpuestosRetenidos donde subtotal = suma de los hijos.
                if (xmlCfdi.DocumentElement.SelectSingleNode(@"/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["TotalImpuestosRetenidos"] == null)
                {
                    msgError += formaMsgError("CFDI40206", String.Format("Debe existir el campo {0}", "TotalImpuestosRetenidos"));
                }
                // Codes 001, 002 and 003 are counted separately, held in the variables named ISR,
                // IVA and IEPS; more than one entry of any code is an error.
                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '001'])", nms);
                isrRetenidos_resultNum = resulOperXpath == null ? 0 : Convert.ToInt16(resulOperXpath);
                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '002'])", nms);
                ivaRetenidos_resultNum = resulOperXpath == null ? 0 : Convert.ToInt16(resulOperXpath);
                resulOperXpath = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '003'])", nms);
                iepsRetenidos_resultNum = resulOperXpath == null ? 0 : Convert.ToInt16(resulOperXpath);
                // The message lists all three counts so the duplicate code is visible.
                if (ivaRetenidos_resultNum > 1 || isrRetenidos_resultNum > 1 || iepsRetenidos_resultNum > 1)
                {
                    msgError += formaMsgError("CFDI40208", String.Format("Debe haber sólo un registro por cada tipo de impuesto retenido <IVA-{0}, IEPS-{1}, ISR-{2}>", ivaRetenidos_resultNum, iepsRetenidos_resultNum, isrRetenidos_resultNum));
                }

                // Impuesto and Importe are read with .Value, so every global Retencion must carry
                // both.
                foreach (XmlNode impuesto_retencion in impuesto_retenciones)
                {
                    int existeConceptoImpuestos = 0;
                    impRetIndexImp = impuesto_retencion.Attributes["Impuesto"].Value;
                    impRetIndexImporteStr = impuesto_retencion.Attributes["Importe"].Value;
                    impRetIndexImporte = Convert.ToDecimal(impuesto_retencion.Attributes["Importe"].Value);
                    int impRetIndexImporteDecimales = getLongitudDecimales(impRetIndexImporteStr);
                    // The code must be valid as a retención tax in the catalog.
                    if (!consultaCatSat40.esImpuestoDeTipoCorrecto(impRetIndexImp, Catalogos40BdSAT_DAL.tipoImpuesto.Retencion))
                    {
                        msgError += formaMsgError("CFDI40207", String.Format("El campo {1}.{2} <{0}> no contiene un valor del catálogo c_Impuesto", impRetIndexImp, "Retencion", "Impuesto"));
                    }

                    // Global retención importes follow the currency decimal limit.
                    if (!esNumDecimalesCorrectoPorMoneda(impRetIndexImporteStr))
                    {
                        msgError += formaMsgError("CFDI40210", String.Format("El valor del campo {3} <{0}> correspondiente a {4} <{5}> debe tener hasta la cantidad de decimales que soporte la moneda <{1}>: <{2}>", impRetIndexImporteStr, Moneda, cantDecimMoneda, "Importe", "Retención", impRetIndexImp));
                    }

                    //para la validacion... se considera solo COMPROBANTE.CONCEPTOS.CONCEPTO.IMPUESTOS.RETENCIONES
                    resulOperXpath = xDocCfdi.XPathEvaluate(string.Format(@"count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '{0}'])", impRetIndexImp), nms);

                    // Only concept-level retenciones feed the comparison.
                    existeConceptoImpuestos = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;

                    // When no concept retains this Impuesto, the global entry has nothing to
                    // match.
                    if (existeConceptoImpuestos == 0)
                    {
                        msgError += formaMsgError("CFDI40211", String.Format("El campo {3} <{0}> correspondiente a {4} no es igual a la suma de los importes de los impuestos retenidos registrados en los conceptos <{1}> donde el impuesto sea igual al campo impuesto de este elemento <{2}>", impuesto_retencion.Attributes["Importe"].Value, "NO EXISTEN", impuesto_retencion.Attributes["Impuesto"].Value, "Importe", "Retención"));
                    }
                    else
                    {
                        resulOperXpath = xDocCfdi.XPathEvaluate(string.Format(@"sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion[@Impuesto = '{0}']/@Importe)", impRetIndexImp), nms);
                        // Concept importes for this Impuesto are summed as a double, rounded to
                        // currency decimals and compared exactly with the global Importe: 10.00
                        // and 5.25 require 15.25.
                        if (impRetIndexImporte != RedondeaADecimalesMonedaCfdi(resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0))
                        {
                            msgError += formaMsgError("CFDI40211", String.Format("El campo {3} <{0}> correspondiente a {4} no es igual a la suma de los importes de los impuestos retenidos registrados en los conceptos <{1}> donde el impuesto sea igual al campo impuesto de este elemento <{2}>", impuesto_retencion.Attributes["Importe"].Value, resulOperXpath, impuesto_retencion.Attributes["Impuesto"].Value, "Importe", "Retención"));
                        }
                    }
                }
            }
        }
        private void ValidaNodosTraslado()
        {
            //Traslado/Impuesto/Importe
            int trasladosGravados = Convert.ToInt32(xDocCfdi.XPathEvaluate(@"count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@TipoFactor != 'Exento'])", nms));
            string impTraImpuestoIndex;
            string impTraTipoFactorImpIndex;
            string impTraBaseIndex;

            decimal limInfTras = 0;
            decimal limSupTras = 0;


            // At least one taxed global traslado requires TotalImpuestosTrasladados; when all are
            // Exento, or there are none, it must be absent.
            if (trasladosGravados > 0)
            {
                if (xmlCfdi.DocumentElement.SelectSingleNode(@"/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["TotalImpuestosTrasladados"] == null)
                {
                    msgError += formaMsgError("CFDI40212", String.Format("Debe existir el campo {0}", "TotalImpuestosTrasladados"));
                }
            }
            else
            {
                // The message names the field and explains that only exento traslados exist.
                if (xmlCfdi.DocumentElement.SelectSingleNode(@"/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["TotalImpuestosTrasladados"] != null)
                {
                    msgError += formaMsgError("CFDI40212", String.Format("Debe existir el campo {0} (No debe existir ya que solo existen Tralados Exentos)", "TotalImpuestosTrasladados"));
                }
            }
            if (xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms).Count > 0)
            {
                // Impuesto is read with .Value; TipoFactor and Base come through getValorAtributo
                // and are null when missing.
                foreach (XmlNode traslado in xmlCfdi.DocumentElement.SelectNodes(@"/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado", nms))
                {
                    //obtenemos el impusto, base y factor
                    impTraImpuestoIndex = traslado.Attributes["Impuesto"].Value;
                    impTraTipoFactorImpIndex = getValorAtributo(traslado, "TipoFactor");
                    impTraBaseIndex = getValorAtributo(traslado, "Base");

                    // Exento must have neither TasaOCuota nor Importe; every other factor needs
                    // both.
                    if (impTraTipoFactorImpIndex == "Exento")
                    {
                        if (existeAtributo(traslado, "TasaOCuota") || existeAtributo(traslado, "Importe"))
                        {
                            msgError += formaMsgError("CFDI40213", string.Format("Deben exitir los campos {0}, {1} y {2} (No deben existir los atributos {3} e {4} para TipoFacotr <{5}>)", "Base", "Impuesto", "TipoFactor", "TasaOCuota", "Importe", "Exento"));
                        }
                    }
                    else
                    {
                        if (!existeAtributo(traslado, "TasaOCuota") || !existeAtributo(traslado, "Importe"))
                        {
                            msgError += formaMsgError("CFDI40213", string.Format("Deben exitir los campos {0}, {1} y {2} (deben existir los atributos {3} e {4} para TipoFacotr <{5}>)", "Base", "Impuesto", "TipoFactor", "TasaOCuota", "Importe", impTraTipoFactorImpIndex));
                        }
                    }

                    // The global Base must respect the currency decimal limit.
                    if (!esNumDecimalesCorrectoPorMoneda(impTraBaseIndex))
                    {
                        msgError += formaMsgError("CFDI40214", string.Format("El valor del campo {3} <{0}> correspondiente a {4} <{5}> debe tener hasta la cantidad de decimales que soporte la moneda <{1}>: <{2}>", impTraBaseIndex, Moneda, cantDecimMoneda, "Base", "Traslado", impTraImpuestoIndex));
                    }

                    //para la validacion... se considera solo COMPROBANTE.CONCEPTOS.CONCEPTO.IMPUESTOS.TRASLADOS.TRASLADO.BASE
                    System.Xml.Linq.XNamespace ns = System.Xml.Linq.XNamespace.Get("http://www.sat.gob.mx/cfd/4");
                    decimal sumSubstraitBasesImpTrasladadosXConcepto = 0;
                    // The global Base must equal the rounded sum of concept Bases with the same
                    // Impuesto and TipoFactor Exento, or, for taxed entries, the same Impuesto,
                    // TipoFactor and TasaOCuota text. Concept Bases 100.00 and 50.50 at 0.160000
                    // require a global Base of 150.50.
                    if (impTraTipoFactorImpIndex == "Exento")
                    {
                        // LINQ to XML walks the namespace-qualified elements directly;
                        // decimal.Parse converts each concept Base.
                        sumSubstraitBasesImpTrasladadosXConcepto = xDocCfdi.Element(ns + "Comprobante").Element(ns + "Conceptos").Elements(ns + "Concepto")
                                        .Elements(ns + "Impuestos").Elements(ns + "Traslados").Elements(ns + "Traslado")
                                        .Where(nm => (string)nm.Attribute("Impuesto") == impTraImpuestoIndex && (string)nm.Attribute("TipoFactor") == "Exento")
                                        .Select(nm => decimal.Parse(nm.Attribute("Base").Value)).Sum();
                    }
                    else
                    {
                        // TasaOCuota is compared as text, so 0.16 and 0.160000 are grouped
                        // separately.
                        sumSubstraitBasesImpTrasladadosXConcepto = xDocCfdi.Element(ns + "Comprobante").Element(ns + "Conceptos").Elements(ns + "Concepto")
                                        .Elements(ns + "Impuestos").Elements(ns + "Traslados").Elements(ns + "Traslado")
                                        .Where(nm => (string)nm.Attribute("Impuesto") == impTraImpuestoIndex && (string)nm.Attribute("TipoFactor") == impTraTipoFactorImpIndex && (string)nm.Attribute("TasaOCuota") == traslado.Attributes["TasaOCuota"].Value)
                                        .Select(nm => decimal.Parse(nm.Attribute("Base").Value)).Sum();
                    }
                    // Rounded with the configured mode before the exact comparison.
                    decimal sumAndRoundedSubstraitBasesImpTrasladadosXConcepto = RedondeaADecimalesMonedaCfdi(sumSubstraitBasesImpTrasladadosXConcepto);

                    if (Convert.ToDecimal(impTraBaseIndex) != sumAndRoundedSubstraitBasesImpTrasladadosXConcepto)
                    {
                        msgError += formaMsgError("CFDI40215", string.Format("El campo {3} <{0}> correspondiente a {4} no es igual al redondeo de la suma de los importes de las bases trasladados <{1}> registrados en los conceptos donde el impuesto del concepto sea igual al campo {5} <{2}> de este elemento y la {6} del concepto sea igual al campo {7} <{8}> de este elemento", impTraBaseIndex, sumAndRoundedSubstraitBasesImpTrasladadosXConcepto, impTraImpuestoIndex, "Base", "Traslado", "impuesto", "TasaOCuota", "TasaOCuota", traslado.Attributes["TasaOCuota"] != null ? traslado.Attributes["TasaOCuota"].Value : "NULO"));
                    }

                    // The global code must be valid as a trasladado tax.
                    if (!consultaCatSat40.esImpuestoDeTipoCorrecto(impTraImpuestoIndex, Catalogos40BdSAT_DAL.tipoImpuesto.Trasladado))
                    {
                        msgError += formaMsgError("CFDI40217", String.Format("El campo {1}.{2} <{0}> no contiene un valor del catálogo c_Impuesto", impTraImpuestoIndex, "Traslado", "Impuesto"));
                    }
                    // Counts global traslados with the same Impuesto, TipoFactor and TasaOCuota,
                    // or with no TasaOCuota for Exento; the current entry is included, so a count
                    // above one means a duplicate.
                    resulOperXpath = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = '{0}' and @TipoFactor = '{1}'{2}])", impTraImpuestoIndex, traslado.Attributes["TipoFactor"].Value, (impTraTipoFactorImpIndex == "Exento" ? " and not(@TasaOCuota)" : string.Format(" and @TasaOCuota =  '{0}'", traslado.Attributes["TasaOCuota"].Value))), nms);
                    if (resulOperXpath != null && Convert.ToInt16(resulOperXpath) > 1)
                    {
                        msgError += formaMsgError("CFDI40218", String.Format("Debe haber sólo un registro con la misma combinación de impuesto <{0}>, factor <{1}> y tasa <{2}> por cada traslado", impTraImpuestoIndex, traslado.Attributes["TipoFactor"].Value, (traslado.Attributes["TasaOCuota"] != null ? traslado.Attributes["TasaOCuota"].Value : "NULO")));
                    }
                    // Fixed catalog value first, catalog range second, as for concept traslados.
                    if (traslado.Attributes["TasaOCuota"] != null && !consultaCatSat40.esTasaOCuotaCorrectaParaTrasladoYFactor(traslado.Attributes["TasaOCuota"].Value, impTraImpuestoIndex, traslado.Attributes["TipoFactor"].Value))
                    {
                        if (consultaCatSat40.getRangoParaTasaOCuotaTraslado(traslado.Attributes["Impuesto"].Value, traslado.Attributes["TipoFactor"].Value, ref limInfTras, ref limSupTras))
                        {
                            if (!(limInfTras <= Convert.ToDecimal(traslado.Attributes["TasaOCuota"].Value) && Convert.ToDecimal(traslado.Attributes["TasaOCuota"].Value) <= limSupTras))
                            {
                                msgError += formaMsgError("CFDI40219", string.Format("El valor del campo {3} <{0}> que corresponde a {4} debe corresponder a un valor del catálogo c_{3} donde la columna impuesto corresponda con el campo {5} <{1}> y la columna factor corresponda con el campo {6} <{2}>", traslado.Attributes["TasaOCuota"].Value, impTraImpuestoIndex, traslado.Attributes["TipoFactor"].Value, "TasaOCuota", "Traslado", "impuesto", "TipoFactor"));
                            }
                        }
                        else
                        {
                            msgError += formaMsgError("CFDI40219", string.Format("El valor del campo {3} <{0}> que corresponde a {4} debe corresponder a un valor del catálogo c_{3} donde la columna impuesto corresponda con el campo {5} <{1}> y la columna factor corresponda con el campo {6} <{2}>", traslado.Attributes["TasaOCuota"].Value, impTraImpuestoIndex, traslado.Attributes["TipoFactor"].Value, "TasaOCuota", "Traslado", "impuesto", "TipoFactor"));
                        }
                    }

                    // Importe checks apply only to entries that have one, which excludes Exento.
                    if (traslado.Attributes["Importe"] != null)
                    {
                        //validamos aqui que los importes estén en los rangos permitido...
                        if (!esNumDecimalesCorrectoPorMoneda(traslado.Attributes["Importe"].Value))
                        {
                            msgError += formaMsgError("CFDI40220", String.Format("El valor del campo {3} <{0}> correspondiente a {4} <{5}> debe tener hasta la cantidad de decimales que soporte la moneda <{1}>: <{2}>", traslado.Attributes["Importe"].Value, Moneda, cantDecimMoneda, "Importe", "Traslado", impTraImpuestoIndex));
                        }
                        // Concept traslados are matched by Impuesto and TasaOCuota only, not by
                        // TipoFactor, then summed, rounded and compared exactly with this Importe.
                        resulOperXpath = xDocCfdi.XPathEvaluate(String.Format(@"count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = '{0}' and @TasaOCuota = '{1}'])", impTraImpuestoIndex, traslado.Attributes["TasaOCuota"].Value), nms);

                        int existeConceptoImpuestos_impEspecTasa = resulOperXpath != null ? Convert.ToInt32(resulOperXpath) : 0;
                        // No concept with this Impuesto and rate means the global Importe has
                        // nothing to match.
                        if (existeConceptoImpuestos_impEspecTasa == 0)
                        {
                            msgError += formaMsgError("CFDI40221", String.Format("El campo {4} <{0}> correspondiente a {5} no es igual a la suma de los importes de los impuestos trasladados registrados en los conceptos <{1}> donde el impuesto del concepto sea igual al campo impuesto de este elemento <{2}> y la {6} del concepto sea igual al campo {6} de este elemento <{3}>", traslado.Attributes["Importe"].Value, "NO EXISTEN", impTraImpuestoIndex, traslado.Attributes["TasaOCuota"].Value, "Importe", "Traslado", "TasaOCuota"));
                        }
                        else
                        {
                            // The message prints the raw XPath sum, before rounding.
                            resulOperXpath = xDocCfdi.XPathEvaluate(String.Format(@"sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado[@Impuesto = '{0}' and @TasaOCuota = '{1}']/@Importe)", impTraImpuestoIndex, traslado.Attributes["TasaOCuota"].Value), nms);
                            if (Convert.ToDecimal(traslado.Attributes["Importe"].Value) != RedondeaADecimalesMonedaCfdi(resulOperXpath != null ? Convert.ToDecimal(resulOperXpath) : 0))
                            {
                                msgError += formaMsgError("CFDI40221", String.Format("El campo {4} <{0}> correspondiente a {5} no es igual a la suma de los importes de los impuestos trasladados registrados en los conceptos <{1}> donde el impuesto del concepto sea igual al campo impuesto de este elemento <{2}> y la {6} del concepto sea igual al campo {6} de este elemento <{3}>", traslado.Attributes["Importe"].Value, resulOperXpath, impTraImpuestoIndex, traslado.Attributes["TasaOCuota"].Value, "Importe", "Traslado", "TasaOCuota"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the MXN ceiling for Total. The catalog returns a general maximum for the type
        /// letter plus two Nómina ceilings, one for TotalSueldos and one for separation or
        /// retirement totals.
        /// </summary>
        private decimal getMaximoParaTotalPorTipoComprobante(bool existeNominaTotalSueldos, bool existeNominaTotalSeparacionIndemnizacion, bool existeNominaTotalJubilacionPensionRetiro)
        {
            decimal maxVal = 0;
            decimal max_NomTotalSueldos = 0;
            decimal max_NomTotalSepIndmn_TotalJubPenRet = 0;

            // The general maximum is the result for every type except N, and also for N when none
            // of the three percepción totals is present.
            maxVal = consultaCatSat40.getValorMaximoPorTipoComprobante(getStringTipoComprobante(), ref max_NomTotalSueldos, ref max_NomTotalSepIndmn_TotalJubPenRet);
            if (TipoComprobante == ComprobanteType.Nomina)
            {   //validamos que en nomina[totSueldos, totSep.../totJub..] esté dentro de rango.
                // Only TotalSueldos present: its own ceiling applies.
                if (existeNominaTotalSueldos && !existeNominaTotalJubilacionPensionRetiro & !existeNominaTotalSeparacionIndemnizacion)
                {
                    maxVal = max_NomTotalSueldos;
                }
                else
                {
                    // Only separation or retirement totals present: the second ceiling applies.
                    if (!existeNominaTotalSueldos && (existeNominaTotalSeparacionIndemnizacion || existeNominaTotalJubilacionPensionRetiro))
                    {
                        maxVal = max_NomTotalSepIndmn_TotalJubPenRet;
                    }
                    else
                    {
                        // Both kinds present: the two ceilings are added.
                        if (existeNominaTotalSueldos && (existeNominaTotalSeparacionIndemnizacion || existeNominaTotalJubilacionPensionRetiro))
                        {
                            maxVal = max_NomTotalSueldos + max_NomTotalSepIndmn_TotalJubPenRet;
                        }
                    }
                }
                return maxVal;
            }
            else
            {
                return maxVal;
            }
        }
        /// <summary>
        /// Counts characters after the first '.': 12.345 gives 3, 12 gives 0 and 12. gives 0. With
        /// two dots, only the segment between them is counted.
        /// </summary>
        private int getLongitudDecimales(string valor)
        {
            int longitud = 0;

            // Splitting on '.' means a value without a dot yields one segment and a length of 0.
            if (valor.Split('.').Count() > 1)
            {
                longitud = valor.Split('.').ToList().ElementAt<string>(1).Length;
            } else  { longitud = 0; }
            return longitud;
        }
        /// <summary>
        /// Cuts value toward zero at precision decimals: 15.675 at 2 becomes 1567.5, then 1567,
        /// then 15.67, and −1.239 becomes −1.23. Zero returns 0 directly; a negative precision
        /// throws.
        /// </summary>
        private static decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            decimal step = 0;
            if (precision < 0)
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            try
            {
                // Zero takes the else branch and returns step, which is 0.
                if (value != 0)
                {
                    step = (decimal)Math.Pow(10, precision);

                    // Math.Truncate drops the fraction of the scaled value, always toward zero.
                    decimal tmp = Math.Truncate(step * value);

                    return tmp / step;
                }
                else
                {
                    step = 0;
                }
            }
            catch (Exception ex)
            {
                // The catch only rethrows, so an overflow from step * value reaches the caller
                // unchanged.
                throw;
            }
            return step;
        }
        /// <summary>
        /// Rounds toward positive infinity at precision decimals: 26.3749 at 2 becomes 2637.49,
        /// then 2638, then 26.38; for negatives Ceiling moves toward zero, so −1.239 becomes −1.23.
        /// </summary>
        private static decimal RoundUpDecimalPlaces(decimal value, int precision)
        {
            decimal step = 0;
            if (precision < 0)
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            try
            {
                if (value != 0)
                {
                    step = (decimal)Math.Pow(10, precision);

                    // Math.Ceiling lifts any fraction of the scaled value, which is why the
                    // callers subtract precision first.
                    decimal tmp = Math.Ceiling(step * value);

                    return tmp / step;
                }
                else
                {
                    step = 0;
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            return step;
        }
        /// <summary>
        /// Redondea el valor indicado a la cantidad de decimales de la moneda del comprobante.
        /// </summary>
        /// <param name="value">Valor a redondear.</param>
        private decimal RedondeaADecimalesMonedaCfdi(decimal value)
        {
            // Uses cantDecimMoneda and tipoRedondeo from the instance, so results depend on
            // ObtenInformacionGeneralCfdi having run.
            return RedondeaADecimales(value, cantDecimMoneda, this.tipoRedondeo);
        }
        /// <summary>
        /// Shared rounding helper: negative precision throws here, and Math.Round also rejects more
        /// than 28 decimals.
        /// </summary>
        private static decimal RedondeaADecimales(decimal value, int precision, MidpointRounding pTipoRedondeo)
        {
            if (precision < 0)
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            // The midpoint mode only matters for values exactly halfway, such as 0.625 at two
            // decimals.
            return Math.Round(value, precision, pTipoRedondeo);
        }
        /// <summary>
        /// True when valor has no more decimals than the currency allows; fewer are fine, and a
        /// value without '.' always passes. With two, 10, 10.1 and 10.10 pass and 10.101 fails. A
        /// currency count of -1 makes it throw.
        /// </summary>
        private bool esNumDecimalesCorrectoPorMoneda(string valor)
        {
            if (cantDecimMoneda == -1)
            {
                throw new ArgumentOutOfRangeException("Moneda no reconocida");
            }
            else
            {
                // Only the segment after the first dot is measured.
                if (valor.Split('.').Count() > 1)
                {
                    if (valor.Split('.').ToList().ElementAt<string>(1).Length > cantDecimMoneda)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Same rule against an explicit maximum; the concept Descuento check passes Importe's
        /// decimal count.
        /// </summary>
        private bool esNumDecimalesCorrecto(string valor, int numDecimalesMax)
        {
            if (numDecimalesMax == -1)
            {
                throw new ArgumentOutOfRangeException("Máximo numero de decimales inválido");
            }
            else
            {
                if (valor.Split('.').Count() > 1)
                {
                    if (valor.Split('.').ToList().ElementAt<string>(1).Length > numDecimalesMax)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Obtiene el valor del atributo indicado del nodo, o null si no existe.
        /// </summary>
        /// <returns></returns>
        private string getValorAtributo(XmlNode nd, string atributoName)
        {
            // A missing attribute returns null rather than throwing, which the callers use as the
            // absence marker.
            if (nd.Attributes[atributoName] == null)
                return null;
            else
                return nd.Attributes[atributoName].Value.ToString();
        }

        /// <summary>
        /// Revisa si existe este atributo en este nodo.
        /// </summary>
        /// <param name="nd"></param>
        /// <param name="atributoName"></param>
        /// <returns></returns>
        private bool existeAtributo(XmlNode nd, string atributoName)
        {
            // True exactly when the node has the attribute, whatever its value, including an empty
            // one.
            return nd.Attributes[atributoName] == null ? false : true;
        }
        /// <summary>
        /// Line terminator appended to each message; it is Environment.NewLine, so it differs by
        /// platform.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Builds one message line as code, space, hyphen, space, text, period and newline, for
        /// example CFDI40113 - texto. followed by a line break.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            return String.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }

        /// <summary>
        /// Maps TipoComprobante back to its letter for catalog lookups, the Total ceiling lookup
        /// and messages; the default branch is only reached for a value outside the five members.
        /// </summary>
        private string getStringTipoComprobante()
        {
            switch (TipoComprobante)
            {
                case ComprobanteType.Ingreso:
                    { return "I"; }
                case ComprobanteType.Egreso:
                    { return "E"; }
                case ComprobanteType.Traslado:
                    { return "T"; }
                case ComprobanteType.Pago:
                    { return "P"; }
                case ComprobanteType.Nomina:
                    { return "N"; }
                default:
                    { return "<DESCONOCIDO>"; }
            }
        }

    }
}
