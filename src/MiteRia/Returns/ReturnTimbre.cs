using System.Xml;

namespace MiteRia.Returns
{
    /// <summary>
    /// Result of a stamping call of TimbraBralador. IsTimbrado tells whether a stamp came back;
    /// otherwise CodigoError and ErrorDetalle hold the reason: 8888 bad input, 7777 an answer that
    /// could not be read or integrated, 9999 transport or unknown answer, else the service's code.
    /// </summary>
    public class ReturnTimbre
    {
        public bool IsTimbrado { get; set; }
        public string CodigoError { get; set; }
        public string ErrorDetalle { get; set; }

        /// <summary>Global invoice: the deposit was accepted under IdPeticionFacturaGlobal.</summary>
        public bool EsFacturaGlobalDepositada { get; set; }
        public long IdPeticionFacturaGlobal { get; set; }
        public int FoliosConsumidosFacturaGlobal { get; set; }

        /// <summary>QR code image (PNG bytes) of the stamped document.</summary>
        public byte[] Cbb { get; set; }
        public Timbre11.TimbreBE Timbre { get; set; }
        /// <summary>The stamped document.</summary>
        public XmlDocument Xml { get; set; }
        /// <summary>The tfd:TimbreFiscalDigital node inside Xml.</summary>
        public XmlNode NodoTimbre { get; set; }
    }
}
