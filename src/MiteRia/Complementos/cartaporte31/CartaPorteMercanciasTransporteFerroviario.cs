using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasTransporteFerroviario {
        
        private CartaPorteMercanciasTransporteFerroviarioDerechosDePaso[] derechosDePasoField;
        
        private CartaPorteMercanciasTransporteFerroviarioCarro[] carroField;
        
        private string tipoDeServicioField;
        
        private string tipoDeTraficoField;
        
        private string nombreAsegField;
        
        private string numPolizaSeguroField;
        
        [System.Xml.Serialization.XmlElementAttribute("DerechosDePaso")]
        public CartaPorteMercanciasTransporteFerroviarioDerechosDePaso[] DerechosDePaso {
            get {
                return this.derechosDePasoField;
            }
            set {
                this.derechosDePasoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Carro")]
        public CartaPorteMercanciasTransporteFerroviarioCarro[] Carro {
            get {
                return this.carroField;
            }
            set {
                this.carroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoDeServicio {
            get {
                return this.tipoDeServicioField;
            }
            set {
                this.tipoDeServicioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoDeTrafico {
            get {
                return this.tipoDeTraficoField;
            }
            set {
                this.tipoDeTraficoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreAseg {
            get {
                return this.nombreAsegField;
            }
            set {
                this.nombreAsegField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumPolizaSeguro {
            get {
                return this.numPolizaSeguroField;
            }
            set {
                this.numPolizaSeguroField = value;
            }
        }
    }
}
