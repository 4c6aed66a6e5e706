/*
 * Checks a CFDI 3.3 payment receipt that carries a Pagos 1.0 complement against a fixed set of CRP
 * rules, and collects every breach as text instead of stopping at the first one. The constructor
 * sets the thread culture, rejects any version other than 3.3, opens a catalog lookup keyed by the
 * document's Fecha and builds the namespace manager that every XPath query relies on. The public
 * entry point clears the shared message buffer, runs the receipt-level checks and then the
 * complement checks, and reports success only when nothing was appended. Each Pago is validated on
 * its own and hands every DoctoRelacionado, along with the payment's amount and currency, to a
 * per-document check. Catalog lookups supply decimal places, exchange-rate bounds, the maximum
 * amount and account patterns.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using MiteRia.DAL;
using MiteRia.Extensiones;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// An instance is bound to one document: the document, the namespaces and the catalog context
    /// are fixed in the constructor. msgError is shared by all the private checks, which only ever
    /// append to it.
    /// </summary>
    public class ValidaPagos10
    {
        /// <summary>
        /// Separator appended after each message by formaMsgError, so the collected text holds one
        /// error per line for the current platform.
        /// </summary>
        internal readonly static string vbCrLf = System.Environment.NewLine;

        /// <summary>
        /// Parsed document that every XPath check queries; it is set once in the constructor.
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// LINQ to XML copy of the same content, read from the DOM through an XmlNodeReader.
        /// </summary>
        private XDocument xDocCfdi;

        /// <summary>
        /// Accumulates formatted messages. esComprobantePagos10ValidoReglasSAT resets it, so
        /// repeated calls on the same instance do not carry old errors over.
        /// </summary>
        private string msgError = "";

        /// <summary>
        /// Only ever set to CFDI3_3, because the constructor throws for any other Version.
        /// </summary>
        private versionCFDI version;
        /// <summary>
        /// Binds the cfdi, pago10, tfd, registrofiscal and terceros prefixes. Every SelectNodes and
        /// XPathEvaluate call passes it, so query prefixes work whatever prefixes the document
        /// itself declares.
        /// </summary>
        private XmlNamespaceManager nms;
        /// <summary>
        /// Catalog queries built from the connection string and the receipt's parsed Fecha.
        /// Exchange-rate bounds, decimals, the maximum amount and account patterns all come from
        /// here.
        /// </summary>
        private CatalogosBdSat_DAL consultaCatSat;

        /// <summary>
        /// Midpoint mode supplied by the caller; it is AwayFromZero unless overridden.
        /// </summary>
        MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;
        /// <summary>
        /// Order matters here. The culture is set before Fecha is parsed, the version is checked
        /// before any catalog object is created, and the namespace manager is built last from the
        /// stored document. Throws on a null or empty document, on an empty connection string, or
        /// on any Version other than the exact text "3.3".
        /// </summary>
        public ValidaPagos10(XmlDocument xml, string pCadConex, MidpointRounding pTipoRedondeo = MidpointRounding.AwayFromZero)
        {
            this.tipoRedondeo = pTipoRedondeo;

            // Changes the calling thread's culture from here on. Every later Convert.ToDecimal and
            // Convert.ToDateTime in this class, and any other code on that thread, parses with
            // es-MX rules.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            this.msgError = "";
            // The null test must come first: with a null xml, reading InnerXml would throw before
            // this message could be raised.
            if (xml == null || xml.InnerXml.Length == 0 || String.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }

            // HasAttribute guards the indexer; a missing Version would otherwise give null and
            // throw when Value is read.
            if (xml.DocumentElement.HasAttribute("Version") && xml.DocumentElement.Attributes["Version"].Value.Equals("3.3"))
            {
                this.version = versionCFDI.CFDI3_3;
            }
            else
            {
                throw new Exception("Version de CFDI no implementada");
            }

            // Fecha must exist and must parse under es-MX. A missing attribute throws
            // NullReferenceException and an unparsable one throws FormatException, both from the
            // constructor.
            this.consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));

            this.xmlCfdi = xml;
            this.xDocCfdi = XDocument.Load(new XmlNodeReader(this.xmlCfdi));
            // Must run after xmlCfdi is assigned, because the manager is created on that
            // document's NameTable.
            this.getXmlNamespaceManager();
        }

        /// <summary>
        /// Example: ("CRP207", "El valor ...") yields "CRP207 - El valor ...." followed by vbCrLf.
        /// The period is always added here.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            return String.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }
        /// <summary>
        /// Builds a new manager on each call, replacing any earlier nms.
        /// </summary>
        private void getXmlNamespaceManager()
        {
            this.nms =
                new XmlNamespaceManager(this.xmlCfdi.NameTable);
            this.nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            this.nms.AddNamespace("pago10", "http://www.sat.gob.mx/Pagos");
            this.nms.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            this.nms.AddNamespace("registrofiscal", "http://www.sat.gob.mx/registrofiscal");
            this.nms.AddNamespace("terceros", "http://www.sat.gob.mx/terceros");
        }

        /// <summary>
        /// Returns true only when no check appended a message; strMsgError receives the full text
        /// either way, empty on success. Missing required attributes, catalog failures, or a
        /// currency whose decimal count comes back as -1 surface as exceptions rather than
        /// messages.
        /// </summary>
        public bool esComprobantePagos10ValidoReglasSAT(ref string strMsgError)
        {
            this.msgError = "";
            // Receipt-level checks run before the complement checks, so their messages come first
            // in the output.
            this.validaComprobante();
            this.validaComplementoPagos();
            strMsgError = this.msgError;
            return this.msgError == "";
        }
        /// <summary>
        /// Runs two independent checks. First, there must be exactly one Pagos complement, and its
        /// Pago children are then validated. Second, Complemento may hold nothing but tfd, pago10
        /// or registrofiscal nodes. With zero or several Pagos nodes, no Pago is validated and only
        /// CRP999 is reported for that part.
        /// </summary>
        private void validaComplementoPagos()
        {
            // Collects the foreign prefixes as "a, b, " and is trimmed before it is used.
            string lst_nomsComplementosOtros = "";
            #region nodo Pagos
            //Validacion de Existe solo un nodo de Pagos
            if (this.xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/pago10:Pagos", nms).Count != 1)
            {
                // The count is evaluated again for the message text. For example, two Pagos nodes
                // give "(Tiene 2)".
                this.msgError += this.formaMsgError("CRP999", String.Format("Error no clasificado. El CFDI que se emita solo debe contener un complemento para recepción de pagos (Tiene {0})", this.xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/pago10:Pagos", nms).Count));
            }
            else
            {
                //Validacion de el/los nodo de Pago
                foreach (XmlNode nodo_pago in this.xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/pago10:Pagos/pago10:Pago", nms))
                {
                    // Each Pago appends its own messages; one bad Pago does not stop the others
                    // from being checked.
                    this.validaNodoPago(nodo_pago);
                }
            }
            #endregion


            #region complementos Adicionales
            // Without a Complemento node no extra-complement message is produced; the Pagos count
            // check above has already reported the count of zero.
            if (this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms) != null)
            {
                foreach (XmlNode comp in this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
                {
                    // Compares the prefix as written in the document, not the namespace URI. A
                    // child passes only when its prefix is spelled exactly tfd, pago10 or
                    // registrofiscal.
                    if (comp.Prefix != "tfd" && comp.Prefix != "pago10" && comp.Prefix != "registrofiscal")
                    { lst_nomsComplementosOtros = lst_nomsComplementosOtros + comp.Prefix + ", "; }
                }
            }
            if (lst_nomsComplementosOtros != "")
            {
                // Drops the trailing ", "; for example, "a, b, " becomes "a, b".
                lst_nomsComplementosOtros = lst_nomsComplementosOtros.Remove(lst_nomsComplementosOtros.Length - 2);
                this.msgError += this.formaMsgError("CRP999", String.Format("Error no clasificado. El complemento para recepción de pagos solo puede convivir con los complementos Timbre Fiscal Digital y CFDI registro fiscal. (Existen: <{0}>)", lst_nomsComplementosOtros));
            }
            #endregion
        }
        /// <summary>
        /// Gathers catalog values and the total paid across the related documents first. It then
        /// applies the payment-level rules and the banking-data rules, and finally delegates each
        /// DoctoRelacionado. MonedaP, Monto and FormaDePagoP are read without null checks, so a
        /// Pago missing any of them throws instead of producing a message.
        /// </summary>
        private void validaNodoPago(XmlNode pago)
        {
            string MonedaP = pago.Attributes["MonedaP"].Value;
            // Official exchange-rate bounds. They are filled only for EUR, JPY, USD and GBP and
            // stay at zero for any other currency, for which the CRP205 range check is skipped.
            decimal rfcMoneda_LimInf_TipoCambioOficial = 0;
            decimal rfcMoneda_LimSup_TipoCambioOficial = 0;
            string TipoCambioP = null;
            XElement elem = pago.GetXElement();

            decimal Monto = Convert.ToDecimal(pago.Attributes["Monto"].Value);
            Int16 MonedaP_NumDecimales = 0;
            decimal MontoMXN = 0;
            decimal MaxPermitida = 0;
            string PatronCtaOrd = null;
            string PatronCtaBen = null;
            // Read once and reused both for the converted sum and for the per-document checks near
            // the end.
            XmlNodeList lstDoctoRels = pago.SelectNodes("./pago10:DoctoRelacionado", nms);

            decimal valOrdMinPagMXN = 0;
            decimal valOrdMaxPagMXN = 0;
            decimal? MonedaP_TipoCambioDR = null;
            decimal sumImpPagado = 0;
            //Tipo de Cambio
            if (MonedaP == "EUR" || MonedaP == "JPY" || MonedaP == "USD" || MonedaP == "GBP")
            {
                this.consultaCatSat.getTipoCambioOficialPorMoneda(MonedaP, ref rfcMoneda_LimSup_TipoCambioOficial, ref rfcMoneda_LimInf_TipoCambioOficial);
            }
            // TipoCambioP is kept as text, for the CRP205 bounds and the MXN conversion below.
            if (pago.Attributes["TipoCambioP"] != null)
            {
                TipoCambioP = pago.Attributes["TipoCambioP"].Value;
                MonedaP_TipoCambioDR = Convert.ToDecimal(pago.Attributes["TipoCambioP"].Value);
            }

            // Decimal places allowed for MonedaP. The value is reused to round each converted
            // document amount and for the CRP208 check on Monto.
            MonedaP_NumDecimales = this.consultaCatSat.getDecimalesPorMoneda(MonedaP);

            //Monto a MXN Maximo Permitido
            MaxPermitida = this.consultaCatSat.getValorMaximoPorTipoComprobante("P", ref valOrdMinPagMXN, ref valOrdMaxPagMXN);

            //Patrones para los Nodos CtaOrdenante y CtaBeneficiario
            this.consultaCatSat.getPatronCuentaOrdenanteYBenefByFormaPago(pago.Attributes["FormaDePagoP"].Value, ref PatronCtaOrd, ref PatronCtaBen);

            if (MonedaP_TipoCambioDR == null) { MonedaP_TipoCambioDR = 1; }
            // With no DoctoRelacionado the sum equals Monto, so CRP206 cannot fire; the missing
            // documents are reported later as CRP999 instead.
            if (lstDoctoRels.Count == 0)
            {
                sumImpPagado = Monto;
            }
            else
            {
                // Builds the total paid, expressed in MonedaP, across all related documents. A
                // document without ImpPagado counts the whole Monto, already in MonedaP.
                foreach (XmlNode drs in lstDoctoRels)
                {
                    string MonedaDR = drs.Attributes["MonedaDR"].Value;
                    decimal? MonedaDR_TipoCambioDRelac;
                    if (drs.Attributes["TipoCambioDR"] != null)
                    {
                        MonedaDR_TipoCambioDRelac = Convert.ToDecimal(drs.Attributes["TipoCambioDR"].Value);
                    }
                    else
                    {
                        MonedaDR_TipoCambioDRelac = null;
                    }
                    decimal ImporteRecibido = 0;
                    decimal Pagado = 0;
                    if (drs.Attributes["ImpPagado"] != null)
                    {
                        ImporteRecibido = Convert.ToDecimal(drs.Attributes["ImpPagado"].Value);
                        Pagado = Convert.ToDecimal(drs.Attributes["ImpPagado"].Value);
                    }
                    else
                    {
                        ImporteRecibido = Convert.ToDecimal(pago.Attributes["Monto"].Value);
                        Pagado = Convert.ToDecimal(pago.Attributes["Monto"].Value);
                    }

                    // A document amount is converted only when both ImpPagado and TipoCambioDR
                    // exist: the MonedaDR amount is divided by TipoCambioDR and rounded to
                    // MonedaP's decimals. Example: ImpPagado 2050.00 with TipoCambioDR 20.5 and
                    // two MonedaP decimals adds 100.00. In every other case the raw figure is
                    // added unchanged.
                    if (MonedaDR_TipoCambioDRelac == null || drs.Attributes["ImpPagado"] == null) { sumImpPagado += ImporteRecibido; }
                    else
                    {
                        sumImpPagado += Math.Round(Pagado / (decimal)MonedaDR_TipoCambioDRelac, MonedaP_NumDecimales);
                    }
                }
            }

            if (pago.Attributes["FormaDePagoP"].Value.Equals("99"))
            {
                this.msgError += this.formaMsgError("CRP201", String.Format("El valor del campo FormaDePagoP <{0}> debe ser distinto de <99>", pago.Attributes["FormaDePagoP"].Value));
            }

            // XXX is rejected as the payment currency, even though validaNodoComprobante requires
            // the root Moneda to be XXX.
            if (MonedaP.Equals("XXX"))
            {
                this.msgError += this.formaMsgError("CRP202", String.Format("El valor del campo MonedaP <{0}> debe ser distinto de <XXX>", MonedaP));
            }

            // MXN forbids TipoCambioP. Any other currency, including XXX, requires a non-empty
            // TipoCambioP.
            if (MonedaP == "MXN")
            {
                if (pago.Attributes["TipoCambioP"] != null)
                {
                    this.msgError += this.formaMsgError("CRP204", String.Format("El campo TipoCambioP no se debe registrar (Para MonedaP MXN)", ""));
                }
            }
            else
            {
                if (pago.Attributes["TipoCambioP"] == null || String.IsNullOrEmpty(pago.Attributes["TipoCambioP"].Value))
                {
                    this.msgError += this.formaMsgError("CRP203", String.Format("El campo TipoCambioP se debe registrar (Para MonedaP <{0}>)", MonedaP));
                }
                else
                {
                    if (MonedaP == "EUR" || MonedaP == "JPY" || MonedaP == "USD" || MonedaP == "GBP")
                    {
                        // Both bounds are inclusive, so a rate equal to either limit passes. A
                        // Confirmacion attribute on the root element exempts an out-of-range rate.
                        if (Convert.ToDecimal(TipoCambioP) < rfcMoneda_LimInf_TipoCambioOficial || Convert.ToDecimal(TipoCambioP) > rfcMoneda_LimSup_TipoCambioOficial)
                        {
                            if (!this.xmlCfdi.DocumentElement.HasAttribute("Confirmacion"))
                            {
                                this.msgError += this.formaMsgError("CRP205", String.Format("Cuando el valor del campo TipoCambioP <{0}> se encuentre fuera de los límites establecidos (<{1}> - <{2}>), debe existir el campo Confirmacion", TipoCambioP, rfcMoneda_LimInf_TipoCambioOficial, rfcMoneda_LimSup_TipoCambioOficial));
                            }
                        }
                    }
                }
            }


            // Flags a sum strictly greater than Monto; equality passes. Example: Monto 100 with
            // converted parts 60.00 and 40.01 sums to 100.01 and is reported.
            if (!(sumImpPagado <= Monto))
            {
                this.msgError += this.formaMsgError("CRP206", String.Format("La suma de los valores registrados en el campo ImpPagado de los apartados DoctoRelacionado <{0}> no es menor o igual que el valor del campo Monto <{1}>", sumImpPagado, Monto));
            }
            if (!(Monto > 0))
            {
                this.msgError += this.formaMsgError("CRP207", String.Format("El valor del campo Monto <{0}> no es mayor que cero <0>", Monto));
            }
            // Checks the text as written, so trailing zeros count: "100.500" fails for a
            // two-decimal currency even though its value fits.
            if (!this.esNumDecimalesCorrectoPorMoneda(pago.Attributes["Monto"].Value, MonedaP_NumDecimales))
            {
                this.msgError += this.formaMsgError("CRP208", String.Format("El valor del campo Monto <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaP <{0}> (<{1}>)", MonedaP, MonedaP_NumDecimales, pago.Attributes["Monto"].Value));
            }
            // Example: Monto 1000 with TipoCambioP 19.5 gives a MontoMXN of 19500, the figure
            // compared against the catalog maximum.
            if (TipoCambioP != null)
            {
                MontoMXN = Monto * Convert.ToDecimal(TipoCambioP);
            }
            else { MontoMXN = Monto; }

            // Only an amount strictly above the maximum triggers CRP209, and only when the root
            // has no Confirmacion; a MontoMXN equal to MaxPermitida passes.
            if (MontoMXN > MaxPermitida && !this.xmlCfdi.DocumentElement.HasAttribute("Confirmacion"))
            {
                this.msgError += this.formaMsgError("CRP209", String.Format("Cuando el valor del campo Monto (en MXN) <{0}> se encuentre fuera de los límites establecidos <{1}>, debe existir el campo Confirmacion", MontoMXN, MaxPermitida));
            }

            #region variaciones en datos de bancarización
            // RfcEmisorCtaOrd is allowed only for FormaDePagoP 02, 03, 04, 05, 06, 28 or 29; with
            // any other code, a present attribute is reported.
            if (pago.Attributes["FormaDePagoP"].Value != "02" && pago.Attributes["FormaDePagoP"].Value != "03" &&
                    pago.Attributes["FormaDePagoP"].Value != "04" && pago.Attributes["FormaDePagoP"].Value != "05" &&
                    pago.Attributes["FormaDePagoP"].Value != "06" && pago.Attributes["FormaDePagoP"].Value != "28" &&
                    pago.Attributes["FormaDePagoP"].Value != "29" && pago.Attributes["RfcEmisorCtaOrd"] != null)
            {
                this.msgError += this.formaMsgError("CRP238", String.Format("El campo RfcEmisorCtaOrd <{0}> no se debe registrar", pago.Attributes["RfcEmisorCtaOrd"].Value));
            }
            // Branches on the value of RfcEmisorCtaOrd. A value other than "XEXX010101000" is
            // reported only when it is "XAXX010101000". When the value is "XEXX010101000",
            // NomBancoOrdExt must be present. An absent attribute falls into the else branch and
            // reports nothing.
            if (pago.Attributes["RfcEmisorCtaOrd"] != null && pago.Attributes["RfcEmisorCtaOrd"].Value != "XEXX010101000")
            {
                if (pago.Attributes["RfcEmisorCtaOrd"].Value == "XAXX010101000")
                {
                    this.msgError += this.formaMsgError("CRP210", String.Format("El RFC del campo RfcEmisorCtaOrd <{0}> no se encuentra en la lista de RFC", "XAXX010101000"));
                }
            }
            else
            {
                if (pago.Attributes["RfcEmisorCtaOrd"] != null &&
                    pago.Attributes["RfcEmisorCtaOrd"].Value == "XEXX010101000" && pago.Attributes["NomBancoOrdExt"] == null)
                {
                    this.msgError += this.formaMsgError("CRP211", String.Format("El campo NomBancoOrdExt se debe registrar (Para RfcEmisorCtaOrd <XEXX010101000>)", ""));
                }
            }
            // CtaOrdenante uses the same set of allowed FormaDePagoP codes as RfcEmisorCtaOrd.
            if (pago.Attributes["FormaDePagoP"].Value != "02" && pago.Attributes["FormaDePagoP"].Value != "03" &&
                pago.Attributes["FormaDePagoP"].Value != "04" && pago.Attributes["FormaDePagoP"].Value != "05" &&
                pago.Attributes["FormaDePagoP"].Value != "06" && pago.Attributes["FormaDePagoP"].Value != "28" &&
                pago.Attributes["FormaDePagoP"].Value != "29" && pago.Attributes["CtaOrdenante"] != null)
            {

                this.msgError += this.formaMsgError("CRP212", String.Format("El campo CtaOrdenante <{0}> no se debe registrar", pago.Attributes["CtaOrdenante"].Value));
            }
            // The catalog pattern is wrapped in ^ and $, so it must match the whole account value.
            // For example, a pattern [0-9]{10} rejects an 11-digit account. When the catalog gives
            // no pattern, the format is not checked.
            if (pago.Attributes["CtaOrdenante"] != null && !String.IsNullOrEmpty(PatronCtaOrd))
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(pago.Attributes["CtaOrdenante"].Value, String.Format("^{0}$", PatronCtaOrd)))
                {
                    this.msgError += this.formaMsgError("CRP213", String.Format("El campo CtaOrdenante <{0}> no cumple con el patrón requerido <{1}>", pago.Attributes["CtaOrdenante"].Value, PatronCtaOrd));
                }
            }


            // This set differs from the ordering one because 06 is missing. With FormaDePagoP 06,
            // both RfcEmisorCtaBen and CtaBeneficiario are reported if present.
            if (pago.Attributes["FormaDePagoP"].Value != "02" && pago.Attributes["FormaDePagoP"].Value != "03" &&
                    pago.Attributes["FormaDePagoP"].Value != "04" && pago.Attributes["FormaDePagoP"].Value != "05" &&
                    pago.Attributes["FormaDePagoP"].Value != "28" && pago.Attributes["FormaDePagoP"].Value != "29")
            {
                if (pago.Attributes["RfcEmisorCtaBen"] != null)
                {

                    this.msgError += this.formaMsgError("CRP214", String.Format("El campo RfcEmisorCtaBen <{0}> no se debe registrar", pago.Attributes["RfcEmisorCtaBen"].Value));
                }
                if (pago.Attributes["CtaBeneficiario"] != null)
                {

                    this.msgError += this.formaMsgError("CRP215", String.Format("El campo CtaBeneficiario <{0}> no se debe registrar", pago.Attributes["CtaBeneficiario"].Value));
                }
            }
            // Uses the same whole-value match as CtaOrdenante, against the beneficiary pattern,
            // and reports a mismatch as CRP239.
            if (pago.Attributes["CtaBeneficiario"] != null && !String.IsNullOrEmpty(PatronCtaBen))
            {
                if (!System.Text.RegularExpressions.Regex.IsMatch(pago.Attributes["CtaBeneficiario"].Value, String.Format("^{0}$", PatronCtaBen)))
                {
                    this.msgError += this.formaMsgError("CRP239", String.Format("El campo CtaBeneficiario <{0}> no cumple con el patrón requerido <{1}>", pago.Attributes["CtaBeneficiario"].Value, PatronCtaBen));
                }
            }

            // TipoCadPago is allowed only with FormaDePagoP 03.
            if (pago.Attributes["FormaDePagoP"].Value != "03" &&
                pago.Attributes["TipoCadPago"] != null)
            {
                this.msgError += this.formaMsgError("CRP216", String.Format("El campo TipoCadPago <{0}> no se debe registrar", pago.Attributes["TipoCadPago"].Value));
            }

            // CertPago, CadPago and SelloPago follow TipoCadPago. Each one is required when
            // TipoCadPago exists and forbidden when it does not, with one message per offending
            // attribute.
            if (pago.Attributes["TipoCadPago"] != null)
            {
                if (pago.Attributes["CertPago"] == null)
                {


                    this.msgError += this.formaMsgError("CRP227", String.Format("El campo CertPago se debe registrar (Existe TipoCadPago)", ""));
                }
                if (pago.Attributes["CadPago"] == null)
                {


                    this.msgError += this.formaMsgError("CRP229", String.Format("El campo CadPago se debe registrar (Existe TipoCadPago)", ""));
                }
                if (pago.Attributes["SelloPago"] == null)
                {


                    this.msgError += this.formaMsgError("CRP231", String.Format("El campo SelloPago se debe registrar (Existe TipoCadPago)", ""));
                }
            }
            else
            {
                if (pago.Attributes["CertPago"] != null)
                {


                    this.msgError += this.formaMsgError("CRP228", String.Format("El campo CertPago no se debe registrar (No existe TipoCadPago)", ""));
                }
                if (pago.Attributes["CadPago"] != null)
                {


                    this.msgError += this.formaMsgError("CRP230", String.Format("El campo CadPago no se debe registrar (No existe TipoCadPago)", ""));
                }
                if (pago.Attributes["SelloPago"] != null)
                {

                    this.msgError += this.formaMsgError("CRP232", String.Format("El campo SelloPago no se debe registrar (No existe TipoCadPago)", ""));
                }
            }
            #endregion

            //Hijos De Pago
            if (lstDoctoRels.Count == 0)
            {
                // This is where a Pago with no documents is reported; the sum above had defaulted
                // to Monto for this case.
                this.msgError += this.formaMsgError("CRP999", String.Format("Error no clasificado.Debe existir al menos un elemento pago10:DoctoRelacionado.", ""));
            }
            else
            {
                foreach (XmlNode drs in lstDoctoRels)
                {
                    // Each document receives the count of all its siblings, which decides whether
                    // ImpPagado is mandatory for it.
                    this.validaNodoDoctoRelacionado(drs, Monto, MonedaP, MontoMXN, lstDoctoRels.Count);
                }
            }

            // Any Impuestos child under Pago is rejected for this complement version.
            if (pago.SelectNodes("./pago10:Impuestos", nms).Count > 0)
            {
                this.msgError += this.formaMsgError("CRP237", String.Format("No debe existir el apartado de Impuestos (Para la version 1.0 de Pagos)", ""));
            }
        }

        /// <summary>
        /// Derives the expected remaining balance, then checks currency and rate consistency, the
        /// PPD fields, and decimal places per MonedaDR. For foreign-currency documents with
        /// ImpPagado, it also checks that the rate-converted amount lies within rounding tolerance.
        /// MonedaDR and MetodoDePagoDR are read without null checks.
        /// </summary>
        private void validaNodoDoctoRelacionado(XmlNode doctoRel, decimal Monto, string MonedaP, decimal MontoEnMXN, int CantDoctosRels)
        {
            Int16 MonedaDR_NumDecimales = 0;
            // Expected ImpSaldoInsoluto: ImpSaldoAnt minus the amount paid, starting from zero
            // when ImpSaldoAnt is absent.
            decimal ImpPasadoMasSaldoInsoluto = 0;

            // A result of -1 makes esNumDecimalesCorrectoPorMoneda throw at the first decimal
            // check below, instead of adding a message.
            MonedaDR_NumDecimales = this.consultaCatSat.getDecimalesPorMoneda(doctoRel.Attributes["MonedaDR"].Value);

            #region calculo ImpPasadoMasSaldoInsoluto
            // Example: ImpSaldoAnt 500.00 and ImpPagado 200.00 give 300.00, which ImpSaldoInsoluto
            // must then equal.
            if (doctoRel.Attributes["ImpSaldoAnt"] != null)
            {
                ImpPasadoMasSaldoInsoluto += Convert.ToDecimal(doctoRel.Attributes["ImpSaldoAnt"].Value);
            }

            if (doctoRel.Attributes["ImpPagado"] != null)
            {
                ImpPasadoMasSaldoInsoluto -= Convert.ToDecimal(doctoRel.Attributes["ImpPagado"].Value);
            }
            else
            {
                // When ImpPagado is absent, the amount comes from the payment's Monto,
                // multiplied by TipoCambioDR when that attribute exists.
                decimal ImporteRecibido = 0;
                if (doctoRel.Attributes["TipoCambioDR"] != null)
                {
                    // Example: Monto 100 with TipoCambioDR 20.5 subtracts 2050 from the previous
                    // balance.
                    ImporteRecibido = Monto * Convert.ToDecimal(doctoRel.Attributes["TipoCambioDR"].Value);
                }
                else
                {
                    ImporteRecibido = Monto;
                }
                ImpPasadoMasSaldoInsoluto -= ImporteRecibido;
            }
            #endregion

            string MonedaDR = doctoRel.Attributes["MonedaDR"].Value;

            if (MonedaDR.Equals("XXX"))
            {
                this.msgError += this.formaMsgError("CRP217", String.Format("El valor del campo MonedaDR <{0}> debe ser distinto de <XXX>", doctoRel.Attributes["MonedaDR"].Value));
            }

            // The same currency forbids TipoCambioDR and a different one requires it; the
            // comparison is on exact text.
            if (MonedaDR.Equals(MonedaP))
            {
                if (doctoRel.Attributes["TipoCambioDR"] != null)
                {
                    this.msgError += this.formaMsgError("CRP219", String.Format("El campo TipoCambioDR <{0}> no se debe registrar", doctoRel.Attributes["TipoCambioDR"].Value));
                }
            }
            else
            {
                if (doctoRel.Attributes["TipoCambioDR"] == null)
                {
                    this.msgError += this.formaMsgError("CRP218", String.Format("El campo TipoCambioDR se debe registrar (MonedaDR <{0}> distinta a MonedaP <{1}>)", doctoRel.Attributes["MonedaDR"].Value, MonedaP));
                }
            }

            // Any value other than PPD is reported here. Only PPD triggers the required-field
            // checks for ImpSaldoAnt, ImpSaldoInsoluto and NumParcialidad.
            if (!doctoRel.Attributes["MetodoDePagoDR"].Value.Equals("PPD"))
            {
                this.msgError += this.formaMsgError("CRP999", String.Format("Error no clasificado. El campo MetodoDePagoDR <{0}> debe registrar la clave <PPD>", doctoRel.Attributes["MetodoDePagoDR"].Value));
            }
            if (doctoRel.Attributes["MetodoDePagoDR"].Value.Equals("PPD") && doctoRel.Attributes["ImpSaldoAnt"] == null)
            {
                this.msgError += this.formaMsgError("CRP234", String.Format("El campo ImpSaldoAnt se debe registrar (MetodoDePagoDR <PPD>)", ""));
            }

            // A missing ImpSaldoAnt is reported here as well as under CRP234, so with PPD one
            // absence yields two messages.
            if (doctoRel.Attributes["ImpSaldoAnt"] == null || Convert.ToDecimal(doctoRel.Attributes["ImpSaldoAnt"].Value) <= 0)
            {
                this.msgError += this.formaMsgError("CRP221", String.Format("El campo ImpSaldoAnt <{0}> debe mayor a cero", (doctoRel.Attributes["ImpSaldoAnt"] == null ? "NULO" : doctoRel.Attributes["ImpSaldoAnt"].Value)));
            }

            if (doctoRel.Attributes["ImpSaldoAnt"] != null &&
                !this.esNumDecimalesCorrectoPorMoneda(doctoRel.Attributes["ImpSaldoAnt"].Value, MonedaDR_NumDecimales))
            {
                this.msgError += this.formaMsgError("CRP222", String.Format("El valor del campo ImpSaldoAnt <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaDR <{0}> (<{1}>)", doctoRel.Attributes["MonedaDR"].Value, MonedaDR_NumDecimales, doctoRel.Attributes["ImpSaldoAnt"].Value));
            }

            // ImpPagado is mandatory when there is more than one document, or a single document
            // that has TipoCambioDR. A lone document without TipoCambioDR may omit it, and Monto
            // is used instead.
            if (CantDoctosRels > 1 || (CantDoctosRels == 1 && doctoRel.Attributes["TipoCambioDR"] != null))
            {
                if (doctoRel.Attributes["ImpPagado"] == null)
                {
                    this.msgError += this.formaMsgError("CRP235", String.Format("El campo ImpPagado se debe registrar (Cant. Nodos DoctoRelacionado: <{0}>, TipoCambioDR: <{1}>)", CantDoctosRels, (doctoRel.Attributes["TipoCambioDR"] == null ? "NULO" : doctoRel.Attributes["TipoCambioDR"].Value)));
                }
            }

            // Applies whenever ImpPagado exists, whatever the document count: it must be above
            // zero and must fit MonedaDR's decimals.
            if (doctoRel.Attributes["ImpPagado"] != null)
            {
                if (Convert.ToDecimal(doctoRel.Attributes["ImpPagado"].Value) <= 0)
                {
                    this.msgError += this.formaMsgError("CRP223", String.Format("El campo ImpPagado <{0}> debe mayor a cero", doctoRel.Attributes["ImpPagado"].Value));
                }

                if (!this.esNumDecimalesCorrectoPorMoneda(doctoRel.Attributes["ImpPagado"].Value, MonedaDR_NumDecimales))
                {
                    this.msgError += this.formaMsgError("CRP224", String.Format("El valor del campo ImpPagado <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaDR <{0}> (<{1}>)", doctoRel.Attributes["MonedaDR"].Value, MonedaDR_NumDecimales, doctoRel.Attributes["ImpPagado"].Value));
                }
            }
            // Runs only for a document in another currency that has both ImpPagado and
            // TipoCambioDR. The quotient is tested against bounds derived from the written
            // precision of both inputs.
            if (!doctoRel.Attributes["MonedaDR"].Value.Equals(MonedaP) && doctoRel.Attributes["ImpPagado"] != null && doctoRel.Attributes["TipoCambioDR"] != null)
            {
                decimal val_ImpPagado = Convert.ToDecimal(doctoRel.Attributes["ImpPagado"].Value);
                decimal val_MonedaDR_TipoCambioDR = Convert.ToDecimal(doctoRel.Attributes["TipoCambioDR"].Value);
                decimal valora = val_ImpPagado / val_MonedaDR_TipoCambioDR;
                // Gives the unit of the last written decimal: "100.00" has two decimals and gives
                // 0.01, while "20" gives 1. Math.Pow works in double, and the result is then
                // converted to decimal.
                decimal valorpUni_ImpPagado = Convert.ToDecimal(Math.Pow(10, this.getLongitudDecimales(doctoRel.Attributes["ImpPagado"].Value) * -1));
                decimal valorpUni_TipoCambioDR = Convert.ToDecimal(Math.Pow(10, this.getLongitudDecimales(doctoRel.Attributes["TipoCambioDR"].Value) * -1));
                // Both bounds widen the two inputs by half a unit of their last written decimal
                // place, and 1e-10 is taken off to keep each edge exclusive. For ImpPagado
                // "100.00" and TipoCambioDR "20.5" the units are 0.01 and 0.1. LimInf is 99.995 /
                // 20.55 ≈ 4.8659 and LimSup is 100.005 / 20.45 ≈ 4.8902, so valora = 100 / 20.5 ≈
                // 4.8780 passes.
                decimal MontoEnImpPagado_LimInf = (val_ImpPagado - (valorpUni_ImpPagado / 2)) / (val_MonedaDR_TipoCambioDR + (valorpUni_TipoCambioDR / 2) - (Convert.ToDecimal(0.0000000001)));
                decimal MontoEnImpPagado_LimSup = (val_ImpPagado + (valorpUni_ImpPagado / 2) - (Convert.ToDecimal(0.0000000001))) / (val_MonedaDR_TipoCambioDR - (valorpUni_TipoCambioDR / 2));
                // Passes only when the plain quotient lies between the two rounding-tolerance
                // bounds, in the order LimInf <= valora <= LimSup.
                if (!(MontoEnImpPagado_LimInf <= valora && valora <= MontoEnImpPagado_LimSup))
                {
                    this.msgError += this.formaMsgError("CRP206", String.Format("La suma de los valores registrados en el campo ImpPagado de los apartados DoctoRelacionado no es menor o igual que el valor del campo Monto. ImpPagado <{0}> en MonedaP <{1}> no está en los limites permitidos <{2}> - <{3}>", doctoRel.Attributes["ImpPagado"].Value, valora, MontoEnImpPagado_LimInf, MontoEnImpPagado_LimSup));
                }
            }
            // Required for PPD; the value checks below run whenever the attribute exists, whatever
            // the method.
            if (doctoRel.Attributes["MetodoDePagoDR"].Value.Equals("PPD") && doctoRel.Attributes["ImpSaldoInsoluto"] == null)
            {
                this.msgError += this.formaMsgError("CRP236", String.Format("El campo ImpSaldoInsoluto se debe registrar (MetodoDePagoDR <PPD>)", ""));
            }

            if (doctoRel.Attributes["ImpSaldoInsoluto"] != null)
            {
                if (!this.esNumDecimalesCorrectoPorMoneda(doctoRel.Attributes["ImpSaldoInsoluto"].Value, MonedaDR_NumDecimales))
                {
                    this.msgError += this.formaMsgError("CRP225", String.Format("El valor del campo ImpSaldoInsoluto <{2}> debe tener hasta la cantidad de decimales que soporte la moneda registrada en el campo MonedaDR <{0}> (<{1}>)", doctoRel.Attributes["MonedaDR"].Value, MonedaDR_NumDecimales, doctoRel.Attributes["ImpSaldoInsoluto"].Value));
                }

                // Compared as decimal values, so "300" and "300.00" are equal. A negative value
                // fails even when it matches the computed balance.
                if (Convert.ToDecimal(doctoRel.Attributes["ImpSaldoInsoluto"].Value) < 0 || Convert.ToDecimal(doctoRel.Attributes["ImpSaldoInsoluto"].Value) != ImpPasadoMasSaldoInsoluto)
                {
                    this.msgError += this.formaMsgError("CRP226", String.Format("El campo ImpSaldoInsoluto <{0}> debe mayor o igual a cero y calcularse con la suma de los campos ImpSaldoAnt <{1}>  menos el ImpPagado <{2}> o el Monto <{3}> (Valor calculado: <{4}>)", doctoRel.Attributes["ImpSaldoInsoluto"].Value, (doctoRel.Attributes["ImpSaldoAnt"] == null ? "NULO" : doctoRel.Attributes["ImpSaldoAnt"].Value), (doctoRel.Attributes["ImpPagado"] == null ? "NULO" : doctoRel.Attributes["ImpPagado"].Value), Monto, ImpPasadoMasSaldoInsoluto));
                }

            }

            if (doctoRel.Attributes["MetodoDePagoDR"].Value.Equals("PPD") && doctoRel.Attributes["NumParcialidad"] == null)
            {
                this.msgError += this.formaMsgError("CRP233", String.Format("El campo NumParcialidad se debe registrar (MetodoDePagoDR <PPD>)", ""));
            }
        }

        /// <summary>
        /// Counts the characters after the first dot, up to any second dot: "12.345" gives 3 and
        /// "12" gives 0. Used only to size the tolerance units in the rate check.
        /// </summary>
        private int getLongitudDecimales(string valor)
        {
            int longitud = 0;
            if (valor.Split('.').Count() > 1)
            {
                longitud = valor.Split('.').ToList().ElementAt(1).Length;
            }
            else
            {
                longitud = 0;
            }
            return longitud;
        }
        /// <summary>
        /// Returns false when the text after the first dot is longer than the allowed count:
        /// "10.125" with 2 fails, while "10.12", "10" and "10." pass. A count of -1 throws instead,
        /// which aborts the whole validation call.
        /// </summary>
        private bool esNumDecimalesCorrectoPorMoneda(string valor, Int16 cantDecimMoneda)
        {
            if (cantDecimMoneda == -1)
            {
                throw new ArgumentOutOfRangeException("Moneda no reconocida");
            }

            if (valor.Split('.').Count() > 1)
            {
                if (valor.Split('.').ToList().ElementAt(1).Length > cantDecimMoneda) { return false; }
            }
            return true;
        }
        /// <summary>
        /// Runs the receipt-level checks in a fixed order. Each one appends independently and none
        /// stops the others, except when a missing attribute throws.
        /// </summary>
        private void validaComprobante()
        {
            this.validaNodoComprobante();
            this.validaNodoCfdiRelacionados();
            this.validaNodoReceptor();
            this.validaNodosConcepto();
            this.validaNodoImpuestos();
        }

        /// <summary>
        /// Only the first CfdiRelacionados node is examined; its TipoRelacion must be present and
        /// must equal "04".
        /// </summary>
        private void validaNodoCfdiRelacionados()
        {
            XmlNode CfdiRelacionados = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:CfdiRelacionados", nms);
            if (
                CfdiRelacionados != null
                && !CfdiRelacionados.Attributes["TipoRelacion"].Value.Equals("04"))
            {
                this.msgError += this.formaMsgError("CRP999", String.Format("Error no clasificado: El campo TipoRelacion <{0}> debe registrar la clave <04>", CfdiRelacionados.Attributes["TipoRelacion"].Value));
            }
        }

        /// <summary>
        /// Any root-level Impuestos node, with or without content, yields CRP122.
        /// </summary>
        private void validaNodoImpuestos()
        {
            XmlNode ImpuestosAttr = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms);
            if (ImpuestosAttr != null)
            {

                this.msgError += this.formaMsgError("CRP122", String.Format("No se debe registrar el apartado de Impuestos en el CFDI"));
            }
        }

        /// <summary>
        /// Requires exactly one Concepto. If it has child nodes, all of them must be
        /// ComplementoConcepto, and each non-empty one may hold only terceros:PorCuentadeTerceros
        /// nodes; in that case the fixed-value attribute checks below do not run. A Concepto with
        /// no children gets the attribute checks instead.
        /// </summary>
        private void validaNodosConcepto()
        {
            XmlNodeList Conceptos = this.xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms);
            if (Conceptos == null || Conceptos.Count == 0 || Conceptos.Count > 1)
            {

                this.msgError += this.formaMsgError("CRP111", String.Format("Solo debe existir un Concepto en el CFDI", ""));
                return;
            }
            else
            {
                if (Conceptos[0].HasChildNodes)
                {
                    var nodoXml_concepto = Conceptos[0].GetXElement();
                    // count() yields a number that is converted to an integer and compared with
                    // the child count. For example, one ComplementoConcepto plus one other child
                    // gives 1 against 2, which fails.
                    int IguDeTercerosHijos = Convert.ToInt16(
                                (nodoXml_concepto.XPathEvaluate("count(./cfdi:ComplementoConcepto)",nms)) ?? 0);

                    if (IguDeTercerosHijos == Conceptos[0].ChildNodes.Count)
                    {
                        foreach (XmlNode hijoCpto in Conceptos[0].ChildNodes)
                        {
                            if (hijoCpto.HasChildNodes)
                            {
                                var nodoXml_ComplePC_concepto = hijoCpto.GetXElement();
                                int IguDeTercerosnietoss = Convert.ToInt16(nodoXml_ComplePC_concepto.XPathEvaluate("count(./terceros:PorCuentadeTerceros)", nms) ?? 0);
                                if (IguDeTercerosnietoss != hijoCpto.ChildNodes.Count)
                                {
                                    this.msgError += this.formaMsgError("CRP112", String.Format("No se deben registrar apartados dentro de Conceptos (Diferentes al Complemento Por Cuenta de Terceros)", ""));
                                    // Stops at the first offending ComplementoConcepto, so this
                                    // branch reports CRP112 at most once.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        this.msgError += this.formaMsgError("CRP112", String.Format("No se deben registrar apartados dentro de Conceptos (Diferentes al Complemento Por Cuenta de Terceros)", ""));

                        return;
                    }

                }
                else
                {
                    // Every attribute read here, except NoIdentificacion, Unidad and Descuento,
                    // must be present, or reading Value throws.
                    if (!Conceptos[0].Attributes["ClaveProdServ"].Value.Equals("84111506"))
                    {
                        this.msgError += this.formaMsgError("CRP113", String.Format("El valor del campo ClaveProdServ <{0}> debe ser <84111506>", Conceptos[0].Attributes["ClaveProdServ"].Value));
                    }
                    if (Conceptos[0].Attributes["NoIdentificacion"] != null)
                    {
                        this.msgError += this.formaMsgError("CRP114", String.Format("El campo NoIdentificacion no se debe registrar en el CFDI", ""));
                    }
                    // These checks compare exact text: Cantidad "1.0" or ValorUnitario "0.00" are
                    // reported even though they are numerically equal.
                    if (!Conceptos[0].Attributes["Cantidad"].Value.Equals("1"))
                    {
                        this.msgError += this.formaMsgError("CRP115", String.Format("El valor del campo Cantidad <{0}> debe ser <1>", Conceptos[0].Attributes["Cantidad"].Value));
                    }
                    if (!Conceptos[0].Attributes["ClaveUnidad"].Value.Equals("ACT"))
                    {
                        this.msgError += this.formaMsgError("CRP116", String.Format("El valor del campo ClaveUnidad <{0}> debe ser <ACT>", Conceptos[0].Attributes["ClaveUnidad"].Value));
                    }
                    if (Conceptos[0].Attributes["Unidad"] != null)
                    {
                        this.msgError += this.formaMsgError("CRP117", String.Format("El campo Unidad no se debe registrar en el CFDI", ""));
                    }
                    if (!Conceptos[0].Attributes["Descripcion"].Value.Equals("Pago"))
                    {
                        this.msgError += this.formaMsgError("CRP118", String.Format("El valor del campo Descripcion <{0}> debe ser <Pago>", Conceptos[0].Attributes["Descripcion"].Value));
                    }
                    if (!Conceptos[0].Attributes["ValorUnitario"].Value.Equals("0"))
                    {
                        this.msgError += this.formaMsgError("CRP119", String.Format("El valor del campo ValorUnitario <{0}> debe ser <0>", Conceptos[0].Attributes["ValorUnitario"].Value));
                    }
                    if (!Conceptos[0].Attributes["Importe"].Value.Equals("0"))
                    {
                        this.msgError += this.formaMsgError("CRP120", String.Format("El valor del campo Importe <{0}> debe ser <0>", Conceptos[0].Attributes["Importe"].Value));
                    }
                    if (Conceptos[0].Attributes["Descuento"] != null)
                    {
                        this.msgError += this.formaMsgError("CRP121", String.Format("El campo Descuento no se debe registrar en el CFDI", ""));
                    }
                }
            }
        }
        /// <summary>
        /// Both Receptor and its UsoCFDI must exist, or reading Value throws.
        /// </summary>
        private void validaNodoReceptor()
        {
            XmlNode Receptor = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            if (!Receptor.Attributes["UsoCFDI"].Value.Equals("P01"))
            {
                this.msgError += this.formaMsgError("CRP110", String.Format("El valor del campo UsoCFDI <{0}> debe ser <P01>", Receptor.Attributes["UsoCFDI"].Value));
            }
        }
        /// <summary>
        /// TipoDeComprobante, SubTotal, Moneda and Total are read without null checks and must be
        /// present. SubTotal and Total are compared as text, so only "0" passes and "0.00" is
        /// reported.
        /// </summary>
        private void validaNodoComprobante()
        {
            string TipoDeComprobante = this.xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            if (!TipoDeComprobante.Equals("P"))
            {
                this.msgError += this.formaMsgError("CRP101", String.Format("El valor del campo TipoDeComprobante <{0}> debe ser <P>", TipoDeComprobante));
            }
            if (this.xmlCfdi.DocumentElement.Attributes["SubTotal"].Value != "0")
            {
                this.msgError += this.formaMsgError("CRP102", String.Format("El valor del campo SubTotal <{0}> debe ser cero <0>", this.xmlCfdi.DocumentElement.Attributes["SubTotal"].Value));
            }
            if (!this.xmlCfdi.DocumentElement.Attributes["Moneda"].Value.Equals("XXX"))
            {
                this.msgError += this.formaMsgError("CRP103", String.Format("El valor del campo Moneda <{0}> debe ser <XXX>", this.xmlCfdi.DocumentElement.Attributes["Moneda"].Value));
            }
            if (this.xmlCfdi.DocumentElement.HasAttribute("FormaPago"))
            {
                this.msgError += this.formaMsgError("CRP104", String.Format("El campo FormaPago no se debe registrar en el CFDI", ""));
            }
            if (this.xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
            {
                this.msgError += this.formaMsgError("CRP105", String.Format("El campo MetodoPago no se debe registrar en el CFDI", ""));
            }
            if (this.xmlCfdi.DocumentElement.HasAttribute("CondicionesDePago"))
            {
                this.msgError += this.formaMsgError("CRP106", String.Format("El campo CondicionesDePago no se debe registrar en el CFDI", ""));
            }
            if (this.xmlCfdi.DocumentElement.HasAttribute("Descuento"))
            {
                this.msgError += this.formaMsgError("CRP107", String.Format("El campo Descuento no se debe registrar en el CFDI", ""));
            }
            if (this.xmlCfdi.DocumentElement.HasAttribute("TipoCambio"))
            {
                this.msgError += this.formaMsgError("CRP108", String.Format("El campo TipoCambio no se debe registrar en el CFDI", ""));
            }
            if (this.xmlCfdi.DocumentElement.Attributes["Total"].Value != "0")
            {
                this.msgError += this.formaMsgError("CRP109", String.Format("El valor del campo Total <{0}> debe ser cero <0>", this.xmlCfdi.DocumentElement.Attributes["Total"].Value));
            }
        }

        /// <summary>
        /// Only CFDI3_3 is ever assigned, because the constructor rejects every other version.
        /// </summary>
        private enum versionCFDI
        {
            CFDI3_2, CFDI3_3
        }
    }
}
