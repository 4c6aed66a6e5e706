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
	public sealed class NominaReceptor
	{
		private string curpField;

		private string numSeguridadSocialField;

		private DateTime fechaInicioRelLaboralField;

		private bool fechaInicioRelLaboralFieldSpecified;

		private string antigüedadField;

		private string tipoContratoField;

		private NominaReceptorSindicalizado sindicalizadoField;

		private bool sindicalizadoFieldSpecified;

		private string tipoJornadaField;

		private bool tipoJornadaFieldSpecified;

		private string tipoRegimenField;

		private string numEmpleadoField;

		private string departamentoField;

		private string puestoField;

		private string riesgoPuestoField;

		private bool riesgoPuestoFieldSpecified;

		private string periodicidadPagoField;

		private string bancoField;

		private bool bancoFieldSpecified;

		private string cuentaBancariaField;

		private decimal salarioBaseCotAporField;

		private bool salarioBaseCotAporFieldSpecified;

		private decimal salarioDiarioIntegradoField;

		private bool salarioDiarioIntegradoFieldSpecified;

		private string claveEntFedField;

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
		public string NumSeguridadSocial
		{
			get
			{
				return numSeguridadSocialField;
			}
			set
			{
				numSeguridadSocialField = value;
			}
		}

		[XmlAttribute(DataType = "date")]
		public DateTime FechaInicioRelLaboral
		{
			get
			{
				return fechaInicioRelLaboralField;
			}
			set
			{
				fechaInicioRelLaboralField = value;
			}
		}

		[XmlIgnore]
		public bool FechaInicioRelLaboralSpecified
		{
			get
			{
				return fechaInicioRelLaboralFieldSpecified;
			}
			set
			{
				fechaInicioRelLaboralFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string Antigüedad
		{
			get
			{
				return antigüedadField;
			}
			set
			{
				antigüedadField = value;
			}
		}

		[XmlAttribute]
		public string TipoContrato
		{
			get
			{
				return tipoContratoField;
			}
			set
			{
				tipoContratoField = value;
			}
		}

		[XmlAttribute]
		public NominaReceptorSindicalizado Sindicalizado
		{
			get
			{
				return sindicalizadoField;
			}
			set
			{
				sindicalizadoField = value;
			}
		}

		[XmlIgnore]
		public bool SindicalizadoSpecified
		{
			get
			{
				return sindicalizadoFieldSpecified;
			}
			set
			{
				sindicalizadoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string TipoJornada
		{
			get
			{
				return tipoJornadaField;
			}
			set
			{
				tipoJornadaField = value;
			}
		}

		[XmlIgnore]
		public bool TipoJornadaSpecified
		{
			get
			{
				return tipoJornadaFieldSpecified;
			}
			set
			{
				tipoJornadaFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string TipoRegimen
		{
			get
			{
				return tipoRegimenField;
			}
			set
			{
				tipoRegimenField = value;
			}
		}

		[XmlAttribute]
		public string NumEmpleado
		{
			get
			{
				return numEmpleadoField;
			}
			set
			{
				numEmpleadoField = value;
			}
		}

		[XmlAttribute]
		public string Departamento
		{
			get
			{
				return departamentoField;
			}
			set
			{
				departamentoField = value;
			}
		}

		[XmlAttribute]
		public string Puesto
		{
			get
			{
				return puestoField;
			}
			set
			{
				puestoField = value;
			}
		}

		[XmlAttribute]
		public string RiesgoPuesto
		{
			get
			{
				return riesgoPuestoField;
			}
			set
			{
				riesgoPuestoField = value;
			}
		}

		[XmlIgnore]
		public bool RiesgoPuestoSpecified
		{
			get
			{
				return riesgoPuestoFieldSpecified;
			}
			set
			{
				riesgoPuestoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string PeriodicidadPago
		{
			get
			{
				return periodicidadPagoField;
			}
			set
			{
				periodicidadPagoField = value;
			}
		}

		[XmlAttribute]
		public string Banco
		{
			get
			{
				return bancoField;
			}
			set
			{
				bancoField = value;
			}
		}

		[XmlIgnore]
		public bool BancoSpecified
		{
			get
			{
				return bancoFieldSpecified;
			}
			set
			{
				bancoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string CuentaBancaria
		{
			get
			{
				return cuentaBancariaField;
			}
			set
			{
				cuentaBancariaField = value;
			}
		}

		[XmlAttribute]
		public decimal SalarioBaseCotApor
		{
			get
			{
				return salarioBaseCotAporField;
			}
			set
			{
				salarioBaseCotAporField = value;
			}
		}

		[XmlIgnore]
		public bool SalarioBaseCotAporSpecified
		{
			get
			{
				return salarioBaseCotAporFieldSpecified;
			}
			set
			{
				salarioBaseCotAporFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal SalarioDiarioIntegrado
		{
			get
			{
				return salarioDiarioIntegradoField;
			}
			set
			{
				salarioDiarioIntegradoField = value;
			}
		}

		[XmlIgnore]
		public bool SalarioDiarioIntegradoSpecified
		{
			get
			{
				return salarioDiarioIntegradoFieldSpecified;
			}
			set
			{
				salarioDiarioIntegradoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string ClaveEntFed
		{
			get
			{
				return claveEntFedField;
			}
			set
			{
				claveEntFedField = value;
			}
		}
	}
}
