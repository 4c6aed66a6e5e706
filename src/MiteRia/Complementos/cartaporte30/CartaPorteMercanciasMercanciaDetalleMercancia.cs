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
	public sealed class CartaPorteMercanciasMercanciaDetalleMercancia
	{
		private string unidadPesoMercField;

		private decimal pesoBrutoField;

		private decimal pesoNetoField;

		private decimal pesoTaraField;

		private int numPiezasField;

		private bool numPiezasFieldSpecified;

		[XmlAttribute]
		public string UnidadPesoMerc
		{
			get
			{
				return unidadPesoMercField;
			}
			set
			{
				unidadPesoMercField = value;
			}
		}

		[XmlAttribute]
		public decimal PesoBruto
		{
			get
			{
				return pesoBrutoField;
			}
			set
			{
				pesoBrutoField = value;
			}
		}

		[XmlAttribute]
		public decimal PesoNeto
		{
			get
			{
				return pesoNetoField;
			}
			set
			{
				pesoNetoField = value;
			}
		}

		[XmlAttribute]
		public decimal PesoTara
		{
			get
			{
				return pesoTaraField;
			}
			set
			{
				pesoTaraField = value;
			}
		}

		[XmlAttribute]
		public int NumPiezas
		{
			get
			{
				return numPiezasField;
			}
			set
			{
				numPiezasField = value;
			}
		}

		[XmlIgnore]
		public bool NumPiezasSpecified
		{
			get
			{
				return numPiezasFieldSpecified;
			}
			set
			{
				numPiezasFieldSpecified = value;
			}
		}
	}
}
