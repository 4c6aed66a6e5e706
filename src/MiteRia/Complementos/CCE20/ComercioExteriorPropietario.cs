using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.CCE20
{
	[Serializable]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	[XmlType(Namespace = "http://www.sat.gob.mx/ComercioExterior20", AnonymousType = true)]
	public sealed class ComercioExteriorPropietario
	{
		private string numRegIdTribField;

		private string residenciaFiscalField;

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
	}
}
