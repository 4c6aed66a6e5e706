using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasMercanciaCantidadTransporta {
        
        private decimal cantidadField;
        
        private string iDOrigenField;
        
        private string iDDestinoField;
        
        private string cvesTransporteField;
        
        private bool cvesTransporteFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Cantidad {
            get {
                return this.cantidadField;
            }
            set {
                this.cantidadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IDOrigen {
            get {
                return this.iDOrigenField;
            }
            set {
                this.iDOrigenField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IDDestino {
            get {
                return this.iDDestinoField;
            }
            set {
                this.iDDestinoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CvesTransporte {
            get {
                return this.cvesTransporteField;
            }
            set {
                this.cvesTransporteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CvesTransporteSpecified {
            get {
                return this.cvesTransporteFieldSpecified;
            }
            set {
                this.cvesTransporteFieldSpecified = value;
            }
        }
    }
}
