using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasAutotransporteSeguros {
        
        private string aseguraRespCivilField;
        
        private string polizaRespCivilField;
        
        private string aseguraMedAmbienteField;
        
        private string polizaMedAmbienteField;
        
        private string aseguraCargaField;
        
        private string polizaCargaField;
        
        private decimal primaSeguroField;
        
        private bool primaSeguroFieldSpecified;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AseguraRespCivil {
            get {
                return this.aseguraRespCivilField;
            }
            set {
                this.aseguraRespCivilField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PolizaRespCivil {
            get {
                return this.polizaRespCivilField;
            }
            set {
                this.polizaRespCivilField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AseguraMedAmbiente {
            get {
                return this.aseguraMedAmbienteField;
            }
            set {
                this.aseguraMedAmbienteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PolizaMedAmbiente {
            get {
                return this.polizaMedAmbienteField;
            }
            set {
                this.polizaMedAmbienteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AseguraCarga {
            get {
                return this.aseguraCargaField;
            }
            set {
                this.aseguraCargaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PolizaCarga {
            get {
                return this.polizaCargaField;
            }
            set {
                this.polizaCargaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PrimaSeguro {
            get {
                return this.primaSeguroField;
            }
            set {
                this.primaSeguroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PrimaSeguroSpecified {
            get {
                return this.primaSeguroFieldSpecified;
            }
            set {
                this.primaSeguroFieldSpecified = value;
            }
        }
    }
}
