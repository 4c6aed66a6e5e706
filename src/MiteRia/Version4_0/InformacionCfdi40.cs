using System.Collections.Generic;

namespace MiteRia.Version4_0
{
    /// <summary>
    /// The CFDI 4.0 data that the 3.3-shaped model lacks. Per-item lists and dictionaries are keyed
    /// by the zero-based position of the item in Comprobante.Conceptos (or of the transfer in
    /// Comprobante.Impuestos.Traslados for dicImpTraslBase).
    /// </summary>
    public class InformacionCfdi40
    {
        public string Exportacion { get; set; }
        public string INFOGLOBAL_Periodicidad { get; set; }
        public string INFOGLOBAL_Meses { get; set; }
        public int? INFOGLOBAL_Año { get; set; }
        public string RECEPTOR_DomicilioFiscalReceptor { get; set; }
        public string RECEPTOR_RegimenFiscalReceptor { get; set; }
        public string EMISOR_FacAtrAdquirente { get; set; }
        public List<Cfdi40_CfdisRelacionados> lsCfdisRelacionados { get; set; } = new List<Cfdi40_CfdisRelacionados>();
        public List<Cfdi40_Concepto_ACuentaTerceros> lsConceptosACuentaTerceros { get; set; } = new List<Cfdi40_Concepto_ACuentaTerceros>();
        public List<Cfdi40_Concepto_CuentasPredial> lsConceptosPredial { get; set; } = new List<Cfdi40_Concepto_CuentasPredial>();
        public Dictionary<int, string> dictConceptosObjetoImp { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, decimal> dicImpTraslBase { get; set; } = new Dictionary<int, decimal>();
    }
}
