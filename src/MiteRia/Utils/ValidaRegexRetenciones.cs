using System.Text.RegularExpressions;

namespace MiteRia.Utils
{
    static class ValidaRegexRetenciones
    {
        /// <summary>FolioInt of a periodicity-05 withholding: a day count written P&lt;n&gt;D.</summary>
        public static bool es_SPT_FolioIntPeriodicidad05(string valor)
        {
            return Regex.IsMatch(valor, "^P[0-9]{1,2}D$");
        }
    }
}
