using System;
using App.Documents;
using MiteRia.Returns;

namespace MiteRia.Complementos
{
    public sealed partial class Complemento
    {
        /// <summary>
        /// Starts a new Carta Porte 3.0 complement, replacing any earlier one. The other CP30_
        /// methods require this call first.
        /// </summary>
        public void CP30_Define_CartaPorte(string IdCCP, string TranspInternac)
        {
            CartaPorte = new cartaporte30.CartaPorte();
            CartaPorte.Version = "3.0";
            CartaPorte.IdCCP = NullIfEmpty(IdCCP);
            CartaPorte.TranspInternac = NullIfEmpty(TranspInternac);
        }

        /// <summary>
        /// Appends a location and returns its zero-based index, which
        /// CP30_SET_CartaPorte_Ubicacion_Domicilio takes.
        /// </summary>
        public int CP30_ADD_CartaPorte_Ubicacion(cartaporte30.CartaPorteUbicacion ubicacion)
        {
            if (CartaPorte == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }
            if (ubicacion == null) { throw new ArgumentNullException("ubicacion", "No puede ser nulo."); }
            cartaporte30.CartaPorteUbicacion[] temp = CartaPorte.Ubicaciones;
            int tam = (temp == null) ? 1 : temp.Length + 1;
            Array.Resize(ref temp, tam);
            temp[tam - 1] = ubicacion;
            CartaPorte.Ubicaciones = temp;
            return tam - 1;
        }

        /// <summary>
        /// Requires CP30_Define_CartaPorte to have run first. A serialization failure comes back in
        /// ErrorDetalle with IsXmlComplementoCreated set to false.
        /// </summary>
        public ReturnXmlComplemento CP30_generaComplemento()
        {
            if (CartaPorte == null) { throw new Exception(string.Format("CartaPorte no esta inicializado")); }

            return generaComplemento(CartaPorte, "cartaporte30", "http://www.sat.gob.mx/CartaPorte30", typeof(cartaporte30.CartaPorte));
        }

        /// <summary>
        /// Establece los datos del domicilio de una de las ubicaciones
        /// </summary>
        /// <param name="indexUbicacion">Indice o ubicación a la que se le agregará el domicilio</param>
        /// <param name="domic">Información del domicilio</param>
        public void CP30_SET_CartaPorte_Ubicacion_Domicilio(int indexUbicacion, CartaPorte10_Domicilio domic)
        {
            // Checked first, so a missing complement is reported before the stop index is
            // examined.
            if (CartaPorte == null)
                throw new Exception(string.Format(StringResources.GetString(60511), ""));

            cartaporte30.CartaPorteUbicacion[] ubicaciones = CartaPorte.Ubicaciones;
            // Valid indexes run from 0 to Length - 1. A missing array, an out-of-range index and
            // an empty slot all raise the same message, which carries the index that was asked
            // for.
            if (ubicaciones == null || indexUbicacion < 0 || indexUbicacion > ubicaciones.Length - 1 || ubicaciones[indexUbicacion] == null)
                throw new Exception(string.Format(StringResources.GetString(59469), indexUbicacion));

            cartaporte30.CartaPorteUbicacion ubicacion = CartaPorte.Ubicaciones[indexUbicacion];
            cartaporte30.CartaPorteUbicacionDomicilio domicilio = new cartaporte30.CartaPorteUbicacionDomicilio();
            // If domic is null, a NullReferenceException is thrown at this first field read,
            // before the stop is modified.
            domicilio.Calle = NullIfEmpty(domic.Calle);
            domicilio.NumeroExterior = NullIfEmpty(domic.NumeroExterior);
            domicilio.NumeroInterior = NullIfEmpty(domic.NumeroInterior);
            domicilio.Colonia = NullIfEmpty(domic.Colonia);
            domicilio.Localidad = NullIfEmpty(domic.Localidad);
            domicilio.Referencia = NullIfEmpty(domic.Referencia);
            domicilio.Municipio = NullIfEmpty(domic.Municipio);
            domicilio.Estado = NullIfEmpty(domic.Estado);
            domicilio.Pais = NullIfEmpty(domic.Pais);
            domicilio.CodigoPostal = NullIfEmpty(domic.CodigoPostal);
            // Assigning a new object replaces any address already set on this stop, so a second
            // call overwrites it rather than merging with it.
            ubicacion.Domicilio = domicilio;
        }

