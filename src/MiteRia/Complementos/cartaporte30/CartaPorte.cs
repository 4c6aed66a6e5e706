using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte30
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/CartaPorte30")]
	[XmlRoot(Namespace = "http://www.sat.gob.mx/CartaPorte30", IsNullable = false)]
	[DesignerCategory("code")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	[DebuggerStepThrough]
	public sealed class CartaPorte
	{
		private CartaPorteUbicacion[] ubicacionesField;

		private CartaPorteMercancias mercanciasField;

		[XmlArrayItem("Ubicacion", IsNullable = false)]
		public CartaPorteUbicacion[] Ubicaciones
		{
			get
			{
				return ubicacionesField;
			}
			set
			{
				ubicacionesField = value;
			}
		}

		public CartaPorteMercancias Mercancias
		{
			get
			{
				return mercanciasField;
			}
			set
			{
				mercanciasField = value;
			}
		}
	}
}
