/*
 * Answers lookup and validation questions by running parameterized queries against MySQL catalog
 * tables: whether a key exists, whether a rate, place, regime or person type fits, and which
 * range, pattern, description or rate a key carries. The constructor fixes a connection string and
 * a document date, and most queries keep only rows whose InicioVig–FinVig window contains that
 * date, so one instance answers for one document date. Each method builds its SQL and an array of
 * unnamed parameters bound by position. It then either calls the private ExecScalar helper, which
 * turns an execution error into null, or opens a connection and reads the first row itself, where
 * errors reach the caller. The generic key and description checks take their table and column
 * names from two enum-to-name mappings.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace MiteRia.DAL
{
    /// <summary>
    /// Keeps no open connection between calls: each method creates and disposes its own
    /// MySqlConnection from cadConex. The only state is the two fields below, so after construction
    /// the methods can be called in any order.
    /// </summary>
    class CatalogosBdSat_DAL
    {
        #region Variables globales

        /// <summary>
        /// Connection string used for every connection this class opens; the constructor rejects a
        /// null or empty value before storing it.
        /// </summary>
        string cadConex = "";
        /// <summary>
        /// Reference date for the validity-window filters. The initializer is always replaced by
        /// the constructor. Queries send its .Date, so any time of day in pFechaCfdi is dropped
        /// before it is compared with InicioVig and FinVig.
        /// </summary>
        private DateTime fechaComprobante = DateTime.Now.Date;
        
        #endregion
        
        #region Constructor

        /// <summary>
        /// Only the connection string is checked, and a null or empty value throws a plain
        /// Exception. pFechaCfdi is stored as given, with no range check.
        /// </summary>
        public CatalogosBdSat_DAL(string pCadConex, DateTime pFechaCfdi)
        {
            if (string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("Parametros en null");
            }
            cadConex = pCadConex;
            fechaComprobante = pFechaCfdi;
        }
        
        #endregion
        
        #region Métodos

        #region catalogos con complemento

        /// <summary>
        /// Obtiene el valor el maximo consecutivo usado de numeros de pedimento aduanal
        /// </summary>
        /// <param name="aduana">clave de la aduana (c_Aduana)</param>
        /// <param name="patente">numero de patente aduanal (c_PatenteAduanal)</param>
        /// <param name="ejercicio">ejercicio del pedimento (Ej. 2018) (c_numpedimentoaduana.ejercicio)</param>
        /// <param name="maximo">Maximo numero consecutivo usado (c_numpedimentoaduana.cantidad)</param>
        /// <returns></returns>
        public bool getMaximoConsecutivo_PedimentoAduanal(string aduana, string patente, string ejercicio, ref int maximo)
        {
            // Reads the cantidad of the row that matches customs office, patent and year and whose
            // validity window contains the document date. ExecScalar returns only the first column
            // of the first row, so if several rows match, the first one the database returns
            // decides.
            string instruccionSql = @"SELECT cantidad
								FROM   c_numpedimentoaduana
								WHERE  c_aduana = ? AND
									   patente = ? AND
									   ejercicio = ? AND
									   (? BETWEEN InicioVig AND FinVig) ";
            // Parameters carry empty names and bind by position, so their order must follow the
            // four ? marks: aduana, patente, ejercicio, then the date. Every query in this class
            // follows this positional convention.
            MySqlParameter[] arrParams = { new MySqlParameter("",aduana), new MySqlParameter("", patente), new MySqlParameter("", ejercicio),
                new MySqlParameter("", fechaComprobante.Date)};
            
            object maxCant = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            // A null result (no row, or an error swallowed by ExecScalar) and a stored value of
            // zero or less both return false and leave maximo as the caller passed it. For
            // example, a stored cantidad of 350 sets maximo to 350 and returns true.
            if (maxCant != null && Convert.ToInt32(maxCant) > 0)
            {
                maximo = Convert.ToInt32(maxCant);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Result of getComplementoPorClaveProdServ. no_encontrado means the product-key lookup
        /// returned nothing. ninguno means the complemento column was empty. Each named member
        /// stands for one supported complement name.
        /// </summary>
        public enum cfdiComplementos
        {
            no_encontrado = 0,
            ninguno = 1,
            aerolineas = 2,
            donat = 3,
            divisas = 4,
            iedu = 5,
            obrasarte = 6
        }

        /// <summary>
        /// Filled alongside cfdiComplementos. It is Opcional when the stored complemento text
        /// splits into exactly two parts on ':' or is absent, and Requerido when it splits into any
        /// other number of parts.
        /// </summary>
        public enum tipoAparicionComplemento
        {
            Opcional = 0,
            Requerido = 1
        }

        #endregion

        #region Tasas y cuotas de impuestos


        /// <summary>
        /// Consulta si una Tasa es correcta para el tipo de factor y el impuesto de retención (Retenciones)
        /// </summary>
        /// <param name="pTasaOCuota">Tasa a comparar</param>
        /// <param name="pImpuesto">Impuesto</param>
        /// <param name="pFactor">Tipo de factor</param>
        /// <returns></returns>
        public bool esTasaOCuotaCorrectaParaRetencionFijoYFactor(string pTasaOCuota, string pImpuesto, string pFactor)
        {
            bool retorno = false;
            // Counts withholding rows of the fixed kind ('Fijo') for this tax and factor whose
            // maximo equals the given rate and whose window contains the document date. The rate
            // arrives as text, so the comparison between that parameter and maximo follows the
            // database's own conversion rules.
            string instruccionSql = @"SELECT Count( * )
								FROM   c_tasaocuota
								WHERE  Retencion = 'Si' AND
										RangoFijo = 'Fijo' AND
										impuesto = ? AND
										factor = ? AND
										maximo = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            // Order follows the placeholders: impuesto, factor, the rate compared with maximo,
            // then the date. The rate is the third parameter even though it is the method's first
            // argument.
            MySqlParameter[] arrParams = { new MySqlParameter("", pImpuesto), new MySqlParameter("", pFactor), new MySqlParameter
                                            ("", pTasaOCuota), new MySqlParameter("", fechaComprobante.Date) };

            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            // Any positive count means at least one matching fixed rate exists. A null result from
            // a missing row or a swallowed error counts as no match. Convert.ToInt16 throws
            // OverflowException for a count above 32767.
            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                retorno = true;
            }

            return retorno;
        }
        /// <summary>
        /// Obtiene el rango de tasas o cuotas para retención, dado un impuesto y factor
        /// </summary>
        /// <param name="pImpuesto"></param>
        /// <param name="pFactor"></param>
        /// <param name="minimo"></param>
        /// <param name="maximo"></param>
        /// <returns></returns>
        public bool getRangoParaTasaOCuotaRetencion(string pImpuesto, string pFactor, ref decimal minimo, ref decimal maximo)
        {
            bool retorno = false;
            // Selects range-kind ('Rango') withholding rows for the tax and factor, each holding a
            // Minimo and Maximo pair. This method only returns the bounds; it does not compare any
            // rate against them.
            string instruccionSql = @"SELECT Minimo, Maximo
								FROM   c_tasaocuota
								WHERE  Retencion = 'Si' AND
										RangoFijo = 'Rango' AND
										impuesto = ? AND
										factor = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", pImpuesto), new MySqlParameter("", pFactor), new MySqlParameter("", fechaComprobante.Date) };
            
            // Runs the query directly rather than through ExecScalar because two columns are
            // needed. Nothing here catches exceptions, so a connection or SQL error reaches the
            // caller instead of turning into false.
            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);
                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        // Only the first row is read. With no row, minimo and maximo keep the
                        // values the caller passed and the result is false. A NULL column becomes
                        // 0, so a stored range of NULL to 0.35 comes back as 0 to 0.35.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            minimo = Convert.IsDBNull(reader["Minimo"]) ? 0 : reader.GetDecimal("Minimo");
                            maximo = Convert.IsDBNull(reader["Maximo"]) ? 0 : reader.GetDecimal("Maximo");
                            retorno = true;
                        }
                    }
                }
            }

            return retorno;
        }
        /// <summary>
        /// Obtiene el rango de tasas o cuotas para traslado, dado un impuesto y factor
        /// </summary>
        /// <param name="pImpuesto"></param>
        /// <param name="pFactor"></param>
        /// <param name="minimo"></param>
        /// <param name="maximo"></param>
        /// <returns></returns>
        public bool getRangoParaTasaOCuotaTraslado(string pImpuesto, string pFactor, ref decimal minimo, ref decimal maximo)
        {
            bool retorno = false;
            // Same shape as the withholding range lookup, but it selects rows flagged Traslado =
            // 'Si'. The outputs, the first-row rule, the NULL-to-0 rule and the uncaught
            // exceptions all match that method.
            string instruccionSql = @"SELECT Minimo, Maximo
								FROM   c_tasaocuota
								WHERE  Traslado = 'Si' AND
										RangoFijo = 'Rango' AND
										impuesto = ? AND
										factor = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", pImpuesto), new MySqlParameter("", pFactor), new MySqlParameter("", fechaComprobante.Date) };
            
            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);

                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            minimo = Convert.IsDBNull(reader["Minimo"]) ? 0 : reader.GetDecimal("Minimo");
                            maximo = Convert.IsDBNull(reader["Maximo"]) ? 0 : reader.GetDecimal("Maximo");
                            retorno = true;
                        }
                    }
                }
            }

            return retorno;
        }
        /// <summary>
        /// Consulta si una Tasa es correcta para el tipo de factor y el impuesto de traslado
        /// </summary>
        /// <param name="pTasaOCuota">Tasa a comparar</param>
        /// <param name="pImpuesto">Impuesto</param>
        /// <param name="pFactor">Tipo de factor</param>
        /// <returns></returns>
        public bool esTasaOCuotaCorrectaParaTrasladoYFactor(string pTasaOCuota, string pImpuesto, string pFactor)
        {
            // Fixed-rate check for transferred taxes. It mirrors the withholding check but filters
            // on Traslado instead of Retencion, with the same parameter order: impuesto, factor,
            // rate, date.
            string instruccionSql = @"SELECT Count( * )
								FROM   c_tasaocuota
								WHERE  Traslado = 'Si' AND
										RangoFijo = 'Fijo' AND
										impuesto = ? AND
										factor = ? AND
										maximo = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", pImpuesto), new MySqlParameter("", pFactor), new MySqlParameter
                                            ("", pTasaOCuota), new MySqlParameter("", fechaComprobante.Date) };
            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Consulta si un impuesto es de tipo traslado o retención
        /// </summary>
        /// <param name="pImpuesto">Clave del impuesto c_Impuesto</param>
        /// <param name="pTipo">Tipo de comparación (Traslado o Retención)</param>
        /// <returns></returns>
        public bool esImpuestoDeTipoCorrecto(string pImpuesto, tipoImpuesto pTipo)
        {
            // The column name is placed in the SQL by string.Format from the enum, never from
            // caller text. Trasladado selects the Traslado column, and every other value,
            // including an undefined number cast to the enum, selects Retencion. The chosen column
            // must hold 'Y', whereas c_tasaocuota flags are compared with 'Si'.
            string instruccionSql = string.Format(@"SELECT COUNT(*) 
													FROM c_impuesto 
													WHERE c_impuesto = ? AND 
															{0} = 'Y' AND 
															(? BETWEEN InicioVig AND FinVig)",
                            pTipo == tipoImpuesto.Trasladado ? "Traslado" : "Retencion");
            MySqlParameter[] arrParams = {  new MySqlParameter("", pImpuesto),
                                            new MySqlParameter("", fechaComprobante.Date)};

            // A failed query and a count of 0 both give false, so a key missing from c_impuesto
            // and an execution error are reported the same way.
            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks which flag column of c_impuesto esImpuestoDeTipoCorrecto tests. Only Trasladado is
        /// compared explicitly, so any other value behaves as Retencion.
        /// </summary>
        public enum tipoImpuesto
        {
            Trasladado = 0,
            Retencion = 1
        }

        #endregion

        #region Impuestos

        /// <summary>
        /// Obtiene a través de una clave de producto y servicio los impuestos que deben aparecer en la factura.
        /// </summary>
        /// <param name="pClaveProdServ">Clave del producto y servicio (c_ClaveProdServ)</param>
        /// <param name="pAparicionIvaTrasl">Aparicion del iva del bien o servicio (Requerido u Opcional)</param>
        /// <param name="pAparicionIepsTrasl">Aparicion del ieps del bien o servicio (Requerido u Opcional)</param>
        /// <returns></returns>
        public bool getImpuestosPorClaveProdServ(string pClaveProdServ, ref tipoAparicionImpuesto pAparicionIvaTrasl,
                                                    ref tipoAparicionImpuesto pAparicionIepsTrasl)
        {
            bool retorno = false;
            // Reads the two transfer-tax columns of the product-key row valid on the document
            // date. Values are trimmed and upper-cased before the switches below, so stored text
            // such as ' si ' or 'Opcional' is matched as 'SI' or 'OPCIONAL'.
            string instruccionSql = @"SELECT IepsTrasladado, IvaTrasladado 
								FROM c_claveprodserv 
								WHERE c_claveprodserv = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            string IvaTrasladado = "";
            string IepsTrasladado = "";
            MySqlParameter[] arrParams = { new MySqlParameter("", pClaveProdServ), new MySqlParameter("", fechaComprobante.Date) };
            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);

                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            // A NULL column becomes an empty string. No switch case accepts an
                            // empty string, so a NULL in either column makes the method return
                            // false.
                            IvaTrasladado = Convert.IsDBNull(reader["IvaTrasladado"]) ? "" : reader.GetString("IvaTrasladado").Trim().ToUpper();
                            IepsTrasladado = Convert.IsDBNull(reader["IepsTrasladado"]) ? "" : reader.GetString("IepsTrasladado").Trim().ToUpper();
                            retorno = true;
                        }
                    }
                }
            }

            // The switches run only when a row was found. With no row, both ref outputs keep their
            // incoming values and false is returned.
            if (retorno)
            {
                // IVA maps OPCIONAL and SÍ/SI; both spellings are listed because upper-casing
                // keeps the accent. Every other text, including NO, reaches the default, turns the
                // result false and leaves pAparicionIvaTrasl as passed. The IEPS switch still runs
                // afterwards, so its output can be set even when the result is already false.
                switch (IvaTrasladado)
                {
                    case "OPCIONAL":
                        pAparicionIvaTrasl = tipoAparicionImpuesto.Opcional;
                        break;
                    case "SÍ":
                    case "SI":
                        pAparicionIvaTrasl = tipoAparicionImpuesto.Si;
                        break;
                    default:
                        retorno = false;
                        break;
                }

                // Only OPCIONAL, SÍ/SI and NO are accepted here. Anything
                // else makes the result false. The IVA output may already have been set even when
                // this switch turns the result false.
                switch (IepsTrasladado)
                {
                    case "OPCIONAL":
                        pAparicionIepsTrasl = tipoAparicionImpuesto.Opcional;
                        break;
                    case "SÍ":
                    case "SI":
                        pAparicionIepsTrasl = tipoAparicionImpuesto.Si;
                        break;
                    case "NO":
                        pAparicionIepsTrasl = tipoAparicionImpuesto.No;
                        break;
                    default:
                        retorno = false;
                        break;
                }
            }
            return retorno;
        }

        /// <summary>
        /// No is set by getImpuestosPorClaveProdServ only for the IEPS output.
        /// </summary>
        public enum tipoAparicionImpuesto
        {
            Opcional = 0,
            Si = 1,
            No = 2
        }

        #endregion

        #region complementos

        /// <summary>
        /// Classifies the complement a product key calls for, using the complemento column of the
        /// row valid on the document date, and reports through aparicion whether that complement is
        /// optional or required. A lookup that finds nothing or fails gives no_encontrado, and a
        /// name outside the supported set throws.
        /// </summary>
        public cfdiComplementos getComplementoPorClaveProdServ(string pClaveProdServ, ref tipoAparicionComplemento aparicion)
        {
            string instruccionSql = @"SELECT complemento 
								FROM c_claveprodserv 
								WHERE c_claveprodserv = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            string complemento = "";
            // The initial value is never returned as is: each path either returns early, assigns
            // it in the switch, or throws.
            cfdiComplementos retorno = cfdiComplementos.ninguno;
            MySqlParameter[] arrParams = { new MySqlParameter("", pClaveProdServ), new MySqlParameter("", fechaComprobante.Date) };
            object existe;

            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            // null means ExecScalar found no row or swallowed an error; both are reported as
            // no_encontrado with Opcional.
            if (existe == null)
            {
                aparicion = tipoAparicionComplemento.Opcional;
                return cfdiComplementos.no_encontrado;
            }
            else if (existe is DBNull || string.IsNullOrEmpty(existe.ToString().Trim()))
            {
                // A row whose complemento is NULL, empty or only spaces means the key needs no
                // complement.
                aparicion = tipoAparicionComplemento.Opcional;
                return cfdiComplementos.ninguno;
            }
            else
            {
                // The stored text is split on ':'. Exactly two parts, as in 'x:donat', mark the
                // complement optional and keep the text after the colon. One part, as in 'iedu',
                // marks it required and keeps the whole text. Three or more parts, as in 'a:b:c',
                // also count as required and keep only 'a'. Parts are not trimmed, so 'x: donat'
                // keeps a leading space and falls through to the exception.
                string[] cadSep = Convert.ToString(existe).Split(':');
                if (cadSep.Length == 2)
                {
                    aparicion = tipoAparicionComplemento.Opcional;
                    complemento = cadSep[1];
                }
                else
                {
                    aparicion = tipoAparicionComplemento.Requerido;
                    complemento = cadSep[0];
                }
            }

            // Matching is exact and case-sensitive, and 'aerolíneas' needs the accented í. Any
            // name outside these five throws an Exception carrying the unmatched text, so a new
            // catalog value requires both a case here and a member in cfdiComplementos.
            switch (complemento)
            {
                case "aerolíneas":
                    retorno = cfdiComplementos.aerolineas;
                    break;
                case "obrasarte":
                    retorno = cfdiComplementos.obrasarte;
                    break;
                case "donat":
                    retorno = cfdiComplementos.donat;
                    break;
                case "divisas":
                    retorno = cfdiComplementos.divisas;
                    break;
                case "iedu":
                    retorno = cfdiComplementos.iedu;
                    break;
                default:
                    throw new Exception("Complemento no implementado: " + complemento);
            }

            return retorno;
        }
        
        #endregion

        #region FranjaFronteriza

        /// <summary>
        /// Obtiene si una clave de producto y servicio posee estímulo de franja fronteriza
        /// </summary>
        /// <param name="pClaveProdServ">clave producto y servicio</param>
        /// <returns>si tiene el estímulo</returns>
        public bool esClaveProdServConEstimuloFranjaFronteriza(string pClaveProdServ)
        {
            // This query has no validity-window filter, so a key counts whichever window its row
            // belongs to. Only rows whose estimuloFF equals '1' are counted.
            string instruccionSql = @"SELECT COUNT(*) FROM c_claveprodserv WHERE c_ClaveProdServ = ? AND estimuloFF = '1'";
            MySqlParameter[] arrParams = { new MySqlParameter("", pClaveProdServ) };

            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Obtiene si el código postal tiene el estímulo de franja fronteriza
        /// </summary>
        /// <param name="cp">Código postal a buscar</param>
        /// <returns></returns>
        public bool esCodigoPostalFranjaFronteriza(string cp)
        {
            // Same test on the postal-code table: a count of rows with this code and estimuloFF
            // equal to '1', with no date filter. A failed query returns false through ExecScalar's
            // null.
            string instruccionSql = @"SELECT COUNT(*) FROM c_codigopostal2017 WHERE codigoPostal = ? AND estimuloFF = '1'";
            MySqlParameter[] arrParams = { new MySqlParameter("", cp) };
            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Comprobante

        /// <summary>
        /// Devuelve el valor máximo al que puede llegar un tipo de comprobante y además el NS y NdS encontrados
        /// </summary>
        /// <param name="pTipoComprobante"></param>
        /// <param name="NS">Obtiene si el c_TipoDeComprobante tiene la característica NS</param>
        /// <param name="NdS">Obtiene si el c_TipoDeComprobante tiene la característica NdS</param>
        /// <returns></returns>
        public decimal getValorMaximoPorTipoComprobante(string pTipoComprobante, ref decimal NS, ref decimal NdS)
        {
            // NS and NdS are reset before the query, so when no row is valid on the document date
            // all three values come back as 0, whatever the caller passed in.
            decimal retorno = 0;
            NS = 0;
            NdS = 0;
            string instruccionSql = @"SELECT ValorMaximo, NS, NdS
								FROM c_tipodecomprobante
								WHERE c_TipoDeComprobante = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", pTipoComprobante), new MySqlParameter("", fechaComprobante.Date) };
            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);
                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            // ValorMaximo is read with no NULL fallback, while NS and NdS turn a
                            // NULL into 0.
                            retorno = reader.GetDecimal("ValorMaximo");
                            NS = Convert.IsDBNull(reader["NS"]) ? 0 : reader.GetDecimal("NS");
                            NdS = Convert.IsDBNull(reader["NdS"]) ? 0 : reader.GetDecimal("NdS");
                        }
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Devuelve el tipo de cambio por moneda y valores límite superior e inferior del mismo
        /// </summary>
        /// <param name="moneda">Clave c_Moneda</param>
        /// <param name="limiteSuperior">Valor límite superior del tipo de cambio para la moneda</param>
        /// <param name="limiteInferior">Valor límite inferior del tipo de cambio para la moneda</param>
        /// <returns>Tipo de cambio oficial</returns>
        public decimal getTipoCambioOficialPorMoneda(string moneda, ref decimal limiteSuperior, ref decimal limiteInferior)
        {
            // The outputs start at 0, so a currency with no matching rate yields 0 for the rate
            // and both limits.
            limiteInferior = 0;
            limiteSuperior = 0;
            decimal retorno = 0;
            decimal PorcVariacion = 0;
            bool encontradoEnBd = false;
            // The rate comes from tipocambiobanxico, but the validity window tested is the one in
            // c_moneda, which the join on Moneda ties to the rate. If several rate rows exist for
            // a currency, only the first row returned is used.
            string instruccionSql = @"SELECT TipoCambio, PorcVariacion 
								FROM tipocambiobanxico INNER JOIN c_moneda 
									ON tipocambiobanxico.Moneda = c_moneda.Moneda 
								WHERE tipocambiobanxico.Moneda = ? AND 
									   (? BETWEEN c_moneda.InicioVig AND c_moneda.FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", moneda), new MySqlParameter("", fechaComprobante.Date) };
            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);
                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            retorno = reader.GetDecimal("TipoCambio");
                            PorcVariacion = reader.GetDecimal("PorcVariacion");
                            encontradoEnBd = true;
                        }
                    }
                }
            }

            if (encontradoEnBd)
            {
                // The allowed band is the rate plus or minus PorcVariacion percent. For TipoCambio
                // 20 and PorcVariacion 5, the upper limit is 20 × 1.05 = 21 and the lower is 20 ×
                // 0.95 = 19. A PorcVariacion above 100 would make the lower limit negative, which
                // the next line clamps to 0.
                limiteSuperior = retorno * (1 + (PorcVariacion / 100));
                limiteInferior = retorno * (1 - (PorcVariacion / 100));
                if (limiteInferior < 0) limiteInferior = 0;
            }

            return retorno;
        }

        /// <summary>
        /// Consulta si una fracción arancelaria es válida y está vigente
        /// </summary>
        /// <param name="fraccArancelaria">Fracción arancelaria</param>
        /// <param name="fechaComprobante">Fecha de comparación</param>
        /// <returns>si es una fracción arancelaria válida y está vigente o no</returns>
        public bool esFraccionArancelariaVigente(string fraccArancelaria, DateTime fechaComprobante)
        {
            // The parameter fechaComprobante hides the field, so this check uses the date the
            // caller passes, not truncated with .Date, rather than the instance's document date.
            // Both ends of the window are inclusive and written as two comparisons instead of
            // BETWEEN, so the date is sent twice.
            string instruccionSql = @"SELECT COUNT(*) FROM c_FraccionArancelaria2017 WHERE FraccArancelaria = ? AND InicioVig <= ? AND FinVig >= ?";
            MySqlParameter[] arrParams = { new MySqlParameter("", fraccArancelaria), new MySqlParameter("", fechaComprobante), 
                                            new MySqlParameter("", fechaComprobante) };

            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }
            return false;
        }

        public bool esUnidadAduanaCorrectaParaFraccionArancelaria(string unidad, string fraccArancelaria)
        {
            string instruccionSql = @"SELECT COUNT(*) 
								FROM c_FraccionArancelaria2017 
								WHERE FraccArancelaria = ? AND 
										UnidadMedida = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            // The fraction comes first and the unit second, following the placeholder order, which
            // is the reverse of the method's arguments. True only when the fraction's row valid on
            // the document date lists this exact unit.
            MySqlParameter[] arrParams = { new MySqlParameter("", fraccArancelaria), new MySqlParameter("", unidad),
                new MySqlParameter("", fechaComprobante.Date) };

            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }
            return false;
        }

        public short getDecimalesPorMoneda(string cveMoneda)
        {
            string instruccionSql = @"SELECT Decimales 
								FROM c_moneda 
								WHERE Moneda = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", cveMoneda), new MySqlParameter("", fechaComprobante.Date) };

            // A null result covers both a missing currency row and a swallowed error and is
            // returned as -1, which keeps it apart from a currency stored with 0 decimals.
            object numDecs = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (numDecs == null)
            {
                return -1;
            }
            else
            {
                return Convert.ToInt16(numDecs);
            }
        }

        /// <summary>
        /// Both outputs are assigned at the end from locals that start as null, so a form of
        /// payment with no valid row clears whatever the caller passed in.
        /// </summary>
        public void getPatronCuentaOrdenanteYBenefByFormaPago(string cveFormaPago, ref string patronCtaOrdenante, ref string patronCtaBeneficiario)
        {
            string pcol = null;
            string pcob = null;
            string instruccionSql = @"SELECT PatronCuentaOrdenante, PatronCuentaBeneficiaria  
								FROM c_formapago 
								WHERE c_FormaPago = ? AND 
									   (? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", cveFormaPago), new MySqlParameter("", fechaComprobante.Date) };

            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);
                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            // Empty, 'No' and 'Opcional' all yield null for the pattern; any other
                            // text is returned unchanged as the pattern. The comparisons are exact
                            // and case-sensitive, so 'no' in lower case would be returned as a
                            // pattern.
                            if (string.IsNullOrEmpty(reader.GetString("PatronCuentaOrdenante")) ||
                                reader.GetString("PatronCuentaOrdenante").Equals("No") ||
                                reader.GetString("PatronCuentaOrdenante").Equals("Opcional"))
                            {
                                pcol = null;
                            }
                            else
                            {
                                pcol = reader.GetString("PatronCuentaOrdenante");
                            }

                            if (string.IsNullOrEmpty(reader.GetString("PatronCuentaBeneficiaria")) ||
                                reader.GetString("PatronCuentaBeneficiaria").Equals("No") ||
                                reader.GetString("PatronCuentaBeneficiaria").Equals("Opcional"))
                            {
                                pcob = null;
                            }
                            else
                            {
                                pcob = reader.GetString("PatronCuentaBeneficiaria");
                            }
                        }
                    }
                }
            }
            patronCtaBeneficiario = pcob;
            patronCtaOrdenante = pcol;
        }


        #endregion

        #region Historicos

        #region comercioExterior

        /// <summary>
        /// Obtiene si una clave de pedimento existe en el catálogo correspondiente
        /// </summary>
        /// <param name="catSat">Catálogo a consultar</param>
        /// <param name="valor">Valor a consultar</param>
        /// <returns></returns>
        public bool existeClaveEnCatalogo(catalogo catSat, string valor)
        {
            bool requiereValidarVigencia = false;

            string nombreCampoClave = "";
            // Table and column names come from the fixed switch in getTableNameByCatalogoEnum, not
            // from caller input, and only the key value is sent as a parameter. Members without a
            // case there, such as CP_c_TipoPermiso or CP_c_TipoCarro, throw
            // ArgumentOutOfRangeException before any query runs.
            string tableName = getTableNameByCatalogoEnum(catSat, out nombreCampoClave, out requiereValidarVigencia);
            // With the validity check, c_Moneda yields 'SELECT COUNT(*) FROM c_moneda WHERE Moneda
            // = ? AND (? BETWEEN InicioVig AND FinVig);'. Without it, as for C_Estado, the second
            // placeholder is left out, and the branch below builds a single parameter to match.
            string instruccionSql = string.Format(@"SELECT COUNT(*) 
														FROM {0} 
														WHERE {1} = ?{2};", tableName, nombreCampoClave,
                requiereValidarVigencia ? " AND (? BETWEEN InicioVig AND FinVig)" : "");
            MySqlParameter[] arrParams;
            if (requiereValidarVigencia)
            {
                arrParams = new MySqlParameter[]{   new MySqlParameter("", valor),
                                                new MySqlParameter("", fechaComprobante.Date)};
            }
            else
            {
                arrParams = new MySqlParameter[]{   new MySqlParameter("", valor)};
            }

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the value is null, empty or blank, or a number equal to zero.
        /// </summary>
        public bool EsCeroNullVacio(string valor)
        {
            decimal numero;
            // Whitespace-only text counts as empty. Parsing uses the invariant culture with
            // NumberStyles.Number, which allows a leading sign, thousands separators and '.' as
            // the decimal point. So '0.00' and '-0' give true, '1,000' parses to 1000 and gives
            // false, and text that does not parse, such as 'abc', gives false.
            return string.IsNullOrWhiteSpace(valor) || (decimal.TryParse(valor, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out numero) && numero == 0);
        }

        /// <summary>
        /// Obtiene la descripción de una clave de un catálogo del SAT
        /// </summary>
        /// <param name="catalogo">Catálogo</param>
        /// <param name="clave">clave</param>
        /// <returns></returns>
        public string getDescripcionByClave(catalogo catSat, string clave)
        {
            string description = "";
            string keyCol = "";
            string descriptionCol = "";

            // The helper returns the table name and fills the description and key column names.
            // Members it does not map, such as c_CodigoPostal or the payroll and withholding
            // members, throw before any query runs.
            string tableName = getCampoDescripcionAndTableNameByCatalogoEnum(catSat, out descriptionCol, out keyCol);

            // No validity filter is applied, so a description is returned for any row with the
            // key, whichever window it belongs to. With duplicate keys, the first row's value
            // returned by ExecScalar is used.
            string instruccionSql = string.Format(@"select {0} from {1} where {2} = ?;", descriptionCol, tableName, keyCol);
            MySqlParameter[] arrParams = { new MySqlParameter("", clave) };

            object descrip;
            descrip = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            // No row, a failed query, a NULL or an empty description all leave the result as the
            // empty string.
            if (descrip != null && !(descrip is DBNull) && !string.IsNullOrEmpty(descrip.ToString()))
            {
                description = descrip.ToString();
            }

            return description;
        }

        /// <summary>
        /// Determina si una clave de estado es válida en el catálogo de estados como parte del país México
        /// </summary>
        /// <param name="cveEstado">clave de estado</param>
        /// <returns></returns>
        public bool existeCveEstadoEnPaisMex(string cveEstado)
        {
            // Counts state rows with this key and Pais 'MEX', with no date filter; the country
            // code is fixed in the SQL.
            string instruccionSql = @"SELECT COUNT(*) FROM c_estado WHERE Estado = ? and Pais = 'MEX';";
            MySqlParameter[] arrParams = { new MySqlParameter("", cveEstado) };

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Consulta si el número de registro de identidad fiscal que se está pasando está acorde
        /// a alguno de los patrones establecidos en el catálogo c_Pais
        /// </summary>
        /// <param name="numRegIdTrib">Número de registro de identidad fiscal del receptor</param>
        /// <param name="cvePais">Clave del país del receptor</param>
        /// <param name="patronRit">Patrón del RIT</param>
        /// <returns></returns>
        public bool esNumRegIdTribAcordeAPatronDePais(string numRegIdTrib, string cvePais, ref string patronRit)
        {
            string patron = "";
            // Countries whose ValidacionRIT is 'Lista del SAT' are excluded, as are countries with
            // no row valid on the document date. Both cases yield an empty pattern, and the method
            // then returns true. The IS NULL branch is needed because a NULL ValidacionRIT fails
            // the <> comparison and would otherwise drop the row.
            string instruccionSql = @"SELECT FormatoRIT 
								FROM c_pais 
								WHERE Pais = ? AND 
									(ValidacionRIT <> 'Lista del SAT' OR ValidacionRIT IS NULL) AND 
									(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", cvePais), new MySqlParameter("", fechaComprobante.Date) };

            object exprReg;
            exprReg = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (exprReg == null || exprReg == DBNull.Value || string.IsNullOrEmpty(exprReg.ToString().Trim()))
            {
                patron = "";
            }
            else
            {
                patron = exprReg.ToString();
            }
            // patronRit is written on every path, and it is empty when no pattern applies.
            patronRit = patron;
            if (patron == "")
            {
                //No tiene establecido un formato en la BD
                return true;
            }

            // The stored pattern is wrapped in ^ and $, so it must match the whole identifier. For
            // a stored [0-9]{9}, '123456789' matches, while '1234567890' and '12345678A' do not. A
            // stored pattern that is not a valid .NET regular expression makes Regex.IsMatch throw
            // ArgumentException.
            return System.Text.RegularExpressions.Regex.IsMatch(numRegIdTrib, string.Format(@"^{0}$", patron));
        }

        /// <summary>
        /// Returns true for every input; neither argument is read and no query is run.
        /// </summary>
        public bool esNumRegIdTribVerificadoEnLinea(string numRegIdTrib, string cvePais)
        {
            return true;
        }

        /// <summary>
        /// Consulta si el país es integrante de la Unión Europea
        /// </summary>
        /// <param name="cvePais">Clave de país</param>
        /// <returns></returns>
        public bool esPaisIntegranteDeUnionEuropea(string cvePais)
        {
            // The comparison covers the whole Agrupaciones column, which must equal 'Unión
            // Europea', and is not a substring test. The country row must also be valid on the
            // document date.
            string instruccionSql = @"SELECT COUNT(*) 
								FROM c_pais 
								WHERE Pais = ? AND 
										Agrupaciones = 'Unión Europea' AND 
										(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", cvePais), new MySqlParameter("", fechaComprobante.Date) };

            object existeUnionEuropea;
            existeUnionEuropea = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existeUnionEuropea != null && Convert.ToInt16(existeUnionEuropea) > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Consulta si el estado pertenece al país
        /// </summary>
        /// <param name="cveEstado">estado</param>
        /// <param name="cvePais">País</param>
        /// <returns></returns>
        public bool existeCveEstadoAcordeAPais(string cveEstado, string cvePais)
        {
            // The LEFT OUTER JOIN gives one row with a NULL Estado for a country that has no
            // states in c_estado, and one row per state otherwise. For a country without states,
            // any cveEstado is accepted. For a country with states, only a listed state counts. An
            // unknown country gives 0 and false, and neither table is filtered by date.
            string instruccionSql = @"SELECT COUNT(*) FROM c_pais LEFT OUTER JOIN c_estado ON c_pais.Pais = c_estado.Pais WHERE (c_pais.Pais = ? AND Estado IS NULL) OR (c_pais.Pais = ? AND Estado = ?);";
            // cvePais is sent twice because each OR branch has its own placeholder, and cveEstado
            // is sent last.
            MySqlParameter[] arrParams = { new MySqlParameter("", cvePais), new MySqlParameter("", cvePais), 
                                            new MySqlParameter("", cveEstado) };

            object existeEstado;
            existeEstado = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existeEstado != null && Convert.ToInt16(existeEstado) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Consulta si el código postal se apega al patrón de código postal del país a comparar
        /// </summary>
        /// <param name="codigoPostal">Código postal a comparar</param>
        /// <param name="cvePais">Clave del país</param>
        /// <param name="patronCP">Patrón del CP</param>
        /// <returns></returns>
        public bool esCodigoPostalAcordeAPatronDePais(string codigoPostal, string cvePais, ref string patronCP)
        {
            // Reads the Formato pattern of the country row valid on the document date. A missing
            // country, a NULL Formato and a blank Formato all leave the pattern empty, and an
            // empty pattern accepts any postal code.
            string instruccionSql = @"SELECT Formato 
								FROM c_pais 
								WHERE Pais = ? AND 
										(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", cvePais), new MySqlParameter("", fechaComprobante.Date) };

            object exprRegCP;
            exprRegCP = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            string patron = "";
            if (exprRegCP != null)
            {
                if (exprRegCP == DBNull.Value || exprRegCP == null || string.IsNullOrEmpty(exprRegCP.ToString().Trim()))
                {
                    patron = "";
                }
                else
                {
                    patron = exprRegCP.ToString();
                }
            }
            // patronCP is written on every path, and it is empty when no pattern applies. A
            // non-empty pattern is anchored with ^ and $ before matching, as in the identifier
            // check above.
            patronCP = patron;
            if (patron == "")
            {
                //No tiene establecido un formato en la BD
                return true;
            }
            //Si tiene un formato, entonces evaluar la expresión regular
            return System.Text.RegularExpressions.Regex.IsMatch(codigoPostal, string.Format(@"^{0}$", patron));
        }

        #endregion

        #region Ubicaciones

        /// <summary>
        /// Determina si una clave de municipio es válida y pertence a un estado y pais en el catálogo de estados como parte del país México
        /// </summary>
        /// <param name="cveMunicipio"></param>
        /// <param name="cveEstado"></param>
        /// <returns></returns>
        public bool existeMunicipioEnEstadoEnPaisMex(string cveMunicipio, string cveEstado)
        {
            // Pair check with no date filter: the municipality key must appear with this state key
            // in c_municipio. No country column takes part in the query.
            string instruccionSql = @"SELECT COUNT(*) FROM c_municipio WHERE Municipio = ? and Estado = ?;";
            MySqlParameter[] arrParams = { new MySqlParameter("", cveMunicipio), new MySqlParameter("", cveEstado) };

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determina si una clave de localidad es válida y pertence a un estado y pais en el catálogo de estados como parte del país México
        /// </summary>
        /// <param name="cveLocalidad"></param>
        /// <param name="cveEstado"></param>
        /// <returns></returns>
        public bool existeLocalidadEnEstadoEnPaisMex(string cveLocalidad, string cveEstado)
        {
            // Same pair check for c_localidad: the locality key must appear with this state key,
            // with no date filter and no country column.
            string instruccionSql = @"SELECT COUNT(*) FROM c_localidad WHERE Localidad = ? and Estado = ?;";
            MySqlParameter[] arrParams = { new MySqlParameter("", cveLocalidad), new MySqlParameter("", cveEstado) };

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determina si una clave de colonia es válida y pertence a un código postal en el catálogo de colonias.
        /// </summary>
        /// <param name="cveColonia"></param>
        /// <param name="codigoPostal"></param>
        /// <returns></returns>
        public bool existeColoniaEnCodigoPostal(string cveColonia, string codigoPostal)
        {
            // Pairs the colonia key with the postal code, so the same colonia key under a
            // different postal code does not count. No date filter applies.
            string instruccionSql = @"SELECT COUNT(*) FROM c_colonia2017 WHERE colonia = ? and codigoPostal = ?;";
            MySqlParameter[] arrParams = { new MySqlParameter("", cveColonia), new MySqlParameter("", codigoPostal) };

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        public bool existeCpEnEstadoMunicipioyLocalidad(string codigoPostal, string estado, string municipio, string localidad)
        {
            // Postal code and state are always required, while municipio and localidad narrow the
            // count only when they are non-empty. No date filter applies.
            string instruccionSql = @"SELECT COUNT(*) FROM c_codigopostal2017 WHERE codigoPostal = ? AND estado = ? ";
            List<MySqlParameter> lstParams = new List<MySqlParameter> { new MySqlParameter("", codigoPostal), new MySqlParameter("", estado) };
            // Each optional clause and its parameter are appended together, which keeps the
            // placeholders and the list in the same order. For example, with municipio '004' and
            // an empty localidad, the SQL ends with the municipio clause and three parameters are
            // sent.
            if(!string.IsNullOrEmpty(municipio))
            {
                instruccionSql += " AND municipio = ?";
                lstParams.Add(new MySqlParameter("", municipio));
            }

            if(!string.IsNullOrEmpty(localidad))
            {
                instruccionSql += " AND localidad = ?";
                lstParams.Add(new MySqlParameter("", localidad));
            }
            MySqlParameter[] arrParams = lstParams.ToArray();

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        #endregion

        public bool esRegimenAcordeATipoPersona(string cveRegimen, tipoPersona tipoPers)
        {
            // The column, Fisica or Moral, is chosen from the enum and must hold 'Si' on the
            // regimen row valid on the document date. Fisica is used only for tipoPersona.Fisica,
            // and every other value selects Moral.
            string instruccionSql = string.Format(@"SELECT COUNT(*) 
												FROM c_regimenfiscal2017 
												WHERE Regimen = ? AND 
														{0} = 'Si'  AND 
														(? BETWEEN InicioVig AND FinVig)", tipoPers == tipoPersona.Fisica ? "Fisica" : "Moral");
            MySqlParameter[] arrParams = { new MySqlParameter("", cveRegimen), new MySqlParameter("", fechaComprobante.Date) };

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        public bool esUsoCfdiAcordeATipoPersona(string cveUsoCfdi, tipoPersona tipoPers)
        {
            // Persona must be 'F' for Fisica or 'M' for any other value, and a row marked 'FM'
            // accepts either type. The letter is inserted by string.Format from the enum, not from
            // caller text.
            string instruccionSql = string.Format(@"SELECT COUNT(*) 
												FROM c_usocfdi 
												WHERE c_usocfdi = ? AND 
														(Persona = '{0}' OR persona = 'FM') AND 
														(? BETWEEN InicioVig AND FinVig)", tipoPers == tipoPersona.Fisica ? "F" : "M");
            MySqlParameter[] arrParams = { new MySqlParameter("", cveUsoCfdi), new MySqlParameter("", fechaComprobante.Date) };

            object existe;
            existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);

            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Selects the column or letter used by the two person-type checks above. Only Fisica is
        /// tested explicitly, so any other value acts as Moral.
        /// </summary>
        public enum tipoPersona
        {
            Fisica = 0,
            Moral = 1
        }

        /// <summary>
        /// Keys for existeClaveEnCatalogo and getDescripcionByClave. Each mapping helper covers a
        /// different subset of members, and a method throws ArgumentOutOfRangeException for a
        /// member its helper does not list.
        /// </summary>
        public enum catalogo
        {
            c_ClavePedimento = 0,
            c_CodigoPostal = 1,
            c_Colonia = 2,
            C_Estado = 3,
            c_FraccionArancelaria = 4,
            c_INCOTERM = 5,
            c_Localidad = 6,
            c_Moneda = 7,
            c_MotivoTraslado = 8,
            c_Municipio = 9,
            c_Pais = 10,
            c_RegimenFiscal = 11,
            c_TipoOperacion = 12,
            c_UnidadAduana = 13,
            catFormaPago = 14,
            catTipoComprobante = 15,
            catMetodoPago = 16,
            catTipoRelacion = 17,
            catUsoCfdi = 18,
            catClaveprodserv = 19,
            catClaveUnidad = 20,
            catImpuesto = 21,
            catTipoFactor = 22,
            catTasaOCuota = 23,
            catAduana = 24,
            catPatenteAduanal = 25,
            c_TipoNomina = 26,
            c_OrigenRecurso = 27,
            c_TipoContrato = 28,
            c_TipoJornada = 29,
            c_TipoRegimen = 30,
            c_RiesgoPuesto = 31,
            c_PeriodicidadPago = 32,
            c_Banco = 33,
            c_TipoPercepcion = 34,
            c_TipoHoras = 35,
            c_TipoDeduccion = 36,
            c_TipoOtroPago = 37,
            c_TipoIncapacidad = 38,
            c_TipoCadenaPago = 39,
            c_cveretenc = 40,
            c_periodicidad_reten = 41,
            c_formapagoserv_reten = 42,
            c_tipodeserv_reten = 43,
            c_subtiposerv_reten = 44,
            c_entidadesfederativas_reten = 45,
            CP_c_TipoEstacion = 46,
            CP_c_Estaciones = 47,
            CP_c_ClaveUnidadPeso = 48,
            CP_c_MaterialPeligroso = 49,
            CP_c_CveTransporte = 50,
            CP_c_ClaveProdServCP = 51,
            CP_c_TipoEmbalaje = 52,
            CP_c_TipoPermiso = 53,
            CP_c_configautotransporte = 54,
            CP_c_subtiporem = 55,
            CP_c_configmaritima = 56,
            CP_c_ClaveTipoCarga = 57,
            CP_c_ContenedorMaritimo = 58,
            CP_c_CodigoTransporteAereo = 59,
            CP_c_TipoDeServicio = 60,
            CP_c_TipoCarro = 61,
            CP_c_Contenedor = 62,
            CP_c_TipoDeTrafico = 63,
            CP_c_FiguraTransporte = 64,
            CP_c_ParteTransporte = 65
        }

        #endregion

        #region Funciones privadas

        /// <summary>
        /// Maps a catalog member to its table, its key column, and whether the key lookup must also
        /// fall inside the document date's window. Each case sets all three outputs explicitly. The
        /// returned names are inserted into SQL text with string.Format, so they are not passed as
        /// parameters.
        /// </summary>
        private string getTableNameByCatalogoEnum(catalogo catalogo, out string campoClave, out bool requiereValidarVigencia)
        {
            string tableName = "";
            campoClave = "";
            requiereValidarVigencia = true;

            switch (catalogo)
            {
                // Cases that set requiereValidarVigencia to false, such as c_ClavePedimento,
                // c_Colonia, C_Estado, c_Localidad and c_Municipio, produce a key-only count with
                // a single parameter.
                case catalogo.c_ClavePedimento:
                    tableName = "c_clavepedimento";
                    campoClave = "ClavePedimento";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.c_CodigoPostal:
                    tableName = "c_codigopostal2017";
                    campoClave = "codigoPostal";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_Colonia:
                    tableName = "c_colonia2017";
                    campoClave = "colonia";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.C_Estado:
                    tableName = "c_estado";
                    campoClave = "Estado";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.c_FraccionArancelaria:
                    tableName = "c_fraccionarancelaria2017";
                    campoClave = "FraccArancelaria";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_INCOTERM:
                    tableName = "c_incoterm";
                    campoClave = "INCOTERM";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_Localidad:
                    tableName = "c_localidad";
                    campoClave = "Localidad";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.c_Moneda:
                    tableName = "c_moneda";
                    campoClave = "Moneda";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_MotivoTraslado:
                    tableName = "c_motivotraslado2017";
                    campoClave = "motivoTraslado";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.c_Municipio:
                    tableName = "c_municipio";
                    campoClave = "Municipio";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.c_Pais:
                    tableName = "c_pais";
                    campoClave = "Pais";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_RegimenFiscal:
                    tableName = "c_regimenfiscal2017";
                    campoClave = "Regimen";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoOperacion:
                    tableName = "c_tipooperacion2017";
                    campoClave = "tipoOperacion";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.c_UnidadAduana:
                    tableName = "c_unidadaduana2017";
                    campoClave = "Unidad";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.catFormaPago:
                    tableName = "c_formapago";
                    campoClave = "c_FormaPago";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catTipoComprobante:
                    tableName = "c_tipodecomprobante";
                    campoClave = "c_TipoDeComprobante";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catMetodoPago:
                    tableName = "c_metodopago";
                    campoClave = "c_metodopago";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catTipoRelacion:
                    tableName = "c_tiporelacion";
                    campoClave = "c_TipoRelacion";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catUsoCfdi:
                    tableName = "c_usocfdi";
                    campoClave = "c_UsoCFDI";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catClaveprodserv:
                    tableName = "c_claveprodserv";
                    campoClave = "c_ClaveProdServ";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catClaveUnidad:
                    tableName = "c_claveunidad";
                    campoClave = "c_ClaveUnidad";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catImpuesto:
                    tableName = "c_impuesto";
                    campoClave = "c_Impuesto";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catTipoFactor:
                    tableName = "c_tipofactor";
                    campoClave = "c_TipoFactor";
                    requiereValidarVigencia = true;
                    break;
                // The key column for this catalog is Maximo, so existeClaveEnCatalogo compares the
                // value with the rate column, not with a code column.
                case catalogo.catTasaOCuota:
                    tableName = "c_tasaocuota";
                    campoClave = "Maximo";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catAduana:
                    tableName = "c_aduana";
                    campoClave = "aduana";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.catPatenteAduanal:
                    tableName = "c_patenteaduanal";
                    campoClave = "C_PatenteAduanal";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoNomina:
                    tableName = "c_tiponomina";
                    campoClave = "c_TipoNomina";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_OrigenRecurso:
                    tableName = "c_origenrecurso";
                    campoClave = "c_OrigenRecurso";
                    requiereValidarVigencia = false;
                    break;
                case catalogo.c_TipoContrato:
                    tableName = "c_tipocontrato";
                    campoClave = "c_TipoContrato";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoJornada:
                    tableName = "c_tipojornada";
                    campoClave = "tipojornada";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoRegimen:
                    tableName = "c_tiporegimen";
                    campoClave = "c_TipoRegimen";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_RiesgoPuesto:
                    tableName = "c_riesgopuesto";
                    campoClave = "c_RiesgoPuesto";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_PeriodicidadPago:
                    tableName = "c_periodicidadpago";
                    campoClave = "c_PeriodicidadPago";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_Banco:
                    tableName = "c_banco";
                    campoClave = "c_Banco";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoPercepcion:
                    tableName = "c_tipopercepcion";
                    campoClave = "c_TipoPercepcion";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoHoras:
                    tableName = "c_tipohoras";
                    campoClave = "c_TipoHoras";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoDeduccion:
                    tableName = "c_tipodeduccion";
                    campoClave = "c_TipoDeduccion";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoOtroPago:
                    tableName = "c_tipootropago";
                    campoClave = "c_TipoOtroPago";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoIncapacidad:
                    tableName = "c_tipoincapacidad";
                    campoClave = "c_TipoIncapacidad";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_TipoCadenaPago:
                    tableName = "c_tipocadenapago";
                    campoClave = "c_TipoCadena";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_cveretenc:
                    tableName = "c_cveretenc";
                    campoClave = "c_retenciones";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_periodicidad_reten:
                    tableName = "c_periodicidad_reten";
                    campoClave = "c_periodicidad";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_formapagoserv_reten:
                    tableName = "c_formapagoserv_reten";
                    campoClave = "c_formapagoserv";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_tipodeserv_reten:
                    tableName = "c_tipodeserv_reten";
                    campoClave = "c_tipodeserv";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_subtiposerv_reten:
                    tableName = "c_subtiposerv_reten";
                    campoClave = "c_subtiposerv";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.c_entidadesfederativas_reten:
                    tableName = "c_entidadesfederativas_reten";
                    campoClave = "c_entidades_federativas";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_TipoEstacion:
                    tableName = "cp_c_tipoestacion";
                    campoClave = "cvetipo";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_Estaciones:
                    tableName = "cp_c_estaciones";
                    campoClave = "claveidentificacion";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_ClaveUnidadPeso:
                    tableName = "cp_c_claveunidadpeso";
                    campoClave = "claveunidad";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_MaterialPeligroso:
                    tableName = "cp_c_materialpeligroso";
                    campoClave = "cvematpelig";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_CveTransporte:
                    tableName = "cp_c_cvetransporte";
                    campoClave = "clavetransporte";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_ClaveProdServCP:
                    tableName = "cp_c_claveprodservcp";
                    campoClave = "claveproducto";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_TipoEmbalaje:
                    tableName = "cp_c_tipoembalaje";
                    campoClave = "clavedesignacion";
                    requiereValidarVigencia = true;
                    break;
                // Several Carta Porte catalogs share the key column name 'clave', and only the
                // table name tells them apart.
                case catalogo.CP_c_TipoDeTrafico:
                    tableName = "cp_c_tipodetrafico";
                    campoClave = "clave";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_FiguraTransporte:
                    tableName = "cp_c_figuratransporte";
                    campoClave = "clave";
                    requiereValidarVigencia = true;
                    break;
                case catalogo.CP_c_ParteTransporte:
                    tableName = "cp_c_partetransporte";
                    campoClave = "clave";
                    requiereValidarVigencia = true;
                    break;
                // Reached by members with no case above, which are the ten catalogs numbered from
                // CP_c_TipoPermiso to CP_c_Contenedor. The single-string constructor takes a
                // parameter name, so the message text ends up in ParamName.
                default:
                    throw new ArgumentOutOfRangeException("Catálogo no implementado.");
            }

            return tableName;
        }

        /// <summary>
        /// Maps a catalog member to its table and to the description and key columns read by
        /// getDescripcionByClave. It covers Carta Porte members that getTableNameByCatalogoEnum
        /// lacks, such as CP_c_TipoPermiso and CP_c_TipoCarro. It lacks c_CodigoPostal,
        /// catTipoFactor, catTasaOCuota, catPatenteAduanal and the payroll and withholding members.
        /// </summary>
        private string getCampoDescripcionAndTableNameByCatalogoEnum(catalogo catalogo, out string campoDescripcion, out string campoClave)
        {
            string tableName = "";
            campoDescripcion = "";
            campoClave = "";

            switch (catalogo)
            {
                case catalogo.c_ClavePedimento:
                    tableName = "c_clavepedimento";
                    campoDescripcion = "Descripcion";
                    campoClave = "ClavePedimento";
                    break;
                case catalogo.c_Colonia:
                    tableName = "c_colonia2017";
                    campoDescripcion = "asentamiento";
                    campoClave = "colonia";
                    break;
                case catalogo.C_Estado:
                    tableName = "c_estado";
                    campoDescripcion = "Descripcion";
                    campoClave = "Estado";
                    break;
                case catalogo.c_FraccionArancelaria:
                    tableName = "c_fraccionarancelaria2017";
                    campoDescripcion = "Descripcion";
                    campoClave = "FraccArancelaria";
                    break;
                case catalogo.c_INCOTERM:
                    tableName = "c_incoterm";
                    campoDescripcion = "Descripcion";
                    campoClave = "INCOTERM";
                    break;
                case catalogo.c_Localidad:
                    tableName = "c_localidad";
                    campoDescripcion = "Descripcion";
                    campoClave = "Localidad";
                    break;
                case catalogo.c_Moneda:
                    tableName = "c_moneda";
                    campoDescripcion = "Descripcion";
                    campoClave = "Moneda";
                    break;
                case catalogo.c_MotivoTraslado:
                    tableName = "c_motivotraslado2017";
                    campoDescripcion = "Descripcion";
                    campoClave = "motivoTraslado";
                    break;
                case catalogo.c_Municipio:
                    tableName = "c_municipio";
                    campoDescripcion = "Descripcion";
                    campoClave = "Municipio";
                    break;
                case catalogo.c_Pais:
                    tableName = "c_pais";
                    campoDescripcion = "Descripcion";
                    campoClave = "Pais";
                    break;
                case catalogo.c_RegimenFiscal:
                    tableName = "c_regimenfiscal2017";
                    campoDescripcion = "Descripcion";
                    campoClave = "Regimen";
                    break;
                case catalogo.c_TipoOperacion:
                    tableName = "c_tipooperacion2017";
                    campoDescripcion = "Descripcion";
                    campoClave = "tipoOperacion";
                    break;
                case catalogo.c_UnidadAduana:
                    tableName = "c_unidadaduana2017";
                    campoDescripcion = "Descripcion";
                    campoClave = "Unidad";
                    break;
                case catalogo.catFormaPago:
                    tableName = "c_formapago";
                    campoDescripcion = "Descripcion";
                    campoClave = "c_FormaPago";
                    break;
                case catalogo.catTipoComprobante:
                    tableName = "c_tipodecomprobante";
                    campoDescripcion = "Descripcion";
                    campoClave = "c_TipoDeComprobante";
                    break;
                case catalogo.catMetodoPago:
                    tableName = "c_metodopago";
                    campoDescripcion = "Descripcion";
                    campoClave = "c_metodopago";
                    break;
                case catalogo.catTipoRelacion:
                    tableName = "c_tiporelacion";
                    campoDescripcion = "Descripcion";
                    campoClave = "c_TipoRelacion";
                    break;
                case catalogo.catUsoCfdi:
                    tableName = "c_usocfdi";
                    campoDescripcion = "Descripcion";
                    campoClave = "c_UsoCFDI";
                    break;
                case catalogo.catClaveprodserv:
                    tableName = "c_claveprodserv";
                    campoDescripcion = "Descripcion";
                    campoClave = "c_ClaveProdServ";
                    break;
                // Not every catalog reads a column named Descripcion: c_claveunidad uses Nombre,
                // and others use nombre, aerolinea, tipocarro or asentamiento.
                case catalogo.catClaveUnidad:
                    tableName = "c_claveunidad";
                    campoDescripcion = "Nombre";
                    campoClave = "c_ClaveUnidad";
                    break;
                case catalogo.catImpuesto:
                    tableName = "c_impuesto";
                    campoDescripcion = "Descripcion";
                    campoClave = "c_Impuesto";
                    break;
                case catalogo.catAduana:
                    tableName = "c_aduana";
                    campoDescripcion = "descripcion";
                    campoClave = "aduana";
                    break;
                case catalogo.CP_c_TipoEstacion:
                    tableName = "cp_c_tipoestacion";
                    campoClave = "cvetipo";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_Estaciones:
                    tableName = "cp_c_estaciones";
                    campoClave = "claveidentificacion";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_ClaveUnidadPeso:
                    tableName = "cp_c_claveunidadpeso";
                    campoClave = "claveunidad";
                    campoDescripcion = "nombre";
                    break;
                case catalogo.CP_c_MaterialPeligroso:
                    tableName = "cp_c_materialpeligroso";
                    campoClave = "cvematpelig";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_CveTransporte:
                    tableName = "cp_c_cvetransporte";
                    campoClave = "clavetransporte";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_ClaveProdServCP:
                    tableName = "cp_c_claveprodservcp";
                    campoClave = "claveproducto";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_TipoEmbalaje:
                    tableName = "cp_c_tipoembalaje";
                    campoClave = "clavedesignacion";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_TipoPermiso:
                    tableName = "cp_c_tipopermiso";
                    campoClave = "clave";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_configautotransporte:
                    tableName = "cp_c_configautotransporte";
                    campoClave = "clavenomenclatura";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_subtiporem:
                    tableName = "cp_c_subtiporem";
                    campoClave = "clavetiporemolque";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_configmaritima:
                    tableName = "cp_c_configmaritima";
                    campoClave = "claveconfigmarit";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_ClaveTipoCarga:
                    tableName = "cp_c_clavetipocarga";
                    campoClave = "clavetipocarga";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_ContenedorMaritimo:
                    tableName = "cp_c_contenedormaritimo";
                    campoClave = "clavecontmarit";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_CodigoTransporteAereo:
                    tableName = "cp_c_codigotransporteaereo";
                    campoClave = "claveidentificacion";
                    campoDescripcion = "aerolinea";
                    break;
                case catalogo.CP_c_TipoDeServicio:
                    tableName = "cp_c_tipodeservicio";
                    campoClave = "clave";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_TipoCarro:
                    tableName = "cp_c_tipocarro";
                    campoClave = "clave";
                    campoDescripcion = "tipocarro";
                    break;
                case catalogo.CP_c_Contenedor:
                    tableName = "cp_c_contenedor";
                    campoClave = "clave";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_TipoDeTrafico:
                    tableName = "cp_c_tipodetrafico";
                    campoClave = "clave";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_FiguraTransporte:
                    tableName = "cp_c_figuratransporte";
                    campoClave = "clave";
                    campoDescripcion = "descripcion";
                    break;
                case catalogo.CP_c_ParteTransporte:
                    tableName = "cp_c_partetransporte";
                    campoClave = "clave";
                    campoDescripcion = "descripcion";
                    break;
                // Reached by members this mapping does not list; getDescripcionByClave lets the
                // exception reach its caller.
                default:
                    throw new ArgumentOutOfRangeException("Catálogo no implementado.");
            }

            return tableName;
        }

        /// <summary>
        /// Ejecuta la instrucción y devuelve el objeto de la primera columna del celda
        /// </summary>
        /// <param name="instrSql">Instrucción</param>
        /// <param name="commType">Tipo de Instrucción</param>
        /// <param name="arrParams">Parámetros</param>
        /// <returns>Objeto de la primera columna del celda afectado</returns>
        private object ExecScalar(string instrSql, CommandType commType, MySqlParameter[] arrParams)
        {
            object retorno = null;

            // Opens a new connection for each call and disposes it afterwards, so calls share no
            // connection or command state.
            using (MySqlConnection oConn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand oCmd = new MySqlCommand(instrSql, oConn))
                {
                    oCmd.CommandType = commType;
                    // A null array is allowed and leaves the command without parameters; every
                    // caller in this class passes one.
                    if (arrParams != null)
                        oCmd.Parameters.AddRange(arrParams);

                    // Open is outside the try block, so a connection failure throws to the caller;
                    // only errors raised by ExecuteScalar are caught.
                    oConn.Open();
                    try
                    {
                        // ExecuteScalar returns the first column of the first row. It returns null
                        // when there is no row and DBNull.Value when that cell is SQL NULL, and
                        // callers test for both. Any exception during execution is replaced by
                        // null, which callers read as not found, so an execution error and a
                        // missing row look the same.
                        retorno = oCmd.ExecuteScalar();
                    }
                    catch (Exception )
                    {
                        retorno = null;
                    }
                }
            }

            return retorno;
        }
        #endregion

        #region Retenciones

        public bool getIsrFromRangoRetencionesByBaseRetAndPeriodicidad05(decimal baseRet, int ejercicio, int diasPer, string tipoServicio, ref decimal tasaIsr)
        {
            bool retorno = false;
            // Builds per-period bounds from the monthly table. Each minimo and maximo is divided
            // by 30.4, multiplied by diasPer and rounded to two decimals; a minimo of 0.01 and a
            // maximo of 999999999999.99 pass through unchanged. For minimo 3000 and diasPer 15,
            // 3000 / 30.4 ≈ 98.684 and × 15 ≈ 1480.26. The outer query keeps the row whose scaled
            // range contains baseRet.
            string instruccionSql = string.Format(@"
SELECT ISR 
FROM (
		SELECT *, 
			IF(minimo <> 0.01, ROUND((minimo / 30.4) * {0}, 2), 0.01) AS minimoPeriodo, 
			IF(maximo <> 999999999999.990000, ROUND((maximo / 30.4) * {0}, 2), 999999999999.99) AS maximoPeriodo
		FROM c_rangomenret_reten
		WHERE Ejercicio = ? AND 
			tiposervicios LIKE CONCAT('%', ?, '%') AND 
			(? BETWEEN InicioVig AND FinVig) AND 
			InicioVig >= '2020-06-01'
			) AS a
WHERE (? BETWEEN minimoPeriodo AND maximoPeriodo)", diasPer);
            // diasPer is an int formatted into the SQL text, so it contributes only digits and a
            // sign. The placeholders take, in order, ejercicio and tipoServicio in the inner
            // query, the document date, then baseRet in the outer WHERE. A null tipoServicio
            // becomes '', making the LIKE pattern '%%', which matches any non-NULL tiposervicios.
            MySqlParameter[] arrParams = { new MySqlParameter("", ejercicio),
                                            new MySqlParameter("", tipoServicio ?? ""),
                                            new MySqlParameter("", fechaComprobante.Date),
                                            new MySqlParameter("", baseRet)};

            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);

                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        // Only the first matching row is read, so overlapping ranges resolve by
                        // the database's row order. No row leaves tasaIsr as passed and returns
                        // false, while a NULL ISR yields 0 with true.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            tasaIsr = Convert.IsDBNull(reader["ISR"]) ? 0 : reader.GetDecimal("ISR");
                            retorno = true;
                        }
                    }
                }
            }

            return retorno;
        }

        public bool getIsrFromRangoRetencionesByBaseRetAndPeriodicidad(decimal baseRet, string periodicidad, int ejercicio, string tipoServicio, ref decimal tasaIsr)
        {
            bool retorno = false;
            string tabla = "";
            // Periodicity codes '01' to '04' each select their own range table. Any other code,
            // including null, throws ArgumentOutOfRangeException before any database work.
            switch (periodicidad)
            {
                case "01":
                    tabla = "c_rangosemret_reten";
                    break;
                case "02":
                    tabla = "c_rangomenret_reten";
                    break;
                case "03":
                    tabla = "c_rangodiarioret_reten";
                    break;
                case "04":
                    tabla = "c_rangoquinret_reten";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("periodicidad", periodicidad);
            }
            // baseRet is compared with the stored MINIMO and MAXIMO directly, without scaling. The
            // same fixed lower bound on InicioVig applies on top of the document-date window.
            // tiposervicios LIKE '%code%' is a substring test, so '03' matches a row holding
            // '01,03'.
            string instruccionSql = string.Format(@"SELECT ISR 
											FROM {0} 
											WHERE Ejercicio = ? AND 
													tiposervicios LIKE CONCAT('%', ?, '%') AND 
													(? BETWEEN MINIMO AND MAXIMO) AND 
													(? BETWEEN InicioVig AND FinVig) AND 
													InicioVig >= '2020-06-01'", tabla);
            // Parameter order is ejercicio, tipoServicio, baseRet, then the date, following this
            // query's placeholders. This differs from the 05 variant, where baseRet comes last.
            MySqlParameter[] arrParams = { new MySqlParameter("", ejercicio), new MySqlParameter("", tipoServicio ?? ""),
                                            new MySqlParameter("", baseRet),
                                            new MySqlParameter("", fechaComprobante.Date)};

            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);

                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        // No row leaves tasaIsr as passed and returns false, a NULL ISR becomes 0,
                        // and only the first row counts.
                        if (reader.HasRows)
                        {
                            reader.Read();
                            tasaIsr = Convert.IsDBNull(reader["ISR"]) ? 0 : reader.GetDecimal("ISR");
                            retorno = true;
                        }
                    }
                }
            }

            return retorno;
        }
        
        public bool getIsrAndIvaFromRangoRetencionesByBaseRetAndPeriodicidad(decimal baseRet, string periodicidad, int ejercicio, ref decimal isr, ref decimal iva)
        {
            bool retorno = false;
            // The outputs are zeroed first, so a missing row reports 0 for both with false.
            isr = 0;
            iva = 0;
            string tabla = "";
            string instruccionSql = "";
            // Only '01' and '02' are accepted here, so '03' and '04', which the ISR-only method
            // accepts, throw in this method.
            switch (periodicidad)
            {
                case "01":
                    tabla = "c_rangosemret_reten";
                    break;
                case "02":
                    tabla = "c_rangomenret_reten";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("periodicidad", periodicidad);
            }

            // This query has neither the tiposervicios filter nor the fixed lower bound on
            // InicioVig used by the ISR-only methods. It matches on year, range and document date
            // only.
            instruccionSql = string.Format("SELECT ISR, IVA FROM {0} WHERE Ejercicio = ? AND (? BETWEEN MINIMO AND MAXIMO) AND (? BETWEEN InicioVig and FinVig)", tabla);
            MySqlParameter[] arrParams = { new MySqlParameter("", ejercicio), new MySqlParameter("", baseRet),
                                            new MySqlParameter("", fechaComprobante.Date)};

            using (MySqlConnection conn = new MySqlConnection(cadConex))
            {
                using (MySqlCommand comm = new MySqlCommand(instruccionSql, conn))
                {
                    comm.CommandType = CommandType.Text;
                    comm.Parameters.AddRange(arrParams);

                    conn.Open();
                    using (MySqlDataReader reader = comm.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            reader.Read();
                            isr = Convert.IsDBNull(reader["ISR"]) ? 0 : reader.GetDecimal("ISR");
                            iva = Convert.IsDBNull(reader["IVA"]) ? 0 : reader.GetDecimal("IVA");
                            retorno = true;
                        }
                    }
                }
            }

            return retorno;
        }

        public bool getDebeRegistrarSubtipo(string tipoServ)
        {
            // True when at least one subtype row for the service type is valid on the document
            // date.
            string instruccionSql = @"SELECT COUNT(*) FROM c_subtiposerv_reten WHERE tiposervicio = ? AND (? BETWEEN InicioVig and FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", tipoServ), new MySqlParameter("", fechaComprobante.Date) };
            object registrarSubtipo = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (registrarSubtipo != null && Convert.ToInt16(registrarSubtipo) > 0)
            {
                return true;
            }
            return false;
        }

        public bool esSubtipoYTipoValidos(string tipoServ, string subtipoServ)
        {
            // Requires the subtype to belong to the given service type, so a subtype valid under
            // another type gives false. The trailing comma in the array initializer below adds no
            // element.
            string instruccionSql = @"
SELECT COUNT(*) 
FROM c_subtiposerv_reten 
WHERE tiposervicio = ? AND 
		c_subtiposerv=? AND 
		(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = {  new MySqlParameter("", tipoServ),
                                            new MySqlParameter("", subtipoServ),
                                            new MySqlParameter("", fechaComprobante.Date),};
            object existe = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (existe != null && Convert.ToInt16(existe) > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Carta Porte
        /// <summary>
        /// Consulta si una clave de estación es válida de acuerdo al catálogo cp_c_estaciones y si su nacionalidad es diferente a 'México'
        /// </summary>
        /// <param name="numEstacion">Clave a consultar</param>
        /// <returns></returns>
        internal bool CP10_EsNumEstacionExtranjera(string numEstacion, ref string nombreEstacionCat)
        {
            // True only when a station with this key is valid on the document date, its
            // nacionalidad differs from 'México', and its descripcion is not blank.
            // nombreEstacionCat is written only in that case and otherwise keeps the caller's
            // value. A NULL nacionalidad fails the <> test, so such rows are excluded, as are
            // Mexican stations and unknown keys.
            string instruccionSql = @"
SELECT descripcion 
FROM cp_c_estaciones 
WHERE claveidentificacion = ? AND 
		nacionalidad <> 'México'  AND 
		(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", numEstacion), new MySqlParameter("", fechaComprobante.Date) };

            object nombre;
            nombre = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (nombre != null)
            {
                if (nombre == DBNull.Value || nombre == null || string.IsNullOrEmpty(nombre.ToString().Trim()))
                {
                    return false;
                }
                else
                {
                    nombreEstacionCat = nombre.ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Obtiene el nombre de una clave de estación del catálogo cp_c_estaciones
        /// </summary>
        /// <param name="numEstacion"></param>
        /// <returns></returns>
        internal string CP10_GetNombreEstacion(string numEstacion)
        {
            // Same station lookup without the nationality filter. A missing key, a failed query,
            // and a NULL or blank description all return the empty string, so callers cannot tell
            // these cases apart.
            string instruccionSql = @"
SELECT descripcion 
FROM cp_c_estaciones 
WHERE claveidentificacion = ? AND 
		(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", numEstacion), new MySqlParameter("", fechaComprobante.Date) };

            object nombre;
            nombre = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (nombre != null)
            {
                if (nombre == DBNull.Value || nombre == null || string.IsNullOrEmpty(nombre.ToString().Trim()))
                {
                    return "";
                }
                else
                {
                    return nombre.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Consulta el valor 'MaterialPeligroso' en la tabla cp_c_claveproservcp
        /// </summary>
        /// <param name="BienesTransp">Clave de producto y servicio</param>
        /// <returns></returns>
        internal string CP10_getValorMaterialPeligroso_c_ClaveProdServCP(string BienesTransp)
        {
            // Returns the materialpeligroso text as stored, untrimmed, or '' when the key is
            // missing or not valid on the document date, or the value is NULL or blank. The trim
            // only decides blankness; it does not change the returned text.
            string instruccionSql = @"
SELECT materialpeligroso 
FROM cp_c_claveprodservcp 
WHERE claveproducto = ? AND 
		(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", BienesTransp), new MySqlParameter("", fechaComprobante.Date) };

            object matPelig;
            matPelig = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (matPelig != null)
            {
                if (matPelig == DBNull.Value || matPelig == null || string.IsNullOrEmpty(matPelig.ToString().Trim()))
                {
                    return "";
                }
                else
                {
                    return matPelig.ToString();
                }
            }
            return "";
        }
        
        /// <summary>
        /// Consulta el valor 'Remolque' en la tabla cp_c_configautotransporte
        /// </summary>
        /// <param name="ConfigVehicular">Clave de la configuración vehicular del autotransporte</param>
        /// <returns></returns>
        internal string CP20_getValorRemolque_c_ConfigAutotransporte(string ConfigVehicular)
        {
            // Same lookup pattern for the remolque column, keyed by clavenomenclatura and filtered
            // by the document date. A missing, NULL or blank value returns ''.
            string instruccionSql = @"
SELECT remolque 
FROM cp_c_configautotransporte 
WHERE clavenomenclatura = ? AND 
		(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", ConfigVehicular), new MySqlParameter("", fechaComprobante.Date) };

            object val;
            val = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (val != null)
            {
                if (val == DBNull.Value || val == null || string.IsNullOrEmpty(val.ToString().Trim()))
                {
                    return "";
                }
                else
                {
                    return val.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Consulta el valor 'Contenedor' en la tabla cp_c_tipodeservicio
        /// </summary>
        /// <param name="tipoServ"></param>
        /// <returns></returns>
        internal string CP20_getValorContenedor_cp_c_tipodeservicio(string tipoServ)
        {
            // Same pattern for the contenedor column of cp_c_tipodeservicio, keyed by clave. A
            // missing, NULL or blank value returns ''.
            string instruccionSql = @"
SELECT contenedor 
FROM cp_c_tipodeservicio 
WHERE clave = ? AND 
		(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", tipoServ), new MySqlParameter("", fechaComprobante.Date) };

            object val;
            val = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (val != null)
            {
                if (val == DBNull.Value || val == null || string.IsNullOrEmpty(val.ToString().Trim()))
                {
                    return "";
                }
                else
                {
                    return val.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Obtiene la clave de transporte de una estación
        /// </summary>
        /// <param name="numEstacion"></param>
        /// <returns></returns>
        internal string CP10_c_Estaciones_getClaveTransporteByCveIdentificacion(string numEstacion)
        {
            // Same pattern returning the clavetransporte of the station valid on the document
            // date. A missing, NULL or blank value returns ''.
            string instruccionSql = @"
SELECT clavetransporte 
FROM cp_c_estaciones 
WHERE claveidentificacion = ? AND 
		(? BETWEEN InicioVig AND FinVig)";
            MySqlParameter[] arrParams = { new MySqlParameter("", numEstacion), new MySqlParameter("", fechaComprobante.Date) };

            object val;
            val = ExecScalar(instruccionSql, CommandType.Text, arrParams);
            if (val != null)
            {
                if (val == DBNull.Value || val == null || string.IsNullOrEmpty(val.ToString().Trim()))
                {
                    return "";
                }
                else
                {
                    return val.ToString();
                }
            }
            return "";
        }

        /// <summary>
        /// Obtiene la descripción de un derecho de paso de un catálogo
        /// </summary>
        /// <param name="clavederechopaso"></param>
        /// <returns></returns>
        public string CP10_cp_c_derechosdepaso_GetDescripcion(string clavederechopaso)
        {
            string retorno = "";
            // Builds one display string in SQL: for derechopaso 'X', entre 'A' and hasta 'B' the
            // result is 'X: A - B'. CONCAT returns NULL if any part is NULL, and Convert.ToString
            // turns that DBNull into an empty string. No validity filter applies.
            string sql = "SELECT CONCAT(derechopaso, ': ', entre, ' - ', hasta) FROM cp_c_derechosdepaso WHERE clavederechopaso = ?;";
            MySqlParameter[] arrParams = { new MySqlParameter("", clavederechopaso) };

            object val = ExecScalar(sql, CommandType.Text, arrParams);
            if (val != null)
            {
                retorno = Convert.ToString(val);
            }
            return retorno;
        }
        #endregion
        #endregion
    }
}
