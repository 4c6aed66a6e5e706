/*
 * Builds a Carta Porte 3.1 complement as an object tree held in the shared CartaPorteDocument
 * field of the partial Complemento class, and hands it to generaComplemento for serialization.
 * CP31_Define_CartaPorte creates the root, and every other CP31_ method throws until it has run.
 * Ubicaciones attach to the root. Mercancia entries need CP31_SET_CartaPorte_Mercancias first, and
 * the _UltimaMercancia methods attach their records to whichever mercancia was appended last. Each
 * collection grows one element per call through Array.Resize, and the append methods return the
 * new zero-based index. Optional values are paired with a Specified flag, which is set only when
 * the caller's argument was non-empty or had a value.
 */
using System;
using MiteRia.Returns;
using MiteRia.Complementos.cartaporte31;

namespace MiteRia.Complementos
{
    public sealed partial class Complemento
    {
        /// <summary>
        /// Starts a new Carta Porte 3.1 complement, replacing any earlier one, and returns it, so
        /// that its own CP31_ADD_ methods can be called too. The other CP31_ methods require this
        /// call first.
        /// </summary>
        public cartaporte31.CartaPorte CP31_Define_CartaPorte(
            string IdCCP,
            string TranspInternac,
            string EntradaSalidaMerc,
            string PaisOrigenDestino,
            string ViaEntradaSalida,
            decimal? TotalDistRec,
            string RegistroISTMO,
            string UbicacionPoloOrigen,
            string UbicacionPoloDestino)
        {
            // Each Specified flag is computed from the raw argument, not from the NormalizarTexto
            // result. Ubicaciones and Mercancias added earlier hang off the replaced object, so
            // they are no longer part of the document. Example: TotalDistRec = null stores 0 with
            // TotalDistRecSpecified = false, while 12.5m stores 12.5 with the flag true.
            CartaPorteDocument = new cartaporte31.CartaPorte()
            {
                IdCCP = NormalizarTexto(IdCCP),
                TranspInternac = NormalizarTexto(TranspInternac),
                EntradaSalidaMerc = NormalizarTexto(EntradaSalidaMerc),
                EntradaSalidaMercSpecified = (!string.IsNullOrEmpty(EntradaSalidaMerc)),
                PaisOrigenDestino = NormalizarTexto(PaisOrigenDestino),
                PaisOrigenDestinoSpecified = (!string.IsNullOrEmpty(PaisOrigenDestino)),
                ViaEntradaSalida = NormalizarTexto(ViaEntradaSalida),
                ViaEntradaSalidaSpecified = (!string.IsNullOrEmpty(ViaEntradaSalida)),
                TotalDistRec = (TotalDistRec.HasValue ? TotalDistRec.Value : 0),
                TotalDistRecSpecified = (TotalDistRec.HasValue),
                RegistroISTMO = NormalizarTexto(RegistroISTMO),
                RegistroISTMOSpecified = (!string.IsNullOrEmpty(RegistroISTMO)),
                UbicacionPoloOrigen = NormalizarTexto(UbicacionPoloOrigen),
                UbicacionPoloOrigenSpecified = (!string.IsNullOrEmpty(UbicacionPoloOrigen)),
                UbicacionPoloDestino = NormalizarTexto(UbicacionPoloDestino),
                UbicacionPoloDestinoSpecified = (!string.IsNullOrEmpty(UbicacionPoloDestino)),
            };
            // The returned object is the same instance as the field, so changes made through it
            // are what CP31_generaComplemento later serializes.
            return CartaPorteDocument;
        }

        /// <summary>
        /// Requires CP31_Define_CartaPorte to have run first. A serialization failure comes back in
        /// ErrorDetalle with IsXmlComplementoCreated set to false.
        /// </summary>
        public ReturnXmlComplemento CP31_generaComplemento()
        {
            // Without this guard, a null root would reach generaComplemento.
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }

            // The prefix, namespace URI and runtime type are fixed here; the shared
            // generaComplemento uses them for every complement type.
            return generaComplemento(CartaPorteDocument, "cartaporte31", "http://www.sat.gob.mx/CartaPorte31", typeof(cartaporte31.CartaPorte));
        }

