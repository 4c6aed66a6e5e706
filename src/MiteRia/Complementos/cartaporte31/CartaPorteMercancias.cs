using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercancias {
        
        private CartaPorteMercanciasMercancia[] mercanciaField;
        
        private CartaPorteMercanciasAutotransporte autotransporteField;
        
        private CartaPorteMercanciasTransporteMaritimo transporteMaritimoField;
        
        private CartaPorteMercanciasTransporteAereo transporteAereoField;
        
        private CartaPorteMercanciasTransporteFerroviario transporteFerroviarioField;
        
        private decimal pesoBrutoTotalField;
        
        private string unidadPesoField;
        
        private decimal pesoNetoTotalField;
        
        private bool pesoNetoTotalFieldSpecified;
        
        private int numTotalMercanciasField;
        
        private decimal cargoPorTasacionField;
        
        private bool cargoPorTasacionFieldSpecified;
        
        private string logisticaInversaRecoleccionDevolucionField;
        
        private bool logisticaInversaRecoleccionDevolucionFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("Mercancia")]
        public CartaPorteMercanciasMercancia[] Mercancia {
            get {
                return this.mercanciaField;
            }
            set {
                this.mercanciaField = value;
            }
        }
        
        public CartaPorteMercanciasAutotransporte Autotransporte {
            get {
                return this.autotransporteField;
            }
            set {
                this.autotransporteField = value;
            }
        }
        
        public CartaPorteMercanciasTransporteMaritimo TransporteMaritimo {
            get {
                return this.transporteMaritimoField;
            }
            set {
                this.transporteMaritimoField = value;
            }
        }
        
        public CartaPorteMercanciasTransporteAereo TransporteAereo {
            get {
                return this.transporteAereoField;
            }
            set {
                this.transporteAereoField = value;
            }
        }
        
        public CartaPorteMercanciasTransporteFerroviario TransporteFerroviario {
            get {
                return this.transporteFerroviarioField;
            }
            set {
                this.transporteFerroviarioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoBrutoTotal {
            get {
                return this.pesoBrutoTotalField;
            }
            set {
                this.pesoBrutoTotalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UnidadPeso {
            get {
                return this.unidadPesoField;
            }
            set {
                this.unidadPesoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoNetoTotal {
            get {
                return this.pesoNetoTotalField;
            }
            set {
                this.pesoNetoTotalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PesoNetoTotalSpecified {
            get {
                return this.pesoNetoTotalFieldSpecified;
            }
            set {
                this.pesoNetoTotalFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumTotalMercancias {
            get {
                return this.numTotalMercanciasField;
            }
            set {
                this.numTotalMercanciasField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal CargoPorTasacion {
            get {
                return this.cargoPorTasacionField;
            }
            set {
                this.cargoPorTasacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CargoPorTasacionSpecified {
            get {
                return this.cargoPorTasacionFieldSpecified;
            }
            set {
                this.cargoPorTasacionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LogisticaInversaRecoleccionDevolucion {
            get {
                return this.logisticaInversaRecoleccionDevolucionField;
            }
            set {
                this.logisticaInversaRecoleccionDevolucionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool LogisticaInversaRecoleccionDevolucionSpecified {
            get {
                return this.logisticaInversaRecoleccionDevolucionFieldSpecified;
            }
            set {
                this.logisticaInversaRecoleccionDevolucionFieldSpecified = value;
            }
        }
    }
}
