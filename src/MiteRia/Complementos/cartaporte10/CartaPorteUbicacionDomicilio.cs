using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte10
{
    [Serializable]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [GeneratedCode("xsd", "4.0.30319.17929")]
    [XmlType(Namespace = "http://www.sat.gob.mx/CartaPorte", AnonymousType = true)]
    public sealed class CartaPorteUbicacionDomicilio
    {
        /// <summary>
        /// 
        ///                                     Calle de la ubicación.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string Calle { get; set; }

        /// <summary>
        /// 
        ///                                     Número exterior de la ubicación.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string NumeroExterior { get; set; }

        /// <summary>
        /// 
        ///                                     Número interior de la ubicación.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string NumeroInterior { get; set; }

        /// <summary>
        /// 
        ///                                     Colonia de la ubicación.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string Colonia { get; set; }

        /// <summary>
        /// 
        ///                                     Indica la localidad del lugar.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string Localidad { get; set; }

        /// <summary>
        /// 
        ///                                     Atributo condicional para incorporar una referencia 
        ///                                     geográfica.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string Referencia { get; set; }

        /// <summary>
        /// 
        ///                                     Atributo condicional para incorporar una referencia a 
        ///                                     la clave del municipio de la ubicación.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string Municipio { get; set; }

        /// <summary>
        /// 
        ///                                     Atributo condicional para incorporar una referencia a 
        ///                                     la clave del estado del país de la ubicación.
        ///                                 
        ///                                     Catálogo del SAT: c_Estado.
        /// 
        /// </summary>
        [XmlAttribute]
        public string Estado { get; set; }

        /// <summary>
        /// 
        ///                                     Atributo condicional para incorporar una referencia a 
        ///                                     la clave del país de la ubicación.
        ///                                 
        ///                                     Catálogo del SAT: c_Pais.
        /// 
        /// </summary>
        [XmlAttribute]
        public string Pais { get; set; }

        /// <summary>
        /// 
        ///                                     Código Postal de la ubicación.
        ///                                 
        /// </summary>
        [XmlAttribute]
        public string CodigoPostal { get; set; }
    }
}