        /// <summary>
        /// Builds a CartaPorteUbicacion from scalar values and delegates to the object overload,
        /// which performs the document check and the append. FechaHoraSalidaLlegada is not
        /// nullable, so it is always written. IDUbicacion, RFCRemitenteDestinatario,
        /// NombreRemitenteDestinatario, NumRegIdTrib and NombreEstacion have no Specified flag
        /// here.
        /// </summary>
        public int CP31_ADD_CartaPorte_Ubicacion(
            string TipoUbicacion,
            string IDUbicacion,
            string RFCRemitenteDestinatario,
            string NombreRemitenteDestinatario,
            string NumRegIdTrib,
            string ResidenciaFiscal,
            string NumEstacion,
            string NombreEstacion,
            string NavegacionTrafico,
            DateTime FechaHoraSalidaLlegada,
            string TipoEstacion,
            decimal? DistanciaRecorrida)
        {
            // The ubicacion is built before any check on CartaPorteDocument; the overload throws
            // afterwards if the root is missing.
            CartaPorteUbicacion ubicacion = new CartaPorteUbicacion()
            {
                TipoUbicacion = NormalizarTexto(TipoUbicacion),
                IDUbicacion = NormalizarTexto(IDUbicacion),
                RFCRemitenteDestinatario = NormalizarTexto(RFCRemitenteDestinatario),
                NombreRemitenteDestinatario = NormalizarTexto(NombreRemitenteDestinatario),
                NumRegIdTrib = NormalizarTexto(NumRegIdTrib),
                ResidenciaFiscal = NormalizarTexto(ResidenciaFiscal),
                ResidenciaFiscalSpecified = (!string.IsNullOrEmpty(ResidenciaFiscal)),
                NumEstacion = NormalizarTexto(NumEstacion),
                NumEstacionSpecified = (!string.IsNullOrEmpty(NumEstacion)),
                NombreEstacion = NormalizarTexto(NombreEstacion),
                NavegacionTrafico = NormalizarTexto(NavegacionTrafico),
                NavegacionTraficoSpecified = (!string.IsNullOrEmpty(NavegacionTrafico)),
                FechaHoraSalidaLlegada = (FechaHoraSalidaLlegada),
                TipoEstacion = NormalizarTexto(TipoEstacion),
                TipoEstacionSpecified = (!string.IsNullOrEmpty(TipoEstacion)),
                DistanciaRecorrida = (DistanciaRecorrida.HasValue ? DistanciaRecorrida.Value : 0),
                DistanciaRecorridaSpecified = (DistanciaRecorrida.HasValue),
            };
            // The returned index is the one CP31_SET_CartaPorte_Ubicacion_Domicilio expects.
            return CP31_ADD_CartaPorte_Ubicacion(ubicacion);
        }

        /// <summary>
        /// Appends an already built ubicacion as is, without normalization, and returns its
        /// zero-based position.
        /// </summary>
        public int CP31_ADD_CartaPorte_Ubicacion(CartaPorteUbicacion ubicacion)
        {
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            if (ubicacion == null) { throw new ArgumentNullException("ubicacion", "No puede ser nulo."); }
            CartaPorteUbicacion[] temp = CartaPorteDocument.Ubicaciones;
            // Example: with no array, tam is 1 and index 0 is returned; with two existing entries,
            // tam is 3 and index 2 is returned.
            int tam = (temp == null) ? 1 : temp.Length + 1;
            // Array.Resize creates a new array when temp is null and otherwise copies into a new
            // one, so every append copies all existing entries.
            Array.Resize(ref temp, tam);
            temp[tam - 1] = ubicacion;
            // The resized array is a different object from the one the document held, so it must
            // be written back or the append is lost.
            CartaPorteDocument.Ubicaciones = temp;
            return tam - 1;
        }

