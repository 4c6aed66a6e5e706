/*
 * Builds the SAT Comercio Exterior complement of a CFDI in two schema versions: a Define method
 * creates the root object and keeps it in a field, and add methods check values and append goods
 * and their descriptions to that object. For 1.1, Cce11_Define_ComercioExterior must come first,
 * then Cce11_addMercancia, whose returned index is passed to Cce11_addDescripcionEspecifica. For
 * 2.0, CCE20_Define_ComercioExterior must run before CCE20_generaComplemento serializes the stored
 * object to an XmlElement. Keys are checked against SAT catalogues through catalogValidator, text
 * lengths and numeric formats through UtilsXml, and a value that fails is reported by an
 * exception.
 */
using System;
using System.Xml;
using MiteRia.Utils;
using MiteRia.Returns;
using MiteRia.Complementos;
using MiteRia.Complementos.Cce11;
using MiteRia.Complementos.Nomina12;
using MiteRia.Complementos.CCE20;
using MiteRia.DAL;
using App.Documents;


namespace MiteRia.Complementos
{
    public sealed partial class Complemento
    {
        /// <summary>
        /// Catalogue lookups for every key check below; built once in the constructor with the
        /// connection string and CFDI date.
        /// </summary>
        private CatalogosBdSat_DAL catalogValidator;
        private namespaces namespaceInfo;
        private namespaces nomina12Namespaces;
        /// <summary>
        /// Current 1.1 complement; null until Cce11_Define_ComercioExterior runs, and both 1.1 add
        /// methods throw while it is null.
        /// </summary>
        private Cce11.ComercioExterior cce11ComercioExterior;
        /// <summary>
        /// Current 2.0 complement; null until CCE20_Define_ComercioExterior runs, and
        /// CCE20_generaComplemento throws while it is null.
        /// </summary>
        private CCE20.ComercioExterior ForeignTrade;
        private Nomina12.Nomina Payroll;
        private cartaporte30.CartaPorte CartaPorte;
        private cartaporte31.CartaPorte CartaPorteDocument;

        /// <summary>
        /// The catalogue checks read the SAT catalogue database at cadConex, with the validity
        /// dates of fechaCfdi.
        /// </summary>
        public Complemento(string cadConex, DateTime fechaCfdi)
        {
            catalogValidator = new CatalogosBdSat_DAL(cadConex, fechaCfdi);
            // Prefix, namespace URI and schemaLocation pair for 2.0; CCE20_generaComplemento uses
            // the prefix and URI, and NsComercioExterior2_0 exposes the whole set.
            namespaceInfo = new namespaces("cce20", "http://www.sat.gob.mx/ComercioExterior20", "http://www.sat.gob.mx/ComercioExterior20 http://www.sat.gob.mx/sitio_internet/cfd/ComercioExterior20/ComercioExterior20.xsd");
            nomina12Namespaces = new namespaces("nomina12", "http://www.sat.gob.mx/nomina12", "http://www.sat.gob.mx/nomina12 http://www.sat.gob.mx/sitio_internet/cfd/nomina/nomina12.xsd");
        }

        /// <summary>
        /// Turns an empty string into null, so XmlSerializer leaves the matching attribute out
        /// instead of writing it with no value.
        /// </summary>
        private static string NullIfEmpty(string valor)
        {
            return string.IsNullOrEmpty(valor) ? null : valor;
        }

        /// <summary>
        /// Null or empty input gives null; any other text goes through
        /// UtilsXml.escribeAtributoConReglasA20CFDI, and an empty result there also becomes null.
        /// </summary>
        private static string NormalizarTexto(string valor)
        {
            return string.IsNullOrEmpty(valor) ? null : NullIfEmpty(UtilsXml.escribeAtributoConReglasA20CFDI("", valor, false));
        }

        #region Complemento Comercio Exterior 1.1

