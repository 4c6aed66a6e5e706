using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.Nomina12
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
	[XmlRoot(Namespace = "http://www.sat.gob.mx/nomina12", IsNullable = false)]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class Nomina
	{
		private NominaEmisor emisorField;

		private NominaReceptor receptorField;

		private string versionField;

		private string tipoNominaField;

		private DateTime fechaPagoField;

		private DateTime fechaInicialPagoField;

		private DateTime fechaFinalPagoField;

		private decimal numDiasPagadosField;

		private decimal totalPercepcionesField;

		private bool totalPercepcionesFieldSpecified;

		private decimal totalDeduccionesField;

		private bool totalDeduccionesFieldSpecified;

		private decimal totalOtrosPagosField;

		private bool totalOtrosPagosFieldSpecified;

		public NominaEmisor Emisor
		{
			get
			{
				return emisorField;
			}
			set
			{
				emisorField = value;
			}
		}

		public NominaReceptor Receptor
		{
			get
			{
				return receptorField;
			}
			set
			{
				receptorField = value;
			}
		}

		[XmlAttribute]
		public string Version
		{
			get
			{
				return versionField;
			}
			set
			{
				versionField = value;
			}
		}

		[XmlAttribute]
		public string TipoNomina
		{
			get
			{
				return tipoNominaField;
			}
			set
			{
				tipoNominaField = value;
			}
		}

		[XmlAttribute(DataType = "date")]
		public DateTime FechaPago
		{
			get
			{
				return fechaPagoField;
			}
			set
			{
				fechaPagoField = value;
			}
		}

		[XmlAttribute(DataType = "date")]
		public DateTime FechaInicialPago
		{
			get
			{
				return fechaInicialPagoField;
			}
			set
			{
				fechaInicialPagoField = value;
			}
		}

		[XmlAttribute(DataType = "date")]
		public DateTime FechaFinalPago
		{
			get
			{
				return fechaFinalPagoField;
			}
			set
			{
				fechaFinalPagoField = value;
			}
		}

		[XmlAttribute]
		public decimal NumDiasPagados
		{
			get
			{
				return numDiasPagadosField;
			}
			set
			{
				numDiasPagadosField = value;
			}
		}

		[XmlAttribute]
		public decimal TotalPercepciones
		{
			get
			{
				return totalPercepcionesField;
			}
			set
			{
				totalPercepcionesField = value;
			}
		}

		[XmlIgnore]
		public bool TotalPercepcionesSpecified
		{
			get
			{
				return totalPercepcionesFieldSpecified;
			}
			set
			{
				totalPercepcionesFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal TotalDeducciones
		{
			get
			{
				return totalDeduccionesField;
			}
			set
			{
				totalDeduccionesField = value;
			}
		}

		[XmlIgnore]
		public bool TotalDeduccionesSpecified
		{
			get
			{
				return totalDeduccionesFieldSpecified;
			}
			set
			{
				totalDeduccionesFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal TotalOtrosPagos
		{
			get
			{
				return totalOtrosPagosField;
			}
			set
			{
				totalOtrosPagosField = value;
			}
		}

		[XmlIgnore]
		public bool TotalOtrosPagosSpecified
		{
			get
			{
				return totalOtrosPagosFieldSpecified;
			}
			set
			{
				totalOtrosPagosFieldSpecified = value;
			}
		}
	}
}
