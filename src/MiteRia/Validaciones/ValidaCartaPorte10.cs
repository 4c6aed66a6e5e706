/*
 * Checks a CFDI 3.3 XML document that carries a CartaPorte 1.0 complement against a set of coded
 * rules, with codes running from CP101 to CP255 plus one generic code, and gathers every broken
 * rule into one text with one line per finding. The constructor checks its inputs and keeps the
 * XmlDocument. It also builds a LINQ to XML tree from it for XPath that returns numbers, registers
 * the namespace prefixes, and creates the catalog lookup object from the voucher's Fecha.
 * esComprobanteCartaPporte10_Valido_ReglasSAT clears the error text and reads the voucher type and
 * the transport nodes present into fields. It then runs the voucher checks, followed by the
 * CartaPorte, Ubicaciones, Mercancias and FiguraTransporte checks. Every check appends to the
 * shared msgError field through formaMsgError instead of stopping, so one call reports all
 * findings, and the result is true only when nothing was appended.
 */
#pragma warning disable 1591

namespace MiteRia.Validaciones {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using System.Xml.XPath;
    using MiteRia.DAL;
    using MiteRia.Extensiones;

    /// <summary>
    /// Because results build up in instance fields, concurrent calls on one instance would mix
    /// their error text. Sequential calls are fine, because the public method clears msgError
    /// before it starts.
    /// </summary>
    public class ValidaCartaPorte10 {

        #region Nombres Constantes

        /// <summary>
        /// Code used for findings that have no numbered rule of their own: an unrecognized
        /// TranspInternac value, and the station-type catalog check that accompanies CP126.
        /// </summary>
        private const string ERROR_GENERICO_CP10 = "ERR_NO_IDENT";

        #endregion //Nombres Constantes

        #region Fields
        /// <summary>
        /// Set to true by the constructor when Version is "3.3". Any other version throws before
        /// the object exists, so a constructed instance holds true here.
        /// </summary>
        bool esVersionCfdi33;
        /// <summary>
        /// Accumulated error text. Each finding appends one formaMsgError line. The public method
        /// clears this field at the start and hands it back through its ref parameter. Two helpers
        /// declare a local of the same name and reach this field through this.msgError.
        /// </summary>
        private string msgError = "";
        /// <summary>
        /// Rounding mode supplied by the caller. It is AwayFromZero when the constructor argument
        /// is omitted.
        /// </summary>
        MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;

        /// <summary>
        /// The voucher as an XmlDocument. Most checks query it with SelectSingleNode or
        /// SelectNodes, using the nms prefixes.
        /// </summary>
        XmlDocument xmlCfdi;
        /// <summary>
        /// LINQ to XML tree built once from xmlCfdi in the constructor. It serves XPathEvaluate
        /// calls whose expressions return numbers (count(...) and sum(...)), which SelectNodes
        /// cannot return.
        /// </summary>
        System.Xml.Linq.XDocument xDocCfdi;
        /// <summary>
        /// Maps the prefixes used in the XPath strings of this class to namespace URIs. XPath
        /// matches by URI, so those queries work whatever prefixes the document uses. The string
        /// indexers, such as node["cartaporte:Origen"], and the Prefix and Name comparisons instead
        /// match the literal qualified names written in the document.
        /// </summary>
        XmlNamespaceManager nms;
        /// <summary>
        /// Catalog lookup object. Every check against a catalog goes through it: station types,
        /// countries, postal codes, colonies, packaging, product keys and more. It receives the
        /// voucher's Fecha when it is created.
        /// </summary>
        CatalogosBdSat_DAL consultaCatSat;

        /// <summary>
        /// Voucher type read by obtenInformacionGeneral. The checks branch on "I" and "T", and any
        /// other value is reported as CP113.
        /// </summary>
        String TipoDeComprobante = "";

        /// <summary>
        /// These four flags record which transport nodes exist under CartaPorte/Mercancias. Several
        /// can be true at once, and most checks branch on them. All four false triggers CP164 in
        /// validaNodoMercancias.
        /// </summary>
        bool existeAutotransporteFederal = false;
        bool existeTransporteFerroviario = false;
        bool existeTransporteMaritimo = false;
        bool existeTransporteAereo = false;
        #endregion //Fields
        #region Constructores

        /// <summary>
        /// Rejects a null or empty document and an empty connection string, then accepts only
        /// Version "3.3". The root must also carry a Fecha attribute that parses as a date, because
        /// it is read before any field is stored.
        /// </summary>
        public ValidaCartaPorte10(XmlDocument xml, String pCadConex, MidpointRounding pTipoRedondeo = MidpointRounding.AwayFromZero) {
            TipoDeComprobante = "";
            tipoRedondeo = pTipoRedondeo;
            // Changes the culture of the calling thread, not just of this object. Every later
            // Convert.ToDecimal and Convert.ToDateTime on this thread, including in callers,
            // parses with es-MX rules, where "." is the decimal separator. Without this line,
            // parsing would follow whatever culture the thread had, and "1500.50" could be misread
            // under a culture that uses "." for grouping.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
            msgError = "";

            // The test goes through InnerXml, so a document with no content is refused here
            // instead of failing later on DocumentElement.
            if (xml == null || xml.InnerXml.Length == 0 || String.IsNullOrEmpty(pCadConex))
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");

            // Only the exact string "3.3" passes. "3.30" throws, and so does a missing Version
            // attribute.
            if (xml.DocumentElement.HasAttribute("Version") &&
                xml.DocumentElement.Attributes["Version"].Value.Equals("3.3"))
                esVersionCfdi33 = true;
            else throw new Exception("Version de CFDI no implementada");

            // Fecha is read without a presence check, so a missing attribute throws here. The
            // parsed date goes to the catalog object together with the connection string.
            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime( xml.DocumentElement.Attributes["Fecha"].Value ));
            xmlCfdi = xml;
            // The tree is built when this line runs. Later edits to xmlCfdi do not reach it, so
            // the counts and sums reflect the document as it was at construction.
            xDocCfdi = System.Xml.Linq.XDocument.Load(new XmlNodeReader(xmlCfdi));
            // Must come after xmlCfdi is assigned, because the namespace manager is built on that
            // document's NameTable.
            getXmlNamespaceManager();
        }


        /// <summary>
        /// The prefixes registered here are the ones the XPath strings rely on. A query that uses
        /// an unregistered prefix throws an XPathException.
        /// </summary>
        void getXmlNamespaceManager() {
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
            nms.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            nms.AddNamespace("cartaporte", "http://www.sat.gob.mx/CartaPorte");
            nms.AddNamespace("terceros", "http://www.sat.gob.mx/terceros");
        }
         
        #endregion //Constructores

        #region Metodos Publicos

        /// <summary>
        /// Realiza la validacion del comprobante relacionada a las especificadas en el Anexo 20 del SAT
        /// </summary>
        /// <param name="strMsgError">Parametro de salida que indica los errores que encuentra la validacion</param>
        /// <returns></returns>
        public Boolean esComprobanteCartaPporte10_Valido_ReglasSAT(ref String strMsgError) {
            // Cleared first so that a second call on the same instance does not carry earlier
            // findings. obtenInformacionGeneral must run before the checks, because they read
            // TipoDeComprobante and the transport flags it sets.
            msgError = "";
            obtenInformacionGeneral();

            //Validaciones del Comprobante
            validaComprobante();
            // Runs after the voucher checks. Both append to the same text, so voucher findings
            // come first and complement findings follow.
            validaComplementoCartaPorte10();
            
            // The result is true only when no finding was added. Each finding starts with a
            // non-blank code, so any appended line makes the trimmed text non-empty.
            strMsgError = msgError;
            return String.IsNullOrEmpty(msgError.Trim());
        }

        /// <summary>
        /// Fills the state the checks depend on. TipoDeComprobante is read from the root without a
        /// presence check. The four flags are assigned only when CartaPorte sits at
        /// /Comprobante/Complemento; otherwise they keep their previous values, which are false on
        /// a new instance.
        /// </summary>
        void obtenInformacionGeneral() {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte", nms);
            TipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            if (ndCP != null) {
                existeAutotransporteFederal = (ndCP.SelectSingleNode("./cartaporte:Mercancias/cartaporte:AutotransporteFederal", nms) != null);
                existeTransporteFerroviario = (ndCP.SelectSingleNode("./cartaporte:Mercancias/cartaporte:TransporteFerroviario", nms) != null);
                existeTransporteMaritimo = (ndCP.SelectSingleNode("./cartaporte:Mercancias/cartaporte:TransporteMaritimo", nms) != null);
                existeTransporteAereo = (ndCP.SelectSingleNode("./cartaporte:Mercancias/cartaporte:TransporteAereo", nms) != null);
            }
        }

        #endregion //Metodos Publicos

        #region Metodos Validaciones

        #region Validaciones Comprobante

