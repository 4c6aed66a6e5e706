using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasMercanciaGuiasIdentificacion {
        
        private string numeroGuiaIdentificacionField;
        
        private string descripGuiaIdentificacionField;
        
        private decimal pesoGuiaIdentificacionField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumeroGuiaIdentificacion {
            get {
                return this.numeroGuiaIdentificacionField;
            }
            set {
                this.numeroGuiaIdentificacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DescripGuiaIdentificacion {
            get {
                return this.descripGuiaIdentificacionField;
            }
            set {
                this.descripGuiaIdentificacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoGuiaIdentificacion {
            get {
                return this.pesoGuiaIdentificacionField;
            }
            set {
                this.pesoGuiaIdentificacionField = value;
            }
        }
    }
}
