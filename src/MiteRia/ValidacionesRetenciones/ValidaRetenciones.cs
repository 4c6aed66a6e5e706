/*
 * Declares state only, with no methods: an XML document held in both DOM and LINQ form, a
 * namespace manager, a catalog data-access object, an error string and a rounding mode.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using MiteRia.DAL;

namespace MiteRia.ValidacionesRetenciones
{
    public class ValidaRetenciones
    {
        private XmlDocument xmlReten;
        private XDocument xDocReten;
        private XmlNamespaceManager nms;
        private CatalogosBdSat_DAL consultaCatSat;
        private string msgError = "";
        internal static readonly string vbCrLf = Environment.NewLine;

        /// <summary>
        /// Midpoint values round away from zero when this mode is used, so 2.5 becomes 3 and -2.5
        /// becomes -3, not banker's rounding.
        /// </summary>
        private MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;
    }
}
