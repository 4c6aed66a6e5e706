using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasTransporteFerroviarioCarroContenedor {
        
        private string tipoContenedorField;
        
        private decimal pesoContenedorVacioField;
        
        private decimal pesoNetoMercanciaField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoContenedor {
            get {
                return this.tipoContenedorField;
            }
            set {
                this.tipoContenedorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoContenedorVacio {
            get {
                return this.pesoContenedorVacioField;
            }
            set {
                this.pesoContenedorVacioField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoNetoMercancia {
            get {
                return this.pesoNetoMercanciaField;
            }
            set {
                this.pesoNetoMercanciaField = value;
            }
        }
    }
}
