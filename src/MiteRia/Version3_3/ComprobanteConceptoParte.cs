using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Version3_3
{
	[Serializable]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/cfd/3")]
	public sealed class ComprobanteConceptoParte
	{
		private string claveProdServField;

		private string noIdentificacionField;

		private decimal cantidadField;

		private string unidadField;

		private string descripcionField;

		private decimal valorUnitarioField;

		private bool valorUnitarioFieldSpecified;

		private decimal importeField;

		private bool importeFieldSpecified;

		[XmlAttribute]
		public string ClaveProdServ
		{
			get
			{
				return claveProdServField;
			}
			set
			{
				claveProdServField = value;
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
		public decimal Cantidad
		{
			get
			{
				return cantidadField;
			}
			set
			{
				cantidadField = value;
			}
		}

		[XmlAttribute]
		public string Unidad
		{
			get
			{
				return unidadField;
			}
			set
			{
				unidadField = value;
			}
		}

		[XmlAttribute]
		public string Descripcion
		{
			get
			{
				return descripcionField;
			}
			set
			{
				descripcionField = value;
			}
		}

		[XmlAttribute]
		public decimal ValorUnitario
		{
			get
			{
				return valorUnitarioField;
			}
			set
			{
				valorUnitarioField = value;
			}
		}

		[XmlIgnore]
		public bool ValorUnitarioSpecified
		{
			get
			{
				return valorUnitarioFieldSpecified;
			}
			set
			{
				valorUnitarioFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public decimal Importe
		{
			get
			{
				return importeField;
			}
			set
			{
				importeField = value;
			}
		}

		[XmlIgnore]
		public bool ImporteSpecified
		{
			get
			{
				return importeFieldSpecified;
			}
			set
			{
				importeFieldSpecified = value;
			}
		}
	}
}