        /// <summary>
        /// Starts a new Comercio Exterior 1.1 complement, replacing any earlier one, and returns it
        /// for Cce11ToXml.GeneraXmlParaCce11. A null or empty argument leaves its attribute out.
        /// </summary>
        public Cce11.ComercioExterior Cce11_Define_ComercioExterior(string pMotivoTrasl, string pTipoOperacion, string pClavePedim, int? pCertifOrigen,
                                                    string pNumCertifOrigen, string pNumExportadorConf, string pIncoterm, int? pSubdivision,
                                                    string pObservaciones, decimal? pTipoCambioUSD, decimal? pTotalUSD)
        {
            // Each Specified flag is set from the raw argument, so XmlSerializer writes a value
            // type or optional attribute only when a value was given; for example a null
            // pTipoCambioUSD stores 0 but leaves TipoCambioUSDSpecified false. Any goods added
            // earlier are lost, because a new object replaces the field.
            cce11ComercioExterior = new Cce11.ComercioExterior
            {
                Version = "1.1",
                MotivoTraslado = NullIfEmpty(pMotivoTrasl),
                MotivoTrasladoSpecified = !string.IsNullOrEmpty(pMotivoTrasl),
                TipoOperacion = NullIfEmpty(pTipoOperacion),
                ClaveDePedimento = NullIfEmpty(pClavePedim),
                ClaveDePedimentoSpecified = !string.IsNullOrEmpty(pClavePedim),
                CertificadoOrigen = pCertifOrigen.GetValueOrDefault(),
                CertificadoOrigenSpecified = pCertifOrigen.HasValue,
                NumCertificadoOrigen = NullIfEmpty(pNumCertifOrigen),
                NumeroExportadorConfiable = NullIfEmpty(pNumExportadorConf),
                Incoterm = NullIfEmpty(pIncoterm),
                IncotermSpecified = !string.IsNullOrEmpty(pIncoterm),
                Subdivision = pSubdivision.GetValueOrDefault(),
                SubdivisionSpecified = pSubdivision.HasValue,
                Observaciones = NullIfEmpty(pObservaciones),
                TipoCambioUSD = pTipoCambioUSD.GetValueOrDefault(),
                TipoCambioUSDSpecified = pTipoCambioUSD.HasValue,
                TotalUSD = pTotalUSD.GetValueOrDefault(),
                TotalUSDSpecified = pTotalUSD.HasValue
            };
            return cce11ComercioExterior;
        }






