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
	public sealed class CartaPorteMercanciasMercanciaGuiasIdentificacion
	{
		private string numeroGuiaIdentificacionField;

		private string descripGuiaIdentificacionField;

		private decimal pesoGuiaIdentificacionField;

		[XmlAttribute]
		public string NumeroGuiaIdentificacion
		{
			get
			{
				return numeroGuiaIdentificacionField;
			}
			set
			{
				numeroGuiaIdentificacionField = value;
			}
		}

		[XmlAttribute]
		public string DescripGuiaIdentificacion
		{
			get
			{
				return descripGuiaIdentificacionField;
			}
			set
			{
				descripGuiaIdentificacionField = value;
			}
		}

		[XmlAttribute]
		public decimal PesoGuiaIdentificacion
		{
			get
			{
				return pesoGuiaIdentificacionField;
			}
			set
			{
				pesoGuiaIdentificacionField = value;
			}
		}
	}
}
