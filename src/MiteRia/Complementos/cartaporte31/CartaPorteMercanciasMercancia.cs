using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    public sealed class CartaPorteMercanciasMercancia {
        
        private CartaPorteMercanciasMercanciaDocumentacionAduanera[] documentacionAduaneraField;
        
        private CartaPorteMercanciasMercanciaGuiasIdentificacion[] guiasIdentificacionField;
        
        private CartaPorteMercanciasMercanciaCantidadTransporta[] cantidadTransportaField;
        
        private CartaPorteMercanciasMercanciaDetalleMercancia detalleMercanciaField;
        
        private string bienesTranspField;
        
        private string claveSTCCField;
        
        private string descripcionField;
        
        private decimal cantidadField;
        
        private string claveUnidadField;
        
        private string unidadField;
        
        private string dimensionesField;
        
        private string materialPeligrosoField;
        
        private bool materialPeligrosoFieldSpecified;
        
        private string cveMaterialPeligrosoField;
        
        private bool cveMaterialPeligrosoFieldSpecified;
        
        private string embalajeField;
        
        private bool embalajeFieldSpecified;
        
        private string descripEmbalajeField;
        
        private string sectorCOFEPRISField;
        
        private bool sectorCOFEPRISFieldSpecified;
        
        private string nombreIngredienteActivoField;
        
        private string nomQuimicoField;
        
        private string denominacionGenericaProdField;
        
        private string denominacionDistintivaProdField;
        
        private string fabricanteField;
        
        private DateTime fechaCaducidadField;
        
        private bool fechaCaducidadFieldSpecified;
        
        private string loteMedicamentoField;
        
        private string formaFarmaceuticaField;
        
        private bool formaFarmaceuticaFieldSpecified;
        
        private string condicionesEspTranspField;
        
        private bool condicionesEspTranspFieldSpecified;
        
        private string registroSanitarioFolioAutorizacionField;
        
        private string permisoImportacionField;
        
        private string folioImpoVUCEMField;
        
        private string numCASField;
        
        private string razonSocialEmpImpField;
        
        private string numRegSanPlagCOFEPRISField;
        
        private string datosFabricanteField;
        
        private string datosFormuladorField;
        
        private string datosMaquiladorField;
        
        private string usoAutorizadoField;
        
        private decimal pesoEnKgField;
        
        private decimal valorMercanciaField;
        
        private bool valorMercanciaFieldSpecified;
        
        private string monedaField;
        
        private bool monedaFieldSpecified;
        
        private string fraccionArancelariaField;
        
        private bool fraccionArancelariaFieldSpecified;
        
        private string uUIDComercioExtField;
        
        private string tipoMateriaField;
        
        private bool tipoMateriaFieldSpecified;
        
        private string descripcionMateriaField;
        
        [System.Xml.Serialization.XmlElementAttribute("DocumentacionAduanera")]
        public CartaPorteMercanciasMercanciaDocumentacionAduanera[] DocumentacionAduanera {
            get {
                return this.documentacionAduaneraField;
            }
            set {
                this.documentacionAduaneraField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("GuiasIdentificacion")]
        public CartaPorteMercanciasMercanciaGuiasIdentificacion[] GuiasIdentificacion {
            get {
                return this.guiasIdentificacionField;
            }
            set {
                this.guiasIdentificacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("CantidadTransporta")]
        public CartaPorteMercanciasMercanciaCantidadTransporta[] CantidadTransporta {
            get {
                return this.cantidadTransportaField;
            }
            set {
                this.cantidadTransportaField = value;
            }
        }
        
        public CartaPorteMercanciasMercanciaDetalleMercancia DetalleMercancia {
            get {
                return this.detalleMercanciaField;
            }
            set {
                this.detalleMercanciaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BienesTransp {
            get {
                return this.bienesTranspField;
            }
            set {
                this.bienesTranspField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClaveSTCC {
            get {
                return this.claveSTCCField;
            }
            set {
                this.claveSTCCField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Descripcion {
            get {
                return this.descripcionField;
            }
            set {
                this.descripcionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal Cantidad {
            get {
                return this.cantidadField;
            }
            set {
                this.cantidadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ClaveUnidad {
            get {
                return this.claveUnidadField;
            }
            set {
                this.claveUnidadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Unidad {
            get {
                return this.unidadField;
            }
            set {
                this.unidadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Dimensiones {
            get {
                return this.dimensionesField;
            }
            set {
                this.dimensionesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaterialPeligroso {
            get {
                return this.materialPeligrosoField;
            }
            set {
                this.materialPeligrosoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MaterialPeligrosoSpecified {
            get {
                return this.materialPeligrosoFieldSpecified;
            }
            set {
                this.materialPeligrosoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CveMaterialPeligroso {
            get {
                return this.cveMaterialPeligrosoField;
            }
            set {
                this.cveMaterialPeligrosoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CveMaterialPeligrosoSpecified {
            get {
                return this.cveMaterialPeligrosoFieldSpecified;
            }
            set {
                this.cveMaterialPeligrosoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Embalaje {
            get {
                return this.embalajeField;
            }
            set {
                this.embalajeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EmbalajeSpecified {
            get {
                return this.embalajeFieldSpecified;
            }
            set {
                this.embalajeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DescripEmbalaje {
            get {
                return this.descripEmbalajeField;
            }
            set {
                this.descripEmbalajeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SectorCOFEPRIS {
            get {
                return this.sectorCOFEPRISField;
            }
            set {
                this.sectorCOFEPRISField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SectorCOFEPRISSpecified {
            get {
                return this.sectorCOFEPRISFieldSpecified;
            }
            set {
                this.sectorCOFEPRISFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NombreIngredienteActivo {
            get {
                return this.nombreIngredienteActivoField;
            }
            set {
                this.nombreIngredienteActivoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NomQuimico {
            get {
                return this.nomQuimicoField;
            }
            set {
                this.nomQuimicoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DenominacionGenericaProd {
            get {
                return this.denominacionGenericaProdField;
            }
            set {
                this.denominacionGenericaProdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DenominacionDistintivaProd {
            get {
                return this.denominacionDistintivaProdField;
            }
            set {
                this.denominacionDistintivaProdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Fabricante {
            get {
                return this.fabricanteField;
            }
            set {
                this.fabricanteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute(DataType="date")]
        public DateTime FechaCaducidad {
            get {
                return this.fechaCaducidadField;
            }
            set {
                this.fechaCaducidadField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FechaCaducidadSpecified {
            get {
                return this.fechaCaducidadFieldSpecified;
            }
            set {
                this.fechaCaducidadFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LoteMedicamento {
            get {
                return this.loteMedicamentoField;
            }
            set {
                this.loteMedicamentoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FormaFarmaceutica {
            get {
                return this.formaFarmaceuticaField;
            }
            set {
                this.formaFarmaceuticaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FormaFarmaceuticaSpecified {
            get {
                return this.formaFarmaceuticaFieldSpecified;
            }
            set {
                this.formaFarmaceuticaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CondicionesEspTransp {
            get {
                return this.condicionesEspTranspField;
            }
            set {
                this.condicionesEspTranspField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CondicionesEspTranspSpecified {
            get {
                return this.condicionesEspTranspFieldSpecified;
            }
            set {
                this.condicionesEspTranspFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RegistroSanitarioFolioAutorizacion {
            get {
                return this.registroSanitarioFolioAutorizacionField;
            }
            set {
                this.registroSanitarioFolioAutorizacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PermisoImportacion {
            get {
                return this.permisoImportacionField;
            }
            set {
                this.permisoImportacionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FolioImpoVUCEM {
            get {
                return this.folioImpoVUCEMField;
            }
            set {
                this.folioImpoVUCEMField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumCAS {
            get {
                return this.numCASField;
            }
            set {
                this.numCASField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RazonSocialEmpImp {
            get {
                return this.razonSocialEmpImpField;
            }
            set {
                this.razonSocialEmpImpField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NumRegSanPlagCOFEPRIS {
            get {
                return this.numRegSanPlagCOFEPRISField;
            }
            set {
                this.numRegSanPlagCOFEPRISField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DatosFabricante {
            get {
                return this.datosFabricanteField;
            }
            set {
                this.datosFabricanteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DatosFormulador {
            get {
                return this.datosFormuladorField;
            }
            set {
                this.datosFormuladorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DatosMaquilador {
            get {
                return this.datosMaquiladorField;
            }
            set {
                this.datosMaquiladorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UsoAutorizado {
            get {
                return this.usoAutorizadoField;
            }
            set {
                this.usoAutorizadoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal PesoEnKg {
            get {
                return this.pesoEnKgField;
            }
            set {
                this.pesoEnKgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal ValorMercancia {
            get {
                return this.valorMercanciaField;
            }
            set {
                this.valorMercanciaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ValorMercanciaSpecified {
            get {
                return this.valorMercanciaFieldSpecified;
            }
            set {
                this.valorMercanciaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Moneda {
            get {
                return this.monedaField;
            }
            set {
                this.monedaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool MonedaSpecified {
            get {
                return this.monedaFieldSpecified;
            }
            set {
                this.monedaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FraccionArancelaria {
            get {
                return this.fraccionArancelariaField;
            }
            set {
                this.fraccionArancelariaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FraccionArancelariaSpecified {
            get {
                return this.fraccionArancelariaFieldSpecified;
            }
            set {
                this.fraccionArancelariaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UUIDComercioExt {
            get {
                return this.uUIDComercioExtField;
            }
            set {
                this.uUIDComercioExtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TipoMateria {
            get {
                return this.tipoMateriaField;
            }
            set {
                this.tipoMateriaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TipoMateriaSpecified {
            get {
                return this.tipoMateriaFieldSpecified;
            }
            set {
                this.tipoMateriaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DescripcionMateria {
            get {
                return this.descripcionMateriaField;
            }
            set {
                this.descripcionMateriaField = value;
            }
        }
    }
}
