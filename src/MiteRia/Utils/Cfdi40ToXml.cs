/*
 * Turns a Comprobante object, plus extra values held in an InformacionCfdi40, into an XmlDocument
 * in the cfd/4 namespace. GeneraXmlParaCfdi40 is the only public entry. It stores the
 * primary-sector flag in a per-thread field, asks EscribeNodoComprobante for the root element, and
 * then copies that LINQ-to-XML tree into a DOM document. The root builder writes its attributes
 * and then calls one Escribe method per child node in a fixed order; each returns null when its
 * input is absent, and the caller then skips that node. Most attributes pass through
 * ProcesaAtributoParaNodo, which drops null values, and decimals are formatted with the invariant
 * culture so the separator is always a dot.
 */
using MiteRia.Version3_3;
using MiteRia.Version4_0;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MiteRia.Utils
{
    public partial class Cfdi40ToXml
    {
        // nuevos atributos para cfdi 4.0
        private static string rutaNamespaceCfdi = "http://www.sat.gob.mx/cfd/4";
        private static string rutaNamespaceXsi = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Both XNamespace fields are built from the two strings above, and static initialisers run
        /// in text order, so the strings must stay declared first.
        /// </summary>
        private static XNamespace nsCfdi = rutaNamespaceCfdi;
        private static XNamespace xsi = rutaNamespaceXsi;

        /// <summary>
        /// Set on every call and kept per thread, so two concurrent calls with different flags do
        /// not see each other's value; the writers below read it instead of taking it as a parameter.
        /// </summary>
        [ThreadStatic]
        private static bool esSectorPrimario = false;

        /// <summary>
        /// Returns the finished document, or null with pMsgError set to the exception's message
        /// when any builder throws; pMsgError is left untouched on success. The flag is stored
        /// before building so that EscribeNodoComprobante and EscribeNodoEmisor read the value for
        /// this call.
        /// </summary>
        public static XmlDocument GeneraXmlParaCfdi40(Comprobante cfdi, InformacionCfdi40 infoCfdi40,
            ref string pMsgError,List<namespaces> lsNs, bool pEsSectorPrimario = false)
        {
            esSectorPrimario = pEsSectorPrimario;
            XmlDocument xmlCfdi = new XmlDocument();
            XElement NodoComprobante = null;

            // The declaration exists only on this XDocument and is not carried over by the reader
            // below, which is why it is inserted again after loading.
            XDocument newXdoc = new XDocument(new XDeclaration("1.0", "utf-8", null));
            try
            {
                //Passes my children to the Create Element function that'll create builds the entire element. 
                NodoComprobante = EscribeNodoComprobante(cfdi, lsNs, infoCfdi40);
               
                //Finally we add the element to the xmldocument and return it.
                if (NodoComprobante != null)
                {
                    newXdoc.Add(NodoComprobante);
                    using (var xmlReader = newXdoc.CreateReader())
                    {
                        // Loading through CreateReader copies the element tree into the DOM, but
                        // the XDeclaration is not part of that node stream.
                        xmlCfdi.Load(xmlReader);

                        if (newXdoc.Declaration != null)
                        {
                            var xmlDeclaration = xmlCfdi
                                .CreateXmlDeclaration(newXdoc.Declaration.Version
                                    , newXdoc.Declaration.Encoding
                                    , newXdoc.Declaration.Standalone);
                            // Standalone is null, so the declaration has only version and
                            // encoding; it goes before FirstChild, which at this point is the
                            // Comprobante element.
                            xmlCfdi.InsertBefore(xmlDeclaration, xmlCfdi.FirstChild);
                        }

                    }
                    return xmlCfdi;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any failure while building lands here, for example a duplicate xmlns attribute
                // or a null schemaLocation, so callers must check for null and read pMsgError.
                pMsgError = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Builds the root in this order: namespace declarations, schemaLocation, the header
        /// attributes, and then the children InformacionGlobal, CfdiRelacionados, Emisor, Receptor,
        /// Conceptos, Impuestos, Complemento and Addenda. The order of the Add calls is the order
        /// of the output, so moving a call moves that node in the XML.
        /// </summary>
        private static XElement EscribeNodoComprobante(Comprobante cfdi,
            List<namespaces> lsNs, InformacionCfdi40 infoCfdi40)
        {
            
            XElement nodo = new XElement(nsCfdi + "Comprobante",
                // agrega el namespace principal cfdi
                new XAttribute(XNamespace.Xmlns + "cfdi", rutaNamespaceCfdi),
                // agrega el namespace xsi
                new XAttribute(XNamespace.Xmlns + "xsi", rutaNamespaceXsi));

            // Agregar namespace en el documento XML
            // con base en la lista de Namespaces recibidos en el documento de entrada
            // agregando solo namespace unicos
            var uniqueList = new HashSet<namespaces>(lsNs);
            // The HashSet drops entries that are equal under the namespaces type's own equality;
            // without an Equals override, only a repeated instance is dropped. Two entries with
            // the same prefix, or a prefix of cfdi or xsi, would add the same xmlns attribute
            // twice, which XElement rejects with an exception.
            foreach (namespaces ns1 in uniqueList)
            {
                nodo.Add(new XAttribute(XNamespace.Xmlns + ns1.Prefijo, ns1.UrlNS));
            }
           
            // Se modifica rutas de schemaLocation
            string strSchemaLocation = cfdi.schemaLocation;
            // Only the exact cfd/3 pair (namespace, one space, then the cfdv33.xsd location) is
            // swapped for the cfd/4 pair; other schema locations in the string pass through
            // unchanged. A null schemaLocation throws here.
            strSchemaLocation = strSchemaLocation
                .Replace("http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd",
                "http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd");

            nodo.Add(new XAttribute(xsi + "schemaLocation", strSchemaLocation));
            // Version is written as the literal 4.0 and is not read from cfdi.
            ProcesaAtributoParaNodo(ref nodo, "Version", "4.0");
            ProcesaAtributoParaNodo(ref nodo, "Serie", cfdi.Serie);
            ProcesaAtributoParaNodo(ref nodo, "Folio", cfdi.Folio);
            // The "s" pattern gives yyyy-MM-ddTHH:mm:ss with no fraction or offset, whatever the
            // current culture is.
            ProcesaAtributoParaNodo(ref nodo, "Fecha", cfdi.Fecha.ToString("s"));
            // When esSectorPrimario is set, Sello, NoCertificado and Certificado get the fixed
            // values shown here instead of the input's values.
            ProcesaAtributoParaNodo(ref nodo, "Sello", esSectorPrimario ? "@" : cfdi.Sello);
            // Where a field has a Specified flag, the flag decides whether the attribute appears;
            // fields without one rely on ProcesaAtributoParaNodo skipping nulls.
            if (cfdi.FormaPagoSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "FormaPago", cfdi.FormaPago);
            }
            ProcesaAtributoParaNodo(ref nodo, "NoCertificado", esSectorPrimario ? "00000000000000000000" : cfdi.NoCertificado);
            ProcesaAtributoParaNodo(ref nodo, "Certificado", esSectorPrimario ? "@" : cfdi.Certificado);
            ProcesaAtributoParaNodo(ref nodo, "CondicionesDePago", cfdi.CondicionesDePago);
            ProcesaAtributoParaNodo(ref nodo, "SubTotal", cfdi.SubTotal.ToString(NumberFormatInfo.InvariantInfo));
            if (cfdi.DescuentoSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "Descuento", cfdi.Descuento.ToString(NumberFormatInfo.InvariantInfo));
            }
            ProcesaAtributoParaNodo(ref nodo, "Moneda", cfdi.Moneda);
            if (cfdi.TipoCambioSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "TipoCambio", cfdi.TipoCambio.ToString(NumberFormatInfo.InvariantInfo));
            }
            ProcesaAtributoParaNodo(ref nodo, "Total", cfdi.Total.ToString(NumberFormatInfo.InvariantInfo));
            ProcesaAtributoParaNodo(ref nodo, "TipoDeComprobante", cfdi.TipoDeComprobante);
            // Exportacion is taken from infoCfdi40 and not from cfdi.
            ProcesaAtributoParaNodo(ref nodo, "Exportacion", infoCfdi40.Exportacion);
            if (cfdi.MetodoPagoSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "MetodoPago", cfdi.MetodoPago);
            }
            ProcesaAtributoParaNodo(ref nodo, "LugarExpedicion", cfdi.LugarExpedicion);
            ProcesaAtributoParaNodo(ref nodo, "Confirmacion", cfdi.Confirmacion);
            XElement nodoHijo;
            // nodo informacion global
            nodoHijo = EscribeNodoInformacionGlobal(infoCfdi40);
            // EscribeNodoInformacionGlobal returns null when no year is set, so the element is
            // then left out.
            if (nodoHijo != null) nodo.Add(nodoHijo);

            // nodo cdfis relacionados agregados
            if (infoCfdi40.lsCfdisRelacionados != null)
            {
                // Each entry becomes its own CfdiRelacionados element, so several relation types
                // produce several sibling elements.
                foreach (Cfdi40_CfdisRelacionados cfdis in infoCfdi40.lsCfdisRelacionados)
                {
                    nodoHijo = EscribeNodoCfdiRelacionado(cfdis);
                    if (nodoHijo != null) nodo.Add(nodoHijo);
                }
            }

            // datos emisor agregados
            nodoHijo = EscribeNodoEmisor(cfdi.Emisor, infoCfdi40);
            if (nodoHijo != null) nodo.Add(nodoHijo);

            // datos receptor agregados
            nodoHijo = EscribeNodoReceptor(cfdi.Receptor, infoCfdi40);
            if (nodoHijo != null) nodo.Add(nodoHijo);

            // datos de conceptos
            if (cfdi.Conceptos != null)
            {
                XElement nodoHijoConceptos;
                Cfdi40_Concepto_ACuentaTerceros cfdiCT;
                Cfdi40_Concepto_CuentasPredial cfdiCP;
                string strObjetoImp;
                nodoHijoConceptos = new XElement(nsCfdi + "Conceptos");
                int indConc = 0;
                // indConc counts every position in cfdi.Conceptos, null entries included, so it
                // lines up with the indexConcepto keys in infoCfdi40. The third concept is index 2
                // and gets the ACuentaTerceros and CuentasPredial records whose indexConcepto is
                // 2, plus the ObjetoImp stored under key 2.
                foreach (ComprobanteConcepto concepto in cfdi.Conceptos)
                {
                    // Find returns the first match or null when there is none, and a null record
                    // makes EscribeNodoConcepto skip that child node.
                    cfdiCT = infoCfdi40.lsConceptosACuentaTerceros.Find(x => x.indexConcepto == indConc);
                    cfdiCP = infoCfdi40.lsConceptosPredial.Find(x => x.indexConcepto == indConc);
                    // si falta el concepto 
                    if(!infoCfdi40.dictConceptosObjetoImp.TryGetValue(indConc,out strObjetoImp))
                    {
                        // On a miss the Concepto gets no ObjetoImp attribute, because a null value
                        // is skipped.
                        strObjetoImp = null;
                    }
                    nodoHijo = EscribeNodoConcepto(concepto, strObjetoImp, cfdiCT, cfdiCP);
                    
                    if (nodoHijo != null) nodoHijoConceptos.Add(nodoHijo);
                    // This is incremented even when the concept was null and skipped, which keeps
                    // later indexes aligned with their positions.
                    indConc += 1;
                }
                // Conceptos is added even when every entry was null, which leaves an empty
                // element.
                nodo.Add(nodoHijoConceptos);
            }

            // datos de impuestos
            nodoHijo = EscribeNodoImpuestos(cfdi.Impuestos, infoCfdi40.dicImpTraslBase);
            if (nodoHijo != null) nodo.Add(nodoHijo);

            // nodo de complementos
            if (cfdi.Complemento != null)
            {
                // Each ComprobanteComplemento becomes a separate Complemento element.
                foreach (ComprobanteComplemento cc in cfdi.Complemento)
                {
                    nodoHijo = EscribeNodoComplemento(cc);
                    if (nodoHijo != null) nodo.Add(nodoHijo);
                }
            }
            // nodo de addenda
            nodoHijo = EscribeNodoAddenda(cfdi.Addenda);
            if (nodoHijo != null) nodo.Add(nodoHijo);

            return nodo;

        }

        /// <summary>
        /// Returns null, so no node is written, when the year is null; otherwise it writes
        /// Periodicidad, Meses and Año, skipping null values.
        /// </summary>
        private static XElement EscribeNodoInformacionGlobal(InformacionCfdi40 infoCfdi40)
        {
            XElement nodo;
            if (infoCfdi40.INFOGLOBAL_Año == null) return null;
            nodo = new XElement(nsCfdi + "InformacionGlobal");

            //InformacionGlobal

            ProcesaAtributoParaNodo(ref nodo, "Periodicidad", infoCfdi40.INFOGLOBAL_Periodicidad);
            ProcesaAtributoParaNodo(ref nodo, "Meses", infoCfdi40.INFOGLOBAL_Meses);
            // .Value cannot throw here, because the null case has already returned.
            ProcesaAtributoParaNodo(ref nodo, "Año", infoCfdi40.INFOGLOBAL_Año.Value.ToString(NumberFormatInfo.InvariantInfo));

            return nodo;

        }

        #region cfdi33 issue
        /// <summary>
        /// Copies each XmlElement in Any by re-parsing its OuterXml. Adding the DOM object directly
        /// would turn it into text instead of markup. Null entries are skipped, and when Any is
        /// null an empty Addenda is still returned.
        /// </summary>
        private static XElement EscribeNodoAddenda(ComprobanteAddenda addenda)
        {
            if (addenda == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Addenda");
            if (addenda.Any != null)
            {
                foreach (XmlElement hijo in addenda.Any)
                {
                    if (hijo == null)
                        continue;
                    nodo.Add(XElement.Parse(hijo.OuterXml));
                }
            }
            return nodo;
        }
        /// <summary>
        /// Uses the same copying as the Addenda, for one Complemento instance.
        /// </summary>
        private static XElement EscribeNodoComplemento(ComprobanteComplemento complem)
        {
            if (complem == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Complemento");
            if (complem.Any != null)
            {
                foreach (XmlElement hijo in complem.Any)
                {
                    if (hijo == null)
                        continue;
                    nodo.Add(XElement.Parse(hijo.OuterXml));
                }
            }
            return nodo;
        }

        /// <summary>
        /// Comprobante-level taxes: Retenciones is written before Traslados here, the reverse of
        /// the concept-level overload. Each total appears only when its Specified flag is set, and
        /// a list that is present yields its wrapper element even if every entry is null.
        /// </summary>
        private static XElement EscribeNodoImpuestos(ComprobanteImpuestos comprobanteImpuestos,
            Dictionary<int, decimal> dicImpTraslBase)
        {

            if (comprobanteImpuestos == null)
            {
                return null;
            }

            XElement nodo = new XElement(nsCfdi + "Impuestos");
            if (comprobanteImpuestos.TotalImpuestosRetenidosSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "TotalImpuestosRetenidos", comprobanteImpuestos.TotalImpuestosRetenidos.ToString(NumberFormatInfo.InvariantInfo));
            }
            if (comprobanteImpuestos.TotalImpuestosTrasladadosSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "TotalImpuestosTrasladados", comprobanteImpuestos.TotalImpuestosTrasladados.ToString(NumberFormatInfo.InvariantInfo));
            }
            if (comprobanteImpuestos.Retenciones != null)
            {
                XElement nodoHijoRets = new XElement(nsCfdi + "Retenciones");
                foreach (ComprobanteImpuestosRetencion ret in comprobanteImpuestos.Retenciones)
                {
                    var nodoHijo = EscribeNodoRetencion(ret);
                    if (nodoHijo != null) nodoHijoRets.Add(nodoHijo);
                }
                nodo.Add(nodoHijoRets);
            }
            if (comprobanteImpuestos.Traslados != null)
            {
                XElement nodoHijoTras = new XElement(nsCfdi + "Traslados");
                // indTraslado is the position in Traslados, null entries included, and is the key
                // into dicImpTraslBase; the first traslado reads key 0 and the second reads key 1.
                int indTraslado = 0;
                foreach (ComprobanteImpuestosTraslado tra in comprobanteImpuestos.Traslados)
                {
                    // extrae la base del dictionary
                    decimal baseImpTrasl = 0;
                    if (!dicImpTraslBase.TryGetValue(indTraslado, out baseImpTrasl))
                    {
                        // A missing key gives -1, which EscribeNodoTraslado writes as Base="-1".
                        baseImpTrasl = -1;
                    }

                    var nodoHijo = EscribeNodoTraslado(tra, baseImpTrasl);
                    if (nodoHijo != null) nodoHijoTras.Add(nodoHijo);

                    indTraslado += 1;
                }
                nodo.Add(nodoHijoTras);
            }

            return nodo;
        }

        /// <summary>
        /// Base is always written, and it comes from the argument rather than from the traslado. A
        /// TipoFactor of exactly "Exento" (case-sensitive) omits TasaOCuota and Importe; any other
        /// value, null included, writes both.
        /// </summary>
        private static XElement EscribeNodoTraslado(ComprobanteImpuestosTraslado traslado,
            decimal baseImpTrasl)
        {
            if (traslado == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Traslado");
            ProcesaAtributoParaNodo(ref nodo, "Base", baseImpTrasl.ToString(NumberFormatInfo.InvariantInfo));

            ProcesaAtributoParaNodo(ref nodo, "Impuesto", traslado.Impuesto);
            ProcesaAtributoParaNodo(ref nodo, "TipoFactor", traslado.TipoFactor);
            if (traslado.TipoFactor != "Exento")
            {
                ProcesaAtributoParaNodo(ref nodo, "TasaOCuota", traslado.TasaOCuota.ToString(NumberFormatInfo.InvariantInfo));
                ProcesaAtributoParaNodo(ref nodo, "Importe", traslado.Importe.ToString(NumberFormatInfo.InvariantInfo));
            }
            return nodo;
        }

        /// <summary>
        /// At this level a retention carries only Impuesto and Importe.
        /// </summary>
        private static XElement EscribeNodoRetencion(ComprobanteImpuestosRetencion retencion)
        {
            if (retencion == null)
            {
                return null;
            }

            XElement nodo = new XElement(nsCfdi + "Retencion");
            ProcesaAtributoParaNodo(ref nodo, "Impuesto", retencion.Impuesto);
            ProcesaAtributoParaNodo(ref nodo, "Importe", retencion.Importe.ToString(NumberFormatInfo.InvariantInfo));
            return nodo;
        }
        /// <summary>
        /// Concepto attributes come first, then children in this order: Impuestos, ACuentaTerceros,
        /// InformacionAduanera, CuentaPredial, ComplementoConcepto and Parte. ACT and CP are looked
        /// up by concept index and may be null, in which case their nodes are left out.
        /// </summary>
        private static XElement EscribeNodoConcepto(ComprobanteConcepto conc,
            string objetoImp,
            Cfdi40_Concepto_ACuentaTerceros ACT,
            Cfdi40_Concepto_CuentasPredial CP)
        {
            if (conc == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Concepto");
            ProcesaAtributoParaNodo(ref nodo, "ClaveProdServ", conc.ClaveProdServ);
            ProcesaAtributoParaNodo(ref nodo, "NoIdentificacion", conc.NoIdentificacion);
            ProcesaAtributoParaNodo(ref nodo, "Cantidad", conc.Cantidad.ToString(NumberFormatInfo.InvariantInfo));
            ProcesaAtributoParaNodo(ref nodo, "ClaveUnidad", conc.ClaveUnidad);
            ProcesaAtributoParaNodo(ref nodo, "Unidad", conc.Unidad);
            ProcesaAtributoParaNodo(ref nodo, "Descripcion", conc.Descripcion);
            ProcesaAtributoParaNodo(ref nodo, "ValorUnitario", conc.ValorUnitario.ToString(NumberFormatInfo.InvariantInfo));
            ProcesaAtributoParaNodo(ref nodo, "Importe", conc.Importe.ToString(NumberFormatInfo.InvariantInfo));
            if (conc.DescuentoSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "Descuento", conc.Descuento.ToString(NumberFormatInfo.InvariantInfo));
            }

            // objetoImp is null when infoCfdi40 had no entry for this concept index, and the
            // attribute is then omitted.
            ProcesaAtributoParaNodo(ref nodo, "ObjetoImp", objetoImp);

            // Overload resolution picks the one-argument EscribeNodoImpuestos that takes
            // ComprobanteConceptoImpuestos, not the comprobante-level one.
            var nodoHijo = EscribeNodoImpuestos(conc.Impuestos);
            if (nodoHijo != null) nodo.Add(nodoHijo);

            //nodo a cuenta de terceros
            nodoHijo = EscribeNodoACuentaTerceros(ACT);
            if (nodoHijo != null) nodo.Add(nodoHijo);


            if (conc.InformacionAduanera != null)
            {
                
                foreach (ComprobanteConceptoInformacionAduanera cia in conc.InformacionAduanera)
                {
                    nodoHijo = EscribeNodoInformacionAduanera(cia);
                    if (nodoHijo != null) nodo.Add(nodoHijo);
                }
            }

            // nodos de cuenta predial
            if (CP != null)
            {
                // Each number becomes one CuentaPredial element; null or empty strings produce no
                // element.
                foreach (string pcn in CP.lsNumeros)
                {
                    nodoHijo = EscribeNodoCuentaPredial(pcn);
                    if (nodoHijo != null) nodo.Add(nodoHijo);
                }
            }

            // nodo complemento concepto ComplementoConcepto
            nodoHijo = EscribeNodoComplementoConcepto(conc.ComplementoConcepto);
            if (nodoHijo != null) nodo.Add(nodoHijo);

            
            if (conc.Parte != null)
            {
                // The array overload of Add appends each returned Parte as a separate child of the
                // Concepto.
                nodo.Add(EscribeNodoParteConcepto(conc.Parte));
            }
           return nodo;
        }

        /// <summary>
        /// Builds one Parte per non-null entry; Cantidad is always written, while ValorUnitario and
        /// Importe appear only when their Specified flags are set.
        /// </summary>
        private static XElement[] EscribeNodoParteConcepto(ComprobanteConceptoParte[] partes)
        {
            List<XElement> nodos = new List<XElement>();
            foreach (ComprobanteConceptoParte parte in partes)
            {
                if (parte == null)
                    continue;
                XElement nodo = new XElement(nsCfdi + "Parte");
                ProcesaAtributoParaNodo(ref nodo, "ClaveProdServ", parte.ClaveProdServ);
                ProcesaAtributoParaNodo(ref nodo, "NoIdentificacion", parte.NoIdentificacion);
                ProcesaAtributoParaNodo(ref nodo, "Cantidad", parte.Cantidad.ToString(NumberFormatInfo.InvariantInfo));
                ProcesaAtributoParaNodo(ref nodo, "Unidad", parte.Unidad);
                ProcesaAtributoParaNodo(ref nodo, "Descripcion", parte.Descripcion);
                if (parte.ValorUnitarioSpecified)
                {
                    ProcesaAtributoParaNodo(ref nodo, "ValorUnitario", parte.ValorUnitario.ToString(NumberFormatInfo.InvariantInfo));
                }
                if (parte.ImporteSpecified)
                {
                    ProcesaAtributoParaNodo(ref nodo, "Importe", parte.Importe.ToString(NumberFormatInfo.InvariantInfo));
                }
                nodos.Add(nodo);
            }
            return nodos.ToArray();
        }

        /// <summary>
        /// Writes the four third-party attributes, skipping any that are null.
        /// </summary>
        private static XElement EscribeNodoACuentaTerceros(Cfdi40_Concepto_ACuentaTerceros ACT)
        {
            if (ACT == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "ACuentaTerceros");
            ProcesaAtributoParaNodo(ref nodo, "RfcACuentaTerceros", ACT.RfcACuentaTerceros);
            ProcesaAtributoParaNodo(ref nodo, "NombreACuentaTerceros", ACT.NombreACuentaTerceros);
            ProcesaAtributoParaNodo(ref nodo, "RegimenFiscalACuentaTerceros", ACT.RegimenFiscalACuentaTerceros);
            ProcesaAtributoParaNodo(ref nodo, "DomicilioFiscalACuentaTerceros", ACT.DomicilioFiscalACuentaTerceros);
            return nodo;
        }

        /// <summary>
        /// Uses the same re-parse copying as Addenda and Complemento, here for the concept's own
        /// complement.
        /// </summary>
        private static XElement EscribeNodoComplementoConcepto(ComprobanteConceptoComplementoConcepto ComplementoConcepto)
        {
            if (ComplementoConcepto == null)
            {
                return null;
            }

            XElement nodo = new XElement(nsCfdi + "ComplementoConcepto");
            if (ComplementoConcepto.Any != null)
            {
                foreach (XmlElement hijo in ComplementoConcepto.Any)
                {
                    if (hijo == null)
                        continue;
                    nodo.Add(XElement.Parse(hijo.OuterXml));
                }
            }
            return nodo;
        }

        private static XElement EscribeNodoCuentaPredial(string predial)
        {
            if (String.IsNullOrEmpty(predial))
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "CuentaPredial");
            ProcesaAtributoParaNodo(ref nodo, "Numero", predial);
            return nodo;
        }

        private static XElement EscribeNodoInformacionAduanera(ComprobanteConceptoInformacionAduanera infoAdu)
        {
            if (infoAdu == null)
            {
                return null;
            }

            XElement nodo = new XElement(nsCfdi + "InformacionAduanera");
            ProcesaAtributoParaNodo(ref nodo, "NumeroPedimento", infoAdu.NumeroPedimento);
            return nodo;
        }

        /// <summary>
        /// Concept-level taxes, with Traslados written before Retenciones. When both lists are
        /// null, an empty Impuestos element is still returned.
        /// </summary>
        private static XElement EscribeNodoImpuestos(ComprobanteConceptoImpuestos comprobanteConceptoImpuestos)
        {
            if (comprobanteConceptoImpuestos == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Impuestos");            
            if (comprobanteConceptoImpuestos.Traslados != null)
            {
                XElement nodoHijoTrasls = new XElement(nsCfdi + "Traslados");
                foreach (ComprobanteConceptoImpuestosTraslado traslado in comprobanteConceptoImpuestos.Traslados)
                {
                    var nodoHijo = EscribeNodoConcTraslado(traslado);
                    if (nodoHijo != null) nodoHijoTrasls.Add(nodoHijo);
                }
                nodo.Add(nodoHijoTrasls);
            }
            if (comprobanteConceptoImpuestos.Retenciones != null)
            {
                XElement nodoHijoRets = new XElement(nsCfdi + "Retenciones");
                foreach (ComprobanteConceptoImpuestosRetencion retencion in comprobanteConceptoImpuestos.Retenciones)
                {
                    var nodoHijo = EscribeNodoConcRetencion(retencion);
                    if (nodoHijo != null) nodoHijoRets.Add(nodoHijo);
                }
                nodo.Add(nodoHijoRets);
            }
            return nodo;
        }

        /// <summary>
        /// Unlike the comprobante-level retention, this one writes Base, TipoFactor and TasaOCuota
        /// unconditionally.
        /// </summary>
        private static XElement EscribeNodoConcRetencion(ComprobanteConceptoImpuestosRetencion retencion)
        {
            if (retencion == null)
            {
                return null;
            }


            XElement nodo = new XElement(nsCfdi + "Retencion");
            ProcesaAtributoParaNodo(ref nodo, "Base", retencion.Base.ToString(NumberFormatInfo.InvariantInfo));
            ProcesaAtributoParaNodo(ref nodo, "Impuesto", retencion.Impuesto);
            ProcesaAtributoParaNodo(ref nodo, "TipoFactor", retencion.TipoFactor);
            ProcesaAtributoParaNodo(ref nodo, "TasaOCuota", retencion.TasaOCuota.ToString(NumberFormatInfo.InvariantInfo));
            ProcesaAtributoParaNodo(ref nodo, "Importe", retencion.Importe.ToString(NumberFormatInfo.InvariantInfo));
            return nodo;
        }

        /// <summary>
        /// Here TasaOCuota and Importe depend on their Specified flags, not on TipoFactor as at the
        /// comprobante level.
        /// </summary>
        private static XElement EscribeNodoConcTraslado(ComprobanteConceptoImpuestosTraslado traslado)
        {
            if (traslado == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Traslado");
            ProcesaAtributoParaNodo(ref nodo, "Base", traslado.Base.ToString(NumberFormatInfo.InvariantInfo));
            ProcesaAtributoParaNodo(ref nodo, "Impuesto", traslado.Impuesto);
            ProcesaAtributoParaNodo(ref nodo, "TipoFactor", traslado.TipoFactor);
            if (traslado.TasaOCuotaSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "TasaOCuota", traslado.TasaOCuota.ToString(NumberFormatInfo.InvariantInfo));
            }
            if (traslado.ImporteSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "Importe", traslado.Importe.ToString(NumberFormatInfo.InvariantInfo));
            }
            return nodo;
        }
        
        /// <summary>
        /// DomicilioFiscalReceptor and RegimenFiscalReceptor come from infoCfdi40 and are
        /// interleaved with the cfdi fields in the order written here. ResidenciaFiscal appears
        /// only when its Specified flag is set.
        /// </summary>
        private static XElement EscribeNodoReceptor(ComprobanteReceptor comprobanteReceptor,
            InformacionCfdi40 infoCfdi40)
        {
            if (comprobanteReceptor == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Receptor");
            ProcesaAtributoParaNodo(ref nodo, "Rfc", comprobanteReceptor.Rfc);
            ProcesaAtributoParaNodo(ref nodo, "Nombre", comprobanteReceptor.Nombre);

            ProcesaAtributoParaNodo(ref nodo, "DomicilioFiscalReceptor", infoCfdi40.RECEPTOR_DomicilioFiscalReceptor);
            if (comprobanteReceptor.ResidenciaFiscalSpecified)
            {
                ProcesaAtributoParaNodo(ref nodo, "ResidenciaFiscal", comprobanteReceptor.ResidenciaFiscal);
            }
            ProcesaAtributoParaNodo(ref nodo, "NumRegIdTrib", comprobanteReceptor.NumRegIdTrib);

            ProcesaAtributoParaNodo(ref nodo, "RegimenFiscalReceptor", infoCfdi40.RECEPTOR_RegimenFiscalReceptor);
            ProcesaAtributoParaNodo(ref nodo, "UsoCFDI", comprobanteReceptor.UsoCFDI);
            return nodo;
        }
        
        private static XElement EscribeNodoEmisor(ComprobanteEmisor comprobanteEmisor,
            InformacionCfdi40 infoCfdi40)
        {
            if (comprobanteEmisor == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "Emisor");
            ProcesaAtributoParaNodo(ref nodo, "Rfc", comprobanteEmisor.Rfc);
            ProcesaAtributoParaNodo(ref nodo, "Nombre", comprobanteEmisor.Nombre);
            ProcesaAtributoParaNodo(ref nodo, "RegimenFiscal", comprobanteEmisor.RegimenFiscal);

            // This assignment changes the caller's infoCfdi40, so the fixed value stays on that
            // object after the call returns.
            if (esSectorPrimario) infoCfdi40.EMISOR_FacAtrAdquirente = "0000000000";
            ProcesaAtributoParaNodo(ref nodo, "FacAtrAdquirente", infoCfdi40.EMISOR_FacAtrAdquirente);
            return nodo;
        }

        /// <summary>
        /// The element is returned with its TipoRelacion even when no UUID passes the null-or-empty
        /// filter.
        /// </summary>
        private static XElement EscribeNodoCfdiRelacionado(Cfdi40_CfdisRelacionados cfdiRels)
        {
            if (cfdiRels == null)
            {
                return null;
            }
            XElement nodo = new XElement(nsCfdi + "CfdiRelacionados");
            ProcesaAtributoParaNodo(ref nodo, "TipoRelacion", cfdiRels.TipoRelacion);
            if (cfdiRels.lsUUIDs != null)
            {
                XElement nodoHijoRel;
                foreach (string strUUID in cfdiRels.lsUUIDs)
                {
                    if (!String.IsNullOrEmpty(strUUID))
                    {
                        nodoHijoRel = new XElement(nsCfdi + "CfdiRelacionado");
                        ProcesaAtributoParaNodo(ref nodoHijoRel, "UUID", strUUID);
                        nodo.Add(nodoHijoRel);
                    }
                }
            }
            return nodo;
        }

        /// <summary>
        /// Adds an attribute with no namespace only when value is non-null; an empty string is
        /// still written as an empty attribute. XAttribute turns value into text itself, which is
        /// why callers format decimals with the invariant culture before passing them in.
        /// </summary>
        private static void ProcesaAtributoParaNodo(ref XElement nodo, string nombreAtributo, object value)
        {

            if (value != null)
            {
                nodo.Add(new XAttribute(nombreAtributo, value));
            }
        }
        #endregion
    }
}