        /// <summary>
        /// Establece la información general de la mercancía que se transportará.
        /// </summary>
        /// <param name="PesoBrutoTotal">Total del peso en KGS de la mercancía</param>
        /// <param name="UnidadPeso">Unidad de medida utilizada para peso en mercancías </param>
        /// <param name="PesoNetoTotal">Total del peso en KGS de la mercancía</param>
        /// <param name="NumTotalMercancias">Número total de unidades de una misma mercancía. 
        /// Debe registrar la cantidad total de unidades para una misma mercancía, es decir que si tiene 3 unidades de la mercancía 'A' y 5 de la mercancía 'B', el nodo principal contiene un total de 8 mercancías en total.</param>
        /// <param name="CargoPorTasacion">Costo por transporte de mercancía</param>
        /// <param name="LogisticaInversaRecoleccionDevolucion">Se utiliza únicamente en caso de devolución o recolección de bienes a fin de poder retornarlos a su origen</param>
        public void CP30_SET_CartaPorte_Mercancias(decimal PesoBrutoTotal, string UnidadPeso, decimal? PesoNetoTotal, int NumTotalMercancias, decimal? CargoPorTasacion, string LogisticaInversaRecoleccionDevolucion)
        {
            // The complement must already exist, because this method only fills its Mercancias
            // node.
            if (CartaPorte == null)
                throw new Exception(string.Format(StringResources.GetString(60511), ""));

            cartaporte30.CartaPorteMercancias mercancias = new cartaporte30.CartaPorteMercancias();
            mercancias.PesoBrutoTotal = PesoBrutoTotal;
            mercancias.UnidadPeso = NullIfEmpty(UnidadPeso);
            // Each optional number travels with a matching Specified flag. Under the XmlSerializer
            // convention, the value is written only while the flag is true. The zero here is a
            // placeholder that stays out of the XML when no net weight is given.
            mercancias.PesoNetoTotal = PesoNetoTotal.HasValue ? PesoNetoTotal.Value : new decimal(0);
            mercancias.PesoNetoTotalSpecified = PesoNetoTotal.HasValue;
            // Stored as given, and nothing here sums the items added later. The caller keeps this
            // total in line with them: 3 units of one good plus 5 of another gives 8.
            mercancias.NumTotalMercancias = NumTotalMercancias;
            mercancias.CargoPorTasacion = CargoPorTasacion.HasValue ? CargoPorTasacion.Value : new decimal(0);
            mercancias.CargoPorTasacionSpecified = CargoPorTasacion.HasValue;
            mercancias.LogisticaInversaRecoleccionDevolucion = NullIfEmpty(LogisticaInversaRecoleccionDevolucion);
            // The flag is computed from the raw argument, so both null and an empty string leave
            // the attribute out.
            mercancias.LogisticaInversaRecoleccionDevolucionSpecified = !string.IsNullOrEmpty(LogisticaInversaRecoleccionDevolucion);
            // This replaces the whole Mercancias node, so goods added under an earlier node are no
            // longer reachable from CartaPorte. Call this before adding goods, because the add
            // methods throw while Mercancias is null.
            CartaPorte.Mercancias = mercancias;
        }

