using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.ClasesRetenciones
{
	[Serializable]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/esquemas/retencionpago/1")]
	[XmlRoot(Namespace = "http://www.sat.gob.mx/esquemas/retencionpago/1", IsNullable = false)]
	public sealed class Retenciones
	{
		private RetencionesEmisor emisorField;

		private string numCertField;

		private string certField;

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
		public string NumCert
		{
			get
			{
				return numCertField;
			}
			set
			{
				numCertField = value;
			}
		}

		[XmlAttribute]
		public string Cert
		{
			get
			{
				return certField;
			}
			set
			{
				certField = value;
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
