using System;
using System.Xml.Serialization;

namespace MiteRia.Complementos.cartaporte31 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.sat.gob.mx/CartaPorte31")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.sat.gob.mx/CartaPorte31", IsNullable=false)]
    public sealed class CartaPorte {
        
        private CartaPorteRegimenAduaneroCCP[] regimenesAduanerosField;
        
        private CartaPorteUbicacion[] ubicacionesField;
        
        private CartaPorteMercancias mercanciasField;
        
        private CartaPorteTiposFigura[] figuraTransporteField;
        
        private string versionField;
        
        private string idCCPField;
        
        private string transpInternacField;
        
        private string entradaSalidaMercField;
        
        private bool entradaSalidaMercFieldSpecified;
        
        private string paisOrigenDestinoField;
        
        private bool paisOrigenDestinoFieldSpecified;
        
        private string viaEntradaSalidaField;
        
        private bool viaEntradaSalidaFieldSpecified;
        
        private decimal totalDistRecField;
        
        private bool totalDistRecFieldSpecified;
        
        private string registroISTMOField;
        
        private bool registroISTMOFieldSpecified;
        
        private string ubicacionPoloOrigenField;
        
        private bool ubicacionPoloOrigenFieldSpecified;
        
        private string ubicacionPoloDestinoField;
        
        private bool ubicacionPoloDestinoFieldSpecified;
        
        public CartaPorte() {
            this.versionField = "3.1";
        }

        [System.Xml.Serialization.XmlArrayItemAttribute("RegimenAduaneroCCP", IsNullable=false)]
        public CartaPorteRegimenAduaneroCCP[] RegimenesAduaneros {
            get {
                return this.regimenesAduanerosField;
            }
            set {
                this.regimenesAduanerosField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("Ubicacion", IsNullable=false)]
        public CartaPorteUbicacion[] Ubicaciones {
            get {
                return this.ubicacionesField;
            }
            set {
                this.ubicacionesField = value;
            }
        }
        
        public CartaPorteMercancias Mercancias {
            get {
                return this.mercanciasField;
            }
            set {
                this.mercanciasField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("TiposFigura", IsNullable=false)]
        public CartaPorteTiposFigura[] FiguraTransporte {
            get {
                return this.figuraTransporteField;
            }
            set {
                this.figuraTransporteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IdCCP {
            get {
                return this.idCCPField;
            }
            set {
                this.idCCPField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TranspInternac {
            get {
                return this.transpInternacField;
            }
            set {
                this.transpInternacField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EntradaSalidaMerc {
            get {
                return this.entradaSalidaMercField;
            }
            set {
                this.entradaSalidaMercField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EntradaSalidaMercSpecified {
            get {
                return this.entradaSalidaMercFieldSpecified;
            }
            set {
                this.entradaSalidaMercFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PaisOrigenDestino {
            get {
                return this.paisOrigenDestinoField;
            }
            set {
                this.paisOrigenDestinoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PaisOrigenDestinoSpecified {
            get {
                return this.paisOrigenDestinoFieldSpecified;
            }
            set {
                this.paisOrigenDestinoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ViaEntradaSalida {
            get {
                return this.viaEntradaSalidaField;
            }
            set {
                this.viaEntradaSalidaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ViaEntradaSalidaSpecified {
            get {
                return this.viaEntradaSalidaFieldSpecified;
            }
            set {
                this.viaEntradaSalidaFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal TotalDistRec {
            get {
                return this.totalDistRecField;
            }
            set {
                this.totalDistRecField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TotalDistRecSpecified {
            get {
                return this.totalDistRecFieldSpecified;
            }
            set {
                this.totalDistRecFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RegistroISTMO {
            get {
                return this.registroISTMOField;
            }
            set {
                this.registroISTMOField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool RegistroISTMOSpecified {
            get {
                return this.registroISTMOFieldSpecified;
            }
            set {
                this.registroISTMOFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UbicacionPoloOrigen {
            get {
                return this.ubicacionPoloOrigenField;
            }
            set {
                this.ubicacionPoloOrigenField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UbicacionPoloOrigenSpecified {
            get {
                return this.ubicacionPoloOrigenFieldSpecified;
            }
            set {
                this.ubicacionPoloOrigenFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UbicacionPoloDestino {
            get {
                return this.ubicacionPoloDestinoField;
            }
            set {
                this.ubicacionPoloDestinoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UbicacionPoloDestinoSpecified {
            get {
                return this.ubicacionPoloDestinoFieldSpecified;
            }
            set {
                this.ubicacionPoloDestinoFieldSpecified = value;
            }
        }

        /// <summary>
        /// Adds RegimenAduaneroCCP data.
        /// </summary>
        /// <param name="regimenAdu">RegimenAduaneroCCP to add to XML.</param>
        public void CP31_ADD_CartaPorte_RegimenesAduaneros_RegimenAduanero(string regimenAdu) {
            if (string.IsNullOrEmpty(regimenAdu)) {
                throw new System.Exception("No se aceptan valores nulos o vacios para CP31_ADD_CartaPorte_RegimenesAduaneros_RegimenAduanero.");
            }
            CartaPorteRegimenAduaneroCCP[] MyArray = this.RegimenesAduaneros;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = new CartaPorteRegimenAduaneroCCP();
            MyArray[indexElement - 1].RegimenAduanero = regimenAdu;
            this.RegimenesAduaneros = MyArray;
        }

        /// <summary>
        /// Adds Ubicacion data.
        /// </summary>
        /// <param name="ubicacion">Ubicacion to add to XML.</param>
        public void CP31_ADD_CartaPorte_Ubicacion(CartaPorteUbicacion ubicacion) {
            if (ubicacion == null) {
                throw new ArgumentNullException("ubicacion", "Processing instruction item 'ubicacion' of type 'CartaPorteUbicacion' is mandatory.");
            }
            CartaPorteUbicacion[] MyArray = this.Ubicaciones;
            int length = 0;
            length = (MyArray != null ? MyArray.Length + 1 : 1);
            Array.Resize(ref MyArray, length);
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = ubicacion;
            this.Ubicaciones = MyArray;
        }

        /// <summary>
        /// Adds Mercancia data.
        /// </summary>
        /// <param name="mercancia">Mercancia to add to XML.</param>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia(CartaPorteMercanciasMercancia mercancia) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            CartaPorteMercanciasMercancia[] MyArray = this.Mercancias.Mercancia;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = mercancia;
            this.Mercancias.Mercancia = MyArray;
        }

        /// <summary>
        /// Adds DocumentacionAduanera data.
        /// </summary>
        /// <param name="docAdu">DocumentacionAduanera to add to XML.</param>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia_DocumentacionAduanera_UltimaMercancia(CartaPorteMercanciasMercanciaDocumentacionAduanera docAdu) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.Mercancia == null || this.Mercancias.Mercancia.Length == 0 || this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1] == null) {
                throw new System.Exception("This function depends on the function 'CP31_ADD_CartaPorte_Mercancias_Mercancia', the first function should be called.");
            }
            CartaPorteMercanciasMercanciaDocumentacionAduanera[] MyArray = this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1].DocumentacionAduanera;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = docAdu;
            this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1].DocumentacionAduanera = MyArray;
        }

        /// <summary>
        /// Adds InfoGuia data.
        /// </summary>
        /// <param name="infoGuia">InfoGuia to add to XML.</param>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia(CartaPorteMercanciasMercanciaGuiasIdentificacion infoGuia) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.Mercancia == null || this.Mercancias.Mercancia.Length == 0 || this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1] == null) {
                throw new System.Exception("This function depends on the function 'CP31_ADD_CartaPorte_Mercancias_Mercancia', the first function should be called.");
            }
            CartaPorteMercanciasMercanciaGuiasIdentificacion[] MyArray = this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1].GuiasIdentificacion;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = infoGuia;
            this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1].GuiasIdentificacion = MyArray;
        }

        /// <summary>
        /// Adds CantidadTransporta data.
        /// </summary>
        /// <param name="cantTransp">CantidadTransporta to add to XML.</param>
        public void CP31_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(CartaPorteMercanciasMercanciaCantidadTransporta cantTransp) {
            if (this.Mercancias == null) {
                throw new Exception(string.Format("CartaPorteNode 'Mercancias' not included in your xml.", ""));
            }
            if (this.Mercancias.Mercancia == null || this.Mercancias.Mercancia.Length == 0 || this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1] == null) {
                throw new Exception(string.Format("This function depends on the function '{0}', the first function should be called.", "CP31_ADD_CartaPorte_Mercancias_Mercancia"));
            }
            CartaPorteMercanciasMercanciaCantidadTransporta[] MyArray = this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1].CantidadTransporta;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = cantTransp;
            this.Mercancias.Mercancia[this.Mercancias.Mercancia.Length - 1].CantidadTransporta = MyArray;
        }

        /// <summary>
        /// Adds Remolque Autotransporte data.
        /// </summary>
        /// <param name="SubTipoRem">SubTipoRem to add to XML</param>
        /// <param name="Placa">Placa to add to XML</param>
        public void CP31_ADD_CartaPorte_Mercancias_Autotransporte_Remolques(string SubTipoRem, string Placa) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.Autotransporte == null) {
                throw new System.Exception("CartaPorteNode 'Autotransporte' not included in your xml.");
            }
            CartaPorteMercanciasAutotransporteRemolque[] MyArray = this.Mercancias.Autotransporte.Remolques;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            if (indexElement > 2) {
                throw new System.Exception("Se permiten como maximo 2 remolques por cada Autotransporte.");
            }
            MyArray[indexElement-1] = new CartaPorteMercanciasAutotransporteRemolque {
                SubTipoRem = SubTipoRem,
                Placa = Placa,
            };
            this.Mercancias.Autotransporte.Remolques = MyArray;
        }


        /// <summary>
        /// Adds Contenedor to TransporteMaritimo data.
        /// </summary>
        /// <param name="contenedor">Contenedor to add to XML</param>
        public void CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor(CartaPorteMercanciasTransporteMaritimoContenedor contenedor) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.TransporteMaritimo == null) {
                throw new System.Exception("CartaPorteNode 'TransporteMaritimo' not included in your xml.");
            }
            CartaPorteMercanciasTransporteMaritimoContenedor[] MyArray = this.Mercancias.TransporteMaritimo.Contenedor;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = contenedor;
            this.Mercancias.TransporteMaritimo.Contenedor = MyArray;
        }

        /// <summary>
        /// Adds Remolque CCP data.
        /// </summary>
        /// <param name="SubTipoRemCCP">SubTipoRemCCP to add to XML</param>
        /// <param name="PlacaCCP">PlacaCCP to add to XML</param>
        public void CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor_RemolquesCCP_UltimoContenedor(string SubTipoRemCCP, string PlacaCCP) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.TransporteMaritimo == null) {
                throw new System.Exception("CartaPorteNode 'TransporteMaritimo' not included in your xml.");
            }
            if (this.Mercancias.TransporteMaritimo.Contenedor == null || this.Mercancias.TransporteMaritimo.Contenedor.Length == 0 || this.Mercancias.TransporteMaritimo.Contenedor[this.Mercancias.TransporteMaritimo.Contenedor.Length - 1] == null) {
                throw new System.Exception("This function depends on the function 'CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor', the first function should be called.");
            }
            CartaPorteMercanciasTransporteMaritimoContenedorRemolqueCCP[] MyArray = this.Mercancias.TransporteMaritimo.Contenedor[this.Mercancias.TransporteMaritimo.Contenedor.Length - 1].RemolquesCCP;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            if (indexElement > 2) {
                throw new System.Exception("Se permiten como maximo 2 remolques por cada contenedor.");
            }
            MyArray[indexElement-1] = new CartaPorteMercanciasTransporteMaritimoContenedorRemolqueCCP {
                SubTipoRemCCP = SubTipoRemCCP,
                PlacaCCP = PlacaCCP,
            };
            this.Mercancias.TransporteMaritimo.Contenedor[this.Mercancias.TransporteMaritimo.Contenedor.Length - 1].RemolquesCCP = MyArray;
        }

        /// <summary>
        /// Adds DerechoDePaso data.
        /// </summary>
        /// <param name="derecho">DerechoDePaso to add to XML.</param>
        public void CP31_ADD_CartaPorte_Mercancias_TransporteFerroviario_DerechosDePaso(CartaPorteMercanciasTransporteFerroviarioDerechosDePaso derecho) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.TransporteFerroviario == null) {
                throw new System.Exception("CartaPorteNode 'TransporteFerroviario' not included in your xml.");
            }
            CartaPorteMercanciasTransporteFerroviarioDerechosDePaso[] MyArray = this.Mercancias.TransporteFerroviario.DerechosDePaso;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = derecho;
            this.Mercancias.TransporteFerroviario.DerechosDePaso = MyArray;
        }

        /// <summary>
        /// Adds Carro to TransporteFerroviario data.
        /// </summary>
        /// <param name="carro">Carro to add to XML</param>
        public int CP31_ADD_CartaPorte_Mercancias_TransporteFerroviario_Carro(CartaPorteMercanciasTransporteFerroviarioCarro carro) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.TransporteFerroviario == null) {
                throw new System.Exception("CartaPorteNode 'TransporteFerroviario' not included in your xml.");
            }
            CartaPorteMercanciasTransporteFerroviarioCarro[] MyArray = this.Mercancias.TransporteFerroviario.Carro;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = carro;
            this.Mercancias.TransporteFerroviario.Carro = MyArray;
            return indexElement - 1;
        }

        /// <summary>
        /// Adds Contenedor to CarroTransporteFerroviario data.
        /// </summary>
        /// <param name="contenedor">Contenedor to add to XML</param>
        public void CP31_ADD_CartaPorte_Mercancias_TransporteFerroviario_Carro_Contenedor_UltimoCarro(CartaPorteMercanciasTransporteFerroviarioCarroContenedor contenedor) {
            if (this.Mercancias == null) {
                throw new System.Exception("CartaPorteNode 'Mercancias' not included in your xml.");
            }
            if (this.Mercancias.TransporteFerroviario == null) {
                throw new System.Exception("CartaPorteNode 'TransporteFerroviario' not included in your xml.");
            }
            if (this.Mercancias.TransporteFerroviario.Carro == null || this.Mercancias.TransporteFerroviario.Carro.Length == 0 || this.Mercancias.TransporteFerroviario.Carro[this.Mercancias.TransporteFerroviario.Carro.Length - 1] == null) {
                throw new System.Exception("This function depends on the function 'CP31_ADD_CartaPorte_Mercancias_TransporteFerroviario_Carro', the first function should be called.");
            }
            int index = this.Mercancias.TransporteFerroviario.Carro.Length - 1;
            CartaPorteMercanciasTransporteFerroviarioCarroContenedor[] MyArray = this.Mercancias.TransporteFerroviario.Carro[index].Contenedor;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = contenedor;
            this.Mercancias.TransporteFerroviario.Carro[index].Contenedor = MyArray;
        }

        /// <summary>
        /// Adds TiposFigura data.
        /// </summary>
        /// <param name="figura">TiposFigura to add to XML.</param>
        public void CP31_ADD_CartaPorte_TiposFigura(CartaPorteTiposFigura figura) {
            CartaPorteTiposFigura[] MyArray = this.FiguraTransporte;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = figura;
            this.FiguraTransporte = MyArray;
        }

        /// <summary>
        /// Adds PartesTransporte data.
        /// </summary>
        /// <param name="partesTransp">PartesTransporte to add to XML.</param>
        public void CP31_ADD_CartaPorte_TiposFigura_PartesTransporte_UltimoTipoFigura(string partesTransp) {
            if (this.FiguraTransporte == null || this.FiguraTransporte.Length == 0 || this.FiguraTransporte[this.FiguraTransporte.Length - 1] == null) {
                throw new System.Exception("This function depends on the function 'CP31_ADD_CartaPorte_TiposFigura', the first function should be called.");
            }
            int lastTipoFigura = this.FiguraTransporte.Length - 1;
            CartaPorteTiposFiguraPartesTransporte[] MyArray = this.FiguraTransporte[lastTipoFigura].PartesTransporte;
            Array.Resize(ref MyArray, (MyArray != null ? MyArray.Length + 1 : 1));
            int indexElement = MyArray.Length;
            MyArray[indexElement - 1] = new CartaPorteTiposFiguraPartesTransporte {
                ParteTransporte = partesTransp,
            };
            this.FiguraTransporte[lastTipoFigura].PartesTransporte = MyArray;
        }
    }
}
