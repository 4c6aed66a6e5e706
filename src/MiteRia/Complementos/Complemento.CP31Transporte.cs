using System;
using MiteRia.Complementos.cartaporte31;
using MySql.Data.MySqlClient;
using System.Xml.Serialization;



namespace MiteRia.Complementos
{
    public sealed partial class Complemento
    {

        /// <summary>
        /// Attaches the cargo detail to the last Mercancia in the array, so it must be called after
        /// that item is added and before the next one is. Any detail already on that item is
        /// replaced.
        /// </summary>
        public void CP31_SET_CartaPorte_Mercancias_Mercancia_DetalleMercancia_UltimaMercancia(string pUnidadPesoMerc, decimal pPesoBruto, decimal pPesoNeto, decimal pPesoTara, int? pNumPiezas)
        {
            // Every method in this file requires CartaPorteDocument and, below it, Mercancias to
            // exist already. None of them creates a missing parent node.
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            // Only the last element is checked. Earlier items may be null or lack detail, and this
            // method never reaches them.
            if (this.CartaPorteDocument.Mercancias.Mercancia == null || this.CartaPorteDocument.Mercancias.Mercancia.Length == 0 || this.CartaPorteDocument.Mercancias.Mercancia[this.CartaPorteDocument.Mercancias.Mercancia.Length - 1] == null)
            {
                throw new Exception("Almenos necesitas relazar la mercancia primero.");
            }
            var lMercanciaActual = this.CartaPorteDocument.Mercancias.Mercancia[this.CartaPorteDocument.Mercancias.Mercancia.Length - 1];

            // A null pNumPiezas stores 0 with NumPiezasSpecified false, so XmlSerializer leaves
            // the attribute out rather than writing a zero count.
            lMercanciaActual.DetalleMercancia = new CartaPorteMercanciasMercanciaDetalleMercancia()
            {
                UnidadPesoMerc = NullIfEmpty(pUnidadPesoMerc),
                PesoBruto = pPesoBruto,
                PesoNeto = pPesoNeto,
                PesoTara = pPesoTara,
                NumPiezas = (pNumPiezas == null ? 0 : pNumPiezas.Value),
                NumPiezasSpecified = pNumPiezas.HasValue,                

            };
        }
        /// <summary>
        /// Mercancias. SET
        /// Mercancia. Autotransporte: (opcional) Este nodo sólo debe registrarse para expresar las mercancías que se transportarán a través de este medio de transporte.
        /// </summary>
        public void CP31_SET_CartaPorte_Mercancias_Autotransporte(string PermSCT, string NumPermisoSCT, string ConfigVehicular, decimal PesoBrutoVehicular, string PlacaVM, int AnioModeloVM)
        {
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }

            // Assigns a new Autotransporte, which discards any Seguros and Remolques set before.
            // Call the Seguros and Remolques methods only after this one.
            this.CartaPorteDocument.Mercancias.Autotransporte = new CartaPorteMercanciasAutotransporte()
            {
                PermSCT = NullIfEmpty(PermSCT),
                NumPermisoSCT = NullIfEmpty(NumPermisoSCT),
            };



            // IdentificacionVehicular is set on the object just created, so it always matches the
            // latest vehicle data passed in.
            this.CartaPorteDocument.Mercancias.Autotransporte.IdentificacionVehicular = new CartaPorteMercanciasAutotransporteIdentificacionVehicular()
            {
                ConfigVehicular = NullIfEmpty(ConfigVehicular),
                PesoBrutoVehicular = PesoBrutoVehicular,
                PlacaVM = NullIfEmpty(PlacaVM),
                AnioModeloVM = AnioModeloVM,
            };


        }

        /// <summary>
        /// Mercancias. SET
        /// Mercancia. Autotransporte. Seguros: (opcional) Este nodo sólo debe registrarse para expresar los datos de los seguros con los que cuenta el transporte.
        /// </summary>
        public void CP31_SET_CartaPorte_Mercancias_Autotransporte_Seguros(string AseguraRespCivil, string PolizaRespCivil, string AseguraMedAmbiente, string PolizaMedAmbiente, string AseguraCarga, string PolizaCarga, decimal? PrimaSeguro)
        {
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }

