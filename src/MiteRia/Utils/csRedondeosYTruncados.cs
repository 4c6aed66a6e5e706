using System;

namespace MiteRia.Utils
{
    static class csRedondeosYTruncados
    {
        /// <summary>
        /// Rounds to the given decimals with halves going up, away from zero, as SAT's rule
        /// 5.A.9 of the Pagos 2.0 filling guide asks (2.345 to two decimals is 2.35).
        /// </summary>
        public static decimal CustomRound_5A9_RoundHalfUp(decimal valor, int decimales)
        {
            return Math.Round(valor, decimales, MidpointRounding.AwayFromZero);
        }
    }
}
