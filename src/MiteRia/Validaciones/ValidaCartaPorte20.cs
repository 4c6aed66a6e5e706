/*
 * Checks a CFDI 3.3 or 4.0 XML document that carries a CartaPorte 2.0 complement against a set of
 * coded rules (CP1xx). Every failed rule is collected as one line of text; validation does not
 * stop at the first failure. The constructor fixes the CFDI version, the XPath prefixes and two
 * catalog data-access objects. The public entry point then reads the shared context (voucher type
 * and which transport nodes exist), checks the Comprobante, Receptor and Conceptos, and walks the
 * complement node by node: CartaPorte, Ubicaciones, Mercancias and FiguraTransporte. All checks
 * share the msgError buffer, the voucher type and the four transport flags, so
 * obtenInformacionGeneral has to run before any of them. Catalog membership is asked of the
 * database through the DAL objects, while sums and counts are taken with XPath or LINQ to XML over
 * the same document.
 */
using ICSharpCode.SharpZipLib.Zip;
using MiteRia.DAL;
using MiteRia.Extensiones;
using MiteRia.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// One instance is bound to one XML document and one connection string.
    /// esComprobanteCartaPorte20_Valido_ReglasSAT can be called on it more than once, and each call
    /// clears msgError first. The transport flags are reassigned only when CartaPorte is found, and
    /// esTransporteIntermodal is only ever set to true, so their values can carry over from an
    /// earlier call on the same instance.
    /// </summary>
    public class ValidaCartaPorte20
    {
        /// <summary>
        /// Separator appended after each message by formaMsgError, so the returned text holds one
        /// rule failure per line. It follows Environment.NewLine, so it is CRLF on Windows and LF
        /// on Unix-like systems.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Version detected from the root Version attribute. It selects the cfdi namespace URI, the
        /// catalog DAL used for address checks and the expected UsoCFDI. Every switch on it throws
        /// NotImplementedException for NO_IDENTIFICADA, but the constructor already throws before
        /// an instance with that value can exist.
        /// </summary>
        private enum versionCFDIType { NO_IDENTIFICADA, VERSION_33, VERSION_40 }
        private versionCFDIType versionCFDI;

        /// <summary>
        /// Accumulates every formatted rule failure during one validation run. An empty or
        /// whitespace-only value at the end means the document passed every rule.
        /// </summary>
        private string msgError = "";
        /// <summary>
        /// Midpoint rule used by RedondeaADecimales for the CP169 tonnes comparison. The
        /// constructor always overwrites this default with the caller's choice.
        /// </summary>
        private MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;

        /// <summary>
        /// The document under validation, used for XmlNode-based XPath selects, indexer lookups and
        /// attribute reads.
        /// </summary>
        XmlDocument xmlCfdi;
        /// <summary>
        /// LINQ to XML form of the same document, used where sums are taken with XPathEvaluate or
        /// with Elements and Sum.
        /// </summary>
        XDocument xDocCfdi;
        /// <summary>
        /// Resolves the cfdi, cartaporte20 and other prefixes used in every XPath expression of
        /// this class.
        /// </summary>
        XmlNamespaceManager nms;

        /// <summary>
        /// Catalog queries used for most catalog rules, and for address checks when the version is
        /// 3.3.
        /// </summary>
        CatalogosBdSat_DAL consultaCatSat;
        /// <summary>
        /// Catalog queries used for the 4.0 address checks and for the c_ObjetoImp lookup.
        /// </summary>
        Catalogos40BdSAT_DAL consultaCatSAT40;

        /// <summary>
        /// Value of the root TipoDeComprobante attribute, set by obtenInformacionGeneral. Rules
        /// branch on "I" and "T", and most report any other value as its own error.
        /// </summary>
        string TipoDeComprobante;
        /// <summary>
        /// Presence of each transport node under Mercancias, set by obtenInformacionGeneral, on
        /// which nearly every complement rule depends. esTransporteIntermodal is set by
        /// validaNodoConceptos when any Concepto carries an intermodal service key.
        /// </summary>
        bool existeAutotransporte, existeTransporteFerroviario, existeTransporteMaritimo, existeTransporteAereo, esTransporteIntermodal;


        /// <summary>
        /// Validates the arguments, sets the thread culture, detects the version, creates both
        /// catalog DALs, keeps the document in DOM and LINQ forms and registers the XPath prefixes.
        /// It throws on null or empty XML, an empty connection string, or a Version other than
        /// "3.3" or "4.0". No validation rule runs here.
        /// </summary>
        public ValidaCartaPorte20(XmlDocument xml, string pCadConex, MidpointRounding pTipoRedondeo)
        {
            TipoDeComprobante = "";
            tipoRedondeo = pTipoRedondeo;
            // The es-MX culture is set before Fecha or any numeric attribute is converted, because
            // Convert.ToDateTime, Convert.ToDecimal and decimal.Parse in this class use the
            // current culture. The change stays on the calling thread after this object is done
            // with it.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);

            msgError = "";
            // InnerXml.Length == 0 catches a document with no content. The connection string is
            // only tested for null or empty, not for whether it connects.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }

            // Only the exact strings "3.3" and "4.0" are accepted. A value such as "4" or " 4.0"
            // falls to the default branch and throws.
            if (xml.DocumentElement.HasAttribute("Version"))
            {

                switch (xml.DocumentElement.Attributes["Version"].Value)
                {
                    case "3.3":
                        versionCFDI = versionCFDIType.VERSION_33;
                        break;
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


            // Both DAL objects get the same connection string and the Fecha value converted under
            // es-MX. Fecha is required at this point, since the attribute is read without a null
            // check.
            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            consultaCatSAT40 = new Catalogos40BdSAT_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));

            xmlCfdi = xml;
            // XDocument.Load over an XmlNodeReader builds a separate LINQ to XML tree from the
            // DOM. Sums taken on this tree, or on nodes obtained through GetXElement, do not see
            // changes made to xml after construction.
            xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));
            // Must follow the assignment of xmlCfdi, because the manager is built on that
            // document's NameTable.
            getXmlNamespaceManager();

        }

        #region Configuracion_inicial
        /// <summary>
        /// Binds the prefixes used in XPath expressions to namespace URIs. XPath matching goes by
        /// URI, so the document may use any prefix for these namespaces. The cfdi URI depends on
        /// the detected version.
        /// </summary>
        private void getXmlNamespaceManager()
        {
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);

            switch (this.versionCFDI)
            {
                case versionCFDIType.VERSION_33:
                    nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/3");
                    break;
                case versionCFDIType.VERSION_40:
                    nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
                    break;
                default:
                    throw new NotImplementedException();
            }
            nms.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");
            nms.AddNamespace("cartaporte20", "http://www.sat.gob.mx/CartaPorte20");
            nms.AddNamespace("terceros", "http://www.sat.gob.mx/terceros");
        }
        #endregion
        #region Implementacion_de_Validaciones

        /// <summary>
        /// Runs the whole validation. It clears the buffer, loads the voucher type and transport
        /// flags, checks the Comprobante-level rules, and then checks the complement. The
        /// concatenated messages are copied to strMsgError, and the result is true only when no
        /// message was added. Exceptions from missing required attributes, unparsable numbers or
        /// catalog access reach the caller instead of becoming messages.
        /// </summary>
        public bool esComprobanteCartaPorte20_Valido_ReglasSAT(ref string strMsgError)
        {
            this.msgError = "";


            // Has to come first, because TipoDeComprobante and the transport flags it sets are
            // read by every later rule.
            obtenInformacionGeneral();

            // Comprobante, Receptor and Conceptos rules run before the complement rules, so their
            // messages appear first in the output.
            validaComprobante();

            validaComplementoCartaPorte20();

            strMsgError = this.msgError;

            // Trim makes a buffer holding only whitespace count as valid. Each message starts with
            // its code, so any real failure makes the result false.
            return string.IsNullOrEmpty(this.msgError.Trim());

        }

        /// <summary>
        /// Node order follows the complement structure. validaNodoCartaPorte returning early on
        /// CP112 does not stop the later nodes, which look up CartaPorte by its absolute path
        /// again and run only when it is found there.
        /// </summary>
        private void validaComplementoCartaPorte20()
        {
            //Se implementaran por nodo
            validaNodoCartaPorte();
            // When CartaPorte is absent or is not a direct child of Complemento, no Ubicaciones,
            // Mercancias or FiguraTransporte rule runs, and only the CartaPorte-level messages
            // remain.
            if (xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte", nms) == null)
            {
                return;
            }
            // The order only affects the output: Ubicaciones messages come before Mercancias
            // messages, and FiguraTransporte messages come last.
            validaNodoUbicaciones();
            validaNodoMercancias();
            validaNodoFiguraTransporte();
        }

        /// <summary>
        /// Applies the CartaPorte-level rules: single placement under Complemento (CP112), allowed
        /// companion complements (CP113), voucher type (CP114), the international-transport
        /// attributes (CP116 to CP121) and the total distance (CP122, CP123). The early return
        /// after CP112 skips every other rule of this node.
        /// </summary>
        private void validaNodoCartaPorte()
        {

            // Collects the prefixes of complements that may not accompany CartaPorte, joined as
            // "a, b, ". The trailing separator is removed before the message is built.
            string strComplementosAdicionales = "";

            //Evaluaciones previas
            XmlNode ndCPHijo = xmlCfdi.DocumentElement.SelectSingleNode("//cartaporte20:CartaPorte", nms);
            // ndCPHijo is the first CartaPorte anywhere in document order, while ndCP is only one
            // that is a direct child of Complemento. cantNds counts every CartaPorte in the
            // document, wherever it sits.
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte", nms);
            int cantNds = xmlCfdi.DocumentElement.SelectNodes("//cartaporte20:CartaPorte", nms).Count;

            // ******************************************************************
            // ***CP112***
            // ******************************************************************
            if (ndCPHijo.ParentNode.Name != "cfdi:Complemento" || cantNds != 1)
            {
                // Placement is judged by the parent's qualified Name, so it must be spelled
                // exactly cfdi:Complemento. The two format arguments add the actual parent name
                // and the count only when that part failed. For example, two correctly placed
                // nodes give an empty placement part and the suffix " <2>".
                msgError += formaMsgError("CP112", string.Format("El nodo  CartaPorte no se registró como nodo hijo del nodo complemento del CFDI{0} " +
                                                                 "o existe más de uno{1}." +
                                                                 "El nodo CartaPorte se debe registrar como un nodo hijo del nodo " +
                                                                 "Complemento en el CFDI. (Esta en: <{0}>)",
                                                                 ndCPHijo.ParentNode.Name == "cfdi:Complemento" ? "" : " (Está en " + ndCPHijo.ParentNode.Name + ")",
                                                                 cantNds == 1 ? "" : " <" + cantNds.ToString() + ">"));
                // Stops this node's checks, because every later rule here reads attributes from
                // ndCP as the single CartaPorte.
                return;
            }



            // ******************************************************************
            // ***CP113***
            // ******************************************************************
            foreach (XmlNode item in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
            {
                // Allowed companions are recognised by prefix alone, not by namespace URI, so a
                // child of Complemento with any other prefix is listed. For example, children with
                // prefixes tfd and abc add "abc, " to the list.
                if (!(item.Prefix == "tfd" ||
                    item.Prefix == "cce11" ||
                    item.Prefix == "pfic" ||
                    item.Prefix == "implocal" ||
                    item.Prefix == "leyendasFisc" ||
                    item.Prefix == "cartaporte20"))
                {
                    strComplementosAdicionales += item.Prefix + ", ";
                }
            }
            // Every child element of any ComplementoConcepto is listed without a prefix test, so
            // any per-concept complement counts as an extra one. SelectNodes returns an empty list
            // rather than null when nothing matches.
            if (xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms) != null)
            {
                foreach (XmlNode item in xmlCfdi.DocumentElement.SelectNodes("//cfdi:ComplementoConcepto/*", nms))
                {
                    strComplementosAdicionales += item.Prefix + ", ";
                }
            }

            if (strComplementosAdicionales != "")
            {
                // Drops the trailing ", " left by the loops, so "abc, xyz, " becomes "abc, xyz".
                strComplementosAdicionales = strComplementosAdicionales.Remove(strComplementosAdicionales.Length - 2);
                msgError += formaMsgError("CP113", string.Format("El complemento registrado de manera adicional <{0}>, no corresponde con los complementos con los cuales puede coexistir.",
                            strComplementosAdicionales));
            }

            // ******************************************************************
            // ***CP114***
            // ******************************************************************
            if (xmlCfdi.DocumentElement.SelectNodes("//cartaporte20:CartaPorte", nms).Count == 1 && (TipoDeComprobante != "I" && TipoDeComprobante != "T"))
            {
                msgError += formaMsgError("CP114", string.Format("El valor registrado en el atributo Comprobante:TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
            }


            // At this point ndCP is always found, since CP112 returned unless the single
            // CartaPorte is a direct child of Complemento.
            if (ndCP != null)
            {
                // EntradaSalidaMerc counts as present only when it exists and is not blank after
                // trimming. CP116 and CP117 both use this flag.
                bool existeEntradaSalida = ndCP.Attributes["EntradaSalidaMerc"] != null && !string.IsNullOrEmpty(ndCP.Attributes["EntradaSalidaMerc"].Value.Trim());


                // ******************************************************************
                // ***CP115***
                // ******************************************************************
                object oSumaDistanciaTotal = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte/cartaporte20:Ubicaciones/cartaporte20:Ubicacion[@TipoUbicacion = 'Destino']/@DistanciaRecorrida)", nms);
                // XPath sum() yields a double and returns 0 when no attribute matches, never null.
                // A non-numeric DistanciaRecorrida makes the sum NaN, which Convert.ToDecimal
                // rejects with an OverflowException.
                decimal sumaDistanciaTotal = oSumaDistanciaTotal == null ? 0 : Convert.ToDecimal(oSumaDistanciaTotal);
                XNamespace cfdiNS;
                // The cfdi namespace for the LINQ to XML lookup is chosen by version, as in
                // getXmlNamespaceManager, because Element matches by full XName, URI included.
                switch (versionCFDI)
                {
                    case versionCFDIType.VERSION_33:
                        cfdiNS = "http://www.sat.gob.mx/cfd/3";
                        break;
                    case versionCFDIType.VERSION_40:
                        cfdiNS = "http://www.sat.gob.mx/cfd/4";
                        break;
                    default:
                        throw new NotImplementedException();
                }
                XNamespace cartaPorteNS = "http://www.sat.gob.mx/CartaPorte20";
                // This exact decimal sum replaces the XPath result and is the value CP123
                // compares. Only Destino locations that carry DistanciaRecorrida are added; for
                // example, Destinos of 120.5 and 80 plus an Origen give 200.5. Each Element step
                // returns null when its node is missing, and the next call on that null throws.
                // decimal.Parse uses the es-MX culture set in the constructor.
                sumaDistanciaTotal = xDocCfdi.Element(cfdiNS + "Comprobante")
                                        .Element(cfdiNS + "Complemento")
                                        .Element(cartaPorteNS + "CartaPorte")
                                        .Element(cartaPorteNS + "Ubicaciones")
                                        .Elements(cartaPorteNS + "Ubicacion")
                                        .Where(nm => (string)nm.Attribute("TipoUbicacion") == "Destino" && nm.Attribute("DistanciaRecorrida") != null)
                                        .Sum(nm => decimal.Parse(nm.Attribute("DistanciaRecorrida").Value));


                // TranspInternac is read without a null check, so it must exist. Only "Sí" with
                // the accent and "No" are recognised; any other spelling is reported as CP999.
                switch (ndCP.Attributes["TranspInternac"].Value)
                {
                    case "Sí":
                        // ******************************************************************
                        // ***CP116***
                        // ******************************************************************
                        if (!existeEntradaSalida)
                        {
                            // Uses the trimmed presence test from above, so an EntradaSalidaMerc
                            // made only of spaces also fails.
                            msgError += formaMsgError("CP116", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <Sí> y " +
                                                                             "no se registra el atributo EntradaSalidaMerc con información.",
                                                                             ""));
                        }

                        // ******************************************************************
                        // ***CP118***
                        // ******************************************************************
                        if (ndCP.Attributes["PaisOrigenDestino"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndCP.Attributes["PaisOrigenDestino"].Value))
                        {
                            // PaisOrigenDestino must exist and be a c_Pais key. The ||
                            // short-circuits, so the catalog is not queried for a missing
                            // attribute, and the message then shows an empty value.
                            msgError += formaMsgError("CP118", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a Sí y el valor registrado en el atributo CartaPorte:PaisOrigenDestino <{0}> no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o no contiene valor alguno.",
                                                                             ndCP.Attributes["PaisOrigenDestino"] != null ? ndCP.Attributes["PaisOrigenDestino"].Value : ""));
                        }

                        // ******************************************************************
                        // ***CP120***
                        // ******************************************************************
                        if (ndCP.Attributes["ViaEntradaSalida"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_CveTransporte, ndCP.Attributes["ViaEntradaSalida"].Value))
                        {
                            // ViaEntradaSalida must exist and be a key of the CveTransporte
                            // catalog. The message shows an empty value when the attribute is
                            // missing.
                            msgError += formaMsgError("CP120", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <Sí> y " +
                                                                             "el valor registrado en el atributo CartaPorte:ViaEntradaSalida <{0}> no " +
                                                                             "corresponde con alguna de las claves del catálogo c_CveTransporte o " +
                                                                             "no se registro valor alguno.",
                                                                             ndCP.Attributes["ViaEntradaSalida"] != null ? ndCP.Attributes["ViaEntradaSalida"].Value : ""));
                        }
                        break;
                    case "No":
                        // ******************************************************************
                        // ***CP117***
                        // ******************************************************************
                        if (existeEntradaSalida)
                        {
                            // existeEntradaSalida is true only for a non-blank value, so an empty
                            // EntradaSalidaMerc passes when TranspInternac is No.
                            msgError += formaMsgError("CP117", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac es igual a <No> y " +
                                                                             "se registra el atributo EntradaSalidaMerc con información <{0}>.",
                                                                             ndCP.Attributes["EntradaSalidaMerc"].Value));
                        }

                        // ******************************************************************
                        // ***CP119***
                        // ******************************************************************
                        if (ndCP.Attributes["PaisOrigenDestino"] != null)
                        {
                            // CP119 and CP121 test presence only, so even an empty
                            // PaisOrigenDestino or ViaEntradaSalida is reported when
                            // TranspInternac is No.
                            msgError += formaMsgError("CP119", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac” es igual a No y se registró información en  " +
                                                                             "el atributo CartaPorte:PaisOrigenDestino <{0}>.",
                                                                             ndCP.Attributes["PaisOrigenDestino"].Value));
                        }

                        // ******************************************************************
                        // ***CP121***
                        // ******************************************************************
                        if (ndCP.Attributes["ViaEntradaSalida"] != null)
                        {
                            msgError += formaMsgError("CP121", string.Format("El valor registrado en el atributo CartaPorte:TranspInternac” es igual a No y se registra el atributo CartaPorte:ViaEntradaSalida con información. <{0}>.",
                                                                                ndCP.Attributes["ViaEntradaSalida"].Value));
                        }
                        break;
                    // "si" or "Si" without the accent also reach this branch, because the switch
                    // compares exact strings.
                    default:
                        // ******************************************************************
                        // ***CP999***
                        // ******************************************************************
                        msgError += formaMsgError("CP999", string.Format("Error no clasificado: Valor no reconocido <{0}> para TranspInternac.", ndCP.Attributes["TranspInternac"].Value));
                        break;
                }


                // ******************************************************************
                // ***CP122***
                // ******************************************************************
                if (existeAutotransporte || existeTransporteFerroviario)
                {
                    // With road or rail transport, TotalDistRec must exist and be non-empty. The
                    // format arguments mark which of the two transport nodes exists.
                    if (ndCP.Attributes["TotalDistRec"] == null || string.IsNullOrEmpty(ndCP.Attributes["TotalDistRec"].Value))
                    {
                        msgError += formaMsgError("CP122", string.Format("No se registro valor alguno en el atributo CartaPorte:TotalDistRec o " +
                                                                         "se registro un nodo diferente a Autotransporte{0} o " +
                                                                         "TransporteFerroviario{1}. (Debe existir atributo TotalDistRec)",
                                                                         existeAutotransporte ? " (EXISTE)" : "",
                                                                         existeTransporteFerroviario ? " (EXISTE)" : ""));
                    }
                }
                else
                {
                    // Without road or rail transport, TotalDistRec must be absent, and even an
                    // empty attribute is reported.
                    if (ndCP.Attributes["TotalDistRec"] != null)
                    {
                        msgError += formaMsgError("CP122", string.Format("No se registro valor alguno en el atributo CartaPorte:TotalDistRec <{0}> o " +
                                                                         "se registro un nodo diferente a Autotransporte{1} o " +
                                                                         "TransporteFerroviario{2}. (No existen nodos, no debe existir atributo TotalDistRec)",
                                                                         ndCP.Attributes["TotalDistRec"].Value,
                                                                         existeAutotransporte ? " (EXISTE)" : "",
                                                                         existeTransporteFerroviario ? " (EXISTE)" : ""));
                    }
                }


                // ******************************************************************
                // ***CP123***
                // ******************************************************************
                if (ndCP.Attributes["TotalDistRec"] != null && sumaDistanciaTotal != Convert.ToDecimal(ndCP.Attributes["TotalDistRec"].Value))
                {
                    // The comparison is between decimals, so trailing zeros do not matter:
                    // TotalDistRec "200.50" equals a sum of 200.5. A non-numeric TotalDistRec
                    // makes Convert.ToDecimal throw, which ends the whole validation with an
                    // exception.
                    msgError += formaMsgError("CP123", string.Format("El valor registrado <{0}> no coincide con la suma de los atributos DistanciaRecorrida <{1}> de los nodos Ubicaciones:Ubicacion.",
                                                                     ndCP.Attributes["TotalDistRec"].Value, sumaDistanciaTotal));
                }
            }
        }

        /// <summary>
        /// Applies the location-count rules for the transport modes present, then runs the
        /// per-location rules on each Ubicacion under Ubicaciones. It relies on CartaPorte being at
        /// the absolute path, which validaComplementoCartaPorte20 checked before calling it.
        /// </summary>
        private void validaNodoUbicaciones()
        {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte", nms);
            // Counts are split by the exact TipoUbicacion text, so a location with any other value
            // counts as neither Origen nor Destino.
            int cantUbicacionOrigen = ndCP.SelectNodes("./cartaporte20:Ubicaciones/cartaporte20:Ubicacion[@TipoUbicacion = 'Origen']", nms).Count;
            int cantUbicacionDestino = ndCP.SelectNodes("./cartaporte20:Ubicaciones/cartaporte20:Ubicacion[@TipoUbicacion = 'Destino']", nms).Count;

            // Counts CantidadTransporta nodes across all Mercancia nodes. A non-zero count makes
            // IDUbicacion mandatory on every location (CP127), and zero forbids it.
            int cant_Cantidad_Mercancia = ndCP.SelectNodes("./cartaporte20:Mercancias/cartaporte20:Mercancia/cartaporte20:CantidadTransporta", nms).Count;


            // ******************************************************************
            // ***CP124***
            // ******************************************************************
            // ******************************************************************
            // ***CP125***
            // ******************************************************************
            if (existeTransporteFerroviario)
            {
                // Rail transport needs at least one Origen location.
                if (cantUbicacionOrigen == 0)
                {
                    msgError += formaMsgError("CP124", string.Format("No existe el nodo Ubicaciones:Ubicacion con el atributo Ubicaciones:Ubicacion:TipoUbicacion que " +
                                                                     "contenga el valor Origen. (TransporteFerroviario)",
                                                                     ""));
                }
                // Rail transport is checked for at least five Destino locations. For example, four
                // Destinos produce the message with <4>.
                if (cantUbicacionDestino < 5)
                {
                    msgError += formaMsgError("CP125", string.Format("No se registraron los 5 nodos Ubicaciones:Ubicacion donde el atributo " +
                                                                     "Ubicaciones:Ubicacion:TipoUbicacion contenga el valor Destino (Existen <{0}>). (TransporteFerroviario)",
                                                                     cantUbicacionDestino));
                }
            }


            // ******************************************************************
            // ***CP126***
            // ******************************************************************
            if (existeAutotransporte || existeTransporteMaritimo || existeTransporteAereo)
            {
                // Road, sea or air transport needs at least one Origen and one Destino. A document
                // with both rail and road gets the rail rules and this rule applied together.
                if (cantUbicacionOrigen < 1 || cantUbicacionDestino < 1)
                {
                    msgError += formaMsgError("CP126", string.Format("El número de nodos de Ubicaciones:Ubicacion es " +
                                                                     "menor a 2, o no existe al menos un atributo “Ubicaciones:Ubicacion:TipoUbicacion” " +
                                                                     "con el valor Origen <{0}> y Destino <{1}>, " +
                                                                     "respectivamente. ",
                                                                     cantUbicacionOrigen,
                                                                     cantUbicacionDestino));
                }
            }


            // Every Ubicacion is checked, including any whose TipoUbicacion is neither Origen nor
            // Destino.
            foreach (XmlNode item in ndCP.SelectNodes("./cartaporte20:Ubicaciones/cartaporte20:Ubicacion", nms))
            {
                validaNodoUbicacionesUbicacion(item, cant_Cantidad_Mercancia);
            }
        }
        /// <summary>
        /// Checks one location. It covers IDUbicacion against the presence of CantidadTransporta
        /// (CP127), foreign tax id and residence (CP129, CP130), station attributes by transport
        /// mode (CP131 to CP136), DistanciaRecorrida (CP137) and the address (CP138 onward). Each
        /// rule appends its own message, so one location can add several.
        /// </summary>
        private void validaNodoUbicacionesUbicacion(XmlNode ndUbicacion, int cantMercanciasMercanciaCantidadTransporta)
        {

            // ******************************************************************
            // ***CP127***
            // ******************************************************************
            if (cantMercanciasMercanciaCantidadTransporta > 0)
            {
                // With CantidadTransporta present, IDUbicacion must exist and be non-empty, so the
                // IDOrigen and IDDestino references can be matched in
                // validaNodoMercanciasMercanciaCantidadTransporta.
                if (ndUbicacion.Attributes["IDUbicacion"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["IDUbicacion"].Value))
                {
                    msgError += formaMsgError("CP127", string.Format("No existe el atributo Ubicacion:IDUbicacion o esta vacío, y  se registro el nodo " +
                                                                     "Mercancias:Mercancia:CantidadTransporta.", ""));
                }

            }
            else
            {
                // Without any CantidadTransporta, IDUbicacion must be absent. Presence alone
                // triggers the message, even with an empty value.
                if (ndUbicacion.Attributes["IDUbicacion"] != null)
                {
                    msgError += formaMsgError("CP127", string.Format("No existe el atributo Ubicacion:IDUbicacion o esta vacío, y  se registro el nodo Mercancias:Mercancia:" +
                                                                     "CantidadTransporta.(NO EXISTE Mercancias:Mercancia:CantidadTransporta, IDUbicacion <{0}>)", ndUbicacion.Attributes["IDUbicacion"].Value));
                }
            }





            // ******************************************************************
            // ***CP129***
            // ******************************************************************
            //Tema de rfc genericos 
            if (ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value == "XEXX010101000")
            {
                // Reached when RFCRemitenteDestinatario equals the literal in the condition above,
                // compared exactly. RFCRemitenteDestinatario is read without a null check, so it
                // must be present on every Ubicacion. In this case NumRegIdTrib must be non-empty.
                if (ndUbicacion.Attributes["NumRegIdTrib"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["NumRegIdTrib"].Value))
                {
                    msgError += formaMsgError("CP129", string.Format("No se registró el atributo Ubicacion:RFCRemitenteDestinatario <{0}> o no contiene un valor. (NumRegIdTrib DEBE EXISTIR)",
                                                    ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value));
                }
            }
            else
            {
                // For any other RFC value, NumRegIdTrib must be absent.
                if (ndUbicacion.Attributes["NumRegIdTrib"] != null)
                {
                    msgError += formaMsgError("CP129", string.Format("No se registró el atributo Ubicacion:RFCRemitenteDestinatario <{0}> o no contiene un valor. (NumRegIdTrib <{1}> NO DEBE EXISTIR)",
                                            ndUbicacion.Attributes["RFCRemitenteDestinatario"].Value, ndUbicacion.Attributes["NumRegIdTrib"].Value));
                }
            }



            // ******************************************************************
            // ***CP130***
            // ******************************************************************
            if (ndUbicacion.Attributes["NumRegIdTrib"] != null)
            {
                // With NumRegIdTrib, ResidenciaFiscal must exist, differ from "MEX" and be a
                // c_Pais key. The tests run in that order, so the catalog is queried only for a
                // present, non-MEX value.
                if (ndUbicacion.Attributes["ResidenciaFiscal"] == null || ndUbicacion.Attributes["ResidenciaFiscal"].Value == "MEX" || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndUbicacion.Attributes["ResidenciaFiscal"].Value))
                {
                    msgError += formaMsgError("CP130", string.Format("No existe información en el atributo Ubicacion:NumRegIdTrib, la clave registrada en el atributo " +
                                                                     "Ubicacion:ResidenciaFiscal <{0}> no existe en el catálogo c_Pais o el valor registrado es igual a MEX.",
                                                                     ndUbicacion.Attributes["ResidenciaFiscal"] != null ? ndUbicacion.Attributes["ResidenciaFiscal"].Value : ""));
                }

            }
            else
            {
                // Without NumRegIdTrib, ResidenciaFiscal must be absent.
                if (ndUbicacion.Attributes["ResidenciaFiscal"] != null)
                {
                    msgError += formaMsgError("CP130", string.Format("No existe información en el atributo Ubicacion:NumRegIdTrib (NO EXISTE), la clave registrada en el atributo " +
                                                                   "Ubicacion:ResidenciaFiscal <{0}> no existe en el catálogo c_Pais o el valor registrado es igual a MEX.",
                                                                   ndUbicacion.Attributes["ResidenciaFiscal"].Value));
                }

            }




            // ******************************************************************
            // ***CP131***
            // ******************************************************************
            if (existeAutotransporte)
            {
                // Road transport forbids NumEstacion. This rule fires whenever Autotransporte
                // exists, even when another mode exists too.
                if (ndUbicacion.Attributes["NumEstacion"] != null)
                {
                    msgError += formaMsgError("CP131", string.Format("No debe existir información en el atributo Ubicacion:NumEstacion <{0}>, siempre que se registre" +
                                                                     " el nodo Mercancias:Autotransporte.",
                                                                     ndUbicacion.Attributes["NumEstacion"].Value));
                }

            }
            else
            {
                // Without Autotransporte every location needs NumEstacion, and this case is
                // appended under the CP999 code rather than CP131.
                if (ndUbicacion.Attributes["NumEstacion"] == null)
                {
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado:  Para tipos de transporte distintos de Autotransporte, se debe incluir el atributo Ubicacion:NumEstacion.",
                                    ""));
                }
            }


            // ******************************************************************
            // ***CP132***
            // ******************************************************************
            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // The station lookup runs only for air, rail or sea. With road transport alone, a
                // present NumEstacion was already reported above and is not looked up.
                if (existeTransporteAereo || existeTransporteFerroviario || existeTransporteMaritimo)
                {
                    // The station catalog gives the transport key that owns the station. An empty
                    // or null result means the station is not known to the catalog.
                    string cveTransporte = consultaCatSat.CP10_c_Estaciones_getClaveTransporteByCveIdentificacion(ndUbicacion.Attributes["NumEstacion"].Value);
                    if (string.IsNullOrEmpty(cveTransporte))
                    {
                        msgError += formaMsgError("CP132", string.Format("El valor registrado en el atributo Ubicacion:NumEstacion <{0}> contiene un valor no " +
                                                                         "permitido o el valor registrado no corresponde con alguna de las claves 02,03 o 04. (Clave transporte <{1}>)",
                                                                         ndUbicacion.Attributes["NumEstacion"].Value, cveTransporte));
                    }
                    else
                    {
                        bool lineaCorrecta = false;
                        // The key must match a transport node present in this document; for
                        // example, a station keyed "04" passes only when TransporteFerroviario
                        // exists. Any key other than "02", "03" or "04" throws
                        // NotImplementedException, which aborts the whole validation instead of
                        // adding a message.
                        switch (cveTransporte)
                        {
                            case "02": //Maritimo
                                if (existeTransporteMaritimo)
                                    lineaCorrecta = true;
                                break;
                            case "03": //Aereo
                                if (existeTransporteAereo)
                                    lineaCorrecta = true;
                                break;
                            case "04": //Ferroviario
                                if (existeTransporteFerroviario)
                                    lineaCorrecta = true;
                                break;
                            default:
                                throw new NotImplementedException();
                        }
                        if (!lineaCorrecta)
                        {
                            msgError += formaMsgError("CP132", string.Format("El valor registrado en el atributo Ubicacion:NumEstacion contiene un valor no " +
                                                                 "permitido o el valor registrado no corresponde con alguna de las claves 02,03 o 04. (NumEstacion <{0}> corresponde a Clave de transporte <{1}> que no está incluida en el complemento)",
                                                                 ndUbicacion.Attributes["NumEstacion"].Value, cveTransporte));
                        }
                    }
                }
            }








            // ******************************************************************
            // ***CP133***
            // ******************************************************************
            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // With NumEstacion, NombreEstacion has to exist. An empty value is caught by the
                // comparison below.
                if (ndUbicacion.Attributes["NombreEstacion"] == null)
                {
                    msgError += formaMsgError("CP133", string.Format("El atributo Ubicacion:NombreEstacion no contiene un valor o " +
                                                                     "no corresponde con una clave del catálogo catCartaPorteEstaciones. (DEBE EXISTIR YA QUE NumEstacion EXISTE)",
                                                                     ""));
                }
                else
                {
                    // Expected station name from the catalog for this NumEstacion.
                    string sNombreEstacion = consultaCatSat.CP10_GetNombreEstacion(ndUbicacion.Attributes["NumEstacion"].Value);

                    string strNombreEstacion = ndUbicacion.Attributes["NombreEstacion"].Value;
                    // When the catalog names the station "Extranjera", any other non-empty name
                    // from the document is accepted by copying it into the expected value. A
                    // document value of "Extranjera" in any letter case is left for CP134 to
                    // report.
                    if (sNombreEstacion == "Extranjera" && !string.IsNullOrEmpty(strNombreEstacion) && strNombreEstacion.ToUpper() != "Extranjera".ToUpper())
                    {
                        sNombreEstacion = strNombreEstacion;
                    }
                    // The name comparison is exact and case-sensitive, so a catalog name "Norte"
                    // against a document name "NORTE" fails.
                    if (string.IsNullOrEmpty(strNombreEstacion) || string.IsNullOrEmpty(sNombreEstacion) || strNombreEstacion != sNombreEstacion)
                    {
                        msgError += formaMsgError("CP133", string.Format("El atributo Ubicacion:NombreEstacion no contiene un valor o " +
                                                                     "no corresponde con una clave del catálogo catCartaPorteEstaciones. (NombreEstacion <{0}> debe tener el valor <{1}>)",
                                                                     strNombreEstacion, sNombreEstacion));
                    }


                    // ******************************************************************
                    // ***CP134***
                    // ******************************************************************
                    if (consultaCatSat.CP10_EsNumEstacionExtranjera(ndUbicacion.Attributes["NumEstacion"].Value, ref sNombreEstacion))
                    {
                        // For a foreign station, the literal name Extranjera in any letter case is
                        // rejected. sNombreEstacion here holds whatever the catalog call left in
                        // the ref argument, which may differ from the value used just above.
                        if (strNombreEstacion.ToUpper() == "Extranjera".ToUpper())
                        {
                            msgError += formaMsgError("CP134", string.Format("La descripción <Extranjera> no es un valor valido para el nombre de la estación."));

                        }
                        else if (sNombreEstacion.ToUpper() != "Extranjera".ToUpper())
                        {
                            // When the catalog returned a specific name, the document name must
                            // match it exactly.
                            if (strNombreEstacion != sNombreEstacion)
                            {
                                msgError += formaMsgError("CP134", string.Format("La descripción <{0}> no es un valor valido para el nombre de la estación. (Debe ser <{1}>)",
                                                          strNombreEstacion, sNombreEstacion));
                            }
                        }

                    }
                }
            }
            else
            {

                // Without NumEstacion, NombreEstacion must be absent, and presence alone is
                // reported.
                if (ndUbicacion.Attributes["NombreEstacion"] != null)
                {
                    msgError += formaMsgError("CP133", string.Format("El atributo Ubicacion:NombreEstacion <{0}> no contiene un valor o " +
                                                                     "no corresponde con una clave del catálogo catCartaPorteEstaciones. (NO DEBE EXISTIR YA QUE NumEstacion NO EXISTE)",
                                                                     ndUbicacion.Attributes["NombreEstacion"].Value));
                }

            }

            // ******************************************************************
            // ***CP135***
            // ******************************************************************
            if (existeTransporteMaritimo)
            {
                // With sea transport, each location needs a non-empty NavegacionTrafico.
                if (ndUbicacion.Attributes["NavegacionTrafico"] == null || string.IsNullOrEmpty(ndUbicacion.Attributes["NavegacionTrafico"].Value))
                {
                    msgError += formaMsgError("CP135", string.Format("No se registró información en el atributo Ubicacion:NavegacionTrafico o " +
                                                                     "se registro información en dicho atributo y no existe el nodo " +
                                                                     "Mercancias:TransporteMaritimo. (Existe TransporteMaritimo, NavegacionTrafico debe existir)",
                                                                     ""));
                }
            }
            else
            {
                // Without sea transport, NavegacionTrafico must be absent. The message text is the
                // same in both directions except for the closing note.
                if (ndUbicacion.Attributes["NavegacionTrafico"] != null)
                {
                    msgError += formaMsgError("CP135", string.Format("No se registró información en el atributo Ubicacion:NavegacionTrafico o " +
                                                                     "se registro información en dicho atributo y no existe el nodo " +
                                                                     "Mercancias:TransporteMaritimo. (NO existe TransporteMaritimo, NavegacionTrafico NO debe existir)",
                                                                     ""));
                }

            }





            // ******************************************************************
            // ***CP136***
            // ******************************************************************
            if (ndUbicacion.Attributes["NumEstacion"] != null)
            {
                // Receives the name from the foreign-station lookup; only the boolean result of
                // that call is used here.
                string sNombreExtranjera = "";
                if (consultaCatSat.CP10_EsNumEstacionExtranjera(ndUbicacion.Attributes["NumEstacion"].Value, ref sNombreExtranjera))
                {
                    // A foreign station must not carry TipoEstacion, whatever the transport mode.
                    if (ndUbicacion.Attributes["TipoEstacion"] != null)
                    {
                        msgError += formaMsgError("CP136", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o " +
                                                                 "se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o" +
                                                                 " el valor registrado en el atributo Ubicacion:NumEstacion <{0}>, corresponde a una estación extranjera. " +
                                                                 "(TipoEstacion <{1}> NO DEBE EXISTIR)",
                                                                 ndUbicacion.Attributes["NumEstacion"].Value, ndUbicacion.Attributes["TipoEstacion"].Value));
                    }
                }
                else
                {
                    // For a domestic station under rail, sea or air, TipoEstacion must exist and
                    // be a c_TipoEstacion key.
                    if (existeTransporteFerroviario || existeTransporteMaritimo || existeTransporteAereo)
                    {

                        if (ndUbicacion.Attributes["TipoEstacion"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEstacion, ndUbicacion.Attributes["TipoEstacion"].Value))
                        {
                            msgError += formaMsgError("CP136", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion{0} o no corresponde con el catálogo c_TipoEstacion, o " +
                                                                "se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o " +
                                                                "el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera.",
                                                                ndUbicacion.Attributes["TipoEstacion"] == null ? " (NO EXISTE)" : string.Format(" <{0}>", ndUbicacion.Attributes["TipoEstacion"].Value)));
                        }
                    }

                    // For a domestic station with road transport, TipoEstacion must be absent.
                    // With road plus another mode, both this rule and the previous one can fire
                    // for the same location.
                    if (existeAutotransporte)
                    {
                        if (ndUbicacion.Attributes["TipoEstacion"] != null)
                        {
                            msgError += formaMsgError("CP136", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o " +
                                                                 "se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o" +
                                                                 " el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera. " +
                                                                 "(TipoEstacion <{0}> NO DEBE EXISTIR YA QUE AUTOTRANSPORTE EXISTE)",
                                                                 ndUbicacion.Attributes["TipoEstacion"].Value));
                        }

                    }
                }
            }
            else
            {
                // Without NumEstacion, TipoEstacion must also be absent.
                if (ndUbicacion.Attributes["TipoEstacion"] != null)
                {
                    msgError += formaMsgError("CP136", string.Format("No se registro una clave en el atributo Ubicacion:TipoEstacion o no corresponde con el catálogo c_TipoEstacion, o " +
                                            "se registró el nodo Mercancias:Autotransporte y este atributo Ubicacion:TipoEstacion no debe existir, o" +
                                            " el valor registrado en el atributo Ubicacion:NumEstacion, corresponde a una estación extranjera. " +
                                            "(TipoEstacion <{0}> NO DEBE EXISTIR)",
                                            ndUbicacion.Attributes["TipoEstacion"].Value));

                }
            }
            // ******************************************************************
            // ***CP137***
            // ******************************************************************
            if (existeAutotransporte || existeTransporteFerroviario)
            {
                // For road or rail, DistanciaRecorrida is required on Destino and forbidden on any
                // other TipoUbicacion. TipoUbicacion is read without a null check.
                if (ndUbicacion.Attributes["TipoUbicacion"].Value == "Destino")
                {
                    if (ndUbicacion.Attributes["DistanciaRecorrida"] == null)
                    {
                        msgError += formaMsgError("CP137", string.Format("No existe el atributo Ubicacion:DistanciaRecorrida <NO EXISTE> o no contiene valor, o" +
                                                                         " se registro dicho atributo cuando no existe el nodo Mercancias:Autotransporte" +
                                                                         " <{0}> o Mercancias:TransporteFerroviario <{1}>, o el atributo Ubicación:TipoUbicacion" +
                                                                         " <{2}> contiene el valor Origen. (DEBE EXISTIR)",
                                                                         existeAutotransporte ? "EXISTE" : "NO EXISTE", existeTransporteFerroviario ? "EXISTE" : "NO EXISTE",
                                                                         ndUbicacion.Attributes["TipoUbicacion"].Value));

                    }

                }
                else
                {
                    // An Origen, or any other non-Destino location, carrying DistanciaRecorrida is
                    // reported. These are the same locations the distance sum in
                    // validaNodoCartaPorte leaves out.
                    if (ndUbicacion.Attributes["DistanciaRecorrida"] != null)
                    {
                        msgError += formaMsgError("CP137", string.Format("No existe el atributo Ubicacion:DistanciaRecorrida <{0}> o no contiene valor, o" +
                                                                         " se registro dicho atributo cuando no existe el nodo Mercancias:Autotransporte" +
                                                                         " <{2}> o Mercancias:TransporteFerroviario <{3}>, o el atributo Ubicación:TipoUbicacion" +
                                                                         " <{1}> contiene el valor Origen. (NO DEBE EXISTIR)",
                                                                         ndUbicacion.Attributes["DistanciaRecorrida"].Value, ndUbicacion.Attributes["TipoUbicacion"].Value,
                                                                         existeAutotransporte ? "EXISTE" : "NO EXISTE", existeTransporteFerroviario ? "EXISTE" : "NO EXISTE"));
                    }

                }
            }
            else
            {

                // Without road or rail transport, DistanciaRecorrida must not appear on any
                // location.
                if (ndUbicacion.Attributes["DistanciaRecorrida"] != null)
                {
                    msgError += formaMsgError("CP137", string.Format("No existe el atributo Ubicacion:DistanciaRecorrida <{0}> o no contiene valor, o" +
                                                                      " se registro dicho atributo cuando no existe el nodo Mercancias:Autotransporte" +
                                                                      " <{2}> o Mercancias:TransporteFerroviario <{3}>, o el atributo Ubicación:TipoUbicacion" +
                                                                      " <{1}> contiene el valor Origen. (NO DEBE EXISTIR)",
                                                                      ndUbicacion.Attributes["DistanciaRecorrida"].Value, ndUbicacion.Attributes["TipoUbicacion"].Value,
                                                                      existeAutotransporte ? "EXISTE" : "NO EXISTE", existeTransporteFerroviario ? "EXISTE" : "NO EXISTE"));
                }
            }







            // ******************************************************************
            // ***CP138***
            // ******************************************************************
            if (existeTransporteFerroviario && ndUbicacion.Attributes["TipoEstacion"] != null && ndUbicacion.Attributes["TipoEstacion"].Value == "02")
            {
                // The indexer matches a child element by its qualified name, so it finds Domicilio
                // only when the document uses the cartaporte20 prefix; the XPath lookups resolve
                // by namespace instead. Rail transport with TipoEstacion "02" forbids Domicilio.
                if (ndUbicacion["cartaporte20:Domicilio"] != null)
                {
                    msgError += formaMsgError("CP138", string.Format("El nodo Ubicacion:Domicilio no debe existir cuando el valor registrado en el atributo " +
                                                                     "Ubicacion:TipoEstacion sea igual a 02 y exista el nodo Mercancias:TransporteFerroviario.", ""));
                }
            }
            else
            {
                // In every other case, including road, sea and air, each location needs a
                // Domicilio.
                if (ndUbicacion["cartaporte20:Domicilio"] == null)
                {
                    msgError += formaMsgError("CP138", string.Format("El nodo Ubicacion:Domicilio no debe existir cuando el valor registrado en el atributo " +
                                                                      "Ubicacion:TipoEstacion sea igual a 02 y exista el nodo Mercancias:TransporteFerroviario. (DEBE EXISTIR)", ""));
                }
            }







            // ******************************************************************
            // ***CP139***
            // ******************************************************************
            if (ndUbicacion["cartaporte20:Domicilio"] != null)
            {
                // Only a present Domicilio is validated; its absence was already reported above
                // when it was required.
                validaNodoUbicacionesUbicacionDomicilio(ndUbicacion["cartaporte20:Domicilio"]);
            }
        }

        /// <summary>
        /// Runs the five address rules CP139 to CP143 on a location's Domicilio. Pais, CodigoPostal
        /// and Estado are read without null checks and must exist. Colonia, Localidad and Municipio
        /// may be missing and are passed as null. The same helpers check FiguraTransporte
        /// addresses, with different codes and texts.
        /// </summary>
        private void validaNodoUbicacionesUbicacionDomicilio(XmlNode ndDomicilio)
        {
            //***CP139***
            validaDomicilioColonia(ndDomicilio.Attributes["Pais"].Value,
                                   ndDomicilio.Attributes["CodigoPostal"].Value,
                                   ndDomicilio.Attributes["Colonia"] == null ? null : ndDomicilio.Attributes["Colonia"].Value,
                                   "CP139", "El atributo Domicilio:Colonia no contiene una clave del catálogo de catCFDI:c_Colonia cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:CodigoPostal, o este está vacío.");

            // ******************************************************************
            // ***CP140***
            // ******************************************************************
            validaDomicilioLocalidad(ndDomicilio.Attributes["Pais"].Value,
                                     ndDomicilio.Attributes["Estado"].Value, ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                                     "CP140", "El atributo Domicilio:Localidad no contiene una clave del catálogo de c_Localidad cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, o este está vacío.");


            // ******************************************************************
            // ***CP141***
            // ******************************************************************
            validaDomicilioMunicipio(ndDomicilio.Attributes["Pais"].Value,
                                     ndDomicilio.Attributes["Estado"].Value,
                                     ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                                     "CP141", "El atributo Domicilio:Municipio no contiene una clave del catálogo de c_Municipio cuando la clave del país es <MEX> o la clave registrada no corresponde con el atributo Domicilio:Estado, o este está vacío.");


            // ******************************************************************
            // ***CP142***
            // ******************************************************************
            validaDomicilioEstado(ndDomicilio.Attributes["Pais"].Value,
                                  ndDomicilio.Attributes["Estado"].Value,
                                  "CP142", "El atributo Domicilio:Estado no contiene una clave del catálogo de c_Estado cuando la clave del país es MEX, USA o CAN, o la clave registrada no corresponde con el valor del atributo Domicilio:Pais, o este está vacío.");


            // ******************************************************************
            // ***CP143***
            // ******************************************************************
            validaDomicilioCodigoPostal(ndDomicilio.Attributes["Pais"].Value,
                                        ndDomicilio.Attributes["CodigoPostal"].Value,
                                        ndDomicilio.Attributes["Estado"].Value,
                                        ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                                        ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                                        "CP143", "El atributo Domicilio:CodigoPostal no contiene una clave del catálogo de c_CodigoPostal cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, Domicilio:Municipio y Domicilio:Localidad; o este está vacío.");
        }

        /// <summary>
        /// Applies the Mercancias totals (CP144 to CP149), then checks each Mercancia, the
        /// Autotransporte and TransporteAereo nodes, and every rail Carro. The totals are compared
        /// as decimals, so the document values must match the sums exactly.
        /// </summary>
        private void validaNodoMercancias()
        {


            // ndCP is passed on to the Autotransporte check, which counts dangerous goods from it.
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte", nms);
            // Mercancias is dereferenced below without a null check, so a CartaPorte without it
            // ends the validation with an exception.
            XmlNode ndMercancias = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte/cartaporte20:Mercancias", nms);
            // PesoBrutoTotal is required and parsed with the es-MX culture. PesoNetoTotal is
            // optional and becomes null when missing, which CP147 and CP148 then report.
            decimal pesoBrutoTotalMercancias = Convert.ToDecimal(ndMercancias.Attributes["PesoBrutoTotal"].Value);
            decimal? pesoNetoTotalMercancias = ndMercancias.Attributes["PesoNetoTotal"] == null ? (decimal?)null : Convert.ToDecimal(ndMercancias.Attributes["PesoNetoTotal"].Value);



            // ******************************************************************
            // ***CP144***
            // ******************************************************************
            if (ndMercancias["cartaporte20:Mercancia"] == null || (!existeAutotransporte && !existeTransporteMaritimo && !existeTransporteAereo && !existeTransporteFerroviario))
            {
                // Reported when there is no Mercancia, or when none of the four transport nodes
                // exists.
                msgError += formaMsgError("CP144", string.Format("No se registro el nodo Mercancias:Mercancia o no existe alguno de los siguientes " +
                                                                 "nodos: Mercancias:Autortransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo o " +
                                                                 "Mercancias:TransporteFerroviario; o dicho nodos están vacíos. (No contiene nodos indicados)", ""));
            }



            // ******************************************************************
            // ***CP145***
            // ******************************************************************
            if (existeTransporteAereo || existeTransporteFerroviario || existeAutotransporte)
            {
                // Namespace for the LINQ to XML path, chosen by version as in
                // validaNodoCartaPorte.
                XNamespace cfdiNS;
                switch (versionCFDI)
                {
                    case versionCFDIType.VERSION_33:
                        cfdiNS = "http://www.sat.gob.mx/cfd/3";
                        break;
                    case versionCFDIType.VERSION_40:
                        cfdiNS = "http://www.sat.gob.mx/cfd/4";
                        break;
                    default:
                        throw new NotImplementedException();
                }
                XNamespace cartaPorteNS = "http://www.sat.gob.mx/CartaPorte20";

                // Sum of PesoEnKg over every Mercancia, parsed exactly as decimal; a missing
                // PesoEnKg makes the Value read throw. For example, weights of 1000.5 and 249.5
                // require PesoBrutoTotal 1250.
                decimal sum_PesoBruto = xDocCfdi.Element(cfdiNS + "Comprobante")
                                                .Element(cfdiNS + "Complemento")
                                                .Element(cartaPorteNS + "CartaPorte")
                                                .Element(cartaPorteNS + "Mercancias")
                                                .Elements(cartaPorteNS + "Mercancia")
                                                .Sum(nm => decimal.Parse(nm.Attribute("PesoEnKg").Value));

                // This rule applies to air, rail or road. With sea transport also present, CP146
                // compares the same total with another sum, so both must hold.
                if (pesoBrutoTotalMercancias != sum_PesoBruto)
                {
                    msgError += formaMsgError("CP145", string.Format("El atributo Mercancias:PesoBrutoTotal <{0}> no existe o el valor de este atributo no " +
                                                                     "corresponde a la suma de los atributos Mercancias:Mercancia:PesoEnKg <{1}>.",
                                                                     pesoBrutoTotalMercancias, sum_PesoBruto));
                }
            }



            // ******************************************************************
            // ***CP146***
            // ******************************************************************
            if (existeTransporteMaritimo)
            {
                // Sums PesoBruto of every DetalleMercancia under each Mercancia. XPath sum returns
                // a double, and 0 when there are none; that double is then converted to decimal
                // for the comparison.
                object oSumaPesoBruto = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte20:Mercancia/cartaporte20:DetalleMercancia/@PesoBruto)", nms);
                decimal sumaPesoBruto = oSumaPesoBruto == null ? 0 : Convert.ToDecimal(oSumaPesoBruto);

                if (pesoBrutoTotalMercancias != sumaPesoBruto)
                {
                    msgError += formaMsgError("CP146", string.Format("El atributo Mercancias:PesoBrutoTotal <{0}> no existe o el valor de este atributo no " +
                                                                       "corresponde a la suma de los atributos :DetalleMercancia:PesoBruto <{1}> por cada nodo Mercancias:Mercancia registrado.",
                                                                       pesoBrutoTotalMercancias, sumaPesoBruto));
                }
            }



            // ******************************************************************
            // ***CP147***
            // ******************************************************************
            if (existeTransporteMaritimo)
            {
                // PesoNetoTotal must be present and equal to the sum of DetalleMercancia PesoNeto,
                // taken the same way as the gross sum above.
                object oSumaPesoBruto = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte20:Mercancia/cartaporte20:DetalleMercancia/@PesoNeto)", nms);
                decimal sumaPesoNeto = oSumaPesoBruto == null ? 0 : Convert.ToDecimal(oSumaPesoBruto);

                // A missing PesoNetoTotal is reported with the text NO ESPECIFICADO.
                if (!pesoNetoTotalMercancias.HasValue || pesoNetoTotalMercancias.Value != sumaPesoNeto)
                {
                    msgError += formaMsgError("CP147", string.Format("El atributo Mercancias:PesoNetoTotal <{0}> no existe o el valor de este atributo no " +
                                                                     "corresponde a la suma de los atributos DetalleMercancia:PesoNeto <{1}> por cada nodo Mercancias:Mercancia registrado.",
                                                                     pesoNetoTotalMercancias.HasValue ? pesoNetoTotalMercancias.Value.ToString() : "NO ESPECIFICADO", sumaPesoNeto));
                }
            }






            // ******************************************************************
            // ***CP148***
            // ******************************************************************
            if (existeTransporteFerroviario)
            {
                // Compares PesoNetoTotal with the sum of ToneladasNetasCarro over all Carro nodes.
                // For example, carros of 12.451 and 8 require PesoNetoTotal 20.451.
                object oSumaToneNetasCarro = ndMercancias.GetXElement().XPathEvaluate("sum(./cartaporte20:TransporteFerroviario/cartaporte20:Carro/@ToneladasNetasCarro)", nms);
                decimal sumaToneNetasCarro = oSumaToneNetasCarro == null ? 0 : Convert.ToDecimal(oSumaToneNetasCarro);


                if (!pesoNetoTotalMercancias.HasValue || pesoNetoTotalMercancias.Value != sumaToneNetasCarro)
                {
                    msgError += formaMsgError("CP148", string.Format("El atributo Mercancias:PesoNetoTotal <{0}> no existe o el valor de este atributo no " +
                                                                     "corresponde a la suma de los atributos Carro:ToneladasNetasCarro <{1}> cuando existe el " +
                                                                     "nodo Mercancias:TransporteFerroviario.",
                                                                     pesoNetoTotalMercancias.HasValue ? pesoNetoTotalMercancias.Value.ToString() : "NO ESPECIFICADO", sumaToneNetasCarro));
                }
            }





            // ******************************************************************
            // ***CP149***
            // ******************************************************************
            if (Convert.ToInt32(ndMercancias.Attributes["NumTotalMercancias"].Value) != ndMercancias.SelectNodes("./cartaporte20:Mercancia", nms).Count)
            {
                // NumTotalMercancias is required and must equal the count of direct Mercancia
                // children. A non-integer text makes Convert.ToInt32 throw.
                msgError += formaMsgError("CP149", string.Format("El valor registrado <{0}> no coincide con el número de elementos Mercancias:Mercancia " +
                                                                 "<{1}> que se registraron en el complemento",
                                                                 ndMercancias.Attributes["NumTotalMercancias"].Value,
                                                                 ndMercancias.SelectNodes("./cartaporte20:Mercancia", nms).Count));
            }



            // Each Mercancia is validated on its own; rules that need totals or locations look
            // them up again.
            foreach (XmlNode ndMercancia in ndMercancias.SelectNodes("./cartaporte20:Mercancia", nms))
            {
                validaNodoMercanciasMercancia(ndMercancia);
            }



            if (existeAutotransporte)
            {
                // Autotransporte is fetched by the indexer's qualified name, while
                // existeAutotransporte came from an XPath lookup by namespace. Both find the node
                // only when the document uses the cartaporte20 prefix.
                validaNodoMercanciasAutotransporte(ndMercancias["cartaporte20:Autotransporte"], ndCP);
            }



            if (existeTransporteAereo)
            {
                // Called only when the air node exists, so ndTransporteAereo is the node found by
                // its qualified name.
                validaNodoMercanciasTransporteAereo(ndMercancias["cartaporte20:TransporteAereo"]);
            }




            if (existeTransporteFerroviario)
            {
                // The Contenedor column for TipoDeServicio is fetched once and shared by all Carro
                // checks. TipoDeServicio is read without a null check.
                string valorContenedorTipoServ = consultaCatSat.CP20_getValorContenedor_cp_c_tipodeservicio(ndMercancias["cartaporte20:TransporteFerroviario"].Attributes["TipoDeServicio"].Value);

                // Every Carro child of TransporteFerroviario goes through CP169 and CP170.
                foreach (XmlNode ndCarro in ndMercancias["cartaporte20:TransporteFerroviario"].SelectNodes("./cartaporte20:Carro", nms))
                {
                    validaNodoMercanciasTransporteFerroviarioCarro(ndCarro, valorContenedorTipoServ);
                }
            }
        }
        /// <summary>
        /// Rules for one Mercancia. It checks the goods key against the conceptos or the catalog,
        /// dangerous material and packaging, value and currency, customs tariff and pedimentos for
        /// international transport, and identification guides. It then checks each
        /// CantidadTransporta and DetalleMercancia. TranspInternac and EntradaSalidaMerc are read
        /// from CartaPorte on each call.
        /// </summary>
        private void validaNodoMercanciasMercancia(XmlNode ndMercancia)
        {


            // CartaPorte supplies TranspInternac, EntradaSalidaMerc, and the locations that
            // CantidadTransporta refers to.
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte", nms);
            int nums_ubicacion_Destino = ndCP.SelectNodes("./cartaporte20:Ubicaciones/cartaporte20:Ubicacion/cartaporte20:Destino", nms).Count;
            // TranspInternac is read without a null check; validaNodoCartaPorte has already read
            // it the same way.
            string transpInternac = ndCP.Attributes["TranspInternac"].Value;
            // Null when EntradaSalidaMerc is missing, so the pedimento rule sees "Entrada" only
            // when it is written exactly.
            string entradaSalidaMerc = ndCP.Attributes["EntradaSalidaMerc"] != null ? ndCP.Attributes["EntradaSalidaMerc"].Value : null;


            // ******************************************************************
            // ***CP999***
            // ******************************************************************
            if (this.TipoDeComprobante == "T" && xmlCfdi.DocumentElement.SelectNodes(string.Format("./cfdi:Conceptos/cfdi:Concepto[@ClaveProdServ = '{0}']", ndMercancia.Attributes["BienesTransp"].Value), nms).Count == 0)
            {
                // For a T voucher, a Concepto whose ClaveProdServ equals BienesTransp has to
                // exist. The key is placed between single quotes in the XPath, and the path is
                // relative to the root element, so it searches the root's Conceptos.
                msgError += formaMsgError("CP999", string.Format("Error no clasificado: La clave registrada en el atributo ClaveProdServ a nivel CFDI no corresponde a la registrada en este atributo <{0}>. ({1})",
                                                                 ndMercancia.Attributes["BienesTransp"] == null ? "" : ndMercancia.Attributes["BienesTransp"].Value,
                                                                 ndMercancia.Attributes["BienesTransp"] == null ? "No se puede omitir" : "No se encontró ClaveProdServ coincidente"));
            }



            // ******************************************************************
            // ***CP150***
            // ******************************************************************
            if (this.TipoDeComprobante == "I" && !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_ClaveProdServCP, ndMercancia.Attributes["BienesTransp"].Value))
            {
                msgError += formaMsgError("CP999", string.Format("El tipo de comprobante es <I> y el atributo Mercancia:BienesTransp <{0}> tiene una clave diferente " +
                                                                 "del catálogo catCartaPorte:c_ClaveProdServCP.", ndMercancia.Attributes["BienesTransp"].Value));
            }

            // Value of the dangerous-material column of c_ClaveProdServCP for BienesTransp,
            // matched below as exact text.
            string materialPeligroso = consultaCatSat.CP10_getValorMaterialPeligroso_c_ClaveProdServCP(ndMercancia.Attributes["BienesTransp"].Value);
            switch (materialPeligroso)
            {
                // "0,1" and "1" both demand the MaterialPeligroso attribute. Only its presence is
                // checked here, not its value.
                case "0,1":
                case "1":
                    if (ndMercancia.Attributes["MaterialPeligroso"] == null)
                    {
                        msgError += formaMsgError("CP150", string.Format("El valor registrado en el atributo Mercancia:MaterialPeligroso <NULO> no es válido o " +
                                                             "el valor registrado en el atributo Mercancias:Mercancia:BienesTransp <{0}> contiene el valor 0 (cero) en la columna " +
                                                             "Material peligroso del catálogo c_ClaveProdServCP. (Requiere especificar valor Mercancia:MaterialPeligroso ya que BienesTransp contiene <{1}> en columna Material peligroso)",
                                                             ndMercancia.Attributes["BienesTransp"].Value, materialPeligroso));
                    }
                    break;
                case "0":
                    // "0" forbids the attribute. Any other result, including null for an unknown
                    // key, gives a CP999 message.
                    if (ndMercancia.Attributes["MaterialPeligroso"] != null)
                    {
                        msgError += formaMsgError("CP150", string.Format("El valor registrado en el atributo Mercancia:MaterialPeligroso <{0}> no es válido o " +
                                                                      "el valor registrado en el atributo Mercancias:Mercancia:BienesTransp <{1}> contiene el valor 0 (cero) en la columna " +
                                                                      "Material peligroso del catálogo c_ClaveProdServCP. (Mercancia:MaterialPeligroso NO DEBE EXISTIR YA QUE BienesTransp NO ES MATERIAL PELIGROSO )",
                                                                      ndMercancia.Attributes["MaterialPeligroso"].Value, ndMercancia.Attributes["BienesTransp"].Value, materialPeligroso));
                    }
                    break;
                default:
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado: No se obtuvo el valor de Material Peligroso para BienesTransp <{0}>.",
                                                                 ndMercancia.Attributes["BienesTransp"].Value));
                    break;
            }




            // ******************************************************************
            // ***CP151***
            // ******************************************************************
            if (ndMercancia.Attributes["MaterialPeligroso"] != null && ndMercancia.Attributes["MaterialPeligroso"].Value == "Sí")
            {
                // Only the exact value "Sí" counts as dangerous, and then CveMaterialPeligroso
                // must be a c_MaterialPeligroso key. "No" or any other text makes the key
                // forbidden.
                if (ndMercancia.Attributes["CveMaterialPeligroso"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_MaterialPeligroso, ndMercancia.Attributes["CveMaterialPeligroso"].Value))
                {
                    msgError += formaMsgError("CP151", string.Format("El valor registrado en el atributo Mercancia:CveMaterialPeligroso <{0}> es diferente a las establecidas " +
                                                                    "en el catálogo catCartaPorte:c_MaterialPeligroso o no existe dicho atributo.",
                                                                    ndMercancia.Attributes["CveMaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["CveMaterialPeligroso"] != null)
                {
                    msgError += formaMsgError("CP151", string.Format("El valor registrado en el atributo Mercancia:CveMaterialPeligroso <{0}> es diferente a las establecidas " +
                                                                     "en el catálogo catCartaPorte:c_MaterialPeligroso o no existe dicho atributo. (NO DEBE EXISTIR DEBIDO A QUE NO ES MATERIAL PELIGROSO)",
                                                                     ndMercancia.Attributes["CveMaterialPeligroso"] == null ? "NO ESPECIFICADO" : ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }




            // ******************************************************************
            // ***CP152***
            // ******************************************************************
            if (ndMercancia.Attributes["CveMaterialPeligroso"] != null)
            {
                // This rule follows the key, not the Sí flag. Any CveMaterialPeligroso, even one
                // reported just above, requires an Embalaje from c_TipoEmbalaje.
                if (ndMercancia.Attributes["Embalaje"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_TipoEmbalaje, ndMercancia.Attributes["Embalaje"].Value))
                {
                    msgError += formaMsgError("CP152", string.Format("El atributo Mercancia:Embalaje <{0}> no existe o el valor registrado no coincide con una " +
                                                                     "clave del catálogo c_TipoEmbalaje o no existe el atributo Mercancias:Mercancia:CveMaterialPeligroso <{1}> para " +
                                                                     "que dicho atributo sea registrado.",
                                                                     ndMercancia.Attributes["Embalaje"] == null ? "NO ESPECIFICADO" : (ndMercancia.Attributes["Embalaje"].Value + " no existe en catálogo"),
                                                                     ndMercancia.Attributes["CveMaterialPeligroso"].Value));
                }
            }
            else
            {
                // Without CveMaterialPeligroso, the Embalaje attribute must be absent.
                if (ndMercancia.Attributes["Embalaje"] != null)
                {
                    msgError += formaMsgError("CP152", string.Format("El atributo Mercancia:Embalaje <{0}> no existe o el valor registrado no coincide con una " +
                                                                     "clave del catálogo c_TipoEmbalaje o no existe el atributo Mercancias:Mercancia:CveMaterialPeligroso <NO EXISTE> para que" +
                                                                     " dicho atributo sea registrado. (El atributo Mercancia:Embalaje no debe existir)",
                                                                     ndMercancia.Attributes["Embalaje"].Value));
                }
            }






            // ******************************************************************
            // ***CP153***
            // ******************************************************************
            if (existeTransporteAereo && ndMercancia.Attributes["ValorMercancia"] == null)
            {
                // Checks presence only, so an empty ValorMercancia passes under air transport.
                msgError += formaMsgError("CP153", string.Format("El atributo Mercancia:ValorMercancia no existe o está vacío. (Requerido para Transporte Aereo)", ""));
            }


            // Moneda must appear exactly when ValorMercancia appears, again tested by presence
            // only.
            if (ndMercancia.Attributes["ValorMercancia"] != null)
            {
                if (ndMercancia.Attributes["Moneda"] == null)
                {
                    msgError += formaMsgError("CP154", string.Format("El atributo Mercancia:Moneda no existe o está vacío, o no existe el atributo Mercancia:ValorMercancia <{0}>. (DEBE EXISTIR)",
                                                                    ndMercancia.Attributes["ValorMercancia"].Value));
                }
            }
            else
            {
                if (ndMercancia.Attributes["Moneda"] != null)
                {
                    msgError += formaMsgError("CP154", string.Format("El atributo Mercancia:Moneda <{0}> no existe o está vacío, o no existe el atributo Mercancia:ValorMercancia <NO EXISTE>. (NO DEBE EXISTIR)",
                                                                    ndMercancia.Attributes["Moneda"].Value));
                }
            }



            // Any TranspInternac value other than "Sí" or "No" is skipped here.
            // validaNodoCartaPorte reports that case as CP999.
            switch (transpInternac)
            {
                // For international transport, FraccionArancelaria must exist and be a
                // c_FraccionArancelaria key.
                case "Sí":
                    // ******************************************************************
                    // ***CP155***
                    // ******************************************************************
                    if (ndMercancia.Attributes["FraccionArancelaria"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_FraccionArancelaria, ndMercancia.Attributes["FraccionArancelaria"].Value))
                    {
                        msgError += formaMsgError("CP155", string.Format("El atributo Mercancia:FraccionArancelaria <{0}> no existe, está vacío, o no contiene " +
                                                                        "alguna de las claves del catálogo catComExt:c_FraccionArancelar o el valor del atributo " +
                                                                        "CartaPorte:TranspInternac <{1}> es diferente de Sí.",
                                                                        ndMercancia.Attributes["FraccionArancelaria"] == null ? "NO EXISTE" : ndMercancia.Attributes["FraccionArancelaria"].Value, transpInternac));
                    }
                    break;
                case "No":
                    // ******************************************************************
                    // ***CP155***
                    // ******************************************************************
                    if (ndMercancia.Attributes["FraccionArancelaria"] != null)
                    {
                        // With TranspInternac No, any FraccionArancelaria is reported, even an
                        // empty one.
                        msgError += formaMsgError("CP155", string.Format("El atributo Mercancia:FraccionArancelaria <{0}> no existe, está vacío, o no contiene " +
                                                                    "alguna de las claves del catálogo catComExt:c_FraccionArancelar o el valor del atributo " +
                                                                    "CartaPorte:TranspInternac <{1}> es diferente de Sí.",
                                                                    ndMercancia.Attributes["FraccionArancelaria"] == null ? "NO EXISTE" : ndMercancia.Attributes["FraccionArancelaria"].Value, transpInternac));
                    }
                    break;
                default:
                    break;
            }



            // The pedimento rule depends on both attributes. Sí with Entrada requires Pedimentos,
            // Sí with any other direction leaves it optional, and anything but Sí forbids it.
            if (transpInternac == "Sí")
            {
                // ******************************************************************
                // ***CP156***
                // ******************************************************************
                if (entradaSalidaMerc == "Entrada" && ndMercancia["cartaporte20:Pedimentos"] == null)
                {
                    msgError += formaMsgError("CP156", string.Format("El nodo Mercancia:Pedimentos <NO EXISTE> no existe o no debe registrarse dado que el " +
                                                                     "valor del atributo CartaPorte:TranspInternac <{0}> es No. (CartaPorte:EntradaSalidaMerc <{1}>)",
                                                                     transpInternac, entradaSalidaMerc));
                }
            }
            else
            {
                // Reached for "No" and for unrecognised TranspInternac values alike.
                if (ndMercancia["cartaporte20:Pedimentos"] != null)
                {
                    msgError += formaMsgError("CP156", string.Format("El nodo Mercancia:Pedimentos <EXISTE> no existe o no debe registrarse dado que el valor " +
                                                                     "del atributo CartaPorte:TranspInternac <{0}> es No.", transpInternac));
                }
            }


            // Each Pedimentos node's Pedimento attribute is validated whether or not the node was
            // allowed above. A node without the attribute makes the Value read throw.
            foreach (XmlNode ndPedimentos in ndMercancia.SelectNodes("./cartaporte20:Pedimentos", nms))
            {
                validaPedimento(ndPedimentos.Attributes["Pedimento"].Value);
            }






            // ******************************************************************
            // ***CP158***
            // ******************************************************************
            if (this.TipoDeComprobante == "T")
            {
                // For T vouchers, the two BienesTransp keys compared here require
                // GuiasIdentificacion, and every other key forbids it.
                if (ndMercancia.Attributes["BienesTransp"].Value == "31181701" || ndMercancia.Attributes["BienesTransp"].Value == "24112700")
                {
                    if (ndMercancia["cartaporte20:GuiasIdentificacion"] == null)
                    {
                        msgError += formaMsgError("CP158", string.Format("No existe el nodo Mercancia:GuiasIdentificacion <NO EXISTE> o se registro este nodo cuando " +
                                                                        "el tipo de comprobante <{0}> es diferente de T o el valor registrado en el atributo " +
                                                                        "Comprobante:ClaveProdServ es distinto de 31181701 y de 24112700 <EXISTEN>.", TipoDeComprobante));
                    }
                }
                else
                {
                    if (ndMercancia["cartaporte20:GuiasIdentificacion"] != null)
                    {
                        msgError += formaMsgError("CP158", string.Format("No existe el nodo Mercancia:GuiasIdentificacion <EXISTE> o se registro este nodo cuando " +
                                                                        "el tipo de comprobante <{0}> es diferente de T o el valor registrado en el atributo " +
                                                                        "Comprobante:ClaveProdServ es distinto de 31181701 y de 24112700 <NO EXISTEN>.", TipoDeComprobante));
                    }
                }
            }
            else
            {
                // For any voucher type other than T, GuiasIdentificacion is never allowed.
                if (ndMercancia["cartaporte20:GuiasIdentificacion"] != null)
                {
                    msgError += formaMsgError("CP158", string.Format("No existe el nodo Mercancia:GuiasIdentificacion <EXISTE> o se registro este nodo cuando " +
                                                                     "el tipo de comprobante <{0}> es diferente de T o el valor registrado en el atributo " +
                                                                     "Comprobante:ClaveProdServ es distinto de 31181701 y de 24112700.", TipoDeComprobante));
                }
            }





            // Each CantidadTransporta gets CartaPorte, so its IDOrigen and IDDestino can be
            // matched against the locations.
            foreach (XmlNode child in ndMercancia.SelectNodes("./cartaporte20:CantidadTransporta", nms))
            {
                validaNodoMercanciasMercanciaCantidadTransporta(child, ndCP);
            }







            // ******************************************************************
            // ***CP162***
            // ******************************************************************
            if (existeTransporteMaritimo)
            {
                // Sea transport requires DetalleMercancia on every Mercancia. The return only ends
                // this Mercancia's checks, and this is already the last rule.
                if (ndMercancia["cartaporte20:DetalleMercancia"] == null)
                {
                    msgError += formaMsgError("CP162", string.Format("No existe el nodo Mercancia:DetalleMercancia, se registro sin información o no existe " +
                                                                     "el nodo Mercancias:TransporteMaritimo. (Existe Mercancias:TransporteMaritimo, DetalleMercancia debe existir)", ""));
                    return;
                }
            }
            else
            {
                // Without sea transport, DetalleMercancia must be absent.
                if (ndMercancia["cartaporte20:DetalleMercancia"] != null)
                {
                    msgError += formaMsgError("CP162", string.Format("No existe el nodo Mercancia:DetalleMercancia, se registro sin información o no existe " +
                                                                     "el nodo Mercancias:TransporteMaritimo. (NO Existe Mercancias:TransporteMaritimo, DetalleMercancia NO debe existir)"));
                }
            }
        }
        /// <summary>
        /// Checks one CantidadTransporta. IDOrigen must name an Origen location and IDDestino a
        /// Destino location (CP159, CP160), and CvesTransporte must be present exactly when more
        /// than one transport node exists (CP161).
        /// </summary>
        private void validaNodoMercanciasMercanciaCantidadTransporta(XmlNode ndCantidadTransporta, XmlNode ndCP)
        {
            // Counts Origen locations whose IDUbicacion equals IDOrigen, with the id placed inside
            // single quotes in the expression. IDOrigen is read without a null check, and a match
            // on a Destino location does not count.
            object oUbicacionOrigen = ndCP.GetXElement().XPathEvaluate(string.Format("count(./cartaporte20:Ubicaciones/cartaporte20:Ubicacion[@TipoUbicacion = 'Origen' and @IDUbicacion = '{0}'])",
                                                                        ndCantidadTransporta.Attributes["IDOrigen"].Value), nms);
            // count() returns a double such as 1.0; it is converted to short and only compared
            // with zero.
            short nOrigenExiste = oUbicacionOrigen == null ? (short)0 : Convert.ToInt16(oUbicacionOrigen);


            object oUbicacionDestino = ndCP.GetXElement().XPathEvaluate(string.Format("count(./cartaporte20:Ubicaciones/cartaporte20:Ubicacion[@TipoUbicacion = 'Destino' and @IDUbicacion = '{0}'])",
                                                                ndCantidadTransporta.Attributes["IDDestino"].Value), nms);
            short nDestinoExiste = oUbicacionDestino == null ? (short)0 : Convert.ToInt16(oUbicacionDestino);


            // Number of transport nodes present, from 0 to 4; for example, Autotransporte plus
            // TransporteFerroviario gives 2.
            int nodosExistentes = (existeTransporteFerroviario ? 1 : 0) + (existeAutotransporte ? 1 : 0) + (existeTransporteMaritimo ? 1 : 0) + (existeTransporteAereo ? 1 : 0);


            // ******************************************************************
            // ***CP159***
            // ******************************************************************
            if (nOrigenExiste == 0)
            {
                msgError += formaMsgError("CP159", string.Format("El atributo CantidadTransporta:IDOrigen <{0}> no existe, está vacío o no coincide con un valor registrado " +
                                                                 "en el atributo Ubicacion:IDUbicacion.", ndCantidadTransporta.Attributes["IDOrigen"].Value));
            }

            // ******************************************************************
            // ***CP160***
            // ******************************************************************
            if (nDestinoExiste == 0)
            {
                msgError += formaMsgError("CP160", string.Format("El atributo CantidadTransporta:IDDestino <{0}> no existe, está vacío o no coincide con un valor " +
                                                                 "registrado en el atributo “Ubicacion:IDUbicacion”.",
                                                                 ndCantidadTransporta.Attributes["IDDestino"].Value));
            }

            // With two or more modes, each CantidadTransporta must carry a catalog CvesTransporte.
            // With at most one mode, CvesTransporte must be absent.
            if (nodosExistentes > 1)
            {
                // ******************************************************************
                // ***CP161***
                // ******************************************************************
                if (ndCantidadTransporta.Attributes["CvesTransporte"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.CP_c_CveTransporte, ndCantidadTransporta.Attributes["CvesTransporte"].Value))
                {
                    msgError += formaMsgError("CP161", string.Format("El atributo CantidadTransporta:CvesTransporte <{0}> no existe, es diferente de alguna de las claves del catálogo catCartaPorte:c_CveTransporte, o no existe más de un " +
                                                                         "nodo Mercancias:Autotransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo, Mercancias:TransporteFerroviario <{1}>.",
                                                                         ndCantidadTransporta.Attributes["CvesTransporte"] == null ? "NO ESPECIFICADO" : ndCantidadTransporta.Attributes["CvesTransporte"].Value, nodosExistentes));
                }
            }
            else
            {
                if (ndCantidadTransporta.Attributes["CvesTransporte"] != null)
                {
                    msgError += formaMsgError("CP161", string.Format("El atributo CantidadTransporta:CvesTransporte <{0}> no existe, es diferente de alguna de las claves del catálogo catCartaPorte:c_CveTransporte, o no existe más de un " +
                                                                     "nodo Mercancias:Autotransporte, Mercancias:TransporteMaritimo, Mercancias:TransporteAereo, Mercancias:TransporteFerroviario <{1}>.",
                                                                     ndCantidadTransporta.Attributes["CvesTransporte"] == null ? "NO ESPECIFICADO" : ndCantidadTransporta.Attributes["CvesTransporte"].Value, nodosExistentes));

                }
            }
        }
        /// <summary>
        /// Autotransporte rules: environmental insurance against dangerous goods (CP163, CP164) and
        /// trailers against the vehicle configuration (CP165). Seguros and IdentificacionVehicular
        /// are dereferenced without null checks and must be present.
        /// </summary>
        private void validaNodoMercanciasAutotransporte(XmlNode ndAutotransporte, XmlNode ndCP)
        {


            // ******************************************************************
            // ***CP163***
            // ******************************************************************
            object oMaterial = ndCP.GetXElement().XPathEvaluate("count(./cartaporte20:Mercancias/cartaporte20:Mercancia[@MaterialPeligroso = 'Sí'])", nms);
            // Counts Mercancia nodes whose MaterialPeligroso is exactly "Sí", across all goods;
            // one such node is enough to require AseguraMedAmbiente.
            short NmaterialPeligroso = oMaterial == null ? (short)0 : Convert.ToInt16(oMaterial);

            bool existenMaterialesPeligrosos = NmaterialPeligroso > 0;

            if (existenMaterialesPeligrosos)
            {
                // With dangerous goods, AseguraMedAmbiente must exist and be non-empty.
                if (ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"] == null || string.IsNullOrEmpty(ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"].Value))
                {
                    msgError += formaMsgError("CP163", string.Format("No existe el atributo Seguros:AseguraMedAmbiente, se registro sin información" +
                                                                 " o el valor del atributo Mercancia:MaterialPeligroso es No. (AseguraMedAmbiente NO EXISTE)", ""));
                }
            }
            else
            {
                // Without dangerous goods, AseguraMedAmbiente must be absent.
                if (ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"] != null)
                {
                    msgError += formaMsgError("CP163", string.Format("No existe el atributo Seguros:AseguraMedAmbiente <{0}>, se registro sin información" +
                                                                 " o el valor del atributo Mercancia:MaterialPeligroso es No. (NO EXISTE MaterialPeligroso <Sí>)",
                                                                 ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"].Value));
                }
            }


            // ******************************************************************
            // ***CP164***
            // ******************************************************************
            if (ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"] != null)
            {
                // PolizaMedAmbiente is tied to AseguraMedAmbiente by presence: both must appear,
                // or neither.
                if (ndAutotransporte["cartaporte20:Seguros"].Attributes["PolizaMedAmbiente"] == null)
                {
                    msgError += formaMsgError("CP164", string.Format("No existe el atributo Seguros:PolizaMedAmbiente <{0}>, se registro sin información o " +
                                                                    "no existe el atributo Seguros:AseguraMedAmbiente <{1}>.",
                                                                    ndAutotransporte["cartaporte20:Seguros"].Attributes["PolizaMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte20:Seguros"].Attributes["PolizaMedAmbiente"].Value,
                                                                    ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"].Value));
                }
            }
            else
            {
                if (ndAutotransporte["cartaporte20:Seguros"].Attributes["PolizaMedAmbiente"] != null)
                {
                    msgError += formaMsgError("CP164", string.Format("No existe el atributo Seguros:PolizaMedAmbiente <{0}>, se registro sin información o " +
                                                                    "no existe el atributo Seguros:AseguraMedAmbiente <{1}>.",
                                                                    ndAutotransporte["cartaporte20:Seguros"].Attributes["PolizaMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte20:Seguros"].Attributes["PolizaMedAmbiente"].Value,
                                                                    ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"] == null ? "NO EXISTE" : ndAutotransporte["cartaporte20:Seguros"].Attributes["AseguraMedAmbiente"].Value));
                }
            }


            // ******************************************************************
            // ***CP165***
            // ******************************************************************
            string strConfVehicularRemolque = consultaCatSat.CP20_getValorRemolque_c_ConfigAutotransporte(ndAutotransporte["cartaporte20:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value);
            // Remolque column of c_ConfigAutotransporte for ConfigVehicular. Case labels are exact
            // text: "0, 1" leaves trailers optional, "0" forbids Remolques, "1" requires them, and
            // any other result, null included, forbids them.
            switch (strConfVehicularRemolque)
            {
                case "0, 1":
                    break;
                case "0":
                    if (ndAutotransporte["cartaporte20:Remolques"] != null)
                    {
                        msgError += formaMsgError("CP165", string.Format("No existe el nodo Autotransporte:Remolques <{0}>, se registro sin información o el valor " +
                                                                        "registrado en el atributo IdentificacionVehicular:ConfigVehicular <{1}> contiene un valor diferente de 0,1 " +
                                                                        "o 1 en la columna Remolque <{2}> del catálogo c_ConfigAutotransporte.",
                                                                        ndAutotransporte["cartaporte20:Remolques"] == null ? "NO EXISTE" : "EXISTE",
                                                                         ndAutotransporte["cartaporte20:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value, strConfVehicularRemolque));
                    }
                    break;
                case "1":
                    if (ndAutotransporte["cartaporte20:Remolques"] == null)
                    {
                        msgError += formaMsgError("CP165", string.Format("No existe el nodo Autotransporte:Remolques <{0}>, se registro sin información o el valor " +
                                                                       "registrado en el atributo IdentificacionVehicular:ConfigVehicular <{1}> contiene un valor diferente de 0,1 " +
                                                                       "o 1 en la columna Remolque <{2}> del catálogo c_ConfigAutotransporte.",
                                                                       ndAutotransporte["cartaporte20:Remolques"] == null ? "NO EXISTE" : "EXISTE",
                                                                         ndAutotransporte["cartaporte20:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value, strConfVehicularRemolque));
                    }
                    break;
                default:
                    if (ndAutotransporte["cartaporte20:Remolques"] != null)
                    {
                        msgError += formaMsgError("CP165", string.Format("No existe el nodo Autotransporte:Remolques <{0}>, se registro sin información o el valor " +
                                                                        "registrado en el atributo IdentificacionVehicular:ConfigVehicular <{1}> contiene un valor diferente de 0,1 " +
                                                                        "o 1 en la columna Remolque <{2}> del catálogo c_ConfigAutotransporte.",
                                                                        ndAutotransporte["cartaporte20:Remolques"] == null ? "NO EXISTE" : "EXISTE",
                                                                         ndAutotransporte["cartaporte20:IdentificacionVehicular"].Attributes["ConfigVehicular"].Value, strConfVehicularRemolque));
                    }
                    break;
            }
        }
        /// <summary>
        /// TransporteAereo rules on the shipper. Exactly one of RFCEmbarcador and
        /// NumRegIdTribEmbarc must be present, and a foreign id requires a non-MEX c_Pais
        /// residence.
        /// </summary>
        private void validaNodoMercanciasTransporteAereo(XmlNode ndTransporteAereo)
        {


            // ******************************************************************
            // ***CP166***
            // ******************************************************************
            if (ndTransporteAereo.Attributes["RFCEmbarcador"] != null)
            {
                // Both attributes present fails CP166. The check is on presence only; the RFC is
                // not looked up in any list.
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
                {
                    msgError += formaMsgError("CP166", string.Format("El valor registrado en el atributo TransporteAereo:RFCEmbarcador <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT " +
                                                                    "(l_RFC), está vacío o ya se registro el atributo TransporteAereo:NumRegIdTribEmbarc <{1}>.",
                                                                    ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                                                                    ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else
            {
                // Neither attribute present also fails CP166.
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] == null)
                {
                    msgError += formaMsgError("CP166", string.Format("El valor registrado en el atributo TransporteAereo:RFCEmbarcador <{0}> no se encuentra en la lista de RFC inscritos no cancelados del SAT " +
                                                                     "(l_RFC), está vacío o ya se registro el atributo TransporteAereo:NumRegIdTribEmbarc <{1}>.",
                                                                     ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                                                                     ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }


            // ******************************************************************
            // ***CP167***
            // ******************************************************************
            if (ndTransporteAereo.Attributes["RFCEmbarcador"] == null)
            {
                // CP167 repeats the same two cases, so a document with both attributes, or with
                // neither, gets both a CP166 and a CP167 message.
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] == null)
                {
                    msgError += formaMsgError("CP167", string.Format("No existe información en el atributo TransporteAereo:NumRegIdTribEmbarc <{1}> o " +
                                                                     "ya se registro el atributo TransporteAereo:RFCEmbarcador <{0}>.",
                                                                     ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                                                                     ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else
            {
                if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
                {
                    msgError += formaMsgError("CP167", string.Format("No existe información en el atributo TransporteAereo:NumRegIdTribEmbarc <{1}> o " +
                                                                     "ya se registro el atributo TransporteAereo:RFCEmbarcador <{0}>.",
                                                                     ndTransporteAereo.Attributes["RFCEmbarcador"] != null ? ndTransporteAereo.Attributes["RFCEmbarcador"].Value : "",
                                                                     ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }





            // ******************************************************************
            // ***CP168***
            // ******************************************************************
            if (ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null)
            {
                // With NumRegIdTribEmbarc, ResidenciaFiscalEmbarc must exist, differ from MEX and
                // be a c_Pais key. Without it, the residence must be absent.
                if (ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] == null || ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value == "MEX" || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value))
                {
                    msgError += formaMsgError("CP168", string.Format("No existe el atributo TransporteAereo:ResidenciaFiscalEmbarc <{0}>, está vacío, " +
                                                                     "no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave " +
                                                                     "registrada es igual a MEX, o no existe el atributo NumregIdTribEmbarc <{1}>.",
                                                                     ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : "",
                                                                     ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
            else
            {
                if (ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null)
                {
                    msgError += formaMsgError("CP168", string.Format("No existe el atributo TransporteAereo:ResidenciaFiscalEmbarc <{0}>, está vacío, " +
                                                                   "no corresponde con alguna de las claves del catálogo catCFDI:c_Pais o la clave " +
                                                                   "registrada es igual a MEX, o no existe el atributo NumregIdTribEmbarc <{1}>.",
                                                                   ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"] != null ? ndTransporteAereo.Attributes["ResidenciaFiscalEmbarc"].Value : "",
                                                                   ndTransporteAereo.Attributes["NumRegIdTribEmbarc"] != null ? ndTransporteAereo.Attributes["NumRegIdTribEmbarc"].Value : ""));
                }
            }
        }
        /// <summary>
        /// Checks one rail Carro: ToneladasNetasCarro against its containers' net weight (CP169),
        /// and the Contenedor node against the service type (CP170).
        /// </summary>
        private void validaNodoMercanciasTransporteFerroviarioCarro(XmlNode ndCarro, string valorContenedorTipoServ)
        {


            if (ndCarro["cartaporte20:Contenedor"] != null)
            {
                // Adds PesoNetoMercancia over all Contenedor children of this Carro; the XPath sum
                // is a double converted to decimal.
                object oSumaPesoNetoMerc = ndCarro.GetXElement().XPathEvaluate("sum(./cartaporte20:Contenedor/@PesoNetoMercancia)", nms);
                decimal sumaPesoNetoMerc = oSumaPesoNetoMerc == null ? 0 : Convert.ToDecimal(oSumaPesoNetoMerc);
                // Kilograms divided by 1000 give tonnes. For example, containers of 7000 and 5450.5
                // kg give 12.4505 t.
                decimal sumaPesoNetoMercToneladas = sumaPesoNetoMerc / 1000;


                // ******************************************************************
                // ***CP169***
                // ******************************************************************
                if (Convert.ToDecimal(ndCarro.Attributes["ToneladasNetasCarro"].Value) != RedondeaADecimales(sumaPesoNetoMercToneladas, 3, tipoRedondeo))
                {
                    // The tonnes are rounded to three decimals with the caller's midpoint rule
                    // before the comparison. 12.4505 becomes 12.451 with AwayFromZero and 12.450
                    // with ToEven, so ToneladasNetasCarro "12.451" passes only under the first.
                    msgError += formaMsgError("CP169", string.Format("No existe el atributo Carro:ToneladasNetasCarro <{0}>, está vacío, o la suma en kilogramos " +
                                                                     "no corresponde a la conversión a toneladas <{1}> de los valores registrados en el atributo " +
                                                                     "Contenedor:PesoNetoMercancia.",
                                                                     ndCarro.Attributes["ToneladasNetasCarro"].Value, RedondeaADecimales(sumaPesoNetoMercToneladas, 3, tipoRedondeo)));
                }
            }
            else
            {
                // Without containers, only the presence and non-emptiness of ToneladasNetasCarro
                // are checked.
                if (ndCarro.Attributes["ToneladasNetasCarro"] == null || string.IsNullOrEmpty(ndCarro.Attributes["ToneladasNetasCarro"].Value))
                {
                    msgError += formaMsgError("CP169", string.Format("No existe el atributo Carro:ToneladasNetasCarro <{0}>, está vacío, o la suma no corresponde " +
                                                                     "con los valores registrados en el atributo Contenedor:PesoNetoMercancia.",
                                                                     ndCarro.Attributes["ToneladasNetasCarro"] == null ? "" : ndCarro.Attributes["ToneladasNetasCarro"].Value));
                }
            }


            // Only the exact value "1" requires a Contenedor; any other value, null included,
            // forbids it.
            switch (valorContenedorTipoServ)
            {
                case "1":
                    // ******************************************************************
                    // ***CP170***
                    // ******************************************************************
                    if (ndCarro["cartaporte20:Contenedor"] == null)
                    {
                        msgError += formaMsgError("CP170", string.Format("No existe el nodo Carro:Contenedor <NO EXISTE>, se registro sin información, o el valor " +
                                                                        "registrado en el atributo Mercancias:TransporteFerroviario:TipoDeServicio contiene un valor " +
                                                                        "diferente de 1 en la columna Contenedor <{0}> del catálogo c_TipoDeServicio.",
                                                                        valorContenedorTipoServ));
                    }
                    break;
                default:
                    // ******************************************************************
                    // ***CP170***
                    // ******************************************************************
                    if (ndCarro["cartaporte20:Contenedor"] != null)
                    {
                        msgError += formaMsgError("CP170", string.Format("No existe el nodo Carro:Contenedor <EXISTE>, se registro sin información, o el valor " +
                                                                       "registrado en el atributo Mercancias:TransporteFerroviario:TipoDeServicio contiene un valor " +
                                                                       "diferente de 1 en la columna Contenedor <{0}> del catálogo c_TipoDeServicio.",
                                                                        valorContenedorTipoServ));
                    }
                    break;
            }
        }
        /// <summary>
        /// FiguraTransporte rules. Road transport requires the node and at least one TiposFigura
        /// with TipoFigura 01, and each child of the node is then checked by
        /// validaNodoFiguraTransporteTiposFigura.
        /// </summary>
        private void validaNodoFiguraTransporte()
        {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte", nms);


            // ******************************************************************
            // ***CP171***
            // ******************************************************************
            if (existeAutotransporte && ndCP["cartaporte20:FiguraTransporte"] == null)
            {
                msgError += formaMsgError("CP171", string.Format("No existe el nodo CartaPorte:FiguraTransporte o se registro sin información.", ""));
            }

            // Without the node there is nothing more to check; for road transport its absence was
            // already reported.
            if (ndCP["cartaporte20:FiguraTransporte"] == null)
            {
                return;
            }


            // ******************************************************************
            // ***CP172***
            // ******************************************************************
            if (existeAutotransporte)
            {
                // Counts TiposFigura with TipoFigura exactly '01', so a figure written as '1' does
                // not count.
                object oFigura = ndCP.GetXElement().XPathEvaluate("count(./cartaporte20:FiguraTransporte/cartaporte20:TiposFigura[@TipoFigura = '01'])", nms);
                short numOperadores = oFigura == null ? (short)0 : Convert.ToInt16(oFigura);

                if (numOperadores == 0)
                {
                    msgError += formaMsgError("CP172", string.Format("No existe el nodo FiguraTransporte:TiposFigura o se registro sin información. (Requerido 1 FiguraTransporte.TiposFigura 01)", ""));
                }
            }


            // ChildNodes passes every child node to the per-figure check, not only TiposFigura
            // elements.
            foreach (XmlNode ndTiposFigura in ndCP["cartaporte20:FiguraTransporte"].ChildNodes)
            {
                validaNodoFiguraTransporteTiposFigura(ndTiposFigura);
            }
        }
        /// <summary>
        /// Rules for one TiposFigura: exactly one of RFCFigura and NumRegIdTribFigura (CP173,
        /// CP175), NumLicencia only for type 01 (CP174), residence for a foreign id (CP176), and
        /// PartesTransporte for types 02 and 03 (CP177). Each Domicilio is checked last.
        /// </summary>
        private void validaNodoFiguraTransporteTiposFigura(XmlNode ndTiposFigura)
        {


            // ******************************************************************
            // ***CP173***
            // ******************************************************************
            if (ndTiposFigura.Attributes["RFCFigura"] == null)
            {
                // Neither identifier present fails CP173.
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null)
                {
                    msgError += formaMsgError("CP173", string.Format("El valor registrado en el atributo TiposFigura:RFCFigura <{0}> no se encuentra en la lista de " +
                                                                    "RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo " +
                                                                    "TiposFigura:NumRegIdTribFigura <{1}>.",
                                                                    ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                                                                    ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }
            else
            {
                // Both present fails CP173 as well. CP175 below repeats the same two cases, so
                // such a figure gets both codes.
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
                {
                    msgError += formaMsgError("CP173", string.Format("El valor registrado en el atributo TiposFigura:RFCFigura <{0}> no se encuentra en la lista de " +
                                                                   "RFC inscritos no cancelados del SAT (l_RFC), está vacío o ya se registro el atributo " +
                                                                   "TiposFigura:NumRegIdTribFigura <{1}>.",
                                                                   ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                                                                    ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }


            // ******************************************************************
            // ***CP174***
            // ******************************************************************
            if (ndTiposFigura.Attributes["TipoFigura"].Value == "01")
            {
                // For TipoFigura 01, NumLicencia must exist and pass
                // ValidaRegex.es_CartaPorte_NumLicencia_Valido. TipoFigura is read without a null
                // check.
                if (ndTiposFigura.Attributes["NumLicencia"] == null || !ValidaRegex.es_CartaPorte_NumLicencia_Valido(ndTiposFigura.Attributes["NumLicencia"].Value))
                {
                    msgError += formaMsgError("CP174", string.Format("No existe el atributo TiposFigura:NumLicencia <{0}>, no cumple con el patrón, o el valor registrado " +
                                                                        "en el atributo TiposFigura:TIpoFigura <{1}> es diferente de 01.",
                                                                        ndTiposFigura.Attributes["NumLicencia"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumLicencia"].Value, ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }
            else
            {
                // For any other type, NumLicencia must be absent.
                if (ndTiposFigura.Attributes["NumLicencia"] != null)
                {
                    msgError += formaMsgError("CP174", string.Format("No existe el atributo TiposFigura:NumLicencia <{0}>, no cumple con el patrón, o el valor registrado " +
                                                                     "en el atributo TiposFigura:TIpoFigura <{1}> es diferente de 01.",
                                                                     ndTiposFigura.Attributes["NumLicencia"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumLicencia"].Value, ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }



            // ******************************************************************
            // ***CP175***
            // ******************************************************************
            if (ndTiposFigura.Attributes["RFCFigura"] == null)
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] == null)
                {
                    msgError += formaMsgError("CP175", string.Format("No existe información en el atributo TiposFigura:NumRegIdTribFigura <{1}> o " +
                                                                     "ya se registro el atributo TiposFigura:RFCFigura <{0}>.",
                                                                      ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                                                                      ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
                {
                    msgError += formaMsgError("CP175", string.Format("No existe información en el atributo TiposFigura:NumRegIdTribFigura <{1}> o " +
                                                                      "ya se registro el atributo TiposFigura:RFCFigura <{0}>.",
                                                                      ndTiposFigura.Attributes["RFCFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["RFCFigura"].Value,
                                                                      ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }




            // ******************************************************************
            // ***CP176***
            // ******************************************************************
            if (ndTiposFigura.Attributes["NumRegIdTribFigura"] != null)
            {
                // With NumRegIdTribFigura, the residence must exist, differ from MEX and be a
                // c_Pais key. Without it, the residence must be absent.
                if (ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null || ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value == "MEX" || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_Pais, ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value))
                {
                    msgError += formaMsgError("CP176", string.Format("No existe el atributo TiposFigura:ResidenciaFiscalFigura <{0}>, está vacío, no corresponde " +
                                                                         "con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX o no " +
                                                                         "existe el atributo NumRegIdTribFigura <{1}>.",
                                                                         ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value,
                                                                         ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura.Attributes["ResidenciaFiscalFigura"] != null)
                {
                    msgError += formaMsgError("CP176", string.Format("No existe el atributo TiposFigura:ResidenciaFiscalFigura <{0}>, está vacío, no corresponde " +
                                                                       "con alguna de las claves del catálogo catCFDI:c_Pais o la clave registrada es igual a MEX o no " +
                                                                       "existe el atributo NumRegIdTribFigura <{1}>.",
                                                                       ndTiposFigura.Attributes["ResidenciaFiscalFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["ResidenciaFiscalFigura"].Value,
                                                                       ndTiposFigura.Attributes["NumRegIdTribFigura"] == null ? "NO EXISTE" : ndTiposFigura.Attributes["NumRegIdTribFigura"].Value));
                }
            }



            // ******************************************************************
            // ***CP177***
            // ******************************************************************
            if (ndTiposFigura.Attributes["TipoFigura"].Value == "02" || ndTiposFigura.Attributes["TipoFigura"].Value == "03")
            {
                // TipoFigura 02 or 03 requires PartesTransporte, found by the indexer's qualified
                // name; any other type forbids it.
                if (ndTiposFigura["cartaporte20:PartesTransporte"] == null)
                {
                    msgError += formaMsgError("CP177", string.Format("No existe el nodo TiposFigura:PartesTransporte <NO EXISTE>, se registro sin información o " +
                                                                     "el valor registrado en el atributo TiposFigura:TipoFigura <{0}> tiene un valor diferente de 02 o 03.",
                                                                     ndTiposFigura.Attributes["TipoFigura"].Value));
                }
            }
            else
            {
                if (ndTiposFigura["cartaporte20:PartesTransporte"] != null)
                {
                    msgError += formaMsgError("CP177", string.Format("No existe el nodo TiposFigura:PartesTransporte <EXISTE>, se registro sin información o " +
                                                                     "el valor registrado en el atributo TiposFigura:TipoFigura <{0}> tiene un valor diferente de 02 o 03.",
                                                                     ndTiposFigura.Attributes["TipoFigura"].Value));
                }

            }




            // Every Domicilio child of the figure is validated with the CP178 to CP182 codes.
            foreach (XmlNode ndDomicilio in ndTiposFigura.SelectNodes("./cartaporte20:Domicilio", nms))
            {
                validaNodoFiguraTransporteTiposFiguraDomicilio(ndDomicilio);
            }
        }
        /// <summary>
        /// Uses the same address helpers as the location Domicilio, with TiposFigura codes and
        /// texts. Pais, CodigoPostal and Estado must exist on the node.
        /// </summary>
        private void validaNodoFiguraTransporteTiposFiguraDomicilio(XmlNode ndDomicilio)
        {


            // ******************************************************************
            // ***CP178***
            // ******************************************************************
            validaDomicilioColonia(ndDomicilio.Attributes["Pais"].Value, ndDomicilio.Attributes["CodigoPostal"].Value, ndDomicilio.Attributes["Colonia"] == null ? null : ndDomicilio.Attributes["Colonia"].Value,
                        "CP178", "El atributo TiposFigura:Domicilio:Colonia no contiene una clave del catálogo de catCFDI:c_Colonia cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:CodigoPostal, o este está vacío.");

            // ******************************************************************
            // ***CP179***
            // ******************************************************************
            validaDomicilioLocalidad(ndDomicilio.Attributes["Pais"].Value,
                         ndDomicilio.Attributes["Estado"].Value, ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                         "CP179", "El atributo TiposFigura:Domicilio:Localidad no contiene una clave del catálogo de c_Localidad cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, o este está vacío.");


            // ******************************************************************
            // ***CP180***
            // ******************************************************************
            validaDomicilioMunicipio(ndDomicilio.Attributes["Pais"].Value,
                                     ndDomicilio.Attributes["Estado"].Value,
                                     ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                                     "CP180", "El atributo TiposFigura:Domicilio:Municipio no contiene una clave del catálogo de c_Municipio cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, o este está vacío.");


            // ******************************************************************
            // ***CP181***
            // ******************************************************************
            validaDomicilioEstado(ndDomicilio.Attributes["Pais"].Value,
                                  ndDomicilio.Attributes["Estado"].Value, "CP181", "El atributo TiposFigura:Domicilio:Estado no contiene una clave del catálogo de c_Estado cuando la clave del país es MEX, USA o CAN, o la clave registrada no corresponde con valor del atributo Domicilio:Pais, o este está vacío.");


            // ******************************************************************
            // ***CP182***
            // ******************************************************************
            validaDomicilioCodigoPostal(ndDomicilio.Attributes["Pais"].Value,
                        ndDomicilio.Attributes["CodigoPostal"].Value,
                        ndDomicilio.Attributes["Estado"].Value, ndDomicilio.Attributes["Municipio"] == null ? null : ndDomicilio.Attributes["Municipio"].Value,
                        ndDomicilio.Attributes["Localidad"] == null ? null : ndDomicilio.Attributes["Localidad"].Value,
                        "CP182", "El atributo TiposFigura:Domicilio:CodigoPostal no contiene una clave del catálogo de c_CodigoPostal cuando la clave del país es MEX o la clave registrada no corresponde con el valor del atributo Domicilio:Estado, Domicilio:Municipio y Domicilio:Localidad; o este está vacío.");

        }

        #region Extras
        /// <summary>
        /// Checks a pedimento number by fixed positions: a two-character year at 0, the customs
        /// office at 4, the patent at 8 and a six-character consecutive at 15, each checked against
        /// the clock or a catalog. A value shorter than 21 characters makes Substring throw.
        /// Non-digits in the year or the consecutive make the conversions throw.
        /// </summary>
        private void validaPedimento(string numPedimento)
        {
            // A null or empty number is reported once, and nothing else is checked.
            if (string.IsNullOrEmpty(numPedimento))
            {
                msgError += formaMsgError("CP157", string.Format("El atributo Pedimentos:Pedimento no existe, está vacío o no cuenta con la estructura definida. (NO ESPECIFICADO)", ""));
                return;
            }

            // Trace with "11  22  3333  4555555": year "11", aduana "22", patente "3333" and
            // consecutivo "555555". The characters between the fields are never read.
            string strAno = numPedimento.Substring(0, 2);
            string strAduana = numPedimento.Substring(4, 2);
            string strPatente = numPedimento.Substring(8, 4);
            string strConsecutivo = numPedimento.Substring(15, 6);

            // Current year as two digits; a year field greater than this is reported.
            Int16 AnoValidoMinimo = Convert.ToInt16(DateTime.Now.ToString("yy"));
            Int16 AnoValidoMaximo = Convert.ToInt16(DateTime.Now.AddYears(-10).ToString("yy"));
            int consecutivoMaximo = 0;
            if (Convert.ToInt16(strAno) > AnoValidoMinimo)
            {
                msgError += formaMsgError("CP157", string.Format("El atributo Pedimentos:Pedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (AÑO)", numPedimento));
            }

            // The customs office and the patent must each exist in their catalogs. Each failing
            // part adds its own CP157 message, so one number can add several.
            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catAduana, strAduana))
            {
                msgError += formaMsgError("CP157", string.Format("El atributo Pedimentos:Pedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (ADUANA)", numPedimento));
            }

            if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.catPatenteAduanal, strPatente))
            {
                msgError += formaMsgError("CP157", string.Format("El atributo Pedimentos:Pedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (PATENTE)", numPedimento));
            }

            // The catalog returns the highest consecutive for this office, patent and year, with
            // the year prefixed by "20" (year field "11" is passed as "2011"). The consecutive
            // must lie from 1 to that maximum, and a failed lookup is reported too.
            if (!consultaCatSat.getMaximoConsecutivo_PedimentoAduanal(strAduana, strPatente, "20" + strAno, ref consecutivoMaximo) || 1 > Convert.ToInt32(strConsecutivo) || Convert.ToInt32(strConsecutivo) > consecutivoMaximo)
            {
                msgError += formaMsgError("CP157", string.Format("El atributo Pedimentos:Pedimento <{0}> no existe, está vacío o no cuenta con la estructura definida. (CONSECUTIVO)", numPedimento));
            }
        }

        /// <summary>
        /// Colonia rule. An empty or null colonia adds nothing. For Pais MEX, a given colonia must
        /// belong to the postal code in the catalog; for other countries any non-empty text passes.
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
        /// Localidad rule, for Pais MEX only. A non-empty localidad must belong to the state in the
        /// catalog for the document's version; an empty one passes, and other countries are not
        /// checked.
        /// </summary>
        private void validaDomicilioLocalidad(string pais, string estado, string localidad, string codError, string msgCodError)
        {
            if (pais != "MEX")
            {
                return;
            }

            switch (versionCFDI)
            { 
                case versionCFDIType.VERSION_33:
                    if (!string.IsNullOrEmpty(localidad) && !consultaCatSat.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                    {
                        msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX> no se encuentra Localidad <{0}> en Estado <{1}>)", localidad, estado));
                        return;
                    }
                    break;
                case versionCFDIType.VERSION_40:
                    if (!string.IsNullOrEmpty(localidad) && !consultaCatSAT40.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                    {
                        msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX> no se encuentra Localidad <{0}> en Estado <{1}>)", localidad, estado));
                        return;
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Municipio rule. An empty value adds nothing, and countries other than MEX add nothing.
        /// For MEX, the municipio must belong to the state in the version's catalog.
        /// </summary>
        private void validaDomicilioMunicipio(string pais, string estado, string municipio, string codError, string msgCodError)
        {
            if (string.IsNullOrEmpty(municipio))
                return;

            if (pais != "MEX")
            {
                if (string.IsNullOrEmpty(municipio))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Pais <{0}>, se debe registrar texto libre en Municipio)", pais));
                    return;
                }

            }
            else
            {
                switch (versionCFDI)
                { 
                    case versionCFDIType.VERSION_33:
                        if (string.IsNullOrEmpty(municipio) || !consultaCatSat.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
                        {
                            msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX>, Municipio <{0}> no pertenece a Estado <{1}>)", municipio, estado));
                            return;
                        }
                        break;
                    case versionCFDIType.VERSION_40:
                        if (string.IsNullOrEmpty(municipio) || !consultaCatSAT40.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
                        {
                            msgError += formaMsgError(codError, string.Format(msgCodError + " (Para Pais <MEX>, Municipio <{0}> no pertenece a Estado <{1}>)", municipio, estado));
                            return;
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Estado rule. For MEX, USA and CAN, the state key must belong to the country in the
        /// version's catalog; for any other country it only has to be non-empty.
        /// </summary>
        private void validaDomicilioEstado(string pais, string estado, string codError, string msgCodError)
        {

            if (pais == "MEX" || pais == "USA" || pais == "CAN")
            {
                switch (versionCFDI)
                { 
                    case versionCFDIType.VERSION_33:
                        if (!consultaCatSat.existeCveEstadoAcordeAPais(estado, pais))
                        {
                            msgError += formaMsgError(codError, string.Format(msgCodError + " (Para el País <{0}> no corresponde Estado <{1}>)", pais, estado));
                            return;
                        }
                        break;
                    case versionCFDIType.VERSION_40:
                        if (!consultaCatSAT40.existeCveEstadoAcordeAPais(estado, pais))
                        {
                            msgError += formaMsgError(codError, string.Format(msgCodError + " (Para el País <{0}> no corresponde Estado <{1}>)", pais, estado));
                            return;
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                if (string.IsNullOrEmpty(estado))
                {
                    msgError += formaMsgError(codError, string.Format(msgCodError + " (Estado es nulo o vacío)", ""));
                    return;
                }
            }

        }

        /// <summary>
        /// CodigoPostal rule. Outside MEX it only has to be non-empty. For MEX, the catalog must
        /// hold the combination of postal code, state, municipality and locality, with null passed
        /// for either of the last two when missing.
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
            else
            {
                switch (versionCFDI)
                { 
                    case versionCFDIType.VERSION_33:
                        if (!consultaCatSat.existeCpEnEstadoMunicipioyLocalidad(cp, estado, municipio, localidad))
                        {
                            msgError += formaMsgError(codError, string.Format(msgCodError + " (CodigoPostal <{0}>, Estado <{1}>, Municipio <{2}>, Localidad <{3}>)", cp, estado, municipio == null ? "NULO" : municipio, localidad == null ? "NULO" : localidad));
                        }
                        break;
                    case versionCFDIType.VERSION_40:
                        if (!consultaCatSAT40.existeCpEnEstadoMunicipioyLocalidad(cp, estado, municipio, localidad))
                        {
                            msgError += formaMsgError(codError, string.Format(msgCodError + " (CodigoPostal <{0}>, Estado <{1}>, Municipio <{2}>, Localidad <{3}>)", cp, estado, municipio == null ? "NULO" : municipio, localidad == null ? "NULO" : localidad));
                        }
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Reads the shared context that every rule uses: TipoDeComprobante from the root
        /// (required), and, when CartaPorte is directly under Complemento, which of the four
        /// transport nodes exist under Mercancias.
        /// </summary>
        private void obtenInformacionGeneral()
        {
            XmlNode ndCP = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cartaporte20:CartaPorte", nms);

            TipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;


            if (ndCP != null)
            {
                // Each flag is a presence test of the node, so an empty node still counts. When
                // CartaPorte is not found, the flags keep their current values.
                existeAutotransporte = !(ndCP.SelectSingleNode("./cartaporte20:Mercancias/cartaporte20:Autotransporte", nms) == null);
                existeTransporteFerroviario = !(ndCP.SelectSingleNode("./cartaporte20:Mercancias/cartaporte20:TransporteFerroviario", nms) == null);
                existeTransporteMaritimo = !(ndCP.SelectSingleNode("./cartaporte20:Mercancias/cartaporte20:TransporteMaritimo", nms) == null);
                existeTransporteAereo = !(ndCP.SelectSingleNode("./cartaporte20:Mercancias/cartaporte20:TransporteAereo", nms) == null);
            }

        }

        /// <summary>
        /// Comprobante-level rules in a fixed order: voucher attributes, then receiver, then
        /// conceptos.
        /// </summary>
        private void validaComprobante()
        {
            validaNodoComprobante();
            validaNodoReceptor();
            validaNodoConceptos();
        }
        private void validaNodoComprobante()
        {
            string moneda = xmlCfdi.DocumentElement.Attributes["Moneda"].Value;
            decimal total = Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["Total"].Value);


            switch (TipoDeComprobante)
            {
                case "T":
                    break;
                case "I":
                    if (moneda == "XXX")
                    {
                        msgError += formaMsgError("CP104", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de I o el valor " +
                                                    "registrado en el atributo Comprobante:Moneda es igual a <XXX>.", moneda));
                        return;
                    }
                    return;
                default:
                    msgError += formaMsgError("CP102", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de <T> o <I>, o el valor " +
                                                                     "registrado en el atributo Comprobante:Subtotal es diferente de cero", TipoDeComprobante));
                    return;
            }


            // ******************************************************************
            // ***CP102***
            // ******************************************************************
            if (Convert.ToDecimal(xmlCfdi.DocumentElement.Attributes["SubTotal"].Value) != 0)
            {
                // For T vouchers, SubTotal must be zero as a decimal, so "0.00" passes.
                msgError += formaMsgError("CP102", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de <T> o <I>, o el valor " +
                                                                 "registrado en el atributo Comprobante:Subtotal <{0}> es diferente de cero (para comprobante de tipo Traslado)",
                                                                 xmlCfdi.DocumentElement.Attributes["SubTotal"].Value));
            }

            // ******************************************************************
            // ***CP103***
            // ******************************************************************
            if (moneda != "XXX")
            {
                // For T vouchers, the currency must be exactly XXX.
                msgError += formaMsgError("CP103", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T o el valor " +
                                                                "registrado en el atributo Comprobante:Moneda <{0}> es diferente de XXX.", moneda));
            }

            // ******************************************************************
            // ***CP105***
            // ******************************************************************
            if (total != 0)
            {
                // For T vouchers, Total, parsed above, must be zero.
                msgError += formaMsgError("CP105", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T o I, " +
                                                                 "o el valor registrado en el atributo Comprobante:Total <{0}> es diferente de cero.", total));
            }
        }
        private void validaNodoReceptor()
        {

            XmlNode ndReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string RfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;

            switch (TipoDeComprobante)
            {
                case "T":
                    // ******************************************************************
                    // ***CP107***
                    // ******************************************************************
                    if (ndReceptor.Attributes["Rfc"].Value != RfcEmisor)
                    {
                        // The RFC comparison is exact and case-sensitive.
                        msgError += formaMsgError("CP107", string.Format("El valor del atributo Comprobante:TipoDeComprobante es diferente de T y el valor " +
                                                                        "registrado en el atributo Comprobante:Receptor:Rfc <{0}> es diferente al  registrado en Comprobante:Emisor:Rfc <{1}>.",
                                                                        ndReceptor.Attributes["Rfc"].Value,
                                                                        RfcEmisor));
                    }
                    // Expected UsoCFDI: P01 for version 3.3 and S01 for version 4.0.
                    string s = "";
                    switch (versionCFDI)
                    {
                        case versionCFDIType.VERSION_33:
                            s = "P01";
                            break;
                        case versionCFDIType.VERSION_40:
                            s = "S01";
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                    // UsoCFDI is read without a null check, so it must exist on Receptor.
                    if (ndReceptor.Attributes["UsoCFDI"].Value != s)
                    {
                        msgError += formaMsgError("CP111", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}>, es diferente de <I> o el valor " +
                                                                        "registrado en el atributo Comprobante:Receptor:UsoCFDI <{1}>, es diferente de <P01 (Por definir)> para CFDI 3.3 o diferente " +
                                                                        "de <S01 (Sin efectos fiscales)> para CFDI 4.0",
                                                                          TipoDeComprobante, ndReceptor.Attributes["UsoCFDI"].Value));
                    }
                    break;
                case "I":
                    break;
                default:
                    // ******************************************************************
                    // ***CP999***
                    // ******************************************************************
                    msgError += formaMsgError("CP999", string.Format("Error no clasificado: El valor registrado en TipoDeComprobante <{0}> es diferente de <I> o <T>.", TipoDeComprobante));
                    break;
            }


        }
        /// <summary>
        /// Concept rules. Each ClaveProdServ is checked against the service-key list by voucher
        /// type (CP109), intermodal keys against the count of transport nodes (CP110), and, for
        /// 4.0, the ObjetoImp key and its Impuestos node (CP106).
        /// </summary>
        private void validaNodoConceptos()
        {
            List<string> listClaveProdSev = new List<string>() { "78101500", "78101501", "78101502", "78101503", "78101600", "78101601", "78101602", "78101603", "78101604",
                                                                 "78101700", "78101701", "78101702", "78101703", "78101704", "78101705", "78101706", "78101800",
                                                                 "78101801", "78101802", "78101803", "78101804", "78101806", "78101807", "78101900", "78101901",
                                                                 "78101902", "78101903", "78101904", "78101905", "78102200", "78102201", "78102203", "78102204",
                                                                 "78102205", "78121603", "78141500", "78141501", "84121806", "92121800", "92121801", "92121802" };


            // Subset of the keys above that marks intermodal service; one such concept anywhere
            // sets esTransporteIntermodal.
            List<string> transporteIntermodal = new List<string>() { "78101900", "78101901", "78101902", "78101903", "78101904", "78101905" };
            int nodosExistentes = (existeTransporteFerroviario ? 1 : 0) + (existeAutotransporte ? 1 : 0) + (existeTransporteMaritimo ? 1 : 0) + (existeTransporteAereo ? 1 : 0);


            XmlNode ndReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string RfcReceptor = ndReceptor.Attributes["Rfc"].Value;

            // Each Concepto is checked, and ClaveProdServ is read without a null check.
            foreach (XmlNode ndConcepto in xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
            {
                switch (TipoDeComprobante)
                {
                    case "I":
                        if (!listClaveProdSev.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                        {
                            msgError += formaMsgError("CP109", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I o el valor " +
                                                                             "registrado en el atributo Conceptos:Concepto:ClaveProdServ <{1}> es diferente " +
                                                                             "de alguna de las claves de servicio requeridas.",
                                                                             TipoDeComprobante, ndConcepto.Attributes["ClaveProdServ"].Value));
                        }
                        break;
                    case "T":
                        // For T vouchers, a concept using any listed service key is reported.
                        if (listClaveProdSev.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                        {
                            msgError += formaMsgError("CP109", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I o el valor registrado en el atributo Conceptos:Concepto:ClaveProdServ <{1}> es diferente de alguna " +
                                                                             "de las claves de servicio requeridas.", TipoDeComprobante, ndConcepto.Attributes["ClaveProdServ"].Value));
                        }
                        break;
                    default:
                        break;
                }


                // The flag is only set to true here, never reset, so it stays true after any
                // intermodal concept.
                if (transporteIntermodal.Contains(ndConcepto.Attributes["ClaveProdServ"].Value))
                {
                    esTransporteIntermodal = true;
                }
            }


            switch (TipoDeComprobante)
            {
                case "I":
                    if (esTransporteIntermodal && nodosExistentes < 2)
                    {
                        msgError += formaMsgError("CP110", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el " +
                                                                      "valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las " +
                                                                      "claves relacionadas con el transporte intermodal o existe un solo nodo de transporte.", TipoDeComprobante));
                    }
                    else if (!esTransporteIntermodal && nodosExistentes >= 2)
                    {
                        msgError += formaMsgError("CP110", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el " +
                                                                        "valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las " +
                                                                        "claves relacionadas con el transporte intermodal o existe un solo nodo de transporte <{1}>.",
                                                                        TipoDeComprobante, nodosExistentes));
                    }
                    break;
                case "T":
                    // For T vouchers, neither an intermodal key nor two or more transport modes is
                    // allowed.
                    if (esTransporteIntermodal || nodosExistentes >= 2)
                    {
                        msgError += formaMsgError("CP110", string.Format("El valor del atributo Comprobante:TipoDeComprobante <{0}> es diferente de I, o el " +
                                                                        "valor registrado en el atributo Conceptos:Concepto:ClaveProdServ es diferente de alguna de las " +
                                                                        "claves relacionadas con el transporte intermodal o existe un solo nodo de transporte <{1}>.",
                                                                        TipoDeComprobante, nodosExistentes));
                    }
                    break;
                default:
                    break;
            }


            // ObjetoImp rules apply only to CFDI 4.0 and use the 4.0 catalog.
            if (versionCFDI == versionCFDIType.VERSION_40)
            {
                foreach (XmlNode ndConcepto in xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
                {
                    // ObjetoImp is read without a null check on each Concepto.
                    string nodoObjetoImp = ndConcepto.Attributes["ObjetoImp"].Value;
                    if (!consultaCatSAT40.existeClaveEnCatalogo(Catalogos40BdSAT_DAL.CatalogoType.c_ObjetoImp, nodoObjetoImp))
                    {
                        msgError += formaMsgError("CP106", string.Format("El valor del atributo Conceptos:Concepto:ObjetoImp <{0}> no contiene un valor " +
                                                                            "del catálogo c_ObjetoImp, o no contiene un valor", nodoObjetoImp));
                    }
                    // A concept with ObjetoImp "02" must have an Impuestos child, matched by the
                    // qualified name cfdi:Impuestos.
                    if (nodoObjetoImp == "02")
                    {
                        if (ndConcepto["cfdi:Impuestos"] == null)
                        {
                            msgError += formaMsgError("CP106", string.Format("El valor del atributo Conceptos:Concepto:ObjetoImp <{0}> no contiene un valor " +
                                                                             "del catálogo c_ObjetoImp, o no contiene un valor. (El nodo concepto, no contiene el nodo hijo Impuestos)", nodoObjetoImp));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats one rule failure as "code - text" followed by the line separator, for example
        /// "CP149 - El valor registrado &lt;3&gt; ..." and then Environment.NewLine.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            return string.Format("{0} - {1}{2}", codigoError, descripcion, vbCrLf);
        }
        /// <summary>
        /// Rounds to the given number of decimals with the given midpoint rule; a negative
        /// precision throws. For example, 2.0005 to 3 decimals gives 2.001 with AwayFromZero and
        /// 2.000 with ToEven.
        /// </summary>
        private static decimal RedondeaADecimales(decimal value, int precision, MidpointRounding pTipoRedondeo)
        {
            if (precision < 0)
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");

            return Math.Round(value, precision, pTipoRedondeo);
        }
        /// <summary>
        /// Cuts value to precision decimals toward zero, without rounding: 1.23456 with 2 gives
        /// 1.23, and -1.239 gives -1.23. Zero returns 0, and a negative precision throws. A
        /// precision above 28 makes the double-to-decimal cast overflow.
        /// </summary>
        private static decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            decimal step = (decimal)0;

            if (precision < 0)
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");

            try
            {
                if (value != 0)
                {
                    // 10 to the power of precision as a double, cast to decimal (100 for a
                    // precision of 2). The product with value must fit in a decimal, or it
                    // overflows.
                    decimal tmp = (decimal)System.Math.Pow(10, precision);
                    decimal tmp2 = System.Math.Truncate(tmp * value);

                    step = (tmp2 / tmp);
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace; the catch adds no handling of its own.
                throw;
            }

            return step;
        }

        #endregion

        private enum OrigenDestinoNodoType { ORIGEN, DESTINO }
        #endregion
    }
}
