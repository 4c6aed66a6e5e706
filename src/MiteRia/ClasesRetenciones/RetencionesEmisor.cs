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
	public sealed class RetencionesEmisor
	{
		private string rFCEmisorField;

		[XmlAttribute]
		public string RFCEmisor
		{
			get
			{
				return rFCEmisorField;
			}
			set
			{
				rFCEmisorField = value;
			}
		}
	}
}
