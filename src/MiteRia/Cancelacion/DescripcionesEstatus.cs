/*
 * Translates status-code strings into fixed Spanish description texts, with one lookup for
 * cancellation responses and another for acceptance or rejection responses. Both methods are
 * static, share no state and can be called in any order. Several codes, such as "300", "302" and
 * "310", appear in both tables with different texts, so the caller must pick the method that
 * matches the response being read.
 */
namespace MiteRia.Cancelacion
{
    internal class DescripcionesEstatus
    {
        /// <summary>
        /// Matches the code exactly and case-sensitively against the listed strings, so " 201" or
        /// "0201" find no case. A null code matches no case and falls through to the empty result.
        /// Example: "205" gives "UUID NO EXISTE".
        /// </summary>
        public static string getCancelacionDescripcionEstatus(string estatus)
        {
            string result;
            	switch (estatus)
            	{
            		case "201":
            		result = "SOLICITUD RECIBIDA";
            		return result;
            		case "202":
            		result = "SOLICITUD PREVIAMENTE RECIBIDA";
            		return result;
            		case "203":
            		result = "UUID NO CORRESPONDE A EMISOR";
            		return result;
            		case "204":
            		result = "UUID NO APLICABLE PARA CANCELACION";
            		return result;
            		case "205":
            		result = "UUID NO EXISTE";
            		return result;
            		case "206":
            		result = "UUID NO CORRESPONDE A UN CFDI DEL SECTOR PRIMARIO";
            		return result;
            		case "300":
            		result = "AUTENTICACIÓN INVÁLIDA";
            		return result;
            		case "301":
            		result = "XML MAL FORMADO";
            		return result;
            		case "302":
            		result = "SELLO MAL FORMADO O INVÁLIDO";
            		return result;
            		case "303":
            		result = "SELLO NO CORRESPONDE A EMISOR O CADUCO";
            		return result;
            		case "304":
            		result = "CERTIFICADO REVOCADO O CADUCO";
            		return result;
            		case "305":
            		result = "CERTIFICADO INVALIDO";
            		return result;
            		case "306":
            		result = "EL CERTIFICADO NO ES DE TIPO DE CSD";
            		return result;
            		case "307":
            		result = "EL CFDI CONTIENE UN TIMBRE PREVIO";
            		return result;
            		case "308":
            		result = "CERTIFICADO NO EXPEDIDO POR EL SAT";
            		return result;
            		case "310":
            		result = "USO DE CERTIFICADO DE E.FIMRA INVALIDO";
            		return result;
            	}
            // Unknown codes and null both end here with an empty string, so a caller cannot tell
            // an unlisted code from a missing one.
            result = "";
            return result;
        }

        /// <summary>
        /// Unlike the cancellation lookup, this one separates blank input from unrecognized codes
        /// by returning different results for each.
        /// </summary>
        public static string getAceptacionRechazoDescripcionEstatus(string estatus)
        {
            // Null or empty input returns an empty string before the switch, so the unknown-code
            // text below is only ever returned for a non-empty code.
            if (string.IsNullOrEmpty(estatus))
            {
                return "";
            }
            string result;
            	switch (estatus)
            	{
            		// The text for "300" here differs from the one the cancellation lookup gives
            		// for the same code.
            		case "300":
            		result = "USUARIO NO VALIDO";
            		return result;
            		case "301":
            		result = "XML MAL FORMADO";
            		return result;
            		case "302":
            		result = "SELLO MAL FORMADO";
            		return result;
            		case "304":
            		result = "CERTIFICADO REVOCADO O CADUCO";
            		return result;
            		case "305":
            		result = "CERTIFICADO INVALIDO";
            		return result;
            		case "309":
            		result = "PATRON DE FOLIO INVALIDO";
            		return result;
            		case "310":
            		result = "CSD INVALIDO";
            		return result;
            		case "1000":
            		result = "SE RECIBIÓ LA RESPUESTA DE LA PETICION DE FORMA EXITOSA";
            		return result;
            		case "1001":
            		result = "NO EXISTEN PETICIONES DE CANCELACIÓN EN ESPERA DE RESPUESTA PARA EL UUID";
            		return result;
            		case "1002":
            		result = "YA SE RECIBIÓ UNA RESPUESTA PARA LA PETICIÓN DE CANCELACIÓN DEL UUID";
            		return result;
            		case "1003":
            		result = "SELLO NO CORRESPONDE AL RFC RECEPTOR";
            		return result;
            		case "1004":
            		result = "EXISTEN MAS DE UNA PETICIÓN DE CANCELACIÓN PARA EL MISMO UUID";
            		return result;
            		case "1005":
            		result = "EL UUID ES NULO O NO POSEE EL FORMATO CORRECTO";
            		return result;
            		case "1006":
            		result = "SE REBASÓ EL NUMERO MAXIMO DE SOLICITUDES PERMITIDAS";
            		return result;
            	}
            // Any non-empty code not listed lands here. For example, "201" gives this text, even
            // though the cancellation lookup has a description for it.
            result = "CODIGO DE ESTATUS DESCONOCIDO";
            return result;
        }
    }
}
