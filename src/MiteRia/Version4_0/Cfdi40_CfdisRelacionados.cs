/*
 * Pairs one TipoRelacion code with the UUID strings it covers.
 */
using System.Collections.Generic;

namespace MiteRia.Version4_0
{
    public class Cfdi40_CfdisRelacionados
    {
        public string TipoRelacion { get; set; }
        public IEnumerable<string> lsUUIDs { get; set; }
    }
}
