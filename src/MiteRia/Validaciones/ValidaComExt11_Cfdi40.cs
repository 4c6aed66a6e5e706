/*
 * Checks a CFDI 4.0 invoice XML against foreign-trade rules for its cce11:ComercioExterior
 * complement, collecting every failure as a coded line rather than stopping at the first. The
 * constructor reads TipoDeComprobante and Fecha, dates the catalog lookups by Fecha and registers
 * the XPath prefixes. esComprobanteComExt11ValidoReglasSAT clears the shared msgError buffer and
 * runs the general Comprobante, Emisor, Receptor and Concepto checks. Only when the complement
 * exists does it go on to the complement checks through Emisor, Propietario, Receptor,
 * Destinatario and Mercancia. The document is valid exactly when the buffer stays empty. Counts
 * and sums use XPathEvaluate on an XDocument copy; node reads use the XmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using MiteRia.DAL;
using MySql.Data.MySqlClient;
using MiteRia.Utils;

namespace MiteRia.Validaciones
{
    /// <summary>
    /// Validates the one CFDI passed to its constructor; the entry point may be called more than
    /// once, and each call starts from an empty message buffer.
    /// </summary>
    public class ValidaComExt11_Cfdi40
    {
        /// <summary>
        /// The document as given; all SelectNodes and SelectSingleNode queries and attribute reads
        /// run against this instance.
        /// </summary>
        private XmlDocument xmlCfdi;
        /// <summary>
        /// A separate LINQ to XML tree loaded from xmlCfdi in the constructor. It is used only with
        /// XPathEvaluate, so that count() and sum() expressions return numbers (as double) instead
        /// of node sets.
        /// </summary>
        private XDocument xDocCfdi;
        /// <summary>
        /// Maps the prefixes cfdi, cce11 and cartaporte20 to their namespace URIs. Every XPath
        /// query passes it, so queries match by namespace whatever prefixes the document itself
        /// declares.
        /// </summary>
        private XmlNamespaceManager nms;
        /// <summary>
        /// Root TipoDeComprobante value, read once in the constructor; the rules compare it with I,
        /// E and T.
        /// </summary>
        private string TipoDeComprobante;
        /// <summary>
        /// Line terminator appended to each message, so msgError holds one coded error per line.
        /// </summary>
        internal static readonly string vbCrLf = System.Environment.NewLine;

        /// <summary>
        /// Catalog queries used for the Incoterm, tariff fraction, customs unit, tax id and foreign
        /// postal code checks.
        /// </summary>
        private CatalogosBdSat_DAL consultaCatSat;
        /// <summary>
        /// Catalog queries used for Mexican state, municipality, locality, colony and postal code
        /// keys, EU membership and currency decimals.
        /// </summary>
        private Catalogos40BdSAT_DAL consultaCat40Sat;
        /// <summary>
        /// Shared buffer every check appends to. It is cleared by the constructor and by the entry
        /// point, and an empty buffer means the document passed.
        /// </summary>
        private string msgError = "";
        /// <summary>
        /// Starts at the current time but is overwritten by the constructor with the root Fecha; it
        /// is passed to the tariff fraction validity lookup.
        /// </summary>
        private DateTime fechaCfdi = System.DateTime.Now;

        /// <summary>
        /// Throws unless the document has non-empty InnerXml and the connection string is
        /// non-empty. The root must carry Fecha and TipoDeComprobante, since both are read without
        /// null checks. Fecha is parsed with Convert.ToDateTime and given to both catalog objects,
        /// so their lookups can depend on the document date.
        /// </summary>
        public ValidaComExt11_Cfdi40(XmlDocument xml, string pCadConex)
        {
            msgError = "";

            if (xml == null || xml.InnerXml.Length == 0 || string.IsNullOrEmpty(pCadConex))
            {
                throw new Exception("El XML del Cfdi y la Cadena de Conexion es requerido.");
            }

            xmlCfdi = xml;
            // Builds the LINQ copy from the same nodes through an XmlNodeReader, so both trees
            // describe the document as it is at construction time.
            xDocCfdi = XDocument.Load(new XmlNodeReader(xmlCfdi));

            consultaCatSat = new CatalogosBdSat_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            consultaCat40Sat = new Catalogos40BdSAT_DAL(pCadConex, Convert.ToDateTime(xml.DocumentElement.Attributes["Fecha"].Value));
            this.TipoDeComprobante = xmlCfdi.DocumentElement.Attributes["TipoDeComprobante"].Value;
            this.fechaCfdi = Convert.ToDateTime(xmlCfdi.DocumentElement.Attributes["Fecha"].Value);

            // Must run before any validation method, because every XPath query takes nms.
            getXmlNamespaceManager();
        }
        
        private void getXmlNamespaceManager()
        {
            nms = new XmlNamespaceManager(xmlCfdi.NameTable);
            // These prefixes are the ones the XPath strings use; the document may bind other
            // prefixes to the same URIs and still match.
            nms.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
            nms.AddNamespace("cce11", "http://www.sat.gob.mx/ComercioExterior11");
            nms.AddNamespace("cartaporte20", "http://www.sat.gob.mx/CartaPorte20");
        }

        /// <summary>
        /// Formats one error line as code, dash, description, period and line break. For example,
        /// ("CCE105", "text") gives "CCE105 - text." followed by the newline.
        /// </summary>
        private string formaMsgError(string codigoError, string descripcion)
        {
            return string.Format("{0} - {1}.{2}", codigoError, descripcion, vbCrLf);
        }

        /// <summary>
        /// Entry point. It returns true only when no check appended anything, and hands the full
        /// multi-line text back through strMsgError, which is empty on success. The general checks
        /// always run. The complement checks run only when a cce11:ComercioExterior node appears
        /// anywhere, since the // query does not require it to sit under Complemento.
        /// </summary>
        public bool esComprobanteComExt11ValidoReglasSAT(ref string strMsgError)
        {
            // Reset so that repeated calls on the same instance do not carry earlier messages.
            msgError = "";

            validaComprobante();
            if (xmlCfdi.DocumentElement.SelectSingleNode("//cce11:ComercioExterior", nms) != null)
            {
                validaComplementoComercioExterior();
            }

            strMsgError = msgError;

            return msgError == "";
        }
        
        /// <summary>
        /// Runs the general CFDI checks in a fixed order. Each appends independently, so one
        /// failure does not stop the rest.
        /// </summary>
        private void validaComprobante()
        {
            validaNodoComprobante();
            validaNodoInformacionGlobal();
            validaNodoEmisor();
            validaNodoReceptor();
            validaNodosConcepto();
        }

        /// <summary>
        /// Cross-checks TipoDeComprobante and Exportacion against the complement's MotivoTraslado
        /// and Propietario nodes. MotivoTraslado stays null when the complement or the attribute is
        /// missing, and the rules below treat null and empty alike where they use IsNullOrEmpty.
        /// </summary>
        private void validaNodoComprobante()
        {
            XmlNode cctNodo = null;
            string MotivoTraslado = null;

            // Only a complement placed under cfdi:Complemento counts here; one placed elsewhere
            // leaves cctNodo null.
            cctNodo = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);
            if (cctNodo != null)
            {
                if (cctNodo.Attributes["MotivoTraslado"] != null)
                {
                    MotivoTraslado = cctNodo.Attributes["MotivoTraslado"].Value;
                }
            }

            // Any type other than I, E or T is rejected.
            if ((this.TipoDeComprobante != "I") && (this.TipoDeComprobante != "E") && (this.TipoDeComprobante != "T"))
            {
                msgError += formaMsgError("CCE101", string.Format("El atributo cfdi:Comprobante:TipoDeComprobante <{0}> no cumple con alguno de los valores permitidos para este complemento", this.TipoDeComprobante));
            }

            // A traslado needs MotivoTraslado. This is also reached when the complement is absent,
            // because MotivoTraslado is then null.
            if (this.TipoDeComprobante == "T" && string.IsNullOrEmpty(MotivoTraslado))
            {
                msgError += formaMsgError("CCE178", string.Format("Error no clasificado. El atributo MotivoTraslado se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante tiene el valor <T>", ""));
            }

            // MotivoTraslado can only be 05 when it was read from cctNodo, so cctNodo is non-null
            // here. The child is found by its qualified name cce11:Propietario.
            if (this.TipoDeComprobante == "T" && !string.IsNullOrEmpty(MotivoTraslado) && MotivoTraslado == "05" && cctNodo["cce11:Propietario"] == null)
            {
                msgError += formaMsgError("CCE102", string.Format("El nodo Propietario se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante tiene el valor <T> y MotivoTraslado tiene la clave <05>", ""));
            }

            // Reverse of the previous rule: outside the case of T with 05, any Propietario child
            // is reported. For example, type E with MotivoTraslado 01 and a Propietario gives
            // CCE103 with the values E and 01; a missing MotivoTraslado shows as nulo.
            if (!(this.TipoDeComprobante == "T" && MotivoTraslado == "05"))
            {
                if (cctNodo != null && cctNodo["cce11:Propietario"] != null)
                {
                    msgError += formaMsgError("CCE103", string.Format("El nodo Propietario no se debe registrar cuando el atributo cfdi:Comprobante:TipoDeComprobante <{0}> tiene un valor distinto de <T> y MotivoTraslado <{1}> tiene una clave distinta de <05>",
                        this.TipoDeComprobante, string.IsNullOrEmpty(MotivoTraslado) ? "nulo" : MotivoTraslado));
                }
            }

            if (this.TipoDeComprobante == "I")
            {
                if (!string.IsNullOrEmpty(MotivoTraslado) || (cctNodo != null && cctNodo["cce11:Propietario"] != null))
                {
                    msgError += formaMsgError("CCE178", string.Format("Error no clasificado. Si el tipo de  comprobante registrado  es <I>, el Motivo Traslado y la sección Propietario no deben existir", ""));
                }
            }

            // Assumes the root carries Exportacion. With the value 02, the complement must exist
            // under cfdi:Complemento.
            if (xmlCfdi.DocumentElement.Attributes["Exportacion"].Value == "02")
            {
                if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms).Count == 0)
                {
                    msgError += formaMsgError("CCE104", string.Format("La clave registrada en el atributo Exportacion contiene un valor <02> y no se cuenta con el complemento de Comercio Exterior", ""));
                }
            }

        }
        
        /// <summary>
        /// Any cfdi:InformacionGlobal node is reported once, however many there are.
        /// </summary>
        private void validaNodoInformacionGlobal()
        {
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:InformacionGlobal", nms).Count > 0)
            {
                msgError += formaMsgError("CCE105", string.Format("Se registro información en el nodo InformacionGlobal y no debe existir registro", ""));
            }
        }
        
        /// <summary>
        /// Assumes cfdi:Emisor exists. Only the presence of FacAtrAdquirente is tested; its value
        /// is not read.
        /// </summary>
        private void validaNodoEmisor()
        {
            XmlNode emiNodo = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms);

            if (emiNodo.Attributes["FacAtrAdquirente"] != null)
            {
                msgError += formaMsgError("CCE106", string.Format("Se registró información en el atributo FacAtrAdquirente y no debe existir registro.", ""));
            }
        }

        /// <summary>
        /// Assumes both Emisor and Receptor exist and carry Rfc. An income invoice may not use the
        /// receptor value XAXX010101000, and a traslado must have a receptor Rfc equal to the
        /// emisor Rfc. Both comparisons are exact and case-sensitive.
        /// </summary>
        private void validaNodoReceptor()
        {
            XmlNode cteNodo = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor", nms);
            string emisorRfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor", nms).Attributes["Rfc"].Value;

            if ((this.TipoDeComprobante == "I") && (cteNodo.Attributes["Rfc"].Value == "XAXX010101000"))
            {
                msgError += formaMsgError("CCE107", string.Format("El atributo cfd:Comprobante:Receptor:Rfc <{0}> no tiene un RFC registrado en la lista de RFC inscritos no cancelados del SAT (l_RFC), ni el valor <XEXX010101000> o se encuentra vacío.", cteNodo.Attributes["Rfc"].Value));
            }

            if ((this.TipoDeComprobante == "T") && (cteNodo.Attributes["Rfc"].Value != emisorRfc))
            {
                msgError += formaMsgError("CCE108", string.Format("El atributo cfdi:Comprobante:Receptor:Rfc <{0}> tiene un valor diferente al registrado en el atributo cfdi:Comprobante:Emisor:Rfc <{1}> o se encuentra vacío.", cteNodo.Attributes["Rfc"].Value, emisorRfc));
            }
        }

        /// <summary>
        /// Applies the per-concept rules to every cfdi:Concepto, so several bad concepts give one
        /// message per concept and rule. ObjetoImp must be present on every concept, since it is
        /// read without a check.
        /// </summary>
        private void validaNodosConcepto()
        {
            XmlNodeList conNodos = xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms);

            foreach (XmlNode conNodo in conNodos)
            {
                // ObjetoImp 02 requires a child cfdi:Impuestos node.
                if (conNodo.Attributes["ObjetoImp"].Value == "02" && conNodo["cfdi:Impuestos"] == null)
                {
                    msgError += formaMsgError("CCE110", string.Format("Se registro la clave <02> en el atributo objetoImp y no se tiene información registrada en el nodo cfdi:concepto:impuestos", ""));
                }

                // For a traslado, every concept must use ObjetoImp 01.
                if (TipoDeComprobante == "T" && conNodo.Attributes["ObjetoImp"].Value != "01")
                {
                    msgError += formaMsgError("CCE111", string.Format("El campo TipoDeComprobante tiene el valor <T> y la clave registrada en el campo ObjetoImp <{0}> es diferente de <01>", conNodo.Attributes["ObjetoImp"].Value));
                }

                // ACuentaTerceros, CuentaPredial and InformacionAduanera children are each
                // reported when present. The test looks only at direct children with that
                // qualified name.
                if (conNodo["cfdi:ACuentaTerceros"] != null)
                {
                    msgError += formaMsgError("CCE112", string.Format("Se registro información en el nodo ACuentaTerceros y no debe existir", ""));
                }

                if (conNodo["cfdi:CuentaPredial"] != null)
                {
                    msgError += formaMsgError("CCE113", string.Format("Se registro información en el nodo CuentaPredial y no debe existir", ""));
                }

                if (conNodo["cfdi:InformacionAduanera"] != null)
                {
                    msgError += formaMsgError("CCE178", string.Format("Error no clasificado. Nodo Concepto.InformacionAduanera no debe registrarse", ""));
                }
            }
        }
        
        /// <summary>
        /// Runs the complement checks. Propietario and Destinatario validations are skipped when
        /// those nodes are absent. The Emisor and Receptor checks always run, because their absence
        /// is itself a rule. The Mercancia checks run only when a Mercancias node exists.
        /// </summary>
        private void validaComplementoComercioExterior()
        {
            validaNodoComercioExterior();
            validaNodoComercioExteriorEmisor();
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Propietario", nms).Count > 0)
            {
                validaNodoComercioExteriorPropietarios();
            }
            validaNodoComercioExteriorReceptor();

            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Destinatario", nms).Count > 0)
            {
                validaNodoComercioExteriorDestinatarios();
            }

            // Becomes true at the first concept whose NoIdentificacion matches some Mercancia;
            // concepts without NoIdentificacion are ignored here.
            bool conceptoMercanciaFlag = false;
            //registros con atributos NoIdentificacion de conceptos que tengan un correspondiente en mercancias

            string noIdentificacion = string.Empty;
            object res;
            foreach (XmlNode conceptoNode in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto", nms))
            {
                // A missing NoIdentificacion becomes null, and that concept is skipped by the test
                // below.
                noIdentificacion = conceptoNode.Attributes["NoIdentificacion"] != null ? conceptoNode.Attributes["NoIdentificacion"].Value : null;

                if (!string.IsNullOrEmpty(noIdentificacion))
                {
                    // count() over the XDocument returns a double. The NoIdentificacion text goes
                    // through getLiteralXPath, so quotes inside it cannot break the expression.
                    res = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {0}])",
                            getLiteralXPath(noIdentificacion)), nms);
                    if (res != null)
                    {
                        if (Convert.ToInt16(res) > 0)
                        {
                            conceptoMercanciaFlag = true;
                            // One match satisfies the rule, so the loop stops early.
                            break;
                        }
                    }
                }
            }

            // Also fires when no concept has NoIdentificacion or when there are no Mercancia nodes
            // at all.
            if (!conceptoMercanciaFlag)
            {
                msgError += formaMsgError("CCE178", string.Format("Error no clasificado: Al menos uno de los elementos registrados en en cfdi:Comprobante:Conceptos, debe tener un registro relacionado en el nodo mercancías", ""));
            }

            // validaNodoComercioExteriorMercancias runs before
            // validaNodoComercioExteriorMercanciasAtributos. Both only read the document and
            // append to msgError, and each computes its own counts and exchange rates.
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias", nms).Count > 0)
            {
                validaNodoComercioExteriorMercancias();
                validaNodoComercioExteriorMercanciasAtributos();
            }
        }

        /// <summary>
        /// Checks the complement node itself, in this order: uniqueness and placement; coexistence
        /// with other complements; MotivoTraslado and Propietario; the TipoOperacion 2
        /// requirements; the certificate and trusted-exporter rules; and TotalUSD against the sum
        /// of ValorDolares. The two early returns matter, because after them cctNodo2 is known to
        /// exist, and the unguarded attribute reads below rely on that.
        /// </summary>
        private void validaNodoComercioExterior()
        {
            object objResEval;
            string s = "";
            string motivoTraslado = null;
            // cctNodo finds the complement anywhere, while cctNodo2 finds it only under
            // cfdi:Complemento. Once both guards below pass, they name the same node.
            XmlNode cctNodo = xmlCfdi.DocumentElement.SelectSingleNode("//cce11:ComercioExterior", nms);
            XmlNode cctNodo2 = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior", nms);
            // Non-null only when a cfdi:CfdiRelacionados node has TipoRelacion 05; its children
            // are not examined.
            XmlNode relTNodo = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:CfdiRelacionados[@TipoRelacion = '05']", nms);
            XmlNode merNodos = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias", nms);
            // Attributes that TipoOperacion 2 requires. They are checked one by one, so each
            // missing name gets its own CCE120 line.
            List<string> listAtribOp = new List<string>() { "ClaveDePedimento", "CertificadoOrigen", "Incoterm", "Subdivision", "TipoCambioUSD", "TotalUSD" };
            string numCertificadoOrigen = null;
            string cteDomPais = null;
            string atrTotalUsd = null;
            decimal? attrUsd = null;
            decimal? sumMercanciasAtrValDol = null;
            

            // The entry point calls this method only after finding at least one complement, so
            // this catches two or more.
            if (xmlCfdi.DocumentElement.SelectNodes("//cce11:ComercioExterior", nms).Count != 1)
            {
                msgError += formaMsgError("CCE114", string.Format("El nodo cce11:ComercioExterior no puede registrarse más de una vez", ""));
                return;
            }

            // Compares the parent's qualified name, so the parent must be written with the cfdi
            // prefix, not merely be in the cfdi namespace.
            if (cctNodo.ParentNode.Name != "cfdi:Complemento")
            {
                msgError += formaMsgError("CCE115", string.Format("El nodo cce11:ComercioExterior debe registrarse como un nodo hijo del nodo Complemento en el CFDI. (Esta en: <{0}>)", cctNodo.ParentNode.Name));
                return;
            }

            if (cctNodo2.Attributes["MotivoTraslado"] != null)
            {
                motivoTraslado = cctNodo2.Attributes["MotivoTraslado"].Value;
            }

            // TipoOperacion is read without a null check, so the complement must carry it.
            string tipoOperacion = cctNodo2.Attributes["TipoOperacion"].Value;

            if (cctNodo2.Attributes["CertificadoOrigen"] != null)
            {
                numCertificadoOrigen = cctNodo2.Attributes["CertificadoOrigen"].Value;
            }

            atrTotalUsd = cctNodo2.Attributes["TotalUSD"] == null ? null : cctNodo2.Attributes["TotalUSD"].Value;
            // attrUsd is null when TotalUSD is missing. The string form is kept separately for the
            // decimal-count check.
            attrUsd = cctNodo2.Attributes["TotalUSD"] != null ? (decimal?)Convert.ToDecimal(cctNodo2.Attributes["TotalUSD"].Value) : null;

            if (cctNodo2["cce11:Mercancias"] != null)
            {
                // XPath sum converts each ValorDolares to a number and adds them. With a
                // Mercancias node but no Mercancia children, it yields 0, not null.
                objResEval = xDocCfdi.XPathEvaluate("sum(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia/@ValorDolares)", nms);
                sumMercanciasAtrValDol = objResEval != null ? (decimal?)Convert.ToDecimal(objResEval) : null;
            }
            else { sumMercanciasAtrValDol = null; }

            // Collects the prefix of every Complemento child outside the allowed set tfd,
            // implocal, leyendasFisc, registrofiscal, cartaporte20 and cce11. Matching is on the
            // literal prefix written in the document, not on the namespace.
            foreach (XmlNode lComNode in xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento", nms).ChildNodes)
            {
                if (lComNode.Prefix != "tfd" && lComNode.Prefix != "implocal" && lComNode.Prefix != "leyendasFisc" &&
                    lComNode.Prefix != "registrofiscal" && lComNode.Prefix != "cartaporte20" && lComNode.Prefix != "cce11")
                {
                    s = s + lComNode.Prefix + ", ";
                }
            }
            if (s != "")
            {
                // Drops the trailing separator. For example, children with prefixes ab and cd
                // build "ab, cd, ", which becomes "ab, cd".
                s = s.Remove(s.Length - 2);

                msgError += formaMsgError("CCE116", string.Format("El nodo cce11:ComercioExterior solo puede coexistir con los complementos Timbre Fiscal Digital, otros derechos e impuestos, leyendas fiscales, CFDI registro fiscal y Carta Porte. (Existen: <{0}>)", s));
            }

            // MotivoTraslado is allowed only on a traslado.
            if (!string.IsNullOrEmpty(motivoTraslado) && this.TipoDeComprobante != "T")
            {
                msgError += formaMsgError("CCE178", string.Format("Error no clasificado. El atributo MotivoTraslado únicamente deberá ser registrado cuando el CFDI sea tipo <traslado (T)>", ""));
            }

            // MotivoTraslado 01 needs a CfdiRelacionados node with TipoRelacion 05.
            if (motivoTraslado == "01" && relTNodo == null)
            {
                msgError += formaMsgError("CCE118", string.Format("Se registró la clave <01> en el atributo cce11:ComercioExterior:MotivoTraslado y no existe el atributo cfdi:Relacionados:TipoRelacion o el UUID de la factura de la enajenación no se registró o no cumple con la estructura.", ""));
            }

            // Only direct Propietario children of the complement are counted.
            bool hasPropietariosFlag = cctNodo2.SelectNodes("./cce11:Propietario", nms).Count > 0;
            // With MotivoTraslado 05, at least one Propietario is required. With any other value,
            // or with none, Propietario must be absent; a null MotivoTraslado prints as nothing
            // between the angle brackets.
            if (motivoTraslado == "05")
            {
                if (!hasPropietariosFlag)
                {
                    msgError += formaMsgError("CCE119", string.Format("Se registró la clave <05> en el atributo cce11:ComercioExterior:MotivoTraslado y no existe al menos un nodo <Propietario> (No existen)", ""));
                }
            }
            else
            {
                if (hasPropietariosFlag)
                    msgError += formaMsgError("CCE119", string.Format("Se registro la clave <{0}> en el atributo cce11:ComercioExterior:MotivoTraslado y NO debe existir registro del nodo <Propietario>", motivoTraslado));
            }

            // Only TipoOperacion 2 carries extra requirements here; every other value passes
            // through the switch without a check.
            if (tipoOperacion != null)
            {
                switch (tipoOperacion)
                {
                    case "2":
                        foreach (string op in listAtribOp)
                        {
                            if (!((System.Xml.XmlElement)cctNodo2).HasAttribute(op))
                                msgError += formaMsgError("CCE120", string.Format("La clave registrada en el atributo cce11:ComercioExterior:TipoOperacion es <2> y no se registró información en alguno de los atributos ClaveDePedimento, CertificadoOrigen, Incoterm, Subdivision, TipoCambioUSD, TotalUSD y Mercancias. ({0})", op));
                        }

                        // Mercancias itself is also required for TipoOperacion 2, and its absence
                        // is reported as a separate CCE120 line.
                        if (merNodos == null)
                        {
                            msgError += formaMsgError("CCE120", string.Format("La clave registrada en el atributo cce11:ComercioExterior:TipoOperacion es <2> y no se registró información en alguno de los atributos ClaveDePedimento, CertificadoOrigen, Incoterm, Subdivision, TipoCambioUSD, TotalUSD y Mercancias. ({0})", "Nodo Mercancias"));
                        }
                        break;
                }
            }


            // CertificadoOrigen 0 forbids NumCertificadoOrigen. Any other value, or a missing
            // CertificadoOrigen, skips the rule.
            if (numCertificadoOrigen == "0" && cctNodo2.Attributes["NumCertificadoOrigen"] != null)
            {
                msgError += formaMsgError("CCE121", string.Format("El valor de cce11:ComercioExterior:CertificadoOrigen es <0> y se registró el atributo cce11:ComercioExterior:NumCertificadoOrigen <{0}>.",
                                            cctNodo2.Attributes["NumCertificadoOrigen"].Value));
            }

            // When NumeroExportadorConfiable is present, the receptor country and every
            // destinatario country must be EU members according to the catalog. A missing receptor
            // Domicilio Pais skips the receptor part, but every destinatario Domicilio must carry
            // Pais.
            if (cctNodo2.Attributes["NumeroExportadorConfiable"] != null)
            {
                XmlNode recDomNode = cctNodo2.SelectSingleNode("./cce11:Receptor/cce11:Domicilio/@Pais", nms);

                if (recDomNode != null && !consultaCat40Sat.esPaisIntegranteDeUnionEuropea(recDomNode.Value))
                {
                    msgError += formaMsgError("CCE122", string.Format("Se registró el atributo cce11:ComercioExterior:NumeroExportadorConfiable <{0}> y la clave de país del receptor <{1}> o del destinatario no corresponde a un país del catálogo catCFDI:c_Pais donde la columna Agrupación tenga el valor Unión Europea.", cctNodo2.Attributes["NumeroExportadorConfiable"].Value, recDomNode.Value));
                }

                foreach (XmlNode destDomNode in cctNodo2.SelectNodes("./cce11:Destinatario/cce11:Domicilio", nms))
                {
                    cteDomPais = destDomNode.Attributes["Pais"].Value;

                    if (!consultaCat40Sat.esPaisIntegranteDeUnionEuropea(cteDomPais))
                    {
                        msgError += formaMsgError("CCE122", string.Format("Se registró el atributo cce11:ComercioExterior:NumExportadorConfiable <{0}> y la clave de país del receptor o del destinatario <{1}> no corresponde a un país del catálogo catCFDI:c_Pais donde la columna Agrupación tenga el valor Unión Europea.",
                            cctNodo2.Attributes["NumeroExportadorConfiable"].Value, cteDomPais));
                    }

                }
            }


            // Nullable comparison: the values are equal when both match or both are null. TotalUSD
            // 150.00 with ValorDolares 100.00 and 50.00 passes. TotalUSD without Mercancias
            // compares a value with null and fails, and so does Mercancias without TotalUSD. With
            // both absent, the check passes.
            if (attrUsd != sumMercanciasAtrValDol)
            {
                msgError += formaMsgError("CCE124", string.Format("El atributo cce11:ComercioExterior:TotalUSD <{0}> no coincide con la suma de ValorDolares de las Mercancias <{1}>",
                                            attrUsd, sumMercanciasAtrValDol));
            }

            // TotalUSD must have exactly two digits after the point: "150.00" passes, while
            // "150.5" and "150" fail.
            if (atrTotalUsd != null && getLongitudDecimales(atrTotalUsd) != 2)
            {
                msgError += formaMsgError("CCE125", string.Format("El atributo cce11:ComercioExterior:TotalUSD <{0}> contiene un número de decimales distinto a 2",
                                            atrTotalUsd));
            }

            // Incoterm, when present, must exist in c_INCOTERM as resolved by the catalog object
            // for the document date.
            if (cctNodo2.Attributes["Incoterm"] != null)
            {
                if (!consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_INCOTERM, cctNodo2.Attributes["Incoterm"].Value))
                    msgError += formaMsgError("CCE178", string.Format("Error no clasificado. La Clave Incoterm <{0}> no existe en el catálogo del SAT o no está vigente", cctNodo2.Attributes["Incoterm"].Value));
            }

            // Subdivision, when present, must be the string 0. A value such as 00 fails because
            // the comparison is textual.
            if (cctNodo2.Attributes["Subdivision"] != null)
            {
                if (cctNodo2.Attributes["Subdivision"].Value != "0")
                {
                    msgError += formaMsgError("CCE178", string.Format("Error no clasificado. El atributo Subdivision <{0}> debe tener el valor <0>", cctNodo2.Attributes["Subdivision"].Value));
                }
            }

        }
        
        /// <summary>
        /// Applies the complement's emisor rules. The CFDI emisor Rfc drives the Curp rule: 12
        /// characters forbid Curp, 13 require it, and other lengths skip the rule. The complement
        /// Emisor must also carry a Domicilio, which is then validated.
        /// </summary>
        private void validaNodoComercioExteriorEmisor()
        {
            XmlNode emiNodo = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Emisor", nms);
            string emisorRfc = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor/@Rfc", nms).Value;

            switch (emisorRfc.Length)
            {
                case 12:
                    if (emiNodo != null && emiNodo.Attributes["Curp"] != null)
                    {
                        msgError += formaMsgError("CCE126", string.Format("La longitud del atributo Rfc <{1}> del nodo cfdi:Comprobante:Emisor es igual a 12 y se registró el atributo cce11:ComercioExterior:Emisor:Curp <{0}>",
                            emiNodo.Attributes["Curp"].Value, emisorRfc));
                    }
                    break;

                case 13:
                    // A missing complement Emisor node counts as a missing Curp and gives the same
                    // CCE127 text.
                    if (emiNodo == null)
                    {
                        msgError += formaMsgError("CCE127", string.Format("Debe registrarse el atributo cce11:ComercioExterior:Emisor:Curp (Rfc del nodo cfdi:Comprobante:Emisor <{0}> es de longitud 13)", emisorRfc));
                    }
                    else
                    {
                        if (emiNodo.Attributes["Curp"] == null)
                            msgError += formaMsgError("CCE127", string.Format("Debe registrarse el atributo cce11:ComercioExterior:Emisor:Curp (Rfc del nodo cfdi:Comprobante:Emisor <{0}> es de longitud 13)", emisorRfc));
                    }
                    break;
            }

            // Reported once, whether the whole Emisor node or only its Domicilio is absent.
            if (emiNodo == null || emiNodo["cce11:Domicilio"] == null)
            {
                msgError += formaMsgError("CCE128", string.Format("La versión del CFDI es 4.0 y no se registró el nodo cce11:ComercioExterior:Emisor:Domicilio", ""));
            }

            // The address check runs only when the node exists, because it reads Pais, Estado and
            // CodigoPostal without null checks.
            if (emiNodo != null && emiNodo["cce11:Domicilio"] != null)
            {
                validaNodoComercioExteriorEmisorDomicilio();
            }

        }

        /// <summary>
        /// Validates the emisor address against Mexican catalogs: Estado, Municipio, Localidad,
        /// Colonia and CodigoPostal must be consistent keys. Estado and CodigoPostal are required;
        /// the others are checked only when present. Each rule appends its own message.
        /// </summary>
        private void validaNodoComercioExteriorEmisorDomicilio()
        {
            XmlNode emiDomNode = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Emisor/cce11:Domicilio", nms);

            // A Pais other than MEX is reported, but the following checks still look up Estado and
            // the other keys in the Mexican catalogs.
            if (emiDomNode.Attributes["Pais"].Value != "MEX")
            {

                msgError += formaMsgError("CCE129", string.Format("El atributo cce11:ComercioExterior:Emisor:Domicilio:Pais <{0}> contiene una clave distinta de <MEX>", emiDomNode.Attributes["Pais"].Value));
            }

            if (!consultaCat40Sat.existeCveEstadoEnPaisMex(emiDomNode.Attributes["Estado"].Value))
            {
                msgError += formaMsgError("CCE130", string.Format("El atributo cce11:ComercioExterior:Emisor:Domicilio:Estado <{0}> contiene una clave distinta del catálogo catCFDI:c_Estado donde la columna c_Pais tiene el valor <MEX>", emiDomNode.Attributes["Estado"].Value));
            }

            if (emiDomNode.Attributes["Municipio"] != null)
            {
                if (!consultaCat40Sat.existeMunicipioEnEstadoEnPaisMex(emiDomNode.Attributes["Municipio"].Value, emiDomNode.Attributes["Estado"].Value))
                {
                    msgError += formaMsgError("CCE131", string.Format("El atributo cce11:ComercioExterior:Emisor:Domicilio:Municipio <{0}> contiene una clave distinta del catálogo catCFDI:c_Municipio donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{1}>",
                        emiDomNode.Attributes["Municipio"].Value, emiDomNode.Attributes["Estado"].Value));
                }
            }

            if (emiDomNode.Attributes["Localidad"] != null)
            {
                if (!consultaCat40Sat.existeLocalidadEnEstadoEnPaisMex(emiDomNode.Attributes["Localidad"].Value, emiDomNode.Attributes["Estado"].Value))
                {
                    msgError += formaMsgError("CCE132", string.Format("El atributo cce11:ComercioExterior:Emisor:Domicilio:Localidad <{0}> contiene una clave distinta del catálogo catCFDI:c_Localidad donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{1}>",
                        emiDomNode.Attributes["Localidad"].Value, emiDomNode.Attributes["Estado"].Value));
                }
            }

            if (emiDomNode.Attributes["Colonia"] != null)
            {
                // A Colonia that does not match the key pattern of ValidaRegex.esCE_ClaveColonia
                // is accepted without a catalog lookup; only key-shaped values are checked against
                // the postal code.
                if (ValidaRegex.esCE_ClaveColonia(emiDomNode.Attributes["Colonia"].Value) && !consultaCat40Sat.existeColoniaEnCodigoPostal(emiDomNode.Attributes["Colonia"].Value, emiDomNode.Attributes["CodigoPostal"].Value))
                {
                    msgError += formaMsgError("CCE133", string.Format("  El atributo cce11:ComercioExterior:Emisor:Domicilio:Colonia <{0}> contiene una clave distinta del catálogo catCFDI:c_Colonia donde la columna c_CodigoPostal debe ser igual a la clave registrada en el atributo CodigoPostal <{1}>",
                        emiDomNode.Attributes["Colonia"].Value, emiDomNode.Attributes["CodigoPostal"].Value));
                }
            }

            // Municipio and Localidad are passed as null when absent, and the lookup decides how
            // to match them. The message shows nulo in their place.
            if (!consultaCat40Sat.existeCpEnEstadoMunicipioyLocalidad(
                emiDomNode.Attributes["CodigoPostal"].Value,
                emiDomNode.Attributes["Estado"].Value,
                emiDomNode.Attributes["Municipio"] == null ? null : emiDomNode.Attributes["Municipio"].Value,
                emiDomNode.Attributes["Localidad"] == null ? null : emiDomNode.Attributes["Localidad"].Value))
            {
                msgError += formaMsgError("CCE134", string.Format("El atributo cce11:ComercioExterior:Emisor:Domicilio:CodigoPostal <{0}> contiene una clave distinta del catálogo catCFDI:c_CodigoPostal donde la columna clave de c_Estado debe ser igual a la clave registrada en el atributo Estado <{1}>, la columna clave de c_Municipio debe ser igual a la clave registrada en el atributo Municipio <{2}> y si existe el atributo de Localidad, la columna clave de c_Localidad debe ser igual a la clave registrada en el atributo Localidad <{3}>",
                        emiDomNode.Attributes["CodigoPostal"].Value,
                        emiDomNode.Attributes["Estado"].Value,
                        emiDomNode.Attributes["Municipio"] == null ? "nulo" : emiDomNode.Attributes["Municipio"].Value,
                        emiDomNode.Attributes["Localidad"] == null ? "nulo" : emiDomNode.Attributes["Localidad"].Value));
            }
        }

        /// <summary>
        /// Checks every Propietario in the complement; NumRegIdTrib and ResidenciaFiscal are
        /// required, since both are read without null checks. Each id is tested twice: by the
        /// online-verification lookup, and against the country's format pattern, whose text comes
        /// back in mensajeAuxiliar for the message.
        /// </summary>
        private void validaNodoComercioExteriorPropietarios()
        {
            string propNumRegIdTrib;
            string propResFiscal;
            string mensajeAuxiliar;

            foreach (XmlNode propNode in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Propietario", nms))
            {
                propNumRegIdTrib = propNode.Attributes["NumRegIdTrib"].Value;
                propResFiscal = propNode.Attributes["ResidenciaFiscal"].Value;
                // Reset for each owner, so a pattern text from the previous owner cannot appear in
                // this message.
                mensajeAuxiliar = "";

                if (!consultaCatSat.esNumRegIdTribVerificadoEnLinea(propNumRegIdTrib, propResFiscal))
                {
                    msgError += formaMsgError("CCE135", string.Format("El atributo cce11:ComercioExterior:Propietario:NumRegIdTrib <{0}> no existe en el registro del país indicado en el atributo cce1:Propietario:ResidenciaFiscal <{1}> de acuerdo al mecanismo de verificación en línea.",
                        propNumRegIdTrib, propResFiscal));
                }

                if (!consultaCatSat.esNumRegIdTribAcordeAPatronDePais(propNumRegIdTrib, propResFiscal, ref mensajeAuxiliar))
                {
                    msgError += formaMsgError("CCE136", string.Format("El atributo cce11:ComercioExterior:Propietario:NumRegIdTrib <{0}> no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{1}> del país indicado en el atributo cce1:Propietario:ResidenciaFiscal <{2}>",
                        propNumRegIdTrib, mensajeAuxiliar, propResFiscal));
                }
            }
        }
        
        /// <summary>
        /// Checks the complement Receptor against the CFDI emisor and receptor Rfc values, which
        /// must both exist. Identical Rfc values forbid the node. Receptor Rfc XEXX010101000
        /// requires NumRegIdTrib, and any other Rfc forbids it. A present node needs a Domicilio.
        /// NumRegIdTrib is then checked against the Domicilio country before the address itself is
        /// validated.
        /// </summary>
        private void validaNodoComercioExteriorReceptor()
        {
            XmlNode cctRecNodo = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Receptor", nms);
            XmlNode emisorRfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Emisor/@Rfc", nms);
            XmlNode recRfc = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Receptor/@Rfc", nms);

            string res = "";

            // Exact string comparison of the two Rfc values.
            if (emisorRfc.Value == recRfc.Value && cctRecNodo != null)
            {
                msgError += formaMsgError("CCE178", string.Format("Error no clasificado: Si el Emisor.Rfc <{0}> es igual que el Receptor.Rfc <{1}>, el nodo cce11:ComercioExterior/Receptor no debe existir",
                            emisorRfc.Value, recRfc.Value));
            }

            if (recRfc.Value == "XEXX010101000")
            {
                if (cctRecNodo == null || cctRecNodo.Attributes["NumRegIdTrib"] == null)
                {
                    msgError += formaMsgError("CCE137", string.Format("No se registró información en el atributo NumRegIdTrib del nodo Receptor (Rfc del nodo Receptor es <XEXX010101000>)", recRfc.Value));
                }
            }
            else
            {
                if (cctRecNodo != null && cctRecNodo.Attributes["NumRegIdTrib"] != null)
                {
                    msgError += formaMsgError("CCE137", string.Format("No se registró información en el atributo NumRegIdTrib del nodo Receptor (Rfc del nodo Receptor <{0}>, no debe registrarse NumRegIdTrib <{1}>)", recRfc.Value, cctRecNodo.Attributes["NumRegIdTrib"].Value));
                }
            }

            if (cctRecNodo != null && cctRecNodo["cce11:Domicilio"] == null)
            {
                msgError += formaMsgError("CCE178", string.Format("Error no clasificado. El nodo cce11:ComercioExterior:Receptor:Domicilio debe registrarse para expresar el domicilio del receptor del comprobante", ""));
            }

            if (cctRecNodo != null && cctRecNodo.Attributes["NumRegIdTrib"] != null)
            {
                string numRegIdTrib = cctRecNodo.Attributes["NumRegIdTrib"].Value;
                string pais2 = "";

                // When the Domicilio is missing, pais2 stays empty, so the lookups below run with
                // an empty country. CCE178 above has already reported the missing Domicilio.
                if (cctRecNodo["cce11:Domicilio"] != null)
                {
                    pais2 = cctRecNodo["cce11:Domicilio"].Attributes["Pais"].Value;
                }

                // A MEX country key together with a foreign tax id is reported, and the remaining
                // checks still run.
                if (pais2 == "MEX")
                {
                    msgError += formaMsgError("CCE138", string.Format("La clave del país <{0}> de residencia fiscal del receptor registrada en el nodo Receptor:Domicilio es igual a <MEX> y se registró el atributo NumRegIdTrib.", pais2));
                }


                if (!consultaCatSat.esNumRegIdTribVerificadoEnLinea(numRegIdTrib, pais2))
                {
                    msgError += formaMsgError("CCE139", string.Format("El atributo cce11:ComercioExterior:Receptor:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna Formato de registro de identidad tributaria indicado en el atributo cfdi:Comprobante:Receptor:Domicilio:Pais <{1}>",
                            numRegIdTrib, pais2));

                }

                // res receives the country's pattern text for the message; it is declared once for
                // the whole method.
                if (!consultaCatSat.esNumRegIdTribAcordeAPatronDePais(numRegIdTrib, pais2, ref res))
                {
                    msgError += formaMsgError("CCE139", string.Format("El atributo cce11:ComercioExterior:Receptor:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{1}> indicado en el atributo cfdi:Comprobante:Receptor:Domicilio:Pais <{2}>",
                        numRegIdTrib, res, pais2));
                }
            }

            // Address validation is reached only when the Domicilio exists, since it reads Pais,
            // CodigoPostal and Estado without null checks.
            if (cctRecNodo != null && cctRecNodo["cce11:Domicilio"] != null)
            {
                validaNodoComercioExteriorReceptorDomicilio();
            }
        }

        /// <summary>
        /// Validates the receptor address. For Pais MEX, Colonia, Localidad and Municipio are
        /// checked against Mexican catalogs when present, and the postal code must agree with them.
        /// For any other country, the postal code must fit that country's pattern. Estado is always
        /// checked against the state catalog for the given country.
        /// </summary>
        private void validaNodoComercioExteriorReceptorDomicilio()
        {
            XmlNode cctRecDomNode = xmlCfdi.DocumentElement.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Receptor/cce11:Domicilio", nms);
            string RecPais = cctRecDomNode.Attributes["Pais"].Value;

            string CP = cctRecDomNode.Attributes["CodigoPostal"].Value;
            string estado = cctRecDomNode.Attributes["Estado"].Value;
            string colonia = null;
            string localidad = null;
            string municipio = null;
            string res = "";

            colonia = cctRecDomNode.Attributes["Colonia"] == null ? null : cctRecDomNode.Attributes["Colonia"].Value;
            localidad = cctRecDomNode.Attributes["Localidad"] == null ? null : cctRecDomNode.Attributes["Localidad"].Value;
            municipio = cctRecDomNode.Attributes["Municipio"] == null ? null : cctRecDomNode.Attributes["Municipio"].Value;

            // Unlike the emisor rule, a MEX Colonia that fails the key pattern is itself reported,
            // and a key-shaped one must also belong to the postal code.
            if (RecPais == "MEX" && colonia != null)
            {
                if (!ValidaRegex.esCE_ClaveColonia(colonia) || !consultaCat40Sat.existeColoniaEnCodigoPostal(colonia, CP))
                {
                    msgError += formaMsgError("CCE140", string.Format("La clave del atributo Pais es <MEX> y el atributo cce11:ComercioExterior:Receptor:Domicilio:Colonia <{0}> no tiene una clave del catálogo de colonia o la clave registrada en la columna código postal es diferente de la registrada en el atributo 'CodigoPostal'<{1}> ; o la clave numérica es diferente de cuatro posiciones",
                        colonia, CP));
                }
            }

            if (RecPais == "MEX" && localidad != null)
            {
                if (!consultaCat40Sat.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                {
                    msgError += formaMsgError("CCE141", string.Format("La clave del atributo Pais es <MEX>, el atributo cce11:ComercioExterior:Receptor:Domicilio:Localidad <{0}> tiene un valor no registrado en el catálogo de localidades catCFDI:c_Localidad; o la clave de la columna c_Estado es distinta a la registrada en el atributo Estado <{1}>", localidad, estado));
                }
            }

            if (RecPais == "MEX" && municipio != null)
            {
                if (!consultaCat40Sat.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
                {
                    msgError += formaMsgError("CCE142", string.Format("La clave del atributo Pais es <MEX> y el atributo cce11:ComercioExterior:Receptor:Domicilio:Municipio <{0}> tiene un valor no registrado en el catálogo de Municipios catCFDI:c_Municipio; o la columna c_Estado es diferente a la clave registrada en el atributo Estado <{1}>", municipio, estado));
                }
            }

            // Runs for every country, MEX included, with the raw Estado and Pais values.
            if (!consultaCat40Sat.existeCveEstadoAcordeAPais(estado, RecPais))
            {
                msgError += formaMsgError("CCE143", string.Format("El atributo cce11:ComercioExterior:Receptor:Domicilio:Estado <{0}> tiene una clave diferente del catálogo de estados catCFDI:c_Estado, o el valor de la columna c_Pais es diferente a la clave del país registrada en el atributo Pais <{1}>",
                                            estado, RecPais));
            }

            // res receives the expected pattern text, which appears in the message next to the
            // postal code.
            if (RecPais != "MEX" && !consultaCatSat.esCodigoPostalAcordeAPatronDePais(CP, RecPais, ref res))
            {
                msgError += formaMsgError("CCE144", string.Format("La clave registrada en el atributo Pais es distinta de <MEX> y el valor del atributo cce11:ComercioExterior:Receptor:Domicilio:CodigoPostal <{0}> no cumple con el patrón especificado <{1}> en el catálogo de países publicado en el portal del SAT para dicha clave, o se encuentra vacío",
                                                                CP, res, RecPais));
            }


            // Municipio and Localidad may be null here; the message prints nulo for them.
            if (RecPais == "MEX" && !consultaCat40Sat.existeCpEnEstadoMunicipioyLocalidad(CP, estado, municipio, localidad))
            {
                msgError += formaMsgError("CCE145", string.Format("El atributo cce11:ComercioExterior:Receptor:Domicilio:CodigoPostal <{0}> no contiene una clave del catálogo de códigos postales catCFDI:c_CodigoPostal; o el valor de la columna c_Estado es diferente de la clave registrada en el atributo Estado <{1}>; o la columna c_Municipio es diferente de la clave registrada en el atributo Municipio <{2}>; o la columna c_Localidad es distinta a la clave registrada en el atributo Localidad <{3}>",
                    CP, estado, municipio == null ? "nulo" : municipio, localidad == null ? "nulo" : localidad));
            }
        }

        /// <summary>
        /// Checks every Destinatario. A traslado may have only one, and each one's NumRegIdTrib is
        /// tied to the countries of its child nodes. With NumRegIdTrib, a MEX country is reported
        /// and the id is verified online and against the country pattern. Without it, every child
        /// must have Pais MEX. Each Domicilio is then validated on its own.
        /// </summary>
        private void validaNodoComercioExteriorDestinatarios()
        {
            if (this.TipoDeComprobante == "T" && xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Destinatario", nms).Count > 1)
            {
                msgError += formaMsgError("CCE146", string.Format("Se registró más de un Destinatario, para el tipo de comprobante <T>", this.TipoDeComprobante));
            }

            string mensajeAuxiliar;
            foreach (XmlNode destNode in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Destinatario", nms))
            {
                mensajeAuxiliar = "";
                var cctDestNumRegIdTrib = destNode.Attributes["NumRegIdTrib"] == null ? null : destNode.Attributes["NumRegIdTrib"].Value;

                if (cctDestNumRegIdTrib != null)
                {
                    // Walks every child node and reads Pais from each, so each child must carry
                    // that attribute. Each child that fails gets its own messages.
                    foreach (XmlNode destDomNode in destNode.ChildNodes)
                    {
                        var pais = destDomNode.Attributes["Pais"].Value;
                        if (pais == "MEX")
                        {
                            msgError += formaMsgError("CCE147", string.Format("El atributo cce11:ComercioExterior:Destinatario:NumRegIdTrib <{0}> no tiene un valor y la clave del país indicado en el atributo cce11:ComercioExterior:Destinatario:Domicilio:Pais <{1}> es distinto de <MEX>",
                                                        cctDestNumRegIdTrib, pais));
                        }

                        if (!consultaCatSat.esNumRegIdTribVerificadoEnLinea(cctDestNumRegIdTrib, pais))
                        {
                            msgError += formaMsgError("CCE148", string.Format("El atributo cce11:ComercioExterior:Destinatario:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' indicado en el atributo cce11:ComercioExterior:Destinatario:Domicilio:Pais <{1}>, o no contiene un valor",
                                                        cctDestNumRegIdTrib, pais));
                        }

                        // The pattern check here goes through consultaCat40Sat, while the online
                        // check above uses consultaCatSat.
                        if (!consultaCat40Sat.esNumRegIdTribAcordeAPatronDePais(cctDestNumRegIdTrib, pais, ref mensajeAuxiliar))
                        {
                            msgError += formaMsgError("CCE148", string.Format("El atributo cce11:ComercioExterior:Destinatario:NumRegIdTrib <{0}> tiene un valor que no existe en el registro del país, no cumple con el patrón publicado en la columna 'Formato de registro de identidad tributaria' <{1}> indicado en el atributo cce11:ComercioExterior:Destinatario:Domicilio:Pais <{2}>, o no contiene un valor",
                                                        cctDestNumRegIdTrib, mensajeAuxiliar, pais));
                        }
                    }
                }
                else
                {
                    // Without NumRegIdTrib, the destination must be in Mexico. Each foreign child
                    // gets a CCE147 line, in which the id prints as empty.
                    foreach (XmlNode destDomNode in destNode.ChildNodes)
                    {
                        var pais = destDomNode.Attributes["Pais"].Value;
                        if (pais != "MEX")
                        {
                            msgError += formaMsgError("CCE147", string.Format("El atributo cce11:ComercioExterior:Destinatario:NumRegIdTrib <{0}> no tiene un valor y la clave del país indicado en el atributo cce11:ComercioExterior:Destinatario:Domicilio:Pais <{1}> es distinto de <MEX>",
                                                    cctDestNumRegIdTrib, pais));
                        }
                    }
                }

                // Only cce11:Domicilio children reach the detailed address check, one call per
                // Domicilio.
                foreach (XmlNode destDomNode in destNode.SelectNodes("./cce11:Domicilio", nms))
                {
                    validaNodoComercioExteriorDestinatarioDomicilio(destDomNode);
                }
            }
        }

        /// <summary>
        /// Validates one destinatario address with the same rule set as the receptor address,
        /// except that the Estado-by-country check is skipped when Pais is ZZZ. Estado, Pais and
        /// CodigoPostal are required. Colonia, Localidad and Municipio are optional and stay null
        /// when absent.
        /// </summary>
        private void validaNodoComercioExteriorDestinatarioDomicilio(System.Xml.XmlNode ndDestDomicilio)
        {
            string colonia = null;
            string localidad = null;
            string municipio = null;

            var estado = ndDestDomicilio.Attributes["Estado"].Value;
            var pais = ndDestDomicilio.Attributes["Pais"].Value;
            var CP = ndDestDomicilio.Attributes["CodigoPostal"].Value;
            string mensajeAuxiliar = "";


            colonia = ndDestDomicilio.Attributes["Colonia"] == null ? null : ndDestDomicilio.Attributes["Colonia"].Value;
            localidad = ndDestDomicilio.Attributes["Localidad"] == null ? null : ndDestDomicilio.Attributes["Localidad"].Value;
            municipio = ndDestDomicilio.Attributes["Municipio"] == null ? null : ndDestDomicilio.Attributes["Municipio"].Value;

            if (colonia != null && pais == "MEX")
            {
                if (!ValidaRegex.esCE_ClaveColonia(colonia) || !consultaCat40Sat.existeColoniaEnCodigoPostal(colonia, CP))
                {
                    msgError += formaMsgError("CCE149", string.Format("La clave del atributo Pais es <MEX> y el atributo cce11:ComercioExterior:Destinatario:Domicilio:Colonia <{0}> no tiene una clave del catálogo de colonia o la clave registrada en la columna código postal es diferente de la registrada en el atributo CodigoPostal <{1}>; o la clave numérica es diferente de cuatro posiciones",
                                                    colonia, CP));
                }
            }

            if (pais == "MEX" && localidad != null)
            {
                if (!consultaCat40Sat.existeLocalidadEnEstadoEnPaisMex(localidad, estado))
                {
                    msgError += formaMsgError("CCE150", string.Format("La clave del atributo Pais es <MEX> y el atributo cce11:ComercioExterior:Destinatario:Domicilio:Localidad <{0}> tiene un valor no registrado en el catálogo de localidades catCFDI:c_Localidad; o la clave de la columna c_Estado es distinta a la registrada en el atributo Estado <{1}>", localidad, estado));
                }
            }

            if (pais == "MEX" && municipio != null)
            {
                if (!consultaCat40Sat.existeMunicipioEnEstadoEnPaisMex(municipio, estado))
                {
                    msgError += formaMsgError("CCE151", string.Format("La clave del atributo Pais es <MEX> y el atributo cce11:ComercioExterior:Destinatario:Domicilio:Municipio <{0}> tiene un valor no registrado en el catálogo de Municipios catCFDI:c_Municipio; o la columna c_Estado es diferente a la clave registrada en el atributo Estado <{1}>", municipio, estado));
                }
            }

            if (pais != "ZZZ" && !consultaCat40Sat.existeCveEstadoAcordeAPais(estado, pais))
            {
                msgError += formaMsgError("CCE152", string.Format("El atributo cce11:ComercioExterior:Destinatario:Domicilio:Estado <{0}> tiene una clave diferente del catálogo de estados catCFDI:c_Estado, o el valor de la columna c_Pais es diferente a la clave del país registrada en el atributo Pais <{1}>",
                                            estado, pais));
            }

            // mensajeAuxiliar receives the expected pattern. The arguments are ordered
            // CodigoPostal, pattern, Pais to match the placeholders.
            if (pais != "MEX" && !consultaCatSat.esCodigoPostalAcordeAPatronDePais(CP, pais, ref mensajeAuxiliar))
            {
                msgError += formaMsgError("CCE153", string.Format("La clave registrada en el atributo Pais <{2}> es distinta de <MEX> y valor del atributo cce11:ComercioExterior:Destinatario:Domicilio:CodigoPostal <{0}> no cumple con el patrón especificado <{1}> en el catálogo de países publicado en el portal del SAT para dicha clave, o se encuentra vacío",
                            CP, mensajeAuxiliar, pais));
            }

            // For MEX, the postal code must agree with Estado and with any Municipio and Localidad
            // given.
            if (pais == "MEX" && !consultaCat40Sat.existeCpEnEstadoMunicipioyLocalidad(CP, estado, municipio, localidad))
            {
                msgError += formaMsgError("CCE154", string.Format("El atributo cce11:ComercioExterior:Destinatario:Domicilio:CodigoPostal <{0}> no contiene una clave del catálogo de códigos postales catCFDI:c_CodigoPostal; o el valor de la columna c_Estado es diferente de la clave registrada en el atributo Estado <{1}>; o la columna c_Municipio es diferente de la clave registrada en el atributo Municipio <{2}>; o la columna c_Localidad es distinta a la clave registrada en el atributo Localidad <{3}>",
                                            CP, estado, municipio == null ? "nulo" : municipio, localidad == null ? "nulo" : localidad));
            }
        }
        
        /// <summary>
        /// Cross-checks each Mercancia with the concepts that share its NoIdentificacion. The
        /// checks cover existence and duplication, and the FraccionArancelaria rules tied to
        /// UnidadAduana 99 and ClaveUnidad E48. They also cover tariff validity and units, and the
        /// Descuento rule for fraction 9801000100. For a traslado without CantidadAduana, they
        /// cover each matching concept's Cantidad, Unidad and ValorUnitario.
        /// </summary>
        private void validaNodoComercioExteriorMercancias()
        {
            // Allowed decimals for the root Moneda. It is used only by the ValorUnitario rule for
            // traslados, where a negative value skips the decimal check.
            short tmnDecimales = consultaCat40Sat.getDecimalesPorMoneda(xmlCfdi.DocumentElement.Attributes["Moneda"].Value);
            string tcFact = tipoCambioComprobante();
            string tcCce = null;

            XmlNode cctTadNode = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/@TipoCambioUSD", nms);
            tcCce = cctTadNode != null ? cctTadNode.Value : null;

            ///para registros de Concepto con campo NoIdentificacion vacio/nulo
            if (xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[not(@NoIdentificacion)]", nms).Count > 0)
            {
                // Reported once, however many concepts lack NoIdentificacion, and independently of
                // any Mercancia.
                msgError += formaMsgError("CCE155", string.Format("Alguno de los conceptos registrados en el nodo cfdi:Comprobante:Conceptos no contiene el atributo cfdi:Comprobante:Conceptos:Concepto:NoIdentificacion", ""));
            }

            ///recorrer los registros relacionados a mercancias
            foreach (XmlNode mercancNode in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia", nms))
            {
                // Extra predicate that narrows the duplicate count to the same
                // FraccionArancelaria; it stays empty when the Mercancia has none.
                string strCondicRespecFrcArs = "";

                // NoIdentificacion is required on every Mercancia. It is quoted once through
                // getLiteralXPath and reused by every query in this iteration.
                var mercanciaNoIdentificacion = mercancNode.Attributes["NoIdentificacion"].Value;
                string noIdentLiteral = getLiteralXPath(mercanciaNoIdentificacion);
                int concpNoIdenContador = 0;
                int mercanciaFraccionArancelariaContador = 0;
                var mercanciaFraccionArancelaria = mercancNode.Attributes["FraccionArancelaria"] == null ? null : mercancNode.Attributes["FraccionArancelaria"].Value;
                int uniClaveE48Contador = 0;

                object resc1 = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}])", noIdentLiteral), nms);

                concpNoIdenContador = resc1 != null ? Convert.ToInt16(resc1) : 0;

                // Example: NoIdentificacion A1 with fraction F on two Mercancia nodes gives a
                // count of 2, so CCE157 is appended once for each of the two. Without a fraction,
                // the count covers every Mercancia with that NoIdentificacion.
                if (mercanciaFraccionArancelaria != null) strCondicRespecFrcArs = string.Format(" and @FraccionArancelaria = {0}", getLiteralXPath(mercanciaFraccionArancelaria));
                resc1 = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {0}{1}])", noIdentLiteral, strCondicRespecFrcArs), nms);
                mercanciaFraccionArancelariaContador = resc1 != null ? Convert.ToInt16(resc1) : 0;

                // Node list reused by the traslado rules further down.
                XmlNodeList conceptNoIdenNodes = xmlCfdi.DocumentElement.SelectNodes(string.Format("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion= {0}]", noIdentLiteral), nms);


                var mercUniduaAduana = mercancNode.Attributes["UnidadAduana"] == null ? null : mercancNode.Attributes["UnidadAduana"].Value;

                // Counts matching concepts whose ClaveUnidad is E48; one such concept is enough to
                // send the Mercancia into the first branch below.
                resc1 = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0} and @ClaveUnidad= 'E48'])", noIdentLiteral), nms);
                uniClaveE48Contador = resc1 != null ? Convert.ToInt16(resc1) : 0;

                // A Mercancia whose NoIdentificacion matches no concept is reported, and the
                // remaining rules still run for it.
                if (concpNoIdenContador == 0) msgError += formaMsgError("CCE156", string.Format("El valor registrado en el atributo cce11:ComercioExterior:Mercancias:Mercancia:NoIdentificacion <{0}> no corresponde con alguno de los atributos cfdi:Comprobante:Conceptos:Concepto:NoIdentificacion", mercanciaNoIdentificacion));

                if (mercanciaFraccionArancelariaContador > 1) msgError += formaMsgError("CCE157", string.Format("Los valores registrados en los atributos NoIdentificacion <{0}> y FraccionArancelaria <{1}> se repiten en un elemento Mercancia", mercanciaNoIdentificacion, mercanciaFraccionArancelaria));
                // With UnidadAduana 99 or any matching E48 concept, FraccionArancelaria must be
                // absent.
                if (mercUniduaAduana == "99" || uniClaveE48Contador > 0)
                {
                    if (mercanciaFraccionArancelaria != null) msgError += formaMsgError("CCE164", string.Format("El atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{0}> contiene un valor cuando el atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana tiene el valor <99> o el atributo cfdi:Comprobante:Conceptos:Concepto:ClaveUnidad tiene el valor <E48>", mercanciaFraccionArancelaria));
                }
                else if (!string.IsNullOrEmpty(mercUniduaAduana) && mercUniduaAduana != "99" || uniClaveE48Contador == 0)
                {
                    if (mercanciaFraccionArancelaria == null) msgError += formaMsgError("CCE165", string.Format("El atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria no existe y el atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{0}> tiene una clave distinta de <99>; o el atributo cfdi:Comprobante:Conceptos:Concepto:ClaveUnidad tiene una clave distinta de <E48>", mercUniduaAduana));
                }

                if (!string.IsNullOrEmpty(mercanciaFraccionArancelaria))
                {
                    // Validity is checked against the document date, not the current date.
                    if (!consultaCatSat.esFraccionArancelariaVigente(mercanciaFraccionArancelaria, this.fechaCfdi))
                    {
                        msgError += formaMsgError("CCE166", string.Format("El valor registrado en el atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{0}> no se encuentra vigente conforme al catálogo catComExt:c_FraccionArancelaria y el valor del atributo UnidadAduana es diferente al especificado en la columna 'UMT' del catálogo catComExt:c_FraccionArancelaria", mercanciaFraccionArancelaria));
                    }

                    // When the Mercancia has UnidadAduana, that unit must fit the fraction. When
                    // it does not, the Unidad of every matching concept must fit instead, and a
                    // concept without Unidad is reported as nulo.
                    if (mercancNode.Attributes["UnidadAduana"] != null)
                    {
                        if (!consultaCatSat.esUnidadAduanaCorrectaParaFraccionArancelaria(mercancNode.Attributes["UnidadAduana"].Value, mercancNode.Attributes["FraccionArancelaria"].Value))
                        {
                            msgError += formaMsgError("CCE166", string.Format("El valor registrado en el atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{0}> no se encuentra vigente conforme al catálogo catComExt:c_FraccionArancelaria y el valor del atributo UnidadAduana <{1}> es diferente al especificado en la columna 'UMT' del catálogo catComExt:c_FraccionArancelaria", mercancNode.Attributes["FraccionArancelaria"].Value, mercancNode.Attributes["UnidadAduana"].Value));
                        }
                    }
                    else
                    {
                        foreach (XmlNode conceptNoIdenNode in xmlCfdi.DocumentElement.SelectNodes(string.Format("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}]", noIdentLiteral), nms))
                        {
                            if (conceptNoIdenNode.Attributes["Unidad"] == null || !consultaCatSat.esUnidadAduanaCorrectaParaFraccionArancelaria(conceptNoIdenNode.Attributes["Unidad"].Value, mercancNode.Attributes["FraccionArancelaria"].Value))
                            {
                                msgError += formaMsgError("CCE167", string.Format("El atributo Unidad <{0}> del concepto no corresponde con el atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{1}> de acuerdo a la columna 'UMT' del catálogo catComExt:c_FraccionArancelaria, o el atributo Unidad tiene un valor no válido o está vacío", conceptNoIdenNode.Attributes["Unidad"] == null ? "nulo" : conceptNoIdenNode.Attributes["Unidad"].Value, mercancNode.Attributes["FraccionArancelaria"].Value));
                            }
                        }
                    }

                    // For this fraction, the concepts' Descuento must cover the USD value
                    // converted into the invoice currency. Example: ValorDolares 50, TipoCambioUSD
                    // 20 and TipoCambio 1 give 50 × 20 / 1 = 1000. A summed Descuento of 800 then
                    // triggers CCE169, while 1000 passes.
                    if (mercanciaFraccionArancelaria == "9801000100")
                    {
                        // XPath sum yields 0 when no matching concept has Descuento, so missing
                        // discounts behave as zero.
                        resc1 = xDocCfdi.XPathEvaluate(string.Format("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}]/@Descuento)", noIdentLiteral), nms);
                        decimal sumNoIdenDesc = resc1 != null ? Convert.ToDecimal(resc1) : 0;

                        resc1 = xDocCfdi.XPathEvaluate(string.Format("sum(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {0} and @FraccionArancelaria = '9801000100']/@ValorDolares)", noIdentLiteral), nms);
                        decimal sumMercanciaValUsdServ = resc1 != null ? Convert.ToDecimal(resc1) : 0;

                        // Requires a positive summed value and both exchange rates present and
                        // positive; otherwise the rule is skipped.
                        if (sumMercanciaValUsdServ > 0 && tcFact != null && Convert.ToDecimal(tcFact) > 0 && !(tcCce == null) & Convert.ToDecimal(tcCce) > 0)
                        {
                            decimal ivs = sumMercanciaValUsdServ * Convert.ToDecimal(tcCce);
                            decimal cc1 = (ivs / Convert.ToDecimal(tcFact));

                            if (sumNoIdenDesc < cc1)
                            {
                                msgError += formaMsgError("CCE169", string.Format("La suma del atributo cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{2}> es mayor a la suma de los valores del atributo cfdi:Comprobante:Conceptos:Concepto:Descuento <{0}> (NoIdentificacion <{1}>)", sumNoIdenDesc, mercancNode.Attributes["NoIdentificacion"].Value, sumMercanciaValUsdServ));
                            }
                        }
                    }
                }

                // A traslado Mercancia without CantidadAduana moves the quantity rules onto each
                // matching concept.
                if ((this.TipoDeComprobante == "T" && mercancNode.Attributes["CantidadAduana"] == null))
                {
                    foreach (XmlNode conptNoIdenNode in conceptNoIdenNodes)
                    {
                        // Cantidad must be at least 0.001 and match the ValidaRegex quantity
                        // pattern. Cantidad is required and is parsed with Convert.ToDecimal.
                        if (!(Convert.ToDecimal(conptNoIdenNode.Attributes["Cantidad"].Value) >= 0.001m) || !ValidaRegex.esCE_ConceptoCantidadValido(conptNoIdenNode.Attributes["Cantidad"].Value))
                        {
                            msgError += formaMsgError("CCE158", string.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:Cantidad <{0}> no cumple con alguno de los valores permitidos cuando no existe el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana", conptNoIdenNode.Attributes["Cantidad"].Value));

                        }

                        // Unidad must exist in c_UnidadAduana; a missing Unidad is reported as
                        // nulo.
                        if (conptNoIdenNode.Attributes["Unidad"] == null || !consultaCatSat.existeClaveEnCatalogo(CatalogosBdSat_DAL.catalogo.c_UnidadAduana, conptNoIdenNode.Attributes["Unidad"].Value))
                        {
                            msgError += formaMsgError("CCE159", string.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:Unidad <{0}> no cumple con alguno de los valores del catálogo catComExt:c_UnidadAduana cuando no existe el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana", conptNoIdenNode.Attributes["Unidad"] == null ? "nulo" : conptNoIdenNode.Attributes["Unidad"].Value));

                        }

                        // A non-negative ValorUnitario that fits the pattern can still fail on its
                        // decimal count. With two currency decimals, 10.125 has three and gives
                        // CCE160. A negative or pattern-failing value gives CCE160 from the else
                        // branch.
                        if ((Convert.ToDecimal(conptNoIdenNode.Attributes["ValorUnitario"].Value) >= 0.0000m) && ValidaRegex.esCE_ConceptoValorUnitarioValido(conptNoIdenNode.Attributes["ValorUnitario"].Value))
                        {
                            if (tmnDecimales >= 0)
                            {
                                if (getLongitudDecimales(conptNoIdenNode.Attributes["ValorUnitario"].Value) > tmnDecimales)
                                {
                                    msgError += formaMsgError("CCE160", string.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:ValorUnitario <{0}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana", conptNoIdenNode.Attributes["ValorUnitario"].Value));

                                }
                            }

                        }
                        else
                        {
                            msgError += formaMsgError("CCE160", string.Format("El tipo de comprobante es <T>, no existe el atributo Mercancia:CantidadAduana y el atributo cfdi:Comprobante:Conceptos:Concepto:ValorUnitario <{0}> no cumple con alguno de los valores permitidos cuando no se registra el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana", conptNoIdenNode.Attributes["ValorUnitario"].Value));

                        }
                    }
                }
            }
        }

        /// <summary>
        /// The document's TipoCambio. For MXN or XXX a missing one counts as 1, as in
        /// ValidaComExt11, so the USD range checks can still run; for other currencies it is null.
        /// </summary>
        private string tipoCambioComprobante()
        {
            XmlAttribute tipoCambio = xmlCfdi.DocumentElement.Attributes["TipoCambio"];
            // Moneda is read without a check, so the root must carry it. Callers treat a null
            // return as no usable rate and skip the rules that need one.
            string moneda = xmlCfdi.DocumentElement.Attributes["Moneda"].Value;
            return tipoCambio != null ? tipoCambio.Value : (moneda == "MXN" || moneda == "XXX" ? "1" : null);
        }

        /// <summary>
        /// Compares each Mercancia's ValorDolares with two references: the concepts' Importe
        /// converted to USD, and CantidadAduana × ValorUnitarioAduana. It also enforces that
        /// CantidadAduana, UnidadAduana and ValorUnitarioAduana appear together. The range bounds
        /// come from calculaValorMinimo/Maximo and calculaLimiteInferior/Superior, which widen each
        /// input by half a unit of its last written decimal.
        /// </summary>
        private void validaNodoComercioExteriorMercanciasAtributos()
        {
            object resc1;

            int CantidadAduanaContador = 0;
            int mercanciaContador = 0;

            string tipoCambioFac = tipoCambioComprobante();
            string tipoCambioCce = null;

            // Counts Mercancia nodes that carry all three customs attributes; after the loop this
            // is compared with the total for CCE171.
            resc1 = xDocCfdi.XPathEvaluate("count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@UnidadAduana and @ValorUnitarioAduana and @CantidadAduana])", nms);
            CantidadAduanaContador = resc1 != null ? Convert.ToInt16(resc1) : 0;
            mercanciaContador = xmlCfdi.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia", nms).Count;

            XmlNode tcce11Node = xmlCfdi.SelectSingleNode("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/@TipoCambioUSD", nms);
            tipoCambioCce = tcce11Node != null ? tcce11Node.Value : null;

            foreach (XmlNode mercancNode in xmlCfdi.DocumentElement.SelectNodes("/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia", nms))
            {
                string mercanciaNoIdentificacion = mercancNode.Attributes["NoIdentificacion"].Value;
                string noIdentLiteral = getLiteralXPath(mercanciaNoIdentificacion);

                // ValorDolares is required on every Mercancia. Several rules below treat the
                // values 0 and 1 as exceptions.
                decimal mercanciaValorUsd = Convert.ToDecimal(mercancNode.Attributes["ValorDolares"].Value);
                bool mercanciaCantidadAduanaAtributoFlag = !(mercancNode.Attributes["CantidadAduana"] == null);
                bool mercanciaUnidadAduanaAtributoFlag = !(mercancNode.Attributes["UnidadAduana"] == null);
                bool existsMercanciaValorUnitarioAduanaAtributo = !(mercancNode.Attributes["ValorUnitarioAduana"] == null);

                int conceptoNoIdentificacionContador = 0;
                int mercanciaNoIdentificacionContador = 0;
                int mercanciaNoIdentificacionAtributosContador = 0;

                resc1 = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}])", noIdentLiteral), nms);
                conceptoNoIdentificacionContador = resc1 != null ? Convert.ToInt16(resc1) : 0;

                resc1 = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {0}])", noIdentLiteral), nms);
                mercanciaNoIdentificacionContador = resc1 != null ? Convert.ToInt16(resc1) : 0;

                // Counts Mercancia nodes with this NoIdentificacion that lack at least one of the
                // three customs attributes.
                resc1 = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {0} and (not(@CantidadAduana) or not(@UnidadAduana) or not(@ValorUnitarioAduana))])", noIdentLiteral), nms);
                mercanciaNoIdentificacionAtributosContador = resc1 != null ? Convert.ToInt16(resc1) : 0;

                decimal conceptoImporte = 0;
                int conceptoNoIdentificacionServiciosContador = 0;

                // Summed Importe of every concept sharing the NoIdentificacion; the sum below adds
                // ValorDolares over every Mercancia sharing it. Both sums are 0 when nothing
                // matches.
                resc1 = xDocCfdi.XPathEvaluate(string.Format("sum(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0}]/@Importe)", noIdentLiteral), nms);
                conceptoImporte = resc1 != null ? Convert.ToDecimal(resc1) : 0;

                resc1 = xDocCfdi.XPathEvaluate(string.Format("count(/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[@NoIdentificacion = {0} and @ClaveUnidad = 'E48'])", noIdentLiteral), nms);
                conceptoNoIdentificacionServiciosContador = resc1 != null ? Convert.ToInt16(resc1) : 0;

                resc1 = xDocCfdi.XPathEvaluate(string.Format("sum(/cfdi:Comprobante/cfdi:Complemento/cce11:ComercioExterior/cce11:Mercancias/cce11:Mercancia[@NoIdentificacion = {0}]/@ValorDolares)", noIdentLiteral), nms);
                decimal mercanciaNoIdentificacionValorUsdSuma = resc1 != null ? Convert.ToDecimal(resc1) : 0;

                // importeVm and importeVM stay 0 unless both rates are usable, which leaves the
                // range [0, 0].
                decimal importeVm = 0, importeVM = 0, importeSumaValUsd = mercanciaNoIdentificacionValorUsdSuma;

                // Example: Importe 1000.5, TipoCambio 20.00 and TipoCambioUSD 20.00 give a minimum
                // of 999.94 and a maximum of 1001.08, so a summed ValorDolares between those
                // passes.
                if (tipoCambioFac != null && Convert.ToDecimal(tipoCambioFac) > 0 && !(tipoCambioCce == null) & Convert.ToDecimal(tipoCambioCce) > 0)
                {
                    importeVm = calculaValorMinimo(conceptoImporte, tipoCambioFac, tipoCambioCce);
                    importeVM = calculaValorMaximo(conceptoImporte, tipoCambioFac, tipoCambioCce);
                }

                if (mercanciaValorUsd != 0 && mercanciaValorUsd != 1)
                {
                    if (TipoDeComprobante == "I" || TipoDeComprobante == "E")
                    {
                        if (!(importeVm <= importeSumaValUsd && importeSumaValUsd <= importeVM))
                        {
                            msgError += formaMsgError("CCE162", string.Format("La suma de los campos cfdi:Comprobante:Conceptos:Concepto:Importe <{0}> no corresponde, se encuentra fuera de los valores mínimo <{1}> y máximo <{2}> calculados, o los valores registrados en cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{3}> son <0> o <1>, o los a tributos NoIdentificacion <{4}> de Concepto y Mercancia son distintos; o el tipo de comprobante es distinto de <I> o <E>",
                                conceptoImporte, importeVm, importeVM, mercanciaValorUsd, mercanciaNoIdentificacion));
                        }
                    }
                }

                // Applies the range test again under CCE163, with the sum and the concept Importe
                // in the message, so an out-of-range sum yields both CCE162 and CCE163.
                if (mercanciaValorUsd != 0 && mercanciaValorUsd != 1)
                {
                    if (TipoDeComprobante == "I" || TipoDeComprobante == "E")
                    {
                        if (!(importeSumaValUsd >= importeVm && importeSumaValUsd <= importeVM))
                        {
                            msgError += formaMsgError("CCE163", string.Format("La suma de los campos cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{0}> no corresponde con la suma de los importes <{1}> a nivel Concepto cuando el atributo NoIdentificacion <{2}> de Concepto sea igual al de Mercancia, se encuentra fuera de los valores mínimo <{3}> y máximo <{4}> calculados, o los valores registrados en cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{5}> son <0> o <1>, o los a tributos NoIdentificacion de Concepto y Mercancia son distintos; o el tipo de comprobante es distinto de <I> o <E>",
                                                        importeSumaValUsd, conceptoImporte, mercanciaNoIdentificacion, importeVm, importeVM, mercanciaValorUsd));
                        }
                    }
                }


                ///validar atributo UnidadAduana de conceptos y NoIdentificacion registrado en mercancia y concepto
                if (mercanciaCantidadAduanaAtributoFlag || mercanciaUnidadAduanaAtributoFlag || existsMercanciaValorUnitarioAduanaAtributo || conceptoNoIdentificacionContador > 1 || mercanciaNoIdentificacionContador > 1)
                {
                    // Entered when any customs attribute is on this Mercancia, or when its
                    // NoIdentificacion repeats among concepts or Mercancia nodes. Every Mercancia
                    // with that NoIdentificacion must then carry all three attributes.
                    if (mercanciaNoIdentificacionAtributosContador > 0)
                    {
                        msgError += formaMsgError("CCE170", string.Format("No se registró todos o alguno de los atributos CantidadAduana, UnidadAduana o ValorUnitarioAduana, o el atributo NoIdentificacion <{0}> registrado en los conceptos son diferentes", mercanciaNoIdentificacion));
                    }
                }

                ///validar atributos de mercancia contra el concepto
                if (mercanciaUnidadAduanaAtributoFlag)
                {
                    if (existsMercanciaValorUnitarioAduanaAtributo)
                    {
                        // A Mercancia whose UnidadAduana is not 99 needs a ValorUnitarioAduana
                        // above 0; with 99, the value is not tested here.
                        if (mercancNode.Attributes["UnidadAduana"].Value != "99" && !(Convert.ToDecimal(mercancNode.Attributes["ValorUnitarioAduana"].Value) > 0))
                        {
                            msgError += formaMsgError("CCE173", string.Format("El valor del atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{1}> es igual a <99> o el atributo cce11:ComercioExterior:Mercancias:Mercancia:ValorUnitarioAduana <{0}> es igual a cero", mercancNode.Attributes["ValorUnitarioAduana"].Value, mercancNode.Attributes["UnidadAduana"].Value));
                        }
                    }
                }

                // UnidadAduana 99 excludes FraccionArancelaria. This overlaps with CCE164, which
                // also considers E48 concepts.
                if (mercanciaUnidadAduanaAtributoFlag && mercancNode.Attributes["UnidadAduana"].Value == "99" && mercancNode.Attributes["FraccionArancelaria"] != null)
                {
                    msgError += formaMsgError("CCE175", string.Format("El valor del atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana <{0}> es distinto a <99> o existe el atributo cce11:ComercioExterior:Mercancias:Mercancia:FraccionArancelaria <{1}>", mercancNode.Attributes["UnidadAduana"].Value, mercancNode.Attributes["FraccionArancelaria"].Value));
                }


                if (mercanciaCantidadAduanaAtributoFlag)
                {
                    if (existsMercanciaValorUnitarioAduanaAtributo)
                    {
                        string mercanciaCantidad = mercancNode.Attributes["CantidadAduana"].Value;
                        string mercanciaValorUnitario = mercancNode.Attributes["ValorUnitarioAduana"].Value;
                        // Bounds are taken at two decimals. Example: CantidadAduana 2.5 and
                        // ValorUnitarioAduana 10.00 give a lower bound of 24.48 and an upper bound
                        // of 25.52, so ValorDolares 25.00 passes.
                        decimal valorCalculadoMin = calculaLimiteInferior(mercanciaCantidad, mercanciaValorUnitario, 2);
                        decimal valorCalculadoMax = calculaLimiteSuperior(mercanciaCantidad, mercanciaValorUnitario, 2);

                        // Out-of-range values other than 1 give CCE174. CCE176 below repeats the
                        // test but also exempts 0, so an out-of-range 0 gets only CCE174, while
                        // other values get both.
                        if (!(mercanciaValorUsd >= valorCalculadoMin && mercanciaValorUsd <= valorCalculadoMax))
                        {
                            if (mercanciaValorUsd != 1)
                            {
                                msgError += formaMsgError("CCE174", string.Format("El atributo cce11:ComercioExterior:Mercancias:ValorDolares <{0}> de cada mercancía registrada debe ser mayor o igual que el límite inferior <{1}> y menor o igual que el límtie superior <{2}> o uno, cuando la normatividad lo permita y exista el atributo cce11:ComercioExterior:Mercancias:Mercancia:CantidadAduana", mercanciaValorUsd, valorCalculadoMin, valorCalculadoMax));
                            }
                        }

                        if (mercanciaValorUsd != 0 && mercanciaValorUsd != 1)
                        {
                            if (!(mercanciaValorUsd >= valorCalculadoMin && mercanciaValorUsd <= valorCalculadoMax))
                            {
                                msgError += formaMsgError("CCE176", string.Format("El valor del atributo cce11:ComercioExterior:Mercancias:Mercancia:ValorDolares <{0}> de cada mercancía registrada, se encuentra fuera de los límites inferior y superior, si el atributo ValorDolares contiene un valor diferente de <0> o <1>", mercanciaValorUsd, valorCalculadoMin, valorCalculadoMax));
                            }
                        }
                    }
                }

                // Without CantidadAduana, a one-to-one pair of concept and Mercancia with usable
                // rates must have ValorDolares inside the converted Importe range.
                if (!mercanciaCantidadAduanaAtributoFlag)
                {
                    if (tipoCambioFac != null && Convert.ToDecimal(tipoCambioFac) > 0 && !(tipoCambioCce == null) && Convert.ToDecimal(tipoCambioCce) > 0 && conceptoNoIdentificacionContador == 1 && mercanciaNoIdentificacionContador == 1)
                    {
                        if (!(mercanciaValorUsd >= importeVm && mercanciaValorUsd <= importeVM))
                        {
                            if (mercanciaValorUsd != 1)
                            {
                                // Operator precedence groups this as ((no UnidadAduana or not 99)
                                // and no E48 concept) or ValorDolares not 0. A nonzero value is
                                // therefore always reported, while 0 is accepted only with
                                // UnidadAduana 99 or an E48 concept.
                                if ((!mercanciaUnidadAduanaAtributoFlag || !(mercancNode.Attributes["UnidadAduana"].Value == "99")) && conceptoNoIdentificacionServiciosContador <= 0 || !(mercanciaValorUsd == 0))
                                {
                                    msgError += formaMsgError("CCE177", string.Format("El valor del atributo ValorDolares <{0}> es diferente al producto del valor del atributo cfdi:Comprobante:Conceptos:Concepto:Importe por el valor del atributo cfdi:Comprobante:TipoCambio y dividido entre el valor del atributo cce11:ComercioExterior:TipoDeCambioUSD; o es diferente de Cero, cuando el atributo cce11:ComercioExterior:Mercancias:Mercancia:UnidadAduana o el atributo cfdi:Comprobante:Conceptos:Concepto:ClaveUnidad tienen el valor <99> y <E48> respectivamente, que corresponde a los servicios y el servicio no forma parte del valor en aduana", mercanciaValorUsd, mercanciaNoIdentificacion));
                                }
                            }
                        }
                    }
                }
            }

            // Example: three Mercancia nodes with two carrying all customs attributes give CCE171;
            // none carrying them, or all three, passes.
            if (CantidadAduanaContador >= 1 && mercanciaContador > CantidadAduanaContador)
            {
                msgError += formaMsgError("CCE171", string.Format("No se registraron todos o alguno de los atributos CantidadAduana, UnidadAduana o ValorUnitarioAduana", ""));
            }
        }

        /// <summary>
        /// Wraps a value as an XPath 1.0 string literal, which has no escape syntax. It uses single
        /// quotes when the value has none, otherwise double quotes when it has none, otherwise a
        /// concat() of pieces. For example, a'b"c becomes concat('a',"'",'b"c'). A null value
        /// throws on Contains.
        /// </summary>
        private static string getLiteralXPath(string valor)
        {
            if (!valor.Contains("'"))
                return "'" + valor + "'";
            if (!valor.Contains("\""))
                return "\"" + valor + "\"";
            return "concat('" + valor.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Counts the characters after the first period: "12.345" gives 3 and "100" gives 0. It
        /// serves both the two-decimal TotalUSD rule and the half-unit widths in the bound
        /// calculations.
        /// </summary>
        private int getLongitudDecimales(string valor)
        {
            int rVal = 0;
            if (valor.Split(Convert.ToChar(".")).Count() > 1)
                rVal = valor.Split(Convert.ToChar(".")).ToList().ElementAt(1).Length;
            else
                rVal = 0;
            return rVal;
        }

        /// <summary>
        /// Upper bound of cantidad × valorUnit. Each factor is raised by half a unit of its last
        /// written decimal, less 10^-12 so the exact half is excluded, and the product is rounded
        /// up to precision places. Example: 2.5 and 10.00 give 2.55 × 10.005 ≈ 25.5127, rounded up
        /// to 25.52.
        /// </summary>
        private decimal calculaLimiteSuperior(string cantidad, string valorUnit, int precision)
        {
            decimal cantidad_d = Convert.ToDecimal(cantidad);
            decimal valorUnit_d = Convert.ToDecimal(valorUnit);
            int cantidadDecimales = getLongitudDecimales(cantidad);
            int valorUnitDecimales = getLongitudDecimales(valorUnit);

            decimal smbCantidadPrecision = Convert.ToDecimal(Math.Pow(10, cantidadDecimales * -1));
            decimal smbValorUnitarioPrecision = Convert.ToDecimal(Math.Pow(10, valorUnitDecimales * -1));
            decimal smbPrecision = Convert.ToDecimal(Math.Pow(10, -12));

            decimal vRt = RoundUpDecimalPlaces(((cantidad_d + (smbCantidadPrecision / 2)) - smbPrecision) *
                                               ((valorUnit_d + (smbValorUnitarioPrecision / 2)) - smbPrecision), precision);

            return vRt;
        }

        /// <summary>
        /// Lower bound: each factor is lowered by half a unit of its last decimal, and the product
        /// is truncated to precision places. Example: 2.5 and 10.00 give 2.45 × 9.995 = 24.48775,
        /// truncated to 24.48.
        /// </summary>
        private decimal calculaLimiteInferior(string cantidad, string valorUnit, int precision)
        {
            decimal cantidad_d = Convert.ToDecimal(cantidad);
            decimal valorUnit_d = Convert.ToDecimal(valorUnit);
            int cantidadDecimales = getLongitudDecimales(cantidad);
            int valorUnitDecimales = getLongitudDecimales(valorUnit);

            decimal smbCantidadPrecision = Convert.ToDecimal(Math.Pow(10, cantidadDecimales * -1));
            decimal smbValorUnitarioPrecision = Convert.ToDecimal(Math.Pow(10, valorUnitDecimales * -1));

            decimal vRt = TruncateDecimalPlaces(((cantidad_d - (smbCantidadPrecision / 2)) *
                                                 (valorUnit_d - (smbValorUnitarioPrecision / 2))), precision);
            return vRt;
        }

        /// <summary>
        /// Largest USD value for an Importe. Importe and TipoCambio are raised by half a unit of
        /// their last decimals. The product is divided by TipoCambioUSD lowered by half a unit of
        /// TipoCambio's last decimal, then rounded up to two places. Example: 1000.5, 20.00 and
        /// 20.00 give 1000.55 × 20.005 / 19.995 ≈ 1001.0754, hence 1001.08.
        /// </summary>
        private decimal calculaValorMaximo(decimal importe, string tipoCambio, string tipoCambioUsd)
        {
            decimal smbTipoCambio = Convert.ToDecimal(tipoCambio);
            decimal smbTipoCambioUsd = Convert.ToDecimal(tipoCambioUsd);
            // importe arrives as a decimal, so its decimal count comes from the text its
            // ToString() produces.
            int importe_Decimales = getLongitudDecimales(importe.ToString());
            int tipoCambio_Decimales = getLongitudDecimales(tipoCambio);

            decimal smbImportePrecision = Convert.ToDecimal(Math.Pow(10, importe_Decimales * -1));
            decimal smbTipoCambioPrecision = Convert.ToDecimal(Math.Pow(10, tipoCambio_Decimales * -1));
            decimal smbPrecision = Convert.ToDecimal(Math.Pow(10, -12));

            decimal vRt = (((importe + (smbImportePrecision / 2)) - smbPrecision) *
                           ((smbTipoCambio + (smbTipoCambioPrecision / 2)) - smbPrecision)) /
                          (smbTipoCambioUsd - (smbTipoCambioPrecision / 2));

            vRt = RoundUpDecimalPlaces(vRt, 2);
            return vRt;
        }

        /// <summary>
        /// Mirror of calculaValorMaximo: the numerator factors are lowered, the divisor
        /// TipoCambioUSD is raised by the TipoCambio half-unit, and the result is truncated to two
        /// places. Example: 1000.45 × 19.995 / 20.005 ≈ 999.9499, hence 999.94.
        /// </summary>
        private decimal calculaValorMinimo(decimal importe, string tipoCambio, string tipoCambioUsd)
        {
            decimal smbTipoCambio = Convert.ToDecimal(tipoCambio);
            decimal smbTipoCambioUsd = Convert.ToDecimal(tipoCambioUsd);
            int importe_Decimales = getLongitudDecimales(importe.ToString());
            int tipoCambio_Decimales = getLongitudDecimales(tipoCambio);

            decimal smbImportePrecision = Convert.ToDecimal(Math.Pow(10, importe_Decimales * -1));
            decimal smbTipoCambioPrecision = Convert.ToDecimal(Math.Pow(10, tipoCambio_Decimales * -1));
            decimal smbPrecision = Convert.ToDecimal(Math.Pow(10, -12));

            decimal vRt = TruncateDecimalPlaces(((importe - (smbImportePrecision / 2)) *
                                                ((smbTipoCambio - (smbTipoCambioPrecision / 2))) /
                                                ((smbTipoCambioUsd + (smbTipoCambioPrecision / 2)) - smbPrecision)), 2);

            return vRt;
        }

        /// <summary>
        /// Cuts value to precision places toward zero: 24.48775 at 2 becomes 24.48, and -1.239
        /// becomes -1.23. A negative precision throws.
        /// </summary>
        private decimal TruncateDecimalPlaces(decimal value, int precision)
        {
            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }
            if (value == 0)
            {
                return 0;
            }
            // step comes from a double power cast to decimal, so 10^precision must stay within
            // decimal range.
            decimal step = (decimal)Math.Pow(10, precision);
            decimal tmp = Math.Truncate(step * value);
            return tmp / step;
        }

        /// <summary>
        /// Moves value to precision places toward positive infinity: 25.51275 at 2 becomes 25.52,
        /// and -1.239 becomes -1.23. A negative precision throws.
        /// </summary>
        private decimal RoundUpDecimalPlaces(decimal value, int precision)
        {
            if (precision < 0)
            {
                throw new ArgumentOutOfRangeException("Precision cannot be less than zero");
            }
            if (value == 0)
            {
                return 0;
            }
            decimal step = (decimal)Math.Pow(10, precision);
            decimal tmp = Math.Ceiling(step * value);
            return tmp / step;
        }

    }
}
