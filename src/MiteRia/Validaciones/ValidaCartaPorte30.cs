/*
 * Checks a CFDI 4.0 document that carries a CartaPorte 3.0 complement against a fixed set of
 * rules, and reports every violation as a coded text line such as CP115, with CP999 for cases that
 * have no dedicated code. The constructor accepts only root Version 4.0, opens two catalog
 * accessors with the document date, and prepares an XPath namespace map plus a LINQ-to-XML copy.
 * The public method first reads the voucher type and the transport nodes into fields. It then runs
 * the voucher checks and descends through CartaPorte, Ubicaciones, Mercancias and
 * FiguraTransporte. Each check appends to the shared msgError instead of stopping, so one call
 * gathers every finding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.DAL;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;
using MiteRia.Utils;
using MiteRia.Extensiones;
using System.Globalization;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// Holds one CFDI document, its two XML views and its catalog accessors for the lifetime of the
    /// instance. All validation state lives in instance fields shared by the private check methods,
    /// so the methods read values that earlier steps have already set.
    /// </summary>
    public class ValidaCartaPorte30
    {
        private enum OrigenDestinoNodoType
        {
            ORIGEN = 0,
            DESTINO = 1
        }
        /// <summary>
        /// Only version 4.0 is recognized. NO_IDENTIFICADA is assigned on the constructor's failing
        /// paths just before it throws, so no instance ever holds it once construction succeeds.
        /// </summary>
        private enum versionCFDIType
        {
            NO_IDENTIFICADA = 0,
            VERSION_40 = 1
        }
        /// <summary>
        /// Line break appended after every message. Because it is Environment.NewLine, it is CR LF
        /// on Windows and LF on other platforms.
        /// </summary>
        internal readonly static string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Accumulator that every check appends to. It is cleared at the start of each public call
        /// and handed back through that call's ref parameter.
        /// </summary>
        private string msgError = "";
        /// <summary>
        /// Midpoint rule used when rounding rail car tonnage. The constructor always overwrites
        /// this default with the caller's argument.
        /// </summary>
        private MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Selects the cfdi namespace URI wherever one is built, both in the namespace manager and
        /// in the XNamespace values. It is set only in the constructor.
        /// </summary>
        versionCFDIType versionCFDI;
        /// <summary>
        /// The caller's document object, queried with SelectSingleNode and SelectNodes through nms.
        /// </summary>
        XmlDocument xmlCfdi;
        /// <summary>
        /// LINQ-to-XML copy of the same document, used for the Element-chain sums and the
        /// XPathEvaluate calls.
        /// </summary>
        XDocument xDocCfdi;
        /// <summary>
        /// Prefix map shared by the XmlDocument queries and the XPathEvaluate calls on the
        /// XDocument side.
        /// </summary>
        XmlNamespaceManager nms;
        /// <summary>
        /// Catalog lookups used for most catalog keys, station data, pedimento parts and
        /// colonia-to-postal-code matching.
        /// </summary>
        private CatalogosBdSat_DAL consultaCatSat;
        /// <summary>
        /// Second catalog accessor, used for RegimenAduanero, SectorCOFEPRIS, TipoMateria and
        /// ObjetoImp, and for the state, municipio, localidad and postal-code address checks.
        /// </summary>
        private Catalogos40BdSAT_DAL consultaCatSAT40;

        /// <summary>
        /// Root TipoDeComprobante as read by obtenInformacionGeneral. It stays empty until that
        /// method runs, so no check may run before it.
        /// </summary>
        private string TipoDeComprobante;
        /// <summary>
        /// Records which transport nodes exist under Mercancias. Nearly every conditional rule
        /// branches on these flags, either alone or as a count of how many are set.
        /// </summary>
        private bool existeAutotransporte;
        private bool existeTransporteFerroviario;
        private bool existeTransporteMaritimo;
        private bool existeTransporteAereo;
        /// <summary>
        /// Set when any Concepto carries one of the intermodal service keys, and compared in
        /// validaNodoConceptos with the number of transport nodes.
        /// </summary>
        private bool esTransporteIntermodal;

        /// <summary>
        /// Sets the rounding mode and thread culture and rejects an empty document or an empty
        /// connection string. It accepts only a root Version of exactly "4.0", then opens both
        /// catalog accessors with the root Fecha and builds the XML views. The culture is set
        /// before the date parse, and versionCFDI is set before getXmlNamespaceManager, because
        /// each later step depends on the one before it.
        /// </summary>
        public ValidaCartaPorte30(System.Xml.XmlDocument xml, string pCadConex, System.MidpointRounding pTipoRedondeo)
        {
            TipoDeComprobante = "";
            tipoRedondeo = pTipoRedondeo;

            // Replaces the culture of the whole calling thread, not just of this object. Every
            // later Convert.ToDecimal, Convert.ToDateTime and decimal.Parse on attribute text in
            // this class therefore parses with es-MX rules, with '.' as the decimal separator.
            // Passing false ignores user overrides of that culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);
            msgError = "";

            // The null test on xml must come first: short-circuit || keeps InnerXml from being
            // read on a null document.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }

            //revisamos el atributo de la versión
            if (xml.DocumentElement.HasAttribute("Version"))
            {
                // Only the exact text "4.0" passes. Any other value, and a missing Version
                // attribute in the else branch, throws before the catalogs are opened.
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

            // Both accessors get the same connection string and the root Fecha parsed under es-MX.
            // Fecha must be present and parseable, otherwise the exception from the parse leaves
            // the constructor.
            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            consultaCatSAT40 = new  Catalogos40BdSAT_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));

            xmlCfdi = xml;

            // The XmlNodeReader walks xmlCfdi, so xmlCfdi must be assigned first. The resulting
            // XDocument is loaded once, so later changes to the XmlDocument are not reflected in
            // it.
            xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));
            getXmlNamespaceManager();
        }

        /// <summary>
        /// Builds the prefix map that every XPath query in the class resolves against. The prefixes
        /// here are fixed and do not depend on the prefixes the document writes, so
        /// cfdi:Comprobante matches by namespace URI. The cfdi URI depends on versionCFDI.
        /// </summary>
        private void getXmlNamespaceManager()
        {            
            nms = new System.Xml.XmlNamespaceManager(xmlCfdi.NameTable);
            switch (versionCFDI)
            {
                case versionCFDIType.VERSION_40:
                    nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                    break;
                default:
                    throw new NotImplementedException();
            }

            nms.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            // The complement queries use this prefix. String indexers such as
            // ndUbicacion["cartaporte30:Domicilio"] do not use this manager: they match the
            // element name as written in the document.
            nms.AddNamespace("cartaporte30", "http://www.sat.gob.mx/CartaPorte30");
            nms.AddNamespace("terceros", "http://www.sat.gob.mx/terceros");
        }

        /// <summary>
        /// Entry point. It returns true when no rule produced a message and hands the accumulated
        /// text back through strMsgError, one 'code - description' line per finding. The three
        /// steps must run in this order, because obtenInformacionGeneral fills TipoDeComprobante
        /// and the transport flags that the later checks read. Exceptions raised by missing
        /// required attributes are not caught here and reach the caller.
        /// </summary>
        public bool esComprobanteCartaPorte30_Valido_ReglasSAT(ref string strMsgError)
        {
            // Clearing here keeps messages from an earlier call on this instance out of this
            // call's result.
            msgError = "";
            obtenInformacionGeneral();
            validaComprobante();
            validaComplementoCartaPorte30();            

            strMsgError = msgError;
            // Trim means text made only of whitespace counts as no error. formaMsgError always
            // puts a code in front, so any real finding makes the result false.
            return string.IsNullOrEmpty(msgError.Trim());
        }

        /// <summary>
        /// validaNodoCartaPorte runs even when the complement is missing from its expected path, so
        /// placement problems can be reported. The deeper checks run only when CartaPorte sits at
        /// Comprobante/Complemento, because each of them selects that path and dereferences the
        /// result.
        /// </summary>
        private void validaComplementoCartaPorte30()
        {
            validaNodoCartaPorte();
            if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte", nms) == null)
            {
                return;
            }
            validaNodoUbicaciones();
            validaNodoMercancias();
            validaNodoFiguraTransporte();
        }

        /// <summary>
        /// Checks the placement and uniqueness of CartaPorte, the complements allowed beside it and
        /// the voucher type. It then checks the top-level CartaPorte attributes: Version, the
        /// international-transport group, TotalDistRec against both transport mode and summed
        /// destination distances, and the RegistroISTMO pole attributes. A placement failure ends
        /// the method after CP112; every other finding accumulates.
        /// </summary>
        private void validaNodoCartaPorte()
        {
            string vPefix = "";
            // nodoCartaPorte is searched anywhere in the document, so a misplaced complement can
            // still be described. ndComplemento is found only at the required path, and the two
            // differ when the complement is elsewhere.
            XmlNode nodoCartaPorte = xmlCfdi.DocumentElement.SelectSingleNode("//cartaporte30:CartaPorte", nms);
            XmlNode ndComplemento = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte", nms);
            int cantNdsComplemento = xmlCfdi.DocumentElement.SelectNodes("//cartaporte30:CartaPorte", nms).Count;

            //Comprobantes:CartaPorte1016
            if ((nodoCartaPorte.ParentNode.Name != "cfdi:Complemento") || cantNdsComplemento != 1)
            {
                // Example: two CartaPorte nodes under Complemento leave the location placeholder
                // empty and fill the count placeholder with ' <2>'. A single CartaPorte under
                // cfdi:Addenda gives ' (Está en cfdi:Addenda)' and an empty count. The parent test
                // compares the written name, so the parent must use the cfdi prefix.
                msgError += formaMsgError("CP112", string.Format("El nodo  CartaPorte no se registró como nodo hijo del nodo complemento del CFDI{0} o existe más de uno{1}.El nodo CartaPorte se debe registrar como un nodo hijo del nodo Complemento en el CFDI. (Esta en: <{0}>)",
                                                    (nodoCartaPorte.ParentNode.Name == "cfdi:Complemento" ? "": " (Está en " + nodoCartaPorte.ParentNode.Name + ")"),
                                                    (cantNdsComplemento == 1 ? "" : " <" + cantNdsComplemento + ">")));
                return;
            }

            //Comprobante:Complementos:Complementos1010
            foreach (XmlNode nmComplemento in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
            {
                //Comprobante1011
                if (nmComplemento.Prefix != "tfd" && nmComplemento.Prefix != "cce11" && nmComplemento.Prefix != "cce20" && nmComplemento.Prefix != "pfic" && nmComplemento.Prefix != "implocal" && nmComplemento.Prefix != "leyendasFisc" && nmComplemento.Prefix != "cartaporte30")
                {
                    // Prefixes are compared as written in the document, not by namespace URI, so
                    // an allowed complement written with another prefix is still listed. Each
                    // unlisted prefix is appended with a trailing ', '.
                    vPefix += nmComplemento.Prefix + ", ";
                }
            }
            //en caso de Que el complemento original del concepto fuera CPP, pero ya esta anexo el complemento carta porte en otro nodo concepto
            //Comprobantes:CP:CartaPorte:Complementos1012
            if (xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms) != null)
            {
                // Every child of every ComplementoConcepto is listed whatever its prefix. Any
                // concept-level complement therefore produces CP113, together with any unlisted
                // document-level complements.
                foreach (XmlNode nmComplementoConcepto in xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms))
                {
                    vPefix += nmComplementoConcepto.Prefix + ", ";
                }
            }
            
            //Comprobante:CP:CP:Complementos:Complementos1012
            if (!string.IsNullOrEmpty(vPefix))
            {
                // Removes the final ', '. Example: unlisted prefixes 'abc' and 'xyz' build 'abc,
                // xyz, ', which becomes 'abc, xyz' in the CP113 text.
                vPefix = vPefix.Remove(vPefix.Length - 2);
                msgError += formaMsgError("CP113", string.Format("El complemento registrado de manera adicional <{0}>, no corresponde con los complementos con los cuales puede coexistir.", vPefix));
            }

            //Validacion para tipo de comprobante
            //Comprobantes/CP/CartaPorte1005
            if (xmlCfdi.DocumentElement.SelectNodes("//cartaporte30:CartaPorte", nms).Count == 1 && TipoDeComprobante != "I" && TipoDeComprobante != "T")
            {
                // TipoDeComprobante comes from obtenInformacionGeneral. A voucher type such as 'E'
                // is also reported as CP102 by validaNodoComprobante and as CP999 by
                // validaNodoReceptor, so it yields three messages.
                msgError += formaMsgError("CP114", string.Format("El valor registrado en el atributo Comprobante:TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
            }

            //------------------------
            //Validacion datos generals
            //------------------------            
            if (ndComplemento == null)
            {
                // Stops when the single CartaPorte sits under a cfdi:Complemento that is not the
                // root's direct child, because the distance sum below walks the root path.
                return;
            }

            // EntradaSalidaMerc counts as given only when it is present and not blank after
            // trimming. This flag, not mere presence, drives CP119, CP120 and the regime-direction
            // check further down.
            bool tieneEntradaSalida = nodoCartaPorte.Attributes["EntradaSalidaMerc"] != null &&  !(string.IsNullOrEmpty(nodoCartaPorte.Attributes["EntradaSalidaMerc"].Value.Trim()));
            bool tieneViaEntradaSalida = nodoCartaPorte.Attributes["ViaEntradaSalida"] == null ? false : !(string.IsNullOrEmpty(nodoCartaPorte.Attributes["ViaEntradaSalida"].Value.Trim()));

            //Comprobante:CP:CP:Total dist recorrida 1003
            object objTotalDistRecorrida = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte/cartaporte30:Ubicaciones/cartaporte30:Ubicacion[@TipoUbicacion = 'Destino']/@DistanciaRecorrida)", nms);
            decimal totalDistanciaRecorrida = objTotalDistRecorrida == null ? 0 : Convert.ToDecimal(objTotalDistRecorrida);
            XNamespace cfdi;
            switch (versionCFDI)
            {
                case versionCFDIType.VERSION_40:
                    cfdi = "http://www.sat.gob.mx/cfd/4";
                    break;
                default:
                    throw new NotImplementedException();
            }
            XNamespace cartaporte = "http://www.sat.gob.mx/CartaPorte30";
            // Sums DistanciaRecorrida over Destino locations that carry it, parsing each value
            // with decimal.Parse under es-MX. Example: destinations with 120.5 and 79.5 plus an
            // origin give 200, because origins are excluded even when they carry a distance. A
            // non-numeric distance throws out of the whole validation.
            totalDistanciaRecorrida = xDocCfdi.Element(cfdi + "Comprobante").Element(cfdi + "Complemento").Element(cartaporte + "CartaPorte").Element(cartaporte + "Ubicaciones").Elements(cartaporte + "Ubicacion")
                                                    .Where(nm => (string)nm.Attribute("TipoUbicacion") == "Destino" && nm.Attribute("DistanciaRecorrida") != null)
                                                    .Select(nm => decimal.Parse(nm.Attribute("DistanciaRecorrida").Value)).Sum();

            //Comprobante:CP:CP 1001
            if (nodoCartaPorte.Attributes["Version"].Value != "3.0")
            {
                // Exact text comparison, so a value such as '3.00' is reported as different.
                msgError += formaMsgError("CP115", string.Format("El valor registrado en este atributo (Version: <{0}>) es diferente a <3.0>", nodoCartaPorte.Attributes["Version"].Value));
            }

            // Only the exact strings 'Sí' (with the accent) and 'No' select a rule set. Any other
            // spelling, such as 'Si', goes to CP999 and skips all of the international-transport
            // checks.
            switch (nodoCartaPorte.Attributes["TranspInternac"].Value)//Comprobante:CP:CP 1028
            {
                case "Sí":
                    //Mercancias:CP:CP:RegimenAduanero1001
                    if (nodoCartaPorte.Attributes["RegimenAduanero"] == null || 
                                            !consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_RegimenAduanero, nodoCartaPorte.Attributes["RegimenAduanero"].Value))
                    {
                        // With international transport, RegimenAduanero must be present and must
                        // exist in c_RegimenAduanero of the 4.0 accessor. A missing attribute and
                        // an unknown key both give CP116.
                        msgError += formaMsgError("CP116", string.Format("Este atributo no debe existir cuando el valor registrado en el atributo CartaPorte:TranspInternac <{0}> contenga el valor <No>. (CartaPorte:RegimenAduanero <{1}>)", nodoCartaPorte.Attributes["TranspInternac"].Value,(nodoCartaPorte.Attributes["RegimenAduanero"] == null ? "NULO" : nodoCartaPorte.Attributes["RegimenAduanero"].Value)));
                    }

                    //Comprobante:CP:CP:EntSalMercancias:RegimenAduanero1004
                    if (!tieneEntradaSalida)
                    {
                        //Cuando el valor registrado en el atributo CartaPorte:TranspInternac es igual a Sí y no se registra el
                        //atributo CartaPorte:EntradaSalidaMerc con información, se presenta el siguiente error
                        msgError += formaMsgError("CP119", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <Sí> y no se registra el atributo CartaPorte:EntradaSalidaMerc con información",""));
                    }
                    //Comprobante:CP:CP:PaisOrigenDestino1002
                    if (nodoCartaPorte.Attributes["PaisOrigenDestino"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, nodoCartaPorte.Attributes["PaisOrigenDestino"].Value))
                    {
                        // The country key is checked against c_Pais through the older accessor. A
                        // missing attribute is shown as an empty value in the message.
                        msgError += formaMsgError("CP121", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a Sí y el valor registrado en el atributo CartaPorte:PaisOrigenDestino <{0}> no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o no contiene valor alguno.", (nodoCartaPorte.Attributes["PaisOrigenDestino"] != null ? nodoCartaPorte.Attributes["PaisOrigenDestino"].Value : "")));
                    }
                    //Comprobante:CP:CP:ViaEntradaSalida1002
                    if (nodoCartaPorte.Attributes["ViaEntradaSalida"] == null ||
                        !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_CveTransporte, nodoCartaPorte.Attributes["ViaEntradaSalida"].Value))
                    {
                        // ViaEntradaSalida must be a key of CP_c_CveTransporte, the same catalog
                        // that CantidadTransporta:CvesTransporte is checked against.
                        msgError += formaMsgError("CP123", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <Sí> y el valor registrado en el atributo CartaPorte:ViaEntradaSalida <{0}> no corresponde con alguna de las claves del catálogo catCartaPorte:c_CveTransporte o no se registro valor alguno.", (nodoCartaPorte.Attributes["ViaEntradaSalida"] != null ? nodoCartaPorte.Attributes["ViaEntradaSalida"].Value : "")));
                    }
                    
                    break;
                case "No":
                    //Mercancias:CP:CP:RegimenAduanero1002
                    if (nodoCartaPorte.Attributes["RegimenAduanero"] != null)
                    {
                        // In the 'No' branch, RegimenAduanero, PaisOrigenDestino and
                        // ViaEntradaSalida are errors whenever they are present, even if empty,
                        // and their values are never looked up. EntradaSalidaMerc is an error only
                        // when it is non-blank.
                        msgError += formaMsgError("CP116", string.Format("Este atributo no debe existir cuando el valor registrado en el atributo CartaPorte:TranspInternac <{0}> contenga el valor <No>", nodoCartaPorte.Attributes["TranspInternac"].Value));
                    }

                    //Comprobante:CP:CP:EntSalMercancias:RegimenAduanero1003                    
                    if (tieneEntradaSalida)
                    {
                        msgError += formaMsgError("CP120", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <No> y se registra el atributo CartaPorte:EntradaSalidaMerc con información <{0}>.", nodoCartaPorte.Attributes["EntradaSalidaMerc"].Value));
                    }
                    //Comprobante:CP:CP:PaisOrigenDestino1003
                    if (nodoCartaPorte.Attributes["PaisOrigenDestino"] != null)
                    {
                        msgError += formaMsgError("CP122", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac” es igual a No y se registró información en  el atributo CartaPorte:PaisOrigenDestino <{0}>.", nodoCartaPorte.Attributes["PaisOrigenDestino"].Value));
                    }
                    //Comprobante:CP:CP:ViaEntradaSalida1003
                    if (nodoCartaPorte.Attributes["ViaEntradaSalida"] != null)
                    {
                        msgError += formaMsgError("CP124", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac” es igual a No y se registra el atributo CartaPorte:ViaEntradaSalida con información. <{0}>.", nodoCartaPorte.Attributes["ViaEntradaSalida"].Value));
                    }
                    break;
                default:
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado: Valor no reconocido <{0}> para TranspInternac.", nodoCartaPorte.Attributes["TranspInternac"].Value));
                    break;
            }

            //Comprobante:CP:CP:EntSalMercancias:RegimenAduanero1005
            if (tieneEntradaSalida && nodoCartaPorte.Attributes["RegimenAduanero"] != null)
            {
                // Runs whenever both attributes are given, whatever TranspInternac holds. The
                // catalog column decides direction: 'Entrada' or 'Salida,Entrada' allows an entry,
                // and 'Salida' or 'Salida,Entrada' allows an exit. Example: a regime whose column
                // is 'Salida', combined with EntradaSalidaMerc 'Entrada', gives CP117.
                string strImpoExpoRegAduanero = consultaCatSAT40.getImpoExpoFrom_c_RegimenAduanero(nodoCartaPorte.Attributes["RegimenAduanero"].Value);
                switch (nodoCartaPorte.Attributes["EntradaSalidaMerc"].Value)
                {
                    case "Entrada":                        
                        if ((strImpoExpoRegAduanero != "Entrada") && (strImpoExpoRegAduanero != "Salida,Entrada"))
                        {
                            msgError += formaMsgError("CP117", string.Format("El valor registrado no coincide con alguno de los valores del catálogo catCartaPorte:c_RegimenAduanero para una importación. (RegimenAduanero <{0}>)", nodoCartaPorte.Attributes["RegimenAduanero"].Value));
                        }
                        break;
                    case "Salida":
                        if ((strImpoExpoRegAduanero != "Salida") && (strImpoExpoRegAduanero != "Salida,Entrada"))
                        {
                            msgError += formaMsgError("CP118", string.Format("El valor registrado no coincide con alguno de los valores del catálogo catCartaPorte:c_RegimenAduanero para una exportación. (RegimenAduanero <{0}>)", nodoCartaPorte.Attributes["RegimenAduanero"].Value));
                        }
                        break;
                    default:
                        // tieneEntradaSalida trims the value but this switch does not. A value
                        // other than exactly 'Entrada' or 'Salida', including ' Entrada' with a
                        // leading space, therefore lands here.
                        msgError += formaMsgError("CP999", string.Format("Error no clasificado: Valor no reconocido <{0}> para EntradaSalidaMerc.", nodoCartaPorte.Attributes["EntradaSalidaMerc"].Value));
                        break;
                }
            }

            //Ubicaciones:CP:CP:TotalDistRec1004
            if (existeAutotransporte || existeTransporteFerroviario)
            {
                //Mercancias:CP:CP:TotalDistRec1001
                if (nodoCartaPorte.Attributes["TotalDistRec"] == null || string.IsNullOrEmpty(nodoCartaPorte.Attributes["TotalDistRec"].Value))
                {
                    // Road or rail transport requires a non-empty TotalDistRec, and the two
                    // suffixes show which of those nodes exist. Without either node, the else
                    // branch reports mere presence of the attribute, so sea-only or air-only
                    // documents must omit it.
                    msgError += formaMsgError("CP125", string.Format("No se registro valor alguno en el atributo CartaPorte:TotalDistRec o se registro un nodo diferente a Autotransporte{0} o TransporteFerroviario{1}. (Debe existir atributo TotalDistRec)",
                                                                        (existeAutotransporte ? " (EXISTE)" : ""),
                                                                        (existeTransporteFerroviario ? " (EXISTE)" : "")));
                }
            }
            else
            {
                //Mercancias:CP:CP:TotalDistRec1001
                if (nodoCartaPorte.Attributes["TotalDistRec"] != null)
                {
                    msgError += formaMsgError("CP125", string.Format("No se registro valor alguno en el atributo CartaPorte:TotalDistRec <{0}> o se registro un nodo diferente a Autotransporte{1} o TransporteFerroviario{2}. (No existen nodos, no debe existir atributo TotalDistRec)",
                                                                        nodoCartaPorte.Attributes["TotalDistRec"].Value,
                                                                        (existeAutotransporte ? " (EXISTE)" : ""),
                                                                        (existeTransporteFerroviario ? " (EXISTE)" : "")));
                }
            }
            //Mercancias:CP:CP:TotalDistRec1002
            if (nodoCartaPorte.Attributes["TotalDistRec"] != null && (totalDistanciaRecorrida != Convert.ToDecimal(nodoCartaPorte.Attributes["TotalDistRec"].Value)))
            {
                // The values are compared as decimals, so scale is ignored and '200.00' equals a
                // summed 200. This runs whenever the attribute exists, even right after the branch
                // above reported it as forbidden. A value that is not a number makes
                // Convert.ToDecimal throw.
                msgError += formaMsgError("CP126", string.Format("El valor registrado <{0}> no coincide con la suma de los atributos Ubicaciones:Ubicación:DistanciaRecorrida <{1}>", nodoCartaPorte.Attributes["TotalDistRec"].Value, totalDistanciaRecorrida));
            }

            //Mercancias:CP:CP:UbPoloDestOrigen1001
            if (nodoCartaPorte.Attributes["RegistroISTMO"] != null && nodoCartaPorte.Attributes["RegistroISTMO"].Value == "Sí")
            {
                // With RegistroISTMO exactly 'Sí', both pole attributes must be present and
                // non-empty. One missing or empty value is enough for CP127.
                if (nodoCartaPorte.Attributes["UbicacionPoloOrigen"] == null || string.IsNullOrEmpty(nodoCartaPorte.Attributes["UbicacionPoloOrigen"].Value) ||
                    nodoCartaPorte.Attributes["UbicacionPoloDestino"] == null || string.IsNullOrEmpty(nodoCartaPorte.Attributes["UbicacionPoloDestino"].Value))
                {
                    msgError += formaMsgError("CP127", string.Format("Los atributos UbicacionPoloOrigen y UbicacionPoloDestino no deben existir cuando no se registre un valor en el atributo CartaPorte:RegistroISTMO <{0}> (Deben existir ambos)", nodoCartaPorte.Attributes["RegistroISTMO"].Value));
                    return;
                }
            }
            else
            {
                // Without RegistroISTMO 'Sí', CP127 fires only when both pole attributes are
                // present. A document that carries just one of them passes this check.
                if (nodoCartaPorte.Attributes["UbicacionPoloOrigen"] != null && nodoCartaPorte.Attributes["UbicacionPoloDestino"] != null)
                {
                    msgError += formaMsgError("CP127", string.Format("Los atributos UbicacionPoloOrigen y UbicacionPoloDestino no deben existir cuando no se registre un valor en el atributo CartaPorte:RegistroISTMO <{0}>", "NULO"));
                }
            }
        }

        /// <summary>
        /// Counts origin locations, destination locations and all CantidadTransporta nodes once,
        /// then applies the per-mode count rules. It then passes each Ubicacion, together with the
        /// CantidadTransporta count, to validaNodoUbicacionesUbicacion. Locations are counted by
        /// their exact TipoUbicacion text, so any other value counts toward neither origins nor
        /// destinations.
        /// </summary>
        private void validaNodoUbicaciones() 
        {
            XmlNode ndCartaPorte = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte", nms);
            int contNodosOrigen = ndCartaPorte.SelectNodes("./cartaporte30:Ubicaciones/cartaporte30:Ubicacion[@TipoUbicacion = 'Origen']", nms).Count;
            int contNodosDestino = ndCartaPorte.SelectNodes("./cartaporte30:Ubicaciones/cartaporte30:Ubicacion[@TipoUbicacion = 'Destino']", nms).Count;
            // Counted across every Mercancia. Whether this total is zero decides whether each
            // location's IDUbicacion is required or forbidden.
            int contNodosCantidadTransporta = ndCartaPorte.SelectNodes("./cartaporte30:Mercancias/cartaporte30:Mercancia/cartaporte30:CantidadTransporta", nms).Count;

            if (existeTransporteFerroviario)
            {
                if (contNodosOrigen == 0)
                {
                    msgError += formaMsgError("CP128", string.Format("No existe el nodo Ubicaciones:Ubicacion con el atributo Ubicaciones:Ubicacion:TipoUbicacion que contenga el valor Origen. (TransporteFerroviario)", ""));
                }
                // Rail transport needs at least one origin and at least five destinations.
                // Example: four destinations give CP129 with <4> in the message.
                if (contNodosDestino < 5)
                {
                    msgError += formaMsgError("CP129", string.Format("No se registraron los 5 nodos Ubicaciones:Ubicacion donde el atributo Ubicaciones:Ubicacion:TipoUbicacion contenga el valor Destino (Existen <{0}>). (TransporteFerroviario)", contNodosDestino));
                }
            }
            if (existeAutotransporte || existeTransporteMaritimo || existeTransporteAereo)
            {
                // Road, sea and air need at least one origin and one destination. When rail
                // coexists with another mode, both rule sets apply, so the stricter rail minimum
                // still governs.
                if ((contNodosOrigen < 1) || (contNodosDestino < 1))
                {
                    msgError += formaMsgError("CP130", string.Format("El número de nodos de Ubicaciones:Ubicacion es menor a 2, o no existe al menos un atributo “Ubicaciones:Ubicacion:TipoUbicacion” con el valor Origen <{0}> y Destino <{1}>, respectivamente. ",contNodosOrigen,contNodosDestino));
                }
            }

            foreach (XmlNode ndUbicacion in ndCartaPorte.SelectNodes("./cartaporte30:Ubicaciones/cartaporte30:Ubicacion",nms))
            {
                validaNodoUbicacionesUbicacion(ndUbicacion, contNodosCantidadTransporta);
            }
        }

        /// <summary>
        /// Applies the per-location rules. It checks IDUbicacion against the CantidadTransporta
        /// count and the foreign tax ID and residence against the RFC. It checks the station
        /// attributes against the transport modes and the station catalog, then NavegacionTrafico
        /// and DistanciaRecorrida by location type. Finally it decides whether a Domicilio is
        /// required and validates it when present.
        /// </summary>
        private void validaNodoUbicacionesUbicacion(XmlNode ndUbicacion, int cantMercanciasMercanciaCantidadTransporta)
        {
            // IDUbicacion must be non-empty only when some CantidadTransporta exists, because
            // IDOrigen and IDDestino are matched against it. Otherwise the attribute's mere
            // presence is reported.
            if (cantMercanciasMercanciaCantidadTransporta > 0)
            {
                if (ndUbicacion.Attributes["IDUbicacion"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["IDUbicacion"].Value))
                {
                    msgError += formaMsgError("CP131", string.Format("No existe el atributo Ubicacion:IDUbicacion o esta vacío, y  se registro el nodo Mercancias:Mercancia:CantidadTransporta.", ""));
                }
            }
            else
            {
                if (ndUbicacion.Attributes["IDUbicacion"] != null)
                {
                    msgError += formaMsgError("CP131", string.Format("No existe el atributo Ubicacion:IDUbicacion o esta vacío, y  se registro el nodo Mercancias:Mercancia:CantidadTransporta.(NO EXISTE Mercancias:Mercancia:CantidadTransporta, IDUbicacion <{0}>)", ndUbicacion.Attributes["IDUbicacion"].Value));
                }
            }

            // Exact comparison with one literal RFC: only that value requires NumRegIdTrib, and
            // every other RFC forbids it. RFCRemitenteDestinatario itself must be present, since
            // its Value is read without a check.
            if (ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value == "XEXX010101000")
            {
                if (ndUbicacion.Attributes["NumRegIdTrib"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["NumRegIdTrib"].Value))
                {
                    msgError += formaMsgError("CP133", string.Format("No se registró el atributo Ubicacion:RFCRemitenteDestinatario <{0}> o no contiene un valor. (NumRegIdTrib DEBE EXISTIR)", ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value));
                }
            }
            else
            {
                if (ndUbicacion.Attributes["NumRegIdTrib"] != null)
                {
                    msgError += formaMsgError("CP133", string.Format("No se registró el atributo Ubicacion:RFCRemitenteDestinatario <{0}> o no contiene un valor. (NumRegIdTrib <{1}> NO DEBE EXISTIR)", ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value, ndUbicacion.Attributes["NumRegIdTrib"].Value));
                }
            }

            if (ndUbicacion.Attributes["NumRegIdTrib"] != null)
            {
                // A foreign tax ID requires ResidenciaFiscal to be present, different from 'MEX'
                // and found in c_Pais. The 'MEX' test comes before the lookup, so 'MEX' is
                // rejected without a catalog call. Without a tax ID, ResidenciaFiscal must be
                // absent.
                if (ndUbicacion.Attributes["ResidenciaFiscal"] == null || ndUbicacion.Attributes["ResidenciaFiscal"].Value == "MEX" ||
                                        !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndUbicacion.Attributes["ResidenciaFiscal"].Value))
                {
                    msgError += formaMsgError("CP134", string.Format("No existe información en el atributo Ubicacion:NumRegIdTrib, la clave registrada en el atributo Ubicacion:ResidenciaFiscal <{0}> no existe en el catálogo catCFDI:c_Pais o el valor registrado es igual a MEX.", (ndUbicacion.Attributes["ResidenciaFiscal"] != null ? ndUbicacion.Attributes["ResidenciaFiscal"].Value : "")));
                }
            }
            else
            {
                if (ndUbicacion.Attributes["ResidenciaFiscal"] != null)
                {
                    msgError += formaMsgError("CP134", string.Format("No existe información en el atributo Ubicacion:NumRegIdTrib (NO EXISTE), la clave registrada en el atributo Ubicacion:ResidenciaFiscal <{0}> no existe en el catálogo catCFDI:c_Pais o el valor registrado es igual a MEX.", ndUbicacion.Attributes["ResidenciaFiscal"].Value));
                }
            }

            if (existeAutotransporte)
            {
                // Whenever Autotransporte exists, NumEstacion is forbidden at every location, even
                // if another transport node is also present.
                if (ndUbicacion.Attributes["NumEstacion"] != null)
                {
                    msgError += formaMsgError("CP135", string.Format("No debe existir información en el atributo Ubicacion:NumEstacion <{0}>, siempre que se registre el nodo Mercancias:Autotransporte.", ndUbicacion.Attributes["NumEstacion"].Value));
                }
            }
            else
            {
                // Without Autotransporte, every location must carry NumEstacion. The missing case
                // has no dedicated code, so it is reported as CP999.
                if (ndUbicacion.Attributes["NumEstacion"] == null)
                {
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado:  Para tipos de transporte distintos de Autotransporte, se debe incluir el atributo Ubicacion:NumEstacion.", ""));
                }
            }
            
            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                if (existeTransporteAereo || existeTransporteFerroviario || existeTransporteMaritimo)
                {
                    // The station catalog maps NumEstacion to a transport key, and an empty result
                    // means the station is unknown (CP136). This lookup runs only when a rail, sea
                    // or air node exists.
                    string claveTransporte = consultaCatSat.CP10_c_Estaciones_getClaveTransporteByCveIdentificacion(ndUbicacion.Attributes["NumEstacion"].Value);
                    if (string.IsNullOrEmpty(claveTransporte))
                    {
                        msgError += formaMsgError("CP136", string.Format("El valor registrado en el atributo Ubicacion:NumEstacion <{0}> contiene un valor no permitido o el valor registrado no corresponde con alguna de las claves 02,03 o 04. (Clave transporte <{1}>)", ndUbicacion.Attributes["NumEstacion"].Value, claveTransporte));
                    }
                    else
                    {
                        var hayNodoTransporte = false;
                        // Each key is accepted only if its transport node exists: '02' needs
                        // TransporteMaritimo, '03' TransporteAereo and '04' TransporteFerroviario.
                        // Example: a station keyed '04' in a document that has only
                        // TransporteMaritimo gives CP136.
                        switch (claveTransporte)
                        {
                            case "02":
                                if (existeTransporteMaritimo)
                                {
                                    hayNodoTransporte = true;
                                }
                                break;
                            case "03":
                                if (existeTransporteAereo)
                                {
                                    hayNodoTransporte = true;
                                }
                                break;
                            case "04":
                                if (existeTransporteFerroviario)
                                {
                                    hayNodoTransporte = true;
                                }
                                break;
                            default:
                                // Any other non-empty key throws NotImplementedException. Nothing
                                // in this class catches it, so it ends the whole validation
                                // instead of adding a message.
                                throw new NotImplementedException();
                        }
                        if (!hayNodoTransporte)
                        {
                            msgError += formaMsgError("CP136", string.Format("El valor registrado en el atributo Ubicacion:NumEstacion contiene un valor no permitido o el valor registrado no corresponde con alguna de las claves 02,03 o 04. (NumEstacion <{0}> corresponde a Clave de transporte <{1}> que no está incluida en el complemento)", ndUbicacion.Attributes["NumEstacion"].Value, claveTransporte));
                        }
                    }
                }
            }            

            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // NombreEstacion must accompany NumEstacion. When it is absent, CP137 is reported
                // and the name comparisons below are skipped.
                if (ndUbicacion.Attributes["NombreEstacion"] == null)
                {
                    msgError += formaMsgError("CP137", string.Format("El atributo Ubicacion:NombreEstacion no contiene un valor o no corresponde con una clave del catálogo catCartaPorteEstaciones. (DEBE EXISTIR YA QUE NumEstacion EXISTE)", ndUbicacion.Attributes["NumEstacion"].Value, ""));
                }
                else
                {
                    // The expected name comes from the station catalog. If the catalog name is
                    // 'Extranjera', any non-empty XML name other than 'Extranjera' (compared
                    // case-insensitively) becomes the expected name, so free text is accepted for
                    // those stations.
                    string strNombreEstacion = consultaCatSat.CP10_GetNombreEstacion(ndUbicacion.Attributes["NumEstacion"].Value);
                    string strNombreEstacionXml = ndUbicacion.Attributes["NombreEstacion"].Value;
                    if (strNombreEstacion == "Extranjera" && !string.IsNullOrEmpty(strNombreEstacionXml) && strNombreEstacionXml.ToUpper() != "Extranjera".ToUpper())
                    {
                        strNombreEstacion = strNombreEstacionXml;
                    }

                    // This comparison is ordinal and case-sensitive, unlike the 'Extranjera'
                    // tests, so catalog 'ABC' against XML 'abc' gives CP137. An empty XML name or
                    // an empty catalog result also fails.
                    if (string.IsNullOrEmpty(strNombreEstacionXml) || string.IsNullOrEmpty(strNombreEstacion) || strNombreEstacionXml != strNombreEstacion)
                    {
                        msgError += formaMsgError("CP137", string.Format("El atributo Ubicacion:NombreEstacion no contiene un valor o no corresponde con una clave del catálogo catCartaPorteEstaciones. (NombreEstacion <{0}> debe tener el valor <{1}>)", strNombreEstacionXml, strNombreEstacion));
                    }
                    // strNombreEstacion is passed by ref and may be replaced by this call. The
                    // CP138 comparison below therefore uses the value returned here, not the one
                    // computed above.
                    if (consultaCatSat.CP10_EsNumEstacionExtranjera(ndUbicacion.Attributes["NumEstacion"].Value, ref strNombreEstacion)) //Puede regrsar <Extranjera> o la descripcion en catalogo
                    {                        
                        // For a foreign station, the XML may not use the word 'Extranjera' itself
                        // in any letter case. Otherwise the XML name must equal the returned name,
                        // unless that name is 'Extranjera'.
                        if (strNombreEstacionXml.ToUpper() == "Extranjera".ToUpper())
                        {
                            msgError += formaMsgError("CP138", string.Format("La descripción <Extranjera> no es un valor valido para el nombre de la estación.", ""));
                        }
                        else
                        {
                            if (strNombreEstacion.ToUpper() != "Extranjera".ToUpper() && strNombreEstacionXml != strNombreEstacion)
                            {
                                msgError += formaMsgError("CP138", string.Format("La descripción <{0}> no es un valor valido para el nombre de la estación. (Debe ser <{1}>)", strNombreEstacionXml, strNombreEstacion));
                            }
                        }
                    }
                }
            }
            else
            {
                if (ndUbicacion.Attributes["NombreEstacion"] != null)
                {
                    msgError += formaMsgError("CP137", string.Format("El atributo Ubicacion:NombreEstacion <{0}> no contiene un valor o no corresponde con una clave del catálogo catCartaPorteEstaciones. (NO DEBE EXISTIR YA QUE NumEstacion NO EXISTE)", ndUbicacion.Attributes["NombreEstacion"].Value));
                }
            }

            if (existeTransporteMaritimo)
            {
                // NavegacionTrafico follows the maritime node: it is required and non-empty when
                // that node exists, and forbidden, even if empty, when it does not.
                if (ndUbicacion.Attributes["NavegacionTrafico"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["NavegacionTrafico"].Value))
                {
                    msgError += formaMsgError("CP139", string.Format("No se registró información en el atributo Ubicacion:NavegacionTrafico o se registro información en dicho atributo y no existe el nodo Mercancias:TransporteMaritimo. (Existe TransporteMaritimo, NavegacionTrafico debe existir)", ""));
                }
            }
            else
            {
                if (ndUbicacion.Attributes["NavegacionTrafico"] != null)
                {
                    msgError += formaMsgError("CP139", string.Format("No se registró información en el atributo Ubicacion:NavegacionTrafico o se registro información en dicho atributo y no existe el nodo Mercancias:TransporteMaritimo. (NO existe TransporteMaritimo, NavegacionTrafico NO debe existir)", ""));
                }
            }

            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                string nmEstAuxB = "";                
                // Foreign stations forbid TipoEstacion. The ref argument is a local throwaway,
                // since only the boolean result matters here.
                if (consultaCatSat.CP10_EsNumEstacionExtranjera(ndUbicacion.Attributes["NumEstacion"].Value, ref nmEstAuxB)) //Puede regrsar <Extranjera> o la descripcion en catalogo
                {
                    if (ndUbicacion.Attributes["TipoEstacion"] != null)
                    {
                        msgError += formaMsgError("CP140", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion <{0}>, corresponde a una estación extranjera. (TipoEstacion <{1}> NO DEBE EXISTIR)", ndUbicacion.Attributes["NumEstacion"].Value, ndUbicacion.Attributes["TipoEstacion"].Value));
                    }
                }
                else
                {
                    // For domestic stations, rail, sea or air require a TipoEstacion key from the
                    // catalog, while road forbids one. With road plus another mode both tests run,
                    // so any TipoEstacion value fails one of them.
                    if (existeTransporteFerroviario || existeTransporteMaritimo || existeTransporteAereo)
                    {
                        if (ndUbicacion.Attributes["TipoEstacion"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEstacion, ndUbicacion.Attributes["TipoEstacion"].Value))
                        {
                            msgError += formaMsgError("CP140", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion{0} o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera.", (ndUbicacion.Attributes["TipoEstacion"] == null ? " (NO EXISTE)" : $" <{ndUbicacion.Attributes["TipoEstacion"].Value}>")));
                        }
                    }

                    if (existeAutotransporte)
                    {
                        if (ndUbicacion.Attributes["TipoEstacion"] != null)
                        {
                            msgError += formaMsgError("CP140", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera. (TipoEstacion <{0}> NO DEBE EXISTIR YA QUE AUTOTRANSPORTE EXISTE)", ndUbicacion.Attributes["TipoEstacion"].Value));
                        }
                    }
                }
            }
            else
            {
                // Without NumEstacion there is no station, so TipoEstacion must be absent.
                if (ndUbicacion.Attributes["TipoEstacion"] != null)
                {
                    msgError += formaMsgError("CP140", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera. (TipoEstacion <{0}> NO DEBE EXISTIR)", ndUbicacion.Attributes["TipoEstacion"].Value));
                }
            }

            // Mercancias:CP:CP:Distancia1003
            if (existeAutotransporte || existeTransporteFerroviario)
            {
                // With road or rail, destinations need DistanciaRecorrida and every other location
                // type must not carry it. Only presence is checked here; the value is used only in
                // the total computed by validaNodoCartaPorte. TipoUbicacion must be present, since
                // its Value is read directly.
                if(ndUbicacion.Attributes["TipoUbicacion"].Value == "Destino")
                {
                    if (ndUbicacion.Attributes["DistanciaRecorrida"] == null)
                    {
                        msgError += formaMsgError("CP141", string.Format("No existe el atributo Ubicacion:DistanciaRecorrida <NO EXISTE> o no contiene valor, o se registro dicho atributo cuando no existe el nodo Mercancias:Autotransporte <{0}> o Mercancias:TransporteFerroviario <{1}>, o el atributo Ubicación:TipoUbicacion <{2}> contiene el valor Origen. (DEBE EXISTIR)", (existeAutotransporte ? "EXISTE" : "NO EXISTE"), (existeTransporteFerroviario ? "EXISTE" : "NO EXISTE"), ndUbicacion.Attributes["TipoUbicacion"].Value));
                    }
                }
                else
                {
                    if (ndUbicacion.Attributes["DistanciaRecorrida"] != null)
                    {
                        msgError += formaMsgError("CP141", string.Format("No existe el atributo Ubicacion:DistanciaRecorrida <{0}> o no contiene valor, o se registro dicho atributo cuando no existe el nodo Mercancias:Autotransporte <{2}> o Mercancias:TransporteFerroviario <{3}>, o el atributo Ubicación:TipoUbicacion <{1}> contiene el valor Origen. (NO DEBE EXISTIR)", ndUbicacion.Attributes["DistanciaRecorrida"].Value, ndUbicacion.Attributes["TipoUbicacion"].Value, (existeAutotransporte ? "EXISTE" : "NO EXISTE"), (existeTransporteFerroviario ? "EXISTE" : "NO EXISTE")));
                    }
                }
            }
            else
            {
                // Sea-only and air-only documents may not carry a distance on any location.
                if (ndUbicacion.Attributes["DistanciaRecorrida"] != null)
                {
                    msgError += formaMsgError("CP141", string.Format("No existe el atributo Ubicacion:DistanciaRecorrida <{0}> o no contiene valor, o se registro dicho atributo cuando no existe el nodo Mercancias:Autotransporte <{2}> o Mercancias:TransporteFerroviario <{3}>, o el atributo Ubicación:TipoUbicacion <{1}> contiene el valor Origen. (NO DEBE EXISTIR)", ndUbicacion.Attributes["DistanciaRecorrida"].Value, ndUbicacion.Attributes["TipoUbicacion"].Value, (existeAutotransporte ? "EXISTE" : "NO EXISTE"), (existeTransporteFerroviario ? "EXISTE" : "NO EXISTE")));
                }
            }

            // A rail location with TipoEstacion '02' must not have a Domicilio. Every other
            // location must have one, including all locations in road, sea and air documents.
            if (existeTransporteFerroviario && ndUbicacion.Attributes["TipoEstacion"] != null && ndUbicacion.Attributes["TipoEstacion"].Value == "02")
            {
                if (ndUbicacion["cartaporte30:Domicilio"] != null)
                {
                    msgError += formaMsgError("CP142", string.Format("El nodo Ubicacion:Domicilio no debe existir cuando el valor registrado en el atributo Ubicacion:TipoEstacion sea igual a 02 y exista el nodo Mercancias:TransporteFerroviario.", ""));
                }
            }
            else
            {
                if (ndUbicacion["cartaporte30:Domicilio"] == null)
                {
                    msgError += formaMsgError("CP142", string.Format("El nodo Ubicacion:Domicilio no debe existir cuando el valor registrado en el atributo Ubicacion:TipoEstacion sea igual a 02 y exista el nodo Mercancias:TransporteFerroviario. (DEBE EXISTIR)", ""));
                }
            }

            if (ndUbicacion["cartaporte30:Domicilio"] != null)
            {
                // The string indexer matches the child by its written name. A Domicilio written
                // with a prefix other than cartaporte30 is therefore treated as absent, both here
                // and in the checks above.
                validaNodoUbicacionesUbicacionDomicilio(ndUbicacion["cartaporte30:Domicilio"]);
            }
        }

        /// <summary>
        /// Runs the five shared address checks with the location codes CP143 to CP147. Pais,
        /// CodigoPostal and Estado are read directly and must be present. Colonia, Localidad and
        /// Municipio are optional and are passed as null when missing, which their helpers accept
        /// without a message.
        /// </summary>
        private void validaNodoUbicacionesUbicacionDomicilio(XmlNode ndDomicilio)
        {            
            validaDomicilioColonia(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["CodigoPostal"].Value, (ndDomicilio.Attributes["Colonia"] == null ? null : ndDomicilio.Attributes["Colonia"].Value), "CP143", "El atributo Ubicaciones:Ubicación:Domicilio:Colonia no contiene una clave del catálogo de catCFDI:c_Colonia cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Ubicaciones:Ubicacion:Domicilio:CodigoPostal, o este está vacío.");
            validaDomicilioLocalidad(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["Estado"].Value, (ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value), "CP144", "El atributo Ubicaciones:Ubicación:Domicilio:Localidad no contiene una clave del catálogo de catCFDI:c_Localidad cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Ubicaciones:Ubicacion:Domicilio:Estado, o este está vacío.");
            validaDomicilioMunicipio(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["Estado"].Value, (ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value), "CP145", "El atributo Ubicaciones:Ubicación:Domicilio:Municipio no contiene una clave del catálogo de catCFDI:c_Municipio cuando la clave del país es <MEX> o la clave registrada no corresponde con el atributo Ubicaciones:Ubicacion:Domicilio:Estado, o este está vacío.");
            validaDomicilioEstado(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["Estado"].Value, "CP146", "El atributo Ubicaciones:Ubicación:Domicilio:Estado no contiene una clave del catálogo de cat:CFDI:c_Estado cuando la clave del país es MEX, USA o CAN, o la clave registrada no corresponde con el valor del atributo Ubicaciones:Ubicacion:Domicilio:Pais, o este está vacío.");
            validaDomicilioCodigoPostal(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["CodigoPostal"].Value, ndDomicilio.Attributes["Estado"].Value, (ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value), (ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value), "CP147", "El atributo Domicilio:CodigoPostal no contiene una clave del catálogo de c_CodigoPostal cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, Domicilio:Municipio y Domicilio:Localidad; o este está vacío.");
        }

        /// <summary>
        /// Compares the Mercancias totals with their parts and checks the goods count, then
        /// validates each Mercancia and each transport node whose flag is set. Road, rail and air
        /// compare PesoBrutoTotal with the summed PesoEnKg, while sea compares it with
        /// DetalleMercancia:PesoBruto. Sea and rail also check PesoNetoTotal against their own
        /// sums, so an intermodal document must satisfy every applicable rule at once.
        /// </summary>
        private void validaNodoMercancias()
        {
            XmlNode ndCartaPorte = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte", nms);
            XmlNode ndMercancias = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte/cartaporte30:Mercancias", nms);
            // PesoBrutoTotal is required and parsed under es-MX. PesoNetoTotal is optional and
            // stays null when absent, so the sea and rail checks can report it as 'NO
            // ESPECIFICADO'.
            decimal mercanciasPesoBrutoTotal = Convert.ToDecimal(ndMercancias.Attributes["PesoBrutoTotal"].Value);
            decimal? mercanciasPesoNetoTotal = (ndMercancias.Attributes["PesoNetoTotal"] == null ? (decimal?)null: Convert.ToDecimal(ndMercancias.Attributes["PesoNetoTotal"].Value));

            // One message covers both a missing Mercancia and a document that has none of the four
            // transport nodes.
            if (ndMercancias["cartaporte30:Mercancia"] == null || (!existeAutotransporte && !existeTransporteMaritimo && !existeTransporteAereo && !existeTransporteFerroviario))
            {
                msgError += formaMsgError("CP148", string.Format("No se registro el nodo Mercancias:Mercancia o no existe alguno de los siguientes nodos: Mercancias:Autortransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo o Mercancias:TransporteFerroviario; o dicho nodos están vacíos. (No contiene nodos indicados)", ""));
            }

            if (existeTransporteAereo || existeTransporteFerroviario || existeAutotransporte)
            {
                XNamespace nsCfdi;
                switch (versionCFDI)
                {
                    case versionCFDIType.VERSION_40:
                        nsCfdi = "http://www.sat.gob.mx/cfd/4";
                        break;
                    default:
                        throw new NotImplementedException();
                }
                XNamespace cartaporte = "http://www.sat.gob.mx/CartaPorte30";
                // Every Mercancia must carry PesoEnKg, because each one is parsed. Example:
                // weights 10.5 and 4.5 sum to 15, which equals a PesoBrutoTotal of '15.000'
                // because decimal comparison ignores trailing zeros.
                var pesoBrutoTotal = xDocCfdi.Element(nsCfdi + "Comprobante").Element(nsCfdi + "Complemento").
                        Element(cartaporte + "CartaPorte").Element(cartaporte + "Mercancias").Elements(cartaporte + "Mercancia")
                        .Select(nm => decimal.Parse(nm.Attribute("PesoEnKg").Value)).Sum();
                if (mercanciasPesoBrutoTotal != pesoBrutoTotal)
                {
                    msgError += formaMsgError("CP149", string.Format("El atributo Mercancias:PesoBrutoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos Mercancias:Mercancia:PesoEnKg <{1}>.", mercanciasPesoBrutoTotal, pesoBrutoTotal));
                }
            }

            if (existeTransporteMaritimo)
            {
                // XPath sum() returns a double, and 0 when no node matches. Convert.ToDecimal then
                // rounds it to 15 significant digits, so 0.1 plus 0.2, which is
                // 0.30000000000000004 as a double, comes back as 0.3 and matches a declared total
                // of 0.3.
                object objPesoBrutoTotal = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte30:Mercancia/cartaporte30:DetalleMercancia/@PesoBruto)", nms);
                decimal pesoBrutoTotal = objPesoBrutoTotal == null ? 0 : Convert.ToDecimal(objPesoBrutoTotal);
                if(mercanciasPesoBrutoTotal != pesoBrutoTotal)
                {
                    msgError += formaMsgError("CP150", string.Format("El atributo Mercancias:PesoBrutoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos DetalleMercancia:PesoBruto <{1}> por cada nodo Mercancias:Mercancia registrado.", mercanciasPesoBrutoTotal, pesoBrutoTotal));
                }
            }

            if (existeTransporteMaritimo)
            {
                object objPesoNetoTotal = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte30:Mercancia/cartaporte30:DetalleMercancia/@PesoNeto)", nms);
                decimal pesoNetoTotal = objPesoNetoTotal == null ? 0 : Convert.ToDecimal(objPesoNetoTotal);
                // When the maritime node exists, a missing PesoNetoTotal is itself an error, not
                // only a mismatching one.
                if (!mercanciasPesoNetoTotal.HasValue || mercanciasPesoNetoTotal.Value != pesoNetoTotal)
                {
                    msgError += formaMsgError("CP151", string.Format("El atributo Mercancias:PesoNetoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos DetalleMercancia:PesoNeto <{1}> por cada nodo Mercancias:Mercancia registrado.", (mercanciasPesoNetoTotal.HasValue ? mercanciasPesoNetoTotal.Value.ToString():"NO ESPECIFICADO"), pesoNetoTotal));
                }
            }

            if (existeTransporteFerroviario)
            {
                // For rail, PesoNetoTotal must equal the sum of ToneladasNetasCarro over all cars.
                // Each car's own value is checked against its containers in
                // validaNodoMercanciasTransporteFerroviarioCarro.
                object objPesoNetoTotal = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte30:TransporteFerroviario/cartaporte30:Carro/@ToneladasNetasCarro)", nms);
                decimal pesoNetoTotal = objPesoNetoTotal == null ? 0 : Convert.ToDecimal(objPesoNetoTotal);
                if (!mercanciasPesoNetoTotal.HasValue || mercanciasPesoNetoTotal.Value != pesoNetoTotal)
                {
                    msgError += formaMsgError("CP152", string.Format("El atributo Mercancias:PesoNetoTotal <{0}> no existe o el valor de este atributo no corresponde a la suma de los atributos Carro:ToneladasNetasCarro <{1}> cuando existe el nodo Mercancias:TransporteFerroviario.", (mercanciasPesoNetoTotal.HasValue ? mercanciasPesoNetoTotal.Value.ToString() : "NO ESPECIFICADO"), pesoNetoTotal));
                }
            }

            // LogisticaInversaRecoleccionDevolucion is allowed only with Autotransporte; without
            // it, presence alone is reported.
            if (!existeAutotransporte && ndMercancias.Attributes["LogisticaInversaRecoleccionDevolucion"] != null)
            {
                msgError += formaMsgError("CP153", string.Format("No existe la seccion Autotransporte, el atributo Mercancias:LogisticaInversaRecoleccionDevolucion <{0}> no debe contener un valor", ndMercancias.Attributes["LogisticaInversaRecoleccionDevolucion"].Value));
            }

            // NumTotalMercancias must parse as an integer, and only direct Mercancia children are
            // counted. Example: a value of '3' with two Mercancia nodes gives CP154 showing <3>
            // and <2>.
            if (Convert.ToInt32(ndMercancias.Attributes["NumTotalMercancias"].Value) != ndMercancias.SelectNodes("./cartaporte30:Mercancia", nms).Count)
            {
                msgError += formaMsgError("CP154", string.Format("El valor registrado <{0}> no coincide con el número de elementos Mercancias:Mercancia <{1}> que se registraron en el complemento", ndMercancias.Attributes["NumTotalMercancias"].Value, ndMercancias.SelectNodes("./cartaporte30:Mercancia", nms).Count));
            }

            foreach (XmlNode ndMercancia in ndMercancias.SelectNodes("./cartaporte30:Mercancia", nms))
            {
                validaNodoMercanciasMercancia(ndMercancia);
            }

            if (existeAutotransporte)
            {
                // Each transport validator receives the node fetched by its written name. The
                // flags came from XPath through the prefix map, so the two lookups agree only when
                // the document uses the cartaporte30 prefix.
                validaNodoMercanciasAutotransporte(ndMercancias["cartaporte30:Autotransporte"], ndCartaPorte);
            }

            if (existeTransporteMaritimo)
            {
                validaNodoMercanciasTransporteMaritimo(ndMercancias["cartaporte30:TransporteMaritimo"], ndCartaPorte);
            }

            if (existeTransporteAereo)
            {
                validaNodoMercanciasTransporteAereo(ndMercancias["cartaporte30:TransporteAereo"]);
            }
            {
                if (existeTransporteFerroviario)
                {
                    // The Contenedor column for the rail TipoDeServicio is fetched once and passed
                    // to every Carro, which uses it to decide whether a Contenedor child is
                    // required.
                    string contenedorTipoServ = consultaCatSat.CP20_getValorContenedor_cp_c_tipodeservicio(ndMercancias["cartaporte30:TransporteFerroviario"].Attributes["TipoDeServicio"].Value);
                    foreach (XmlNode ndCarro in ndMercancias["cartaporte30:TransporteFerroviario"].SelectNodes("./cartaporte30:Carro", nms))
                    {
                        validaNodoMercanciasTransporteFerroviarioCarro(ndCarro, contenedorTipoServ);
                    }
                }
            }
        }

        /// <summary>
        /// Validates one Mercancia. It checks the voucher type, the product catalog's
        /// hazardous-material column, the COFEPRIS sector rules, the import-only attributes, value
        /// and currency, and the customs attributes that depend on TranspInternac and
        /// EntradaSalidaMerc. It then validates the DocumentacionAduanera and CantidadTransporta
        /// children and the maritime DetalleMercancia rule. BienesTransp is read directly, so it
        /// must be present.
        /// </summary>
        private void validaNodoMercanciasMercancia(XmlNode ndMercancia)
        {
            XmlNode ndCartaPorte = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte", nms);
            int contNodosDestino = ndCartaPorte.SelectNodes("./cartaporte30:Ubicaciones/cartaporte30:Ubicacion/cartaporte30:Destino", nms).Count;
            string tranInternac = ndCartaPorte.Attributes["TranspInternac"].Value;
            string entSalMercancia = ndCartaPorte.Attributes["EntradaSalidaMerc"] == null ? null : ndCartaPorte.Attributes["EntradaSalidaMerc"].Value;

            // For a transfer voucher, BienesTransp must equal the ClaveProdServ of at least one
            // Concepto, compared as exact text by cuentaNodosConAtributo. Example: BienesTransp
            // 'K1' with concepts 'K1' and 'K2' counts 1 and passes.
            if (TipoDeComprobante == "T" && cuentaNodosConAtributo(xmlCfdi.DocumentElement.SelectNodes("./cfdi:Conceptos/cfdi:Concepto", nms), "ClaveProdServ", ndMercancia.Attributes["BienesTransp"].Value) == 0)
            {
                msgError += formaMsgError("CP999", string.Format("Error no clasificado: La clave registrada en el atributo ClaveProdServ a nivel CFDI no corresponde a la registrada en este atributo <{0}>. ({1})", (ndMercancia.Attributes["BienesTransp"] == null ? "" : ndMercancia.Attributes["BienesTransp"].Value), (ndMercancia.Attributes["BienesTransp"] == null ? "No se puede omitir" : "No se encontró ClaveProdServ coincidente")));
            }
            // For an income voucher, BienesTransp must instead exist in CP_c_ClaveProdServCP, and
            // the concept keys are not compared.
            if (TipoDeComprobante == "I" && !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_ClaveProdServCP, ndMercancia.Attributes["BienesTransp"].Value))
            {
                msgError += formaMsgError("CP999", string.Format("El tipo de comprobante es <I> y el atributo Mercancia:BienesTransp <{0}> tiene una clave diferente del catálogo catCartaPorte:c_ClaveProdServCP.", ndMercancia.Attributes["BienesTransp"].Value));
            }

            //configure los valores del atributo MaterialPeligroso en base a los valores del xml
            string strMatPel = consultaCatSat.CP10_getValorMaterialPeligroso_c_ClaveProdServCP(ndMercancia.Attributes["BienesTransp"].Value);
            // The product's hazardous column drives the rule: '0,1' or '1' makes MaterialPeligroso
            // required and '0' makes it forbidden. Any other result, such as an empty one for an
            // unknown key, gives CP999.
            switch (strMatPel)
            {
                case "0,1":
                case "1":
                    if (ndMercancia.Attributes["MaterialPeligroso"] == null)
                    {
                        msgError += formaMsgError("CP155", string.Format("El valor registrado en el atributo Mercancia:MaterialPeligroso <NULO> no es válido o el valor registrado en el atributo Mercancias:Mercancia:BienesTransp <{0}> contiene el valor 0 (cero) en la columna Material peligroso del catálogo catCartaPorte:c_ClaveProdServCP. (Requiere especificar valor Mercancia:MaterialPeligroso ya que BienesTransp contiene <{1}> en columna Material peligroso)", ndMercancia.Attributes["BienesTransp"].Value, strMatPel));
                    }
                    break;
                case "0":
                    if (ndMercancia.Attributes["MaterialPeligroso"] != null)
                    {
                        msgError += formaMsgError("CP155", string.Format("El valor registrado en el atributo Mercancia:MaterialPeligroso <{0}> no es válido o el valor registrado en el atributo Mercancias:Mercancia:BienesTransp <{1}> contiene el valor 0 (cero) en la columna Material peligroso del catálogo catCartaPorte:c_ClaveProdServCP. (Mercancia:MaterialPeligroso NO DEBE EXISTIR YA QUE BienesTransp NO ES MATERIAL PELIGROSO )", ndMercancia.Attributes["MaterialPeligroso"] == null ? "" : ndMercancia.Attributes["MaterialPeligroso"].Value, ndMercancia.Attributes["BienesTransp"].Value, strMatPel));
                    }
                    break;
                default:
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado: No se obtuvo el valor de Material Peligroso para BienesTransp <{0}>.", ndMercancia.Attributes["BienesTransp"].Value));
                    break;
            }

            // Only the exact value 'Sí' requires CveMaterialPeligroso from the catalog. 'No', or
            // any other text, makes the key forbidden.
            if (ndMercancia.Attributes["MaterialPeligroso"] != null && ndMercancia.Attributes["MaterialPeligroso"].Value == "Sí")
            {
                if (ndMercancia.Attributes["CveMaterialPeligroso"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_MaterialPeligroso, ndMercancia.Attributes["CveMaterialPeligroso"].Value))
                {
                    msgError += formaMsgError("CP156", string.Format("El valor registrado en el atributo Mercancia:CveMaterialPeligroso <{0}> es diferente a las establecidas en el catálogo catCartaPorte:c_MaterialPeligroso o no existe dicho atributo.", ndMercancia.Attributes["CveMaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["CveMaterialPeligroso"] != null)
                {
                    msgError += formaMsgError("CP156", string.Format("El valor registrado en el atributo Mercancia:CveMaterialPeligroso <{0}> es diferente a las establecidas en el catálogo catCartaPorte:c_MaterialPeligroso o no existe dicho atributo. (NO DEBE EXISTIR DEBIDO A QUE NO ES MATERIAL PELIGROSO)", ndMercancia.Attributes["CveMaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }

            if (ndMercancia.Attributes["CveMaterialPeligroso"] != null)
            {
                // Embalaje follows CveMaterialPeligroso, not MaterialPeligroso: with a key it must
                // be a c_TipoEmbalaje value, and without one it must be absent.
                if (ndMercancia.Attributes["Embalaje"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEmbalaje, ndMercancia.Attributes["Embalaje"].Value))
                {
                    msgError += formaMsgError("CP157", string.Format("El atributo Mercancia:Embalaje <{0}> no existe o el valor registrado no coincide con una clave del catálogo catCartaPorte:c_TipoEmbalaje o no existe el atributo Mercancias:Mercancia:CveMaterialPeligroso <{1}> para que dicho atributo sea registrado.", ndMercancia.Attributes["Embalaje"] == null ? "NO ESPECIFICADO" : (ndMercancia.Attributes["Embalaje"].Value + " no existe en catálogo"), ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["Embalaje"] != null)
                {
                    msgError += formaMsgError("CP157", string.Format("El atributo Mercancia:Embalaje <{0}> no existe o el valor registrado no coincide con una clave del catálogo catCartaPorte:c_TipoEmbalaje o no existe el atributo Mercancias:Mercancia:CveMaterialPeligroso <NO EXISTE> para que dicho atributo sea registrado. (El atributo Mercancia:Embalaje no debe existir)", ndMercancia.Attributes["Embalaje"].Value));
                }
            }

            if (ndMercancia.Attributes["SectorCOFEPRIS"] != null)
            {
                // The catalog test and the switch are independent, so an unknown sector gets CP158
                // here and CP999 from the default branch below.
                if (!consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_SectorCOFEPRIS, ndMercancia.Attributes["SectorCOFEPRIS"].Value))
                {
                    msgError += formaMsgError("CP158", string.Format("El valor registrado en el atributo Mercancia:SectorCOFEPRIS <{0}> no coincide con una clave del catálogo catCartaPorte:c_SectorCOFEPRIS", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                }

                // Each known sector has a required group, reported under its own code, and a
                // forbidden group of attributes belonging to other sectors, reported as CP999.
                // Example: sector '04' with NomQuimico and NumCAS but also Fabricante gives only
                // the CP999 message.
                switch (ndMercancia.Attributes["SectorCOFEPRIS"].Value)
                {
                    case "01":
                        // Sectors '01' and '03' require the same eight attributes, reported as
                        // CP159 and CP161 respectively.
                        if (ndMercancia.Attributes["DenominacionGenericaProd"] == null || ndMercancia.Attributes["DenominacionDistintivaProd"] == null || ndMercancia.Attributes["Fabricante"] == null || 
                            ndMercancia.Attributes["FechaCaducidad"] == null || ndMercancia.Attributes["LoteMedicamento"] == null || ndMercancia.Attributes["FormaFarmaceutica"] == null || 
                            ndMercancia.Attributes["CondicionesEspTransp"] == null || ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] == null)
                        {
                            msgError += formaMsgError("CP159", string.Format("Los atributos Mercancias:Mercancia:DenominacionGenericaProd, Mercancias:Mercancia:DenominacionDistintivaProd, Mercancias:Mercancia:Fabricante, Mercancias:Mercancia:FechaCaducidad, Mercancias:Mercancia:LoteMedicamento, Mercancias:Mercancia:FormaFarmaceutica, Mercancias:Mercancia:CondicionesEspTransp y Mercancias:Mercancia:RegistroSanitarioFolioAutorizacion deben contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contiene el valor <01-Medicamentos>", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        // The forbidden group for '01' and '03' lists the attributes of sectors
                        // '02', '04' and '05' that are not in their own required group.
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] != null || ndMercancia.Attributes["NomQuimico"] != null || ndMercancia.Attributes["NumCAS"] != null || ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null || ndMercancia.Attributes["DatosFabricante"] != null || ndMercancia.Attributes["DatosFormulador"] != null || ndMercancia.Attributes["DatosMaquilador"] != null || ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", string.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    case "02":
                        // Sector '02' shares Fabricante, FechaCaducidad, LoteMedicamento,
                        // FormaFarmaceutica and CondicionesEspTransp with '01' and adds
                        // NombreIngredienteActivo and NomQuimico. Its forbidden list includes both
                        // denominations and RegistroSanitarioFolioAutorizacion.
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] == null || ndMercancia.Attributes["NomQuimico"] == null || ndMercancia.Attributes["Fabricante"] == null || ndMercancia.Attributes["FechaCaducidad"] == null || ndMercancia.Attributes["LoteMedicamento"] == null || ndMercancia.Attributes["FormaFarmaceutica"] == null || ndMercancia.Attributes["CondicionesEspTransp"] == null)
                        {
                            msgError += formaMsgError("CP160", string.Format("Los atributos Mercancias:Mercancia:NombreIngredienteActivo, Mercancias:Mercancia:NomQuimico, Mercancias:Mercancia:Fabricante, Mercancias:Mercancia:FechaCaducidad, Mercancias:Mercancia:LoteMedicamento, Mercancias:Mercancia:FormaFarmaceutica y Mercancias:Mercancia:CondicionesEspTransp deben de contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contiene el valor 02 con descripción Precursores y químicos de uso dual.", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["DenominacionGenericaProd"] != null || ndMercancia.Attributes["DenominacionDistintivaProd"] != null || ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null || ndMercancia.Attributes["NumCAS"] != null || ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null || ndMercancia.Attributes["DatosFabricante"] != null || ndMercancia.Attributes["DatosFormulador"] != null || ndMercancia.Attributes["DatosMaquilador"] != null || ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", string.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    case "03":
                        if (ndMercancia.Attributes["DenominacionGenericaProd"] == null || ndMercancia.Attributes["DenominacionDistintivaProd"] == null || ndMercancia.Attributes["Fabricante"] == null || ndMercancia.Attributes["FechaCaducidad"] == null || ndMercancia.Attributes["LoteMedicamento"] == null || ndMercancia.Attributes["FormaFarmaceutica"] == null || ndMercancia.Attributes["CondicionesEspTransp"] == null || ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] == null)
                        {
                            msgError += formaMsgError("CP161", string.Format("Los atributos Mercancias:Mercancia:DenominacionGenericaProd, Mercancias:Mercancia:DenominacionDistintivaProd, Mercancias:Mercancia:Fabricante, Mercancias:Mercancia:FechaCaducidad, Mercancias:Mercancia:LoteMedicamento, Mercancias:Mercancia:FormaFarmaceutica, Mercancias:Mercancia:CondicionesEspTransp y Mercancias:Mercancia:RegistroSanitarioFolioAutorizacion deben contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}>contenga el valor 03- Psicotrópicos y estupefacientes", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] != null || ndMercancia.Attributes["NomQuimico"] != null || ndMercancia.Attributes["NumCAS"] != null || ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null || ndMercancia.Attributes["DatosFabricante"] != null || ndMercancia.Attributes["DatosFormulador"] != null || ndMercancia.Attributes["DatosMaquilador"] != null || ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", string.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    case "04":
                        // Sector '04' requires only NomQuimico and NumCAS and forbids every other
                        // sector attribute.
                        if (ndMercancia.Attributes["NomQuimico"] == null || ndMercancia.Attributes["NumCAS"] == null)
                        {
                            msgError += formaMsgError("CP162", string.Format("Los atributos Mercancias:Mercancia:NomQuimico y Mercancias:Mercancia:NumCAS deben contener un valor cuando el atributo Mercancias:Mercancias:SectorCOFEPRIS <{0}> contenga el valor 04- Sustancias tóxicas", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] != null || ndMercancia.Attributes["DenominacionGenericaProd"] != null || ndMercancia.Attributes["DenominacionDistintivaProd"] != null || ndMercancia.Attributes["Fabricante"] != null || ndMercancia.Attributes["FechaCaducidad"] != null || ndMercancia.Attributes["LoteMedicamento"] != null || ndMercancia.Attributes["FormaFarmaceutica"] != null || ndMercancia.Attributes["CondicionesEspTransp"] != null || ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null || ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null || ndMercancia.Attributes["DatosFabricante"] != null || ndMercancia.Attributes["DatosFormulador"] != null || ndMercancia.Attributes["DatosMaquilador"] != null || ndMercancia.Attributes["UsoAutorizado"] != null)
                        {
                            msgError += formaMsgError("CP999", string.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    case "05":
                        // Sector '05' requires NombreIngredienteActivo, NumRegSanPlagCOFEPRIS, the
                        // three Datos attributes and UsoAutorizado, and forbids the remaining ten
                        // sector attributes.
                        if (ndMercancia.Attributes["NombreIngredienteActivo"] == null || ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] == null || ndMercancia.Attributes["DatosFabricante"] == null || ndMercancia.Attributes["DatosFormulador"] == null || ndMercancia.Attributes["DatosMaquilador"] == null || ndMercancia.Attributes["UsoAutorizado"] == null)
                        {
                            msgError += formaMsgError("CP163", string.Format("Los atributos Mercancias:Mercancia:NombreIngredienteActivo”, Mercancias:Mercancia:NumRegSanPlagCOFEPRIS”, Mercancias:Mercancia:DatosFabricante”, Mercancias:Mercancia:DatosFormulador”, Mercancias:Mercancia:DatosMaquilador” y Mercancias:Mercancia:UsoAutorizado” deben contener un valor cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga el valor 05 - Plaguicidas y fertilizantes", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        if (ndMercancia.Attributes["NomQuimico"] != null || ndMercancia.Attributes["DenominacionGenericaProd"] != null || ndMercancia.Attributes["DenominacionDistintivaProd"] != null || ndMercancia.Attributes["Fabricante"] != null || ndMercancia.Attributes["FechaCaducidad"] != null || ndMercancia.Attributes["LoteMedicamento"] != null || ndMercancia.Attributes["FormaFarmaceutica"] != null || ndMercancia.Attributes["CondicionesEspTransp"] != null || ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null || ndMercancia.Attributes["NumCAS"] != null)
                        {
                            msgError += formaMsgError("CP999", string.Format("Error no clasificado: Los atributos de SectorCOFEPRIS correspondientes a valores distintos de <{0}> no deben existir", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        }
                        break;
                    default:
                        msgError += formaMsgError("CP999", string.Format("Error no clasificado: Valor no identificado para atributo Mercancia:SectorCOFEPRIS <{0}>", ndMercancia.Attributes["SectorCOFEPRIS"].Value));
                        break;
                }
            } else
            {
                // Without SectorCOFEPRIS, none of the sixteen sector attributes may appear.
                if (ndMercancia.Attributes["NombreIngredienteActivo"] != null || ndMercancia.Attributes["NomQuimico"] != null || ndMercancia.Attributes["DenominacionGenericaProd"] != null || ndMercancia.Attributes["DenominacionDistintivaProd"] != null || ndMercancia.Attributes["Fabricante"] != null || ndMercancia.Attributes["FechaCaducidad"] != null || ndMercancia.Attributes["LoteMedicamento"] != null || ndMercancia.Attributes["FormaFarmaceutica"] != null || ndMercancia.Attributes["CondicionesEspTransp"] != null || ndMercancia.Attributes["RegistroSanitarioFolioAutorizacion"] != null || ndMercancia.Attributes["NumCAS"] != null || ndMercancia.Attributes["NumRegSanPlagCOFEPRIS"] != null || ndMercancia.Attributes["DatosFabricante"] != null || ndMercancia.Attributes["DatosFormulador"] != null || ndMercancia.Attributes["DatosMaquilador"] != null || ndMercancia.Attributes["UsoAutorizado"] != null)
                {
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado:  El atributo Mercancia:SectorCOFEPRIS es NULO, no se deben utilizar los atributos correspondientes", ""));
                }
            }

            // PermisoImportacion is required only for an international entry (TranspInternac 'Sí'
            // and EntradaSalidaMerc 'Entrada') of goods in sectors '01', '02' or '03'. It is
            // forbidden in every other case, including an export of the same goods.
            if(ndCartaPorte.Attributes["TranspInternac"].Value == "Sí" && ndCartaPorte.Attributes["EntradaSalidaMerc"] != null && ndCartaPorte.Attributes["EntradaSalidaMerc"].Value == "Entrada" &&
                ndMercancia.Attributes["SectorCOFEPRIS"] != null &&
                (ndMercancia.Attributes["SectorCOFEPRIS"].Value == "01" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "02" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "03"))
            {
                if (ndMercancia.Attributes["PermisoImportacion"] == null)
                {
                    msgError += formaMsgError("CP164", string.Format("El atributo Mercancia:PermisoImportacion no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 01, 02 o 03, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contenga el valor Salida", ndMercancia.Attributes["SectorCOFEPRIS"].Value, ndCartaPorte.Attributes["TranspInternac"].Value, ndCartaPorte.Attributes["EntradaSalidaMerc"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["PermisoImportacion"] != null)
                {
                    msgError += formaMsgError("CP164", string.Format("El atributo Mercancia:PermisoImportacion <{3}> no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 01, 02 o 03, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contenga el valor Salida", (ndMercancia.Attributes["SectorCOFEPRIS"] == null ? "NULO" :  ndMercancia.Attributes["SectorCOFEPRIS"].Value), ndCartaPorte.Attributes["TranspInternac"].Value, (ndCartaPorte.Attributes["EntradaSalidaMerc"] == null ? "NULO" : ndCartaPorte.Attributes["EntradaSalidaMerc"].Value), ndMercancia.Attributes["PermisoImportacion"].Value));
                }
            }

            // FolioImpoVUCEM uses the same entry condition but covers sectors '01', '02', '04' and
            // '05'. Sector '03' therefore needs PermisoImportacion but must not carry this folio.
            if (ndCartaPorte.Attributes["TranspInternac"].Value == "Sí" && ndCartaPorte.Attributes["EntradaSalidaMerc"] != null && ndCartaPorte.Attributes["EntradaSalidaMerc"].Value == "Entrada" &&
                ndMercancia.Attributes["SectorCOFEPRIS"] != null &&
                (ndMercancia.Attributes["SectorCOFEPRIS"].Value == "01" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "02" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "04" || ndMercancia.Attributes["SectorCOFEPRIS"].Value == "05"))
            {
                if (ndMercancia.Attributes["FolioImpoVUCEM"] == null)
                {
                    msgError += formaMsgError("CP165", string.Format("El atributo Mercancia:FolioVUCEM no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un  valor diferente de 01, 02, 04  o 05, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No y el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida", ndMercancia.Attributes["SectorCOFEPRIS"].Value, ndCartaPorte.Attributes["TranspInternac"].Value, ndCartaPorte.Attributes["EntradaSalidaMerc"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["FolioImpoVUCEM"] != null)
                {
                    msgError += formaMsgError("CP165", string.Format("El atributo Mercancia:FolioVUCEM <{3}> no debe existir cuando el atributo Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un  valor diferente de 01, 02, 04  o 05, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No y el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida", (ndMercancia.Attributes["SectorCOFEPRIS"] == null ? "NULO" : ndMercancia.Attributes["SectorCOFEPRIS"].Value), ndCartaPorte.Attributes["TranspInternac"].Value, (ndCartaPorte.Attributes["EntradaSalidaMerc"] == null ? "NULO" : ndCartaPorte.Attributes["EntradaSalidaMerc"].Value), ndMercancia.Attributes["FolioImpoVUCEM"].Value));
                }
            }

            // RazonSocialEmpImp is tied to sector '04' alone, under the same entry condition.
            if (ndCartaPorte.Attributes["TranspInternac"].Value == "Sí" && ndCartaPorte.Attributes["EntradaSalidaMerc"] != null && ndCartaPorte.Attributes["EntradaSalidaMerc"].Value == "Entrada" && ndMercancia.Attributes["SectorCOFEPRIS"] != null && ndMercancia.Attributes["SectorCOFEPRIS"].Value == "04")
            {
                if (ndMercancia.Attributes["RazonSocialEmpImp"] == null)
                {
                    msgError += formaMsgError("CP166", string.Format("El atributo el atributo Mercancia:RazonSocialEmpImp no debe existir cuando Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 04, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida", ndMercancia.Attributes["SectorCOFEPRIS"].Value, ndCartaPorte.Attributes["TranspInternac"].Value, ndCartaPorte.Attributes["EntradaSalidaMerc"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["RazonSocialEmpImp"] != null)
                {
                    msgError += formaMsgError("CP166", string.Format("El atributo el atributo Mercancia:RazonSocialEmpImp <{3}> no debe existir cuando Mercancias:Mercancia:SectorCOFEPRIS <{0}> contenga un valor diferente de 04, el atributo CartaPorte:TranspInternac <{1}> contenga el valor No o el atributo CartaPorte:EntradaSalidaMerc <{2}> contiene el valor Salida", ndMercancia.Attributes["SectorCOFEPRIS"] == null ? "NULO" : ndMercancia.Attributes["SectorCOFEPRIS"].Value, ndCartaPorte.Attributes["TranspInternac"].Value, ndCartaPorte.Attributes["EntradaSalidaMerc"] == null ? "NULO" : ndCartaPorte.Attributes["EntradaSalidaMerc"].Value, ndMercancia.Attributes["RazonSocialEmpImp"].Value));
                }
            }

            // Air transport requires ValorMercancia on every Mercancia; other modes leave it
            // optional.
            if (existeTransporteAereo)
            {
                if (ndMercancia.Attributes["ValorMercancia"] == null)
                {
                    msgError += formaMsgError("CP167", string.Format("El atributo Mercancia:ValorMercancia no existe o está vacío. (Requerido para Transporte Aereo)",""));
                }
            }

            // Moneda and ValorMercancia must appear together, so either one alone gives CP168.
            if (ndMercancia.Attributes["ValorMercancia"] != null)
            {
                if (ndMercancia.Attributes["Moneda"] == null)
                {
                    msgError += formaMsgError("CP168", string.Format("El atributo Mercancia:Moneda no existe o está vacío, o no existe el atributo Mercancia:ValorMercancia <{0}>. (DEBE EXISTIR)",ndMercancia.Attributes["ValorMercancia"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["Moneda"] != null)
                {
                    msgError += formaMsgError("CP168", string.Format("El atributo Mercancia:Moneda <{0}> no existe o está vacío, o no existe el atributo Mercancia:ValorMercancia <NO EXISTE>. (NO DEBE EXISTIR)", ndMercancia.Attributes["Moneda"].Value));
                }
            }

            // Any TranspInternac value other than "Sí" or "No" is skipped here.
            // validaNodoCartaPorte reports that case as CP999.
            switch (tranInternac)
            {
                // With international transport, FraccionArancelaria must be present and found in
                // c_FraccionArancelaria; with 'No' its presence alone is reported.
                case "Sí":
                    if (ndMercancia.Attributes["FraccionArancelaria"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_FraccionArancelaria, ndMercancia.Attributes["FraccionArancelaria"].Value))
                    {
                        msgError += formaMsgError("CP169", string.Format("El atributo Mercancia:FraccionArancelaria <{0}> no existe, está vacío, o no contiene alguna de las claves del catálogo catComExt:c_FraccionArancelaria o el valor del atributo CartaPorte:TranspInternac <{1}> es diferente de Sí.", ndMercancia.Attributes["FraccionArancelaria"] == null ? "NO EXISTE" : ndMercancia.Attributes["FraccionArancelaria"].Value, tranInternac));
                    }
                    break;
                case "No":
                    if (ndMercancia.Attributes["FraccionArancelaria"] != null)
                    {
                        msgError += formaMsgError("CP169", string.Format("El atributo Mercancia:FraccionArancelaria <{0}> no existe, está vacío, o no contiene alguna de las claves del catálogo catComExt:c_FraccionArancelaria o el valor del atributo CartaPorte:TranspInternac <{1}> es diferente de Sí.", ndMercancia.Attributes["FraccionArancelaria"] == null ? "NO EXISTE" : ndMercancia.Attributes["FraccionArancelaria"].Value, tranInternac));
                    }
                    break;
                default:
                    break;
            }

            // TipoMateria is checked against c_TipoMateria of the 4.0 accessor. Any TranspInternac
            // other than 'Sí', including an unrecognized value, forbids it.
            if (ndCartaPorte.Attributes["TranspInternac"].Value ==  "Sí")
            {
                if(ndMercancia.Attributes["TipoMateria"] == null || !consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_TipoMateria, ndMercancia.Attributes["TipoMateria"].Value))
                {
                    msgError += formaMsgError("CP170", string.Format("El atributo Mercancia:TipoMateria <{0}> no contiene no contiene un valor del catálogo catCartaPorte:c_TipoMateria o está vacío", ndMercancia.Attributes["TipoMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["TipoMateria"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["TipoMateria"] != null)
                {
                    msgError += formaMsgError("CP170", string.Format("El atributo Mercancia:TipoMateria <{0}> no contiene no contiene un valor del catálogo catCartaPorte:c_TipoMateria o está vacío (No debe existir)", ndMercancia.Attributes["TipoMateria"].Value));
                }
            }

            // DescripcionMateria is required exactly when TipoMateria is '05', and forbidden for
            // any other or missing TipoMateria.
            if (ndMercancia.Attributes["TipoMateria"] != null && ndMercancia.Attributes["TipoMateria"].Value == "05")
            {
                if (ndMercancia.Attributes["DescripcionMateria"] == null)
                {
                    msgError += formaMsgError("CP171", string.Format("El atributo Mercancia:DescripcionMateria <{0}> no debe existir cuando el valor registrado en el atributo Mercancias:Mercancia:TipoMateria <{1}> es diferente de 05 (Debe existir)", ndMercancia.Attributes["DescripcionMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["DescripcionMateria"].Value, ndMercancia.Attributes["TipoMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["TipoMateria"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["DescripcionMateria"] != null)
                {
                    msgError += formaMsgError("CP171", string.Format("El atributo Mercancia:DescripcionMateria <{0}> no debe existir cuando el valor registrado en el atributo Mercancias:Mercancia:TipoMateria <{1}> es diferente de 05 (No debe existir)", ndMercancia.Attributes["DescripcionMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["DescripcionMateria"].Value, ndMercancia.Attributes["TipoMateria"] == null ? "NO EXISTE" : ndMercancia.Attributes["TipoMateria"].Value));
                }
            }

            // DocumentacionAduanera is required for an international entry and forbidden when
            // TranspInternac is not 'Sí'. It is optional for an international exit or when
            // EntradaSalidaMerc is missing.
            if (tranInternac == "Sí")
            {
                if (entSalMercancia == "Entrada")
                {
                    if (ndMercancia["cartaporte30:DocumentacionAduanera"] == null)
                    {
                        msgError += formaMsgError("CP172", string.Format("El nodo Mercancia:DocumentacionAduanera <NO EXISTE> no debe existir cuando se registre el valor <No> en el atributo CartaPorte:TranspInternac <{0}> (EntradaSalidaMerc <{1}>)", tranInternac, entSalMercancia));
                    }
                }
            }
            else
            {
                if (ndMercancia["cartaporte30:DocumentacionAduanera"] != null)
                {
                    msgError += formaMsgError("CP172", string.Format("El nodo Mercancia:DocumentacionAduanera <EXISTE> no debe existir cuando se registre el valor <No> en el atributo CartaPorte:TranspInternac", tranInternac));
                }
            }

            foreach (XmlNode ndDocAdu in ndMercancia.SelectNodes("./cartaporte30:DocumentacionAduanera", nms))
            {
                // Each document is checked against the CartaPorte-level direction. That value is
                // null when EntradaSalidaMerc is absent, and validaDocumentacionAduanera then
                // treats it as neither entry nor exit.
                validaDocumentacionAduanera(ndDocAdu, entSalMercancia);
            }

            if (TipoDeComprobante == "T")
            {
                // For a transfer voucher, these two literal BienesTransp keys require
                // GuiasIdentificacion. No rule here forbids the node for other keys or other
                // voucher types.
                if (ndMercancia.Attributes["BienesTransp"].Value == "31181701" || ndMercancia.Attributes["BienesTransp"].Value == "24112700")
                {
                    if (ndMercancia["cartaporte30:GuiasIdentificacion"] == null)
                    {
                        msgError += formaMsgError("CP177", string.Format("No existe el nodo Mercancia:GuiasIdentificacion <NO EXISTE> o se registro este nodo cuando el tipo de comprobante <{0}> es diferente de T o el valor registrado en el atributo Comprobante:ClaveProdServ es distinto de 31181701 y de 24112700 <EXISTEN>.", TipoDeComprobante));
                    }
                }
            }

            foreach (XmlNode ndCantidadTransporta in ndMercancia.SelectNodes("./cartaporte30:CantidadTransporta",nms))
            {
                // Each CantidadTransporta is matched against the locations of the same CartaPorte.
                validaNodoMercanciasMercanciaCantidadTransporta(ndCantidadTransporta, ndCartaPorte);
            }

            if (existeTransporteMaritimo)
            {
                // DetalleMercancia follows the maritime node on each Mercancia, just as the
                // maritime PesoBruto and PesoNeto sums do.
                if (ndMercancia["cartaporte30:DetalleMercancia"] == null)
                {
                    msgError += formaMsgError("CP181", string.Format("No existe el nodo Mercancia:DetalleMercancia, se registro sin información o no existe el nodo Mercancias:TransporteMaritimo. (Existe Mercancias:TransporteMaritimo, DetalleMercancia debe existir)",""));
                }
            }
            else
            {
                if (ndMercancia["cartaporte30:DetalleMercancia"] != null)
                {
                    msgError += formaMsgError("CP181", string.Format("No existe el nodo Mercancia:DetalleMercancia, se registro sin información o no existe el nodo Mercancias:TransporteMaritimo. (NO Existe Mercancias:TransporteMaritimo, DetalleMercancia NO debe existir)", ""));
                }
            }
        }

        /// <summary>
        /// Checks that one CantidadTransporta points to existing locations, and that CvesTransporte
        /// appears only in documents with more than one transport mode. IDOrigen and IDDestino are
        /// read directly, so they must be present.
        /// </summary>
        private void validaNodoMercanciasMercanciaCantidadTransporta(XmlNode ndCantidadTransporta, XmlNode ndCP)
        {
            // The origin ID must equal the IDUbicacion of a location whose TipoUbicacion is
            // 'Origen', and the destination ID that of a 'Destino' location. Example: an IDOrigen
            // 'A1' that appears only on a destination counts 0 and gives CP178.
            int contUbicacionesRegOrigen = cuentaNodosConAtributo(ndCP.SelectNodes("./cartaporte30:Ubicaciones/cartaporte30:Ubicacion[@TipoUbicacion = 'Origen']", nms), "IDUbicacion", ndCantidadTransporta.Attributes["IDOrigen"].Value);

            int contUbicacionesRegDestino = cuentaNodosConAtributo(ndCP.SelectNodes("./cartaporte30:Ubicaciones/cartaporte30:Ubicacion[@TipoUbicacion = 'Destino']", nms), "IDUbicacion", ndCantidadTransporta.Attributes["IDDestino"].Value);

            // Counts the transport nodes present. Example: Autotransporte plus TransporteMaritimo
            // gives 2, so CvesTransporte becomes required and must be a c_CveTransporte key. With
            // a single mode it must be absent.
            int totalTransporte = (existeTransporteFerroviario ? 1:0) + (existeAutotransporte ? 1 : 0) + (existeTransporteMaritimo ? 1 : 0) + (existeTransporteAereo ? 1 : 0);
            if(contUbicacionesRegOrigen == 0)
            {
                msgError += formaMsgError("CP178", string.Format("El atributo CantidadTransporta:IDOrigen <{0}> no existe, está vacío o no coincide con un valor registrado en el atributo Ubicacion:IDUbicacion.", ndCantidadTransporta.Attributes["IDOrigen"].Value));
            }
            if (contUbicacionesRegDestino == 0)
            {
                msgError += formaMsgError("CP179", string.Format("El atributo CantidadTransporta:IDDestino <{0}> no existe, está vacío o no coincide con un valor registrado en el atributo “Ubicacion:IDUbicacion”.", ndCantidadTransporta.Attributes["IDDestino"].Value));
            }

            if (totalTransporte > 1)
            {
                if(ndCantidadTransporta.Attributes["CvesTransporte"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_CveTransporte, ndCantidadTransporta.Attributes["CvesTransporte"].Value))
                {
                    msgError += formaMsgError("CP180", string.Format("El atributo CantidadTransporta:CvesTransporte <{0}> no existe, es diferente de alguna de las claves del catálogo catCartaPorte:c_CveTransporte, o no existe más de un nodo Mercancias:Autotransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo, Mercancias:TransporteFerroviario <{1}>.", ndCantidadTransporta.Attributes["CvesTransporte"] == null ? "NO ESPECIFICADO" : ndCantidadTransporta.Attributes["CvesTransporte"].Value, totalTransporte));
                }
            }
            else
            {
                if (ndCantidadTransporta.Attributes["CvesTransporte"] != null)
                {
                    msgError += formaMsgError("CP180", string.Format("El atributo CantidadTransporta:CvesTransporte <{0}> no existe, es diferente de alguna de las claves del catálogo catCartaPorte:c_CveTransporte, o no existe más de un nodo Mercancias:Autotransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo, Mercancias:TransporteFerroviario <{1}>.", ndCantidadTransporta.Attributes["CvesTransporte"] == null ? "NO ESPECIFICADO" : ndCantidadTransporta.Attributes["CvesTransporte"].Value, totalTransporte));
                }
            }
        }

        /// <summary>
        /// Checks the environmental insurance attributes in Seguros against hazardous goods, then
        /// applies the trailer rule from the vehicle configuration catalog. Seguros and
        /// IdentificacionVehicular with ConfigVehicular are dereferenced directly, so they must
        /// exist.
        /// </summary>
        private void validaNodoMercanciasAutotransporte(XmlNode ndAutotransporte, XmlNode ndCP)
        {
            // XPath count() returns a double, which is converted to a 16-bit integer. Every
            // Mercancia in this CartaPorte whose MaterialPeligroso is exactly 'Sí' is counted.
            object objCount = ndCP.GetXElement().XPathEvaluate("count(./cartaporte30:Mercancias/cartaporte30:Mercancia[@MaterialPeligroso = 'Sí'])", nms);
            int contadorMatPeligroso = (objCount == null ? 0 : Convert.ToInt16(objCount));

            // Any hazardous Mercancia requires a non-empty AseguraMedAmbiente. When there is none,
            // the attribute is forbidden even if empty.
            if (contadorMatPeligroso > 0)
            {
                if (ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"] == null || string.IsNullOrEmpty(ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"].Value))
                {
                    msgError += formaMsgError("CP182", string.Format("No existe el atributo Seguros:AseguraMedAmbiente, se registro sin información o el valor del atributo Mercancia:MaterialPeligroso es No. (AseguraMedAmbiente NO EXISTE)",""));
                }
            }
            else
            {
                if (ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"] != null)
                {
                    msgError += formaMsgError("CP182", string.Format("No existe el atributo Seguros:AseguraMedAmbiente <{0}>, se registro sin información o el valor del atributo Mercancia:MaterialPeligroso es No. (NO EXISTE MaterialPeligroso <Sí>)",ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"].Value));
                }
            }

            // PolizaMedAmbiente must accompany AseguraMedAmbiente and may not appear without it.
            // Only presence is checked, not the value.
            if (ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"] != null)
            {
                if (ndAutotransporte["cartaporte30:Seguros"].Attributes["PolizaMedAmbiente"] == null)
                {
                    msgError += formaMsgError("CP183", string.Format("No existe el atributo Seguros:PolizaMedAmbiente <{0}>, se registro sin información o no existe el atributo Seguros:AseguraMedAmbiente <{1}>.", ndAutotransporte["cartaporte30:Seguros"].Attributes["PolizaMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte30:Seguros"].Attributes["PolizaMedAmbiente"].Value, ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"].Value));
                }
            }
            else
            {
                if (ndAutotransporte["cartaporte30:Seguros"].Attributes["PolizaMedAmbiente"] != null)
                {
                    msgError += formaMsgError("CP183", string.Format("No existe el atributo Seguros:PolizaMedAmbiente <{0}>, se registro sin información o no existe el atributo Seguros:AseguraMedAmbiente <{1}>.", ndAutotransporte["cartaporte30:Seguros"].Attributes["PolizaMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte30:Seguros"].Attributes["PolizaMedAmbiente"].Value, ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte30:Seguros"].Attributes["AseguraMedAmbiente"].Value));
                }
            }

            // The Remolque column of c_ConfigAutotransporte for the vehicle's ConfigVehicular
            // decides the trailer rule. '0, 1' (with a space) leaves Remolques optional and '1'
            // requires it. '0', or any other result including an empty one, forbids it.
            string cfgVehRemolque = consultaCatSat.CP20_getValorRemolque_c_ConfigAutotransporte(ndAutotransporte["cartaporte30:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value);
            switch (cfgVehRemolque)
            {
                case "0, 1":
                    break;
                case "1":
                    if (ndAutotransporte["cartaporte30:Remolques"] == null)
                    {
                        msgError += formaMsgError("CP184", string.Format("No existe el nodo Autotransporte:Remolques <{0}>, se registro sin información o el valor registrado en el atributo IdentificacionVehicular:ConfigVehicular <{1}> contiene un valor diferente de 0,1 o 1 en la columna Remolque <{2}> del catálogo c_ConfigAutotransporte.", ndAutotransporte["cartaporte30:Remolques"] == null ? "NO EXISTE" : "EXISTE", ndAutotransporte["cartaporte30:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value, cfgVehRemolque));
                    }
                    break;
                case "0":
                default:
                    if (ndAutotransporte["cartaporte30:Remolques"] != null)
                    {
                        msgError += formaMsgError("CP184", string.Format("No existe el nodo Autotransporte:Remolques <{0}>, se registro sin información o el valor registrado en el atributo IdentificacionVehicular:ConfigVehicular <{1}> contiene un valor diferente de 0,1 o 1 en la columna Remolque <{2}> del catálogo c_ConfigAutotransporte.", ndAutotransporte["cartaporte30:Remolques"] == null ? "NO EXISTE" : "EXISTE", ndAutotransporte["cartaporte30:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value, cfgVehRemolque));
                    }
                    break;
            }
        }

        /// <summary>
        /// Checks the navigation permit against the vessel's nationality, then validates each
        /// Contenedor and records whether any has type CM011, the only case in which RemolquesCCP
        /// may appear.
        /// </summary>
        private void validaNodoMercanciasTransporteMaritimo(XmlNode ndTransMar, XmlNode ndCP)
        {
            // Any NacionalidadEmbarc other than exactly 'MEX' requires PermisoTempNavegacion, and
            // 'MEX' forbids it.
            if (ndTransMar.Attributes["NacionalidadEmbarc"].Value != "MEX")
            {
                if (ndTransMar.Attributes["PermisoTempNavegacion"] == null)
                {
                    msgError += formaMsgError("CP185", string.Format("El atributo TransporteMaritimo:PermisoTempNavegacion no debe existir cuando el valor registrado en el atributo TransporteMaritimo:NacionalidadEmbarc <{0}> es MEX", ndTransMar.Attributes["NacionalidadEmbarc"].Value));
                }
            }
            else
            {
                if (ndTransMar.Attributes["PermisoTempNavegacion"] != null)
                {
                    msgError += formaMsgError("CP185", string.Format("El atributo TransporteMaritimo:PermisoTempNavegacion <{0}> no debe existir cuando el valor registrado en el atributo TransporteMaritimo:NacionalidadEmbarc <{1}> es MEX", ndTransMar.Attributes["PermisoTempNavegacion"].Value, ndTransMar.Attributes["NacionalidadEmbarc"].Value));
                }
            }
            var hayCM011 = false;
            foreach (XmlNode ndConten in ndTransMar.SelectNodes("./cartaporte30:Contenedor", nms))
            {
                validaNodoMercanciasTransporteMaritimoContenedor(ndConten);
                if (ndConten.Attributes["TipoContenedor"].Value == "CM011")
                {
                    hayCM011 = true;
                }
            }

            // RemolquesCCP is forbidden when no container is CM011. When one is, this method does
            // not require it.
            if ((!hayCM011) && (ndTransMar["cartaporte30:RemolquesCCP"] != null))
            {
                msgError += formaMsgError("CP187", string.Format("El atributo TransporteMaritimo:Contenedor:TipoContenedor contiene un valor distinto de CM011 y el atributo TransporteMaritimo:RemolquesCCP no debe existir", ""));
            }
        }

        /// <summary>
        /// The container type switches between two exclusive attribute sets. CM011 forbids
        /// MatriculaContenedor and NumPrecinto and requires IdCCPRelacionado, PlacaVMCCP and
        /// FechaCertificacionCCP; every other type reverses all five. Any violation produces a
        /// single CP186 that shows all five values.
        /// </summary>
        private void validaNodoMercanciasTransporteMaritimoContenedor(XmlNode ndConten)
        {
            if (ndConten.Attributes["TipoContenedor"].Value == "CM011")
            {
                if (ndConten.Attributes["MatriculaContenedor"] != null || ndConten.Attributes["NumPrecinto"] != null || ndConten.Attributes["IdCCPRelacionado"] == null || ndConten.Attributes["PlacaVMCCP"] == null || ndConten.Attributes["FechaCertificacionCCP"] == null)
                {
                    msgError += formaMsgError("CP186",string.Format("El valor registrado en el atributo TransporteMaritimo:Contenedor:TipoContenedor <{0}> es diferente de CM011, TransporteMaritimo:Contenedor:NumPrecinto <{1}> y TransporteMaritimo:Contenedor:MatriculaContenedor <{2}> deben contener un valor y TransporteMaritimo:Contenedor:IdCCPRelacionado <{3}>, TransporteMaritimo:Contenedor:PlacaVMCCP <{4}> y TransporteMaritimo:Contenedor:FechaCertificacionCCP <{5}> no deben existir",ndConten.Attributes["TipoContenedor"].Value,(ndConten.Attributes["NumPrecinto"] == null ? "NO EXISTE" : ndConten.Attributes["NumPrecinto"].Value),(ndConten.Attributes["MatriculaContenedor"] == null ? "NO EXISTE" : ndConten.Attributes["MatriculaContenedor"].Value),(ndConten.Attributes["IdCCPRelacionado"] == null ? "NO EXISTE" : ndConten.Attributes["IdCCPRelacionado"].Value),(ndConten.Attributes["PlacaVMCCP"] == null ? "NO EXISTE" : ndConten.Attributes["PlacaVMCCP"].Value),(ndConten.Attributes["FechaCertificacionCCP"] == null ? "NO EXISTE" : ndConten.Attributes["FechaCertificacionCCP"].Value)));
                }
            }
            else
            {
                if (ndConten.Attributes["MatriculaContenedor"] == null || ndConten.Attributes["NumPrecinto"] == null || ndConten.Attributes["IdCCPRelacionado"] != null || ndConten.Attributes["PlacaVMCCP"] != null || ndConten.Attributes["FechaCertificacionCCP"] != null)
                {
                    msgError += formaMsgError("CP186", string.Format("El valor registrado en el atributo TransporteMaritimo:Contenedor:TipoContenedor <{0}> es diferente de CM011, TransporteMaritimo:Contenedor:NumPrecinto <{1}> y TransporteMaritimo:Contenedor:MatriculaContenedor <{2}> deben contener un valor y TransporteMaritimo:Contenedor:IdCCPRelacionado <{3}>, TransporteMaritimo:Contenedor:PlacaVMCCP <{4}> y TransporteMaritimo:Contenedor:FechaCertificacionCCP <{5}> no deben existir", ndConten.Attributes["TipoContenedor"].Value, (ndConten.Attributes["NumPrecinto"] == null ? "NO EXISTE" : ndConten.Attributes["NumPrecinto"].Value), (ndConten.Attributes["MatriculaContenedor"] == null ? "NO EXISTE" : ndConten.Attributes["MatriculaContenedor"].Value), (ndConten.Attributes["IdCCPRelacionado"] == null ? "NO EXISTE" : ndConten.Attributes["IdCCPRelacionado"].Value), (ndConten.Attributes["PlacaVMCCP"] == null ? "NO EXISTE" : ndConten.Attributes["PlacaVMCCP"].Value), (ndConten.Attributes["FechaCertificacionCCP"] == null ? "NO EXISTE" : ndConten.Attributes["FechaCertificacionCCP"].Value)));
                }
            }
        }

        /// <summary>
        /// RFCEmbarcador and NumRegIdTribEmbarc are mutually exclusive, and exactly one of them
        /// must exist. CP188 and CP189 encode that same rule, so having both present, or both
        /// absent, produces CP188 and CP189 together.
        /// </summary>
        private void validaNodoMercanciasTransporteAereo(XmlNode ndTransporteAereo)
        {
            if (ndTransporteAereo.Attributes["RFCEmbarcador"] != null)
            {
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
                {
                    msgError += formaMsgError("CP188", string.Format("El valor registrado en el atributo TransporteAereo:RFCEmbarcador <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TransporteAereo:NumRegIdTribEmbarc <{1}>.", ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "", ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else
            {
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] == null)
                {
                    msgError += formaMsgError("CP188", string.Format("El valor registrado en el atributo TransporteAereo:RFCEmbarcador <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TransporteAereo:NumRegIdTribEmbarc <{1}>.", ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "", ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }

            if (ndTransporteAereo.Attributes["RFCEmbarcador"] == null)
            {
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] == null)
                {
                    msgError += formaMsgError("CP189", string.Format("No existe información en el atributo TransporteAereo:NumRegIdTribEmbarc <{1}> o ya se registro el atributo TransporteAereo:RFCEmbarcador <{0}>.", ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "", ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else
            {
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
                {
                    msgError += formaMsgError("CP189", string.Format("No existe información en el atributo TransporteAereo:NumRegIdTribEmbarc <{1}> o ya se registro el atributo TransporteAereo:RFCEmbarcador <{0}>.", ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "", ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }

            // ResidenciaFiscalEmbarc follows the foreign tax ID. When NumRegIdTribEmbarc exists it
            // must be present, not 'MEX' and found in c_Pais; otherwise it must be absent.
            if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
            {
                if (ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] == null || ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value == "MEX" || 
                                                    !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value))
                {
                    msgError += formaMsgError("CP190", string.Format("No existe el atributo TransporteAereo:ResidenciaFiscalEmbarc <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX, o no existe el atributo NumregIdTribEmbarc <{1}>.", ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : "", ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else
            {
                if (ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null)
                {
                    msgError += formaMsgError("CP190", string.Format("No existe el atributo TransporteAereo:ResidenciaFiscalEmbarc <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX, o no existe el atributo NumregIdTribEmbarc <{1}>.", ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : "", ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
        }

        /// <summary>
        /// Checks one rail car. ToneladasNetasCarro is compared with the net weight of its
        /// containers. Whether a Contenedor child is allowed depends on the service type's
        /// Contenedor column, passed in from validaNodoMercancias.
        /// </summary>
        private void validaNodoMercanciasTransporteFerroviarioCarro(XmlNode ndCarro, string valorContenedorTipoServ)
        {
            if (ndCarro["cartaporte30:Contenedor"] != null)
            {
                // Sums PesoNetoMercancia over all Contenedor children. XPath sum() yields a
                // double, which is converted to decimal.
                object objTonelCont = ndCarro.GetXElement().XPathEvaluate("sum(./cartaporte30:Contenedor/@PesoNetoMercancia)", nms);
                decimal tonelCont = objTonelCont == null ? 0 : Convert.ToDecimal(objTonelCont);
                decimal tonelCarro = tonelCont / 1000;
                // The container sum is divided by 1000 and rounded to three decimals with the
                // constructor's rounding mode before an exact comparison. Example: 12345.6 and
                // 2000 sum to 14345.6, giving 14.3456 and then 14.346. A sum of 1234.5 gives
                // 1.2345, which rounds to 1.235 away from zero but to 1.234 to even, so the
                // caller's mode can change the outcome.
                if (Convert.ToDecimal(ndCarro.Attributes["ToneladasNetasCarro"].Value) != RedondeaADecimales(tonelCarro, 3, tipoRedondeo))
                {
                    msgError += formaMsgError("CP191", string.Format("No existe el atributo Carro:ToneladasNetasCarro <{0}>, está vacío, o la suma <{1}> no corresponde con los valores registrados en el atributo Contenedor:PesoNetoMercancia.",ndCarro.Attributes["ToneladasNetasCarro"].Value,RedondeaADecimales(tonelCarro,3,tipoRedondeo)));
                }
            }
            else
            {
                // Without containers the car's value is not derived from anything, so only
                // presence and non-emptiness are required.
                if (ndCarro.Attributes["ToneladasNetasCarro"] == null || string.IsNullOrEmpty(ndCarro.Attributes["ToneladasNetasCarro"].Value))
                {
                    msgError += formaMsgError("CP191", string.Format("No existe el atributo Carro:ToneladasNetasCarro <{0}>, está vacío, o la suma no corresponde con los valores registrados en el atributo Contenedor:PesoNetoMercancia.", (ndCarro.Attributes["ToneladasNetasCarro"] == null ? "" : ndCarro.Attributes["ToneladasNetasCarro"].Value)));
                }
            }

            // Only the exact column value '1' requires a Contenedor. '0', an empty value or any
            // other value forbids one.
            if (valorContenedorTipoServ == "1")
            {
                if (ndCarro["cartaporte30:Contenedor"] == null)
                {
                    msgError += formaMsgError("CP192", string.Format("No existe el nodo Carro:Contenedor <NO EXISTE>, se registro sin información, o el valor registrado en el atributo Mercancias:TransporteFerroviario:TipoDeServicio contiene un valor diferente de 1 en la columna Contenedor <{0}> del catálogo catCartaPorte:c_TipoDeServicio.",valorContenedorTipoServ));
                }
            }
            else
            {
                if (ndCarro["cartaporte30:Contenedor"] != null)
                {
                    msgError += formaMsgError("CP192", string.Format("No existe el nodo Carro:Contenedor <EXISTE>, se registro sin información, o el valor registrado en el atributo Mercancias:TransporteFerroviario:TipoDeServicio contiene un valor diferente de 1 en la columna Contenedor <{0}> del catálogo catCartaPorte:c_TipoDeServicio.", valorContenedorTipoServ));
                }
            }
        }

        /// <summary>
        /// Requires FiguraTransporte when Autotransporte exists, and in that case requires at least
        /// one TiposFigura with TipoFigura '01'. It then validates every child of FiguraTransporte.
        /// </summary>
        private void validaNodoFiguraTransporte()
        {
            XmlNode ndCartaPorte = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte", nms);

            if (existeAutotransporte && ndCartaPorte["cartaporte30:FiguraTransporte"] == null)
            {
                msgError += formaMsgError("CP193", string.Format("No existe el nodo CartaPorte:FiguraTransporte o se registro sin información.",""));
            }

            if (ndCartaPorte["cartaporte30:FiguraTransporte"] == null)
            {
                // Without the node there is nothing left to check, whatever transport mode is
                // present.
                return;
            }
            XmlNode ndFigTransp = ndCartaPorte["cartaporte30:FiguraTransporte"];

            if (existeAutotransporte)
            {
                object objTSCont = ndCartaPorte.GetXElement().XPathEvaluate("count(./cartaporte30:FiguraTransporte/cartaporte30:TiposFigura[@TipoFigura = '01'])", nms);
                Int16 contTiposFiguraOperador = objTSCont == null ? (Int16)0 : Convert.ToInt16(objTSCont);
                if (contTiposFiguraOperador == 0)
                {
                    msgError += formaMsgError("CP194", string.Format("No existe el nodo FiguraTransporte:TiposFigura o se registro sin información. (Requerido 1 FiguraTransporte.TiposFigura 01)",""));
                }
            }

            // Every child node is passed on as a TiposFigura and must carry TipoFigura, whose
            // Value is read directly.
            foreach (XmlNode ndNodoTiposFigura in ndFigTransp.ChildNodes)
            {
                validaNodoFiguraTransporteTiposFigura(ndNodoTiposFigura);
            }
        }

        /// <summary>
        /// Validates one figure. RFCFigura and NumRegIdTribFigura must be exclusive, and CP195 and
        /// CP197 both encode this, so one violation gives both codes. Type '01' needs NumLicencia,
        /// a foreign ID needs ResidenciaFiscalFigura, and types '02' and '03' need
        /// PartesTransporte. Each Domicilio then goes through the shared address checks.
        /// </summary>
        private void validaNodoFiguraTransporteTiposFigura(XmlNode ndTiposFigura)
        {
            if (ndTiposFigura.Attributes["RFCFigura"] == null)
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null)
                {
                    msgError += formaMsgError("CP195", string.Format("El valor registrado en el atributo TiposFigura:RFCFigura <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TiposFigura:NumRegIdTribFigura <{1}>.", (ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value), (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value)));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
                {
                    msgError += formaMsgError("CP195", string.Format("El valor registrado en el atributo TiposFigura:RFCFigura <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo TiposFigura:NumRegIdTribFigura <{1}>.", (ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value), (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value)));
                }
            }

            if (ndTiposFigura.Attributes["TipoFigura"].Value == "01")
            {
                // For type '01', NumLicencia must exist and match the pattern in ValidaRegex;
                // every other type must not carry it.
                if (ndTiposFigura.Attributes["NumLicencia"] == null || !ValidaRegex.es_CartaPorte_NumLicencia_Valido(ndTiposFigura.Attributes["NumLicencia"].Value))
                {
                    msgError += formaMsgError("CP196", string.Format("No existe el atributo TiposFigura:NumLicencia <{0}>, no cumple con el patrón, o el valor registrado en el atributo TiposFigura:TIpoFigura <{1}> es diferente de 01.", (ndTiposFigura.Attributes["NumLicencia"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumLicencia"].Value), ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["NumLicencia"] != null)
                {
                    msgError += formaMsgError("CP196", string.Format("No existe el atributo TiposFigura:NumLicencia <{0}>, no cumple con el patrón, o el valor registrado en el atributo TiposFigura:TIpoFigura <{1}> es diferente de 01.", (ndTiposFigura.Attributes["NumLicencia"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumLicencia"].Value), ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }

            if (ndTiposFigura.Attributes["RFCFigura"] == null)
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null)
                {
                    msgError += formaMsgError("CP197", string.Format("No existe información en el atributo TiposFigura:NumRegIdTribFigura <{1}> o ya se registro el atributo TiposFigura:RFCFigura <{0}>.", (ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value), (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value)));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
                {
                    msgError += formaMsgError("CP197", string.Format("No existe información en el atributo TiposFigura:NumRegIdTribFigura <{1}> o ya se registro el atributo TiposFigura:RFCFigura <{0}>.", (ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value), (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value)));
                }
            }

            // ResidenciaFiscalFigura follows NumRegIdTribFigura. When the ID is present it must be
            // present, not 'MEX' and found in c_Pais; otherwise it must be absent.
            if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
            {
                if (ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null || ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value == "MEX" ||
                                                    !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value))
                {
                    msgError += formaMsgError("CP198", string.Format("No existe el atributo TiposFigura:ResidenciaFiscalFigura <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX o no existe el atributo NumRegIdTribFigura <{1}>.", ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value, ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["ResidenciaFiscalFigura"] != null)
                {
                    msgError += formaMsgError("CP198", string.Format("No existe el atributo TiposFigura:ResidenciaFiscalFigura <{0}>, está vacío, no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX o no existe el atributo NumRegIdTribFigura <{1}>.", ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value, ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }

            // PartesTransporte is required for types '02' and '03' and forbidden for every other
            // type. Only its presence is checked.
            if (ndTiposFigura.Attributes["TipoFigura"].Value == "02" || ndTiposFigura.Attributes["TipoFigura"].Value == "03")
            {
                if (ndTiposFigura["cartaporte30:PartesTransporte"] == null)
                {
                    msgError += formaMsgError("CP199", string.Format("No existe el nodo TiposFigura:PartesTransporte <NO EXISTE>, se registro sin información o el valor registrado en el atributo TiposFigura:TipoFigura <{0}> tiene un valor diferente de 02 o 03.", ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura["cartaporte30:PartesTransporte"] != null)
                {
                    msgError += formaMsgError("CP199", string.Format("No existe el nodo TiposFigura:PartesTransporte <EXISTE>, se registro sin información o el valor registrado en el atributo TiposFigura:TipoFigura <{0}> tiene un valor diferente de 02 o 03.", ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }

            foreach (XmlNode ndDomicilio in ndTiposFigura.SelectNodes("./cartaporte30:Domicilio", nms))
            {
                validaNodoFiguraTransporteTiposFiguraDomicilio(ndDomicilio);
            }
        }

        /// <summary>
        /// Same five address checks as for a location, here with codes CP200 to CP204. Pais,
        /// CodigoPostal and Estado must be present.
        /// </summary>
        private void validaNodoFiguraTransporteTiposFiguraDomicilio(XmlNode ndDomicilio)
        {
            validaDomicilioColonia(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["CodigoPostal"].Value, (ndDomicilio.Attributes["Colonia"] == null ? null : ndDomicilio.Attributes["Colonia"].Value), "CP200", "El atributo TiposFigura:Domicilio:Colonia no contiene una clave del catálogo de catCFDI:c_Colonia cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:CodigoPostal, o este está vacío.");
            validaDomicilioLocalidad(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["Estado"].Value, (ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value), "CP201", "El atributo TiposFigura:Domicilio:Localidad no contiene una clave del catálogo de c_Localidad cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, o este está vacío.");
            validaDomicilioMunicipio(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["Estado"].Value, (ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value), "CP202", "El atributo TiposFigura:Domicilio:Municipio no contiene una clave del catálogo de c_Municipio cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, o este está vacío.");
            validaDomicilioEstado(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["Estado"].Value, "CP203", "El atributo TiposFigura:Domicilio:Estado no contiene una clave del catálogo de c_Estado cuando la clave del país es MEX, USA o CAN, o la clave registrada no corresponde con el valor del atributo Domicilio:Pais, o este está vacío.");
            validaDomicilioCodigoPostal(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["CodigoPostal"].Value, ndDomicilio.Attributes["Estado"].Value, (ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value), (ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value), "CP204", "El atributo TiposFigura:Domicilio:CodigoPostal no contiene una clave del catálogo de c_CodigoPostal cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, Domicilio:Municipio y Domicilio:Localidad; o este está vacío.");
        }

        /// <summary>
        /// Checks one customs document against the direction of the goods. TipoDocumento is read
        /// directly, so it must be present. entradaSalidaMerc may be null, in which case neither
        /// the exit rule nor the entry rule matches.
        /// </summary>
        private void validaDocumentacionAduanera(XmlNode ndDocAdu, string entradaSalidaMerc)
        {
            // A type '01' document is not allowed on an exit. The NumPedimento branch below still
            // reports any NumPedimento on such a document.
            if (entradaSalidaMerc == "Salida" && ndDocAdu.Attributes["TipoDocumento"].Value == "01")
            {
                msgError += formaMsgError("CP173", string.Format("El atributo DocumentacionAduanera:TipoDocumento no debe contener el valor 01 - Pedimento cuando se registre el valor Salida en el atributo CartaPorte:EntradaSalidaMerc",""));
            }
            // Only an entry with type '01' requires NumPedimento, which is then parsed by
            // validaPedimento. In every other combination NumPedimento is forbidden.
            if (entradaSalidaMerc == "Entrada" && ndDocAdu.Attributes["TipoDocumento"].Value == "01")
            {
                if (ndDocAdu.Attributes["NumPedimento"] == null)
                {
                    msgError += formaMsgError("CP174", string.Format("El atributo DocumentacionAduanera:NumPedimento no existe, está vacío o no cuenta con la estructura definida", ""));
                }
                if (ndDocAdu.Attributes["NumPedimento"] != null)
                { 
                    validaPedimento(ndDocAdu.Attributes["NumPedimento"].Value);
                }
            }
            else
            {
                if (ndDocAdu.Attributes["NumPedimento"] != null)
                {
                    msgError += formaMsgError("CP174", string.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida (No debe existir)", ndDocAdu.Attributes["NumPedimento"].Value));
                }
            }
            // IdentDocAduanero is the counterpart: required for every type except '01', and
            // forbidden for '01'.
            if (ndDocAdu.Attributes["TipoDocumento"].Value != "01")
            {
                if (ndDocAdu.Attributes["IdentDocAduanero"] == null)
                {
                    msgError += formaMsgError("CP175", string.Format("El atributo DocumentacionAduanera:IdentDocAduanero no debe existir cuando el atributo Mercancia:DocumentacionAduanera:TipoDocumento <{0}> es 01-Pedimento (Debe existir)", ndDocAdu.Attributes["TipoDocumento"].Value));
                }
            }
            else
            {
                if (ndDocAdu.Attributes["IdentDocAduanero"] != null)
                {
                    msgError += formaMsgError("CP175", string.Format("El atributo DocumentacionAduanera:IdentDocAduanero <{0}> no debe existir cuando el atributo Mercancia:DocumentacionAduanera:TipoDocumento <{1}> es 01-Pedimento (No debe existir)", ndDocAdu.Attributes["IdentDocAduanero"].Value, ndDocAdu.Attributes["TipoDocumento"].Value));
                }
            }

            // RFCImpo must appear exactly when NumPedimento does, so in effect it inherits the
            // entry-and-'01' condition.
            if (ndDocAdu.Attributes["NumPedimento"] != null)
            {
                if (ndDocAdu.Attributes["RFCImpo"] == null)
                {
                    msgError += formaMsgError("CP176", string.Format("El valor registrado en el atributo RFCImpo no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o es diferente a XAXX010101000 o XEXX010101000 (Debe existir)", ""));
                }
            }
            else
            {
                if (ndDocAdu.Attributes["RFCImpo"] != null)
                {
                    msgError += formaMsgError("CP176", string.Format("El valor registrado en el atributo RFCImpo <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT (l_RFC), está vacío o es diferente a XAXX010101000 o XEXX010101000 (No debe existir)", ndDocAdu.Attributes["RFCImpo"].Value));
                }
            }
        }

        /// <summary>
        /// Reads fixed character positions from the pedimento text and validates each part against
        /// the catalogs. The text must be at least 21 characters long, otherwise Substring throws
        /// and the exception leaves the whole validation.
        /// </summary>
        private void validaPedimento(string numPedimento)
        {
            // A null or empty value gets one CP174 and no further parsing.
            if (string.IsNullOrEmpty(numPedimento))
            {
                msgError += formaMsgError("CP174", string.Format("El atributo DocumentacionAduanera:NumPedimento no existe, está vacío o no cuenta con la estructura definida. (NO ESPECIFICADO)", ""));
                return;
            }

            // Characters 0-1 become pedAnio, 4-5 pedAduana, 8-11 pedPatente and 15-20
            // pedConsecutivo, and the characters between them are not examined. Example: for 'YY
            // AA  PPPP  XNNNNNN', the parts are 'YY', 'AA', 'PPPP' and 'NNNNNN', and the 'X' at
            // position 14 is skipped.
            string pedAnio = numPedimento.Substring(0, 2);
            string pedAduana = numPedimento.Substring(4, 2);
            string pedPatente = numPedimento.Substring(8, 4);
            string pedConsecutivo = numPedimento.Substring(15, 6);

            // Current two-digit year from the system clock, so the outcome of the year check
            // depends on when the validation runs.
            Int16 maxAñoActual = Convert.ToInt16(DateTime.Now.ToString("yy"));
            Int16 minAñoActual = Convert.ToInt16(DateTime.Now.AddYears(-10).ToString("yy"));
            Int32 maxConsecutivo = 0;

            // pedAnio must be numeric, otherwise Convert.ToInt16 throws a FormatException.
            if (Convert.ToInt16(pedAnio) > maxAñoActual)
            {
                msgError += formaMsgError("CP174", string.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (AÑO)", numPedimento));
            }

            // Office and patent are each looked up in their own catalog, so both can be reported
            // for the same pedimento.
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catAduana, pedAduana))
            {
                msgError += formaMsgError("CP174", string.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (ADUANA)", numPedimento));
            }

            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catPatenteAduanal, pedPatente))
            {
                msgError += formaMsgError("CP174", string.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (PATENTE)", numPedimento));
            }

            // Asks for the highest consecutive for the office, the patent and the year with '20'
            // in front. If the lookup fails, short-circuit evaluation skips the number parse and
            // reports CP174. Otherwise the consecutive must lie between 1 and the returned maximum
            // inclusive. Example: a maximum of 500 accepts '000500' and rejects '000501' and
            // '000000'.
            if (!consultaCatSat.getMaximoConsecutivo_PedimentoAduanal(pedAduana, pedPatente, "20" + pedAnio, ref maxConsecutivo) || 1 > Convert.ToInt32(pedConsecutivo) || Convert.ToInt32(pedConsecutivo) > maxConsecutivo)
            {
                msgError += formaMsgError("CP174", string.Format("El atributo DocumentacionAduanera:NumPedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (CONSECUTIVO)", numPedimento));
            }
        }

        /// <summary>
        /// An empty or missing colonia is accepted for any country. For 'MEX', a given colonia must
        /// belong to the given postal code according to the catalog.
        /// </summary>
        private void validaDomicilioColonia(string pais, string cp, string colonia, string codigoError, string msgCodError)
        {
            if (string.IsNullOrEmpty(colonia))
            {
                return;
            }
            if (pais != "MEX" && string.IsNullOrEmpty(colonia))
            {
                msgError += formaMsgError(codigoError, string.Format(msgCodError + " (Pais <{0}> distinto a <MEX>, se debe registrar Colonia como texto libre)", pais));
            }
            if (pais == "MEX")
            {
                if (string.IsNullOrEmpty(colonia) || !consultaCatSat.existeColoniaEnCodigoPostal(colonia, cp))
                {
                    msgError += formaMsgError(codigoError, string.Format(msgCodError + " (Para Pais <MEX>: No hay correspondencia entre Colonia <{0}> y CodigoPostal <{1}>)", colonia, cp));
                }
            }
        }

        /// <summary>
        /// Localidad is checked only for 'MEX' and only when it is given: it must belong to the
        /// given state in the 4.0 catalog.
        /// </summary>
        private void validaDomicilioLocalidad(string pais, string estado, string localidad, string codError, string msgCodError)
        {
            if (pais != "MEX")
            {
                return;
            }
            if (! string.IsNullOrEmpty(localidad))
            {
                if (!consultaCatSAT40.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX> no se encuentra Localidad <{0}> en Estado <{1}>)", localidad, estado));
                }
            }
        }

        /// <summary>
        /// A missing or empty municipio is accepted. For 'MEX' a given municipio must belong to the
        /// given state; for other countries any text passes.
        /// </summary>
        private void validaDomicilioMunicipio(string pais, string estado, string municipio, string codError, string msgCodError)
        {
            if (string.IsNullOrEmpty(municipio))
            {
                return;
            }
            if (pais != "MEX")
            {
                if (string.IsNullOrEmpty(municipio))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Pais <{0}>, se debe registrar texto libre en Municipio)", pais));
                }
            }
            else
            {
                if (string.IsNullOrEmpty(municipio) || !consultaCatSAT40.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX>, Municipio <{0}> no pertenece a Estado <{1}>)", municipio, estado));
                }
            }
        }

        /// <summary>
        /// 'MEX', 'USA' and 'CAN' require a state key that the catalog lists for that country.
        /// Every other country only needs a non-empty state. Example: Pais 'USA' with a key not
        /// listed for USA adds '(Para el País &lt;USA&gt; no corresponde Estado &lt;key&gt;)'.
        /// </summary>
        private void validaDomicilioEstado(string pais, string estado, string codError, string msgCodError)
        {
            switch (pais)
            {
                case "MEX":
                case "USA":
                case "CAN":
                    if (!consultaCatSAT40.existeCveEstadoAcordeAPais(estado, pais))
                    {
                        msgError += formaMsgError(codError, string.Format(msgCodError + " (Para el País <{0}> no corresponde Estado <{1}>)", pais, estado));
                    }
                    break;
                default:
                    if (string.IsNullOrEmpty(estado))
                    {
                        msgError += formaMsgError(codError, string.Format(msgCodError + " (Estado es nulo o vacío)", ""));
                    }
                    break;
            }
        }

        /// <summary>
        /// Outside 'MEX' only a non-empty postal code is required. For 'MEX' the code must match
        /// state, municipio and localidad together. The two optional values are passed as null when
        /// absent and shown as 'NULO' in the message.
        /// </summary>
        private void validaDomicilioCodigoPostal(string pais, string cp, string estado, string municipio, string localidad, string codError, string msgCodError)
        {
            if (pais != "MEX")
            {
                if (string.IsNullOrEmpty(cp))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Pais <{0}>, CodigoPostal debe tener texto libre)", pais));
                }
            }
            else if (!consultaCatSAT40.existeCpEnEstadoMunicipioyLocalidad(cp, estado, municipio, localidad))
            {
                msgError += formaMsgError(codError, string.Format(msgCodError + " (CodigoPostal <{0}>, Estado <{1}>, Municipio <{2}>, Localidad <{3}>)", cp, estado, (municipio == null ? "NULO" : municipio), (localidad == null ? "NULO" : localidad)));
            }
        }

        /// <summary>
        /// Fills the shared state that all other checks read. TipoDeComprobante must be present on
        /// the root. The four transport flags are set only when CartaPorte is at its expected path;
        /// otherwise they keep their current values, which are false on a new instance.
        /// </summary>
        private void obtenInformacionGeneral()
        {
            XmlNode ndCartaPorte = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte30:CartaPorte", nms);

            TipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            if (ndCartaPorte != null)
            {
                existeAutotransporte = !(ndCartaPorte.SelectSingleNode("./cartaporte30:Mercancias/cartaporte30:Autotransporte",nms)==null);
                existeTransporteFerroviario = !(ndCartaPorte.SelectSingleNode("./cartaporte30:Mercancias/cartaporte30:TransporteFerroviario", nms) == null);
                existeTransporteMaritimo = !(ndCartaPorte.SelectSingleNode("./cartaporte30:Mercancias/cartaporte30:TransporteMaritimo", nms) == null);
                existeTransporteAereo = !(ndCartaPorte.SelectSingleNode("./cartaporte30:Mercancias/cartaporte30:TransporteAereo", nms) == null);
            }
        }

        /// <summary>
        /// Voucher-level checks. They read TipoDeComprobante and the transport flags, so they run
        /// after obtenInformacionGeneral.
        /// </summary>
        private void validaComprobante()
        {
            validaNodoComprobante();
            validaNodoReceptor();
            validaNodoConceptos();
        }

        /// <summary>
        /// Checks root attributes tied to the voucher type. A transfer needs a zero SubTotal, a
        /// zero Total and currency 'XXX'; an income voucher may use any currency except 'XXX'.
        /// Moneda and Total, and SubTotal for 'T', must be present and numeric where they are
        /// parsed.
        /// </summary>
        private void validaNodoComprobante()
        {
            //obtiene propiedades parametro pMoneda del xml
            string MonedaCfdi = xmlCfdi.DocumentElement.Attributes["Moneda"].Value;

            //obtiene propiedades parametro pTotal del xml
            decimal TotalCfdi = Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["Total"].Value);

            //Comprobante:CP1001
            if (xmlCfdi.DocumentElement.Attributes["Version"].Value != "4.0")
            {
                msgError += formaMsgError("CP101", string.Format("El valor registrado en este atributo (Version <{0}>) es diferente a <4.0>", xmlCfdi.DocumentElement.Attributes["Version"].Value));
            }

            //Comprobante:CP1004
            switch (TipoDeComprobante)
            {
                case "T":
                    // Decimal comparison, so '0.00' and '0' both count as zero.
                    if (Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["SubTotal"].Value) != 0)
                    {
                        msgError += formaMsgError("CP102", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de <T> o <I>, o el valor registrado en el atributo Comprobante:Subtotal <{0}> es diferente de cero (para comprobante de tipo Traslado)", xmlCfdi.DocumentElement.Attributes["SubTotal"].Value));
                    }

                    if (MonedaCfdi != "XXX")
                    {
                        msgError += formaMsgError("CP103", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T o el valor registrado en el atributo Comprobante:Moneda <{0}> es diferente de XXX.", MonedaCfdi));
                    }

                    if (TotalCfdi != 0)
                    {
                        msgError += formaMsgError("CP105", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T o I, o el valor registrado en el atributo Comprobante:Total <{0}> es diferente de cero.", TotalCfdi));
                    }
                    break;
                case "I":
                    if (MonedaCfdi == "XXX")
                    {
                        msgError += formaMsgError("CP104", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de I o el valor registrado en el atributo Comprobante:Moneda es igual a <XXX>.",""));
                    }
                    break;
                // Any other type is reported here as CP102, independently of CP999 from
                // validaNodoReceptor and CP114 from validaNodoCartaPorte.
                default:
                    msgError += formaMsgError("CP102", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de <T> o <I>, o el valor registrado en el atributo Comprobante:Subtotal es diferente de cero",TipoDeComprobante));
                    break;
            }
        }

        /// <summary>
        /// For transfers, the receptor and emitter RFC must match exactly, and UsoCFDI must equal
        /// the fixed key for version 4.0. Income vouchers have no receiver rule here. Receptor and
        /// Emisor, each with its Rfc attribute, must exist.
        /// </summary>
        private void validaNodoReceptor()
        {
            XmlNode ndReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string strRfcEmisorCfdi = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;

            //Comprobante:CP:CP:Receptor1001
            switch (TipoDeComprobante)
            {
                case "T":
                    if (ndReceptor.Attributes["Rfc"].Value != strRfcEmisorCfdi)
                    {
                        msgError += formaMsgError("CP107", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T y el valor registrado en el atributo Comprobante:Receptor:Rfc <{0}> es diferente al  registrado en Comprobante:Emisor:Rfc <{1}>.", ndReceptor.Attributes["Rfc"].Value, strRfcEmisorCfdi));
                    }
                    string UsoCFDI = "";//catCFDI:c_UsoCFDI

                    // The expected UsoCFDI is chosen per version. Only 4.0 reaches this point,
                    // because the constructor rejects every other version.
                    switch (versionCFDI)
                    {
                        case versionCFDIType.VERSION_40:
                            UsoCFDI = "S01";
                            break;
                        default:
                            throw new NotImplementedException();
                    }

                    if (ndReceptor.Attributes["UsoCFDI"].Value != UsoCFDI)
                    {
                        msgError += formaMsgError("CP111", string.Format("El valor registrado en el atributo Receptor:UsoCFDI <{0}>, es distinto de <S01 (Sin efectos fiscales)>",ndReceptor.Attributes["UsoCFDI"].Value));
                    }
                    break;
                case "I":
                    //No hay validaciones adicionales para este tipo de comprobante
                    break;
                default:
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado: El valor registrado en TipoDeComprobante <{0}> es diferente de <I> o <T>.",TipoDeComprobante));
                    break;
            }
        }

        /// <summary>
        /// Checks each Concepto's ClaveProdServ against a fixed list of service keys and decides
        /// intermodality from a sub-list. It compares that with the number of transport nodes, then
        /// checks ObjetoImp for each concept. Both lists are rebuilt on every call.
        /// </summary>
        private void validaNodoConceptos()
        {
            //Comprobante:CP:CP:Conceptos:Conceptos1001
            List<string> listClaveProductoServicio = new List<string>();
            // Income vouchers may use only keys from this list, and transfer vouchers none of
            // them. Keys are compared as exact text.
            listClaveProductoServicio.Add("78101500");
            listClaveProductoServicio.Add("78101501");
            listClaveProductoServicio.Add("78101502");
            listClaveProductoServicio.Add("78101503");
            listClaveProductoServicio.Add("78101600");
            listClaveProductoServicio.Add("78101601");
            listClaveProductoServicio.Add("78101602");
            listClaveProductoServicio.Add("78101603");
            listClaveProductoServicio.Add("78101604");
            listClaveProductoServicio.Add("78101700");
            listClaveProductoServicio.Add("78101701");
            listClaveProductoServicio.Add("78101702");
            listClaveProductoServicio.Add("78101703");
            listClaveProductoServicio.Add("78101704");
            listClaveProductoServicio.Add("78101705");
            listClaveProductoServicio.Add("78101706");
            listClaveProductoServicio.Add("78101800");
            listClaveProductoServicio.Add("78101801");
            listClaveProductoServicio.Add("78101802");
            listClaveProductoServicio.Add("78101803");
            listClaveProductoServicio.Add("78101804");
            listClaveProductoServicio.Add("78101806");
            listClaveProductoServicio.Add("78101807");
            listClaveProductoServicio.Add("78101900");
            listClaveProductoServicio.Add("78101901");
            listClaveProductoServicio.Add("78101902");
            listClaveProductoServicio.Add("78101903");
            listClaveProductoServicio.Add("78101904");
            listClaveProductoServicio.Add("78101905");
            listClaveProductoServicio.Add("78102200");
            listClaveProductoServicio.Add("78102201");
            listClaveProductoServicio.Add("78102203");
            listClaveProductoServicio.Add("78102204");
            listClaveProductoServicio.Add("78102205");
            listClaveProductoServicio.Add("78121603");
            listClaveProductoServicio.Add("78141500");
            listClaveProductoServicio.Add("78141501");
            listClaveProductoServicio.Add("84121806");
            listClaveProductoServicio.Add("92121800");
            listClaveProductoServicio.Add("92121801");
            listClaveProductoServicio.Add("92121802");

            List<string> listaClaveProductoMultiTransporte = new List<string>();
            // A concept with one of these keys marks the voucher as intermodal. Every key here is
            // also in the first list.
            listaClaveProductoMultiTransporte.Add("78101900");
            listaClaveProductoMultiTransporte.Add("78101901");
            listaClaveProductoMultiTransporte.Add("78101902");
            listaClaveProductoMultiTransporte.Add("78101903");
            listaClaveProductoMultiTransporte.Add("78101904");

            // Counts the transport nodes present, the same sum that the CvesTransporte rule uses.
            var totalTransporte = (existeTransporteFerroviario ? 1:0) + (existeAutotransporte ? 1 : 0) + (existeTransporteMaritimo ? 1 : 0) + (existeTransporteAereo ? 1 : 0);
            string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms).Attributes["Rfc"].Value;

            // Every Concepto must carry ClaveProdServ. A voucher type other than 'I' or 'T'
            // matches neither case, so its concept keys are not compared with the list.
            foreach (XmlNode ndConcepto in xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
            {
                switch (TipoDeComprobante)
                {
                    case "I":
                        if (!listClaveProductoServicio.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                        {
                            msgError += formaMsgError("CP109", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ <{1}> es diferente de alguna de las claves de servicio requeridas.", TipoDeComprobante, ndConcepto.Attributes["ClaveProdServ"].Value));
                        }
                        break;
                    case "T":
                        if (listClaveProductoServicio.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                        {
                            msgError += formaMsgError("CP109", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ <{1}> es diferente de alguna de las claves de servicio requeridas.", TipoDeComprobante, ndConcepto.Attributes["ClaveProdServ"].Value));
                        }
                        break;
                }

                // One matching concept is enough to mark the whole voucher as intermodal.
                if (listaClaveProductoMultiTransporte.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                {
                    esTransporteIntermodal = true;
                }
            }

            // For income vouchers, intermodal keys need at least two transport nodes and other
            // keys allow at most one. Example: an intermodal key with only Autotransporte gives
            // CP110, and a plain key with road and rail gives CP110 with <2>. For transfers, any
            // intermodal key or two or more nodes gives CP110.
            switch (TipoDeComprobante)
            {
                case "I":
                    if (esTransporteIntermodal)
                    {
                        if (totalTransporte < 2)
                        {
                            msgError += formaMsgError("CP110", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las claves relacionadas con el transporte intermodal o existe un solo nodo de transporte.", TipoDeComprobante));
                        }
                    }
                    else if (totalTransporte >= 2)
                    {
                        msgError += formaMsgError("CP110", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las claves relacionadas con el transporte intermodal o existe un solo nodo de transporte <{1}>.", TipoDeComprobante, totalTransporte));
                    }
                    break;
                case "T":
                    if (esTransporteIntermodal || totalTransporte >= 2)
                    {
                        msgError += formaMsgError("CP110", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las claves relacionadas con el transporte intermodal o existe un solo nodo de transporte <{1}>.", TipoDeComprobante, totalTransporte));
                    }
                    break;
            }

            // Runs for every accepted document. Each Concepto must carry ObjetoImp, which is
            // looked up in c_ObjetoImp.
            if (versionCFDI == versionCFDIType.VERSION_40)
            {
                foreach (XmlNode ndConcepto in xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
                {
                    string strObjetoImp = ndConcepto.Attributes["ObjetoImp"].Value;
                    if (!consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_ObjetoImp, strObjetoImp))
                    {
                        msgError += formaMsgError("CP106", string.Format("El valor del atributo Conceptos:Concepto:ObjetoImp <{0}> no contiene un valor del catálogo catCFDI:c_ObjetoImp, o no contiene un valor", strObjetoImp));
                    }
                    // ObjetoImp '02' also requires an Impuestos child. It is found by its written
                    // name, so the child must use the cfdi prefix.
                    if(strObjetoImp == "02" && ndConcepto["cfdi:Impuestos"]== null)
                    {
                        msgError += formaMsgError("CP106", string.Format("El valor del atributo Conceptos:Concepto:ObjetoImp <{0}> no contiene un valor del catálogo catCFDI:c_ObjetoImp, o no contiene un valor. (El nodo concepto, no contiene el nodo hijo Impuestos)", strObjetoImp));
                    }
                }
            }
        }

        /// <summary>
        /// Counts nodes whose attribute equals the value by ordinal, case-sensitive comparison,
        /// skipping nodes that lack the attribute; an empty list gives 0. Callers only test the
        /// result against zero.
        /// </summary>
        private static int cuentaNodosConAtributo(XmlNodeList nodos, string atributo, string valor)
        {
            int cont = 0;
            foreach (XmlNode nd in nodos)
            {
                if (nd.Attributes[atributo] != null && nd.Attributes[atributo].Value == valor)
                {
                    cont++;
                }
            }
            return cont;
        }

        /// <summary>
        /// Formats one finding as 'code - description' followed by the line break. Example: CP154
        /// with 'text' gives 'CP154 - text' plus the newline, so msgError holds one finding per
        /// line.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            return string.Format("{0} - {1}{2}", codigoError, descripcion, vbCrLf);
        }

        /// <summary>
        /// Rounds to the given number of decimals using the caller's midpoint rule; a negative
        /// precision throws before any rounding. It is used for the rail car tonnage comparison.
        /// </summary>
        private static decimal RedondeaADecimales(decimal value, int precision, System.MidpointRounding pTipoRedondeo)
        {
            if (precision < 0) throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            return Math.Round(value, precision, pTipoRedondeo);
        }

        private static decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            decimal step = (decimal)Math.Pow(10, precision);
            decimal tmp = 0;
            if (precision < 0) throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            try
            {
                if (value != 0)
                {
                    tmp = Math.Truncate(step * value);
                    return tmp / step;
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
