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
	public sealed class CartaPorteUbicacionDomicilio
	{
		private string calleField;

		private string numeroExteriorField;

		private string numeroInteriorField;

		private string coloniaField;

		private string localidadField;

		private string referenciaField;

		private string municipioField;

		private string estadoField;

		private string paisField;

		private string codigoPostalField;

		[XmlAttribute]
		public string Calle
		{
			get
			{
				return calleField;
			}
			set
			{
				calleField = value;
			}
		}

		[XmlAttribute]
		public string NumeroExterior
		{
			get
			{
				return numeroExteriorField;
			}
			set
			{
				numeroExteriorField = value;
			}
		}

		[XmlAttribute]
		public string NumeroInterior
		{
			get
			{
				return numeroInteriorField;
			}
			set
			{
				numeroInteriorField = value;
			}
		}

		[XmlAttribute]
		public string Colonia
		{
			get
			{
				return coloniaField;
			}
			set
			{
				coloniaField = value;
			}
		}

		[XmlAttribute]
		public string Localidad
		{
			get
			{
				return localidadField;
			}
			set
			{
				localidadField = value;
			}
		}

		[XmlAttribute]
		public string Referencia
		{
			get
			{
				return referenciaField;
			}
			set
			{
				referenciaField = value;
			}
		}

		[XmlAttribute]
		public string Municipio
		{
			get
			{
				return municipioField;
			}
			set
			{
				municipioField = value;
			}
		}

		[XmlAttribute]
		public string Estado
		{
			get
			{
				return estadoField;
			}
			set
			{
				estadoField = value;
			}
		}

		[XmlAttribute]
		public string Pais
		{
			get
			{
				return paisField;
			}
			set
			{
				paisField = value;
			}
		}

		[XmlAttribute]
		public string CodigoPostal
		{
			get
			{
				return codigoPostalField;
			}
			set
			{
				codigoPostalField = value;
			}
		}
	}
}