        /// <summary>
        /// Mercancía o producto que se transportará de un lugar a otro.
        /// </summary>
        /// <param name="BienesTransp">Indica si se transportarán materiales y residuos peligrosos</param> 
        /// <param name="ClaveSTCC">Catálago de CP: Cuando BienesTransp sea materiales peligrosos, es OPCIONAL. De lo contrario NO SE LLENA</param>
        /// <param name="Descripcion">Descripción de la mercancía a ser transportada</param>
        /// <param name="Cantidad">Número de mercancía ó unidad. (Debe ser un número entero mayor a cero)</param>
        /// <param name="ClaveUnidad">Clave del catálogo c_ClaveUnidad</param>
        /// <param name="Unidad">El nombre o descripción de la clave de la unidad (nombre establecido por el productor) </param>
        /// <param name="Dimensiones">Las medidas de la mercancía. Ej.: 1/0.98/763</param>
        /// <param name="MaterialPeligroso">Indica si se transportará materiales y residuos peligrosos </param>
        /// <param name="CveMaterialPeligroso">REQUERIDO únicamente en caso de Material peligroso </param>
        /// <param name="Embalaje">REQUERIDO únicamente en caso de MaterialPeligroso
        /// 4G - Caja (fibra)
        /// 4A - Caja (acero) 
        /// 4C - Caja (maderas natural) 
        /// 2F – Bidones (madera contrachapada)
        /// 1AH - Tambores de metal con tapas lineas fijas </param>
        /// <param name="DescripEmbalaje">CP: Tipo_de_Embalaje
        /// Ej.: Caja de Acero, etc</param>
        /// <param name="SectorCOFEPRIS">CP: CatSectorCOFEPRIS. Descripción del catálogo</param>
        /// <param name="NombreIngredienteActivo">CP: CatIngredienteActivoCOFEPRIS. Descripción del catálogo. REQUERIDO SOLO EN CASO DE SectorCOFEPRIS = “A”. De lo contrario NO SE LLENA</param>
        /// <param name="NomQuimico">CP: CatNomQuimicoCOFEPRIS. Descripción del catálogo. REQUERIDO SOLO EN CASO DE SectorCOFEPRIS= “A”. De lo contrario NO SE LLENA</param>
        /// <param name="DenominacionGenericaProd">En caso de que el envío sea de productos medicinales o peligrosos debe indicar el nombre técnico de éstos, años anteriores se ocupaba para productos farmacéuticos, a partir de este año se incluyen los peligrosos. 
        /// Ej.: Nombre técnico de un medicamento impreso en su empaquetado y/o frasco</param>
        /// <param name="DenominacionDistintivaProd">Nombre distintivo para seleccionar el producto requerido. REQUERIDO SOLAMENTE CUANDO ES PRODUCTO FARMACEÚTICO </param>
        /// <param name="Fabricante">Laboratorio que fabrica el(los) producto(s) farmacéutico(s). REQUERIDO SOLAMENTE CUANDO ES PRODUCTO FARMACEUTICO</param>
        /// <param name="FechaCaducidad">Fecha de caducidad registrada en el empaquetado del producto. REQUERIDO SOLAMENTE CUANDO ES PRODUCTO FARMACEÚTICO</param>
        /// <param name="LoteMedicamento">Número de lote registrado en el empaquetado del producto. REQUERIDO SOLAMENTE CUANDO ES PRODUCTO FARMACEUTICO</param>
        /// <param name="FormaFarmaceutica">Forma farmacéutica. REQUERIDO SOLAMENTE CUANDO ES PRODUCTO FARMACÉUTICO. Ej.: Tabletas, etc</param>
        /// <param name="CondicionesEspTransp">Condiciones especiales para el transporte del producto farmacéutico, de las especificadas por el fabricante en el empaquetado del producto: Refrigeración si, refrigeración no, congelación si,... REQUERIDO SOLAMENTE CUANDO ES PRODUCTO FARMACÉUTICO</param>
        /// <param name="RegistroSanitarioFolioAutorizacion">Registro sanitario del producto farmacéutico o del producto peligroso liberado por COFEPRIS. REQUERIDO SOLAMENTE CUANDO ES PRODUCTO FARMACÉUTICO O PELIGROSO</param>
        /// <param name="PermisoImportacion">Número de autorización de importación concedido por la COFEPRIS cuando la mercancía es de la partida arancelaria 38</param>
        /// <param name="FolioImpoVUCEM">Folio autorización de importación CIITEV de Plaguicidas y Nutrientes Vegetales VUCEM</param>
        /// <param name="NumCAS">Número de Registro Químico asignado por el Chemical Abstract System. REQUERIDO SOLAMENTE CUANDO ES PRODUCTO PELIGROSO</param>
        /// <param name="RazonSocialEmpImp">Razón Social de la empresa importadora del producto farmacéutico o peligroso</param>
        /// <param name="NumRegSanPlagCOFEPRIS">Número de Registro Sanitario, Plaguicida, Fertilizante de la empresa peligrosa o farmacéutica, con relación a Mercancíasde SectorCOFEPRIS = ‘A’ y NomQuimico</param>
        /// <param name="DatosFabricante">Domicilio completo del fabricante de producto peligroso o farmacéutico, con relación a Mercancíasde SectorCOFEPRIS = ‘A’ y NomQuimico</param>
        /// <param name="DatosFormulador">Domicilio completo del formulador del producto peligroso o farmacéutico, con relación a Mercancíasde SectorCOFEPRIS = ‘A’ y NomQuimico</param>
        /// <param name="DatosMaquilador">Domicilio completo del maquilador del producto peligroso o farmacéutico, con relación a Mercancíasde SectorCOFEPRIS = ‘A’ y NomQuimico</param>
        /// <param name="UsoAutorizado">Uso autorizado de producto p /prod. Farm - Uso del producto peligroso o farmacèutico</param>
        /// <param name="PesoEnKg">Peso de la mercancía en kilogramos</param>
        /// <param name="ValorMercancia">Valor declarado de la mercancía</param>
        /// <param name="Moneda">Catálogo de monedas Banxico. DEBE CORRESPONDER CON EL CATÁLOGO, caracteres tipo texto</param>
        /// <param name="FraccionArancelaria">Serie de 8 digitos de la fracción arancelaria válida. Solo requerida si ValorMercancia > 0</param>
        /// <param name="UUIDComercioExt">UUID de la factura de exportación ó UUID del acuse de envío de factura de exportación</param>
        /// <param name="TipoMateria">[01=Urea / 02=Potasa / 03=Fosfatos=Fosfato Diamónico] REQUERIDO SOLO EN CASO DE ClaveProductoServicioCP= "15101514"</param>
        /// <param name="DescripcionMateria">REQUERIDO SOLO EN CASO DE TipoMateria = 03</param>
        public int CP30_ADD_CartaPorte_Mercancias_Mercancia(string BienesTransp, string ClaveSTCC, string Descripcion, decimal Cantidad, string ClaveUnidad, string Unidad, string Dimensiones, string MaterialPeligroso, string CveMaterialPeligroso, string Embalaje, string DescripEmbalaje, string SectorCOFEPRIS, string NombreIngredienteActivo, string NomQuimico, string DenominacionGenericaProd, string DenominacionDistintivaProd, string Fabricante, DateTime? FechaCaducidad, string LoteMedicamento, string FormaFarmaceutica, string CondicionesEspTransp, string RegistroSanitarioFolioAutorizacion, string PermisoImportacion, string FolioImpoVUCEM, string NumCAS, string RazonSocialEmpImp, string NumRegSanPlagCOFEPRIS, string DatosFabricante, string DatosFormulador, string DatosMaquilador, string UsoAutorizado, decimal PesoEnKg, decimal? ValorMercancia, string Moneda, string FraccionArancelaria, string UUIDComercioExt, string TipoMateria, string DescripcionMateria)
        {
            cartaporte30.CartaPorteMercanciasMercancia mercancia = new cartaporte30.CartaPorteMercanciasMercancia();
            mercancia.BienesTransp = NullIfEmpty(BienesTransp);
            mercancia.ClaveSTCC = NullIfEmpty(ClaveSTCC);
            mercancia.Descripcion = NullIfEmpty(Descripcion);
            // Cantidad is stored as passed.
            mercancia.Cantidad = Cantidad;
            mercancia.ClaveUnidad = NullIfEmpty(ClaveUnidad);
            mercancia.Unidad = NullIfEmpty(Unidad);
            mercancia.Dimensiones = NullIfEmpty(Dimensiones);
            mercancia.MaterialPeligroso = NullIfEmpty(MaterialPeligroso);
            // Each flag below is derived from the raw argument with IsNullOrEmpty, so null and
            // empty strings both leave that attribute out.
            mercancia.MaterialPeligrosoSpecified = !string.IsNullOrEmpty(MaterialPeligroso);
            mercancia.CveMaterialPeligroso = NullIfEmpty(CveMaterialPeligroso);
            mercancia.CveMaterialPeligrosoSpecified = !string.IsNullOrEmpty(CveMaterialPeligroso);
            mercancia.Embalaje = NullIfEmpty(Embalaje);
            mercancia.EmbalajeSpecified = !string.IsNullOrEmpty(Embalaje);
            mercancia.DescripEmbalaje = NullIfEmpty(DescripEmbalaje);
            mercancia.SectorCOFEPRIS = NullIfEmpty(SectorCOFEPRIS);
            mercancia.SectorCOFEPRISSpecified = !string.IsNullOrEmpty(SectorCOFEPRIS);
            mercancia.NombreIngredienteActivo = NullIfEmpty(NombreIngredienteActivo);
            mercancia.NomQuimico = NullIfEmpty(NomQuimico);
            mercancia.DenominacionGenericaProd = NullIfEmpty(DenominacionGenericaProd);
            mercancia.DenominacionDistintivaProd = NullIfEmpty(DenominacionDistintivaProd);
            mercancia.Fabricante = NullIfEmpty(Fabricante);
            // The flag is set here, but the date itself is assigned only at the end and only when
            // it has a value. With no date, the property keeps its default and the false flag
            // keeps it out.
            mercancia.FechaCaducidadSpecified = FechaCaducidad.HasValue;
            mercancia.LoteMedicamento = NullIfEmpty(LoteMedicamento);
            mercancia.FormaFarmaceutica = NullIfEmpty(FormaFarmaceutica);
            mercancia.CondicionesEspTransp = NullIfEmpty(CondicionesEspTransp);
            mercancia.CondicionesEspTranspSpecified = !string.IsNullOrEmpty(CondicionesEspTransp);
            mercancia.RegistroSanitarioFolioAutorizacion = NullIfEmpty(RegistroSanitarioFolioAutorizacion);
            mercancia.PermisoImportacion = NullIfEmpty(PermisoImportacion);
            mercancia.FolioImpoVUCEM = NullIfEmpty(FolioImpoVUCEM);
            mercancia.NumCAS = NullIfEmpty(NumCAS);
            mercancia.RazonSocialEmpImp = NullIfEmpty(RazonSocialEmpImp);
            mercancia.NumRegSanPlagCOFEPRIS = NullIfEmpty(NumRegSanPlagCOFEPRIS);
            mercancia.DatosFabricante = NullIfEmpty(DatosFabricante);
            mercancia.DatosFormulador = NullIfEmpty(DatosFormulador);
            mercancia.DatosMaquilador = NullIfEmpty(DatosMaquilador);
            mercancia.UsoAutorizado = NullIfEmpty(UsoAutorizado);
            // The weight is required here and is always set, including when it is zero.
            mercancia.PesoEnKg = PesoEnKg;
            // Zero is a placeholder when no value is given. ValorMercanciaSpecified keeps it out
            // of the output.
            mercancia.ValorMercancia = ValorMercancia.HasValue ? ValorMercancia.Value : new decimal(0);
            mercancia.ValorMercanciaSpecified = ValorMercancia.HasValue;
            mercancia.Moneda = NullIfEmpty(Moneda);
            mercancia.MonedaSpecified = !string.IsNullOrEmpty(Moneda);
            mercancia.FraccionArancelaria = NullIfEmpty(FraccionArancelaria);
            mercancia.FraccionArancelariaSpecified = !string.IsNullOrEmpty(FraccionArancelaria);
            mercancia.UUIDComercioExt = NullIfEmpty(UUIDComercioExt);
            mercancia.TipoMateria = NullIfEmpty(TipoMateria);
            mercancia.TipoMateriaSpecified = !string.IsNullOrEmpty(TipoMateria);
            mercancia.DescripcionMateria = NullIfEmpty(DescripcionMateria);
            if (FechaCaducidad.HasValue)
                mercancia.FechaCaducidad = FechaCaducidad.Value;
            // The item is fully built before the shared overload runs its checks. A missing
            // complement or Mercancias node therefore throws without attaching anything.
            return CP30_ADD_CartaPorte_Mercancias_Mercancia(mercancia);
        }

