using System.Xml;

namespace MiteRia.Returns
{
    /// <summary>
    /// Result of building a complement: the element when IsXmlComplementoCreated is true, otherwise
    /// the serializer's message in ErrorDetalle.
    /// </summary>
    public sealed class ReturnXmlComplemento
    {
        public bool IsXmlComplementoCreated { get; set; }

        public string ErrorDetalle { get; set; }

        public XmlElement XMLComplemento { get; set; }
    }
}
