/*
 * Checks a CFDI 4.0 payroll invoice and its nomina12 complement against numbered rules (NOM1 to
 * NOM109), and gathers every failed rule into one message string instead of stopping at the first
 * failure. The constructor reads the version and issue date, builds two catalog lookup objects,
 * and registers the XPath prefixes. The caller then runs esComprobanteNominaValidoReglasSAT. That
 * method first caches the payroll totals that the Concepto checks need, then validates the invoice
 * header, related CFDIs, issuer, recipient, concept and taxes, and finally each Nomina node with
 * its issuer, recipient, earnings, deductions, other payments and incapacities. All validators
 * share the document, the namespace manager and the msgError accumulator.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using MiteRia.Utils;
using MiteRia.Extensiones;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// One instance validates one XmlDocument. Call the constructor, then
    /// esComprobanteNominaValidoReglasSAT. Each check appends to the shared msgError field, and
    /// many checks read required attributes straight through Attributes[...].Value, so an absent
    /// required attribute raises an exception instead of producing a rule message.
    /// </summary>
    public class ValidaNomina12RevC
    {
        /// <summary>
        /// Separator appended after every formatted rule message, so a caller can split the result
        /// into one line per failed rule.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Set by the constructor. The enum has a single member, so only documents whose Version
        /// attribute is exactly "4.0" reach this assignment.
        /// </summary>
        private versionCFDI version;
        private enum versionCFDI
        {
            CFDI4_0
        }
        /// <summary>
        /// The invoice under validation. Every validator reads it, and none changes it.
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// Maps the prefixes "cfdi" and "nomina12" for every XPath query. Lookups such as
        /// node["nomina12:Receptor"] and ParentNode.Name comparisons use the literal qualified name
        /// instead, so they match only when the document itself uses these exact prefixes.
        /// </summary>
        private XmlNamespaceManager nms;
        /// <summary>
        /// Accumulator for formatted rule failures. An empty string means no rule failed. It is
        /// reset at the start of each validation run.
        /// </summary>
        private string msgError = "";
        /// <summary>
        /// Sum of TotalPercepciones over all Nomina nodes under Complemento.
        /// obtenDatosGeneralesCFDI fills it, and validaNodosConcepto compares it against the
        /// Concepto amounts.
        /// </summary>
        private decimal nomTotPercepciones = 0;
        private decimal nomTotOtrosPagos = 0;
        /// <summary>
        /// Null when no Nomina carries TotalDeducciones. Otherwise it holds their sum. The null
        /// state matters: validaNodosConcepto then requires Concepto.Descuento to be absent too.
        /// </summary>
        private Decimal? nomTotDeducciones = default(Decimal?);
        /// <summary>
        /// Catalog lookup used for most c_ catalogs (contract, regime, perception, deduction and
        /// others). It is built with the connection string and the invoice issue date.
        /// </summary>
        private DAL.CatalogosBdSat_DAL consultaCatSat;
        /// <summary>
        /// Second catalog lookup, used here only for the state-key check on Receptor.ClaveEntFed.
        /// </summary>
        private DAL.Catalogos40BdSAT_DAL consultaCatSat40;
        private DateTime fechaEmisionCfdi = default(DateTime);

        /// <summary>
        /// Fails fast with an exception on a null or empty document, a missing connection string, a
        /// missing Version attribute or any version other than "4.0". After that, rule failures are
        /// reported only through the message string.
        /// </summary>
        public ValidaNomina12RevC(XmlDocument xml, string pCadConex)
        {
            string strVersion = "";

            msgError = "";

            // InnerXml.Length == 0 covers a document that was created but never loaded. The null
            // test must come first, because the other two expressions dereference xml.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }
            else if (xml.DocumentElement.HasAttribute("Version"))
            {
                strVersion = xml.DocumentElement.Attributes["Version"].Value;
            }
            else
            {
                throw new Exception("Imposible determinar la versión del CFDI.");
            }

            // The root Fecha attribute is required here, since it is read without a presence
            // check. Its date is passed to both catalog objects so that lookups can depend on the
            // issue date.
            fechaEmisionCfdi = Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value);
            consultaCatSat = new DAL.CatalogosBdSat_DAL(pCadConex, fechaEmisionCfdi);
            consultaCatSat40 = new DAL.Catalogos40BdSAT_DAL(pCadConex, fechaEmisionCfdi);
            xmlCfdi = xml;

            // This runs after the catalog objects are built, so an unsupported version still
            // constructs them before the exception is thrown.
            switch (strVersion)
            {
                case "4.0":
                    version = versionCFDI.CFDI4_0;
                    break;
                default:
                    throw new Exception("Version de CFDI no implementada");
            }

            // Must run after xmlCfdi is assigned, because the manager is created from that
            // document's NameTable.
            getXmlNamespaceManager();
        }

        /// <summary>
        /// Registers the two namespace URIs under the prefixes that all XPath expressions in this
        /// class use. The document may use different prefixes for XPath purposes, but not for the
        /// name-based lookups.
        /// </summary>
        private void getXmlNamespaceManager()
        {
            nms = new XmlNamespaceManager(this.xmlCfdi.NameTable);
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
            nms.AddNamespace("nomina12", "http://www.sat.gob.mx/nomina12");
        }

        /// <summary>
        /// Runs every check in a fixed order and returns true only when none of them appended a
        /// message. The text of all failures goes back through strMsgError, each entry formatted as
        /// "CODE - text." plus a line break.
        /// </summary>
        public bool esComprobanteNominaValidoReglasSAT(ref string strMsgError)
        {

            msgError = "";

            // Must precede validaNodosConcepto, which compares Concepto amounts against the totals
            // cached here. Running it first on each call also refreshes the cache if the same
            // instance is reused.
            obtenDatosGeneralesCFDI();
            validaNodoComprobante();
            validaNodoCfdiRelacionados();
            validaNodoEmisor();
            validaNodoReceptor();
            validaNodosConcepto();
            validaNodosImpuestos();
            validaNdsNomina();

            // The full accumulated text is returned even when it is empty. In that case the
            // boolean result is true.
            strMsgError = msgError;
            return (msgError == "");

        }

        /// <summary>
        /// Selects Nomina nodes anywhere in the document, numbers them from 1 for the messages, and
        /// runs the per-Nomina validators in order. Optional sections are validated only when they
        /// are present.
        /// </summary>
        private void validaNdsNomina()
        {
            // The descendant axis also catches a Nomina placed somewhere other than Complemento,
            // so validaEncabezadosNomina can report its wrong parent.
            XmlNodeList ndsNomina = this.xmlCfdi.DocumentElement.SelectNodes("//nomina12:Nomina", nms);
            int numNdNomina = 0;

            if (ndsNomina == null || ndsNomina.Count == 0)
            {
                // An invoice without any Nomina gets this single message. None of the per-Nomina
                // rules run in that case.
                msgError += formaMsgError("NOM109", "Error no clasificado. Debe existir al menos 1 complemento Nomina en el comprobante CFDI");
            }
            else
            {
                foreach (XmlNode ndNomina in ndsNomina)
                {
                    // FechaPago is read before any validator runs, so a Nomina without it raises
                    // an exception. The date is later used for the CompensacionSaldosAFavor year
                    // rule.
                    DateTime fechaPago = Convert.ToDateTime(ndNomina.Attributes["FechaPago"].Value);

                    numNdNomina += 1;

                    validaEncabezadosNomina(ndNomina, numNdNomina);
                    validaNominaEmisor(ndNomina, numNdNomina);
                    validaNominaReceptor(ndNomina, numNdNomina);

                    // Requires exactly one Percepciones child. Zero or duplicate Percepciones
                    // nodes skip the earnings rules entirely. Deducciones below follows the same
                    // rule.
                    if (ndNomina.SelectNodes("./nomina12:Percepciones", this.nms).Count == 1)
                    {
                        validaNominaPercepciones(ndNomina, numNdNomina);
                    }

                    if (ndNomina.SelectNodes("./nomina12:Deducciones", this.nms).Count == 1)
                    {
                        validaNominaDeducciones(ndNomina, numNdNomina);
                    }

                    if (ndNomina.SelectNodes("./nomina12:OtrosPagos/nomina12:OtroPago", this.nms).Count >= 1)
                    {
                        foreach (XmlNode ndOtroPago in ndNomina.SelectNodes("./nomina12:OtrosPagos/nomina12:OtroPago", this.nms))
                        {
                            // Every OtroPago gets the payment date and the NumDiasPagados of its
                            // own Nomina. The day count drives the subsidy limit in
                            // validaSubsidioAlEmpleo.
                            validaOtroPago(ndOtroPago, fechaPago, Convert.ToDecimal(ndNomina.Attributes["NumDiasPagados"].Value));
                        }
                    }

                    if (ndNomina.SelectNodes("./nomina12:Incapacidades/nomina12:Incapacidad", this.nms).Count >= 1)
                    {
                        foreach (XmlNode ndIncapacidad in ndNomina.SelectNodes("./nomina12:Incapacidades/nomina12:Incapacidad", this.nms))
                        {
                            validaIncapacidad(ndIncapacidad);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Reports NOM104 when TipoIncapacidad is not a key in the c_TipoIncapacidad catalog.
        /// </summary>
        private void validaIncapacidad(XmlNode ndIncapacidad)
        {
            if (!this.consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoIncapacidad, ndIncapacidad.Attributes["TipoIncapacidad"].Value))
            {
                this.msgError += formaMsgError("NOM104", "El valor del atributo Nomina.Incapacidades.Incapacidad.TipoIncapacidad <" + ndIncapacidad.Attributes["TipoIncapacidad"].Value + "> no cumple con un valor del catálogo de c_TIpoIncapacidad");
            }
        }

        /// <summary>
        /// Checks one OtroPago in this order: catalog key, required child node for types 004 and
        /// 002, sign or cap of Importe, then the child nodes themselves. A single bad OtroPago can
        /// therefore add several messages.
        /// </summary>
        private void validaOtroPago(XmlNode ndOtroPago, DateTime fechaPago, decimal numDiasPagados)
        {
            decimal otroPagoImporte;

            if (!this.consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoOtroPago, ndOtroPago.Attributes["TipoOtroPago"].Value))
            {
                this.msgError += formaMsgError("NOM97", "El valor del atributo Nomina.OtrosPagos.OtroPago.TipoOtroPago <" + ndOtroPago.Attributes["TipoOtroPago"].Value + "> no cumple con un valor del catálogo de c_TipoOtroPago");
            }
            else
            {
                // The child-node requirement is applied only when the type key exists in the
                // catalog. Types other than 004 and 002 need no child.
                switch (ndOtroPago.Attributes["TipoOtroPago"].Value)
                {
                    case "004":
                        if (ndOtroPago["nomina12:CompensacionSaldosAFavor"] == null)
                        {
                            this.msgError += formaMsgError("NOM98", "El nodo CompensacionSaldosAFavor debe existir, ya que el valor de Nomina.OtrosPagos.OtroPago.TipoOtroPago es <004>");
                        }
                        break;
                    case "002":
                        if (ndOtroPago["nomina12:SubsidioAlEmpleo"] == null)
                        {
                            this.msgError += formaMsgError("NOM99", "El nodo SubsidioAlEmpleo debe existir, ya que el valor de Nomina.OtrosPagos.OtroPago.TipoOtroPago es <002>");
                        }
                        break;
                }
            }

            //Compara OtroPago.Importe contra SubsidioAlEmpleo.SubsidioCausado

            otroPagoImporte = Convert.ToDecimal(ndOtroPago.Attributes["Importe"].Value);
            // For type 002 the Importe is capped by the SubsidioCausado of the child node. For
            // every other type it must be strictly positive. For example, 002 with Importe 300 and
            // SubsidioCausado 250 gives NOM107, and 001 with Importe 0 gives NOM100.
            if (ndOtroPago.Attributes["TipoOtroPago"].Value != "002")
            {
                if (!(otroPagoImporte > (decimal)0))
                {
                    this.msgError += formaMsgError("NOM100", "El Importe <" + otroPagoImporte + "> del elemento OtroPago no es mayor que cero (Cuando TipoOtroPago <" + ndOtroPago.Attributes["TipoOtroPago"].Value + "> es diferente a 002)");
                }
            }
            else
            {
                // A 002 without SubsidioAlEmpleo reports NOM107 with "NO EXISTE" in place of the
                // cap. When the type passed the catalog check, NOM99 above is reported as well.
                if (ndOtroPago["nomina12:SubsidioAlEmpleo"] == null)
                {
                    this.msgError += formaMsgError("NOM107", "El Importe <" + otroPagoImporte + "> del elemento OtroPago no es menor o igual que el valor del atributo SubsidioCausado <" + "NO EXISTE" + "> (Cuando TipoOtroPago es 002)");
                }
                else if (otroPagoImporte > Convert.ToDecimal(ndOtroPago["nomina12:SubsidioAlEmpleo"].Attributes["SubsidioCausado"].Value))
                {
                    this.msgError += formaMsgError("NOM107", "El Importe <" + otroPagoImporte + "> del elemento OtroPago no es menor o igual que el valor del atributo SubsidioCausado <" + ndOtroPago["nomina12:SubsidioAlEmpleo"].Attributes["SubsidioCausado"].Value + "> (Cuando TipoOtroPago es 002)");
                }
            }

            // A SubsidioAlEmpleo child is still validated even under the wrong type, after the
            // type mismatch is reported. CompensacionSaldosAFavor below is handled the same way.
            if (ndOtroPago["nomina12:SubsidioAlEmpleo"] != null)
            {
                if (ndOtroPago.Attributes["TipoOtroPago"].Value != "002")
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El nodo SubsidioAlEmpleo debe existir dentro del nodo Nomina.OtrosPagos.OtroPago donde TipoOtroPago sea <002>");
                }
                validaSubsidioAlEmpleo(ndOtroPago["nomina12:SubsidioAlEmpleo"], Convert.ToDecimal(ndOtroPago.Attributes["Importe"].Value), numDiasPagados);
            }

            if (ndOtroPago["nomina12:CompensacionSaldosAFavor"] != null)
            {
                if (ndOtroPago.Attributes["TipoOtroPago"].Value != "004")
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El nodo CompensacionSaldosAFavor debe existir dentro del nodo Nomina.OtrosPagos.OtroPago donde TipoOtroPago sea <004>");
                }
                validaCompensacionSaldosAFavor(ndOtroPago["nomina12:CompensacionSaldosAFavor"], fechaPago);
            }
        }

        /// <summary>
        /// Requires SaldoAFavor &gt;= RemanenteSalFav and checks the Año attribute against the
        /// payment year.
        /// </summary>
        private void validaCompensacionSaldosAFavor(XmlNode ndCompensacion, DateTime fechaPago)
        {
            if (Convert.ToDecimal(ndCompensacion.Attributes["SaldoAFavor"].Value) < Convert.ToDecimal(ndCompensacion.Attributes["RemanenteSalFav"].Value))
            {
                this.msgError += formaMsgError("NOM102", "El valor del atributo Nomina.OtrosPagos.OtroPago.CompensacionSaldosAFavor.SaldoAFavor <" + ndCompensacion.Attributes["SaldoAFavor"].Value + "> no es mayor o igual que el valor del atributo CompensacionSaldosAFavor:RemanenteSalFav <" + ndCompensacion.Attributes["RemanenteSalFav"].Value + ">");
            }

            // A payment in December accepts Año equal to the payment year or the year before. Any
            // other month accepts only the year before. For example, with FechaPago in December of
            // year Y, Año may be Y or Y-1. With FechaPago in June of year Y, only Y-1 passes.
            if (fechaPago.Month == 12)
            {
                if (Convert.ToDecimal(ndCompensacion.Attributes["Año"].Value) != (decimal)fechaPago.Year && Convert.ToDecimal(ndCompensacion.Attributes["Año"].Value) != (decimal)fechaPago.Year - 1)
                {
                    this.msgError += formaMsgError("NOM103", "El valor del atributo Nomina.OtrosPagos.OtroPago.CompensacionSaldosAFavor.Año <" + ndCompensacion.Attributes["Año"].Value + "> no es igual al año inmediato anterior o al año en curso. Favor de considerar el valor del atributo FechaPago <" + fechaPago.ToString("dd/MM/yyyy") + ">");
                }
            }
            else
            {
                if (Convert.ToDecimal(ndCompensacion.Attributes["Año"].Value) != (decimal)fechaPago.Year - 1)
                {
                    this.msgError += formaMsgError("NOM103", "Nomina.OtrosPagos.OtroPago.CompensacionSaldosAFavor.Año <" + ndCompensacion.Attributes["Año"].Value + "> no es igual al año inmediato anterior o al año en curso. Favor de considerar el valor del atributo FechaPago <" + fechaPago.ToString("dd/MM/yyyy") + ">");
                }
            }

        }

        /// <summary>
        /// Caps SubsidioCausado using the Nomina's NumDiasPagados. Up to 31 days, the cap is the
        /// fixed amount 475, reported as NOM101. Beyond 31 days, the cap grows with the day count,
        /// reported as NOM108.
        /// </summary>
        private void validaSubsidioAlEmpleo(XmlNode ndSubsidio, decimal otroPago_Importe, decimal numDiasPagados)
        {
            if (numDiasPagados <= (decimal)31)
            {
                if (Convert.ToDecimal(ndSubsidio.Attributes["SubsidioCausado"].Value) > (decimal)475) //Número de días pagados: Mensual
                {
                    this.msgError += formaMsgError("NOM101", "El valor del atributo Nomina.OtrosPagos.OtroPago.SubsidioAlEmpleo.SubsidioCausado <" + ndSubsidio.Attributes["SubsidioCausado"].Value + "> es mayor al límite permitido. (NumDiasPagados <" + numDiasPagados + ">)");
                }
            }
            else
            {
                // Linear cap for long periods. For example, NumDiasPagados 40 gives 15.63 × 40 =
                // 625.20, so a SubsidioCausado of 630 is reported.
                decimal limite = 15.63M * numDiasPagados;

                if (Convert.ToDecimal(ndSubsidio.Attributes["SubsidioCausado"].Value) > limite)
                {
                    this.msgError += formaMsgError("NOM108", "El valor del atributo Nomina.OtrosPagos.OtroPago.SubsidioAlEmpleo.SubsidioCausado <" + ndSubsidio.Attributes["SubsidioCausado"].Value + "> es mayor al límite permitido (<" + limite + ">) (NumDiasPagados <" + numDiasPagados + ">)");
                }
            }
        }

        /// <summary>
        /// Checks the Deducciones totals against their Deduccion children, the 006 link with
        /// Incapacidades, and then each Deduccion. The counts and sums come from XPath over
        /// XElement views of the nodes.
        /// </summary>
        private void validaNominaDeducciones(XmlNode ndNomina, int numNdNomina)
        {
            XmlNode ndDeducciones = ndNomina["nomina12:Deducciones"];
            // GetXElement supplies an XElement view so that the XPathEvaluate extension can run
            // count() and sum() with the namespace manager.
            System.Xml.Linq.XElement elemDeducciones = ndDeducciones.GetXElement();
            System.Xml.Linq.XElement xeNomina = ndNomina.GetXElement();

            object evalXpath;
            int numDeducc006 = 0;
            decimal? sumDeducc006 = 0.0M;
            decimal? sumIncapacidades = 0.0M;

            // XPath count() and sum() return a number, which is converted here. A sum over an
            // empty node set is 0, so a missing group yields 0 rather than null.
            evalXpath = elemDeducciones.XPathEvaluate("count(./nomina12:Deduccion[@TipoDeduccion='006'])", this.nms);
            numDeducc006 = (evalXpath == null ? 0 : Convert.ToInt16(evalXpath));

            evalXpath = elemDeducciones.XPathEvaluate("sum(./nomina12:Deduccion[(@TipoDeduccion = '006')]/@Importe)", this.nms);
            sumDeducc006 = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            // The sum is taken over all Incapacidad nodes of this Nomina. It is compared with the
            // 006 deductions below, and validaNominaPercepciones computes it separately for the
            // 014 earnings.
            evalXpath = xeNomina.XPathEvaluate("sum(.//nomina12:Incapacidades/nomina12:Incapacidad/@ImporteMonetario)", this.nms);
            sumIncapacidades = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            /* valida suma de attr Deducciones.Deduccion.Importe tipo 002 = attr TotalImpuestosRetenidos */
            if (ndDeducciones.Attributes["TotalImpuestosRetenidos"] != null)
            {
                // TotalImpuestosRetenidos must equal the sum of the 002 deduction amounts. For
                // example, 002 deductions of 100.00 and 50.50 require TotalImpuestosRetenidos =
                // 150.50.
                evalXpath = elemDeducciones.XPathEvaluate("sum(./nomina12:Deduccion[@TipoDeduccion='002']/@Importe)", this.nms);
                decimal? sumDeducImpuestos = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));
                if (Convert.ToDecimal(ndDeducciones.Attributes["TotalImpuestosRetenidos"].Value) != sumDeducImpuestos)
                {
                    this.msgError += formaMsgError("NOM91", "El valor en el atributo Nomina.Deducciones.TotalImpuestosRetenidos <" + ndDeducciones.Attributes["TotalImpuestosRetenidos"].Value + "> no es igual a la suma de los atributos Importe de las deducciones que tienen expresada la clave <002> en el atributo TipoDeduccion <" + sumDeducImpuestos + ">");
                }
            }

            /* attr TotalImpuestosRetenidos existe solo si hay deducciones tipo 002 */
            if (ndDeducciones.SelectNodes("./nomina12:Deduccion[@TipoDeduccion='002']", this.nms).Count == 0)
            {
                // The attribute and the 002 deductions must appear together. Without any 002
                // deduction, the attribute reports NOM92. With a 002 deduction, a missing
                // attribute reports NOM109.
                if (ndDeducciones.Attributes["TotalImpuestosRetenidos"] != null)
                {
                    this.msgError += formaMsgError("NOM92", "El atributo Nomina.Deducciones.TotalImpuestosRetenidos no debe existir ya que no existen deducciones con clave <002> en el atributo TipoDeduccion");
                }
            }
            else
            {
                if (ndDeducciones.Attributes["TotalImpuestosRetenidos"] == null)
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo Nomina.Deducciones.TotalImpuestosRetenidos  debe existir ya que  existen deducciones con clave <002> en el atributo TipoDeduccion");
                }
            }

            /* Sumatoria de Incapacidades.ImporteMonetario contra Importe de Deducciones.Deduccion */
            if (numDeducc006 > 0)
            {
                // Any 006 deduction requires an Incapacidades node in the same Nomina. When that
                // node exists, the 006 amounts must add up to the incapacity ImporteMonetario
                // total.
                if (ndNomina.SelectSingleNode("./nomina12:Incapacidades", this.nms) == null)
                {
                    this.msgError += formaMsgError("NOM94", "Debe existir el elemento Incapacidades ya que la clave expresada en Nomina.Deducciones.Deduccion.TipoDeduccion es 006");

                }
                else
                {
                    // Both sides are sums. For example, 006 deductions of 200 and 100 require the
                    // incapacity ImporteMonetario values to add up to exactly 300.
                    if (sumDeducc006 != sumIncapacidades)
                    {
                        this.msgError += formaMsgError("NOM95", "El atributo Deduccion:Importe <" + sumDeducc006 + "> no es igual a la suma de los nodos Incapacidad:ImporteMonetario <" + sumIncapacidades + "> ya que la clave expresada en Nomina.Deducciones.Deduccion.TipoDeduccion es <006>");

                    }
                }
            }

            /* Valida Catalogos de Nodo Deducciones */
            foreach (XmlNode ndDeduccion in ndDeducciones.SelectNodes("./nomina12:Deduccion", this.nms))
            {
                // Per-deduction checks run after the aggregate ones, so their messages follow the
                // total checks in the output.
                validaDedducion(ndDeduccion);
            }
        }

        /// <summary>
        /// Checks that TipoDeduccion is a c_TipoDeduccion key (NOM93) and that Importe is strictly
        /// greater than zero (NOM96). Both checks always run, independently of each other.
        /// </summary>
        private void validaDedducion(XmlNode ndDeduccion)
        {
            /* Valida attr TipoDeduccion en Catalogos */
            if (!this.consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoDeduccion, ndDeduccion.Attributes["TipoDeduccion"].Value))
            {
                this.msgError += formaMsgError("NOM93", "El valor del atributo Nomina.Deducciones.Deduccion.TipoDeduccion <" + ndDeduccion.Attributes["TipoDeduccion"].Value + "> no cumple con un valor del catálogo de c_TipoDeduccion");
            }

            /* Valida importe un mayor a cero */
            if (Convert.ToDecimal(ndDeduccion.Attributes["Importe"].Value) <= (decimal)0)
            {
                this.msgError += formaMsgError("NOM96", "El atributo Nomina.Deducciones.Deduccion.Importe <" + ndDeduccion.Attributes["Importe"].Value + "> no es mayor que cero");
            }
        }

        /// <summary>
        /// Reconciles the Percepciones subtotals with their Percepcion children by group: ordinary
        /// keys, separation keys 022/023/025 and retirement keys 039/044. It also ties key 014 to
        /// Incapacidades, then validates each Percepcion, its HorasExtra and the
        /// JubilacionPensionRetiro node.
        /// </summary>
        private void validaNominaPercepciones(XmlNode ndNomina, int numNdNomina)
        {
            XmlNode ndPercepciones = ndNomina["nomina12:Percepciones"];
            System.Xml.Linq.XElement elemPercepciones = ndPercepciones.GetXElement();
            System.Xml.Linq.XElement xeNomina = ndNomina.GetXElement();

            Decimal sumTotalGvEx = 0.0M;
            Decimal sumTotals = 0.0M;
            decimal sumaesp_22_23_25 = 0.0M;
            decimal sumaesp_39_44 = 0.0M;
            decimal sumGvExOtros = 0.0M;
            decimal sumGvOtros = 0.0M;
            decimal sumExOtros = 0.0M;
            int otroDif = 0;
            int por_22_23_25 = 0;
            int por_39_44 = 0;
            int para_014 = 0;
            decimal suma_014_GvEx = 0.0M;
            decimal sumIncapacidades = 0.0M;
            object evalXpath;

            // Each of the three subtotals counts as 0 when absent. TotalGravado and TotalExento,
            // by contrast, are read without a presence check.
            sumTotalGvEx += (((XmlElement)ndPercepciones).HasAttribute("TotalSueldos") ? Convert.ToDecimal(ndPercepciones.Attributes["TotalSueldos"].Value) : 0.0M);
            sumTotalGvEx += (((XmlElement)ndPercepciones).HasAttribute("TotalSeparacionIndemnizacion") ? Convert.ToDecimal(ndPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value) : 0.0M);
            sumTotalGvEx += (((XmlElement)ndPercepciones).HasAttribute("TotalJubilacionPensionRetiro") ? Convert.ToDecimal(ndPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value) : 0.0M);

            sumTotals = Convert.ToDecimal(ndPercepciones.Attributes["TotalGravado"].Value) + Convert.ToDecimal(ndPercepciones.Attributes["TotalExento"].Value);

            // Gravado plus Exento over every key outside 022, 023, 025, 039 and 044. This is the
            // amount TotalSueldos must equal. For example, 001 (1000 / 0) and 022 (200 / 300) give
            // 1000 here and 500 for the separation group.
            evalXpath = elemPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion[(@TipoPercepcion != '022') and (@TipoPercepcion != '023') and (@TipoPercepcion != '025') and (@TipoPercepcion != '039') and (@TipoPercepcion != '044')]/@ImporteGravado) + sum(.//nomina12:Percepcion[(@TipoPercepcion != '022') and (@TipoPercepcion != '023') and (@TipoPercepcion != '025') and (@TipoPercepcion != '039') and (@TipoPercepcion != '044')]/@ImporteExento)", this.nms);
            sumGvExOtros = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion[(@TipoPercepcion = '022') or (@TipoPercepcion = '023') or (@TipoPercepcion = '025')]/@ImporteGravado) + sum(.//nomina12:Percepcion[(@TipoPercepcion = '022') or (@TipoPercepcion = '023') or (@TipoPercepcion = '025')]/@ImporteExento)", this.nms);
            sumaesp_22_23_25 = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion[(@TipoPercepcion = '039') or (@TipoPercepcion = '044')]/@ImporteGravado) + sum(.//nomina12:Percepcion[(@TipoPercepcion = '039') or (@TipoPercepcion = '044')]/@ImporteExento)", this.nms);
            sumaesp_39_44 = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion/@ImporteGravado)", this.nms);
            sumGvOtros = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion/@ImporteExento)", this.nms);
            sumExOtros = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            // The counts of each group decide below whether the matching subtotal and child node
            // must exist or must be absent.
            evalXpath = elemPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion != '022') and (@TipoPercepcion != '023') and (@TipoPercepcion != '025') and (@TipoPercepcion != '039') and (@TipoPercepcion != '044')])", this.nms);
            otroDif = (evalXpath == null ? 0 : Convert.ToInt16(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion = '022') or (@TipoPercepcion = '023') or (@TipoPercepcion = '025')])", this.nms);
            por_22_23_25 = (evalXpath == null ? 0 : Convert.ToInt16(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion = '039') or (@TipoPercepcion = '044')])", this.nms);
            por_39_44 = (evalXpath == null ? 0 : Convert.ToInt16(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("count(.//nomina12:Percepcion[(@TipoPercepcion = '014')])", this.nms);
            para_014 = (evalXpath == null ? 0 : Convert.ToInt16(evalXpath));

            evalXpath = elemPercepciones.XPathEvaluate("sum(.//nomina12:Percepcion[(@TipoPercepcion = '014')]/@ImporteGravado) + sum(.//nomina12:Percepcion[(@TipoPercepcion = '014')]/@ImporteExento)", this.nms);
            suma_014_GvEx = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            evalXpath = xeNomina.XPathEvaluate("sum(.//nomina12:Incapacidades/nomina12:Incapacidad/@ImporteMonetario)", this.nms);
            sumIncapacidades = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));


            /* validaciones que marca el SAT para Percepciones */
            if (sumTotalGvEx != sumTotals)
            {
                // Continuing the example, TotalSueldos 1000 plus TotalSeparacionIndemnizacion 500
                // must equal TotalGravado 1200 plus TotalExento 300.
                this.msgError += formaMsgError("NOM69", "La suma de los valores de los atributos TotalSueldos más TotalSeparacionIndemnizacion más TotalJubilacionPensionRetiro <" + sumTotalGvEx + "> no es igual a la suma de los valores de los atributos TotalGravado más TotalExento <" + sumTotals + ">");
            }

            // Each subtotal is compared only when present. Its required presence is enforced
            // separately through the group counts.
            if (ndPercepciones.Attributes["TotalSueldos"] != null && Convert.ToDecimal(ndPercepciones.Attributes["TotalSueldos"].Value) != sumGvExOtros)
            {
                this.msgError += formaMsgError("NOM70", "El valor del atributo Nomina.Percepciones.TotalSueldos <" + ndPercepciones.Attributes["TotalSueldos"].Value + ">, no es igual a la suma de los atributos ImporteGravado e ImporteExento donde la clave expresada en el atributo TipoPercepcion es distinta de 022 Prima por Antigüedad, 023 Pagos por separación, 025 Indemnizaciones, 039 Jubilaciones, pensiones o haberes de retiro en una exhibición y 044 Jubilaciones, pensiones o haberes de retiro en parcialidades <" + sumGvExOtros + ">");
            }

            if (ndPercepciones.Attributes["TotalSeparacionIndemnizacion"] != null && Convert.ToDecimal(ndPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value) != sumaesp_22_23_25)
            {
                this.msgError += formaMsgError("NOM71", "El valor del atributo Nomina.Percepciones.TotalSeparacionIndemnizacion <" + ndPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value + ">, no es igual a la suma de los atributos ImporteGravado e ImporteExento donde la clave en el atributo TipoPercepcion es igual a 022 Prima por Antigüedad, 023 Pagos por separación ó 025 Indemnizaciones <" + sumaesp_22_23_25 + ">");
            }

            if (ndPercepciones.Attributes["TotalJubilacionPensionRetiro"] != null && Convert.ToDecimal(ndPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value) != sumaesp_39_44)
            {
                this.msgError += formaMsgError("NOM72", "El valor del atributo Nomina.Percepciones.TotalJubilacionPensionRetiro <" + ndPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value + ">, no es igual a la suma de los atributos ImporteGravado e importeExento donde la clave expresada en el atributo TipoPercepcion es igual a 039(Jubilaciones, pensiones o haberes de retiro en una exhibición)  ó 044 (Jubilaciones, pensiones o haberes de retiro en parcialidades) <" + sumaesp_39_44 + ">");
            }

            if (Convert.ToDecimal(ndPercepciones.Attributes["TotalGravado"].Value) != sumGvOtros)
            {
                this.msgError += formaMsgError("NOM73", "El valor del atributo Nomina.Percepciones.TotalGravado <" + ndPercepciones.Attributes["TotalGravado"].Value + ">, no es igual a la suma de los atributos ImporteGravado de los nodos Percepcion <" + sumGvOtros + ">");
            }

            if (Convert.ToDecimal(ndPercepciones.Attributes["TotalExento"].Value) != sumExOtros)
            {
                this.msgError += formaMsgError("NOM74", "El valor del atributo Nomina.Percepciones.TotalExento <" + ndPercepciones.Attributes["TotalExento"].Value + ">, no es igual a la suma de los atributos ImporteExento de los nodos Percepcion <" + sumExOtros + ">");
            }

            // Presence rules at the group level. validaPercepcion repeats the NOM77, NOM78 and
            // NOM79 checks for each qualifying Percepcion, so one missing subtotal can add several
            // messages.
            if (otroDif > 0)
            {
                if (ndPercepciones.Attributes["TotalSueldos"] == null)
                {
                    this.msgError += formaMsgError("NOM77", "El atributo TotalSueldos, debe existir. Ya que la clave expresada en TipoPercepcion es distinta de 022, 023, 025, 039 y 044");
                }
            }
            else
            {
                if (ndPercepciones.Attributes["TotalSueldos"] != null)
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo TotalSueldos, no debe existir. Ya que ninguna clave expresada en TipoPercepcion es distinta de 022, 023, 025, 039 y 044");
                }
            }

            // Separation keys need both the TotalSeparacionIndemnizacion attribute and the
            // SeparacionIndemnizacion element. When neither key appears, either one being present
            // reports NOM109.
            if (por_22_23_25 > 0)
            {
                if (ndPercepciones.Attributes["TotalSeparacionIndemnizacion"] == null || ndPercepciones["nomina12:SeparacionIndemnizacion"] == null)
                {
                    this.msgError += formaMsgError("NOM78", "El atributo TotalSeparacionIndemnizacion y el elemento SeparacionIndemnizacion, deben existir, ya que la clave expresada en Nomina.Percepciones.Percepcion.TipoPercepcion es 022 ó 023 ó 025");
                }
            }
            else
            {
                if (ndPercepciones.Attributes["TotalSeparacionIndemnizacion"] != null || ndPercepciones["nomina12:SeparacionIndemnizacion"] != null)
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo TotalSeparacionIndemnizacion y el elemento SeparacionIndemnizacion, no deben existir, ya que ninguna clave expresada en TipoPercepcion es 022 ó 023 ó 025");
                }
            }

            if (por_39_44 > 0)
            {
                if (ndPercepciones.Attributes["TotalJubilacionPensionRetiro"] == null || ndPercepciones["nomina12:JubilacionPensionRetiro"] == null)
                {
                    this.msgError += formaMsgError("NOM79", "El atributo TotalJubilacionPensionRetiro y el elemento JubilacionPensionRetiro debe existir, ya que la clave expresada en el atributo TipoPercepcion es 039 ó 044");
                }
            }
            else
            {
                if (ndPercepciones.Attributes["TotalJubilacionPensionRetiro"] != null || ndPercepciones["nomina12:JubilacionPensionRetiro"] != null)
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo TotalJubilacionPensionRetiro y el elemento JubilacionPensionRetiro no deben existir, ya que ninguna clave expresada en el atributo TipoPercepcion es 039 ó 044");
                }
            }

            // Key 014 ties earnings to incapacities. The 014 Gravado plus Exento total must equal
            // the sum of Incapacidad ImporteMonetario in this Nomina. For example, 014 amounts of
            // 300 and 0 require incapacities adding up to 300.
            if (para_014 > 0)
            {
                if (ndNomina.SelectSingleNode("./nomina12:Incapacidades", this.nms) == null)
                {
                    this.msgError += formaMsgError("NOM86", "El nodo Incapacidades debe existir, ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion es <014>");
                }
                else
                {
                    if (suma_014_GvEx != sumIncapacidades)
                    {
                        this.msgError += formaMsgError("NOM87", "La suma de los campos ImporteMonetario <" + sumIncapacidades + "> no es igual a la suma de los valores ImporteGravado e ImporteExento de la percepción <" + suma_014_GvEx + ">, ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion es <014>");
                    }
                }
            }

            // Per-Percepcion rules run after the aggregate checks. HorasExtra children are
            // catalog-checked for every Percepcion, whatever its key.
            foreach (XmlNode ndPercepcion in ndPercepciones.SelectNodes("./nomina12:Percepcion", this.nms))
            {
                validaPercepcion(ndPercepcion, ndPercepciones);

                foreach (XmlNode ndHorasExtra in ndPercepcion.SelectNodes("./nomina12:HorasExtra", this.nms))
                {
                    validaHorasExtra(ndHorasExtra);
                }
            }

            // Validates the JubilacionPensionRetiro child when it is found.
            if (ndPercepciones.SelectSingleNode("./nomina12:JubilacionPensionRetiro ", this.nms) != null)
            {
                validaJubilacionPensionRetiro(ndPercepciones.SelectSingleNode("./nomina12:JubilacionPensionRetiro ", this.nms));
            }
        }

        /// <summary>
        /// Enforces that the single-payment and installment attributes exclude each other.
        /// TotalUnaExhibicion must stand alone (NOM89). TotalParcialidad requires MontoDiario and
        /// excludes TotalUnaExhibicion (NOM90).
        /// </summary>
        private void validaJubilacionPensionRetiro(XmlNode ndJubilPensRet)
        {
            if (ndJubilPensRet.Attributes["TotalUnaExhibicion"] != null)
            {
                if (ndJubilPensRet.Attributes["MontoDiario"] != null || ndJubilPensRet.Attributes["TotalParcialidad"] != null)
                {
                    this.msgError += formaMsgError("NOM89", "Los atributos MontoDiario y TotalParcialidad no deben existir ya que existe valor en Nomina.Percepciones.JubilacionPensionRetiro.TotalUnaExhibicion");
                }
            }

            if (ndJubilPensRet.Attributes["TotalParcialidad"] != null)
            {
                if (ndJubilPensRet.Attributes["MontoDiario"] == null || ndJubilPensRet.Attributes["TotalUnaExhibicion"] != null)
                {
                    this.msgError += formaMsgError("NOM90", "El atributo MontoDiario debe existir y el atributo TotalUnaExhibicion no debe existir ya que Nomina.Percepciones.JubilacionPensionRetiro.TotalParcialidad tiene valor");
                }
            }
        }

        /// <summary>
        /// Reports NOM88 when HorasExtra.TipoHoras is not a key in the c_TipoHoras catalog.
        /// </summary>
        private void validaHorasExtra(XmlNode ndHorasExtra)
        {
            if (!this.consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoHoras, ndHorasExtra.Attributes["TipoHoras"].Value))
            {
                this.msgError += formaMsgError("NOM88", "El valor del atributo Nomina.Percepciones.Percepcon.HorasExtra.TipoHoras <" + ndHorasExtra.Attributes["TipoHoras"].Value + "> no cumple con un valor del catálogo de c_TipoHoras");
            }
        }

        /// <summary>
        /// Checks one Percepcion. Its Gravado plus Exento must be positive, and the remaining rules
        /// run only when TipoPercepcion is a catalog key. Otherwise only NOM76 is added. The second
        /// argument is the parent Percepciones node, used for the subtotal and child checks.
        /// </summary>
        private void validaPercepcion(XmlNode ndPercepcion, XmlNode ndNomPercepciones)
        {

            // Only the sum has to be positive. For example, Gravado 0 and Exento 50 passes, and 0
            // and 0 reports NOM75.
            if (!((Convert.ToDecimal(ndPercepcion.Attributes["ImporteGravado"].Value) + Convert.ToDecimal(ndPercepcion.Attributes["ImporteExento"].Value)) > (decimal)0))
            {
                this.msgError += formaMsgError("NOM75", "La suma de los importes de los atributos ImporteGravado e ImporteExento <" + (Convert.ToDecimal(ndPercepcion.Attributes["ImporteGravado"].Value) + Convert.ToDecimal(ndPercepcion.Attributes["ImporteExento"].Value)) + "> no es mayor que cero");
            }

            /* valida catalogos attr tipo percepcion */
            if (this.consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoPercepcion, ndPercepcion.Attributes["TipoPercepcion"].Value))
            {
                /* valida attr totalsueldos */
                if (ndPercepcion.Attributes["TipoPercepcion"].Value != "022" && ndPercepcion.Attributes["TipoPercepcion"].Value != "023" && ndPercepcion.Attributes["TipoPercepcion"].Value != "025" && ndPercepcion.Attributes["TipoPercepcion"].Value != "039" && ndPercepcion.Attributes["TipoPercepcion"].Value != "044" && ndNomPercepciones.Attributes["TotalSueldos"] == null)
                {
                    this.msgError += formaMsgError("NOM77", "El atributo TotalSueldos debe existir ya que la clave expresada en TipoPercepcion <" + ndPercepcion.Attributes["TipoPercepcion"].Value + "> es distinta de 022, 023, 025, 039 y 044");
                }

                /* validaciones para SeparacionIndemnizacion */
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "022" || ndPercepcion.Attributes["TipoPercepcion"].Value == "023" || ndPercepcion.Attributes["TipoPercepcion"].Value == "025")
                {
                    if (ndNomPercepciones.Attributes["TotalSeparacionIndemnizacion"] == null || ndNomPercepciones["nomina12:SeparacionIndemnizacion"] == null)
                    {
                        this.msgError += formaMsgError("NOM78", "El atributo TotalSeparacionIndemnizacion y el elemento SeparacionIndemnizacion debe existir ya que la clave expresada en TipoPercepcion <" + ndPercepcion.Attributes["TipoPercepcion"].Value + "> es 022 ó 023 ó 025");
                    }
                }

                /* validaciones para JubilacionPensionRetiro */
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "039" || ndPercepcion.Attributes["TipoPercepcion"].Value == "044")
                {
                    if (ndNomPercepciones.Attributes["TotalJubilacionPensionRetiro"] == null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"] == null)
                    {
                        this.msgError += formaMsgError("NOM79", "TotalJubilacionPensionRetiro y el elemento JubilacionPensionRetiro debe existir ya que la clave expresada en el atributo TipoPercepcion <" + ndPercepcion.Attributes["TipoPercepcion"].Value + "> es 039 ó 044");
                    }

                    // The 039 and 044 attribute layouts are checked only when the
                    // JubilacionPensionRetiro element exists. A missing element was already
                    // reported by the NOM79 check just above.
                    if (ndNomPercepciones["nomina12:JubilacionPensionRetiro"] != null)
                    {
                        switch (ndPercepcion.Attributes["TipoPercepcion"].Value)
                        {
                            // 039 requires TotalUnaExhibicion alone. 044 requires TotalParcialidad
                            // and MontoDiario, and forbids TotalUnaExhibicion.
                            case "039":
                                if (ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalUnaExhibicion"] == null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalParcialidad"] != null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["MontoDiario"] != null)
                                {
                                    this.msgError += formaMsgError("NOM80", "El atributo TotalUnaExhibicion debe existir y no deben existir TotalParcialidad, MontoDiario ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion es <039>");
                                }
                                break;
                            case "044":
                                if (ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalUnaExhibicion"] != null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["TotalParcialidad"] == null || ndNomPercepciones["nomina12:JubilacionPensionRetiro"].Attributes["MontoDiario"] == null)
                                {
                                    this.msgError += formaMsgError("NOM81", "El atributo TotalUnaExhibicion no debe existir y deben existir TotalParcialidad, MontoDiario ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion es <044>");
                                }
                                break;
                        }
                    }
                }

                /* valida Accion en Titulos */
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "045")
                {
                    // AccionesOTitulos must exist exactly when the key is 045. HorasExtra below
                    // follows the same rule with key 019.
                    if (ndPercepcion["nomina12:AccionesOTitulos"] == null)
                    {
                        this.msgError += formaMsgError("NOM82", "El elemento AccionesOTitulos debe existir ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion es <045>");
                    }
                }
                else
                {
                    if (ndPercepcion["nomina12:AccionesOTitulos"] != null)
                    {
                        this.msgError += formaMsgError("NOM83", "El elemento AccionesOTitulos no debe existir ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion <" + ndPercepcion.Attributes["TipoPercepcion"].Value + "> no es <045>");
                    }
                }

                /* valida Horas Extra */
                if (ndPercepcion.Attributes["TipoPercepcion"].Value == "019")
                {
                    if (ndPercepcion.SelectNodes("./nomina12:HorasExtra", this.nms).Count == 0)
                    {
                        this.msgError += formaMsgError("NOM84", "El elemento HorasExtra debe existir ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion es <019>");
                    }
                }
                else
                {
                    if (ndPercepcion.SelectNodes("./nomina12:HorasExtra", this.nms).Count > 0)
                    {
                        this.msgError += formaMsgError("NOM85", "El elemento HorasExtra no debe existir ya que la clave expresada en el atributo Nomina.Percepciones.Percepcion.TipoPercepcion <" + ndPercepcion.Attributes["TipoPercepcion"].Value + "> no es <019>");
                    }
                }
            }
            else
            {
                this.msgError += formaMsgError("NOM76", "El valor del atributo Nomina.Percepciones.Percepcion.TipoPercepcion <" + ndPercepcion.Attributes["TipoPercepcion"].Value + "> no cumple con un valor del catálogo de c_TipoPercepcion");
            }
        }

        /// <summary>
        /// Checks the payroll recipient: catalog keys, the start date against FechaFinalPago, the
        /// seniority format and value, contract-to-regime consistency, the OtroPago keys allowed by
        /// the regime, bank account form, state key and subcontracting percentages.
        /// </summary>
        private void validaNominaReceptor(XmlNode ndNomina, int numNdNomina)
        {
            XmlNode ndReceptor = ndNomina["nomina12:Receptor"];
            int antiguedadSemanas = 0;
            DateTime? nullFechaInicioRelLaboral = default(DateTime?);
            DateTime fechaFinalPago = Convert.ToDateTime(ndNomina.Attributes["FechaFinalPago"].Value);
            // Contract groups that decide the allowed TipoRegimen. The same two contract groups
            // also govern RegistroPatronal in validaNominaEmisor.
            string[] TipoContrato_1 = { "01", "02", "03", "04", "05", "06", "07", "08" };
            string[] TipoContrato_2 = { "09", "10", "99" };
            string[] tiposRegimen_234 = { "02", "03", "04" };
            string[] tiposRegimen_5_99 = { "05", "06", "07", "08", "09", "10", "11", "12", "13", "99" };
            object evalXpath;
            decimal porcentTiempoSubc = 0.0M;
            System.Xml.Linq.XElement elemReceptor = ndReceptor.GetXElement();
            bool sfacenOtrosPagos = false, cpccenOtrosPagos = false, ssesenOtrosPagos = false;
            System.Xml.Linq.XElement elemNominaOtrosPagos;

            // Flags record whether any OtroPago of this Nomina uses key 007, 008 or 002. They stay
            // false when there is no OtrosPagos node.
            if (ndNomina["nomina12:OtrosPagos"] != null)
            {
                elemNominaOtrosPagos = (ndNomina["nomina12:OtrosPagos"]).GetXElement();

                evalXpath = elemNominaOtrosPagos.XPathEvaluate("count(./nomina12:OtroPago[@TipoOtroPago='007'])", this.nms);
                sfacenOtrosPagos = (evalXpath != null && Convert.ToInt16(evalXpath) > 0);

                evalXpath = elemNominaOtrosPagos.XPathEvaluate("count(./nomina12:OtroPago[@TipoOtroPago='008'])", this.nms);
                cpccenOtrosPagos = (evalXpath != null && Convert.ToInt16(evalXpath) > 0);

                evalXpath = elemNominaOtrosPagos.XPathEvaluate("count(./nomina12:OtroPago[@TipoOtroPago='002'])", this.nms);
                ssesenOtrosPagos = (evalXpath != null && Convert.ToInt16(evalXpath) > 0);
            }

            if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoContrato, ndReceptor.Attributes["TipoContrato"].Value))
            {
                this.msgError += formaMsgError("NOM51", "El valor del atributo Nomina.Receptor.TipoContrato <" + ndReceptor.Attributes["TipoContrato"].Value + "> no cumple con un valor del catálogo c_TipoContrato");
            }

            if (((XmlElement)ndReceptor).HasAttribute("TipoJornada"))
            {
                if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoJornada, ndReceptor.Attributes["TipoJornada"].Value))
                {
                    this.msgError += formaMsgError("NOM52", "El valor del atributo Nomina.Receptor.TipoJornada <" + ndReceptor.Attributes["TipoJornada"].Value + "> no cumple con un valor del catálogo c_TipoJornada");
                }
            }

            // The parsed start date stays null when the attribute is absent. The seniority value
            // checks below are then skipped, and only the seniority format is validated.
            if (((XmlElement)ndReceptor).HasAttribute("FechaInicioRelLaboral"))
            {
                nullFechaInicioRelLaboral = Convert.ToDateTime(ndReceptor.Attributes["FechaInicioRelLaboral"].Value);
                if (!(nullFechaInicioRelLaboral <= fechaFinalPago))
                {
                    this.msgError += formaMsgError("NOM53", "El valor del atributo Nomina.Receptor.FechaInicioRelLaboral <" + nullFechaInicioRelLaboral + "> no es menor o igual al atributo a FechaFinalPago <" + fechaFinalPago + ">");
                }
            }

            if (((XmlElement)ndReceptor).HasAttribute("Antigüedad"))
            {
                /* verifica Semanas */
                if (ValidaRegex.esAntiguedadEnSemanas(ndReceptor.Attributes["Antigüedad"].Value))
                {
                    // The weeks form is reduced to its number by stripping P and W, so "P52W"
                    // becomes 52.
                    antiguedadSemanas = Convert.ToInt32(ndReceptor.Attributes["Antigüedad"].Value.Replace("P", "").Replace("W", ""));
                    if (nullFechaInicioRelLaboral != null)
                    {
                        // Days are counted inclusively and then integer-divided by 7. For example,
                        // a start on day 1 and FechaFinalPago on day 20 of the same month give 20
                        // days and 2 whole weeks, so "P3W" reports NOM54.
                        int numDias = (fechaFinalPago - Convert.ToDateTime(nullFechaInicioRelLaboral)).Days + 1;
                        if (antiguedadSemanas > (numDias / 7))
                        {
                            this.msgError += formaMsgError("NOM54", "El valor numerico del atributo Nomina.Receptor.Antigüedad <" + antiguedadSemanas + "> no es menor o igual al cociente de (la suma del número de días transcurridos entre la FechaInicioRelLaboral y la FechaFinalPago más uno) dividido entre siete <" + (numDias / 7) + ">");
                        }
                    }
                }
                else if (ValidaRegex.esAntiguedadEnAñosMesesDias(ndReceptor.Attributes["Antigüedad"].Value))
                {
                    if (nullFechaInicioRelLaboral != null)
                    {
                        // The years-months-days form must match the string DateDifference produces
                        // for the start and final dates character for character. A different but
                        // equivalent notation still fails NOM55.
                        DateDifference antigDD = new DateDifference(Convert.ToDateTime(nullFechaInicioRelLaboral), fechaFinalPago);
                        if (ndReceptor.Attributes["Antigüedad"].Value != antigDD.ToString())
                        {
                            this.msgError += formaMsgError("NOM55", "El valor del atributo Nomina.Receptor.Antigüedad <" + ndReceptor.Attributes["Antigüedad"].Value + "> no cumple con el número de años, meses y días transcurridos entre la FechaInicioRelLaboral y la FechaFinalPago <" + antigDD.ToString() + ">");
                        }
                    }
                }
                else
                {
                    this.msgError += formaMsgError("NOM109", "Error No Clasificado: El valor del atributo Nomina.Receptor.Antigüedad <" + ndReceptor.Attributes["Antigüedad"].Value + "> no cumple con los valores esperados (expresión regular)");
                }
            }

            /* valida regimen movimiento vs tipo contrato */
            if (consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_TipoRegimen, ndReceptor.Attributes["TipoRegimen"].Value))
            {
                // Contracts 01 to 08 require regime 02, 03 or 04. Contracts 09, 10 and 99 require
                // 05 to 13 or 99. Any other contract value gets NOM109. None of this runs when
                // TipoRegimen is not a catalog key.
                if (Array.IndexOf(TipoContrato_1, ndReceptor.Attributes["TipoContrato"].Value) > -1)
                {
                    if (Array.IndexOf(tiposRegimen_234, ndReceptor.Attributes["TipoRegimen"].Value) == -1)
                    {
                        this.msgError += formaMsgError("NOM57", "El atributo Nomina.Receptor.TipoRegimen <" + ndReceptor.Attributes["TipoRegimen"].Value + "> no es 02, 03 ó 04 (Para TipoContrato <" + ndReceptor.Attributes["TipoContrato"].Value + ">)");
                    }
                }
                else if (Array.IndexOf(TipoContrato_2, ndReceptor.Attributes["TipoContrato"].Value) > -1)
                {
                    if (Array.IndexOf(tiposRegimen_5_99, ndReceptor.Attributes["TipoRegimen"].Value) == -1)
                    {
                        this.msgError += formaMsgError("NOM58", "El atributo Nomina.Receptor.TipoRegimen <" + ndReceptor.Attributes["TipoRegimen"].Value + "> no está entre 05 a  99 (Para TipoContrato <" + ndReceptor.Attributes["TipoContrato"].Value + ">)");
                    }
                }
                else
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo Nomina.Receptor.TipoRegimen <" + ndReceptor.Attributes["TipoRegimen"].Value + "> no asociado al TipoContrato");
                }

                //valida de acuerdo al ssalariales y subsidio
                if (ndReceptor.Attributes["TipoRegimen"].Value.ToString() == "02")
                {
                    // Regime 02 requires key 002 unless key 007 or 008 is present, and then key
                    // 002 must be absent. For example, {002} passes, {007, 002} reports NOM105,
                    // and no OtroPago at all reports NOM105.
                    if (sfacenOtrosPagos || cpccenOtrosPagos)
                    {
                        if (ssesenOtrosPagos)
                        {
                            this.msgError += formaMsgError("NOM105", "El elemento OtroPago no contiene un atributo TipoOtroPago con la clave <002> o se registró junto con otro atributo TipoOtroPago con clave <007> o <008> (TipoRegimen <" + ndReceptor.Attributes["TipoRegimen"].Value + ">)");
                        }
                    }
                    else
                    {
                        if (!ssesenOtrosPagos)
                        {
                            this.msgError += formaMsgError("NOM105", "El elemento OtroPago no contiene un atributo TipoOtroPago con la clave <002> o se registró junto con otro atributo TipoOtroPago con clave <007> o <008> (TipoRegimen <" + ndReceptor.Attributes["TipoRegimen"].Value + "> y no existen elementos OtroPago con valor <007> y <008>)");
                        }
                    }
                }
                else
                {
                    // Any regime other than 02 may use none of the keys 002, 007 or 008.
                    if (ssesenOtrosPagos || sfacenOtrosPagos || cpccenOtrosPagos)
                    {
                        this.msgError += formaMsgError("NOM106", "En el atributo TipoOtroPago no deben registrarse las claves <002>, <007> o <008> ya que en el atributo TipoRegimen <" + ndReceptor.Attributes["TipoRegimen"].Value + "> no existe la clave <02>");
                    }
                }
            }
            else
            {
                this.msgError += formaMsgError("NOM56", "El valor del atributo Nomina.Receptor.TipoRegimen <" + ndReceptor.Attributes["TipoRegimen"].Value + "> no cumple con un valor del catálogo c_TipoRegimen");
            }


            if (ndReceptor.Attributes["RiesgoPuesto"] != null)
            {
                if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_RiesgoPuesto, ndReceptor.Attributes["RiesgoPuesto"].Value))
                {
                    this.msgError += formaMsgError("NOM59", "El valor del atributo Nomina.Receptor.RiesgoPuesto <" + ndReceptor.Attributes["RiesgoPuesto"].Value + "> no cumple con un valor del catálogo c_RiesgoPuesto");
                }
            }

            if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_PeriodicidadPago, ndReceptor.Attributes["PeriodicidadPago"].Value))
            {
                this.msgError += formaMsgError("NOM60", "El valor del atributo Nomina.Receptor.PeriodicidadPago <" + ndReceptor.Attributes["PeriodicidadPago"].Value + "> no cumple con un valor del catálogo c_PeriodicidadPago");
            }


            /* valida cuenta bancaria y clabe */
            if (((XmlElement)ndReceptor).HasAttribute("Banco"))
            {
                if (!consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_Banco, ndReceptor.Attributes["Banco"].Value))
                {
                    this.msgError += formaMsgError("NOM61", "El valor del atributo Nomina.Receptor.Banco <" + ndReceptor.Attributes["Banco"].Value + "> no cumple con un valor del catálogo c_Banco");
                }
            }

            // The account length decides the rule. 18 characters are treated as a CLABE, which
            // forbids Banco and must pass the check digit. Lengths 10, 11 and 16 require Banco.
            // Any other length reports NOM62.
            if (((XmlElement)ndReceptor).HasAttribute("CuentaBancaria"))
            {
                switch (ndReceptor.Attributes["CuentaBancaria"].Value.Length)
                {
                    case 18:
                        if (((XmlElement)ndReceptor).HasAttribute("Banco"))
                        {
                            this.msgError += formaMsgError("NOM63", "El atributo Nomina.Receptor.Banco no debe existir (CuentaBancaria es CLABE)");
                        }
                        // Called only on the 18-character branch, which meets the fixed-length
                        // precondition of esDigitoControlCorrectoParaClabe.
                        if (!this.esDigitoControlCorrectoParaClabe(ndReceptor.Attributes["CuentaBancaria"].Value))
                        {
                            this.msgError += formaMsgError("NOM64", "El dígito de control del atributo CLABE <" + ndReceptor.Attributes["CuentaBancaria"].Value + "> no es correcto.");
                        }
                        break;
                    case 10: case 11: case 16:
                        if (!((XmlElement)ndReceptor).HasAttribute("Banco"))
                        {
                            this.msgError += formaMsgError("NOM65", "El atributo Banco debe existir");
                        }
                        break;
                    default:
                        this.msgError += formaMsgError("NOM62", "El atributo Nomina.Receptor.CuentaBancaria <" + ndReceptor.Attributes["CuentaBancaria"].Value + "> no cumple con la longitud de 10, 11, 16 ó 18 posiciones");
                        break;
                }
            }

            // The state key goes through the second catalog object, checked against the states of
            // Mexico.
            if (!consultaCatSat40.existeCveEstadoEnPaisMex(ndReceptor.Attributes["ClaveEntFed"].Value))
            {
                this.msgError += formaMsgError("NOM66", "El valor del atributo Nomina.Receptor.ClaveEntFed <" + ndReceptor.Attributes["ClaveEntFed"].Value + "> no cumple con un valor del catálogo de c_Estado");
            }

            if (ndReceptor.SelectNodes("./nomina12:SubContratacion", this.nms).Count > 0)
            {
                foreach (XmlNode ndSubc in ndReceptor.SelectNodes("./nomina12:SubContratacion", this.nms))
                {
                    if (ndSubc.Attributes["RfcLabora"].Value != "XEXX010101000" && ndSubc.Attributes["RfcLabora"].Value == "XAXX010101000")
                    {
                        this.msgError += formaMsgError("NOM109", "Error no clasificado.  El valor para  el atributo Nomina.Receptor.SubContratacion.RfcLabora <" + ndSubc.Attributes["RfcLabora"].Value + "> debe ser <XEXX010101000> o estar en la lista de RFC (l_RFC)");
                    }
                }

                // The PorcentajeTiempo values of all SubContratacion nodes must add up to exactly
                // 100. For example, 60 and 40 pass, and 60 and 30 report NOM68 with 90.
                evalXpath = elemReceptor.XPathEvaluate("sum(.//nomina12:SubContratacion/@PorcentajeTiempo)", this.nms);
                porcentTiempoSubc = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

                if (porcentTiempoSubc != 100)
                {
                    this.msgError += formaMsgError("NOM68", "La suma de los valores registrados en el atributo Nomina.Receptor.SubContratacion.PorcentajeTiempo <" + porcentTiempoSubc + "> no es igual a 100");
                }
            }
        }

        /// <summary>
        /// Recomputes the CLABE check digit. Each of the first 17 digits is multiplied by the
        /// repeating weights 3, 7, 1, and only the last digit of each product is added. The 18th
        /// character must equal (10 - total mod 10) mod 10. Expects exactly 18 characters, because
        /// index 17 is read directly.
        /// </summary>
        public bool esDigitoControlCorrectoParaClabe(string pClabe)
        {
            char[] carsClabe = pClabe.ToCharArray();
            int[] multiplicadores = { 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7, 1, 3, 7 };
            int suma = 0;
            int digVer = -1;

            // The loop stops one before the end so the check digit is not weighed. For example, a
            // prefix starting 1, 2 followed by zeros gives 1×3 = 3 and 2×7 = 14 → 4, total 7, so
            // the check digit must be 3.
            for (int xcar = 0; xcar < carsClabe.Length - 1; xcar++)
            { //ignora el dígito de control al evaluar CLABE
                suma += (((int)System.Char.GetNumericValue(carsClabe[xcar]) * multiplicadores[xcar]) % 10);
            }
            suma = suma % 10;
            // The outer mod 10 maps a total ending in 0 to check digit 0 instead of 10.
            digVer = (10 - suma) % 10;

            if ((int)System.Char.GetNumericValue(carsClabe[17]) == digVer)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks the payroll issuer against the recipient. TipoContrato decides whether
        /// RegistroPatronal must or must not exist, RegistroPatronal decides the required recipient
        /// attributes, and EntidadSNCF's OrigenRecurso governs MontoRecursoPropio.
        /// </summary>
        private void validaNominaEmisor(XmlNode ndNomina, int numNdNomina)
        {
            string[] TipoContrato_1 = { "01", "02", "03", "04", "05", "06", "07", "08" };
            string[] TipoContrato_2 = { "09", "10", "99" };
            XmlNode ndReceptor = ndNomina["nomina12:Receptor"];
            XmlNode ndEmisor = ndNomina["nomina12:Emisor"];
            // Recipient attributes tied to RegistroPatronal. All five must exist when it is
            // present (NOM44 for each missing one), and none may exist when it is absent (NOM109
            // for each one present).
            List<string> RegPatronalReceptor = new List<string>() {"NumSeguridadSocial", "FechaInicioRelLaboral", "Antigüedad", "RiesgoPuesto", "SalarioDiarioIntegrado" };
            XmlNode ndEntidaSncf = null;

            if (ndEmisor != null)
            {
                ndEntidaSncf = ndEmisor["nomina12:EntidadSNCF"];
            }

            // TotalPercepciones plus TotalOtrosPagos, each taken as 0 when absent. This is the
            // bound for MontoRecursoPropio.
            decimal sumPercepDeduccio = ((((XmlElement)ndNomina).HasAttribute("TotalPercepciones") ? Convert.ToDecimal(ndNomina.Attributes["TotalPercepciones"].Value) : 0.0M) + (((XmlElement)ndNomina).HasAttribute("TotalOtrosPagos") ? Convert.ToDecimal(ndNomina.Attributes["TotalOtrosPagos"].Value) : 0.0M));


            // A missing Emisor node counts as a missing RegistroPatronal, so contracts 01 to 08
            // report NOM42 either way.
            if (Array.IndexOf(TipoContrato_1, ndReceptor.Attributes["TipoContrato"].Value) > -1)
            {
                if (ndEmisor != null)
                {
                    if (((XmlElement)ndEmisor).HasAttribute("RegistroPatronal") == false)
                    {
                        this.msgError += formaMsgError("NOM42", "El atributo Nomina.Emisor.RegistroPatronal se debe registrar (de acuerdo al TipoContrato)");
                    }
                }
                else
                {
                    this.msgError += formaMsgError("NOM42", "El atributo Nomina.Emisor.RegistroPatronal se debe registrar (de acuerdo al TipoContrato)");
                }
            }
            else if (Array.IndexOf(TipoContrato_2, ndReceptor.Attributes["TipoContrato"].Value) > -1)
            {
                //si emisor existe y si tiene el attr RegistroPatronal
                if ((ndEmisor != null) && (((XmlElement)ndEmisor).HasAttribute("RegistroPatronal")))
                {
                    // Contracts outside both groups get no RegistroPatronal rule here.
                    this.msgError += formaMsgError("NOM43", "El atributo Nomina.Emisor.RegistroPatronal no se debe registrar (de acuerdo al TipoContrato)");
                }
            }


            if (ndEmisor != null)
            {
                if (((XmlElement)ndEmisor).HasAttribute("RegistroPatronal") == true)
                {
                    foreach (String nomReceptor in RegPatronalReceptor)
                    {
                        if (!((XmlElement)ndReceptor).HasAttribute(nomReceptor))
                        {
                            this.msgError += formaMsgError("NOM44", "El atributo nomina12:Receptor." + nomReceptor + " debe existir");
                        }
                    }
                }
            }

            if (ndEmisor == null || ((XmlElement)ndEmisor).HasAttribute("RegistroPatronal") == false)
            {
                foreach (String nomReceptor in RegPatronalReceptor)
                {
                    if (((XmlElement)ndReceptor).HasAttribute(nomReceptor))
                    {
                        this.msgError += formaMsgError("NOM109", "Error no clasificado: El atributo nomina12:Receptor." + nomReceptor + " NO debe existir (No existe RegistroPatronal)");
                    }
                }
            }

            /* Revision attr en EntidaSNCF */
            if (ndEntidaSncf != null)
            {
                // The MontoRecursoPropio presence rule applies only when OrigenRecurso is a
                // catalog key. The value check below runs in every case.
                if (this.consultaCatSat.existeClaveEnCatalogo(DAL.CatalogosBdSat_DAL.catalogo.c_OrigenRecurso, ndEntidaSncf.Attributes["OrigenRecurso"].Value))
                {
                    if (ndEntidaSncf.Attributes["OrigenRecurso"].Value == "IM")
                    {
                        if ((((XmlElement)ndEntidaSncf).HasAttribute("MontoRecursoPropio")) == false)
                        {
                            this.msgError += formaMsgError("NOM48", "El atributo Nomina.Emisor.EntidadSNCF.MontoRecursoPropio debe existir");
                        }
                    }
                    else
                    {
                        if (((XmlElement)ndEntidaSncf).HasAttribute("MontoRecursoPropio"))
                        {
                            this.msgError += formaMsgError("NOM49", "El atributo Nomina.Emisor.EntidadSNCF.MontoRecursoPropio no debe existir");
                        }
                    }
                }
                else
                {
                    this.msgError += formaMsgError("NOM47", "El valor del atributo Nomina.Emisor.EntidadSNCF.OrigenRecurso <" + ndEntidaSncf.Attributes["OrigenRecurso"].Value + "> no cumple con un valor del catálogo c_OrigenRecurso");
                }

                // revisa valors MontoRecursoPropio no mayor o igual a attr TotalPercepciones mas TotalOtrosPagos
                if (((XmlElement)ndEntidaSncf).HasAttribute("MontoRecursoPropio"))
                {
                    // MontoRecursoPropio must be strictly below the bound. For example,
                    // TotalPercepciones 10000 and TotalOtrosPagos 500 require a value below 10500,
                    // so 10500 itself reports NOM50.
                    if (Convert.ToDecimal(ndEntidaSncf.Attributes["MontoRecursoPropio"].Value) >= sumPercepDeduccio)
                    {
                        this.msgError += formaMsgError("NOM50", "El valor del atributo Nomina.Emisor.EntidadSNCF.MontoRecursoPropio <" + ndEntidaSncf.Attributes["MontoRecursoPropio"].Value + "> no es menor a la suma de los valores de los atributos TotalPercepciones y TotalOtrosPagos <" + sumPercepDeduccio + ">");
                    }
                }
            }
        }

        /// <summary>
        /// Checks one Nomina's header: parent node, TipoNomina against PeriodicidadPago, the date
        /// order, and that TotalPercepciones, TotalDeducciones and TotalOtrosPagos agree with their
        /// child sections.
        /// </summary>
        private void validaEncabezadosNomina(XmlNode ndNomina, int numConsecutivo)
        {
            XmlNode ndReceptor = ndNomina["nomina12:Receptor"];
            XmlNode ndPercepciones = ndNomina["nomina12:Percepciones"];
            XmlNode ndDeducciones = ndNomina["nomina12:Deducciones"];
            XmlNode ndOtrosPagos = ndNomina["nomina12:OtrosPagos"];
            decimal sumTotalXnodo = 0.0M;
            XPathNavigator navegador;
            object evalXpath;

            // A Nomina inside ComplementoConcepto fails both parent checks, so it reports NOM30
            // twice.
            if (ndNomina.ParentNode.Name == "cfdi:ComplementoConcepto")
            {
                this.msgError += formaMsgError("NOM30", "El nodo Nomina <" + numConsecutivo + "> no se puede utilizar dentro del elemento ComplementoConcepto");
            }

            if (ndNomina.ParentNode.Name != "cfdi:Complemento")
            {
                this.msgError += formaMsgError("NOM30", "El nodo Nomina <" + numConsecutivo + "> no pertenece al nodo Complemento sino a <" + ndNomina.ParentNode.Name + ">");
            }

            if (((XmlElement)ndNomina).HasAttribute("TotalPercepciones")==false && ((XmlElement)ndNomina).HasAttribute("TotalOtrosPagos")==false)
            {
                this.msgError += formaMsgError("NOM31", "El nodo Nomina <" + numConsecutivo + "> no tiene TotalPercepciones y/o TotalOtrosPagos");
            }

            // Ordinary payroll "O" must not use periodicity 99, and extraordinary payroll "E" must
            // use it. Any other TipoNomina reports NOM32 and skips the periodicity check.
            switch (ndNomina.Attributes["TipoNomina"].Value)
            {
                case "O":
                    if (ndReceptor.Attributes["PeriodicidadPago"].Value.ToString() == "99")
                    {
                        this.msgError += formaMsgError("NOM33", "El valor del atributo tipo de periodicidad es 99");
                    }
                    break;
                case "E":
                    if (ndReceptor.Attributes["PeriodicidadPago"].Value != "99")
                    {
                        this.msgError += formaMsgError("NOM34", "El valor del atributo tipo de periodicidad <" + ndReceptor.Attributes["PeriodicidadPago"].Value + "> no es 99");
                    }
                    break;
                default:
                    this.msgError += formaMsgError("NOM32", "El valor del atributo Nomina.TipoNomina <" + ndNomina.Attributes["TipoNomina"].Value + "> no cumple con un valor del catálogo c_TipoNomina.");
                    break;
            }

            // The dates are compared as parsed values, so equal start and end dates pass.
            if (!(Convert.ToDateTime(ndNomina.Attributes["FechaInicialPago"].Value) <= Convert.ToDateTime(ndNomina.Attributes["FechaFinalPago"].Value)))
            {
                this.msgError += formaMsgError("NOM35", "El valor del atributo Nomina.FechaInicialPago <" + ndNomina.Attributes["FechaInicialPago"].Value + "> no es menor o igual al valor del atributo FechaFinalPago <" + ndNomina.Attributes["FechaFinalPago"].Value + ">.");
            }

            if (ndPercepciones == null && ((XmlElement)ndNomina).HasAttribute("TotalPercepciones"))
            {
                this.msgError += formaMsgError("NOM36", "El atributo Nomina.TotalPercepciones, no debe existir (no existe nodo Percepciones)");
            }

            if (ndPercepciones != null)
            {
                sumTotalXnodo = 0.0M;
                if (((XmlElement)ndPercepciones).HasAttribute("TotalSueldos"))
                {
                    sumTotalXnodo += Convert.ToDecimal(ndPercepciones.Attributes["TotalSueldos"].Value);
                }
                if (((XmlElement)ndPercepciones).HasAttribute("TotalSeparacionIndemnizacion"))
                {
                    sumTotalXnodo += Convert.ToDecimal(ndPercepciones.Attributes["TotalSeparacionIndemnizacion"].Value);
                }
                if (((XmlElement)ndPercepciones).HasAttribute("TotalJubilacionPensionRetiro"))
                {
                    sumTotalXnodo += Convert.ToDecimal(ndPercepciones.Attributes["TotalJubilacionPensionRetiro"].Value);
                }
                // With Percepciones present, TotalPercepciones must exist and equal the sum of the
                // subtotals that are present. For example, TotalSueldos 1000 and
                // TotalSeparacionIndemnizacion 500 require 1500. When the attribute is absent,
                // NOM37 is reported with "NULO".
                if (((XmlElement)ndNomina).HasAttribute("TotalPercepciones"))
                {
                    if (Convert.ToDecimal(ndNomina.Attributes["TotalPercepciones"].Value) != sumTotalXnodo)
                    {
                        this.msgError += formaMsgError("NOM37", "El valor del atributo Nomina.TotalPercepciones <" + ndNomina.Attributes["TotalPercepciones"].Value + "> no coincide con la suma de los atributos TotalSueldos más TotalSeparacionIndemnizacion más TotalJubilacionPensionRetiro del  nodo Percepciones <" + sumTotalXnodo + ">");
                    }
                }
                else
                {
                    this.msgError += formaMsgError("NOM37", "El valor del atributo Nomina.TotalPercepciones <" + "NULO" + "> no coincide con la suma de los atributos TotalSueldos más TotalSeparacionIndemnizacion más TotalJubilacionPensionRetiro del  nodo Percepciones <" + sumTotalXnodo + ">");
                }
            }

            if (ndDeducciones == null && ((XmlElement)ndNomina).HasAttribute("TotalDeducciones"))
            {
                this.msgError += formaMsgError("NOM38", "El atributo Nomina.TotalDeducciones, no debe existir (no existe nodo Deducciones)");
            }

            // Same pattern for deductions. TotalDeducciones must equal TotalOtrasDeducciones plus
            // TotalImpuestosRetenidos, each counted as 0 when absent.
            if (ndDeducciones != null)
            {
                sumTotalXnodo = 0.0M;
                if (((XmlElement)ndDeducciones).HasAttribute("TotalOtrasDeducciones"))
                {
                    sumTotalXnodo += Convert.ToDecimal(ndDeducciones.Attributes["TotalOtrasDeducciones"].Value);
                }
                if (((XmlElement)ndDeducciones).HasAttribute("TotalImpuestosRetenidos"))
                {
                    sumTotalXnodo += Convert.ToDecimal(ndDeducciones.Attributes["TotalImpuestosRetenidos"].Value);
                }
                if (((XmlElement)ndNomina).HasAttribute("TotalDeducciones"))
                {
                    if (Convert.ToDecimal(ndNomina.Attributes["TotalDeducciones"].Value) != sumTotalXnodo)
                    {
                        this.msgError += formaMsgError("NOM39", "El valor del atributo Nomina.TotalDeducciones <" + ndNomina.Attributes["TotalDeducciones"].Value + "> no coincide con la suma de los atributos TotalOtrasDeducciones más TotalImpuestosRetenidos del elemento Deducciones <" + sumTotalXnodo + ">");
                    }
                }
                else
                {
                    this.msgError += formaMsgError("NOM39", "El valor del atributo Nomina.TotalDeducciones <" + "NULO" + "> no coincide con la suma de los atributos TotalOtrasDeducciones más TotalImpuestosRetenidos del elemento Deducciones <" + sumTotalXnodo + ">");
                }

            }

            // OtrosPagos and TotalOtrosPagos must appear together. Both mismatches use NOM40 with
            // the same generic text.
            if (ndOtrosPagos != null)
            {
                if (((XmlElement)ndNomina).HasAttribute("TotalOtrosPagos") == false)
                {
                    this.msgError += formaMsgError("NOM40", "El valor del atributo Nomina.TotalOtrosPagos no está registrado o no coincide con la suma de los atributos Importe de los nodos nomina12:OtrosPagos:OtroPago");
                }
            }
            else
            {
                if (((XmlElement)ndNomina).HasAttribute("TotalOtrosPagos"))
                {
                    this.msgError += formaMsgError("NOM40", "El valor del atributo Nomina.TotalOtrosPagos no está registrado o no coincide con la suma de los atributos Importe de los nodos nomina12:OtrosPagos:OtroPago");
                }
            }

            if (ndOtrosPagos != null)
            {
                if (((XmlElement)ndNomina).HasAttribute("TotalOtrosPagos"))
                {
                    sumTotalXnodo = 0.0M;
                    // Uses an XPathNavigator on the XmlNode so that sum() can run with the
                    // namespace manager. TotalOtrosPagos must equal the sum of OtroPago Importe
                    // values in this Nomina.
                    navegador = ndNomina.CreateNavigator();
                    evalXpath = navegador.Evaluate("sum(.//nomina12:OtrosPagos/nomina12:OtroPago/@Importe)", this.nms);
                    sumTotalXnodo = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

                    if (Convert.ToDecimal(ndNomina.Attributes["TotalOtrosPagos"].Value) != sumTotalXnodo)
                    {
                        this.msgError += formaMsgError("NOM40", "El valor del atributo Nomina.TotalOtrosPagos <" + ndNomina.Attributes["TotalOtrosPagos"].Value + "> no coincide con la suma de los atributos Importe de los nodos nomina12:OtrosPagos:OtroPago <" + sumTotalXnodo + ">");
                    }
                }
            }
        }

        /// <summary>
        /// A payroll invoice must not carry a Comprobante-level Impuestos node. Its presence
        /// reports NOM109.
        /// </summary>
        private void validaNodosImpuestos()
        {
            XmlNode ndImpuestos = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Impuestos", nms);
            if (ndImpuestos != null)
            {
                this.msgError += formaMsgError("NOM109", "Error no clasificado. El nodo Comprobante.Impuestos no se debe registrar");
            }

        }

        /// <summary>
        /// Requires exactly one Concepto without children and with fixed attribute values. Its
        /// ValorUnitario, Importe and Descuento must agree with the payroll totals cached by
        /// obtenDatosGeneralesCFDI.
        /// </summary>
        private void validaNodosConcepto()
        {
            XmlNodeList ndsConcepto = this.xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", this.nms);
            List<string[]> conceptoAtrs = new List<string[]>();
            List<string> conceptoAtrsNoExisten = new List<string>();
            decimal? descuentoMenosDeducciones = default(Decimal?);

            // Each entry holds an attribute name, its required literal value and the rule code
            // reported on mismatch. These attributes are read without a presence check.
            conceptoAtrs.Add(new string[] { "ClaveProdServ", "84111505", "NOM14" });
            conceptoAtrs.Add(new string[] { "Cantidad", "1", "NOM16" });
            conceptoAtrs.Add(new string[] { "ClaveUnidad", "ACT", "NOM17" });
            conceptoAtrs.Add(new string[] { "Descripcion", "Pago de nómina", "NOM19" });
            conceptoAtrs.Add(new string[] { "ObjetoImp", "01", "NOM23" });

            conceptoAtrsNoExisten.Add("NoIdentificacion");
            conceptoAtrsNoExisten.Add("Unidad");

            // Zero, several, or a Concepto with any child nodes produces the single NOM13 message,
            // and the remaining Concepto checks are skipped.
            if (ndsConcepto == null || ndsConcepto.Count == 0 || ndsConcepto.Count > 1 || ndsConcepto[0].HasChildNodes)
            {
                this.msgError += formaMsgError("NOM13", "En el nodo Comprobante.Conceptos.Concepto, solo puede registrarse un nodo concepto, sin elementos hijo.");
            }
            else
            {
                /* verifica atributos que no deben existr */
                foreach (string attrNoExist in conceptoAtrsNoExisten)
                {
                    if (((XmlElement)ndsConcepto[0]).HasAttribute(attrNoExist))
                    {
                        this.msgError += formaMsgError(attrNoExist == "NoIdentificacion" ? "NOM15" : (attrNoExist == "Unidad" ? "NOM18" : "NOM109"), "El atributo Comprobante.Conceptos.Concepto." + attrNoExist + " no debe existir");
                    }
                }

                /* verifica valors de atributos que si deben existir */
                foreach (string[] atrConcepto in conceptoAtrs)
                {
                    if (ndsConcepto[0].Attributes[atrConcepto[0]].Value != atrConcepto[1])
                    {
                        this.msgError += formaMsgError(atrConcepto[2], "El atributo cfdi:Comprobante.Conceptos.Concepto." + atrConcepto[0] + " <" + ndsConcepto[0].Attributes[atrConcepto[0]].Value + "> no tiene el valor = <" + atrConcepto[1] + ">");
                    }
                }

                /* Valida atributos que apliquen a suma calculadas del nodo nomina */
                if (Convert.ToDecimal(ndsConcepto[0].Attributes["ValorUnitario"].Value) != (this.nomTotPercepciones + this.nomTotOtrosPagos))
                {
                    // Both ValorUnitario and Importe must equal the total of perceptions plus
                    // other payments across all Nomina nodes. For example, totals of 10000 and 500
                    // require 10500 in each.
                    this.msgError += formaMsgError("NOM20", "El valor del atributo Comprobante.Conceptos.Concepto.ValorUnitario <" + ndsConcepto[0].Attributes["ValorUnitario"].Value + "> no coincide con la suma TotalPercepciones más TotalOtrosPagos <" + (this.nomTotPercepciones + this.nomTotOtrosPagos) + ">");
                }

                if (Convert.ToDecimal(ndsConcepto[0].Attributes["Importe"].Value) != (this.nomTotPercepciones + this.nomTotOtrosPagos))
                {
                    this.msgError += formaMsgError("NOM21", "El valor del atributo Comprobante.Conceptos.Concepto.Importe <" + ndsConcepto[0].Attributes["Importe"].Value + "> no coincide con la suma TotalPercepciones más TotalOtrosPagos <" + (this.nomTotPercepciones + this.nomTotOtrosPagos) + ">");
                }

                // Descuento is compared as a nullable value. Absent Descuento with no
                // TotalDeducciones anywhere passes. Descuento "0" with no TotalDeducciones reports
                // NOM22, because 0 is not equal to null.
                if (((XmlElement)ndsConcepto[0]).HasAttribute("Descuento"))
                {
                    descuentoMenosDeducciones = Convert.ToDecimal(ndsConcepto[0].Attributes["Descuento"].Value);
                }
                else
                {
                    descuentoMenosDeducciones = default(Decimal?);
                }

                if (descuentoMenosDeducciones != this.nomTotDeducciones)
                {
                    this.msgError += formaMsgError("NOM22", "El valor del atributo Comprobante.Conceptos.Concepto.Descuento <" + descuentoMenosDeducciones + "> no es igual a el valor del campo Nomina12:TotalDeducciones <" + this.nomTotDeducciones + ">");
                }

                /* verifica que no exist Impuestos, ACuentaTerceros, InformacionAduanera, CuentaPredial, ComplementoConcepto y Parte */
                foreach (string[] cfdiConceptoNod in new List<string[]> { new string[] {"cfdi:Impuestos","NOM24"},  new string[] {"cfdi:ACuentaTerceros", "NOM25"}, 
                                                                    new string[] {"cfdi:InformacionAduanera", "NOM26"}, new string[] {"cfdi:CuentaPredial", "NOM27"}, 
                                                                    new string[] {"cfdi:ComplementoConcepto", "NOM28"}, new string[] {"cfdi:Parte", "NOM29"} })
                {
                    if (ndsConcepto[0][cfdiConceptoNod[0]] != null)
                    {
                        this.msgError += formaMsgError(cfdiConceptoNod[1], "El nodo Comprobante.Conceptos.Concepto." + cfdiConceptoNod[0].Replace("cfdi:", "") + " no debe existir");
                    }
                }
            }
        }

        /// <summary>
        /// Checks the invoice recipient: RFC length, the XEXX and XAXX cases, forbidden foreign
        /// attributes, and the fixed values for regime and usage. Rfc, RegimenFiscalReceptor and
        /// UsoCFDI are required.
        /// </summary>
        private void validaNodoReceptor()
        {
            string receptorRfc = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;
            string regimenFiscalReceptor = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["RegimenFiscalReceptor"].Value;
            string usoCfdi = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor ", nms).Attributes["UsoCFDI"].Value;
            // SelectSingleNode takes the first Nomina's Receptor only, so with several Nomina
            // nodes the Curp check uses the first one.
            XmlNode ndNomina = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Receptor", nms);
            string receptorCurp = null;

            if (ndNomina != null)
            {
                receptorCurp = (((XmlElement)ndNomina).HasAttribute("Curp") ? ndNomina.Attributes["Curp"].Value : null);
            }
            /* El atributo Rfc del nodo Receptor, debe ser de longitud 13 */
            if (receptorRfc.Length != 13)
            {
                this.msgError += formaMsgError("NOM8", "El atributo Comprobante.Receptor.Rfc <" + receptorRfc + ">, debe ser de longitud 13");
            }

            /* El atributo Receptor.Rfc, no debe ser XEXX010101000 ó debe registrar el Rfc Genérico (XAXX010101000) y el atributo Nomina12:Receptor:Curp, registra el Curp del receptor cuando éste Rfc sea XAXX010101000 */
            if (receptorRfc == "XEXX010101000")
            {
                this.msgError += formaMsgError("NOM109", "Error no clasificado. El RFC del receptor <" + receptorRfc + "> no es un RFC inscrito en el SAT ni el RFC Genérico Nacional");
            }
            // The XAXX value is accepted only together with a non-empty Curp in the payroll
            // recipient.
            if (receptorRfc == "XAXX010101000" && string.IsNullOrEmpty(receptorCurp))
            {
                this.msgError += formaMsgError("NOM10", "El atributo Comprobante.Receptor.Rfc registra el RFC genérico XAXX010101000, por lo que en el atributo Nomina12:Receptor:Curp, debe registrar la CURP del receptor fallecido.");
            }

            /* El atributo Receptor:ResidenciaFiscal, no debe existir */
            if (((XmlElement)this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor ", nms)).HasAttribute("ResidenciaFiscal"))
            {
                this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo cfdi:Comprobante.Receptor.ResidenciaFiscal no debe existir");
            }

            /* El atributo Receptor:NumRegIdTrib, no debe existir */
            if (((XmlElement)this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor ", nms)).HasAttribute("NumRegIdTrib"))
            {
                this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo cfdi:Comprobante.Receptor.NumRegIdTrib no debe existir");
            }

            /* El atributo Receptor.RegimenFiscalReceptor debe tener el valor 605 (sueldos y salarios e ingresos asimilados a salarios)*/
            if (regimenFiscalReceptor != "605")
            {
                this.msgError += formaMsgError("NOM11", "El atributo Comprobante.Receptor.RegimenFiscalReceptor <" + regimenFiscalReceptor + "> no tiene el valor <605>");
            }

            /* El atributo Receptor.UsoCFDI debe tener el valor CN01 (Nómina) */
            if (!usoCfdi.Equals("CN01"))
            {
                this.msgError += formaMsgError("NOM12", "El atributo Comprobante.Receptor.UsoCFDI <" + usoCfdi + "> no tiene el valor <CN01>");
            }

        }

        /// <summary>
        /// Checks the invoice issuer. RFC length 12 forbids the payroll issuer Curp, length 13
        /// requires it, and other lengths get no Curp check. FacAtrAdquirente must be absent.
        /// </summary>
        private void validaNodoEmisor()
        {
            XmlNode ndEmisor = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms);
            string emisorRfc = ndEmisor.Attributes["Rfc"].Value;
            string xmlNodoEmisorCurp = null;
            // As with the recipient, only the first Nomina's Emisor supplies the Curp. A missing
            // Emisor leaves the Curp null.
            XmlNode ndNomina = this.xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/nomina12:Emisor", nms);
            if (ndNomina != null)
            {
                xmlNodoEmisorCurp = (((XmlElement)ndNomina).HasAttribute("Curp") ? ndNomina.Attributes["Curp"].Value : null);
            }

            /* Si el Emisor:Rfc tiene longitud de 12, que no registre nodo Curp edel Emisor (cumple con regla de la factura) */
            switch (emisorRfc.Length)
            {
                case 12:
                    if (xmlNodoEmisorCurp != null)
                    {
                        this.msgError += formaMsgError("NOM5", "El atributo Nomina12:Emisor:Curp <" + xmlNodoEmisorCurp + "> no aplica para persona moral <" + emisorRfc + ">");
                    }
                    break;

                case 13:
                    if (string.IsNullOrEmpty(xmlNodoEmisorCurp))
                    {
                        this.msgError += formaMsgError("NOM6", "El atributo Nomina12:Emisor:Curp aplica para persona fisica <" + emisorRfc + ">");
                    }
                    break;
            }

            /* Si existe el atributo Comprobante:Emisor:FacAtrAdquirente, error */
            if (ndEmisor.Attributes["FacAtrAdquirente"] != null)
            {
                this.msgError += formaMsgError("NOM7", "El atributo Comprobante.Emisor.FacAtrAdquirente <" + ndEmisor.Attributes["FacAtrAdquirente"].Value + ">, no debe existir.");
            }

        }

        /// <summary>
        /// Related CFDIs are optional. When present, each CfdiRelacionados node must use
        /// TipoRelacion "04", or NOM109 is added.
        /// </summary>
        private void validaNodoCfdiRelacionados()
        {
            XmlNodeList ndsCfdisRelacionados = this.xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:CfdiRelacionados", this.nms);

            if (ndsCfdisRelacionados == null || ndsCfdisRelacionados.Count == 0)
            {
                return;
            }

            foreach (XmlNode ndCfdiRelacionado in ndsCfdisRelacionados)
            {
                if (ndCfdiRelacionado.Attributes["TipoRelacion"].Value != "04")
                {
                    this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo CfdiRelacionados.TipoRelacion <" + ndCfdiRelacionado.Attributes["TipoRelacion"].Value + "> debe tener el valor <04> (Sustitución de los CFDI previos)");
                }
            }
        }

        /// <summary>
        /// Checks root attributes. Moneda must be MXN, TipoDeComprobante N, Exportacion 01 and
        /// MetodoPago PUE. TipoCambio, CondicionesDePago and InformacionGlobal must be absent.
        /// Moneda, TipoDeComprobante and Exportacion are read without a presence check.
        /// </summary>
        private void validaNodoComprobante()
        {
            string comprobanteMoneda = this.xmlCfdi.DocumentElement.Attributes["Moneda"].Value;
            string comprobanteTipoComprobante = this.xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            string comprobanteExportacion = this.xmlCfdi.DocumentElement.Attributes["Exportacion"].Value;
            string comprobanteMetodoPago = null;
            // MetodoPago is read only when present, so its absence is reported as "NULO" below
            // rather than raising an exception.
            if (this.xmlCfdi.DocumentElement.HasAttribute("MetodoPago"))
            {
                comprobanteMetodoPago = this.xmlCfdi.DocumentElement.Attributes["MetodoPago"].Value;
            }

            /* El atributo "Comprobante.Moneda es igual a MXN" */
            if (comprobanteMoneda == null || !comprobanteMoneda.Equals("MXN"))
            {
                this.msgError += formaMsgError("NOM1", "El atributo Comprobante.Moneda <" + (comprobanteMoneda == null ? "NULO" : comprobanteMoneda) + "> debe tener el valor <MXN>");
            }

            /* El atributo Comrpbanto.TipoCambio, no debe exist */
            if(this.xmlCfdi.DocumentElement.HasAttribute("TipoCambio"))
            {
                this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo TipoCambio <" + this.xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value + "> no debe existir");
            }

            /* El atributo "Comprobante.TipoComprobante es N (CFDI de nómina)" */
            if (comprobanteTipoComprobante != "N")
            {
                this.msgError += formaMsgError("NOM2", "El atributo Comprobante.TipoDeComprobante <" + comprobanteTipoComprobante + "> no tiene el valor =  <N> (Nómina) ");
            }

            /* El atributo "Comprobante.Exportacion es = 01 (CFDI sin exportacion)" */
            if (comprobanteExportacion != "01")
            {
                this.msgError += formaMsgError("NOM3", "El atributo Comprobante.Exportacion <" + comprobanteExportacion + "> no tiene el valor = <01>");
            }

            /* El atributo Condiciones no debe existir */
            if(this.xmlCfdi.DocumentElement.HasAttribute("CondicionesDePago"))
            {
                this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo CondicionesDePago <" + this.xmlCfdi.DocumentElement.Attributes["CondicionesDePago"].Value + "> no debe existir");
            }

            /* El atributo MetodoPago debe estar registrado y tener el valor PUE */
            if (comprobanteMetodoPago == null || !comprobanteMetodoPago.Equals("PUE"))
            {
                this.msgError += formaMsgError("NOM109", "Error no clasificado. El atributo MetodoPago <" + (comprobanteMetodoPago == null ? "NULO" : comprobanteMetodoPago)+ "> debe tener el valor <PUE>");
            }

            /* El Nodo Comprobante.InformacionGlobal, no debe existir */
            if (this.xmlCfdi.DocumentElement["cfdi:InformacionGlobal"] != null)
            {
                this.msgError += formaMsgError("NOM4", "El nodo Comprobante.InformacionGlobal, no debe existir.");
            }
        }

        /// <summary>
        /// Caches the payroll totals summed over every Nomina under Complemento, for
        /// validaNodosConcepto. It must run before that method in each validation pass.
        /// </summary>
        private void obtenDatosGeneralesCFDI()
        {
            // The XmlDocument is copied into an XDocument through a reader, so that XPathEvaluate
            // can run sum() and count() with the namespace manager.
            System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(new XmlNodeReader(this.xmlCfdi));
            object evalXpath;

            // XPath sum() over no matching attributes is 0, so invoices without TotalPercepciones
            // cache 0. For example, two Nomina with 1000 and 500 cache 1500.
            evalXpath = doc.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/@TotalPercepciones)", this.nms);
            this.nomTotPercepciones = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));

            // Reset to null first, and summed only when at least one Nomina carries
            // TotalDeducciones. This keeps "absent everywhere" distinct from "present with value
            // 0" for the Descuento comparison.
            this.nomTotDeducciones = default(Decimal?);
            evalXpath = doc.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina[@TotalDeducciones])", this.nms);
            if (evalXpath != null && Convert.ToInt16(evalXpath) > 0)
            {
                evalXpath = doc.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/@TotalDeducciones)", this.nms);
                this.nomTotDeducciones = (evalXpath == null ? default(Decimal?) : Convert.ToDecimal(evalXpath));
            }

            evalXpath = doc.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/nomina12:Nomina/@TotalOtrosPagos)", this.nms);
            this.nomTotOtrosPagos = (evalXpath == null ? 0.0M : Convert.ToDecimal(evalXpath));
        }

        /// <summary>
        /// Formats one entry as code, " - ", description, a period and the line separator. For
        /// example, ("NOM1", "x") gives "NOM1 - x." followed by a new line.
        /// </summary>
        private string formaMsgError(string codigoError ,string descripcion)
        {
            return "" + codigoError + " - " + descripcion + "." + vbCrLf;
        }

    }
}
