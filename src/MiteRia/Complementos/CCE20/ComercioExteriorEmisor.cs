using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.CCE20
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/ComercioExterior20")]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class ComercioExteriorEmisor
	{
		private ComercioExteriorEmisorDomicilio domicilioField;

		private string curpField;

		public ComercioExteriorEmisorDomicilio Domicilio
		{
			get
			{
				return domicilioField;
			}
			set
			{
				domicilioField = value;
			}
		}

		[XmlAttribute]
		public string Curp
		{
			get
			{
				return curpField;
			}
			set
			{
				curpField = value;
			}
		}
	}
}
