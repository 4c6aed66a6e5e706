using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte30
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/CartaPorte30")]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class CartaPorteUbicacion
	{
		private CartaPorteUbicacionDomicilio domicilioField;

		private string tipoUbicacionField;

		private string iDUbicacionField;

		private string rFCRemitenteDestinatarioField;

		private string nombreRemitenteDestinatarioField;

		private string numRegIdTribField;

		private string residenciaFiscalField;

		private bool residenciaFiscalFieldSpecified;

		private string numEstacionField;

		private bool numEstacionFieldSpecified;

		private string nombreEstacionField;

		private string navegacionTraficoField;

		private bool navegacionTraficoFieldSpecified;

		private DateTime fechaHoraSalidaLlegadaField;

		private string tipoEstacionField;

		private bool tipoEstacionFieldSpecified;

		private decimal distanciaRecorridaField;

		private bool distanciaRecorridaFieldSpecified;

		public CartaPorteUbicacionDomicilio Domicilio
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
		public string TipoUbicacion
		{
			get
			{
				return tipoUbicacionField;
			}
			set
			{
				tipoUbicacionField = value;
			}
		}

		[XmlAttribute]
		public string IDUbicacion
		{
			get
			{
				return iDUbicacionField;
			}
			set
			{
				iDUbicacionField = value;
			}
		}

		[XmlAttribute]
		public string RFCRemitenteDestinatario
		{
			get
			{
				return rFCRemitenteDestinatarioField;
			}
			set
			{
				rFCRemitenteDestinatarioField = value;
			}
		}

		[XmlAttribute]
		public string NombreRemitenteDestinatario
		{
			get
			{
				return nombreRemitenteDestinatarioField;
			}
			set
			{
				nombreRemitenteDestinatarioField = value;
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

		[XmlIgnore]
		public bool ResidenciaFiscalSpecified
		{
			get
			{
				return residenciaFiscalFieldSpecified;
			}
			set
			{
				residenciaFiscalFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string NumEstacion
		{
			get
			{
				return numEstacionField;
			}
			set
			{
				numEstacionField = value;
			}
		}

		[XmlIgnore]
		public bool NumEstacionSpecified
		{
			get
			{
				return numEstacionFieldSpecified;
			}
			set
			{
				numEstacionFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string NombreEstacion
		{
			get
			{
				return nombreEstacionField;
			}
			set
			{
				nombreEstacionField = value;
			}
		}

		[XmlAttribute]
		public string NavegacionTrafico
		{
			get
			{
				return navegacionTraficoField;
			}
			set
			{
				navegacionTraficoField = value;
			}
		}

		[XmlIgnore]
		public bool NavegacionTraficoSpecified
		{
			get
			{
				return navegacionTraficoFieldSpecified;
			}
			set
			{
				navegacionTraficoFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public DateTime FechaHoraSalidaLlegada
		{
			get
			{
				return fechaHoraSalidaLlegadaField;
			}
			set
			{
				fechaHoraSalidaLlegadaField = value;
			}
		}

		[XmlAttribute]
		public string TipoEstacion
		{
			get
			{
				return tipoEstacionField;
			}
			set
			{
				tipoEstacionField = value;
			}
		}

		[XmlIgnore]
		public bool TipoEstacionSpecified
		{
			get
			{
				return tipoEstacionFieldSpecified;
			}
			set
			{
				tipoEstacionFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal DistanciaRecorrida
		{
			get
			{
				return distanciaRecorridaField;
			}
			set
			{
				distanciaRecorridaField = value;
			}
		}

		[XmlIgnore]
		public bool DistanciaRecorridaSpecified
		{
			get
			{
				return distanciaRecorridaFieldSpecified;
			}
			set
			{
				distanciaRecorridaFieldSpecified = value;
			}
		}
	}
}
