/*
 * Checks single string values against anchored regular expressions or a numeric restriction, and
 * returns false instead of throwing. Text checks accept 1 to N characters other than the pipe.
 * Decimal checks hand off to UtilsXml, and the remaining checks use fixed patterns. Every public
 * method is one call into a private helper with its own limit or pattern.
 */
using System.Text.RegularExpressions;

namespace App.Documents
{
    /// <summary>
    /// Format checks for the values of the Comercio Exterior 2.0 and Nómina 1.2 builders, after the
    /// patterns and lengths of their SAT schemas. Null or empty is never valid.
    /// </summary>
    internal static class AddressValidation
    {
        private static bool Cumple(string valor, string patron)
        {
            // The empty check runs first because Regex.IsMatch throws on null. Wrapping the
            // pattern in ^( )$ anchors every alternative, so each one must match the whole value.
            // For example, IsValidNumber("12") tests ^([^|]{1,55})$ and passes.
            return !string.IsNullOrEmpty(valor) && Regex.IsMatch(valor, "^(" + patron + ")$");
        }

        private static bool Texto(string valor, int maximo)
        {
            // Example: Texto("A|B", 100) fails because of the pipe, and a 101-character street
            // fails the {1,100} bound.
            return Cumple(valor, "[^|]{1," + maximo + "}");
        }

        /// <summary>Up to enteros integer digits and up to six decimals.</summary>
        private static bool Decimal(string valor, int enteros)
        {
            // The helper's result is negated, so a true from it counts as invalid here.
            return !MiteRia.Utils.UtilsXml.TieneRestriccionNumerica(valor, MiteRia.Utils.UtilsXml.TipoRestriccionNumero.decimales, enteros, false, 6, true);
        }

        public static bool IsValidStreet(string v) { return Texto(v, 100); }
        public static bool IsValidNumber(string v) { return Texto(v, 55); }
        public static bool IsValidReference(string v) { return Texto(v, 250); }
        public static bool IsValidPlaceName(string v) { return Texto(v, 120); }
        public static bool IsValidText(string v) { return Texto(v, 120); }
        public static bool IsValidState(string v) { return Texto(v, 30); }
        public static bool IsValidName(string v) { return Texto(v, 300); }

        public static bool IsValidIdentification(string v) { return Texto(v, 100); }
        /// <summary>
        /// Quantities allow up to 22 integer digits, while the two value fields allow 18.
        /// </summary>
        public static bool IsValidQuantity(string v) { return Decimal(v, 22); }
        public static bool IsValidUnitValue(string v) { return Decimal(v, 18); }
        public static bool IsValidDollarValue(string v) { return Decimal(v, 18); }
        public static bool IsValidBrand(string v) { return Texto(v, 35); }
        public static bool IsValidModel(string v) { return Texto(v, 80); }
        public static bool IsValidSubmodel(string v) { return Texto(v, 50); }
        public static bool IsValidSerialNumber(string v) { return Texto(v, 40); }

        /// <summary>
        /// Only uppercase matches. Month 01–12 and day 01–31 are checked by pattern alone, so day
        /// 31 passes with any month.
        /// </summary>
        public static bool IsValidCurp(string v) { return Cumple(v, "[A-Z][AEIOUX][A-Z]{2}[0-9]{2}(0[1-9]|1[0-2])(0[1-9]|[12][0-9]|3[01])[MH][A-Z]{5}[0-9A-Z][0-9]"); }
        /// <summary>
        /// Three or four leading letters are accepted, and the last character must be a digit or A.
        /// </summary>
        public static bool IsValidRfc(string v) { return Cumple(v, "[A-Z&Ñ]{3,4}[0-9]{2}(0[1-9]|1[012])(0[1-9]|[12][0-9]|3[01])[A-Z0-9]{2}[0-9A]"); }

        public static bool IsValidEmployerRegistration(string v) { return Texto(v, 20); }
        /// <summary>
        /// Examples: "15", "0" and "15.5" pass, while "015", "15." and "15.1234" fail.
        /// </summary>
        public static bool IsValidPaidDays(string v) { return Cumple(v, @"([1-9][0-9]{0,4}|0)(\.[0-9]{1,3})?"); }
        public static bool IsValidSocialSecurityNumber(string v) { return Cumple(v, "[0-9]{1,15}"); }
        public static bool IsValidEmployeeNumber(string v) { return Texto(v, 100); }
        public static bool IsValidDepartment(string v) { return Texto(v, 100); }
        public static bool IsValidPosition(string v) { return Texto(v, 100); }
        /// <summary>
        /// Examples: a 17-digit value matches none of the digit-only alternatives but still passes
        /// through the last one.
        /// </summary>
        public static bool IsValidBankAccount(string v) { return Cumple(v, "[0-9]{10,11}|[0-9]{15,16}|[0-9]{18}|[A-Z0-9_]{10,50}"); }
    }
}