        /// <summary>
        /// Mercancía o producto que se transportará de un lugar a otro.
        /// </summary>
        /// <param name="mercancia">Información de la mercancía</param>
        public int CP30_ADD_CartaPorte_Mercancias_Mercancia(cartaporte30.CartaPorteMercanciasMercancia mercancia)
        {
            if (CartaPorte == null)
                throw new Exception(string.Format(StringResources.GetString(60511), ""));
            // Goods can only be added after CP30_SET_CartaPorte_Mercancias has created the node.
            if (CartaPorte.Mercancias == null)
                throw new Exception(StringResources.GetString(9036));

            cartaporte30.CartaPorteMercanciasMercancia[] lista = CartaPorte.Mercancias.Mercancia;
            // With two items already present, total is 3, so the new item lands in slot 2 and 2 is
            // returned as its zero-based index.
            int total = lista != null ? lista.Length + 1 : 1;
            // Array.Resize allocates a new array one slot longer and copies the existing items
            // into it. When lista is null it creates a one-element array instead. Because the
            // result is a new array, it has to be stored back into Mercancias.Mercancia below, or
            // the added item is lost.
            Array.Resize<cartaporte30.CartaPorteMercanciasMercancia>(ref lista, total);
            lista[total - 1] = mercancia;
            CartaPorte.Mercancias.Mercancia = lista;
            // Callers may keep this index to refer to the item, but the ..._UltimaMercancia
            // methods do not take it and always act on the last slot.
            return total - 1;
        }

