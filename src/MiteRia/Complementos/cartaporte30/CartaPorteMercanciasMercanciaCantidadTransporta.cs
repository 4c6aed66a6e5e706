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
	public sealed class CartaPorteMercanciasMercanciaCantidadTransporta
	{
		private decimal cantidadField;

		private string iDOrigenField;

		private string iDDestinoField;

		private string cvesTransporteField;

		private bool cvesTransporteFieldSpecified;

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
		public string IDOrigen
		{
			get
			{
				return iDOrigenField;
			}
			set
			{
				iDOrigenField = value;
			}
		}

		[XmlAttribute]
		public string IDDestino
		{
			get
			{
				return iDDestinoField;
			}
			set
			{
				iDDestinoField = value;
			}
		}

		[XmlAttribute]
		public string CvesTransporte
		{
			get
			{
				return cvesTransporteField;
			}
			set
			{
				cvesTransporteField = value;
			}
		}

		[XmlIgnore]
		public bool CvesTransporteSpecified
		{
			get
			{
				return cvesTransporteFieldSpecified;
			}
			set
			{
				cvesTransporteFieldSpecified = value;
			}
		}
	}
}
