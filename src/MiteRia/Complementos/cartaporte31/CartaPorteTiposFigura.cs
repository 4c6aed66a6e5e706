using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteTiposFigura {
        
        private CartaPorteTiposFiguraPartesTransporte[] partesTransporteField;
        
        private string tipoFiguraField;
        
        private string rFCFiguraField;
        
        private string numLicenciaField;
        
        private string nombreFiguraField;
        
        private string numRegIdTribFiguraField;
        
        private string residenciaFiscalFiguraField;
        
        private bool residenciaFiscalFiguraFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("PartesTransporte")]
        public CartaPorteTiposFiguraPartesTransporte[] PartesTransporte {
            get {
                return this.partesTransporteField;
            }
            set {
                this.partesTransporteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoFigura {
            get {
                return this.tipoFiguraField;
            }
            set {
                this.tipoFiguraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RFCFigura {
            get {
                return this.rFCFiguraField;
            }
            set {
                this.rFCFiguraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumLicencia {
            get {
                return this.numLicenciaField;
            }
            set {
                this.numLicenciaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreFigura {
            get {
                return this.nombreFiguraField;
            }
            set {
                this.nombreFiguraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumRegIdTribFigura {
            get {
                return this.numRegIdTribFiguraField;
            }
            set {
                this.numRegIdTribFiguraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResidenciaFiscalFigura {
            get {
                return this.residenciaFiscalFiguraField;
            }
            set {
                this.residenciaFiscalFiguraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResidenciaFiscalFiguraSpecified {
            get {
                return this.residenciaFiscalFiguraFieldSpecified;
            }
            set {
                this.residenciaFiscalFiguraFieldSpecified = value;
            }
        }
    }
}
