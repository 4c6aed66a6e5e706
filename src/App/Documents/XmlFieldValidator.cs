/*
 * Checks one tax node of an XML document and appends a formatted message to the shared errorLog
 * for each rule it breaks, so one call can report several problems. ValidateAttribute checks the
 * node's own attributes: the tax key, the divisor attribute, positive amounts, allowed decimals,
 * the base/divisor quotient against a tolerance range, the discount, and the additional-field key.
 * It then hands the node's first child to ValidateChildren. ValidateChildren selects grandchild
 * nodes with the shared namespaceManager and passes each to further validators, which can report a
 * flagged match back through a ref flag.
 */
using System;
using System.Xml;

namespace App.Documents
{
    internal sealed partial class XmlFieldValidator
    {

        #region Private Methods

        /// <summary>
        /// Revisa los atributos de un nodo de impuesto: importes, decimales permitidos, rango calculado, clave del catálogo y nodos hijo
        /// </summary>
        /// <param name="xmlNodo">Nodo del impuesto que será revisado</param>
        /// <param name="tipoImpuesto">Tipo de impuesto esperado para el nodo</param>
        /// <param name="xmlComprobante">Referencia de todo el documento XML</param>
        /// <param name="decimales">Lugares decimales del comprobante para realizar los redondeos</param>
        private void ValidateAttribute(XmlNode xmlNodo, string tipoImpuesto, XmlNode xmlComprobante, short decimales)
        {
            // Decimal places allowed for this tax key; every HasValidDecimals check below uses it,
            // while the decimales parameter is only used to round the computed range.
            short redondeo = 0;
            //Calculando descuento
            decimal descuento = Convert.ToDecimal(
                xmlNodo.Attributes["importe"].Value) -
                Convert.ToDecimal(xmlNodo.Attributes["base"].Value);

            // Read once here because both the catalog check and the child-node rules at the end
            // depend on it.
            string campoAdicional = xmlNodo.Attributes["campoAdicional"].Value;

            redondeo = RuleChecker.GetDecimalPlaces(
                xmlNodo.Attributes["impuesto"].Value);

            // Logging this does not stop validation; every later check still runs.
            if (xmlNodo.Attributes["impuesto"].Value.Equals(StringResources.Get(184851)))
            {
                errorLog += FormatError(
                    StringResources.Get(639100),
                    string.Format(StringResources.Get(605439), xmlNodo.Attributes["impuesto"].Value));
            }

            // A node of the expected tax type must carry the divisor attribute with one exact
            // resource value, and a missing attribute is reported with a placeholder in place of
            // its value.
            if (xmlNodo.Attributes["impuesto"].Value.Equals(tipoImpuesto))
            {
                XmlAttribute atributoDivisor = xmlNodo.Attributes[StringResources.Get(636275)];
                if (atributoDivisor == null || atributoDivisor.Value != StringResources.Get(217593))
                {
                    errorLog += FormatError(
                        StringResources.Get(639117),
                        string.Format(
                            StringResources.Get(639134),
                            (atributoDivisor == null) ? StringResources.Get(194761) : atributoDivisor.Value));
                }
            }
            else if (xmlNodo.Attributes[StringResources.Get(636275)] == null)
            {
                errorLog += FormatError(
                    StringResources.Get(639247),
                    string.Format(StringResources.Get(639264), xmlNodo.Attributes["impuesto"].Value, tipoImpuesto));
            }

            // Zero fails as well as negatives, because the comparison is less than or equal.
            if (Convert.ToDecimal(xmlNodo.Attributes["importe"].Value) <= new decimal(0))
            {
                errorLog += FormatError(
                    StringResources.Get(639432),
                    string.Format(StringResources.Get(606189), xmlNodo.Attributes["importe"].Value));
            }

            if (!HasValidDecimals(xmlNodo.Attributes["importe"].Value, redondeo))
            {
                errorLog += FormatError(
                    StringResources.Get(639449),
                    string.Format(
                        StringResources.Get(606291),
                        xmlNodo.Attributes["impuesto"].Value, redondeo, xmlNodo.Attributes["importe"].Value));
            }

            // Same strictly positive rule as importe, applied to base.
            if (Convert.ToDecimal(xmlNodo.Attributes["base"].Value) <= new decimal(0))
            {
                errorLog += FormatError(
                    StringResources.Get(639466),
                    string.Format(StringResources.Get(606803), xmlNodo.Attributes["base"].Value));
            }

            if (!HasValidDecimals(xmlNodo.Attributes["base"].Value, redondeo))
            {
                errorLog += FormatError(
                    StringResources.Get(639483),
                    string.Format(
                        StringResources.Get(606901),
                        xmlNodo.Attributes["impuesto"].Value, redondeo, xmlNodo.Attributes["base"].Value));
            }

            // The range check runs only when the line's tax is not the expected type and both base
            // and divisor attributes exist. This keeps the division away from a missing divisor,
            // and a divisor of zero is logged instead of divided by.
            if (!xmlNodo.Attributes["impuesto"].Value.Equals(tipoImpuesto) &&
                xmlNodo.Attributes["base"] != null &&
                xmlNodo.Attributes[StringResources.Get(636275)] != null &&
                Convert.ToDecimal(xmlNodo.Attributes[StringResources.Get(636275)].Value) == 0m)
            {
                errorLog += FormatError(
                    StringResources.Get(639117),
                    string.Format(
                        StringResources.Get(639134),
                        xmlNodo.Attributes[StringResources.Get(636275)].Value));
            }
            else if (!xmlNodo.Attributes["impuesto"].Value.Equals(tipoImpuesto) &&
                xmlNodo.Attributes["base"] != null &&
                xmlNodo.Attributes[StringResources.Get(636275)] != null)
            {
                /*Cálculo real*/
                decimal valorBase = Convert.ToDecimal(xmlNodo.Attributes["base"].Value);
                // Nonzero here, since a zero divisor takes the previous branch.
                decimal divisor = Convert.ToDecimal(xmlNodo.Attributes[StringResources.Get(636275)].Value);
                decimal cociente = valorBase / divisor;
                // The quotient is rounded to the document's decimal places before being compared
                // with the range.
                cociente = RoundValue(cociente, decimales);
                /*Calcular rango mínimo y máximo*/
                decimal redondeoBase = Convert.ToDecimal(Math.Pow(10d, (double)(
                    CountDecimals(xmlNodo.Attributes["base"].Value) * -1)));
                decimal redondeoDivisor = Convert.ToDecimal(Math.Pow(10d, (double)(
                    CountDecimals(xmlNodo.Attributes[StringResources.Get(636275)].Value) * -1)));
                // The lowest base over the highest divisor gives the smallest possible quotient.
                // With base 100.00 and divisor 1.16 this is 99.995 / (1.165 - 0.0000000001), about
                // 85.8326.
                decimal minimo =
                    (valorBase - redondeoBase / 2) /
                    (divisor + redondeoDivisor / 2 - 0.0000000001m);
                // The highest base over the lowest divisor gives the largest quotient: (100.005 -
                // 0.0000000001) / 1.155, about 86.5844. The quotient itself, 100 / 1.16 = 86.2069,
                // is then checked against this range.
                decimal maximo =
                    (valorBase + redondeoBase / 2 - 0.0000000001m) /
                    (divisor - redondeoDivisor / 2);

                minimo = RoundValue(minimo, decimales);
                // The upper bound is rounded half up by an external helper, while the lower bound
                // and the quotient go through RoundValue.
                maximo = MiteRia.Utils.csRedondeosYTruncados.CustomRound_5A9_RoundHalfUp(
                    maximo, decimales);

                // Both bounds are inclusive, so a quotient equal to either rounded bound passes.
                if (!(minimo <= cociente && cociente <= maximo))
                {
                    errorLog += FormatError(
                        StringResources.Get(639500),
                        string.Format(
                            StringResources.Get(639517),
                            xmlNodo.Attributes["base"].Value, cociente, minimo, maximo));
                }
            }

            // The discount attribute follows the same decimal-place rule as importe and base.
            if (!HasValidDecimals(xmlNodo.Attributes[StringResources.Get(607635)].Value, redondeo))
            {
                errorLog += FormatError(
                    StringResources.Get(639927),
                    string.Format(
                        StringResources.Get(607828),
                        xmlNodo.Attributes["impuesto"].Value, redondeo, xmlNodo.Attributes[StringResources.Get(607635)].Value));
            }

            // The discount must be non-negative and exactly equal importe minus base. With importe
            // 116 and base 100, a value of 16 or 16.00 passes and 15.99 fails.
            if (Convert.ToDecimal(xmlNodo.Attributes[StringResources.Get(607635)].Value) < new decimal(0) ||
                Convert.ToDecimal(xmlNodo.Attributes[StringResources.Get(607635)].Value) != descuento)
            {
                errorLog += FormatError(
                    StringResources.Get(639944),
                    string.Format(
                        StringResources.Get(639961),
                        xmlNodo.Attributes[StringResources.Get(607635)].Value,
                        xmlNodo.Attributes["importe"].Value,
                        xmlNodo.Attributes["base"].Value,
                        descuento));
            }

            // Catalog check on the additional-field key; the child-node rules below run whether or
            // not it passes.
            if (!RuleChecker.IsValidValue(AttributeNames.Mode.AdditionalField, campoAdicional))
            {
                errorLog += FormatError(
                    StringResources.Get(640293),
                    string.Format(StringResources.Get(640310), campoAdicional));
            }

            // Child-node rules by key: this key and the one in the last branch require children,
            // the four keys in the middle branch forbid them, and any other key has no rule here.
            if (campoAdicional == StringResources.Get(80274))
            {
                if (!xmlNodo.HasChildNodes)
                {
                    errorLog += FormatError(
                        StringResources.Get(640454),
                        string.Format(StringResources.Get(640471), campoAdicional));
                }
            }
            else if (campoAdicional == StringResources.Get(80269) ||
                campoAdicional == StringResources.Get(80279) ||
                campoAdicional == StringResources.Get(119586) ||
                campoAdicional == StringResources.Get(174903))
            {
                if (xmlNodo.HasChildNodes)
                {
                    errorLog += FormatError(
                        StringResources.Get(640641),
                        string.Format(StringResources.Get(640658), campoAdicional));
                }
            }
            else if (campoAdicional == StringResources.Get(168029))
            {
                if (!xmlNodo.HasChildNodes)
                {
                    errorLog += FormatError(
                        StringResources.Get(640834),
                        string.Format(StringResources.Get(640851), campoAdicional));
                }
            }

            /*Si tiene nodos hijos, se revisan.*/
            if (xmlNodo.HasChildNodes)
            {
                // Only the first child is passed, so ValidateChildren works on that child's own
                // children.
                ValidateChildren(xmlNodo.FirstChild, xmlComprobante, campoAdicional);
            }
        }

