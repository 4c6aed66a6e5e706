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
	public sealed class CartaPorteMercanciasMercanciaDocumentacionAduanera
	{
		private string tipoDocumentoField;

		private string numPedimentoField;

		private string identDocAduaneroField;

		private string rFCImpoField;

		[XmlAttribute]
		public string TipoDocumento
		{
			get
			{
				return tipoDocumentoField;
			}
			set
			{
				tipoDocumentoField = value;
			}
		}

		[XmlAttribute]
		public string NumPedimento
		{
			get
			{
				return numPedimentoField;
			}
			set
			{
				numPedimentoField = value;
			}
		}

		[XmlAttribute]
		public string IdentDocAduanero
		{
			get
			{
				return identDocAduaneroField;
			}
			set
			{
				identDocAduaneroField = value;
			}
		}

		[XmlAttribute]
		public string RFCImpo
		{
			get
			{
				return rFCImpoField;
			}
			set
			{
				rFCImpoField = value;
			}
		}
	}
}
