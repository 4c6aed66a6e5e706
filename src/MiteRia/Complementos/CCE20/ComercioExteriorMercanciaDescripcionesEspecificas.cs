using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.CCE20
{
	[Serializable]
	[XmlType(Namespace = "http://www.sat.gob.mx/ComercioExterior20", AnonymousType = true)]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class ComercioExteriorMercanciaDescripcionesEspecificas
	{
		private string marcaField;

		private string modeloField;

		private string subModeloField;

		private string numeroSerieField;

		[XmlAttribute]
		public string Marca
		{
			get
			{
				return marcaField;
			}
			set
			{
				marcaField = value;
			}
		}

		[XmlAttribute]
		public string Modelo
		{
			get
			{
				return modeloField;
			}
			set
			{
				modeloField = value;
			}
		}

		[XmlAttribute]
		public string SubModelo
		{
			get
			{
				return subModeloField;
			}
			set
			{
				subModeloField = value;
			}
		}

		[XmlAttribute]
		public string NumeroSerie
		{
			get
			{
				return numeroSerieField;
			}
			set
			{
				numeroSerieField = value;
			}
		}
	}
}
