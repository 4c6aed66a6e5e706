/*
 * Carries the four ACuentaTerceros attributes for one item, tied to it by indexConcepto, its
 * zero-based position in Comprobante.Conceptos.
 */
namespace MiteRia.Version4_0
{
    public class Cfdi40_Concepto_ACuentaTerceros
    {
        public int indexConcepto { get; set; }
        public string RfcACuentaTerceros { get; set; }
        public string NombreACuentaTerceros { get; set; }
        public string RegimenFiscalACuentaTerceros { get; set; }
        public string DomicilioFiscalACuentaTerceros { get; set; }
    }
}
