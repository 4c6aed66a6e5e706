/*
 * Checks one tax-value node of a voucher XML, reading its Total, Impuestos, ClaveTipoImpuesto,
 * Importe and ValorUnitario attributes, against RuleChecker catalogs, document-type rules, numeric
 * ranges and the tax nodes inside the voucher's concepts. A failed check does not stop the method:
 * each one appends a coded message from CreaMensajeValidacionesXmlSolo to the shared errorLog
 * string and validation goes on. ValidateDecimalAttribute reads Importe and ValorUnitario
 * unconditionally. ValidateFlaggedAttribute makes them forbidden or required according to
 * ClaveTipoImpuesto, and can raise a caller's flag. Both turn comprobanteXML into an XElement and
 * run XPath counts with the shared namespaceManager.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace App.Documents
{
    internal sealed partial class XmlFieldValidator
    {
        #region Metodos Privados

        /// <summary>
        /// Reads every attribute through the indexer with .Value, so a node lacking Total,
        /// Impuestos, ClaveTipoImpuesto, Importe or ValorUnitario throws NullReferenceException
        /// instead of logging. Convert.ToDecimal(string) parses with the current culture's number
        /// format.
        /// </summary>
        private void ValidateDecimalAttribute(XmlNode oNodoValores, XmlNode comprobanteXML, string TipoComprobante)
        {
            // The raw text of Total is kept because ObtieneConDecimales takes the written string
            // to count its decimals for the range check further down.
            string montoValor = oNodoValores.Attributes["Total"].Value;

            decimal oMonto = Convert.ToDecimal(oNodoValores.Attributes["Total"].Value);

            // Zero and negative totals are both rejected with code 642449.
            if (oMonto <= 0)
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("642449", string.Format("El campo [Total] {0} es incorrecto", oMonto));
            }

            string claveImpuesto = oNodoValores.Attributes["Impuestos"].Value;

            // The concept count only runs in the else branch, so an Impuestos key missing from the
            // catalog logs one message rather than two.
            if (RuleChecker.ExisteClave(AttributeNames.Mode.Impuestos, claveImpuesto) == false)
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("642655", string.Format("El campo [Impuestos] {0} es incorrecto", claveImpuesto));
            }
            else
            {
                object conteo = null;

                XElement xComprobante = XmlElements.ConvertirAXml(comprobanteXML);

                // local-name() ignores namespaces. The claveImpuesto value names the ancestor
                // element, so key "X" counts Impuestos nodes at //X/Conceptos/Concepto/Impuestos.
                conteo = xComprobante.XPathEvaluate(string.Format("count(//*[local-name()='{0}']/*[local-name()='Conceptos']/*[local-name()='Concepto']/*[local-name()='Impuestos'])", claveImpuesto), namespaceManager);

                // An XPath count() comes back as a double, and Convert.ToInt16 rounds it. A count
                // above 32767 would throw OverflowException.
                if (conteo == null || Convert.ToInt16(conteo) == 0)
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("611812", string.Format("No hay impuestos en conceptos en [{0}]", claveImpuesto));
                }
            }

            // consumo and consumoT reject both the IEPS and the IVA keys, while traslado (below)
            // rejects only IEPS, reusing code 640834.
            if (TipoComprobante == "consumo" || TipoComprobante == "consumoT")
            {
                if (claveImpuesto == "tipoConceptoIeps" || claveImpuesto == "tipoConceptoIva")
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("643300", string.Format("El campo [Impuestos] ({1}) es incorrecto para documentos de tipo {0}", TipoComprobante, claveImpuesto));
                }
            }

            if (TipoComprobante == "traslado" && claveImpuesto == "tipoConceptoIeps")
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("640834", string.Format("Tipo de impuesto [{0}] incorrecto para este tipo de comprobante", claveImpuesto));
            }

            string claveTipoImpuesto = oNodoValores.Attributes["ClaveTipoImpuesto"].Value;

            if (RuleChecker.ExisteClave(AttributeNames.Mode.ClaveTipoImpuesto, claveTipoImpuesto) == false)
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("644388", string.Format("El campo [ClaveTipoImpuesto] {0} es incorrecto", claveTipoImpuesto));
            }

            // tipoConceptoNoAplica is always rejected here, even if the catalog accepts it. In
            // ValidateFlaggedAttribute it is allowed and instead forbids Importe and
            // ValorUnitario.
            if (claveTipoImpuesto == "tipoConceptoNoAplica")
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("644631", string.Format("El campo [ClaveTipoImpuesto] ({0}) no esta permitido", claveTipoImpuesto));
            }

            //Validamos Totales de impuestos

            string importeTexto = oNodoValores.Attributes["Importe"].Value;

            decimal importe = Convert.ToDecimal(oNodoValores.Attributes["Importe"].Value);

            // When VerificaOperacionConceptoTipoImpuesto returns false, Importe is checked against
            // the min/max range from RuleChecker. If no range is found, the same message is logged
            // with minIva and maxIva still 0.
            if (!this.RuleChecker.VerificaOperacionConceptoTipoImpuesto(importeTexto, claveImpuesto, claveTipoImpuesto))
            {
                decimal minIva = 0;

                decimal maxIva = 0;

                if (this.RuleChecker.ObtieneValoresConceptoTipoImpuestoMinMax(claveImpuesto, claveTipoImpuesto, ref minIva, ref maxIva))
                {
                    if (!(minIva <= importe && importe <= maxIva))
                    {
                        errorLog += this.CreaMensajeValidacionesXmlSolo("640834",
                       string.Format("El rango de valores del campo [Total] ({0}) esta fuera del rango establecido [{1} - {2}] para el tipo de impuesto: {3}",
                       importeTexto, minIva, maxIva, claveImpuesto));
                    }
                }
                else
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("640834",
                    string.Format("El rango de valores del campo [Total] ({0}) esta fuera del rango establecido [{1} - {2}] para el tipo de impuesto: {3}",
                    importeTexto, minIva, maxIva, claveImpuesto));
                }
            }


            string valorUnitarioTexto = oNodoValores.Attributes["ValorUnitario"].Value;

            decimal valorUnitario = Convert.ToDecimal(oNodoValores.Attributes["ValorUnitario"].Value);


            int decimalesTotal = this.ObtieneConDecimales(montoValor);
            int decimalesValorUnitario = this.ObtieneConDecimales(valorUnitarioTexto);

            // Math.Pow returns a double, converted to decimal 0.000000000001. It keeps the upper
            // bound just below the half-unit edge.
            decimal tolerancia = Convert.ToDecimal(Math.Pow(10, -12));

            // The value is one unit of Total's last written decimal. For example, Total "1.25" has
            // 2 decimals, which gives 0.01.
            decimal unidadUltimoDecimal = Convert.ToDecimal(Math.Pow(10, decimalesTotal * (-1)));

            // Total is treated as a value rounded to its written decimals, so the real amount lies
            // within half a unit either side. That band times Importe gives the accepted
            // ValorUnitario range, rounded to ValorUnitario's own decimals. Example: Total 1.25
            // and Importe 0.16 give 1.245 × 0.16 = 0.1992 before rounding.
            decimal minimo = this.Aproximacion(((oMonto - unidadUltimoDecimal / 2) * importe), decimalesValorUnitario);

            // Continuing the example, (1.255 − 1e-12) × 0.16 = 0.2008 − 1.6e-13. Subtracting the
            // tolerance leaves the top edge open, because a real total of exactly 1.255 would have
            // been written as 1.26.
            decimal maximo = this.AproximacionMax(((oMonto + unidadUltimoDecimal / 2 - tolerancia) * importe), decimalesValorUnitario);

            if (!(minimo <= valorUnitario && valorUnitario <= maximo))
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("645249",
                string.Format("El campo [Total] tiene un valor [{0}] que esta fuera del rango [{1},{2}] permitido para el {3}",
                valorUnitario, minimo, maximo, claveImpuesto));
            }

        }

        /// <summary>
        /// Same family of checks as ValidateDecimalAttribute, with Importe and ValorUnitario
        /// optional. An unknown Impuestos key does not skip the final concept count. existe is set
        /// to true only for a traslado document with tipoConceptoIva and is never reset to false
        /// here, so the caller's value otherwise stays as it was.
        /// </summary>
        private void ValidateFlaggedAttribute(XmlNode oNodoValores, XmlNode comprobanteXML, string TipoComprobante, ref bool existe)
        {
            string montoValor = oNodoValores.Attributes["Total"].Value;

            decimal oMontoTotal = Convert.ToDecimal(montoValor);

            if (oMontoTotal <= 0)
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("645552", string.Format("El campo [Total] {0} es incorrecto", oMontoTotal));
            }

            string claveImpuesto = oNodoValores.Attributes["Impuestos"].Value;

            //Validamos que el tipo de impuesto definido
            //existe en tabla de tipos de impuesto
            if (this.RuleChecker.ExisteClave(AttributeNames.Mode.Impuestos, claveImpuesto) == false)
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("645735", string.Format("El campo [Impuestos] {0} es incorrecto", claveImpuesto));
            }

            if (TipoComprobante == "consumo" || TipoComprobante == "consumoT")
            {
                if (claveImpuesto == "tipoConceptoIeps" || claveImpuesto == "tipoConceptoIva")
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("643300", string.Format("El campo [Impuestos] ({1}) es incorrecto para documentos de tipo {0}", TipoComprobante, claveImpuesto));
                }
            }

            if (TipoComprobante == "traslado")
            {
                if (claveImpuesto == "tipoConceptoIeps")
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("640834", string.Format("Tipo de impuesto [{0}] incorrecto para este tipo de comprobante", claveImpuesto));
                }

                if (claveImpuesto == "tipoConceptoIva")
                {
                    existe = true;
                }
            }

            string claveTipoImpuesto = oNodoValores.Attributes["ClaveTipoImpuesto"].Value;

            if (this.RuleChecker.ExisteClave(AttributeNames.Mode.ClaveTipoImpuesto, claveTipoImpuesto) == false)
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("647010", string.Format("El campo [ClaveTipoImpuesto] {0} es incorrecto", claveTipoImpuesto));
            }

            // NoAplica forbids both Importe and ValorUnitario, Tasa and Cuota require both, and
            // any other key has no presence rule. Missing attributes are shown as "(vacio)" in the
            // message.
            if (claveTipoImpuesto == "tipoConceptoNoAplica")
            {
                if (oNodoValores.Attributes["Importe"] != null || oNodoValores.Attributes["ValorUnitario"] != null)
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("647251",
                    string.Format("El campo [ClaveTipoImpuesto] tiene el valor [{0}], por lo que no deben existir los campos [Importe] ({1}) y [ValorUnitario] ({2})",
                    claveTipoImpuesto,
                    oNodoValores.Attributes["Importe"] != null ? oNodoValores.Attributes["Importe"].Value : "(vacio)",
                    oNodoValores.Attributes["ValorUnitario"] != null ? oNodoValores.Attributes["ValorUnitario"].Value : "(vacio)"));
                }
            }
            else if (claveTipoImpuesto == "tipoConceptoTasa" || claveTipoImpuesto == "tipoConceptoCuota")
            {
                if (oNodoValores.Attributes["Importe"] == null || oNodoValores.Attributes["ValorUnitario"] == null)
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("647538",
                    string.Format("El campo [ClaveTipoImpuesto] tiene el valor [{0}], por lo que deben existir los campos [Importe] ({1}) y [ValorUnitario] ({2})",
                    claveTipoImpuesto,
                    oNodoValores.Attributes["Importe"] != null ? oNodoValores.Attributes["Importe"].Value : "(vacio)",
                    oNodoValores.Attributes["ValorUnitario"] != null ? oNodoValores.Attributes["ValorUnitario"].Value : "(vacio)"));
                }
            }

            // When Importe is absent, oImporte stays 0. Both range products for ValorUnitario then
            // become 0 before rounding.
            decimal oImporte = 0;

            if (oNodoValores.Attributes["Importe"] != null)
            {
                string ImporteValor = oNodoValores.Attributes["Importe"].Value;

                oImporte = Convert.ToDecimal(oNodoValores.Attributes["Importe"].Value);

                // VerificaPrecioUnitario is the first test, with ObtieneMinMaxImportePrecio as the
                // range fallback. If that lookup fails, code 647885 is logged with both bounds at
                // 0.
                if (!this.RuleChecker.VerificaPrecioUnitario(ImporteValor, claveImpuesto, claveTipoImpuesto))
                {
                    decimal minimoImporte = 0;

                    decimal maximoImporte = 0;

                    if (this.RuleChecker.ObtieneMinMaxImportePrecio(claveImpuesto, claveTipoImpuesto, ref minimoImporte, ref maximoImporte))
                    {
                        if (!(minimoImporte <= oImporte && oImporte <= maximoImporte))
                        {
                            errorLog += this.CreaMensajeValidacionesXmlSolo("647885",
                            string.Format("El rango de valores del campo [Importe] ({0}) esta fuera del rango establecido [{1} - {2}] para el tipo de impuesto: {3}",
                            ImporteValor, minimoImporte, maximoImporte, claveImpuesto));
                        }
                    }
                    else
                    {
                        errorLog += this.CreaMensajeValidacionesXmlSolo("647885",
                            string.Format("El rango de valores del campo [Importe] ({0}) esta fuera del rango establecido [{1} - {2}] para el tipo de impuesto: {3}",
                            ImporteValor, minimoImporte, maximoImporte, claveImpuesto));
                    }
                }
            }

            if (oNodoValores.Attributes["ValorUnitario"] != null)
            {
                string valorUnitarioTexto = oNodoValores.Attributes["ValorUnitario"].Value;

                decimal valorUnitario = Convert.ToDecimal(oNodoValores.Attributes["ValorUnitario"].Value);

                // The tolerance and half-unit band work as in ValidateDecimalAttribute, with
                // oImporte standing in for Importe.
                int decimalesTotal = this.ObtieneConDecimales(montoValor);

                int decimalesValorUnitario = this.ObtieneConDecimales(valorUnitarioTexto);

                decimal tolerancia = Convert.ToDecimal(Math.Pow(10, -12));

                decimal unidadUltimoDecimal = Convert.ToDecimal(Math.Pow(10, decimalesTotal * (-1)));


                decimal minimo = this.Aproximacion(((oMontoTotal - unidadUltimoDecimal / 2) * oImporte), decimalesValorUnitario);

                decimal maximo = this.AproximacionMax(((oMontoTotal + unidadUltimoDecimal / 2 - tolerancia) * oImporte), decimalesValorUnitario);

                if (!(minimo <= valorUnitario && valorUnitario <= maximo))
                {
                    errorLog += this.CreaMensajeValidacionesXmlSolo("648226",
                   string.Format("El campo [ValorUnitario] tiene un valor [{0}] diferente al rango entre [{1}, {2}] de acuerdo al campo [Importe] tipo impuesto: {3}",
                   valorUnitario, minimo, maximo, claveImpuesto));
                }
            }

            object conteoConceptos = null;

            XElement xComprobante = XmlElements.ConvertirAXml(comprobanteXML);

            // The XPath predicate demands equal Impuestos and ClaveTipoImpuesto attributes, for
            // example [@Impuestos='A'][@ClaveTipoImpuesto='B']. Comparing an attribute to a
            // literal is a string comparison, so an appended Importe must match the text exactly:
            // '0.160000' does not match '0.16'.
            string condicionesHija = string.Format("[@Impuestos='{0}'][@ClaveTipoImpuesto='{1}']", claveImpuesto, claveTipoImpuesto);

            // Importe joins the match only when the key is not NoAplica and the attribute exists.
            // Otherwise any concept tax with the same two keys counts.
            if (claveTipoImpuesto != "tipoConceptoNoAplica" && oNodoValores.Attributes["Importe"] != null)
            {
                condicionesHija += string.Format("[@Importe='{0}']", oNodoValores.Attributes["Importe"].Value);
            }

            conteoConceptos = xComprobante.XPathEvaluate(string.Format("count(//*[local-name()='Conceptos']/*[local-name()='Concepto']/*[local-name()='Impuestos']//*{0})", condicionesHija), namespaceManager);

            // The same double-to-Int16 conversion as the first method applies, so a count above
            // 32767 throws OverflowException.
            if (conteoConceptos == null || Convert.ToInt16(conteoConceptos) == 0)
            {
                errorLog += this.CreaMensajeValidacionesXmlSolo("611812",
               string.Format("No existen impuesto principal [{0}] en impuestos de conceptos con [{1}] y [{2}]",
               claveImpuesto, claveTipoImpuesto,
               oNodoValores.Attributes["Importe"] != null ? oNodoValores.Attributes["Importe"].Value : "(vacio)"));
            }

        }

        #endregion
    }
}
