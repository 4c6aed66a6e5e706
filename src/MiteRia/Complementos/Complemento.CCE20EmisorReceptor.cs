/*
 * Fills the emitter, goods-owner and receiver parts of the ForeignTrade object, checking each
 * input before storing it. Each method first requires ForeignTrade to exist, so it must be created
 * before any of these calls. Values go through AddressValidation checks or catalogValidator
 * lookups against catalogs of CatalogosBdSat_DAL. Any rejected value throws, with the message
 * taken from StringResources. Emisor and Receptor are replaced on every call, while owners
 * accumulate in the Propietario array, one per call.
 */
using App.Documents;
using MiteRia.DAL;
using MiteRia.Complementos.CCE20;
using System;

namespace MiteRia.Complementos
{
    /// <summary>
    /// Clase utilizada para el manejo de complementos SAT como CFDI 3.3. Implementa richiestas a version 2.0 de Comercio Exterior
    /// </summary>
    public sealed partial class Complemento
    {
        /// <summary>
        /// Setea datos de Emisor
        /// </summary>
        /// <param name="pCurp">CURP (opcional)</param>
        /// <param name="pDomCalle">Calle de domicilio (obligatorio)</param>
        /// <param name="pDomNumExt">Numero Externo (opcional)</param>
        /// <param name="pDomNumInt">Numero Interno (opcional)</param>
        /// <param name="pDomColonia">Colonia de domicilio (opcional)</param>
        /// <param name="pDomLocalidad">Localidad de domicilio (opcional)</param>
        /// <param name="pDomReferencia">Referencia del domicilio (opcional)</param>
        /// <param name="pDomMunicipio">Municipio de domicilio (opcional)</param>
        /// <param name="pDomEstado">Estado de domiciio (obligatorio)</param>
        /// <param name="pDomPais">Pais de domicilio (obligatorio)</param>
        /// <param name="pDomCP">Codigo Postal de domicilio (obligatorio)</param>
        public void CCE20_setEmisor(string pCurp, string pDomCalle, string pDomNumExt, string pDomNumInt, string pDomColonia, string pDomLocalidad, string pDomReferencia, string pDomMunicipio, string pDomEstado, string pDomPais, string pDomCP)
        {
            // Without ForeignTrade there is nothing to attach Emisor to, so the call fails before
            // changing any state.
            if (ForeignTrade == null)
                throw new Exception(string.Format(StringResources.GetString(38679),""));
            // Emisor is replaced before any check runs, so an exception further down leaves this
            // new, partly filled Emisor in place of the previous one.
            ForeignTrade.Emisor = new ComercioExteriorEmisor();

            // CURP is optional: null or empty skips it, but a non-empty value that fails the check
            // throws instead of being dropped.
            if (!string.IsNullOrEmpty(pCurp))
            {
                if (AddressValidation.IsValidCurp(pCurp))
                    ForeignTrade.Emisor.Curp = pCurp;
                else
                    throw new Exception(string.Format(StringResources.GetString(38925),pCurp));
            }
            // Unlike the receiver, the emitter has no path without a domicile. Street, state,
            // country and postal code must all be non-empty, otherwise the final else throws; for
            // example, a call with every address field empty throws here.
            if (!string.IsNullOrEmpty(pDomCalle) && !string.IsNullOrEmpty(pDomEstado) && !string.IsNullOrEmpty(pDomPais) && !string.IsNullOrEmpty(pDomCP))
            {
                ForeignTrade.Emisor.Domicilio = new ComercioExteriorEmisorDomicilio();
                // The street must pass AddressValidation.IsValidStreet; on failure the new
                // Domicilio stays attached with no fields set.
                if (AddressValidation.IsValidStreet(pDomCalle))
                    ForeignTrade.Emisor.Domicilio.Calle = pDomCalle;
                else
                    throw new Exception(string.Format(StringResources.GetString(39093), pDomCalle));

                // Optional fields follow one pattern: empty skips the field, and a non-empty value
                // must pass its check or the method throws, leaving the fields set before it in
                // place.
                if (!string.IsNullOrEmpty(pDomNumExt))
                {
                    if (AddressValidation.IsValidNumber(pDomNumExt))
                        ForeignTrade.Emisor.Domicilio.NumeroExterior = pDomNumExt;
                    else
                        throw new Exception(string.Format(StringResources.GetString(39283), pDomNumExt));
                }

                if (!string.IsNullOrEmpty(pDomNumInt))
                {
                    if (AddressValidation.IsValidNumber(pDomNumInt))
                        ForeignTrade.Emisor.Domicilio.NumeroInterior = pDomNumInt;
                    else
                        throw new Exception(string.Format(StringResources.GetString(39491), pDomNumInt));
                }

                if (!string.IsNullOrEmpty(pDomColonia))
                {
                    // Colonia, Localidad and Municipio are checked as keys in their catalogs, not
                    // as free text. A hit also sets the matching Specified flag, and a miss throws
                    // ArgumentException whose parameter name also comes from StringResources.
                    if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Colonia, pDomColonia))
                    {
                        ForeignTrade.Emisor.Domicilio.ColoniaSpecified = true;
                        ForeignTrade.Emisor.Domicilio.Colonia = pDomColonia;
                    }
                    else
                        throw new ArgumentException(string.Format(StringResources.GetString(10875), pDomColonia), StringResources.GetString(29974));
                }

