/*
 * Checks a CFDI 4.0 XML that carries a CartaPorte 3.1 complement against a long series of coded
 * rules and returns every violation as one block of text. The constructor keeps the document
 * twice: an XmlDocument that is queried by XPath through one shared namespace manager, and an
 * XDocument copy used for LINQ sums. It also builds two catalog accessors tied to the CFDI Fecha.
 * The public method first stores TipoDeComprobante and the transport sections found, then runs the
 * comprobante, receptor and concept rules, then the complement rules from CartaPorte down to each
 * Ubicacion, Mercancia, transport section and TiposFigura. Each failed rule appends a "code -
 * description" line to msgError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Linq;
using System.Threading;
using System.Globalization;
using MiteRia.DAL;
using MiteRia.Extensiones;
using MiteRia.Utils;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// One instance wraps one document and its message buffer. The constructor must run first, and
    /// every rule reads fields that obtenInformacionGeneral fills, so call the public validation
    /// method rather than the private checks on their own. Rules rarely stop one another: most
    /// append their message and let the next rule run, so a single document can collect dozens of
    /// codes in one pass.
    /// </summary>
    public class ValidaCartaPorte31
    {
        enum OrigenDestinoNodoType { ORIGEN, DESTINO };

        /// <summary>
        /// Only CFDI 4.0 is recognised. Any other Version makes the constructor throw, so a
        /// constructed instance always holds VERSION_40. The switches on this value further down
        /// throw in their default branch, which is reached only if a member is added here and not
        /// handled there.
        /// </summary>
        private enum versionCFDIType
        {
            NO_IDENTIFICADA,
            VERSION_40
        }

        /// <summary>
        /// Separator placed after every message by formaMsgError. It is Environment.NewLine, so the
        /// messages end in CRLF on Windows and in LF on other platforms, and callers that split the
        /// returned text should use the same separator.
        /// </summary>
        internal readonly static string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Set once by the constructor from the root Version attribute and read by the switches
        /// that pick the CFDI namespace URI and the receptor UsoCFDI value.
        /// </summary>
        private versionCFDIType versionCFDI;
        /// <summary>
        /// DOM view of the document, used for every XPath query through nms and for all attribute
        /// reads by name.
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// Second, independent tree built from xmlCfdi in the constructor. Only the LINQ to XML
        /// sums use it, so changes made to xmlCfdi after construction are not visible here.
        /// </summary>
        private XDocument xDocCfdi;
        /// <summary>
        /// Binds the prefixes written in every XPath string of this class to their namespace URIs.
        /// XPath matches by URI, so the document itself may use other prefixes. The XmlNode indexer
        /// lookups such as ndCP["cartaporte31:FiguraTransporte"] and the Name and Prefix
        /// comparisons elsewhere match the qualified name as written, so they get no such freedom.
        /// </summary>
        private XmlNamespaceManager nms;

        /// <summary>
        /// Accumulates one formatted line per failed rule. It is cleared at the start of each
        /// public validation call and handed back through the ref parameter, so calling the method
        /// twice on one instance does not duplicate messages.
        /// </summary>
        private string msgError = "";

        /// <summary>
        /// Midpoint rule used only when kilograms of container weight are turned into tonnes
        /// rounded to three decimals in the Carro check. The constructor replaces this default with
        /// its argument.
        /// </summary>
        private MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;
        /// <summary>
        /// Both catalog accessors receive the same connection string and the parsed CFDI Fecha.
        /// This one serves country, transport key, station, product and customs office lookups;
        /// consultaCatSAT40 serves the regime, hazardous material, COFEPRIS, material type and
        /// address lookups.
        /// </summary>
        private CatalogosBdSat_DAL consultaCatSat;
        private Catalogos40BdSAT_DAL consultaCatSAT40;

        /// <summary>
        /// Copied from the root TipoDeComprobante by obtenInformacionGeneral. Rules branch on
        /// exactly "I" and "T" and report any other value, in some methods more than once.
        /// </summary>
        private string TipoDeComprobante;
        /// <summary>
        /// These four flags record which transport sections sit under CartaPorte/Mercancias.
        /// obtenInformacionGeneral sets them before any rule runs, and they stay false when no
        /// CartaPorte sits under Complemento. Many rules combine them: counting the true ones gives
        /// the number of transport modes, and two or more means the shipment uses several modes.
        /// </summary>
        private bool existeAutotransporte;
        private bool existeTransporteFerroviario;
        private bool existeTransporteMaritimo;
        private bool existeTransporteAereo;
        /// <summary>
        /// Set to true by validaNodoConceptos when any Concepto carries one of its intermodal keys,
        /// and read at the end of that same method.
        /// </summary>
        private bool esTransporteIntermodal;

        /// <summary>
        /// Fails fast before any rule runs: a null document, an empty InnerXml (for example a
        /// created but never loaded XmlDocument), an empty connection string or a Version other
        /// than "4.0" all throw. After construction the validation methods can therefore assume a
        /// 4.0 document with a root element.
        /// </summary>
        public ValidaCartaPorte31(XmlDocument xml, string pCadConex, MidpointRounding pTipoRedondeo)
        {
            TipoDeComprobante = "";
            tipoRedondeo = pTipoRedondeo;

            // Sets es-MX as the culture of the calling thread, so Convert.ToDateTime,
            // Convert.ToDecimal, Convert.ToInt32 and decimal.Parse here and in every rule read
            // dates and numbers with that culture. The change is not undone and stays on the
            // thread after construction, affecting any later code that runs on it.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            msgError = "";
            if (xml == null || xml.InnerXml.Length == 0 || String.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }

            // A missing Version and an unknown Version both set NO_IDENTIFICADA and then throw, so
            // no instance is ever left holding that value.
            if (xml.DocumentElement.HasAttribute("Version"))
            {
                switch (xml.DocumentElement.Attributes["Version"].Value)
                {
                    case "4.0":
                        versionCFDI = versionCFDIType.VERSION_40;
                        break;
                    default:
                        versionCFDI = versionCFDIType.NO_IDENTIFICADA;
                        throw new Exception("Version de CFDI no implementada");
                }
            }
            else
            {
                versionCFDI = versionCFDIType.NO_IDENTIFICADA;
                throw new Exception("Version de CFDI no implementada");
            }

            // Fecha is required on the root: a missing attribute throws NullReferenceException and
            // text that the es-MX culture cannot parse throws FormatException. Both accessors are
            // given the same parsed date.
            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));

            consultaCatSAT40 = new Catalogos40BdSAT_DAL(pCadConex,Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));

            xmlCfdi = xml;
            // XmlNodeReader streams the existing DOM into a new XDocument, which gives the LINQ to
            // XML sums their own tree without parsing the text again.
            xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));
            //Esto se realiza independientemente de la version del CFDI
            getXmlNamespaceManager();
        }

        /// <summary>
        /// Builds nms over the document's NameTable. The cfdi prefix depends on versionCFDI; tfd,
        /// cartaporte31 and terceros are bound to fixed URIs. Every XPath query in the class relies
        /// on these four prefixes, so a query using another prefix would fail to compile.
        /// </summary>
        private void getXmlNamespaceManager()
        {
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);
            switch (versionCFDI)
            {
                case versionCFDIType.VERSION_40:
                    nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                    break;
                default:
                    throw new NotImplementedException();
            }
            nms.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            nms.AddNamespace("cartaporte31", "http://www.sat.gob.mx/CartaPorte31");
            nms.AddNamespace("terceros", "http://www.sat.gob.mx/terceros");
        }

        /// <summary>
        /// Returns true only when no rule produced a message and passes the collected text back
        /// through strMsgError. The order is required: obtenInformacionGeneral must run first
        /// because both validaComprobante and the complement rules read TipoDeComprobante and the
        /// transport flags it sets. Exceptions raised by malformed input, such as a required
        /// attribute that is missing or a station key with no branch, are not caught and leave this
        /// method.
        /// </summary>
        public bool esComprobanteCartaPorte31_Valido_ReglasSAT(ref string strMsgError)
        {
            //Rutina que recibe el XML y valida segun reglas del SAT para CartaPorte
            //Las validaciones corresponden a las definidas en el Diccionario de datos del CFDI con CartaPorte 3.1 y en la seccion de Reglas de validación de los archivos

            msgError = "";
            // Must precede every rule. When no CartaPorte is found under Complemento,
            // TipoDeComprobante is still read but the transport flags are not set.
            obtenInformacionGeneral();

            // Comprobante rules run before the complement so that their codes (CP101 to CP111)
            // come first in the text.
            validaComprobante();
            //Valida el complemento
            validaComplementoCartaPorte31();

            // Every message starts with a code and ends with a line separator, so the trimmed text
            // is empty exactly when no rule failed.
            strMsgError = msgError;
            return (String.IsNullOrEmpty(msgError.Trim()));
        }

        /// <summary>
        /// The order matters only for the messages. Ubicaciones, Mercancias and FiguraTransporte
        /// each look the CartaPorte node up again, and run only when it is found under Complemento.
        /// </summary>
        private void validaComplementoCartaPorte31()
        {
            // Placement, coexistence and the general CartaPorte attributes are checked first. When
            // CartaPorte is misplaced or repeated, this method reports CP112 and skips the
            // remaining attribute checks.
            validaNodoCartaPorte();
            // The later sections look CartaPorte up through this exact path and dereference it
            // without a null test, so they run only when it is found there.
            if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte", nms) == null)
            {
                return;
            }

            validaNodoUbicaciones();

            validaNodoMercancias();

            validaNodoFiguraTransporte();
        }

        /// <summary>
        /// Checks where CartaPorte sits, which other complements accompany it and the comprobante
        /// type, then the CartaPorte attributes: Version, TranspInternac with its dependents, the
        /// customs regimes and their direction, TotalDistRec against the Destino distances, and the
        /// ISTMO pole attributes.
        /// </summary>
        private void validaNodoCartaPorte()
        {
            string complementosNoAplicablesCartaPorte = "";

            // ndCP is searched anywhere in the document so that a misplaced node can be named in
            // CP112, while ndNodoComplemento is searched only under Complemento. When no
            // CartaPorte exists at all, ndCP is null and reading its ParentNode below throws.
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("//cartaporte31:CartaPorte", nms);
            XmlNode ndNodoComplemento = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte", nms);
            int cantNodosCP = xmlCfdi.DocumentElement.SelectNodes("//cartaporte31:CartaPorte", nms).Count;
            
            // The parent is compared by its qualified name as written, so it must use the cfdi
            // prefix. Example: two CartaPorte nodes under Complemento give cantNodosCP 2, the
            // message ends with " <2>", and the method returns without checking any attribute.
            if (ndCP.ParentNode.Name != "cfdi:Complemento" || cantNodosCP != 1)
            {
                msgError += formaMsgError("CP112", string.Format("El nodo  CartaPorte no se registró como nodo hijo del nodo complemento del CFDI{0} o existe más de uno{1}." +
                                     "El nodo CartaPorte se debe registrar como un nodo hijo del nodo Complemento en el CFDI. (Esta en: <{0}>)",
                                     (ndCP.ParentNode.Name == "cfdi:Complemento" ? "" : " (Está en " + ndCP.ParentNode.Name + ")"),
                                     (cantNodosCP == 1 ? "" : " <"+cantNodosCP.ToString()+">")));
                return;
            }

            //Se revisa que no existan más complementos de los que coexisten con este complemento
            foreach (XmlNode hijo in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
            {
                // Accepted companions are recognised only by the prefix written in the document,
                // not by namespace URI. Any child of Complemento with a different prefix,
                // including an accepted complement written with another prefix, is added to the
                // list for CP113.
                if (!(hijo.Prefix == "tfd" || hijo.Prefix == "cce11" || hijo.Prefix == "cce20"
                    || hijo.Prefix == "pfic" || hijo.Prefix == "implocal" || hijo.Prefix == "leyendasFisc"
                    || hijo.Prefix == "cartaporte31"))
                {
                    complementosNoAplicablesCartaPorte += hijo.Prefix + ", ";
                }
            }
            // Every element found under any ComplementoConcepto is added, whatever its prefix, so
            // concept-level complements are never accepted alongside CartaPorte.
            if (xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms) != null)
            {
                foreach (XmlNode hijo in xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms))
                {
                    complementosNoAplicablesCartaPorte += hijo.Prefix + ", ";
                }
            }
            if (complementosNoAplicablesCartaPorte != "")
            {
                // Drops the trailing ", " left by the loops. Example: "abc, xyz, " becomes "abc,
                // xyz", and both names appear in one CP113 message.
                complementosNoAplicablesCartaPorte = complementosNoAplicablesCartaPorte.Remove(complementosNoAplicablesCartaPorte.Length - 2);
                msgError += formaMsgError("CP113", string.Format("El complemento registrado de manera adicional <{0}>, no corresponde con los complementos con los cuales puede coexistir.",
                                 complementosNoAplicablesCartaPorte));
            }


            //Valida que CP solo se ejecute con ingreso o traslado
            if (xmlCfdi.DocumentElement.SelectNodes("//cartaporte31:CartaPorte", nms).Count == 1
                && TipoDeComprobante != "I" && TipoDeComprobante != "T")
            {
                // Reached only when exactly one CartaPorte exists and the type is neither "I" nor
                // "T". validaNodoComprobante and validaNodoReceptor also report such a type with
                // their own codes.
                msgError += formaMsgError("CP114", string.Format("El valor registrado en el atributo Comprobante:TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
            }

            // A CartaPorte found outside Complemento was already reported by CP112; the attribute
            // rules below need the node under Complemento.
            if (ndNodoComplemento == null)
            {
                return;
            }

            ///+003 Datos Generales>CartaPorte (Nodo: CartaPorte) (Complemento:cartaporte31,atributo: EntradaSalidaMerc)
            bool tieneEntradaSalidaMerc = ndNodoComplemento.Attributes["EntradaSalidaMerc"] != null && !string.IsNullOrEmpty(ndNodoComplemento.Attributes["EntradaSalidaMerc"].Value.Trim());
            object sumaDistanciasRecorridas = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte/cartaporte31:Ubicaciones/cartaporte31:Ubicacion[@TipoUbicacion = 'Destino']/@DistanciaRecorrida)", nms);
            decimal totalDistanciasRecorridas = sumaDistanciasRecorridas == null ? 0 : Convert.ToDecimal(sumaDistanciasRecorridas);
            XNamespace nsCfdi;
            // The namespace URI used by the LINQ query follows versionCFDI, matching the URI bound
            // to the cfdi prefix in nms.
            switch (versionCFDI)
            {
                case versionCFDIType.VERSION_40:
                    nsCfdi = "http://www.sat.gob.mx/cfd/4";
                    break;
                default:
                    throw new NotImplementedException();
            }
            XNamespace nsCartaporte = @"http://www.sat.gob.mx/CartaPorte31";  //No manejan version de complemento en este namespace
            // Adds the DistanciaRecorrida of every Ubicacion whose TipoUbicacion is exactly
            // "Destino" and that carries the attribute; Origen rows are ignored. Example: Destino
            // distances 120.5 and 79.5 give 200, so TotalDistRec "200" or "200.00" passes CP126
            // below. Each value goes through decimal.Parse with the thread culture, so a
            // non-numeric value throws, and a missing Ubicaciones node makes the element chain
            // throw.
            totalDistanciasRecorridas =
                        xDocCfdi.Element(nsCfdi + "Comprobante")
                        .Element(nsCfdi + "Complemento")
                        .Element(nsCartaporte + "CartaPorte")
                        .Element(nsCartaporte + "Ubicaciones")
                            .Elements(nsCartaporte + "Ubicacion")
                            .Where(nm => ((string)nm.Attribute("TipoUbicacion")) == "Destino" && nm.Attribute("DistanciaRecorrida") != null)
                            .Select(nm => decimal.Parse(nm.Attribute("DistanciaRecorrida").Value))
                            .Sum();

            ///+004 Datos Generales>CartaPorte (Dato CartaPorte y Atributo: Version) (Namespace: cartaporte31; Nodo: CartaPorte; Atributo: Version)
            if (ndNodoComplemento.Attributes["Version"].Value != "3.1")
            {
                // Version is read directly, so the attribute must exist; any text except "3.1"
                // gives CP115.
                msgError += formaMsgError("CP115", string.Format("El valor registrado en este atributo (Version: <{0}>) es diferente a <3.1>", ndNodoComplemento.Attributes["Version"].Value));
            }

            ///+005 CartaPorte:RegimenesAduaneros (Nodo: CartaPorte, Atributo: TranspInternac)
            switch (ndNodoComplemento.Attributes["TranspInternac"].Value)
            {
                // International transport: RegimenesAduaneros and a non-blank EntradaSalidaMerc
                // must be present, PaisOrigenDestino must be a c_Pais key and ViaEntradaSalida a
                // c_CveTransporte key. Each failure adds its own code, so one node can produce
                // CP116, CP119, CP121 and CP123 together.
                case "Sí":
                    //a. Si atributo CartaPorte:TranspInternac vale Sí 
                    if (ndNodoComplemento["cartaporte31:RegimenesAduaneros"] == null)
                    {
                        msgError = msgError + formaMsgError("CP116", string.Format("El nodo CartaPorte:RegimenesAduaneros no debe existir cuando el atributo CartaPorte:TranspInternac <{0}> tiene un valor distinto de <SÍ>. (CartaPorte:RegimenAduanero <{1}>)",
                            ndNodoComplemento.Attributes["TranspInternac"].Value,
                            ndNodoComplemento["cartaporte31:RegimenesAduaneros"] == null ? "NULO" : "EXISTE"));
                    }
                    //d. El atributo EntradaSalidaMerc debe existir
                    if (!(tieneEntradaSalidaMerc))
                    {
                        // tieneEntradaSalidaMerc treats an attribute holding only spaces as
                        // absent, so EntradaSalidaMerc="  " is reported here like a missing one.
                        msgError += formaMsgError("CP119", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <Sí> y no se registra el atributo CartaPorte:EntradaSalidaMerc con información", ""));
                    }
                    //e. Revisión del catálogo catCFDI:c_Pais
                    //    Se registró un país en el atributo CartaPorte:PaisOrigenDestino otorgándole una clave prevista en el catálogo catCFDI:c_Pais
                    if (ndNodoComplemento.Attributes["PaisOrigenDestino"] == null ||
                        !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndNodoComplemento.Attributes["PaisOrigenDestino"].Value))
                    {
                        // A missing PaisOrigenDestino and a key outside c_Pais both give CP121;
                        // the message shows an empty value when the attribute is absent.
                        msgError += formaMsgError("CP121", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a Sí y el valor registrado en el atributo CartaPorte:PaisOrigenDestino <{0}> no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o no contiene valor alguno.", 
                                ndNodoComplemento.Attributes["PaisOrigenDestino"] != null ? ndNodoComplemento.Attributes["PaisOrigenDestino"].Value : ""));
                    }
                        //f Se registro la via de entrada o salida en el atributo CartaPorte:ViaEntradaSalida con un  valor permitido en el catálogo catCartaPorte:c_CveTransporte
                    if (!(ndNodoComplemento.Attributes["ViaEntradaSalida"] != null && 
                        consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_CveTransporte, ndNodoComplemento.Attributes["ViaEntradaSalida"].Value)))
                    {
                        // Presence and catalog membership are tested together, so an absent
                        // ViaEntradaSalida and an unknown key produce the same CP123.
                        msgError += formaMsgError("CP123", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <Sí> y el valor registrado en el atributo CartaPorte:ViaEntradaSalida <{0}> no corresponde con alguna de las claves del catálogo catCartaPorte:c_CveTransporte o no se registro valor alguno.",
                                ndNodoComplemento.Attributes["ViaEntradaSalida"] != null ? ndNodoComplemento.Attributes["ViaEntradaSalida"].Value : ""));
                    }
                    break;
                // Domestic transport: RegimenesAduaneros, a non-blank EntradaSalidaMerc,
                // PaisOrigenDestino and ViaEntradaSalida must all be absent, and each one present
                // adds its own code.
                case "No":
                    //..b. Si atributo CartaPorte:TranspInternac vale No 
                    if (ndNodoComplemento["cartaporte31:RegimenesAduaneros"] != null)
                    {
                        msgError = msgError + formaMsgError("CP116", string.Format("El nodo CartaPorte:RegimenesAduaneros no debe existir cuando el atributo CartaPorte:TranspInternac <{0}> tiene un valor distinto de <SÍ>",
                            ndNodoComplemento["cartaporte31:RegimenesAduaneros"] == null ? "NULO" : "EXISTE"));
                    }
                    //..c.
                    if (tieneEntradaSalidaMerc)
                    {
                        // A present but blank EntradaSalidaMerc passes here, because
                        // tieneEntradaSalidaMerc trims the value first.
                        msgError += formaMsgError("CP120", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <No> y se registra el atributo CartaPorte:EntradaSalidaMerc con información <{0}>.",
                                ndNodoComplemento.Attributes["EntradaSalidaMerc"].Value));
                    }
                    // .d. El atributo CartaPorte:PaisOrigenDestino no debería existir
                    if (ndNodoComplemento.Attributes["PaisOrigenDestino"] != null)
                    {
                        // Unlike EntradaSalidaMerc, PaisOrigenDestino is reported whenever the
                        // attribute exists, even with an empty value.
                        msgError += formaMsgError("CP122", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac” es igual a No y se registró información en  el atributo CartaPorte:PaisOrigenDestino <{0}>.",
                                ndNodoComplemento.Attributes["PaisOrigenDestino"] != null ? ndNodoComplemento.Attributes["PaisOrigenDestino"].Value : ""));
                    }
                    //..e El atributo CartaPorte:ViaEntradaSalida no deberá existir
                    if (ndNodoComplemento.Attributes["ViaEntradaSalida"] != null)
                    {
                        msgError += formaMsgError("CP124", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac” es igual a No y se registra el atributo CartaPorte:ViaEntradaSalida con información. <{0}>.",
                                ndNodoComplemento.Attributes["ViaEntradaSalida"] != null ? ndNodoComplemento.Attributes["ViaEntradaSalida"].Value : ""));
                    }
                    break;
                default:
                    // Covers every other spelling of TranspInternac; none of the dependent
                    // attribute checks above run for it.
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado: Valor no reconocido <{0}> para TranspInternac.",
                            ndNodoComplemento.Attributes["TranspInternac"].Value));
                    break;
            }

            // Runs whatever TranspInternac holds: a non-blank EntradaSalidaMerc requires
            // RegimenesAduaneros, and every child regime is checked against c_RegimenAduanero and
            // against the direction. Without EntradaSalidaMerc the else branch below forbids
            // RegimenesAduaneros.
            if (tieneEntradaSalidaMerc)
            {
                if (ndNodoComplemento["cartaporte31:RegimenesAduaneros"] == null)
                {
                    msgError += formaMsgError("CP117", string.Format("El atributo RegimenesAduaneros:RegimenAduaneroCCP:RegimenAduanero <NULO> contiene un valor del catálogo catCartaPorte:c_RegimenAduanero y el atributo EntradaSalidaMerc <{0}> esta vacío.",
                                                                                ndNodoComplemento.Attributes["EntradaSalidaMerc"].Value));
                }
                else
                {
                    // Every child node is read as a RegimenAduaneroCCP and must carry
                    // RegimenAduanero; a child without it throws when its value is read.
                    foreach (XmlNode ndCCP in ndNodoComplemento["cartaporte31:RegimenesAduaneros"].ChildNodes)
                    {
                        //la clave RegimenAduanero debe corresponder a un valor del catalogo c_RegimenAduanero
                        if (!(consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_RegimenAduanero, ndCCP.Attributes["RegimenAduanero"].Value)))
                        {
                            // Membership in c_RegimenAduanero is checked per regime, so two
                            // unknown regimes give two CP117 lines.
                            msgError += formaMsgError("CP117", string.Format("El atributo RegimenesAduaneros:RegimenAduaneroCCP:RegimenAduanero <{0}> contiene un valor del catálogo catCartaPorte:c_RegimenAduanero y el atributo EntradaSalidaMerc <{1}> esta vacío.",
                                                                                ndCCP.Attributes["RegimenAduanero"].Value,
                                                                                ndNodoComplemento.Attributes["EntradaSalidaMerc"].Value));
                        }
                        //Es de Importacion o Exportacion?
                        string esRegimenAduaneroDe_ImportacionExportacion = consultaCatSAT40.getImpoExpoFrom_c_RegimenAduanero(ndCCP.Attributes["RegimenAduanero"].Value);
                        // The catalog's direction value is compared as exact text. Example: with
                        // EntradaSalidaMerc "Entrada", a regime whose value is "Entrada" or
                        // "Salida,Entrada" passes, while one valued "Salida" gives CP118; "Salida"
                        // has the mirror rule with CP169. Any other EntradaSalidaMerc text gives
                        // CP999 once per regime, because the switch sits inside the loop.
                        switch (ndNodoComplemento.Attributes["EntradaSalidaMerc"].Value)
                        {
                            case "Entrada":
                                //Si la entrada  es una importación... 
                                if (esRegimenAduaneroDe_ImportacionExportacion == "Entrada" || esRegimenAduaneroDe_ImportacionExportacion == "Salida,Entrada")
                                { }
                                else
                                {
                                    msgError += formaMsgError("CP118", string.Format("El valor registrado no coincide con alguno de los valores del catálogo catCartaPorte:c_RegimenAduanero para una importación. (RegimenAduanero <{0}>)", ndCCP.Attributes["RegimenAduanero"].Value));
                                }
                                break;
                            case "Salida":
                                //Si la entrada es una exportación...
                                if (esRegimenAduaneroDe_ImportacionExportacion == "Salida" || esRegimenAduaneroDe_ImportacionExportacion == "Salida,Entrada")
                                { }
                                else
                                {
                                    msgError += formaMsgError("CP169", string.Format("El valor registrado no coincide con alguno de los valores del catálogo catCartaPorte:c_RegimenAduanero para una exportación. (RegimenAduanero <{0}>)", ndCCP.Attributes["RegimenAduanero"].Value));
                                }
                                break;
                            default:
                                msgError += formaMsgError("CP999", string.Format("Error no clasificado: Valor no reconocido <{0}> para EntradaSalidaMerc.",
                                                                                ndNodoComplemento.Attributes["EntradaSalidaMerc"].Value));
                                break;
                        }
                    }

                }
            }
            else if (ndNodoComplemento["cartaporte31:RegimenesAduaneros"] != null)
            {
                // Regimes registered without a non-blank EntradaSalidaMerc are reported once,
                // without listing them.
                msgError += formaMsgError("CP117", string.Format("El atributo RegimenesAduaneros:RegimenAduaneroCCP:RegimenAduanero contiene un valor del catálogo catCartaPorte:c_RegimenAduanero y el atributo EntradaSalidaMerc esta vacío."));
            }

            // TotalDistRec is required and non-empty when Autotransporte or TransporteFerroviario
            // exists, and must be absent otherwise. Example: a document with only
            // TransporteMaritimo and TotalDistRec "10" gets the second CP125; one with
            // Autotransporte and no TotalDistRec gets the first.
            if (existeAutotransporte || existeTransporteFerroviario)
            {
                if (ndNodoComplemento.Attributes["TotalDistRec"] == null || String.IsNullOrEmpty(ndNodoComplemento.Attributes["TotalDistRec"].Value))
                {
                    msgError += formaMsgError("CP125", string.Format("No se registro valor alguno en el atributo CartaPorte:TotalDistRec o se registro un nodo diferente a Autotransporte{0} o TransporteFerroviario{1}. (Debe existir atributo TotalDistRec)",
                                        (existeAutotransporte ? " (EXISTE)" : ""),
                                        (existeTransporteFerroviario ? " (EXISTE)" : "")
                        ));
                }
            }
            else if(ndNodoComplemento.Attributes["TotalDistRec"] != null)
            {
                msgError += formaMsgError("CP125", string.Format("No se registro valor alguno en el atributo CartaPorte:TotalDistRec <{0}> o se registro un nodo diferente a Autotransporte{1} o TransporteFerroviario{2}. (No existen nodos, no debe existir atributo TotalDistRec)",
                                        ndNodoComplemento.Attributes["TotalDistRec"].Value,
                                        (existeAutotransporte ? " (EXISTE)" : ""),
                                        (existeTransporteFerroviario ? " (EXISTE)" : "")
                        ));
            }

            // Whenever TotalDistRec is present it must equal the Destino sum exactly.
            // Convert.ToDecimal uses the es-MX culture set in the constructor, and an empty value,
            // already reported by CP125, throws FormatException here.
            if (ndNodoComplemento.Attributes["TotalDistRec"] != null)
            {
                if (totalDistanciasRecorridas != Convert.ToDecimal(ndNodoComplemento.Attributes["TotalDistRec"].Value))
                {
                    // Decimal equality ignores trailing zeros, so "200.0" equals a computed 200,
                    // while "199.99" against 200 gives CP126 showing both values.
                    msgError += formaMsgError("CP126", string.Format("El valor registrado <{0}> no coincide con la suma de los atributos Ubicaciones:Ubicación:DistanciaRecorrida <{1}>", ndNodoComplemento.Attributes["TotalDistRec"].Value, totalDistanciasRecorridas));
                }
            }

            // With RegistroISTMO exactly "Sí", both UbicacionPoloOrigen and UbicacionPoloDestino
            // must be present and non-empty. Otherwise the pair is reported only when both
            // attributes are present; a single one on its own passes.
            if(ndNodoComplemento.Attributes["RegistroISTMO"] != null && ndNodoComplemento.Attributes["RegistroISTMO"].Value == "Sí")
            {
                if (ndNodoComplemento.Attributes["UbicacionPoloOrigen"] == null || String.IsNullOrEmpty(ndNodoComplemento.Attributes["UbicacionPoloOrigen"].Value)
                    || ndNodoComplemento.Attributes["UbicacionPoloDestino"] == null || String.IsNullOrEmpty(ndNodoComplemento.Attributes["UbicacionPoloDestino"].Value))
                {
                    msgError += formaMsgError("CP127", string.Format("Los atributos UbicacionPoloOrigen y UbicacionPoloDestino no deben existir cuando no se registre un valor en el atributo CartaPorte:RegistroISTMO <{0}> (Deben existir ambos)",
                        ndNodoComplemento.Attributes["RegistroISTMO"].Value));
                }
            }
            else if(ndNodoComplemento.Attributes["UbicacionPoloOrigen"] != null && ndNodoComplemento.Attributes["UbicacionPoloDestino"] != null)
            {
                msgError += formaMsgError("CP127", string.Format("Los atributos UbicacionPoloOrigen y UbicacionPoloDestino no deben existir cuando no se registre un valor en el atributo CartaPorte:RegistroISTMO <{0}>",
                    "NULO"));
            }

        }

        /// <summary>
        /// Checks the Origen and Destino counts that each transport mode needs, then validates
        /// every Ubicacion, passing the number of CantidadTransporta nodes found across all
        /// Mercancia nodes.
        /// </summary>
        private void validaNodoUbicaciones()
        {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte", nms);
            // Counts match TipoUbicacion exactly, so a value written in another case counts as
            // neither Origen nor Destino.
            int cantNodosCPUbicacionOrigen = ndCP.SelectNodes("./cartaporte31:Ubicaciones/cartaporte31:Ubicacion[@TipoUbicacion = 'Origen']", nms).Count;
            int cantNodosCPUbicacionDestino = ndCP.SelectNodes("./cartaporte31:Ubicaciones/cartaporte31:Ubicacion[@TipoUbicacion = 'Destino']", nms).Count;
            int cantNodosMercanciaMercanciaCantidadTransporta = ndCP.SelectNodes("./cartaporte31:Mercancias/cartaporte31:Mercancia/cartaporte31:CantidadTransporta", nms).Count;

            //1..4
            if (existeTransporteFerroviario)
            {
                // Rail transport needs at least one Origen; a document with rail and road gets
                // both this rule and the road rule below.
                if (cantNodosCPUbicacionOrigen == 0)
                {
                    msgError += formaMsgError("CP128", string.Format("No existe el nodo Ubicaciones:Ubicacion con el atributo Ubicaciones:Ubicacion:TipoUbicacion que contenga el valor Origen. (TransporteFerroviario)", ""));
                }
                // With TransporteFerroviario the code requires at least five Destino nodes.
                // Example: one Origen and three Destino give CP129 with <3>.
                if (cantNodosCPUbicacionDestino < 5)
                {
                    msgError += formaMsgError("CP129", string.Format("No se registraron los 5 nodos Ubicaciones:Ubicacion donde el atributo Ubicaciones:Ubicacion:TipoUbicacion contenga el valor Destino (Existen <{0}>). (TransporteFerroviario)", cantNodosCPUbicacionDestino));
                }
            }
            //5..7
            if (existeAutotransporte || existeTransporteMaritimo || existeTransporteAereo)
            {
                // Road, sea or air need at least one Origen and one Destino. Example: two Origen
                // and no Destino give CP130 with <2> and <0>. A rail-only document skips this and
                // relies on the rail checks above.
                if (cantNodosCPUbicacionOrigen < 1 || cantNodosCPUbicacionDestino < 1)
                {
                    msgError += formaMsgError("CP130", string.Format("El número de nodos de Ubicaciones:Ubicacion es menor a 2, o no existe al menos un atributo “Ubicaciones:Ubicacion:TipoUbicacion” con el valor Origen <{0}> y Destino <{1}>, respectivamente. ", cantNodosCPUbicacionOrigen, cantNodosCPUbicacionDestino));
                }
            }
            //Recorre los nodos ubicacion
            foreach (XmlNode ndUbicacion in ndCP.SelectNodes("./cartaporte31:Ubicaciones/cartaporte31:Ubicacion", nms))
            {
                // The CantidadTransporta count is the same for every Ubicacion and decides whether
                // IDUbicacion is required on each of them.
                validaNodoUbicacionesUbicacion(ndUbicacion, cantNodosMercanciaMercanciaCantidadTransporta);
            }
        }

        /// <summary>
        /// Applies the per-location rules in sequence. Each failing rule adds its own message, so
        /// one Ubicacion can collect several codes, and Domicilio is validated last when present.
        /// RFCRemitenteDestinatario and TipoUbicacion are read directly and must exist.
        /// </summary>
        private void validaNodoUbicacionesUbicacion(XmlNode ndUbicacion, int cantMercanciasMercanciaCantidadTransporta)
        {
            //8.- CartaPorte/Ubicaciones/Ubicacion/@IDUbicacion (Namespace: cartaporte31; CartaPorte/Ubicaciones/Ubicacion/@IDUbicacion)
            if (cantMercanciasMercanciaCantidadTransporta > 0)
            {
                // IDUbicacion is required and non-empty whenever any CantidadTransporta exists in
                // the complement, and must be absent when there is none.
                if (ndUbicacion.Attributes["IDUbicacion"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["IDUbicacion"].Value))
                {
                    msgError += formaMsgError("CP131", String.Format("No existe el atributo Ubicacion:IDUbicacion o esta vacío, y  se registro el nodo Mercancias:Mercancia:CantidadTransporta.",
                                    ""));
                }
            }
            else if(ndUbicacion.Attributes["IDUbicacion"] != null)
            {
                msgError += formaMsgError("CP131", String.Format("No existe el atributo Ubicacion:IDUbicacion o esta vacío, y  se registro el nodo Mercancias:Mercancia:CantidadTransporta.(NO EXISTE Mercancias:Mercancia:CantidadTransporta, IDUbicacion <{0}>)",
                                ndUbicacion.Attributes["IDUbicacion"].Value));
            }
            //16.- Cuando el RFCRemitenteDestinatario registrado en la sección Ubicaciones es "XEXX010101000"
            if (ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value == "XEXX010101000")
            {
                // RFCRemitenteDestinatario is compared with one fixed RFC value. With that value
                // NumRegIdTrib must be present and non-empty; with any other RFC, NumRegIdTrib
                // must be absent.
                if (ndUbicacion.Attributes["NumRegIdTrib"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["NumRegIdTrib"].Value))
                {
                    msgError += formaMsgError("CP133", String.Format("No se registró el atributo Ubicacion:RFCRemitenteDestinatario <{0}> o no contiene un valor. (NumRegIdTrib DEBE EXISTIR)",
                                    ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value));
                }
            }
            else if(ndUbicacion.Attributes["NumRegIdTrib"] != null)
            {
                msgError += formaMsgError("CP133", String.Format("No se registró el atributo Ubicacion:RFCRemitenteDestinatario <{0}> o no contiene un valor. (NumRegIdTrib <{1}> NO DEBE EXISTIR)",
                    ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value, ndUbicacion.Attributes["NumRegIdTrib"].Value));
            }

            //17.- Cuando se registra un NumRegIdTrib en la sección Ubicaciones del complemento,
            if (ndUbicacion.Attributes["NumRegIdTrib"] != null)
            {
                // With NumRegIdTrib present, ResidenciaFiscal must exist, differ from "MEX" and be
                // a c_Pais key; the double negation in the middle test is true exactly when the
                // value equals "MEX". Without NumRegIdTrib, ResidenciaFiscal must be absent.
                if(ndUbicacion.Attributes["ResidenciaFiscal"] == null || (!(ndUbicacion.Attributes["ResidenciaFiscal"].Value != "MEX"))
                    || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais,ndUbicacion.Attributes["ResidenciaFiscal"].Value))
                {
                    msgError += formaMsgError("CP134", String.Format("No existe información en el atributo Ubicacion:NumRegIdTrib, la clave registrada en el atributo Ubicacion:ResidenciaFiscal <{0}> no existe en el catálogo catCFDI:c_Pais o el valor registrado es igual a MEX.",
                        ndUbicacion.Attributes["ResidenciaFiscal"] != null ? ndUbicacion.Attributes["ResidenciaFiscal"].Value : ""));
                }
            }
            else if(ndUbicacion.Attributes["ResidenciaFiscal"] != null)
            {
                msgError += formaMsgError("CP134", String.Format("No existe información en el atributo Ubicacion:NumRegIdTrib (NO EXISTE), la clave registrada en el atributo Ubicacion:ResidenciaFiscal <{0}> no existe en el catálogo catCFDI:c_Pais o el valor registrado es igual a MEX.",
                    ndUbicacion.Attributes["ResidenciaFiscal"].Value));
            }

            //35.- No debe existir información en el atributo Ubicacion:NumEstacion siempre que se registre el nodo Mercancias:Autotransporte
            if (existeAutotransporte && !existeTransporteAereo && !existeTransporteFerroviario && !existeTransporteMaritimo && ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // Applies only when Autotransporte is the sole mode. When rail, sea or air is also
                // present, the station is checked by the rules below instead of being forbidden.
                msgError += formaMsgError("CP135", String.Format("No debe existir información en el atributo Ubicacion:NumEstacion <{0}>, siempre que se registre el nodo Mercancias:Autotransporte.", ndUbicacion.Attributes["NumEstacion"].Value));
            }
            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // Station numbers are checked only when rail, sea or air exists; with road alone a
                // NumEstacion has already been reported by CP135.
                if (existeTransporteAereo || existeTransporteFerroviario || existeTransporteMaritimo)
                {
                    //36.- El valor registrado en el atributo Ubicacion:NumEstacion corresponde con un un valor del catálogo catCartaPorteEstaciones en el atributo ClaveTransporte exceptuando la clave 01
                    string clvTransporte = consultaCatSat.CP10_c_Estaciones_getClaveTransporteByCveIdentificacion(ndUbicacion.Attributes["NumEstacion"].Value);
                    // An empty transport key means the station number was not found in the
                    // catalog.
                    if (String.IsNullOrEmpty(clvTransporte))
                    {
                        msgError += formaMsgError("CP136", String.Format("El valor registrado en el atributo Ubicacion:NumEstacion <{0}> contiene un valor no permitido o el valor registrado no corresponde con alguna de las claves 02,03 o 04. (Clave transporte <{1}>)", ndUbicacion.Attributes["NumEstacion"].Value, clvTransporte));
                    }
                    else
                    {
                        bool matchClaveTransporte = false;
                        // Each station's transport key must match a mode present in the
                        // complement: "02" needs TransporteMaritimo, "03" TransporteAereo and "04"
                        // TransporteFerroviario. Example: a station keyed "03" in a rail-only
                        // document gives CP136. Any other key throws NotImplementedException,
                        // which ends the whole validation call.
                        switch (clvTransporte)
                        {
                            case "02":
                                if (existeTransporteMaritimo)
                                {
                                    matchClaveTransporte = true;
                                }
                                break;
                            case "03":
                                if (existeTransporteAereo)
                                {
                                    matchClaveTransporte = true;
                                }
                                break;
                            case "04":
                                if (existeTransporteFerroviario)
                                {
                                    matchClaveTransporte = true;
                                }
                                break;
                            default:
                                throw new NotImplementedException();
                        }        
                        if (!matchClaveTransporte)
                        {
                            msgError += formaMsgError("CP136", String.Format("El valor registrado en el atributo Ubicacion:NumEstacion contiene un valor no permitido o el valor registrado no corresponde con alguna de las claves 02,03 o 04. (NumEstacion <{0}> corresponde a Clave de transporte <{1}> que no está incluida en el complemento)", ndUbicacion.Attributes["NumEstacion"].Value, clvTransporte));
                        }
                    }
                }
            }
            //37.- El atributo NombreEstacion dependerá del valor registrado en el atributo NumEstacion
            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // NumEstacion requires NombreEstacion; without NumEstacion the else branch at the
                // end forbids NombreEstacion.
                if(ndUbicacion.Attributes["NombreEstacion"] == null)
                {
                    msgError += formaMsgError("CP137", String.Format("El atributo Ubicacion:NombreEstacion no contiene un valor o no corresponde con una clave del catálogo catCartaPorteEstaciones. (DEBE EXISTIR YA QUE NumEstacion EXISTE)",
                            ndUbicacion.Attributes["NombreEstacion"] == null ? "" : ndUbicacion.Attributes["NombreEstacion"].Value));
                }
                else
                {
                    // The registered name must equal the catalog name exactly, case included. When
                    // the catalog name is "Extranjera" and the document gives a non-empty name
                    // other than "Extranjera" in any case, the registered name is taken as the
                    // expected one, so that station can carry its own name.
                    string descEstacion = consultaCatSat.CP10_GetNombreEstacion(ndUbicacion.Attributes["NumEstacion"].Value);
                    string descEstacionRegistrado = ndUbicacion.Attributes["NombreEstacion"].Value;
                    if (descEstacion == "Extranjera" && (!(String.IsNullOrEmpty(descEstacionRegistrado))) && (descEstacionRegistrado.ToUpper()) != "Extranjera".ToUpper())
                    {
                        descEstacion = descEstacionRegistrado;
                    }

                    // Example: catalog name "Estación Norte" and registered "ESTACIÓN NORTE"
                    // differ by case and give CP137 showing both.
                    if (String.IsNullOrEmpty(descEstacionRegistrado) || String.IsNullOrEmpty(descEstacion) || descEstacionRegistrado != descEstacion)
                    {
                        msgError += formaMsgError("CP137", String.Format("El atributo Ubicacion:NombreEstacion no contiene un valor o no corresponde con una clave del catálogo catCartaPorteEstaciones. (NombreEstacion <{0}> debe tener el valor <{1}>)", descEstacionRegistrado, descEstacion));
                    }
                    // The call may replace descEstacion through its ref parameter. For a foreign
                    // station, a registered name equal to "Extranjera" in any case is refused, and
                    // when the returned description is not "Extranjera" the registered name must
                    // equal it.
                    if (consultaCatSat.CP10_EsNumEstacionExtranjera(ndUbicacion.Attributes["NumEstacion"].Value, ref descEstacion))
                    {
                        if (descEstacionRegistrado.ToUpper() == "Extranjera".ToUpper())
                        {
                            msgError += formaMsgError("CP138", String.Format("La descripción <Extranjera> no es un valor valido para el nombre de la estación.", ""));
                        }
                        else
                        {
                            if (!(descEstacion.ToUpper() == "Extranjera".ToUpper()) && descEstacionRegistrado != descEstacion)
                            {
                                msgError += formaMsgError("CP138", String.Format("La descripción <{0}> no es un valor valido para el nombre de la estación. (Debe ser <{1}>)", descEstacionRegistrado, descEstacion));
                            }
                        }
                    }
                }
            }
            else if(ndUbicacion.Attributes["NombreEstacion"] != null)
            {
                msgError += formaMsgError("CP137", String.Format("El atributo Ubicacion:NombreEstacion <{0}> no contiene un valor o no corresponde con una clave del catálogo catCartaPorteEstaciones. (NO DEBE EXISTIR YA QUE NumEstacion NO EXISTE)",
                        ndUbicacion.Attributes["NombreEstacion"].Value));
            }

            //38.- El atributo NavegacionTrafico debe existir cuando se registre el nodo Mercancias:TransporteMaritimo
            if (existeTransporteMaritimo)
            {
                // NavegacionTrafico is required and non-empty with TransporteMaritimo and must be
                // absent without it; every Ubicacion is checked on its own.
                if (ndUbicacion.Attributes["NavegacionTrafico"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["NavegacionTrafico"].Value))
                {
                    msgError += formaMsgError("CP139", string.Format("No se registró información en el atributo Ubicacion:NavegacionTrafico o se registro información en dicho atributo y no existe el nodo Mercancias:TransporteMaritimo. (Existe TransporteMaritimo, NavegacionTrafico debe existir)", ""));
                }
            }
            else if(ndUbicacion.Attributes["NavegacionTrafico"] != null)
            {
                msgError += formaMsgError("CP139", string.Format("No se registró información en el atributo Ubicacion:NavegacionTrafico o se registro información en dicho atributo y no existe el nodo Mercancias:TransporteMaritimo. (NO existe TransporteMaritimo, NavegacionTrafico NO debe existir)", ""));
            }

            //39.- El atributo TipoEstacion aplica dependiendo del valor del atributo NumEstacion
            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // Foreign stations must not carry TipoEstacion. Domestic ones need a
                // c_TipoEstacion key when rail, sea or air exists, and must not carry one when
                // Autotransporte is the only mode. Without NumEstacion, TipoEstacion must be
                // absent. The ref text is not used after the call.
                string cmentario = "";
                if (consultaCatSat.CP10_EsNumEstacionExtranjera(ndUbicacion.Attributes["NumEstacion"].Value,ref cmentario))
                {
                    if (ndUbicacion.Attributes["TipoEstacion"] != null)
                    {
                        msgError += formaMsgError("CP140", String.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion <{0}>, corresponde a una estación extranjera. (TipoEstacion <{1}> NO DEBE EXISTIR)",
                            ndUbicacion.Attributes["NumEstacion"].Value, ndUbicacion.Attributes["TipoEstacion"].Value));
                    }
                }
                else
                {
                    if (existeTransporteFerroviario || existeTransporteMaritimo || existeTransporteAereo)
                    {
                        if (ndUbicacion.Attributes["TipoEstacion"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEstacion, ndUbicacion.Attributes["TipoEstacion"].Value))
                        {
                            msgError += formaMsgError("CP140", String.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion{0} o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera.",
                                ndUbicacion.Attributes["TipoEstacion"] == null ? " (NO EXISTE)" : String.Format(" <{0}>",  ndUbicacion.Attributes["TipoEstacion"].Value) ));
                        }
                    }
                    // When no transport flag is set, a domestic station's TipoEstacion is not
                    // checked by either branch.
                    if (existeAutotransporte && !existeTransporteFerroviario && !existeTransporteMaritimo && !existeTransporteAereo && ndUbicacion.Attributes["TipoEstacion"] != null)
                    {
                        msgError += formaMsgError("CP140", String.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera. (TipoEstacion <{0}> NO DEBE EXISTIR YA QUE AUTOTRANSPORTE EXISTE)",
                            ndUbicacion.Attributes["TipoEstacion"].Value));
                    }
                }
            }
            else if (ndUbicacion.Attributes["TipoEstacion"] != null)
            {
                msgError += formaMsgError("CP140", String.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera. (TipoEstacion <{0}> NO DEBE EXISTIR)",
                    ndUbicacion.Attributes["TipoEstacion"].Value));
            }
                //40.- El atributo DistanciaRecorrida debe existir cuando al menos un nodo Mercancias:Autotransporte exista y al mismo tiempo se registre el atributo Ubicación:TipoUbicacion con el valor Origen
            if (existeAutotransporte || existeTransporteFerroviario)
            {
                //.. Si es destino, DEBE EXISTIR
                if (ndUbicacion.Attributes["TipoUbicacion"].Value == "Destino")
                {
                    // With road or rail, a Destino needs DistanciaRecorrida and any other
                    // TipoUbicacion must not have it; with neither mode it is forbidden on every
                    // location. Only presence is tested here; the values are summed against
                    // TotalDistRec in validaNodoCartaPorte.
                    if (ndUbicacion.Attributes["DistanciaRecorrida"] == null)
                    {
                        msgError += formaMsgError("CP141", String.Format("No existe el atributo Ubicacion:DistanciaRecorrida <NO EXISTE> o no contiene un valor, o se registro dicho atributo cuando existe el nodo Mercancias:Autotransporte <{0}> o Mercancias:TransporteFerroviario <{1}> cuando el atributo Ubicación:TipoUbicacion <{2}> contiene el valor Origen. (DEBE EXISTIR)", existeAutotransporte ? "EXISTE" : "NO EXISTE", existeTransporteFerroviario ? "EXISTE" : "NO EXISTE", ndUbicacion.Attributes["TipoUbicacion"].Value));
                    }
                }
                //.. Si es ORIGEN, No debe existir
                else
                {
                    if (ndUbicacion.Attributes["DistanciaRecorrida"] != null)
                    {
                        msgError += formaMsgError("CP141", String.Format("No existe el atributo Ubicacion:DistanciaRecorrida <{0}> o no contiene un valor, o se registro dicho atributo cuando existe el nodo Mercancias:Autotransporte <{2}> o Mercancias:TransporteFerroviario <{3}> cuando el atributo Ubicación:TipoUbicacion <{1}> contiene el valor Origen. (NO DEBE EXISTIR)", ndUbicacion.Attributes["DistanciaRecorrida"].Value, ndUbicacion.Attributes["TipoUbicacion"].Value, existeAutotransporte ? "EXISTE" : "NO EXISTE", existeTransporteFerroviario ? "EXISTE" : "NO EXISTE"));
                    }
                }                
            }
            else
            {
                // Neither road nor rail: any DistanciaRecorrida is reported, on Origen and Destino
                // alike.
                if (ndUbicacion.Attributes["DistanciaRecorrida"] != null)
                {
                    msgError += formaMsgError("CP141", String.Format("No existe el atributo Ubicacion:DistanciaRecorrida <{0}> o no contiene un valor, o se registro dicho atributo cuando existe el nodo Mercancias:Autotransporte <{2}> o Mercancias:TransporteFerroviario <{3}> cuando el atributo Ubicación:TipoUbicacion <{1}> contiene el valor Origen. (NO DEBE EXISTIR)", ndUbicacion.Attributes["DistanciaRecorrida"].Value, ndUbicacion.Attributes["TipoUbicacion"].Value, existeAutotransporte ? "EXISTE" : "NO EXISTE", existeTransporteFerroviario ? "EXISTE" : "NO EXISTE"));
                }
            }

            //41.- El nodo Domicilio dependerá de si existe un nodo Mercancias:TransporteFerroviario y el valor registrado en el atributo TipoEstacion es igual a 02.
            if (existeTransporteFerroviario && ndUbicacion.Attributes["TipoEstacion"] != null && ndUbicacion.Attributes["TipoEstacion"].Value == "02")
            {
                // Domicilio is forbidden only when rail exists and TipoEstacion is "02"; in every
                // other case it is required. Example: a rail-only document with TipoEstacion "01"
                // still needs Domicilio.
                if (ndUbicacion["cartaporte31:Domicilio"] != null)
                {
                    msgError += formaMsgError("CP142", String.Format("El nodo Ubicacion:Domicilio no debe existir cuando el valor registrado en el atributo Ubicacion:TipoEstacion sea igual a 02 y exista el nodo Mercancias:TransporteFerroviario."));
                }
            }
            else
            {
                if (ndUbicacion["cartaporte31:Domicilio"] == null)
                {
                    msgError += formaMsgError("CP142", String.Format("El nodo Ubicacion:Domicilio no debe existir cuando el valor registrado en el atributo Ubicacion:TipoEstacion sea igual a 02 y exista el nodo Mercancias:TransporteFerroviario. (DEBE EXISTIR)"));
                }
            }


            /* Al concluir la revisi cheque el nodo domicilio    */
            if (ndUbicacion["cartaporte31:Domicilio"] != null)
            {
                // Runs whenever Domicilio exists, including the case that was just reported as not
                // allowed, so its address messages can follow a CP142.
                validaNodoUbicacionesUbicacionDomicilio(ndUbicacion["cartaporte31:Domicilio"]);
            }
        }

        /// <summary>
        /// Runs the five address checks with codes CP143 to CP147. Pais, CodigoPostal and Estado
        /// are read directly and must exist; Colonia, Municipio and Localidad are passed as null
        /// when absent, and each check decides what null means.
        /// </summary>
        private void validaNodoUbicacionesUbicacionDomicilio(XmlNode ndDomicilio)
        {
            validaDomicilioColonia(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["CodigoPostal"].Value,
                ndDomicilio.Attributes["Colonia"] == null ? null : ndDomicilio.Attributes["Colonia"].Value,
                "CP143",
                "El atributo Ubicaciones:Ubicación:Domicilio:Colonia no contiene una clave del catálogo de catCFDI:c_Colonia cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Ubicaciones:Ubicacion:Domicilio:CodigoPostal, o este está vacío."
             );
            validaDomicilioLocalidad(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["Estado"].Value,
                ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                "CP144",
                "El atributo Ubicaciones:Ubicación:Domicilio:Localidad no contiene una clave del catálogo de catCFDI:c_Localidad cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Ubicaciones:Ubicacion:Domicilio:Estado, o este está vacío."
            );
            validaDomicilioMunicipio(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["Estado"].Value,
                ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                "CP145",
                "El atributo Ubicaciones:Ubicación:Domicilio:Municipio no contiene una clave del catálogo de catCFDI:c_Municipio cuando la clave del país es <MEX> o la clave registrada no corresponde con el atributo Ubicaciones:Ubicacion:Domicilio:Estado, o este está vacío."
            );
            validaDomicilioEstado(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["Estado"].Value,
                "CP146",
                "El atributo Ubicaciones:Ubicación:Domicilio:Estado no contiene una clave del catálogo de cat:CFDI:c_Estado cuando la clave del país es MEX, USA o CAN, o la clave registrada no corresponde con el valor del atributo Ubicaciones:Ubicacion:Domicilio:Pais, o este está vacío."
            );
            validaDomicilioCodigoPostal(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["CodigoPostal"].Value,
                ndDomicilio.Attributes["Estado"].Value,               
                ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                "CP147",
                "El atributo Domicilio:CodigoPostal no contiene una clave del catálogo de c_CodigoPostal cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, Domicilio:Municipio y Domicilio:Localidad; o este está vacío."
            );

        }

        private void validaNodoMercancias()
        {
            // Looked up again here rather than passed in; it is handed to the Autotransporte and
            // TransporteMaritimo checks below.
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte", nms);
            XmlNode ndMercancias = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte/cartaporte31:Mercancias", nms);
            // PesoBrutoTotal is required and parsed with the thread culture; a missing Mercancias
            // node or attribute throws.
            decimal regMercanciaPesoBrutoTotal = Convert.ToDecimal(ndMercancias.Attributes["PesoBrutoTotal"].Value);
            // PesoNetoTotal is optional here; null makes the maritime and rail net-weight rules
            // below report it as NO ESPECIFICADO.
            decimal? pesoNetoTotal = ndMercancias.Attributes["PesoNetoTotal"] == null ? (decimal?)null : Convert.ToDecimal(ndMercancias.Attributes["PesoNetoTotal"].Value);

            //No existe el nodo Mercancias:Mercancia porque se registró como un nodo hijo del nodo Mercancias:Autotransporte o sin información.
            if ((!(existeAutotransporte 
                    || existeTransporteMaritimo
                    || existeTransporteAereo 
                    || existeTransporteFerroviario))
                || ndMercancias["cartaporte31:Mercancia"] == null)
            {
                // Reported when no transport section exists, or when Mercancias has no Mercancia
                // child written with the cartaporte31 prefix.
                msgError += formaMsgError("CP148", String.Format("No se registro el nodo Mercancias:Mercancia o no existe alguno de los siguientes nodos: Mercancias:Autortransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo o Mercancias:TransporteFerroviario; o dicho nodos están vacíos. (No contiene nodos indicados)",
                            ""));

            }


            //validacion 049
            if (existeTransporteAereo || existeTransporteFerroviario || existeAutotransporte)
            {
                // Air, rail or road: PesoBrutoTotal must equal the sum of every Mercancia's
                // PesoEnKg. Sea alone skips this and is compared with DetalleMercancia weights
                // instead.
                XNamespace nsCfdi;
                switch (versionCFDI)
                {
                    case versionCFDIType.VERSION_40:
                        nsCfdi = "http://www.sat.gob.mx/cfd/4";
                        break;
                    default:
                        throw new NotImplementedException();
                }
                XNamespace nsCartaporte = @"http://www.sat.gob.mx/CartaPorte31";  //No manejan version de complemento en este namespace
                // Example: PesoEnKg values 1000.5 and 499.5 give 1500, which equals a
                // PesoBrutoTotal of "1500.000". Every Mercancia must carry PesoEnKg; a missing one
                // throws when its Value is read.
                decimal sumaPesoEnKg = (decimal)xDocCfdi.Element(nsCfdi + "Comprobante")
                        .Element(nsCfdi + "Complemento")
                        .Element(nsCartaporte + "CartaPorte")
                        .Element(nsCartaporte + "Mercancias")
                            .Elements(nsCartaporte + "Mercancia")
                            .Select(nm => decimal.Parse(nm.Attribute("PesoEnKg").Value))
                            .Sum();
                // The comparison is exact, so 1500.001 against a sum of 1500 gives CP149.
                if (regMercanciaPesoBrutoTotal != sumaPesoEnKg)
                {
                    msgError += formaMsgError("CP149", String.Format("El atributo Mercancias:PesoBrutoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos Mercancias:Mercancia:PesoEnKg <{1}>.", regMercanciaPesoBrutoTotal, sumaPesoEnKg));
                }
            }

            //validacion 050
            if (existeTransporteMaritimo)
            {
                // XPath sum returns a double, and 0 when no node matches; Convert.ToDecimal keeps
                // at most 15 significant digits. Example: 0.1 and 0.2 sum to 0.30000000000000004
                // as a double and become 0.3, which then equals a PesoBrutoTotal of "0.3".
                object sumaPesoBrutoDetMer = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte31:Mercancia/cartaporte31:DetalleMercancia/@PesoBruto)", nms);
                decimal detaMercanciaSumaPesoBruto = sumaPesoBrutoDetMer == null ? 0 : Convert.ToDecimal(sumaPesoBrutoDetMer);
                if (regMercanciaPesoBrutoTotal != detaMercanciaSumaPesoBruto)
                {
                    msgError += formaMsgError("CP150", String.Format("El atributo Mercancias:PesoBrutoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos DetalleMercancia:PesoBruto <{1}> por cada nodo Mercancias:Mercancia registrado.", regMercanciaPesoBrutoTotal, detaMercanciaSumaPesoBruto));
                }
            }

            //validacion 051
            if (existeTransporteMaritimo)
            {
                // Sea: PesoNetoTotal must exist and equal the sum of the DetalleMercancia PesoNeto
                // values, converted the same way as the gross sum.
                object sumaPesoNetoDetMer = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte31:Mercancia/cartaporte31:DetalleMercancia/@PesoNeto)", nms);
                decimal detMercanciaSumaPesoNeto = sumaPesoNetoDetMer == null ? 0 : Convert.ToDecimal(sumaPesoNetoDetMer);
                if (!pesoNetoTotal.HasValue || pesoNetoTotal.Value != detMercanciaSumaPesoNeto)
                {
                    msgError += formaMsgError("CP151", String.Format("El atributo Mercancias:PesoNetoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos DetalleMercancia:PesoNeto <{1}> por cada nodo Mercancias:Mercancia registrado.", pesoNetoTotal.HasValue ? pesoNetoTotal.Value.ToString() : "NO ESPECIFICADO", detMercanciaSumaPesoNeto));
                }
            }

            //validacion 052
            if (existeTransporteFerroviario)
            {
                // Rail: PesoNetoTotal must exist and equal the sum of every Carro's
                // ToneladasNetasCarro, so both are compared as the same number without unit
                // conversion.
                object sumaToneladasNetas = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte31:TransporteFerroviario/cartaporte31:Carro/@ToneladasNetasCarro)", nms);
                decimal ToneladasNetasCarroSumaPesoNeto = sumaToneladasNetas == null ? 0 : Convert.ToDecimal(sumaToneladasNetas);
                if (!pesoNetoTotal.HasValue || pesoNetoTotal.Value != ToneladasNetasCarroSumaPesoNeto)
                {
                    msgError += formaMsgError("CP152", String.Format("El atributo Mercancias:PesoNetoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos Carro:ToneladasNetasCarro <{1}> cuando existe el nodo Mercancias:TransporteFerroviario.", pesoNetoTotal.HasValue ? pesoNetoTotal.Value.ToString() : "NO ESPECIFICADO", ToneladasNetasCarroSumaPesoNeto));
                }
            }

            //validacion 053
            if(!existeAutotransporte && ndMercancias.Attributes["LogisticaInversaRecoleccionDevolucion"] != null)
            {
                // LogisticaInversaRecoleccionDevolucion is accepted only with Autotransporte; its
                // value is not checked here.
                msgError += formaMsgError("CP153", String.Format("No existe la seccion Autotransporte, el atributo Mercancias:LogisticaInversaRecoleccionDevolucion <{0}> no debe contener un valor", ndMercancias.Attributes["LogisticaInversaRecoleccionDevolucion"].Value));
            }

            //validacion 054
            if (Convert.ToInt32(ndMercancias.Attributes["NumTotalMercancias"].Value) != ndMercancias.SelectNodes("./cartaporte31:Mercancia", nms).Count)
            {
                // NumTotalMercancias must parse as Int32 and equal the count of direct Mercancia
                // children; non-numeric text throws. Example: "3" with two Mercancia nodes gives
                // CP154 with <3> and <2>.
                msgError += formaMsgError("CP154", String.Format("El valor registrado <{0}> no coincide con el número de elementos Mercancias:Mercancia <{1}> que se registraron en el complemento", ndMercancias.Attributes["NumTotalMercancias"].Value, ndMercancias.SelectNodes("./cartaporte31:Mercancia", nms).Count));
            }

            //Ciclo 055...077
            foreach (XmlNode ndMercancia in ndMercancias.SelectNodes("./cartaporte31:Mercancia", nms))
            {
                // Each Mercancia is checked on its own; most of its rules also read CartaPorte
                // attributes.
                validaNodoMercanciasMercancia(ndMercancia);
            }

            //validacion 078, 079
            if (existeAutotransporte)
            {
                // Each section check runs only when obtenInformacionGeneral found that section,
                // and receives it through the indexer, which matches the cartaporte31 prefix as
                // written.
                validaNodoMercanciasAutotransporte(ndMercancias["cartaporte31:Autotransporte"],ndCP);
            }
            //80..82
            if (existeTransporteMaritimo)
            {
                validaNodoMercanciasTransporteMaritimo(ndMercancias["cartaporte31:TransporteMaritimo"], ndCP);
            }
            //83..84
            if (existeTransporteAereo)
            {
                validaNodoMercanciasTransporteAereo(ndMercancias["cartaporte31:TransporteAereo"]);
            }
            if (existeTransporteFerroviario)
            {
                // The Contenedor column of c_TipoDeServicio is read once from the
                // TransporteFerroviario TipoDeServicio and passed to every Carro, so all cars
                // share the same container rule.
                string valorCatalogo_c_tipodeservicio_contenedor = consultaCatSat.CP20_getValorContenedor_cp_c_tipodeservicio(ndMercancias["cartaporte31:TransporteFerroviario"].Attributes["TipoDeServicio"].Value);
                //85
                foreach (XmlNode ndCarroNode in ndMercancias["cartaporte31:TransporteFerroviario"].SelectNodes("./cartaporte31:Carro", nms))
                {
                    validaNodoMercanciasTransporteFerroviarioCarro(ndCarroNode, valorCatalogo_c_tipodeservicio_contenedor);
                }
            }
        }


        /// <summary>
        /// Validates one Mercancia: BienesTransp against the concepts or the catalog, hazardous
        /// material keys, packaging, the SectorCOFEPRIS attribute sets, import attributes that
        /// depend on TranspInternac and EntradaSalidaMerc, value and currency, material type,
        /// customs documents, identification guides, CantidadTransporta and DetalleMercancia.
        /// BienesTransp is read directly and must exist.
        /// </summary>
        private void validaNodoMercanciasMercancia(XmlNode ndMercancia)
        {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte", nms);
            int cantDestino = ndCP.SelectNodes("./cartaporte31:Ubicaciones/cartaporte31:Ubicacion/cartaporte31:Destino", nms).Count;

            // TranspInternac must exist; EntradaSalidaMerc may be absent and is then null, which
            // fails every "Entrada" test below.
            string srcTranspInternac = ndCP.Attributes["TranspInternac"].Value;
            string scrEntTrasnsp = ndCP.Attributes["EntradaSalidaMerc"] == null ? null : ndCP.Attributes["EntradaSalidaMerc"].Value;


            // For a T comprobante BienesTransp must equal the ClaveProdServ of at least one
            // Concepto; the value is placed between single quotes in the XPath text, evaluated
            // from the root element.
            if (TipoDeComprobante == "T" && 
                xmlCfdi.DocumentElement.SelectNodes(String.Format("./cfdi:Conceptos/cfdi:Concepto[@ClaveProdServ = '{0}']",ndMercancia.Attributes["BienesTransp"].Value), nms).Count == 0)
            {
                msgError += formaMsgError("CP999", string.Format("Error no clasificado: La clave registrada en el atributo ClaveProdServ a nivel CFDI no corresponde a la registrada en este atributo <{0}>. ({1})",
                    ndMercancia.Attributes["BienesTransp"] == null ? "" : ndMercancia.Attributes["BienesTransp"].Value,
                    ndMercancia.Attributes["BienesTransp"] == null ? "No se puede omitir" : "No se encontró ClaveProdServ coincidente"
                ));
            }
            if (TipoDeComprobante == "I" && !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_ClaveProdServCP, ndMercancia.Attributes["BienesTransp"].Value))
            {
                msgError += formaMsgError("CP999", string.Format("El tipo de comprobante es <I> y el atributo Mercancia:BienesTransp <{0}> tiene una clave diferente del catálogo catCartaPorte:c_ClaveProdServCP.",ndMercancia.Attributes["BienesTransp"].Value));
            }

            //89.- Mercancias:Mercancia:MaterialPeligroso >> MEDIANTE CLAVE c_ClaveProdServCP SE OBTIENE EL MATERIAL PELIGROSO
            string esMaterialPeligroso = consultaCatSat.CP10_getValorMaterialPeligroso_c_ClaveProdServCP(ndMercancia.Attributes["BienesTransp"].Value);
            // The catalog's hazardous column decides whether MaterialPeligroso may appear: "1" or
            // "0,1" require the attribute, "0" forbids it, and any other result, including a key
            // not found, gives CP999. Only presence is checked here, not whether the value is "Sí"
            // or "No".
            switch (esMaterialPeligroso)
            {
                case "0,1":
                case "1":
                    if(!(ndMercancia.Attributes["MaterialPeligroso"] != null))
                    {
                        msgError += formaMsgError("CP155", string.Format("El valor registrado en el atributo Mercancia:MaterialPeligroso <NULO> no es válido o el valor registrado en el atributo Mercancias:Mercancia:BienesTransp <{0}> contiene el valor 0 (cero) en la columna Material peligroso del catálogo catCartaPorte:c_ClaveProdServCP. (Requiere especificar valor Mercancia:MaterialPeligroso ya que BienesTransp contiene <{1}> en columna Material peligroso)",
                            ndMercancia.Attributes["BienesTransp"].Value, esMaterialPeligroso));
                    }
                    break;
                case "0":
                    if(ndMercancia.Attributes["MaterialPeligroso"] != null)
                    {
                        msgError += formaMsgError("CP155", string.Format("El valor registrado en el atributo Mercancia:MaterialPeligroso <{0}> no es válido o el valor registrado en el atributo Mercancias:Mercancia:BienesTransp <{1}> contiene el valor 0 (cero) en la columna Material peligroso del catálogo catCartaPorte:c_ClaveProdServCP. (Mercancia:MaterialPeligroso NO DEBE EXISTIR YA QUE BienesTransp NO ES MATERIAL PELIGROSO )",
                            ndMercancia.Attributes["MaterialPeligroso"].Value, ndMercancia.Attributes["BienesTransp"].Value, esMaterialPeligroso));
                    }
                    break;
                default:
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado: No se obtuvo el valor de Material Peligroso para BienesTransp <{0}>.",ndMercancia.Attributes["BienesTransp"].Value));
                    break;
            }

            //90.- Mercancias:Mercancia:CveMaterialPeligroso
            if (ndMercancia.Attributes["MaterialPeligroso"] != null && ndMercancia.Attributes["MaterialPeligroso"].Value == "Sí")
            {
                // CveMaterialPeligroso is required and must be a c_MaterialPeligrosoVer31 key when
                // MaterialPeligroso is exactly "Sí"; with "No", another value or no attribute, it
                // must be absent.
                if (ndMercancia.Attributes["CveMaterialPeligroso"] == null || !consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_MaterialPeligrosoVer31, ndMercancia.Attributes["CveMaterialPeligroso"].Value))
                {
                    msgError += formaMsgError("CP156", string.Format("El valor registrado en el atributo Mercancia:CveMaterialPeligroso <{0}> es diferente a las establecidas en el catálogo catCartaPorte:c_MaterialPeligroso o no existe dicho atributo.",ndMercancia.Attributes["CveMaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }
            else if(ndMercancia.Attributes["CveMaterialPeligroso"] != null)
            {
                msgError += formaMsgError("CP156", string.Format("El valor registrado en el atributo Mercancia:CveMaterialPeligroso <{0}> es diferente a las establecidas en el catálogo catCartaPorte:c_MaterialPeligroso o no existe dicho atributo. (NO DEBE EXISTIR DEBIDO A QUE NO ES MATERIAL PELIGROSO)",ndMercancia.Attributes["CveMaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["CveMaterialPeligroso"].Value));
            }

            //91. 
            if (ndMercancia.Attributes["CveMaterialPeligroso"] != null)
            {
                // Embalaje follows CveMaterialPeligroso: required and in c_TipoEmbalaje when the
                // key exists, forbidden otherwise.
                if (ndMercancia.Attributes["Embalaje"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEmbalaje, ndMercancia.Attributes["Embalaje"].Value))
                {
                    msgError += formaMsgError("CP157", string.Format("El atributo Mercancia:Embalaje <{0}> no existe o el valor registrado no coincide con una clave del catálogo catCartaPorte:c_TipoEmbalaje o no existe el atributo Mercancias:Mercancia:CveMaterialPeligroso <{1}> para que dicho atributo sea registrado.",ndMercancia.Attributes["Embalaje"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["Embalaje"].Value + " no existe en catálogo", ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }
            else if(ndMercancia.Attributes["Embalaje"] != null)
            {
                msgError += formaMsgError("CP157", string.Format("El atributo Mercancia:Embalaje <{0}> no existe o el valor registrado no coincide con una clave del catálogo catCartaPorte:c_TipoEmbalaje o no existe el atributo Mercancias:Mercancia:CveMaterialPeligroso <NO EXISTE> para que dicho atributo sea registrado. (El atributo Mercancia:Embalaje no debe existir)",ndMercancia.Attributes["Embalaje"].Value));
            }

            //92.
            if (ndMercancia.Attributes["SectorCOFEPRIS"] != null)
            {
                // The catalog test and the sector switch both run, so an unknown sector yields
                // CP158 followed by CP999.
                if(!consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_SectorCOFEPRIS, ndMercancia.Attributes["SectorCOFEPRIS"].Value))
                {
                    msgError += formaMsgError("CP158", string.Format("El valor registrado en el atributo Mercancia:SectorCOFEPRIS <{0}> no coincide con una clave del catálogo catCartaPorte:c_SectorCOFEPRIS", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                }

                // Each sector key requires one set of attributes and forbids the others, and each
                // set is tested with a single condition. Example: sector "04" needs NomQuimico and
                // NumCAS and forbids the medicine and pesticide attributes; adding Fabricante
                // gives CP999 while CP162 stays clear.
                switch(ndMercancia.Attributes["SectorCOFEPRIS"].Value)
                {
                    // Sectors "01" and "03" require the same eight attributes and forbid the same
                    // eight, differing only in the code reported.
                    case "01":
                        //c.
                        if (ndMercancia.Attributes["DenominacionGenericaProd"] == null ||
                            ndMercancia.Attributes["DenominacionDistintivaProd"] == null ||
                            ndMercancia.Attributes["Fabricante"] == null ||
                            ndMercancia.Attributes["FechaCaducidad"] == null ||
                            ndMercancia.Attributes["LoteMedicamento"] == null ||
                            ndMercancia.Attributes["FormaFarmaceutica"] == null ||
                            ndMercancia.Attributes["CondicionesEspTransp"] == null ||
                            ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] == null)
                        {
                            msgError += formaMsgError("CP159", String.Format("Los atributos Mercancias:Mercancia:DenominacionGenericaProd, Mercancias:Mercancia:DenominacionDistintivaProd, Mercancias:Mercancia:Fabricante, Mercancias:Mercancia:FechaCaducidad, Mercancias:Mercancia:LoteMedicamento, Mercancias:Mercancia:FormaFarmaceutica, Mercancias:Mercancia:CondicionesEspTransp y Mercancias:Mercancia:RegistroSanitarioFolioAutorizacion deben contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contiene el valor <01-Medicamentos>"
                                , ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        // c. ::  NombreIngredienteActivo,NomQuimico,NumCAS,NumRegSanPlagCOFEPRIS,DatosFabricante,DatosFormulador,DatosMaquilador y UsoAutorizado no deberán existir
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] != null ||
                            ndMercancia.Attributes["NomQuimico"] != null ||
                            ndMercancia.Attributes["NumCAS"] != null ||
                            ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null ||
                            ndMercancia.Attributes["DatosFabricante"] != null ||
                            ndMercancia.Attributes["DatosFormulador"] != null ||
                            ndMercancia.Attributes["DatosMaquilador"] != null ||
                            ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", String.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    // Sector "02" requires seven attributes including NombreIngredienteActivo and
                    // NomQuimico, and forbids nine.
                    case "02":
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] == null ||
                              ndMercancia.Attributes["NomQuimico"] == null ||
                              ndMercancia.Attributes["Fabricante"] == null ||
                              ndMercancia.Attributes["FechaCaducidad"] == null ||
                              ndMercancia.Attributes["LoteMedicamento"] == null ||
                              ndMercancia.Attributes["FormaFarmaceutica"] == null ||
                              ndMercancia.Attributes["CondicionesEspTransp"] == null)
                        {
                            msgError += formaMsgError("CP160", String.Format("Los atributos Mercancias:Mercancia:NombreIngredienteActivo, Mercancias:Mercancia:NomQuimico, Mercancias:Mercancia:Fabricante, Mercancias:Mercancia:FechaCaducidad, Mercancias:Mercancia:LoteMedicamento, Mercancias:Mercancia:FormaFarmaceutica y Mercancias:Mercancia:CondicionesEspTransp deben de contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contiene el valor 02 con descripción Precursores y químicos de uso dual." 
                                , ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["DenominacionGenericaProd"] != null ||
                            ndMercancia.Attributes["DenominacionDistintivaProd"] != null ||
                            ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null ||
                            ndMercancia.Attributes["NumCAS"] != null ||
                            ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null ||
                            ndMercancia.Attributes["DatosFabricante"] != null ||
                            ndMercancia.Attributes["DatosFormulador"] != null ||
                            ndMercancia.Attributes["DatosMaquilador"] != null ||
                            ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", String.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    case "03":
                        if(ndMercancia.Attributes["DenominacionGenericaProd"] == null ||
                            ndMercancia.Attributes["DenominacionDistintivaProd"] == null ||
                            ndMercancia.Attributes["Fabricante"] == null ||
                            ndMercancia.Attributes["FechaCaducidad"] == null ||
                            ndMercancia.Attributes["LoteMedicamento"] == null ||
                            ndMercancia.Attributes["FormaFarmaceutica"] == null ||
                            ndMercancia.Attributes["CondicionesEspTransp"] == null ||
                            ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] == null)
                        {
                            msgError += formaMsgError("CP161", String.Format("Los atributos Mercancias:Mercancia:DenominacionGenericaProd, Mercancias:Mercancia:DenominacionDistintivaProd, Mercancias:Mercancia:Fabricante, Mercancias:Mercancia:FechaCaducidad, Mercancias:Mercancia:LoteMedicamento, Mercancias:Mercancia:FormaFarmaceutica, Mercancias:Mercancia:CondicionesEspTransp y Mercancias:Mercancia:RegistroSanitarioFolioAutorizacion deben contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}>contenga el valor 03- Psicotrópicos y estupefacientes"
                                , ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] != null ||
                            ndMercancia.Attributes["NomQuimico"] != null ||
                            ndMercancia.Attributes["NumCAS"] != null ||
                            ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null ||
                            ndMercancia.Attributes["DatosFabricante"] != null ||
                            ndMercancia.Attributes["DatosFormulador"] != null ||
                            ndMercancia.Attributes["DatosMaquilador"] != null ||
                            ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", String.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    // Sector "04" requires only NomQuimico and NumCAS.
                    case "04":
                        if(ndMercancia.Attributes["NomQuimico"] == null ||
                            ndMercancia.Attributes["NumCAS"] == null
                            )
                        {
                            msgError += formaMsgError("CP162", String.Format("Los atributos Mercancias:Mercancia:NomQuimico y Mercancias:Mercancia:NumCAS deben contener un valor cuando el atributo Mercancias:Mercancias:SectorCOFEPRIS <{0}> contenga el valor 04- Sustancias tóxicas"
                                , ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] != null ||
                            ndMercancia.Attributes["DenominacionGenericaProd"] != null ||
                            ndMercancia.Attributes["DenominacionDistintivaProd"] != null ||
                            ndMercancia.Attributes["Fabricante"] != null ||
                            ndMercancia.Attributes["FechaCaducidad"] != null ||
                            ndMercancia.Attributes["LoteMedicamento"] != null ||
                            ndMercancia.Attributes["FormaFarmaceutica"] != null ||
                            ndMercancia.Attributes["CondicionesEspTransp"] != null ||
                            ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null ||
                            ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null ||
                            ndMercancia.Attributes["DatosFabricante"] != null ||
                            ndMercancia.Attributes["DatosFormulador"] != null ||
                            ndMercancia.Attributes["DatosMaquilador"] != null ||
                            ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", String.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    // Sector "05" requires the six pesticide attributes and forbids the ten
                    // others.
                    case "05":
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] == null ||
                            ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] == null ||
                            ndMercancia.Attributes["DatosFabricante"] == null ||
                            ndMercancia.Attributes["DatosFormulador"] == null ||
                            ndMercancia.Attributes["DatosMaquilador"] == null ||
                            ndMercancia.Attributes["UsoAutorizado"] == null)
                        {
                            msgError += formaMsgError("CP163", String.Format("Los atributos Mercancias:Mercancia:NombreIngredienteActivo”, Mercancias:Mercancia:NumRegSanPlagCOFEPRIS”, Mercancias:Mercancia:DatosFabricante”, Mercancias:Mercancia:DatosFormulador”, Mercancias:Mercancia:DatosMaquilador” y Mercancias:Mercancia:UsoAutorizado” deben contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga el valor 05 - Plaguicidas y fertilizantes"
                                , ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["NomQuimico"] != null ||
                            ndMercancia.Attributes["DenominacionGenericaProd"] != null ||
                            ndMercancia.Attributes["DenominacionDistintivaProd"] != null ||
                            ndMercancia.Attributes["Fabricante"] != null ||
                            ndMercancia.Attributes["FechaCaducidad"] != null ||
                            ndMercancia.Attributes["LoteMedicamento"] != null ||
                            ndMercancia.Attributes["FormaFarmaceutica"] != null ||
                            ndMercancia.Attributes["CondicionesEspTransp"] != null ||
                            ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null  ||
                            ndMercancia.Attributes["NumCAS"] != null)
                        {
                            msgError += formaMsgError("CP999", String.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    default:
                        msgError += formaMsgError("CP999", String.Format("Error no clasificado: Valor no identificado para atributo Mercancia:SectorCOFEPRIS <{0}>", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        break;
                }
            }
            else if(ndMercancia.Attributes["NombreIngredienteActivo"] != null ||
                ndMercancia.Attributes["NomQuimico"] != null ||
                ndMercancia.Attributes["DenominacionGenericaProd"] != null ||
                ndMercancia.Attributes["DenominacionDistintivaProd"] != null ||
                ndMercancia.Attributes["Fabricante"] != null ||
                ndMercancia.Attributes["FechaCaducidad"] != null ||
                ndMercancia.Attributes["LoteMedicamento"] != null ||
                ndMercancia.Attributes["FormaFarmaceutica"] != null ||
                ndMercancia.Attributes["CondicionesEspTransp"] != null ||
                ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null ||
                ndMercancia.Attributes["NumCAS"] != null ||
                ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null ||
                ndMercancia.Attributes["DatosFabricante"] != null ||
                ndMercancia.Attributes["DatosFormulador"] != null ||
                ndMercancia.Attributes["DatosMaquilador"] != null ||
                ndMercancia.Attributes["UsoAutorizado"] != null
                )
            {
                // Without SectorCOFEPRIS none of the sector attributes may appear; one present is
                // enough for this CP999.
                msgError += formaMsgError("CP999", String.Format("Error no clasificado:  El atributo Mercancia:SectorCOFEPRIS es NULO, no se deben utilizar los atributos correspondientes", ""));
            }

            //93.
            if(ndCP.Attributes["TranspInternac"].Value == "Sí" && ndCP.Attributes["EntradaSalidaMerc"] != null
                && ndCP.Attributes["EntradaSalidaMerc"].Value == "Entrada" &&  ndMercancia.Attributes["SectorCOFEPRIS"] != null
                && (ndMercancia.Attributes["SectorCOFEPRIS"].Value == "01" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "02" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "03") )
            {
                // PermisoImportacion is required when TranspInternac is "Sí", EntradaSalidaMerc is
                // "Entrada" and the sector is "01", "02" or "03"; in every other combination it
                // must be absent.
                if(ndMercancia.Attributes["PermisoImportacion"] == null)
                {
                    msgError += formaMsgError("CP164", String.Format("El atributo Mercancia:PermisoImportacion no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 01, 02 o 03, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contenga el valor Salida",
                        ndMercancia.Attributes["SectorCOFEPRIS"].Value,
                        ndCP.Attributes["TranspInternac"].Value,
                        ndCP.Attributes["EntradaSalidaMerc"].Value));
                }
            }
            else if(ndMercancia.Attributes["PermisoImportacion"] != null)
            {
                msgError += formaMsgError("CP164", String.Format("El atributo Mercancia:PermisoImportacion <{3}> no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 01, 02 o 03, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contenga el valor Salida",
                        ndMercancia.Attributes["SectorCOFEPRIS"] == null ? "NULO" : ndMercancia.Attributes["SectorCOFEPRIS"].Value,
                        ndCP.Attributes["TranspInternac"].Value,
                        ndCP.Attributes["EntradaSalidaMerc"] == null ? "NULO" : ndCP.Attributes["EntradaSalidaMerc"].Value,
                        ndMercancia.Attributes["PermisoImportacion"].Value));
            }

            //94.
            if (ndCP.Attributes["TranspInternac"].Value == "Sí" && ndCP.Attributes["EntradaSalidaMerc"] != null
                && ndCP.Attributes["EntradaSalidaMerc"].Value == "Entrada" && ndMercancia.Attributes["SectorCOFEPRIS"] != null
                && (ndMercancia.Attributes["SectorCOFEPRIS"].Value == "01" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "02" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "04" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "05"))
            {
                // FolioImpoVUCEM follows the same import condition for sectors "01", "02", "04"
                // and "05". Example: an import of sector "03" must not carry it.
                if (ndMercancia.Attributes["FolioImpoVUCEM"] == null)
                {
                    msgError += formaMsgError("CP165", String.Format("El atributo Mercancia:FolioImpoVUCEM no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un  valor diferente de 01, 02, 04  o 05, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No y el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida",
                        ndMercancia.Attributes["SectorCOFEPRIS"].Value,
                        ndCP.Attributes["TranspInternac"].Value,
                        ndCP.Attributes["EntradaSalidaMerc"].Value));
                }
            }
            else if(ndMercancia.Attributes["FolioImpoVUCEM"] != null)
            {
                msgError += formaMsgError("CP165", String.Format("El atributo Mercancia:FolioImpoVUCEM <{3}> no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un  valor diferente de 01, 02, 04  o 05, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No y el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida",
                        ndMercancia.Attributes["SectorCOFEPRIS"] == null ? "NULO" : ndMercancia.Attributes["SectorCOFEPRIS"].Value,
                        ndCP.Attributes["TranspInternac"].Value,
                        ndCP.Attributes["EntradaSalidaMerc"] == null ? "NULO" : ndCP.Attributes["EntradaSalidaMerc"].Value,
                        ndMercancia.Attributes["FolioImpoVUCEM"].Value));                
            }

            //95.
            if (ndCP.Attributes["TranspInternac"].Value == "Sí" && ndCP.Attributes["EntradaSalidaMerc"] != null
                && ndCP.Attributes["EntradaSalidaMerc"].Value == "Entrada" && ndMercancia.Attributes["SectorCOFEPRIS"] != null
                && ndMercancia.Attributes["SectorCOFEPRIS"].Value == "04")
            {
                // RazonSocialEmpImp follows the import condition for sector "04" only.
                if(ndMercancia.Attributes["RazonSocialEmpImp"] == null)
                {
                    msgError += formaMsgError("CP166", String.Format("El atributo Mercancia:RazonSocialEmpImp no debe existir cuando Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 04, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida",
                        ndMercancia.Attributes["SectorCOFEPRIS"].Value,
                        ndCP.Attributes["TranspInternac"].Value,
                        ndCP.Attributes["EntradaSalidaMerc"].Value));
                }
            }
            else if(ndMercancia.Attributes["RazonSocialEmpImp"] != null)
            {
                msgError += formaMsgError("CP166", String.Format("El atributo Mercancia:RazonSocialEmpImp <{3}> no debe existir cuando Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 04, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida",
                    ndMercancia.Attributes["SectorCOFEPRIS"] == null ? "NULO" : ndMercancia.Attributes["SectorCOFEPRIS"].Value,
                    ndCP.Attributes["TranspInternac"].Value,
                    ndCP.Attributes["EntradaSalidaMerc"] == null ? "NULO" : ndCP.Attributes["EntradaSalidaMerc"].Value,
                    ndMercancia.Attributes["RazonSocialEmpImp"].Value));
            }

            //96.
            if(existeTransporteAereo && ndMercancia.Attributes["ValorMercancia"] == null)
            {
                // With TransporteAereo every Mercancia needs ValorMercancia; other modes leave it
                // optional.
                msgError += formaMsgError("CP167", String.Format("El atributo Mercancia:ValorMercancia no existe o está vacío. (Requerido para Transporte Aereo)",
                    ""));
            }

            //97.
            if (ndMercancia.Attributes["ValorMercancia"] != null)
            {
                //.. Si ValordeMercancia existe, debe existir Moneda
                if (ndMercancia.Attributes["Moneda"] == null)
                {
                    msgError += formaMsgError("CP168", String.Format("El atributo Mercancia:Moneda no existe o está vacío, o no existe el atributo Mercancia:ValorMercancia <{0}>. (DEBE EXISTIR)",
                        ndMercancia.Attributes["ValorMercancia"].Value));
                }
            }
            else if(ndMercancia.Attributes["Moneda"] != null)
            {
                // Moneda without ValorMercancia is reported too, so the two must appear together
                // or not at all.
                msgError += formaMsgError("CP168", String.Format("El atributo Mercancia:Moneda <{0}> no existe o está vacío, o no existe el atributo Mercancia:ValorMercancia <NO EXISTE>. (NO DEBE EXISTIR)",
                        ndMercancia.Attributes["Moneda"].Value));
            }

            //98.
            if (ndCP.Attributes["TranspInternac"].Value == "Sí")
            {
                // TipoMateria is required and must be a c_TipoMateria key for international
                // transport, and forbidden for domestic transport.
                if(ndMercancia.Attributes["TipoMateria"] == null || !consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoMateria,ndMercancia.Attributes["TipoMateria"].Value))
                {
                    msgError += formaMsgError("CP170", String.Format("El atributo Mercancia:TipoMateria <{0}> no contiene un valor del catálogo catCartaPorte:c_TipoMateria o está vacío y el atributo CartaPorte:TranspInternac <{1}> contiene el valor <Sí>",
                        ndMercancia.Attributes["TipoMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["TipoMateria"].Value,
                        ndCP.Attributes["TranspInternac"].Value));
                }
            }
            else if(ndMercancia.Attributes["TipoMateria"] != null)
            {
                msgError += formaMsgError("CP170", String.Format("El atributo Mercancia:TipoMateria <{0}> no contiene un valor del catálogo catCartaPorte:c_TipoMateria o está vacío y el atributo CartaPorte:TranspInternac <{1}> contiene el valor <Sí> (No debe existir)",
                    ndMercancia.Attributes["TipoMateria"].Value,
                    ndCP.Attributes["TranspInternac"].Value));
            }

            //99.
            if(ndMercancia.Attributes["TipoMateria"] != null && ndMercancia.Attributes["TipoMateria"].Value == "05")
            {
                // DescripcionMateria is required when TipoMateria is "05" and forbidden for any
                // other value or when TipoMateria is absent.
                if(ndMercancia.Attributes["DescripcionMateria"] == null)
                {
                    msgError += formaMsgError("CP171", String.Format("El atributo Mercancia:DescripcionMateria <{0}> no debe existir cuando el valor registrado en el atributo Mercancias:Mercancia:TipoMateria <{1}> es diferente de 05 (Debe existir)",
                        ndMercancia.Attributes["DescripcionMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["DescripcionMateria"].Value,
                        ndMercancia.Attributes["TipoMateria"].Value));
                }
            }
            else if (ndMercancia.Attributes["DescripcionMateria"] != null)
            {
                msgError += formaMsgError("CP171", String.Format("El atributo Mercancia:DescripcionMateria <{0}> no debe existir cuando el valor registrado en el atributo Mercancias:Mercancia:TipoMateria <{1}> es diferente de 05 (No debe existir)",
                        ndMercancia.Attributes["DescripcionMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["DescripcionMateria"].Value,
                        ndMercancia.Attributes["TipoMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["TipoMateria"].Value
                        ));
            }

            //100.
            if(srcTranspInternac == "Sí")
            {
                // International transport needs DocumentacionAduanera only for "Entrada"; for
                // "Salida" it is optional. Domestic transport must not have it.
                if(scrEntTrasnsp == "Entrada" && ndMercancia["cartaporte31:DocumentacionAduanera"] == null)
                {
                    msgError += formaMsgError("CP172", String.Format("El nodo Mercancia:DocumentacionAduanera <NO EXISTE> no debe existir cuando se registre el valor <No> en el atributo CartaPorte:TranspInternac <{0}> (EntradaSalidaMerc <{1}>)",
                        srcTranspInternac,scrEntTrasnsp));
                }
            }
            else
            {
                if(ndMercancia["cartaporte31:DocumentacionAduanera"] != null)
                {
                    msgError += formaMsgError("CP172", String.Format("El nodo Mercancia:DocumentacionAduanera <EXISTE> no debe existir cuando se registre el valor <No> en el atributo CartaPorte:TranspInternac",
                        srcTranspInternac));
                
                }
            }
            foreach (XmlNode ndDocAdu in ndMercancia.SelectNodes("./cartaporte31:DocumentacionAduanera",nms))
            {
                // Each DocumentacionAduanera node is checked with the complement's
                // EntradaSalidaMerc, which is null when absent.
                validaDocumentacionAduanera(ndDocAdu, scrEntTrasnsp);
            }

            if (TipoDeComprobante == "T")
            {
                // For a T comprobante, BienesTransp equal to either of two fixed keys requires
                // GuiasIdentificacion; other cases do not check the node.
                if (ndMercancia.Attributes["BienesTransp"].Value == "31181701" || ndMercancia.Attributes["BienesTransp"].Value == "24112700")
                {
                    if(ndMercancia["cartaporte31:GuiasIdentificacion"] == null)
                    {
                        msgError += formaMsgError("CP177", String.Format("No existe el nodo Mercancia:GuiasIdentificacion <NO EXISTE> o se registro este nodo cuando el tipo de comprobante <{0}> es diferente de T o el valor registrado en el atributo Comprobante:ClaveProdServ es distinto de 31181701 y de 24112700 <EXISTEN>.", TipoDeComprobante));
                    }
                }
            }


            foreach (XmlNode ndCantTrans in ndMercancia.SelectNodes("./cartaporte31:CantidadTransporta", nms))
            {
                // Each CantidadTransporta is checked against the Ubicacion IDs of the whole
                // complement.
                validaNodoMercanciasMercanciaCantidadTransporta(ndCantTrans, ndCP);
            }

            //198 .- El nodo Mercancia:DetalleMercancia debe existir cuando existe el nodo Mercancias:TransporteMaritimo
            if (existeTransporteMaritimo)
            {
                // DetalleMercancia is required with TransporteMaritimo and forbidden without it.
                if (ndMercancia["cartaporte31:DetalleMercancia"] == null)
                {
                    msgError += formaMsgError("CP181", string.Format("No existe el nodo Mercancia:DetalleMercancia, se registro sin información o no existe el nodo Mercancias:TransporteMaritimo. (Existe Mercancias:TransporteMaritimo, DetalleMercancia debe existir)", ""));
                }
            }
            else if(ndMercancia["cartaporte31:DetalleMercancia"] != null)
            {
                msgError += formaMsgError("CP181", string.Format("No existe el nodo Mercancia:DetalleMercancia, se registro sin información o no existe el nodo Mercancias:TransporteMaritimo. (NO Existe Mercancias:TransporteMaritimo, DetalleMercancia NO debe existir)", ""));                
            }

        }

        /// <summary>
        /// Checks that IDOrigen and IDDestino point to an Ubicacion with the matching
        /// TipoUbicacion, and that CvesTransporte appears only when several transport modes exist.
        /// Both ID attributes are read directly and must exist.
        /// </summary>
        private void validaNodoMercanciasMercanciaCantidadTransporta(XmlNode ndCantidadTransporta, XmlNode ndCP)
        {
            //1.-    CartaPorte/Mercancias/Mercancia/CantidadTransporta:IDOrigen (Namespace: cartaporte31; Nodo: CartaPorte/Mercancias/Mercancia/CantidadTransporta, Atributo: IDOrigen)
            object conteoUbicaciones = ndCP.GetXElement().XPathEvaluate(string.Format("count(./cartaporte31:Ubicaciones/cartaporte31:Ubicacion[@TipoUbicacion = 'Origen' and @IDUbicacion = '{0}'])",ndCantidadTransporta.Attributes["IDOrigen"].Value), nms);
            // XPath count returns a double, converted to Int16 here. Example: IDOrigen "A" that
            // matches one Origen Ubicacion gives 1; one that matches only a Destino gives 0 and
            // CP178.
            int cantUbicacionesOrigen = conteoUbicaciones == null ? 0 : Convert.ToInt16(conteoUbicaciones);

            conteoUbicaciones = ndCP.GetXElement().XPathEvaluate(string.Format("count(./cartaporte31:Ubicaciones/cartaporte31:Ubicacion[@TipoUbicacion = 'Destino' and @IDUbicacion = '{0}'])", ndCantidadTransporta.Attributes["IDDestino"].Value), nms);
            int cantUbicacionesDestino = conteoUbicaciones == null ? 0 : Convert.ToInt16(conteoUbicaciones);

            // Counts the transport flags. With Autotransporte and TransporteFerroviario the count
            // is 2, so CvesTransporte becomes required and must be a c_CveTransporte key; with one
            // mode or none it must be absent.
            int cantTipoTransporte = (existeTransporteFerroviario ? 1 : 0) + (existeAutotransporte ? 1 : 0) + (existeTransporteMaritimo ? 1 : 0) + (existeTransporteAereo ? 1 : 0);

            if (cantUbicacionesOrigen == 0)
            {
                msgError += formaMsgError("CP178", String.Format("El atributo CantidadTransporta:IDOrigen <{0}> no existe, está vacío o no coincide con un valor registrado en el atributo Ubicacion:IDUbicacion.",
                                    ndCantidadTransporta.Attributes["IDOrigen"].Value));
            }

            if (cantUbicacionesDestino == 0)
            {
                msgError += formaMsgError("CP179", String.Format("El atributo CantidadTransporta:IDDestino <{0}> no existe, está vacío o no coincide con un valor registrado en el atributo “Ubicacion:IDUbicacion”.",
                                    ndCantidadTransporta.Attributes["IDDestino"].Value));
            }
            if (cantTipoTransporte > 1)
            {
                if(ndCantidadTransporta.Attributes["CvesTransporte"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_CveTransporte, ndCantidadTransporta.Attributes["CvesTransporte"].Value))
                {
                    msgError += formaMsgError("CP180", String.Format("El atributo CantidadTransporta:CvesTransporte <{0}> no existe, es diferente de alguna de las claves del catálogo catCartaPorte:c_CveTransporte, o no existe más de un nodo Mercancias:Autotransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo, Mercancias:TransporteFerroviario <{1}>.",
                        ndCantidadTransporta.Attributes["CvesTransporte"] == null ? "NO ESPECIFICADO" : ndCantidadTransporta.Attributes["CvesTransporte"].Value, cantTipoTransporte));
                }
            }
            else if(ndCantidadTransporta.Attributes["CvesTransporte"] != null)
            {
                msgError += formaMsgError("CP180", String.Format("El atributo CantidadTransporta:CvesTransporte <{0}> no existe, es diferente de alguna de las claves del catálogo catCartaPorte:c_CveTransporte, o no existe más de un nodo Mercancias:Autotransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo, Mercancias:TransporteFerroviario <{1}>.",ndCantidadTransporta.Attributes["CvesTransporte"] == null ? "NO ESPECIFICADO" : ndCantidadTransporta.Attributes["CvesTransporte"].Value, cantTipoTransporte));
            }
        }

        /// <summary>
        /// Checks the environmental insurance pair and the Remolques node of Autotransporte.
        /// Seguros and IdentificacionVehicular with ConfigVehicular must exist, since they are
        /// dereferenced directly.
        /// </summary>
        private void validaNodoMercanciasAutotransporte(XmlNode ndAutotransporte, XmlNode ndCP)
        {
            // 191.-   Seguros/AseguraMedAmbiente de  autotransporte 
            object conteoMaterialPeligroso = ndCP.GetXElement().XPathEvaluate("count(./cartaporte31:Mercancias/cartaporte31:Mercancia[@MaterialPeligroso = 'Sí'])", nms);
            int cantMercanciasMercanciaMaterialPeligroso = conteoMaterialPeligroso == null ? 0 : Convert.ToInt16(conteoMaterialPeligroso);
            bool esMaterialPeligroso = cantMercanciasMercanciaMaterialPeligroso > 0;
            if (esMaterialPeligroso)
            {
                if (ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"] == null || string.IsNullOrEmpty(ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"].Value))
                {       
                    msgError += formaMsgError("CP182", string.Format("No existe el atributo Seguros:AseguraMedAmbiente, se registro sin información o el valor del atributo Mercancia:MaterialPeligroso es No. (AseguraMedAmbiente NO EXISTE)", ""));
                }
            }
            else if(ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"] != null)
            {
                msgError += formaMsgError("CP182", string.Format("No existe el atributo Seguros:AseguraMedAmbiente <{0}>, se registro sin información o el valor del atributo Mercancia:MaterialPeligroso es No. (NO EXISTE MaterialPeligroso <Sí>)", ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"].Value));
            }

            //192
            if (ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"] != null)
            {
                // PolizaMedAmbiente is required with AseguraMedAmbiente and forbidden without it;
                // only presence is tested.
                if (ndAutotransporte["cartaporte31:Seguros"].Attributes["PolizaMedAmbiente"] == null)
                {
                    msgError += formaMsgError("CP183", string.Format("No existe el atributo Seguros:PolizaMedAmbiente <{0}>, se registro sin información o no existe el atributo Seguros:AseguraMedAmbiente <{1}>.", (ndAutotransporte["cartaporte31:Seguros"].Attributes["PolizaMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte31:Seguros"].Attributes["PolizaMedAmbiente"].Value),
                                                                                                                            (ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"].Value)));
                }
            }
            else if (ndAutotransporte["cartaporte31:Seguros"].Attributes["PolizaMedAmbiente"] != null)
            {
                msgError += formaMsgError("CP183", string.Format("No existe el atributo Seguros:PolizaMedAmbiente <{0}>, se registro sin información o no existe el atributo Seguros:AseguraMedAmbiente <{1}>.", (ndAutotransporte["cartaporte31:Seguros"].Attributes["PolizaMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte31:Seguros"].Attributes["PolizaMedAmbiente"].Value),
                                                                                                                        (ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte31:Seguros"].Attributes["AseguraMedAmbiente"].Value)));
            }

            //193 .- El nodo Autotransporte:Remolques dependerá del valor registrado en el atributo IdentificacionVehicular:ConfigVehicular
            string claveValorRemolque = consultaCatSat.CP20_getValorRemolque_c_ConfigAutotransporte(ndAutotransporte["cartaporte31:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value);
            // The Remolque column is compared as exact text. "0, 1", written with a space, leaves
            // Remolques optional; "1" requires it; "0" and every other value, including an empty
            // result, forbid it.
            switch (claveValorRemolque)
            {
                case "0, 1":
                    break;
                case "0":
                default:
                    if(!(ndAutotransporte["cartaporte31:Remolques"] == null))
                    {
                        msgError += formaMsgError("CP184", string.Format("No existe el nodo Autotransporte:Remolques <{0}>, se registro sin información o el valor registrado en el atributo IdentificacionVehicular:ConfigVehicular <{1}> contiene un valor diferente de 0,1 o 1 en la columna Remolque <{2}> del catálogo c_ConfigAutotransporte.",
                            (ndAutotransporte["cartaporte31:Remolques"] == null ? "NO EXISTE" : "EXISTE"), 
                            ndAutotransporte["cartaporte31:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value,
                            claveValorRemolque));
                    }
                    break;
                case "1":
                    if (!(ndAutotransporte["cartaporte31:Remolques"] != null))
                    {
                        msgError += formaMsgError("CP184", string.Format("No existe el nodo Autotransporte:Remolques <{0}>, se registro sin información o el valor registrado en el atributo IdentificacionVehicular:ConfigVehicular <{1}> contiene un valor diferente de 0,1 o 1 en la columna Remolque <{2}> del catálogo c_ConfigAutotransporte.",
                            (ndAutotransporte["cartaporte31:Remolques"] == null ? "NO EXISTE" : "EXISTE"),
                            ndAutotransporte["cartaporte31:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value,
                            claveValorRemolque));
                    }
                    break;
            }

        }

        /// <summary>
        /// Ties PermisoTempNavegacion to NacionalidadEmbarc and validates each Contenedor.
        /// NacionalidadEmbarc is read directly and must exist.
        /// </summary>
        private void validaNodoMercanciasTransporteMaritimo(XmlNode ndTransMar, XmlNode ndCP)
        {
            //194. El atributo PermisoTempNavegacion dependerá del valor en el atributo NacionalidadEmbarc
            if (ndTransMar.Attributes["NacionalidadEmbarc"].Value != "MEX")
            {
                // Any nationality other than "MEX" requires PermisoTempNavegacion; "MEX" forbids
                // it.
                if (ndTransMar.Attributes["PermisoTempNavegacion"] == null)
                {
                    msgError += formaMsgError("CP185", string.Format("El atributo TransporteMaritimo:PermisoTempNavegacion no debe existir cuando el valor registrado en el atributo TransporteMaritimo:NacionalidadEmbarc <{0}> es MEX", ndTransMar.Attributes["NacionalidadEmbarc"].Value));
                }
            }
            else if(ndTransMar.Attributes["PermisoTempNavegacion"] != null)
            {
                msgError += formaMsgError("CP185", string.Format("El atributo TransporteMaritimo:PermisoTempNavegacion <{0}> no debe existir cuando el valor registrado en el atributo TransporteMaritimo:NacionalidadEmbarc <{1}> es MEX", ndTransMar.Attributes["PermisoTempNavegacion"].Value,ndTransMar.Attributes["NacionalidadEmbarc"].Value));
            }

            //195 .- Revisión de Contenedor
            foreach (XmlNode ndContene in ndTransMar.SelectNodes("./cartaporte31:Contenedor",nms))
            {
                // Each Contenedor is checked on its own, so several failing containers give
                // several CP186 lines.
                validaNodoMercanciasTransporteMaritimoContenedor(ndContene);
            }

        }

        /// <summary>
        /// Checks which Contenedor attributes must go together for its TipoContenedor and forbids
        /// RemolquesCCP for any type other than "CM011". TipoContenedor must exist.
        /// </summary>
        private void validaNodoMercanciasTransporteMaritimoContenedor(XmlNode ndConten)
        {
            // For "CM011", MatriculaContenedor and NumPrecinto must be absent while
            // IdCCPRelacionado, PlacaVMCCP and FechaCertificacionCCP must be present; any other
            // type needs the opposite. One CP186 line lists all five values, whichever attribute
            // failed.
            if (ndConten.Attributes["TipoContenedor"].Value == "CM011")
            {
                if (ndConten.Attributes["MatriculaContenedor"] != null || ndConten.Attributes["NumPrecinto"] != null
                    || ndConten.Attributes["IdCCPRelacionado"] == null || ndConten.Attributes["PlacaVMCCP"] == null
                    || ndConten.Attributes["FechaCertificacionCCP"] == null)
                {
                    msgError += formaMsgError("CP186", string.Format("El valor registrado en el atributo TransporteMaritimo:Contenedor:TipoContenedor <{0}> es diferente de CM011, TransporteMaritimo:Contenedor:NumPrecinto <{1}> y TransporteMaritimo:Contenedor:MatriculaContenedor <{2}> deben contener un valor y TransporteMaritimo:Contenedor:IdCCPRelacionado <{3}>, TransporteMaritimo:Contenedor:PlacaVMCCP <{4}> y TransporteMaritimo:Contenedor:FechaCertificacionCCP <{5}> no deben existir",
                                ndConten.Attributes["TipoContenedor"].Value,
                                ndConten.Attributes["NumPrecinto"] == null ? "NO EXISTE" : ndConten.Attributes["NumPrecinto"].Value,
                                ndConten.Attributes["MatriculaContenedor"] == null ? "NO EXISTE" : ndConten.Attributes["MatriculaContenedor"].Value,
                                ndConten.Attributes["IdCCPRelacionado"] == null ? "NO EXISTE" : ndConten.Attributes["IdCCPRelacionado"].Value,
                                ndConten.Attributes["PlacaVMCCP"] == null ? "NO EXISTE" : ndConten.Attributes["PlacaVMCCP"].Value,
                                ndConten.Attributes["FechaCertificacionCCP"] == null ? "NO EXISTE" : ndConten.Attributes["FechaCertificacionCCP"].Value));
                }
            }
            else
            {
                if (ndConten.Attributes["MatriculaContenedor"] == null || ndConten.Attributes["NumPrecinto"] == null
                    || ndConten.Attributes["IdCCPRelacionado"] != null || ndConten.Attributes["PlacaVMCCP"] != null
                    || ndConten.Attributes["FechaCertificacionCCP"] != null)
                {
                    msgError += formaMsgError("CP186", string.Format("El valor registrado en el atributo TransporteMaritimo:Contenedor:TipoContenedor <{0}> es diferente de CM011, TransporteMaritimo:Contenedor:NumPrecinto <{1}> y TransporteMaritimo:Contenedor:MatriculaContenedor <{2}> deben contener un valor y TransporteMaritimo:Contenedor:IdCCPRelacionado <{3}>, TransporteMaritimo:Contenedor:PlacaVMCCP <{4}> y TransporteMaritimo:Contenedor:FechaCertificacionCCP <{5}> no deben existir",
                                ndConten.Attributes["TipoContenedor"].Value,
                                ndConten.Attributes["NumPrecinto"] == null ? "NO EXISTE" : ndConten.Attributes["NumPrecinto"].Value,
                                ndConten.Attributes["MatriculaContenedor"] == null ? "NO EXISTE" : ndConten.Attributes["MatriculaContenedor"].Value,
                                ndConten.Attributes["IdCCPRelacionado"] == null ? "NO EXISTE" : ndConten.Attributes["IdCCPRelacionado"].Value,
                                ndConten.Attributes["PlacaVMCCP"] == null ? "NO EXISTE" : ndConten.Attributes["PlacaVMCCP"].Value,
                                ndConten.Attributes["FechaCertificacionCCP"] == null ? "NO EXISTE" : ndConten.Attributes["FechaCertificacionCCP"].Value));
                }
            }

            //Contenedor.RemolquesCCP no debe existir cuando el valor del atributo Contenedor.TipoContenedor sea distinto de CM011
            if (ndConten.Attributes["TipoContenedor"].Value != "CM011")
            {
                // RemolquesCCP is not checked for "CM011"; for every other type its presence gives
                // CP187.
                if(ndConten["cartaporte31:RemolquesCCP"] != null)
                {
                    msgError += formaMsgError("CP187", string.Format("El atributo TransporteMaritimo:Contenedor:TipoContenedor <{0}> contiene un valor distinto de CM011 y el atributo TransporteMaritimo:Contenedor:RemolquesCCP no debe existir", ndConten.Attributes["TipoContenedor"].Value));
                }
            }
        }

        /// <summary>
        /// Requires exactly one of RFCEmbarcador and NumRegIdTribEmbarc, then ties
        /// ResidenciaFiscalEmbarc to NumRegIdTribEmbarc.
        /// </summary>
        private void validaNodoMercanciasTransporteAereo(XmlNode ndTransporteAereo)
        {
            //196
            if(ndTransporteAereo.Attributes["RFCEmbarcador"] != null)
            {
                // CP188 and CP189 test the same pairing, so a node with both attributes or with
                // neither gets both codes.
                if(ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
                {
                    msgError += formaMsgError("CP188", string.Format("El valor registrado en el atributo TransporteAereo:RFCEmbarcador <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TransporteAereo:NumRegIdTribEmbarc <{1}>.",
                        ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                        ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else if(ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] == null)
            {
                msgError += formaMsgError("CP188", string.Format("El valor registrado en el atributo TransporteAereo:RFCEmbarcador <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TransporteAereo:NumRegIdTribEmbarc <{1}>.",
                        ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                        ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
            }

            //197.- La información en el atributo TransporteAereo:NumRegIdTribEmbarc dependerá del valor registrado en el atributo TransporteAereo:RFCEmbarcador
            if (ndTransporteAereo.Attributes["RFCEmbarcador"] == null)
            {
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] == null)
                {
                    msgError += formaMsgError("CP189", string.Format("No existe información en el atributo TransporteAereo:NumRegIdTribEmbarc <{1}> o ya se registro el atributo TransporteAereo:RFCEmbarcador <{0}>.",
                        ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                        ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else
            {
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
                {
                    msgError += formaMsgError("CP189", string.Format("No existe información en el atributo TransporteAereo:NumRegIdTribEmbarc <{1}> o ya se registro el atributo TransporteAereo:RFCEmbarcador <{0}>.",
                        ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                        ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }


            //198   
            if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
            {
                // With NumRegIdTribEmbarc present, ResidenciaFiscalEmbarc must exist, differ from
                // "MEX" and be a c_Pais key; without it, ResidenciaFiscalEmbarc must be absent.
                if(ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] == null || ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value == "MEX" 
                    || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value))
                {
                    msgError += formaMsgError("CP190", string.Format("No existe el atributo TransporteAereo:ResidenciaFiscalEmbarc <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX, o no existe el atributo NumregIdTribEmbarc <{1}>.",
                        ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : "",
                        ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else if(ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null)
            {
                msgError += formaMsgError("CP190", string.Format("No existe el atributo TransporteAereo:ResidenciaFiscalEmbarc <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX, o no existe el atributo NumregIdTribEmbarc <{1}>.",
                        ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : "",
                        ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));                
            }
        }

        /// <summary>
        /// Checks ToneladasNetasCarro against the container weights and whether Contenedor may
        /// appear, using the Contenedor column value passed in by validaNodoMercancias.
        /// </summary>
        private void validaNodoMercanciasTransporteFerroviarioCarro(XmlNode ndCarro, string valorContenedorTipoServ)
        {
            //199 Remolques que constituyen la plataforma del equipo
            if(ndCarro["cartaporte31:Contenedor"] != null)
            {
                // PesoNetoMercancia of every Contenedor child is summed in kilograms, divided by
                // 1000 and rounded to three decimals with tipoRedondeo before the exact
                // comparison. Example: 12344.5 kg gives 12.3445 tonnes, which is 12.345 with
                // AwayFromZero and 12.344 with ToEven. ToneladasNetasCarro must exist on this
                // path.
                object sumaPesoMercProducto = ndCarro.GetXElement().XPathEvaluate("sum(./cartaporte31:Contenedor/@PesoNetoMercancia)", nms);
                decimal pesoMercCarroPropNeto = sumaPesoMercProducto == null ? 0 : Convert.ToDecimal(sumaPesoMercProducto);
                decimal regPesoMercCarroPropNeto = (pesoMercCarroPropNeto/1000);
                if (Convert.ToDecimal(ndCarro.Attributes["ToneladasNetasCarro"].Value) != RedondeaADecimales(regPesoMercCarroPropNeto, 3, this.tipoRedondeo))
                {
                    msgError += formaMsgError("CP191", String.Format("No existe el atributo Carro:ToneladasNetasCarro <{0}>, está vacío, o la suma <{1}> no corresponde con los valores registrados en el atributo Contenedor:PesoNetoMercancia.",
                        ndCarro.Attributes["ToneladasNetasCarro"].Value,
                        RedondeaADecimales(regPesoMercCarroPropNeto, 3, this.tipoRedondeo)));
                } 

            }
            else if (ndCarro.Attributes["ToneladasNetasCarro"] == null || String.IsNullOrEmpty(ndCarro.Attributes["ToneladasNetasCarro"].Value))
            {
                // Without Contenedor only the presence and non-emptiness of ToneladasNetasCarro
                // are checked.
                msgError += formaMsgError("CP191", String.Format("No existe el atributo Carro:ToneladasNetasCarro <{0}>, está vacío, o la suma no corresponde con los valores registrados en el atributo Contenedor:PesoNetoMercancia.",
                    ndCarro.Attributes["ToneladasNetasCarro"] == null ? "" : ndCarro.Attributes["ToneladasNetasCarro"].Value));
            }


            //200
            if (valorContenedorTipoServ == "1")
            {
                // Contenedor is required when the column value is "1" and forbidden for any other
                // value, including null from the lookup.
                if (ndCarro["cartaporte31:Contenedor"] == null)
                {
                    msgError += formaMsgError("CP192", String.Format("No existe el nodo Carro:Contenedor <NO EXISTE>, se registro sin información, o el valor registrado en el atributo Mercancias:TransporteFerroviario:TipoDeServicio contiene un valor diferente de 1 en la columna Contenedor <{0}> del catálogo catCartaPorte:c_TipoDeServicio."
                        ,valorContenedorTipoServ));
                }
            }
            else if(ndCarro["cartaporte31:Contenedor"] != null)
            {
                msgError += formaMsgError("CP192", String.Format("No existe el nodo Carro:Contenedor <EXISTE>, se registro sin información, o el valor registrado en el atributo Mercancias:TransporteFerroviario:TipoDeServicio contiene un valor diferente de 1 en la columna Contenedor <{0}> del catálogo catCartaPorte:c_TipoDeServicio."
                    , valorContenedorTipoServ));
            }
        }
        /// <summary>
        /// Requires FiguraTransporte when Autotransporte exists and, if the node is present,
        /// requires an operator figure for road transport and validates each child.
        /// </summary>
        private void validaNodoFiguraTransporte()
        {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte", nms);



            //La información de la sección FiguraTransporte dependerá  de las secciones del complemento TransporteMaritimo , 
            //TransporteAereo, TransporteFerroviario y Autotransporte cuando el atributo CartaPorte:TranspInternac 
            //vale Sí y CartaPorte:EntradaSalidaMerc se registra con el valor Entrada; cuando CartaPorte:TranspInternac 
            //vale Sí y el atributo CartaPorte:EntradaSalidaMerc se registra con valor Salida.
            if (existeAutotransporte && ndCP["cartaporte31:FiguraTransporte"] == null)
            {
                msgError += formaMsgError("CP193", string.Format("No existe el nodo CartaPorte:FiguraTransporte o se registro sin información.", ""));
            }

            //201 .-TiposFigura
            if (ndCP["cartaporte31:FiguraTransporte"] == null)
            {
                // Nothing else applies when FiguraTransporte is absent; a missing node with
                // Autotransporte has just been reported.
                return;
            }
            XmlNode ndFiguraTransp = ndCP["cartaporte31:FiguraTransporte"];

            //202.- FiguraTransporte:TiposFigura
            // El nodo TiposFigura debe existir al menos una vez para la Figura de tipo Operador
            if (existeAutotransporte)
            {
                // Counts TiposFigura nodes whose TipoFigura is exactly '01'; with Autotransporte
                // at least one is required. Without Autotransporte no type is required.
                object existeFiguraTransporteTiposFiguraOperador = ndCP.GetXElement().XPathEvaluate("count(./cartaporte31:FiguraTransporte/cartaporte31:TiposFigura[@TipoFigura = '01'])", nms);
                Int16 cantidadFiguraTransporteTiposFiguraOperador = existeFiguraTransporteTiposFiguraOperador == null ? (Int16)0 : Convert.ToInt16(existeFiguraTransporteTiposFiguraOperador);
                if (cantidadFiguraTransporteTiposFiguraOperador == 0)
                {
                    msgError += formaMsgError("CP194", string.Format("No existe el nodo FiguraTransporte:TiposFigura o se registro sin información. (Requerido 1 FiguraTransporte.TiposFigura 01)", ""));
                }
            }


            //203
            foreach (XmlNode ndTipoFigu in ndFiguraTransp.ChildNodes)
            {
                // Every child node of FiguraTransporte is treated as a TiposFigura.
                validaNodoFiguraTransporteTiposFigura(ndTipoFigu);
            }

        }

        /// <summary>
        /// Applies the pairing rules for RFCFigura, NumRegIdTribFigura and ResidenciaFiscalFigura,
        /// the licence rule for TipoFigura "01", the PartesTransporte rule for "02" and "03", and
        /// validates each Domicilio. TipoFigura is read directly and must exist.
        /// </summary>
        private void validaNodoFiguraTransporteTiposFigura(XmlNode ndTiposFigura)
        {
            //1.- RFCFigura
            if (ndTiposFigura.Attributes["RFCFigura"] == null)
            {
                // CP195 and CP197 both require exactly one of RFCFigura and NumRegIdTribFigura, so
                // a figure with both or neither gets both codes.
                if(ndTiposFigura.Attributes["NumRegIdTribFigura"] == null)
                {
                    msgError += formaMsgError("CP195", string.Format("El valor registrado en el atributo TiposFigura:RFCFigura <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TiposFigura:NumRegIdTribFigura <{1}>.",
                        ndTiposFigura.Attributes["RFCFigura"] == null? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                        ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
                {
                    msgError += formaMsgError("CP195", string.Format("El valor registrado en el atributo TiposFigura:RFCFigura <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TiposFigura:NumRegIdTribFigura <{1}>.",
                        ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                        ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }

            //2.- NumLicencia
            if (ndTiposFigura.Attributes["TipoFigura"].Value == "01")
            {
                // TipoFigura "01" needs a NumLicencia that passes
                // ValidaRegex.es_CartaPorte_NumLicencia_Valido; any other type must not carry
                // NumLicencia.
                if(ndTiposFigura.Attributes["NumLicencia"] == null || !ValidaRegex.es_CartaPorte_NumLicencia_Valido(ndTiposFigura.Attributes["NumLicencia"].Value))
                {
                    msgError += formaMsgError("CP196", String.Format("No existe el atributo TiposFigura:NumLicencia <{0}>, no cumple con el patrón, o el valor registrado en el atributo TiposFigura:TIpoFigura <{1}> es diferente de 01.",
                        ndTiposFigura.Attributes["NumLicencia"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumLicencia"].Value,
                        ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["NumLicencia"] != null)
                {
                    msgError += formaMsgError("CP196", String.Format("No existe el atributo TiposFigura:NumLicencia <{0}>, no cumple con el patrón, o el valor registrado en el atributo TiposFigura:TIpoFigura <{1}> es diferente de 01.",ndTiposFigura.Attributes["NumLicencia"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumLicencia"].Value,
                        ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }

            //3.- NumRegIdTribFigura
            //    El valor registrado a nivel RFCFigura en la sección TiposFigura dependerá de la información registrada en el atributo NumRegIdTribFigura
            
            if (ndTiposFigura.Attributes["RFCFigura"] == null)
            {
                if(ndTiposFigura.Attributes["NumRegIdTribFigura"] == null)
                {
                    msgError += formaMsgError("CP197", string.Format("No existe información en el atributo TiposFigura:NumRegIdTribFigura <{1}> o ya se registro el atributo TiposFigura:RFCFigura <{0}>.",
                        ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                        ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));                    
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
                {
                    msgError += formaMsgError("CP197", string.Format("No existe información en el atributo TiposFigura:NumRegIdTribFigura <{1}> o ya se registro el atributo TiposFigura:RFCFigura <{0}>.",
                        ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                        ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }

            //4.- ResidenciaFiscalFigura
            //    El valor registrado a nivel TiposFigura:RFCFigura en la sección TiposFigura dependerá de la información registrada en 
            //    el atributo TiposFigura:NumRegIdTribFigura
            if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
            {
                // ResidenciaFiscalFigura must exist, differ from "MEX" and be a c_Pais key when
                // NumRegIdTribFigura is present, and must be absent otherwise.
                if(ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null || ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value == "MEX" 
                    || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value))
                {
                    msgError += formaMsgError("CP198", string.Format("No existe el atributo TiposFigura:ResidenciaFiscalFigura <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX o no existe el atributo NumRegIdTribFigura <{1}>.", 
                        ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value,
                        ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["ResidenciaFiscalFigura"] != null)
                {
                    msgError += formaMsgError("CP198", string.Format("No existe el atributo TiposFigura:ResidenciaFiscalFigura <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX o no existe el atributo NumRegIdTribFigura <{1}>.",
                        ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value,
                        ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }


            //5.- PartesTransporte

            //.. PartesTransporte debe existir cuando exista el valor 02 o 03 en el atributo TipoFigura
            if(ndTiposFigura.Attributes["TipoFigura"].Value == "02" || ndTiposFigura.Attributes["TipoFigura"].Value == "03")
            {
                // PartesTransporte is required for TipoFigura "02" or "03" and forbidden for any
                // other type.
                if(ndTiposFigura["cartaporte31:PartesTransporte"] == null)
                {
                    msgError += formaMsgError("CP199", string.Format("No existe el nodo TiposFigura:PartesTransporte <NO EXISTE>, se registro sin información o el valor registrado en el atributo TiposFigura:TipoFigura <{0}> tiene un valor diferente de 02 o 03.",ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura["cartaporte31:PartesTransporte"] != null)
                {
                    msgError += formaMsgError("CP199", string.Format("No existe el nodo TiposFigura:PartesTransporte <EXISTE>, se registro sin información o el valor registrado en el atributo TiposFigura:TipoFigura <{0}> tiene un valor diferente de 02 o 03.", ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }
            // Domicilio is optional here; each one found is validated with codes CP200 to CP204.
            foreach(XmlNode ndDom in ndTiposFigura.SelectNodes("./cartaporte31:Domicilio",nms))
            {
                validaNodoFiguraTransporteTiposFiguraDomicilio(ndDom);
            }

        }

        /// <summary>
        /// Same five address checks as for Ubicacion, with codes CP200 to CP204; Pais, CodigoPostal
        /// and Estado must exist.
        /// </summary>
        private void validaNodoFiguraTransporteTiposFiguraDomicilio(XmlNode ndDomicilio)
        {
            validaDomicilioColonia(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["CodigoPostal"].Value,
                ndDomicilio.Attributes["Colonia"] == null ? null : ndDomicilio.Attributes["Colonia"].Value,
                "CP200",
                "El atributo TiposFigura:Domicilio:Colonia no contiene una clave del catálogo de catCFDI:c_Colonia cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:CodigoPostal, o este está vacío."
            );
            validaDomicilioLocalidad(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["Estado"].Value,
                ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                "CP201",
                "El atributo TiposFigura:Domicilio:Localidad no contiene una clave del catálogo de c_Localidad cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, o este está vacío."
            );
            validaDomicilioMunicipio(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["Estado"].Value,
                ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                "CP202",
                "El atributo TiposFigura:Domicilio:Municipio no contiene una clave del catálogo de c_Municipio cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, o este está vacío."
            );
            validaDomicilioEstado(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["Estado"].Value,
                "CP203",
                "El atributo TiposFigura:Domicilio:Estado no contiene una clave del catálogo de c_Estado cuando la clave del país es MEX, USA o CAN, o la clave registrada no corresponde con el valor del atributo Domicilio:Pais, o este está vacío."
            );
            validaDomicilioCodigoPostal(ndDomicilio.Attributes["Pais"].Value,
                ndDomicilio.Attributes["CodigoPostal"].Value,
                ndDomicilio.Attributes["Estado"].Value,                
                ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                "CP204",
                "El atributo TiposFigura:Domicilio:CodigoPostal no contiene una clave del catálogo de c_CodigoPostal cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, Domicilio:Municipio y Domicilio:Localidad; o este está vacío."
            );

        }
        /// <summary>
        /// Checks one DocumentacionAduanera against the direction: Pedimento documents, the
        /// NumPedimento structure, IdentDocAduanero and RFCImpo. TipoDocumento is read directly and
        /// must exist.
        /// </summary>
        private void validaDocumentacionAduanera(XmlNode ndDocAdu, string entradaSalidaMerc)
        {
            //101.- Índice
            if (entradaSalidaMerc == "Salida" && ndDocAdu.Attributes["TipoDocumento"].Value == "01")
            {
                // TipoDocumento "01" is refused for "Salida"; its NumPedimento is then also
                // reported as not allowed below.
                msgError += formaMsgError("CP173", string.Format("El atributo DocumentacionAduanera:TipoDocumento no debe contener el valor 01 - Pedimento cuando se registre el valor Salida en el atributo CartaPorte:EntradaSalidaMerc", ""));
            }
            // Si EntradaSalidaMerc es Entrada y DocumentacionAduanera.TipoDocumento vale '01' (Pedimento)
            if (entradaSalidaMerc == "Entrada" && ndDocAdu.Attributes["TipoDocumento"].Value == "01")
            {
                // .. El atributo NumPedimento debe existir
                if (ndDocAdu.Attributes["NumPedimento"] == null)
                {
                        // For "Entrada" with TipoDocumento "01", NumPedimento is required and,
                        // when present, its structure is checked by validaPedimento; in every
                        // other case it must be absent.
                        msgError += formaMsgError("CP174", String.Format("El atributo DocumentacionAduanera:NumPedimento no existe, está vacío o no cuenta con la estructura definida", ""));  
                }
                //102.-
                if(ndDocAdu.Attributes["NumPedimento"] != null)
                {
                    validaPedimento(ndDocAdu.Attributes["NumPedimento"].Value);
                }
            }
            else
            {
                if (ndDocAdu.Attributes["NumPedimento"] != null)
                {
                    msgError += formaMsgError("CP174", String.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida (No debe existir)", ndDocAdu.Attributes["NumPedimento"].Value));
                }
            }
            //103
            if (ndDocAdu.Attributes["TipoDocumento"].Value != "01")
            {
                // IdentDocAduanero is required for every TipoDocumento except "01" and forbidden
                // for "01".
                if (ndDocAdu.Attributes["IdentDocAduanero"] == null )
                {
                    msgError += formaMsgError("CP175", String.Format("El atributo DocumentacionAduanera:IdentDocAduanero no debe existir cuando el atributo Mercancia:DocumentacionAduanera:TipoDocumento <{0}> es 01-Pedimento (Debe existir)", ndDocAdu.Attributes["TipoDocumento"].Value));  
                }
            }
            else
            {
                if (ndDocAdu.Attributes["IdentDocAduanero"] != null)
                {
                    msgError += formaMsgError("CP175", String.Format("El atributo DocumentacionAduanera:IdentDocAduanero <{0}> no debe existir cuando el atributo Mercancia:DocumentacionAduanera:TipoDocumento <{1}> es 01-Pedimento (No debe existir)",
                        ndDocAdu.Attributes["IdentDocAduanero"].Value,
                        ndDocAdu.Attributes["TipoDocumento"].Value));
                }
            }
            //104
            if(ndDocAdu.Attributes["NumPedimento"] != null)
            {
                // RFCImpo is required with NumPedimento and forbidden without it; only presence is
                // tested, not the RFC itself.
                if(ndDocAdu.Attributes["RFCImpo"] == null)
                {
                    msgError += formaMsgError("CP176", String.Format("El valor registrado en el atributo RFCImpo no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o es diferente a XAXX010101000 o XEXX010101000 (Debe existir)", ""));
                }
            }
            else
            {
                if (ndDocAdu.Attributes["RFCImpo"] != null)
                {
                    msgError += formaMsgError("CP176", String.Format("El valor registrado en el atributo RFCImpo <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o es diferente a XAXX010101000 o XEXX010101000 (No debe existir)", ndDocAdu.Attributes["RFCImpo"].Value));
                }
            }
        }

        /// <summary>
        /// Splits NumPedimento at fixed positions and checks each part; every failed part appends
        /// its own CP174. The value must have at least 21 characters, since the last part is read
        /// from index 15 for six characters; a shorter value throws ArgumentOutOfRangeException.
        /// </summary>
        private void validaPedimento(string numPedimento)
        {
            if (String.IsNullOrEmpty(numPedimento))
            {
                msgError += formaMsgError("CP174", String.Format("El atributo DocumentacionAduanera:NumPedimento no existe, está vacío o no cuenta con la estructura definida. (NO ESPECIFICADO)", ""));  
                return;
            }
            //..1. Los dos primeros caracteres identifican el “Año” del numPedimento
            String claveDosUltimosDigitosAnio = numPedimento.Substring(0, 2);
            //..2. Los dos caracteres 5,6 corresponden a la clave de “Aduana” del numPedimento
            String claveAduana = numPedimento.Substring(4, 2);
            //..3. Los 4 caracteres 9, 10, 11 y 12 corresponden a la “Patente” del numPedimento
            String clavePatente = numPedimento.Substring(8, 4);
            // 4. Los 6 caracteres 16,17,18,19,20 y 21 corresponden al número “Consecutivo” del numPedimento
            String claveConsecutivo = numPedimento.Substring(15, 6);

            // The year and consecutive parts must be digits, or the conversions throw. The current
            // two-digit year comes from the local clock, and a year prefix greater than it is
            // reported.
            Int16 ultimosDosDigitosAnioActual = Convert.ToInt16(System.DateTime.Now.ToString("yy"));
            Int16 ultimosDosDigitosAnioActual_x10 = Convert.ToInt16(System.DateTime.Now.AddYears(-10).ToString("yy"));
            // Filled through ref by the catalog call below; it stays 0 when the call does not set
            // it.
            int maxConsecutivoValido = 0;

            if (Convert.ToInt16(claveDosUltimosDigitosAnio) > ultimosDosDigitosAnioActual)
            {
                msgError += formaMsgError("CP174", String.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (AÑO)", numPedimento));  
            }
            // Characters at indexes 4-5 must be a catAduana key and characters at 8-11 a
            // catPatenteAduanal key.
            if(!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catAduana,claveAduana))
            {
                msgError += formaMsgError("CP174", String.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (ADUANA)", numPedimento));  
            }
            if(!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catPatenteAduanal, clavePatente))
            {
                msgError += formaMsgError("CP174", String.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (PATENTE)", numPedimento));
            }
            //Se obtiene el maximo consecutivo posible para una aduana patente de un año en especifico
            if(!(consultaCatSat.getMaximoConsecutivo_PedimentoAduanal(claveAduana, clavePatente, "20" + claveDosUltimosDigitosAnio,ref maxConsecutivoValido) 
                && (1 <= Convert.ToInt32(claveConsecutivo) && Convert.ToInt32(claveConsecutivo) <= maxConsecutivoValido) ))
            {
                // The consecutive at indexes 15-20 must lie between 1 and the maximum the catalog
                // returns for that aduana, patente and year, rebuilt as "20" plus the prefix.
                // Example: a maximum of 500 and consecutive "000501" give 501 and CP174
                // (CONSECUTIVO); a lookup that returns false is reported the same way.
                msgError += formaMsgError("CP174", String.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (CONSECUTIVO)", numPedimento));  
            }
        }

        /// <summary>
        /// se valida la colonia.
        /// </summary>
        private void validaDomicilioColonia(string pais, string cp, string colonia, string codigoError, string msgCodError)
        {
            // Colonia is optional: null or empty skips every check. Only a Mexican address is
            // compared with CodigoPostal through the catalog; for other countries any non-empty
            // text passes.
            if (colonia == null || String.IsNullOrEmpty(colonia))
            {
                return;
            }

            if (pais != "MEX" && String.IsNullOrEmpty(colonia) )
            {
                msgError += formaMsgError(codigoError, string.Format(msgCodError + " (Pais <{0}> distinto a <MEX>, se debe registrar Colonia como texto libre)", pais));
            }
            if (pais == "MEX")
            {
                if (String.IsNullOrEmpty(colonia) ||
                  !consultaCatSat.existeColoniaEnCodigoPostal(colonia, cp))
                {
                    msgError += formaMsgError(codigoError, string.Format(msgCodError + " (Para Pais <MEX>: No hay correspondencia entre Colonia <{0}> y CodigoPostal <{1}>)", colonia, cp));
                }
            }
        }

        /// <summary>
        /// Only Mexican addresses with a Localidad are checked: the key must belong to the given
        /// Estado. Other countries and an empty Localidad pass.
        /// </summary>
        private void validaDomicilioLocalidad(string pais, string estado, string localidad, string codError, string msgCodError)
        {
            if (pais != "MEX")
            {
                //el catálogo de localidades aplica solo para la República Mexicana y la clave del país diferente no aplica.
                return;
            }
            if (!String.IsNullOrEmpty(localidad))
            {
                if (!consultaCatSAT40.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX> no se encuentra Localidad <{0}> en Estado <{1}>)", localidad, estado));
                }
            }
        }

        /// <summary>
        /// Municipio is optional; a non-empty value is checked against Estado only for "MEX", and
        /// any text passes elsewhere.
        /// </summary>
        private void validaDomicilioMunicipio(string pais, string estado, string municipio, string codError, string msgCodError)
        {
            if (municipio == null || String.IsNullOrEmpty(municipio))
            {
                return;
            }
            if (pais != "MEX")
            {
                if (String.IsNullOrEmpty(municipio)) 
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Pais <{0}>, se debe registrar texto libre en Municipio)", pais));
                }
            }
            else if (String.IsNullOrEmpty(municipio) ||
                      !consultaCatSAT40.existeMunicipioEnEstadoEnPaisMex(municipio, estado)
                )
            {
               msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX>, Municipio <{0}> no pertenece a Estado <{1}>)", municipio, estado));
            }
        }

        /// <summary>
        /// For "MEX", "USA" and "CAN" the Estado key must match the country in the catalog; for any
        /// other country it only has to be non-empty.
        /// </summary>
        private void validaDomicilioEstado(string pais, string estado, string codError, string msgCodError)
        {
            if (pais == "MEX" || pais == "USA" || pais == "CAN")
            {
                if (!consultaCatSAT40.existeCveEstadoAcordeAPais(estado, pais))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Para el País <{0}> no corresponde Estado <{1}>)", pais, estado));
                }
            }
            else if (String.IsNullOrEmpty(estado))
            {
                msgError += formaMsgError(codError, string.Format(msgCodError + " (Estado es nulo o vacío)", ""));
            }
        }

        /// <summary>
        /// For other countries CodigoPostal only has to be non-empty; for "MEX" the combination of
        /// CodigoPostal, Estado, Municipio and Localidad must exist in the catalog, with a null
        /// Municipio or Localidad passed through.
        /// </summary>
        private void validaDomicilioCodigoPostal(string pais, string cp, string estado, string municipio, string localidad, string codError, string msgCodError) 
        {
            if (pais != "MEX")
            {
                if (String.IsNullOrEmpty(cp))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Pais <{0}>, CodigoPostal debe tener texto libre)", pais));
                }
            }
            else if(!consultaCatSAT40.existeCpEnEstadoMunicipioyLocalidad(cp, estado, municipio, localidad))
            {
                msgError += formaMsgError(codError, string.Format(msgCodError + " (CodigoPostal <{0}>, Estado <{1}>, Municipio <{2}>, Localidad <{3}>)",cp,estado,municipio == null ? "NULO" : municipio, localidad == null ? "NULO" : localidad));
            }
        }

        /// <summary>
        /// Fills the shared state that every rule reads: TipoDeComprobante from the root, and the
        /// four transport flags from the sections found under CartaPorte/Mercancias. The flags are
        /// written only when CartaPorte is found under Complemento.
        /// </summary>
        private void  obtenInformacionGeneral()
        {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte31:CartaPorte", nms);
            // TipoDeComprobante must exist on the root; a missing attribute throws before any rule
            // runs.
            TipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value; 
            
            

            if(ndCP != null)
            {
                existeAutotransporte = !(ndCP.SelectSingleNode("./cartaporte31:Mercancias/cartaporte31:Autotransporte",nms) == null);
                existeTransporteFerroviario = !(ndCP.SelectSingleNode("./cartaporte31:Mercancias/cartaporte31:TransporteFerroviario",nms) == null);
                existeTransporteMaritimo = !(ndCP.SelectSingleNode("./cartaporte31:Mercancias/cartaporte31:TransporteMaritimo",nms) == null);
                existeTransporteAereo = !(ndCP.SelectSingleNode("./cartaporte31:Mercancias/cartaporte31:TransporteAereo", nms) == null);
            }
        }

        /// <summary>
        /// Runs the root, receptor and concept rules in that order; validaNodoConceptos also sets
        /// esTransporteIntermodal.
        /// </summary>
        private void validaComprobante()
        {
            validaNodoComprobante();
            validaNodoReceptor();
            validaNodoConceptos();
        }

        private void validaNodoComprobante()
        {

            string monedaComprobante = xmlCfdi.DocumentElement.Attributes["Moneda"].Value;
            decimal totalComprobante = Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["Total"].Value);

            //108.- Comprobante:Version 
            if (xmlCfdi.DocumentElement.Attributes["Version"].Value != "4.0")
            {
                msgError += formaMsgError("CP101", string.Format("El valor registrado en este atributo (Version <{0}>) es diferente a <4.0>", xmlCfdi.DocumentElement.Attributes["Version"].Value));
            }

            //2 TipoDeComprobante
            switch (TipoDeComprobante)
            {
                //En caso de que TipoDeComprobante vale T (‘Traslado’)
                case "T":
                    // .. Subtotal debe ser 0.
                    if (Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["SubTotal"].Value) != new decimal(0))
                    {
                        // SubTotal is parsed with the thread culture and compared with zero as a
                        // decimal, so "0.00" passes and "0.01" gives CP102.
                        msgError += formaMsgError("CP102", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de <T> o <I>, o el valor registrado en el atributo Comprobante:Subtotal <{0}> es diferente de cero (para comprobante de tipo Traslado)", xmlCfdi.DocumentElement.Attributes["SubTotal"].Value));
                    }
                    //.. La moneda debe ser XXX
                    if (monedaComprobante != "XXX")
                    {
                        msgError += formaMsgError("CP103", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T o el valor registrado en el atributo Comprobante:Moneda <{0}> es diferente de XXX.", monedaComprobante));
                    }
                    //.. El total debe ser 0
                    if (totalComprobante != new decimal(0))
                    {
                        msgError += formaMsgError("CP105", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T o I, o el valor registrado en el atributo Comprobante:Total <{0}> es diferente de cero.", totalComprobante));
                    }
                    break;
                //En caso de que TipoDeComprobante vale I (‘Ingreso’)
                case "I":
                    //.. La moneda debe ser diferente de XXX
                    if (monedaComprobante == "XXX")
                    {
                        msgError += formaMsgError("CP104", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de I o el valor registrado en el atributo Comprobante:Moneda es igual a <XXX>.", monedaComprobante));
                    }
                    break;
                default:
                    msgError += formaMsgError("CP102", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de <T> o <I>, o el valor registrado en el atributo Comprobante:Subtotal es diferente de cero", TipoDeComprobante));
                    break;
            }

        }

        private void validaNodoReceptor()
        {
            XmlNode ndReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
            switch (TipoDeComprobante)
            {
                //traslado
                case "T":
                    //El nodo Receptor>Rfc debe ser igual al nodo Emisor>Rfc, 
                    if (ndReceptor.Attributes["Rfc"].Value != rfcEmisor)
                    {
                        msgError += formaMsgError("CP107", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T y el valor registrado en el atributo Comprobante:Receptor:Rfc <{0}> es diferente al  registrado en Comprobante:Emisor:Rfc <{1}>.", ndReceptor.Attributes["Rfc"].Value, rfcEmisor));
                    }
                    //Si el nodo Receptor>UsoCFDI es igual a S01;
                    string sinefectos = "";
                    switch (versionCFDI)
                        {
                            case versionCFDIType.VERSION_40:
                                sinefectos = "S01";
                                break;
                            default:
                                throw new NotImplementedException();
                        }
                    if (ndReceptor.Attributes["UsoCFDI"].Value != sinefectos)
                    {
                        msgError += formaMsgError("CP111", string.Format("El valor registrado en el atributo Receptor:UsoCFDI <{0}>, es distinto de <S01 (Sin efectos fiscales)>", ndReceptor.Attributes["UsoCFDI"].Value));
                    }
                    break;
                case "I":
                    break;
                default:
                    msgError += formaMsgError("CP999", String.Format("Error no clasificado: El valor registrado en TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
                    break;
            }
        }

        /// <summary>
        /// Checks every Concepto ClaveProdServ against a fixed list of transport service keys, then
        /// compares the intermodal keys with the number of transport sections present.
        /// </summary>
        private void validaNodoConceptos()
        {
            List<string> listaClavesTransporte = new List<string>() { "78101500", "78101501", "78101502", "78101503",
                "78101600", "78101601", "78101602", "78101603", "78101604",
                "78101700", "78101701", "78101702", "78101703", "78101704", "78101705", "78101706",
                "78101800", "78101801", "78101802", "78101803", "78101804", "78101806", "78101807",
                "78101900", "78101901", "78101902", "78101903", "78101904", "78101905",
                "78102200", "78102201", "78102203", "78102204", "78102205",
                "78121603", "78141500", "78141501", "84121806", "92121800", "92121801", "92121802"
            };
            // Keys that mark the service as intermodal; any Concepto carrying one sets
            // esTransporteIntermodal whatever the comprobante type.
            List<string> listaIntermodal = new List<string>() { "78101900", "78101901", "78101902", "78101903", "78101904" };
            // Number of transport sections present, from 0 to 4.
            int cantidadTransporteExistente = ((existeTransporteFerroviario ? 1 : 0) + (existeAutotransporte ? 1 : 0) + (existeTransporteMaritimo ? 1 : 0) + (existeTransporteAereo ? 1 : 0));
            string rfcReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;
            // The query starts at the document with an absolute path; ClaveProdServ is read
            // directly and must exist on every Concepto.
            foreach (XmlNode ndConcepto in xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto",nms))
            {

                switch (TipoDeComprobante)
                {
                    case "I":
                        if (!listaClavesTransporte.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                        {
                            msgError += formaMsgError("CP109", String.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ <{1}> es diferente de alguna de las claves de servicio requeridas.", TipoDeComprobante, ndConcepto.Attributes["ClaveProdServ"].Value));
                        }
                        break;
                    case "T":
                        if (listaClavesTransporte.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                        {
                            msgError += formaMsgError("CP109", String.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ <{1}> es diferente de alguna de las claves de servicio requeridas.", TipoDeComprobante, ndConcepto.Attributes["ClaveProdServ"].Value));
                        }
                        break;
                    default:
                        break;
                }
                if (listaIntermodal.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                {
                    esTransporteIntermodal = true;
                }
            }
            switch (TipoDeComprobante)
            {
                case "I":
                    if (esTransporteIntermodal)
                    {
                        if (!(cantidadTransporteExistente >= 2))
                        {
                            msgError += formaMsgError("CP110", String.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las claves relacionadas con el transporte intermodal o existe un solo nodo de transporte.", TipoDeComprobante));
                        }
                    }
                    else if (cantidadTransporteExistente >= 2)
                    {
                        msgError += formaMsgError("CP110", String.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las claves relacionadas con el transporte intermodal o existe un solo nodo de transporte <{1}>.", TipoDeComprobante, cantidadTransporteExistente));
                    }
                    break;
                case "T":
                    if (esTransporteIntermodal || cantidadTransporteExistente >= 2)
                    {
                        msgError += formaMsgError("CP110", String.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las claves relacionadas con el transporte intermodal o existe un solo nodo de transporte <{1}>.", TipoDeComprobante, cantidadTransporteExistente));
                    }
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// Formats one message as code, " - ", description and the line separator. Example:
        /// ("CP115", "x") gives "CP115 - x" followed by vbCrLf.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            return String.Format("{0} - {1}{2}", codigoError, descripcion, vbCrLf);
        }

        /// <summary>
        /// Rounds to the given number of decimal places with the chosen midpoint rule; a negative
        /// precision throws. Example: 2.5 at precision 0 is 3 with AwayFromZero and 2 with ToEven.
        /// </summary>
        private static Decimal RedondeaADecimales(Decimal value, int precision, MidpointRounding pTipoRedondeo)
        {
            if (precision < 0)
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");

            return Math.Round(value, precision, pTipoRedondeo);
        }

        /// <summary>
        /// Cuts the digits beyond precision without rounding by scaling with ten to the power of
        /// precision. Example: 1.23456 with precision 2 scales to 123.456, truncates to 123 and
        /// divides back to 1.23; -1.239 gives -1.23 because Truncate moves toward zero. A value of
        /// 0 returns 0 directly.
        /// </summary>
        private static Decimal TruncateDecimalPlaces(Decimal value, int precision) {

            decimal step = 0;

            if (precision < 0)
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");

            try
            {
                if (value != 0)
                {
                    // Math.Pow returns a double; the cast to decimal throws OverflowException when
                    // ten to that power exceeds the decimal range, and step * value can overflow
                    // as well for large inputs.
                    step = (decimal)Math.Pow(10, precision);
                    decimal tmp = Math.Truncate(step * value);
                    step = tmp / step;
                }

                return step;
            }
            catch (Exception)
            {
                // The bare throw passes the exception on with its original stack trace.
                throw;
            }
        }
    }
}
