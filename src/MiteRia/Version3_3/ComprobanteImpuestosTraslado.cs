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
	public sealed class ComprobanteImpuestosTraslado
	{
		private string impuestoField;

		private string tipoFactorField;

		private decimal tasaOCuotaField;

		private decimal importeField;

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
	}
}
