/*
 * Checks a payroll CFDI (version 3.2 or 3.3) carrying nomina12 complements against a fixed set of
 * coded rules, and records every failure as text instead of stopping at the first one. The
 * constructor fixes the version, the issue date, the catalogue lookup object and the namespace
 * manager. esComprobanteNominaValidoReglasSAT first sums the payroll totals across all Nomina
 * nodes into fields. It then runs the Comprobante, Emisor, Receptor, Concepto and Impuestos
 * checks, which compare against those sums, and finally walks each Nomina with its Emisor,
 * Receptor, Percepciones, Deducciones, OtrosPagos and Incapacidades. Every check appends a "CODE -
 * text." line to the shared msgError, so an empty result means valid. XPath queries resolve
 * prefixes through nms, but child lookups by indexer and ParentNode.Name compare literal qualified
 * names, so they rely on the document using the cfdi and nomina12 prefixes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using MiteRia.DAL;
using MiteRia.Utils;
using MiteRia.Extensiones;

namespace MiteRia.Validaciones
{
    public class ValidaNomina12
    {
        /// <summary>
        /// Line terminator written after every message. Environment.NewLine differs by platform, so
        /// callers that split the result should split on this value rather than on a fixed
        /// sequence.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;

        /// <summary>
        /// Document handed to the constructor; every check reads from it.
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// Chooses attribute casing ("rfc" or "Rfc", "importe" or "Importe") and which rule code is
        /// reported in the checks shared by both versions.
        /// </summary>
        private versionCFDI version;
        /// <summary>
        /// Prefix map used by every SelectNodes, SelectSingleNode and XPathEvaluate call; built
        /// once in getXmlNamespaceManager.
        /// </summary>
        private XmlNamespaceManager nms;
        /// <summary>
        /// Sum of TotalPercepciones over every Nomina directly under cfdi:Complemento, filled by
        /// obtenDatosGeneralesCFDI; 0 when no Nomina carries it. Together with nomTotOtrosPagos it
        /// is compared with subTotal, ValorUnitario and Importe.
        /// </summary>
        private decimal nomTotPercepciones;
        /// <summary>
        /// Stays null when no Nomina carries TotalDeducciones. Comparisons with the nullable
        /// descuento/Descuento therefore treat "both absent" as equal, while an explicit 0 against
        /// null counts as a mismatch.
        /// </summary>
        private decimal? nomTotDeducciones = null;
        /// <summary>
        /// Sum of TotalOtrosPagos across all Nomina under Complemento, 0 when absent; always added
        /// to nomTotPercepciones wherever totals are compared.
        /// </summary>
        private decimal nomTotOtrosPagos;
        /// <summary>
        /// Catalogue lookup built with the issue date; every existeClaveEnCatalogo call in the rule
        /// methods goes through it.
        /// </summary>
        private CatalogosBdSat_DAL consultaCatSat;
        /// <summary>
        /// Accumulated messages. Each rule appends, nothing removes, and
        /// esComprobanteNominaValidoReglasSAT treats an empty string as success.
        /// </summary>
        private string msgError = "";
        /// <summary>
        /// Parsed from the root fecha/Fecha attribute; it is compared with fechaVigorVer12RevB to
        /// pick between the older and the revision-B rules.
        /// </summary>
        private DateTime fechaEmisionCfdi;
        /// <summary>
        /// Cutoff for the revision-B rules. Comparisons use .Date, so an issue date on the cutoff
        /// day itself already gets the newer rules.
        /// </summary>
        private DateTime fechaVigorVer12RevB = new DateTime(2020, 1, 1);

        /// <summary>
        /// Only the two versions the constructor accepts; any other Version value throws before an
        /// instance exists.
        /// </summary>
        private enum versionCFDI : int
        {
            CFDI3_2,
            CFDI3_3
        }

        /// <summary>
        /// Reads the CFDI version from the root attribute "version" (3.2) or "Version" (3.3). The
        /// connection string is required; the catalogue lookup object uses the root fecha/Fecha
        /// attribute as the catalogue date.
        /// </summary>
        public ValidaNomina12(XmlDocument xml, string pCadConex)
        {
            string ver = "";
            // Cleared so a new instance starts with no messages, even before the first validation
            // call.
            msgError = "";

            // The null test comes first so the short-circuit keeps xml.InnerXml from being read on
            // a null document.
            if (xml == null || xml.InnerXml.Length == 0 || String.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido");
            }

            // The attribute's casing tells 3.2 ("version", "fecha") from 3.3 ("Version", "Fecha").
            if (xml.DocumentElement.HasAttribute("version"))
                ver = xml.DocumentElement.Attributes["version"].Value;
            else if (xml.DocumentElement.HasAttribute("Version"))
            {
                // Reached only when the lowercase attribute is absent, so a root that carries both
                // attributes is treated as 3.2.
                ver = xml.DocumentElement.Attributes["Version"].Value;
            }
            else
            {
                // Without either attribute the version cannot be chosen, and every later rule
                // depends on it, so construction stops here.
                throw new Exception("Imposible determinar la versión del CFDI.");
            }

            // A root element without the date throws here; this date selects the revision rules for
            // OtroPago, SubsidioAlEmpleo and TipoRegimen, and is the catalogue date.
            this.fechaEmisionCfdi = Convert.ToDateTime(xml.DocumentElement.Attributes[xml.DocumentElement.HasAttribute("version") ? "fecha" : "Fecha"].Value);
            // Created before the version switch, so an unsupported version still parses the date
            // and builds this object before throwing.
            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, this.fechaEmisionCfdi);
            this.xmlCfdi = xml;
            // Only the exact strings "3.2" and "3.3" are accepted; a value such as "3.30" falls to
            // the default and throws.
            switch (ver)
            {
                case "3.2":
                    this.version = versionCFDI.CFDI3_2;
                    break;
                case "3.3":
                    this.version = versionCFDI.CFDI3_3;
                    break;
                default:
                    throw new Exception("Version de CFDI no implementada");
            }

            // Must run after xmlCfdi is assigned, because the manager is built on that document's
            // NameTable.
            getXmlNamespaceManager();
        }

        private void getXmlNamespaceManager()
        {
            // Prefixes registered here apply only to XPath calls, so SelectNodes works whatever
            // prefix the document declares, but indexer lookups like ndNomina["nomina12:Receptor"]
            // still match the literal name.
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            nms.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
        }

        /// <summary>
        /// Runs every rule group once and returns true only when none of them appended a message.
        /// strMsgError receives the full text, with one "CODE - text." line per failure. A required
        /// attribute that is missing surfaces as an exception rather than a message.
        /// </summary>
        public bool esComprobanteNominaValidoReglasSAT(ref string strMsgError)
        {
            // Reset so calling this twice on the same instance does not repeat the earlier
            // messages.
            msgError = "";
            // Must come first: validaNodoComprobante and validaNodosConcepto compare against the
            // totals this fills in.
            obtenDatosGeneralesCFDI();
            validaNodoComprobante();
            validaNodoEmisor();
            validaNodoReceptor();
            validaNodosConcepto();
            validaNodosImpuestos();
            // Per-Nomina rules run last; they do not depend on the header checks above, but their
            // messages follow them in the output.
            validaNdsNomina();

            strMsgError = msgError;
            return msgError == "";
        }

        private void validaNdsNomina()
        {
            int numContador;
            // The // axis finds Nomina at any depth, including inside ComplementoConcepto, so
            // misplaced nodes are still validated and then reported as NOM150 by
            // validaEncabezadosNomina.
            XmlNodeList ndsNomina = xmlCfdi.DocumentElement.SelectNodes("//nomina12:Nomina", nms);
            numContador = 0;
            // With no Nomina nothing else in this method can run, so one message is added and the
            // method returns.
            if (ndsNomina == null || ndsNomina.Count == 0)
            {
                msgError += string.Format("Debe existir al menos 1 complemento Nomina en el comprobante CFDI.{0}", vbCrLf);
                return;
            }

            foreach (XmlNode ndNomina in ndsNomina)
            {
                DateTime otroPago_FechaPago;
                // Parsed once per Nomina and passed to each OtroPago for the
                // CompensacionSaldosAFavor year rule. Convert parses by the current culture, and a
                // missing FechaPago throws.
                otroPago_FechaPago = Convert.ToDateTime(ndNomina.Attributes["FechaPago"].Value);
                // One-based position of this Nomina, used only inside messages.
                numContador++;

                // Header, Emisor and Receptor rules run for every Nomina, while the blocks below
                // depend on which children are present.
                validaEncabezadosNomina(ndNomina, numContador);
                validaNominaEmisor(ndNomina, numContador);
                validaNominaReceptor(ndNomina, numContador);

                // Runs only when exactly one Percepciones child exists; zero or several are
                // skipped without a message.
                if (ndNomina.SelectNodes("./nomina12:Percepciones", nms).Count == 1)
                {
                    validaNominaPercepciones(ndNomina, numContador);
                }

                // Same gate as Percepciones: exactly one Deducciones child, otherwise no deduction
                // rules run.
                if (ndNomina.SelectNodes("./nomina12:Deducciones", nms).Count == 1)
                {
                    validaNominaDeducciones(ndNomina, numContador);
                }

                // The count test guards the loop only; the same query is evaluated again to
                // iterate.
                if (ndNomina.SelectNodes("./nomina12:OtrosPagos/nomina12:OtroPago", nms).Count >= 1)
                {
                    foreach (XmlNode ndNodosOtroPago in ndNomina.SelectNodes("./nomina12:OtrosPagos/nomina12:OtroPago", nms))
                    {
                        // NumDiasPagados is parsed for each OtroPago and is needed only when at
                        // least one OtroPago exists; it feeds the SubsidioCausado cap after the
                        // cutoff.
                        validaOtroPago(ndNodosOtroPago, otroPago_FechaPago, Convert.ToDecimal(ndNomina.Attributes["NumDiasPagados"].Value));
                    }
                }

                if (ndNomina.SelectNodes("./nomina12:Incapacidades/nomina12:Incapacidad", nms).Count >= 1)
                {
                    foreach (XmlNode ndNodosIncapacidad in ndNomina.SelectNodes("./nomina12:Incapacidades/nomina12:Incapacidad", nms))
                    {
                        // Each Incapacidad is only checked against the catalogue here; the sums of
                        // ImporteMonetario are compared in the Deducciones and Percepciones rules.
                        validaIncapacidad(ndNodosIncapacidad);
                    }
                }
            }
        }

        private void validaIncapacidad(XmlNode ndIncapacidad)
        {
            // A missing TipoIncapacidad attribute throws here rather than producing NOM224.
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoIncapacidad, ndIncapacidad.Attributes["TipoIncapacidad"].Value))
                this.msgError += formaMsgError(
                    "NOM224",
                    string.Format("Nomina.Incapacidades.Incapacidad.TipoIncapacidad <{0}> no cumple con un valor del catálogo de c_TIpoIncapacidad",
                        ndIncapacidad.Attributes["TipoIncapacidad"].Value)
                );
        }

        /// <summary>
        /// Runs the catalogue check and the required child for 004/002, then the Importe rule for
        /// the issue date, then the nested SubsidioAlEmpleo and CompensacionSaldosAFavor checks
        /// whenever those children exist, whatever the type.
        /// </summary>
        private void validaOtroPago(XmlNode ndOtroPago, DateTime fechaPago, decimal numDiasPagados)
        {
            decimal numTemp;

            //Valida tipo otro pago
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoOtroPago, ndOtroPago.Attributes["TipoOtroPago"].Value))
            {
                // When the key is not in the catalogue, the child-node requirements below are
                // skipped, but the amount rules still run.
                this.msgError += formaMsgError(
                    "NOM217",
                    string.Format("Nomina.OtrosPagos.OtroPago.TipoOtroPago <{0}> no cumple con un valor del catálogo de c_TipoOtroPago",
                    ndOtroPago.Attributes["TipoOtroPago"].Value)
                );
            }
            else
            {
                // Only 004 and 002 require a child node; every other valid key passes this switch
                // silently.
                switch (ndOtroPago.Attributes["TipoOtroPago"].Value)
                {
                    case "004":
                        // The indexer matches the literal qualified name, so the child must use
                        // the nomina12 prefix to be found.
                        if (ndOtroPago["nomina12:CompensacionSaldosAFavor"] == null)
                        {
                            this.msgError += formaMsgError(
                                "NOM218",
                                string.Format("El nodo CompensacionSaldosAFavor debe existir, ya que el valor de Nomina.OtrosPagos.OtroPago.TipoOtroPago es 004"));
                        }
                        break;
                    case "002":
                        if (ndOtroPago["nomina12:SubsidioAlEmpleo"] == null)
                        {
                            this.msgError += formaMsgError(
                                "NOM219",
                                string.Format("El nodo SubsidioAlEmpleo debe existir, ya que el valor de Nomina.OtrosPagos.OtroPago.TipoOtroPago es 002")
                            );
                        }
                        break;
                }
            }

            //Valida importes otros pagos segun sea versión 1.2 en rev A o rev B
            if (fechaEmisionCfdi.Date < fechaVigorVer12RevB.Date)
            {
                // Before the cutoff every OtroPago, whatever its type, must have a positive
                // Importe; for example 0.00 gives NOM220.
                if (Convert.ToDecimal(ndOtroPago.Attributes["Importe"].Value) <= 0M)
                {
                    //Se valida que sea mayor que cero
                    this.msgError += formaMsgError(
                        "NOM220",
                        string.Format("Nomina.OtrosPagos.OtroPago.Importe <{0}> no es mayor que cero",
                            ndOtroPago.Attributes["Importe"].Value)
                    );
                }
            }
            else
            {
                // From the cutoff on, type 002 may carry 0 as long as it does not exceed
                // SubsidioCausado, while every other type still needs more than zero.
                numTemp = Convert.ToDecimal(ndOtroPago.Attributes["Importe"].Value);
                // Example: Importe 0 with SubsidioCausado 100 passes here after the cutoff, but
                // the same node before the cutoff gives NOM220.
                if (ndOtroPago.Attributes["TipoOtroPago"].Value.ToString() == "002")
                {
                    //Es 1.2 rev B o mayor, si TipoOtroPago = 002 entonces el importe es menor o igual que el valor del atributo SubsidioCausado 
                    if (!(
                        ndOtroPago["nomina12:SubsidioAlEmpleo"] != null &&
                        numTemp <= Convert.ToDecimal(ndOtroPago["nomina12:SubsidioAlEmpleo"].Attributes["SubsidioCausado"].Value))
                        )
                    {
                        // A missing SubsidioAlEmpleo also lands here; the message shows "NO
                        // EXISTE" in place of SubsidioCausado, and NOM219 has already been added
                        // above.
                        this.msgError += formaMsgError(
                            "NOM228",
                            string.Format("El Importe <{0}> del elemento OtroPago no es menor o igual que el valor del atributo SubsidioCausado <{1}> (Cuando TipoOtroPago es 002)",
                                numTemp, (ndOtroPago["nomina12:SubsidioAlEmpleo"] == null ? "NO EXISTE" : ndOtroPago["nomina12:SubsidioAlEmpleo"].Attributes["SubsidioCausado"].Value))
                        );
                    }
                }
                else
                {
                    // Non-002 types keep the positive-amount rule; the message places numTemp in
                    // slot {1} and the type in {0}.
                    if (numTemp <= 0)
                    {
                        this.msgError += formaMsgError(
                            "NOM220",
                            string.Format("El Importe <{1}> del elemento OtroPago no es mayor que cero (Cuando TipoOtroPago <{0}> es diferente a 002)",
                                ndOtroPago.Attributes["TipoOtroPago"].Value, numTemp)
                        );
                    }
                }
            }

            //Si existe SubsidioAlEmpleo, se valida
            if (ndOtroPago["nomina12:SubsidioAlEmpleo"] != null)
            {
                // Importe is parsed again here rather than reusing numTemp, because numTemp is
                // assigned only after the cutoff.
                validaSubsidioAlEmpleo(ndOtroPago["nomina12:SubsidioAlEmpleo"], Convert.ToDecimal(ndOtroPago.Attributes["Importe"].Value), numDiasPagados);
            }

            //Si existe CompensacionSaldosAFavor, se valida
            if (ndOtroPago["nomina12:CompensacionSaldosAFavor"] != null)
            {
                // FechaPago of the parent Nomina decides which years are allowed for Año.
                validaCompensacionSaldosAFavor(ndOtroPago["nomina12:CompensacionSaldosAFavor"], fechaPago);
            }
        }

        /// <summary>
        /// Applies two independent rules, each able to add its own message: the balance must cover
        /// its remainder, and Año must fit the payment month.
        /// </summary>
        private void validaCompensacionSaldosAFavor(XmlNode ndCompensacion, DateTime fechaPago)
        {
            //SaldoAFavor mayor o igual que RemanenteSalFav
            if (!(Convert.ToDecimal(ndCompensacion.Attributes["SaldoAFavor"].Value) >= Convert.ToDecimal(ndCompensacion.Attributes["RemanenteSalFav"].Value)))
            {
                // Example: SaldoAFavor 500 with RemanenteSalFav 600 fails; equal values pass.
                this.msgError += formaMsgError(
                    "NOM222",
                    string.Format("Nomina.OtrosPagos.OtroPago.CompensacionSaldosAFavor.SaldoAFavor <{0}> no es mayor o igual que el valor del atributo CompensacionSaldosAFavor:RemanenteSalFav <{1}>",
                        ndCompensacion.Attributes["SaldoAFavor"].Value, ndCompensacion.Attributes["RemanenteSalFav"].Value)
                );
            }

            //Si fecha pago es en diciembre, puede tener el anio de pago o el inmediato anterior
            if (fechaPago.Month == 12)
            {
                // December payments allow the payment year or the previous one. Example: for
                // FechaPago in December of year Y, Año Y and Y-1 pass and Y-2 fails.
                if (Convert.ToDecimal(ndCompensacion.Attributes["Año"].Value) != fechaPago.Year && Convert.ToDecimal(ndCompensacion.Attributes["Año"].Value) != fechaPago.Year - 1)
                {
                    this.msgError += formaMsgError(
                        "NOM223",
                        string.Format("Nomina.OtrosPagos.OtroPago.CompensacionSaldosAFavor.Año <{0}> no es igual al año inmediato anterior o al año en curso. Favor de considerar el valor del atributo FechaPago <{1:dd/MM/yyyy}>",
                            ndCompensacion.Attributes["Año"].Value, fechaPago)
                        );
                }
            }
            else
            {
                // Any other month allows only the previous year. Example: for FechaPago in June of
                // year Y, Año Y fails and Y-1 passes; the message text is the same as the December
                // case.
                if (Convert.ToDecimal(ndCompensacion.Attributes["Año"].Value) != fechaPago.Year - 1)
                {
                    this.msgError += formaMsgError(
                        "NOM223",
                        string.Format("Nomina.OtrosPagos.OtroPago.CompensacionSaldosAFavor.Año <{0}> no es igual al año inmediato anterior o al año en curso. Favor de considerar el valor del atributo FechaPago <{1:dd/MM/yyyy}>",
                            ndCompensacion.Attributes["Año"].Value, fechaPago)
                        );
                }
            }
        }

        /// <summary>
        /// The rule changes at the cutoff. Before it, SubsidioCausado must cover the OtroPago
        /// Importe. From the cutoff on, it is capped by a fixed amount or by a per-day factor,
        /// chosen by NumDiasPagados.
        /// </summary>
        private void validaSubsidioAlEmpleo(XmlNode ndSubsidio, decimal otroPago_Importe, decimal numDiasPagados)
        {
            if (fechaEmisionCfdi.Date < fechaVigorVer12RevB.Date)
            {
                // Example: Importe 200 with SubsidioCausado 150 fails, and 200 with 200 passes.
                if (!(Convert.ToDecimal(ndSubsidio.Attributes["SubsidioCausado"].Value) >= otroPago_Importe))
                {
                    this.msgError += formaMsgError(
                        "NOM221",
                        string.Format("Nomina.OtrosPagos.OtroPago.SubsidioAlEmpleo.SubsidioCausado <{0}> no es mayor o igual que el valor del atributo Importe del nodo OtroPago <{1}>",
                            ndSubsidio.Attributes["SubsidioCausado"].Value, otroPago_Importe)
                    );
                }
            }
            else
            {
                // Periods of 31 days or fewer share one flat cap; longer periods scale the cap
                // with the day count.
                if (numDiasPagados <= 31)
                {
                    // SubsidioCausado exactly 407.02 passes, while 407.03 fails.
                    if (!(Convert.ToDecimal(ndSubsidio.Attributes["SubsidioCausado"].Value) <= 407.02M))
                    {
                        this.msgError += formaMsgError(
                            "NOM221",
                            string.Format("El valor del atributo SubsidioCausado <{0}> no puede ser mayor que 407.02 ya que el valor de NumDiasPagados <{1}> es menor o igual a 31",
                                ndSubsidio.Attributes["SubsidioCausado"].Value, numDiasPagados)
                        );
                    }
                }
                else
                {
                    // Example: NumDiasPagados 40 gives a cap of 13.39 × 40 = 535.60, so
                    // SubsidioCausado 535.60 passes and 535.61 fails.
                    decimal numResultado = (13.39M * numDiasPagados);
                    if (Convert.ToDecimal(ndSubsidio.Attributes["SubsidioCausado"].Value) > numResultado)
                    {
                        this.msgError += formaMsgError(
                            "NOM229",
                            string.Format("El valor del atributo SubsidioCausado <{0}> no puede ser mayor que, resultado (<{1}>) de multiplicar el factor de 13.39 por el valor registrado en el atributo NumDiasPagados, siempre que este último sea mayor que 31 <{2}>",
                                ndSubsidio.Attributes["SubsidioCausado"].Value, numResultado, numDiasPagados)
                        );
                    }
                }
            }
        }

        private void validaNominaDeducciones(XmlNode ndNomina, int numNdNomina)
        {
            // The indexer fetches the first child named exactly nomina12:Deducciones; the caller
            // has already confirmed there is one.
            XmlNode ndDeducciones = ndNomina["nomina12:Deducciones"];
            XElement xeDeducciones = ndDeducciones.GetXElement();
            XElement xeNomina = ndNomina.GetXElement();
            object temObj;
            decimal ndDedTotalImporte;
            int ndDedCantIncapacidades = 0;
            decimal ndDedIncapacidadImporte = 0;
            decimal ndDedImporteTotIncapacidad = 0;

            // XPath count and sum return doubles. An empty match gives 0, so the null guards only
            // cover a null result.
            temObj = xeDeducciones.XPathEvaluate("count(./nomina12:Deduccion[@TipoDeduccion='006'])", nms);
            ndDedCantIncapacidades = (temObj == null ? 0 : Convert.ToInt16(temObj));

            // Sum of all 006 deduction amounts, compared below with the Incapacidad total when any
            // 006 exists.
            temObj = xeDeducciones.XPathEvaluate("sum(./nomina12:Deduccion[(@TipoDeduccion = '006')]/@Importe)", nms);
            ndDedIncapacidadImporte = (temObj == null ? 0 : Convert.ToDecimal(temObj));

            // The .// axis sums every Incapacidad under this Nomina. Example: two Incapacidad with
            // ImporteMonetario 100 and 50 give 150.
            temObj = xeNomina.XPathEvaluate("sum(.//nomina12:Incapacidades/nomina12:Incapacidad/@ImporteMonetario)", nms);
            ndDedImporteTotIncapacidad = (temObj == null ? 0 : Convert.ToDecimal(temObj));

            // Both rules below run only when TotalImpuestosRetenidos is present; an absent
            // attribute is not checked against the 002 deductions.
            if (ndDeducciones.Attributes["TotalImpuestosRetenidos"] != null)
            {
                temObj = xeDeducciones.XPathEvaluate("sum(./nomina12:Deduccion[@TipoDeduccion='002']/@Importe)", nms);
                ndDedTotalImporte = (temObj == null ? 0 : Convert.ToDecimal(temObj));

                // The double sum goes through Convert.ToDecimal, which keeps 15 significant
                // digits, before the exact decimal comparison. Example: 002 deductions of 120.50
                // and 30.25 require TotalImpuestosRetenidos 150.75.
                if (Convert.ToDecimal(ndDeducciones.Attributes["TotalImpuestosRetenidos"].Value) != ndDedTotalImporte)
                {
                    this.msgError += formaMsgError(
                        "NOM211",
                        String.Format("El valor en el atributo Nomina.Deducciones.TotalImpuestosRetenidos <{0}> no es igual a la suma de los atributos Importe de las deducciones que tienen expresada la clave 002 en el atributo TipoDeduccion <{1}>",
                            ndDeducciones.Attributes["TotalImpuestosRetenidos"].Value, ndDedTotalImporte)
                    );
                }

                // With no 002 deductions the sum is 0, so TotalImpuestosRetenidos="0" adds only
                // NOM212, while any other value adds both NOM211 and NOM212.
                if (ndDeducciones.SelectNodes("./nomina12:Deduccion[@TipoDeduccion='002']", nms).Count == 0)
                {
                    this.msgError += formaMsgError(
                        "NOM212",
                        string.Format("Nomina.Deducciones.TotalImpuestosRetenidos no debe existir ya que no existen deducciones con clave 002 en el atributo TipoDeduccion")
                    );
                }
            }

            // Any 006 deduction needs an Incapacidades element, and only when it exists are the
            // amounts compared.
            if (ndDedCantIncapacidades > 0)
            {
                if (ndNomina.SelectSingleNode("./nomina12:Incapacidades", nms) == null)
                {
                    this.msgError += formaMsgError(
                        "NOM214",
                        string.Format("Debe existir el elemento Incapacidades ya que la clave expresada en Nomina.Deducciones.Deduccion.TipoDeduccion es 006", "")
                    );
                }
                else if (ndDedIncapacidadImporte != ndDedImporteTotIncapacidad)
                {
                    // Example: 006 deductions summing 150 against Incapacidad amounts summing 140
                    // give NOM215.
                    this.msgError += formaMsgError(
                        "NOM215",
                        string.Format("El atributo Deduccion:Importe <{0}> no es igual a la suma de los nodos Incapacidad:ImporteMonetario <{1}> ya que la clave expresada en Nomina.Deducciones.Deduccion.TipoDeduccion es 006", ndDedIncapacidadImporte, ndDedImporteTotIncapacidad)
                    );
                }
            }

            // The per-deduction catalogue and amount rules run for every Deduccion, including ones
            // counted in the totals above.
            foreach (XmlNode ndNominaDeduccion in ndDeducciones.SelectNodes("./nomina12:Deduccion", nms))
            {
                validaDedducion(ndNominaDeduccion);
            }
        }

        /// <summary>
        /// Checks the catalogue key and the positive amount separately, so one Deduccion can add
        /// both NOM213 and NOM216.
        /// </summary>
        private void validaDedducion(XmlNode ndDeduccion)
        {
            //Deduccion
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoDeduccion, ndDeduccion.Attributes["TipoDeduccion"].Value))
            {
                this.msgError += formaMsgError(
                    "NOM213",
                    string.Format("El valor de Nomina.Deducciones.Deduccion.TipoDeduccion <{0}> no cumple con un valor del catálogo de c_TipoDeduccion",
                        ndDeduccion.Attributes["TipoDeduccion"].Value)
                );
            }

            // Zero counts as a failure, since Importe must be strictly greater than 0.
            if (Convert.ToDecimal(ndDeduccion.Attributes["Importe"].Value) <= 0)
            {
                this.msgError += formaMsgError(
                    "NOM216",
                    string.Format("Nomina.Deducciones.Deduccion.Importe <{0}> no es mayor que cero", ndDeduccion.Attributes["Importe"].Value)
                );
            }
        }

        /// <summary>
        /// Splits the Percepcion nodes into three groups by TipoPercepcion: separation 022/023/025,
        /// retirement 039/044, and every other key as salaries. It checks each optional Total
        /// attribute against its group, checks which attributes and child elements are present,
        /// handles 014 against Incapacidades, and then validates each Percepcion and its
        /// HorasExtra.
        /// </summary>
        private void validaNominaPercepciones(XmlNode ndNomina, int numNdNomina)
        {
            //Percepciones        
            XmlElement ndNomPercepciones = ndNomina["nomina12:Percepciones"];
            // XElement views of Percepciones and of the whole Nomina, used for the XPath sums and
            // counts below.
            XElement xeNomPercepciones = ndNomPercepciones.GetXElement();
            XElement xeNomina = ndNomina.GetXElement();
            decimal totalTipoPercepcion = 0M;
            decimal totalValoresTipoPercepcion = 0M;
            decimal percepcionesImporteGravAnteriorA022 = 0M;
            decimal percepcionesImporteGravTipo22_23_25 = 0M;
            decimal percepcionesImporteGravTipo39_44 = 0M;
            decimal percepcionGravTotal = 0M;
            decimal percepcionExentoTotal = 0M;
            object temObj;
            int percepcionesCantidadAnteriorA022 = 0;
            int percepcionesCantidadTipo22_23_25 = 0;
            int percepcionesCantidadTipo39_44 = 0;
            int percepcionesCantidadTipo014 = 0;
            decimal percepcionesTotalImporte014 = 0M;
            decimal totalImportePercepcionIncap = 0M;

            // Absent totals count as 0, so this is the sum of whichever of the three group totals
            // are present.
            totalTipoPercepcion += (ndNomPercepciones.HasAttribute("TotalSueldos") ? Convert.ToDecimal(ndNomPercepciones.Attributes["TotalSueldos"].Value) : 0M);
            totalTipoPercepcion += (ndNomPercepciones.HasAttribute("TotalSeparacionIndemnizacion") ? Convert.ToDecimal(ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value) : 0M);
            totalTipoPercepcion += (ndNomPercepciones.HasAttribute("TotalJubilacionPensionRetiro") ? Convert.ToDecimal(ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value) : 0M);

            // TotalGravado and TotalExento are both required here; a missing one throws rather
            // than producing a message.
            totalValoresTipoPercepcion =
                Convert.ToDecimal(ndNomPercepciones.Attributes["TotalGravado"].Value) +
                Convert.ToDecimal(ndNomPercepciones.Attributes["TotalExento"].Value);

            // Gravado plus exento of every Percepcion outside 022, 023, 025, 039 and 044; this is
            // what TotalSueldos must equal.
            temObj = xeNomPercepciones.XPathEvaluate(
                "sum(.//nomina12:Percepcion[(@TipoPercepcion != '022') and (@TipoPercepcion != '023') and (@TipoPercepcion != '025') and (@TipoPercepcion != '039') and (@TipoPercepcion != '044')]/@ImporteGravado)" +
                " + sum(.//nomina12:Percepcion[(@TipoPercepcion != '022') and (@TipoPercepcion != '023') and (@TipoPercepcion != '025') and (@TipoPercepcion != '039') and (@TipoPercepcion != '044')]/@ImporteExento)", nms);
            percepcionesImporteGravAnteriorA022 = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            // Gravado plus exento for 022, 023 and 025, matched against
            // TotalSeparacionIndemnizacion.
            temObj = xeNomPercepciones.XPathEvaluate(
                "sum(.//nomina12:Percepcion[(@TipoPercepcion = '022') or (@TipoPercepcion = '023') or (@TipoPercepcion = '025')]/@ImporteGravado)" +
                " + sum(.//nomina12:Percepcion[(@TipoPercepcion = '022') or (@TipoPercepcion = '023') or (@TipoPercepcion = '025')]/@ImporteExento)", nms);
            percepcionesImporteGravTipo22_23_25 = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            // Gravado plus exento for 039 and 044, matched against TotalJubilacionPensionRetiro.
            temObj = xeNomPercepciones.XPathEvaluate(
                "sum(.//nomina12:Percepcion[(@TipoPercepcion = '039') or (@TipoPercepcion = '044')]/@ImporteGravado)" +
                " + sum(.//nomina12:Percepcion[(@TipoPercepcion = '039') or (@TipoPercepcion = '044')]/@ImporteExento)", nms);
            percepcionesImporteGravTipo39_44 = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            // Unfiltered sums over every Percepcion, for the TotalGravado and TotalExento rules.
            temObj = xeNomPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion/@ImporteGravado)", nms);
            percepcionGravTotal = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            temObj = xeNomPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion/@ImporteExento)", nms);
            percepcionExentoTotal = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            // Group sizes decide below whether each group total and its element must exist or must
            // be absent.
            temObj = xeNomPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion != '022') and (@TipoPercepcion != '023') and (@TipoPercepcion != '025') and (@TipoPercepcion != '039') and (@TipoPercepcion != '044')])", nms);
            percepcionesCantidadAnteriorA022 = (temObj == null ? 0 : Convert.ToInt16(temObj));

            temObj = xeNomPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion = '022') or (@TipoPercepcion = '023') or (@TipoPercepcion = '025')])", nms);
            percepcionesCantidadTipo22_23_25 = (temObj == null ? 0 : Convert.ToInt16(temObj));

            temObj = xeNomPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion = '039') or (@TipoPercepcion = '044')])", nms);
            percepcionesCantidadTipo39_44 = (temObj == null ? 0 : Convert.ToInt16(temObj));

            // 014 percepciones must be matched by Incapacidades, whose ImporteMonetario sum must
            // equal their gravado plus exento.
            temObj = xeNomPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion = '014')])", nms);
            percepcionesCantidadTipo014 = (temObj == null ? 0 : Convert.ToInt16(temObj));

            temObj = xeNomPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion[(@TipoPercepcion = '014')]/@ImporteGravado) + sum(.//nomina12:Percepcion[(@TipoPercepcion = '014')]/@ImporteExento)", nms);
            percepcionesTotalImporte014 = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            // Same sum as in the Deducciones rules; a non-numeric value would make it NaN, which
            // Convert.ToDecimal rejects with an exception.
            temObj = xeNomina.XPathEvaluate("sum(.//nomina12:Incapacidades/nomina12:Incapacidad/@ImporteMonetario)", nms);
            totalImportePercepcionIncap = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            // Example: TotalSueldos 1000 and TotalSeparacionIndemnizacion 500 need TotalGravado
            // plus TotalExento to be 1500.
            if (totalTipoPercepcion != totalValoresTipoPercepcion)
            {
                this.msgError += formaMsgError(
                    "NOM189",
                    string.Format("La suma de los valores de los atributos TotalSueldos más TotalSeparacionIndemnizacion más TotalJubilacionPensionRetiro <{0}> no es igual a la suma de los valores de los atributos TotalGravado más TotalExento <{1}>",
                        totalTipoPercepcion, totalValoresTipoPercepcion)
                );
            }

            // Example: Percepcion 001 (gravado 1000, exento 0) and 022 (gravado 300, exento 200)
            // require TotalSueldos 1000 and TotalSeparacionIndemnizacion 500.
            if (ndNomPercepciones.Attributes["TotalSueldos"] != null && Convert.ToDecimal(ndNomPercepciones.Attributes["TotalSueldos"].Value) != percepcionesImporteGravAnteriorA022)
            {
                this.msgError += formaMsgError(
                    "NOM190",
                    string.Format("El valor del atributo Nomina.Percepciones.TotalSueldos <{0}>, no es igual a la suma de los atributos ImporteGravado e ImporteExento donde la clave expresada en el atributo TipoPercepcion es distinta de 022 Prima por Antigüedad, 023 Pagos por separación, 025 Indemnizaciones, 039 Jubilaciones, pensiones o haberes de retiro en una exhibición y 044 Jubilaciones, pensiones o haberes de retiro en parcialidades <{1}>",
                        ndNomPercepciones.Attributes["TotalSueldos"].Value, percepcionesImporteGravAnteriorA022)
                );
            }

            if (ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"] != null && Convert.ToDecimal(ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value) != percepcionesImporteGravTipo22_23_25)
            {
                this.msgError += formaMsgError(
                    "NOM191",
                    string.Format("El valor del atributo Nomina.Percepciones.TotalSeparacionIndemnizacion <{0}>, no es igual a la suma de los atributos ImporteGravado e ImporteExento donde la clave en el atributo TipoPercepcion es igual a 022 Prima por Antigüedad, 023 Pagos por separación ó 025 Indemnizaciones <{1}>",
                        ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value, percepcionesImporteGravTipo22_23_25)
                );
            }

            if (ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"] != null && Convert.ToDecimal(ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value) != percepcionesImporteGravTipo39_44)
            {
                this.msgError += formaMsgError(
                    "NOM192",
                    string.Format("El valor del atributo Nomina.Percepciones.TotalJubilacionPensionRetiro <{0}>, no es igual a la suma de los atributos ImporteGravado e importeExento donde la clave expresada en el atributo TipoPercepcion es igual a 039(Jubilaciones, pensiones o haberes de retiro en una exhibición)  ó 044 (Jubilaciones, pensiones o haberes de retiro en parcialidades) <{1}>",
                        ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value, percepcionesImporteGravTipo39_44)
                );
            }

            // Gravado and exento are each matched separately; in the example above, TotalGravado
            // must be 1300 and TotalExento 200.
            if (Convert.ToDecimal(ndNomPercepciones.Attributes["TotalGravado"].Value) != percepcionGravTotal)
            {
                this.msgError += formaMsgError(
                    "NOM193",
                    string.Format("El valor del atributo Nomina.Percepciones.TotalGravado <{0}>, no es igual a la suma de los atributos ImporteGravado de los nodos Percepcion <{1}>",
                        ndNomPercepciones.Attributes["TotalGravado"].Value, percepcionGravTotal)
                );
            }

            if (Convert.ToDecimal(ndNomPercepciones.Attributes["TotalExento"].Value) != percepcionExentoTotal)
            {
                this.msgError += formaMsgError(
                    "NOM194",
                    string.Format("El valor del atributo Nomina.Percepciones.TotalExento <{0}>, no es igual a la suma de los atributos ImporteExento de los nodos Percepcion <{1}>",
                        ndNomPercepciones.Attributes["TotalExento"].Value, percepcionExentoTotal)
                );
            }

            // Presence follows group size both ways: at least one salary key requires
            // TotalSueldos, and none forbids it.
            if (percepcionesCantidadAnteriorA022 > 0)
            {
                if (ndNomPercepciones.Attributes["TotalSueldos"] == null)
                {
                    this.msgError += formaMsgError(
                        "NOM197",
                        string.Format("TotalSueldos, debe existir. Ya que la clave expresada en TipoPercepcion es distinta de 022, 023, 025, 039 y 044", ""));
                }
            }
            else
            {
                // The "must not exist" cases for all three groups share NOM225.
                if (ndNomPercepciones.Attributes["TotalSueldos"] != null)
                {
                    this.msgError += formaMsgError(
                        "NOM225",
                        string.Format("TotalSueldos, no debe existir. Ya que ninguna clave expresada en TipoPercepcion es distinta de 022, 023, 025, 039 y 044", ""));
                }
            }

            // Separation keys need both the total attribute and the SeparacionIndemnizacion
            // element, and a missing one of either gives NOM198.
            if (percepcionesCantidadTipo22_23_25 > 0)
            {
                if (ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"] == null || ndNomPercepciones["nomina12:SeparacionIndemnizacion"] == null)
                {
                    this.msgError += formaMsgError(
                        "NOM198",
                         string.Format("TotalSeparacionIndemnizacion y el elemento SeparacionIndemnizacion, debe existir. Ya que la clave expresada en TipoPercepcion es 022 ó 023 ó 025", ""));
                }
            }
            else
            {
                if (ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"] != null || ndNomPercepciones["nomina12:SeparacionIndemnizacion"] != null)
                {
                    this.msgError += formaMsgError(
                        "NOM225",
                         string.Format("TotalSeparacionIndemnizacion y el elemento SeparacionIndemnizacion, no deben existir. Ya que ninguna clave expresada en TipoPercepcion es 022 ó 023 ó 025", ""));
                }
            }

            // Same two-way rule for retirement keys with TotalJubilacionPensionRetiro and the
            // JubilacionPensionRetiro element.
            if (percepcionesCantidadTipo39_44 > 0)
            {
                if (ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"] == null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"] == null)
                {
                    this.msgError += formaMsgError(
                        "NOM199",
                        string.Format("TotalJubilacionPensionRetiro y el elemento JubilacionPensionRetiro debe existir, ya que la clave expresada en el atributo TipoPercepcion es 039 ó 044", "")
                    );
                }
            }
            else
            {
                if (ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"] != null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"] != null)
                {
                    this.msgError += formaMsgError(
                        "NOM225",
                        string.Format("TotalJubilacionPensionRetiro y el elemento JubilacionPensionRetiro no deben existir, ya que ninguna clave expresada en el atributo TipoPercepcion es 039 ó 044", ""));
                }
            }

            // Without Incapacidades only NOM206 is reported; the amount comparison needs that
            // element to exist.
            if (percepcionesCantidadTipo014 > 0)
            {
                if (ndNomina.SelectSingleNode("./nomina12:Incapacidades", nms) == null)
                {
                    this.msgError += formaMsgError(
                        "NOM206",
                        string.Format("El nodo Incapacidades debe existir ya que la clave expresada en el atributo TipoPercepcion es 014", ""));
                }
                else
                {
                    // Example: two 014 percepciones totalling 300 against Incapacidad amounts of
                    // 250 give NOM207.
                    if (percepcionesTotalImporte014 != totalImportePercepcionIncap)
                    {
                        this.msgError += formaMsgError(
                            "NOM207",
                            string.Format("La suma de los campos ImporteMonetario <{0}> no es igual a la suma de los valores ImporteGravado e ImporteExento de la percepción <{1}>, ya que la clave expresada en el atributo TipoPercepcion es 014", totalImportePercepcionIncap, percepcionesTotalImporte014));
                    }
                }
            }

            // Only direct Percepcion children are walked here; validaPercepcion repeats some
            // presence checks, so a missing total can be reported at group level and again for
            // each affected Percepcion.
            foreach (XmlNode ndPercepcion in ndNomPercepciones.SelectNodes("./nomina12:Percepcion", nms))
            {
                validaPercepcion(ndPercepcion, ndNomPercepciones);
                // HorasExtra get their catalogue check even when the Percepcion is not 019;
                // validaPercepcion reports that case separately.
                foreach (XmlNode ndHorasExtra in ndPercepcion.SelectNodes("./nomina12:HorasExtra", nms))
                {
                    validaHorasExtra(ndHorasExtra);
                }
            }

            //JubilacionPensionRetiro 
            if (ndNomPercepciones.SelectSingleNode("./nomina12:JubilacionPensionRetiro ", nms) != null)
            {
                // Found through XPath, so the mutual-exclusion rules run whenever the element
                // exists, independently of the 039/044 checks in validaPercepcion.
                validaJubilacionPensionRetiro(ndNomPercepciones.SelectSingleNode("./nomina12:JubilacionPensionRetiro ", nms));
            }
        }

        /// <summary>
        /// Enforces that TotalUnaExhibicion and the pair TotalParcialidad/MontoDiario do not appear
        /// together; the two rules can both fire on one node.
        /// </summary>
        private void validaJubilacionPensionRetiro(XmlNode ndJubilPensRet)
        {
            // With TotalUnaExhibicion set, either MontoDiario or TotalParcialidad being present is
            // enough for NOM209.
            if (ndJubilPensRet.Attributes["TotalUnaExhibicion"] != null)
            {
                if (ndJubilPensRet.Attributes["MontoDiario"] != null || ndJubilPensRet.Attributes["TotalParcialidad"] != null)
                {
                    this.msgError += formaMsgError(
                        "NOM209",
                        string.Format("Los atributos MontoDiario y TotalParcialidad no deben existir ya que existe valor en TotalUnaExhibicion", ""));
                }
            }

            // TotalParcialidad needs MontoDiario and excludes TotalUnaExhibicion, so a node with
            // all three attributes adds both NOM209 and NOM210.
            if (ndJubilPensRet.Attributes["TotalParcialidad"] != null)
            {
                if (ndJubilPensRet.Attributes["MontoDiario"] == null || ndJubilPensRet.Attributes["TotalUnaExhibicion"] != null)
                {
                    this.msgError += formaMsgError(
                        "NOM210",
                        string.Format("El atributo MontoDiario debe existir y el atributo TotalUnaExhibicion no debe existir ya que Nomina.Percepciones.JubilacionPensionRetiro.TotalParcialidad tiene valor", "")
                     );
                }
            }
        }

        /// <summary>
        /// Catalogue check only; a missing TipoHoras attribute throws.
        /// </summary>
        private void validaHorasExtra(XmlNode ndHorasExtra)
        {
            //TipoHoras
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoHoras, ndHorasExtra.Attributes["TipoHoras"].Value))
            {
                this.msgError += formaMsgError(
                    "NOM208",
                    string.Format("El nodo TipoHoras Nomina.Percepciones.Percepcon.HorasExtra.TipoHoras <{0}> no cumple con un valor del catálogo de c_TipoHoras",
                        ndHorasExtra.Attributes["TipoHoras"].Value)
                );
            }
        }

        /// <summary>
        /// Checks the amount first, then the catalogue key. Only when the key is valid does it
        /// apply the rules tying specific keys to Percepciones totals and to child elements:
        /// 022/023/025, 039/044, 045 and 019.
        /// </summary>
        private void validaPercepcion(XmlNode ndPercepcion, XmlNode ndNomPercepciones)
        {
            //ImporteGravado e ImporteExento
            if (!(Convert.ToDecimal(ndPercepcion.Attributes["ImporteGravado"].Value) + Convert.ToDecimal(ndPercepcion.Attributes["ImporteExento"].Value) > 0))
            {
                // Each Percepcion must carry a positive combined amount. Example: gravado 0 and
                // exento 0 fails, and gravado 0 with exento 10 passes.
                this.msgError += formaMsgError(
                    "NOM195",
                    string.Format("La suma de los importes de los atributos ImporteGravado e ImporteExento no es mayor que cero",
                         Convert.ToDecimal(ndPercepcion.Attributes["ImporteGravado"].Value) + Convert.ToDecimal(ndPercepcion.Attributes["ImporteExento"].Value))
                );
            }

            //Validacion "TipoPercepcion"
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoPercepcion, ndPercepcion.Attributes["TipoPercepcion"].Value))
            {
                // An unknown key skips every key-specific rule below, so at most the amount and
                // catalogue messages appear for it.
                this.msgError += formaMsgError(
                    "NOM196",
                    string.Format("El valor del atributo Nomina.Percepciones.Percepcion.TipoPercepcion <{0}> no cumple con un valor del catálogo de c_TipoPercepcion", ndPercepcion.Attributes["TipoPercepcion"].Value));
            }
            else
            {
                // Repeats the group-level NOM197 check once for each salary-type Percepcion,
                // naming the key in the message.
                if ((
                        ndPercepcion.Attributes["TipoPercepcion"].Value != "022" &&
                        ndPercepcion.Attributes["TipoPercepcion"].Value != "023" &&
                        ndPercepcion.Attributes["TipoPercepcion"].Value != "025" &&
                        ndPercepcion.Attributes["TipoPercepcion"].Value != "039" &&
                        ndPercepcion.Attributes["TipoPercepcion"].Value != "044") &&
                    ndNomPercepciones.Attributes["TotalSueldos"] == null
                    )
                {
                    this.msgError += formaMsgError(
                        "NOM197",
                        string.Format("TotalSueldos debe existir ya que la clave expresada en TipoPercepcion <{0}> es distinta de 022, 023, 025, 039 y 044", ndPercepcion.Attributes["TipoPercepcion"].Value));
                }

                // Separation keys need both the Percepciones total and the SeparacionIndemnizacion
                // element.
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "022" ||
                    ndPercepcion.Attributes["TipoPercepcion"].Value == "023" ||
                    ndPercepcion.Attributes["TipoPercepcion"].Value == "025")
                {
                    if (ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"] == null || ndNomPercepciones["nomina12:SeparacionIndemnizacion"] == null)
                    {
                        this.msgError += formaMsgError(
                            "NOM198",
                            string.Format("TotalSeparacionIndemnizacion y el elemento SeparacionIndemnizacion debe existir ya que la clave expresada en TipoPercepcion <{0}> es 022 ó 023 ó 025", ndPercepcion.Attributes["TipoPercepcion"].Value));
                    }
                }

                // Retirement keys need both the total and the element, and the attribute pattern
                // below depends on whether the key is 039 or 044.
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "039" ||
                    ndPercepcion.Attributes["TipoPercepcion"].Value == "044")
                {
                    if (ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"] == null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"] == null)
                    {
                        this.msgError += formaMsgError(
                            "NOM199",
                            string.Format("TotalJubilacionPensionRetiro y el elemento JubilacionPensionRetiro debe existir ya que la clave expresada en el atributo TipoPercepcion <{0}> es 039 ó 044", ndPercepcion.Attributes["TipoPercepcion"].Value));
                    }

                    // The pattern rules are skipped when the element is missing, since NOM199 has
                    // already covered that case.
                    if (ndNomPercepciones["nomina12:JubilacionPensionRetiro"] != null)
                    {
                        switch (ndPercepcion.Attributes["TipoPercepcion"].Value)
                        {
                            // 039 requires TotalUnaExhibicion alone; either TotalParcialidad or
                            // MontoDiario being present is also a failure.
                            case "039":
                                //TotalUnaExhibicion debe existir y TotalParcialidad y MontoDiario no deben
                                if (ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalUnaExhibicion"] == null ||
                                    ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalParcialidad"] != null ||
                                    ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["MontoDiario"] != null)
                                {
                                    this.msgError += formaMsgError(
                                    "NOM200",
                                        string.Format("TotalUnaExhibicion debe existir y no deben existir TotalParcialidad, MontoDiario ya que la clave expresada en el atributo TipoPercepcion es 039", ""));
                                }
                                break;
                            // 044 requires both TotalParcialidad and MontoDiario and forbids
                            // TotalUnaExhibicion; any one deviation gives NOM201.
                            case "044":
                                //TotalParcialidad, MontoDiario debe existir y TotalUnaExhibicion no debe existir
                                if (ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalUnaExhibicion"] != null ||
                                    (ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalParcialidad"] == null ||
                                    ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["MontoDiario"] == null))
                                {
                                    this.msgError += formaMsgError(
                                        "NOM201",
                                        string.Format("TotalUnaExhibicion no debe existir y deben existir TotalParcialidad, MontoDiario ya que la clave expresada en el atributo TipoPercepcion es 044", ""));
                                }
                                break;
                        }
                    }
                }

                // AccionesOTitulos is required for 045 and forbidden for every other valid key.
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "045")
                {
                    if (ndPercepcion["nomina12:AccionesOTitulos"] == null)
                    {
                        this.msgError += formaMsgError(
                            "NOM202",
                            string.Format("El elemento AccionesOTitulos debe existir ya que la clave expresada en el atributo TipoPercepcion es 045", ""));
                    }
                }
                else
                {
                    if (ndPercepcion["nomina12:AccionesOTitulos"] != null)
                    {
                        this.msgError += formaMsgError(
                            "NOM203",
                            string.Format("El elemento AccionesOTitulos no debe existir ya que la clave expresada en el atributo TipoPercepcion <{0}> no es 045", ndPercepcion.Attributes["TipoPercepcion"].Value));
                    }
                }

                // HorasExtra is tied to 019 the same way: at least one is required for 019, and
                // any is forbidden otherwise.
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "019")
                {
                    if (ndPercepcion.SelectNodes("./nomina12:HorasExtra", nms).Count == 0)
                    {
                        this.msgError += formaMsgError(
                            "NOM204",
                            string.Format("El elemento HorasExtra debe existir ya que la clave expresada en el atributo TipoPercepcion es 019", ""));
                    }
                }
                else
                {
                    if (ndPercepcion.SelectNodes("./nomina12:HorasExtra", nms).Count > 0)
                    {
                        this.msgError += formaMsgError(
                            "NOM205",
                            string.Format("El elemento HorasExtra no debe existir ya que la clave expresada en el atributo TipoPercepcion <{0}> no es 019", ndPercepcion.Attributes["TipoPercepcion"].Value));
                    }
                }
            }
        }

        /// <summary>
        /// Validates the payroll Receptor. It checks catalogue keys and optional attributes,
        /// compares the seniority value with the employment dates, checks TipoRegimen against
        /// TipoContrato and, from the cutoff, against the OtroPago types, and checks bank-account
        /// shape and subcontracting percentages. A missing Receptor element throws at the first
        /// attribute read.
        /// </summary>
        private void validaNominaReceptor(XmlNode ndNomina, int numNdNomina)
        {
            XmlElement ndReceptor = ndNomina["nomina12:Receptor"];
            XElement xeReceptor = ndReceptor.GetXElement();
            int antiguedad = 0;
            // Stays null unless FechaInicioRelLaboral exists; the Antigüedad checks use it to know
            // whether the dates were parsed.
            DateTime? fecha_adj1 = null;
            DateTime fecha_adj2 = new DateTime();

            //Constantes para validaciones
            string[] cladesTipoContratoInicioCon0 = { "01", "02", "03", "04", "05", "06", "07", "08" };
            // TipoContrato 01 to 08 require one of these TipoRegimen keys.
            string[] clavesTipoRegimenInicio02_03_04 = { "02", "03", "04" };
            string[] cladesTipoContratoInicioCon09_10_99 = { "09", "10", "99" };
            // TipoContrato 09, 10 and 99 require one of these keys; other contract keys get no
            // regimen pairing check.
            string[] clavesTipoRegimen05_a_99 = { "05", "06", "07", "08", "09", "10", "11", "12", "13", "99" };

            decimal totalPorcientoTiempo = 0m;
            object temObj;

            // Sum of PorcentajeTiempo over all SubContratacion under Receptor, checked to be
            // exactly 100 at the end when any exist.
            temObj = xeReceptor.XPathEvaluate("sum(.//nomina12:SubContratacion/@PorcentajeTiempo)", nms);
            totalPorcientoTiempo = (temObj == null ? 0M : Convert.ToDecimal(temObj));

            // Flags for OtroPago types 002, 007 and 008, used by the revision-B TipoRegimen rule;
            // all stay false when there is no OtrosPagos.
            bool otrospagosExisteOtro007 = false;
            bool otrospagosExisteOtro008 = false;
            bool otrospagosExisteOtro002 = false;
            // The indexer requires the literal nomina12:OtrosPagos name for the flags to be set.
            if (ndNomina["nomina12:OtrosPagos"] != null)
            {
                XElement xeNodoOtrosPagos = ndNomina["nomina12:OtrosPagos"].GetXElement();
                temObj = xeNodoOtrosPagos.XPathEvaluate("count(./nomina12:OtroPago[@TipoOtroPago='007'])", nms);
                otrospagosExisteOtro007 = (temObj != null && Convert.ToInt16(temObj) > 0);

                temObj = xeNodoOtrosPagos.XPathEvaluate("count(./nomina12:OtroPago[@TipoOtroPago='008'])", nms);
                otrospagosExisteOtro008 = (temObj != null && Convert.ToInt16(temObj) > 0);

                temObj = xeNodoOtrosPagos.XPathEvaluate("count(./nomina12:OtroPago[@TipoOtroPago='002'])", nms);
                otrospagosExisteOtro002 = (temObj != null && Convert.ToInt16(temObj) > 0);
            }

            //Receptor
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoContrato, ndReceptor.Attributes["TipoContrato"].Value))
            {
                // TipoContrato is required, and its value is reused for the regimen pairing and by
                // validaNominaEmisor.
                this.msgError += formaMsgError(
                    "NOM171",
                    string.Format("El valor del atributo Nomina.Receptor.TipoContrato <{0}> no cumple con un valor del catálogo c_TipoContrato",
                        ndReceptor.Attributes["TipoContrato"].Value)
                );
            }

            // TipoJornada, RiesgoPuesto and Banco are optional; each is checked against its
            // catalogue only when present.
            if (ndReceptor.HasAttribute("TipoJornada"))
            {
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoJornada, ndReceptor.Attributes["TipoJornada"].Value))
                {
                    this.msgError += formaMsgError(
                        "NOM172",
                        string.Format("El valor del atributo Nomina.Receptor.TipoJornada <{0}> no cumple con un valor del catálogo c_TipoJornada",
                            ndReceptor.Attributes["TipoJornada"].Value)
                    );
                }
            }

            if (ndReceptor.HasAttribute("FechaInicioRelLaboral"))
            {
                // FechaFinalPago is read only in this branch, so fecha_adj2 keeps its default
                // value when FechaInicioRelLaboral is absent.
                fecha_adj1 = Convert.ToDateTime(ndReceptor.Attributes["FechaInicioRelLaboral"].Value);
                fecha_adj2 = Convert.ToDateTime(ndNomina.Attributes["FechaFinalPago"].Value);
                // Equal dates pass; a start date after FechaFinalPago gives NOM173.
                if (!(fecha_adj1 <= fecha_adj2))
                {
                    this.msgError += formaMsgError(
                        "NOM173",
                        string.Format("El valor del atributo Nomina.Receptor.FechaInicioRelLaboral <{0}> no es menor o igual al atributo a FechaFinalPago <{1}>",
                        fecha_adj1, fecha_adj2)
                    );
                }
            }

            if (ndReceptor.HasAttribute("Antigüedad"))
            {
                // Seniority is accepted in weeks or in years-months-days, and any other shape is
                // reported as NOM225.
                if (ValidaRegex.esAntiguedadEnSemanas(ndReceptor.Attributes["Antigüedad"].Value))
                {
                    // Removes the P and W markers, so "P52W" becomes 52.
                    antiguedad = Convert.ToInt32(ndReceptor.Attributes["Antigüedad"].Value.Replace("P", "").Replace("W", ""));
                    if (fecha_adj1 != null)
                    {
                        // Counts both end days. Example: dates 364 days apart give numDiasTrans
                        // 365 and 365 / 7 = 52 with integer division, so P52W passes and P53W
                        // fails.
                        int numDiasTrans = (fecha_adj2 - Convert.ToDateTime(fecha_adj1)).Days + 1;
                        if (antiguedad > (numDiasTrans / 7))
                        {
                            this.msgError += formaMsgError(
                                "NOM174",
                                string.Format("El valor numerico del atributo Nomina.Receptor.Antigüedad <{0}> no es menor o igual al cociente de (la suma del número de días transcurridos entre la FechaInicioRelLaboral y la FechaFinalPago más uno) dividido entre siete <{1}>",
                                antiguedad, numDiasTrans / 7)
                                );
                        }
                    }
                }
                else if (ValidaRegex.esAntiguedadEnAñosMesesDias(ndReceptor.Attributes["Antigüedad"].Value))
                {
                    if (fecha_adj1 != null)
                    {
                        // The years-months-days text must match diff.ToString() exactly, character
                        // for character.
                        DateDifference diff = new DateDifference(Convert.ToDateTime(fecha_adj1), fecha_adj2);
                        if (ndReceptor.Attributes["Antigüedad"].Value != diff.ToString())
                        {
                            this.msgError += formaMsgError(
                                "NOM175",
                                string.Format("El valor del atributo Nomina.Receptor.Antigüedad <{0}> no cumple con el número de años, meses y días transcurridos entre la FechaInicioRelLaboral y la FechaFinalPago <{1}>",
                                ndReceptor.Attributes["Antigüedad"].Value, diff.ToString())
                                );
                        }
                    }
                }
                else
                    this.msgError += formaMsgError(
                        "NOM225",
                        string.Format("Error No Clasificado: El valor del atributo Nomina.Receptor.Antigüedad <{0}> no cumple con los valores esperados (expresión regular)", ndReceptor.Attributes["Antigüedad"].Value)
                    );
            }

            // The contract pairing and the OtroPago rules run only for a TipoRegimen found in the
            // catalogue; otherwise only NOM176 is added.
            if (consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoRegimen, ndReceptor.Attributes["TipoRegimen"].Value))
            {

                // Example: TipoContrato 01 with TipoRegimen 09 gives NOM177, while 01 with 02
                // passes.
                if (Array.IndexOf(cladesTipoContratoInicioCon0, ndReceptor.Attributes["TipoContrato"].Value) > -1)
                {
                    if (Array.IndexOf(clavesTipoRegimenInicio02_03_04, ndReceptor.Attributes["TipoRegimen"].Value) == -1)
                    {
                        this.msgError += formaMsgError(
                            "NOM177",
                            string.Format("El atributo Nomina.Receptor.TipoRegimen <{0}> no es 02, 03 ó 04 (Para TipoContrato <{1}>)", ndReceptor.Attributes["TipoRegimen"].Value, ndReceptor.Attributes["TipoContrato"].Value)
                        );
                    }
                }
                else if (Array.IndexOf(cladesTipoContratoInicioCon09_10_99, ndReceptor.Attributes["TipoContrato"].Value) > -1)
                {
                    // Example: TipoContrato 99 with TipoRegimen 02 gives NOM178.
                    if (Array.IndexOf(clavesTipoRegimen05_a_99, ndReceptor.Attributes["TipoRegimen"].Value) == -1)
                    {
                        this.msgError += formaMsgError(
                            "NOM178",
                            string.Format("El atributo Nomina.Receptor.TipoRegimen <{0}> no está entre 05 a  99 (Para TipoContrato <{1}>)", ndReceptor.Attributes["TipoRegimen"].Value, ndReceptor.Attributes["TipoContrato"].Value)
                        );
                    }
                }


                // The OtroPago pairing with TipoRegimen applies only to CFDIs issued on or after
                // the cutoff.
                if (fechaEmisionCfdi.Date >= fechaVigorVer12RevB)
                {
                    // For regimen 02, OtroPago 002 is required unless a 007 or 008 is present, in
                    // which case 002 is forbidden.
                    if (ndReceptor.Attributes["TipoRegimen"].Value.ToString() == "02")
                    {
                        // Example: regimen 02 with no OtroPago at all lands here and, lacking 002,
                        // gives NOM226.
                        if (!otrospagosExisteOtro007 && !otrospagosExisteOtro008)
                        {
                            if (!otrospagosExisteOtro002)
                            {
                                this.msgError +=
                                formaMsgError(
                                    "NOM226",
                                    string.Format("El elemento OtroPago no contiene un atributo TipoOtroPago con la clave 002 o se registró junto con otro atributo TipoOtroPago con clave 007 o 008 (TipoRegimen es <02> y no existen elementos OtroPago con valor <007> y <008>)"
                                        , ndReceptor.Attributes["TipoRegimen"].Value)
                                    );
                            }
                        }
                        else if (otrospagosExisteOtro002)
                        {
                            // Example: regimen 02 with OtroPago 007 and 002 together gives NOM226.
                            this.msgError +=
                            formaMsgError(
                                "NOM226",
                                string.Format("El elemento OtroPago no contiene un atributo TipoOtroPago con la clave 002 o se registró junto con otro atributo TipoOtroPago con clave 007 o 008 (TipoRegimen contiene una clave 02)"
                                    , ndReceptor.Attributes["TipoRegimen"].Value)
                                );
                        }
                    }
                    else if ((otrospagosExisteOtro002) || (otrospagosExisteOtro007) || (otrospagosExisteOtro008))
                    {
                        // Any regimen other than 02 may not use 002, 007 or 008. Example: regimen
                        // 09 with OtroPago 002 gives NOM227.
                        this.msgError +=
                            formaMsgError(
                                "NOM227",
                                string.Format("En el atributo TipoOtroPago no deben registrarse las claves 002, 007 o 008 ya que en el atributo TipoRegimen <{0}> no existe la clave 02", ndReceptor.Attributes["TipoRegimen"].Value)
                                );
                    }
                }
            }
            else
            {
                this.msgError += formaMsgError(
                    "NOM176",
                    string.Format("El valor del atributo Nomina.Receptor.TipoRegimen <{0}> no cumple con un valor del catálogo c_TipoRegimen",
                        ndReceptor.Attributes["TipoRegimen"].Value)
                );
            }

            if (ndReceptor.HasAttribute("RiesgoPuesto"))
            {
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_RiesgoPuesto, ndReceptor.Attributes["RiesgoPuesto"].Value))
                {
                    this.msgError += formaMsgError(
                        "NOM179",
                        string.Format("El valor del atributo Nomina.Receptor.RiesgoPuesto <{0}> no cumple con un valor del catálogo c_RiesgoPuesto",
                            ndReceptor.Attributes["RiesgoPuesto"].Value)
                    );
                }
            }

            // PeriodicidadPago is required; validaEncabezadosNomina also compares it with
            // TipoNomina.
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_PeriodicidadPago, ndReceptor.Attributes["PeriodicidadPago"].Value))
            {
                this.msgError += formaMsgError(
                     "NOM180",
                        string.Format("El valor del atributo Nomina.Receptor.PeriodicidadPago <{0}> no cumple con un valor del catálogo c_PeriodicidadPago",
                            ndReceptor.Attributes["PeriodicidadPago"].Value)
                );
            }

            if (ndReceptor.HasAttribute("Banco"))
            {
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Banco, ndReceptor.Attributes["Banco"].Value))
                {
                    this.msgError += formaMsgError(
                        "NOM181",
                        string.Format("El valor del atributo Nomina.Receptor.Banco <{0}> no cumple con un valor del catálogo c_Banco",
                            ndReceptor.Attributes["Banco"].Value
                        ));
                }
            }

            // Account rules depend only on the text length: 10, 11 or 16 need Banco, 18 forbids it
            // and is check-digit tested, and any other length gives NOM182.
            if (ndReceptor.HasAttribute("CuentaBancaria"))
            {
                switch (ndReceptor.Attributes["CuentaBancaria"].Value.Length)
                {
                    case 10:
                    case 11:
                    case 16:
                        if (!ndReceptor.HasAttribute("Banco"))
                        {
                            this.msgError += formaMsgError(
                                "NOM185",
                                string.Format("El atributo Nomina.Receptor.Banco debe existir")
                            );
                        }
                        break;
                    // An 18-character account can add both NOM183 and NOM184.
                    case 18:
                        if (ndReceptor.HasAttribute("Banco"))
                        {
                            this.msgError += formaMsgError(
                                "NOM183",
                                String.Format("El atributo Nomina.Receptor.Banco no debe existir (CuentaBancaria es CLABE)")
                            );
                        }

                        // Called only for 18 characters, which the check-digit routine needs.
                        if (!this.esDigitoControlCorrectoParaClabe(ndReceptor.Attributes["CuentaBancaria"].Value))
                        {
                            this.msgError += formaMsgError(
                                "NOM184",
                                string.Format("Para el atributo Nomina.Receptor.CuentaBancaria <{0}> el dígito de control debe ser correcto cuando ingresan una CLABE", ndReceptor.Attributes["CuentaBancaria"].Value)
                            );
                        }
                        break;
                    default:
                        this.msgError += formaMsgError(
                            "NOM182",
                            string.Format("El atributo CuentaBancaria <{0}> no cumple con la longitud de 10, 11, 16 ó 18 posiciones", ndReceptor.Attributes["CuentaBancaria"].Value)
                        );
                        break;
                }
            }

            // ClaveEntFed is required and checked against the C_Estado catalogue.
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.C_Estado, ndReceptor.Attributes["ClaveEntFed"].Value))
            {
                this.msgError += formaMsgError(
                    "NOM186",
                    string.Format("El valor del atributo Nomina.Receptor.ClaveEntFed <{0}> no cumple con un valor del catálogo de c_Estado",
                        ndReceptor.Attributes["ClaveEntFed"].Value)
                );
            }

            // The RfcLabora and percentage rules apply only when at least one SubContratacion
            // exists.
            if (ndReceptor.SelectNodes("./nomina12:SubContratacion", nms).Count > 0)
            {
                foreach (XmlNode ndSubContratacion in ndReceptor.SelectNodes("./nomina12:SubContratacion", nms))
                {
                    // The two comparisons together add NOM187 only when RfcLabora equals the one
                    // value tested for equality; every other RFC passes.
                    if (ndSubContratacion.Attributes["RfcLabora"].Value != "XEXX010101000" &&
                        ndSubContratacion.Attributes["RfcLabora"].Value == "XAXX010101000")
                    {
                        this.msgError += formaMsgError(
                            "NOM187",
                            string.Format("El valor del atributo Nomina.Receptor.SubContratacion.RfcLabora <{0}> no está en la lista de RFC (l_RFC)", ndSubContratacion.Attributes["RfcLabora"].Value)
                        );
                    }
                }

                // Exact decimal comparison. Example: 60 and 40 pass, while 60 and 30 give 90 and
                // NOM188.
                if (totalPorcientoTiempo != 100M)
                {
                    this.msgError += formaMsgError(
                        "NOM188",
                        string.Format("La suma de los valores registrados en el atributo Nomina.Receptor.SubContratacion.PorcentajeTiempo <{0}> no es igual a 100", totalPorcientoTiempo)
                    );
                }
            }
        }

        /// <summary>
        /// Computes the check digit from the first 17 digits and compares it with the 18th. Input
        /// must be exactly 18 characters: index 17 is read directly and the weight table has 17
        /// entries.
        /// </summary>
        public bool esDigitoControlCorrectoParaClabe(string pClabe)
        {
            char[] caracteres = pClabe.ToCharArray();
            // Weights cycle 3, 7, 1 across the 17 leading positions.
            int[] factores = { 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7 };
            int totalizador = 0;
            int numerooControl = -1;

            for (int i = 0; i < caracteres.Length - 1; i++)
            {
                // Multiplication and % share precedence and group left to right, so each term is
                // (digit × weight) mod 10. Example: digit 9 with weight 7 gives 63 mod 10 = 3.
                totalizador += (int)Char.GetNumericValue(caracteres[i]) * factores[i] % 10;
            }
            totalizador = totalizador % 10;
            // The outer mod maps a sum ending in 0 to check digit 0 instead of 10.
            numerooControl = (10 - totalizador) % 10;

            // Example: "100000000000000007" gives 1 × 3 = 3, then (10 - 3) % 10 = 7, which matches
            // the last digit and returns true; an all-zero number needs 0 as its last digit.
            if ((int)Char.GetNumericValue(caracteres[17]) == numerooControl)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Ties the payroll Emisor to the Receptor. TipoContrato decides whether RegistroPatronal
        /// is required or forbidden; with a RegistroPatronal, five Receptor attributes become
        /// mandatory, and without one they are forbidden. EntidadSNCF amounts are checked against
        /// the Nomina totals.
        /// </summary>
        private void validaNominaEmisor(XmlNode ndNomina, int numNdNomina)
        {
            // The Receptor is read here as well, because TipoContrato drives the RegistroPatronal
            // rule; a missing Receptor throws at the first attribute read.
            XmlElement ndReceptor = ndNomina["nomina12:Receptor"];
            XmlElement ndEmisor = ndNomina["nomina12:Emisor"];
            XmlElement ndEmisorEntSncf = null;
            if (ndEmisor != null) ndEmisorEntSncf = ndEmisor["nomina12:EntidadSNCF"];
            // Absent totals count as 0. Example: TotalPercepciones 1000 and TotalOtrosPagos 50
            // give 1050.
            decimal totPercepMasTotOtros = ((ndNomina as XmlElement).HasAttribute("TotalPercepciones") ? Convert.ToDecimal(ndNomina.Attributes["TotalPercepciones"].Value) : 0) +
                        ((ndNomina as XmlElement).HasAttribute("TotalOtrosPagos") ? Convert.ToDecimal(ndNomina.Attributes["TotalOtrosPagos"].Value) : 0);
            string[] cladesTipoContrato01_a_08 = { "01", "02", "03", "04", "05", "06", "07", "08" };
            string[] cladesTipoContrato09_10_99 = { "09", "10", "99" };
            // Attributes that must exist on Receptor when Emisor has RegistroPatronal, and must
            // not exist when it has none.
            List<string> atribsObligNdRec = new List<string>() { "NumSeguridadSocial", "FechaInicioRelLaboral", "Antigüedad", "RiesgoPuesto", "SalarioDiarioIntegrado" };

            // Contract keys 01 to 08 require an Emisor with RegistroPatronal; a missing Emisor and
            // a missing attribute both give NOM162.
            if (Array.IndexOf(cladesTipoContrato01_a_08, ndReceptor.Attributes["TipoContrato"].Value) > -1)
            {
                if (ndEmisor != null)
                {
                    if (ndEmisor.HasAttribute("RegistroPatronal"))
                    {
                        // Each missing attribute adds its own NOM164 line, so one Receptor can
                        // produce up to five.
                        foreach (string atrib in atribsObligNdRec)
                        {
                            if (!ndReceptor.HasAttribute(atrib))
                            {
                                this.msgError += formaMsgError(
                                    "NOM164",
                                    string.Format("El atributo nomina12:Receptor.{0} debe existir", atrib)
                                );
                            }
                        }
                    }
                    else
                    {
                        this.msgError += formaMsgError(
                            "NOM162",
                            string.Format("El atributo Nomina.Emisor.RegistroPatronal se debe registrar (de acuerdo al TipoContrato)", "")
                        );
                    }
                }
                else
                {
                    this.msgError += formaMsgError(
                        "NOM162",
                        string.Format("El atributo Nomina.Emisor.RegistroPatronal se debe registrar (de acuerdo al TipoContrato)", "")
                    );
                }
            }
            else if (Array.IndexOf(cladesTipoContrato09_10_99, ndReceptor.Attributes["TipoContrato"].Value) > -1)
            {
                // Keys 09, 10 and 99 forbid RegistroPatronal; other keys leave it unchecked.
                if (ndEmisor != null && ndEmisor.HasAttribute("RegistroPatronal"))
                {
                    this.msgError += formaMsgError(
                        "NOM163",
                        string.Format("El atributo Nomina.Emisor.RegistroPatronal no se debe registrar (de acuerdo al TipoContrato)", "")
                    );
                }
            }

            if (ndEmisorEntSncf != null)
            {
                // The IM rule on MontoRecursoPropio applies only when OrigenRecurso is a valid
                // catalogue key; otherwise only NOM167 is added.
                if (consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_OrigenRecurso, ndEmisorEntSncf.Attributes["OrigenRecurso"].Value))
                {
                    // IM requires MontoRecursoPropio, and every other valid key forbids it.
                    if (ndEmisorEntSncf.Attributes["OrigenRecurso"].Value == "IM")
                    {
                        if (!ndEmisorEntSncf.HasAttribute("MontoRecursoPropio"))
                        {
                            this.msgError += formaMsgError(
                                "NOM168",
                                string.Format("El atributo Nomina.Emisor.EntidadSNCF.MontoRecursoPropio debe existir", "")
                            );
                        }
                    }
                    else
                    {
                        if (ndEmisorEntSncf.HasAttribute("MontoRecursoPropio"))
                        {
                            this.msgError += formaMsgError(
                                "NOM169",
                                string.Format("El atributo Nomina.Emisor.EntidadSNCF.MontoRecursoPropio no debe existir", "")
                            );
                        }
                    }
                }
                else
                {
                    this.msgError += formaMsgError(
                        "NOM167",
                        string.Format("El valor del atributo Nomina.Emisor.EntidadSNCF.OrigenRecurso <{0}> no cumple con un valor del catálogo c_OrigenRecurso", ndEmisorEntSncf.Attributes["OrigenRecurso"].Value)
                    );
                }

                // Runs whatever OrigenRecurso is. The amount must be strictly below the totals.
                // Example: 1050 against the 1050 computed above fails, and 1049.99 passes.
                if (ndEmisorEntSncf.HasAttribute("MontoRecursoPropio") && Convert.ToDecimal(ndEmisorEntSncf.Attributes["MontoRecursoPropio"].Value) >= totPercepMasTotOtros)
                {
                    this.msgError += formaMsgError(
                        "NOM170",
                        string.Format("El valor del atributo Nomina.Emisor.EntidadSNCF.MontoRecursoPropio <{0}> no es menor a la suma de los valores de los atributos TotalPercepciones y TotalOtrosPagos <{1}>",
                           ndEmisorEntSncf.Attributes["MontoRecursoPropio"].Value, totPercepMasTotOtros)
                    );
                }
            }

            // Independent of TipoContrato: without RegistroPatronal, each listed attribute present
            // on Receptor adds a NOM225 line. This can follow NOM162 for the same Nomina.
            if (ndEmisor == null || !ndEmisor.HasAttribute("RegistroPatronal"))
            {
                foreach (string atrib in atribsObligNdRec)
                {
                    if (ndReceptor.HasAttribute(atrib))
                    {
                        this.msgError += formaMsgError(
                            "NOM225",
                            string.Format("Error no clasificado: El atributo nomina12:Receptor.{0} NO debe existir", atrib)
                        );
                    }
                }
            }
        }

        /// <summary>
        /// Checks where the Nomina sits, the TipoNomina and PeriodicidadPago pairing, the pay
        /// period dates, and that TotalPercepciones, TotalDeducciones and TotalOtrosPagos exist
        /// exactly when their elements do and equal the sums of their parts.
        /// </summary>
        private void validaEncabezadosNomina(XmlNode ndNomina, int numConsecutivo)
        {
            decimal decTot;
            XmlNode ndNomReceptor = ndNomina["nomina12:Receptor"];
            XmlElement ndNomPercepciones = ndNomina["nomina12:Percepciones"];
            XmlElement ndNomDeducciones = ndNomina["nomina12:Deducciones"];
            XmlNode ndNomOtrosPagos = ndNomina["nomina12:OtrosPagos"];

            // A Nomina inside ComplementoConcepto also fails the next test, so it gets both NOM150
            // lines. These two lines are formatted inline in the same "CODE - text." shape as
            // formaMsgError.
            if (ndNomina.ParentNode.Name == "cfdi:ComplementoConcepto")
                msgError += string.Format("NOM150 - El nodo Nomina <{0}> no se puede utilizar dentro del elemento ComplementoConcepto.{1}", numConsecutivo, vbCrLf);

            if (ndNomina.ParentNode.Name != "cfdi:Complemento")
                msgError += string.Format("NOM150 - El nodo Nomina <{0}> no pertenece al nodo Complemento sino a <{1}>.{2}", numConsecutivo, ndNomina.ParentNode.Name, vbCrLf);

            // At least one of the two totals must be present; the Nomina may carry both.
            if (!(ndNomina as XmlElement).HasAttribute("TotalPercepciones") && !(ndNomina as XmlElement).HasAttribute("TotalOtrosPagos"))
            {
                this.msgError += formaMsgError(
                    "NOM151",
                    string.Format("El nodo Nomina <{0}> no tiene TotalPercepciones y/o TotalOtrosPagos", numConsecutivo)
                 );
            }

            // Only O and E are accepted. O forbids periodicity 99 and E requires it; any other
            // TipoNomina gives NOM152 and skips the periodicity check.
            switch (ndNomina.Attributes["TipoNomina"].Value)
            {
                case "O":
                    if (ndNomReceptor.Attributes["PeriodicidadPago"].Value.ToString() == "99")
                    {
                        this.msgError += formaMsgError(
                            "NOM153",
                            string.Format("El valor del atributo tipo de periodicidad es 99", ndNomReceptor.Attributes["PeriodicidadPago"].Value)
                        );
                    }
                    break;

                case "E":
                    if (ndNomReceptor.Attributes["PeriodicidadPago"].Value != "99")
                    {
                        this.msgError += formaMsgError(
                            "NOM154",
                            string.Format("El valor del atributo tipo de periodicidad <{0}> no es 99", ndNomReceptor.Attributes["PeriodicidadPago"].Value)
                        );
                    }
                    break;

                default:
                    this.msgError += formaMsgError(
                            "NOM152",
                            string.Format("El valor del atributo Nomina.TipoNomina <{0}> no cumple con un valor del catálogo c_TipoNomina.", ndNomina.Attributes["TipoNomina"].Value)
                    );
                    break;
            }

            // Equal dates pass. Both attributes are required, and a missing one throws.
            if (!(Convert.ToDateTime(ndNomina.Attributes["FechaInicialPago"].Value) <= Convert.ToDateTime(ndNomina.Attributes["FechaFinalPago"].Value)))
            {
                this.msgError += formaMsgError(
                        "NOM155",
                        string.Format("El valor del atributo FechaInicialPago <{0}> no es menor o igual al valor del atributo FechaFinalPago <{1}>.",
                        ndNomina.Attributes["FechaInicialPago"].Value, ndNomina.Attributes["FechaFinalPago"].Value)
                );
            }

            // TotalPercepciones without a Percepciones element is reported; the reverse case is
            // handled in the block below.
            if (ndNomPercepciones == null && (ndNomina as XmlElement).HasAttribute("TotalPercepciones"))
            {
                msgError += formaMsgError(
                    "NOM156",
                    string.Format("El atributo Nomina.TotalPercepciones, no debe existir (no existe nodo Percepciones)", "")
                );
            }

            // The expected TotalPercepciones is the sum of the group totals present on
            // Percepciones, with absent ones counting as 0.
            if (ndNomPercepciones != null)
            {
                decTot = 0;
                if (ndNomPercepciones.HasAttribute("TotalSueldos"))
                {
                    decTot += Convert.ToDecimal(ndNomPercepciones.Attributes["TotalSueldos"].Value);
                }

                if (ndNomPercepciones.HasAttribute("TotalSeparacionIndemnizacion"))
                {
                    decTot += Convert.ToDecimal(ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value);
                }

                if (ndNomPercepciones.HasAttribute("TotalJubilacionPensionRetiro"))
                {
                    decTot += Convert.ToDecimal(ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value);
                }

                if ((ndNomina as XmlElement).HasAttribute("TotalPercepciones"))
                {
                    if (Convert.ToDecimal(ndNomina.Attributes["TotalPercepciones"].Value) != decTot)
                    {
                        this.msgError += formaMsgError(
                            "NOM157",
                            string.Format("El valor del atributo TotalPercepciones <{0}> no coincide con la suma TotalSueldos más TotalSeparacionIndemnizacion más TotalJubilacionPensionRetiro del  nodo Percepciones <{1}>",
                                ndNomina.Attributes["TotalPercepciones"].Value, decTot)
                        );
                    }
                }
                else
                {
                    // A Percepciones element without TotalPercepciones is reported under the same
                    // code, with "NULO" in place of the value.
                    this.msgError += formaMsgError(
                        "NOM157",
                        string.Format("El valor del atributo TotalPercepciones <{0}> no coincide con la suma TotalSueldos más TotalSeparacionIndemnizacion más TotalJubilacionPensionRetiro del  nodo Percepciones <{1}>",
                            "NULO", decTot));
                }
            }

            // Same pairing for deductions: TotalDeducciones requires a Deducciones element.
            if (ndNomDeducciones == null && (ndNomina as XmlElement).HasAttribute("TotalDeducciones"))
            {
                msgError += formaMsgError(
                    "NOM158",
                    string.Format("El atributo Nomina.TotalDeducciones, no debe existir (no existe nodo Deducciones)", "")
                 );
            }

            // The expected TotalDeducciones is TotalOtrasDeducciones plus TotalImpuestosRetenidos,
            // with absent ones counting as 0. Example: 300 and 150 require TotalDeducciones 450.
            if (ndNomDeducciones != null)
            {
                decTot = 0;
                if (ndNomDeducciones.HasAttribute("TotalOtrasDeducciones"))
                {
                    decTot += Convert.ToDecimal(ndNomDeducciones.Attributes["TotalOtrasDeducciones"].Value);
                }

                if (ndNomDeducciones.HasAttribute("TotalImpuestosRetenidos"))
                {
                    decTot += Convert.ToDecimal(ndNomDeducciones.Attributes["TotalImpuestosRetenidos"].Value);
                }

                if ((ndNomina as XmlElement).HasAttribute("TotalDeducciones"))
                {
                    if (Convert.ToDecimal(ndNomina.Attributes["TotalDeducciones"].Value) != decTot)
                    {
                        this.msgError += formaMsgError(
                            "NOM159",
                            string.Format("El valor del atributo Nomina.TotalDeducciones <{0}> no coincide con la suma de los atributos TotalOtrasDeducciones más TotalImpuestosRetenidos del elemento Deducciones <{1}>",
                                ndNomina.Attributes["TotalDeducciones"].Value, decTot)
                        );
                    }
                }
                else
                {
                    this.msgError += formaMsgError(
                        "NOM159",
                        string.Format("El valor del atributo Nomina.TotalDeducciones <{0}> no coincide con la suma de los atributos TotalOtrasDeducciones más TotalImpuestosRetenidos del elemento Deducciones <{1}>",
                            "NULO", decTot)
                    );
                }
            }

            // An OtrosPagos element without TotalOtrosPagos is reported; when both exist, the
            // amounts are compared in the next block.
            if (ndNomOtrosPagos != null && !(ndNomina as XmlElement).HasAttribute("TotalOtrosPagos"))
            {
                this.msgError += formaMsgError(
                    "NOM160",
                    "El valor del atributo Nomina.TotalOtrosPagos no está registrado o no coincide con la suma de los atributos Importe de los nodos nomina12:OtrosPagos:OtroPago"
                );
            }

            if (ndNomOtrosPagos != null && (ndNomina as XmlElement).HasAttribute("TotalOtrosPagos"))
            {
                decTot = 0;
                // Evaluated through a navigator on this Nomina, so the .// sum covers only its own
                // OtroPago nodes. Example: Importe 30 and 20 require TotalOtrosPagos 50.
                XPathNavigator xpNavigator = ndNomina.CreateNavigator();
                object obj = xpNavigator.Evaluate("sum(.//nomina12:OtrosPagos/nomina12:OtroPago/@Importe)", nms);
                decTot = (obj == null ? 0M : Convert.ToDecimal(obj));

                if (Convert.ToDecimal(ndNomina.Attributes["TotalOtrosPagos"].Value) != decTot)
                {
                    this.msgError += formaMsgError(
                        "NOM160",
                        string.Format("El valor del atributo Nomina.TotalOtrosPagos <{0}> no coincide con la suma de los atributos Importe de los nodos nomina12:OtrosPagos:OtroPago <{1}>",
                            ndNomina.Attributes["TotalOtrosPagos"].Value, decTot)
                    );
                }
            }
        }

        /// <summary>
        /// The Comprobante-level Impuestos rule is opposite for the two versions: 3.2 needs an
        /// empty element, and 3.3 forbids it.
        /// </summary>
        private void validaNodosImpuestos()
        {
            XmlNode ndImpuestos = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms);

            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    // For 3.2, a missing element, any child, any attribute or any text all give
                    // NOM131.
                    if (ndImpuestos == null || ndImpuestos.HasChildNodes || ndImpuestos.Attributes.Count > 0 || ndImpuestos.InnerText.Length > 0)
                    {
                        msgError += formaMsgError(
                            "NOM131",
                            string.Format("El nodo cfdi:Comprobante.Impuestos no cumple la estructura", vbCrLf)
                        );
                    }
                    break;

                case versionCFDI.CFDI3_3:
                    // For 3.3, mere presence fails, even with no content.
                    if (ndImpuestos != null)
                    {
                        msgError += formaMsgError(
                            "NOM149",
                            string.Format("El nodo Comprobante.Impuestos no se debe registrar", "")
                        );
                    }
                    break;
            }
        }

        /// <summary>
        /// Requires exactly one childless Concepto. It checks the version-specific forbidden
        /// attributes and fixed values, then compares ValorUnitario and Importe with
        /// TotalPercepciones plus TotalOtrosPagos, and for 3.3 compares Descuento with
        /// TotalDeducciones.
        /// </summary>
        private void validaNodosConcepto()
        {
            // Each entry holds an attribute name, its required value and the code reported on
            // mismatch.
            List<string[]> atribsOb = new List<string[]>();
            List<string> atribsProhi = new List<string>();
            string atribValorUnitario = "";
            string atribImporte = "";
            XmlNodeList ndsConceptos = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms);
            decimal? concepDescuento = null;

            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    // 3.2 uses lowercase attribute names, so these lists must match that casing
                    // exactly.
                    atribsOb.Add(new string[] { "cantidad", "1", "NOM126" });
                    atribsOb.Add(new string[] { "unidad", "ACT", "NOM127" });
                    atribsOb.Add(new string[] { "descripcion", "Pago de nómina", "NOM128" });
                    atribsProhi.Add("noIdentificacion");
                    atribValorUnitario = "valorUnitario";
                    atribImporte = "importe";
                    break;
                case versionCFDI.CFDI3_3:
                    // 3.3 lists differ in names and codes, and also forbid Unidad.
                    atribsOb.Add(new string[] { "ClaveProdServ", "84111505", "NOM140" });
                    atribsOb.Add(new string[] { "Cantidad", "1", "NOM142" });
                    atribsOb.Add(new string[] { "ClaveUnidad", "ACT", "NOM143" });
                    atribsOb.Add(new string[] { "Descripcion", "Pago de nómina", "NOM145" });
                    atribsProhi.Add("NoIdentificacion");
                    atribsProhi.Add("Unidad");
                    atribValorUnitario = "ValorUnitario";
                    atribImporte = "Importe";
                    break;
            }

            // More than one Concepto, none, or one with child elements gives a single message and
            // stops here, so none of the attribute checks below run.
            if (ndsConceptos == null || ndsConceptos.Count == 0 || ndsConceptos.Count > 1 || ndsConceptos[0].HasChildNodes)
            {
                msgError += formaMsgError(
                    version == versionCFDI.CFDI3_2 ? "NOM124" : "NOM139",
                    string.Format("El nodo concepto solo debe existir uno, sin elementos hijo", "")
                );
                return;
            }

            foreach (string atribProh in atribsProhi)
            {
                if ((ndsConceptos[0] as XmlElement).HasAttribute(atribProh))
                {
                    // Codes come from the attribute name: NoIdentificacion gives NOM141, Unidad
                    // gives NOM144, and the 3.2 lowercase noIdentificacion falls through to
                    // NOM125.
                    msgError += formaMsgError(
                        atribProh == "NoIdentificacion" ? "NOM141" : atribProh == "Unidad" ? "NOM144" : "NOM125",
                        string.Format("El atributo {0} no debe existir", atribProh)
                    );
                }
            }

            foreach (string[] atribOblig in atribsOb)
            {
                // Values are compared as exact strings, so "1.0" for Cantidad fails; a missing
                // required attribute throws.
                if (ndsConceptos[0].Attributes[atribOblig[0]].Value != atribOblig[1])
                {
                    msgError += formaMsgError(
                        atribOblig[2],
                        string.Format("El atributo cfdi:Comprobante.Conceptos.Concepto.{0} <{2}> no tiene el valor = <{1}>", atribOblig[0], atribOblig[1], ndsConceptos[0].Attributes[atribOblig[0]].Value)
                    );
                }
            }

            // Both sums cover every Nomina. Example: TotalPercepciones 1000 and TotalOtrosPagos 50
            // require ValorUnitario 1050.
            if (Convert.ToDecimal(ndsConceptos[0].Attributes[atribValorUnitario].Value) != (nomTotPercepciones + nomTotOtrosPagos))
            {
                msgError += formaMsgError(
                    version == versionCFDI.CFDI3_2 ? "NOM129" : "NOM146",
                    string.Format("El valor del atributo.cfdi:Comprobante.Conceptos.Concepto.{1} <{2}> no coincide con la suma TotalPercepciones más TotalOtrosPagos <{3}>", vbCrLf, atribValorUnitario, ndsConceptos[0].Attributes[atribValorUnitario].Value, (nomTotPercepciones + nomTotOtrosPagos))
                );
            }

            // Importe must equal the same 1050 in that example.
            if (Convert.ToDecimal(ndsConceptos[0].Attributes[atribImporte].Value) != (nomTotPercepciones + nomTotOtrosPagos))
            {
                msgError += formaMsgError(
                    version == versionCFDI.CFDI3_2 ? "NOM130" : "NOM147",
                    string.Format("El valor del atributo.cfdi:Comprobante.Conceptos.Concepto.{1} <{2}> no coincide con la suma TotalPercepciones más TotalOtrosPagos <{3}>", vbCrLf, atribImporte, ndsConceptos[0].Attributes[atribImporte].Value, (nomTotPercepciones + nomTotOtrosPagos))
                );
            }

            // The Descuento rule exists only for 3.3; for 3.2 the root descuento is checked in
            // validaNodoComprobante instead.
            if (version == versionCFDI.CFDI3_3)
            {
                if ((ndsConceptos[0] as XmlElement).HasAttribute("Descuento"))
                {
                    concepDescuento = Convert.ToDecimal(ndsConceptos[0].Attributes["Descuento"].Value);
                }
                else
                {
                    concepDescuento = null;
                }

                // Nullable comparison: a missing Descuento passes only when no Nomina has
                // TotalDeducciones, and Descuento "0" against null gives NOM148.
                if (concepDescuento != nomTotDeducciones)
                {
                    msgError += formaMsgError(
                        "NOM148",
                        string.Format("El valor del atributo Comprobante.Conceptos.Concepto.Descuento <{0}> no es igual a el valor del campo Nomina12:TotalDeducciones <{1}>", concepDescuento, nomTotDeducciones)
                    );
                }
            }
        }

        /// <summary>
        /// Applies Receptor rules on the main CFDI: the RFC length, the Domicilio ban for 3.2, and
        /// for 3.3 the two forbidden attributes and the required UsoCFDI.
        /// </summary>
        private void validaNodoReceptor()
        {
            string atribUsoCfdi = "";
            string atribRfc = "";

            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    atribRfc = "rfc";
                    break;
                case versionCFDI.CFDI3_3:
                    atribRfc = "Rfc";
                    break;
            }

            // XPath ignores the trailing space in the expression. A missing cfdi:Receptor or RFC
            // attribute throws.
            string ReceptorRfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor ", nms).Attributes[atribRfc].Value;
            // Only length is checked. Example: a 12-character RFC gives NOM121 for 3.2 and NOM137
            // for 3.3.
            if (ReceptorRfc.Length != 13)
                msgError += formaMsgError(
                        version == versionCFDI.CFDI3_2 ? "NOM121" : "NOM137",
                        string.Format("El atributo cfdi:Comprobante.Receptor.rfc <{0}> debe ser persona física (13 caracteres)", ReceptorRfc)
                 );

            if (version == versionCFDI.CFDI3_2 && xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor/cfdi:Domicilio", nms) != null)
                msgError += formaMsgError(
                    "NOM123",
                    string.Format("El nodo cfdi:Comprobante.Receptor.Domicilio no debe existir", "")
                );

            // UsoCFDI is required for 3.3, and a missing attribute throws rather than being
            // reported.
            if (version == versionCFDI.CFDI3_3)
            {
                atribUsoCfdi = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor ", nms).Attributes["UsoCFDI"].Value;

                if ((xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor ", nms) as XmlElement).HasAttribute("ResidenciaFiscal"))
                {
                    msgError += formaMsgError(
                        "NOM225",
                        String.Format("Error no clasificado. El atributo cfdi:Comprobante.Receptor.ResidenciaFiscal no debe existir", "")
                    );
                }

                if ((xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor ", nms) as XmlElement).HasAttribute("NumRegIdTrib"))
                {
                    msgError += formaMsgError(
                        "NOM225",
                        String.Format("Error no clasificado. El atributo cfdi:Comprobante.Receptor.NumRegIdTrib no debe existir", "")
                    );
                }

                // Exact, case-sensitive comparison with P01.
                if (!atribUsoCfdi.Equals("P01"))
                {
                    msgError += formaMsgError(
                        "NOM225",
                        string.Format("Error no clasificado. El atributo cfdi:Comprobante.Receptor.UsoCFDI <{0}> no tiene el valor <P01>", atribUsoCfdi)
                    );
                }
            }
        }

        /// <summary>
        /// Requires a Curp on the first payroll Emisor when the CFDI Emisor RFC has 13 characters,
        /// and forbids it at 12; other lengths are not checked. For 3.2 it also forbids
        /// DomicilioFiscal and ExpedidoEn and requires exactly one RegimenFiscal.
        /// </summary>
        private void validaNodoEmisor()
        {
            string strEmisorRfc = "";
            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    strEmisorRfc = "rfc";
                    break;
                case versionCFDI.CFDI3_3:
                    strEmisorRfc = "Rfc";
                    break;
            }

            // Presence flags are computed for both versions but only consulted for 3.2.
            bool tieneDomicilioFiscal = (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor/cfdi:DomicilioFiscal", nms) != null);
            bool tieneExpedidoEn = (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor/cfdi:ExpedidoEn", nms) != null);
            int nodosEmisoRegimenFiscal = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Emisor/cfdi:RegimenFiscal ", nms).Count;
            // Attribute casing follows the version, as chosen above.
            string emisorRfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes[strEmisorRfc].Value;
            // SelectSingleNode takes the first Nomina under Complemento, so with several Nomina
            // only the first Emisor's Curp is checked.
            XmlNode ndNomEmi = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Emisor", nms);
            // Null when there is no payroll Emisor or no Curp attribute, so both cases count as
            // "no Curp" below.
            string emisorCurp = (ndNomEmi == null ? null : ((ndNomEmi as XmlElement).HasAttribute("Curp") ? ndNomEmi.Attributes["Curp"].Value : null));

            string emisorRecimenFiscal = "";
            if (nodosEmisoRegimenFiscal > 0)
                emisorRecimenFiscal = xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Emisor/cfdi:RegimenFiscal ", nms)[0].Attributes["Regimen"].Value;

            switch (emisorRfc.Length)
            {
                // A 12-character RFC with any Curp, even an empty one, fails.
                case 12:
                    if (emisorCurp != null)
                        msgError += formaMsgError(
                            version == versionCFDI.CFDI3_2 ? "NOM113" : "NOM135",
                            string.Format("El atributo Nomina12:Emisor:Curp <{1}> no aplica para persona moral <{0}>", emisorRfc, emisorCurp)
                        );
                    break;

                // For a 13-character RFC, an empty Curp fails just like a missing one.
                case 13:
                    if (string.IsNullOrEmpty(emisorCurp))
                        msgError += formaMsgError(
                            version == versionCFDI.CFDI3_2 ? "NOM114" : "NOM136",
                            string.Format("El atributo Nomina12:Emisor:Curp debe aplicar para persona fisica <{0}>", emisorRfc)
                         );
                    break;
            }

            if (version == versionCFDI.CFDI3_2)
            {
                if (tieneDomicilioFiscal)
                    msgError += formaMsgError(
                        "NOM116",
                        string.Format("El elemento DomicilioFiscal no debe existir", "")
                    );

                if (tieneExpedidoEn)
                    msgError += formaMsgError(
                        "NOM116",
                        string.Format("El elemento ExpedidoEn no debe existir", "")
                    );

                // Zero and two or more RegimenFiscal nodes both give NOM117, and the message shows
                // the count.
                if (nodosEmisoRegimenFiscal != 1)
                    msgError += formaMsgError(
                        "NOM117",
                        string.Format("Solo debe existir un solo nodo RegimenFiscal. (Existen {0} nodos)", nodosEmisoRegimenFiscal)
                    );
            }
        }

        /// <summary>
        /// Applies root-level rules. For 3.2 it checks the fecha and noCertificado formats,
        /// metodoDePago NA, TipoCambio 1, and subTotal, descuento and total against the payroll
        /// sums, plus egreso, LugarExpedicion, formaDePago and the forbidden attributes. For 3.3 it
        /// checks FormaPago 99, TipoDeComprobante N and MetodoPago PUE. Moneda MXN applies to both.
        /// </summary>
        private void validaNodoComprobante()
        {
            // Root attributes that 3.2 forbids, each adding its own NOM112 line.
            List<string> atribsProhi = new List<string>() { "motivoDescuento", "NumCtaPago", "condicionesDePago", "SerieFolioFiscalOrig", "FechaFolioFiscalOrig", "MontoFolioFiscalOrig" };
            string comprbanteFecha = null;
            string ComprobanteMetodoPago = null;
            string comprobanteNoCertificado = null;
            // Read with the capitalised name for both versions.
            string comprobanteMoneda = xmlCfdi.DocumentElement.HasAttribute("Moneda") ? xmlCfdi.DocumentElement.Attributes["Moneda"].Value : null;
            string comprSolicitudTipoCambio = null;
            decimal comprobanteSubtotal = 0;
            decimal? comprobanteDescuento = null;
            decimal comprobanteTotal = 0;
            string comprobanteTipoComprobante = "";
            string comprobanteLugarExpedidoEn = null;
            string comprObFrmPago = null;
            string FormaPago = null;

            // Se realizan validaciones en función a la versión:
            switch (version)
            {
                // 3.2 reads these as required attributes, so any missing one throws before the
                // rules below run; TipoCambio and descuento are optional.
                case versionCFDI.CFDI3_2:
                    comprobanteTipoComprobante = xmlCfdi.DocumentElement.Attributes["tipoDeComprobante"].Value;
                    comprbanteFecha = xmlCfdi.DocumentElement.Attributes["fecha"].Value;
                    ComprobanteMetodoPago = xmlCfdi.DocumentElement.Attributes["metodoDePago"].Value;
                    comprobanteNoCertificado = xmlCfdi.DocumentElement.Attributes["noCertificado"].Value;
                    comprSolicitudTipoCambio = xmlCfdi.DocumentElement.HasAttribute("TipoCambio") ? xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value : null;
                    comprobanteSubtotal = Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["subTotal"].Value);
                    comprobanteDescuento = (xmlCfdi.DocumentElement.HasAttribute("descuento") ? (decimal?)Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["descuento"].Value) : null);
                    comprobanteTotal = Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["total"].Value);
                    comprobanteLugarExpedidoEn = xmlCfdi.DocumentElement.Attributes["LugarExpedicion"].Value;
                    comprObFrmPago = xmlCfdi.DocumentElement.Attributes["formaDePago"].Value;
                    break;
                // 3.3 reads only the type and the optional MetodoPago; the other 3.2 fields stay
                // unset.
                case versionCFDI.CFDI3_3:
                    comprobanteTipoComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
                    if (xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
                        ComprobanteMetodoPago = xmlCfdi.DocumentElement.Attributes["MetodoPago"].Value;
                    break;
            }

            FormaPago = (xmlCfdi.DocumentElement.HasAttribute("FormaPago") ? xmlCfdi.DocumentElement.Attributes["FormaPago"].Value : null);

            switch (version)
            {
                case versionCFDI.CFDI3_2:
                    // The pattern in the message is a copy for display only; the test itself is in
                    // ValidaRegex.
                    if (!ValidaRegex.esFechaEmisionValidaPara3_2(comprbanteFecha))
                        msgError += formaMsgError(
                            "NOM101",
                            string.Format("El atributo fecha <{1}> no cumple con el patrón requerido <{0}>",
                                @"(20[1-9][0-9])-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])",
                            comprbanteFecha)
                        );

                    if (!ComprobanteMetodoPago.Equals("NA"))
                        msgError += formaMsgError(
                            "NOM102",
                            string.Format("El atributo metodoDePago <{0}> debe tener el valor <NA>", ComprobanteMetodoPago)
                        );

                    if (!ValidaRegex.esNoCertificadoValido(comprobanteNoCertificado))
                        msgError += formaMsgError(
                            "NOM103",
                            string.Format("El atributo noCertificado <{0}> no cumple con el patron requerido <{1}>", comprobanteNoCertificado, @"[0-9]{20}")
                        );

                    // An absent TipoCambio passes, and only a present value other than the exact
                    // text "1" fails.
                    if ((comprSolicitudTipoCambio != null) && comprSolicitudTipoCambio != "1")
                    {
                        msgError += formaMsgError(
                            "NOM105",
                            string.Format("El atributo Tipo de Cambio <{0}> no tiene el valor <1>", comprSolicitudTipoCambio)
                        );
                    }

                    // Example: TotalPercepciones 1000 and TotalOtrosPagos 50 require subTotal
                    // 1050.
                    if (comprobanteSubtotal != (nomTotPercepciones + nomTotOtrosPagos))
                    {
                        msgError += formaMsgError(
                            "NOM106",
                            string.Format("El valor del atributo subTotal <{0}> no coincide con la suma de Nomina12:TotalPercepciones más Nomina12:TotalOtrosPagos <{1}>",
                                comprobanteSubtotal, nomTotPercepciones + nomTotOtrosPagos)
                        );
                    }

                    // Nullable comparison again: descuento may be absent only when no Nomina has
                    // TotalDeducciones.
                    if (comprobanteDescuento != nomTotDeducciones)
                    {
                        msgError += formaMsgError(
                            "NOM107",
                            string.Format("El valor de descuento <{0}> no es igual a Nomina12:TotalDeducciones <{1}>", comprobanteDescuento, nomTotDeducciones)
                        );
                    }

                    // The total is compared only when its text passes the format test; otherwise
                    // only NOM108 is added.
                    if (ValidaRegex.esTotalFormatoValido(comprobanteTotal.ToString()))
                    {
                        // Missing deductions count as 0. Example: 1000 + 50 - 200 requires total
                        // 850.
                        if (comprobanteTotal != ((nomTotPercepciones + nomTotOtrosPagos) - (nomTotDeducciones == null ? 0m : (decimal)nomTotDeducciones)))
                        {
                            this.msgError += formaMsgError("NOM109",
                                string.Format("El valor del atributo total <{0}> no coincide con la suma Nomina12:TotalPercepciones más Nomina12:TotalOtrosPagos.menos Nomina12:TotalDeducciones <{1}>",
                                    comprobanteTotal, (nomTotPercepciones + nomTotOtrosPagos) - (nomTotDeducciones == null ? 0m : (decimal)nomTotDeducciones))
                            );
                        }
                    }
                    else
                    {
                        msgError += formaMsgError(
                            "NOM108",
                            string.Format("El atributo total <{0}> no cumple con el patron requerido {1}", comprobanteTotal, @"[0-9]{1,18}(.[0-9]{1,2})?")
                        );
                    }

                    // Compared case-sensitively, so "Egreso" fails.
                    if (comprobanteTipoComprobante != "egreso")
                    {
                        msgError += formaMsgError(
                            "NOM110",
                            string.Format("El atributo tipoDeComprobante <{0}> no tiene el valor = <egreso>", comprobanteTipoComprobante)
                        );
                    }

                    if (!ValidaRegex.esLugarExpedicionValido(comprobanteLugarExpedidoEn))
                    {
                        msgError += formaMsgError(
                            "NOM111",
                            string.Format("El valor del atributo LugarExpedicion <{1}> no cumple con un valor del catálogo c_CodigoPostal", @"[0-9]{5}", comprobanteLugarExpedidoEn)
                        );
                    }

                    // formaDePago must equal the exact text, accents included.
                    if (comprObFrmPago != "En una sola exhibición")
                    {
                        msgError += formaMsgError(
                            "NOM225",
                            string.Format("El valor del atributo formaDePago <{0}> no tiene el valor <En una sola exhibición>", comprObFrmPago)
                        );
                    }

                    foreach (string atribProhi in atribsProhi)
                    {
                        if (xmlCfdi.DocumentElement.HasAttribute(atribProhi))
                        {
                            msgError += formaMsgError(
                                "NOM112",
                                string.Format("El atributo {0} no debe existir", atribProhi)
                            );
                        }
                    }
                    break;

                case versionCFDI.CFDI3_3:
                    // A missing FormaPago is null here, which also fails and prints as an empty
                    // value.
                    if (FormaPago != "99")
                    {
                        msgError += formaMsgError(
                            "NOM133",
                            string.Format("El atributo FormaPago <{0}> no tiene el valor <99>", FormaPago)
                        );
                    }

                    if (comprobanteTipoComprobante != "N")
                    {
                        msgError += formaMsgError(
                            "NOM134",
                            string.Format("El atributo TipoDeComprobante <{0}> no tiene el valor =  <N> (Nómina) ", comprobanteTipoComprobante)
                        );
                    }
                    // A missing MetodoPago is reported as "NULO" instead of throwing.
                    if (ComprobanteMetodoPago == null || !ComprobanteMetodoPago.Equals("PUE"))
                    {
                        msgError += formaMsgError(
                            "NOM225",
                            string.Format("Error no clasificado. El atributo MetodoPago <{0}> debe tener el valor <PUE>", ComprobanteMetodoPago == null ? "NULO" : ComprobanteMetodoPago)
                        );
                    }
                    break;
            }

            // A missing Moneda is reported as "NULO"; the code differs by version.
            if (comprobanteMoneda == null || !comprobanteMoneda.Equals("MXN"))
            {
                msgError += formaMsgError(
                    version == versionCFDI.CFDI3_2 ? "NOM104" : "NOM132",
                    string.Format("El atributo Moneda <{0}> debe tener el valor <MXN>", comprobanteMoneda == null ? "NULO" : comprobanteMoneda)
                );
            }
        }

        /// <summary>
        /// Fills the three total fields from every Nomina directly under cfdi:Complemento, so later
        /// checks compare the CFDI amounts with the combined payroll totals. Nomina placed
        /// elsewhere are not summed.
        /// </summary>
        private void obtenDatosGeneralesCFDI()
        {
            // A LINQ copy of the document is loaded so XPathEvaluate can return numeric sums
            // directly.
            XDocument xdocument = XDocument.Load(new XmlNodeReader(xmlCfdi));
            // sum() over no matches gives 0, so a CFDI without TotalPercepciones yields 0 rather
            // than null.
            object obj = xdocument.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/@TotalPercepciones)", nms);

            nomTotPercepciones = (obj == null ? 0M : Convert.ToDecimal(obj));

            nomTotDeducciones = null;
            // Counted first so that "no Nomina has TotalDeducciones" leaves the field null instead
            // of 0, which the Descuento and descuento comparisons rely on.
            obj = xdocument.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina[@TotalDeducciones])", nms);

            if (obj != null && Convert.ToInt16(obj) > 0)
            {
                // Once at least one Nomina has the attribute, the sum covers only those that do.
                // Example: one Nomina with 100 and one without gives 100.
                obj = xdocument.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/@TotalDeducciones)", nms);
                nomTotDeducciones = (obj == null ? null : (decimal?)Convert.ToDecimal(obj));
            }
            // Like TotalPercepciones, an absent TotalOtrosPagos sums to 0.
            obj = xdocument.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/@TotalOtrosPagos)", nms);
            nomTotOtrosPagos = (obj == null ? 0M : Convert.ToDecimal(obj));
        }

        /// <summary>
        /// Formats one message line. Every rule method appends the result to msgError, so the final
        /// text is one line per failure in the order the rules ran.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            string sMensaje = "";
            // Example: code NOM216 with its description becomes "NOM216 -
            // Nomina.Deducciones.Deduccion.Importe <0> no es mayor que cero." followed by the line
            // terminator.
            sMensaje = string.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
            return sMensaje;
        }
    }
}