        /// <summary>
        /// Adds one good to the 1.1 complement and returns its position in Mercancias, for later
        /// descriptions. All checks run before the array is touched, so a call that throws leaves
        /// the list unchanged.
        /// </summary>
        public int Cce11_addMercancia(string pNoIdentificacion, string pFraccionAranc, decimal? pCantidadAduana, string pUnidadAduana, decimal? pValorUnitAduana, decimal pValorDolares)
        {
            if(cce11ComercioExterior == null)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.CeroNull), new object[] { "Complemento_CCE11" }));

            // The identifier is required and is the only argument checked by EsCeroNullVacio.
            if (catalogValidator.EsCeroNullVacio(pNoIdentificacion))
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.CeroNull_Msg), pNoIdentificacion));

            // The tariff fraction and customs unit are optional: they are looked up in their
            // catalogues only when given.
            if (string.IsNullOrEmpty(pFraccionAranc) == false)
                if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_FraccionArancelaria, pFraccionAranc) == false)
                    throw new ArgumentException(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pFraccionAranc), StringEnum.GetStringValue(CFDI_Messages.FraccionArancelaria));

            if (pCantidadAduana.HasValue == true) 
            {
                decimal CantidadAduanaValintern = pCantidadAduana.Value;
                // Quantity must be at least 0.001 when given, so 0.0005 or 0 is rejected; the unit
                // value and dollar value below allow zero and reject only negatives.
                if (CantidadAduanaValintern < 0.001m)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.CeroNull_Msg), CantidadAduanaValintern));

                // A true result from TieneRestriccionNumerica means the value breaks the limits
                // passed to it (22 and 6 here; 18 and 6 for both monetary values).
                if (UtilsXml.TieneRestriccionNumerica(CantidadAduanaValintern.ToString(), UtilsXml.TipoRestriccionNumero.decimales, 22, false, 6, true) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), CantidadAduanaValintern));
            }

            if (string.IsNullOrEmpty(pUnidadAduana) == false)
                if (catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_UnidadAduana, pUnidadAduana) == false)
                    throw new ArgumentException(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pUnidadAduana), StringEnum.GetStringValue(CFDI_Messages.cce_UnidadAduana));

            if (pValorUnitAduana.HasValue == true)
            {
                decimal ValorUnitAduanaValintern = pValorUnitAduana.Value;
                if (ValorUnitAduanaValintern < 0.00m)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.CeroNull_Msg), ValorUnitAduanaValintern));

                if (UtilsXml.TieneRestriccionNumerica(ValorUnitAduanaValintern.ToString(), UtilsXml.TipoRestriccionNumero.decimales, 18, false, 6, true) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), ValorUnitAduanaValintern));
            }

            if (pValorDolares < 0.00m)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.CeroNull_Msg), pValorDolares));

            if (UtilsXml.TieneRestriccionNumerica(pValorDolares.ToString(), UtilsXml.TipoRestriccionNumero.decimales, 18, false, 6, true) == true)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pValorDolares));

            int index;
            // Goods are stored in a plain array, so each add copies it into one more slot.
            CCE20.ComercioExteriorMercancia[] m = cce11ComercioExterior.Mercancias;

            // Array.Resize on a null array creates a new one, so the first good gets length 1 and
            // index 0, and a third good gets index 2.
            if (m == null)
                Array.Resize(ref m, 1); //Regresamos el Incremento del Array y nos tomara el valor de 1, si el array ya tiene o no elementos
            else
                Array.Resize(ref m, m.Length + 1); //Se incrementa el Array para un elemento mas. Si ya tiene se tomara el elemento existente + 1

            index = m.Length - 1; //Indice del arreglo
            m[index] = new CCE20.ComercioExteriorMercancia();

            // Optional members get their Specified flag only when given, so a missing quantity or
            // value is left out of the XML instead of being written as 0.
            m[index].NoIdentificacion = pNoIdentificacion;
            if(string.IsNullOrEmpty(pFraccionAranc) == false)
            {
                m[index].FraccionArancelariaSpecified = true;
                m[index].FraccionArancelaria = pFraccionAranc;
            }
            if (pCantidadAduana.HasValue == true)
            {
                m[index].CantidadAduanaSpecified = true;
                m[index].CantidadAduana = pCantidadAduana.Value;
            }
            if (string.IsNullOrEmpty(pUnidadAduana) == false)
            {
                m[index].UnidadAduanaSpecified = true;
                m[index].UnidadAduana = pUnidadAduana;
            }
            if (pValorUnitAduana.HasValue == true)
            {
                m[index].ValorUnitarioAduanaSpecified = true;
                m[index].ValorUnitarioAduana = pValorUnitAduana.Value;
            }
            m[index].ValorDolares = pValorDolares;
            // Array.Resize makes a new array, so it must be stored back in the complement or the
            // new good would be lost.
            cce11ComercioExterior.Mercancias = m;
            return index;
        }
        /// <summary>
        /// Agrega información de cada mercancia
        /// </summary>
        /// <param name="pIndexMercancia">Indice de la mercancia generada con el metodo Cce11_addMercancia</param>
        /// <param name="pMarca">Nombre de la marca</param>
        /// <param name="pModelo">Modelos, serie o familia de la mercancía</param>
        /// <param name="pSubmodelo">SubModelo, modelo o sub marca comercial</param>
        /// <param name="pNumSerie">Número de serie</param>
        public void Cce11_addDescripcionEspecifica(int pIndexMercancia, string pMarca, string pModelo, string pSubmodelo, string pNumSerie)
        {
            int index;
            CCE20.ComercioExteriorMercanciaDescripcionesEspecificas[] d;

            if (cce11ComercioExterior == null)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.CeroNull), new object[] { "Complemento_CCE11" }));

            // The index must point to an existing good, as returned by Cce11_addMercancia; a
            // negative, too large or empty slot throws before any check of the text.
            if (cce11ComercioExterior.Mercancias == null || pIndexMercancia < 0 || pIndexMercancia > cce11ComercioExterior.Mercancias.Length - 1 || cce11ComercioExterior.Mercancias[pIndexMercancia] == null)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.IndexMercancia_Invalido), pIndexMercancia));

            // Marca is always checked against the 100-character limit; the other three fields are
            // checked only when given.
            if(UtilsXml.TieneRestriccionAlfa(pMarca,UtilsXml.tipoRestriccionAlfa.longitud, 100, false) == true)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pMarca));

            if (string.IsNullOrEmpty(pModelo) == false)
                if (UtilsXml.TieneRestriccionAlfa(pModelo, UtilsXml.tipoRestriccionAlfa.longitud, 100, false) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pModelo));

            if (string.IsNullOrEmpty(pSubmodelo) == false)
                if (UtilsXml.TieneRestriccionAlfa(pSubmodelo, UtilsXml.tipoRestriccionAlfa.longitud, 100, false) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pSubmodelo));

            if (string.IsNullOrEmpty(pNumSerie) == false)
                if (UtilsXml.TieneRestriccionAlfa(pNumSerie, UtilsXml.tipoRestriccionAlfa.longitud, 100, false) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pNumSerie));

            // Descriptions grow one slot per call like the goods list, so repeated calls with the
            // same index append in call order.
            d = cce11ComercioExterior.Mercancias[pIndexMercancia].DescripcionesEspecificas;

            if (d == null)
                Array.Resize(ref d, 1); //Regresamos el Incremento del Array y nos tomara el valor de 1, si el array ya tiene o no elementos
            else
                Array.Resize(ref d, d.Length + 1); //Se incrementa el Array para un elemento mas. Si ya tiene se tomara el elemento existente + 1

            index = d.Length - 1; //Indice del arreglo
            d[index] = new CCE20.ComercioExteriorMercanciaDescripcionesEspecificas()
            {
                Marca = pMarca,
                Modelo = string.IsNullOrEmpty(pModelo) ? null : pModelo,
                SubModelo = string.IsNullOrEmpty(pSubmodelo) ? null : pSubmodelo,
                NumeroSerie = string.IsNullOrEmpty(pNumSerie) ? null : pNumSerie,
            };

            // Stores the grown array back on the good; without this the new description would be
            // lost.
            cce11ComercioExterior.Mercancias[pIndexMercancia].DescripcionesEspecificas = d;
        }
        #endregion Complemento Comercio Exterior 1.1

        #region Complemento Comercio Exterior 2.0
        /// <summary>
        /// Namespace data set in the constructor, for callers that must declare the cce20 prefix on
        /// the document.
        /// </summary>
        public namespaces NsComercioExterior2_0 { get { return namespaceInfo; } }
        /// <summary>
        /// Serializes the complement stored by CCE20_define_ComercioExterior. A missing complement
        /// throws, while a failed serialization is reported in the returned object with
        /// IsXmlComplementoCreated false and the message in ErrorDetalle.
        /// </summary>
        public ReturnXmlComplemento CCE20_generaComplemento()
        {
            string ErrMsg = "";
            ReturnXmlComplemento r = new ReturnXmlComplemento();
            if (ForeignTrade == null)
                throw new Exception(StringEnum.GetStringValue(CFDI_Messages.cce_complementoNull));

            //Paso 1: Convertimos el complemento en Xml
            XmlElement ComplementoXML = UtilsXml.creaXmlComplemento(ForeignTrade, this.namespaceInfo.Prefijo, this.namespaceInfo.UrlNS, typeof(CCE20.ComercioExterior), ref ErrMsg);
            if (ComplementoXML == null)
            {
                r.ErrorDetalle = ErrMsg;
                r.IsXmlComplementoCreated = false;
                return r;
            }

            // The element is passed by reference, so this call may change or replace it before it
            // is stored in the result.
            UtilsXml.SubeTfd_ComprobanteYClaveUSA(ref ComplementoXML, "CC", "cfdi");
            r.IsXmlComplementoCreated = true;
            r.XMLComplemento = ComplementoXML;
            return r;
        }

        /// <summary>
        /// Creates the 2.0 complement and fills it field by field, checking each value first. The
        /// new object is stored before any check, so if a later check throws, ForeignTrade holds
        /// the partly filled object instead of any earlier one.
        /// </summary>
        public void CCE20_Define_ComercioExterior(string pMotivoTrasl, string pClavePedim, int pCertifOrigen,
                                                    string pNumCertifOrigen, string pNumExportadorConf,
                                                    string pIncoterm, string pObservaciones, decimal pTipoCambioUSD, decimal pTotalUSD)
        {
            this.ForeignTrade = new CCE20.ComercioExterior();
            // The version text comes from Globales_v33.VersionCCE20 rather than from a literal.
            ForeignTrade.Version = Globales_v33.VersionCCE20;
            if (string.IsNullOrEmpty(pMotivoTrasl) == false)
            {
                // Motivo de traslado is optional; when given it must exist in c_MotivoTraslado,
                // and only then is its Specified flag set.
                if (this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_MotivoTraslado,
                                                        pMotivoTrasl) == false)
                {
                    throw new ArgumentException(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pMotivoTrasl),
                        StringEnum.GetStringValue(CFDI_Messages.cce_MotivoTraslado));
                }
                ForeignTrade.MotivoTrasladoSpecified = true;
                ForeignTrade.MotivoTraslado = pMotivoTrasl;
            }
            // Clave de pedimento is required: an empty value throws the same argument error as a
            // key missing from c_ClavePedimento.
            if (string.IsNullOrEmpty(pClavePedim) == true ||
                this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_ClavePedimento,
                                                        pClavePedim) == false)
            {
                throw new ArgumentException(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pClavePedim),
                    StringEnum.GetStringValue(CFDI_Messages.cce_ClaveDePedimento));
            }
            ForeignTrade.ClaveDePedimento = pClavePedim;

            // The value is assigned before the check, so an invalid value such as 2 is already on
            // the object when the exception is thrown.
            ForeignTrade.CertificadoOrigen = pCertifOrigen;
            // Only 0 and 1 pass; the empty block lets both through and the else throws for any
            // other number.
            if (ForeignTrade.CertificadoOrigen == 0 || ForeignTrade.CertificadoOrigen == 1)
            { }
            else
                throw new ArgumentException(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pCertifOrigen),
                    StringEnum.GetStringValue(CFDI_Messages.cce_CertificadoOrigen));

            if (string.IsNullOrEmpty(pNumCertifOrigen) == false)
            {
                // This length check allows up to 1000 characters and is the only one here passed
                // true as its last argument; exportador confiable allows 70 and observaciones 300.
                if (UtilsXml.TieneRestriccionAlfa(pNumCertifOrigen, UtilsXml.tipoRestriccionAlfa.longitud, 1000, true) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pNumCertifOrigen));

                ForeignTrade.NumCertificadoOrigen = pNumCertifOrigen;
            }
            if (string.IsNullOrEmpty(pNumExportadorConf) == false)
            {
                if (UtilsXml.TieneRestriccionAlfa(pNumExportadorConf, UtilsXml.tipoRestriccionAlfa.longitud, 70, false) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pNumExportadorConf));

                ForeignTrade.NumeroExportadorConfiable = pNumExportadorConf;
            }
            // Incoterm is optional; when given it must exist in c_INCOTERM, and only then is
            // IncotermSpecified set.
            if (string.IsNullOrEmpty(pIncoterm) == false)
            {
                if (this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_INCOTERM, pIncoterm) == false)
                {
                    throw new ArgumentException(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pIncoterm),
                        StringEnum.GetStringValue(CFDI_Messages.cce_Incoterm));
                }
                ForeignTrade.IncotermSpecified = true;
                ForeignTrade.Incoterm = pIncoterm;
            }
            if (string.IsNullOrEmpty(pObservaciones) == false)
            {
                if (UtilsXml.TieneRestriccionAlfa(pObservaciones, UtilsXml.tipoRestriccionAlfa.longitud, 300, false) == true)
                    throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pObservaciones));

                ForeignTrade.Observaciones = pObservaciones;
            }
            // The exchange rate is checked with limits 12 and 4, stricter than the 18 and 6 used
            // for the total below. Both are required and carry no Specified flag.
            if(UtilsXml.TieneRestriccionNumerica(pTipoCambioUSD.ToString(), UtilsXml.TipoRestriccionNumero.decimales, 12, false, 4, true) == true)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pTipoCambioUSD));

            ForeignTrade.TipoCambioUSD = pTipoCambioUSD;

            if(UtilsXml.TieneRestriccionNumerica(pTotalUSD.ToString(), UtilsXml.TipoRestriccionNumero.decimales, 18, false, 6, true) == true)
                throw new Exception(string.Format(StringEnum.GetStringValue(CFDI_Messages.ValorInvalido), pTotalUSD));

            ForeignTrade.TotalUSD = pTotalUSD;
        }
        #endregion Complemento Comercio Exterior 2.0
    }
}
