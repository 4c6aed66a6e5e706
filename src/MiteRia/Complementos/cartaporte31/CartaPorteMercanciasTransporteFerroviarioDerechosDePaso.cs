using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasTransporteFerroviarioDerechosDePaso {
        
        private string tipoDerechoDePasoField;
        
        private decimal kilometrajePagadoField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoDerechoDePaso {
            get {
                return this.tipoDerechoDePasoField;
            }
            set {
                this.tipoDerechoDePasoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal KilometrajePagado {
            get {
                return this.kilometrajePagadoField;
            }
            set {
                this.kilometrajePagadoField = value;
            }
        }
    }
}
