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
	}
}
