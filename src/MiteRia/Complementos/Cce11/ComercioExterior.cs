using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.Cce11
{
	/// <summary>
	/// Comercio Exterior 1.1 root. Its child nodes have the same members as in 2.0, so the CCE20
	/// classes are used for them; Cce11ToXml writes every node in the 1.1 namespace by hand.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior11")]
	[XmlRoot(Namespace = "http://www.sat.gob.mx/ComercioExterior11", IsNullable = false)]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class ComercioExterior
	{
		private CCE20.ComercioExteriorEmisor emisorField;

		private CCE20.ComercioExteriorPropietario[] propietarioField;

		private CCE20.ComercioExteriorReceptor receptorField;

		private CCE20.ComercioExteriorDestinatario[] destinatarioField;

		private CCE20.ComercioExteriorMercancia[] mercanciasField;

		private string versionField;

		private string motivoTrasladoField;

		private bool motivoTrasladoFieldSpecified;

		private string tipoOperacionField;

		private string claveDePedimentoField;

		private bool claveDePedimentoFieldSpecified;

		private int certificadoOrigenField;

		private bool certificadoOrigenFieldSpecified;

		private string numCertificadoOrigenField;

		private string numeroExportadorConfiableField;

		private string incotermField;

		private bool incotermFieldSpecified;

		private int subdivisionField;

		private bool subdivisionFieldSpecified;

		private string observacionesField;

		private decimal tipoCambioUSDField;

		private bool tipoCambioUSDFieldSpecified;

		private decimal totalUSDField;

		private bool totalUSDFieldSpecified;

		public CCE20.ComercioExteriorEmisor Emisor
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
		public CCE20.ComercioExteriorPropietario[] Propietario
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

		public CCE20.ComercioExteriorReceptor Receptor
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
		public CCE20.ComercioExteriorDestinatario[] Destinatario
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
		public CCE20.ComercioExteriorMercancia[] Mercancias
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
		public string TipoOperacion
		{
			get
			{
				return tipoOperacionField;
			}
			set
			{
				tipoOperacionField = value;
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

		[XmlIgnore]
		public bool ClaveDePedimentoSpecified
		{
			get
			{
				return claveDePedimentoFieldSpecified;
			}
			set
			{
				claveDePedimentoFieldSpecified = value;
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

		[XmlIgnore]
		public bool CertificadoOrigenSpecified
		{
			get
			{
				return certificadoOrigenFieldSpecified;
			}
			set
			{
				certificadoOrigenFieldSpecified = value;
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
		public int Subdivision
		{
			get
			{
				return subdivisionField;
			}
			set
			{
				subdivisionField = value;
			}
		}

		[XmlIgnore]
		public bool SubdivisionSpecified
		{
			get
			{
				return subdivisionFieldSpecified;
			}
			set
			{
				subdivisionFieldSpecified = value;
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

		[XmlIgnore]
		public bool TipoCambioUSDSpecified
		{
			get
			{
				return tipoCambioUSDFieldSpecified;
			}
			set
			{
				tipoCambioUSDFieldSpecified = value;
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

		[XmlIgnore]
		public bool TotalUSDSpecified
		{
			get
			{
				return totalUSDFieldSpecified;
			}
			set
			{
				totalUSDFieldSpecified = value;
			}
		}
	}
}
