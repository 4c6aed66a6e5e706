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
	public sealed class CartaPorteMercancias
	{
		private CartaPorteMercanciasMercancia[] mercanciaField;

		private decimal pesoBrutoTotalField;

		private string unidadPesoField;

		private decimal pesoNetoTotalField;

		private bool pesoNetoTotalFieldSpecified;

		private int numTotalMercanciasField;

		private decimal cargoPorTasacionField;

		private bool cargoPorTasacionFieldSpecified;

		private string logisticaInversaRecoleccionDevolucionField;

		private bool logisticaInversaRecoleccionDevolucionFieldSpecified;

		[XmlElement("Mercancia")]
		public CartaPorteMercanciasMercancia[] Mercancia
		{
			get
			{
				return mercanciaField;
			}
			set
			{
				mercanciaField = value;
			}
		}

		[XmlAttribute]
		public decimal PesoBrutoTotal
		{
			get
			{
				return pesoBrutoTotalField;
			}
			set
			{
				pesoBrutoTotalField = value;
			}
		}

		[XmlAttribute]
		public string UnidadPeso
		{
			get
			{
				return unidadPesoField;
			}
			set
			{
				unidadPesoField = value;
			}
		}

		[XmlAttribute]
		public decimal PesoNetoTotal
		{
			get
			{
				return pesoNetoTotalField;
			}
			set
			{
				pesoNetoTotalField = value;
			}
		}

		[XmlIgnore]
		public bool PesoNetoTotalSpecified
		{
			get
			{
				return pesoNetoTotalFieldSpecified;
			}
			set
			{
				pesoNetoTotalFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public int NumTotalMercancias
		{
			get
			{
				return numTotalMercanciasField;
			}
			set
			{
				numTotalMercanciasField = value;
			}
		}

		[XmlAttribute]
		public decimal CargoPorTasacion
		{
			get
			{
				return cargoPorTasacionField;
			}
			set
			{
				cargoPorTasacionField = value;
			}
		}

		[XmlIgnore]
		public bool CargoPorTasacionSpecified
		{
			get
			{
				return cargoPorTasacionFieldSpecified;
			}
			set
			{
				cargoPorTasacionFieldSpecified = value;
			}
		}

		[XmlAttribute]
		public string LogisticaInversaRecoleccionDevolucion
		{
			get
			{
				return logisticaInversaRecoleccionDevolucionField;
			}
			set
			{
				logisticaInversaRecoleccionDevolucionField = value;
			}
		}

		[XmlIgnore]
		public bool LogisticaInversaRecoleccionDevolucionSpecified
		{
			get
			{
				return logisticaInversaRecoleccionDevolucionFieldSpecified;
			}
			set
			{
				logisticaInversaRecoleccionDevolucionFieldSpecified = value;
			}
		}
	}
}
