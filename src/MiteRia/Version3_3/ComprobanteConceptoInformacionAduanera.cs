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
	public sealed class ComprobanteConceptoInformacionAduanera
	{
		private string numeroPedimentoField;

		[XmlAttribute]
		public string NumeroPedimento
		{
			get
			{
				return numeroPedimentoField;
			}
			set
			{
				numeroPedimentoField = value;
			}
		}
	}
}
