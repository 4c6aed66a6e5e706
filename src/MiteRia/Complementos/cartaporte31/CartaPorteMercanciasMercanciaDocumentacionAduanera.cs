using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasMercanciaDocumentacionAduanera {
        
        private string tipoDocumentoField;
        
        private string numPedimentoField;
        
        private string identDocAduaneroField;
        
        private string rFCImpoField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoDocumento {
            get {
                return this.tipoDocumentoField;
            }
            set {
                this.tipoDocumentoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumPedimento {
            get {
                return this.numPedimentoField;
            }
            set {
                this.numPedimentoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IdentDocAduanero {
            get {
                return this.identDocAduaneroField;
            }
            set {
                this.identDocAduaneroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RFCImpo {
            get {
                return this.rFCImpoField;
            }
            set {
                this.rFCImpoField = value;
            }
        }
    }
}
