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
	public sealed class NominaEmisorEntidadSNCF
	{
		private string origenRecursoField;

		private decimal montoRecursoPropioField;

		private bool montoRecursoPropioFieldSpecified;

		[XmlAttribute]
		public string OrigenRecurso
		{
			get
			{
				return origenRecursoField;
			}
			set
			{
				origenRecursoField = value;
			}
		}

		[XmlAttribute]
		public decimal MontoRecursoPropio
		{
			get
			{
				return montoRecursoPropioField;
			}
			set
			{
				montoRecursoPropioField = value;
			}
		}

		[XmlIgnore]
		public bool MontoRecursoPropioSpecified
		{
			get
			{
				return montoRecursoPropioFieldSpecified;
			}
			set
			{
				montoRecursoPropioFieldSpecified = value;
			}
		}
	}
}
