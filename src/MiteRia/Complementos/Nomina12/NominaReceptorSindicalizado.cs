using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace MiteRia.Complementos.Nomina12
{
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = "http://www.sat.gob.mx/nomina12")]
	[GeneratedCode("xsd", "4.0.30319.17929")]
	public enum NominaReceptorSindicalizado
	{
		Sí,
		No
	}
}
