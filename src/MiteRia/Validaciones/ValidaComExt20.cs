/*
 * Validates a CFDI XML document that may carry the cce20 foreign trade complement, collecting
 * every rule failure as text rather than stopping at the first one. The constructor parses the
 * document into an XmlDocument plus an XDocument copy and caches header attributes. The public
 * method then runs the general comprobante checks and, when a ComercioExterior node exists, the
 * complement checks for emitter, owners, receiver, recipients and goods, in that order. Every
 * check appends a "code - description." line to the shared msgError field. The caller gets that
 * text by ref, with a result that is true only when nothing was appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.Data.OleDb;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Threading;
using MiteRia.DAL;
using MiteRia.Utils;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// Holds one CFDI for its whole lifetime: the document, the catalog objects and the header
    /// values are fixed by the constructor, and msgError is the only state the validation methods
    /// change. The public entry point clears msgError first, so calling it again on the same
    /// instance reruns all checks from scratch instead of piling up earlier messages.
    /// </summary>
    public class ValidaComExt20
    {
        /// <summary>
        /// Platform newline from Environment.NewLine, appended by formaMsgError after each message
        /// so the accumulated text holds one rule failure per line. On non-Windows hosts it is a
        /// single line feed rather than a carriage return plus line feed.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;

        /// <summary>
        /// DOM view of the CFDI, used for SelectNodes, SelectSingleNode and every attribute read;
        /// all validation methods walk the same node objects.
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// Separate LINQ to XML tree built from xmlCfdi in the constructor and used only for
        /// XPathEvaluate with count() and sum(). Those results come back as double, so the code
        /// converts them with Convert.ToInt16 or Convert.ToDecimal.
        /// </summary>
        private XDocument xDocCfdi;
        /// <summary>
        /// Prefix bindings shared by both trees. XPath strings here resolve their prefixes through
        /// this manager, so they match by namespace URI whatever prefix the document itself uses.
        /// </summary>
        private XmlNamespaceManager nms;
        /// <summary>
        /// Catalog access used for the Incoterm and UnidadAduana keys, FraccionArancelaria validity
        /// and unit, NumRegIdTrib verification and patterns for owners and receiver, and foreign
        /// postal-code patterns. It is built from the connection string and the CFDI Fecha.
        /// </summary>
        private CatalogosBdSat_DAL consultaCatSat;
        /// <summary>
        /// Second catalog access, also built from the connection string and Fecha. It serves the
        /// address queries (estado, municipio, localidad, colonia, código postal), the country
        /// query behind CCE119, currency decimals and the recipient NumRegIdTrib pattern.
        /// </summary>
        private Catalogos40BdSAT_DAL consultaCat40Sat;
        /// <summary>
        /// Copied from the root TipoDeComprobante attribute; the checks compare it with the
        /// literals I, E and T.
        /// </summary>
        private string TipoDeComprobante;
        /// <summary>
        /// Copied from the root Exportacion attribute; validaNodoComercioExterior reads it to
        /// decide whether an Incoterm is mandatory.
        /// </summary>
        private string Exportacion;

        /// <summary>
        /// Accumulator for every failure found in one run. Each check concatenates a formaMsgError
        /// line onto it, and an empty value at the end means the document passed.
        /// </summary>
        private string msgError = "";

        /// <summary>
        /// The initial value is replaced in the constructor by the parsed Fecha attribute, which is
        /// what esFraccionArancelariaVigente later receives.
        /// </summary>
        private System.DateTime fechaCfdi = DateTime.Now;
        /// <summary>
        /// Rounding mode for RedondeaADecimales when TotalUSD is compared with the summed
        /// ValorDolares; the constructor overwrites this default with the caller's choice.
        /// </summary>
        private System.MidpointRounding tipoRedondeo = MidpointRounding.AwayFromZero;

        /// <summary>
        /// Requires a non-empty document and connection string. The root element must also carry
        /// Fecha, TipoDeComprobante and Exportacion, because each is read through
        /// Attributes[...].Value and a missing one raises NullReferenceException before the object
        /// exists.
        /// </summary>
        public ValidaComExt20(XmlDocument xml, string pCadConex, System.MidpointRounding pTipoRedondeo)
        {
            // Switches the calling thread to es-MX. From then on, every Convert.ToDecimal,
            // Convert.ToDateTime and decimal.ToString on this thread uses that culture's '.'
            // decimal separator, which getLongitudDecimales relies on when it splits on '.'. The
            // setting stays on the thread after the constructor returns.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-MX", false);

            msgError = "";

            // The null test is evaluated first, so InnerXml is only read on a non-null document; a
            // null or empty connection string is rejected with the same exception.
            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }

            this.xmlCfdi = xml;
            // XmlNodeReader streams the parsed DOM into a new XDocument, so later changes to
            // xmlCfdi are not seen by xDocCfdi.
            this.xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));
            // Fecha is parsed under the es-MX culture set above; a value Convert.ToDateTime cannot
            // read throws FormatException out of the constructor.
            this.consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            this.consultaCat40Sat = new Catalogos40BdSAT_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            this.TipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            this.Exportacion = xmlCfdi.DocumentElement.Attributes["Exportacion"].Value;
            this.fechaCfdi = Convert.ToDateTime(xmlCfdi.DocumentElement.Attributes["Fecha"].Value);
            // Must run after xmlCfdi is assigned, because the namespace manager is created over
            // that document's NameTable.
            this.getXmlNamespaceManager();
            this.tipoRedondeo = pTipoRedondeo;
        }

        /// <summary>
        /// Creates the manager over the document's name table and binds the four prefixes used by
        /// the XPath strings in this class. These prefixes are lookup keys only and need not match
        /// the ones written in the XML.
        /// </summary>
        private void getXmlNamespaceManager()
        {
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
            nms.AddNamespace("cce20", "http://www.sat.gob.mx/ComercioExterior20");
            nms.AddNamespace("cartaporte20", "http://www.sat.gob.mx/CartaPorte20");
            nms.AddNamespace("cartaporte30", "http://www.sat.gob.mx/CartaPorte30");
        }

        /// <summary>
        /// Builds one message line. For codigoError "CCE106" and descripcion "x" it returns "CCE106
        /// - x." followed by vbCrLf, so the closing period of every message is added here.
        /// </summary>
        private String formaMsgError(string codigoError, string descripcion)
        {
            return string.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }

        #region VALIDACIONES DE COMPLEMENTO COMERCIO EXTERIOR 2.0
        #region VALIDACION DE 21 REGLAS SAT

        /// <summary>
        /// Returns true only when no rule appended a message, and always hands back the full
        /// message text through strMsgError, which is empty on success. The complement checks run
        /// only when a cce20:ComercioExterior element exists anywhere in the document, since the //
        /// path searches all descendants.
        /// </summary>
        public Boolean esComprobanteComExt20ValidoReglasSAT(ref string strMsgError)
        {
            // Clearing here is what makes repeated calls on the same instance independent of each
            // other.
            this.msgError = "";

            //Valida Comprobante
            this.validaComprobante();

            //Existe algún Complemento de CCEXT
            if (xmlCfdi.DocumentElement.SelectSingleNode("//cce20:ComercioExterior", nms) != null)
            {
                //Valida Complemento Comercio Exterior
                this.validaComplementoComercioExterior();
            }

            // The text is copied out before the comparison, so callers receive the messages
            // whenever the result is false.
            strMsgError = this.msgError;
            return (this.msgError == "");
        }

        /// <summary>
        /// Header, InformacionGlobal, receptor and concept checks run unconditionally and in this
        /// order, so their messages always precede any complement messages in the output.
        /// </summary>
        private void validaComprobante()
        {
            validaNodoComprobante();
            validaNodoInformacionGlobal();
            validaNodoReceptor();
            validaNodosConcepto();
        }

        /// <summary>
        /// Cross-checks root attributes against the complement's MotivoTraslado and Propietario,
        /// and the Exportacion value against whether the complement exists at all.
        /// </summary>
        private void validaNodoComprobante()
        {
            XmlNode ndComercioExt01 = null;
            string motivoTraslado = null;

            // Only a complement placed directly under cfdi:Complemento counts here. A
            // ComercioExterior elsewhere leaves ndComercioExt01 null and motivoTraslado null.
            ndComercioExt01 = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior", nms);
            if (ndComercioExt01 != null && ndComercioExt01.Attributes["MotivoTraslado"] != null)
            {
                // motivoTraslado stays null when the attribute is absent, and the later checks
                // treat null as differing from "05".
                motivoTraslado = ndComercioExt01.Attributes["MotivoTraslado"].Value;
            }

            //CCEXT201: Atributo Comprobante:TipoDeComprobante	El valor de este atributo DEBE ser I (ingreso), E (egreso) o T (traslado)
            if ((this.TipoDeComprobante != "I") && (this.TipoDeComprobante != "E") && (this.TipoDeComprobante != "T"))
            {
                // Reached for any TipoDeComprobante other than the three letters, including an
                // empty value.
                this.msgError += formaMsgError("CCE101", string.Format("El atributo cfdi:Comprobante:TipoDeComprobante <{0}> no cumple con alguno de los valores permitidos para este complemento", this.TipoDeComprobante));
            }

            //CCEXT202: TipoDeComprobante == “T” y MotivoTraslado = "05" Nodo Propietario	 	Se debe registrar.
            if ((this.TipoDeComprobante == "T") && !String.IsNullOrEmpty(motivoTraslado) && (motivoTraslado == "05") && ndComercioExt01["cce20:Propietario"] == null)
            {
                // Dereferencing ndComercioExt01 is covered because motivoTraslado is only
                // non-empty when that node was found. Propietario is looked up by the qualified
                // name cce20:Propietario as written in the document, so a document that uses
                // another prefix for that namespace does not match.
                this.msgError += formaMsgError("CCE102", string.Format("El nodo Propietario se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante tiene el valor <T> y MotivoTraslado tiene la clave <05>", ""));
            }

            //CCEXT203: TipoDeComprobante ≠“T” o MotivoTraslado ≠ "05" Nodo Propietario	 	No se debe registrar.
            if ((this.TipoDeComprobante != "T") || (motivoTraslado != "05"))
            {
                // Entered whenever the type is not T or MotivoTraslado is not exactly "05",
                // including when MotivoTraslado is absent; the null check covers documents without
                // the complement.
                if (ndComercioExt01 != null && ndComercioExt01["cce20:Propietario"] != null)
                {
                    // An absent MotivoTraslado is printed as "nulo" in the message.
                    this.msgError += formaMsgError("CCE103", String.Format("El nodo Propietario no se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante <{0}> tiene un valor distinto de <T> y MotivoTraslado <{1}> tiene una clave distinta de <05>", TipoDeComprobante, String.IsNullOrEmpty(motivoTraslado) ? "nulo" : motivoTraslado));
                }
            }

            //CCEXT2 04: Comprobante:Exportacion = "02" => Requerido el complemento ComercioExterior
            if ((xmlCfdi.DocumentElement.Attributes["Exportacion"].Value == "02") && xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior", this.nms).Count == 0)
            {
                // Exportacion "02" needs at least one complement under Complemento. The count is
                // only tested against zero, so one or several pass here; duplicates are reported
                // by validaNodoComercioExterior.
                this.msgError += formaMsgError("CCE104", String.Format("La clave registrada en el atributo Exportacion contiene un valor <02> y no existe el complemento de Comercio Exterior", ""));
            }

            //CCEXT2 06: Proporcionar resolución negada de la siguiente regla - :Exportacion = "03" => no requerido el complemento ComercioExterior
            if ((xmlCfdi.DocumentElement.Attributes["Exportacion"].Value == "03") &&
                xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior", nms).Count > 0)
            {
                //El complemento no debe existir.
                msgError += formaMsgError("CCE105", String.Format("La clave registrada en el atributo Exportacion contiene un valor <03>, el complemento de Comercio Exterior no debe existir.", ""));
            }
        }
        
        /// <summary>
        /// Any cfdi:InformacionGlobal directly under the root produces a single message, however
        /// many there are.
        /// </summary>
        private void validaNodoInformacionGlobal()
        {
            //CCEXT2 07: InformacionGlobal no debe existir
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:InformacionGlobal", nms).Count > 0)
            {
                this.msgError += formaMsgError("CCE106", String.Format("Se registro información en el nodo InformacionGlobal y no debe existir registro", ""));
            }
        }
         
        /// <summary>
        /// Both cfdi:Receptor and cfdi:Emisor must exist with an Rfc attribute. Otherwise the
        /// .Attributes or .Value access throws NullReferenceException and no message is produced.
        /// </summary>
        private void validaNodoReceptor()
        {
            XmlNode ndCceReceptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string rfcEmisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;

            //CCEXT2 08: atributo Receptor:Rfc distinto a XEXX010101000
            if (this.TipoDeComprobante == "I" && ndCceReceptor.Attributes["Rfc"].Value == "XAXX010101000")
            {
                // Applies only to type I; other types skip this literal comparison.
                this.msgError += formaMsgError("CCE107", string.Format("El atributo cfd:Comprobante:Receptor:Rfc <{0}> no tiene un RFC registrado en la lista de RFC inscritos no cancelados del SAT (l_RFC), ni el valor <XEXX010101000> o se encuentra vacío.", ndCceReceptor.Attributes["Rfc"].Value));
            }

            //CCEXT2 09: atributo Comprobante:Receptor.Rfc =  atributo Comprobante:Emisor.Rfc
            if (this.TipoDeComprobante == "T" && ndCceReceptor.Attributes["Rfc"].Value != rfcEmisor)
            {
                // For type T the receptor Rfc must equal the emisor Rfc exactly, character for
                // character and case-sensitive.
                this.msgError += formaMsgError("CCE108", string.Format("El atributo cfdi:Comprobante:Receptor:Rfc <{0}> tiene un valor diferente al registrado en el atributo cfdi:Comprobante:Emisor:Rfc <{1}> o se encuentra vacío.", 
                    ndCceReceptor.Attributes["Rfc"].Value, rfcEmisor));
            }
        }

        /// <summary>
        /// Runs every rule once per Concepto, so three offending concepts produce the same code
        /// three times. Each Concepto must carry ObjetoImp, or the attribute access throws.
        /// </summary>
        private void validaNodosConcepto()
        {
            foreach (XmlNode ndConcepto in xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
            {
                //CCEXT2 10: ObjetoImp == "02" debe registrar Impuestos
                if (ndConcepto.Attributes["ObjetoImp"].Value == "02" && ndConcepto["cfdi:Impuestos"] == null)
                {
                    // ndConcepto[...] finds a child element by its qualified name, so this and the
                    // following child lookups depend on the document writing the cfdi prefix.
                    this.msgError += formaMsgError("CCE109", String.Format("Se registro la clave <02> en el atributo objetoImp y no se tiene información registrada en el nodo cfdi:concepto:impuestos", ""));
                }

                //CCEXT2 11: TipoDeComprobante =="T" implica ObjetoImp = "01"
                if (this.TipoDeComprobante == "T" && ndConcepto.Attributes["ObjetoImp"].Value != "01")
                {
                    // For type T every concept must use ObjetoImp "01". A T concept with "02" and
                    // no Impuestos therefore gets both CCE109 and CCE110.
                    this.msgError += formaMsgError("CCE110", String.Format("El campo TipoDeComprobante tiene el valor <T> y la clave registrada en el campo ObjetoImp <{0}> es diferente de <01>", ndConcepto.Attributes["ObjetoImp"].Value));
                }

                //CCEXT2 12: Comprobante:Concepto no puede registrar la información en ACuentaTerceros
                if (ndConcepto["cfdi:ACuentaTerceros"] != null)
                {
                    this.msgError += formaMsgError("CCE111", String.Format("Se registro información en el nodo ACuentaTerceros y no debe existir", ""));
                }

                //CCEXT2 13: Comprobante:Concepto no puede registrar la información en CuentaPredial
                if (ndConcepto["cfdi:CuentaPredial"] != null)
                {
                    this.msgError += formaMsgError("CCE112", String.Format("Se registro información en el nodo CuentaPredial y no debe existir", ""));
                }

                //Nuevo
                if (ndConcepto["cfdi:InformacionAduanera"] != null)
                {
                    // Uses the generic CCE999 code, so it can only be told apart from the other
                    // CCE999 message by its text.
                    this.msgError += formaMsgError("CCE999", String.Format("Error no clasificado. Nodo Concepto.InformacionAduanera no debe registrarse", ""));
                }
            }
        }

        /// <summary>
        /// Runs the complement checks in a fixed order. The early returns inside
        /// validaNodoComercioExterior leave only that method, so the emitter, receiver and goods
        /// checks still run on a duplicated or misplaced complement.
        /// </summary>
        private void validaComplementoComercioExterior()
        {
            /******** NODOS ********/
            //1
            this.validaNodoComercioExterior();
            //2
            this.validaNodoComercioExteriorEmisor();
            //3
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Propietario", nms).Count > 0)
            {
                // Owner checks run only when at least one Propietario exists under the complement.
                this.validaNodoComercioExteriorPropietarios();
            }
            //4
            this.validaNodoComercioExteriorReceptor();
            //5
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Destinatario", nms).Count > 0)
            {
                // Recipient checks run only when at least one Destinatario exists.
                this.validaNodoComercioExteriorDestinatarios();
            }
            //6
            this.validaNodoComercioExteriorMercancias();

            /******** ATRIBUTOS ********/
            this.validaNodoComercioExteriorMercanciasAtributos();
        }

        /// <summary>
        /// Validates the complement node itself: uniqueness and placement, allowed sibling
        /// complements, MotivoTraslado rules, CertificadoOrigen, NumeroExportadorConfiable,
        /// Incoterm, and TotalUSD against the goods.
        /// </summary>
        private void validaNodoComercioExterior()
        {
            // Collects the prefixes of sibling complements that are not in the allowed list, as a
            // comma-separated text for the message.
            string listaNodos = "";
            string MotivoTraslado = null;
            string CertificadoOrg = null;
            object valObj;
            // TotalUSD as declared and the recomputed goods total. Both are filled only once the
            // node has passed the uniqueness and placement checks.
            decimal valAtrTotalUSD = 0;
            decimal sumaValorDolares = 0;

            // nodoComercio is found anywhere in the document and drives the uniqueness and
            // placement checks; ndCCEXT20 is the node at the expected path, and its attributes are
            // read afterwards.
            XmlNode nodoComercio = xmlCfdi.DocumentElement.SelectSingleNode("//cce20:ComercioExterior", nms);
            XmlNode ndCCEXT20 = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior", nms);
            // Selects only a CfdiRelacionados whose TipoRelacion is '05'; other relation types
            // leave this null.
            XmlNode nodoCFDIRelacionado = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:CfdiRelacionados[@TipoRelacion = '05']", nms);
            XmlNode nodoMercancias = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias", nms);

            List<string> listaItems = new List<string>();
            listaItems.Add("ClaveDePedimento");
            listaItems.Add("CertificadoOrigen");
            listaItems.Add("Incoterm");
            listaItems.Add("Subdivision");
            listaItems.Add("TipoCambioUSD");
            listaItems.Add("TotalUSD");

            //CCEXT2 113: Solo debe existir una vez en todo el cfdi
            if (xmlCfdi.DocumentElement.SelectNodes("//cce20:ComercioExterior", nms).Count != 1)
            {
                // This method only runs after at least one ComercioExterior was found, so a count
                // other than 1 means two or more. Validation of this node stops after the message.
                this.msgError += formaMsgError("CCE113", String.Format("El nodo cce20:ComercioExterior no puede registrarse más de una vez", ""));

                //Finalizar validación de complemento de comercio exterior.
                return;
            }

            //CCEXT2 114: El nodo debe ser hijo del nodo Complemento
            if (nodoComercio.ParentNode.Name != "cfdi:Complemento")
            {
                // Compares the parent's qualified Name, so the parent must literally be written as
                // cfdi:Complemento; the message reports the parent name actually found.
                this.msgError += formaMsgError("CCE114", String.Format("El nodo cce20:ComercioExterior debe registrarse como un nodo hijo del nodo Complemento en el CFDI. (Esta en: <{0}>)", nodoComercio.ParentNode.Name));

                //Finalizar validación de complemento de comercio exterior.
                return;
            }

            if (ndCCEXT20.Attributes["MotivoTraslado"] != null)
            {
                // MotivoTraslado is optional. Absent means null, which fails both the "01" and
                // "05" comparisons below.
                MotivoTraslado = ndCCEXT20.Attributes["MotivoTraslado"].Value;
            }

            // CertificadoOrigen and TotalUSD are required at this point, since reading .Value of a
            // missing attribute throws NullReferenceException.
            CertificadoOrg = ndCCEXT20.Attributes["CertificadoOrigen"].Value;

            // Parsed with the es-MX culture; a non-numeric TotalUSD throws FormatException.
            valAtrTotalUSD = Convert.ToDecimal(ndCCEXT20.Attributes["TotalUSD"].Value);

            // The XPath sum returns a double, and an empty goods list gives 0. Any ValorDolares
            // that is not a number turns the sum into NaN, which Convert.ToDecimal rejects with an
            // OverflowException.
            valObj = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia/@ValorDolares)", nms);
            // Converting the double to decimal keeps about 15 significant digits, so binary noise
            // such as 0.1 + 0.2 = 0.30000000000000004 becomes 0.3 before the comparison with
            // TotalUSD.
            sumaValorDolares = valObj == null ? 0 : Convert.ToDecimal(valObj);

            //Nodos que pueden coexistir:
            foreach (XmlNode uXmlNode in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
            {
                // Compares the literal prefix of each child of Complemento against the allowed
                // list, so whether a child is allowed depends on prefix text, not namespace URI. A
                // comment or other non-element child has an empty prefix and is listed as well.
                if (uXmlNode.Prefix != "tfd" && uXmlNode.Prefix != "implocal" && uXmlNode.Prefix != "leyendasFisc" && uXmlNode.Prefix != "registrofiscal" && uXmlNode.Prefix != "cartaporte20" && uXmlNode.Prefix != "cartaporte30" && uXmlNode.Prefix != "cce20")
                {
                    // Each disallowed prefix is appended with a trailing ", " and duplicates are
                    // kept, so two children prefixed abc give "abc, abc, ".
                    listaNodos += uXmlNode.Prefix + ", ";
                }
            }

            //CCEXT2 114: El nodo "ComercioExterior" solo puede coexistir con los complementos: timbre fiscal digital, otros derechos e impuestos, leyendas fiscales, CFDI registro fiscal y Carta Porte.
            if (listaNodos != "")
            {
                // Strips the final ", ", so "abc, xyz, " becomes "abc, xyz" for the message.
                listaNodos = listaNodos.Remove(listaNodos.Length - 2);
                this.msgError += formaMsgError("CCE115", String.Format("El nodo cce20:ComercioExterior solo puede coexistir con los complementos Timbre Fiscal Digital, otros derechos e impuestos, leyendas fiscales, CFDI registro fiscal y Carta Porte. (Existen: <{0}>)", listaNodos));
            }

            //CCEXT2 999: Error no clasificado
            // El atributo MotivoTraslado únicamente deberá ser registrado cuando el CFDI sea tipo traslado (T)
            if (!String.IsNullOrEmpty(MotivoTraslado) && TipoDeComprobante != "T")
            {
                // Any non-empty MotivoTraslado on a CFDI whose type is not T is reported under the
                // generic CCE999 code.
                this.msgError += formaMsgError("CCE999", String.Format("Error no clasificado. El atributo MotivoTraslado únicamente deberá ser registrado cuando el CFDI sea tipo <traslado (T)>", ""));
            }

            //CCEXT20 116: MotivoTraslado="01" -> no existe registro Comprobante.CfdiRelacionados.TipoRelacion="05"
            if (MotivoTraslado == "01" && nodoCFDIRelacionado == null)
            {
                // MotivoTraslado "01" needs a CfdiRelacionados with TipoRelacion '05'. Only the
                // presence of that node is checked, not the UUIDs inside it.
                this.msgError += formaMsgError("CCE116", String.Format("Se registró la clave <01> en el atributo cce20:ComercioExterior:MotivoTraslado y no existe el atributo cfdi:Relacionados:TipoRelacion o el UUID de la factura de la enajenación no se registró o no cumple con la estructura.", ""));
            }

            //CCEXT20 117: MotivoTraslado="05" -> no tiene registro cce20:ComercioExterior.Propietario
            bool existenPropietarios = ndCCEXT20.SelectNodes("./cce20:Propietario", nms).Count > 0;

            // CCE117 is raised in both directions: "05" without owners, and owners with any other
            // MotivoTraslado. An absent MotivoTraslado is formatted as an empty value in the
            // second message.
            if (MotivoTraslado == "05")
            {
                if (!existenPropietarios)
                {
                    this.msgError += formaMsgError("CCE117", String.Format("Se registró la clave <05> en el atributo cce20:ComercioExterior:MotivoTraslado y no existe al menos un nodo <Propietario> (No existen)"));
                }
            }
            else
            {
                if (existenPropietarios)
                {
                    this.msgError += formaMsgError("CCE117", String.Format("Se registro la clave <{0}> en el atributo cce20:ComercioExterior:MotivoTraslado y NO debe existir registro del nodo <Propietario>", MotivoTraslado));
                }
            }

            //CCEXT20 118: CertificadoOrigen = "0" -> atributo NumCertificadoOrigen es nulo
            if (CertificadoOrg == "1")
            {
                // CertificadoOrigen "1" requires NumCertificadoOrigen, and any other value forbids
                // it. Both branches report under CCE118.
                if (ndCCEXT20.Attributes["NumCertificadoOrigen"] == null)
                {
                    this.msgError += formaMsgError("CCE118", String.Format("El valor de cce20:ComercioExterior:CertificadoOrigen <{0}> es 0 y se registró el atributo cce20:ComercioExterior:NumCertificadoOrigen <NULO>", CertificadoOrg));
                }
            }
            else
            {
                if (ndCCEXT20.Attributes["NumCertificadoOrigen"] != null)
                {
                    this.msgError += formaMsgError("CCE118", String.Format("El valor de cce20:ComercioExterior:CertificadoOrigen <{0}> es 0 y se registró el atributo cce20:ComercioExterior:NumCertificadoOrigen <{1}> (NO DEBE REGISTRARSE)", CertificadoOrg, ndCCEXT20.Attributes["NumCertificadoOrigen"].Value));
                }
            }

            //CCEXT20 119: NumeroExportadorConfiable - Validación simplificada: Se unlizan dos consultas que recuperan el 'Pais'
            // en los nodos Receptor y Destinatario respectivamente, y se le pasa el resultado de cada consulta al método que
            // valida la pertenencia del país a la Unión Europea.
            // 'Pais' del receptor o cualquier 'Pais' de algún destinatario debe ser Pais perteneciente a la Unión Europea
            
            if (ndCCEXT20.Attributes["NumeroExportadorConfiable"] != null)
            {
                //cce20:Receptor:Domicilio:Pais
                XmlNode ndAtributoPais = ndCCEXT20.SelectSingleNode("./cce20:Receptor/cce20:Domicilio/@Pais", nms);
                // The receptor country is checked only when the complement Receptor has
                // Domicilio/@Pais; if it is absent, nothing is reported.
                if (ndAtributoPais != null && !this.consultaCat40Sat.esPaisIntegranteDeUnionEuropea(ndAtributoPais.Value))
                {
                    this.msgError += formaMsgError("CCE119", String.Format("Se registró el atributo cce20:ComercioExterior:NumeroExportadorConfiable <{0}> y la clave de país del receptor <{1}> o del destinatario no corresponde a un país del catálogo catCFDI:c_Pais donde la columna Agrupación tenga el valor Unión Europea.", ndCCEXT20.Attributes["NumeroExportadorConfiable"].Value, ndAtributoPais.Value));
                }

                //cce20:Destinatario:Domicilio:Pais
                foreach (XmlNode ndPais in ndCCEXT20.SelectNodes("./cce20:Destinatario/cce20:Domicilio", nms))
                {
                    // Every recipient Domicilio must carry Pais, since its Value is read directly.
                    // Each country that fails the query produces its own CCE119 line.
                    string pais = ndPais.Attributes["Pais"].Value;
                    if (!this.consultaCat40Sat.esPaisIntegranteDeUnionEuropea(pais))
                    {
                        this.msgError += formaMsgError("CCE119", String.Format("Se registró el atributo cce20:ComercioExterior:NumeroExportadorConfiable <{0}> y la clave de país del receptor o del destinatario <{1}> no corresponde a un país del catálogo catCFDI:c_Pais donde la columna Agrupación tenga el valor Unión Europea.", ndCCEXT20.Attributes["NumeroExportadorConfiable"].Value, pais));
                    }
                }
            }

            // Uses the Exportacion value cached by the constructor.
            if (this.Exportacion == "02")
            {
                
                //CCEXT20 120: Exportacion = “02” -> Incoterm
                string incoterm = ndCCEXT20.Attributes["Incoterm"] == null ? null : ndCCEXT20.Attributes["Incoterm"].Value;
                // Thanks to short-circuit evaluation, an absent or empty Incoterm is reported
                // without a catalog query. Otherwise the key must exist in the c_INCOTERM catalog.
                if (String.IsNullOrEmpty(incoterm) ||
                    !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_INCOTERM, incoterm))
                {
                    //CCE120
                    this.msgError += formaMsgError("CCE120", String.Format("El atributo cfdi:Comprobante:Exportacion contiene el valor <02> y  este atributo debe contener un valor (Incoterm)", ""));
                }
            }

            //El atributo TotalUSD debe ser igual a la sumatoria de Mercancias
            if (valAtrTotalUSD != RedondeaADecimales(sumaValorDolares, 2, tipoRedondeo))
            {
                // TotalUSD is compared with the summed ValorDolares rounded to two decimals in the
                // configured mode. Goods of 100.005 and 50 sum to 150.005, which rounds to 150.01
                // with AwayFromZero or 150.00 with ToEven. Decimal equality ignores trailing
                // zeros, so a TotalUSD of 150.010 equals 150.01.
                this.msgError += formaMsgError("CCE122", String.Format("El atributo cce20:ComercioExterior:TotalUSD <{0}> no coincide con la suma de ValorDolares de las Mercancias <{1}>", valAtrTotalUSD, RedondeaADecimales(sumaValorDolares, 2, tipoRedondeo)));
            }
        }

        /// <summary>
        /// Applies the CURP rule to the length of the CFDI emitter's Rfc, then validates the
        /// complement emitter's address. cfdi:Emisor must have an Rfc, or the .Value read throws.
        /// </summary>
        private void validaNodoComercioExteriorEmisor()
        {
            // Null when the complement has no Emisor; the CURP checks treat that the same as
            // having no Curp.
            XmlNode ndCCEXT20Emisor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Emisor", nms);
            string rfc = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor/@Rfc", nms).Value;

            //CCEXT20 123: RFC de 12 posiciones el valor de CURP no se requiere
            switch (rfc.Length)
            {
                // A 12-character Rfc forbids Curp on the complement Emisor and a 13-character one
                // requires it. Any other length skips both checks.
                case 12:
                    if (ndCCEXT20Emisor != null && ndCCEXT20Emisor.Attributes["Curp"] != null)
                    {
                        this.msgError += formaMsgError("CCE123", String.Format("La longitud del atributo Rfc <{1}> del nodo cfdi:Comprobante:Emisor es igual a 12 y se registró el atributo cce20:ComercioExterior:Emisor:Curp <{0}>", ndCCEXT20Emisor.Attributes["Curp"].Value, rfc));
                    }
                    break; //This is the right break because of the if.
                //CCEXT20 124: RFC de 13 posiciones, validar CURP
                case 13:
                    // A missing complement Emisor counts as a missing Curp, so a 13-character Rfc
                    // without that node is still reported.
                    if (ndCCEXT20Emisor == null || ndCCEXT20Emisor.Attributes["Curp"] == null)
                    {
                        this.msgError += formaMsgError("CCE124", String.Format("Debe registrarse el atributo cce20:ComercioExterior:Emisor:Curp (Rfc del nodo cfdi:Comprobante:Emisor <{0}> es de longitud 13)", rfc));
                    }
                    break;
            }

            // Address checks run only when the complement Emisor exists; its absence raises no
            // message here.
            if (ndCCEXT20Emisor != null)
            {
                this.validaNodoComercioExteriorEmisorDomicilio();
            }
        }

        /// <summary>
        /// Validates the emitter's address against the national catalogs. Emisor must contain
        /// cce20:Domicilio with Pais, Estado and CodigoPostal, because those are read without null
        /// checks.
        /// </summary>
        private void validaNodoComercioExteriorEmisorDomicilio()
        {
            XmlNode ndCCEXT20EmisorDomicilio = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Emisor/cce20:Domicilio", nms);

            //CCEXT20 125: Pais = "MEX"
            if (ndCCEXT20EmisorDomicilio.Attributes["Pais"].Value != "MEX")
            {
                // Pais must be exactly the literal "MEX".
                this.msgError += formaMsgError("CCE125", String.Format("El atributo cce20:ComercioExterior:Emisor:Domicilio:Pais <{0}> contiene una clave distinta de <MEX>", ndCCEXT20EmisorDomicilio.Attributes["Pais"].Value));
            }

            //CCEXT20 126: catCFDI:c_Estado = Estado, donde cPais = "MEX"
            if (!consultaCat40Sat.existeCveEstadoEnPaisMex(ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value))
            {
                // Estado is checked even when Pais failed above, so a wrong country can produce
                // both messages.
                this.msgError += formaMsgError("CCE126", String.Format("El atributo cce20:ComercioExterior:Emisor:Domicilio:Estado <{0}> contiene una clave distinta del catálogo catCFDI:c_Estado donde la columna c_Pais tiene el valor <MEX>", ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value));
            }

            //CCEXT20 127: catCFDI:c_Municipio = Municipio, donde cEstado = Estado, donde cPais = “MEX”
            if (ndCCEXT20EmisorDomicilio.Attributes["Municipio"] != null && !consultaCat40Sat.existeMunicipioEnEstadoEnPaisMex(ndCCEXT20EmisorDomicilio.Attributes["Municipio"].Value, ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value))
            {
                // Municipio and Localidad are optional, and each is checked against the given
                // Estado only when present.
                this.msgError += formaMsgError("CCE127", String.Format("El atributo cce20:ComercioExterior:Emisor:Domicilio:Municipio <{0}> contiene una clave distinta del catálogo catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{1}>", ndCCEXT20EmisorDomicilio.Attributes["Municipio"].Value, ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value));
            }

            //CCEXT20 128: catCFDI:c_Localidad = Localidad, donde cEstado = Estado, donde cPais = “MEX”
            if (ndCCEXT20EmisorDomicilio.Attributes["Localidad"] != null && !consultaCat40Sat.existeLocalidadEnEstadoEnPaisMex(ndCCEXT20EmisorDomicilio.Attributes["Localidad"].Value, ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value))
            {
                this.msgError += formaMsgError("CCE128", String.Format("El atributo cce20:ComercioExterior:Emisor:Domicilio:Localidad <{0}> contiene una clave distinta del catálogo catCFDI:c_Localidad donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{1}>", ndCCEXT20EmisorDomicilio.Attributes["Localidad"].Value, ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value));
            }

            //CCEXT20 129: catCFDI:c_Colonia = Colonia, donde c_CodigoPostal = CodigoPostal
            if (ndCCEXT20EmisorDomicilio.Attributes["Colonia"] != null && ValidaRegex.esCE_ClaveColonia(ndCCEXT20EmisorDomicilio.Attributes["Colonia"].Value) && !consultaCat40Sat.existeColoniaEnCodigoPostal(ndCCEXT20EmisorDomicilio.Attributes["Colonia"].Value, ndCCEXT20EmisorDomicilio.Attributes["CodigoPostal"].Value))
            {
                // Colonia is looked up in the postal-code catalog only when it also passes
                // ValidaRegex.esCE_ClaveColonia. A Colonia that fails that pattern produces no
                // message here, whereas the receiver and recipient checks report it.
                this.msgError += formaMsgError("CCE129", String.Format("  El atributo cce20:ComercioExterior:Emisor:Domicilio:Colonia <{0}> contiene una clave distinta del catálogo catCFDI:c_Colonia donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal <{1}>", ndCCEXT20EmisorDomicilio.Attributes["Colonia"].Value, ndCCEXT20EmisorDomicilio.Attributes["CodigoPostal"].Value));
            }

            //CCEXT20 130: catCFDI:c_CodigoPostal = CodigoPostal, donde c_Estado = Estado, donde c_Municipio = Municipio, donde c_Localidad = Localidad, si es requerido
            if (!consultaCat40Sat.existeCpEnEstadoMunicipioyLocalidad(ndCCEXT20EmisorDomicilio.Attributes["CodigoPostal"].Value, ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value, ndCCEXT20EmisorDomicilio.Attributes["Municipio"] == null ? null : ndCCEXT20EmisorDomicilio.Attributes["Municipio"].Value, ndCCEXT20EmisorDomicilio.Attributes["Localidad"] == null ? null : ndCCEXT20EmisorDomicilio.Attributes["Localidad"].Value))
            {
                // An absent Municipio or Localidad is passed to the catalog as null and printed as
                // "nulo" in the message.
                this.msgError += formaMsgError("CCE130", String.Format("El atributo cce20:ComercioExterior:Emisor:Domicilio:CodigoPostal <{0}> contiene una clave distinta del catálogo catCFDI:c_CodigoPostal donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{1}>, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio <{2}> y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad <{3}>",
                                                              ndCCEXT20EmisorDomicilio.Attributes["CodigoPostal"].Value,
                                                              ndCCEXT20EmisorDomicilio.Attributes["Estado"].Value,
                                                              ndCCEXT20EmisorDomicilio.Attributes["Municipio"] == null ? "nulo" : ndCCEXT20EmisorDomicilio.Attributes["Municipio"].Value,
                                                              ndCCEXT20EmisorDomicilio.Attributes["Localidad"] == null ? "nulo" : ndCCEXT20EmisorDomicilio.Attributes["Localidad"].Value));
            }
        }

        /// <summary>
        /// Each Propietario must carry NumRegIdTrib and ResidenciaFiscal; both are read directly
        /// and a missing one throws.
        /// </summary>
        private void validaNodoComercioExteriorPropietarios()
        {
            foreach (XmlNode ndCCEXT20Propietario in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Propietario", nms))
            {
                //CCEXT20 131: NumRegIdTrib debe existir en el registro del país
                string numRegIdTrib = ndCCEXT20Propietario.Attributes["NumRegIdTrib"].Value;
                string residenciaFiscal = ndCCEXT20Propietario.Attributes["ResidenciaFiscal"].Value;
                // Filled by reference in the pattern check so the expected pattern can be quoted
                // in the message; a fresh empty one is created for every owner.
                string msgPatron = "";

                // The two catalog checks are independent, so one identifier can produce both
                // CCE131 and CCE132.
                if (!consultaCatSat.esNumRegIdTribVerificadoEnLinea(numRegIdTrib, residenciaFiscal))
                {
                    this.msgError += formaMsgError("CCE131", String.Format("El atributo cce20:ComercioExterior:Propietario:NumRegIdTrib <{0}> no existe en el registro del país indicado en el atributo cce1:Propietario:ResidenciaFiscal <{1}> de acuerdo al mecanismo de verificación en línea.", numRegIdTrib, residenciaFiscal));
                }

                //CCEXT20 132: NumRegIdTrib acorde al Formato de registro de identidad tributaria del país
                if (!consultaCatSat.esNumRegIdTribAcordeAPatronDePais(numRegIdTrib, residenciaFiscal, ref msgPatron))
                {
                    this.msgError += formaMsgError("CCE132", String.Format("El atributo cce20:ComercioExterior:Propietario:NumRegIdTrib <{0}> no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{1}> del país indicado en el atributo cce1:Propietario:ResidenciaFiscal <{2}>", numRegIdTrib, msgPatron, residenciaFiscal));
                }
            }
        }

        /// <summary>
        /// Ties NumRegIdTrib on the complement Receptor to the CFDI receiver's Rfc, checks it
        /// against the country, then validates the address.
        /// </summary>
        private void validaNodoComercioExteriorReceptor()
        {
            XmlNode ndCCEXT20Receptor = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Receptor", nms);
            // Selects the Rfc attribute node directly; cfdi:Receptor must have Rfc, or the .Value
            // read below throws.
            XmlNode ndCcfdiRec_Rfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor/@Rfc", nms);
            string msgPatron = "";

            //CCEXT20 133
            if (ndCcfdiRec_Rfc.Value == "XEXX010101000")
            {
                // For this Rfc value a NumRegIdTrib is mandatory, and a missing complement
                // Receptor counts as missing.
                if (ndCCEXT20Receptor == null || ndCCEXT20Receptor.Attributes["NumRegIdTrib"] == null)
                {
                    this.msgError += formaMsgError("CCE133", String.Format("No se registró información en el atributo NumRegIdTrib del nodo Receptor (Rfc del nodo Receptor es <XEXX010101000>)", ndCcfdiRec_Rfc.Value));
                }
            }
            else
            {
                // For any other Rfc, NumRegIdTrib must be absent. Both directions report under
                // CCE133.
                if (ndCCEXT20Receptor != null && ndCCEXT20Receptor.Attributes["NumRegIdTrib"] != null)
                {
                    this.msgError += formaMsgError("CCE133", String.Format("No se registró información en el atributo NumRegIdTrib del nodo Receptor (Rfc del nodo Receptor <{0}>, no debe registrarse NumRegIdTrib <{1}>)", ndCcfdiRec_Rfc.Value, ndCCEXT20Receptor.Attributes["NumRegIdTrib"].Value));
                }
            }

            if (ndCCEXT20Receptor != null && ndCCEXT20Receptor.Attributes["NumRegIdTrib"] != null)
            {
                string numRegIdTrib = ndCCEXT20Receptor.Attributes["NumRegIdTrib"].Value;
                // When NumRegIdTrib is present, the Receptor must also have a child named
                // cce20:Domicilio (matched by qualified name) carrying Pais; otherwise this line
                // throws.
                string pais = ndCCEXT20Receptor["cce20:Domicilio"].Attributes["Pais"].Value;

                //CCEXT20 134: Nodo Comercioexterior Receptor NumRegIdTrib debe ser Null (No se proporciona)
                if (pais == "MEX")
                {
                    // Raised when the country is "MEX". The two catalog checks that follow still
                    // run regardless.
                    this.msgError += formaMsgError("CCE134", String.Format("La clave del país <{0}> de residencia fiscal del receptor registrada en el nodo Receptor:Domicilio es igual a <MEX> y se registró el atributo NumRegIdTrib.", pais));
                }

                //CCEXT20 135: NumRegIdTrib  debe existir en el catálogo del país en el registro del país
                if (!this.consultaCatSat.esNumRegIdTribVerificadoEnLinea(numRegIdTrib, pais))
                {
                    // Online verification and pattern match both report under CCE135, so one
                    // failing identifier may add two CCE135 lines.
                    this.msgError += formaMsgError("CCE135", String.Format("El atributo cce20:ComercioExterior:Receptor:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna Formato de registro de identidad tributaria indicado en el atributo cfdi:Comprobante:Receptor:Domicilio:Pais <{1}>", numRegIdTrib, pais));
                }

                //CCEXT20 136: NumRegIdTrib  debe cumplir con el patrón en la columna Formato de registro de identidad  tributaria en catálogo del país
                if (!consultaCatSat.esNumRegIdTribAcordeAPatronDePais(numRegIdTrib, pais, ref msgPatron))
                {
                    this.msgError += formaMsgError("CCE135", String.Format("El atributo cce20:ComercioExterior:Receptor:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{1}> indicado en el atributo cfdi:Comprobante:Receptor:Domicilio:Pais <{2}>", numRegIdTrib, msgPatron, pais));
                }
            }

            if (ndCCEXT20Receptor != null)
            {
                // The address is validated whenever the complement Receptor exists, even without
                // NumRegIdTrib.
                this.validaNodoComercioExteriorReceptorDomicilio();
            }
        }

        /// <summary>
        /// Validates the receiver address. Domicilio with Pais, CodigoPostal and Estado must exist,
        /// because they are read directly. Colonia, Localidad and Municipio are optional and
        /// checked against catalogs only when Pais is "MEX".
        /// </summary>
        private void validaNodoComercioExteriorReceptorDomicilio()
        {
            XmlNode ndNodoCCEXT20ReceptorDom = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Receptor/cce20:Domicilio", nms);
            string pais = ndNodoCCEXT20ReceptorDom.Attributes["Pais"].Value;
            string cp = ndNodoCCEXT20ReceptorDom.Attributes["CodigoPostal"].Value;
            string estado = ndNodoCCEXT20ReceptorDom.Attributes["Estado"].Value;
            string ClaveMunicipio = null;
            string ClaveLocalidad = null;
            string ClaveColonia = null;
            string msgPatron = "";

            // The conditional yields the attribute itself or null, so these three nodes are simply
            // the optional attributes.
            XmlNode ndDireccionReceptorColonia = ndNodoCCEXT20ReceptorDom.Attributes["Colonia"] == null ? null : ndNodoCCEXT20ReceptorDom.Attributes["Colonia"];
            XmlNode ndDireccionReceptorLocalidad = ndNodoCCEXT20ReceptorDom.Attributes["Localidad"] == null ? null : ndNodoCCEXT20ReceptorDom.Attributes["Localidad"];
            XmlNode ndDireccionReceptorMunicipio = ndNodoCCEXT20ReceptorDom.Attributes["Municipio"] == null ? null : ndNodoCCEXT20ReceptorDom.Attributes["Municipio"];

            if (ndDireccionReceptorColonia != null)
            {
                ClaveColonia = ndDireccionReceptorColonia.Value;
            }

            if (ndDireccionReceptorLocalidad != null)
            {
                ClaveLocalidad = ndDireccionReceptorLocalidad.Value;
            }

            if (ndDireccionReceptorMunicipio != null)
            {
                ClaveMunicipio = ndDireccionReceptorMunicipio.Value;
            }

            //CCEXT20 137: catCFDI: c_Colonia = Colonia donde c_Pais = "MEX" y c_CodigoPostal = CodigoPostal
            if (pais == "MEX" && ndDireccionReceptorColonia != null)
            {
                // For MEX, a present Colonia fails if it does not match the pattern or is not
                // listed under the given postal code. The pattern is tested first, so a malformed
                // key never reaches the catalog.
                if (!ValidaRegex.esCE_ClaveColonia(ClaveColonia) || !consultaCat40Sat.existeColoniaEnCodigoPostal(ClaveColonia, cp))
                {
                    this.msgError += formaMsgError("CCE136", String.Format("La clave del atributo Pais es <MEX> y el atributo cce20:ComercioExterior:Receptor:Domicilio:Colonia <{0}> no tiene una clave del catálogo de colonia o la clave registrada en la columna código postal es diferente de la registrada en el atributo 'CodigoPostal'<{1}> ; o la clave numérica es diferente de cuatro posiciones", ClaveColonia, cp));
                }
            }

            //CCEXT20 138: catCFDI:cLocalidad = CP Localidad, donde c_Pais = “MEX” y c_Estado = Estado
            if (pais == "MEX" && ndDireccionReceptorLocalidad != null)
            {
                // Localidad must belong to the given Estado; this and the neighbouring checks are
                // independent and can report together.
                if (!consultaCat40Sat.existeLocalidadEnEstadoEnPaisMex(ClaveLocalidad, estado))
                {
                    this.msgError += formaMsgError("CCE137", String.Format("La clave del atributo Pais es <MEX>, el atributo cce20:ComercioExterior:Receptor:Domicilio:Localidad <{0}> tiene un valor no registrado en el catálogo de localidades catCFDI:c_Localidad; o la clave de la columna c_Estado es distinta a la registrada en el atributo Estado <{1}>", ClaveLocalidad, estado));
                }
            }

            //CCEXT20 139: catCFDI:cMunicipio = CP Municipio, donde c_Pais = “MEX” y c_Estado = Estado
            if (pais == "MEX" && ndDireccionReceptorMunicipio != null)
            {
                // Municipio must belong to the given Estado.
                if (!consultaCat40Sat.existeMunicipioEnEstadoEnPaisMex(ClaveMunicipio, estado))
                {
                    this.msgError += formaMsgError("CCE138", String.Format("La clave del atributo Pais es <MEX> y el atributo cce20:ComercioExterior:Receptor:Domicilio:Municipio <{0}> tiene un valor no registrado en el catálogo de Municipios catCFDI:c_Municipio; o la columna c_Estado es diferente a la clave registrada en el atributo Estado <{1}>", ClaveMunicipio, estado));
                }
            }

            //CCEXT20 140: catCFDI:cEstado = Estado, donde c_Pais = Pais
            if (!consultaCat40Sat.existeCveEstadoAcordeAPais(estado, pais))
            {
                // The Estado check runs for every country, with Pais passed so the catalog can
                // match the state to it.
                this.msgError += formaMsgError("CCE139", String.Format("El atributo cce20:ComercioExterior:Receptor:Domicilio:Estado <{0}> tiene una clave diferente del catálogo de estados catCFDI:c_Estado, o el valor de la columna c_Pais es diferente a la clave del país registrada en el atributo Pais <{1}>", estado, pais));
            }

            //CCEXT20 141: Acorde al  patrón en la columna Código Postal del catálogo de países publicado en el portal de PLD "Las columnas del catálogo se detallan a continuación"
            if (pais != "MEX" && !consultaCatSat.esCodigoPostalAcordeAPatronDePais(cp, pais, ref msgPatron))
            {
                // Foreign postal codes are checked only against the country's pattern. msgPatron
                // receives that pattern by reference for the message.
                this.msgError += formaMsgError("CCE140", String.Format("La clave registrada en el atributo Pais es distinta de <MEX> y el valor del atributo cce20:ComercioExterior:Receptor:Domicilio:CodigoPostal <{0}> no cumple con el patrón especificado <{1}> en el catálogo de países publicado en el portal del SAT para dicha clave, o se encuentra vacío", cp, msgPatron, pais));
            }

            //CCEXT20 142: catCFDI:c_CodigoPostal = CodigoPostal, donde c_Estado = Estado, c_Municipio = Municipio, c_localidad = localidad
            if (pais == "MEX" && !consultaCat40Sat.existeCpEnEstadoMunicipioyLocalidad(cp, estado, ClaveMunicipio, ClaveLocalidad))
            {
                // For MEX, the postal code must agree with Estado and, when present, Municipio and
                // Localidad; absent ones go to the catalog as null.
                this.msgError += formaMsgError("CCE141", String.Format("El atributo cce20:ComercioExterior:Receptor:Domicilio:CodigoPostal <{0}> no contiene una clave del catálogo de códigos postales catCFDI:c_CodigoPostal; o el valor de la columna c_Estado es diferente de la clave registrada en el atributo Estado <{1}>; o la columna c_Municipio es diferente de la clave registrada en el atributo Municipio <{2}>; o la columna c_Localidad es distinta a la clave registrada en el atributo Localidad <{3}>",
                                                              cp, estado, ClaveMunicipio == null ? "nulo" : ClaveMunicipio, ClaveLocalidad == null ? "nulo" : ClaveLocalidad));
            }
        }

        /// <summary>
        /// Applies the T-type recipient limit, then for each Destinatario checks NumRegIdTrib
        /// against the countries of its child nodes, and finally validates each Domicilio.
        /// </summary>
        private void validaNodoComercioExteriorDestinatarios()
        {
            // A type T CFDI allows at most one Destinatario. The message is added once, and every
            // recipient is still validated.
            if (TipoDeComprobante == "T" && xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Destinatario", nms).Count > 1)
            {
                this.msgError += formaMsgError("CCE142", String.Format("Se registró más de un Destinatario, para el tipo de comprobante <{0}>", TipoDeComprobante));
            }
            // Reset at the start of each recipient and then passed by reference to the pattern
            // check.
            string msgPatron;
            foreach (XmlNode ndDest in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Destinatario", nms))
            {
                msgPatron = "";
                XmlNode ndNumRegIdTrib = ndDest.Attributes["NumRegIdTrib"];
                // Null when NumRegIdTrib is absent; that null decides which branch below runs.
                string numRegIdTrib = ndNumRegIdTrib == null ? null : ndDest.Attributes["NumRegIdTrib"].Value;

                if (numRegIdTrib != null)
                {
                    // Iterates every child node of the Destinatario, not only Domicilio elements,
                    // reading Pais from each; a child without Pais throws.
                    foreach (XmlNode ndDomicilio in ndDest.ChildNodes)
                    {
                        //CCEXT20 145: No registrado el atributo NumRegIdTrib, y Destinatario Domicilio Pais != Null (No se proporciona)
                        string pais = ndDomicilio.Attributes["Pais"].Value;

                        // With NumRegIdTrib present, a "MEX" country is reported as CCE143.
                        if (pais == "MEX")
                        {
                            this.msgError += formaMsgError("CCE143", String.Format("El atributo cce20:ComercioExterior:Destinatario:NumRegIdTrib <{0}> no tiene un valor y la clave del país indicado en el atributo cce20:ComercioExterior:Destinatario:Domicilio:Pais <{1}> es distinto de <MEX>", numRegIdTrib, pais));
                        }

                        //CCEXT20 146: NumRegIdTrib  debe existir en el catálogo del país en el registro del país
                        if (!consultaCatSat.esNumRegIdTribVerificadoEnLinea(numRegIdTrib, pais))
                        {
                            // Online verification uses consultaCatSat while the pattern check
                            // below uses consultaCat40Sat, whereas the owner and receiver checks
                            // use consultaCatSat for both. Both failures report under CCE144.
                            this.msgError += formaMsgError("CCE144", String.Format("El atributo cce20:ComercioExterior:Destinatario:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' indicado en el atributo cce20:ComercioExterior:Destinatario:Domicilio:Pais <{1}>, o no contiene un valor", numRegIdTrib, pais));
                        }

                        //CCEXT20 147: NumRegIdTrib  debe cumplir con el patrón en la columna Formato de registro de identidad  tributaria en catálogo del país
                        if (!consultaCat40Sat.esNumRegIdTribAcordeAPatronDePais(numRegIdTrib, pais, ref msgPatron))
                        {
                            this.msgError += formaMsgError("CCE144", String.Format("El atributo cce20:ComercioExterior:Destinatario:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{1}> indicado en el atributo cce20:ComercioExterior:Destinatario:Domicilio:Pais <{2}>, o no contiene un valor", numRegIdTrib, msgPatron, pais));
                        }
                    }
                }
                else //Para cada uno de los destinatarios registrados.
                {
                    // Without NumRegIdTrib, every child must have Pais "MEX". Any other country is
                    // reported as CCE143, with an empty identifier in the message.
                    foreach (XmlNode ndDomicilio in ndDest.ChildNodes)
                    {
                        //CCEXT20 148: No registrado el atributo NumRegIdTrib, y Destinatario Domicilio Pais = MEX
                        string pais = ndDomicilio.Attributes["Pais"].Value;

                        if (pais != "MEX")
                        {
                            this.msgError += formaMsgError("CCE143", String.Format("El atributo cce20:ComercioExterior:Destinatario:NumRegIdTrib <{0}> no tiene un valor y la clave del país indicado en el atributo cce20:ComercioExterior:Destinatario:Domicilio:Pais <{1}> es distinto de <MEX>", numRegIdTrib, pais));
                        }
                    }
                }
                //Independientemente del número, por cada uno de los destinatarios registrados.
                foreach (XmlNode ndDomicilio in ndDest.SelectNodes("./cce20:Domicilio", nms))
                {
                    // Address validation always runs, and this selection takes only
                    // cce20:Domicilio children, matched by namespace.
                    this.validaNodoComercioExteriorDestinatarioDomicilio(ndDomicilio);
                }
            }
        }

        /// <summary>
        /// Applies the receiver address rules to one recipient Domicilio; Estado, Pais and
        /// CodigoPostal are required attributes.
        /// </summary>
        private void validaNodoComercioExteriorDestinatarioDomicilio(XmlNode ndDestDomicilio)
        {
            string msgPatron = "";
            string estado = ndDestDomicilio.Attributes["Estado"].Value;
            string pais = ndDestDomicilio.Attributes["Pais"].Value;
            string cp = ndDestDomicilio.Attributes["CodigoPostal"].Value;
            string ClaveColonia = null;
            string ClaveLocalidad = null;
            string ClaveMunicipio = null;

            // Same attribute-or-null pattern as in the receiver address.
            XmlNode ndDireccionRecceptorColonia = ndDestDomicilio.Attributes["Colonia"] == null ? null : ndDestDomicilio.Attributes["Colonia"];
            XmlNode ndDireccionRecceptorLoclidad = ndDestDomicilio.Attributes["Localidad"] == null ? null : ndDestDomicilio.Attributes["Localidad"];
            XmlNode ndDireccionRecceptorMunicipio = ndDestDomicilio.Attributes["Municipio"] == null ? null : ndDestDomicilio.Attributes["Municipio"];

            if (ndDireccionRecceptorColonia != null)
            {
                ClaveColonia = ndDireccionRecceptorColonia.Value;
            }

            if (ndDireccionRecceptorLoclidad != null)
            {
                ClaveLocalidad = ndDireccionRecceptorLoclidad.Value;
            }

            if (ndDireccionRecceptorMunicipio != null)
            {
                ClaveMunicipio = ndDireccionRecceptorMunicipio.Value;
            }


            //CCEXT20 149: catCFDI: c_Colonia = Colonia donde c_Pais = "MEX" y c_CodigoPostal = CodigoPostal
            if (ndDireccionRecceptorColonia != null && pais == "MEX")
            {
                // For MEX, a present Colonia must match the pattern and the postal-code catalog,
                // tested in that order.
                if (!ValidaRegex.esCE_ClaveColonia(ClaveColonia) || !consultaCat40Sat.existeColoniaEnCodigoPostal(ClaveColonia, cp))
                {
                    this.msgError += formaMsgError("CCE145", String.Format("La clave del atributo Pais es <MEX> y el atributo cce20:ComercioExterior:Destinatario:Domicilio:Colonia <{0}> no tiene una clave del catálogo de colonia o la clave registrada en la columna código postal es diferente de la registrada en el atributo CodigoPostal <{1}>; o la clave numérica es diferente de cuatro posiciones", ClaveColonia, cp));
                }
            }

            //CCEXT20 150: catCFDI:cLocalidad = CP Localidad, donde c_Pais = “MEX” y c_Estado = Estado
            if (ndDireccionRecceptorLoclidad != null && pais == "MEX")
            {
                // Localidad must belong to Estado, checked only for MEX.
                if (!consultaCat40Sat.existeLocalidadEnEstadoEnPaisMex(ClaveLocalidad, estado))
                {
                    this.msgError += formaMsgError("CCE146", String.Format("La clave del atributo Pais es <MEX> y el atributo cce20:ComercioExterior:Destinatario:Domicilio:Localidad <{0}> tiene un valor no registrado en el catálogo de localidades catCFDI:c_Localidad; o la clave de la columna c_Estado es distinta a la registrada en el atributo Estado <{1}>", ClaveLocalidad, estado));
                }
            }

            //CCEXT20 151: catCFDI:cMunicipio = CP Municipio, donde c_Pais = “MEX” y c_Estado = Estado
            if (ndDireccionRecceptorMunicipio != null && pais == "MEX")
            {
                // Municipio must belong to Estado, checked only for MEX.
                if (!consultaCat40Sat.existeMunicipioEnEstadoEnPaisMex(ClaveMunicipio, estado))
                {
                    this.msgError += formaMsgError("CCE147", String.Format("La clave del atributo Pais es <MEX> y el atributo cce20:ComercioExterior:Destinatario:Domicilio:Municipio <{0}> tiene un valor no registrado en el catálogo de Municipios catCFDI:c_Municipio; o la columna c_Estado es diferente a la clave registrada en el atributo Estado <{1}>", ClaveMunicipio, estado));
                }
            }

            //CCEXT20 152: catCFDI:cEstado = Estado, donde c_Pais = Pais
            if (pais != "ZZZ" && !consultaCat40Sat.existeCveEstadoAcordeAPais(estado, pais))
            {
                // Differs from the receiver rule by skipping the Estado catalog check when Pais is
                // "ZZZ".
                this.msgError += formaMsgError("CCE148", String.Format("El atributo cce20:ComercioExterior:Destinatario:Domicilio:Estado <{0}> tiene una clave diferente del catálogo de estados catCFDI:c_Estado, o el valor de la columna c_Pais es diferente a la clave del país registrada en el atributo Pais <{1}>", estado, pais));
            }

            //CCEXT20 153: Pais != “MEX”, Acorde al patrón en la columna Código Postal del catálogo de países de publicado en el portal de PLD "Las columnas del catálogo se detallan a continuación"
            if (pais != "MEX" && !consultaCatSat.esCodigoPostalAcordeAPatronDePais(cp, pais, ref msgPatron))
            {
                // Foreign postal codes must match the country's pattern, which msgPatron receives
                // by reference for the message.
                this.msgError += formaMsgError("CCE149", String.Format("La clave registrada en el atributo Pais <{2}> es distinta de <MEX> y valor del atributo cce20:ComercioExterior:Destinatario:Domicilio:CodigoPostal <{0}> no cumple con el patrón especificado <{1}> en el catálogo de países publicado en el portal del SAT para dicha clave, o se encuentra vacío", cp, msgPatron, pais));
            }

            //CCEXT20 154: catCFDI:c_CodigoPostal = CodigoPostal, donde c_Estado = Estado, c_Municipio = Municipio, c_localidad = localidad
            if (pais == "MEX" && !consultaCat40Sat.existeCpEnEstadoMunicipioyLocalidad(cp, estado, ClaveMunicipio, ClaveLocalidad))
            {
                // For MEX, the postal code must agree with Estado, Municipio and Localidad; absent
                // ones are passed as null.
                this.msgError += formaMsgError("CCE150", String.Format("El atributo cce20:ComercioExterior:Destinatario:Domicilio:CodigoPostal <{0}> no contiene una clave del catálogo de códigos postales catCFDI:c_CodigoPostal; o el valor de la columna c_Estado es diferente de la clave registrada en el atributo Estado <{1}>; o la columna c_Municipio es diferente de la clave registrada en el atributo Municipio <{2}>; o la columna c_Localidad es distinta a la clave registrada en el atributo Localidad <{3}>",
                                                              cp, estado, ClaveMunicipio == null ? "nulo" : ClaveMunicipio, ClaveLocalidad == null ? "nulo" : ClaveLocalidad));
            }
        }

        /// <summary>
        /// Per-good checks. Links each Mercancia to concepts by NoIdentificacion and enforces the
        /// FraccionArancelaria presence rules, catalog validity and unit. It also compares
        /// discounts for one specific fraction and, for type T, checks concept quantity, unit and
        /// unit value.
        /// </summary>
        private void validaNodoComercioExteriorMercancias()
        {
            // Moneda must exist on the root. The catalog returns how many decimals that currency
            // allows, which limits ValorUnitario for type T below.
            short Decimals = consultaCat40Sat.getDecimalesPorMoneda(xmlCfdi.DocumentElement.Attributes["Moneda"].Value);
            // TipoCambio is optional on the root and is null when absent.
            string atrTipoCambio = xmlCfdi.DocumentElement.Attributes["TipoCambio"] != null ? xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value : null; //ATR02
            string atrTipoCambioUSD = null;
            XmlNode ndTipoCambioUSD = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/@TipoCambioUSD", nms);
            // TipoCambioUSD is optional; null disables the discount comparison below.
            atrTipoCambioUSD = ndTipoCambioUSD == null ? null : ndTipoCambioUSD.Value;

            //ATR02 - Mercancia no puede coexistir con un Tipo de Cambio distinto a la unidad
            //Si Moneda = Peso Mexicano y no existe el atributo TipoCambio, se le establece el valor de 1
            if (xmlCfdi.DocumentElement.Attributes["Moneda"].Value == "MXN" && String.IsNullOrEmpty(atrTipoCambio))
            {
                // An MXN CFDI without TipoCambio is treated as rate 1, so the discount conversion
                // can still run.
                atrTipoCambio = "1";
            }

            /*******************************/
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[not(@NoIdentificacion)]", nms).Count > 0)
            {
                // Reported once for the whole document, however many concepts lack
                // NoIdentificacion; those concepts never match any Mercancia.
                this.msgError += formaMsgError("CCE151", String.Format("Alguno de los conceptos registrados en el nodo cfdi:Comprobante:Conceptos no contiene el atributo cfdi:Comprobante:Conceptos:Concepto:NoIdentificacion", ""));
            }

            // Each Mercancia runs fresh document-wide queries, so rules that depend on a shared
            // NoIdentificacion are evaluated once for every good involved.
            foreach (XmlNode ndMercancia in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia", nms))
            {
                string cadWhere = "";
                int cCon_01; //cConceptos
                int cMer_02; //cMercancias
                string fraccionArancelaria = null;
                XmlNodeList conceptos;
                string unidadAduana;
                int cUnidaAduanaE48_03a;

                // Every Mercancia must carry NoIdentificacion. It is embedded in the XPath queries
                // through literalXPath, so quotes in the value cannot break the expression.
                string NoId = ndMercancia.Attributes["NoIdentificacion"].Value;

                object valObj;
                valObj = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}])", literalXPath(NoId)), nms);
                // Counts concepts that share the NoIdentificacion; the double from count() is
                // converted with Convert.ToInt16.
                int conteoConceptos = valObj == null ? 0 : Convert.ToInt16(valObj);
                cCon_01 = conteoConceptos; //No puede ser null

                fraccionArancelaria = ndMercancia.Attributes["FraccionArancelaria"] == null ? null : ndMercancia.Attributes["FraccionArancelaria"].Value;
                if (fraccionArancelaria != null)
                {
                    // When FraccionArancelaria exists, the duplicate count also requires the same
                    // fraction; otherwise only NoIdentificacion is compared.
                    cadWhere = String.Format(" and @FraccionArancelaria = {0}", literalXPath(fraccionArancelaria));
                }

                // Worked case: two goods with NoIdentificacion A, one with fraction X and one
                // without. For the first, the filter is NoIdentificacion A and fraction X, giving
                // count 1. For the second, it is NoIdentificacion A only, giving count 2, so
                // CCE153 is reported for the second.
                valObj = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia[@NoIdentificacion = {0}{1}])", literalXPath(NoId), cadWhere), nms);
                int conteoMercancias = valObj == null ? 0 : Convert.ToInt16(valObj);
                cMer_02 = conteoMercancias; //No puede ser null

                // Matching concepts are kept for the type T checks at the end of the loop.
                conceptos = xmlCfdi.DocumentElement.SelectNodes(String.Format("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion= {0}]", literalXPath(NoId)), nms);
                unidadAduana = ndMercancia.Attributes["UnidadAduana"] == null ? null : ndMercancia.Attributes["UnidadAduana"].Value;

                // Counts matching concepts with ClaveUnidad 'E48'; any such concept sends this
                // good into the first fraction branch below.
                valObj = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0} and @ClaveUnidad= 'E48'])", literalXPath(NoId)), nms);
                int conteoE48 = valObj == null ? 0 : Convert.ToInt16(valObj);
                cUnidaAduanaE48_03a = conteoE48; //No puede ser null

                // A NoIdentificacion with no matching concept leaves the later per-concept loops
                // empty, so this is the only message that covers it.
                if (cCon_01 == 0)
                {
                    this.msgError += formaMsgError("CCE152", String.Format("El valor registrado en el atributo cce20:ComercioExterior:Mercancias:Mercancia:NoIdentificacion <{0}> no corresponde con alguno de los atributos cfdi:Comprobante:Conceptos:Concepto:NoIdentificacion", NoId));
                }
                // Only counts above one are reported, because the current good is always one of
                // the matches.
                if (cMer_02 > 1)
                {
                    this.msgError += formaMsgError("CCE153", String.Format("Los valores registrados en los atributos NoIdentificacion <{0}> y FraccionArancelaria <{1}> se repiten en un elemento Mercancia", NoId, fraccionArancelaria));
                }

                // First branch: UnidadAduana "99" or at least one matching E48 concept forbids
                // FraccionArancelaria.
                if (unidadAduana == "99" || cUnidaAduanaE48_03a > 0)
                {
                    if (fraccionArancelaria != null)
                    {
                        this.msgError += formaMsgError("CCE159", String.Format("El atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{0}> contiene un valor cuando el atributo cce20:ComercioExterior:Mercancias:Mercancia:UnidadAduana tiene el valor <99> o el atributo cfdi:Comprobante:Conceptos:Concepto:ClaveUnidad tiene el valor <E48>", fraccionArancelaria));
                    }
                }
                else if (!String.IsNullOrEmpty(unidadAduana) && unidadAduana != "99" || cUnidaAduanaE48_03a == 0)
                {
                    // This branch is reached only when UnidadAduana is not "99" and no matching
                    // concept uses E48, which makes the second operand true. So any good here
                    // without FraccionArancelaria is reported as CCE160, including one that has no
                    // UnidadAduana.
                    if (fraccionArancelaria == null)
                    {
                            this.msgError += formaMsgError("CCE160", String.Format("El atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria no existe y el atributo cce20:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{0}> tiene una clave distinta de <99>; o el atributo cfdi:Comprobante:Conceptos:Concepto:ClaveUnidad tiene una clave distinta de <E48>", unidadAduana));
                    }
                }

                // The catalog checks run only for a non-empty FraccionArancelaria.
                if (!String.IsNullOrEmpty(fraccionArancelaria))
                {
                    //CCEXT20 151: Solo si existe el atributo Mercancia.FraccionArancelaria -> Fraccion arancelaria debe existir en el catálogo catCFDI(c_FraccionArancelaria)
                    if (!consultaCatSat.esFraccionArancelariaVigente(fraccionArancelaria, fechaCfdi))
                    {
                        // Validity is judged at the CFDI Fecha cached by the constructor.
                        this.msgError += formaMsgError("CCE161", String.Format("El valor registrado en el atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{0}> no se encuentra vigente conforme al catálogo catComExt:c_FraccionArancelaria y el valor del atributo UnidadAduana es diferente al especificado en la columna 'UMT' del catálogo catComExt:c_FraccionArancelaria", fraccionArancelaria));
                    }

                    //CCEXT20 152: Solo si existe el atributo Mercancia.FraccionArancelaria -> Mercancia.UnidadAduana acorde a columna UMT catCFDI.c_FraccionArancelaria
                    if (ndMercancia.Attributes["UnidadAduana"] != null)
                    {
                        // With UnidadAduana present, the unit must match the fraction's catalog
                        // entry; this failure also reports CCE161.
                        if (!this.consultaCatSat.esUnidadAduanaCorrectaParaFraccionArancelaria(ndMercancia.Attributes["UnidadAduana"].Value, ndMercancia.Attributes["FraccionArancelaria"].Value))
                        {
                            this.msgError += formaMsgError("CCE161", String.Format("El valor registrado en el atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{0}> no se encuentra vigente conforme al catálogo catComExt:c_FraccionArancelaria y el valor del atributo UnidadAduana <{1}> es diferente al especificado en la columna 'UMT' del catálogo catComExt:c_FraccionArancelaria", ndMercancia.Attributes["FraccionArancelaria"].Value, ndMercancia.Attributes["UnidadAduana"].Value));
                        }
                    }
                    else
                    {
                        //CCEXT20 176: Solo si existe el atributo Mercancia.FraccionArancelaria, no existe Mercancia.UnidadAduana -> concepto.Unidad debe estar acorde a columna UMT catCFDI.c_FraccionArancelaria
                        foreach (XmlNode concepto in xmlCfdi.DocumentElement.SelectNodes(String.Format("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}]", literalXPath(NoId)), nms))
                        {
                            // Without UnidadAduana, each matching concept's Unidad is checked
                            // against the fraction instead. A missing Unidad counts as a failure
                            // and is printed as "nulo".
                            if (concepto.Attributes["Unidad"] == null || !this.consultaCatSat.esUnidadAduanaCorrectaParaFraccionArancelaria(concepto.Attributes["Unidad"].Value, ndMercancia.Attributes["FraccionArancelaria"].Value))
                            {
                                this.msgError += formaMsgError("CCE162", String.Format("El atributo Unidad <{0}> del concepto no corresponde con el atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{1}> de acuerdo a la columna 'UMT' del catálogo catComExt:c_FraccionArancelaria, o el atributo Unidad tiene un valor no válido o está vacío", concepto.Attributes["Unidad"] == null ? "nulo" : concepto.Attributes["Unidad"].Value, ndMercancia.Attributes["FraccionArancelaria"].Value));
                            }
                        }
                    }

                    // For this exact FraccionArancelaria value only, compares the concepts'
                    // discounts with the goods' dollar value converted to the CFDI currency.
                    if (fraccionArancelaria == "9801000100")
                    {
                        object valObj_06a;
                        //Suma de Concepto:Descuentos para la mercancia
                        valObj_06a = xDocCfdi.XPathEvaluate(String.Format("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}]/@Descuento)", literalXPath(NoId)), nms);
                        // Concepts without Descuento add nothing, so having none at all gives 0.
                        decimal ValorDescuentosConceptos_06a = valObj_06a == null ? 0 : Convert.ToDecimal(valObj_06a);

                        //Suma de Mercancia:ValorDolares para la mercancia
                        valObj_06a = xDocCfdi.XPathEvaluate(String.Format("sum(/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia[@NoIdentificacion = {0} and @FraccionArancelaria = '9801000100']/@ValorDolares)", literalXPath(NoId)), nms);
                        // Sums ValorDolares over every good with this NoIdentificacion and the
                        // same fraction, so duplicates are totalled together.
                        decimal ValorDolaresMercancia_06a = valObj_06a == null ? 0 : Convert.ToDecimal(valObj_06a);

                        // Runs only with a positive dollar value and both exchange rates present
                        // and positive; otherwise the comparison is skipped with no message.
                        if (ValorDolaresMercancia_06a > 0 && atrTipoCambio != null && Convert.ToDecimal(atrTipoCambio) > 0 && atrTipoCambioUSD != null && Convert.ToDecimal(atrTipoCambioUSD) > 0)
                        {
                            decimal Temp1_6a = ValorDolaresMercancia_06a * Convert.ToDecimal(atrTipoCambioUSD);
                            // Converts dollars to CFDI currency: 10 dollars with TipoCambioUSD 20
                            // and TipoCambio 1 gives 10 × 20 / 1 = 200.
                            decimal Temp2_6a = Temp1_6a / Convert.ToDecimal(atrTipoCambio);

                            // With the numbers above, discounts totalling 150 fall below 200 and
                            // produce CCE164; a total of 200 or more passes.
                            if (ValorDescuentosConceptos_06a < Temp2_6a)
                            {
                                this.msgError += formaMsgError("CCE164", String.Format("La suma del atributo cce20:ComercioExterior:Mercancias:Mercancia:ValorDolares <{2}> es mayor a la suma de los valores del atributo cfdi:Comprobante:Conceptos:Concepto:Descuento <{0}> (NoIdentificacion <{1}>)", ValorDescuentosConceptos_06a, ndMercancia.Attributes["NoIdentificacion"].Value, ValorDolaresMercancia_06a));
                            }
                        }

                    }
                }

                //176
                if (TipoDeComprobante == "T")
                {
                    // A type T good without CantidadAduana has each of its matching concepts
                    // checked for quantity, unit and unit value instead.
                    if (ndMercancia.Attributes["CantidadAduana"] == null)
                    {
                        foreach (XmlNode concepto in conceptos)
                        {
                            // Cantidad is parsed before the regex test, so a non-numeric value
                            // throws FormatException instead of being reported; a numeric value
                            // below 0.001 is reported.
                            if (Convert.ToDecimal(concepto.Attributes["Cantidad"].Value) < 0.001m || !ValidaRegex.esCE_ConceptoCantidadValido(concepto.Attributes["Cantidad"].Value))
                            {
                                this.msgError += formaMsgError("CCE154", String.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:Cantidad <{0}> no cumple con alguno de los valores permitidos cuando no existe el atributo cce20:ComercioExterior:Mercancias:Mercancia:CantidadAduana", concepto.Attributes["Cantidad"].Value));
                            }

                            // Unidad must exist and be a key of the c_UnidadAduana catalog; a
                            // missing Unidad is printed as "nulo".
                            if (concepto.Attributes["Unidad"] == null || !this.consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_UnidadAduana, concepto.Attributes["Unidad"].Value))
                            {
                                this.msgError += formaMsgError("CCE155", String.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:Unidad <{0}> no cumple con alguno de los valores del catálogo catComExt:c_UnidadAduana cuando no existe el atributo cce20:ComercioExterior:Mercancias:Mercancia:CantidadAduana", concepto.Attributes["Unidad"] == null ? "nulo" : concepto.Attributes["Unidad"].Value));
                            }

                            // A ValorUnitario that is non-negative and passes the regex is further
                            // limited by the currency's decimals. One that fails either test is
                            // reported in the else branch, and a non-numeric one throws at
                            // parsing.
                            if (Convert.ToDecimal(concepto.Attributes["ValorUnitario"].Value) >= 0.0000m && ValidaRegex.esCE_ConceptoValorUnitarioValido(concepto.Attributes["ValorUnitario"].Value))
                            {
                                // A negative decimals value from the catalog disables the length
                                // check. If the catalog gives 2, "10.125" has three decimals and
                                // is reported, while "10.12" and "10" pass.
                                if (Decimals >= 0 && getLongitudDecimales(concepto.Attributes["ValorUnitario"].Value) > Decimals)
                                {
                                    this.msgError += formaMsgError("CCE156", String.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:ValorUnitario <{0}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce20:ComercioExterior:Mercancias:Mercancia:CantidadAduana", concepto.Attributes["ValorUnitario"].Value));
                                }
                            }
                            else
                            {
                                this.msgError += formaMsgError("CCE156", String.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:ValorUnitario <{0}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce20:ComercioExterior:Mercancias:Mercancia:CantidadAduana", concepto.Attributes["ValorUnitario"].Value));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Second pass over the goods. It checks the customs quantity, unit and unit value, and
        /// ValorDolares tolerances computed from concept amounts and exchange rates. After the loop
        /// it applies the document-wide CCE166 rule.
        /// </summary>
        private void validaNodoComercioExteriorMercanciasAtributos()
        {
            object valObj;
            // cCuantos counts goods that carry all three customs attributes and cTodos counts all
            // goods; they are compared once, after the loop.
            int cCuantos = 0;
            int cTodos = 0;

            string atrTipoCambioUSD;
            string atrTipoCambio = xmlCfdi.DocumentElement.Attributes["TipoCambio"] != null ? xmlCfdi.DocumentElement.Attributes["TipoCambio"].Value : null;
            string atrMoneda = xmlCfdi.DocumentElement.Attributes["Moneda"].Value;

            // Same default as in validaNodoComercioExteriorMercancias: MXN without TipoCambio uses
            // rate 1.
            if (atrMoneda == "MXN" && String.IsNullOrEmpty(atrTipoCambio))
            {
                atrTipoCambio = "1";
            }

            /**** 01 ****/
            valObj = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia[@UnidadAduana and @ValorUnitarioAduana and @CantidadAduana])", nms);
            // Number of complete goods; count() returns a double, hence the conversion.
            int conteoCompletas = valObj == null ? 0 : Convert.ToInt16(valObj);
            cCuantos = conteoCompletas;

            // Counts the Mercancia nodes at the expected path, which is the same set the loop
            // below iterates.
            cTodos = xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia", nms).Count;

            // TipoCambioUSD serves as the divisor in the minimum and maximum bounds.
            XmlNode ndTipoCambioUSD = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/@TipoCambioUSD", nms);
            // Null when the complement has no TipoCambioUSD, which leaves both bounds at zero for
            // every good.
            atrTipoCambioUSD = ndTipoCambioUSD == null ? null : ndTipoCambioUSD.Value;

            // Every Mercancia must carry NoIdentificacion and ValorDolares, since both are read
            // without null checks.
            foreach (XmlNode ndMercancia in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia", nms))
            {
                // Per-good accumulators, reset for every Mercancia.
                int cMerc_02 = 0;
                int cCon_03a = 0;
                int cUnidAdua_03b = 0;
                decimal suImporProd_08 = 0;
                int cE48Prod_09 = 0;
                decimal sumValDolMerProd_10 = 0;
                decimal baseSup_Sma_11 = 0;
                decimal baseInf_Sma_22 = 0;

                string NoId = ndMercancia.Attributes["NoIdentificacion"].Value;

                // Parsed under es-MX. The values 0 and 1 switch off several tolerance rules below.
                decimal atrValDol = Convert.ToDecimal(ndMercancia.Attributes["ValorDolares"].Value); //ATR01
                bool atrCantAdu = ndMercancia.Attributes["CantidadAduana"] != null; //ATR03
                bool atrUnidAdu = ndMercancia.Attributes["UnidadAduana"] != null; //ATR04
                bool atrValUnitAdu = ndMercancia.Attributes["ValorUnitarioAduana"] != null; //ATR05

                //No puede ser null
                valObj = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}])", literalXPath(NoId)), nms);
                // Number of concepts with this NoIdentificacion, used by CCE165 and by the
                // single-match condition of CCE172.
                int conteoConceptos = valObj == null ? 0 : Convert.ToInt16(valObj);
                cCon_03a = conteoConceptos;

                //No puede ser null
                valObj = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia[@NoIdentificacion = {0}])", literalXPath(NoId)), nms);
                int conteoMercancias = valObj == null ? 0 : Convert.ToInt16(valObj);
                // Number of goods that share this NoIdentificacion, regardless of fraction; CCE172
                // requires exactly one.
                cMerc_02 = conteoMercancias;

                //No puede ser null
                valObj = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia[@NoIdentificacion = {0} and (not(@CantidadAduana) or not(@UnidadAduana) or not(@ValorUnitarioAduana))])", literalXPath(NoId)), nms);
                int conteoIncompletas = valObj == null ? 0 : Convert.ToInt16(valObj);
                // Goods with this NoIdentificacion that lack at least one of CantidadAduana,
                // UnidadAduana or ValorUnitarioAduana, the current good included.
                cUnidAdua_03b = conteoIncompletas;

                //No puede ser null
                //Suma de Concpetos:Importe por mercancia
                valObj = xDocCfdi.XPathEvaluate(String.Format("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}]/@Importe)", literalXPath(NoId)), nms);
                // Sum of Importe over matching concepts, in CFDI currency; it feeds both tolerance
                // bounds. A sum of 200 from "200.00" values becomes the decimal 200, so the
                // written decimals are not seen by the bound helpers.
                suImporProd_08 = valObj == null ? 0 : Convert.ToDecimal(valObj);

                //No ppuede ser null
                valObj = xDocCfdi.XPathEvaluate(String.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0} and @ClaveUnidad = 'E48'])", literalXPath(NoId)), nms);
                int conteoE48 = valObj == null ? 0 : Convert.ToInt16(valObj);
                cE48Prod_09 = conteoE48;

                //No puede ser null
                //Valor dólares de la mercancía
                valObj = xDocCfdi.XPathEvaluate(String.Format("sum(/cfdi:Comprobante/cfdi:Complemento/cce20:ComercioExterior/cce20:Mercancias/cce20:Mercancia[@NoIdentificacion = {0}]/@ValorDolares)", literalXPath(NoId)), nms);
                // Sum of ValorDolares over all goods with this NoIdentificacion; this total is
                // what the bounds are compared with.
                sumValDolMerProd_10 = valObj == null ? 0 : Convert.ToDecimal(valObj);

                // Bounds are reset to 0 on every iteration. They stay 0 when either exchange rate
                // is missing or not positive, and then any nonzero dollar sum lies outside [0, 0].
                baseSup_Sma_11 = 0;
                baseInf_Sma_22 = 0;
                if (atrTipoCambio != null && Convert.ToDecimal(atrTipoCambio) > 0 &&
                atrTipoCambioUSD != null && Convert.ToDecimal(atrTipoCambioUSD) > 0)
                {
                    // Worked case: an Importe sum of 200 with TipoCambio "20.00" and TipoCambioUSD
                    // "20.00" gives a minimum of 199.40 and a maximum of 200.61.
                    baseInf_Sma_22 = calculaValorMinimo(suImporProd_08, atrTipoCambio, atrTipoCambioUSD);
                    baseSup_Sma_11 = calculaValorMaximo(suImporProd_08, atrTipoCambio, atrTipoCambioUSD);
                }

                if (atrValDol != 0 && atrValDol != 1) //Todas las demás validaciones
                {
                    if (TipoDeComprobante == "I" || TipoDeComprobante == "E") //Mientras el comprobante sea I o E
                    {
                        if (!(baseInf_Sma_22 <= sumValDolMerProd_10 &&
                            sumValDolMerProd_10 <= baseSup_Sma_11))
                        {
                            // CCE157 and CCE158 are guarded by the same condition, so a good
                            // outside the range always gets both lines.
                            this.msgError += formaMsgError("CCE157", String.Format("La suma de los campos cfdi:Comprobante:Conceptos:Concepto:Importe <{0}> no corresponde, se encuentra fuera de los valores mínimo <{1}> y máximo <{2}> calculados, o los valores registrados en cce20:ComercioExterior:Mercancias:Mercancia:ValorDolares <{3}> son <0> o <1>, o los a tributos NoIdentificacion <{4}> de Concepto y Mercancia son distintos; o el tipo de comprobante es distinto de <I> o <E>",
                                suImporProd_08, baseInf_Sma_22, baseSup_Sma_11, atrValDol, NoId));
                        }
                    }
                }

                if (atrValDol != 0 && atrValDol != 1) //Todas las demás validaciones
                {

                    if (TipoDeComprobante == "I" || TipoDeComprobante == "E") //Mientras el comprobante sea I o E
                    {
                        if (!(baseInf_Sma_22 <= sumValDolMerProd_10
                            && sumValDolMerProd_10 <= baseSup_Sma_11))
                        {
                            this.msgError += formaMsgError("CCE158", String.Format("La suma de los campos cce20:ComercioExterior:Mercancias:Mercancia:ValorDolares <{0}> no corresponde con la suma de los importes <{1}> a nivel Concepto cuando el atributo NoIdentificacion <{2}> de Concepto sea igual al de Mercancia, se encuentra fuera de los valores mínimo <{3}> y máximo <{4}> calculados, o los valores registrados en cce20:ComercioExterior:Mercancias:Mercancia:ValorDolares <{5}> son <0> o <1>, o los a tributos NoIdentificacion de Concepto y Mercancia son distintos; o el tipo de comprobante es distinto de <I> o <E>",
                                 sumValDolMerProd_10, suImporProd_08, NoId, baseInf_Sma_22, baseSup_Sma_11, atrValDol));
                        }
                    }
                }

                //3 3A 3B "Si existe al menos una mercancìa con campos (CantidadAduana o UnidadAduana o ValorUnitarioAduana) 
                //entonces debe existir el campo CantidadAduana, UnidadAduana, ValorUnitarioAduana en todas las mercancias
                if (atrCantAdu || atrUnidAdu || atrValUnitAdu || cCon_03a > 1)
                {
                    // Entered when this good has any customs attribute or its NoIdentificacion
                    // matches more than one concept. Example: NoIdentificacion A on two concepts
                    // and two goods, one complete and one without CantidadAduana. The incomplete
                    // good makes the count 1, so both goods report CCE165.
                    if (cUnidAdua_03b > 0)
                    {
                        this.msgError += formaMsgError("CCE165", String.Format("No se registró todos o alguno de los atributos CantidadAduana, UnidadAduana o ValorUnitarioAduana, o el atributo NoIdentificacion <{0}> registrado en los conceptos son diferentes", NoId));
                    }
                }

                //CCEXT20 168: Solo si existe UnidadAduana --> ValorUnitarioAduana mayor a cero on el catálogo catCFDI(c_UnidadAduana), la Mercancia.UnidadAduana existe en y catCFDI.
                if (atrUnidAdu)
                {
                    // A present ValorUnitarioAduana must be positive unless UnidadAduana is "99";
                    // a non-numeric value throws FormatException.
                    if (atrValUnitAdu && ndMercancia.Attributes["UnidadAduana"].Value != "99" && Convert.ToDecimal(ndMercancia.Attributes["ValorUnitarioAduana"].Value) <= 0)
                    {
                        this.msgError += formaMsgError("CCE168", String.Format("El valor del atributo cce20:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{1}> es igual a <99> o el atributo cce20:ComercioExterior:Mercancias:Mercancia:ValorUnitarioAduana <{0}> es igual a cero", ndMercancia.Attributes["ValorUnitarioAduana"].Value, ndMercancia.Attributes["UnidadAduana"].Value));
                    }
                }
                //CCEXT20 167: Solo si existe el atributo Mercancia.FraccionArancelaria -> se valida contra la columna UMT del catálogo catCFDI.c_FraccionArancelaria
                if (atrUnidAdu)
                {
                    // With FraccionArancelaria, the unit must match the fraction's catalog entry;
                    // without it, the unit only needs to exist in c_UnidadAduana. Both failures
                    // report under CCE167.
                    if (ndMercancia.Attributes["FraccionArancelaria"] != null)
                    {
                        if (!this.consultaCatSat.esUnidadAduanaCorrectaParaFraccionArancelaria(ndMercancia.Attributes["UnidadAduana"].Value, ndMercancia.Attributes["FraccionArancelaria"].Value))
                        {
                            this.msgError += formaMsgError("CCE167", String.Format("El valor registrado en el atributo cce20:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{0}> no se encuentra en el catálogo de fracciones arancelarias catComExt:c_FraccionArancelaria columna UMT, o el valor de la columna c_FraccionArancelaria es distinta a la clave registrada en el atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{1}>", ndMercancia.Attributes["UnidadAduana"].Value, ndMercancia.Attributes["FraccionArancelaria"].Value));
                        }
                    }
                    else
                    {
                        if (!this.consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_UnidadAduana, ndMercancia.Attributes["UnidadAduana"].Value))
                        {
                            this.msgError += formaMsgError("CCE167", String.Format("El valor registrado en el atributo cce20:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{0}> no se encuentra en el catálogo de fracciones arancelarias catComExt:c_FraccionArancelaria columna UMT, o el valor de la columna c_FraccionArancelaria es distinta a la clave registrada en el atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria", ndMercancia.Attributes["UnidadAduana"].Value));
                        }
                    }

                    // Unit "99" together with a FraccionArancelaria is reported as CCE170, on top
                    // of CCE159 from the earlier pass over the goods.
                    if (ndMercancia.Attributes["UnidadAduana"].Value == "99" && ndMercancia.Attributes["FraccionArancelaria"] != null)
                    {
                        this.msgError += formaMsgError("CCE170", String.Format("El valor del atributo cce20:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{0}> es distinto a <99> o existe el atributo cce20:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{1}>", ndMercancia.Attributes["UnidadAduana"].Value, ndMercancia.Attributes["FraccionArancelaria"].Value));
                    }
                }

                //CCEXT20 169: Solo si existe el atributo CantidadAduana -> Validar UnidadAduana o catCFDI:c_UnidadAduana y ValorUnitarioAduana >= 0.0001 o 0, 0 * catCFDI:c_UnidadAduana.UMT
                //atribut Mercancia.ValorUnitarioAduana mayor a cero
                if (atrCantAdu)
                {
                    // The quantity-times-price bounds need both CantidadAduana and
                    // ValorUnitarioAduana; if either is missing, CCE169 and CCE171 are skipped.
                    if (atrValUnitAdu)
                    {
                        // Kept as strings so the helpers can count the written decimals before
                        // parsing.
                        string CantidadAduana = ndMercancia.Attributes["CantidadAduana"].Value;
                        string ValorUnitarioAduana = ndMercancia.Attributes["ValorUnitarioAduana"].Value;

                        // For CantidadAduana "10" and ValorUnitarioAduana "2.5" the helpers give
                        // the range 23.27 to 26.78.
                        var limiteInferior = this.calculaLimiteInferior(CantidadAduana, ValorUnitarioAduana, 2);
                        var limiteSuperior = this.calculaLimiteSuperior(CantidadAduana, ValorUnitarioAduana, 2);

                        // ValorDolares outside the limits is reported unless it is exactly 1.00.
                        // With the limits above, 25 passes and 30 is reported.
                        if (!(atrValDol >= limiteInferior && atrValDol <= limiteSuperior))
                        {
                            if (atrValDol != 1.00m)
                            {
                                this.msgError += formaMsgError("CCE169", String.Format("El atributo cce20:ComercioExterior:Mercancias:ValorDolares <{0}> de cada mercancía registrada debe ser mayor o igual que el límite inferior <{1}> y menor o igual que el límtie superior <{2}> o uno, cuando la normatividad lo permita y exista el atributo cce20:ComercioExterior:Mercancias:Mercancia:CantidadAduana", atrValDol, limiteInferior, limiteSuperior));
                            }
                        }

                        //169-0 169-1
                        if (atrValDol != 0 && atrValDol != 1)
                        {
                            // Same range test, applied only to values other than 0 and 1. An
                            // out-of-range 30 gets both CCE169 and CCE171, an out-of-range 0 gets
                            // only CCE169, and 1 gets neither.
                            if (!(atrValDol >= limiteInferior && atrValDol <= limiteSuperior))
                            {
                                this.msgError += formaMsgError("CCE171", String.Format("El valor del atributo cce20:ComercioExterior:Mercancias:Mercancia:ValorDolares <{0}> de cada mercancía registrada, se encuentra fuera de los límites inferior y superior, si el atributo ValorDolares contiene un valor diferente de <0> o <1>", atrValDol, limiteInferior, limiteSuperior));
                            }
                        }
                    }
                }

                //CCEXT20 172: Si el atributo CantidadAduana es nulo, y los demás atributos CantidadAduana, UnidadAduana, ValorUnitarioAduana, Cantidad, UnidadMedida, ValorUnitario existen, 
                // y las condiciones se cumplen se valida la equivalencia de moneda lojal a USD
                if (!atrCantAdu && atrTipoCambio != null && Convert.ToDecimal(atrTipoCambio) > 0 &&
                    atrTipoCambioUSD != null && Convert.ToDecimal(atrTipoCambioUSD) > 0 &&
                    cCon_03a == 1 && cMerc_02 == 1
                   )
                {
                    // CCE172 applies only without CantidadAduana, with both rates positive and
                    // exactly one concept and one good sharing the NoIdentificacion. The bounds
                    // are those computed from the concept Importe.
                    if (!(atrValDol >= baseInf_Sma_22 && atrValDol <= baseSup_Sma_11))
                    {
                        if (atrValDol != 1)
                        {
                            // && binds tighter than ||, so the line is reported when ValorDolares
                            // is not 0, or when it is 0 and the good has neither UnidadAduana "99"
                            // nor a matching E48 concept. So 0 with unit "99" passes, while 0 with
                            // no such unit and no E48 is reported.
                            if ((!atrUnidAdu || ndMercancia.Attributes["UnidadAduana"].Value != "99") && cE48Prod_09 <= 0 || atrValDol != 0)
                            {
                                this.msgError += formaMsgError("CCE172", String.Format("El valor del atributo ValorDolares <{0}> es diferente al producto del valor del atributo cfdi:Comprobante:Conceptos:Concepto:Importe por el valor del atributo cfdi:Comprobante:TipoCambio y dividido entre el valor del atributo cce20:ComercioExterior:TipoDeCambioUSD; o es diferente de Cero, cuando el atributo cce20:ComercioExterior:Mercancias:Mercancia:UnidadAduana o el atributo cfdi:Comprobante:Conceptos:Concepto:ClaveUnidad tienen el valor <99> y <E48> respectivamente, que corresponde a los servicios y el servicio no forma parte del valor en aduana", atrValDol, NoId));
                            }
                        }
                    }
                }
            }

            // Evaluated once after the loop. At least one complete good plus at least one
            // incomplete good give a single CCE166 line; all complete or none complete gives
            // nothing.
            if (cCuantos >= 1 && cTodos > cCuantos)
            {
                this.msgError += formaMsgError("CCE166", String.Format("No se registraron todos o alguno de los atributos CantidadAduana, UnidadAduana o ValorUnitarioAduana", ""));
            }
        }
        #endregion

        #region FUNCIONES

        //Función que convierte un texto en una literal XPath
        private static string literalXPath(string valor)
        {
            // Builds an XPath string literal for any text. "abc" becomes 'abc', and a value with a
            // single quote but no double quote is wrapped in double quotes. A value with both,
            // such as a'b"c, becomes concat('a', "'", 'b"c'), split at each single quote.
            if (!valor.Contains("'"))
                return "'" + valor + "'";
            if (!valor.Contains("\""))
                return "\"" + valor + "\"";
            return "concat('" + valor.Replace("'", "', \"'\", '") + "')";
        }

        //Función que detecta decimales
        private int getLongitudDecimales(string valor)
        {
            // Counts the characters after the first '.': "12.345" gives 3, "1.500" gives 3 because
            // trailing zeros count, "12" gives 0 and "1.2.3" gives 1. It relies on '.' being the
            // separator, which holds for decimal.ToString under the es-MX culture set by the
            // constructor.
            int longitud = 0;

            if (valor.Split('.').Count() > 1)
                longitud = valor.Split('.').ToList().ElementAt(1).Length;
            else
                longitud = 0;

            return longitud;
        }

        //Función que calcula el límite superior
        private decimal calculaLimiteSuperior(string cantidad, string valorUnit, int precision)
        {
            // Upper limit of CantidadAduana × ValorUnitarioAduana given their written precision.
            // Each factor is raised by half a unit of its last decimal, less 1e-12, and the
            // product is rounded up to precision decimals.
            decimal decCantidad = Convert.ToDecimal(cantidad);
            decimal decValUnit = Convert.ToDecimal(valorUnit);

            int lngitd_Cantidad = getLongitudDecimales(cantidad);
            int lngitd_ValorUnit = getLongitudDecimales(valorUnit);

            // 10^-n for n written decimals: "10" gives 1 and "2.5" gives 0.1. Half of each is the
            // amount that rounding to that precision could have hidden.
            decimal siguienteValorCant = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_Cantidad));
            decimal siguienteValorValU = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_ValorUnit));

            // Subtracting this from each widened factor lowers the product very slightly before it
            // is rounded up, so only an excess beyond that tiny margin moves the limit to the next
            // cent.
            decimal epsilon = System.Convert.ToDecimal(Math.Pow(10, -12));


            // Example: cantidad "10", valorUnit "2.5", precision 2. (10 + 0.5 − 1e-12) × (2.5 +
            // 0.05 − 1e-12) is just under 26.775, and RoundUpDecimalPlaces gives 26.78.
            decimal limiteSuperior = RoundUpDecimalPlaces((decCantidad + ((siguienteValorCant) / 2.0m) - epsilon) * (decValUnit + ((siguienteValorValU) / 2.0m) - epsilon), precision);

            return limiteSuperior;
        }

        //Función que calcula el límite inferior
        private decimal calculaLimiteInferior(string cantidad, string valorUnit, int precision)
        {
            // Lower-limit counterpart: each factor is reduced by half a unit of its last written
            // decimal, and the product is truncated to precision decimals. "10" and "2.5" give 9.5
            // × 2.45 = 23.275, truncated to 23.27.
            decimal decCantidad = Convert.ToDecimal(cantidad);
            decimal decValUnit = Convert.ToDecimal(valorUnit);

            int lngitd_Cantidad = getLongitudDecimales(cantidad);
            int lngitd_ValorUnit = getLongitudDecimales(valorUnit);

            decimal siguienteValorCant = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_Cantidad));
            decimal siguienteValorValU = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_ValorUnit));

            // No 1e-12 adjustment is applied here. Truncation moves toward zero, so for a positive
            // product the limit never exceeds the exact value.
            decimal limiteInferior = TruncateDecimalPlaces((decCantidad - ((siguienteValorCant) / 2.0m)) * (decValUnit - ((siguienteValorValU) / 2.0m)), precision);

            return limiteInferior;
        }

        //Función que calcula el valor máximo
        private decimal calculaValorMaximo(decimal importe, string tipoCambio, string tipoCambioUsd)
        {
            // Largest dollar value consistent with a CFDI-currency Importe. Importe and TipoCambio
            // are each widened by half a unit of their last decimal, and the product is divided by
            // TipoCambioUSD reduced by that same TipoCambio half unit. The result is rounded up to
            // cents.
            decimal decTipoCambio = Convert.ToDecimal(tipoCambio);
            decimal decTipoCambioUsd = Convert.ToDecimal(tipoCambioUsd);

            // importe is a decimal, so its ToString under es-MX shows only the decimals it
            // actually holds; 200 prints as "200" and counts 0 decimals, giving a half unit of
            // 0.5.
            int lngitd_Importe = getLongitudDecimales(importe.ToString());
            int lngitd_TipoCambio = getLongitudDecimales(tipoCambio);

            decimal siguienteValorImporte = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_Importe));
            decimal siguienteValorTipoCambio = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_TipoCambio));

            decimal epsilon = System.Convert.ToDecimal(Math.Pow(10, -12));

            // Worked case: importe 200, tipoCambio "20.00" and tipoCambioUsd "20.00" give (200.5 −
            // ε)(20.005 − ε) / 19.995 ≈ 200.6003, rounded up to 200.61.
            decimal calculo = ((importe + (siguienteValorImporte / 2.0m) - epsilon) * (decTipoCambio + (siguienteValorTipoCambio / 2.0m) - epsilon)) / (decTipoCambioUsd - (siguienteValorTipoCambio / 2.0m));
            calculo = RoundUpDecimalPlaces(calculo, 2);

            return calculo;
        }

        //Función que calcula el valor mínimo
        private decimal calculaValorMinimo(decimal importe, string tipoCambio, string tipoCambioUsd)
        {
            // Smallest dollar value. Importe and TipoCambio are each reduced by half a unit, and
            // the product is divided by TipoCambioUSD raised by the TipoCambio half unit less
            // 1e-12. The result is truncated to cents.
            decimal decTipoCambio = Convert.ToDecimal(tipoCambio);
            decimal decTipoCambioUsd = Convert.ToDecimal(tipoCambioUsd);

            int lngitd_Importe = getLongitudDecimales(importe.ToString());
            int lngitd_TipoCambio = getLongitudDecimales(tipoCambio);

            decimal siguienteValorImporte = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_Importe));
            decimal siguienteValorTipoCambio = System.Convert.ToDecimal(Math.Pow(10, -1 * lngitd_TipoCambio));

            decimal epsilon = System.Convert.ToDecimal(Math.Pow(10, -12));

            // Worked case with the same inputs: 199.5 × 19.995 / (20.005 − ε) ≈ 199.4003,
            // truncated to 199.40, so a ValorDolares sum from 199.40 to 200.61 passes.
            decimal calculo = TruncateDecimalPlaces(((importe - (siguienteValorImporte / 2.0m)) * (decTipoCambio - (siguienteValorTipoCambio / 2.0m))) / (decTipoCambioUsd + (siguienteValorTipoCambio / 2.0m) - epsilon), 2);

            return calculo;
        }

        //Función que ajusta o recorta valores a una cantidad de decimales
        private decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            // Cuts value to precision decimals toward zero: 23.275 at 2 becomes 23.27 and −1.239
            // becomes −1.23. Zero returns 0 without computing, and a negative precision throws.
            decimal resultado = 0;
            if (precision < 0)
            {
                throw new System.ArgumentOutOfRangeException("Precision cannot be less than zero");
            }
            if (value != 0)
            {
                // 10^precision as a decimal, for example 100 for precision 2. The value is scaled
                // up, truncated and scaled back down.
                decimal step = (decimal)Math.Pow(10, precision);
                decimal tmp = Math.Truncate(step * value);
                resultado = tmp / step;
            }
            return resultado;
        }

        //Función que redondea hacia arriba valores a una cantidad de decimales
        private decimal RoundUpDecimalPlaces(decimal value, int precision)
        {
            // Rounds toward positive infinity at precision decimals. 26.771 at 2 becomes 26.78,
            // while −1.239 becomes −1.23 because the ceiling of −123.9 is −123. Zero returns 0 and
            // a negative precision throws.
            decimal resultado = 0;
            if (precision < 0)
            {
                throw new System.ArgumentOutOfRangeException("Precision cannot be less than zero");
            }
            if (value != 0)
            {
                decimal step = (decimal)Math.Pow(10, precision);
                decimal tmp = Math.Ceiling(step * value);
                resultado = tmp / step;
            }
            return resultado;
        }

        //Esta es la función que se debe usar para redondear los valores
        private static decimal RedondeaADecimales(decimal value, int precision, MidpointRounding pTipoRedondeo)
        {
            // Rounding used for the TotalUSD comparison. With AwayFromZero, 2.345 becomes 2.35,
            // and with ToEven it becomes 2.34. A negative precision throws before Math.Round is
            // reached.
            if (precision < 0)
            {
                throw new System.ArgumentOutOfRangeException("Precision cannot be less than zero");
            }
            return Math.Round(value, precision, pTipoRedondeo);
        }
        #endregion
        #endregion
    }
}
