using System.Text.RegularExpressions;

namespace MiteRia.Utils
{
    /// <summary>
    /// Format checks of the validators: each tells whether the whole value matches the pattern
    /// that the caller's error message quotes or, where it quotes none, SAT's published format.
    /// </summary>
    static class ValidaRegex
    {
        private static bool cumple(string valor, string patron)
        {
            return Regex.IsMatch(valor, "^(?:" + patron + ")$");
        }

        private const string fecha = @"[0-9]{4}-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])";

        public static bool es_33_FechaEmisionValida(string valor) { return cumple(valor, fecha); }

        public static bool esCE_FechaEmisionValidaPara3_2(string valor) { return cumple(valor, fecha); }

        public static bool esFechaEmisionValidaPara3_2(string valor)
        {
            return cumple(valor, @"(20[1-9][0-9])-(0[1-9]|1[0-2])-(0[1-9]|[12][0-9]|3[01])T(([01][0-9]|2[0-3]):[0-5][0-9]:[0-5][0-9])");
        }

        public static bool es_33_TipoCambioValido(string valor) { return cumple(valor, @"[0-9]{1,14}(.([0-9]{1,6}))?"); }

        public static bool esCE_TipoCambioValido(string valor) { return cumple(valor, @"[0-9]{1,14}(.([0-9]{1,6}))?"); }

        public static bool es_CFDI40_TipoCambioValido(string valor) { return cumple(valor, @"[0-9]{1,18}(.[0-9]{1,6})?"); }

        public static bool esNoCertificadoValido(string valor) { return cumple(valor, @"[0-9]{20}"); }

        public static bool esTotalFormatoValido(string valor) { return cumple(valor, @"[0-9]{1,18}(.[0-9]{1,2})?"); }

        public static bool esLugarExpedicionValido(string valor) { return cumple(valor, @"[0-9]{5}"); }

        /// <summary>A c_Colonia key (four digits).</summary>
        public static bool esCE_ClaveColonia(string valor) { return cumple(valor, @"[0-9]{4}"); }

        /// <summary>Comercio Exterior Concepto Cantidad: up to three decimals.</summary>
        public static bool esCE_ConceptoCantidadValido(string valor) { return cumple(valor, @"[0-9]{1,14}(.([0-9]{1,3}))?"); }

        /// <summary>Comercio Exterior Concepto ValorUnitario: up to six decimals.</summary>
        public static bool esCE_ConceptoValorUnitarioValido(string valor) { return cumple(valor, @"[0-9]{1,18}(.[0-9]{1,6})?"); }

        /// <summary>Nómina 1.2 Antigüedad in weeks, P&lt;n&gt;W.</summary>
        public static bool esAntiguedadEnSemanas(string valor) { return cumple(valor, @"P(([1-9][0-9]{0,3})|0)W"); }

        /// <summary>Nómina 1.2 Antigüedad in years, months and days, P[nY][nM]nD.</summary>
        public static bool esAntiguedadEnAñosMesesDias(string valor)
        {
            return cumple(valor, @"P([1-9][0-9]?Y)?(([1-9]|1[012])M)?(0|[1-9]|[12][0-9]|3[01])D");
        }

        /// <summary>Carta Porte TiposFigura NumLicencia: 6 to 16 characters.</summary>
        public static bool es_CartaPorte_NumLicencia_Valido(string valor) { return cumple(valor, @"[^|]{6,16}"); }
    }
}