        /// <summary>
        /// Documentación aduanera de la ultima Mercancia
        /// </summary>
        /// <param name="TipoDocumento">Tipo de documento con el que se soporta la operación aduanera</param>
        /// <param name="NumPedimento">Identificador o número con el cuál el agente aduanal tramita el pedimento de importación o exportación</param>
        /// <param name="IdentDocAduanero">Número identificador de operaciones duales (aduanal y en carta porte)</param>
        /// <param name="RFCImpo">RFC de la persona a nombre de quien ampara la factura de importación</param>
        public void CP30_ADD_CartaPorte_Mercancias_mercancia_DocumentacionAduanera_UltimaMercancia(string TipoDocumento, string NumPedimento, string IdentDocAduanero, string RFCImpo)
        {
            cartaporte30.CartaPorteMercanciasMercanciaDocumentacionAduanera documentacion = new cartaporte30.CartaPorteMercanciasMercanciaDocumentacionAduanera();
            documentacion.TipoDocumento = NullIfEmpty(TipoDocumento);
            documentacion.NumPedimento = NullIfEmpty(NumPedimento);
            documentacion.IdentDocAduanero = NullIfEmpty(IdentDocAduanero);
            documentacion.RFCImpo = NullIfEmpty(RFCImpo);
            // The documentation is built from the four strings and then appended to the last item,
            // which throws when there is no item yet.
            AppendDocumentacionAduanera(documentacion);
        }

