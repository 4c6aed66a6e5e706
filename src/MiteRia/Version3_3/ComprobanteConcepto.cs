using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Version3_3
{
	[Serializable]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
	public sealed class ComprobanteConcepto
	{
		private ComprobanteConceptoImpuestos impuestosField;

		private ComprobanteConceptoInformacionAduanera[] informacionAduaneraField;

		private ComprobanteConceptoComplementoConcepto complementoConceptoField;

		private ComprobanteConceptoParte[] parteField;

		private string claveProdServField;

		private string noIdentificacionField;

		private decimal cantidadField;

		private string claveUnidadField;

		private string unidadField;

		private string descripcionField;

		private decimal valorUnitarioField;

		private decimal importeField;

		private decimal descuentoField;

		private bool descuentoFieldSpecified;

		public ComprobanteConceptoImpuestos Impuestos
		{
			get
			{
				return impuestosField;
			}
			set
			{
				impuestosField = value;
			}
		}

		[XmlElement("InformacionAduanera")]
		public ComprobanteConceptoInformacionAduanera[] InformacionAduanera
		{
			get
			{
				return informacionAduaneraField;
			}
			set
			{
				informacionAduaneraField = value;
			}
		}

		public ComprobanteConceptoComplementoConcepto ComplementoConcepto
		{
			get
			{
				return complementoConceptoField;
			}
			set
			{
				complementoConceptoField = value;
			}
		}

		[XmlElement("Parte")]
		public ComprobanteConceptoParte[] Parte
		{
			get
			{
				return parteField;
			}
			set
			{
				parteField = value;
			}
		}

		[XmlAttribute]
		public string ClaveProdServ
		{
			get
			{
				return claveProdServField;
			}
			set
			{
				claveProdServField = value;
			}
		}

		[XmlAttribute]
		public string NoIdentificacion
		{
			get
			{
				return noIdentificacionField;
			}
			set
			{
				noIdentificacionField = value;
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
		public decimal ValorUnitario
		{
			get
			{
				return valorUnitarioField;
			}
			set
			{
				valorUnitarioField = value;
			}
		}

		[XmlAttribute]
		public decimal Importe
		{
			get
			{
				return importeField;
			}
			set
			{
				importeField = value;
			}
		}

		[XmlAttribute]
		public decimal Descuento
		{
			get
			{
				return descuentoField;
			}
			set
			{
				descuentoField = value;
			}
		}

		[XmlIgnore]
		public bool DescuentoSpecified
		{
			get
			{
				return descuentoFieldSpecified;
			}
			set
			{
				descuentoFieldSpecified = value;
			}
		}
	}
}