        /// <summary>
        /// Attaches an address to an existing ubicacion and replaces any address it already had.
        /// </summary>
        public void CP31_SET_CartaPorte_Ubicacion_Domicilio(int indexUbicacion, CartaPorte10_Domicilio domic)
        {
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            // Valid indexes run from 0 to Length - 1. Passing Length, for example 2 when there are
            // two ubicaciones, is rejected just like a negative index or a null slot.
            if (CartaPorteDocument.Ubicaciones == null || indexUbicacion < 0 || indexUbicacion > CartaPorteDocument.Ubicaciones.Length - 1
                || CartaPorteDocument.Ubicaciones[indexUbicacion] == null)
            { throw new Exception(string.Format("Ubicación de índice {0} no inicializada", indexUbicacion)); }
            // The fields are copied from domic into a new object, so later changes to domic do not
            // reach the document.
            CartaPorteDocument.Ubicaciones[indexUbicacion].Domicilio = new CartaPorteUbicacionDomicilio()
            {
                Calle = NormalizarTexto(domic.Calle),
                NumeroExterior = NormalizarTexto(domic.NumeroExterior),
                NumeroInterior = NormalizarTexto(domic.NumeroInterior),
                Colonia = NormalizarTexto(domic.Colonia),
                Localidad = NormalizarTexto(domic.Localidad),
                Referencia = NormalizarTexto(domic.Referencia),

                Municipio = NormalizarTexto(domic.Municipio),
                Estado = NormalizarTexto(domic.Estado),
                Pais = NormalizarTexto(domic.Pais),
                CodigoPostal = NormalizarTexto(domic.CodigoPostal)
            };
        }

        /// <summary>
        /// Replaces the whole Mercancias node. Call it before adding any mercancia, because entries
        /// appended to a previous Mercancias object are no longer reachable from the document.
        /// </summary>
        public void CP31_SET_CartaPorte_Mercancias(
            decimal PesoBrutoTotal,
            string UnidadPeso,
            decimal? PesoNetoTotal,
            int NumTotalMercancias,
            decimal? CargoPorTasacion,
            string LogisticaInversaRecoleccionDevolucion)
        {
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            // PesoBrutoTotal and NumTotalMercancias are required values and are stored as given.
            // The optional decimals fall back to 0 with their flag false.
            CartaPorteDocument.Mercancias = new CartaPorteMercancias()
            {
                PesoBrutoTotal = (PesoBrutoTotal),
                UnidadPeso = NormalizarTexto(UnidadPeso),
                PesoNetoTotal = (PesoNetoTotal.HasValue ? PesoNetoTotal.Value : 0),
                PesoNetoTotalSpecified = (PesoNetoTotal.HasValue),
                NumTotalMercancias = (NumTotalMercancias),
                CargoPorTasacion = (CargoPorTasacion.HasValue ? CargoPorTasacion.Value : 0),
                CargoPorTasacionSpecified = (CargoPorTasacion.HasValue),
                LogisticaInversaRecoleccionDevolucion = NormalizarTexto(LogisticaInversaRecoleccionDevolucion),
                LogisticaInversaRecoleccionDevolucionSpecified = (!string.IsNullOrEmpty(LogisticaInversaRecoleccionDevolucion)),
            };
        }