        /// <summary>
        /// Documentación aduanera de la ultima Mercancia
        /// </summary>
        /// <param name="documentacion">Información de la documentación aduanera</param>
        private void AppendDocumentacionAduanera(cartaporte30.CartaPorteMercanciasMercanciaDocumentacionAduanera documentacion)
        {
            // Customs documents, guides and transported quantities always attach to whatever item
            // sits at the end of the Mercancia array. They must therefore be added right after
            // their item and before the next call to CP30_ADD_CartaPorte_Mercancias_Mercancia.
            cartaporte30.CartaPorteMercanciasMercancia ultima = GetUltimaMercancia(9159);

            // The new entry is appended rather than replacing earlier ones, so one item can carry
            // several customs documents.
            cartaporte30.CartaPorteMercanciasMercanciaDocumentacionAduanera[] lista = ultima.DocumentacionAduanera;
            int total = lista != null ? lista.Length + 1 : 1;
            // This follows the same resize-and-store-back pattern as the goods list. The
            // reassignment below is what keeps the new document.
            Array.Resize<cartaporte30.CartaPorteMercanciasMercanciaDocumentacionAduanera>(ref lista, total);
            lista[total - 1] = documentacion;
            ultima.DocumentacionAduanera = lista;
        }

        /// <summary>
        /// Guías de identificación para bienes o residuos peligrosos o patógenos de la última mercancía
        /// </summary>
        /// <param name="pNumeroGuiaIdentificacion">Alfanúmerico, Cuando MaterialPeligroso = “Sí” , CveMaterialPeligroso ≠ “INT1” , CveMaterialPeligroso ≠ “NCH3” y CveMaterialPeligroso ≠ “NCH2” , de lo contrario es opcional</param>
        /// <param name="pDescripGuiaIdentificacion">Alfanúmerico, Cuando el registro de MaterialPeligroso = “Sí” y CveMaterialPeligroso ≠ “INT1” de lo contrario es opcional. El CP Tipo_de_Embalaje, cuando CveMaterialPeligroso = OTROS</param>
        /// <param name="pPesoGuiaIdentificacion">Numérico con hasta 3 enteros y hasta 6 decimales, cuando el registro MaterialPeligroso = “Sí” y CveMaterialPeligroso ≠ “INT1” y CveMaterialPeligroso≠ “NCH3” y CveMaterialPeligroso≠ “NCH2”, de lo contrario es opcional</param>
        public void CP30_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia(string pNumeroGuiaIdentificacion, string pDescripGuiaIdentificacion, decimal pPesoGuiaIdentificacion)
        {
            cartaporte30.CartaPorteMercanciasMercanciaGuiasIdentificacion guia = new cartaporte30.CartaPorteMercanciasMercanciaGuiasIdentificacion();
            guia.NumeroGuiaIdentificacion = NullIfEmpty(pNumeroGuiaIdentificacion);
            guia.DescripGuiaIdentificacion = NullIfEmpty(pDescripGuiaIdentificacion);
            // The weight is a plain decimal with no Specified flag, so it is always set, including
            // when it is zero.
            guia.PesoGuiaIdentificacion = pPesoGuiaIdentificacion;
            // This delegates to the overload that appends the guide to the last item, so the same
            // preconditions apply.
            CP30_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia(guia);
        }

