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
	public sealed class RetencionesEmisor
	{
		private string rfcEField;

		[XmlAttribute]
		public string RfcE
		{
			get
			{
				return rfcEField;
			}
			set
			{
				rfcEField = value;
			}
		}
	}
}
