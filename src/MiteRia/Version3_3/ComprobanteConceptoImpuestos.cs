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
	public sealed class ComprobanteConceptoImpuestos
	{
		private ComprobanteConceptoImpuestosTraslado[] trasladosField;

		private ComprobanteConceptoImpuestosRetencion[] retencionesField;

		[XmlArrayItem("Traslado", IsNullable = false)]
		public ComprobanteConceptoImpuestosTraslado[] Traslados
		{
			get
			{
				return trasladosField;
			}
			set
			{
				trasladosField = value;
			}
		}

		[XmlArrayItem("Retencion", IsNullable = false)]
		public ComprobanteConceptoImpuestosRetencion[] Retenciones
		{
			get
			{
				return retencionesField;
			}
			set
			{
				retencionesField = value;
			}
		}
	}
}
