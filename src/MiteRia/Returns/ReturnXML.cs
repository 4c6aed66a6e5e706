using System.Xml;

namespace MiteRia.Returns
{
    /// <summary>
    /// Result of sealing a CFDI or withholding receipt: the sealed XML and its original string, or
    /// the error code and text that stopped the sealing.
    /// </summary>
    public class ReturnXML
    {
        public bool EstaSellado { get; set; }
        public string CadenaOriginal { get; set; }
        public XmlDocument XML { get; set; }
        public string CodigoError { get; set; }
        public string ErrorDetalle { get; set; }

        /// <summary>
        /// Marks the result as not sealed and keeps the code and its text.
        /// </summary>
        public void errorSellado(string codigo, string detalle)
        {
            EstaSellado = false;
            CodigoError = codigo;
            ErrorDetalle = detalle;
        }
    }
}
