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
	public sealed class ComercioExteriorMercancia
	{
		private ComercioExteriorMercanciaDescripcionesEspecificas[] descripcionesEspecificasField;

		private string noIdentificacionField;

		private string fraccionArancelariaField;

		private bool fraccionArancelariaFieldSpecified;

		private decimal cantidadAduanaField;

		private bool cantidadAduanaFieldSpecified;

		private string unidadAduanaField;

		private bool unidadAduanaFieldSpecified;

		private decimal valorUnitarioAduanaField;

		private bool valorUnitarioAduanaFieldSpecified;

		private decimal valorDolaresField;

		[XmlElement("DescripcionesEspecificas")]
		public ComercioExteriorMercanciaDescripcionesEspecificas[] DescripcionesEspecificas
		{
			get
			{
				return descripcionesEspecificasField;
			}
			set
			{
				descripcionesEspecificasField = value;
			}
		}

		[XmlAttribute]
		public string NoIdentificacion
		{
			get
			{
				return noIdentificacionField;
			}
			set
			{
				noIdentificacionField = value;
			}
		}

		[XmlAttribute]
		public string FraccionArancelaria
		{
			get
			{
				return fraccionArancelariaField;
			}
			set
			{
				fraccionArancelariaField = value;
			}
		}

		[XmlIgnore]
		public bool FraccionArancelariaSpecified
		{
			get
			{
				return fraccionArancelariaFieldSpecified;
			}
			set
			{
				fraccionArancelariaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal CantidadAduana
		{
			get
			{
				return cantidadAduanaField;
			}
			set
			{
				cantidadAduanaField = value;
			}
		}

		[XmlIgnore]
		public bool CantidadAduanaSpecified
		{
			get
			{
				return cantidadAduanaFieldSpecified;
			}
			set
			{
				cantidadAduanaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string UnidadAduana
		{
			get
			{
				return unidadAduanaField;
			}
			set
			{
				unidadAduanaField = value;
			}
		}

		[XmlIgnore]
		public bool UnidadAduanaSpecified
		{
			get
			{
				return unidadAduanaFieldSpecified;
			}
			set
			{
				unidadAduanaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal ValorUnitarioAduana
		{
			get
			{
				return valorUnitarioAduanaField;
			}
			set
			{
				valorUnitarioAduanaField = value;
			}
		}

		[XmlIgnore]
		public bool ValorUnitarioAduanaSpecified
		{
			get
			{
				return valorUnitarioAduanaFieldSpecified;
			}
			set
			{
				valorUnitarioAduanaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal ValorDolares
		{
			get
			{
				return valorDolaresField;
			}
			set
			{
				valorDolaresField = value;
			}
		}
	}
}
