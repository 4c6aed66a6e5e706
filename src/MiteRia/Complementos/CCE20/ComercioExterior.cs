using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.CCE20
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior20")]
	[XmlRoot(Namespace = "http://www.sat.gob.mx/ComercioExterior20", IsNullable = false)]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class ComercioExterior
	{
		private ComercioExteriorEmisor emisorField;

		private ComercioExteriorPropietario[] propietarioField;

		private ComercioExteriorReceptor receptorField;

		private ComercioExteriorDestinatario[] destinatarioField;

		private ComercioExteriorMercancia[] mercanciasField;

		private string versionField;

		private string motivoTrasladoField;

		private bool motivoTrasladoFieldSpecified;

		private string claveDePedimentoField;

		private int certificadoOrigenField;

		private string numCertificadoOrigenField;

		private string numeroExportadorConfiableField;

		private string incotermField;

		private bool incotermFieldSpecified;

		private string observacionesField;

		private decimal tipoCambioUSDField;

		private decimal totalUSDField;

		public ComercioExteriorEmisor Emisor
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

		[XmlElement("Propietario")]
		public ComercioExteriorPropietario[] Propietario
		{
			get
			{
				return propietarioField;
			}
			set
			{
				propietarioField = value;
			}
		}

		public ComercioExteriorReceptor Receptor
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

		[XmlElement("Destinatario")]
		public ComercioExteriorDestinatario[] Destinatario
		{
			get
			{
				return destinatarioField;
			}
			set
			{
				destinatarioField = value;
			}
		}

		[XmlArrayItem("Mercancia", IsNullable = false)]
		public ComercioExteriorMercancia[] Mercancias
		{
			get
			{
				return mercanciasField;
			}
			set
			{
				mercanciasField = value;
			}
		}

		[XmlAttribute]
		public string Version
		{
			get
			{
				return versionField;
			}
			set
			{
				versionField = value;
			}
		}

		[XmlAttribute]
		public string MotivoTraslado
		{
			get
			{
				return motivoTrasladoField;
			}
			set
			{
				motivoTrasladoField = value;
			}
		}

		[XmlIgnore]
		public bool MotivoTrasladoSpecified
		{
			get
			{
				return motivoTrasladoFieldSpecified;
			}
			set
			{
				motivoTrasladoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string ClaveDePedimento
		{
			get
			{
				return claveDePedimentoField;
			}
			set
			{
				claveDePedimentoField = value;
			}
		}

		[XmlAttribute]
		public int CertificadoOrigen
		{
			get
			{
				return certificadoOrigenField;
			}
			set
			{
				certificadoOrigenField = value;
			}
		}

		[XmlAttribute]
		public string NumCertificadoOrigen
		{
			get
			{
				return numCertificadoOrigenField;
			}
			set
			{
				numCertificadoOrigenField = value;
			}
		}

		[XmlAttribute]
		public string NumeroExportadorConfiable
		{
			get
			{
				return numeroExportadorConfiableField;
			}
			set
			{
				numeroExportadorConfiableField = value;
			}
		}

		[XmlAttribute]
		public string Incoterm
		{
			get
			{
				return incotermField;
			}
			set
			{
				incotermField = value;
			}
		}

		[XmlIgnore]
		public bool IncotermSpecified
		{
			get
			{
				return incotermFieldSpecified;
			}
			set
			{
				incotermFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string Observaciones
		{
			get
			{
				return observacionesField;
			}
			set
			{
				observacionesField = value;
			}
		}

		[XmlAttribute]
		public decimal TipoCambioUSD
		{
			get
			{
				return tipoCambioUSDField;
			}
			set
			{
				tipoCambioUSDField = value;
			}
		}

		[XmlAttribute]
		public decimal TotalUSD
		{
			get
			{
				return totalUSDField;
			}
			set
			{
				totalUSDField = value;
			}
		}
	}
}
