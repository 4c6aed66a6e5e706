using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasTransporteMaritimoContenedor {
        
        private CartaPorteMercanciasTransporteMaritimoContenedorRemolqueCCP[] remolquesCCPField;
        
        private string tipoContenedorField;
        
        private string matriculaContenedorField;
        
        private string numPrecintoField;
        
        private string idCCPRelacionadoField;
        
        private string placaVMCCPField;
        
        private DateTime fechaCertificacionCCPField;
        
        private bool fechaCertificacionCCPFieldSpecified;
        
        [System.Xml.Serialization.XmlArrayItemAttribute("RemolqueCCP", IsNullable=false)]
        public CartaPorteMercanciasTransporteMaritimoContenedorRemolqueCCP[] RemolquesCCP {
            get {
                return this.remolquesCCPField;
            }
            set {
                this.remolquesCCPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoContenedor {
            get {
                return this.tipoContenedorField;
            }
            set {
                this.tipoContenedorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MatriculaContenedor {
            get {
                return this.matriculaContenedorField;
            }
            set {
                this.matriculaContenedorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumPrecinto {
            get {
                return this.numPrecintoField;
            }
            set {
                this.numPrecintoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IdCCPRelacionado {
            get {
                return this.idCCPRelacionadoField;
            }
            set {
                this.idCCPRelacionadoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PlacaVMCCP {
            get {
                return this.placaVMCCPField;
            }
            set {
                this.placaVMCCPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public DateTime FechaCertificacionCCP {
            get {
                return this.fechaCertificacionCCPField;
            }
            set {
                this.fechaCertificacionCCPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FechaCertificacionCCPSpecified {
            get {
                return this.fechaCertificacionCCPFieldSpecified;
            }
            set {
                this.fechaCertificacionCCPFieldSpecified = value;
            }
        }
    }
}
