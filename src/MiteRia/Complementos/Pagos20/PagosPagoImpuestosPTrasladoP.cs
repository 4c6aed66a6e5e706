using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.Pagos20
{
	/// <remarks/>
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.sat.gob.mx/Pagos20")]
	[Serializable]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
	public sealed class PagosPagoImpuestosPTrasladoP
	{
		private decimal basePField;
		private string impuestoPField;
		private string tipoFactorPField;
		private decimal tasaOCuotaPField;
		private bool tasaOCuotaPFieldSpecified;
		private decimal importePField;
		private bool importePFieldSpecified;

		public PagosPagoImpuestosPTrasladoP()
		{
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal BaseP
		{
			get
			{
				return basePField;
			}
			set
			{
				basePField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string ImpuestoP
		{
			get
			{
				return impuestoPField;
			}
			set
			{
				impuestoPField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string TipoFactorP
		{
			get
			{
				return tipoFactorPField;
			}
			set
			{
				tipoFactorPField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal TasaOCuotaP
		{
			get
			{
				return tasaOCuotaPField;
			}
			set
			{
				tasaOCuotaPField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool TasaOCuotaPSpecified
		{
			get
			{
				return tasaOCuotaPFieldSpecified;
			}
			set
			{
				tasaOCuotaPFieldSpecified = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public decimal ImporteP
		{
			get
			{
				return importePField;
			}
			set
			{
				importePField = value;
			}
		}

		/// <remarks/>
		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public bool ImportePSpecified
		{
			get
			{
				return importePFieldSpecified;
			}
			set
			{
				importePFieldSpecified = value;
			}
		}
	}
}
