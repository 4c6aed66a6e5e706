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
	[XmlRoot(Namespace = "http://www.sat.gob.mx/cfd/3", IsNullable = false)]
	public sealed class Comprobante
	{
		private ComprobanteEmisor emisorField;

		private ComprobanteReceptor receptorField;

		private ComprobanteConcepto[] conceptosField;

		private ComprobanteImpuestos impuestosField;

		private ComprobanteComplemento[] complementoField;

		private ComprobanteAddenda addendaField;

		private string serieField;

		private string folioField;

		private DateTime fechaField;

		private string selloField;

		private string formaPagoField;

		private bool formaPagoFieldSpecified;

		private string noCertificadoField;

		private string certificadoField;

		private string condicionesDePagoField;

		private decimal subTotalField;

		private decimal descuentoField;

		private bool descuentoFieldSpecified;

		private string monedaField;

		private decimal tipoCambioField;

		private bool tipoCambioFieldSpecified;

		private decimal totalField;

		private string tipoDeComprobanteField;

		private string metodoPagoField;

		private bool metodoPagoFieldSpecified;

		private string lugarExpedicionField;

		private string confirmacionField;

		private string schemaLocationField;

		public ComprobanteEmisor Emisor
		{
			get
			{
				return emisorField;
			}
			set
			{
				emisorField = value;
			}
		}

		public ComprobanteReceptor Receptor
		{
			get
			{
				return receptorField;
			}
			set
			{
				receptorField = value;
			}
		}

		[XmlArrayItem("Concepto", IsNullable = false)]
		public ComprobanteConcepto[] Conceptos
		{
			get
			{
				return conceptosField;
			}
			set
			{
				conceptosField = value;
			}
		}

		public ComprobanteImpuestos Impuestos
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

		[XmlElement("Complemento")]
		public ComprobanteComplemento[] Complemento
		{
			get
			{
				return complementoField;
			}
			set
			{
				complementoField = value;
			}
		}

		public ComprobanteAddenda Addenda
		{
			get
			{
				return addendaField;
			}
			set
			{
				addendaField = value;
			}
		}

		[XmlAttribute]
		public string Serie
		{
			get
			{
				return serieField;
			}
			set
			{
				serieField = value;
			}
		}

		[XmlAttribute]
		public string Folio
		{
			get
			{
				return folioField;
			}
			set
			{
				folioField = value;
			}
		}

		[XmlAttribute]
		public DateTime Fecha
		{
			get
			{
				return fechaField;
			}
			set
			{
				fechaField = value;
			}
		}

		[XmlAttribute]
		public string Sello
		{
			get
			{
				return selloField;
			}
			set
			{
				selloField = value;
			}
		}

		[XmlAttribute]
		public string FormaPago
		{
			get
			{
				return formaPagoField;
			}
			set
			{
				formaPagoField = value;
			}
		}

		[XmlIgnore]
		public bool FormaPagoSpecified
		{
			get
			{
				return formaPagoFieldSpecified;
			}
			set
			{
				formaPagoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string NoCertificado
		{
			get
			{
				return noCertificadoField;
			}
			set
			{
				noCertificadoField = value;
			}
		}

		[XmlAttribute]
		public string Certificado
		{
			get
			{
				return certificadoField;
			}
			set
			{
				certificadoField = value;
			}
		}

		[XmlAttribute]
		public string CondicionesDePago
		{
			get
			{
				return condicionesDePagoField;
			}
			set
			{
				condicionesDePagoField = value;
			}
		}

		[XmlAttribute]
		public decimal SubTotal
		{
			get
			{
				return subTotalField;
			}
			set
			{
				subTotalField = value;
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

		[XmlAttribute]
		public decimal TipoCambio
		{
			get
			{
				return tipoCambioField;
			}
			set
			{
				tipoCambioField = value;
			}
		}

		[XmlIgnore]
		public bool TipoCambioSpecified
		{
			get
			{
				return tipoCambioFieldSpecified;
			}
			set
			{
				tipoCambioFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal Total
		{
			get
			{
				return totalField;
			}
			set
			{
				totalField = value;
			}
		}

		[XmlAttribute]
		public string TipoDeComprobante
		{
			get
			{
				return tipoDeComprobanteField;
			}
			set
			{
				tipoDeComprobanteField = value;
			}
		}

		[XmlAttribute]
		public string MetodoPago
		{
			get
			{
				return metodoPagoField;
			}
			set
			{
				metodoPagoField = value;
			}
		}

		[XmlIgnore]
		public bool MetodoPagoSpecified
		{
			get
			{
				return metodoPagoFieldSpecified;
			}
			set
			{
				metodoPagoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string LugarExpedicion
		{
			get
			{
				return lugarExpedicionField;
			}
			set
			{
				lugarExpedicionField = value;
			}
		}

		[XmlAttribute]
		public string Confirmacion
		{
			get
			{
				return confirmacionField;
			}
			set
			{
				confirmacionField = value;
			}
		}

		[XmlAttribute("schemaLocation", Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
		public string schemaLocation
		{
			get
			{
				return schemaLocationField;
			}
			set
			{
				schemaLocationField = value;
			}
		}
	}
}
