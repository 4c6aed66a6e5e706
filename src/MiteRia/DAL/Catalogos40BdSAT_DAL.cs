/*
 * Answers catalog questions for invoice validation by running parameterized MySQL queries against
 * catalog tables. Most queries count a row only when its iniciovig–finvig window contains the
 * invoice date. The constructor stores the connection string and invoice date, then builds a map
 * from each CatalogoType member to the table and column names. The two generic methods,
 * existeClaveEnCatalogo and getDescripcionByClave, splice those names into their SQL. The other
 * methods carry their own fixed SQL: single-value lookups go through ExecScalar, which opens a
 * connection per call and turns a failed query into null, while multi-column lookups open their
 * own connection and read only the first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using MySql.Data.MySqlClient;
using System.Text.RegularExpressions;

namespace MiteRia.DAL
{
    /// <summary>
    /// Keeps no open connection between calls; besides method arguments, its only inputs are the
    /// connection string and invoice date set in the constructor. fechaComprobante has no setter,
    /// so checking against a different date needs another instance.
    /// </summary>
    internal class Catalogos40BdSAT_DAL
    {
        //enum para obtener las descripciones de los catálogos del SAT
        public enum CatalogoType
        {
            /// <summary>
            /// Each member here has exactly one entry in dictCatalogosSAT, added in
            /// ConstruyeDiccionarioCatalogos. A member added without an entry does not fail:
            /// existeClaveEnCatalogo returns false for it and getDescripcionByClave returns an
            /// empty string.
            /// </summary>
            c_FormaPago,
            c_Moneda,
            c_TipoDeComprobante,
            c_Exportacion,
            c_MetodoPago,
            c_CodigoPostal,
            c_Periodicidad,
            c_Meses,
            c_TipoRelacion,
            c_RegimenFiscal,
            c_Pais,
            c_UsoCFDI,
            c_ClaveProdServ,
            c_ClaveUnidad,
            c_ObjetoImp,
            c_Impuesto,
            c_TipoFactor,
            c_Aduana,
            c_PatenteAduanal,
            c_Estado,
            c_Localidad,
            c_Municipio,
            reten_c_CveRetenc,
            reten_c_Periodo,
            reten_c_Ejercicio,
            reten_c_TipoPagoRet,
            c_RegimenAduanero,
            c_SectorCOFEPRIS,
            c_TipoMateria,
            c_FormaFarmaceutica,
            c_CondicionesEspeciales,
            c_DocumentoAduanero,
            c_RegistroISTMO,
            c_MaterialPeligrosoVer31
        } //end enum CatalogoType

        //enum para indicar si la validación y la obtencíon de la descripción se realiza para una persona física o moral
        public enum tipoPersona
        {
            /// <summary>
            /// Picks which column, fisica or moral, the regime and CFDI-use checks compare against
            /// 'Sí'. Fisica maps to fisica and any other value maps to moral.
            /// </summary>
            Fisica, Moral
        } //end enum tipoPersona

        /// <summary>
        /// Picks the column esImpuestoDeTipoCorrecto tests for 'Y': Trasladado uses Traslado and
        /// any other value uses Retencion.
        /// </summary>
        public enum tipoImpuesto
        {
            Trasladado, Retencion
        } //end enum TipoImpuesto

        public enum cfdiComplementos
        {
            /// <summary>
            /// no_encontrado is returned when the product/service key has no row valid on the
            /// invoice date, or when the query failed. ninguno means the row exists but its
            /// complemento column is null or blank, so callers can tell a missing key from a key
            /// without a complement.
            /// </summary>
            no_encontrado,
            ninguno,
            aerolineas,
            donat,
            divisas,
            iedu,
            obrasarte
        } //end enum cfdiComplementos

        /// <summary>
        /// Filled by getImpuestosPorClaveProdServ from the IvaTrasladado and IepsTrasladado
        /// columns. No is produced only for IEPS; a NO value in the IVA column makes that method
        /// report failure instead.
        /// </summary>
        public enum tipoAparicionImpuesto
        {
            Opcional,
            Si,
            No
        } //end enum tipoAparicionImpuesto

        /// <summary>
        /// getComplementoPorClaveProdServ sets Opcional when the complemento value has exactly two
        /// colon-separated parts, or when no complement applies. It sets Requerido when the value
        /// has no colon or more than one.
        /// </summary>
        public enum tipoAparicionComplemento
        {
            Opcional,
            Requerido,
        } //end enum tipoAparicionComplemento

        /// <summary>
        /// Maps a catalog to its table and column names. It is filled once by
        /// ConstruyeDiccionarioCatalogos and only read afterwards.
        /// </summary>
        private Dictionary<CatalogoType, descripcionTablasCatSAT40> dictCatalogosSAT;
        /// <summary>
        /// Connection string given to every new MySqlConnection; the constructor rejects null or
        /// empty values.
        /// </summary>
        private string cadConex = "";
        /// <summary>
        /// Date whose iniciovig/finvig window decides which catalog rows are valid. The constructor
        /// always replaces this initial value, and every query passes only its Date part, so a time
        /// of day never shifts a boundary.
        /// </summary>
        private DateTime fechaComprobante = DateTime.Now.Date;


        //consructor
        public Catalogos40BdSAT_DAL(string pCadConex, DateTime pFechaCfdi)
        {
            // Only the connection string is checked. pFechaCfdi is stored as given, including any
            // time part, which the queries later drop with .Date.
            if (string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("Parametros en null");
            }
            cadConex = pCadConex;
            fechaComprobante = pFechaCfdi;
            // The dictionary must exist before any public method runs, because
            // existeClaveEnCatalogo and getDescripcionByClave read it without a null check.
            ConstruyeDiccionarioCatalogos();
        } //end constructor

       

        //private methods
        private void ConstruyeDiccionarioCatalogos()
        {
            // A new dictionary is built on each call. Dictionary.Add throws on a repeated key, so
            // listing a CatalogoType twice would make the constructor throw.
            dictCatalogosSAT = new Dictionary<CatalogoType, descripcionTablasCatSAT40>();

            // The string arguments are table and column names that existeClaveEnCatalogo and
            // getDescripcionByClave splice into SQL text rather than bind as parameters, so they
            // must match the schema exactly. Only the c_Pais entry passes false as its last
            // argument.
            dictCatalogosSAT.Add(CatalogoType.c_FormaPago,
                                    new descripcionTablasCatSAT40("40_c_formapago", "c_formapago", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Moneda,
                                    new descripcionTablasCatSAT40("40_c_moneda", "c_moneda", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_TipoDeComprobante,
                                    new descripcionTablasCatSAT40("40_c_tipodecomprobante", "c_tipodecomprobante", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Exportacion,
                                    new descripcionTablasCatSAT40("40_c_exportacion", "c_exportacion", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_MetodoPago,
                                    new descripcionTablasCatSAT40("c_metodopago", "c_metodopago", "Descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_CodigoPostal,
                                    new descripcionTablasCatSAT40("40_c_codigopostal", "codigoPostal", "codigoPostal", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Periodicidad,
                                    new descripcionTablasCatSAT40("40_c_periodicidad", "c_periodicidad", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Meses,
                                    new descripcionTablasCatSAT40("40_c_meses", "c_meses", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_TipoRelacion,
                                    new descripcionTablasCatSAT40("40_c_tiporelacion", "c_tiporelacion", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_RegimenFiscal,
                                    new descripcionTablasCatSAT40("40_c_regimenfiscal", "c_regimenfiscal", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Pais,
                                    new descripcionTablasCatSAT40("c_pais", "Pais", "Descripcion", false)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_UsoCFDI,
                                    new descripcionTablasCatSAT40("40_c_usocfdi", "c_usocfdi", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_ClaveProdServ,
                                    new descripcionTablasCatSAT40("c_claveprodserv", "c_ClaveProdServ", "Descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_ClaveUnidad,
                                    new descripcionTablasCatSAT40("c_claveunidad", "c_ClaveUnidad", "Nombre", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_ObjetoImp,
                                    new descripcionTablasCatSAT40("40_c_objetoimp", "c_objetoimp", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Impuesto,
                                    new descripcionTablasCatSAT40("c_impuesto", "c_Impuesto", "Descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_TipoFactor,
                                    new descripcionTablasCatSAT40("c_tipofactor", "c_TipoFactor", "c_TipoFactor", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Aduana,
                                    new descripcionTablasCatSAT40("c_aduana", "aduana", "descripcion", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_PatenteAduanal,
                                    new descripcionTablasCatSAT40("c_patenteaduanal", "C_PatenteAduanal", "C_PatenteAduanal", true)
                                );
            dictCatalogosSAT.Add(CatalogoType.c_Estado,
                                   new descripcionTablasCatSAT40("40_c_estado", "Estado", "Descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_Localidad,
                                   new descripcionTablasCatSAT40("40_c_localidad", "localidad", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_Municipio,
                                   new descripcionTablasCatSAT40("40_c_municipio", "municipio", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.reten_c_CveRetenc,
                                   new descripcionTablasCatSAT40("c_cveretenc", "c_retenciones", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.reten_c_Periodo,
                                   new descripcionTablasCatSAT40("reten_c_periodo", "c_periodo", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.reten_c_Ejercicio,
                                   new descripcionTablasCatSAT40("reten_c_ejercicio", "c_ejercicio", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.reten_c_TipoPagoRet,
                                   new descripcionTablasCatSAT40("reten_c_tipopagoret", "c_tipopagoret", "descripcion", true)
                               );
            // The cp_ tables all key on a column named clave, while the other tables mostly use a
            // key column named after the catalog.
            dictCatalogosSAT.Add(CatalogoType.c_RegimenAduanero,
                                   new descripcionTablasCatSAT40("cp_c_regimenaduanero", "clave", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_SectorCOFEPRIS,
                                   new descripcionTablasCatSAT40("cp_c_sectorcofepris", "clave", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_TipoMateria,
                                   new descripcionTablasCatSAT40("cp_c_tipomateria", "clave", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_FormaFarmaceutica,
                                   new descripcionTablasCatSAT40("cp_c_formafarmaceutica", "clave", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_CondicionesEspeciales,
                                   new descripcionTablasCatSAT40("cp_c_condicionesespeciales", "clave", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_DocumentoAduanero,
                                   new descripcionTablasCatSAT40("cp_c_documentoaduanero", "clave", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_RegistroISTMO,
                                   new descripcionTablasCatSAT40("cp_c_registroistmo", "clave", "descripcion", true)
                               );
            dictCatalogosSAT.Add(CatalogoType.c_MaterialPeligrosoVer31,
                                   new descripcionTablasCatSAT40("cp_c_materialpeligroso_cp31", "cvematpelig", "descripcion", true)
                               );

        } //end ConstruyeDiccionarioCatalogos

    
        /// <summary>
        /// Runs one statement on a connection opened just for it and returns the first column of
        /// the first row, or null when the result set is empty. The using blocks dispose the
        /// connection and command even when execution fails.
        /// </summary>
        private object ExecScalar(string instrSql, CommandType commType, MySqlParameter[] arrParams)
        {
            object result = null;

            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = commType;
                    // A null array would mean the statement has no placeholders; every caller in
                    // this class passes an array.
                    if (arrParams != null)
                    {
                        myCmd.Parameters.AddRange(arrParams);
                    }
                    // The Open call sits outside the try, so a connection failure is not turned
                    // into null and reaches the caller as an exception.
                    myCon.Open();
                    // Any error while executing, such as an unknown table or column, yields null.
                    // Callers read null as not found or false, so an execution error and an absent
                    // key give the same answer.
                    try
                    {
                        result = myCmd.ExecuteScalar();
                    }
                    catch (Exception)
                    {
                        //en caso que tenga error regresa null
                        result = null;
                    }
                    
                }
            }

            return result;
        } //end ExecScalar

        //public methods
        public bool existeClaveEnCatalogo(CatalogoType catSat, string valor)
        {
            //obtengo el registro de diccionario asociado a ese catalogo
            descripcionTablasCatSAT40 elem = null;
            bool exists;
            // TryGetValue avoids a KeyNotFoundException. Every enum member is mapped, so the false
            // branch is reached only for an integer cast to CatalogoType outside the defined
            // members.
            exists = dictCatalogosSAT.TryGetValue(catSat, out elem);
            if (!exists)
            {
                return false;
            }

            //si el catálogo requiere checar vigencia se hace a la fecha del cfdi
            string instrSql = string.Format(@"SELECT COUNT(*) 
                                                FROM {0} 
                                                WHERE {1} = ?{2};", elem.tableName, elem.keyField, elem.checkValidity? " AND (? BETWEEN iniciovig AND finvig)" : "");

            //crea la estructura de parámetros
            MySqlParameter[] arrParams;
            // Parameters have empty names and bind by position, so their order must match the
            // placeholders. The key comes first, and the date is added only when the BETWEEN
            // clause was appended. For a validity-checked entry, the statement reads WHERE key = ?
            // AND (? BETWEEN iniciovig AND finvig) and receives the value, then the date.
            if(elem.checkValidity)
            {
                arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", valor),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };
            }
            else
            {
                arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", valor)
                                                 };
            }

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            // Both a null from ExecScalar and a count of zero give false. Any positive count,
            // including one from duplicate rows, gives true.
            return resultado != null && Convert.ToInt16(resultado) > 0;

        } //end existeClaveEnCatalogo


        /// <summary>
        /// Returns the description column for a key, or "" when the catalog is unmapped, no row
        /// matches, the query fails, or the description is null or empty; callers get the same ""
        /// in every one of these cases. Unlike existeClaveEnCatalogo, it applies no validity
        /// window, so a key whose validity has ended still returns its description.
        /// </summary>
        public string getDescripcionByClave(CatalogoType catSat, string clave)
        {
            string desc = "";
            
            //obtengo el registro de diccionario asociado a ese catalogo
            descripcionTablasCatSAT40 elem = null;
            bool exists;
            exists = dictCatalogosSAT.TryGetValue(catSat, out elem);
            if (!exists)
            {
                return "";
            }

            //Construye instrucción a ejecutar
            string instrSql = string.Format("select {0} from {1} where {2} = ?;", elem.descriptionField, 
                                                                                            elem.tableName, 
                                                                                            elem.keyField);

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", clave)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            // ExecuteScalar gives DBNull when the row's column is NULL and null when no row
            // matches. Both, like an empty string, leave desc as "". When several rows match, the
            // first one returned is used.
            if (resultado != null && !(resultado is DBNull) && !string.IsNullOrEmpty(resultado.ToString()))
            {
                desc = resultado.ToString();
            }

            return desc;

        } //end getDescripcionByClave

        /// <summary>
        /// Returns the decimales column for a currency valid on the invoice date, or -1 when no row
        /// matches or the query fails. The -1 lets callers tell a missing currency from one with
        /// zero decimals.
        /// </summary>
        public short getDecimalesPorMoneda(string cveMoneda)
        {
            string instrSql = @"SELECT decimales 
                                FROM 40_c_moneda 
                                WHERE c_moneda = ? AND 
                                       (? BETWEEN iniciovig AND finvig)";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveMoneda),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            if(resultado == null)
            {
                return -1;
            }
            else
            {
                return Convert.ToInt16(resultado);
            }
        } //end getDecimalesPorMoneda

        /// <summary>
        /// Returns the stored exchange rate for a currency and fills an accepted band around it,
        /// using porcvariacion as a percentage. The join with 40_c_moneda applies the currency's
        /// validity window to the invoice date. When nothing matches, it returns 0 and both limits
        /// stay 0, which callers must read as no rate.
        /// </summary>
        public decimal getTipoCambioOficialPorMoneda(string moneda, ref decimal limiteSuperior, ref decimal limiteInferior)
        {
            //inicializa los limites con valor cero
            limiteInferior = 0;
            // Both limits are reset first, so a caller never sees values from an earlier call when
            // the rate is not found.
            limiteSuperior = 0;

            decimal tipoCambio = 0;
            decimal porcVariacion = 0;
            bool found = false;

            string instrSql = @"SELECT TipoCambio, porcvariacion 
                                FROM tipocambiobanxico INNER JOIN 40_c_moneda 
                                    ON tipocambiobanxico.Moneda = 40_c_moneda.c_moneda 
                                WHERE tipocambiobanxico.Moneda = ? AND 
                                       (? BETWEEN 40_c_moneda.iniciovig AND 40_c_moneda.finvig)";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", moneda),
                                                new MySqlParameter("", fechaComprobante.Date)
                                            };
            // Unlike ExecScalar, this method does not catch errors here; connection and query
            // failures reach the caller.
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        // Only the first row is read; any further rows from the join are ignored.
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            tipoCambio = myDtr.GetDecimal("TipoCambio");
                            porcVariacion = myDtr.GetDecimal("porcvariacion");
                            found = true;
                        }
                    }
                }
            }

            //si se hallo el tipo de cambio se calculan los limites
            if(found)
            {
                // Example: a rate of 20 and porcvariacion of 5 give an upper limit of 20 × 1.05 =
                // 21 and a lower limit of 20 × 0.95 = 19.
                limiteSuperior = tipoCambio * (1 + (porcVariacion / 100));
                limiteInferior = tipoCambio * (1 - (porcVariacion / 100));

                // A variation above 100 would make the lower limit negative. For example, rate 20
                // with 150 gives 20 × (1 − 1.5) = −10, which is clamped to 0.
                if(limiteInferior < 0)
                { 
                    limiteInferior = 0;
                }
            }
            return tipoCambio;
        } //end getTipoCambioOficialPorMoneda

        //para la tabla 40_tipodecomprobante se obtienen 3 valores en este método
        //en lugar de hacer tres distintos por performance
        public decimal getValorMaximoPorTipoComprobante(string pTipoComprobante, ref decimal NS, ref decimal NdS)
        {
            //inicializa los valores en cero
            decimal valorMax = 0;
            // One round trip reads three columns: valormaximo is returned, and the ns and nds
            // columns go to NS and NdS. All three stay 0 when no row is valid on the invoice date.
            NS = 0;
            NdS = 0;

            string instrSql = @"SELECT valormaximo, ns, nds
                                FROM 40_c_tipodecomprobante
                                WHERE c_tipodecomprobante = ? AND 
                                       (? BETWEEN iniciovig AND finvig)";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", pTipoComprobante),
                                                new MySqlParameter("", fechaComprobante.Date)
                                            };
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            valorMax = myDtr.GetDecimal("valormaximo");
                            // A NULL ns or nds column is read as 0.
                            NS = Convert.IsDBNull(myDtr["ns"]) ? 0 : myDtr.GetDecimal("ns");
                            NdS = Convert.IsDBNull(myDtr["nds"]) ? 0 : myDtr.GetDecimal("nds");
                        }
                    }
                }
            }
            return valorMax;
        } //end getValorMaximoPorTipoComprobante

        /// <summary>
        /// True when the postal code exists with estimuloFF equal to '1' or '2'. No validity window
        /// is applied, so the invoice date plays no part here.
        /// </summary>
        public bool esCodigoPostalFranjaFronteriza(string cp)
        {
            string instrSql = @"SELECT COUNT(*) FROM 40_c_codigopostal WHERE codigoPostal = ? AND (estimuloFF = '1' or estimuloFF = '2')";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cp)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esCodigoPostalFranjaFronteriza

        /// <summary>
        /// The column name is chosen from the enum and spliced in with string.Format, while the
        /// regime key and the date stay parameters. A regime counts only when that column equals
        /// the literal 'Sí' used in the query.
        /// </summary>
        public bool esRegimenAcordeATipoPersona(string cveRegimen, tipoPersona tipoPers)
        {
            string instrSql = string.Format(@"SELECT COUNT(*) 
                                                FROM 40_c_regimenfiscal 
                                                WHERE c_regimenfiscal = ? AND 
                                                        {0} = 'Sí'  AND 
                                                        (? BETWEEN iniciovig AND finvig)", tipoPers == tipoPersona.Fisica ? "fisica" : "moral");

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveRegimen),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esRegimenAcordeATipoPersona


        /// <summary>
        /// Fetches the FormatoRIT regular expression for a country valid on the invoice date,
        /// returns it through patronRit, and tests the identifier against it. An unknown country, a
        /// failed query or a null or blank pattern all set patronRit to "" and return true, so only
        /// countries with a stored pattern are actually checked.
        /// </summary>
        public bool esNumRegIdTribAcordeAPatronDePais(string numRegIdTrib, string cvePais, ref string patronRit)
        {
            string strPatronRit = "";
            string instrSql = @"SELECT FormatoRIT 
                                FROM c_pais 
                                WHERE Pais = ? AND 
                                    (? BETWEEN InicioVig AND FinVig)";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cvePais),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            //si resulta nulo el formato en la BD se regresa entonces true
            if(resultado == null || resultado == DBNull.Value || string.IsNullOrEmpty(resultado.ToString().Trim()))
            {
                strPatronRit = "";
            }
            else
            {
                strPatronRit  = resultado.ToString();
            }

            patronRit = strPatronRit;

            //se checa el formato vs la expresión regular
            if(strPatronRit == "")
            {
                return true;
            }
            else
            {
                // Anchoring with ^ and $ forces a full match. With the pattern [0-9]{9},
                // '123456789' passes but 'A123456789' fails, although the unanchored pattern would
                // find a match inside it. numRegIdTrib must not be null, since Regex.IsMatch
                // throws on a null input.
                return Regex.IsMatch(numRegIdTrib, string.Format("^{0}$", strPatronRit));
            }
        } //end esNumRegIdTribAcordeAPatronDePais

        /// <summary>
        /// A CFDI use counts when it is allowed for the person type and its regimenreceptor column
        /// contains the receiver regime. The match uses LIKE with % on both sides, for example a
        /// list containing 601, 603 and 606 matches 603. Parameters bind in placeholder order: use
        /// key, regime, date.
        /// </summary>
        public bool esUsoCfdiAcordeATipoPersonaYRegimen(string cveUsoCfdi, tipoPersona tipoPers, string regimenReceptor)
        {
            string instrSql = string.Format(@"SELECT COUNT(*) 
                                                FROM 40_c_usocfdi 
                                                WHERE c_usocfdi = ? AND 
                                                        {0} = 'Sí' AND 
                                                        regimenreceptor LIKE CONCAT('%', ?, '%') AND
                                                        (? BETWEEN iniciovig AND finvig)", tipoPers == tipoPersona.Fisica ? "fisica" : "moral");

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveUsoCfdi),
                                                        new MySqlParameter("", regimenReceptor),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esUsoCfdiAcordeATipoPersonaYRegimen

        /// <summary>
        /// Looks up the complemento column for a product/service key valid on the invoice date and
        /// maps it to cfdiComplementos, setting aparicion to say whether it is required. The value
        /// is split at ':'. The second part is matched when there are exactly two parts, otherwise
        /// the first part is matched.
        /// </summary>
        public cfdiComplementos getComplementoPorClaveProdServ(string pClaveProdServ, ref tipoAparicionComplemento aparicion)
        {
            object respuesta;
            string valor;
            cfdiComplementos complemento = cfdiComplementos.ninguno;
            string instrSql = @"SELECT complemento 
                                FROM c_claveprodserv 
                                WHERE c_claveprodserv = ? AND 
                                       (? BETWEEN InicioVig AND FinVig)";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", pClaveProdServ),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            respuesta = ExecScalar(instrSql, CommandType.Text, arrParams);

            // A null result means no valid row or a failed query, and is reported as no_encontrado
            // rather than ninguno.
            if(respuesta == null)
            {
                aparicion = tipoAparicionComplemento.Opcional;
                return cfdiComplementos.no_encontrado;
            }

            if (respuesta is DBNull || string.IsNullOrEmpty(respuesta.ToString().Trim()))
            {
                aparicion = tipoAparicionComplemento.Opcional;
                return cfdiComplementos.ninguno;
            }
        
            //generalmente vendrá sin el valor de la aparición
            string[] arrTmp = Convert.ToString(respuesta).Split(new char[] { ':' });
            // Example: 'donat' has one part, giving Requerido and donat. 'x:iedu' has two parts,
            // giving Opcional and iedu. 'a:b:c' has three parts, so it goes to the else branch
            // with Requerido and 'a'.
            if (arrTmp.Length == 2)
            {
                aparicion = tipoAparicionComplemento.Opcional;
                valor = arrTmp[1];
            }
            else
            {
                aparicion = tipoAparicionComplemento.Requerido;
                valor = arrTmp[0];
            }

            //se obtiene el enumerado correspondiente
            switch (valor)
            {
                // Matching is exact and case-sensitive, including the accented í in aerolíneas,
                // and the part is not trimmed after the split.
                case "aerolíneas":
                    complemento = cfdiComplementos.aerolineas;
                    break;
                case "obrasarte":
                    complemento = cfdiComplementos.obrasarte;
                    break;
                case "donat":
                    complemento = cfdiComplementos.donat;
                    break;
                case "divisas":
                    complemento = cfdiComplementos.divisas;
                    break;
                case "iedu":
                    complemento = cfdiComplementos.iedu;
                    break;
                default:
                    // Any text not listed here throws rather than returning a value. Adding a
                    // complement therefore means extending both cfdiComplementos and this switch.
                    throw new Exception("Complemento no implementado: " + valor); 
            } //end switch

            return complemento;

        } //end getComplementoPorClaveProdServ

        /// <summary>
        /// Reads how IVA and IEPS transfer apply to a product/service key valid on the invoice
        /// date. Returns true only when a row was found and both columns hold a recognised value. A
        /// NULL column becomes an empty string, which no case accepts.
        /// </summary>
        public bool getImpuestosPorClaveProdServ(string pClaveProdServ, ref tipoAparicionImpuesto pAparicionIvaTrasl, ref tipoAparicionImpuesto pAparicionIepsTrasl)
        {
            bool exito = false;
            string instrSql = @"SELECT IepsTrasladado, IvaTrasladado 
                                FROM c_claveprodserv 
                                WHERE c_claveprodserv = ? AND 
                                       (? BETWEEN InicioVig AND FinVig)";

            string iepsTrasl = "";
            string ivaTrasl = "";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", pClaveProdServ),
                                                new MySqlParameter("", fechaComprobante.Date)
                                            };
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            // Values are trimmed and uppercased so that 'Sí', 'si' and ' Opcional
                            // ' compare equal to the uppercase cases below.
                            ivaTrasl = Convert.IsDBNull(myDtr["IvaTrasladado"]) ? "" : myDtr.GetString("IvaTrasladado").Trim().ToUpper();

                            iepsTrasl = Convert.IsDBNull(myDtr["IepsTrasladado"]) ? "" : myDtr.GetString("IepsTrasladado").Trim().ToUpper();

                            exito = true;
                        }
                    }
                }
            }

            //si se obtuvo el registro
            if (exito)
            {
                // Both switches run even when the first one rejects its value. So when only one
                // value is rejected, the other ref argument is still updated while the method
                // returns false. A ref argument keeps its passed-in value when that value is
                // rejected or no row exists.
                switch (ivaTrasl)
                {
                    case "OPCIONAL":
                        pAparicionIvaTrasl = tipoAparicionImpuesto.Opcional;
                        break;
                    case "SÍ":
                    case "SI":
                        pAparicionIvaTrasl = tipoAparicionImpuesto.Si;
                        break;
                    // IVA has no NO case, so 'NO' or any other unrecognised text marks the whole
                    // lookup as failed.
                    default:
                        exito = false;
                        break;
                }

                // For IEPS OPCIONAL, SÍ/SI and NO are accepted.
                switch (iepsTrasl)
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
                        exito = false;
                        break;
                }
            }//end if(exito)

            return exito;
        } //end getImpuestosPorClaveProdServ


        /// <summary>
        /// Only estimuloFF = '1' counts here, while the postal code check also accepts '2'. No
        /// validity window is applied.
        /// </summary>
        public bool esClaveProdServConEstimuloFranjaFronteriza(string pClaveProdServ)
        {
            string instrSql = @"SELECT COUNT(*) FROM c_claveprodserv WHERE c_ClaveProdServ = ? AND estimuloFF = '1'";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", pClaveProdServ)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esClaveProdServConEstimuloFranjaFronteriza


        /// <summary>
        /// Chooses Traslado or Retencion as the column that must equal 'Y' for the tax code on the
        /// invoice date. The column name is spliced in and the key and date are bound.
        /// </summary>
        public bool esImpuestoDeTipoCorrecto(string pImpuesto, tipoImpuesto pTipo)
        {
            string instrSql = string.Format(@"SELECT COUNT(*) 
                                                FROM c_impuesto 
                                                WHERE c_impuesto = ? AND 
                                                        {0} = 'Y' AND 
                                                        (? BETWEEN InicioVig AND FinVig)", pTipo == tipoImpuesto.Trasladado ? "Traslado" : "Retencion");

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", pImpuesto),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esImpuestoDeTipoCorrecto

        /// <summary>
        /// Counts fixed-value transfer rows whose maximo equals the given rate or quota for the tax
        /// and factor. Parameters bind in placeholder order: tax, factor, rate, date. The rate
        /// comes third even though it is the method's first argument.
        /// </summary>
        public bool esTasaOCuotaCorrectaParaTrasladoYFactor(string pTasaOCuota, string pImpuesto, string pFactor)
        {
            string instrSql = @"SELECT Count( * )
                                FROM   c_tasaocuota
                                WHERE  Traslado = 'Si' AND
                                        RangoFijo = 'Fijo' AND
                                        impuesto = ? AND
                                        factor = ? AND
                                        maximo = ? AND 
                                       (? BETWEEN InicioVig AND FinVig)";
                                                        
           //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", pImpuesto),
                                                        new MySqlParameter("", pFactor),
                                                        new MySqlParameter("", pTasaOCuota),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esTasaOCuotaCorrectaParaTrasladoYFactor

        /// <summary>
        /// For transfer taxes whose rate is a range, fills minimo and maximo from the first row
        /// valid on the invoice date, reading NULL columns as 0, and returns whether a row existed.
        /// When no row exists, both ref arguments keep their passed-in values.
        /// </summary>
        public bool getRangoParaTasaOCuotaTraslado(string pImpuesto, string pFactor, ref decimal minimo, ref decimal maximo)
        {
            bool found = false;

            string instrSql = @"SELECT Minimo, Maximo
                                FROM   c_tasaocuota
                                WHERE  Traslado = 'Si' AND
                                        RangoFijo = 'Rango' AND
                                        impuesto = ? AND
                                        factor = ? AND 
                                       (? BETWEEN InicioVig AND FinVig)";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", pImpuesto),
                                                new MySqlParameter("", pFactor),
                                                new MySqlParameter("", fechaComprobante.Date)
                                            };
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            minimo = Convert.IsDBNull(myDtr["Minimo"]) ? 0 : myDtr.GetDecimal("Minimo");
                            maximo = Convert.IsDBNull(myDtr["Maximo"]) ? 0 : myDtr.GetDecimal("Maximo");
                            found = true;
                        }
                    }
                }
            }

            return found;
        } //end getRangoParaTasaOCuotaTraslado

        /// <summary>
        /// Same fixed-value check as esTasaOCuotaCorrectaParaTrasladoYFactor, with the same
        /// parameter order, but against rows flagged Retencion = 'Si'.
        /// </summary>
        public bool esTasaOCuotaCorrectaParaRetencionFijoYFactor(string pTasaOCuota, string pImpuesto, string pFactor)
        {
            string instrSql = @"SELECT Count( * )
                                FROM   c_tasaocuota
                                WHERE  Retencion = 'Si' AND
                                        RangoFijo = 'Fijo' AND
                                        impuesto = ? AND
                                        factor = ? AND
                                        maximo = ? AND 
                                       (? BETWEEN InicioVig AND FinVig)";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", pImpuesto),
                                                        new MySqlParameter("", pFactor),
                                                        new MySqlParameter("", pTasaOCuota),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esTasaOCuotaCorrectaParaRetencionFijoYFactor


        /// <summary>
        /// Counterpart of getRangoParaTasaOCuotaTraslado for withholding rows, with the same
        /// NULL-to-0 reading and first-row behaviour.
        /// </summary>
        public bool getRangoParaTasaOCuotaRetencion(string pImpuesto, string pFactor, ref decimal minimo, ref decimal maximo)
        {
            bool found = false;

            string instrSql = @"SELECT Minimo, Maximo
                                FROM   c_tasaocuota
                                WHERE  Retencion = 'Si' AND
                                        RangoFijo = 'Rango' AND
                                        impuesto = ? AND
                                        factor = ? AND 
                                       (? BETWEEN InicioVig AND FinVig)";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", pImpuesto),
                                                new MySqlParameter("", pFactor),
                                                new MySqlParameter("", fechaComprobante.Date)
                                            };
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            minimo = Convert.IsDBNull(myDtr["Minimo"]) ? 0 : myDtr.GetDecimal("Minimo");
                            maximo = Convert.IsDBNull(myDtr["Maximo"]) ? 0 : myDtr.GetDecimal("Maximo");
                            found = true;
                        }
                    }
                }
            }

            return found;
        } //end getRangoParaTasaOCuotaRetencion

        /// <summary>
        /// Returns true and sets maximo to the cantidad column for the customs office, patent and
        /// year valid on the invoice date. A missing row, a failed query or a cantidad of zero
        /// returns false and leaves maximo unchanged.
        /// </summary>
        public bool getMaximoConsecutivo_PedimentoAduanal(string aduana, string patente, string ejercicio, ref int maximo)
        {
            string instrSql = @"SELECT cantidad
                                FROM   c_numpedimentoaduana
                                WHERE  c_aduana = ? AND
                                       patente = ? AND
                                       ejercicio = ? AND
                                       (? BETWEEN InicioVig AND FinVig) ";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", aduana),
                                                        new MySqlParameter("", patente),
                                                        new MySqlParameter("", ejercicio),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            if (resultado != null && Convert.ToInt32(resultado) > 0)
            {
                maximo = Convert.ToInt32(resultado);
                return true;
            }

            return false;
        } //end getMaximoConsecutivo_PedimentoAduanal

        /// <summary>
        /// Counts states whose Pais is 'MEX' and whose window contains the invoice date.
        /// </summary>
        public bool existeCveEstadoEnPaisMex(string cveEstado)
        {
            string instrSql = @"SELECT COUNT(*) FROM 40_c_estado WHERE Estado = ? and Pais = 'MEX' AND (? BETWEEN iniciovig AND finvig);";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveEstado),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end existeCveEstadoEnPaisMex

        /// <summary>
        /// A match needs both the locality key and its state. No validity window is applied.
        /// </summary>
        public bool existeLocalidadEnEstadoEnPaisMex(string cveLocalidad, string cveEstado)
        {   
            string instrSql = @"SELECT COUNT(*) FROM 40_c_localidad WHERE localidad = ? and estado = ?;";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveLocalidad),
                                                        new MySqlParameter("", cveEstado)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end existeLocalidadEnEstadoEnPaisMex

        /// <summary>
        /// A match needs both the municipality key and its state. No validity window is applied.
        /// </summary>
        public bool existeMunicipioEnEstadoEnPaisMex(string cveMunicipio, string cveEstado)
        {
            string instrSql = @"SELECT COUNT(*) FROM 40_c_municipio WHERE municipio = ? and estado = ?;";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveMunicipio),
                                                        new MySqlParameter("", cveEstado)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end existeMunicipioEnEstadoEnPaisMex

        /// <summary>
        /// For a country with no states, the LEFT OUTER JOIN gives one row with a NULL estado, so
        /// any state key passes. For a country with states, only a matching estado counts, and an
        /// unknown country gives 0 and false. The country is bound twice because it appears in both
        /// OR branches.
        /// </summary>
        public bool existeCveEstadoAcordeAPais(string cveEstado, string cvePais)
        {
            string instrSql = @"SELECT COUNT(*) FROM c_pais p LEFT OUTER JOIN 40_c_estado e ON p.pais = e.pais WHERE (p.pais = ? AND estado IS NULL) OR (p.pais = ? AND estado = ?);";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cvePais),
                                                        new MySqlParameter("", cvePais),
                                                        new MySqlParameter("", cveEstado)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end existeCveEstadoAcordeAPais

        /// <summary>
        /// The postal code and state are always required. municipio and localidad join the filter
        /// only when not null or empty, each appending its clause and its parameter together so
        /// they stay in the same order. Example: a municipio with an empty localidad checks code,
        /// state and municipio only.
        /// </summary>
        public bool existeCpEnEstadoMunicipioyLocalidad(string codigoPostal, string estado, string municipio, string localidad)
        {
            string instrSql = @"SELECT COUNT(*) FROM 40_c_codigopostal WHERE codigoPostal = ? AND estado = ?";

            //crea la estructura de parámetros
            List<MySqlParameter> lstParams = new List<MySqlParameter> { 
                                                        new MySqlParameter("", codigoPostal),
                                                        new MySqlParameter("", estado)
                                                 };
            if(!string.IsNullOrEmpty(municipio))
            {
                instrSql += @" AND municipio = ?";
                lstParams.Add(new MySqlParameter("", municipio));
            }
            if(!string.IsNullOrEmpty(localidad))
            {
                instrSql += @" AND localidad = ?";
                lstParams.Add(new MySqlParameter("", localidad));
            }

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, lstParams.ToArray());

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end existeCpEnEstadoMunicipioyLocalidad

        /// <summary>
        /// Returns the description, or "" when no row matches or the query fails. A NULL
        /// description also becomes "", because Convert.ToString of DBNull returns an empty string.
        /// </summary>
        public string getNombreLocalidadEnEstadoEnPaisMex(string cveLocalidad, string cveEstado)
        {
            string desc = "";

            //Construye instrucción a ejecutar

            string instrSql = @"select descripcion FROM 40_c_localidad WHERE localidad = ? and estado = ?;";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveLocalidad),
                                                        new MySqlParameter("", cveEstado)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            if(resultado != null)
            {
                desc = Convert.ToString(resultado);
            }

            return desc;
        } //end getNombreLocalidadEnEstadoEnPaisMex

        /// <summary>
        /// Same lookup as getNombreLocalidadEnEstadoEnPaisMex, applied to municipalities, with the
        /// same "" results for no row, a failed query or a NULL description.
        /// </summary>
        public string getNombreMunicipioEnEstadoEnPaisMex(string cveMunicipio, string cveEstado)
        {
            string desc = "";

            //Construye instrucción a ejecutar
            string instrSql = @"SELECT descripcion FROM 40_c_municipio WHERE municipio = ? AND estado = ?;";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveMunicipio),
                                                        new MySqlParameter("", cveEstado)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            if(resultado != null)
            {
                desc = Convert.ToString(resultado);
            }

            return desc;
        } //end getNombreMunicipioEnEstadoEnPaisMex


        /// <summary>
        /// Looks up a state description by state and country with no validity window, returning ""
        /// when nothing is found or the query fails.
        /// </summary>
        public string getNombreEstadoEnPaisMexUsaCan(string cveEstado, string pais)
        {
            string desc = "";
            //Construye instrucción a ejecutar
            string instrSql = @"SELECT descripcion FROM 40_c_estado WHERE estado = ? AND pais = ?;";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveEstado),
                                                        new MySqlParameter("", pais)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            if (resultado != null)
            {
                desc = Convert.ToString(resultado);
            }

            return desc;
        } //end getNombreEstadoEnPaisMexUsaCan

        /// <summary>
        /// Reads the ordering and beneficiary account patterns for a payment form valid on the
        /// invoice date. A column that is empty, 'No' or 'Opcional' gives null, as does a missing
        /// row, so null means there is no pattern to apply. Any other text is returned as the
        /// pattern.
        /// </summary>
        public void getPatronCuentaOrdenanteYBenefByFormaPago(string cveFormaPago, ref string patronCtaOrdenante, ref string patronCtaBeneficiario)
        {
            string patronOrg = null;
            string patronBen = null;
            string instrSql = @"SELECT patroncuentaordenante, patroncuentabeneficiaria  
                                FROM 40_c_formapago 
                                WHERE c_formapago = ? AND 
                                       (? BETWEEN iniciovig AND finvig)";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", cveFormaPago),
                                                new MySqlParameter("", fechaComprobante.Date)
                                            };
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            // Equals here is an exact, case-sensitive comparison.
                            if (string.IsNullOrEmpty(myDtr.GetString("patroncuentaordenante")) || myDtr.GetString("patroncuentaordenante").Equals("No") || myDtr.GetString("patroncuentaordenante").Equals("Opcional"))
                            {
                                patronOrg = null;
                            }
                            else
                            {
                                patronOrg = myDtr.GetString("patroncuentaordenante");
                            }                            
                            if (string.IsNullOrEmpty(myDtr.GetString("patroncuentabeneficiaria")) || myDtr.GetString("patroncuentabeneficiaria").Equals("No") || myDtr.GetString("patroncuentabeneficiaria").Equals("Opcional"))
                            {
                                patronBen = null;
                            }
                            else
                            {
                                patronBen = myDtr.GetString("patroncuentabeneficiaria"); 
                            }                            
                        }
                    }
                }
            }
            
            // Both ref arguments are overwritten on every call, with null when no row was found.
            patronCtaBeneficiario = patronBen;
            patronCtaOrdenante = patronOrg;
        } //end getPatronCuentaOrdenanteYBenefByFormaPago

        /// <summary>
        /// A country counts only when Agrupaciones equals 'Unión Europea' and its window contains
        /// the invoice date.
        /// </summary>
        public bool esPaisIntegranteDeUnionEuropea(string cvePais)
        {
            string instrSql = @"SELECT COUNT(*) 
                                FROM c_pais 
                                WHERE Pais = ? AND 
                                        Agrupaciones = 'Unión Europea' AND 
                                        (? BETWEEN InicioVig AND FinVig)";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cvePais),
                                                        new MySqlParameter("", fechaComprobante.Date)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esPaisIntegranteDeUnionEuropea


        /// <summary>
        /// This overload returns no limits. It reads TipoCambio for the currency without joining
        /// the currency catalog or checking the invoice date, returns 0 when no row exists, and
        /// lets errors reach the caller.
        /// </summary>
        public decimal getTipoCambioOficialPorMoneda(string moneda)
        {
            decimal tipoCambio = 0;

            string instrSql = @"SELECT TipoCambio 
                                FROM tipocambiobanxico 
                                WHERE tipocambiobanxico.Moneda = ?";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", moneda)
                                            };
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            tipoCambio = myDtr.GetDecimal("TipoCambio");
                        }
                    }
                }
            }

            return tipoCambio;
        } //end getTipoCambioOficialPorMoneda

        /// <summary>
        /// Returns the impo_expo column for a customs regime key, or null when no row exists. No
        /// validity window is applied.
        /// </summary>
        public string getImpoExpoFrom_c_RegimenAduanero(string cveRegAdu)
        {
            string impoExpo = null;

            string instrSql = @"
SELECT impo_expo
FROM cp_c_regimenaduanero
WHERE clave = ?";

            MySqlParameter[] arrParams = new MySqlParameter[] 
                                            {
                                                new MySqlParameter("", cveRegAdu)
                                            };
            using (MySqlConnection myCon = new MySqlConnection(cadConex))
            {
                using (MySqlCommand myCmd = new MySqlCommand(instrSql, myCon))
                {
                    myCmd.CommandType = CommandType.Text;
                    myCmd.Parameters.AddRange(arrParams);
                    myCon.Open();

                    using (MySqlDataReader myDtr = myCmd.ExecuteReader())
                    {
                        if (myDtr.HasRows)
                        {
                            myDtr.Read();
                            impoExpo = myDtr.GetString("impo_expo");
                        }
                    }
                }
            }

            return impoExpo;
        } //end getImpoExpoFrom_c_RegimenAduanero

        /// <summary>
        /// Checks that the colonia exists for the given postal code in c_colonia2017, with no
        /// validity window.
        /// </summary>
        public bool existeColoniaEnCodigoPostal(string cveColonia, string codigoPostal)
        {
            string instrSql = @"SELECT COUNT(*) FROM c_colonia2017 WHERE colonia = ? and codigoPostal = ?;";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", cveColonia),
                                                        new MySqlParameter("", codigoPostal)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end existeColoniaEnCodigoPostal

        /// <summary>
        /// True when the withholding payment type is listed with the given tax type. No validity
        /// window is applied.
        /// </summary>
        public bool esRetencion_TipoPagoRetAcordeConImpuestoRet(string tipoPagoRet, string impuestoRet)
        {
            string instrSql = @"SELECT COUNT(*) FROM reten_c_tipopagoret WHERE c_tipopagoret = ? AND tipoimpuesto = ?;";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", tipoPagoRet),
                                                        new MySqlParameter("", impuestoRet)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            return resultado != null && Convert.ToInt16(resultado) > 0;
        } //end esRetencion_TipoPagoRetAcordeConImpuestoRet

        /// <summary>
        /// Returns the ISR withholding rate for a service type and year as a nullable decimal. No
        /// row, a failed query and a stored '-' all return null, meaning no rate applies. Any other
        /// value goes through Convert.ToDecimal.
        /// </summary>
        public decimal? getTasaRetenISR(string tipoServ, string Ejercicio)
        {
            string instrSql = @"
            SELECT tasaretenISR
FROM c_tipodeserv_reten
WHERE c_tipodeserv = ? AND ejercicio = ?";

            //crea la estructura de parámetros
            MySqlParameter[] arrParams = new MySqlParameter[] { 
                                                        new MySqlParameter("", tipoServ),
                                                        new MySqlParameter("", Ejercicio)
                                                 };

            //se ejecuta
            object resultado = ExecScalar(instrSql, CommandType.Text, arrParams);

            if (resultado == null)
            {
                return null;
            }

            // The dash is checked before conversion because Convert.ToDecimal would throw a
            // FormatException on it.
            if (Convert.ToString(resultado) == "-")
            {
                return null;
            }

            return Convert.ToDecimal(resultado);
        } //end getTasaRetenISR

    }
}
