using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasAutotransporte {
        
        private CartaPorteMercanciasAutotransporteIdentificacionVehicular identificacionVehicularField;
        
        private CartaPorteMercanciasAutotransporteSeguros segurosField;
        
        private CartaPorteMercanciasAutotransporteRemolque[] remolquesField;
        
        private string permSCTField;
        
        private string numPermisoSCTField;
        
        public CartaPorteMercanciasAutotransporteIdentificacionVehicular IdentificacionVehicular {
            get {
                return this.identificacionVehicularField;
            }
            set {
                this.identificacionVehicularField = value;
            }
        }
        
        public CartaPorteMercanciasAutotransporteSeguros Seguros {
            get {
                return this.segurosField;
            }
            set {
                this.segurosField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Remolque", IsNullable=false)]
        public CartaPorteMercanciasAutotransporteRemolque[] Remolques {
            get {
                return this.remolquesField;
            }
            set {
                this.remolquesField = value;
            }
        }
        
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
    }
}