                if (!string.IsNullOrEmpty(pDomLocalidad))
                {
                    if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Localidad, pDomLocalidad))
                    {
                        ForeignTrade.Emisor.Domicilio.LocalidadSpecified = true;
                        ForeignTrade.Emisor.Domicilio.Localidad = pDomLocalidad;
                    }
                    else
                        throw new ArgumentException(string.Format(StringResources.GetString(10875), pDomLocalidad), StringResources.GetString(29997));
                }

                // The reference is the only optional emitter field after the numbers that is
                // checked as text by AddressValidation rather than by a catalog.
                if (!string.IsNullOrEmpty(pDomReferencia))
                {
                    if (AddressValidation.IsValidReference(pDomReferencia))
                        ForeignTrade.Emisor.Domicilio.Referencia = pDomReferencia;
                    else
                        throw new Exception(string.Format(StringResources.GetString(39699), pDomReferencia));
                }

                if (!string.IsNullOrEmpty(pDomMunicipio))
                {
                    if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Municipio, pDomMunicipio))
                    {
                        ForeignTrade.Emisor.Domicilio.MunicipioSpecified = true;
                        ForeignTrade.Emisor.Domicilio.Municipio = pDomMunicipio;
                    }
                    else
                        throw new ArgumentException(string.Format(StringResources.GetString(10875), pDomMunicipio), StringResources.GetString(30224));
                }

                // Estado, Pais and CP are also catalog keys; the outer condition has already
                // required them to be non-empty, so here the catalog lookup decides.
                if (!string.IsNullOrEmpty(pDomEstado))
                {
                    if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.C_Estado, pDomEstado))
                        ForeignTrade.Emisor.Domicilio.Estado = pDomEstado;
                    else
                        throw new ArgumentException(string.Format(StringResources.GetString(10875), pDomEstado), StringResources.GetString(30435));
                }
                else
                    throw new Exception(string.Format(StringResources.GetString(39899), pDomEstado));

                if (!string.IsNullOrEmpty(pDomPais))
                {
                    if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, pDomPais))
                        ForeignTrade.Emisor.Domicilio.Pais = pDomPais;
                    else
                        throw new ArgumentException(string.Format(StringResources.GetString(10875), pDomPais), StringResources.GetString(30636));
                }
                else
                    throw new Exception(string.Format(StringResources.GetString(40085), pDomPais));

                // The postal code is matched as a catalog key, unlike the receiver's, which only
                // has a length limit.
                if (!string.IsNullOrEmpty(pDomCP))
                {
                    if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_CodigoPostal, pDomCP))
                        ForeignTrade.Emisor.Domicilio.CodigoPostal = pDomCP;
                    else
                        throw new ArgumentException(string.Format(StringResources.GetString(10875), pDomCP), StringResources.GetString(30849));
                }
                else
                    throw new Exception(string.Format(StringResources.GetString(40267), pDomCP));
            }
            else
                throw new Exception(string.Format(StringResources.GetString(40465)));
        }

        /// <summary>
        /// Agrega datos de Propietario de Mercancias
        /// </summary>
        /// <param name="pNumRegIdTrib">Numero de Registro de Identidad Tributaria</param>
        /// <param name="pResidenciaFiscal">Clave del pais de residencia seguin catalogo</param>
        public void CCE20_addPropietario(string pNumRegIdTrib, string pResidenciaFiscal)
        {
            // Fails before the trim or any array change when ForeignTrade is missing.
            if (ForeignTrade == null)
                throw new Exception(string.Format(StringResources.GetString(40651),""));
            // Only the tax id is trimmed; pResidenciaFiscal is looked up as given. The
            // null-conditional keeps a null id null, which the next check rejects.
            pNumRegIdTrib = pNumRegIdTrib?.Trim();
            // Length is measured after trimming and must be 6 to 40: " AB1234 " becomes "AB1234"
            // (6) and passes, while " AB123 " becomes "AB123" (5) and throws.
            if (string.IsNullOrEmpty(pNumRegIdTrib) || pNumRegIdTrib.Length < 6 || pNumRegIdTrib.Length > 40)
                throw new Exception(string.Format(StringResources.GetString(40885),pNumRegIdTrib));
            // The country must be non-empty and a key of the c_Pais catalog; the owner is appended
            // only when both checks pass.
            if (string.IsNullOrEmpty(pResidenciaFiscal))
                throw new Exception(string.Format(StringResources.GetString(41077),pResidenciaFiscal));
            else if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, pResidenciaFiscal))
            {
                // Growing a local copy and storing it back appends one owner per call: a null
                // array becomes length 1 with the owner at index 0, and a 2-entry array becomes
                // length 3 with the owner at index 2. Duplicates are not checked, so repeating a
                // call adds the same owner twice.
                ComercioExteriorPropietario[] propietario = ForeignTrade.Propietario;
                if (propietario == null)
                    Array.Resize(ref propietario, 1);
                else
                    Array.Resize(ref propietario, propietario.Length + 1);
                propietario[propietario.Length - 1] = new ComercioExteriorPropietario { NumRegIdTrib = pNumRegIdTrib, ResidenciaFiscal = pResidenciaFiscal };
                ForeignTrade.Propietario = propietario;
            }
            else
                throw new ArgumentException(string.Format(StringResources.GetString(10875), pResidenciaFiscal), StringResources.GetString(12304));
        }

        /// <summary>
        /// Setea datos de Receptor para Comercio Exterior. El Domicilio es opcional, para los campos del mismo si aplica, de lo contrario colocar empty.
        /// </summary>
        public void CCE20_setReceptor(string pNumRegIdTrib, string pDomCalle, string pDomNumExt, string pDomNumInt,
            string pDomColonia, string pDomLocalidad, string pDomReferencia, string pDomMunicipio, string pDomEstado, string pDomPais, string pDomCP)
        {
            // Fails before Receptor is touched when ForeignTrade is missing.
            if (ForeignTrade == null)
                throw new Exception(string.Format(StringResources.GetString(40651),""));
            // Receptor is replaced on every call, so a previous NumRegIdTrib or Domicilio does not
            // survive.
            ForeignTrade.Receptor = new ComercioExteriorReceptor();
            // The tax id is optional here and, unlike in CCE20_addPropietario, not trimmed, so
            // surrounding spaces count toward the 6 to 40 limit.
            if (!string.IsNullOrEmpty(pNumRegIdTrib))
            {
                if (pNumRegIdTrib.Length < 6 || pNumRegIdTrib.Length > 40)
                    throw new Exception(string.Format(StringResources.GetString(41273),pNumRegIdTrib));
                ForeignTrade.Receptor.NumRegIdTrib = pNumRegIdTrib;
            }

            // All ten address fields empty means no domicile: Domicilio is left null and the
            // method ends, keeping any NumRegIdTrib already set.
            if (string.IsNullOrEmpty(pDomCalle) && string.IsNullOrEmpty(pDomNumExt) && string.IsNullOrEmpty(pDomNumInt) &&
                string.IsNullOrEmpty(pDomColonia) && string.IsNullOrEmpty(pDomLocalidad) && string.IsNullOrEmpty(pDomReferencia) &&
                string.IsNullOrEmpty(pDomMunicipio) && string.IsNullOrEmpty(pDomEstado) && string.IsNullOrEmpty(pDomPais) && string.IsNullOrEmpty(pDomCP)
                )
            {
                ForeignTrade.Receptor.Domicilio = null;
                return;
            }

            // Once any address field is given, street, state, country and postal code become
            // required; for example, only a colonia with no street reaches the final else and
            // throws.
            if (!string.IsNullOrEmpty(pDomCalle) && !string.IsNullOrEmpty(pDomEstado) && !string.IsNullOrEmpty(pDomPais) && !string.IsNullOrEmpty(pDomCP))
            {
                // As with the emitter, Domicilio is attached before its fields are checked, so a
                // later failure leaves it partly filled.
                ForeignTrade.Receptor.Domicilio = new ComercioExteriorReceptorDomicilio();
                if (AddressValidation.IsValidStreet(pDomCalle))
                    ForeignTrade.Receptor.Domicilio.Calle = pDomCalle;
                else
                    throw new Exception(string.Format(StringResources.GetString(41461), pDomCalle));

                if (!string.IsNullOrEmpty(pDomNumExt))
                {
                    if (AddressValidation.IsValidNumber(pDomNumExt))
                        ForeignTrade.Receptor.Domicilio.NumeroExterior = pDomNumExt;
                    else
                        throw new Exception(string.Format(StringResources.GetString(41655), pDomNumExt));
                }

                if (!string.IsNullOrEmpty(pDomNumInt))
                {
                    if (AddressValidation.IsValidNumber(pDomNumInt))
                        ForeignTrade.Receptor.Domicilio.NumeroInterior = pDomNumInt;
                    else
                        throw new Exception(string.Format(StringResources.GetString(41867), pDomNumInt));
                }

                // Colonia, Localidad and Municipio are validated as free-text place names rather
                // than catalog keys, and no Specified flag is set.
                if (!string.IsNullOrEmpty(pDomColonia))
                {
                    if (AddressValidation.IsValidPlaceName(pDomColonia))
                        ForeignTrade.Receptor.Domicilio.Colonia = pDomColonia;
                    else
                        throw new Exception(string.Format(StringResources.GetString(42079), pDomColonia));
                }

                if (!string.IsNullOrEmpty(pDomLocalidad))
                {
                    if (AddressValidation.IsValidPlaceName(pDomLocalidad))
                        ForeignTrade.Receptor.Domicilio.Localidad = pDomLocalidad;
                    else
                        throw new Exception(string.Format(StringResources.GetString(42277), pDomLocalidad));
                }

                if (!string.IsNullOrEmpty(pDomReferencia))
                {
                    if (AddressValidation.IsValidReference(pDomReferencia))
                        ForeignTrade.Receptor.Domicilio.Referencia = pDomReferencia;
                    else
                        throw new Exception(string.Format(StringResources.GetString(42479), pDomReferencia));
                }

                if (!string.IsNullOrEmpty(pDomMunicipio))
                {
                    if (AddressValidation.IsValidPlaceName(pDomMunicipio))
                        ForeignTrade.Receptor.Domicilio.Municipio = pDomMunicipio;
                    else
                        throw new Exception(string.Format(StringResources.GetString(42683), pDomMunicipio));
                }

                // The state is checked by AddressValidation.IsValidState rather than the C_Estado
                // catalog the emitter uses.
                if (AddressValidation.IsValidState(pDomEstado))
                    ForeignTrade.Receptor.Domicilio.Estado = pDomEstado;
                else
                    throw new Exception(string.Format(StringResources.GetString(42885), pDomEstado));

                // The country is the only receiver field matched against a catalog, and like the
                // emitter's it throws ArgumentException on a miss.
                if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, pDomPais))
                    ForeignTrade.Receptor.Domicilio.Pais = pDomPais;
                else
                    throw new ArgumentException(string.Format(StringResources.GetString(10875), pDomPais),StringResources.GetString(30636));

                // The postal code is only length-checked, 1 to 12 characters, with no catalog
                // lookup: "12345" passes, while a 13-character code throws.
                if (pDomCP.Length < 1 || pDomCP.Length > 12)
                    throw new Exception(string.Format(StringResources.GetString(43081), pDomCP));
                ForeignTrade.Receptor.Domicilio.CodigoPostal = pDomCP;
            }
            else
                throw new Exception(string.Format(StringResources.GetString(43289)));
        }
    }
}