        /// <summary>
        /// Revisa los nodos hijos del nodo indicado
        /// </summary>
        /// <param name="nodo">Nodo padre del que se quiere realizar la búsqueda</param>
        /// <param name="xmlComprobante">Referencia de todo el documento XML</param>
        /// <param name="campoAdicional">Clave del nodo de impuesto revisado</param>
        private void ValidateChildren(XmlNode nodo, XmlNode xmlComprobante, string campoAdicional)
        {
            // A first child with no children of its own is logged and ends the check early, so
            // neither selection below runs and the flagged-node rule is skipped.
            if (!nodo.HasChildNodes)
            {
                errorLog += FormatError(
                    StringResources.Get(641439),
                    string.Format(StringResources.Get(641456), ""));
                return;
            }

            // XPath selection that relies on the shared namespaceManager having the document's
            // prefixes registered.
            XmlNodeList xmlNodos = nodo.SelectNodes(StringResources.Get(641704), namespaceManager);

            foreach (XmlNode xmlNodoHijo in xmlNodos)
            {
                ValidateDecimalAttribute(xmlNodoHijo, xmlComprobante, campoAdicional);
            }

            xmlNodos = nodo.SelectNodes(StringResources.Get(641787), namespaceManager);

            // Starts false and can only be set by ValidateFlaggedAttribute through the ref
            // parameter, so it records whether any selected node matched.
            bool encontrado = false;

            foreach (XmlNode xmlNodoHijo in xmlNodos)
            {
                ValidateFlaggedAttribute(xmlNodoHijo, xmlComprobante, campoAdicional, ref encontrado);
            }

            // Only the key that requires children also requires a flagged match, and an empty
            // selection leaves the flag false and triggers this error.
            if (campoAdicional == StringResources.Get(168029) && !encontrado)
            {
                errorLog += FormatError(
                    StringResources.Get(640834),
                    string.Format(StringResources.Get(641864), ""));
            }
        }
        #endregion
    }
}
