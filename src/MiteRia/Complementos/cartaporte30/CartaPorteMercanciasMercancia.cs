using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte30
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/CartaPorte30")]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class CartaPorteMercanciasMercancia
	{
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

		[XmlElement("DocumentacionAduanera")]
		public CartaPorteMercanciasMercanciaDocumentacionAduanera[] DocumentacionAduanera
		{
			get
			{
				return documentacionAduaneraField;
			}
			set
			{
				documentacionAduaneraField = value;
			}
		}

		[XmlElement("GuiasIdentificacion")]
		public CartaPorteMercanciasMercanciaGuiasIdentificacion[] GuiasIdentificacion
		{
			get
			{
				return guiasIdentificacionField;
			}
			set
			{
				guiasIdentificacionField = value;
			}
		}

		[XmlElement("CantidadTransporta")]
		public CartaPorteMercanciasMercanciaCantidadTransporta[] CantidadTransporta
		{
			get
			{
				return cantidadTransportaField;
			}
			set
			{
				cantidadTransportaField = value;
			}
		}

		public CartaPorteMercanciasMercanciaDetalleMercancia DetalleMercancia
		{
			get
			{
				return detalleMercanciaField;
			}
			set
			{
				detalleMercanciaField = value;
			}
		}

		[XmlAttribute]
		public string BienesTransp
		{
			get
			{
				return bienesTranspField;
			}
			set
			{
				bienesTranspField = value;
			}
		}

		[XmlAttribute]
		public string ClaveSTCC
		{
			get
			{
				return claveSTCCField;
			}
			set
			{
				claveSTCCField = value;
			}
		}

		[XmlAttribute]
		public string Descripcion
		{
			get
			{
				return descripcionField;
			}
			set
			{
				descripcionField = value;
			}
		}

		[XmlAttribute]
		public decimal Cantidad
		{
			get
			{
				return cantidadField;
			}
			set
			{
				cantidadField = value;
			}
		}

		[XmlAttribute]
		public string ClaveUnidad
		{
			get
			{
				return claveUnidadField;
			}
			set
			{
				claveUnidadField = value;
			}
		}

		[XmlAttribute]
		public string Unidad
		{
			get
			{
				return unidadField;
			}
			set
			{
				unidadField = value;
			}
		}

		[XmlAttribute]
		public string Dimensiones
		{
			get
			{
				return dimensionesField;
			}
			set
			{
				dimensionesField = value;
			}
		}

		[XmlAttribute]
		public string MaterialPeligroso
		{
			get
			{
				return materialPeligrosoField;
			}
			set
			{
				materialPeligrosoField = value;
			}
		}

		[XmlIgnore]
		public bool MaterialPeligrosoSpecified
		{
			get
			{
				return materialPeligrosoFieldSpecified;
			}
			set
			{
				materialPeligrosoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string CveMaterialPeligroso
		{
			get
			{
				return cveMaterialPeligrosoField;
			}
			set
			{
				cveMaterialPeligrosoField = value;
			}
		}

		[XmlIgnore]
		public bool CveMaterialPeligrosoSpecified
		{
			get
			{
				return cveMaterialPeligrosoFieldSpecified;
			}
			set
			{
				cveMaterialPeligrosoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string Embalaje
		{
			get
			{
				return embalajeField;
			}
			set
			{
				embalajeField = value;
			}
		}

		[XmlIgnore]
		public bool EmbalajeSpecified
		{
			get
			{
				return embalajeFieldSpecified;
			}
			set
			{
				embalajeFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string DescripEmbalaje
		{
			get
			{
				return descripEmbalajeField;
			}
			set
			{
				descripEmbalajeField = value;
			}
		}

		[XmlAttribute]
		public string SectorCOFEPRIS
		{
			get
			{
				return sectorCOFEPRISField;
			}
			set
			{
				sectorCOFEPRISField = value;
			}
		}

		[XmlIgnore]
		public bool SectorCOFEPRISSpecified
		{
			get
			{
				return sectorCOFEPRISFieldSpecified;
			}
			set
			{
				sectorCOFEPRISFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string NombreIngredienteActivo
		{
			get
			{
				return nombreIngredienteActivoField;
			}
			set
			{
				nombreIngredienteActivoField = value;
			}
		}

		[XmlAttribute]
		public string NomQuimico
		{
			get
			{
				return nomQuimicoField;
			}
			set
			{
				nomQuimicoField = value;
			}
		}

		[XmlAttribute]
		public string DenominacionGenericaProd
		{
			get
			{
				return denominacionGenericaProdField;
			}
			set
			{
				denominacionGenericaProdField = value;
			}
		}

		[XmlAttribute]
		public string DenominacionDistintivaProd
		{
			get
			{
				return denominacionDistintivaProdField;
			}
			set
			{
				denominacionDistintivaProdField = value;
			}
		}

		[XmlAttribute]
		public string Fabricante
		{
			get
			{
				return fabricanteField;
			}
			set
			{
				fabricanteField = value;
			}
		}

		[XmlAttribute(DataType = "date")]
		public DateTime FechaCaducidad
		{
			get
			{
				return fechaCaducidadField;
			}
			set
			{
				fechaCaducidadField = value;
			}
		}

		[XmlIgnore]
		public bool FechaCaducidadSpecified
		{
			get
			{
				return fechaCaducidadFieldSpecified;
			}
			set
			{
				fechaCaducidadFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string LoteMedicamento
		{
			get
			{
				return loteMedicamentoField;
			}
			set
			{
				loteMedicamentoField = value;
			}
		}

		[XmlAttribute]
		public string FormaFarmaceutica
		{
			get
			{
				return formaFarmaceuticaField;
			}
			set
			{
				formaFarmaceuticaField = value;
			}
		}

		[XmlAttribute]
		public string CondicionesEspTransp
		{
			get
			{
				return condicionesEspTranspField;
			}
			set
			{
				condicionesEspTranspField = value;
			}
		}

		[XmlIgnore]
		public bool CondicionesEspTranspSpecified
		{
			get
			{
				return condicionesEspTranspFieldSpecified;
			}
			set
			{
				condicionesEspTranspFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string RegistroSanitarioFolioAutorizacion
		{
			get
			{
				return registroSanitarioFolioAutorizacionField;
			}
			set
			{
				registroSanitarioFolioAutorizacionField = value;
			}
		}

		[XmlAttribute]
		public string PermisoImportacion
		{
			get
			{
				return permisoImportacionField;
			}
			set
			{
				permisoImportacionField = value;
			}
		}

		[XmlAttribute]
		public string FolioImpoVUCEM
		{
			get
			{
				return folioImpoVUCEMField;
			}
			set
			{
				folioImpoVUCEMField = value;
			}
		}

		[XmlAttribute]
		public string NumCAS
		{
			get
			{
				return numCASField;
			}
			set
			{
				numCASField = value;
			}
		}

		[XmlAttribute]
		public string RazonSocialEmpImp
		{
			get
			{
				return razonSocialEmpImpField;
			}
			set
			{
				razonSocialEmpImpField = value;
			}
		}

		[XmlAttribute]
		public string NumRegSanPlagCOFEPRIS
		{
			get
			{
				return numRegSanPlagCOFEPRISField;
			}
			set
			{
				numRegSanPlagCOFEPRISField = value;
			}
		}

		[XmlAttribute]
		public string DatosFabricante
		{
			get
			{
				return datosFabricanteField;
			}
			set
			{
				datosFabricanteField = value;
			}
		}

		[XmlAttribute]
		public string DatosFormulador
		{
			get
			{
				return datosFormuladorField;
			}
			set
			{
				datosFormuladorField = value;
			}
		}

		[XmlAttribute]
		public string DatosMaquilador
		{
			get
			{
				return datosMaquiladorField;
			}
			set
			{
				datosMaquiladorField = value;
			}
		}

		[XmlAttribute]
		public string UsoAutorizado
		{
			get
			{
				return usoAutorizadoField;
			}
			set
			{
				usoAutorizadoField = value;
			}
		}

		[XmlAttribute]
		public decimal PesoEnKg
		{
			get
			{
				return pesoEnKgField;
			}
			set
			{
				pesoEnKgField = value;
			}
		}

		[XmlAttribute]
		public decimal ValorMercancia
		{
			get
			{
				return valorMercanciaField;
			}
			set
			{
				valorMercanciaField = value;
			}
		}

		[XmlIgnore]
		public bool ValorMercanciaSpecified
		{
			get
			{
				return valorMercanciaFieldSpecified;
			}
			set
			{
				valorMercanciaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string Moneda
		{
			get
			{
				return monedaField;
			}
			set
			{
				monedaField = value;
			}
		}

		[XmlIgnore]
		public bool MonedaSpecified
		{
			get
			{
				return monedaFieldSpecified;
			}
			set
			{
				monedaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string FraccionArancelaria
		{
			get
			{
				return fraccionArancelariaField;
			}
			set
			{
				fraccionArancelariaField = value;
			}
		}

		[XmlIgnore]
		public bool FraccionArancelariaSpecified
		{
			get
			{
				return fraccionArancelariaFieldSpecified;
			}
			set
			{
				fraccionArancelariaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string UUIDComercioExt
		{
			get
			{
				return uUIDComercioExtField;
			}
			set
			{
				uUIDComercioExtField = value;
			}
		}

		[XmlAttribute]
		public string TipoMateria
		{
			get
			{
				return tipoMateriaField;
			}
			set
			{
				tipoMateriaField = value;
			}
		}

		[XmlIgnore]
		public bool TipoMateriaSpecified
		{
			get
			{
				return tipoMateriaFieldSpecified;
			}
			set
			{
				tipoMateriaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string DescripcionMateria
		{
			get
			{
				return descripcionMateriaField;
			}
			set
			{
				descripcionMateriaField = value;
			}
		}
	}
}
