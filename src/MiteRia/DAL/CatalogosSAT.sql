-- SAT catalogue database read by MiteRia.DAL.CatalogosBdSat_DAL and MiteRia.DAL.Catalogos40BdSAT_DAL.
-- Only the tables and columns that their SQL uses, with the types the C# reads. Data is not shipped:
-- load the SAT catalogues (or, in tests, the rows a test needs) with INSERTs.
-- Server: MariaDB with lower_case_table_names=1 (the SQL spells c_FraccionArancelaria2017 in two
-- cases). Create the database as utf8mb4 / utf8mb4_general_ci, so that 'Si'/'Sí' and the accented
-- literals of the SQL compare as the code expects, and name it in the connection string
-- (Database=...). No primary keys: a key repeats across validity periods. A row is in force when
-- the document date is BETWEEN InicioVig AND FinVig; NULL never matches, so both are NOT NULL.
-- NOT NULL marks columns the code reads without a NULL check.

-- Tables and columns read by the SQL of both DALs.
CREATE TABLE c_claveprodserv (
  c_ClaveProdServ VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  IvaTrasladado VARCHAR(20) NULL,
  IepsTrasladado VARCHAR(20) NULL,
  complemento VARCHAR(100) NULL,
  estimuloFF VARCHAR(1) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_claveprodserv (c_ClaveProdServ)
);
CREATE TABLE c_impuesto (
  c_Impuesto VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  Traslado VARCHAR(2) NULL,
  Retencion VARCHAR(2) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_impuesto (c_Impuesto)
);
CREATE TABLE c_tasaocuota (
  RangoFijo VARCHAR(10) NOT NULL,
  Minimo DECIMAL(18,6) NULL,
  Maximo DECIMAL(18,6) NULL,
  impuesto VARCHAR(20) NOT NULL,
  factor VARCHAR(20) NOT NULL,
  Traslado VARCHAR(2) NULL,
  Retencion VARCHAR(2) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_rangofijo (RangoFijo),
  KEY ix_impuesto (impuesto)
);
CREATE TABLE c_numpedimentoaduana (
  c_aduana VARCHAR(20) NOT NULL,
  patente VARCHAR(20) NOT NULL,
  ejercicio SMALLINT NOT NULL,
  cantidad INT NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_aduana (c_aduana)
);
CREATE TABLE c_pais (
  Pais VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  FormatoRIT VARCHAR(255) NULL,
  ValidacionRIT VARCHAR(50) NULL,
  Agrupaciones VARCHAR(50) NULL,
  Formato VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_pais (Pais)
);
CREATE TABLE tipocambiobanxico (
  Moneda VARCHAR(20) NOT NULL,
  TipoCambio DECIMAL(18,6) NOT NULL,
  KEY ix_moneda (Moneda)
);
CREATE TABLE c_colonia2017 (
  colonia VARCHAR(20) NOT NULL,
  codigoPostal VARCHAR(20) NOT NULL,
  asentamiento VARCHAR(255) NULL,
  KEY ix_colonia (colonia),
  KEY ix_codigopostal (codigoPostal)
);
CREATE TABLE c_metodopago (
  c_metodopago VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_metodopago (c_metodopago)
);
CREATE TABLE c_claveunidad (
  c_ClaveUnidad VARCHAR(20) NOT NULL,
  Nombre VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_claveunidad (c_ClaveUnidad)
);
CREATE TABLE c_tipofactor (
  c_TipoFactor VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipofactor (c_TipoFactor)
);
CREATE TABLE c_aduana (
  aduana VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_aduana (aduana)
);
CREATE TABLE c_patenteaduanal (
  C_PatenteAduanal VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_patenteaduanal (C_PatenteAduanal)
);
CREATE TABLE c_cveretenc (
  c_retenciones VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_retenciones (c_retenciones)
);
CREATE TABLE c_tipodeserv_reten (
  c_tipodeserv VARCHAR(20) NOT NULL,
  ejercicio VARCHAR(4) NULL,
  tasaretenISR VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipodeserv (c_tipodeserv)
);
CREATE TABLE c_codigopostal2017 (
  codigoPostal VARCHAR(20) NOT NULL,
  estado VARCHAR(20) NOT NULL,
  municipio VARCHAR(20) NULL,
  localidad VARCHAR(20) NULL,
  estimuloFF VARCHAR(1) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_codigopostal (codigoPostal)
);
CREATE TABLE c_fraccionarancelaria2017 (
  FraccArancelaria VARCHAR(20) NOT NULL,
  UnidadMedida VARCHAR(20) NULL,
  Descripcion TEXT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_fraccarancelaria (FraccArancelaria)
);
CREATE TABLE c_moneda (
  Moneda VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  Decimales SMALLINT NOT NULL,
  PorcVariacion DECIMAL(18,6) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_moneda (Moneda)
);
CREATE TABLE c_tipodecomprobante (
  c_TipoDeComprobante VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  ValorMaximo DECIMAL(24,6) NOT NULL,
  NS DECIMAL(24,6) NULL,
  NdS DECIMAL(24,6) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipodecomprobante (c_TipoDeComprobante)
);
CREATE TABLE c_formapago (
  c_FormaPago VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  PatronCuentaOrdenante VARCHAR(255) NOT NULL,
  PatronCuentaBeneficiaria VARCHAR(255) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_formapago (c_FormaPago)
);
CREATE TABLE c_estado (
  Estado VARCHAR(20) NOT NULL,
  Pais VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  KEY ix_estado (Estado),
  KEY ix_pais (Pais)
);
CREATE TABLE c_municipio (
  Municipio VARCHAR(20) NOT NULL,
  Estado VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  KEY ix_municipio (Municipio),
  KEY ix_estado (Estado)
);
CREATE TABLE c_localidad (
  Localidad VARCHAR(20) NOT NULL,
  Estado VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  KEY ix_localidad (Localidad),
  KEY ix_estado (Estado)
);
CREATE TABLE c_regimenfiscal2017 (
  Regimen VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  Fisica VARCHAR(2) NULL,
  Moral VARCHAR(2) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_regimen (Regimen)
);
CREATE TABLE c_usocfdi (
  c_UsoCFDI VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  Persona VARCHAR(2) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_usocfdi (c_UsoCFDI)
);
CREATE TABLE c_rangosemret_reten (
  Ejercicio INT NOT NULL,
  tiposervicios VARCHAR(255) NULL,
  minimo DECIMAL(18,6) NOT NULL,
  maximo DECIMAL(18,6) NOT NULL,
  ISR DECIMAL(18,6) NULL,
  IVA DECIMAL(18,6) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_ejercicio (Ejercicio)
);
CREATE TABLE c_rangomenret_reten (
  Ejercicio INT NOT NULL,
  tiposervicios VARCHAR(255) NULL,
  minimo DECIMAL(18,6) NOT NULL,
  maximo DECIMAL(18,6) NOT NULL,
  ISR DECIMAL(18,6) NULL,
  IVA DECIMAL(18,6) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_ejercicio (Ejercicio)
);
CREATE TABLE c_rangodiarioret_reten (
  Ejercicio INT NOT NULL,
  tiposervicios VARCHAR(255) NULL,
  minimo DECIMAL(18,6) NOT NULL,
  maximo DECIMAL(18,6) NOT NULL,
  ISR DECIMAL(18,6) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_ejercicio (Ejercicio)
);
CREATE TABLE c_rangoquinret_reten (
  Ejercicio INT NOT NULL,
  tiposervicios VARCHAR(255) NULL,
  minimo DECIMAL(18,6) NOT NULL,
  maximo DECIMAL(18,6) NOT NULL,
  ISR DECIMAL(18,6) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_ejercicio (Ejercicio)
);
CREATE TABLE c_subtiposerv_reten (
  c_subtiposerv VARCHAR(20) NOT NULL,
  tiposervicio VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_subtiposerv (c_subtiposerv),
  KEY ix_tiposervicio (tiposervicio)
);
CREATE TABLE cp_c_estaciones (
  claveidentificacion VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  nacionalidad VARCHAR(50) NULL,
  clavetransporte VARCHAR(20) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_claveidentificacion (claveidentificacion)
);
CREATE TABLE cp_c_claveprodservcp (
  claveproducto VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  materialpeligroso VARCHAR(10) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_claveproducto (claveproducto)
);
CREATE TABLE cp_c_configautotransporte (
  clavenomenclatura VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  remolque VARCHAR(10) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clavenomenclatura (clavenomenclatura)
);
CREATE TABLE cp_c_tipodeservicio (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  contenedor VARCHAR(10) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_derechosdepaso (
  clavederechopaso VARCHAR(20) NOT NULL,
  derechopaso VARCHAR(255) NULL,
  entre VARCHAR(255) NULL,
  hasta VARCHAR(255) NULL,
  KEY ix_clavederechopaso (clavederechopaso)
);

-- Key (and description) catalogues reached through CatalogosBdSat_DAL's catalogo maps.
CREATE TABLE c_clavepedimento (
  ClavePedimento VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  KEY ix_clavepedimento (ClavePedimento)
);
CREATE TABLE c_incoterm (
  INCOTERM VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_incoterm (INCOTERM)
);
CREATE TABLE c_motivotraslado2017 (
  motivoTraslado VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  KEY ix_motivotraslado (motivoTraslado)
);
CREATE TABLE c_tipooperacion2017 (
  tipoOperacion VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  KEY ix_tipooperacion (tipoOperacion)
);
CREATE TABLE c_unidadaduana2017 (
  Unidad VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  KEY ix_unidad (Unidad)
);
CREATE TABLE c_tiporelacion (
  c_TipoRelacion VARCHAR(20) NOT NULL,
  Descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tiporelacion (c_TipoRelacion)
);
CREATE TABLE c_tiponomina (
  c_TipoNomina VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tiponomina (c_TipoNomina)
);
CREATE TABLE c_origenrecurso (
  c_OrigenRecurso VARCHAR(20) NOT NULL,
  KEY ix_c_origenrecurso (c_OrigenRecurso)
);
CREATE TABLE c_tipocontrato (
  c_TipoContrato VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipocontrato (c_TipoContrato)
);
CREATE TABLE c_tipojornada (
  tipojornada VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_tipojornada (tipojornada)
);
CREATE TABLE c_tiporegimen (
  c_TipoRegimen VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tiporegimen (c_TipoRegimen)
);
CREATE TABLE c_riesgopuesto (
  c_RiesgoPuesto VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_riesgopuesto (c_RiesgoPuesto)
);
CREATE TABLE c_periodicidadpago (
  c_PeriodicidadPago VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_periodicidadpago (c_PeriodicidadPago)
);
CREATE TABLE c_banco (
  c_Banco VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_banco (c_Banco)
);
CREATE TABLE c_tipopercepcion (
  c_TipoPercepcion VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipopercepcion (c_TipoPercepcion)
);
CREATE TABLE c_tipohoras (
  c_TipoHoras VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipohoras (c_TipoHoras)
);
CREATE TABLE c_tipodeduccion (
  c_TipoDeduccion VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipodeduccion (c_TipoDeduccion)
);
CREATE TABLE c_tipootropago (
  c_TipoOtroPago VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipootropago (c_TipoOtroPago)
);
CREATE TABLE c_tipoincapacidad (
  c_TipoIncapacidad VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipoincapacidad (c_TipoIncapacidad)
);
CREATE TABLE c_tipocadenapago (
  c_TipoCadena VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipocadena (c_TipoCadena)
);
CREATE TABLE c_periodicidad_reten (
  c_periodicidad VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_periodicidad (c_periodicidad)
);
CREATE TABLE c_formapagoserv_reten (
  c_formapagoserv VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_formapagoserv (c_formapagoserv)
);
CREATE TABLE c_entidadesfederativas_reten (
  c_entidades_federativas VARCHAR(20) NOT NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_entidades_federativas (c_entidades_federativas)
);
CREATE TABLE cp_c_tipoestacion (
  cvetipo VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_cvetipo (cvetipo)
);
CREATE TABLE cp_c_claveunidadpeso (
  claveunidad VARCHAR(20) NOT NULL,
  nombre VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_claveunidad (claveunidad)
);
CREATE TABLE cp_c_materialpeligroso (
  cvematpelig VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_cvematpelig (cvematpelig)
);
CREATE TABLE cp_c_cvetransporte (
  clavetransporte VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clavetransporte (clavetransporte)
);
CREATE TABLE cp_c_tipoembalaje (
  clavedesignacion VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clavedesignacion (clavedesignacion)
);
CREATE TABLE cp_c_tipodetrafico (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_figuratransporte (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_partetransporte (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  InicioVig DATE NOT NULL DEFAULT '1900-01-01',
  FinVig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_tipopermiso (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_subtiporem (
  clavetiporemolque VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  KEY ix_clavetiporemolque (clavetiporemolque)
);
CREATE TABLE cp_c_configmaritima (
  claveconfigmarit VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  KEY ix_claveconfigmarit (claveconfigmarit)
);
CREATE TABLE cp_c_clavetipocarga (
  clavetipocarga VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  KEY ix_clavetipocarga (clavetipocarga)
);
CREATE TABLE cp_c_contenedormaritimo (
  clavecontmarit VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  KEY ix_clavecontmarit (clavecontmarit)
);
CREATE TABLE cp_c_codigotransporteaereo (
  claveidentificacion VARCHAR(20) NOT NULL,
  aerolinea VARCHAR(255) NULL,
  KEY ix_claveidentificacion (claveidentificacion)
);
CREATE TABLE cp_c_tipocarro (
  clave VARCHAR(20) NOT NULL,
  tipocarro VARCHAR(255) NULL,
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_contenedor (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  KEY ix_clave (clave)
);

-- Catalogos40BdSAT_DAL only (lower-case iniciovig/finvig; MariaDB column names ignore case).
CREATE TABLE 40_c_moneda (
  c_moneda VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  decimales SMALLINT NOT NULL,
  porcvariacion DECIMAL(18,6) NOT NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_moneda (c_moneda)
);
CREATE TABLE 40_c_tipodecomprobante (
  c_tipodecomprobante VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  valormaximo DECIMAL(24,6) NOT NULL,
  ns DECIMAL(24,6) NULL,
  nds DECIMAL(24,6) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipodecomprobante (c_tipodecomprobante)
);
CREATE TABLE 40_c_codigopostal (
  codigoPostal VARCHAR(20) NOT NULL,
  estado VARCHAR(20) NOT NULL,
  municipio VARCHAR(20) NULL,
  localidad VARCHAR(20) NULL,
  estimuloFF VARCHAR(1) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_codigopostal (codigoPostal)
);
CREATE TABLE 40_c_regimenfiscal (
  c_regimenfiscal VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  fisica VARCHAR(2) NULL,
  moral VARCHAR(2) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_regimenfiscal (c_regimenfiscal)
);
CREATE TABLE 40_c_usocfdi (
  c_usocfdi VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  fisica VARCHAR(2) NULL,
  moral VARCHAR(2) NULL,
  regimenreceptor TEXT NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_usocfdi (c_usocfdi)
);
CREATE TABLE 40_c_formapago (
  c_formapago VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  patroncuentaordenante VARCHAR(255) NOT NULL,
  patroncuentabeneficiaria VARCHAR(255) NOT NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_formapago (c_formapago)
);
CREATE TABLE 40_c_estado (
  estado VARCHAR(20) NOT NULL,
  pais VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_estado (estado),
  KEY ix_pais (pais)
);
CREATE TABLE 40_c_municipio (
  municipio VARCHAR(20) NOT NULL,
  estado VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_municipio (municipio),
  KEY ix_estado (estado)
);
CREATE TABLE 40_c_localidad (
  localidad VARCHAR(20) NOT NULL,
  estado VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_localidad (localidad),
  KEY ix_estado (estado)
);
CREATE TABLE cp_c_regimenaduanero (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  impo_expo VARCHAR(10) NOT NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE reten_c_tipopagoret (
  c_tipopagoret VARCHAR(20) NOT NULL,
  tipoimpuesto VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tipopagoret (c_tipopagoret)
);
CREATE TABLE 40_c_exportacion (
  c_exportacion VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_exportacion (c_exportacion)
);
CREATE TABLE 40_c_periodicidad (
  c_periodicidad VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_periodicidad (c_periodicidad)
);
CREATE TABLE 40_c_meses (
  c_meses VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_meses (c_meses)
);
CREATE TABLE 40_c_tiporelacion (
  c_tiporelacion VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_tiporelacion (c_tiporelacion)
);
CREATE TABLE 40_c_objetoimp (
  c_objetoimp VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_objetoimp (c_objetoimp)
);
CREATE TABLE reten_c_periodo (
  c_periodo VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_periodo (c_periodo)
);
CREATE TABLE reten_c_ejercicio (
  c_ejercicio VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_c_ejercicio (c_ejercicio)
);
CREATE TABLE cp_c_sectorcofepris (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_tipomateria (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_formafarmaceutica (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_condicionesespeciales (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_documentoaduanero (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_registroistmo (
  clave VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_clave (clave)
);
CREATE TABLE cp_c_materialpeligroso_cp31 (
  cvematpelig VARCHAR(20) NOT NULL,
  descripcion VARCHAR(255) NULL,
  iniciovig DATE NOT NULL DEFAULT '1900-01-01',
  finvig DATE NOT NULL DEFAULT '9999-12-31',
  KEY ix_cvematpelig (cvematpelig)
);

