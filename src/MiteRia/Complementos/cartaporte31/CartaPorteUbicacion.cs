using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteUbicacion {
        
        private CartaPorteUbicacionDomicilio domicilioField;
        
        private string tipoUbicacionField;
        
        private string iDUbicacionField;
        
        private string rFCRemitenteDestinatarioField;
        
        private string nombreRemitenteDestinatarioField;
        
        private string numRegIdTribField;
        
        private string residenciaFiscalField;
        
        private bool residenciaFiscalFieldSpecified;
        
        private string numEstacionField;
        
        private bool numEstacionFieldSpecified;
        
        private string nombreEstacionField;
        
        private string navegacionTraficoField;
        
        private bool navegacionTraficoFieldSpecified;
        
        private DateTime fechaHoraSalidaLlegadaField;
        
        private string tipoEstacionField;
        
        private bool tipoEstacionFieldSpecified;
        
        private decimal distanciaRecorridaField;
        
        private bool distanciaRecorridaFieldSpecified;
        
        public CartaPorteUbicacionDomicilio Domicilio {
            get {
                return this.domicilioField;
            }
            set {
                this.domicilioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoUbicacion {
            get {
                return this.tipoUbicacionField;
            }
            set {
                this.tipoUbicacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IDUbicacion {
            get {
                return this.iDUbicacionField;
            }
            set {
                this.iDUbicacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RFCRemitenteDestinatario {
            get {
                return this.rFCRemitenteDestinatarioField;
            }
            set {
                this.rFCRemitenteDestinatarioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreRemitenteDestinatario {
            get {
                return this.nombreRemitenteDestinatarioField;
            }
            set {
                this.nombreRemitenteDestinatarioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumRegIdTrib {
            get {
                return this.numRegIdTribField;
            }
            set {
                this.numRegIdTribField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResidenciaFiscal {
            get {
                return this.residenciaFiscalField;
            }
            set {
                this.residenciaFiscalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ResidenciaFiscalSpecified {
            get {
                return this.residenciaFiscalFieldSpecified;
            }
            set {
                this.residenciaFiscalFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumEstacion {
            get {
                return this.numEstacionField;
            }
            set {
                this.numEstacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumEstacionSpecified {
            get {
                return this.numEstacionFieldSpecified;
            }
            set {
                this.numEstacionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreEstacion {
            get {
                return this.nombreEstacionField;
            }
            set {
                this.nombreEstacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NavegacionTrafico {
            get {
                return this.navegacionTraficoField;
            }
            set {
                this.navegacionTraficoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NavegacionTraficoSpecified {
            get {
                return this.navegacionTraficoFieldSpecified;
            }
            set {
                this.navegacionTraficoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DateTime FechaHoraSalidaLlegada {
            get {
                return this.fechaHoraSalidaLlegadaField;
            }
            set {
                this.fechaHoraSalidaLlegadaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoEstacion {
            get {
                return this.tipoEstacionField;
            }
            set {
                this.tipoEstacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TipoEstacionSpecified {
            get {
                return this.tipoEstacionFieldSpecified;
            }
            set {
                this.tipoEstacionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal DistanciaRecorrida {
            get {
                return this.distanciaRecorridaField;
            }
            set {
                this.distanciaRecorridaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DistanciaRecorridaSpecified {
            get {
                return this.distanciaRecorridaFieldSpecified;
            }
            set {
                this.distanciaRecorridaFieldSpecified = value;
            }
        }
    }
}
