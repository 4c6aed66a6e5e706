using System;
using System.Xml;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public partial class CartaPorteRegimenAduaneroCCP {
        private string regimenAduaneroField;
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RegimenAduanero {
            get {
                return this.regimenAduaneroField;
            }
            set {
                this.regimenAduaneroField = value;
            }
        }
    }
}
