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

		private string versionField;

		private string idCCPField;

		private string transpInternacField;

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

		[XmlAttribute]
		public string Version
		{
			get
			{
				return versionField;
			}
			set
			{
				versionField = value;
			}
		}

		[XmlAttribute]
		public string IdCCP
		{
			get
			{
				return idCCPField;
			}
			set
			{
				idCCPField = value;
			}
		}

		[XmlAttribute]
		public string TranspInternac
		{
			get
			{
				return transpInternacField;
			}
			set
			{
				transpInternacField = value;
			}
		}
	}
}