        /// <summary>
        /// Guías de identificación para bienes o residuos peligrosos o patógenos de la última mercancía
        /// </summary>
        /// <param name="infoGuia">Información de la guia de identificación sobre bienes y residuos peligrosos o patógenos</param>
        public void CP30_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia(cartaporte30.CartaPorteMercanciasMercanciaGuiasIdentificacion infoGuia)
        {
            cartaporte30.CartaPorteMercanciasMercancia ultima = GetUltimaMercancia(9159);

            // The guide is appended, so one item can carry several guides.
            cartaporte30.CartaPorteMercanciasMercanciaGuiasIdentificacion[] lista = ultima.GuiasIdentificacion;
            int total = lista != null ? lista.Length + 1 : 1;
            // Resize returns a new array, and it must be stored back on the item for the guide to
            // stay.
            Array.Resize<cartaporte30.CartaPorteMercanciasMercanciaGuiasIdentificacion>(ref lista, total);
            lista[total - 1] = infoGuia;
            ultima.GuiasIdentificacion = lista;
        }

        /// <summary>
        /// Detalle de la cantidad de transporte de una mercancía
        /// </summary>
        /// <param name="pCantidad">Cantidad de mercancía en el transporte</param>
        /// <param name="pIDOrigen">ID Origen</param>
        /// <param name="pIDDestino">ID Destino</param>
        /// <param name="pCvesTransporte">Claves de Tipo de Transporte. REQUERIDO CUANDO ES PRODUCTO FARMACÉUTICO</param>
        public void CP30_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(decimal pCantidad, string pIDOrigen, string pIDDestino, string pCvesTransporte)
        {
            cartaporte30.CartaPorteMercanciasMercanciaCantidadTransporta cantidad = new cartaporte30.CartaPorteMercanciasMercanciaCantidadTransporta();
            // The quantity is stored as given, with no comparison against the item's Cantidad.
            cantidad.Cantidad = pCantidad;
            cantidad.IDOrigen = NullIfEmpty(pIDOrigen);
            cantidad.IDDestino = NullIfEmpty(pIDDestino);
            cantidad.CvesTransporte = NullIfEmpty(pCvesTransporte);
            // Only CvesTransporte has a flag. The origin and destination IDs and the quantity are
            // set on every call.
            cantidad.CvesTransporteSpecified = !string.IsNullOrEmpty(pCvesTransporte);
            // This delegates to the overload that appends the quantity to the last item, so the
            // same preconditions apply.
            CP30_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(cantidad);
        }

