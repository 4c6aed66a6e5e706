using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasMercanciaDetalleMercancia {
        
        private string unidadPesoMercField;
        
        private decimal pesoBrutoField;
        
        private decimal pesoNetoField;
        
        private decimal pesoTaraField;
        
        private int numPiezasField;
        
        private bool numPiezasFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UnidadPesoMerc {
            get {
                return this.unidadPesoMercField;
            }
            set {
                this.unidadPesoMercField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoBruto {
            get {
                return this.pesoBrutoField;
            }
            set {
                this.pesoBrutoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoNeto {
            get {
                return this.pesoNetoField;
            }
            set {
                this.pesoNetoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoTara {
            get {
                return this.pesoTaraField;
            }
            set {
                this.pesoTaraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumPiezas {
            get {
                return this.numPiezasField;
            }
            set {
                this.numPiezasField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumPiezasSpecified {
            get {
                return this.numPiezasFieldSpecified;
            }
            set {
                this.numPiezasFieldSpecified = value;
            }
        }
    }
}
