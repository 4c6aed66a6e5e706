using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasAutotransporteIdentificacionVehicular {
        
        private string configVehicularField;
        
        private decimal pesoBrutoVehicularField;
        
        private string placaVMField;
        
        private int anioModeloVMField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ConfigVehicular {
            get {
                return this.configVehicularField;
            }
            set {
                this.configVehicularField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoBrutoVehicular {
            get {
                return this.pesoBrutoVehicularField;
            }
            set {
                this.pesoBrutoVehicularField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PlacaVM {
            get {
                return this.placaVMField;
            }
            set {
                this.placaVMField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnioModeloVM {
            get {
                return this.anioModeloVMField;
            }
            set {
                this.anioModeloVMField = value;
            }
        }
    }
}