        /// <summary>
        /// Detalle de la cantidad de transporte de una mercancía
        /// </summary>
        /// <param name="cantTransp">Información de la cantidda de transporte sobre bienes y residuos peligrosos o patógenos</param>
        public void CP30_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(cartaporte30.CartaPorteMercanciasMercanciaCantidadTransporta cantTransp)
        {
            cartaporte30.CartaPorteMercanciasMercancia ultima = GetUltimaMercancia(9159);

            // The quantity is appended, so one item can list several origin and destination legs.
            cartaporte30.CartaPorteMercanciasMercanciaCantidadTransporta[] lista = ultima.CantidadTransporta;
            int total = lista != null ? lista.Length + 1 : 1;
            // Resize returns a new array, and it must be stored back on the item for the entry to
            // stay.
            Array.Resize<cartaporte30.CartaPorteMercanciasMercanciaCantidadTransporta>(ref lista, total);
            lista[total - 1] = cantTransp;
            ultima.CantidadTransporta = lista;
        }

        /// <summary>
        /// Información detallada de las mercancías que se transportarán
        /// </summary>
        /// <param name="pUnidadPesoMerc">Peso Mercancía KG / TON</param>
        /// <param name="pPesoBruto">Peso Bruto (considerando basura o desperdicio)</param>
        /// <param name="pPesoNeto">Peso Neto. DEBE SER INFERIOR AL PESO BRUTO</param>
        /// <param name="pPesoTara">Material de empaquetado. DEBE SER INFERIOR AL PESO NETO</param>
        /// <param name="pNumPiezas">Número de piezas</param>
        public void CP30_SET_CartaPorte_Mercancias_Mercancia_DetalleMercancia_UltimaMercancia(string pUnidadPesoMerc, decimal pPesoBruto, decimal pPesoNeto, decimal pPesoTara, int? pNumPiezas)
        {
            if (CartaPorte == null)
                throw new Exception(string.Format(StringResources.GetString(60511), ""));
            if (CartaPorte.Mercancias == null)
                throw new Exception(string.Format(StringResources.GetString(60725), ""));

            cartaporte30.CartaPorteMercanciasMercancia[] lista = CartaPorte.Mercancias.Mercancia;
            // This applies the same last-item rule as GetUltimaMercancia, checked inline here with
            // its own messages.
            if (lista == null || lista.Length == 0 || lista[lista.Length - 1] == null)
                throw new Exception(StringResources.GetString(59851));

            cartaporte30.CartaPorteMercanciasMercancia ultima = lista[lista.Length - 1];
            cartaporte30.CartaPorteMercanciasMercanciaDetalleMercancia detalle = new cartaporte30.CartaPorteMercanciasMercanciaDetalleMercancia();
            detalle.UnidadPesoMerc = NullIfEmpty(pUnidadPesoMerc);
            detalle.PesoBruto = pPesoBruto;
            detalle.PesoNeto = pPesoNeto;
            detalle.PesoTara = pPesoTara;
            // Zero is a placeholder. NumPiezasSpecified stays false when no piece count is given,
            // so the zero is not written.
            detalle.NumPiezas = pNumPiezas.HasValue ? pNumPiezas.Value : 0;
            detalle.NumPiezasSpecified = pNumPiezas.HasValue;
            // Each item holds one detail. A second call replaces the previous detail instead of
            // appending, unlike the documents, guides and quantities.
            ultima.DetalleMercancia = detalle;
        }

        /// <summary>
        /// Obtiene la última mercancía agregada, validando que exista el complemento y el nodo de mercancías
        /// </summary>
        /// <param name="mensajeSinMercancia">Clave del mensaje a usar cuando no hay una última mercancía</param>
        private cartaporte30.CartaPorteMercanciasMercancia GetUltimaMercancia(int mensajeSinMercancia)
        {
            // mensajeSinMercancia only changes the message for the missing-item case. The
            // complement and Mercancias checks keep fixed messages.
            if (CartaPorte == null)
                throw new Exception(string.Format(StringResources.GetString(60511), ""));
            if (CartaPorte.Mercancias == null)
                throw new Exception(StringResources.GetString(9036));

            cartaporte30.CartaPorteMercanciasMercancia[] lista = CartaPorte.Mercancias.Mercancia;
            // A missing array, an empty array or a null last slot all throw. The result is
            // therefore never null, and callers dereference it without checking.
            if (lista == null || lista.Length == 0 || lista[lista.Length - 1] == null)
                throw new Exception(StringResources.GetString(mensajeSinMercancia));

            return lista[lista.Length - 1];
        }
    }
}
