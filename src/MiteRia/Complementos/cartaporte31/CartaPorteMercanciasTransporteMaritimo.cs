using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasTransporteMaritimo {
        
        private CartaPorteMercanciasTransporteMaritimoContenedor[] contenedorField;
        
        private string permSCTField;
        
        private bool permSCTFieldSpecified;
        
        private string numPermisoSCTField;
        
        private string nombreAsegField;
        
        private string numPolizaSeguroField;
        
        private string tipoEmbarcacionField;
        
        private string matriculaField;
        
        private string numeroOMIField;
        
        private int anioEmbarcacionField;
        
        private bool anioEmbarcacionFieldSpecified;
        
        private string nombreEmbarcField;
        
        private string nacionalidadEmbarcField;
        
        private decimal unidadesDeArqBrutoField;
        
        private string tipoCargaField;
        
        private decimal esloraField;
        
        private bool esloraFieldSpecified;
        
        private decimal mangaField;
        
        private bool mangaFieldSpecified;
        
        private decimal caladoField;
        
        private bool caladoFieldSpecified;
        
        private decimal puntalField;
        
        private bool puntalFieldSpecified;
        
        private string lineaNavieraField;
        
        private string nombreAgenteNavieroField;
        
        private string numAutorizacionNavieroField;
        
        private string numViajeField;
        
        private string numConocEmbarcField;
        
        private string permisoTempNavegacionField;
        
        [System.Xml.Serialization.XmlElementAttribute("Contenedor")]
        public CartaPorteMercanciasTransporteMaritimoContenedor[] Contenedor {
            get {
                return this.contenedorField;
            }
            set {
                this.contenedorField = value;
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
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PermSCTSpecified {
            get {
                return this.permSCTFieldSpecified;
            }
            set {
                this.permSCTFieldSpecified = value;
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
        public string TipoEmbarcacion {
            get {
                return this.tipoEmbarcacionField;
            }
            set {
                this.tipoEmbarcacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Matricula {
            get {
                return this.matriculaField;
            }
            set {
                this.matriculaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumeroOMI {
            get {
                return this.numeroOMIField;
            }
            set {
                this.numeroOMIField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int AnioEmbarcacion {
            get {
                return this.anioEmbarcacionField;
            }
            set {
                this.anioEmbarcacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnioEmbarcacionSpecified {
            get {
                return this.anioEmbarcacionFieldSpecified;
            }
            set {
                this.anioEmbarcacionFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreEmbarc {
            get {
                return this.nombreEmbarcField;
            }
            set {
                this.nombreEmbarcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NacionalidadEmbarc {
            get {
                return this.nacionalidadEmbarcField;
            }
            set {
                this.nacionalidadEmbarcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal UnidadesDeArqBruto {
            get {
                return this.unidadesDeArqBrutoField;
            }
            set {
                this.unidadesDeArqBrutoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoCarga {
            get {
                return this.tipoCargaField;
            }
            set {
                this.tipoCargaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Eslora {
            get {
                return this.esloraField;
            }
            set {
                this.esloraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EsloraSpecified {
            get {
                return this.esloraFieldSpecified;
            }
            set {
                this.esloraFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Manga {
            get {
                return this.mangaField;
            }
            set {
                this.mangaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MangaSpecified {
            get {
                return this.mangaFieldSpecified;
            }
            set {
                this.mangaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Calado {
            get {
                return this.caladoField;
            }
            set {
                this.caladoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CaladoSpecified {
            get {
                return this.caladoFieldSpecified;
            }
            set {
                this.caladoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Puntal {
            get {
                return this.puntalField;
            }
            set {
                this.puntalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PuntalSpecified {
            get {
                return this.puntalFieldSpecified;
            }
            set {
                this.puntalFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LineaNaviera {
            get {
                return this.lineaNavieraField;
            }
            set {
                this.lineaNavieraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreAgenteNaviero {
            get {
                return this.nombreAgenteNavieroField;
            }
            set {
                this.nombreAgenteNavieroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumAutorizacionNaviero {
            get {
                return this.numAutorizacionNavieroField;
            }
            set {
                this.numAutorizacionNavieroField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumViaje {
            get {
                return this.numViajeField;
            }
            set {
                this.numViajeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumConocEmbarc {
            get {
                return this.numConocEmbarcField;
            }
            set {
                this.numConocEmbarcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PermisoTempNavegacion {
            get {
                return this.permisoTempNavegacionField;
            }
            set {
                this.permisoTempNavegacionField = value;
            }
        }
    }
}
