using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasTransporteAereo {
        
        private string permSCTField;
        
        private string numPermisoSCTField;
        
        private string matriculaAeronaveField;
        
        private string nombreAsegField;
        
        private string numPolizaSeguroField;
        
        private string numeroGuiaField;
        
        private string lugarContratoField;
        
        private string codigoTransportistaField;
        
        private string rFCEmbarcadorField;
        
        private string numRegIdTribEmbarcField;
        
        private string residenciaFiscalEmbarcField;
        
        private bool residenciaFiscalEmbarcFieldSpecified;
        
        private string nombreEmbarcadorField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PermSCT {
            get {
                return this.permSCTField;
            }
            set {
                this.permSCTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumPermisoSCT {
            get {
                return this.numPermisoSCTField;
            }
            set {
                this.numPermisoSCTField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MatriculaAeronave {
            get {
                return this.matriculaAeronaveField;
            }
            set {
                this.matriculaAeronaveField = value;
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
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumeroGuia {
            get {
                return this.numeroGuiaField;
            }
            set {
                this.numeroGuiaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LugarContrato {
            get {
                return this.lugarContratoField;
            }
            set {
                this.lugarContratoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CodigoTransportista {
            get {
                return this.codigoTransportistaField;
            }
            set {
                this.codigoTransportistaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RFCEmbarcador {
            get {
                return this.rFCEmbarcadorField;
            }
            set {
                this.rFCEmbarcadorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumRegIdTribEmbarc {
            get {
                return this.numRegIdTribEmbarcField;
            }
            set {
                this.numRegIdTribEmbarcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResidenciaFiscalEmbarc {
            get {
                return this.residenciaFiscalEmbarcField;
            }
            set {
                this.residenciaFiscalEmbarcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResidenciaFiscalEmbarcSpecified {
            get {
                return this.residenciaFiscalEmbarcFieldSpecified;
            }
            set {
                this.residenciaFiscalEmbarcFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreEmbarcador {
            get {
                return this.nombreEmbarcadorField;
            }
            set {
                this.nombreEmbarcadorField = value;
            }
        }
    }
}
