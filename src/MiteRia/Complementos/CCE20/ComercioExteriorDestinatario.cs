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
	[XmlType(Namespace = "http://www.sat.gob.mx/ComercioExterior20", AnonymousType = true)]
	[DebuggerStepThrough]
	public sealed class ComercioExteriorDestinatario
	{
		private ComercioExteriorDestinatarioDomicilio[] domicilioField;

		private string numRegIdTribField;

		private string nombreField;

		[XmlElement("Domicilio")]
		public ComercioExteriorDestinatarioDomicilio[] Domicilio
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
	}
}
