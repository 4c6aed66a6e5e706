using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.Nomina12
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class NominaEmisor
	{
		private NominaEmisorEntidadSNCF entidadSNCFField;

		private string curpField;

		private string registroPatronalField;

		private string rfcPatronOrigenField;

		public NominaEmisorEntidadSNCF EntidadSNCF
		{
			get
			{
				return entidadSNCFField;
			}
			set
			{
				entidadSNCFField = value;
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

		[XmlAttribute]
		public string RegistroPatronal
		{
			get
			{
				return registroPatronalField;
			}
			set
			{
				registroPatronalField = value;
			}
		}

		[XmlAttribute]
		public string RfcPatronOrigen
		{
			get
			{
				return rfcPatronOrigenField;
			}
			set
			{
				rfcPatronOrigenField = value;
			}
		}
	}
}
