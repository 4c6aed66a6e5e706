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
        
        [System.Xml.Serialization.XmlElementAttribute("PartesTransporte")]
        public CartaPorteTiposFiguraPartesTransporte[] PartesTransporte {
            get {
                return this.partesTransporteField;
            }
            set {
                this.partesTransporteField = value;
            }
        }
    }
}