        /// <summary>
        /// Builds a CartaPorteMercanciasMercancia from scalar values and appends it through the
        /// object overload. PesoEnKg and Cantidad are always written. Absent optional decimals
        /// become 0 with their Specified flag false.
        /// </summary>
        public int CP31_ADD_CartaPorte_Mercancias_Mercancia(
            string BienesTransp,
            string ClaveSTCC,
            string Descripcion,
            decimal Cantidad,
            string ClaveUnidad,
            string Unidad,
            string Dimensiones,
            string MaterialPeligroso,
            string CveMaterialPeligroso,
            string Embalaje,
            string DescripEmbalaje,
            string SectorCOFEPRIS,
            string NombreIngredienteActivo,
            string NomQuimico,
            string DenominacionGenericaProd,
            string DenominacionDistintivaProd,
            string Fabricante,
            DateTime? FechaCaducidad,
            string LoteMedicamento,
            string FormaFarmaceutica,
            string CondicionesEspTransp,
            string RegistroSanitarioFolioAutorizacion,
            string PermisoImportacion,
            string FolioImpoVUCEM,
            string NumCAS,
            string RazonSocialEmpImp,
            string NumRegSanPlagCOFEPRIS,
            string DatosFabricante,
            string DatosFormulador,
            string DatosMaquilador,
            string UsoAutorizado,
            decimal PesoEnKg,
            decimal? ValorMercancia,
            string Moneda,
            string FraccionArancelaria,
            string UUIDComercioExt,
            string TipoMateria,
            string DescripcionMateria
            )
        {
            // FechaCaducidad is left out of the initializer so that it can be assigned only when a
            // value exists.
            CartaPorteMercanciasMercancia mercancia = new CartaPorteMercanciasMercancia()
            {
                BienesTransp = NormalizarTexto(BienesTransp),
                ClaveSTCC = NormalizarTexto(ClaveSTCC),
                Descripcion = NormalizarTexto(Descripcion),
                Cantidad = (Cantidad),
                ClaveUnidad = NormalizarTexto(ClaveUnidad),
                Unidad = NormalizarTexto(Unidad),
                Dimensiones = NormalizarTexto(Dimensiones),
                MaterialPeligroso = NormalizarTexto(MaterialPeligroso),
                MaterialPeligrosoSpecified = (!string.IsNullOrEmpty(MaterialPeligroso)),
                CveMaterialPeligroso = NormalizarTexto(CveMaterialPeligroso),
                CveMaterialPeligrosoSpecified = (!string.IsNullOrEmpty(CveMaterialPeligroso)),
                Embalaje = NormalizarTexto(Embalaje),
                EmbalajeSpecified = (!string.IsNullOrEmpty(Embalaje)),
                DescripEmbalaje = NormalizarTexto(DescripEmbalaje),
                SectorCOFEPRIS = NormalizarTexto(SectorCOFEPRIS),
                SectorCOFEPRISSpecified = (!string.IsNullOrEmpty(SectorCOFEPRIS)),
                NombreIngredienteActivo = NormalizarTexto(NombreIngredienteActivo),
                NomQuimico = NormalizarTexto(NomQuimico),
                DenominacionGenericaProd = NormalizarTexto(DenominacionGenericaProd),
                DenominacionDistintivaProd = NormalizarTexto(DenominacionDistintivaProd),
                Fabricante = NormalizarTexto(Fabricante),
                FechaCaducidadSpecified = (FechaCaducidad.HasValue),
                LoteMedicamento = NormalizarTexto(LoteMedicamento),
                FormaFarmaceutica = NormalizarTexto(FormaFarmaceutica),
                FormaFarmaceuticaSpecified = (!string.IsNullOrEmpty(FormaFarmaceutica)),
                CondicionesEspTransp = NormalizarTexto(CondicionesEspTransp),
                CondicionesEspTranspSpecified = (!string.IsNullOrEmpty(CondicionesEspTransp)),
                RegistroSanitarioFolioAutorizacion = NormalizarTexto(RegistroSanitarioFolioAutorizacion),
                PermisoImportacion = NormalizarTexto(PermisoImportacion),
                FolioImpoVUCEM = NormalizarTexto(FolioImpoVUCEM),
                NumCAS = NormalizarTexto(NumCAS),
                RazonSocialEmpImp = NormalizarTexto(RazonSocialEmpImp),
                NumRegSanPlagCOFEPRIS = NormalizarTexto(NumRegSanPlagCOFEPRIS),
                DatosFabricante = NormalizarTexto(DatosFabricante),
                DatosFormulador = NormalizarTexto(DatosFormulador),
                DatosMaquilador = NormalizarTexto(DatosMaquilador),
                UsoAutorizado = NormalizarTexto(UsoAutorizado),
                PesoEnKg = PesoEnKg,
                ValorMercancia = (ValorMercancia.HasValue ? ValorMercancia.Value : 0),
                ValorMercanciaSpecified = (ValorMercancia.HasValue),
                Moneda = NormalizarTexto(Moneda),
                MonedaSpecified = (!string.IsNullOrEmpty(Moneda)),
                FraccionArancelaria = NormalizarTexto(FraccionArancelaria),
                FraccionArancelariaSpecified = (!string.IsNullOrEmpty(FraccionArancelaria)),
                UUIDComercioExt = NormalizarTexto(UUIDComercioExt),
                TipoMateria = NormalizarTexto(TipoMateria),
                TipoMateriaSpecified = (!string.IsNullOrEmpty(TipoMateria)),
                DescripcionMateria = NormalizarTexto(DescripcionMateria),
            };

            // When no date is given, FechaCaducidad keeps its default value and
            // FechaCaducidadSpecified stays false.
            if (FechaCaducidad.HasValue) { mercancia.FechaCaducidad = FechaCaducidad.Value; }

            return CP31_ADD_CartaPorte_Mercancias_Mercancia(mercancia);
        }