            if (this.CartaPorteDocument.Mercancias.Autotransporte == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Autotransporte en mercancías.");
            }

            // Replaces any earlier Seguros as a whole. A null PrimaSeguro stores 0 with
            // PrimaSeguroSpecified false, so the attribute is omitted.
            this.CartaPorteDocument.Mercancias.Autotransporte.Seguros = new CartaPorteMercanciasAutotransporteSeguros()
            {
                AseguraRespCivil = NullIfEmpty(AseguraRespCivil),
                PolizaRespCivil = NullIfEmpty(PolizaRespCivil),
                AseguraMedAmbiente = NullIfEmpty(AseguraMedAmbiente),
                PolizaMedAmbiente = NullIfEmpty(PolizaMedAmbiente),

                AseguraCarga = NullIfEmpty(AseguraCarga),
                PolizaCarga = NullIfEmpty(PolizaCarga),
                PrimaSeguro = PrimaSeguro == null ? 0 : PrimaSeguro.Value,
                PrimaSeguroSpecified = PrimaSeguro.HasValue,
            };

        }
        /// <summary>
        /// Mercancias. SET
        /// Mercancia. Autotransporte. Remolques: (opcional) Este nodo sólo debe registrarse para expresar los remolques con los cuales el transporte hará el traslado de las mercancías.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_Autotransporte_Remolques(string SubTipoRem, string Placa)
        {
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }

            if (this.CartaPorteDocument.Mercancias.Autotransporte == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Autotransporte en mercancías.");
            }

            CartaPorteMercanciasAutotransporteRemolque[] remolques = this.CartaPorteDocument.Mercancias.Autotransporte.Remolques;
            // The new length is one more than the current count, or 1 when no array exists yet.
            // For example, null gives 1, one trailer gives 2, and two trailers give 3, which is
            // rejected.
            var lLength = (remolques != null ? remolques.Length + 1 : 1);
            // The limit is checked before resizing, so a rejected call leaves the existing
            // trailers untouched.
            if(lLength > 2)
            {
                throw new Exception("Solo se pueden regiztrar dos remolnques máximo por factura.");
            }
            // Array.Resize allocates a new array and copies the old items into it, or creates one
            // when the reference is null. The result must therefore be written back to the
            // document.
            Array.Resize(ref remolques, lLength);
            // SubTipoRem and Placa are stored as given, without NullIfEmpty, so an empty string
            // stays empty instead of becoming null.
            remolques[lLength - 1] = new CartaPorteMercanciasAutotransporteRemolque()
            {
                SubTipoRem = SubTipoRem,
                Placa = Placa,
            };

            this.CartaPorteDocument.Mercancias.Autotransporte.Remolques = remolques;
        }

        /// <summary>
        /// Clears every trailer by dropping the array. This resets the two-trailer count, so new
        /// trailers can be added afterwards.
        /// </summary>
        public void CP31_REMOVEALL_CartaPorte_Mercancias_Autotransporte_Remolques()
        {
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }

            if (this.CartaPorteDocument.Mercancias.Autotransporte == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Autotransporte en mercancías.");
            }
            this.CartaPorteDocument.Mercancias.Autotransporte.Remolques = null;
        }

        /// <summary>
        /// Mercancias. SET
        /// Mercancia. TransporteMaritimo: (opcional*) Este nodo sólo debe registrarse cuando la mercancía se transportará a través de medio de transporte marítimo.
        /// </summary>
        /// <param name="PermSCT">Requerido para expresar la clave del tipo de permiso que otorga la SCT.</param>
        /// <param name="NumPermisoSCT">Requerido para expresar el número de permiso que otorga la SCT para utilizar este medio de transporte.</param>
        /// <param name="NombreAseg">Requerido para expresar el nombre de la aseguradora que cubre la mercancía transportada por este medio.</param>
        /// <param name="NumPolizaSeguro">Requerido para expresar el número de póliza de seguro que se tiene contratado para el traslado de la mercancía.</param>
        /// <param name="TipoEmbarcacion">Atributo requerido para expresar el tipo de embarcación.</param>
        /// <param name="Matricula">Atributo requerido para expresar el número de matrícula de la embarcación.</param>
        /// <param name="NumeroOMI">Atributo opcional para expresar el número de la Organización Marítima Internacional (OMI) de Identificación, en caso de no contar con el mismo, incluir las cifras "AAAAAAA".</param>
        /// <param name="AnioEmbarcacion">Atributo opcional para expresar el año de construcción de la embarcación.</param>
        /// <param name="NombreEmbarc">Atributo opcional para expresar el nombre de la embarcación.</param>
        /// <param name="NacionalidadEmbarc">Atributo requerido para expresar la nacionalidad de la embarcación.</param>
        /// <param name="UnidadesDeArqBruto">Atributo requerido para expresar el registro bruto del barco.</param>
        /// <param name="TipoCarga">Atributo requerido para expresar el tipo de embarcación.</param>
        /// <param name="Eslora">Atributo opcional para expresar la eslora de la embarcación en metros (dos decimales).</param>
        /// <param name="Manga">Atributo opcional para expresar la manga de la embarcación en metros (dos decimales).</param>
        /// <param name="Calado">Atributo opcional para expresar el calado de la embarcación en metros (dos decimales).</param>
        /// <param name="Puntal">Atributo opcional para expresar el puntal de la embarcación en metros (dos decimales).</param>
        /// <param name="LineaNaviera">Atributo opcional para expresar la razón social de la línea naviera a la que pertenece la embarcación.</param>
        /// <param name="NombreAgenteNaviero">Atributo opcional para expresar el nombre del agente naviero.</param>
        /// <param name="NumAutorizacionNaviero">Atributo opcional para expresar el número de la autorización como consignatario de buque, expedida por la Secretaría de Marina.</param>
        /// <param name="NumViaje">Atributo requerido para expresar el número de viaje, anotada en el pasaporte de zarpe de cada viaje realizado.</param>
        /// <param name="NumConocEmbarc">Atributo requerido para expresar el número del Bill of Lading (BL) o Conocimiento de emnbarque o bien, de la Guía Máster.</param>
        /// <param name="PermisoTempNavegacion">Atributo requerido para expresar el permiso temporal de navegación.</param>
        public void CP31_SET_CartaPorte_Mercancias_TransporteMaritimo(string PermSCT, string NumPermisoSCT, string NombreAseg, string NumPolizaSeguro, string TipoEmbarcacion, string Matricula, string NumeroOMI, int? AnioEmbarcacion, string NombreEmbarc, string NacionalidadEmbarc, decimal UnidadesDeArqBruto, string TipoCarga, decimal? Eslora, decimal? Manga, decimal? Calado, decimal? Puntal, string LineaNaviera, string NombreAgenteNaviero, string NumAutorizacionNaviero, string NumViaje, string NumConocEmbarc, string PermisoTempNavegacion)
        {
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }

            // Assigns a new TransporteMaritimo, which discards every container and its trailers
            // added before. Add containers only after this call.
            this.CartaPorteDocument.Mercancias.TransporteMaritimo = new CartaPorteMercanciasTransporteMaritimo()
            {
                PermSCT = NullIfEmpty(PermSCT),
                PermSCTSpecified = !string.IsNullOrEmpty(PermSCT),
                NumPermisoSCT = NullIfEmpty(NumPermisoSCT),
                NombreAseg = NullIfEmpty(NombreAseg),

                NumPolizaSeguro = NullIfEmpty(NumPolizaSeguro),
                TipoEmbarcacion = NullIfEmpty(TipoEmbarcacion),
                Matricula = NullIfEmpty(Matricula),
                NumeroOMI = NullIfEmpty(NumeroOMI),

                AnioEmbarcacion = AnioEmbarcacion == null ? 0 : AnioEmbarcacion.Value,
                AnioEmbarcacionSpecified = AnioEmbarcacion.HasValue,
                NombreEmbarc = NullIfEmpty(NombreEmbarc),
                NacionalidadEmbarc = NullIfEmpty(NacionalidadEmbarc),

                UnidadesDeArqBruto = UnidadesDeArqBruto,
                TipoCarga = NullIfEmpty(TipoCarga),
                Eslora = Eslora == null ? 0 : Eslora.Value,
                EsloraSpecified = Eslora.HasValue,

                Manga = Manga == null ? 0 : Manga.Value,
                MangaSpecified = Manga.HasValue,
                Calado = Calado == null ? 0 : Calado.Value,
                CaladoSpecified = Calado.HasValue,

                Puntal = Puntal == null ? 0 : Puntal.Value,
                PuntalSpecified = Puntal.HasValue,
                LineaNaviera = NullIfEmpty(LineaNaviera),
                NombreAgenteNaviero = NullIfEmpty(NombreAgenteNaviero),

                NumAutorizacionNaviero = NullIfEmpty(NumAutorizacionNaviero),
                NumViaje = NullIfEmpty(NumViaje),
                NumConocEmbarc = NullIfEmpty(NumConocEmbarc),
                PermisoTempNavegacion = NullIfEmpty(PermisoTempNavegacion),
            };


        }
        /// <summary>
        /// Mercancias. ADD
        /// Mercancia. TransporteMaritimo. Contenedor: agrega un contenedor al transporte marítimo.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor(string TipoContenedor, string MatriculaContenedor, string NumPrecinto, string IdCCPRelacionado, string PlacaVMCCP, DateTime? FechaCertificacionCCP)
        {

            // Builds the container and hands it to the overload below, which holds all the parent
            // checks. A null FechaCertificacionCCP stores DateTime.MinValue with
            // FechaCertificacionCCPSpecified false, so the date is not written.
            this.CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor(
            new CartaPorteMercanciasTransporteMaritimoContenedor()
            {
                TipoContenedor = NullIfEmpty(TipoContenedor),
                MatriculaContenedor = NullIfEmpty(MatriculaContenedor),
                NumPrecinto = NullIfEmpty(NumPrecinto),
                IdCCPRelacionado = NullIfEmpty(IdCCPRelacionado),

                PlacaVMCCP = NullIfEmpty(PlacaVMCCP),
                FechaCertificacionCCP = FechaCertificacionCCP == null ? DateTime.MinValue : FechaCertificacionCCP.Value,
                FechaCertificacionCCPSpecified = FechaCertificacionCCP.HasValue,
            });
        }
        /// <summary>
        /// Mercancias. ADD
        /// Mercancia. TransporteMaritimo. Contenedor: agrega un contenedor al transporte marítimo.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor(CartaPorteMercanciasTransporteMaritimoContenedor contenedor)
        {
            // The container is appended as passed, without a null check. If a null is appended,
            // the RemolqueCCP method below treats the list as having no last container.
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }
            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }
            // Requires TransporteMaritimo to be set first, because containers hang under it. There
            // is no limit on the number of containers.
            if (this.CartaPorteDocument.Mercancias.TransporteMaritimo == null)
            {
                throw new Exception("Necesita respetar el orden de generación de nodos.");
            }


            CartaPorteMercanciasTransporteMaritimoContenedor[] contenedores = this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor;


            // Grows the array by exactly one per call. For example, three containers become four,
            // and the new one always goes last.
            var lLength = (contenedores != null ? contenedores.Length + 1 : 1);
            Array.Resize(ref contenedores, lLength);
            contenedores[lLength - 1] = contenedor;

            this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor = contenedores;
        }
        /// <summary>
        /// Mercancias. ADD
        /// Mercancia. TransporteMaritimo. Contenedor. RemolquesCCP: agrega un remolque al último contenedor registrado.
        /// </summary>
        public void CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor_RemolqueCCP_UltimoContenedor(string SubTipoRemCCP, string PlacaCCP)
        {
            if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }
            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }
            if (this.CartaPorteDocument.Mercancias.TransporteMaritimo == null)
            {
                throw new Exception("Necesita respetar el orden de generación de nodos.");
            }
            // Only the last container is checked, because trailers are always attached to it.
            if (this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor == null || this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor.Length == 0 || this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor[this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor.Length - 1] == null)
            {
                throw new Exception("No hay contenedores registrados para agregarles un remolque.");
            }

            // Trailers go to the most recently added container. Add all trailers for one container
            // before adding the next, since earlier containers cannot be reached here.
            int lIndexContenedor = this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor.Length - 1;
            CartaPorteMercanciasTransporteMaritimoContenedorRemolqueCCP[] remolquesCCP = this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor[lIndexContenedor].RemolquesCCP;

            // The count is kept per container. Each container may hold up to two trailers, and a
            // third call for the same container throws before anything changes.
            var lLength = (remolquesCCP != null ? remolquesCCP.Length + 1 : 1);
            if (lLength > 2)
            {
                throw new Exception("Solo se pueden regiztrar dos remolnques por contenedor máximo por factura.");
            }
            // Resize yields a new array, so the container's RemolquesCCP must be reassigned below
            // for the trailer to be kept.
            Array.Resize(ref remolquesCCP, lLength);
            remolquesCCP[lLength - 1] = new CartaPorteMercanciasTransporteMaritimoContenedorRemolqueCCP()
            {
                SubTipoRemCCP = NullIfEmpty(SubTipoRemCCP),
                PlacaCCP = NullIfEmpty(PlacaCCP),
            };

            this.CartaPorteDocument.Mercancias.TransporteMaritimo.Contenedor[lIndexContenedor].RemolquesCCP = remolquesCCP;
        }

        /// <summary>
        /// Sets the air transport node, replacing any earlier one, under an existing Mercancias.
        /// </summary>
        public void CP31_SET_CartaPorte_Mercancias_TransporteAereo(string PermSCT, string NumPermisoSCT, string MatriculaAeronave, string NombreAseg, string NumPolizaSeguro, string NumeroGuia, string LugarContrato, string CodigoTransportista, string RFCEmbarcador, string NumRegIdTribEmbarc, string ResidenciaFiscalEmbarc, string NombreEmbarcador)
        {
             if (this.CartaPorteDocument == null)
            {
                throw new Exception(string.Format("[{0}]->", ""));
            }

            if (this.CartaPorteDocument.Mercancias == null)
            {
                throw new Exception("Necesitas almenos llenar el nodo inicial Mercancias.");
            }

            // ResidenciaFiscalEmbarcSpecified is true only when ResidenciaFiscalEmbarc is
            // non-empty, matching the NullIfEmpty value stored beside it. All other fields are
            // plain strings that become null when empty.
            this.CartaPorteDocument.Mercancias.TransporteAereo = new CartaPorteMercanciasTransporteAereo()
            {
                PermSCT = NullIfEmpty(PermSCT),
                NumPermisoSCT = NullIfEmpty(NumPermisoSCT),

                MatriculaAeronave = NullIfEmpty(MatriculaAeronave),
                NombreAseg = NullIfEmpty(NombreAseg),
                NumPolizaSeguro = NullIfEmpty(NumPolizaSeguro),

                NumeroGuia = NullIfEmpty(NumeroGuia),
                LugarContrato = NullIfEmpty(LugarContrato),
                CodigoTransportista = NullIfEmpty(CodigoTransportista),

                RFCEmbarcador = NullIfEmpty(RFCEmbarcador),
                NumRegIdTribEmbarc = NullIfEmpty(NumRegIdTribEmbarc),
                ResidenciaFiscalEmbarc = NullIfEmpty(ResidenciaFiscalEmbarc),
                ResidenciaFiscalEmbarcSpecified = !(string.IsNullOrEmpty(ResidenciaFiscalEmbarc)),
                NombreEmbarcador = NullIfEmpty(NombreEmbarcador),

            };


        }
    }
}