        /// <summary>
        /// Runs the voucher-level checks in a fixed order. Each reads TipoDeComprobante, so
        /// obtenInformacionGeneral must already have run.
        /// </summary>
        void validaComprobante() {
            validaNodoComprobante();
            validaNodoCfdiRelacionados();
            validaNodoReceptor();
        }
        /// <summary>
        /// Moneda, Total and Version are read without presence checks, so all three must exist on
        /// the root. A "T" voucher needs SubTotal 0, Moneda "XXX" and Total 0. An "I" voucher needs
        /// a Moneda other than "XXX".
        /// </summary>
        void validaNodoComprobante() {
            XmlNode ndComprobante = xmlCfdi.DocumentElement;
            String moneda = ndComprobante.Attributes["Moneda"].Value;
            // Parsed under es-MX, the culture set in the constructor. For example, "0.00" becomes
            // 0 and passes the "T" total test.
            Decimal total = Convert.ToDecimal( ndComprobante.Attributes["Total"].Value );

            if (ndComprobante.Attributes["Version"].Value != "3.3") {
                msgError += formaMsgError("CP101", String.Format("El valor registrado en este atributo (Version <{0}>) es diferente a <3.3>", ndComprobante.Attributes["Version"].Value));
            }

            switch (TipoDeComprobante) {
                case "T":
                    // SubTotal is only read for "T" vouchers. Example: SubTotal "100.00" together
                    // with Moneda "MXN" adds both CP102 and CP103.
                    if (Convert.ToDecimal( ndComprobante.Attributes["SubTotal"].Value) != 0) {
                        msgError += formaMsgError("CP102", String.Format("El valor registrado en el atributo Subtotal <{0}> es diferente de cero o el valor del atributo TipoDeComprobante es diferente de <T>.", ndComprobante.Attributes["SubTotal"].Value));
                    }
                    if (moneda != "XXX") {
                        msgError += formaMsgError("CP103", String.Format("El valor registrado en el atributo Moneda <{0}> es diferente de <XXX>.", moneda));
                    }
                    if (total != 0) {
                        msgError += formaMsgError("CP105", String.Format("El valor registrado en el atributo Total <{0}> es diferente de cero o el valor del atributo TipoDeComprobante es diferente de <T>.", total));
                    }
                    break;
                case "I":
                    if (moneda == "XXX") {
                        msgError += formaMsgError("CP104", String.Format("El valor registrado en el atributo Moneda <{0}> es igual a <XXX>.", moneda));
                    }
                    break;
                default:
                    msgError += formaMsgError("CP113", String.Format("El valor registrado en TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
                    break;
            }
        }

        /// <summary>
        /// Applies only to an "I" voucher that has CfdiRelacionados, at least one Ubicacion with
        /// TipoEstacion '02', and a TransporteFerroviario node. In that case TipoRelacion must be
        /// "05", otherwise CP106 is added.
        /// </summary>
        void validaNodoCfdiRelacionados() {
            XmlNode ndCfdiRelacionados = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:CfdiRelacionados", nms);

            bool existeEstacionIntermedia = false;
            // count() yields a number rather than a node set, so the XDocument copy is used.
            // Convert.ToInt16 turns the returned double into a count, and any value above zero
            // marks an intermediate station.
            Object retValue = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte/cartaporte:Ubicaciones/cartaporte:Ubicacion[@TipoEstacion = '02'])", nms);
            existeEstacionIntermedia = retValue != null && Convert.ToInt16(retValue) > 0;

            if (ndCfdiRelacionados != null && TipoDeComprobante == "I") {
                if (existeEstacionIntermedia && existeTransporteFerroviario) {
                    // TipoRelacion is read without a presence check, so CfdiRelacionados must
                    // carry it once the conditions above hold.
                    if (ndCfdiRelacionados.Attributes["TipoRelacion"].Value != "05") {
                        msgError += formaMsgError("CP106", String.Format("El valor del atributo TipoDeComprobante <{0}> es diferente de <I>, o el valor registrado en el atributo TipoEstacion es diferente de <02 Intermedia>" +
                                                                          "{1}, o el nodo registrado en Mercancias es diferente de <TransporteFerroviario>{2}, o el valor del atributo TipoRelacion <{3}> es diferente de <05>.",
                                                                          TipoDeComprobante, (!existeEstacionIntermedia ? " (NO EXISTE nodo Ubicación con TipoEstacion = <02>)" : ""), (!existeTransporteFerroviario ? " (NO EXISTE nodo TransporteFerroviario)" : ""), ndCfdiRelacionados.Attributes["TipoRelacion"].Value));
                    }
                }
            }
        }
        /// <summary>
        /// Receptor is required. For "T" the receiver RFC must not be "XEXX010101000" (CP107) and
        /// UsoCFDI must be "P01" (CP109). "I" has no rules here. Rfc and UsoCFDI are read without
        /// presence checks.
        /// </summary>
        void validaNodoReceptor() {
            XmlNode ndReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);

            switch (TipoDeComprobante) {
                case "T":
                    // Exact string comparison, so an RFC that differs only in letter case is not
                    // matched.
                    if (ndReceptor.Attributes["Rfc"].Value == "XEXX010101000" ) {
                        msgError += formaMsgError("CP107", String.Format("El valor registrado en el atributo RFC <{0}> no es <XAXX010101000> o bien no existe en la lista de RFC inscritos no cancelados en el SAT (l_RFC).", ndReceptor.Attributes["Rfc"].Value));
                    }
                    if (ndReceptor.Attributes["UsoCFDI"].Value != "P01") { 
                        msgError += formaMsgError("CP109", String.Format("El valor registrado en el atributo UsoCFDI <{0}>, es diferente de <P01 (Por definir)>.", ndReceptor.Attributes["UsoCFDI"].Value));
                    }
                    break;
                case "I":
                    break;
                default:
                    msgError += formaMsgError("CP113", String.Format("El valor registrado en TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
                    break;
            }
        }



        #endregion //Validaciones Comprobante

        #region Complemento CartaPorte 1.0

        /// <summary>
        /// Each step reads CartaPorte again by its own path. validaNodoCartaPorte can return early,
        /// but the Ubicaciones, Mercancias and FiguraTransporte steps still run after it. The order
        /// only decides the order of the error lines.
        /// </summary>
        void validaComplementoCartaPorte10() {
            //Generales
            validaNodoCartaPorte();

            //Ubicaciones
            validaNodoUbicaciones();

            //Mercancias
            validaNodoMercancias();

            //Figura Transporte
            validaNodoFiguraTransporte();
        }

        /// <summary>
        /// Checks where CartaPorte sits and how many there are, which other complements appear with
        /// it, and the international-transport attributes. It also checks taxes and customs data,
        /// and the total distance. ndCP1 is searched anywhere in the document so that a misplaced
        /// node is still found, while ndCP is looked up only at its expected path. At least one
        /// CartaPorte must exist, since ndCP1.ParentNode is read without a null check.
        /// </summary>
        void validaNodoCartaPorte() {
            String nombresDiferentesComplemento = "";
            XmlNode ndCP1 = xmlCfdi.DocumentElement.SelectSingleNode("//cartaporte:CartaPorte", nms);
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte", nms);

            // Compares the literal qualified name, so the parent must be written with the "cfdi"
            // prefix. The method returns at once, because the remaining checks assume CartaPorte
            // is in place.
            if (ndCP1.ParentNode.Name != "cfdi:Complemento") {
                msgError += formaMsgError("CP110", String.Format("El nodo CartaPorte se debe registrar como un nodo hijo del nodo Complemento en el CFDI. (Esta en: <{0}>)", ndCP1.ParentNode.Name));
                return;
            }

            // Counts every CartaPorte anywhere in the document. Any count other than 1 stops the
            // method. Zero never reaches this line, because ndCP1 was dereferenced above.
            int coincidencias = xmlCfdi.DocumentElement.SelectNodes("//cartaporte:CartaPorte", nms).Count;
            if (coincidencias != 1) {
                msgError += formaMsgError("CP111", String.Format("Existe más de un nodo CartaPorte. (<{0}>)", coincidencias));
                return;
            }

            //Validacion de complementos adicionales.
            foreach (XmlNode nCompl in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes) {
                // Matches on prefixes, not namespaces. Any child of Complemento whose prefix is
                // neither "tfd" nor "cartaporte" is listed as not allowed; a terceros node, for
                // example, adds "terceros, ".
                if (nCompl.Prefix != "tfd" && nCompl.Prefix != "cartaporte") {
                    nombresDiferentesComplemento += nCompl.Prefix + ", ";
                }
            }
            // Every child of any ComplementoConcepto is listed whatever its prefix, so no
            // concept-level complement can appear alongside CartaPorte without CP112.
            if (xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms) != null) {
                foreach (XmlNode nConcepto in xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms)) {
                    nombresDiferentesComplemento += nConcepto.Prefix + ", ";
                }
            }
            if (nombresDiferentesComplemento != "") {
                // Removes the trailing ", ". For example, "terceros, terceros, " becomes
                // "terceros, terceros".
                nombresDiferentesComplemento = nombresDiferentesComplemento.Remove(nombresDiferentesComplemento.Length -2);
                msgError += formaMsgError("CP112", String.Format("El complemento registrado de manera adicional <{0}>, no corresponde con los complemento con los cuales puede coexistir.", nombresDiferentesComplemento));
            }

            //Dispara nuevamente la validacion de TipoDeComprobante
            if (xmlCfdi.DocumentElement.SelectNodes("//cartaporte:CartaPorte", nms).Count == 1) {
                if (TipoDeComprobante != "I" && TipoDeComprobante != "T") {
                    msgError += formaMsgError("CP113", String.Format("El valor registrado en TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
                }
            }

            // Reached when the CartaPorte found above is not at the absolute path
            // /Comprobante/Complemento/CartaPorte. Nothing below can run without it.
            if (ndCP == null) {
                return;
            }

            //Continua con las validaciones de CartaPorte
            bool EntradaSalidaMercSeEntregoValor = ((ndCP.Attributes["EntradaSalidaMerc"] != null) && !String.IsNullOrEmpty(ndCP.Attributes["EntradaSalidaMerc"].Value.Trim()));
            // Both flags treat an attribute that is absent, empty or only spaces as not given.
            bool ViaEntradaSalidaSeEntregoValor = ((ndCP.Attributes["ViaEntradaSalida"] != null) && !String.IsNullOrEmpty(ndCP.Attributes["ViaEntradaSalida"].Value.Trim()));

            // Counts InformacionAduanera nodes directly under each Concepto of the voucher. Zero
            // means no customs numbers were declared, which the "Sí" branch reports.
            int CantInformacionAduanera = Convert.ToInt16( xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto/cfdi:InformacionAduanera)", nms) ?? 0);
            // Traslados and Retenciones are looked for under each Concepto's Impuestos, not under
            // the voucher-level Impuestos node.
            var retValue = xDocCfdi.XPathEvaluate("count(//cfdi:Concepto/cfdi:Impuestos/cfdi:Traslados/cfdi:Traslado)", nms);
            bool existeTraslados = (retValue!=null) && Convert.ToInt16(retValue) > 0;
            retValue = xDocCfdi.XPathEvaluate("count(//cfdi:Concepto/cfdi:Impuestos/cfdi:Retenciones/cfdi:Retencion)", nms);
            bool existeRetenciones = (retValue != null) && Convert.ToInt16(retValue) > 0;

            // A receiver RFC of 12 characters is treated as a legal entity (persona moral); any
            // other length counts as an individual. Receptor and its Rfc attribute must exist.
            bool esPersonaMoral = (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value.Length == 12);
            // Sums DistanciaRecorrida over Ubicaciones that have both Origen and Destino, then
            // adds those that have Destino but no Origen. Origin-only nodes contribute nothing.
            // Example: an origin-only node with 10, a destination-only node with 120 and a
            // combined node with 30 give 150. A node without the attribute adds nothing, because
            // sum() only sees attributes that exist.
            decimal cantDistancia = Convert.ToDecimal( xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte/cartaporte:Ubicaciones/cartaporte:Ubicacion[cartaporte:Origen and cartaporte:Destino]/@DistanciaRecorrida)", nms) ?? 0);
            cantDistancia += Convert.ToDecimal( xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte/cartaporte:Ubicaciones/cartaporte:Ubicacion[not(cartaporte:Origen) and cartaporte:Destino]/@DistanciaRecorrida)", nms) ?? 0);

            // TranspInternac must be exactly "Sí", with the accent, or "No". Any other value adds
            // a generic error here, and validaNodoMercanciasMercancia skips its own check for the
            // same value.
            switch (ndCP.Attributes["TranspInternac"].Value) {
                // International transport requires both EntradaSalidaMerc and ViaEntradaSalida
                // (CP114). The checks that follow depend on the voucher type.
                case "Sí":
                    if (!EntradaSalidaMercSeEntregoValor || !ViaEntradaSalidaSeEntregoValor) {
                        msgError += formaMsgError("CP114", String.Format("Se debe registrar información en el atributo EntradaSalidaMerc{0} y ViaEntradaSalida{1}.",
                                             !EntradaSalidaMercSeEntregoValor ? " (NO EXISTE)" : "", !ViaEntradaSalidaSeEntregoValor ? " (NO EXISTE)" : ""));
                    }
                    if (TipoDeComprobante == "I") {
                        // CP115 fires in two cases. The first is when no InformacionAduanera
                        // exists. The second is when AutotransporteFederal is present and the
                        // taxes do not fit the receiver: a legal entity needs both Traslados and
                        // Retenciones, and an individual needs Traslados without Retenciones.
                        // Example: a legal entity with Traslados but no Retenciones makes both
                        // alternatives false, the negation makes the condition true, and CP115 is
                        // added with the note that retentions are required.
                        if ((CantInformacionAduanera <= 0) ||
                            (existeAutotransporteFederal &&
                                !(
                                (existeAutotransporteFederal && existeTraslados && existeRetenciones && esPersonaMoral) ||
                                (existeTraslados && !existeRetenciones && !esPersonaMoral)
                                )
                            )
                           )
                            msgError += formaMsgError("CP115", String.Format("Se deben relacionar los números de pedimento dentro del nodo InformacionAduanera a nivel Concepto para los bienes o mercancías que se trasladan asociadas al servicio, siempre que exista el nodo Mercancias:AutotransporteFederal, el tipo de comprobante sea <I> y deberá registrar información en los nodos Impuestos:Traslados,  e Impuestos:Retenciones a nivel CFDI.{0}{1}",
                                                                                   existeRetenciones && !esPersonaMoral ? " (Persona Física no debe incluir retenciones)" : "",
                                                                                   (!existeRetenciones && esPersonaMoral) ? " (Persona Moral debe incluir retenciones)" : ""));
                    }

                    // For "T", every Concepto needs a direct InformacionAduanera child. Each
                    // Concepto that lacks one adds its ClaveProdServ to the list, which must
                    // therefore exist on every Concepto. The child lookup uses the literal name
                    // "cfdi:InformacionAduanera".
                    if (TipoDeComprobante == "T") {
                        string ClaveProdServSinInformacionAduanera = "";
                        foreach (XmlNode ndConcepto in xmlCfdi.DocumentElement.SelectNodes("//cfdi:Concepto", nms)) {
                            if (ndConcepto["cfdi:InformacionAduanera"] == null) {
                                ClaveProdServSinInformacionAduanera += ndConcepto.Attributes["ClaveProdServ"].Value + ", ";
                            }
                        }
                        // Substring drops the trailing ", " before the list goes into the message.
                        if (!String.IsNullOrEmpty(ClaveProdServSinInformacionAduanera)) {
                            msgError += formaMsgError("CP116", String.Format("Siempre que el tipo de comprobante sea <T>, se debe registrar información del número de pedimento en el nodo InformacionAduanera a nivel Concepto para los bienes o mercancías registrados a nivel CFDI (No existe en conceptos con ClaveProd <{0}>).", ClaveProdServSinInformacionAduanera.Substring(0, ClaveProdServSinInformacionAduanera.Length - 2)));
                        }
                    }
                    break;
                case "No":
                    // Domestic transport: neither attribute may carry a value, so CP117 fires if
                    // either one is given.
                    if ( EntradaSalidaMercSeEntregoValor || ViaEntradaSalidaSeEntregoValor) {
                        msgError += formaMsgError("CP117", String.Format("No se debe registrar información en el atributo EntradaSalidaMerc{0} y ViaEntradaSalida{1}.",
                                             EntradaSalidaMercSeEntregoValor ? " (EXISTE)" : "", ViaEntradaSalidaSeEntregoValor ? " (EXISTE)" : ""));
                    }

                    // Same tax rule as CP115, without the customs requirement. With type "I" and
                    // AutotransporteFederal, a legal entity needs Traslados and Retenciones, and
                    // an individual needs Traslados only. Example: an individual with both
                    // Traslados and Retenciones makes both alternatives false, so CP118 is added
                    // with the note that an individual must not include a retention.
                    if (TipoDeComprobante == "I" && existeAutotransporteFederal && !(
                        (existeAutotransporteFederal && existeTraslados && existeRetenciones && esPersonaMoral) ||
                        (existeTraslados && !existeRetenciones && !esPersonaMoral))) {
                        msgError += formaMsgError("CP118", String.Format("Se debe registrar información en el nodo Impuestos:Traslados{0}, y en el nodo Impuestos:Retenciones{1} a nivel CFDI, siempre que  el tipo de comprobante sea <I> y exista el nodo Mercancias:AutotransporteFederal. (Receptor es <{2}>{3}{4})",
                                                                             !existeTraslados ? " (NO EXISTE)" : "",
                                                                             !existeRetenciones ? " (NO EXISTE)" : "",
                                                                             esPersonaMoral ? "PERSONA MORAL" : "PERSONA FÍSICA",
                                                                             (!esPersonaMoral && existeRetenciones) ? " Persona física no debe incluir retención en el servicio" : "",
                                                                             (esPersonaMoral && !existeRetenciones) ? " Persona Moral debe incluir retención en el servicio" : ""));
                    }
                    break;
                default:
                    msgError += formaMsgError(ERROR_GENERICO_CP10, String.Format("Valor no reconocido <{0}> para TranspInternac.", ndCP.Attributes["TranspInternac"].Value));
                    break;
            }

            // TotalDistRec is required when AutotransporteFederal or TransporteFerroviario exists,
            // and forbidden otherwise. Both cases use CP119, with different notes.
            if (existeAutotransporteFederal || existeTransporteFerroviario) {
                if (ndCP.Attributes["TotalDistRec"] == null || String.IsNullOrEmpty(ndCP.Attributes["TotalDistRec"].Value)) {
                    msgError += formaMsgError("CP119", String.Format("El valor registrado en el nodo Mercancias es diferente a TransporteFerroviario{0} o AutotransporteFederal{1}. (Debe existir atributo TotalDistRec)", existeTransporteFerroviario ? " (EXISTE)" : "", existeAutotransporteFederal ? " (EXISTE)" : ""));
                }
            }
            if (!existeAutotransporteFederal && !existeTransporteFerroviario && ndCP.Attributes["TotalDistRec"] != null && !String.IsNullOrEmpty(ndCP.Attributes["TotalDistRec"].Value)) {
                msgError += formaMsgError("CP119", String.Format("El valor registrado en el nodo Mercancias es diferente a TransporteFerroviario o AutotransporteFederal. (No existen nodos, no debe existir atributo TotalDistRec)", ""));
            }

            // Compared whenever the attribute exists, even right after it was reported as
            // forbidden. The comparison is exact decimal equality with the sum above: "150"
            // matches 150, "150.5" does not.
            if (ndCP.Attributes["TotalDistRec"] != null && cantDistancia != Convert.ToDecimal(ndCP.Attributes["TotalDistRec"].Value)) {
                msgError += formaMsgError("CP120", String.Format("El valor registrado <{0}> no coincide con la suma de los atributos DistanciaRecorrida <{1}>.",
                                                                    ndCP.Attributes["TotalDistRec"].Value,
                                                                    cantDistancia));
            }

        }

        /// <summary>
        /// Counts Ubicaciones by role, checks those counts against the transport modes, then
        /// validates each Ubicacion. The origin-only and destination-only counts exclude nodes that
        /// hold both Origen and Destino, while CantidadDestinoTodos includes them.
        /// </summary>
        void validaNodoUbicaciones() {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte", nms);

            int CantidadOrigen = ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion[cartaporte:Origen and not(cartaporte:Destino)]", nms).Count;
            int CantidadDestino = ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion[cartaporte:Destino and not(cartaporte:Origen)]", nms).Count;
            int CantidadDestinoTodos = ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion[cartaporte:Destino]", nms).Count;
            int CantidadUbicacionesTodos = ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion", nms).Count;
            // Reads CfdiRelacionados at voucher level. Its presence changes how many destinations
            // a rail shipment may have.
            bool MercanciasTieneCfdiRelacionados = (xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:CfdiRelacionados", nms) != null);
            // Counts CantidadTransporta nodes over all Mercancia items. Any value above zero makes
            // IDOrigen and IDDestino mandatory in validaIdOrigenIdDestino, and zero makes them
            // forbidden.
            int ubicacionesMercanciaMercanciaCantidadTransporta = ndCP.SelectNodes("./cartaporte:Mercancias/cartaporte:Mercancia/cartaporte:CantidadTransporta", nms).Count;
            
            // Rail needs exactly one origin-only Ubicacion (CP121). It also needs exactly 6
            // Ubicaciones with Destino, or 5 when CfdiRelacionados exists (CP122 and CP123).
            // Example: 1 origin and 6 destinations passes without CfdiRelacionados but adds CP123
            // with it.
            if (existeTransporteFerroviario) {
                if (CantidadOrigen != 1) {
                    msgError += formaMsgError("CP121", string.Format("Existen más de un nodo Ubicaciones:Ubicacion:Origen <{0}>. (Se definió TransporteFerroviario)", CantidadOrigen));
                }
                if (!MercanciasTieneCfdiRelacionados && CantidadDestinoTodos != 6) {
                    msgError += formaMsgError("CP122", string.Format("El número de nodos Ubicacion:Destino <{0}> registrados es menor o mayor que 6.", CantidadDestinoTodos));
                }
                if (MercanciasTieneCfdiRelacionados) {
                    if (CantidadDestinoTodos != 5) {
                        msgError += formaMsgError("CP123", string.Format("El número de nodos Ubicacion:Destino <{0}> registrados es menor o mayor que 5.", CantidadDestinoTodos));
                    }
                }
            }
            // Truck, sea or air need at least two Ubicaciones, including at least one origin-only
            // and at least one destination-only node. A route made only of combined Origen and
            // Destino nodes fails.
            if (existeAutotransporteFederal || existeTransporteMaritimo || existeTransporteAereo) {
                if (CantidadUbicacionesTodos < 2 || CantidadOrigen==0 || CantidadDestino==0) {
                    msgError += formaMsgError("CP124", string.Format("El número de nodos de Ubicacion <{0}> es menor a 2, o no existe el nodo Origen{1} y/o Destino{2}", CantidadUbicacionesTodos, (CantidadOrigen == 0?" (*)":""), (CantidadDestino == 0 ? " (*)" : "")));
                }
            }

            // Each Ubicacion is checked on its own, with the CantidadTransporta count computed
            // once above.
            foreach (XmlNode ndUbicacion in ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion", nms)) {
                validaNodoUbicacionesUbicacion(ndUbicacion, ubicacionesMercanciaMercanciaCantidadTransporta);
            }

        }
        /// <summary>
        /// Checks TipoEstacion against TranspInternac and the transport modes, and
        /// DistanciaRecorrida against the node's role. It then passes the Origen, Destino and
        /// Domicilio children, any of which may be null, to their own checks. TranspInternac is
        /// read without a presence check. Values other than "No" and "Sí" skip both TipoEstacion
        /// blocks.
        /// </summary>
        void validaNodoUbicacionesUbicacion(XmlNode ndUbicacion, int cantMercanciasMercanciaCantidadTransporta) {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte", nms);
            if (ndCP.Attributes["TranspInternac"].Value == "No") {
                if (existeTransporteFerroviario || existeTransporteMaritimo || existeTransporteAereo) {
                    // For rail, sea or air, TipoEstacion is required and must be a key of the
                    // station-type catalog. A missing attribute short-circuits the || before the
                    // lookup runs.
                    if (ndUbicacion.Attributes["TipoEstacion"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEstacion, ndUbicacion.Attributes["TipoEstacion"].Value)) {
                        msgError += formaMsgError("CP125", string.Format("La clave registrada en el atributo TipoEstacion <{0}> es diferente a las contenidas en el catálogo c_TipoEstacion o se registro el nodo Mercancias:AutotransporteFederal.", (ndUbicacion.Attributes["TipoEstacion"]==null?"NO EXISTE":ndUbicacion.Attributes["TipoEstacion"].Value)));
                    }
                }
                // A truck-only shipment must not carry TipoEstacion at all. The same CP125 code is
                // used, marked with "(*)".
                if (existeAutotransporteFederal && !existeTransporteAereo && !existeTransporteMaritimo && !existeTransporteFerroviario && ndUbicacion.Attributes["TipoEstacion"]!=null) {
                    msgError += formaMsgError("CP125", string.Format("La clave registrada en el atributo TipoEstacion <{0}> es diferente a las contenidas en el catálogo c_TipoEstacion o se registro el nodo Mercancias:AutotransporteFederal(*).", ndUbicacion.Attributes["TipoEstacion"].Value));
                }
            }
            if (ndCP.Attributes["TranspInternac"].Value == "Sí") {
                if (existeTransporteFerroviario || existeTransporteMaritimo || existeTransporteAereo) {
                    // In international transport, a Domicilio whose Pais is not "MEX" forbids
                    // TipoEstacion (CP126). With no Domicilio, or a Mexican one, TipoEstacion must
                    // be a catalog key, and a failure is reported under the generic code. Pais is
                    // read without a presence check whenever a Domicilio exists.
                    if (ndUbicacion["cartaporte:Domicilio"] != null && ndUbicacion["cartaporte:Domicilio"].Attributes["Pais"].Value != "MEX") {
                        if (ndUbicacion.Attributes["TipoEstacion"] != null) {
                            msgError += formaMsgError("CP126", string.Format("Este atributo no debe registrarse siempre que el atributo TranspInternac contenga el valor <Sí> y el valor del atributo Ubicacion:Domicilio:Pais contenga el valor <MEX>.", ndUbicacion.Attributes["TipoEstacion"].Value));
                        }
                    } else if (ndUbicacion.Attributes["TipoEstacion"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEstacion, ndUbicacion.Attributes["TipoEstacion"].Value)) {
                        msgError += formaMsgError(ERROR_GENERICO_CP10, string.Format("(Relacionado con CP126): en caso contrario se debe registrar una clave del catálogo catCartaPorte:c_TipoEstacion. (TipoEstacion {0})", (ndUbicacion.Attributes["TipoEstacion"] == null ? "NO EXISTE" : ndUbicacion.Attributes["TipoEstacion"].Value)));
                    }
                }
            }

            // For truck or rail, a destination-only Ubicacion needs DistanciaRecorrida. When only
            // sea or air is present, no Ubicacion may carry it. Both cases are CP127, told apart
            // by their notes.
            if (existeAutotransporteFederal || existeTransporteFerroviario) {
                if (ndUbicacion["cartaporte:Origen"] == null && ndUbicacion["cartaporte:Destino"] != null && ndUbicacion.Attributes["DistanciaRecorrida"] == null) {
                    msgError += formaMsgError("CP127", string.Format("Se debe registrar información en el atributo DistanciaRecorrida o se registro el nodo Mercancias:TransporteAereo o Mercancias:TransporteMaritimo. (*)", ""));
                }
            } else {
                if (ndUbicacion.Attributes["DistanciaRecorrida"] != null) {
                    msgError += formaMsgError("CP127", string.Format("Se debe registrar información en el atributo DistanciaRecorrida o se registro el nodo Mercancias:TransporteAereo o Mercancias:TransporteMaritimo. (NO DEBE EXISTIR)", ""));
                }
            }

            // With truck transport, a Ubicacion that holds both Origen and Destino also needs
            // DistanciaRecorrida (CP128). This is in addition to the CP127 rule above.
            if (existeAutotransporteFederal) {
                if (ndUbicacion["cartaporte:Origen"] != null && ndUbicacion["cartaporte:Destino"] != null && ndUbicacion.Attributes["DistanciaRecorrida"] == null) {
                    msgError += formaMsgError("CP128", string.Format("Se debe registrar información en el atributo DistanciaRecorrida o el nodo de Ubicacion:Origen y Ubicacion:Destino, no corresponden al mismo domicilio.", ""));
                }
            }
            // Missing children are passed as null. The origin and destination checks guard their
            // own reads, and the address check skips field validation for a null Domicilio.
            // TipoEstacion is passed as its string value, or null when absent.
            validaNodoUbicacionesUbicacionOrigen(ndUbicacion["cartaporte:Origen"], cantMercanciasMercanciaCantidadTransporta);
            validaNodoUbicacionesUbicacionDestino(ndUbicacion["cartaporte:Destino"], cantMercanciasMercanciaCantidadTransporta);
            validaNodoUbicacionesUbicacionDomicilio(ndUbicacion["cartaporte:Domicilio"],
                                                    (ndUbicacion.Attributes["TipoEstacion"] != null)? ndUbicacion.Attributes["TipoEstacion"].Value : null);

        }
        /// <summary>
        /// Reads the origin's attributes once as strings, null when an attribute or the Origen
        /// itself is absent. It then runs the ID, RFC and NumRegIdTrib, residency, station and
        /// navigation checks. Some steps are wrapped in ndOrigen != null. The ID, RFC and
        /// station-name helpers receive nulls and add nothing when every value they check is null.
        /// </summary>
        void validaNodoUbicacionesUbicacionOrigen(XmlNode ndOrigen, int cantMercanciasMercanciaCantidadTransporta) {
            string remitenteRfc = (ndOrigen == null || ndOrigen.Attributes["RFCRemitente"] == null) ? null : ndOrigen.Attributes["RFCRemitente"].Value;
            string remitenteNumRegIdTrib = (ndOrigen == null || ndOrigen.Attributes["NumRegIdTrib"] == null) ? null : ndOrigen.Attributes["NumRegIdTrib"].Value;
            string remitenteResidenciaFiscal = (ndOrigen == null || ndOrigen.Attributes["ResidenciaFiscal"] == null) ? null : ndOrigen.Attributes["ResidenciaFiscal"].Value;
            string origenNumEstacion = (ndOrigen != null && ndOrigen.Attributes["NumEstacion"] != null) ? ndOrigen.Attributes["NumEstacion"].Value : null;
            string origenNombreEstacion = (ndOrigen != null && ndOrigen.Attributes["NombreEstacion"] != null) ? ndOrigen.Attributes["NombreEstacion"].Value : null;
            string origenNavegacionTrafico = (ndOrigen != null && ndOrigen.Attributes["NavegacionTrafico"] != null) ? ndOrigen.Attributes["NavegacionTrafico"].Value : null;

            //*********************************** INICIO Origen:IDOrigen ***********************************************
            validaIdOrigenIdDestino(cantMercanciasMercanciaCantidadTransporta, ndOrigen, "IDOrigen", OrigenDestinoNodoType.ORIGEN);
            //*********************************** FIN Origen:IDOrigen ***************************************************

            //*********************************** INICIO Origen:RFCRemitente y Origen:NumRegIdTrib *************
            //parametro 1: CP130, CP131 y CP132
            Dictionary<string, string> pErroresRemitente = new Dictionary<string, string>();
            // Each entry packs "code|message". validaRfcRemitenteDestinatario splits on '|' to
            // pick the code and text for the voucher type ("T" or "I"), or for an RFC given
            // together with NumRegIdTrib.
            pErroresRemitente.Add("T", "CP130|El tipo de comprobante no es de tipo <T> o el RFC del remitente no se encuentra en la lista de RFC inscritos no cancelados del SAT l_RFC.");
            pErroresRemitente.Add("I", "CP131|El tipo de comprobante no es de tipo <I> o el RFC del remitente no se encuentra en la lista de RFC inscritos no cancelados del SAT l_RFC.");
            pErroresRemitente.Add("NumRegIdTrib", "CP132|Si existe información en el atributo Origen:NumRegIdTrib no se debe registrar información en el atributo Origen:RFCRemitente.");
            validaRfcRemitenteDestinatario("RFCRemitente", remitenteRfc, remitenteNumRegIdTrib, pErroresRemitente);

            //parametro 2: 133, 134, 135
            if (ndOrigen != null) {
                // CP133 fires when the remitter RFC differs from the issuer RFC and NumRegIdTrib
                // is also present. An RFC equal to the issuer's, with NumRegIdTrib, passes this
                // test but still meets the CP132 rule applied above.
                string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
                if (ndOrigen.Attributes["RFCRemitente"] != null && ndOrigen.Attributes["RFCRemitente"].Value != rfcEmisor &&
                    ndOrigen.Attributes["NumRegIdTrib"] != null) {
                    msgError += formaMsgError("CP133", String.Format("El atributo Origen:NumRegIdTrib <{0}>, esta vacío o ya existe el atributo Origen:RFCRemitente <{1}>.", ndOrigen.Attributes["NumRegIdTrib"].Value, ndOrigen.Attributes["RFCRemitente"].Value));
                }

                // A foreign ResidenciaFiscal requires NumRegIdTrib, and a given value is then
                // matched against the country pattern (CP135). Only absence counts as missing
                // here, so an empty NumRegIdTrib goes on to the format check. Example:
                // ResidenciaFiscal "USA" without NumRegIdTrib adds CP133.
                if (ndOrigen.Attributes["ResidenciaFiscal"] != null && ndOrigen.Attributes["ResidenciaFiscal"].Value != "MEX") {
                    if (ndOrigen.Attributes["NumRegIdTrib"] == null) {
                        msgError += formaMsgError("CP133", String.Format("El atributo Origen:NumRegIdTrib, esta vacío o ya existe el atributo Origen:RFCRemitente. (NumRegIdTrib debe existir ya que el remitente es extranjero con ResidenciaFiscal <{0}>)", ndOrigen.Attributes["ResidenciaFiscal"].Value));
                    } else {
                        validaFormatoNumRegIdTrib(ndOrigen.Attributes["ResidenciaFiscal"].Value, ndOrigen.Attributes["NumRegIdTrib"].Value, "CP135", "El atributo Origen:NumRegIdTrib no cumple con el patrón publicado en la columna Formato de registro de identidad tributaria del país indicado en el atributo Origen:ResidenciaFiscal.");
                    }
                }
                // A Mexican residency must not carry a non-empty NumRegIdTrib.
                if (ndOrigen.Attributes["ResidenciaFiscal"] != null && ndOrigen.Attributes["ResidenciaFiscal"].Value == "MEX" &&
                    ndOrigen.Attributes["NumRegIdTrib"] != null && !String.IsNullOrEmpty(ndOrigen.Attributes["NumRegIdTrib"].Value)) {
                    msgError += formaMsgError("CP133", String.Format("El atributo Origen:NumRegIdTrib, esta vacío o ya existe el atributo Origen:RFCRemitente. (NumRegIdTrib NO debe existir ya que el remitente NO es extranjero)", ndOrigen.Attributes["ResidenciaFiscal"].Value));
                }
            }
            if (ndOrigen != null) {
                // NumRegIdTrib and ResidenciaFiscal must appear together, and the residency must
                // be a key of the country catalog (CP136).
                validaResidenciaFiscalOrigenDestino(remitenteNumRegIdTrib, remitenteResidenciaFiscal, "CP136", "No existe información en el atributo Ubicaciones:Ubicacion:Origen:NumRegIdTrib.");
            }
            
            //parametro 3: CP137 y CP138
            if (ndOrigen != null) {
                // Station-number rules for the transport modes, using the origin codes CP137 and
                // CP138.
                validaNumEstacionOrigenDestino(origenNumEstacion, OrigenDestinoNodoType.ORIGEN);
            }

            //parametro 4: CP139 y CP140
            validaNombreEstacionOrigenDestino(origenNumEstacion, origenNombreEstacion, OrigenDestinoNodoType.ORIGEN);

            //parametro 5: CP141
            if (ndOrigen != null) {
                // NavegacionTrafico is required with TransporteMaritimo and forbidden without it
                // (CP141).
                validaNavegacionTraficoOrigenDestino(origenNavegacionTrafico, OrigenDestinoNodoType.ORIGEN);
            }
        }
        /// <summary>
        /// Mirrors the origin check with the destination codes. The station-name rules (CP152 and
        /// CP153) are written inline here, because validaNombreEstacionOrigenDestino accepts only
        /// ORIGEN and throws for DESTINO.
        /// </summary>
        void validaNodoUbicacionesUbicacionDestino(XmlNode ndDestino, int cantMercanciasMercanciaCantidadTransporta) {
            string destinatarioRfc = (ndDestino == null || ndDestino.Attributes["RFCDestinatario"] == null) ? null : ndDestino.Attributes["RFCDestinatario"].Value;
            string destinatarioNumRegIdTrib = (ndDestino == null || ndDestino.Attributes["NumRegIdTrib"] == null) ? null : ndDestino.Attributes["NumRegIdTrib"].Value;
            string destinatarioResidenciaFiscal = (ndDestino == null || ndDestino.Attributes["ResidenciaFiscal"] == null) ? null : ndDestino.Attributes["ResidenciaFiscal"].Value;
            string destNumEstacion = (ndDestino != null && ndDestino.Attributes["NumEstacion"] != null) ? ndDestino.Attributes["NumEstacion"].Value : null;
            string destNavegacionTrafico = (ndDestino != null && ndDestino.Attributes["NavegacionTrafico"] != null) ? ndDestino.Attributes["NavegacionTrafico"].Value : null;

            //*********************************** INICIO Destino:IDDestino ***********************************************
            validaIdOrigenIdDestino(cantMercanciasMercanciaCantidadTransporta, ndDestino, "IDDestino", OrigenDestinoNodoType.DESTINO);
            //*********************************** FIN Destino:IDDestino ***************************************************

            //*********************************** INICIO Destino:RFCDestinatario y Destino:NumRegIdTrib *************
            //parametro 1: CP143, CP144 y CP145
            Dictionary<string, string> pErroresDestinatario = new Dictionary<string, string>();
            // Same "code|message" packing as for the remitter, with the destination codes.
            pErroresDestinatario.Add("T", "CP143|El tipo de comprobante no es de tipo <T> o el RFC del destinatario no se encuentra en la lista de RFC inscritos no cancelados del SAT l_RFC.");
            pErroresDestinatario.Add("I", "CP144|El tipo de comprobante no es de tipo <I> o el RFC del destinatario no se encuentra en la lista de RFC inscritos no cancelados del SAT l_RFC.");
            pErroresDestinatario.Add("NumRegIdTrib", "CP145|Si existe información en el atributo Destino:NumRegIdTrib no se debe registrar información en el atributo Destino:RFCDestinatario.");
            validaRfcRemitenteDestinatario("RFCDestinatario", destinatarioRfc, destinatarioNumRegIdTrib, pErroresDestinatario);

            //parametro 2: CP146 y 148
            if (ndDestino != null) {
                // Same residency rule as for the origin, except that an empty NumRegIdTrib also
                // counts as missing here. A foreign residency with a value goes on to the format
                // check (CP148).
                if (ndDestino.Attributes["ResidenciaFiscal"] != null && ndDestino.Attributes["ResidenciaFiscal"].Value != "MEX") {
                    if (ndDestino.Attributes["NumRegIdTrib"] == null || String.IsNullOrEmpty(ndDestino.Attributes["NumRegIdTrib"].Value)) {
                        msgError += formaMsgError("CP146", String.Format("La clave registrada en el atributo ResidenciaFiscal es <MEX>. (ResidenciaFiscal <{0}> distinta de MEX, debe indicar NumRegIdTrib)", ndDestino.Attributes["ResidenciaFiscal"].Value));
                    } else {
                        validaFormatoNumRegIdTrib(ndDestino.Attributes["ResidenciaFiscal"].Value, ndDestino.Attributes["NumRegIdTrib"].Value, "CP148", "El atributo Destino:NumRegIdTrib no cumple con el patrón publicado en la columna Formato de registro de identidad tributaria del país indicado en el atributo Destino:ResidenciaFiscal.");
                    }
                }
                // A Mexican residency with a non-empty NumRegIdTrib is reported under CP146 as
                // well.
                if (ndDestino.Attributes["ResidenciaFiscal"] != null && ndDestino.Attributes["ResidenciaFiscal"].Value == "MEX" &&
                    ndDestino.Attributes["NumRegIdTrib"] != null && !String.IsNullOrEmpty(ndDestino.Attributes["NumRegIdTrib"].Value)) {
                    msgError += formaMsgError("CP146", String.Format("La clave registrada en el atributo ResidenciaFiscal es <MEX>. (ResidenciaFiscal es MEX, no se debe indicar NumRegIdTrib)", ""));
                }
            }

            //parametro 3: CP149
            if (ndDestino != null) {
                validaResidenciaFiscalOrigenDestino(destinatarioNumRegIdTrib, destinatarioResidenciaFiscal, "CP149", "No existe información en el atributo Ubicaciones:Ubicacion:Destino:NumRegIdTrib.");
            }

            //parametro 4: CP150,151,152,153
            if (ndDestino != null) {
                validaNumEstacionOrigenDestino(destNumEstacion, OrigenDestinoNodoType.DESTINO);
            }
            // With a NumEstacion, NombreEstacion must equal the catalog name for that number. An
            // empty given name or an empty expected name also fails, so a station number the
            // catalog cannot name is reported as CP152.
            if (ndDestino != null && ndDestino.Attributes["NumEstacion"] != null) {
                string nombEstacionEsperado = consultaCatSat.CP10_GetNombreEstacion(destNumEstacion);
                string nombEstacionEncontrado = (ndDestino.Attributes["NombreEstacion"] != null) ? ndDestino.Attributes["NombreEstacion"].Value : "";
                if (String.IsNullOrEmpty(nombEstacionEncontrado) || String.IsNullOrEmpty(nombEstacionEsperado) || nombEstacionEncontrado != nombEstacionEsperado) {
                    msgError += formaMsgError("CP152", String.Format("El valor de la descripción no coincide con una clave del catálogo. (NombreEstacion <{0}> debe tener el valor <{1}>)", nombEstacionEncontrado, nombEstacionEsperado));
                }
                //Validaciones de estaciones extranjeras
                if (nombEstacionEncontrado == "Extranjera" || consultaCatSat.CP10_EsNumEstacionExtranjera(destNumEstacion, ref nombEstacionEsperado) && nombEstacionEsperado != nombEstacionEncontrado) {
                    msgError += formaMsgError("CP153", String.Format("La descripción <Extranjera> no es un valor valido para el nombre de la estación. (NombreEstacion debe ser <{0}>)", nombEstacionEsperado));
                }
            }
            // A NombreEstacion without a NumEstacion is reported under CP152 as well.
            if (ndDestino != null && ndDestino.Attributes["NumEstacion"] == null && ndDestino.Attributes["NombreEstacion"] != null) {
                msgError += formaMsgError("CP152", String.Format("El valor de la descripción no coincide con una clave del catálogo. (NombreEstacion <{0}> no debe existir ya que no se especificó NumEstacion)", ndDestino.Attributes["NombreEstacion"].Value));
            }

            //parametro 5: CP154
            if (ndDestino != null) {
                validaNavegacionTraficoOrigenDestino(destNavegacionTrafico, OrigenDestinoNodoType.DESTINO);
            }
        }
        /// <summary>
        /// Receives the Ubicacion's Domicilio, or null, and its TipoEstacion value, or null. A rail
        /// Ubicacion with TipoEstacion "02" must not have an address, types "01" and "03" must have
        /// one, and any address present is validated field by field.
        /// </summary>
        void validaNodoUbicacionesUbicacionDomicilio(XmlNode ndDomicilio, string tipoEstacion) {
            if (tipoEstacion == "02" && existeTransporteFerroviario && ndDomicilio != null) {
                msgError += formaMsgError("CP155", String.Format("El nodo Ubicacion:Domicilio no debe existir. (TipoEstación <02> y existe TransporteFerroviario)", ""));
            }
            if (tipoEstacion == "01" || tipoEstacion == "03") {
                if (ndDomicilio == null) {
                    msgError += formaMsgError("CP156", String.Format("Se debe registrar el nodo Ubicacion:Domicilio. (TipoEstación <{0}>, Ubicacion:Domicilio es requerido)", tipoEstacion));
                }
            }
            // Pais, CodigoPostal and Estado are read without presence checks, so every Ubicacion
            // address must carry all three. The operator, owner, lessee and notified-party checks
            // call the same helpers with their own codes and messages.
            if (ndDomicilio != null) {
                //parametro Colonia: CP157
                validaDomicilioColonia(ndDomicilio.Attributes["Pais"].Value,
                                      ndDomicilio.Attributes["CodigoPostal"].Value,
                                      (ndDomicilio.Attributes["Colonia"] == null) ? null : ndDomicilio.Attributes["Colonia"].Value,
                                      "CP157", "El atributo Domicilio:Colonia debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal.");

                //parametro Localidad con src: CP158, CP159
                validaDomicilioLocalidad(ndDomicilio.Attributes["Pais"].Value,
                                        ndDomicilio.Attributes["Estado"].Value,
                                        (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                        "CP158", "La clave registrada del país es <MEX> y el atributo Localidad no debe ser texto libre.",
                                        "CP159", "El atributo Domicilio:Localidad debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

                //parametro Municipio: CP160
                validaDomicilioMunicipio(ndDomicilio.Attributes["Pais"].Value,
                                        ndDomicilio.Attributes["Estado"].Value,
                                        (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value,
                                        "CP160", "El atributo Domicilio:Municipio debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");
                
                //parametro Estado: CP161
                validaDomicilioEstado(ndDomicilio.Attributes["Pais"].Value,
                                        ndDomicilio.Attributes["Estado"].Value,
                                        "CP161", "El atributo Estado no existe o no contiene un valor  o no corresponde con una clave del catCFDI:c_Estado.");
                
                //parametro src Pais: CP162
                validaDomicilioPais(ndDomicilio.Attributes["Pais"].Value,
                                    "CP162", "El atributo Domicilio:Pais tiene un valor no permitido.");

                //parametro src CodigoPostal: CP163
                validaDomicilioCodigoPostal(ndDomicilio.Attributes["Pais"].Value, 
                                            ndDomicilio.Attributes["CodigoPostal"].Value,
                                            ndDomicilio.Attributes["Estado"].Value, 
                                            (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value, 
                                            (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                            "CP163",
                                            "El atributo Domicilio:CodigoPostal debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio, y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad si el atributo Pais tiene el valor <MEX>.");
            }
        }

        /// <summary>
        /// Picks the code and message for the node's role. When any CantidadTransporta exists, the
        /// ID attribute (IDOrigen or IDDestino) must be non-empty; otherwise it must be absent or
        /// empty. A null node passes both branches without a finding.
        /// </summary>
        void validaIdOrigenIdDestino(int cantMercanciasMercanciaCantidadTransporta, XmlNode ndOrigenDestino, string nombreAttr, OrigenDestinoNodoType origenDestinoNodoType) {
            string codErrorSeDebeRegistrar = "";
            string origenDestino = "";
            switch (origenDestinoNodoType) {
                case OrigenDestinoNodoType.ORIGEN: 
                    codErrorSeDebeRegistrar = "CP129";
                    origenDestino = "Se debe registrar siempre que exista el nodo Mercancias:Mercancia:CantidadTransporta. (Origen:IDOrigen).";
                    break;
                case OrigenDestinoNodoType.DESTINO: 
                    codErrorSeDebeRegistrar = "CP142";
                    origenDestino = "Se debe registrar siempre que exista el nodo Mercancias:Mercancia:CantidadTransporta. (Destino:IDDestino).";
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (cantMercanciasMercanciaCantidadTransporta > 0) {
                // Example: one CantidadTransporta exists and an Origen lacks IDOrigen, so CP129 is
                // added. With no CantidadTransporta, an IDOrigen value is reported under the same
                // code.
                if (ndOrigenDestino != null && (ndOrigenDestino.Attributes[nombreAttr] == null || String.IsNullOrEmpty(ndOrigenDestino.Attributes[nombreAttr].Value))) {
                    msgError += formaMsgError(codErrorSeDebeRegistrar, String.Format(origenDestino + " (Mercancias:Mercancia:CantidadTransporta existe, {0} debe existir)",
                                                            nombreAttr));
                }
            } else {
                if (ndOrigenDestino != null && ndOrigenDestino.Attributes[nombreAttr] != null && !String.IsNullOrEmpty(ndOrigenDestino.Attributes[nombreAttr].Value)) {
                    msgError += formaMsgError(codErrorSeDebeRegistrar, String.Format(origenDestino + " (Mercancias:Mercancia:CantidadTransporta NO existe, {0} <{1}> NO debe existir)",
                                                            nombreAttr, ndOrigenDestino.Attributes[nombreAttr].Value));
                }
            }
        }
        /// <summary>
        /// Compares a party's RFC with the voucher parties. For "T" it must differ from the issuer
        /// RFC, and for "I" from the receiver RFC. An RFC given together with a NumRegIdTrib is an
        /// error for any voucher type. The Emisor and Receptor Rfc attributes are read without
        /// presence checks.
        /// </summary>
        void validaRfcRemitenteDestinatario(string nombreAtributoRfc, string rfcAValidar, string NumRegIdTrib, Dictionary<string, string> dictErrores) {
            string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
            string rfcReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;

            if ("T" == TipoDeComprobante) {
                if (!String.IsNullOrEmpty(rfcAValidar) && rfcAValidar == rfcEmisor) {
                    string msg = dictErrores["T"];
                    // dictErrores must hold the keys "T", "I" and "NumRegIdTrib". A missing key
                    // throws KeyNotFoundException when its branch runs.
                    string[] mensajes = msg.Split('|');
                    msgError += formaMsgError(mensajes[0], String.Format(mensajes[1] + " (TipoDeComprobante es <T>, {0} no debe ser igual a RFC Emisor <{1}>)", nombreAtributoRfc, rfcEmisor));
                }
            }
            if ("I" == TipoDeComprobante) {
                // Example: on an "I" voucher whose RFCDestinatario equals the receiver RFC, the
                // "I" entry supplies CP144.
                if (!String.IsNullOrEmpty(rfcAValidar) && rfcAValidar == rfcReceptor) {
                    string msg = dictErrores["I"];
                    string[] mensajes = msg.Split('|');
                    msgError += formaMsgError(mensajes[0], String.Format(mensajes[1] + " (TipoDeComprobante es <I>, <{0}> no debe ser igual a RFC Receptor <{1}>)", nombreAtributoRfc, rfcReceptor));
                }
            }
            // The test uses IsNullOrEmpty, so an empty RFC or NumRegIdTrib does not count as
            // given.
            if (!String.IsNullOrEmpty(NumRegIdTrib) && !String.IsNullOrEmpty(rfcAValidar)) {
                string msg = dictErrores["NumRegIdTrib"];
                string[] mensajes = msg.Split('|');
                msgError += formaMsgError(mensajes[0], String.Format(mensajes[1] + " (NumRegIdTrib <{0}>, {1} <{2}> )", NumRegIdTrib, nombreAtributoRfc, rfcAValidar));
            }
        }
        /// <summary>
        /// NumRegIdTrib and ResidenciaFiscal must be both given or both empty, and a given
        /// residency must be a key of the country catalog. All findings use the caller's code.
        /// Example: a residency the catalog lacks, with no NumRegIdTrib, adds two lines;
        /// NumRegIdTrib "123" with no residency adds one.
        /// </summary>
        void validaResidenciaFiscalOrigenDestino(string NumRegIdTrib, string residFisc, string codError, string msgCodErr) {
            if (!String.IsNullOrEmpty(NumRegIdTrib) && String.IsNullOrEmpty(residFisc)) {
                msgError += formaMsgError(codError, String.Format(msgCodErr + " (ResidenciaFiscal debe existir ya que NumRegIdTrib <{0}> existe)", NumRegIdTrib));
            }
            if (String.IsNullOrEmpty(NumRegIdTrib) && !String.IsNullOrEmpty(residFisc)) {
                msgError += formaMsgError(codError, String.Format(msgCodErr + " (NO existe NumRegIdTrib, NO debe existir ResidenciaFiscal <{0}>)", residFisc));
            }
            if (!String.IsNullOrEmpty(residFisc) && !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, residFisc)) {
                msgError += formaMsgError(codError, String.Format(msgCodErr + " (ResidenciaFiscal <{0}> tiene un valor no reconocido en catálogo)",residFisc));
            }
        }
        /// <summary>
        /// Two rules for each node role. When truck transport is the only mode, NumEstacion must be
        /// empty (CP137 or CP150). When sea, air or rail is present, NumEstacion is required, and
        /// the catalog must map it to a transport key whose mode is present (CP138 or CP151).
        /// </summary>
        void validaNumEstacionOrigenDestino(string numEstacion, OrigenDestinoNodoType tipoNodo) {
            string codigoErrorSoloExisteAutotrasporte = "";
            string origenDestino = "";
            switch (tipoNodo) {
                case OrigenDestinoNodoType.ORIGEN:
                    codigoErrorSoloExisteAutotrasporte = "CP137";
                    origenDestino = "Se registró información en el atributo Origen:NumEstacion cuando solo existe un nodo Mercancias:AutotransporteFederal.";
                    break;
                case OrigenDestinoNodoType.DESTINO:
                    codigoErrorSoloExisteAutotrasporte = "CP150";
                    origenDestino = "Se registró información en el atributo Destino:NumEstacion cuando solo existe un nodo Mercancias:AutotransporteFederal.";
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (existeAutotransporteFederal && !existeTransporteMaritimo && !existeTransporteAereo && !existeTransporteFerroviario &&
                !String.IsNullOrEmpty(numEstacion)) {
                msgError += formaMsgError(codigoErrorSoloExisteAutotrasporte, 
                    String.Format(origenDestino + " (NumEstacion <{0}>)", numEstacion));
            }

            string codErrorNumEstacion = "";
            string msgErrorNumEstacion = "";
            switch (tipoNodo) {
                case OrigenDestinoNodoType.ORIGEN:
                    codErrorNumEstacion = "CP138";
                    msgErrorNumEstacion = "El atributo Origen:NumEstacion tiene un valor no permitido.";
                    break;
                case OrigenDestinoNodoType.DESTINO:
                    codErrorNumEstacion = "CP151";
                    msgErrorNumEstacion = "El atributo Destino:NumEstacion tiene un valor no permitido.";
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (existeTransporteMaritimo || existeTransporteAereo || existeTransporteFerroviario) {
                if (String.IsNullOrEmpty(numEstacion)) {
                    msgError += formaMsgError(codErrorNumEstacion,
                        String.Format(msgErrorNumEstacion + " (NumEstacion es nulo o vacío)", ""));
                } else {
                    // Returns the transport key recorded for the station number. An empty or null
                    // result is reported as a station missing from the catalog.
                    string claveTrasp = consultaCatSat.CP10_c_Estaciones_getClaveTransporteByCveIdentificacion(numEstacion);
                    if ( String.IsNullOrEmpty(claveTrasp) ) {
                        msgError += formaMsgError(codErrorNumEstacion,
                            String.Format(msgErrorNumEstacion + "NumEstacion <{0}> no existe en catálogo.", numEstacion));
                    } else {
                        bool existeEsteTipoTransporte = false;
                        // Key "02" is matched against the maritime flag, "03" against air and "04"
                        // against rail. Any other key throws NotSupportedException, which
                        // propagates out of the public method. Example: a station that maps to
                        // "03" while only TransporteFerroviario exists adds the code with key 03
                        // in the message.
                        switch (claveTrasp) {
                            case "02":
                                if (existeTransporteMaritimo) {
                                    existeEsteTipoTransporte = true;
                                }
                                break;
                            case "03":
                                if (existeTransporteAereo) {
                                    existeEsteTipoTransporte = true;
                                }
                                break;
                            case "04":
                                if (existeTransporteFerroviario) {
                                    existeEsteTipoTransporte = true;
                                }
                                break;
                            default:
                                throw new NotSupportedException();
                        }
                        if (!existeEsteTipoTransporte) {
                            msgError += formaMsgError(codErrorNumEstacion, 
                                String.Format(msgErrorNumEstacion + "NumEstacion <{0}> corresponde a Clave de transporte <{1}> que no está incluida en el complemento.", numEstacion, claveTrasp));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Used for origins only; DESTINO reaches a default branch and throws. NumEstacion and
        /// NombreEstacion must be given together (CP139). When both are present, the name
        /// "Extranjera" is rejected, and so is a name different from the catalog's for a station
        /// that the lookup reports (CP140).
        /// </summary>
        void validaNombreEstacionOrigenDestino(string numEstacion, string nombreEstacion, OrigenDestinoNodoType tipoNodo) {
            string codigoError = "";
            // This local shadows the msgError field, so findings are written through
            // this.msgError. Without "this.", they would go to the local string and be lost.
            string msgError = "";
            switch (tipoNodo) {
                case OrigenDestinoNodoType.ORIGEN:
                    codigoError = "CP139";
                    msgError = "No existe NumEstacion que corresponde al medio de transporte.";
                    break;
                default:
                    throw new NotSupportedException();
            }

            if (!String.IsNullOrEmpty(numEstacion) && String.IsNullOrEmpty(nombreEstacion)) {
                this.msgError += formaMsgError(codigoError,
                        String.Format(msgError + "(Existe NumEstacion <{0}>, debe existir NombreEstacion)", numEstacion));
            }
            if (String.IsNullOrEmpty(numEstacion) && !String.IsNullOrEmpty(nombreEstacion)) {
                this.msgError += formaMsgError(codigoError,
                        String.Format(msgError + " (No existe NumEstacion, no debe existir NombreEstacion <{0}>)", nombreEstacion));
            }
            switch (tipoNodo) {
                case OrigenDestinoNodoType.ORIGEN:
                    codigoError = "CP140";
                    msgError = "La descripción <Extranjera> no es un valor valido para el nombre de la estación.";
                    break;
                default:
                    throw new NotSupportedException();
            }
            // Runs only when both values are non-empty. A missing name was already reported under
            // CP139 above.
            if (!String.IsNullOrEmpty(numEstacion) && !String.IsNullOrEmpty(nombreEstacion)) {
                // Text shown in the message when the lookup does not replace it through ref, for
                // example when the name is "Extranjera" and || skips the lookup.
                var descrEsperada = "DISTINTA DE Extranjera";
                if (nombreEstacion == "Extranjera" || consultaCatSat.CP10_EsNumEstacionExtranjera(numEstacion, ref descrEsperada) && descrEsperada != nombreEstacion) {
                    this.msgError += formaMsgError(codigoError,
                        String.Format(msgError + " (NombreEstacion <{0}> debe ser <{1}>)", nombreEstacion, descrEsperada));
                }
            }
        }
        /// <summary>
        /// NavegacionTrafico must be non-empty when TransporteMaritimo exists, and empty or absent
        /// otherwise. As in the station-name helper, a local msgError shadows the field.
        /// </summary>
        void validaNavegacionTraficoOrigenDestino(string navegacionTraf, OrigenDestinoNodoType tipoNodo) {
            string codigoError = "";
            string msgError = "";

            switch (tipoNodo) {
                case OrigenDestinoNodoType.ORIGEN:
                    codigoError = "CP141";
                    msgError = "No existe el nodo Mercancias:TransporteMaritimo y se registra información en el atributo Origen:NavegacionTrafico.";
                    break;
                case OrigenDestinoNodoType.DESTINO:
                    codigoError = "CP154";
                    msgError = "No existe el nodo Mercancias:TransporteMaritimo y se registra información en el atributo Destino:NavegacionTrafico.";
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The same code covers both directions; the note in parentheses tells which one
            // failed.
            if (existeTransporteMaritimo) {
                if (String.IsNullOrEmpty(navegacionTraf)) {
                    this.msgError += formaMsgError(codigoError,
                        String.Format(msgError + " (Existe TransporteMaritimo, NavegacionTrafico debe existir)", ""));
                }
            } else {
                if (!String.IsNullOrEmpty(navegacionTraf)) {
                    this.msgError += formaMsgError(codigoError,
                        String.Format(msgError + " (NO existe TransporteMaritimo, NavegacionTrafico NO debe existir)", ""));
                }
            }
        }

        /// <summary>
        /// Checks the Mercancias totals and units against the transport modes and checks
        /// NumTotalMercancias, then validates each Mercancia and the air and rail sub-nodes.
        /// Mercancias must exist, and NumTotalMercancias is read without a presence check.
        /// </summary>
        void validaNodoMercancias() {
            //Variables CP
            XmlNode ndMercancias = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte/cartaporte:Mercancias", nms);
            // The weights are null when absent and must parse as decimals when present. Null is
            // how the later checks tell an absent total apart from zero.
            decimal? mercanciasPesoBrutoTotal = (ndMercancias.Attributes["PesoBrutoTotal"] == null) ? (decimal?)null : Convert.ToDecimal(ndMercancias.Attributes["PesoBrutoTotal"].Value);
            decimal? mercanciasPesoNetoTotal = (ndMercancias.Attributes["PesoNetoTotal"] == null) ? (decimal?)null : Convert.ToDecimal(ndMercancias.Attributes["PesoNetoTotal"].Value);
            object retValue;

            //Validacion específica para establecer que se debe registrar como mínimo una categoría (autotransporte, marítima, aérea o ferroviaria) de transporte de mercancía a nivel CartaPorte
            if (!existeAutotransporteFederal && !existeTransporteMaritimo && !existeTransporteAereo && !existeTransporteFerroviario) {
                // At least one of the four transport nodes is required.
                msgError += formaMsgError("CP164",
                                string.Format("El nodo Mercancias debe contener por lo menos un nodo Mercancias:AutortransporteFederal, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo o Mercancias:TransporteFerroviario. (No contiene nodos indicados)", ""));
            }
            // With rail or air, PesoBrutoTotal is required (CP165); with neither, it is forbidden.
            // Air repeats the requirement as CP167, so a missing value with air yields both CP165
            // and CP167.
            if (existeTransporteFerroviario || existeTransporteAereo) {
                if (mercanciasPesoBrutoTotal == null) {
                    msgError += formaMsgError("CP165",
                                    string.Format("El atributo Mercancias:PesoBrutoTotal no debe existir. (TransporteFerroviario o TransporteAereo existen, PesoBrutoTotal debe existir)", ""));
                }

                if (existeTransporteFerroviario) {
                    // Adds the sum of PesoContenedorVacio to the sum of PesoNetoMercancia over all
                    // rail containers. Example: containers (2000, 18000) and (2100, 17500) give
                    // 39600, which PesoBrutoTotal must equal exactly. A missing PesoBrutoTotal is
                    // reported under CP166 too.
                    retValue = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte:TransporteFerroviario/cartaporte:Carro/cartaporte:Contenedor/@PesoContenedorVacio) + sum(./cartaporte:TransporteFerroviario/cartaporte:Carro/cartaporte:Contenedor/@PesoNetoMercancia)", nms);
                    decimal calcPesoBrutoTotal = (retValue==null) ? 0 : Convert.ToDecimal(retValue);
                    if (mercanciasPesoBrutoTotal == null || mercanciasPesoBrutoTotal != calcPesoBrutoTotal) {
                        msgError += formaMsgError("CP166",
                                        string.Format("La suma del peso bruto total <{0}> de los atributos TransporteFerroviario:Carro:Contenedor:PesoContenedorVacio y TransporteFerroviario:Carro:Contenedor:PesoNetoMercancia, no corresponde. (PesoBrutoTotal <{1}>)", calcPesoBrutoTotal, (mercanciasPesoBrutoTotal == null ? "NO ESPECIFICADO" : mercanciasPesoBrutoTotal.ToString())));
                    }
                }

                if (existeTransporteAereo && mercanciasPesoBrutoTotal == null) {
                    msgError += formaMsgError("CP167",
                                        string.Format("El atributo Mercancias:PesoBrutoTotal no debe existir. (Existe TransporteAereo, este atributo debe contener el peso bruto total de la mercancía que se traslada por este medio)", ""));
                }

            } else if ( mercanciasPesoBrutoTotal != null) {
                this.msgError += formaMsgError("CP165",
                                string.Format("El atributo Mercancias:PesoBrutoTotal no debe existir. (TransporteFerroviario y TransporteAereo no existen, PesoBrutoTotal no debe existir)", ""));
            }

            // UnidadPeso is required and checked against the catalog with rail or air. Otherwise
            // it is optional, but a value that is present is still checked against the same
            // catalog.
            if (existeTransporteFerroviario || existeTransporteAereo) {
                if (ndMercancias.Attributes["UnidadPeso"] == null ||
                    !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_ClaveUnidadPeso, ndMercancias.Attributes["UnidadPeso"].Value)) {
                    msgError += formaMsgError("CP168", String.Format("El atributo Mercancias:UnidadPeso <{0}> tiene un valor no permitido del catálogo catCartaPorte:c_ClaveUnidadPeso.",
                                        (ndMercancias.Attributes["UnidadPeso"] == null ? "NO ESPECIFICADO" : ndMercancias.Attributes["UnidadPeso"].Value)));
                }
            } else {
                if (ndMercancias.Attributes["UnidadPeso"] != null && 
                     !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_ClaveUnidadPeso, ndMercancias.Attributes["UnidadPeso"].Value)) {
                    msgError += formaMsgError("CP168", String.Format("El atributo Mercancias:UnidadPeso <{0}> tiene un valor no permitido del catálogo catCartaPorte:c_ClaveUnidadPeso.",
                                        ndMercancias.Attributes["UnidadPeso"].Value));
                }
            }

            // Sea: PesoNetoTotal must equal the sum of PesoNeto over every Mercancia's
            // DetalleMercancia. A missing PesoNetoTotal also fails.
            if (existeTransporteMaritimo) {
                retValue = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte:Mercancia/cartaporte:DetalleMercancia/@PesoNeto)", nms);
                decimal calcMercanciasPesoNetoTotal = (retValue == null) ? 0 : Convert.ToDecimal(retValue);
                if (mercanciasPesoNetoTotal == null || mercanciasPesoNetoTotal != calcMercanciasPesoNetoTotal) {
                    msgError += formaMsgError("CP169",
                                    string.Format("La suma de los valores registrados en el atributo Mercancia:DetalleMercancia:PesoNeto <{0}>, no corresponde. (PesoNetoTotal <{1}>)", calcMercanciasPesoNetoTotal, (mercanciasPesoNetoTotal == null ? "NO ESPECIFICADO" : mercanciasPesoNetoTotal.ToString())));
                }
            }
            // Rail: PesoNetoTotal must equal the sum of ToneladasNetasCarro over all cars. When
            // sea and rail are both present, the same PesoNetoTotal must match both sums.
            if (existeTransporteFerroviario) {
                retValue = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte:TransporteFerroviario/cartaporte:Carro/@ToneladasNetasCarro)", nms);
                decimal sumTeladasNetasCarro = (retValue == null) ? 0 : Convert.ToDecimal(retValue);
                if (mercanciasPesoNetoTotal == null || mercanciasPesoNetoTotal != sumTeladasNetasCarro) {
                    msgError += formaMsgError("CP170",
                                    string.Format("La suma de los valores registrados en el atributo TransporteFerroviario:Carro:ToneladasNetasCarro <{0}>, no corresponde. (PesoNetoTotal <{1}>)", sumTeladasNetasCarro, (mercanciasPesoNetoTotal == null ? "NO ESPECIFICADO" : mercanciasPesoNetoTotal.ToString())));
                }
            }

            // NumTotalMercancias must parse as an integer and equal the number of direct Mercancia
            // children. Example: "3" with two Mercancia nodes adds CP171.
            if (Convert.ToInt32( ndMercancias.Attributes["NumTotalMercancias"].Value) != ndMercancias.SelectNodes("./cartaporte:Mercancia", nms).Count) {
                msgError += formaMsgError("CP171",
                                string.Format("El valor registrado no coincide con el número de elementos Mercancia <{0}> que se registraron en el complemento. (NumTotalMercancias <{1}>)", ndMercancias.SelectNodes("./cartaporte:Mercancia", nms).Count, ndMercancias.Attributes["NumTotalMercancias"].Value));
            }

            // Item checks run after the totals, once per Mercancia.
            foreach (XmlNode ndMercancia in ndMercancias.SelectNodes("./cartaporte:Mercancia", nms)) {
                validaNodoMercanciasMercancia(ndMercancia);
            }
            // The sub-node is fetched by its literal qualified name. The flag came from a
            // namespace-based XPath query, so both lookups find the same node only when the
            // document uses the "cartaporte" prefix.
            if (existeTransporteAereo) {
                validaNodoMercanciasTransporteAereo(ndMercancias["cartaporte:TransporteAereo"]);
            }
            if (existeTransporteFerroviario) {
                validaNodoMercanciasTransporteFerroviario(ndMercancias["cartaporte:TransporteFerroviario"]);
            }
        }
        /// <summary>
        /// Applies the item rules to one Mercancia. These cover the link to the voucher's concepts
        /// through BienesTransp, quantity and unit by voucher type, and hazardous material with its
        /// packaging. They also cover value and currency for air, the tariff code by
        /// TranspInternac, UUIDComercioExt, CantidadTransporta by number of destinations, and
        /// DetalleMercancia for sea. The CartaPorte context is read again for every item.
        /// </summary>
        void validaNodoMercanciasMercancia(XmlNode ndMercancia) {
            //Variables CP
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte", nms);
            // Counts every Destino element, including those in Ubicaciones that also have Origen.
            // This count drives CP187 and CP188.
            int cantUbicacionesDestino = ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion/cartaporte:Destino", nms).Count;
            string TranspInternacCP = ndCP.Attributes["TranspInternac"].Value;
            string CP_EntradaSalidaMerc = (ndCP.Attributes["EntradaSalidaMerc"] != null) ? ndCP.Attributes["EntradaSalidaMerc"].Value : null;

            // For "T" with a single Concepto, BienesTransp is optional, but a given value must
            // equal some Concepto's ClaveProdServ. With several Concepto nodes it is required and
            // must match. The paths are relative to the root, so only Concepto nodes under its
            // Conceptos count.
            if (TipoDeComprobante == "T") {
                if (xmlCfdi.DocumentElement.SelectNodes("./cfdi:Conceptos/cfdi:Concepto", nms).Count == 1) {
                    if (ndMercancia.Attributes["BienesTransp"] != null && xmlCfdi.DocumentElement.SelectNodes(String.Format("./cfdi:Conceptos/cfdi:Concepto[@ClaveProdServ = '{0}']", ndMercancia.Attributes["BienesTransp"].Value), nms).Count == 0) {
                        msgError += formaMsgError("CP172", String.Format("No se puede omitir cuando existe más de un tipo de mercancía o la clave registrada en el atributo ClaveProdServ a nivel CFDI no corresponde a la registrada en este atributo <{0}>. (No se encontró ClaveProdServ coincidente)", ndMercancia.Attributes["BienesTransp"].Value));
                    }
                } else {
                    if (ndMercancia.Attributes["BienesTransp"] == null || xmlCfdi.DocumentElement.SelectNodes(String.Format("./cfdi:Conceptos/cfdi:Concepto[@ClaveProdServ = '{0}']", ndMercancia.Attributes["BienesTransp"].Value), nms).Count == 0) {
                        msgError += formaMsgError("CP172", String.Format("No se puede omitir cuando existe más de un tipo de mercancía o la clave registrada en el atributo ClaveProdServ a nivel CFDI no corresponde a la registrada en este atributo <{0}>. ({1})", (ndMercancia.Attributes["BienesTransp"] == null ? "" : ndMercancia.Attributes["BienesTransp"].Value), (ndMercancia.Attributes["BienesTransp"] == null ? "No se puede omitir" : "No se encontró ClaveProdServ coincidente")));
                    }
                }
            }

            // For "I", BienesTransp is required and must be a key of the CartaPorte product
            // catalog (CP173).
            if (TipoDeComprobante == "I") {
                if (ndMercancia.Attributes["BienesTransp"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_ClaveProdServCP, ndMercancia.Attributes["BienesTransp"].Value)) {
                    msgError += formaMsgError("CP173", String.Format("El tipo de comprobante es distinto de <I> y el atributo Mercancia:BienesTransp <{0}> tiene una clave diferente del catálogo catCartaPorte:c_ClaveProdServCP.",
                                                    (ndMercancia.Attributes["BienesTransp"] == null ? "OMITIDO" : ndMercancia.Attributes["BienesTransp"].Value)));
                }
            }

            if (TipoDeComprobante == "T" && ndMercancia.Attributes["BienesTransp"] == null && ndMercancia.Attributes["Descripcion"] != null) {
                msgError += formaMsgError("CP174", String.Format("No se debe registrar información en el atributo Mercancia:Descripcion. (TipoDeComprobante <T>, no se especificó BienesTransp, no se debe especificar Descripcion <{0}>)", ndMercancia.Attributes["Descripcion"].Value));
            }

            // For "T", an item without BienesTransp may not carry Cantidad, and when the voucher
            // has more than one Concepto every item needs Cantidad. Both findings use CP175.
            if (TipoDeComprobante == "T") {
                if (ndMercancia.Attributes["BienesTransp"] == null && ndMercancia.Attributes["Cantidad"] != null) {
                    msgError += formaMsgError("CP175", String.Format("No se debe registrar información en el atributo Mercancia:Cantidad <{0}> cuando solo existe un tipo de mercancía a nivel concepto del CFDI y el tipo de comprobante es <T>.", ndMercancia.Attributes["Cantidad"].Value));
                }

                if (xmlCfdi.DocumentElement.SelectNodes("./cfdi:Conceptos/cfdi:Concepto", nms).Count > 1 && ndMercancia.Attributes["Cantidad"] == null) {
                    msgError += formaMsgError("CP175", String.Format("No se debe registrar información en el atributo Mercancia:Cantidad cuando solo existe un tipo de mercancía a nivel concepto del CFDI y el tipo de comprobante es <T>. (Existe más de 1 Concepto, debe existir Mercancia:Cantidad)", ""));
                }
            }
            // For "I", Cantidad is required. The else-if only sees a Cantidad that is present, so
            // it reports items that have Cantidad but no BienesTransp; such items were already
            // reported under CP173.
            if (TipoDeComprobante == "I") {
                if (ndMercancia.Attributes["Cantidad"] == null) {
                    msgError += formaMsgError("CP176", String.Format("El atributo BienesTransp contiene un valor o el tipo de comprobante <{0}> es diferente de <I>. (Mercancia:Cantidad debe existir)", TipoDeComprobante));
                } else if (ndMercancia.Attributes["BienesTransp"] == null && ndMercancia.Attributes["Cantidad"] != null) {
                    msgError += formaMsgError("CP176", String.Format("El atributo BienesTransp contiene un valor o el tipo de comprobante <{0}> es diferente de <I>. (Mercancia:Cantidad NO debe existir ya que BienesTransp no existe)", TipoDeComprobante));
                }
            }
            if (TipoDeComprobante == "T" && ndMercancia.Attributes["BienesTransp"] == null && ndMercancia.Attributes["ClaveUnidad"] != null) {
                msgError += formaMsgError("CP177", String.Format("No se debe registrar información en el atributo Mercancia:ClaveUnidad <{0}>. (BienesTransp no existe)", ndMercancia.Attributes["ClaveUnidad"].Value));
            }

            // Same pattern for ClaveUnidad under "I". A missing ClaveUnidad is CP178, and one
            // present without BienesTransp is CP178 with a different note.
            if (TipoDeComprobante == "I") {
                if (ndMercancia.Attributes["ClaveUnidad"] == null) {
                    msgError += formaMsgError("CP178", String.Format("El atributo BienesTransp contiene un valor o el tipo de comprobante es diferente de <I>. (TipoDeComprobante <I>, Mercancia:ClaveUnidad debe existir)", ""));
                } else if (ndMercancia.Attributes["BienesTransp"] == null && ndMercancia.Attributes["ClaveUnidad"] != null) {
                    msgError += formaMsgError("CP178", String.Format("El atributo BienesTransp contiene un valor o el tipo de comprobante <{0}> es diferente de <I>. (Mercancia:ClaveUnidad <{1}> NO debe existir ya que BienesTransp no existe)", TipoDeComprobante, ndMercancia.Attributes["ClaveUnidad"].Value));
                }
            }

            string valMatPeligroso;
            // The catalog lookup returns the hazardous-material indicator for the product key.
            // "0,1" and "1" require MaterialPeligroso, "0" forbids it, and any other returned
            // value imposes nothing here.
            if (ndMercancia.Attributes["BienesTransp"] != null) {
                valMatPeligroso = consultaCatSat.CP10_getValorMaterialPeligroso_c_ClaveProdServCP(ndMercancia.Attributes["BienesTransp"].Value);

                if (valMatPeligroso == "0,1" || valMatPeligroso == "1") {
                    if (ndMercancia.Attributes["MaterialPeligroso"] == null) {
                        msgError += formaMsgError("CP179", String.Format("Se debe especificar el atributo Mercancia:BienesTransp <{0}> se considera material peligroso <{1}>. (Requiere especificar valor para Mercancia:MaterialPeligroso)", ndMercancia.Attributes["BienesTransp"].Value, valMatPeligroso));
                    }
                }
                if (valMatPeligroso == "0" && ndMercancia.Attributes["MaterialPeligroso"] != null) {
                    msgError += formaMsgError("CP179", String.Format("Se debe especificar el atributo Mercancia:BienesTransp <{0}> se considera material peligroso <{1}>. (No se debe especificar Mercancia:MaterialPeligroso)", ndMercancia.Attributes["BienesTransp"].Value, valMatPeligroso));
                }
            } else {
                // Without BienesTransp no indicator can be looked up, so MaterialPeligroso is
                // forbidden.
                if (ndMercancia.Attributes["MaterialPeligroso"] != null) {
                    msgError += formaMsgError("CP179", String.Format("Se debe especificar el atributo Mercancia:BienesTransp se considera material peligroso. (No se debe especificar Mercancia:MaterialPeligroso <{0}> ya que BienesTransp no existe)", ndMercancia.Attributes["MaterialPeligroso"].Value));
                }
            }

            // Only the exact value "Sí", with the accent, triggers the key requirement.
            // CveMaterialPeligroso must then be a key of the hazardous-material catalog.
            if (ndMercancia.Attributes["MaterialPeligroso"] != null && ndMercancia.Attributes["MaterialPeligroso"].Value == "Sí") {
                if (ndMercancia.Attributes["CveMaterialPeligroso"] == null ||
                    !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_MaterialPeligroso, ndMercancia.Attributes["CveMaterialPeligroso"].Value)) {
                    msgError += formaMsgError("CP180", String.Format("El valor registrado en el atributo MaterialPeligroso <{0}> es diferente a las establecidas en el catálogo catCartaPorte:c_MaterialPeligroso.",
                                                        (ndMercancia.Attributes["CveMaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["CveMaterialPeligroso"].Value)));
                }
            }

            // A missing MaterialPeligroso, or the value "No", forbids CveMaterialPeligroso. Any
            // value other than "Sí" or "No" passes both this rule and the one above.
            if (ndMercancia.Attributes["MaterialPeligroso"] == null || ndMercancia.Attributes["MaterialPeligroso"].Value == "No") {
                if (ndMercancia.Attributes["CveMaterialPeligroso"] != null ) {
                    msgError += formaMsgError("CP181", String.Format("El atributo Mercancia:CveMaterialPeligroso <{1}> no debe existir. (Debido a que MaterialPeligroso es <{0}>)", (ndMercancia.Attributes["MaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["MaterialPeligroso"].Value), ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }
            // Packaging follows the hazardous key. With CveMaterialPeligroso, Embalaje is required
            // and checked against the catalog; without it, Embalaje is forbidden.
            if (ndMercancia.Attributes["CveMaterialPeligroso"] != null) {
                if (ndMercancia.Attributes["Embalaje"] == null ||
                        !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEmbalaje, ndMercancia.Attributes["Embalaje"].Value)) {
                    msgError += formaMsgError("CP182", String.Format("El atributo Mercancia:Embalaje, no debe existir. (Debe especificar Mercancia:Embalaje <{1}> ya que Mercancia:CveMaterialPeligroso <{0}> existe)",
                                                                        ndMercancia.Attributes["CveMaterialPeligroso"].Value,
                                                                        (ndMercancia.Attributes["Embalaje"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["Embalaje"].Value + " no existe en catálogo")));
                }
            }
            if (ndMercancia.Attributes["CveMaterialPeligroso"] == null && ndMercancia.Attributes["Embalaje"] != null) {
                msgError += formaMsgError("CP182", String.Format("El atributo Mercancia:Embalaje, no debe existir. (Ya que Mercancia:CveMaterialPeligroso NO existe)", ""));
            }

            // Air transport requires ValorMercancia and Moneda on every item. Only their presence
            // is checked, not their values.
            if (existeTransporteAereo && ndMercancia.Attributes["ValorMercancia"] == null) {
                msgError += formaMsgError("CP183", String.Format("El atributo ValorMercancia debe contener un valor siempre que se registre el nodo Mercancias:TransporteAereo.", ""));
            }

            if (existeTransporteAereo && ndMercancia.Attributes["Moneda"] == null) {
                msgError += formaMsgError("CP184", String.Format("El atributo Mercancia:Moneda debe contener un valor siempre que se registre el nodo Mercancias:TransporteAereo.", ""));
            }

            // TranspInternac must be "Sí" or "No". Any other value skips this check, because
            // validaNodoCartaPorte already reported it.
            switch (TranspInternacCP) {
                case "Sí":
                    // International transport requires FraccionArancelaria as a key of the tariff
                    // catalog. Domestic transport forbids the attribute.
                    if (ndMercancia.Attributes["FraccionArancelaria"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_FraccionArancelaria, ndMercancia.Attributes["FraccionArancelaria"].Value)) {
                        msgError += formaMsgError("CP185", String.Format("El atributo Mercancia:FraccionArancelaria <{0}> tiene una clave diferente a las establecidas en el catálogo catComExt:c_FraccionArancelaria o este atributo no debe existir.",
                                                                            (ndMercancia.Attributes["FraccionArancelaria"] == null ? "NO EXISTE" : ndMercancia.Attributes["FraccionArancelaria"].Value)));
                    }

                    break;
                case "No":
                    if (ndMercancia.Attributes["FraccionArancelaria"] != null) {
                        msgError += formaMsgError("CP185", String.Format("El atributo Mercancia:FraccionArancelaria <{0}> tiene una clave diferente a las establecidas en el catálogo catComExt:c_FraccionArancelaria o este atributo no debe existir. (No debe existir ya que TranspInternac <No>)",
                                                                            ndMercancia.Attributes["FraccionArancelaria"].Value));
                    }
                    break;
                default:
                    break;
            }

            // UUIDComercioExt is allowed only when TranspInternac is "Sí" and EntradaSalidaMerc is
            // "Salida". In every other combination, including an absent EntradaSalidaMerc, its
            // presence is CP186.
            if (TranspInternacCP != "Sí" || CP_EntradaSalidaMerc != "Salida") {
                if (ndMercancia.Attributes["UUIDComercioExt"] != null) {
                    msgError += formaMsgError("CP186", String.Format("El atributo Mercancia:UUIDComercioExt <{0}>, contiene una estructura invalida o no debe existir. (No debe existir)",
                                                CP_EntradaSalidaMerc));
                }
            }
            // More than one Destino requires at least one CantidadTransporta on the item (CP187),
            // and exactly one Destino forbids it (CP188). With no Destino nodes neither rule
            // applies.
            if (cantUbicacionesDestino > 1 && ndMercancia["cartaporte:CantidadTransporta"] == null) {
                msgError += formaMsgError("CP187", String.Format("Solo se tiene un registro en el nodo Ubicacion:Destino, por lo que no se debe registrar este nodo. (Existe más de 1 nodo Ubicacion:Destino, el nodo CantidadTransporta debe existir)", ""));
            }
            if (cantUbicacionesDestino == 1 && ndMercancia["cartaporte:CantidadTransporta"] != null) {
                msgError += formaMsgError("CP188", String.Format("Se tiene más de un registro del nodo Ubicacion:Destino, por lo que se debe registrar el nodo CantidadTransporta. (Existe solo 1 nodo Ubicacion:Destino, CantidadTransporta no debe existir)", ""));
            }
            // Each CantidadTransporta is checked against the Ubicaciones of the CartaPorte passed
            // in as ndCP.
            foreach (XmlNode ndCantidadTransporta in ndMercancia.SelectNodes("./cartaporte:CantidadTransporta", nms)) {
                validaNodoMercanciasMercanciaCantidadTransporta(ndCantidadTransporta, ndCP);
            }

            if (existeTransporteMaritimo) {
                if (ndMercancia["cartaporte:DetalleMercancia"] == null) {
                    msgError += formaMsgError("CP192", String.Format("El atributo DetalleMercancia no debe existir. (Existe Mercancias:TransporteMaritimo, DetalleMercancia debe existir)",""));
                }
            } else {
                if (ndMercancia["cartaporte:DetalleMercancia"] != null) {
                    msgError += formaMsgError("CP192", String.Format("El atributo DetalleMercancia no debe existir.",""));
                }
            }

        }

        /// <summary>
        /// Checks that a CantidadTransporta's IDOrigen and IDDestino point to declared Ubicacion
        /// IDs, and that CvesTransporte appears exactly when it is needed. IDOrigen and IDDestino
        /// are read without presence checks, so both must exist.
        /// </summary>
        void validaNodoMercanciasMercanciaCantidadTransporta(XmlNode ndCantidadTransporta, XmlNode ndCP) {
            //Variables CP
            bool idOrigenCPSeEncontroEnUno = (ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion/cartaporte:Origen/@IDOrigen", nms).Count > 0);
            // The ID match is enforced only when at least one Ubicacion declares an ID of that
            // kind. With none declared, any value passes CP189 and CP190.
            bool idDestinoCPSeEncontroEnUno = (ndCP.SelectNodes("./cartaporte:Ubicaciones/cartaporte:Ubicacion/cartaporte:Destino/@IDDestino", nms).Count > 0);

            // Counts the origins whose IDOrigen equals this value. Zero matches while other IDs
            // are declared adds CP189. The same is done for destinations below.
            object retValue = ndCP.GetXElement().XPathEvaluate(String.Format("count(./cartaporte:Ubicaciones/cartaporte:Ubicacion/cartaporte:Origen[@IDOrigen = '{0}'])", 
                                                                        ndCantidadTransporta.Attributes["IDOrigen"].Value), nms);
            int CtdCP_OrigenIDOrigen = (retValue == null) ? 0 : Convert.ToInt16(retValue);
            retValue = ndCP.GetXElement().XPathEvaluate(String.Format("count(./cartaporte:Ubicaciones/cartaporte:Ubicacion/cartaporte:Destino[@IDDestino = '{0}'])",
                                                                        ndCantidadTransporta.Attributes["IDDestino"].Value), nms);
            int CtdCP_DestinoIDDestino = (retValue == null) ? 0 : Convert.ToInt16(retValue);

            int cantMercancias = ndCP.SelectNodes("./cartaporte:Mercancias/cartaporte:Mercancia", nms).Count;
            // Number of transport modes present, from 0 to 4. Example: AutotransporteFederal and
            // TransporteFerroviario give 2.
            int cantTipoTransporte = (existeTransporteFerroviario ? 1 : 0) + (existeAutotransporteFederal ? 1 : 0) + (existeTransporteMaritimo ? 1 : 0) + (existeTransporteAereo ? 1 : 0);

            if (idOrigenCPSeEncontroEnUno && CtdCP_OrigenIDOrigen == 0) {
                msgError += formaMsgError("CP189", String.Format("El valor registrado <{0}> no coincide con un valor registrado en los atributos Ubicacion:IDOrigen. (CantidadTransporta:IDOrigen)",
                                                                    ndCantidadTransporta.Attributes["IDOrigen"].Value));
            }
            if (idDestinoCPSeEncontroEnUno && CtdCP_DestinoIDDestino == 0) {
                msgError += formaMsgError("CP190", String.Format("El valor registrado <{0}> no coincide con un valor registrado en los atributos Ubicacion:IDDestino. (CantidadTransporta:IDDestino)",
                                                                    ndCantidadTransporta.Attributes["IDDestino"].Value));
            }

            // With more than one Mercancia and more than one mode, CvesTransporte is required,
            // must not be "05", and must be a catalog key (CP191). Otherwise it must be absent.
            // Example: 3 items with 2 modes require it; 1 item with 2 modes forbids it.
            if (cantMercancias > 1 && cantTipoTransporte > 1) {
                if (ndCantidadTransporta.Attributes["CvesTransporte"] == null ||
                        ndCantidadTransporta.Attributes["CvesTransporte"].Value == "05" ||
                        !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_CveTransporte, ndCantidadTransporta.Attributes["CvesTransporte"].Value)) {
                    msgError += formaMsgError("CP191", String.Format("El atributo CantidadTransporta:CvesTransporte <{0}> tiene una clave diferente a las establecidas en el catálogo o no existe más de un nodo Mercancia, o no existe mas de tipo de transporte.",
                                                                        (ndCantidadTransporta.Attributes["CvesTransporte"] == null ? "NO ESPECIFICADO" : ndCantidadTransporta.Attributes["CvesTransporte"].Value)));
                }
            } else {
                if (ndCantidadTransporta.Attributes["CvesTransporte"] != null) {
                    msgError += formaMsgError("CP191", String.Format("El atributo CantidadTransporta:CvesTransporte <{0}> tiene una clave diferente a las establecidas en el catálogo o no existe más de un nodo Mercancia <{1}>, o no existe mas de tipo de transporte <{2}>. (No debe existir)",
                                                                        ndCantidadTransporta.Attributes["CvesTransporte"].Value, cantMercancias, cantTipoTransporte));
                }
            }

        }

        /// <summary>
        /// Runs the three party-identification helpers twice: once with the carrier attributes
        /// (CP193, CP195, CP196) and once with the shipper attributes (CP197, CP199, CP200).
        /// Missing attributes become null, which validaNumRegIdTrib treats as absent.
        /// </summary>
        void validaNodoMercanciasTransporteAereo(XmlNode ndTransporteAereo) {
            validaNumRegIdTrib(ndTransporteAereo.Attributes["RFCTransportista"] == null ? null : ndTransporteAereo.Attributes["RFCTransportista"].Value, "RFCTransportista",
                                ndTransporteAereo.Attributes["NumRegIdTribTranspor"] == null ? null : ndTransporteAereo.Attributes["NumRegIdTribTranspor"].Value, "NumRegIdTribTranspor",
                                ndTransporteAereo.Attributes["ResidenciaFiscalTranspor"] == null ? null : ndTransporteAereo.Attributes["ResidenciaFiscalTranspor"].Value, "ResidenciaFiscalTranspor",
                                "CP193", "El atributo TransporteAereo:RFCTransportista, esta vacío o ya existe el atributo RFCTransportista.");
            validaFormatoNumRegIdTrib(ndTransporteAereo.Attributes["ResidenciaFiscalTranspor"] == null ? null : ndTransporteAereo.Attributes["ResidenciaFiscalTranspor"].Value,
                                        ndTransporteAereo.Attributes["NumRegIdTribTranspor"] == null ? null : ndTransporteAereo.Attributes["NumRegIdTribTranspor"].Value,
                                        "CP195", "El atributo TransporteAereo:NumRegIdTribTranspor no cumple con el patrón publicado en la columna Formato de registro de identidad tributaria del país indicado en el atributo TransporteAereo:ResidenciaFiscalTranspor.");
            // Applies only when RFCTransportista is absent. ResidenciaFiscalTranspor must then be
            // present and a key of the country catalog.
            validaResidenciaFiscalSinExisteNumRegIdTrib(ndTransporteAereo.Attributes["RFCTransportista"] == null ? null : ndTransporteAereo.Attributes["RFCTransportista"].Value, "RFCTransportista",
                                                        ndTransporteAereo.Attributes["ResidenciaFiscalTranspor"] == null ? null : ndTransporteAereo.Attributes["ResidenciaFiscalTranspor"].Value,
                                                        "CP196", "El atributo TransporteAereo:ResidenciaFiscalTranspor tiene una clave diferente a las establecidas en el catálogo catCFDI:c_Pais.");

            validaNumRegIdTrib(ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : null, "RFCEmbarcador",
                                ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : null, "NumRegIdTribEmbarc",
                                ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : null, "ResidenciaFiscalEmbarc",
                                "CP197", "Los atributos TransporteAereo:RFCEmbarcador y TransporteAereo:NumRegIdTribEmbarc están vacíos, o ya existe el atributo RFCEmbarcador.");
            validaFormatoNumRegIdTrib(ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : null,
                                        ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : null,
                                        "CP199", "El atributo TransporteAereo:NumRegIdTribEmbarc no cumple con el patrón publicado en la columna Formato de registro de identidad tributaria del país indicado en el atributo TransporteAereo:ResidenciaFiscalEmbarc.");
            validaResidenciaFiscalSinExisteNumRegIdTrib(ndTransporteAereo.Attributes["RFCEmbarcador"] == null ? null : ndTransporteAereo.Attributes["RFCEmbarcador"].Value, "RFCEmbarcador",
                                                        ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] == null ? null : ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value,
                                                        "CP200", "El atributo TransporteAereo:ResidenciaFiscalEmbarc tiene una clave diferente a las establecidas en el catálogo catCFDI:c_Pais.");
        }

        void validaNodoMercanciasTransporteFerroviario(XmlNode ndTransporteFerroviario) {
            // The concessionaire RFC must differ from the issuer RFC (CP201). A missing
            // Concesionario skips this test.
            if (ndTransporteFerroviario.Attributes["Concesionario"] != null && ndTransporteFerroviario.Attributes["Concesionario"].Value == xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value) {
                msgError += formaMsgError("CP201", String.Format("El valor registrado en el atributo Concesionario <{0}> es el mismo que el RFC emisor <{0}> del CFDI o no existe en la lista de contribuyentes no cancelados del SAT (l_RFC). ", ndTransporteFerroviario.Attributes["Concesionario"].Value, xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value));
            }
            foreach (XmlNode ndCarro in ndTransporteFerroviario.SelectNodes("./cartaporte:Carro", nms)) {
                validavalidaNodoMercanciasTransporteFerroviarioCarro(ndCarro);
            }
        }

        /// <summary>
        /// Compares a car's ToneladasNetasCarro with the sum of PesoNetoMercancia over its
        /// containers. A car without containers keeps the sum null and skips the check. Once
        /// containers exist, ToneladasNetasCarro is read without a presence check. Example:
        /// containers with 30 and 25 require ToneladasNetasCarro to equal 55.
        /// </summary>
        void validavalidaNodoMercanciasTransporteFerroviarioCarro(XmlNode ndCarro) {
            decimal? sumPesoNetoMercancia = null;

            if (ndCarro["cartaporte:Contenedor"] != null) {
                object retValue = ndCarro.GetXElement().XPathEvaluate("sum(./cartaporte:Contenedor/@PesoNetoMercancia)", nms);
                sumPesoNetoMercancia = (retValue == null) ? (decimal ?)null : Convert.ToDecimal(retValue); 
            }
            if (sumPesoNetoMercancia != null && sumPesoNetoMercancia != Convert.ToDecimal( ndCarro.Attributes["ToneladasNetasCarro"].Value )) {
                msgError += formaMsgError("CP202", String.Format("El valor registrado en el atributo ToneladasNetasCarro <{0}> no corresponde a la suma de los valores registrados en el atributo PesoNetoMercancia <{1}>.", ndCarro.Attributes["ToneladasNetasCarro"].Value, sumPesoNetoMercancia.Value));
            }
        }

        /// <summary>
        /// FiguraTransporte is optional and nothing is checked without it. When present, Operadores
        /// must exist exactly when AutotransporteFederal exists (CP203). Propietario and
        /// Arrendatario are allowed only for "I" vouchers and must not repeat the issuer RFC
        /// (CP217, CP230). Every Operador, Propietario, Arrendatario and Notificado is then
        /// validated on its own.
        /// </summary>
        void validaNodoFiguraTransporte() {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte:CartaPorte", nms);
            if (null == ndCP["cartaporte:FiguraTransporte"] ) {
                return;
            }

            XmlNode ndFigTrans = ndCP["cartaporte:FiguraTransporte"];
            if (existeAutotransporteFederal && ndFigTrans["cartaporte:Operadores"] == null) {
                msgError += formaMsgError("CP203", string.Format("El nodo Operadores debe existir, siempre que exista el nodo  Mercancias:AutotransporteFederal. (Existe Mercancias:AutotransporteFederal)", ""));
            }
            if (!existeAutotransporteFederal && ndFigTrans["cartaporte:Operadores"] != null) {
                msgError += formaMsgError("CP203", string.Format("El nodo Operadores debe existir, siempre que exista el nodo  Mercancias:AutotransporteFederal. (NO Existe Mercancias:AutotransporteFederal)", ""));
            }

                // Operator checks run even when CP203 was just reported because Operadores is
                // present.
                if (ndFigTrans["cartaporte:Operadores"] != null) {
                    foreach (XmlNode ndOperador in ndFigTrans.SelectNodes("./cartaporte:Operadores/cartaporte:Operador", nms)) {
                        validaNodoFiguraTransporteOperadoresOperador(ndOperador);
                    }
                }
                if (TipoDeComprobante == "I") {
                    if (ndFigTrans["cartaporte:Propietario"] != null) {
                        string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
                        foreach (XmlNode ndProp in ndFigTrans.SelectNodes("./cartaporte:Propietario", nms)) {
                            // Every Propietario is compared with the issuer RFC, not just the
                            // first one.
                            if (ndProp.Attributes["RFCPropietario"] != null && rfcEmisor == ndProp.Attributes["RFCPropietario"].Value) {
                                msgError += formaMsgError("CP217", String.Format("La información del propietario debe ser distinta a la del emisor del CFDI, o no debe existir este nodo. (Emisor.Rfc <{0}>, RFCPropietario <{1}>)", rfcEmisor, ndProp.Attributes["RFCPropietario"].Value));
                            }
                        }
                    }
                } else {
                    if (ndFigTrans["cartaporte:Propietario"] != null) {
                        msgError += formaMsgError("CP217", String.Format("La información del propietario debe ser distinta a la del emisor del CFDI, o no debe existir este nodo. (No debe existir ya que TipoDeComprobante no es <I>)", ""));
                    }
                }
                // Each Propietario is validated whatever the voucher type, so a forbidden
                // Propietario on a "T" voucher still gets its field findings.
                foreach (XmlNode ndPropietario in ndFigTrans.SelectNodes("./cartaporte:Propietario", nms)) {
                    validaNodoFiguraTransportePropietario(ndPropietario);
                }


                if (TipoDeComprobante == "I") {
                    if (ndFigTrans["cartaporte:Arrendatario"] != null) {
                        string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;
                        foreach (XmlNode ndPropietario in ndFigTrans.SelectNodes("./cartaporte:Arrendatario", nms)) {
                            if (ndPropietario.Attributes["RFCArrendatario"] != null && rfcEmisor == ndPropietario.Attributes["RFCArrendatario"].Value) {
                                msgError += formaMsgError("CP230", String.Format("La información del arrendatario es igual a la del emisor del comprobante o no existe el nodo Arrendatario. (Emisor.Rfc <{0}>, RFCArrendatario <{1}>)", rfcEmisor, ndPropietario.Attributes["RFCArrendatario"].Value));
                            }
                        }
                    }
                } else {
                    if (ndFigTrans["cartaporte:Arrendatario"] != null) {
                        msgError += formaMsgError("CP230", String.Format("La información del arrendatario es igual a la del emisor del comprobante o no existe el nodo Arrendatario. (No debe existir ya que TipoDeComprobante no es <I>)", ""));
                    }
                }


                // Like the owners, every Arrendatario and every Notificado is validated regardless
                // of voucher type.
                foreach (XmlNode ndArrendatario in ndFigTrans.SelectNodes("./cartaporte:Arrendatario", nms)) {
                    validaNodoFiguraTransporteArrendatario(ndArrendatario);
                }
                foreach (XmlNode ndNotificado in ndFigTrans.SelectNodes("./cartaporte:Notificado", nms)) {
                    validaNodoFiguraTransporteNotificado(ndNotificado);
                }
            }

        /// <summary>
        /// An operator needs exactly one of RFCOperador and NumRegIdTribOperador (CP204). The
        /// shared identification helpers then run, and the address is validated only when a
        /// Domicilio child exists.
        /// </summary>
        void validaNodoFiguraTransporteOperadoresOperador(XmlNode ndOperador) {
            if (ndOperador.Attributes["RFCOperador"] != null && ndOperador.Attributes["NumRegIdTribOperador"] != null ) {
                msgError += formaMsgError("CP204", String.Format("Se debe registrar información en el atributo Operador:RFCOperador <{0}> o ya existe información en el atributo Operador:NumRegIdTribOperador <{1}>. (Existe información en NumRegIdTribOperador)", ndOperador.Attributes["RFCOperador"].Value,ndOperador.Attributes["NumRegIdTribOperador"].Value));
            }
            if (ndOperador.Attributes["RFCOperador"] == null && ndOperador.Attributes["NumRegIdTribOperador"] == null) {
                msgError += formaMsgError("CP204", String.Format("Se debe registrar información en el atributo Operador:RFCOperador o ya existe información en el atributo Operador:NumRegIdTribOperador . (Se debe registrar Operador:RFCOperador ya que no existe información en NumRegIdTribOperador)",  ""));
            }

            //Validaciones de NumRegIdTribOperador, RFCOperador, ResidenciaFiscalOperador
            validaNumRegIdTrib(ndOperador.Attributes["RFCOperador"] != null ? ndOperador.Attributes["RFCOperador"].Value : null, "RFCOperador",
                                ndOperador.Attributes["NumRegIdTribOperador"] != null ? ndOperador.Attributes["NumRegIdTribOperador"].Value : null, "NumRegIdTribOperador",
                                ndOperador.Attributes["ResidenciaFiscalOperador"] != null ? ndOperador.Attributes["ResidenciaFiscalOperador"].Value : null, "ResidenciaFiscalOperador",
                                "CP206","Existe información en el atributo Operador:RFCOperador o la clave del país registrada en el atributo Operador:ResidenciaFiscalOperador no corresponde con el valor registrado en el atributo Operador:NumRegIdTribOperador.");
            // The format check applies only to a foreign ResidenciaFiscalOperador with a non-empty
            // NumRegIdTribOperador.
            validaFormatoNumRegIdTrib(ndOperador.Attributes["ResidenciaFiscalOperador"] != null ? ndOperador.Attributes["ResidenciaFiscalOperador"].Value : null,
                                        ndOperador.Attributes["NumRegIdTribOperador"] != null ? ndOperador.Attributes["NumRegIdTribOperador"].Value : null,
                                        "CP208", "El atributo Operador:NumRegIdTribOperador no cumple con el patrón publicado en la columna Formato de registro de identidad tributaria del país indicado en el atributo Operador:ResidenciaFiscalOperador.");
            // Applies when there is no RFC but there is a NumRegIdTrib. The residency must then be
            // given and be a key of the country catalog (CP209).
            validaResidenciaFiscalConExisteNumRegIdTrib(ndOperador.Attributes["RFCOperador"] == null ? null : ndOperador.Attributes["RFCOperador"].Value, "RFCOperador",
                                                        ndOperador.Attributes["NumRegIdTribOperador"] != null ? ndOperador.Attributes["NumRegIdTribOperador"].Value : null, "NumRegIdTribOperador",
                                                        ndOperador.Attributes["ResidenciaFiscalOperador"] == null ? null : ndOperador.Attributes["ResidenciaFiscalOperador"].Value, "ResidenciaFiscalOperador",
                                                        "CP209", "Los atributos Operador:ResidenciaFiscalOperador y Operador:NumRegIdTribOperador tienen una clave diferente a las establecidas en el catálogo catCFDI:c_Pais para su validación.");

            //*********************************************************************************************************
            //**********************************INICIO FIGURA TRANSPORTE:OPERADOR:DOMICILIO********************************
            //*********************************************************************************************************
            if (ndOperador["cartaporte:Domicilio"] == null ) {
                // Without an address, the remaining checks do not apply.
                return;
            }

            XmlNode ndDomicilio = ndOperador["cartaporte:Domicilio"];
            // Pais, CodigoPostal and Estado are read without presence checks, so an operator
            // address must carry all three.
            string pais = ndDomicilio.Attributes["Pais"].Value;
            string cp = ndDomicilio.Attributes["CodigoPostal"].Value;
            //parametro Colonia: CP210
            validaDomicilioColonia(pais,
                                    cp,
                                    (ndDomicilio.Attributes["Colonia"] != null) ? ndDomicilio.Attributes["Colonia"].Value : null,
                                    "CP210", "El atributo Operador:Domicilio:Colonia debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal.");

            //parametro Localidad: CP211, 212
            validaDomicilioLocalidad(pais,
                                    ndDomicilio.Attributes["Estado"].Value,
                                    (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                    "CP211", "La clave del atributo Operador:Domicilio:Localidad no corresponde a la clave del país registrado.",
                                    "CP212", "El atributo Operador:Domicilio:Localidad debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Municipio: CP213
            validaDomicilioMunicipio(pais, 
                                     ndDomicilio.Attributes["Estado"].Value,
                                     (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value,
                                     "CP213", "El atributo Operador:Domicilio:Municipio debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Estado: CP214
            validaDomicilioEstado(pais, 
                                ndDomicilio.Attributes["Estado"].Value,
                                "CP214", "El atributo Operador:Domicilio:Estado no existe o no contiene un valor  o no corresponde con una clave del catCFDI:c_Estado.");

            //parametro Pais: CP215
            validaDomicilioPais(pais,
                                "CP215", "El atributo Operador:Domicilio:Pais tiene un valor no permitido.");
                                
            //SRC CodigoPostal: CP216
            validaDomicilioCodigoPostal(pais, 
                                        cp,
                                        ndDomicilio.Attributes["Estado"].Value, 
                                        (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value, 
                                        (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                        "CP216",
                                        "El atributo Operador:Domicilio:CodigoPostal debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio, y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad si el atributo Pais tiene el valor <MEX>.");
            //****************************************************************************************************
            //**********************************FIN FIGURA TRANSPORTE:OPERADOR:DOMICILIO******************************
            //****************************************************************************************************
        }

        /// <summary>
        /// Same sequence as for an operator, using the owner attributes and the codes CP219 to
        /// CP229. There is no separate exclusivity test, because validaNumRegIdTrib already reports
        /// an RFC given with a NumRegIdTrib, and both missing.
        /// </summary>
        void validaNodoFiguraTransportePropietario(XmlNode ndPropietario) {
            //propietario
            validaNumRegIdTrib(ndPropietario.Attributes["RFCPropietario"] == null ? null : ndPropietario.Attributes["RFCPropietario"].Value, "RFCPropietario",
                                ndPropietario.Attributes["NumRegIdTribPropietario"] == null ? null : ndPropietario.Attributes["NumRegIdTribPropietario"].Value, "NumRegIdTribPropietario",
                                ndPropietario.Attributes["ResidenciaFiscalPropietario"] == null ? null : ndPropietario.Attributes["ResidenciaFiscalPropietario"].Value, "ResidenciaFiscalPropietario",
                                "CP219", "Existe información en el atributo Propietario:RFCPropietario o la clave del país registrada en el atributo Propietario:ResidenciaFiscalPropietario no corresponde con el valor registrado en el atributo Propietario:NumRegIdTribPropietario.");
            validaFormatoNumRegIdTrib(ndPropietario.Attributes["ResidenciaFiscalPropietario"] == null ? null : ndPropietario.Attributes["ResidenciaFiscalPropietario"].Value,
                                        ndPropietario.Attributes["NumRegIdTribPropietario"] == null ? null : ndPropietario.Attributes["NumRegIdTribPropietario"].Value,
                                        "CP221", "El atributo Propietario:NumRegIdTribPropietario no cumple con el patrón publicado en la columna Formato de Registro de Identidad Tributaria del país indicado en el atributo Propietario:ResidenciaFiscalPropietario.");
            validaResidenciaFiscalConExisteNumRegIdTrib(ndPropietario.Attributes["RFCPropietario"] == null ? null : ndPropietario.Attributes["RFCPropietario"].Value, "RFCPropietario",
                                                        ndPropietario.Attributes["NumRegIdTribPropietario"] == null ? null : ndPropietario.Attributes["NumRegIdTribPropietario"].Value, "NumRegIdTribPropietario",
                                                        ndPropietario.Attributes["ResidenciaFiscalPropietario"] == null ? null : ndPropietario.Attributes["ResidenciaFiscalPropietario"].Value, "ResidenciaFiscalPropietario",
                                                        "CP222", "Los atributos Propietario:ResidenciaFiscalPropietario y Propietario:NumRegIdTribPropietario tienen una clave diferente a las establecidas en el catálogo catCFDI:c_Pais para su validación.");

            //***************************************************************************************************************
            //**************************************INICIO FIGURA TRANSPORTE:PROPIETARIO:DOMICILIO***************************
            //***************************************************************************************************************
            if (ndPropietario["cartaporte:Domicilio"] == null) {
                return;
            }
            XmlNode ndDomicilio = ndPropietario["cartaporte:Domicilio"];

            // As with the operator, the address must carry Pais, CodigoPostal and Estado.
            string pais = ndDomicilio.Attributes["Pais"].Value;
            string cp = ndDomicilio.Attributes["CodigoPostal"].Value;
            //parametro Colonia: CP223
            validaDomicilioColonia(pais,
                                    cp,
                                    (ndDomicilio.Attributes["Colonia"] != null) ? ndDomicilio.Attributes["Colonia"].Value : null,
                                    "CP223", "El atributo Propietario:Domicilio:Colonia debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal.");

            //parametro Localidad: CP224,225
            validaDomicilioLocalidad(pais, 
                                    ndDomicilio.Attributes["Estado"].Value,
                                    (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                    "CP224", "La clave del atributo Propietario:Domicilio:Localidad no corresponde a la clave del país registrado.",
                                    "CP225", "El atributo Propietario:Domicilio:Localidad debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Municipio: CP226
            validaDomicilioMunicipio(pais, 
                                    ndDomicilio.Attributes["Estado"].Value,
                                    (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value,
                                    "CP226", "El atributo Propietario:Domicilio:Municipio debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Estado: CP227
            validaDomicilioEstado(pais,
                                ndDomicilio.Attributes["Estado"].Value,
                                "CP227", "El atributo Propietario:Domicilio:Estado no existe o no contiene un valor  o no corresponde con una clave del catCFDI:c_Estado.");

            //parametro Pais: CP228
            validaDomicilioPais(pais,
                                "CP228", "El atributo Propietario:Domicilio:Pais tiene un valor no permitido.");

            //SRC CodigoPostal: CP229
            validaDomicilioCodigoPostal(pais,
                                        cp,
                                        ndDomicilio.Attributes["Estado"].Value,
                                        (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value,
                                        (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                        "CP229",
                                        "El atributo Propietario:Domicilio:CodigoPostal debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio, y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad si el atributo Pais tiene el valor <MEX>.");
            //***************************************************************************************************************
            //**************************************FIN FIGURA TRANSPORTE:PROPIETARIO:DOMICILIO*****************************
            //***************************************************************************************************************
        }

        /// <summary>
        /// Lessee counterpart of the owner checks, using the codes CP232 to CP242, with the same
        /// address requirements.
        /// </summary>
        void validaNodoFiguraTransporteArrendatario(XmlNode ndArrendatario) {
            //Arrendatario
            validaNumRegIdTrib(ndArrendatario.Attributes["RFCArrendatario"] == null ? null : ndArrendatario.Attributes["RFCArrendatario"].Value, "RFCArrendatario",
                                ndArrendatario.Attributes["NumRegIdTribArrendatario"] == null ? null : ndArrendatario.Attributes["NumRegIdTribArrendatario"].Value, "NumRegIdTribArrendatario",
                                ndArrendatario.Attributes["ResidenciaFiscalArrendatario"] == null ? null : ndArrendatario.Attributes["ResidenciaFiscalArrendatario"].Value, "ResidenciaFiscalArrendatario",
                                "CP232", "Existe información en el atributo Arrendatario:RFCArrendatario o la clave del país registrada en el atributo Arrendatario:ResidenciaFiscalArrendatario no corresponde con el valor registrado en el atributo Arrendatario:NumRegIdTribArrendatario.");
            validaFormatoNumRegIdTrib(ndArrendatario.Attributes["ResidenciaFiscalArrendatario"] == null ? null : ndArrendatario.Attributes["ResidenciaFiscalArrendatario"].Value,
                                        ndArrendatario.Attributes["NumRegIdTribArrendatario"] == null ? null : ndArrendatario.Attributes["NumRegIdTribArrendatario"].Value,
                                        "CP234", "El atributo Arrendatario:NumRegIdTribArrendatario no cumple con el patrón publicado en la columna Formato de Registro de Identidad Tributaria del país indicado en el atributo Arrendatario:ResidenciaFiscalArrendatario.");

            validaResidenciaFiscalConExisteNumRegIdTrib(ndArrendatario.Attributes["RFCArrendatario"] == null ? null : ndArrendatario.Attributes["RFCArrendatario"].Value, "RFCArrendatario",
                                                        ndArrendatario.Attributes["NumRegIdTribArrendatario"] == null ? null : ndArrendatario.Attributes["NumRegIdTribArrendatario"].Value, "NumRegIdTribArrendatario",
                                                        ndArrendatario.Attributes["ResidenciaFiscalArrendatario"] == null ? null : ndArrendatario.Attributes["ResidenciaFiscalArrendatario"].Value, "ResidenciaFiscalArrendatario",
                                                        "CP235", "Los atributos Arrendatario:ResidenciaFiscalArrendatario y Arrendatario:NumRegIdTribArrendatario tienen una clave diferente a las establecidas en el catálogo catCFDI:c_Pais para su validación.");

            //***************************************************************************************************************
            //**************************************INICIO FIGURA TRANSPORTE:ARRENDATARIO:DOMICILIO*****************************
            //***************************************************************************************************************
            if ( ndArrendatario["cartaporte:Domicilio"] == null) {
                return;
            }

            XmlNode ndDomicilio = ndArrendatario["cartaporte:Domicilio"];

            string pais = ndDomicilio.Attributes["Pais"].Value;
            string cp = ndDomicilio.Attributes["CodigoPostal"].Value;
            //parametro Colonia: CP236
            validaDomicilioColonia(pais,
                                    cp,
                                    (ndDomicilio.Attributes["Colonia"] != null) ? ndDomicilio.Attributes["Colonia"].Value : null,
                                    "CP236", "El atributo Arrendatario:Domicilio:Colonia debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal.");

            //parametro Localidad: CP237,238
            validaDomicilioLocalidad ( pais, 
                                    ndDomicilio.Attributes["Estado"].Value,
                                    (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                    "CP237", "La clave del atributo Arrendatario:Domicilio:Localidad no corresponde a la clave del país registrado.",
                                    "CP238", "El atributo Arrendatario:Domicilio:Localidad debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Municipio: CP239
            validaDomicilioMunicipio(pais, 
                                     ndDomicilio.Attributes["Estado"].Value,
                                     (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value,
                                     "CP239", "El atributo Arrendatario:Domicilio:Municipio debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Estado: CP240
            validaDomicilioEstado(pais, 
                                ndDomicilio.Attributes["Estado"].Value,
                                "CP240", "El atributo Arrendatario:Domicilio:Estado no existe o no contiene un valor  o no corresponde con una clave del catCFDI:c_Estado.");

            //parametro Pais: CP241
            validaDomicilioPais(pais,
                                "CP241", "El atributo Arrendatario:Domicilio:Pais tiene un valor no permitido.");

            //SRC CodigoPostal: CP242
            validaDomicilioCodigoPostal(pais, 
                                        cp,
                                        ndDomicilio.Attributes["Estado"].Value, 
                                        (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value, 
                                        (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                        "CP242",
                                        "El atributo Arrendatario:Domicilio:CodigoPostal debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio, y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad si el atributo Pais tiene el valor <MEX>.");
            //***************************************************************************************************************
            //**************************************FIN FIGURA TRANSPORTE:ARRENDATARIO:DOMICILIO*****************************
            //***************************************************************************************************************
        }

        /// <summary>
        /// For sea transport, the notified party needs exactly one of RFCNotificado and
        /// NumRegIdTribNotificado (CP243). The shared identification and address checks then run
        /// for every mode.
        /// </summary>
        void validaNodoFiguraTransporteNotificado(XmlNode ndNotificado) {
            //Notificado
            if (existeTransporteMaritimo) {
                if (ndNotificado.Attributes["NumRegIdTribNotificado"] != null && ndNotificado.Attributes["RFCNotificado"] != null) {
                    msgError += formaMsgError("CP243", String.Format("Se debe registrar información en el atributo Notificado:RFCNotificado o ya existe información en el atributo Notificado:NumRegIDTribNotificado.(Existe NumRegIDTribNotificado <{0}>, no debe existir RFCNotificado <{1}>)", ndNotificado.Attributes["NumRegIdTribNotificado"].Value, ndNotificado.Attributes["RFCNotificado"].Value));
                }

                if (ndNotificado.Attributes["NumRegIdTribNotificado"] == null && ndNotificado.Attributes["RFCNotificado"] == null) {
                    msgError += formaMsgError("CP243", String.Format("Se debe registrar información en el atributo Notificado:RFCNotificado o ya existe información en el atributo Notificado:NumRegIDTribNotificado.(No existe NumRegIDTribNotificado, debe existir RFCNotificado)",  ""));
                }
            }

            validaNumRegIdTrib(ndNotificado.Attributes["RFCNotificado"] == null ? null : ndNotificado.Attributes["RFCNotificado"].Value, "RFCNotificado",
                                ndNotificado.Attributes["NumRegIdTribNotificado"] == null ? null : ndNotificado.Attributes["NumRegIdTribNotificado"].Value, "NumRegIdTribNotificado",
                                ndNotificado.Attributes["ResidenciaFiscalNotificado"] == null ? null : ndNotificado.Attributes["ResidenciaFiscalNotificado"].Value, "ResidenciaFiscalNotificado",
                                "CP245","Existe información en el atributo Notificado:RFCNotificado o la clave del país registrada en el atributo Notificado:ResidenciaFiscalNotificado no corresponde con el valor registrado en el atributo Notificado:NumRegIdTribNotificado.");
            validaFormatoNumRegIdTrib(ndNotificado.Attributes["ResidenciaFiscalNotificado"] == null ? null : ndNotificado.Attributes["ResidenciaFiscalNotificado"].Value,
                                        ndNotificado.Attributes["NumRegIdTribNotificado"] == null ? null : ndNotificado.Attributes["NumRegIdTribNotificado"].Value,
                                        "CP247", "El atributo Notificado:NumRegIdTribNotificado no cumple con el patrón publicado en la columna Formato de Registro de Identidad Tributaria del país indicado en el atributo Notificado:ResidenciaFiscalNotificado.");

            validaResidenciaFiscalConExisteNumRegIdTrib(ndNotificado.Attributes["RFCNotificado"] == null ? null : ndNotificado.Attributes["RFCNotificado"].Value, "RFCNotificado",
                                                        ndNotificado.Attributes["NumRegIdTribNotificado"] == null ? null : ndNotificado.Attributes["NumRegIdTribNotificado"].Value, "NumRegIdTribNotificado",
                                                        ndNotificado.Attributes["ResidenciaFiscalNotificado"] == null ? null : ndNotificado.Attributes["ResidenciaFiscalNotificado"].Value, "ResidenciaFiscalNotificado",
                                                        "CP248", "Los atributos Notificado:ResidenciaFiscalNotificado y Notificado:NumRegIdTribNotificado tienen una clave diferente a las establecidas en el catálogo catCFDI:c_Pais para su validación.");

            //***************************************************************************************************************
            //**************************************INICIO FIGURA TRANSPORTE:NOTIFICADO:DOMICILIO*****************************
            //***************************************************************************************************************
            if (ndNotificado["cartaporte:Domicilio"] == null) {
                return;
            }
            XmlNode ndDomicilio = ndNotificado["cartaporte:Domicilio"];

            string pais = ndDomicilio.Attributes["Pais"].Value;
            string cp = ndDomicilio.Attributes["CodigoPostal"].Value;
            //parametro Colonia: CP249
            validaDomicilioColonia(pais,
                                    cp,
                                    (ndDomicilio.Attributes["Colonia"] != null) ? ndDomicilio.Attributes["Colonia"].Value : null,
                                    "CP249", "El atributo Notificado:Domicilio:Colonia debe contener una clave del catálogo de catCFDI:c_Colonia, donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal.");

            //parametro Localidad: CP250,251
            validaDomicilioLocalidad(pais, 
                                    ndDomicilio.Attributes["Estado"].Value,
                                    (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                    "CP250", "La clave del atributo Notificado:Domicilio:Localidad no corresponde a la clave del país registrado.",
                                    "CP251", "El atributo Notificado:Domicilio:Localidad debe contener una clave del catálogo de catCFDI:c_Localidad, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Municipio: CP252
            validaDomicilioMunicipio(pais, 
                                     ndDomicilio.Attributes["Estado"].Value,
                                     (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value,
                                     "CP252", "El atributo Notificado:Domicilio:Municipio debe contener una clave del catálogo de catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado si el atributo Pais tiene el valor <MEX>.");

            //parametro Estado: CP253
            validaDomicilioEstado(pais, 
                                ndDomicilio.Attributes["Estado"].Value,
                                "CP253", "El atributo Notificado:Domicilio:Estado no existe o no contiene un valor o no corresponde con una clave del catCFDI:c_Estado.");

            //parametro Pais: CP254
            validaDomicilioPais(pais,
                                "CP254", "El atributo Notificado:Domicilio:Pais tiene un valor no permitido.");

            //SRC CodigoPostal: CP255
            validaDomicilioCodigoPostal(pais, 
                                        cp,
                                        ndDomicilio.Attributes["Estado"].Value, 
                                        (ndDomicilio.Attributes["Municipio"] == null) ? null : ndDomicilio.Attributes["Municipio"].Value, 
                                        (ndDomicilio.Attributes["Localidad"] == null) ? null : ndDomicilio.Attributes["Localidad"].Value,
                                        "CP255",
                                        "El atributo Notificado:Domicilio:CodigoPostal debe contener una clave del catálogo de catCFDI:c_CodigoPostal, donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio, y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad si el atributo Pais tiene el valor <MEX>.");
            //***************************************************************************************************************
            //**************************************FIN FIGURA TRANSPORTE:NOTIFICADO:DOMICILIO*****************************
            //***************************************************************************************************************
        }


        /// <summary>
        /// Shared rules for a party's RFC, NumRegIdTrib and ResidenciaFiscal, all reported under
        /// one code. RFC and NumRegIdTrib may not both be given or both be missing. A foreign
        /// residency needs NumRegIdTrib, and a Mexican or missing residency forbids it. Presence is
        /// judged by null, so an empty attribute counts as given. Example: no RFC, NumRegIdTrib
        /// "123" and no residency pass the first three rules and fail the last.
        /// </summary>
        void validaNumRegIdTrib(string valRfcBase, string nombreAttrfcBase, string valNumRegIdTrib, string nombreAttNumRegIdTrib, string valResidenciaFiscal, string nombreAttResidenciaFiscal, 
                                    string codError, string msgCodError) {
            if (valRfcBase != null && valNumRegIdTrib != null) {
                msgError += formaMsgError(codError,
                    String.Format(msgCodError + " (Existe RFC-{0} <{1}>, no debe existir NumRegIdTrib-{2} <{3}>)", nombreAttrfcBase, valRfcBase, nombreAttNumRegIdTrib, valNumRegIdTrib));
            }

            if (valRfcBase == null && valNumRegIdTrib == null) {
                msgError += formaMsgError(codError,
                    String.Format(msgCodError + " (No existe RFC-{0} <{1}>, debe existir NumRegIdTrib-{2} <{3}>)", nombreAttrfcBase, valRfcBase, nombreAttNumRegIdTrib, valNumRegIdTrib));
            }
            // Example: residency "USA" with no NumRegIdTrib fails here, and if the RFC is also
            // missing, the rule above fires as well.
            if (!String.IsNullOrEmpty(valResidenciaFiscal) && valResidenciaFiscal != "MEX" && valNumRegIdTrib == null) {
                msgError += formaMsgError(codError,
                    String.Format(msgCodError + " (ResidenciaFiscal-{0} <{1}> es extranjero, debe existir NumRegIdTrib-{2})", nombreAttResidenciaFiscal, valResidenciaFiscal, nombreAttNumRegIdTrib));
            }
            if (String.IsNullOrEmpty(valResidenciaFiscal) || valResidenciaFiscal == "MEX") {
                if (valNumRegIdTrib != null) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (ResidenciaFiscal-{0} es <{1}>, NO debe existir NumRegIdTrib-{2} <{3}>)", nombreAttResidenciaFiscal, valResidenciaFiscal, nombreAttNumRegIdTrib, valNumRegIdTrib));
                }
            }
        }

        /// <summary>
        /// Applies only to a foreign residency with a non-empty NumRegIdTrib. The catalog object
        /// decides whether the number fits that country's pattern. regExPais is passed by ref so
        /// the call can supply the pattern shown in the message.
        /// </summary>
        void validaFormatoNumRegIdTrib(String ResidenciaFiscal, String NumRegIdTrib, String codError, String msgCodError) {
            if (!String.IsNullOrEmpty(ResidenciaFiscal) &&
                    ResidenciaFiscal != "MEX" && !String.IsNullOrEmpty(NumRegIdTrib)) {
                string regExPais = "";
                if (!consultaCatSat.esNumRegIdTribAcordeAPatronDePais(NumRegIdTrib, ResidenciaFiscal, ref regExPais)) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (NumRegIdTrib <{0}> no cumple con patrón <{1}> de ResidenciaFiscal <{2}>)", 
                                        NumRegIdTrib, regExPais, ResidenciaFiscal));
                }
            }
        }

        /// <summary>
        /// When the party has no RFC, ResidenciaFiscal must be present and a key of the country
        /// catalog. With an RFC, nothing is checked.
        /// </summary>
        void validaResidenciaFiscalSinExisteNumRegIdTrib(String valRfcBase, String nombAttRfcBase, String ResidenciaFiscal, String codError, String msgCodError) {
            if (String.IsNullOrEmpty(valRfcBase)) {
                if (String.IsNullOrEmpty(ResidenciaFiscal) || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ResidenciaFiscal)) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (No existe RFC-{0}, ResidenciaFiscal <{1}> {2})", 
                                        nombAttRfcBase, ResidenciaFiscal, (String.IsNullOrEmpty(ResidenciaFiscal) ? "no especificado" : " no existe en catálogo")));
                }
            }
        }

        /// <summary>
        /// When the party has no RFC but does have a NumRegIdTrib, ResidenciaFiscal must be present
        /// and a key of the country catalog. The message names all three attributes.
        /// </summary>
        void validaResidenciaFiscalConExisteNumRegIdTrib(String valRfcBase, String nombAttRfcBase, String valNumRegIdTrib, String nombAttNumRegIdTrib, 
                                                        String valResidenciaFiscal, String nombAttResidenciaFiscal, 
                                                        String codError, String msgCodError) {
            if (String.IsNullOrEmpty(valRfcBase) && !String.IsNullOrEmpty(valNumRegIdTrib)) {
                if (String.IsNullOrEmpty(valResidenciaFiscal) ||
                    !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, valResidenciaFiscal)) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (No existe RFC-{0}, existe NumRegIdTrib-{1} <{2}> y ResidenciaFiscal-{3} <{4}>{5})",
                                        nombAttRfcBase, nombAttNumRegIdTrib, valNumRegIdTrib, 
                                        nombAttResidenciaFiscal, (String.IsNullOrEmpty(valResidenciaFiscal)?"NO ESPECIFICADO":valResidenciaFiscal), (String.IsNullOrEmpty(valResidenciaFiscal) ? "" : " no existe en catálogo")));
                }
            }
        }

        /// <summary>
        /// For a foreign country, Colonia only has to be present, and an empty value passes. For
        /// "MEX" it must be non-empty and belong to the given postal code in the catalog.
        /// </summary>
        void validaDomicilioColonia(String pais, String cp, String colonia, String codigoError, String msgCodError) {
            if (pais != "MEX" && colonia == null) { //OTRO.
                msgError += formaMsgError(codigoError, 
                    String.Format(msgCodError + " (Pais <{0}> distinto a <MEX>, se debe registrar Colonia como texto libre)", pais));
            }
            if (pais == "MEX") {
                if (String.IsNullOrEmpty(colonia) || !consultaCatSat.existeColoniaEnCodigoPostal(colonia, cp) ) {
                    msgError += formaMsgError(codigoError, 
                        String.Format(msgCodError + " (Para Pais <MEX>: No hay correspondencia entre Colonia <{0}> y CodigoPostal <{1}>)", colonia, cp));
                }
            }
        }
        

        /// <summary>
        /// Localidad is required as free text for foreign countries. For "MEX" it is optional, but
        /// a given value must belong to the given Estado.
        /// </summary>
        void validaDomicilioLocalidad(String pais, string estado, String localidad, String codErrorPaisExtranj, String msgErrorPaisExtranj, String codErrMex, String msgErrMex) {
            if (pais != "MEX") { //OTRO.
                if (String.IsNullOrEmpty(localidad)) {
                    msgError += formaMsgError(codErrorPaisExtranj,
                        String.Format(msgErrorPaisExtranj + "(Pais <{0}> distinto de <MEX>, debe especificar Localidad con texto libre)",pais));
                }
            } else {
                if (!String.IsNullOrEmpty(localidad) && !consultaCatSat.existeLocalidadEnEstadoEnPaisMex(localidad, estado)) {
                    msgError += formaMsgError(codErrMex,
                        String.Format(msgErrMex+" (Para Pais <MEX> no se encuentra Localidad <{0}> en Estado <{1}>)", localidad, estado));
                }
            }
        }

        /// <summary>
        /// Municipio is required for every country. For "MEX" it must also belong to the Estado.
        /// </summary>
        void validaDomicilioMunicipio(string pais, string estado, string municipio, string codError, string msgCodError) {
            if (pais != "MEX") { //OTRO.
                if (String.IsNullOrEmpty(municipio) ) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (Pais <{0}>, se debe registrar texto libre en Municipio)",pais));
                }
            } else {
                if ( String.IsNullOrEmpty(municipio) || !consultaCatSat.existeMunicipioEnEstadoEnPaisMex(municipio, estado) ) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (Para Pais <MEX>, Municipio <{0}> no pertenece a Estado <{1}>)", municipio, estado));
                }
            }
        }
        
        /// <summary>
        /// For "MEX", "USA" and "CAN", the Estado must be a catalog key for that country. Any other
        /// country needs only a non-empty Estado.
        /// </summary>
        void validaDomicilioEstado(String pais,String estado,String codError,String msgCodError) {
            if ( pais == "MEX" || pais == "USA" || pais=="CAN") {
                if (!consultaCatSat.existeCveEstadoAcordeAPais(estado,pais)) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (Para el país <{0}> no corresponde Estado <{1}>)",pais, estado));
                }
            } else {
                if (String.IsNullOrEmpty(estado)) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (Estado es nulo o vacío)",""));
                }
            }
        }

        /// <summary>
        /// Pais must be a key of the country catalog.
        /// </summary>
        void validaDomicilioPais(String pais, string codError, string msgCodError) {
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, pais)) {
                msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (Pais <{0}>)", pais));
            }
        }
        /// <summary>
        /// A foreign postal code only needs some text. A Mexican one needs a Municipio and a
        /// catalog entry that matches the postal code, Estado and Municipio, with the Localidad
        /// value (possibly null) passed along.
        /// </summary>
        void validaDomicilioCodigoPostal(String pais, String cp, String estado, String municipio, String localidad, String codError, String msgCodError) {
            if (pais != "MEX") { //OTRO.
                if (String.IsNullOrEmpty(cp) ) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (Pais <{0}>, CodigoPostal debe tener texto libre)", pais));
                    }
            } else {
                if (String.IsNullOrEmpty(municipio) || !consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(cp,estado,municipio,localidad)) {
                    msgError += formaMsgError(codError,
                        String.Format(msgCodError + " (CodigoPostal <{0}>, Estado <{1}>, Municipio <{2}>, Localidad <{3}>)", cp, estado, municipio == null ? "NULO" : municipio, localidad == null ? "NULO": localidad));
                }
            }
        }


        #endregion

        #endregion //Metodos Validaciones

        #region Metodos auxiliares

        /// <summary>
        /// Builds one finding: code, " - ", description, a period and vbCrLf. Example: ("CP171",
        /// "x") gives "CP171 - x." followed by the newline. Every finding in this class passes
        /// through here, which keeps the result at one finding per line.
        /// </summary>
        string formaMsgError(string codigoError, string descripcion) {
            return string.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }

        /// <summary>
        /// Holds Environment.NewLine, so line endings follow the platform: "\r\n" on Windows and
        /// "\n" on Unix-like systems.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;

        /// <summary>
        /// Selects the code and message set for an origin or a destination in the shared station,
        /// ID and navigation helpers. A new value would reach their default branches, which throw
        /// NotSupportedException.
        /// </summary>
        private enum OrigenDestinoNodoType {
            ORIGEN, DESTINO
        }


        #endregion
    }
}
