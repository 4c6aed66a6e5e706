using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasTransporteFerroviarioCarro {
        
        private CartaPorteMercanciasTransporteFerroviarioCarroContenedor[] contenedorField;
        
        private string tipoCarroField;
        
        private string matriculaCarroField;
        
        private string guiaCarroField;
        
        private decimal toneladasNetasCarroField;
        
        [System.Xml.Serialization.XmlElementAttribute("Contenedor")]
        public CartaPorteMercanciasTransporteFerroviarioCarroContenedor[] Contenedor {
            get {
                return this.contenedorField;
            }
            set {
                this.contenedorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoCarro {
            get {
                return this.tipoCarroField;
            }
            set {
                this.tipoCarroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MatriculaCarro {
            get {
                return this.matriculaCarroField;
            }
            set {
                this.matriculaCarroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GuiaCarro {
            get {
                return this.guiaCarroField;
            }
            set {
                this.guiaCarroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ToneladasNetasCarro {
            get {
                return this.toneladasNetasCarroField;
            }
            set {
                this.toneladasNetasCarroField = value;
            }
        }
    }
}
