/*
 * Fills in the payroll (Nómina 1.2) complement held in Payroll and adds specific descriptions to
 * goods already held in ForeignTrade, checking each value before storing it and throwing on the
 * first invalid one. Nomina12_DefineNomina must run first because it creates Payroll.
 * Nomina12_setEmisor and Nomina12_setReceptor then attach their sections, and
 * Nomina12_setEntidadSNCF needs the emitter to exist already. Nomina12_generaComplemento then
 * serializes Payroll through generaComplemento using the prefix and URL in nomina12Namespaces.
 * Catalog keys are checked against the SAT catalogs only when catalogValidator is set; otherwise
 * only emptiness is enforced.
 */
using System;
using App.Documents;
using MiteRia.DAL;
using MiteRia.Complementos.CCE20;
using MiteRia.Complementos.Nomina12;
using MiteRia.Utils;
using MiteRia.Returns;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MiteRia.Complementos
{
    public sealed partial class Complemento
    {
        #region ComercioExterior20

        /// <summary>
        /// Appends one DescripcionesEspecificas entry to the goods item at pIndexMercancia, after
        /// checking that the item exists and that each value is valid. Marca is always validated,
        /// even when empty. Modelo, SubModelo and NumeroSerie are optional: an empty value skips
        /// its check and is stored as null rather than as an empty string.
        /// </summary>
        public void CCE20_addDescripcionEspecifica(int pIndexMercancia, string pMarca, string pModelo, string pSubmodelo, string pNumSerie)
        {
            if (this.ForeignTrade == null)
            {
                throw new Exception(string.Format("Falta DefineComplementoExterior"));
            }
            // The index must fall in 0..Length-1 and the slot must hold an item; with three goods,
            // index 3 or -1 both land here.
            if (this.ForeignTrade.Mercancias == null || pIndexMercancia < 0 || (pIndexMercancia > this.ForeignTrade.Mercancias.Length - 1) || this.ForeignTrade.Mercancias[pIndexMercancia] == null)
            {
                throw new Exception(string.Format("No existe la Mercancía con Indice {0}", pIndexMercancia));
            }
            if (!AddressValidation.IsValidBrand(pMarca))
            {
                throw new Exception(string.Format("La Marca no es válida: {0}", pMarca));
            }
            if (!string.IsNullOrEmpty(pModelo) && !AddressValidation.IsValidModel(pModelo))
            {
                throw new Exception(string.Format("El Modelo no es Válido: {0}", pModelo));
            }
            if (!string.IsNullOrEmpty(pSubmodelo) && !AddressValidation.IsValidSubmodel(pSubmodelo))
            {
                throw new Exception(string.Format("El Submodelo no es Válido: {0}", pSubmodelo));
            }
            if (!string.IsNullOrEmpty(pNumSerie) && !AddressValidation.IsValidSerialNumber(pNumSerie))
            {
                throw new Exception(string.Format("El Número de Serie no es Válido: {0}", pNumSerie));
            }
            // descs is a local copy of the array reference, so resizing it builds a new array that
            // the goods item does not see yet.
            var descs = this.ForeignTrade.Mercancias[pIndexMercancia].DescripcionesEspecificas;
            if (descs == null)
            {
                // Array.Resize on a null reference creates a new one-element array, so the first
                // description goes at index 0.
                Array.Resize(ref descs, 1); //Nueva descripcion en indice 0
            }
            else
            {
                // Growing by one keeps the existing entries in order; an array of length 2 becomes
                // length 3 and the new entry goes at index 2.
                Array.Resize(ref descs, descs.Length + 1);
            }
            descs[descs.Length - 1] = new ComercioExteriorMercanciaDescripcionesEspecificas()
            {
                Marca = pMarca,
                Modelo = string.IsNullOrEmpty(pModelo) ? null : pModelo,
                SubModelo = string.IsNullOrEmpty(pSubmodelo) ? null : pSubmodelo,
                NumeroSerie = string.IsNullOrEmpty(pNumSerie) ? null : pNumSerie
            };
            // Needed because Array.Resize replaced the array; without this assignment the goods
            // item would keep its old array and the new description would be lost.
            this.ForeignTrade.Mercancias[pIndexMercancia].DescripcionesEspecificas = descs;
        }

        #endregion ComercioExterior20

        #region TimbradoNomina1.2

        /// <summary>
        /// Exposes the prefix and namespace URL used when the payroll complement is serialized.
        /// </summary>
        public namespaces NsNomina12
        {
            get
            {
                return this.nomina12Namespaces;
            }
        }

        /// <summary>
        /// Requires Nomina12_DefineNomina to have run first. A serialization failure comes back in
        /// ErrorDetalle with IsXmlComplementoCreated set to false.
        /// </summary>
        public ReturnXmlComplemento Nomina12_generaComplemento()
        {
            // Payroll is null until Nomina12_DefineNomina has run, so nothing can be serialized
            // before that call.
            if (this.Payroll == null)
                throw new Exception(string.Format("Falta DefineNomina12"));

            // Passing typeof(Nomina) tells the serializer which type to write; the prefix and URL
            // come from the same nomina12Namespaces instance that NsNomina12 returns.
            return generaComplemento(this.Payroll, this.nomina12Namespaces.Prefijo, this.nomina12Namespaces.UrlNS, typeof(Nomina));
        }

        /// <summary>
        /// Serializes a complement as CCE20_generaComplemento does, for the Nómina and Carta Porte
        /// builders.
        /// </summary>
        private static ReturnXmlComplemento generaComplemento(object complemento, string prefijo, string urlNs, Type tipo)
        {
            string ErrMsg = "";
            ReturnXmlComplemento r = new ReturnXmlComplemento();
            // creaXmlComplemento signals failure by returning null and writing its reason into
            // ErrMsg through the ref parameter.
            XmlElement ComplementoXML = UtilsXml.creaXmlComplemento(complemento, prefijo, urlNs, tipo, ref ErrMsg);
            // On failure the result carries only the message; XMLComplemento stays unset, so
            // callers should test IsXmlComplementoCreated before reading it.
            if (ComplementoXML == null)
            {
                r.ErrorDetalle = ErrMsg;
                r.IsXmlComplementoCreated = false;
                return r;
            }
            r.IsXmlComplementoCreated = true;
            r.XMLComplemento = ComplementoXML;
            return r;
        }

        /// <summary>
        /// Starts a new payroll complement and sets its type, dates, paid days and optional totals.
        /// Any earlier Payroll, along with its emitter and receiver, is discarded, so the other
        /// Nomina12 setters must be called again afterwards.
        /// </summary>
        public void Nomina12_DefineNomina(string pTipoNomina, DateTime pFechaPago, DateTime fechaInicPago, DateTime fechaFinPago,
            decimal numDiasPag, decimal? totPercepciones, decimal? totDeducciones, decimal? totOtrosPagos)
        {
            // Payroll is replaced before any check runs, so a call that throws still leaves a
            // fresh, partly filled Nomina in place.
            this.Payroll = new Nomina();
            this.Payroll.Version = UtilsXml.escribeAtributoConReglasA20CFDI("Version", Literals.version_nomina_12, true);
            if (string.IsNullOrEmpty(pTipoNomina))
            {
                throw new Exception(string.Format("El Atributo Tipo de Nómina es requerido."));
            }
            // ArgumentException names the offending parameter, unlike the plain Exception used for
            // a missing value.
            if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoNomina, pTipoNomina))
            {
                throw new ArgumentException(string.Format("{0} no es un Valor Válido para el Tipo de Nómina.", pTipoNomina), "pTipoNomina");
            }
            this.Payroll.TipoNomina = pTipoNomina;
            // The three dates are stored as given; no check here compares the start and end of the
            // period or the payment date.
            this.Payroll.FechaPago = pFechaPago;
            this.Payroll.FechaInicialPago = fechaInicPago;
            this.Payroll.FechaFinalPago = fechaFinPago;
            // Accepts 0.001 to 36160.000 inclusive; for example 15 passes, while 0 and 0.0005 fall
            // below the lower bound and throw.
            if (numDiasPag < 0.001m || numDiasPag > 36160.000m)
            {
                throw new Exception("Número de Días Pagados fuera de rango.");
            }
            // The decimal is checked in its ToString() text form, so the pattern applies to the
            // formatted digits, including the decimal separator.
            if (!AddressValidation.IsValidPaidDays(numDiasPag.ToString()))
            {
                throw new Exception(string.Format("Número de Días Pagados no válido {0}", numDiasPag));
            }
            if (0.001m <= numDiasPag && numDiasPag <= 10980 * 5)
            {
                this.Payroll.NumDiasPagados = numDiasPag;
            }
            else
            {
                throw new Exception(string.Format("Número de Días Pagados ({0}) favor de verificar con su proveedor.", numDiasPag));
            }
            // Each Specified flag follows HasValue, so XmlSerializer writes a total only when the
            // caller supplied one; a null total is left out of the XML instead of being written as
            // zero.
            this.Payroll.TotalPercepcionesSpecified = totPercepciones.HasValue;
            if (this.Payroll.TotalPercepcionesSpecified)
            {
                this.Payroll.TotalPercepciones = totPercepciones.Value;
            }
            this.Payroll.TotalDeduccionesSpecified = totDeducciones.HasValue;
            if (this.Payroll.TotalDeduccionesSpecified)
            {
                this.Payroll.TotalDeducciones = totDeducciones.Value;
            }
            this.Payroll.TotalOtrosPagosSpecified = totOtrosPagos.HasValue;
            if (this.Payroll.TotalOtrosPagosSpecified)
            {
                this.Payroll.TotalOtrosPagos = totOtrosPagos.Value;
            }
        }

        /// <summary>
        /// Replaces the emitter with a new one holding the optional CURP, employer registration and
        /// originating employer RFC. Empty arguments are skipped without validation, and any
        /// EntidadSNCF set earlier is lost, so call Nomina12_setEntidadSNCF after this method.
        /// </summary>
        public void Nomina12_setEmisor(string pCurp, string pRegPatronal, string pRfcPatronOrigen)
        {
            if (this.Payroll == null)
            {
                throw new Exception(string.Format("Falta DefineNomina12"));
            }
            this.Payroll.Emisor = new NominaEmisor();
            if (!string.IsNullOrEmpty(pCurp))
            {
                if (!AddressValidation.IsValidCurp(pCurp))
                {
                    throw new Exception(string.Format("Curp: {0} no es válido", pCurp));
                }
                this.Payroll.Emisor.Curp = pCurp;
            }
            if (!string.IsNullOrEmpty(pRegPatronal))
            {
                if (!AddressValidation.IsValidEmployerRegistration(pRegPatronal))
                {
                    throw new Exception(string.Format("Registro Patronal {0} No es válido", pRegPatronal));
                }
                this.Payroll.Emisor.RegistroPatronal = pRegPatronal;
            }
            if (!string.IsNullOrEmpty(pRfcPatronOrigen))
            {
                if (!AddressValidation.IsValidRfc(pRfcPatronOrigen))
                {
                    throw new Exception(string.Format("Rfc Patron Origen {0} No es válido.", pRfcPatronOrigen));
                }
                this.Payroll.Emisor.RfcPatronOrigen = pRfcPatronOrigen;
            }
        }

        /// <summary>
        /// Attaches the resource-origin node to the existing emitter. OrigenRecurso is required and
        /// checked against the catalog; the amount is stored only when aplicaMontoRecursoPropio is
        /// true and is otherwise ignored.
        /// </summary>
        public void Nomina12_setEntidadSNCF(string pOrigenRecurso, decimal pMontoRecursoPropio, bool aplicaMontoRecursoPropio)
        {
            if (this.Payroll == null)
            {
                throw new Exception(string.Format("Falta DefineNomina12"));
            }
            // EntidadSNCF hangs off Emisor, so Nomina12_setEmisor must have run since the last
            // Nomina12_DefineNomina.
            if (this.Payroll.Emisor == null)
            {
                throw new Exception("Falta Emisor");
            }
            if (string.IsNullOrEmpty(pOrigenRecurso))
            {
                throw new Exception(string.Format("Falta el Origen del Recurso {0}", pOrigenRecurso));
            }
            if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_OrigenRecurso, pOrigenRecurso))
            {
                throw new ArgumentException(string.Format("{0} no es un Valor Válido para la Entidad de Origen Recurso.", pOrigenRecurso), "pOrigenRecurso");
            }
            this.Payroll.Emisor.EntidadSNCF = new NominaEmisorEntidadSNCF();
            this.Payroll.Emisor.EntidadSNCF.OrigenRecurso = pOrigenRecurso;
            // The Specified flag is set before the amount, so when the flag is false
            // MontoRecursoPropio keeps its default and is not serialized.
            this.Payroll.Emisor.EntidadSNCF.MontoRecursoPropioSpecified = aplicaMontoRecursoPropio;
            if (this.Payroll.Emisor.EntidadSNCF.MontoRecursoPropioSpecified)
            {
                this.Payroll.Emisor.EntidadSNCF.MontoRecursoPropio = pMontoRecursoPropio;
            }
        }

        /// <summary>
        /// Replaces the receiver and fills it in field by field. CURP, contract type, regime type,
        /// employee number, payment frequency and state are required; the other text fields are
        /// checked only when non-empty, and nullable dates and salaries are written only when they
        /// have a value.
        /// </summary>
        public void Nomina12_setReceptor(string pCurp, string pNumSegSocial, DateTime? pFechaInicRelLab, string pAntiguedad, string pTipoContrato,
            Nomina12_pSiNoNoEspecificado esSindicalizado, string pTipoJornada, string pTipoRegimen, string pNumEmpleado, string pDepartamento, string pPuesto, string pRiesgo,
            string pPeriodiciadPago, string pBanco, string pCuentaBanco,
            decimal? pSalarioBaseCotApor, decimal? pSalarioDiario, string pEstado)
        {
            if (this.Payroll == null)
            {
                throw new Exception(string.Format("Falta DefineNomina12"));
            }
            // The new receiver is attached before the CURP check, so a failed call leaves a partly
            // filled receiver on Payroll.
            this.Payroll.Receptor = new NominaReceptor();
            // Unlike the optional fields, the CURP is validated even when null or empty, so it is
            // effectively required.
            if (!AddressValidation.IsValidCurp(pCurp))
            {
                throw new Exception(string.Format("Curp: {0} no es válido", pCurp));
            }
            this.Payroll.Receptor.Curp = pCurp;
            if (!string.IsNullOrEmpty(pNumSegSocial))
            {
                if (!AddressValidation.IsValidSocialSecurityNumber(pNumSegSocial))
                {
                    throw new Exception(string.Format("Num Seg Social: {0} no es válido ", pNumSegSocial));
                }
                this.Payroll.Receptor.NumSeguridadSocial = pNumSegSocial;
            }
            if (pFechaInicRelLab.HasValue)
            {
                // Setting the Specified flag together with the value makes XmlSerializer emit the
                // start date; without the flag the date would be omitted.
                this.Payroll.Receptor.FechaInicioRelLaboral = pFechaInicRelLab.Value;
                this.Payroll.Receptor.FechaInicioRelLaboralSpecified = true;
            }
            if (!string.IsNullOrEmpty(pAntiguedad))
            {
                // The value is accepted if either ValidaRegex check matches; a value that matches
                // neither throws instead of being dropped.
                if (ValidaRegex.esAntiguedadEnSemanas(pAntiguedad) || ValidaRegex.esAntiguedadEnAñosMesesDias(pAntiguedad))
                {
                    this.Payroll.Receptor.Antigüedad = pAntiguedad;
                }
                else
                {
                    throw new Exception(string.Format("Antigüedad: {0} no es válido ", pAntiguedad));
                }
            }
            if (string.IsNullOrEmpty(pTipoContrato))
            {
                throw new Exception(string.Format("Tipo de Contrato es requerido."));
            }
            if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoContrato, pTipoContrato))
            {
                throw new ArgumentException(string.Format("{0} no es un Valor Válido para Tipo de Contrato.", pTipoContrato), "pTipoContrato");
            }
            this.Payroll.Receptor.TipoContrato = pTipoContrato;
            // Yes and No2 map to the two serialized values and set the flag; NoEspecificado clears
            // the flag so the attribute is omitted.
            switch (esSindicalizado)
            {
                case Nomina12_pSiNoNoEspecificado.Yes:
                    this.Payroll.Receptor.SindicalizadoSpecified = true;
                    this.Payroll.Receptor.Sindicalizado = NominaReceptorSindicalizado.Sí;
                    break;
                case Nomina12_pSiNoNoEspecificado.No2:
                    this.Payroll.Receptor.SindicalizadoSpecified = true;
                    this.Payroll.Receptor.Sindicalizado = NominaReceptorSindicalizado.No;
                    break;
                case Nomina12_pSiNoNoEspecificado.NoEspecificado:
                    this.Payroll.Receptor.SindicalizadoSpecified = false;
                    break;
            }
            if (!string.IsNullOrEmpty(pTipoJornada))
            {
                if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoJornada, pTipoJornada))
                {
                    throw new ArgumentException(string.Format("{0} no es un Valor Válido para el Tipo de Jornada.", pTipoJornada), "pTipoJornada");
                }
                this.Payroll.Receptor.TipoJornada = pTipoJornada;
                this.Payroll.Receptor.TipoJornadaSpecified = true;
            }
            if (string.IsNullOrEmpty(pTipoRegimen))
            {
                throw new Exception(string.Format("Tipo de Régimen es requerido."));
            }
            if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_TipoRegimen, pTipoRegimen))
            {
                throw new ArgumentException(string.Format("{0} no es un Valor Válido para el Tipo de Régimen.", pTipoRegimen), "pTipoRegimen");
            }
            this.Payroll.Receptor.TipoRegimen = pTipoRegimen;
            // The employee number is checked with no emptiness shortcut, so whether an empty value
            // passes depends entirely on IsValidEmployeeNumber.
            if (AddressValidation.IsValidEmployeeNumber(pNumEmpleado))
            {
                this.Payroll.Receptor.NumEmpleado = pNumEmpleado;
            }
            else
            {
                throw new Exception(string.Format("Número de Empleado {0} no es válido.", pNumEmpleado));
            }
            if (!string.IsNullOrEmpty(pDepartamento))
            {
                if (!AddressValidation.IsValidDepartment(pDepartamento))
                {
                    throw new Exception(string.Format("Departamento: {0} no es válido.", pDepartamento));
                }
                this.Payroll.Receptor.Departamento = pDepartamento;
            }
            if (!string.IsNullOrEmpty(pPuesto))
            {
                if (!AddressValidation.IsValidPosition(pPuesto))
                {
                    throw new Exception(string.Format("Puesto: {0} no es válido.", pPuesto));
                }
                this.Payroll.Receptor.Puesto = pPuesto;
            }
            if (!string.IsNullOrEmpty(pRiesgo))
            {
                if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_RiesgoPuesto, pRiesgo))
                {
                    throw new ArgumentException(string.Format("{0} no es un Valor Válido para el Riesgo del Puesto.", pRiesgo), "pRiesgo");
                }
                // The Specified flag must accompany the value for XmlSerializer to write
                // RiesgoPuesto; the same pairing applies to Banco below.
                this.Payroll.Receptor.RiesgoPuestoSpecified = true;
                this.Payroll.Receptor.RiesgoPuesto = pRiesgo;
            }
            if (string.IsNullOrEmpty(pPeriodiciadPago))
            {
                throw new Exception(string.Format("Periodicidad de pago es requerido."));
            }
            if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_PeriodicidadPago, pPeriodiciadPago))
            {
                throw new ArgumentException(string.Format("{0} no es un Valor Válido para la Periodicidad de Pago.", pPeriodiciadPago), "pPeriodiciadPago");
            }
            this.Payroll.Receptor.PeriodicidadPago = pPeriodiciadPago;
            if (!string.IsNullOrEmpty(pBanco))
            {
                if (this.catalogValidator != null && !this.catalogValidator.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Banco, pBanco))
                {
                    throw new ArgumentException(string.Format("{0} no es un Valor Válido para el Banco.", pBanco), "pBanco");
                }
                this.Payroll.Receptor.BancoSpecified = true;
                this.Payroll.Receptor.Banco = pBanco;
            }
            // The account number is only format-checked here; nothing ties it to the bank key set
            // just above.
            if (!string.IsNullOrEmpty(pCuentaBanco))
            {
                if (!AddressValidation.IsValidBankAccount(pCuentaBanco))
                {
                    throw new Exception(string.Format("Cuenta Bancaria {0} no es válida.", pCuentaBanco));
                }
                this.Payroll.Receptor.CuentaBancaria = pCuentaBanco;
            }
            // The nullable salaries set their Specified flags only when present, so null keeps
            // them out of the XML.
            if (pSalarioBaseCotApor.HasValue)
            {
                this.Payroll.Receptor.SalarioBaseCotApor = pSalarioBaseCotApor.Value;
                this.Payroll.Receptor.SalarioBaseCotAporSpecified = true;
            }
            if (pSalarioDiario.HasValue)
            {
                this.Payroll.Receptor.SalarioDiarioIntegrado = pSalarioDiario.Value;
                this.Payroll.Receptor.SalarioDiarioIntegradoSpecified = true;
            }
            // The state key is required but gets no catalog check here; an empty value throws with
            // an empty placeholder in the message.
            if (string.IsNullOrEmpty(pEstado))
            {
                throw new Exception(string.Format("No existe el Estado: {0}", pEstado));
            }
            this.Payroll.Receptor.ClaveEntFed = pEstado;
        }

        #endregion TimbradoNomina1.2
    }
}
