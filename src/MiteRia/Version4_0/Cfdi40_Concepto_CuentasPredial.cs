/*
 * Lists the predial account numbers of the item at indexConcepto.
 */
using System.Collections.Generic;

namespace MiteRia.Version4_0
{
    public class Cfdi40_Concepto_CuentasPredial
    {
        public int indexConcepto { get; set; }
        public IEnumerable<string> lsNumeros { get; set; }
    }
}
