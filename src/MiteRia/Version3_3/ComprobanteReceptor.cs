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
	public sealed class ComprobanteReceptor
	{
		private string rfcField;

		private string nombreField;

		private string residenciaFiscalField;

		private bool residenciaFiscalFieldSpecified;

		private string numRegIdTribField;

		private string usoCFDIField;

		[XmlAttribute]
		public string Rfc
		{
			get
			{
				return rfcField;
			}
			set
			{
				rfcField = value;
			}
		}

		[XmlAttribute]
		public string Nombre
		{
			get
			{
				return nombreField;
			}
			set
			{
				nombreField = value;
			}
		}

		[XmlAttribute]
		public string ResidenciaFiscal
		{
			get
			{
				return residenciaFiscalField;
			}
			set
			{
				residenciaFiscalField = value;
			}
		}

		[XmlIgnore]
		public bool ResidenciaFiscalSpecified
		{
			get
			{
				return residenciaFiscalFieldSpecified;
			}
			set
			{
				residenciaFiscalFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string NumRegIdTrib
		{
			get
			{
				return numRegIdTribField;
			}
			set
			{
				numRegIdTribField = value;
			}
		}

		[XmlAttribute]
		public string UsoCFDI
		{
			get
			{
				return usoCFDIField;
			}
			set
			{
				usoCFDIField = value;
			}
		}
	}
}
