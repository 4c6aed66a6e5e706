/*
 * Checks a CFDI 3.2 or 3.3 invoice XML that carries the cce11 foreign-trade complement against a
 * fixed set of rules, and appends each failure as a coded message to one shared buffer instead of
 * stopping at the first. The constructor reads the version and date from the root element and
 * rejects anything else. It keeps the parsed XmlDocument for node access and builds an XDocument
 * copy for numeric sum() and count() XPath. It also opens the catalog lookup object for that date
 * and registers the cfdi and cce11 prefixes. The public method clears the buffer, runs the
 * version-specific header checks, and then runs the complement checks when a ComercioExterior
 * element exists. Every check reads the version flag, the namespace manager and the catalog object
 * set by the constructor, so none of them can run before it.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using MiteRia.Utils;
using MiteRia.DAL;
using System.Xml.Linq;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// An instance is bound to one document and one catalog connection at construction. The public
    /// check can be called again, and each call starts from an empty message buffer.
    /// </summary>
    public class ValidaComExt11
    {
        #region Enumeraciones
        /// <summary>
        /// The constructor accepts only these two versions and throws for any other. Each switch on
        /// this enum therefore covers every state a constructed instance can be in.
        /// </summary>
        enum versionCFDI
        {
            CFDI3_2,
            CFDI3_3
        }
        #endregion

        #region Variables de Instancia
        /// <summary>
        /// The platform newline that formaMsgError appends after each message, so the combined
        /// result reads one error per line.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Collects every message added during one run of the public check. An empty string at the
        /// end is what that method reports as a valid document.
        /// </summary>
        private string msgError = "";
        /// <summary>
        /// Used for node selection and attribute reads. Attribute names change case between
        /// versions: 3.2 uses names such as "fecha" and "importe", and 3.3 uses "Fecha" and
        /// "Importe".
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// A separate tree loaded from xmlCfdi in the constructor. It serves XPathEvaluate calls
        /// that return numbers (sum and count), and it does not see later changes to xmlCfdi.
        /// </summary>
        private XDocument xDocCfdi;
        private versionCFDI version;
        /// <summary>
        /// Resolves the cfdi and cce11 prefixes for SelectNodes on xmlCfdi, and is also passed as
        /// the resolver to XPathEvaluate on xDocCfdi.
        /// </summary>
        private XmlNamespaceManager nms;
        /// <summary>
        /// Catalog lookup object built with the document's own date. All catalog, pattern and
        /// registry checks go through it.
        /// </summary>
        CatalogosBdSat_DAL consultaCatSat;
        #endregion

        #region Constructor
        /// <summary>
        /// The XML and the connection string are both required; a null or empty XML, or an empty
        /// connection string, throws before anything is stored.
        /// </summary>
        public ValidaComExt11(XmlDocument xml, string pCadConex)
        {
            string versionDoc = "";

            this.msgError = "";

            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }

            // The lowercase "version" attribute is tried first and then "Version", so both the 3.2
            // and 3.3 spellings are found. With neither attribute the constructor throws here,
            // before any field is set.
            if (xml.DocumentElement.HasAttribute("version"))
            {
                versionDoc = xml.DocumentElement.Attributes["version"].Value;
            }
            else if (xml.DocumentElement.HasAttribute("Version"))
            {
                versionDoc = xml.DocumentElement.Attributes["Version"].Value;
            }
            else
            {
                throw new Exception("Imposible determinar la versión del CFDI.");
            }

            this.xmlCfdi = xml;
            // The XDocument copy is built only after the version attribute has been found, read
            // through an XmlNodeReader over the already loaded document.
            this.xDocCfdi = XDocument.Load(new XmlNodeReader(this.xmlCfdi));

            // The version text must be exactly "3.2" or "3.3"; any other text, such as "3.20",
            // reaches the default case and throws.
            switch (versionDoc)
            {
                case "3.2":
                    this.version = ValidaComExt11.versionCFDI.CFDI3_2;
                    // 3.2 keeps its date in lowercase "fecha". Convert.ToDateTime throws when the
                    // attribute is missing or cannot be parsed, so such a document fails
                    // construction instead of validation.
                    this.consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["fecha"].Value));
                    break;
                case "3.3":
                    this.version = ValidaComExt11.versionCFDI.CFDI3_3;
                    // 3.3 keeps its date in capitalised "Fecha", with the same throw on a missing
                    // or unparsable value.
                    this.consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
                    break;
                default:
                    throw new Exception("Version de CFDI no implementada");
            }

            // Runs last because every later XPath depends on nms, which is built over the loaded
            // document's NameTable.
            getXmlNamespaceManager();
        }

        #endregion

        /// <summary>
        /// Formats one message as code, hyphen, description, period and newline. For example,
        /// ("CCE101", "X") gives "CCE101 - X." followed by Environment.NewLine.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            return string.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }

        /// <summary>
        /// Turns a value into an XPath string literal so it can be inserted into expressions. Null
        /// becomes ''. Text without apostrophes is wrapped in single quotes, and text with
        /// apostrophes but no double quotes is wrapped in double quotes. Text with both is split at
        /// each apostrophe into concat(): a'b"c becomes concat('a', "'", 'b"c').
        /// </summary>
        private static string literalXPath(string valor)
        {
            if (valor == null) valor = "";
            if (!valor.Contains("'")) return "'" + valor + "'";
            if (!valor.Contains("\"")) return "\"" + valor + "\"";
            return "concat('" + valor.Replace("'", "', \"'\", '") + "')";
        }

        /// <summary>
        /// These two URIs must match the namespaces in the document exactly; otherwise every cfdi:
        /// or cce11: path selects nothing and the checks that depend on those nodes never fire.
        /// </summary>
        private void getXmlNamespaceManager()
        {
            this.nms = new XmlNamespaceManager(this.xmlCfdi.NameTable);
            this.nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            this.nms.AddNamespace("cce11", "http://www.sat.gob.mx/ComercioExterior11");
        }

        /// <summary>
        /// Returns true only when no check added a message; strMsgError receives the full text
        /// either way. The order is the version check, then the header checks for the stored
        /// version, then the complement checks. The complement checks are skipped entirely when no
        /// ComercioExterior element exists anywhere, so a document without the complement can still
        /// pass.
        /// </summary>
        public bool esComprobanteComExt11ValidoReglasSAT(ref string strMsgError)
        {
            this.msgError = "";

            validaVersionComprobante();

            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    validaComprobante3_2();
                    break;
                case versionCFDI.CFDI3_3:
                    validaComprobante3_3();
                    break;
            }

            // The // search finds the complement at any depth. validaNodoComercioExterior then
            // reports CCE154 if the node is not directly under cfdi:Complemento.
            if (xmlCfdi.DocumentElement.SelectSingleNode("//cce11:ComercioExterior", this.nms) != null)
            {
                validaComplementoComercioExterior();
            }


            // The caller gets the messages in the order the checks ran: header codes first, then
            // complement codes.
            strMsgError = msgError;
            return msgError == "";



        }

        /// <summary>
        /// Runs the complement checks in a fixed order: root node, issuer, owners, receiver,
        /// recipients, goods. An early return inside validaNodoComercioExterior ends only that
        /// method; the issuer and receiver checks below still run.
        /// </summary>
        private void validaComplementoComercioExterior()
        {
            validaNodoComercioExterior();
            validaNodoComercioExteriorEmisor();
            // Owner checks run only when at least one Propietario sits at the canonical path.
            // Whether a Propietario is required is decided by the header checks.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Propietario", nms).Count > 0)
            {
                validaNodoComercioExteriorPropietarios();
            }

            validaNodoComercioExteriorReceptor();
            // Recipient checks run only when a Destinatario exists; the complement may have none.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Destinatario", nms).Count > 0)
            {
                validaNodoComercioExteriorDestinatarios();
            }
            // When Mercancias is absent both goods passes are skipped. A required Mercancias for
            // TipoOperacion 1 or 2 is reported by validaNodoComercioExterior instead.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias", nms).Count > 0)
            {
                // The first pass checks concepts against goods entries (identifiers, duplicates,
                // concept formats, Importe windows); the second checks each entry's dollar value,
                // tariff fraction and customs fields.
                validaNodoComercioExteriorMercancias();
                validaNodoComercioExteriorMercanciasAtributos();
            }
        }

        /// <summary>
        /// Checks each goods entry against the concepts that share its NoIdentificacion and against
        /// the two exchange rates. Document-wide values (date, currency, TipoCambio, TipoCambioUSD,
        /// discount) are read once. Per-entry sums and counts come from XPath on xDocCfdi, and
        /// CCE214 is decided once after the loop.
        /// </summary>
        private void validaNodoComercioExteriorMercanciasAtributos()
        {
            DateTime fechaComp = System.DateTime.Now;
            string monedaComp = null;
            string tipoCambioComp = null;
            string tipoCambioUSD = null;
            decimal descuentoComp = 0;
            string fechaAttr = "", importeAttr = "", noIdentifAttr = "", unidadAttr = "", descuentoAttr = "";
            int mercanciasTotales = 0;
            int mercanciasDetalladas = 0;

            // Picks the attribute names of the stored version. Attributes on Mercancia elements
            // (NoIdentificacion, ValorDolares, FraccionArancelaria) are capitalised in both
            // versions, so only CFDI-side names switch.
            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    fechaAttr = "fecha";
                    importeAttr = "importe";
                    noIdentifAttr = "noIdentificacion";
                    unidadAttr = "unidad";
                    descuentoAttr = "descuento";
                    break;
                case versionCFDI.CFDI3_3:
                    fechaAttr = "Fecha";
                    importeAttr = "Importe";
                    noIdentifAttr = "NoIdentificacion";
                    unidadAttr = "Unidad";
                    descuentoAttr = "Descuento";
                    break;
            }

            // The document date is passed to the fraction validity lookup (rule 2.7.4.1.9) so that
            // vigencia is judged at issuance time. It is read again here although the constructor
            // already parsed it.
            fechaComp = Convert.ToDateTime(xmlCfdi.DocumentElement.Attributes[fechaAttr].Value);
            // Moneda and TipoCambio are read with capitalised names in both versions, and null
            // when absent.
            monedaComp = xmlCfdi.DocumentElement.Attributes["Moneda"] != null ? xmlCfdi.DocumentElement.Attributes["Moneda"].Value : null;
            tipoCambioComp = xmlCfdi.DocumentElement.Attributes["TipoCambio"] != null ? xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value : null;
            // For MXN or XXX without TipoCambio, the rate defaults to "1" so the dollar window and
            // the conversions can still run. For any other currency without a rate it stays null,
            // and every check guarded by tipoCambioComp != null is skipped.
            if (monedaComp == "MXN" || monedaComp == "XXX")
            {
                if (tipoCambioComp == null)
                {
                    tipoCambioComp = "1";
                }
            }

            // The attribute node itself is selected, so Value is the raw text of TipoCambioUSD.
            XmlNode nodoTipoCambioUSD = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/@TipoCambioUSD", nms);
            if (nodoTipoCambioUSD != null)
            {
                tipoCambioUSD = nodoTipoCambioUSD.Value;
            }
            else
            {
                tipoCambioUSD = null;
            }
            // The root discount uses the version's attribute name and counts as 0 when absent. It
            // feeds only the 3.2 branch of rule 2.7.4.1.11.
            descuentoComp = xmlCfdi.DocumentElement.Attributes[descuentoAttr] == null ? 0 : Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes[descuentoAttr].Value);



            // Counts entries that carry all three customs attributes. XPathEvaluate returns a
            // double for count(), and Convert.ToInt16 converts it, so a count above 32767 would
            // throw OverflowException.
            object cantidadTotal = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@UnidadAduana and @ValorUnitarioAduana and @CantidadAduana])", nms);
            mercanciasTotales = cantidadTotal == null ? 0 : Convert.ToInt16(cantidadTotal);
            // Total number of goods entries; compared with the count above for CCE214 after the
            // loop.
            mercanciasDetalladas = xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia", nms).Count;
            // Each entry is checked on its own, but several values are sums or counts over every
            // entry or concept with the same NoIdentificacion. Entries sharing an identifier can
            // therefore add identical messages more than once.
            foreach (XmlNode nodoMercancia in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia", nms))
            {
                // NoIdentificacion is read without a null test, so an entry lacking it throws here
                // and ends the whole run.
                string valorNoIdentificacion = nodoMercancia.Attributes["NoIdentificacion"].Value;
                decimal importeConcepto = 0M;
                decimal valorDolaresMercanciaSum = 0M;
                decimal valorMinimo = 0M;
                decimal valorMaximo = 0M;
                decimal conceptosConUnidadNO99 = 0M;
                decimal conceptosConUnidadSi99 = 0M;
                decimal valorDolarMercanciaFraccion9801000100 = 0M;
                decimal desctoTotalMercancia = 0M;
                decimal valorDolarFraccion9801000100 = 0M;
                decimal valorDolarSumaFraccion9801000100TCComp = 0;
                  

                bool mercanciaTieneValorUnitarioAduana = false;
                bool mercanciaTieneUnidadAduana = false;
                bool mercanciaTieneCantidadAduana = false;
                int valorNoIdentifConceptos = 0;
                int valorNoIdentifMercancia = 0;
                int mercanciaAduanaConDetalles = 0;
                string cantidadAduana = null;
                string valorUnitarioAduana = null;
                decimal valorDolarMercanciaStrict = 0;
                decimal valorDolarSumaFraccion9801000100MonedaMercancia = 0;

                decimal limiteInferiorCantidad = 0;
                decimal limiteSuperiorCantidad = 0;

                // The entry's own ValorDolares, as opposed to the per-identifier sum computed
                // below; the attribute is required by this read.
                valorDolarMercanciaStrict = Convert.ToDecimal(nodoMercancia.Attributes["ValorDolares"].Value);

                // Sums the Importe of every concept with this NoIdentificacion. That total, not
                // any single concept's Importe, is converted into the dollar window. sum() over no
                // matching nodes gives 0.
                cantidadTotal = xDocCfdi.XPathEvaluate($"sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@{noIdentifAttr} = {literalXPath(valorNoIdentificacion)}]/@{importeAttr})", nms);
                importeConcepto = cantidadTotal != null ? Convert.ToDecimal(cantidadTotal) : 0;



                // The window is computed only when both rates are present and positive. Otherwise
                // valorMinimo and valorMaximo stay 0, and the rules that use them carry the same
                // guard, so they are skipped.
                if (tipoCambioComp != null && Convert.ToDecimal(tipoCambioComp) > 0 && tipoCambioUSD != null && Convert.ToDecimal(tipoCambioUSD) > 0)
                {
                    valorMinimo = calculaValorMinimo(importeConcepto, tipoCambioComp, tipoCambioUSD);
                    valorMaximo = calculaValorMaximo(importeConcepto, tipoCambioComp, tipoCambioUSD);
                }

                // Sums ValorDolares over all entries with this NoIdentificacion; rule 2.7.4.1.4
                // compares this total with the window.
                cantidadTotal = xDocCfdi.XPathEvaluate($"sum(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {literalXPath(valorNoIdentificacion)}]/@ValorDolares)", nms);
                valorDolaresMercanciaSum = cantidadTotal != null ? Convert.ToDecimal(cantidadTotal) : 0;

                // In XPath, a comparison against a missing attribute is false. A concept without a
                // unit is therefore counted neither here nor in the "= '99'" count below.
                cantidadTotal = xDocCfdi.XPathEvaluate($"count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@{noIdentifAttr} = {literalXPath(valorNoIdentificacion)} and @{unidadAttr} != '99'])", nms);
                conceptosConUnidadNO99 = cantidadTotal == null ? 0 : Convert.ToInt16(cantidadTotal);
                cantidadTotal = xDocCfdi.XPathEvaluate($"count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@{noIdentifAttr} = {literalXPath(valorNoIdentificacion)} and @{unidadAttr} = '99'])", nms);
                // A concept with unit 99 and another without it can both match the same
                // identifier, so the two counts are not exclusive and both FraccionArancelaria
                // rules may fire.
                conceptosConUnidadSi99 = cantidadTotal == null ? 0 : Convert.ToInt16(cantidadTotal);

                // Sums over every entry in the document with this fraction, whatever its
                // NoIdentificacion. The value is the same on every pass and feeds only the 3.2
                // branch of rule 2.7.4.1.11.
                cantidadTotal = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@FraccionArancelaria = '9801000100']/@ValorDolares)", nms);
                valorDolarMercanciaFraccion9801000100 = cantidadTotal != null ? Convert.ToDecimal(cantidadTotal) : 0;

                // Uses the capitalised NoIdentificacion and Descuento names. The result feeds only
                // the 3.3 branch of rule 2.7.4.1.11, where those are the concepts' own attribute
                // names.
                cantidadTotal = xDocCfdi.XPathEvaluate($"sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {literalXPath(valorNoIdentificacion)}]/@Descuento)", nms);
                desctoTotalMercancia = cantidadTotal != null ? Convert.ToDecimal(cantidadTotal) : 0;

                // Sums the fraction-9801000100 dollar values limited to this NoIdentificacion. It
                // is the per-identifier counterpart of the document-wide sum used for 3.2.
                cantidadTotal = xDocCfdi.XPathEvaluate($"sum(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {literalXPath(valorNoIdentificacion)} and @FraccionArancelaria = '9801000100']/@ValorDolares)", nms);
                valorDolarFraccion9801000100 = cantidadTotal != null ? Convert.ToDecimal(cantidadTotal) : 0;

                mercanciaTieneCantidadAduana = nodoMercancia.Attributes["CantidadAduana"] != null;
                mercanciaTieneUnidadAduana = nodoMercancia.Attributes["UnidadAduana"] != null;
                mercanciaTieneValorUnitarioAduana = nodoMercancia.Attributes["ValorUnitarioAduana"] != null;

                // Number of concepts and of entries sharing this identifier. A value above 1 in
                // either makes the three customs attributes mandatory under rule 2.7.4.1.13, and
                // exactly 1 in both is required for rule 2.7.4.1.16.
                cantidadTotal = xDocCfdi.XPathEvaluate($"count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@{noIdentifAttr} = {literalXPath(valorNoIdentificacion)}])", nms);
                valorNoIdentifConceptos = cantidadTotal == null ? 0 : Convert.ToInt16(cantidadTotal);

                cantidadTotal = xDocCfdi.XPathEvaluate($"count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {literalXPath(valorNoIdentificacion)}])", nms);
                valorNoIdentifMercancia = cantidadTotal == null ? 0 : Convert.ToInt16(cantidadTotal);

                // Counts entries with this identifier that lack at least one of CantidadAduana,
                // UnidadAduana or ValorUnitarioAduana; any non-zero value triggers CCE213.
                cantidadTotal = xDocCfdi.XPathEvaluate($"count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {literalXPath(valorNoIdentificacion)} and (not(@CantidadAduana) or not(@UnidadAduana) or not(@ValorUnitarioAduana))])", nms);
                mercanciaAduanaConDetalles = cantidadTotal == null ? 0 : Convert.ToInt16(cantidadTotal);

                cantidadAduana = mercanciaTieneCantidadAduana ? nodoMercancia.Attributes["CantidadAduana"].Value : null;
                valorUnitarioAduana = mercanciaTieneValorUnitarioAduana ? nodoMercancia.Attributes["ValorUnitarioAduana"].Value : null;
                // The limits for rule 2.7.4.1.15 are CantidadAduana × ValorUnitarioAduana widened
                // by half a unit in each factor's last decimal, at 2 decimals. Example: "10" and
                // "2.5" give lower trunc((10−0.5)×(2.5−0.05)) = trunc(23.275) = 23.27 and upper
                // ceil(26.775 − ε) = 26.78.
                if (mercanciaTieneCantidadAduana && mercanciaTieneValorUnitarioAduana)
                {
                    limiteInferiorCantidad = calculaLimiteInferior(cantidadAduana, valorUnitarioAduana, 2);
                    limiteSuperiorCantidad = calculaLimiteSuperior(cantidadAduana, valorUnitarioAduana, 2);
                }

                // REGLA 2.7.4.1.4
                if (valorDolarMercanciaStrict != 0 && valorDolarMercanciaStrict != 1 && tipoCambioComp != null && Convert.ToDecimal(tipoCambioComp) > 0 && tipoCambioUSD != null && Convert.ToDecimal(tipoCambioUSD) > 0)
                {
                    // Entries whose own ValorDolares is 0 or 1 skip this check. Because the
                    // compared value is the per-identifier sum, two entries sharing an identifier
                    // both run it and can report CCE205 twice.
                    if (valorDolaresMercanciaSum < valorMinimo || valorDolaresMercanciaSum > valorMaximo)
                    {
                        msgError += formaMsgError("CCE205", $"La suma de los campos cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{valorDolaresMercanciaSum}> distintos  de <0> y <1> de todas las mercancías que tengan el mismo NoIdentificacion <{valorNoIdentificacion}> y éste sea igual al NoIdentificacion del concepto debe ser mayor o igual al valor mínimo <{valorMinimo}> y menor o igual al valor máximo calculado <{valorMaximo}>");
                    }
                }

                // REGLA 2.7.4.1.7
                if ((mercanciaTieneUnidadAduana && nodoMercancia.Attributes["UnidadAduana"].Value != "99") || conceptosConUnidadNO99 > 0)
                {
                    // FraccionArancelaria is required when this entry's UnidadAduana is present
                    // and not 99, or when any concept with the same identifier has a unit other
                    // than 99.
                    if (nodoMercancia.Attributes["FraccionArancelaria"] == null)
                    {
                        msgError += formaMsgError("CCE206", $"El atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria debe registrarse cuando el atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana o el atributo cfdi:Comprobante:Conceptos:Concepto:Unidad tienen un valor distinto de <99>");
                    }
                }
                // REGLA 2.7.4.1.7.1
                if ((mercanciaTieneUnidadAduana && nodoMercancia.Attributes["UnidadAduana"].Value == "99") || conceptosConUnidadSi99 > 0)
                {
                    // The mirror rule forbids the fraction when the entry's UnidadAduana or any
                    // matching concept's unit is 99. With mixed units both CCE206 and CCE207 can
                    // apply to one entry.
                    if (nodoMercancia.Attributes["FraccionArancelaria"] != null)
                    {
                        msgError += formaMsgError("CCE207", $"El atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{nodoMercancia.Attributes["FraccionArancelaria"].Value}> no debe registrarse cuando el atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana o el atributo cfdi:Comprobante:Conceptos:Concepto:Unidad tienen el valor <99>");
                    }
                }
                // The catalog checks and rule 2.7.4.1.11 need a fraction value, so they run only
                // when the entry has one.
                if (nodoMercancia.Attributes["FraccionArancelaria"] != null)
                {
                    // REGLA 2.7.4.1.9
                    if (!consultaCatSat.esFraccionArancelariaVigente(nodoMercancia.Attributes["FraccionArancelaria"].Value, fechaComp))
                    {
                        msgError += formaMsgError("CCE208", $"El atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{nodoMercancia.Attributes["FraccionArancelaria"].Value}> debe tener un valor vigente del catálogo catCFDI:c_FraccionArancelaria");
                    }

                    // REGLA 2.7.4.1.10
                    if (mercanciaTieneUnidadAduana)
                    {
                        // When the entry has its own UnidadAduana, only that unit is checked
                        // against the fraction's UMT column. Without it, the else branch checks
                        // the unit of each concept with the same identifier instead.
                        if (!consultaCatSat.esUnidadAduanaCorrectaParaFraccionArancelaria(nodoMercancia.Attributes["UnidadAduana"].Value, nodoMercancia.Attributes["FraccionArancelaria"].Value))
                        {
                            msgError += formaMsgError("CCE209", $"El atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{nodoMercancia.Attributes["UnidadAduana"].Value}> debe tener el valor especificado en el catálogo catCFDI:c_FraccionArancelaria columna 'UMT' cuando el atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{nodoMercancia.Attributes["FraccionArancelaria"].Value}> está registrado");
                        }
                    }
                    else
                    {
                        // CCE210 is added once per failing concept, including a concept with no
                        // unit attribute, whose value appears as "nulo" in the message.
                        foreach (XmlNode nodoConcepto in xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@{noIdentifAttr} = {literalXPath(valorNoIdentificacion)}]", nms))
                        {
                            if (nodoConcepto.Attributes[unidadAttr] == null || !consultaCatSat.esUnidadAduanaCorrectaParaFraccionArancelaria(nodoConcepto.Attributes[unidadAttr].Value, nodoMercancia.Attributes["FraccionArancelaria"].Value))
                            {
                                msgError += formaMsgError("CCE210", $"El atributo cfdi:Comprobante:Conceptos:Concepto:Unidad <{(nodoConcepto.Attributes[unidadAttr] == null ? "nulo" : nodoConcepto.Attributes[unidadAttr].Value)}> del concepto relacionado a la mercncía debe tener el valor especificado en el catálogo catCFDI:c_FraccionArancelaria columna 'UMT' cuando el atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{nodoMercancia.Attributes["FraccionArancelaria"].Value}> está registrado");
                            }
                        }
                    }

                    // REGLA 2.7.4.1.11
                    if (nodoMercancia.Attributes["FraccionArancelaria"].Value == "9801000100" && version == versionCFDI.CFDI3_2 && valorDolarMercanciaFraccion9801000100 > 0 && tipoCambioComp != null && Convert.ToDecimal(tipoCambioComp) > 0 && tipoCambioUSD != null && Convert.ToDecimal(tipoCambioUSD) > 0)
                    {
                        // Converts the dollar total into the document currency as dollars ×
                        // TipoCambioUSD ÷ TipoCambio. Example: 100 with TipoCambioUSD 20 and
                        // TipoCambio 1 gives 2000, which the root discount must reach.
                        valorDolarSumaFraccion9801000100MonedaMercancia = valorDolarMercanciaFraccion9801000100 * Convert.ToDecimal(tipoCambioUSD);
                        valorDolarSumaFraccion9801000100TCComp = valorDolarSumaFraccion9801000100MonedaMercancia / Convert.ToDecimal(tipoCambioComp);

                        // 3.2 compares the single root discount with the document-wide fraction
                        // total; the same comparison repeats for every entry carrying the
                        // fraction.
                        if (descuentoComp < valorDolarSumaFraccion9801000100TCComp)
                        {
                            msgError += formaMsgError("CCE211", $"El atributo cfdi:Comprobante:descuento <{descuentoComp}> debe ser mayor o igual que la suma de los atributos cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{valorDolarMercanciaFraccion9801000100}> de todas las mercancías que tengan la fracción arancelaria <9801000100> convertida a la moneda del comprobante si la versión del CFDI es 3.2");
                        }
                    }
                    // REGLA 2.7.4.1.11
                    if (nodoMercancia.Attributes["FraccionArancelaria"].Value == "9801000100" && version == versionCFDI.CFDI3_3 && valorDolarFraccion9801000100 > 0 && tipoCambioComp != null && Convert.ToDecimal(tipoCambioComp) > 0 && tipoCambioUSD != null && Convert.ToDecimal(tipoCambioUSD) > 0)
                    {
                        // The 3.3 branch uses the same conversion but starts from the
                        // per-identifier dollar total, so each identifier's concepts must carry
                        // enough discount of their own.
                        valorDolarSumaFraccion9801000100MonedaMercancia = valorDolarFraccion9801000100 * Convert.ToDecimal(tipoCambioUSD);
                        valorDolarSumaFraccion9801000100TCComp = valorDolarSumaFraccion9801000100MonedaMercancia / Convert.ToDecimal(tipoCambioComp);

                        // Compares the concept discounts for this identifier, summed, with the
                        // converted total; both sides are in the document currency at this point.
                        if (desctoTotalMercancia < valorDolarSumaFraccion9801000100TCComp)
                        {
                            msgError += formaMsgError("CCE212", $"La suma de los valores de cfdi:Comprobante:Conceptos:Concepto:Descuento <{desctoTotalMercancia}> donde el NoIdentificacion <{nodoMercancia.Attributes["NoIdentificacion"].Value}> es el mismo que el de la mercancía convertida a la moneda del comprobante debe ser mayor o igual que la suma de los valores de cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{valorDolarFraccion9801000100}> de todas las mercancías que tengan la fracción arancelaria <9801000100> y el NoIdentificacion sea igual al NoIdentificacion del concepto si la versión del CFDI es 3.3");
                        }
                    }
                }
                // REGLA 2.7.4.1.13
                if (mercanciaTieneCantidadAduana || mercanciaTieneUnidadAduana || mercanciaTieneValorUnitarioAduana || valorNoIdentifConceptos > 1 || valorNoIdentifMercancia > 1)
                {
                    // Applies when this entry has any of the three customs attributes, or when its
                    // identifier is shared by more than one concept or entry. It fails if any
                    // entry with that identifier lacks one of the three.
                    if (mercanciaAduanaConDetalles > 0)
                    {
                        msgError += formaMsgError("CCE213", $"Los atributos CantidadAduana, UnidadAduana y ValorUnitarioAduana deben existir en los registros involucrados si se ha registrado alguno de ellos, si existe más de un concepto con el mismo NoIdentificacion o si existe más de una mercancía con el mismo NoIdentificacion <{valorNoIdentificacion}>");
                    }
                }
                // REGLA 2.7.4.1.14
                if (mercanciaTieneUnidadAduana)
                {
                    // ValorUnitarioAduana must be greater than 0 only when it is present and
                    // UnidadAduana is not 99; a 99 unit allows 0.
                    if (mercanciaTieneValorUnitarioAduana && nodoMercancia.Attributes["UnidadAduana"].Value != "99")
                    {
                        if (Convert.ToDecimal(nodoMercancia.Attributes["ValorUnitarioAduana"].Value) <= 0)
                        {
                            msgError += formaMsgError("CCE215", $"El atributo cce11:ComercioExterior:Mercancias:Mercancia:ValorUnitarioAduana <{nodoMercancia.Attributes["ValorUnitarioAduana"].Value}> debe ser mayor que <0> cuando  cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{nodoMercancia.Attributes["UnidadAduana"].Value}> es distinto de <99>");
                        }
                    }
                }
                // REGLA 2.7.4.1.15
                if (mercanciaTieneCantidadAduana)
                {
                    if (mercanciaTieneValorUnitarioAduana)
                    {
                        // An entry with both CantidadAduana and ValorUnitarioAduana must have
                        // ValorDolares inside the limits computed before the rules. The value 1 is
                        // accepted even outside them.
                        if (valorDolarMercanciaStrict < limiteInferiorCantidad || valorDolarMercanciaStrict > limiteSuperiorCantidad)
                        {
                            if (valorDolarMercanciaStrict != 1)
                            {
                                msgError += formaMsgError("CCE216", $"El atributo cce11:ComercioExterior:Mercancias:ValorDolares <{valorDolarMercanciaStrict}> de cada mercancía registrada debe ser mayor o igual que el límite inferior <{limiteInferiorCantidad}> y menor o igual que el límtie superior <{limiteSuperiorCantidad}> o uno, cuando la normatividad lo permita y exista el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana");
                            }
                        }
                    }
                }
                // REGLA 2.7.4.1.16
                if (!mercanciaTieneCantidadAduana)
                {
                    // Applies only to entries without CantidadAduana whose identifier appears on
                    // exactly one concept and one entry, and only with both rates positive.
                    if (tipoCambioComp != null && Convert.ToDecimal(tipoCambioComp) > 0 && tipoCambioUSD != null && Convert.ToDecimal(tipoCambioUSD) > 0 && valorNoIdentifConceptos == 1 && valorNoIdentifMercancia == 1)
                    {
                        if (valorDolarMercanciaStrict < valorMinimo || valorDolarMercanciaStrict > valorMaximo)
                        {
                            if (valorDolarMercanciaStrict != 1)
                            {
                                // Outside the window, the value 1 is always accepted. The value 0
                                // is accepted only when the entry's UnidadAduana or a matching
                                // concept's unit is 99. Any other value is reported.
                                if (!(mercanciaTieneUnidadAduana && nodoMercancia.Attributes["UnidadAduana"].Value == "99" || conceptosConUnidadSi99 > 0) || valorDolarMercanciaStrict != 0)
                                {
                                    msgError += formaMsgError("CCE217", $"El atributo cce11:ComercioExterior:Mercancias:ValorDolares <{valorDolarMercanciaStrict}> de cada mercancía registrada debe ser igual al producto del valor del atributo cfdi:Comprobante:Conceptos:Concepto:Importe por el valor del atributo cfdi:Comprobante:TipoCambio y dividido entre el valor del atributo cce11:ComercioExterior:TipoDeCambioUSD donde el atributo cfdi:Comprobante:Conceptos:NoIdentificacion es igual al atributo cce11:ComercioExterior:Mercancias:Mercancia:NoIdentificacion <{valorNoIdentificacion}>, <0> cuando el atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana o el atributo cfdi:Comprobante:Conceptos:Concepto:Unidad tienen el valor <99>, o <1>, cuando la normatividad lo permita y no debe existir el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana");
                                }
                            }
                        }
                    }
                }
            }
            // Reported once when at least one entry has all three customs attributes but not every
            // entry does. Example: 3 entries with 1 complete gives 1 ≥ 1 and 3 > 1, so CCE214 is
            // added. With no complete entry nothing is reported here.
            if (mercanciasTotales >= 1 && mercanciasDetalladas > mercanciasTotales)
            {
                this.msgError += this.formaMsgError("CCE214", $"Los atributos CantidadAduana, UnidadAduana y ValorUnitarioAduana deben registrarse en todos los elementos mercancía del comprobante, siempre que uno de ellos los tenga registrados");
            }
        }

        /// <summary>
        /// Upper end of the ValorDolares window. Importe and TipoCambio are each widened up by half
        /// a unit in their last decimal, minus tau = 1e-12, and divided by TipoCambioUSD minus the
        /// TipoCambio half unit; the result is rounded up to 2 decimals. Example: importe 100,
        /// TipoCambio "20.5", TipoCambioUSD 20.5 gives (100.5−ε)(20.55−ε)/20.45 ≈ 100.9914, so
        /// 101.00.
        /// </summary>
        private decimal calculaValorMaximo(decimal importe, string tipoCambio, string tipoCambioUsd)
        {
            decimal tc = Convert.ToDecimal(tipoCambio);
            decimal tcUsd = Convert.ToDecimal(tipoCambioUsd);
            // The decimal count comes from importe's string form. importe arrives as a decimal
            // converted from a double sum, so 100 shows no decimals and its half unit is 0.5.
            int longDecimalesImporte = getLongitudDecimales(importe.ToString());
            int longDecimalesTC = getLongitudDecimales(tipoCambio);
            decimal mitadPrecisionTotal = Convert.ToDecimal(Math.Pow(10, longDecimalesImporte * -1));
            decimal mitadPrecisionTC = Convert.ToDecimal(Math.Pow(10, longDecimalesTC * -1));
            decimal tau = Convert.ToDecimal(Math.Pow(10, -12));
            decimal maximoValue = ((importe + (mitadPrecisionTotal / 2) - tau) * (tc + (mitadPrecisionTC / 2) - tau)) / (tcUsd - (mitadPrecisionTC / 2));
            maximoValue = RoundUpDecimalPlaces(maximoValue, 2);
            return (maximoValue);
        }

        /// <summary>
        /// Lower end of the same window: both factors are lowered by their half units and divided
        /// by TipoCambioUSD plus the half unit, then truncated to 2 decimals. With the same
        /// example, 99.5 × 20.45 / 20.55 ≈ 99.0158, which gives 99.01.
        /// </summary>
        private decimal calculaValorMinimo(decimal importe, string tipoCambio, string tipoCambioUsd)
        {
            decimal tc = Convert.ToDecimal(tipoCambio);
            decimal tcUsd = Convert.ToDecimal(tipoCambioUsd);
            int longDecimalesImporte = getLongitudDecimales(importe.ToString());
            int longDecimalesTC = getLongitudDecimales(tipoCambio);
            decimal mitadPrecisionTotal = Convert.ToDecimal(Math.Pow(10, longDecimalesImporte * -1));
            decimal mitadPrecisionTC = Convert.ToDecimal(Math.Pow(10, longDecimalesTC * -1));
            decimal tau = Convert.ToDecimal(Math.Pow(10, -12));
            decimal minimoValue = TruncateDecimalPlaces(((importe - (mitadPrecisionTotal / 2)) * (tc - (mitadPrecisionTC / 2))) / (tcUsd + (mitadPrecisionTC / 2) - tau), 2);
            return (minimoValue);
        }

        /// <summary>
        /// Checks that every concept has NoIdentificacion, that each goods entry has matching
        /// concepts and is not repeated, the concept formats when the entry lacks CantidadAduana,
        /// and that every concept's Importe lies within its Cantidad × ValorUnitario window.
        /// </summary>
        private void validaNodoComercioExteriorMercancias()
        {
            short conceptosTotales = 0;
            string monedaComprobante = null;
            short decimalPrecisionComp = 0;
            string noIdentifAttr = "";
            string cantidadAttr = "";
            string unidadAttr = "";
            string valorUnitarioAttr= "";
            string importeAttr= "";

            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    noIdentifAttr = "noIdentificacion";
                    cantidadAttr = "cantidad";
                    unidadAttr = "unidad";
                    valorUnitarioAttr = "valorUnitario";
                    importeAttr = "importe";
                    break;
                case versionCFDI.CFDI3_3:
                    noIdentifAttr = "NoIdentificacion";
                    cantidadAttr = "Cantidad";
                    unidadAttr = "Unidad";
                    valorUnitarioAttr = "ValorUnitario";
                    importeAttr = "Importe";
                    break;
            }

            // The currency's decimal count comes from the catalog when Moneda is present. Without
            // Moneda it stays 0, so both precision checks below use 0 decimals. A negative value
            // from the catalog turns those checks off.
            if (xmlCfdi.DocumentElement.HasAttribute("Moneda"))
            {
                monedaComprobante = xmlCfdi.DocumentElement.Attributes["Moneda"].Value;
                decimalPrecisionComp = consultaCatSat.getDecimalesPorMoneda(monedaComprobante);
            }

            // REGLA 2.7.4.1.1
            if (xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[not(@{noIdentifAttr})]", nms).Count > 0)
            {
                // Reported once for the whole document, however many concepts lack the identifier.
                msgError += formaMsgError("CCE197", $"El atributo cfdi:Comprobante:Conceptos:Concepto:NoIdentificacion se debe registrar en cada concepto");
            }

            // Each goods entry is matched to concepts by NoIdentificacion, using the version's
            // casing on the concept side.
            foreach (XmlNode nodoMercancia in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia", nms))
            {
                string valorNoIdentifAdd = "";
                string valFraccionArancelaria = null;
                string valorNoIdentifMercancia = nodoMercancia.Attributes["NoIdentificacion"].Value;
                short valorNoIdentifConceptos = 0;
                short valorNoIdentifMercancias = 0;


                // count() always yields a number, so valorNoIdentifConceptos is 0 when no concept
                // matches, which leads to CCE199.
                object cantidad = xDocCfdi.XPathEvaluate($"count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@{noIdentifAttr} = {literalXPath(valorNoIdentifMercancia)}])", nms);
                valorNoIdentifConceptos = cantidad == null ? (short)0 : Convert.ToInt16(cantidad);

                // The duplicate key is NoIdentificacion plus FraccionArancelaria when a fraction
                // is present. Without a fraction only the identifier is matched, so such an entry
                // also counts entries with the same identifier that do carry a fraction.
                valFraccionArancelaria = nodoMercancia.Attributes["FraccionArancelaria"] == null ? null : nodoMercancia.Attributes["FraccionArancelaria"].Value;
                if (valFraccionArancelaria != null)
                {
                    valorNoIdentifAdd = $" and @FraccionArancelaria = {literalXPath(valFraccionArancelaria)}";
                }
                cantidad = xDocCfdi.XPathEvaluate($"count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {literalXPath(valorNoIdentifMercancia)}{valorNoIdentifAdd}])", nms);
                valorNoIdentifMercancias = cantidad == null ? (short)0 : Convert.ToInt16(cantidad);

                // The same matching concepts as the count above, kept as nodes for the per-concept
                // format checks.
                XmlNodeList nodoListConceptosPorNoIdentif = xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@{noIdentifAttr}= {literalXPath(valorNoIdentifMercancia)}]", nms);

                
                // conceptosTotales counts goods entries with at least one matching concept, not
                // concepts. It stays 0 only when no entry found a match, which gives CCE198 after
                // the loop.
                if (valorNoIdentifConceptos == 0)
                {
                    msgError += formaMsgError("CCE199", $"Debe existir al menos un concepto en el nodo cfdi:Comprobante:Conceptos por cada mercancía registrada en el elemento cce1:ComercioExterior:Mercancias donde el atributo cce11:ComercioExterior:Mercancias:Mercancia:NoIdentificacion sea igual al atributo cfdi:Comprobante:Conceptos:Concepto:NoIdentificacion <{valorNoIdentifMercancia}>");
                }
                else
                {
                    conceptosTotales++;
                }

                // Each of two identical entries sees a count of 2, so a single duplicate pair adds
                // CCE200 twice.
                if (valorNoIdentifMercancias > 1)
                {
                    msgError += formaMsgError("CCE200", $"No se deben repetir elementos Mercancia donde el NoIdentificacion <{valorNoIdentifMercancia}> y la FraccionArancelaria <{valFraccionArancelaria}> sean iguales en el elemento cce11:ComercioExterior:Mercancias");
                }

                // REGLA 2.7.4.1.2
                if (nodoMercancia.Attributes["CantidadAduana"] == null)
                {
                    // Without CantidadAduana on the entry, each matching concept's own quantity,
                    // unit and unit value must meet the complement's formats, and each failure is
                    // reported per concept.
                    foreach (XmlNode nodoConceptoConNoIdetif in nodoListConceptosPorNoIdentif)
                    {
                        // Cantidad must be at least 0.001 and match the regex helper. A missing
                        // Cantidad throws when .Value is read, and a non-numeric one throws in
                        // Convert.ToDecimal before the regex is consulted.
                        if (Convert.ToDecimal(nodoConceptoConNoIdetif.Attributes[cantidadAttr].Value) < 0.001M || !ValidaRegex.esCE_ConceptoCantidadValido(nodoConceptoConNoIdetif.Attributes[cantidadAttr].Value))
                        {
                            msgError += formaMsgError("CCE201", $"El atributo cfdi:Comprobante:Conceptos:Concepto:Cantidad <{nodoConceptoConNoIdetif.Attributes[cantidadAttr].Value}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana");
                        }
                        // A missing unit is reported with the text "nulo" in place of the value; a
                        // present one must exist in the c_UnidadAduana catalog.
                        if ((nodoConceptoConNoIdetif.Attributes[unidadAttr] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_UnidadAduana, nodoConceptoConNoIdetif.Attributes[unidadAttr].Value)))
                        {
                            msgError += formaMsgError("CCE202", $"El atributo cfdi:Comprobante:Conceptos:Concepto:Unidad <{(nodoConceptoConNoIdetif.Attributes[unidadAttr] == null ? "nulo" : nodoConceptoConNoIdetif.Attributes[unidadAttr].Value)}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana");
                        }
                        // ValorUnitario passes only when it is at least 0.0001, matches the regex,
                        // and has no more decimals than the currency allows. With a 2-decimal
                        // currency, 12.345 gives CCE203 and 12.34 does not. Both failure paths add
                        // the same CCE203 text.
                        if (Convert.ToDecimal(nodoConceptoConNoIdetif.Attributes[valorUnitarioAttr].Value) >= .0001M && ValidaRegex.esCE_ConceptoValorUnitarioValido(nodoConceptoConNoIdetif.Attributes[valorUnitarioAttr].Value))
                        {
                            if (decimalPrecisionComp >= 0 && (getLongitudDecimales(nodoConceptoConNoIdetif.Attributes[valorUnitarioAttr].Value) > decimalPrecisionComp))
                            {
                                msgError += formaMsgError("CCE203", $"El atributo cfdi:Comprobante:Conceptos:Concepto:ValorUnitario <{nodoConceptoConNoIdetif.Attributes[valorUnitarioAttr].Value}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana");
                            }
                        }
                        else
                        {
                            msgError += formaMsgError("CCE203", $"El atributo cfdi:Comprobante:Conceptos:Concepto:ValorUnitario <{nodoConceptoConNoIdetif.Attributes[valorUnitarioAttr].Value}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana");

                        }



                    }

                }

            }

            // REGLA 2.7.4.1.3
            if (conceptosTotales == 0)
            {
                // Also added when Mercancias has no Mercancia children at all, since the loop
                // never ran.
                msgError += formaMsgError("CCE198", $"Debe existir al menos un cfdi:Comprobante:Conceptos:Concepto:NoIdentificacion relacionado con cce11:ComercioExterior:Mercancias:Mercancia:NoIdentificacion");
            }

            // REGLA 2.7.4.1.3.1
            if (decimalPrecisionComp >= 0)
            {
                // Runs only when the currency precision is 0 or more; the variables are reused
                // across concepts.
                decimal importeConcepto = 0;
                decimal importeInferior = 0;
                decimal importeSuperior = 0;

                // Covers every concept in the document, not only those linked to goods. Example
                // with 2 decimals: Cantidad 3, ValorUnitario 1.25 gives lower trunc(2.5 × 1.245) =
                // 3.11 and upper ceil(3.5 × 1.255 − ε) = 4.40, so Importe 3.75 passes.
                foreach (XmlNode nodoConcepto in xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
                {
                    importeInferior = calculaLimiteInferior(nodoConcepto.Attributes[cantidadAttr].Value, nodoConcepto.Attributes[valorUnitarioAttr].Value, decimalPrecisionComp);
                    importeSuperior = calculaLimiteSuperior(nodoConcepto.Attributes[cantidadAttr].Value, nodoConcepto.Attributes[valorUnitarioAttr].Value, decimalPrecisionComp);

                    importeConcepto = Convert.ToDecimal(nodoConcepto.Attributes[importeAttr].Value);
                    if (importeConcepto < importeInferior || importeConcepto > importeSuperior)
                    {
                        msgError += formaMsgError("CCE204", $"El atributo cfdi:Comprobante:Conceptos:Concepto:importe <{nodoConcepto.Attributes[importeAttr].Value}> debe ser mayor o igual que el límite inferior <{importeInferior}> y menor o igual que el límite superior <{importeSuperior}> calculado");
                    }
                }
            }


        }

        /// <summary>
        /// Upper bound of Cantidad × ValorUnitario: each factor is raised by half a unit in its
        /// last written decimal, less 1e-12, and the product is rounded up to the given decimals.
        /// The half units are read from the strings, so "2.50" and "2.5" give different widths.
        /// </summary>
        private decimal calculaLimiteSuperior(string cantidad, string valorUnit, int precision)
        {
            decimal cant = Convert.ToDecimal(cantidad);
            decimal valUnit = Convert.ToDecimal(valorUnit);
            int longDecimalesCant = getLongitudDecimales(cantidad);
            int longDecimalesVal= getLongitudDecimales(valorUnit);
            decimal mitadPrecisionCant = Convert.ToDecimal(Math.Pow(10, longDecimalesCant * -1));
            decimal mitadPrecisionVal= Convert.ToDecimal(Math.Pow(10, longDecimalesVal * -1));
            decimal tau = Convert.ToDecimal(Math.Pow(10, -12));
            decimal calculoSuperior = RoundUpDecimalPlaces(((cant + (mitadPrecisionCant / 2) - tau ) * (valUnit + (mitadPrecisionVal / 2) - tau)), precision);
            return(calculoSuperior);
        }

        /// <summary>
        /// Lower bound: each factor is lowered by its half unit with no tau adjustment, and the
        /// product is truncated to the given decimals. For 10 × 2.5 at 2 decimals: 9.5 × 2.45 =
        /// 23.275, which gives 23.27.
        /// </summary>
        private decimal calculaLimiteInferior(string cantidad, string valorUnit, int precision)
        {
            decimal cant = Convert.ToDecimal(cantidad);
            decimal valUnit = Convert.ToDecimal(valorUnit);
            int longDecimalesCant = getLongitudDecimales(cantidad);
            int longDecimalesVal = getLongitudDecimales(valorUnit);
            decimal mitadPrecisionCant = Convert.ToDecimal(Math.Pow(10, longDecimalesCant * -1));
            decimal mitadPrecisionVal = Convert.ToDecimal(Math.Pow(10, longDecimalesVal * -1));


            decimal calculoInferior = TruncateDecimalPlaces(((cant - (mitadPrecisionCant / 2)) * (valUnit - (mitadPrecisionVal / 2))), precision);

            return (calculoInferior);
        }


        /// <summary>
        /// Checks every cce11:Destinatario: at most one when the document is a transfer, the
        /// recipient's tax ID against its address country, and then each of its addresses.
        /// </summary>
        private void validaNodoComercioExteriorDestinatarios()
        {
            string tipoDeComp = "";
            string tipoDeCompAttr = "";
            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    tipoDeCompAttr = "tipoDeComprobante";
                    break;
                case versionCFDI.CFDI3_3:
                    tipoDeCompAttr = "TipoDeComprobante";
                    break;
            }
            // Both spellings of the transfer type are accepted: "T" as written in 3.3 and
            // "traslado" as written in 3.2. A missing type attribute makes SelectSingleNode return
            // null and .Value throws.
            tipoDeComp = xmlCfdi.SelectSingleNode($"/cfdi:Comprobante/@{tipoDeCompAttr}", nms).Value;
            // REGLA 2.7.4.0.18
            if (tipoDeComp == "T" || tipoDeComp == "traslado")
            {
                // Counts all recipients; a transfer with two or more gets one CCE188 message.
                if (xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Destinatario", nms).Count > 1)
                {
                    msgError += formaMsgError("CCE188", $"El campo tipoDeComprobante tiene el valor <{tipoDeComp}> por lo tanto sólo podrás registrar un Destinatario");
                }
            }
            XmlNodeList destinatarios = xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Destinatario", nms);
            foreach (XmlNode nodoDestinatario in destinatarios)
            {
                // The country is taken from the first cce11:Domicilio child. The XmlNode indexer
                // matches the qualified name, so a recipient with no child named exactly
                // "cce11:Domicilio" throws here.
                string paisDestinatario = nodoDestinatario["cce11:Domicilio"].Attributes["Pais"].Value;
                string patron = "";
                // REGLA 2.7.4.0.20
                string numRegIdTrib = nodoDestinatario.Attributes["NumRegIdTrib"] == null ? null : nodoDestinatario.Attributes["NumRegIdTrib"].Value;
                // NumRegIdTrib is optional for a recipient. When present it is checked twice:
                // against the online registry and against the country's pattern, which the lookup
                // returns through patron for the message.
                if (numRegIdTrib != null)
                {
                    if (!consultaCatSat.esNumRegIdTribVerificadoEnLinea(numRegIdTrib, paisDestinatario))
                    {
                        msgError += formaMsgError("CCE189", $"El atributo cce11:ComercioExterior:Destinatario:NumRegIdTrib <{numRegIdTrib}> no tiene un valor que exista en el registro del país indicado en el atributo cce11:ComercioExterior:Destinatario:Domicilio:Pais <{paisDestinatario}>");
                    }
                    // REGLA 2.7.4.0.21
                    if (!consultaCatSat.esNumRegIdTribAcordeAPatronDePais(numRegIdTrib, paisDestinatario, ref patron))
                    {
                        msgError += formaMsgError("CCE190", $"El atributo cce11:ComercioExterior:Destinatario:NumRegIdTrib <{numRegIdTrib}> no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{patron}> del país indicado en el atributo cce11:ComercioExterior:Destinatario:Domicilio:Pais <{paisDestinatario}>");
                    }
                }
                // Every address of the recipient is checked, although only the first one supplied
                // the country used for the tax ID.
                foreach (XmlNode nodoDestDomicilio in nodoDestinatario.SelectNodes("./cce11:Domicilio", nms))
                {
                    validaNodoComercioExteriorDestinatarioDomicilio(nodoDestDomicilio);
                }
            }
        }

        /// <summary>
        /// Estado, Pais and CodigoPostal are read directly and must exist. Colonia, Localidad and
        /// Municipio are optional, and each is catalog-checked only for MEX. Estado is checked for
        /// every country except ZZZ, and the postal-code pattern for every country except MEX.
        /// </summary>
        private void validaNodoComercioExteriorDestinatarioDomicilio(XmlNode ndDestDomicilio)
        {
            string estado = ndDestDomicilio.Attributes["Estado"].Value;
            string pais = ndDestDomicilio.Attributes["Pais"].Value;
            string codigoPostal = ndDestDomicilio.Attributes["CodigoPostal"].Value;
            string patron = "";
            string colonia, localidad, municipio;
            colonia = ndDestDomicilio.Attributes["Colonia"] == null ? null : ndDestDomicilio.Attributes["Colonia"].Value;
            localidad = ndDestDomicilio.Attributes["Localidad"] == null ? null : ndDestDomicilio.Attributes["Localidad"].Value;
            municipio = ndDestDomicilio.Attributes["Municipio"] == null ? null : ndDestDomicilio.Attributes["Municipio"].Value;
            // REGLA 2.7.4.0.22
            if (colonia != null && pais == "MEX" && ValidaRegex.esCE_ClaveColonia(colonia) && !consultaCatSat.existeColoniaEnCodigoPostal(colonia, codigoPostal))
            {
                // A Colonia is looked up only when the key-format helper accepts it; a value it
                // rejects skips the catalog check and adds nothing.
                msgError += formaMsgError("CCE191", $"El atributo cce11:ComercioExterior:Destinatario:Domicilio:Colonia <{colonia}> debe tener un valor del catálogo de colonias donde la columna código postal sea igual a la clave registrada en el atributo CodigoPostal <{codigoPostal}> cuando la clave de país es <MEX> y contiene una cadena numérica de cuatro posiciones");
            }
            // REGLA 2.7.4.0.23
            if (pais == "MEX" && localidad != null && !consultaCatSat.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
            {
                msgError += formaMsgError("CCE192", $"El atributo cce11:ComercioExterior:Destinatario:Domicilio:Localidad <{localidad}> debe tener un valor del catálogo de localidades (catCFDI:c_Localidad) donde la columna c_Estado sea igual a la clave registrada en el atributo Estado <{estado}> cuando la clave de país es <MEX>");
            }
            // REGLA 2.7.4.0.24
            if (pais == "MEX" && municipio != null && !consultaCatSat.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
            {
                msgError += formaMsgError("CCE193", $"El atributo cce11:ComercioExterior:Destinatario:Domicilio:Municipio <{municipio}> debe tener un valor del catálogo de municipios (catCFDI:c_Municipio) donde la columna c_Estado sea igual a la clave registrada en el atributo Estado <{estado}> cuando la clave de país es <MEX>");
            }
            // REGLA 2.7.4.0.25
            if (pais != "ZZZ" && !consultaCatSat.existeCveEstadoAcordeAPais(estado, pais))
            {
                msgError += formaMsgError("CCE194", $"El atributo cce11:ComercioExterior:Destinatario:Domicilio:Estado <{estado}> debe tener un valor del catálogo de estados catCFDI:c_Estado donde la columna c_Pais sea igual a la clave de país registrada en el atributo Pais <{pais}> cuando la clave de país existe en la columna c_Pais del catálogo catCFDI:c_Estado y es diferente de <ZZZ>");
            }
            // REGLA 2.7.4.0.26
            if (pais != "MEX" && !consultaCatSat.esCodigoPostalAcordeAPatronDePais(codigoPostal, pais, ref patron))
            {
                msgError += formaMsgError("CCE195", $"El atributo cce11:ComercioExterior:Destinatario:Domicilio:CodigoPostal <{codigoPostal}> debe cumplir con el patrón especificado <{patron}> para el país <{pais}> cuando es distinta de <MEX>");
            }
            // For MEX the postal code is matched against state, municipality and locality
            // together. A missing or empty Municipio fails at once without a lookup.
            if (pais == "MEX")
            {
                // REGLA 2.7.4.0.27
                if (string.IsNullOrEmpty(municipio) || !consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(codigoPostal, estado, municipio, localidad))
                {
                    msgError += formaMsgError("CCE196", $"El atributo cce11:ComercioExterior:Destinatario:Domicilio:CodigoPostal <{codigoPostal}> debe tener un valor del catálogo de códigos postales catCFDI:c_CodigoPostal donde la columna c_Estado sea igual a la clave registrada en el atributo Estado <{estado}>, la columna c_Municipio sea igual a la clave registrada en el atributo Municipio <{(municipio == null ? "nulo" : municipio)}> y la columna c_Localidad sea igual a la clave registrada en el atributo Localidad <{(localidad == null ? "nulo" : localidad)}> en caso de que se haya registrado cuando la clave de país es <MEX>");
                }
            }
        }

        /// <summary>
        /// Checks the complement's Receptor against the CFDI header. For 3.3, NumRegIdTrib is
        /// forbidden and a Domicilio is required unless the RFCs match. For 3.2, NumRegIdTrib is
        /// required and checked against the header receiver's country, and a Domicilio is
        /// forbidden.
        /// </summary>
        private void validaNodoComercioExteriorReceptor()
        {
            XmlNode nodoReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Receptor", nms);
            // These XPaths use the 3.2 lowercase pais, and the Rfc in either the 3.2 lowercase or
            // the 3.3 capitalised form. When an attribute is absent, the node is null and is
            // handled as such below.
            XmlNode paisReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor/cfdi:Domicilio/@pais", nms);
            XmlNode rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor/@Rfc | /cfdi:Comprobante/cfdi:Emisor/@rfc", nms);
            XmlNode rfcReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor/@Rfc | /cfdi:Comprobante/cfdi:Receptor/@rfc", nms);

            string pais = null;
            string patron = "";

            // The header country stays null without a Domicilio/@pais; that null is what the 3.2
            // tax-ID rules report as "nulo".
            if (paisReceptor != null)
            {
                pais = paisReceptor.Value;
            }
            // REGLA 2.7.4.0.28
            if(rfcEmisor.Value == rfcReceptor.Value && nodoReceptor != null)
            {
                msgError += formaMsgError("CCE218", $"Error no clasificado: Si el Emisor.Rfc <{rfcEmisor.Value}> es igual que el Receptor.Rfc <{rfcReceptor.Value}>, el nodo cce11:ComercioExterior/Receptor no debe existir");
            }
            switch (version)
            {
                // REGLA 2.7.4.0.4
                case versionCFDI.CFDI3_3:

                    if (nodoReceptor != null && (nodoReceptor.Attributes["NumRegIdTrib"] != null))
                    {
                        msgError += formaMsgError("CCE176", $"El atributo cce11:ComercioExterior:Receptor:NumRegIdTrib <{nodoReceptor.Attributes["NumRegIdTrib"].Value}> no debe registrarse si la versión de CFDI es 3.3");
                    }
                    // The Domicilio is required only when issuer and receiver RFCs differ. With
                    // equal RFCs, CCE218 above already objects to the Receptor node itself.
                    if(rfcEmisor.Value != rfcReceptor.Value)
                    {
                        if (nodoReceptor == null || nodoReceptor["cce11:Domicilio"] == null)
                        {
                            msgError += formaMsgError("CCE181", $"El nodo cce11:ComercioExterior:Receptor:Domicilio debe registrarse si la versión de CFDI es 3.3");
                        }
                    }

                    break;
                case versionCFDI.CFDI3_2:
                    // REGLA 2.4.1.0.15
                    if (nodoReceptor == null || (nodoReceptor.Attributes["NumRegIdTrib"] == null))
                    {
                        msgError += formaMsgError("CCE177", $"El atributo cce11:ComercioExterior:Receptor:NumRegIdTrib debe registrarse si la versión de CFDI es 3.2");
                    }
                    else
                    {
                        // REGLA 2.7.4.0.7
                        if (string.IsNullOrEmpty(pais) || !consultaCatSat.esNumRegIdTribVerificadoEnLinea(nodoReceptor.Attributes["NumRegIdTrib"].Value, pais))
                        {
                            // A missing or empty header country fails both 2.7.4.0.7 and 2.7.4.0.8
                            // without any lookup, because the string.IsNullOrEmpty test
                            // short-circuits. The same NumRegIdTrib can thus produce CCE178 and
                            // CCE179 together.
                            msgError += formaMsgError("CCE178", $"El atributo cce11:ComercioExterior:Receptor:NumRegIdTrib <{nodoReceptor.Attributes["NumRegIdTrib"].Value}> no tiene un valor que exista en el registro del país indicado en el atributo cfdi:Comprobante:Receptor:Domicilio:pais <{(string.IsNullOrEmpty(pais) ? "nulo" : pais)}>");
                        }
                        // REGLA 2.7.4.0.8
                        if (string.IsNullOrEmpty(pais) || !consultaCatSat.esNumRegIdTribAcordeAPatronDePais(nodoReceptor.Attributes["NumRegIdTrib"].Value, pais, ref patron))
                        {
                            msgError += formaMsgError("CCE179", $"El atributo cce11:ComercioExterior:Receptor:NumRegIdTrib <{nodoReceptor.Attributes["NumRegIdTrib"].Value}> no cumple con el patrón <{patron}> publicado en la columna 'Formato de registro de identidad tributaria' del país indicado en el atributo cfdi:Comprobante:Receptor:Domicilio:pais <{(string.IsNullOrEmpty(pais) ? "nulo" : pais)}>");
                        }
                    }
                    // For 3.2 a complement Receptor Domicilio is forbidden.
                    if (nodoReceptor != null && nodoReceptor["cce11:Domicilio"] != null)
                    {
                        msgError += formaMsgError("CCE180", $"El nodo cce11:ComercioExterior:Receptor:Domicilio no debe registrarse si la versión de CFDI es 3.2");
                    }
                    break;
            }
            // The address method is called for both versions, but its checks sit only under the
            // 3.3 case. For 3.2 it reads Pais, CodigoPostal and Estado and adds nothing.
            if (nodoReceptor != null && nodoReceptor["cce11:Domicilio"] != null)
            {
                validaNodoComercioExteriorReceptorDomicilio();
            }
        }

        /// <summary>
        /// Pais, CodigoPostal and Estado are required reads. Colonia, localidad and municipio are
        /// catalog-checked only for MEX, and the postal-code pattern only outside MEX. Estado is
        /// checked against the country catalog for every country, with no ZZZ exception, unlike the
        /// recipient address rules.
        /// </summary>
        private void validaNodoComercioExteriorReceptorDomicilio()
        {
            XmlNode nodoReceptorDomicilio = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Receptor/cce11:Domicilio", nms);
            string pais = nodoReceptorDomicilio.Attributes["Pais"].Value;
            string codigoPostal = nodoReceptorDomicilio.Attributes["CodigoPostal"].Value;
            string estado = nodoReceptorDomicilio.Attributes["Estado"].Value;
            string municipio = null;
            string localidad = null;
            string colonia = null;
            string patron = "";
            colonia = nodoReceptorDomicilio.Attributes["Colonia"] == null ? null : nodoReceptorDomicilio.Attributes["Colonia"].Value;
            localidad = nodoReceptorDomicilio.Attributes["Localidad"] == null ? null : nodoReceptorDomicilio.Attributes["Localidad"].Value;
            municipio = nodoReceptorDomicilio.Attributes["Municipio"] == null ? null : nodoReceptorDomicilio.Attributes["Municipio"].Value;
            switch (version)
            {
                case versionCFDI.CFDI3_3:
                    // REGLA 2.7.4.0.9
                    if (pais == "MEX" && colonia != null && ValidaRegex.esCE_ClaveColonia(colonia) && !consultaCatSat.existeColoniaEnCodigoPostal(colonia, codigoPostal))
                    {
                        msgError += formaMsgError("CCE182", $"El atributo cce11:ComercioExterior:Receptor:Domicilio:Colonia <{colonia}> debe tener un valor del catálogo de colonia donde la columna código postal sea igual a la clave registrada en el atributo CodigoPostal <{codigoPostal}> cuando la clave de país es <MEX>, contiene una cadena numérica de cuatro posiciones y la versión de CFDI es 3.3");
                    }
                    // REGLA 2.7.4.0.10
                    if (pais == "MEX" && localidad != null && !consultaCatSat.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                    {
                        msgError += formaMsgError("CCE183", $"El atributo cce11:ComercioExterior:Receptor:Domicilio:Localidad <{localidad}> debe tener un valor del catálogo de localidades (catCFDI:c_Localidad) donde la columna c_Estado sea igual a la clave registrada en el atributo Estado <{estado}> cuando la clave de país es <MEX> y la versión de CFDI es 3.3");
                    }
                    // REGLA 2.7.4.0.11
                    if (pais == "MEX" && municipio != null && !consultaCatSat.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
                    {
                        msgError += formaMsgError("CCE184", $"El atributo cce11:ComercioExterior:Receptor:Domicilio:Municipio <{municipio}> debe tener un valor del catálogo de municipios (catCFDI:c_Municipio) donde la columna c_Estado sea igual a la clave registrada en el atributo Estado <{estado}> cuando la clave de país es <MEX> y la versión de CFDI es 3.3");
                    }
                    // REGLA 2.7.4.0.12
                    if (!consultaCatSat.existeCveEstadoAcordeAPais(estado, pais))
                    {
                        msgError += formaMsgError("CCE185", $"El atributo cce11:ComercioExterior:Receptor:Domicilio:Estado <{estado}> debe tener un valor del catálogo de estados catCFDI:c_Estado donde la columna c_Pais sea igual a la clave de país registrada en el atributo Pais <{pais}> y la versión de CFDI es 3.3");
                    }
                    // REGLA 2.7.4.0.13
                    if (pais != "MEX" && !consultaCatSat.esCodigoPostalAcordeAPatronDePais(codigoPostal, pais, ref patron))
                    {
                        msgError += formaMsgError("CCE186", $"El atributo cce11:ComercioExterior:Receptor:Domicilio:CodigoPostal <{codigoPostal}> debe cumplir con el patrón especificado <{patron}> para el país <{pais}> cuando es distinta de <MEX> y la versión de CFDI es 3.3");
                    }
                    if (pais == "MEX")
                    {
                        // REGLA 2.7.4.0.14
                        if (string.IsNullOrEmpty(municipio) || !consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(codigoPostal, estado, municipio, localidad))
                        {
                            msgError += formaMsgError("CCE187", $"El atributo cce11:ComercioExterior:Receptor:Domicilio:CodigoPostal <{codigoPostal}> debe tener un valor del catálogo de códigos postales catCFDI:c_CodigoPostal donde la columna c_Estado sea igual a la clave registrada en el atributo Estado <{estado}>, la columna c_Municipio sea igual a la clave registrada en el atributo Municipio <{(municipio == null ? "nulo" : municipio)}> y la columna c_Localidad sea igual a la clave registrada en el atributo Localidad <{(localidad == null ? "nulo" : localidad)}> en caso de que se haya registrado cuando la clave de país es <MEX> y la versión de CFDI es 3.3");
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Each owner must carry NumRegIdTrib and ResidenciaFiscal; both reads throw without them.
        /// The tax ID is checked against the registry and the pattern of the country in
        /// ResidenciaFiscal.
        /// </summary>
        private void validaNodoComercioExteriorPropietarios()
        {
            foreach (XmlNode nodoPropietario in xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Propietario", nms))
            {
                string numRegIdTrib = nodoPropietario.Attributes["NumRegIdTrib"].Value;
                string claveResFiscal = nodoPropietario.Attributes["ResidenciaFiscal"].Value;
                string formatoRegIdFiscal = "";
                // The registry check and the pattern check are independent, so one owner can add
                // both CCE174 and CCE175.
                if (!consultaCatSat.esNumRegIdTribVerificadoEnLinea(numRegIdTrib, claveResFiscal))
                {
                    msgError += formaMsgError("CCE174", $"El atributo cce11:ComercioExterior:Propietario:NumRegIdTrib <{numRegIdTrib}> no tiene un valor que exista en el registro del país indicado en el atributo cce1:Propietario:ResidenciaFiscal <{claveResFiscal}>");
                }
                if (!consultaCatSat.esNumRegIdTribAcordeAPatronDePais(numRegIdTrib, claveResFiscal, ref formatoRegIdFiscal))
                {
                    msgError += formaMsgError("CCE175", $"El atributo cce11:ComercioExterior:Propietario:NumRegIdTrib <{numRegIdTrib}> no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{formatoRegIdFiscal}> del país indicado en el atributo cce1:Propietario:ResidenciaFiscal <{claveResFiscal}>");
                }
            }
        }

        /// <summary>
        /// The header issuer's RFC length decides the Curp rule: 12 characters forbid Curp and 13
        /// require it, and any other length skips both. The Domicilio is forbidden in 3.2 and
        /// required in 3.3, and when present its checks run in either version.
        /// </summary>
        private void validaNodoComercioExteriorEmisor()
        {
            XmlNode nodoEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Emisor", nms);
            string valorRfc = "";
            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    valorRfc = "rfc";
                    break;
                case versionCFDI.CFDI3_3:
                    valorRfc = "Rfc";
                    break;
            }

            // Reads the header RFC with the version's casing; a document without it throws here.
            string rfc = xmlCfdi.SelectSingleNode($"/cfdi:Comprobante/cfdi:Emisor/@{valorRfc}", nms).Value;

            switch (rfc.Length)
            {
                case 12:
                    // REGLA 2.7.4.0.2
                    if (nodoEmisor != null && nodoEmisor.Attributes["Curp"] != null)
                    {
                        msgError += formaMsgError("CCE164", $"El atributo cce11:ComercioExterior:Emisor:Curp <{nodoEmisor.Attributes["Curp"].Value}> no se debe registrar si el atributo Rfc del nodo cfdi:Comprobante:Emisor <{rfc}> es de longitud 12");
                    }
                    break;
                case 13:
                    // REGLA 2.7.4.0.1
                    if (nodoEmisor == null || nodoEmisor.Attributes["Curp"] == null)
                    {
                        msgError += formaMsgError("CCE165", $"El atributo cce11:ComercioExterior:Emisor:Curp se debe registrar si el atributo Rfc del nodo cfdi:Comprobante:Emisor <{rfc}> es de longitud 13");
                    }
                    break;
            }
            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    // REGLA 2.7.4.0.3
                    if (nodoEmisor != null && nodoEmisor["cce11:Domicilio"] != null)
                    {
                        msgError += formaMsgError("CCE166", $"El nodo cce11:ComercioExterior:Emisor:Domicilio no debe registrarse si la versión de CFDI es 3.2");
                    }
                    break;
                case versionCFDI.CFDI3_3:
                    // REGLA 2.7.4.0.5
                    if (nodoEmisor == null || nodoEmisor["cce11:Domicilio"] == null)
                    {
                        msgError += formaMsgError("CCE167", $"El nodo cce11:ComercioExterior:Emisor:Domicilio debe registrarse si la versión de CFDI es 3.3 ");
                    }
                    break;
            }
            // For 3.2 the address method finds no matching case and adds nothing, so only CCE166
            // reports the forbidden node.
            if (nodoEmisor != null && nodoEmisor["cce11:Domicilio"] != null)
            {
                validaNodoComercioExteriorEmisorDomicilio();
            }
        }

        /// <summary>
        /// For 3.3, Pais must be MEX and Estado must be a Mexican state. Municipio and Localidad
        /// are catalog-checked only when present, and Colonia only when the key-format helper
        /// accepts it. A missing Municipio fails CCE173 outright.
        /// </summary>
        private void validaNodoComercioExteriorEmisorDomicilio()
        {
            XmlNode nodoEmisorDomicilio = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Emisor/cce11:Domicilio", nms);
            switch (version)
            {
                case versionCFDI.CFDI3_3:
                    if (nodoEmisorDomicilio.Attributes["Pais"].Value != "MEX")
                    {
                        msgError += formaMsgError("CCE168", $"El atributo cce11:ComercioExterior:Emisor:Domicilio:Pais <{nodoEmisorDomicilio.Attributes["Pais"].Value}> debe tener la clave <MEX>");
                    }
                    if (!consultaCatSat.existeCveEstadoEnPaisMex(nodoEmisorDomicilio.Attributes["Estado"].Value))
                    {
                        msgError += formaMsgError("CCE169", $"El atributo cce11:ComercioExterior:Emisor:Domicilio:Estado <{nodoEmisorDomicilio.Attributes["Estado"].Value}> debe contener una clave del catálogo de catCFDI:c_Estado donde la columna c_Pais tiene el valor <MEX>");
                    }
                    if (nodoEmisorDomicilio.Attributes["Municipio"] != null && !consultaCatSat.existeMunicipioEnEstadoEnPaisMex(nodoEmisorDomicilio.Attributes["Municipio"].Value, nodoEmisorDomicilio.Attributes["Estado"].Value))
                    {
                        msgError += formaMsgError("CCE170", $"El atributo cce11:ComercioExterior:Emisor:Domicilio:Municipio <{nodoEmisorDomicilio.Attributes["Municipio"].Value}> debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{nodoEmisorDomicilio.Attributes["Estado"].Value}>");
                    }
                    if (nodoEmisorDomicilio.Attributes["Localidad"] != null && !consultaCatSat.existeLocalidadEnEstadoEnPaisMex(nodoEmisorDomicilio.Attributes["Localidad"].Value, nodoEmisorDomicilio.Attributes["Estado"].Value))
                    {
                        msgError += formaMsgError("CCE171", $"El atributo cce11:ComercioExterior:Emisor:Domicilio:Localidad <{nodoEmisorDomicilio.Attributes["Localidad"].Value}> debe contener una clave del catálogo de catCFDI:c_Localidad donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{nodoEmisorDomicilio.Attributes["Estado"].Value}>");
                    }
                    if (nodoEmisorDomicilio.Attributes["Colonia"] != null && ValidaRegex.esCE_ClaveColonia(nodoEmisorDomicilio.Attributes["Colonia"].Value) && !consultaCatSat.existeColoniaEnCodigoPostal(nodoEmisorDomicilio.Attributes["Colonia"].Value, nodoEmisorDomicilio.Attributes["CodigoPostal"].Value))
                    {
                        msgError += formaMsgError("CCE172", $"El atributo cce11:ComercioExterior:Emisor:Domicilio:Colonia <{nodoEmisorDomicilio.Attributes["Colonia"].Value}> debe contener una clave del catálogo de catCFDI:c_Colonia donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal <{nodoEmisorDomicilio.Attributes["CodigoPostal"].Value}>");
                    }
                    // The postal code, state, municipality and optional locality must form one
                    // catalog row; a null Localidad is passed through when it is absent.
                    if (nodoEmisorDomicilio.Attributes["Municipio"] == null || !consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(nodoEmisorDomicilio.Attributes["CodigoPostal"].Value, nodoEmisorDomicilio.Attributes["Estado"].Value, nodoEmisorDomicilio.Attributes["Municipio"].Value, nodoEmisorDomicilio.Attributes["Localidad"] == null ? null : nodoEmisorDomicilio.Attributes["Localidad"].Value))
                    {
                        msgError += formaMsgError("CCE173", $"El atributo cce11:ComercioExterior:Emisor:Domicilio:CodigoPostal <{nodoEmisorDomicilio.Attributes["CodigoPostal"].Value}> debe contener una clave del catálogo catCFDI:c_CodigoPostal donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{nodoEmisorDomicilio.Attributes["Estado"].Value}>, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio <{(nodoEmisorDomicilio.Attributes["Municipio"] == null ? "nulo" : nodoEmisorDomicilio.Attributes["Municipio"].Value)}> y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad <{(nodoEmisorDomicilio.Attributes["Localidad"] == null ? "nulo" : nodoEmisorDomicilio.Attributes["Localidad"].Value)}>");
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks the complement root. It must occur exactly once, directly under cfdi:Complemento,
        /// and either failure ends this method. After that it checks the allowed sibling
        /// complements, MotivoTraslado against type and related documents, attributes by
        /// TipoOperacion, certificate and exporter rules, Incoterm, and TotalUSD against the goods.
        /// </summary>
        private void validaNodoComercioExterior()
        {
            string conceptoComplemento = "";

            string certOrigenComp = null;
            string cveReceptorPaisIntFinal = null;
            string cveDestinPaisIntFinal = null;
            string claveMotivoTraslado = null;
            string totalUSDString = null;
            decimal? totalUSD = null;
            decimal? totalUSDSum = null;


            // The first node found at any depth is used for the parent check; ndNodoCE is the one
            // at the canonical path and is what later rules read.
            XmlNode ndNodoCEPrincipal = xmlCfdi.DocumentElement.SelectSingleNode("//cce11:ComercioExterior", nms);
            XmlNode ndNodoCE = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);
            // Only a CfdiRelacionados with TipoRelacion 05 counts for rule CCE157; one with any
            // other type leaves this null.
            XmlNode ndNodoCFDIRel = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:CfdiRelacionados[@TipoRelacion = '05']", nms);
            XmlNode mercancias = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias", nms);



            // These lists drive the TipoOperacion rules: the first names attributes forbidden for
            // "A", the second attributes required for "1" and "2". Names are compared exactly as
            // written here.
            System.Collections.Generic.List<string> lstAttrCEMotivo = new System.Collections.Generic.List<string>() { "MotivoTraslado", "ClaveDePedimento", "CertificadoOrigen", "NumCertificadoOrigen", "NumExportadorConfiable", "Incoterm", "Subdivisión", "TipoCambioUSD", "TotalUSD" };
            System.Collections.Generic.List<string> lstAttrCEDefinitiva = new System.Collections.Generic.List<string>() { "ClaveDePedimento", "CertificadoOrigen", "Incoterm", "Subdivision", "TipoCambioUSD", "TotalUSD" };

            // REGLA 2.7.4.0.39
            if (xmlCfdi.DocumentElement.SelectNodes($"//cce11:ComercioExterior", nms).Count != 1)
            {
                // The count cannot be 0 here, since the caller runs only when a complement exists.
                // The return stops the remaining checks, which assume a single node at the
                // canonical path.
                msgError += formaMsgError("CCE153", $"El nodo cce11:ComercioExterior no puede registrarse mas de una vez");
                return;
            }

            // REGLA 2.7.4.0.40
            if (ndNodoCEPrincipal.ParentNode.Name != "cfdi:Complemento")
            {
                // When the node sits elsewhere, ndNodoCE found by the canonical path is null, so
                // the return also keeps the attribute reads below from running.
                msgError += formaMsgError("CCE154", $"El nodo cce11:ComercioExterior debe registrarse como un nodo hijo del nodo Complemento en el CFDI. (Esta en: <{ndNodoCEPrincipal.ParentNode.Name}>)");
                return;
            }

            if (ndNodoCE.Attributes["MotivoTraslado"] != null)
            {
                claveMotivoTraslado = ndNodoCE.Attributes["MotivoTraslado"].Value;
            }
            // TipoOperacion is read without a null test and must exist.
            string tipoOperacion = ndNodoCE.Attributes["TipoOperacion"].Value;

            if (ndNodoCE.Attributes["CertificadoOrigen"] != null)
            {
                certOrigenComp = ndNodoCE.Attributes["CertificadoOrigen"].Value;
            }
            // The receiver country comes from different places per version: 3.2 uses the header
            // Receptor Domicilio's lowercase pais, 3.3 the complement Receptor Domicilio's Pais.
            // It stays null when that node is absent.
            switch (this.version)
            {
                case versionCFDI.CFDI3_2:
                    XmlNode nodoPaisReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor/cfdi:Domicilio/@pais", nms);
                    if (nodoPaisReceptor != null)
                    {
                        cveReceptorPaisIntFinal = nodoPaisReceptor.Value;
                    }
                    break;
                case versionCFDI.CFDI3_3:
                    XmlNode nodoDomicilioReceptor = ndNodoCE.SelectSingleNode("./cce11:Receptor/cce11:Domicilio/@Pais", nms);
                    if (nodoDomicilioReceptor != null)
                    {
                        cveReceptorPaisIntFinal = nodoDomicilioReceptor.Value;
                    }
                    break;
            }
            // The recipient country comes from the first Destinatario address only.
            XmlNode nodoDomicilioDestinatario = ndNodoCE.SelectSingleNode("./cce11:Destinatario/cce11:Domicilio/@Pais", nms);
            if (nodoDomicilioDestinatario != null)
            {
                cveDestinPaisIntFinal = nodoDomicilioDestinatario.Value;
            }

            // The raw TotalUSD text is kept so its decimal count can be checked. totalUSD is null
            // without the attribute.
            totalUSDString = ndNodoCE.Attributes["TotalUSD"] == null ? null : ndNodoCE.Attributes["TotalUSD"].Value;
            totalUSD = ndNodoCE.Attributes["TotalUSD"] != null ? Convert.ToDecimal(ndNodoCE.Attributes["TotalUSD"].Value) : (decimal?)null;

            // null when Mercancias is absent. Otherwise the sum comes back as a double and
            // Convert.ToDecimal rounds it to 15 significant digits, which gives 0 when there are
            // no entries.
            totalUSDSum = ndNodoCE["cce11:Mercancias"] == null ? (decimal?)null : Convert.ToDecimal(xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia/@ValorDolares)", nms));

            // REGLA 2.7.4.0.43
            foreach (XmlNode nodoComplemento in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
            {
                // Coexistence is judged by element prefix alone, not namespace URI. Every child of
                // cfdi:Complemento with a prefix outside this set is collected.
                if (nodoComplemento.Prefix != "tfd" && nodoComplemento.Prefix != "implocal" && nodoComplemento.Prefix != "leyendasFisc" && nodoComplemento.Prefix != "pago10" && nodoComplemento.Prefix != "registrofiscal" && nodoComplemento.Prefix != "cartaporte20" && nodoComplemento.Prefix != "cce11")
                {
                    conceptoComplemento = conceptoComplemento + nodoComplemento.Prefix + ", ";
                }
            }
            if (conceptoComplemento != "")
            {
                // Drops the trailing ", " left by the loop, so "a, b, " becomes "a, b" in the
                // message.
                conceptoComplemento = conceptoComplemento.Remove(conceptoComplemento.Length - 2);
                msgError += formaMsgError("CCE155", $"El nodo cce11:ComercioExterior solo puede coexistir con los complementos Timbre Fiscal Digital, otros derechos e impuestos, leyendas fiscales, recepción de pago, CFDI registro fiscal. (Existen: <{conceptoComplemento}>)");
            }

            // Regla 2.7.4.13
            if (this.version == versionCFDI.CFDI3_3 && !string.IsNullOrEmpty(claveMotivoTraslado) && xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value != "T")
            {
                // The version test comes first, so TipoDeComprobante is read with its 3.3 name
                // only for 3.3 documents. Any MotivoTraslado on a non-T document adds this CCE218.
                msgError += formaMsgError("CCE218", $"Error no clasificado. El aributo MotivoTraslado únicamente deberá ser registrado cuando el CFDI sea tipo <traslado (T)>");
            }

            // For 3.2, MotivoTraslado 01 requires FolioFiscalOrig on the root; for 3.3, it
            // requires a related-documents node of type 05.
            if (this.version == versionCFDI.CFDI3_2 && claveMotivoTraslado == "01" && !xmlCfdi.DocumentElement.HasAttribute("FolioFiscalOrig"))
            {
                msgError += formaMsgError("CCE156", $"El atributo cfdi:FolioFiscalOrig se debe registrar si el valor de cce11:ComercioExterior:MotivoTraslado es <01>");
            }
            if (this.version == versionCFDI.CFDI3_3 && claveMotivoTraslado == "01" && ndNodoCFDIRel == null)
            {
                msgError += formaMsgError("CCE157", $"El atributo cfdi:CfdiRelacionados:CfdiRelacionado:UUID se debe registrar si el valor de cce11:ComercioExterior:MotivoTraslado es <01> con el tipo de relación <05>");
            }


            // Only "A", "1" and "2" have attribute rules here; any other TipoOperacion value adds
            // nothing in this switch.
            switch (tipoOperacion)
            {
                case "A":
                    foreach (string attributo in lstAttrCEMotivo)
                    {
                        // Each forbidden attribute found is reported separately under CCE158, and
                        // the Mercancias node adds one more CCE158 of its own.
                        if (ndNodoCE as XmlElement != null && (ndNodoCE as XmlElement).HasAttribute(attributo))
                        {
                            msgError += formaMsgError("CCE158", $"El atributo <{attributo}> no debe existir si el valor de cce11:ComercioExterior:TipoOperacion es <{tipoOperacion}>");
                        }
                    }
                    if(mercancias != null)
                    {
                        msgError += formaMsgError("CCE158", $"El nodo <Mercancias> no debe existir si el valor de cce11:ComercioExterior:TipoOperacion es <{tipoOperacion}>");
                    }
                    break;
                case "1":
                case "2":
                    foreach (string attributo in lstAttrCEDefinitiva)
                    {
                        // Each missing required attribute is reported separately under CCE159,
                        // followed by one more when Mercancias is missing.
                        if (!((ndNodoCE as XmlElement) != null && (ndNodoCE as System.Xml.XmlElement).HasAttribute(attributo)))
                        {
                            msgError += formaMsgError("CCE159", $"El atributo <{attributo}> debe registrarse si la clave de cce11:ComercioExterior:TipoOperacion registrada es <1> ó <2>");
                        }
                    }
                    if (mercancias == null)
                    {
                        msgError += formaMsgError("CCE159", $"El nodo <Mercancias> debe existir si el valor de cce11:ComercioExterior:TipoOperacion es <1> ó <2>");
                    }
                    break;
            }

            if (certOrigenComp != null)
            {
                // CertificadoOrigen "0" forbids NumCertificadoOrigen; any other value adds nothing
                // here.
                if (certOrigenComp == "0" && ndNodoCE.Attributes["NumCertificadoOrigen"] != null)
                {
                    msgError += formaMsgError("CCE160", $"El atributo cce11:ComercioExterior:NumCertificadoOrigen no se debe registrar si el valor de cce11:ComercioExterior:CertificadoOrigen es <0>");
                }
            }

            if (ndNodoCE.Attributes["NumeroExportadorConfiable"] != null)
            {
                // Fails when a known receiver or recipient country is outside the EU catalog
                // group. A country that could not be determined is ignored, so with neither known
                // nothing is reported.
                if ((!string.IsNullOrEmpty(cveReceptorPaisIntFinal) && !consultaCatSat.esPaisIntegranteDeUnionEuropea(cveReceptorPaisIntFinal)) || (!string.IsNullOrEmpty(cveDestinPaisIntFinal) && !consultaCatSat.esPaisIntegranteDeUnionEuropea(cveDestinPaisIntFinal)))
                {
                    msgError += formaMsgError("CCE161", $"El atributo cce11:ComercioExterior:NumExportadorConfiable <{ndNodoCE.Attributes["NumeroExportadorConfiable"].Value}> no se debe registrar si la clave de país del receptor <{(string.IsNullOrEmpty(cveReceptorPaisIntFinal) ? "nulo" : cveReceptorPaisIntFinal)}> o del destinatario <{(string.IsNullOrEmpty(cveDestinPaisIntFinal) ? "nulo" : cveDestinPaisIntFinal)}> no corresponde a un país del catálogo catCFDI:c_Pais donde la columna Agrupación tenga el valor Unión Europea");
                }
            }

            // An Incoterm is optional here; when present it must exist in c_INCOTERM, under the
            // unclassified code CCE218.
            if (ndNodoCE.Attributes["Incoterm"] != null && !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_INCOTERM, ndNodoCE.Attributes["Incoterm"].Value))
            {
                msgError += formaMsgError("CCE218", $"Error no clasificado. La Clave Incoterm <{ndNodoCE.Attributes["Incoterm"].Value}> no existe en el catálogo del SAT o no está vigente.");
            }
            // 2.7.4.0.41
            if (totalUSD != totalUSDSum)
            {
                // Lifted nullable comparison: two nulls are equal, and one null against a value is
                // not, so TotalUSD without Mercancias, or the reverse, is reported. Values are
                // compared exactly: TotalUSD 100.00 against entries summing to 100.004 fails.
                msgError += formaMsgError("CCE162", string.Format("El atributo cce11:ComercioExterior:TotalUSD <{0}> no coincide con la suma de ValorDolares de las mercancías <{1}>", totalUSD, totalUSDSum));
            }
            // Counts decimals in the written text: "100.00" passes, while "100" and "100.5" give
            // CCE163.
            if(totalUSD != null && getLongitudDecimales(totalUSDString) != 2)
            {
                msgError += formaMsgError("CCE163", $"El atributo cce11:ComercioExterior:TotalUSD <{totalUSDString}> debe registrarse con dos decimales");
            }

        }


        #region Validaciones CFDI versión 3.3
        /// <summary>
        /// The 3.3 header checks run in this order, before any complement check, and all append to
        /// the same buffer.
        /// </summary>
        private void validaComprobante3_3()
        {
            validaNodoComprobante3_3();
            validaNodoEmisor3_3();
            validaNodoReceptor3_3();
            validaNodosConcepto3_3();
            validaNodosImpuestos3_3();
        }
        private void validaNodosImpuestos3_3()
        {
            int impuestos = xmlCfdi.DocumentElement.SelectNodes($"/cfdi:Comprobante/cfdi:Impuestos", nms).Count;
            
        }
        /// <summary>
        /// Each concept with an InformacionAduanera or CuentaPredial child adds its own CCE218, so
        /// one concept can add two.
        /// </summary>
        private void validaNodosConcepto3_3()
        {
            
            foreach (XmlNode nodoConcepto in xmlCfdi.SelectNodes($"/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
            {
                // REGLA 2.7.4.3.2
                if (nodoConcepto["cfdi:InformacionAduanera"] != null)
                {
                    msgError += formaMsgError("CCE218", $"Error no clasificado. Nodo Concepto.InformacionAduanera no debe registrarse");
                }
                // REGLA 2.7.4.3.3
                if (nodoConcepto["cfdi:CuentaPredial"] != null)
                {
                    msgError += formaMsgError("CCE218", $"Error no clasificado. Nodo Concepto.CuentaPredial no debe registrarse");
                }
            }
        }

        /// <summary>
        /// Unless the document is a transfer with MotivoTraslado 02, the receiver RFC must equal
        /// the first fixed value. In that transfer case, the second fixed value is rejected
        /// instead. Nombre must exist, and UsoCFDI must be present and equal "P01"; a missing
        /// UsoCFDI throws.
        /// </summary>
        private void validaNodoReceptor3_3()
        {
            // V2.8.2.0.4  REGLA 2.7.4.3.9
            
            XmlNode nodoReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            // Read with the 3.3 name; this method runs only for 3.3 documents.
            string tipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            XmlNode CCE = null;
            string motivoTrasladoCCE = null;
            CCE = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);
            if (CCE != null && CCE.Attributes["MotivoTraslado"] != null)
            {
                motivoTrasladoCCE = CCE.Attributes["MotivoTraslado"].Value;
            }
            // This is the negation of "T with 02": any other type, or T with another or no motive,
            // requires the fixed RFC value.
            if (tipoDeComprobante != "T" || motivoTrasladoCCE != "02")
            {
                if (nodoReceptor.Attributes["Rfc"].Value != "XEXX010101000")
                {
                    msgError += formaMsgError("CCE150", $"El atributo cfd:Comprobante:Receptor:Rfc <{nodoReceptor.Attributes["Rfc"].Value}> no tiene el valor <XEXX010101000> y el TipoDeComprobante <{tipoDeComprobante}> tiene un valor distinto de <T> y MotivoTraslado <{motivoTrasladoCCE}> un valor distinto de <02>");
                }
            }
            if (tipoDeComprobante == "T" && !string.IsNullOrEmpty(motivoTrasladoCCE) && motivoTrasladoCCE == "02" && nodoReceptor.Attributes["Rfc"].Value == "XAXX010101000")
            {
                msgError += formaMsgError("CCE151", $"El atributo cfdi:Comprobante:Receptor:Rfc <{nodoReceptor.Attributes["Rfc"].Value}> debe tener un RFC válido dentro de la lista de RFC's o el valor <XEXX010101000> cuando el TipoDeComprobante es <T> y MotivoTraslado es <02>");
            }
            // V2.8.2.0.5   REGLA 2.7.4.3.10
            if (nodoReceptor.Attributes["Nombre"] == null)
            {
                msgError += formaMsgError("CCE152", $"El atributo cfdi:Comprobante:Receptor:Nombre se debe registrar");
            }
            // V2.8.2.0.6   REGLA 2.7.4.3.11
            if (!nodoReceptor.Attributes["UsoCFDI"].Value.Equals("P01"))
            {
                msgError += formaMsgError("CCE218", $"Error no clasificado. Se debe registrar la clave “P01” Por Definir del catálogo c_UsoCFDI");
            }
        }

       
        /// <summary>
        /// Only the presence of Nombre is checked for the 3.3 issuer; its RFC rules belong to the
        /// complement issuer check.
        /// </summary>
        private void validaNodoEmisor3_3()
        {
            XmlNode nodoEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms);
            // V2.8.2.0.2   REGLA 2.7.4.3.7
            if (nodoEmisor.Attributes["Nombre"] == null)
            {
                msgError += formaMsgError("CCE149", $"El atributo cfdi:Comprobante:Emisor:Nombre se debe registrar");
            }
        }

        /// <summary>
        /// Checks TipoDeComprobante (only I, E and T allowed) and how it combines with
        /// MotivoTraslado and Propietario. MotivoTraslado is null whenever the complement or its
        /// attribute is absent.
        /// </summary>
        private void validaNodoComprobante3_3()
        {
            string TipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            XmlNode CCEResult = null;
            string MotivoTraslado = null;
            CCEResult = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);
            if (CCEResult != null && CCEResult.Attributes["MotivoTraslado"] != null)
            {
                MotivoTraslado = CCEResult.Attributes["MotivoTraslado"].Value;
            }
            // V2.8.2.0.0   REGLA 2.7.4.3.1
            if (TipoDeComprobante != "I" && TipoDeComprobante != "E" && TipoDeComprobante != "T")
            {
                msgError += formaMsgError("CCE145", $"El atributo cfdi:Comprobante:TipoDeComprobante <{TipoDeComprobante}> no cumple con alguno de los valores permitidos para este complemento");
            }
            // V2.8.2.0.0   REGLA 2.7.4.3.2
            if (TipoDeComprobante == "T" && string.IsNullOrEmpty(MotivoTraslado))
            {
                msgError += formaMsgError("CCE146", $"El atributo MotivoTraslado se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante tiene el valor <T>");
            }
            // V2.8.2.0.0   REGLA 2.7.4.3.3.1
            if (TipoDeComprobante == "T" && !string.IsNullOrEmpty(MotivoTraslado) && MotivoTraslado == "05" && CCEResult["cce11:Propietario"] == null)
            {
                // MotivoTraslado is non-null only when CCEResult exists, so the Propietario lookup
                // in this condition always has a node to read.
                msgError += formaMsgError("CCE147", $"El nodo Propietario se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante tiene el valor <T> y MotivoTraslado tiene la clave <05>");
            }
            // V2.8.2.0.0   REGLA 2.7.4.3.3.2
            if (TipoDeComprobante != "T" || MotivoTraslado != "05")
            {
                // Propietario is allowed only for T with motive 05; in every other combination its
                // presence adds CCE148.
                if (CCEResult != null && CCEResult["cce11:Propietario"] != null)
                {
                    msgError += formaMsgError("CCE148", $"El nodo Propietario no se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante <{TipoDeComprobante}> tiene un valor distinto de <T> y MotivoTraslado <{(string.IsNullOrEmpty(MotivoTraslado) ? "nulo" : MotivoTraslado)}> tiene una clave distinta de <05>");
                }
            }
            // V2.8.2.0.0   REGLA 2.7.4.4
            if (TipoDeComprobante == "I")
            {
                // For I, a MotivoTraslado or a Propietario adds one CCE218, which can also repeat
                // CCE148 for the same owner.
                if (!string.IsNullOrEmpty(MotivoTraslado) || (CCEResult != null && CCEResult["cce11:Propietario"] != null))
                {
                    msgError += formaMsgError("CCE218", $"Error no clasificado. Si el tipo de  comprobante registrado  es <ingreso>, el Motivo Traslado y la sección Propietario no deben existir");
                }
            }

        }
        #endregion

        #region Validaciones CFDI versión 3.2
        /// <summary>
        /// The 3.2 header checks run before any complement check: totals and currency, issuer, then
        /// receiver.
        /// </summary>
        private void validaComprobante3_2()
        {
            validaNodoComprobante();
            validaNodoEmisor();
            validaNodoReceptor();
        }

        /// <summary>
        /// The receiver RFC must equal the fixed value unless the document is a traslado with
        /// MotivoTraslado 02. Nombre is required, and a Domicilio is required and then checked by
        /// validaNodoReceptorDomicilio.
        /// </summary>
        private void validaNodoReceptor()
        {
            XmlNode nodoReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            XmlNode ncE = null;

            //Obtenemos el nodo de comercio exterior
            ncE = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);
            // The exempt case needs the complement node, its MotivoTraslado and the value 02 all
            // present; a missing complement makes every receiver fall under the RFC rule.
            if (!(xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value == "traslado" && ncE != null && ncE.Attributes["MotivoTraslado"] != null && ncE.Attributes["MotivoTraslado"].Value == "02"))
            {
                if (nodoReceptor.Attributes["rfc"].Value != "XEXX010101000")
                {
                    msgError += formaMsgError("CCE132", $"El atributo cfdi:Comprobante:Receptor:rfc <{nodoReceptor.Attributes["rfc"].Value}> no tiene el valor <XEXX010101000> y el tipoDeComprobante <{xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value}> tiene un valor distinto de <traslado> y MotivoTraslado <{(ncE == null || ncE.Attributes["MotivoTraslado"] == null ? "nulo" : ncE.Attributes["MotivoTraslado"].Value)}> un valor distinto de <02>");
                }
            }

            if (nodoReceptor.Attributes["nombre"] == null)
            {
                msgError += formaMsgError("CCE134", $"El atributo cfdi:Comprobante:Receptor:nombre se debe registrar");
            }

            if (nodoReceptor["cfdi:Domicilio"] == null)
            {
                msgError += formaMsgError("CCE135", $"El nodo cfdi:Comprobante:Receptor:Domicilio se debe registrar");
            }
            else
            {
                validaNodoReceptorDomicilio(nodoReceptor["cfdi:Domicilio"]);
            }
        }

        /// <summary>
        /// Only a traslado with MotivoTraslado 02 may have a receiver in Mexico, and then every
        /// location attribute must be present and match the catalogs. A foreign country takes the
        /// foreign-address path in either case, and MEX outside that case yields CCE141 with no
        /// further checks.
        /// </summary>
        private void validaNodoReceptorDomicilio(XmlElement ndDomicilio)
        {
            XmlNode complemento = null;
            // pais is read directly and must exist; the other address attributes are optional and
            // null when absent.
            string pais = ndDomicilio.Attributes["pais"].Value;
            string estado, municipio, localidad, colonia, codigoPostal;
            string tipoDeComprobante = xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value;
            string motivoTraslado = null;

            estado = ndDomicilio.HasAttribute("estado") ? ndDomicilio.Attributes["estado"].Value : null;
            municipio = ndDomicilio.HasAttribute("municipio") ? ndDomicilio.Attributes["municipio"].Value : null;
            localidad = ndDomicilio.HasAttribute("localidad") ? ndDomicilio.Attributes["localidad"].Value : null;
            colonia = ndDomicilio.HasAttribute("colonia") ? ndDomicilio.Attributes["colonia"].Value : null;
            codigoPostal = ndDomicilio.HasAttribute("codigoPostal") ? ndDomicilio.Attributes["codigoPostal"].Value : null;

            // Obtenemos el nodo complemento de comercio exterior
            complemento = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);

            if (complemento != null && complemento.Attributes["MotivoTraslado"] != null)
            {
                motivoTraslado = complemento.Attributes["MotivoTraslado"].Value;
            }

            if (tipoDeComprobante == "traslado" && motivoTraslado == "02")
            {
                if (pais == "MEX")
                {
                    // An empty state is reported with "nulo" rather than looked up; the same
                    // pattern repeats for each attribute below.
                    if (string.IsNullOrEmpty(estado) || !consultaCatSat.existeCveEstadoEnPaisMex(estado))
                    {
                        msgError += formaMsgError("CCE136", $"El atributo cfdi:Comprobante:Receptor:Domicilio:estado <{(string.IsNullOrEmpty(estado) ? "nulo" : estado)}> debe contener una clave del catálogo catCFDI:c_Estado donde la columna c_Pais tenga el valor <MEX> si el atributo pais tiene el valor <MEX>, el tipoDeComprobante es <traslado> y MotivoTraslado tiene el valor <02>");
                    }

                    if (string.IsNullOrEmpty(municipio) || string.IsNullOrEmpty(estado) || !consultaCatSat.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
                    {
                        msgError += formaMsgError("CCE137", $"El atributo cfdi:Comprobante:Receptor:Domicilio:municipio <{(string.IsNullOrEmpty(municipio) ? "nulo" : municipio)}> debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{(string.IsNullOrEmpty(estado) ? "nulo" : estado)}> si el atributo pais tiene el valor <MEX>, el tipoDeComprobante es <traslado> y MotivoTraslado tiene el valor <02>");
                    }

                    // Localidad is optional; when present it must belong to the state, and a
                    // missing state fails CCE138 at once.
                    if (!string.IsNullOrEmpty(localidad))
                    {
                        if (string.IsNullOrEmpty(estado) || !consultaCatSat.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                        {
                            msgError += formaMsgError("CCE138", $"El atributo cfdi:Comprobante:Receptor:Domicilio:localidad <{(string.IsNullOrEmpty(localidad) ? "nulo" : localidad)}> debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{(string.IsNullOrEmpty(estado) ? "nulo" : estado)}> si el atributo pais tiene el valor <MEX>, el tipoDeComprobante es <traslado> y MotivoTraslado tiene el valor <02>");
                        }
                    }

                    if (string.IsNullOrEmpty(colonia) || string.IsNullOrEmpty(codigoPostal) || !consultaCatSat.existeColoniaEnCodigoPostal(colonia, codigoPostal))
                    {
                        msgError += formaMsgError("CCE139", $"El atributo cfdi:Comprobante:Receptor:Domicilio:colonia <{(string.IsNullOrEmpty(colonia) ? "nulo" : colonia)}> debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo codigoPostal <{(string.IsNullOrEmpty(codigoPostal) ? "nulo" : codigoPostal)}> si el atributo pais tiene el valor <MEX>, el tipoDeComprobante es <traslado> y MotivoTraslado tiene el valor <02>");
                    }

                    // Postal code, state and municipality must all be present before the combined
                    // lookup; missing locality is passed as null.
                    if (string.IsNullOrEmpty(codigoPostal) || string.IsNullOrEmpty(estado) || string.IsNullOrEmpty(municipio) || !consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(codigoPostal, estado, municipio, localidad))
                    {
                        msgError += formaMsgError("CCE140", $"El atributo cfdi:Comprobante:Receptor:Domicilio:codigoPostal <{(string.IsNullOrEmpty(codigoPostal) ? "nulo" : codigoPostal)}> debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{(string.IsNullOrEmpty(estado) ? "nulo" : estado)}>, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo municipio <{(string.IsNullOrEmpty(municipio) ? "nulo" : municipio)}>, y si existe el atributo de localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo localidad <{(string.IsNullOrEmpty(localidad) ? "nulo" : localidad)}> si el atributo pais tiene el valor <MEX>, el tipoDeComprobante es <traslado> y MotivoTraslado tiene el valor <02>");
                    }
                }//NACIONAL
                else
                {
                    validaDomicilioReceptorExtranjero(pais, motivoTraslado, tipoDeComprobante, estado, codigoPostal);
                }//EXTRANJERO
            }
            else
            {
                if (pais == "MEX")
                {
                    msgError += formaMsgError("CCE141", $"El atributo cfdi:Comprobante:Receptor:Domicilio:pais <{pais}> debe ser distinto de <MEX> y existir en el catálogo catCFDI:c_Pais si tipoDeComprobante <{tipoDeComprobante}> es distinto de <traslado> o MotivoTraslado <{(string.IsNullOrEmpty(motivoTraslado) ? "nulo" : motivoTraslado)}> es distinto de <02>");
                }
                else
                {
                    validaDomicilioReceptorExtranjero(pais, motivoTraslado, tipoDeComprobante, estado, codigoPostal);
                }
            }
        }

        /// <summary>
        /// The country must exist in c_Pais, and the state (which may be null) must fit that
        /// country. A postal code is required and must match the country's pattern, returned
        /// through expresion for the message. An unknown country reuses the CCE141 text of the MEX
        /// case.
        /// </summary>
        private void validaDomicilioReceptorExtranjero(string pais, string MotivoTraslado, string tipoDeComprobante, string estado, string codigoPostal)
        {
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, pais))
            {
                msgError += formaMsgError("CCE141", $"El atributo cfdi:Comprobante:Receptor:Domicilio:pais <{pais}> debe ser distinto de <MEX> y existir en el catálogo catCFDI:c_Pais si tipoDeComprobante <{tipoDeComprobante}> es distinto de <traslado> o MotivoTraslado <{(string.IsNullOrEmpty(MotivoTraslado) ? "nulo" : MotivoTraslado)}> es distinto de <02>");
            }

            if (!consultaCatSat.existeCveEstadoAcordeAPais(estado, pais))
            {
                msgError += formaMsgError("CCE142", $"El atributo cfdi:Comprobante:Receptor:Domicilio:estado <{estado}> debe contener una clave del catálogo catCFDI:c_Estado donde la columna c_Pais sea igual a la clave del pais registrada en el atributo pais <{pais}> del mismo nodo");
            }

            if (string.IsNullOrEmpty(codigoPostal))
            {
                msgError += formaMsgError("CCE143", $"El atributo cfdi:Comprobante:Receptor:Domicilio:codigoPostal se debe registrar cuando tipoDeComprobante <{tipoDeComprobante}> es distinto de <traslado> o MotivoTraslado <{(string.IsNullOrEmpty(MotivoTraslado) ? "nulo" : MotivoTraslado)}> es distinto de <02> y el pais <{pais}> es distinto de <MEX>");
            }
            else
            {
                string expresion = "";
                if (!consultaCatSat.esCodigoPostalAcordeAPatronDePais(codigoPostal, pais, ref expresion))
                {
                    msgError += formaMsgError("CCE144", $"El atributo cfdi:Comprobante:Receptor:Domicilio:codigoPostal <{codigoPostal}> debe cumplir con el patrón especificado en el catálogo catCFDI:c_Pais <{expresion}> cuando tipoDeComprobante es distinto de <traslado> o MotivoTraslado es distinto de <02> y el pais <{pais}> es distinto de <MEX>");
                }
            }
        }

        /// <summary>
        /// The RFC length sets the person type: 12 characters give Moral and 13 give Fisica, and
        /// any other length keeps the Fisica default. The regime is then checked against that type.
        /// </summary>
        private void validaNodoEmisor()
        {
            XmlNode ndEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms);
            CatalogosBdSat_DAL.tipoPersona tipoPersonaEmisor = CatalogosBdSat_DAL.tipoPersona.Fisica;
            string regimenFiscal = "";

            switch (ndEmisor.Attributes["rfc"].Value.Length)
            {
                case 12:
                    tipoPersonaEmisor = CatalogosBdSat_DAL.tipoPersona.Moral;
                    break;
                case 13:
                    tipoPersonaEmisor = CatalogosBdSat_DAL.tipoPersona.Fisica;
                    break;
            }

            // The first RegimenFiscal's Regimen is read before the count check below, so that
            // element must exist for the method to reach it.
            regimenFiscal = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor/cfdi:RegimenFiscal", nms).Attributes["Regimen"].Value;

            if (ndEmisor.Attributes["nombre"] == null)
            {
                msgError += formaMsgError("CCE117", $"El atributo cfdi:Comprobante:Emisor:Nombre se debe registrar");
            }

            // DomicilioFiscal is optional. When present, pais, estado, municipio and codigoPostal
            // are read directly and must exist; localidad is checked only when present.
            if (ndEmisor["cfdi:DomicilioFiscal"] != null)
            {
                if (ndEmisor["cfdi:DomicilioFiscal"].Attributes["pais"].Value != "MEX")
                {
                    msgError += formaMsgError("CCE118", $"El atributo cfdi:Comprobante:Emisor:DomicilioFiscal:pais <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["pais"].Value}> debe tener el valor <MEX>");
                }

                if (!consultaCatSat.existeCveEstadoEnPaisMex(ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value))
                    msgError += formaMsgError("CCE120", $"El atributo cfdi:Comprobante:Emisor:DomicilioFiscal:estado <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value}> debe contener una clave del catálogo catCFDI:c_Estado donde la columna c_Pais tenga el valor <MEX>");

                if (!consultaCatSat.existeMunicipioEnEstadoEnPaisMex(ndEmisor["cfdi:DomicilioFiscal"].Attributes["municipio"].Value, ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value))
                    msgError += formaMsgError("CCE122", $"El atributo cfdi:Comprobante:Emisor:DomicilioFiscal:municipio <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["municipio"].Value}> debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value}> si el nodo es generado");

                if (ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"] != null)
                {
                    if (!consultaCatSat.existeLocalidadEnEstadoEnPaisMex(ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"].Value, ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value))
                        msgError += formaMsgError("CCE124", $"El atributo cfdi:Comprobante:Emisor:DomicilioFiscal:localidad <{(ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"] == null ? "nulo" : ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"].Value)}> debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value}> si el nodo es generado");
                }
                // A missing colonia is reported with "nulo"; a present one must be in the catalog
                // for the same codigoPostal.
                if (ndEmisor["cfdi:DomicilioFiscal"].Attributes["colonia"] == null || !consultaCatSat.existeColoniaEnCodigoPostal(ndEmisor["cfdi:DomicilioFiscal"].Attributes["colonia"].Value, ndEmisor["cfdi:DomicilioFiscal"].Attributes["codigoPostal"].Value))
                {
                    msgError += formaMsgError("CCE126", $"El atributo cfdi:Comprobante:Emisor:DomicilioFiscal:colonia <{(ndEmisor["cfdi:DomicilioFiscal"].Attributes["colonia"] == null ? "nulo" : ndEmisor["cfdi:DomicilioFiscal"].Attributes["colonia"].Value)}> debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo codigoPostal <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["codigoPostal"].Value}> si el nodo es generado");
                }

                if (consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(ndEmisor["cfdi:DomicilioFiscal"].Attributes["codigoPostal"].Value, ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value, ndEmisor["cfdi:DomicilioFiscal"].Attributes["municipio"].Value, ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"] == null ? null : ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"].Value) == false)
                {
                    msgError += formaMsgError("CCE128", $"El atributo cfdi:Comprobante:Emisor:DomicilioFiscal:codigoPostal <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["codigoPostal"].Value}> debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["estado"].Value}>, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo municipio <{ndEmisor["cfdi:DomicilioFiscal"].Attributes["municipio"].Value}>, y si existe el atributo de localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo localidad <{(ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"] == null ? "nulo" : ndEmisor["cfdi:DomicilioFiscal"].Attributes["localidad"].Value)}> si el nodo es generado");
                }
            }
            // ExpedidoEn is optional. Apart from pais, each of its attributes tolerates absence by
            // reporting "nulo" in the related message instead of throwing.
            if (ndEmisor["cfdi:ExpedidoEn"] != null)
            {
                if (ndEmisor["cfdi:ExpedidoEn"].Attributes["pais"].Value != "MEX")
                {
                    msgError += formaMsgError("CCE119", $"El atributo cfdi:Comprobante:Emisor:ExpedidoEn:pais <{ndEmisor["cfdi:ExpedidoEn"].Attributes["pais"].Value}> debe tener el valor <MEX>");
                }
                if (ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null || !consultaCatSat.existeCveEstadoEnPaisMex(ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value))
                    msgError += formaMsgError("CCE121", $"El atributo cfdi:Comprobante:Emisor:ExpedidoEn:estado <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value)}> debe contener una clave del catálogo catCFDI:c_Estado donde la columna c_Pais tenga el valor <MEX>");

                if (ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"] == null || ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null || !consultaCatSat.existeMunicipioEnEstadoEnPaisMex(ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"].Value, ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value))
                    msgError += formaMsgError("CCE123", $"El atributo cfdi:Comprobante:Emisor:ExpedidoEn:municipio <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"].Value)}> debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value)}> si el nodo es generado");

                if (ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"] != null)
                {
                    if (ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null || !consultaCatSat.existeLocalidadEnEstadoEnPaisMex(ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"].Value, ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value))
                        msgError += formaMsgError("CCE125", $"El atributo cfdi:Comprobante:Emisor:ExpedidoEn:localidad <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"].Value)}> debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value)}> si el nodo es generado");
                }
                if (ndEmisor["cfdi:ExpedidoEn"].Attributes["colonia"] == null || ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"] == null || !consultaCatSat.existeColoniaEnCodigoPostal(ndEmisor["cfdi:ExpedidoEn"].Attributes["colonia"].Value, ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"].Value))
                    msgError += formaMsgError("CCE127", $"El atributo cfdi:Comprobante:Emisor:ExpedidoEn:colonia <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["colonia"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["colonia"].Value)}> debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo codigoPostal <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"].Value)}> si el nodo es generado");

                if (ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"] == null || ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null || ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"] == null || !consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"].Value, ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value, ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"].Value, ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"] == null ? null : ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"].Value))
                {
                    msgError += formaMsgError("CCE129", $"El atributo cfdi:Comprobante:Emisor:ExpedidoEn:codigoPostal <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["codigoPostal"].Value)}> debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo estado <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["estado"].Value)}>, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo municipio <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["municipio"].Value)}>, y si existe el atributo de localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo localidad <{(ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"] == null ? "nulo" : ndEmisor["cfdi:ExpedidoEn"].Attributes["localidad"].Value)}> si el nodo es generado");
                }
            }

            // Exactly one RegimenFiscal is required; the regime-versus-person-type lookup runs
            // only in that case, so one problem never yields both CCE130 and CCE131.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Emisor/cfdi:RegimenFiscal", nms).Count != 1)
            {
                msgError += formaMsgError("CCE130", $"El nodo Comprobante.Emisor.RegimenFiscal debe tener solo un elemento hijo Regimen");
            }
            else if (!consultaCatSat.esRegimenAcordeATipoPersona(regimenFiscal, tipoPersonaEmisor))
            {
                msgError += formaMsgError("CCE131", $"El atributo cfdi:Comprobante:Emisor:RegistroFiscal:Regimen <{regimenFiscal}> no cumple con alguno de los valores permitidos para el tipo de persona del emisor <{(tipoPersonaEmisor == CatalogosBdSat_DAL.tipoPersona.Fisica ? "Física" : "Moral")}>");
            }
        }

        /// <summary>
        /// subTotal must equal the sum of concept importe, and total must equal subTotal −
        /// descuento + totalImpuestosTrasladados − totalImpuestosRetenidos. Example: 1000 − 50 +
        /// 160 − 0 = 1110. cfdi:Impuestos is read without a null test, so the node must exist.
        /// </summary>
        private void validaNodoComprobante()
        {
            object valor;
            decimal subTotal = Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["subTotal"].Value);
            decimal cantidadTotal = 0;
            decimal total = Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["total"].Value);
            decimal totalCalculo = 0;
            XmlNode ndNodoCE = null;

            // sum() returns a double, and Convert.ToDecimal rounds it to 15 significant digits, so
            // a binary sum such as 0.1 + 0.2 comes back as 0.3 before the exact comparison with
            // subTotal.
            valor = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/@importe)", nms);
            cantidadTotal = valor != null ? Convert.ToDecimal(valor) : 0;

            ndNodoCE = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);

            totalCalculo = subTotal;
            totalCalculo -= xmlCfdi.DocumentElement.HasAttribute("descuento") ? Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["descuento"].Value) : 0;
            totalCalculo += xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["totalImpuestosTrasladados"] != null ? Convert.ToDecimal(xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["totalImpuestosTrasladados"].Value) : 0;
            totalCalculo -= xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["totalImpuestosRetenidos"] != null ? Convert.ToDecimal(xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms).Attributes["totalImpuestosRetenidos"].Value) : 0;

            // REGLA 2.7.4.1.17
            if (!ValidaRegex.esCE_FechaEmisionValidaPara3_2(xmlCfdi.DocumentElement.Attributes["fecha"].Value))
            {
                // Double braces in an interpolated string print single braces, so the message
                // shows the pattern with {4} and {1,14} as written.
                msgError += formaMsgError("CCE102", $"El atributo fecha <{xmlCfdi.DocumentElement.Attributes["fecha"].Value}> no cumple con el patrón requerido <[0-9]{{4}}-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])>");
            }

            // REGLA 2.7.4.1.18
            if (subTotal != cantidadTotal)
            {
                msgError += formaMsgError("CCE103", $"El atributo cfdi:Comprobante:subTotal <{subTotal}> no coincide con la suma de los atributos importe de los nodos Concepto <{cantidadTotal}>");
            }

            // REGLA 2.7.4.1.19
            if (!xmlCfdi.DocumentElement.HasAttribute("Moneda"))
            {
                msgError += formaMsgError("CCE104", $"El atributo cfdi:Comprobante:Moneda se debe registrar");
            }
            else
            {
                // REGLA 2.7.4.1.20
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Moneda, xmlCfdi.DocumentElement.Attributes["Moneda"].Value))
                {
                    msgError += formaMsgError("CCE105", $"El atributo cfdi:Comprobante:Moneda <{xmlCfdi.DocumentElement.Attributes["Moneda"].Value}> no contiene un valor del catálogo catCFDI:c_Moneda");
                }
                // REGLA 2.7.4.1.21
                if (xmlCfdi.DocumentElement.Attributes["Moneda"].Value == "MXN" && xmlCfdi.DocumentElement.HasAttribute("TipoCambio") && xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value != "1")
                {
                    // The comparison is on text, so "1.00" with MXN is reported even though it
                    // equals 1 numerically.
                    msgError += formaMsgError("CCE106", $"El atributo TipoCambio <{xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value}> no tiene el valor <1> y la moneda indicada es MXN");
                }
                //Regla 2.7.4.1.22
                if (xmlCfdi.DocumentElement.Attributes["Moneda"].Value != "MXN" && xmlCfdi.DocumentElement.Attributes["Moneda"].Value != "XXX" && !xmlCfdi.DocumentElement.HasAttribute("TipoCambio"))
                {
                    // Any currency except MXN and XXX needs TipoCambio; XXX forbids it in the next
                    // rule.
                    msgError += formaMsgError("CCE107", $"El atributo cfdi:Comprobante:TipoCambio se debe registrar cuando el atributo cfdi:Comprobante:Moneda <{xmlCfdi.DocumentElement.Attributes["Moneda"].Value}> tiene un valor distinto de MXN y XXX");
                }
                // REGLA 2.7.4.1.23
                if (xmlCfdi.DocumentElement.Attributes["Moneda"].Value == "XXX" && xmlCfdi.DocumentElement.HasAttribute("TipoCambio"))
                {
                    msgError += formaMsgError("CCE108", $"El atributo cfdi:Comprobante:TipoCambio no se debe registrar cuando el atributo cfdi:Comprobante:Moneda tiene el valor XXX");
                }
            }
            // REGLA 2.7.14.9
            if (xmlCfdi.DocumentElement.HasAttribute("TipoCambio") && !ValidaRegex.esCE_TipoCambioValido(xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value))
            {
                // The TipoCambio format is checked whenever the attribute exists, even when Moneda
                // is missing.
                msgError += formaMsgError("CCE109", $"El atributo cfdi:Comprobante:TipoCambio <{xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value}> no cumple con el patrón requerido <[0-9]{{1,14}}(.([0-9]{{1,6}}))?>");
            }

            // REGLA 2.7.4.1.25
            if (xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value != "ingreso" && xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value != "egreso" && xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value != "traslado")
            {
                msgError += formaMsgError("CCE110", $"El atributo cfdi:Comprobante:tipoDeComprobante <{xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value}> no cumple con alguno de los valores permitidos");
            }

            // REGLA 2.7.4.1.26
            if (xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value == "traslado")
            {
                // For a traslado, MotivoTraslado is required only when the complement exists;
                // without the complement neither rule here fires.
                if (ndNodoCE != null && ndNodoCE.Attributes["MotivoTraslado"] == null)
                {
                    msgError += formaMsgError("CCE111", $"El atributo MotivoTraslado debe registrarse cuando cfdi:Comprobante:tipoDeComprobante tiene el valor <traslado>");
                }
                // REGLA 2.7.4.1.27
                if (ndNodoCE != null && ndNodoCE.Attributes["MotivoTraslado"] != null && ndNodoCE.Attributes["MotivoTraslado"].Value == "05" && ndNodoCE["cce11:Propietario"] == null)
                {
                    msgError += formaMsgError("CCE112", $"El nodo Propietario se debe registrar cuando cfdi:Comprobante:tipoDeComprobante tiene el valor <traslado> y MotivoTraslado tiene la clave <05>");
                }
            }
            // REGLA 2.7.4.1.28
            else
            {
                // Outside traslado any MotivoTraslado is reported. Propietario is then forbidden
                // unless the motive is 05, so a non-traslado with motive 05 and an owner reports
                // only CCE113.
                if (ndNodoCE != null && ndNodoCE.Attributes["MotivoTraslado"] != null)
                {
                    msgError += formaMsgError("CCE113", $"El atributo MotivoTraslado no debe existir cuando cfdi:Comprobante:tipoDeComprobante <{xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value}> es distinto de <traslado>");
                }
                if (ndNodoCE != null)
                {
                    // REGLA 2.7.4.1.29
                    if (ndNodoCE.Attributes["MotivoTraslado"] == null || (ndNodoCE.Attributes["MotivoTraslado"].Value != "05"))
                    {
                        if (ndNodoCE["cce11:Propietario"] != null)
                        {
                            msgError += formaMsgError("CCE114", $"El nodo Propietario no debe existir cuando cfdi:Comprobante:tipoDeComprobante <{xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value}> es distinto de <traslado> y MotivoTraslado <{(ndNodoCE.Attributes["MotivoTraslado"] == null ? "nulo" : ndNodoCE.Attributes["MotivoTraslado"].Value)}> tiene una clave distinta de <05>");
                        }
                    }
                }
            }
            //2.7.4.1.30
            if (total != totalCalculo)
            {
                // Exact decimal comparison: a total that differs by any amount, even 0.01, is
                // reported.
                msgError += formaMsgError("CCE115", $"El atributo cfdi:Comprobante:total <{total}> no coincide con la suma del cdi:Comprobante:subTotal, menos el cfdi:Comprobante:descuento, más cfdi:Comprobante:Impuestos:totalImpuestosTrasladados menos cfdi:Comprobante:Impuestos:totalImpuestosRetenidos <{totalCalculo}>");
            }
            //2.7.4.1.31
            if (!ValidaRegex.esLugarExpedicionValido(xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value) || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_CodigoPostal, xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value))
            {
                // LugarExpedicion is read directly, must match the format helper, and must be a
                // key in c_CodigoPostal.
                msgError += formaMsgError("CCE116", $"El atributo cfdi:Comprobante:LugarExpedicion <{xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value}> no cumple con alguno de los valores permitidos");
            }
        }
        #endregion

        /// <summary>
        /// Adds CCE101 when the stored version is neither enum value.
        /// </summary>
        private void validaVersionComprobante()
        {
            // REGLA 2.7.4.1.1
            if (this.version != versionCFDI.CFDI3_2 && this.version != versionCFDI.CFDI3_3)
            {
                msgError += formaMsgError("CCE101", $"El atributo cfdi:Comprobante.Version no tiene un valor valido");
            }
        }

        /// <summary>
        /// Counts the characters after the first '.'. "12.340" gives 3, "12" gives 0, and "1.2.3"
        /// gives 1, the length of the second segment. A null argument throws.
        /// </summary>
        private int getLongitudDecimales(string valor)
        {
            int decimales = 0;
            if (valor.Split('.').Count() > 1)
            {
                decimales = valor.Split('.').ToList().ElementAt(1).Length;
            }
            else
            {
                decimales = 0;
            }
            return decimales;
        }

        /// <summary>
        /// Truncates toward zero at the given number of decimals by scaling with 10^precision.
        /// 23.279 at 2 becomes 2327.9, then 2327, then 23.27, and −1.239 becomes −1.23. A negative
        /// precision throws, and zero returns 0 without scaling.
        /// </summary>
        private decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            decimal truncValue = 0;
            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            try
            {
                if (value != 0)
                {
                    decimal step = (decimal)Math.Pow(10, precision);
                    var tmp = Math.Truncate(step * value);
                    truncValue = tmp / step;
                }
                return truncValue;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Rounds toward positive infinity at the given number of decimals. 26.7749 at 2 becomes
        /// 2677.49, then 2678, then 26.78, and −1.239 becomes −1.23. A negative precision throws,
        /// and zero returns 0.
        /// </summary>
        private decimal RoundUpDecimalPlaces(decimal value, int precision)
        {
            decimal roundUpValue = 0;
            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }

            try
            {
                if (value != 0)
                {
                    decimal step = (decimal)Math.Pow(10, precision);
                    var tmp = Math.Ceiling(step * value);
                    roundUpValue = tmp / step;
                }
                return roundUpValue;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
