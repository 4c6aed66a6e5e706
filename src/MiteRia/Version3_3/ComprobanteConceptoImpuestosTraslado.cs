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
	public sealed class ComprobanteConceptoImpuestosTraslado
	{
		private decimal baseField;

		private string impuestoField;

		private string tipoFactorField;

		private decimal tasaOCuotaField;

		private bool tasaOCuotaFieldSpecified;

		private decimal importeField;

		private bool importeFieldSpecified;

		[XmlAttribute]
		public decimal Base
		{
			get
			{
				return baseField;
			}
			set
			{
				baseField = value;
			}
		}

		[XmlAttribute]
		public string Impuesto
		{
			get
			{
				return impuestoField;
			}
			set
			{
				impuestoField = value;
			}
		}

		[XmlAttribute]
		public string TipoFactor
		{
			get
			{
				return tipoFactorField;
			}
			set
			{
				tipoFactorField = value;
			}
		}

		[XmlAttribute]
		public decimal TasaOCuota
		{
			get
			{
				return tasaOCuotaField;
			}
			set
			{
				tasaOCuotaField = value;
			}
		}

		[XmlIgnore]
		public bool TasaOCuotaSpecified
		{
			get
			{
				return tasaOCuotaFieldSpecified;
			}
			set
			{
				tasaOCuotaFieldSpecified = value;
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

		[XmlIgnore]
		public bool ImporteSpecified
		{
			get
			{
				return importeFieldSpecified;
			}
			set
			{
				importeFieldSpecified = value;
			}
		}
	}
}
