using System;
using System.Reflection;

namespace MiteRia.Utils
{
    /// <summary>
    /// Text of an enum member, taken from its StringValue attribute; null when it has none.
    /// </summary>
    static class StringEnum
    {
        public static string GetStringValue(Enum value)
        {
            FieldInfo fi = value.GetType().GetField(value.ToString());
            StringValueAttribute[] attrs = (StringValueAttribute[])fi.GetCustomAttributes(typeof(StringValueAttribute), false);
            return attrs.Length > 0 ? attrs[0].Value : null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }

    /// <summary>
    /// Messages of the Comercio Exterior builders: format strings, or the parameter name that an
    /// ArgumentException carries.
    /// </summary>
    enum CFDI_Messages
    {
        [StringValue("Falta {0}")]
        CeroNull,
        [StringValue("El valor {0} no puede ser cero, nulo o vacío.")]
        CeroNull_Msg,
        [StringValue("{0} no es un Valor Válido.")]
        ValorInvalido,
        [StringValue("No existe la Mercancía con Indice {0}")]
        IndexMercancia_Invalido,
        [StringValue("Falta DefineComplementoExterior")]
        cce_complementoNull,
        [StringValue("pFraccionAranc")]
        FraccionArancelaria,
        [StringValue("pUnidadAduana")]
        cce_UnidadAduana,
        [StringValue("pMotivoTrasl")]
        cce_MotivoTraslado,
        [StringValue("pClavePedim")]
        cce_ClaveDePedimento,
        [StringValue("pCertifOrigen")]
        cce_CertificadoOrigen,
        [StringValue("pIncoterm")]
        cce_Incoterm
    }
}