        /// <summary>
        /// Needs both the root and the Mercancias node. The index it returns points into
        /// Mercancias.Mercancia, and that entry is the one that later _UltimaMercancia calls
        /// modify.
        /// </summary>
        public int CP31_ADD_CartaPorte_Mercancias_Mercancia(CartaPorteMercanciasMercancia mercancia)
        {
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            if (CartaPorteDocument.Mercancias == null) { throw new Exception(string.Format("Mercancía no esta inicializada")); }
            CartaPorteMercanciasMercancia[] temp = CartaPorteDocument.Mercancias.Mercancia;
            // Same growth rule as the ubicaciones: the first call yields index 0, and a call with
            // three existing entries yields index 3.
            int tam = (temp != null) ? temp.Length + 1 : 1;
            Array.Resize(ref temp, tam);
            temp[tam - 1] = mercancia;
            // Writing back is required because Array.Resize replaced the array referenced by temp.
            CartaPorteDocument.Mercancias.Mercancia = temp;
            return tam - 1;
        }

        /// <summary>
        /// Adds a customs document to the mercancia appended most recently, so call it right after
        /// appending the mercancia it belongs to. It has no index parameter.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_mercancia_DocumentacionAduanera_UltimaMercancia(
            string TipoDocumento,
            string NumPedimento,
            string IdentDocAduanero,
            string RFCImpo)
        {
            CartaPorteMercanciasMercanciaDocumentacionAduanera docAdu =
            new CartaPorteMercanciasMercanciaDocumentacionAduanera()
            {
                TipoDocumento = NormalizarTexto(TipoDocumento),
                NumPedimento = NormalizarTexto(NumPedimento),
                IdentDocAduanero = NormalizarTexto(IdentDocAduanero),
                RFCImpo = NormalizarTexto(RFCImpo),
            };
            // The private overload performs all checks, so a missing root or Mercancias node is
            // reported only after the object has been built.
            CP31_ADD_CartaPorte_Mercancias_Mercancia_DocumentacionAduanera_UltimaMercancia(docAdu);
        }

        private void CP31_ADD_CartaPorte_Mercancias_Mercancia_DocumentacionAduanera_UltimaMercancia(CartaPorteMercanciasMercanciaDocumentacionAduanera docAdu)
        {
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            if (CartaPorteDocument.Mercancias == null) { throw new Exception(string.Format("Mercancía no esta inicializada")); }
            // All three conditions share one message: no array, an empty array, or a null last
            // entry.
            if (CartaPorteDocument.Mercancias.Mercancia == null || CartaPorteDocument.Mercancias.Mercancia.Length == 0
                || CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1] == null)
            { throw new Exception(string.Format("Mercancía no esta inicializada")); }
            // The last index is read again on every line, so each call targets whichever entry is
            // last at that moment.
            CartaPorteMercanciasMercanciaDocumentacionAduanera[] temp = CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1].DocumentacionAduanera;
            int tam = (temp != null) ? temp.Length + 1 : 1;
            Array.Resize(ref temp, tam);
            temp[tam - 1] = docAdu;
            // Writing back is required because Array.Resize replaced the array referenced by temp.
            CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1].DocumentacionAduanera = temp;
        }

        /// <summary>
        /// Adds an identification guide to the last appended mercancia. PesoGuiaIdentificacion is
        /// required and is stored as given.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia(
            string pNumeroGuiaIdentificacion,
            string pDescripGuiaIdentificacion,
            decimal pPesoGuiaIdentificacion)
        {
            CartaPorteMercanciasMercanciaGuiasIdentificacion infoGuiaIden =
            new CartaPorteMercanciasMercanciaGuiasIdentificacion()
            {
                NumeroGuiaIdentificacion = NormalizarTexto(pNumeroGuiaIdentificacion),
                DescripGuiaIdentificacion = NormalizarTexto(pDescripGuiaIdentificacion),
                PesoGuiaIdentificacion = pPesoGuiaIdentificacion,
            };
            CP31_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia(infoGuiaIden);
        }

        /// <summary>
        /// Public, unlike the customs-document overload, so callers can append a guide object they
        /// built themselves without NormalizarTexto.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia(
            CartaPorteMercanciasMercanciaGuiasIdentificacion infoGuia)
        {
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            if (CartaPorteDocument.Mercancias == null) { throw new Exception(string.Format("Mercancía no esta inicializada")); }
            // Fails until at least one mercancia exists and the last one is not null.
            if (CartaPorteDocument.Mercancias.Mercancia == null || CartaPorteDocument.Mercancias.Mercancia.Length == 0
                || CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1] == null)
            { throw new Exception(string.Format("Mercancía no esta inicializada")); }
            CartaPorteMercanciasMercanciaGuiasIdentificacion[] temp = CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1].GuiasIdentificacion;
            int tam = (temp != null) ? temp.Length + 1 : 1;
            Array.Resize(ref temp, tam);
            temp[tam - 1] = infoGuia;
            // Writing back is required because Array.Resize replaced the array referenced by temp.
            CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1].GuiasIdentificacion = temp;
        }


        /// <summary>
        /// Records what quantity of the last appended mercancia moves between two IDs.
        /// CvesTransporteSpecified comes from the raw pCvesTransporte.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(
            decimal pCantidad,
            string pIDOrigen,
            string pIDDestino,
            string pCvesTransporte)
        {
            CartaPorteMercanciasMercanciaCantidadTransporta cantTransp =
            new CartaPorteMercanciasMercanciaCantidadTransporta()
            {
                Cantidad = pCantidad,
                IDOrigen = NormalizarTexto(pIDOrigen),
                IDDestino = NormalizarTexto(pIDDestino),
                CvesTransporte = NormalizarTexto(pCvesTransporte),
                CvesTransporteSpecified = (!string.IsNullOrEmpty(pCvesTransporte))
            };
            CP31_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(cantTransp);
        }

        /// <summary>
        /// Needs the same call order as the other _UltimaMercancia methods: define the root, set
        /// Mercancias, then append a mercancia.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(
            CartaPorteMercanciasMercanciaCantidadTransporta cantTransp)
        {
            if (CartaPorteDocument == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            if (CartaPorteDocument.Mercancias == null) { throw new Exception(string.Format("Mercancía no esta inicializada")); }
            if (CartaPorteDocument.Mercancias.Mercancia == null || CartaPorteDocument.Mercancias.Mercancia.Length == 0
                || CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1] == null)
            { throw new Exception(string.Format("Mercancía no esta inicializada")); }
            // Example: after two earlier calls for the same mercancia, tam is 3 and the new entry
            // lands at index 2.
            CartaPorteMercanciasMercanciaCantidadTransporta[] temp = CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1].CantidadTransporta;
            int tam = (temp != null) ? temp.Length + 1 : 1;
            Array.Resize(ref temp, tam);
            temp[tam - 1] = cantTransp;
            // Writing back is required because Array.Resize replaced the array referenced by temp.
            CartaPorteDocument.Mercancias.Mercancia[CartaPorteDocument.Mercancias.Mercancia.Length - 1].CantidadTransporta = temp;
        }
    }
}
