using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.ClasesRetenciones.Ver20
{
	[Serializable]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/esquemas/retencionpago/2")]
	[XmlRoot(Namespace = "http://www.sat.gob.mx/esquemas/retencionpago/2", IsNullable = false)]
	public sealed class Retenciones
	{
		private RetencionesEmisor emisorField;

		private string noCertificadoField;

		private string certificadoField;

		private string selloField;

		private DateTime fechaExpField;

		public RetencionesEmisor Emisor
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
		public DateTime FechaExp
		{
			get
			{
				return fechaExpField;
			}
			set
			{
				fechaExpField = value;
			}
		}
	}
}
