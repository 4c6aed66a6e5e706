/*
 * Turns a ComercioExterior object model into the cce11 complement, returned as an XmlElement. The
 * public entry builds a LINQ to XML tree through the EscribeNodo_ writers. Each writer returns
 * null for null input, and its caller then skips it. The tree is then loaded into a fresh
 * XmlDocument, whose root element is returned. Every attribute goes through
 * ProcesaAtributoParaNodo, which writes only non-null values. Value-type fields are written only
 * when their Specified flag is true, and numbers are formatted with the invariant culture. The
 * root type comes from the Cce11 alias, while the child types resolve through the CCE20 using
 * directive.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using MiteRia.Complementos.CCE20;
using ComercioExterior = MiteRia.Complementos.Cce11.ComercioExterior;

namespace MiteRia.Utils {
    public class Cce11ToXml {
        /// <summary>
        /// This is the namespace URI of every element produced here. The same string is declared on
        /// the root under the cce11 prefix.
        /// </summary>
        static string rutaNsCce = "http://www.sat.gob.mx/ComercioExterior11";
        static string rutaNsXsi = "http://www.w3.org/2001/XMLSchema-instance";

        /// <summary>
        /// These are XNamespace forms of the strings above, built by implicit conversion. Only
        /// nsCce is used to qualify element names; attributes stay unqualified.
        /// </summary>
        static XNamespace nsCce = rutaNsCce;
        static XNamespace nsXsi = rutaNsXsi;

        /// <summary>
        /// Returns the complement root, or null. pMsgError is written only when an exception
        /// occurs; otherwise it keeps the caller's value. The element belongs to a private
        /// XmlDocument, so a caller must import it with ImportNode into the target document before
        /// appending it.
        /// </summary>
        public static XmlElement GeneraXmlParaCce11(ComercioExterior cce, ref string pMsgError) {
            XmlDocument oDoc = new XmlDocument();
            XElement xCce = null;
            XDocument oXmlCce = new XDocument(new XDeclaration("1.0", "utf-8", null));
            try {
                // Agrega nodo de ComercioExterior
                xCce = EscribeNodo_ComercioExterior(cce);

                // EscribeNodo_ComercioExterior always returns an element, so null comes back only
                // through the catch. A null cce, for example, throws on its Version read and ends
                // up there.
                if (xCce != null) {
                    oXmlCce.Add(xCce);
                    // Streaming the XDocument through a reader is how the LINQ tree is turned into
                    // DOM nodes of oDoc.
                    using (XmlReader xr = oXmlCce.CreateReader()) {
                        oDoc.Load(xr);
                    }
                    return oDoc.DocumentElement;
                }
                return null;
            } catch (System.Exception ex) {
                pMsgError = ex.Message;
                return null;
            }
        }

        static XElement EscribeNodo_ComercioExterior(ComercioExterior cce) {
            XElement node;

            // Declaring xmlns:cce11 and xmlns:xsi on the root makes descendants in nsCce serialize
            // with the cce11 prefix instead of a generated one.
            XElement xComercioExt = new XElement(nsCce + "ComercioExterior",
                new XAttribute(XNamespace.Xmlns + "cce11", rutaNsCce),
                new XAttribute(XNamespace.Xmlns + "xsi", rutaNsXsi));

            #region Atributos requeridos para el nodo ComercioExterior
            // Attributes appear in the order of these calls. A string property is written even
            // when empty, since only null is skipped.
            ProcesaAtributoParaNodo(ref xComercioExt, "Version", cce.Version);

            // Value-type members carry a Specified flag. When the flag is false the attribute is
            // left out, even if the field holds a default such as 0.
            if (cce.MotivoTrasladoSpecified) {
                ProcesaAtributoParaNodo(ref xComercioExt, "MotivoTraslado", cce.MotivoTraslado);
            }

            ProcesaAtributoParaNodo(ref xComercioExt, "TipoOperacion", cce.TipoOperacion);

            if (cce.ClaveDePedimentoSpecified) {
                ProcesaAtributoParaNodo(ref xComercioExt, "ClaveDePedimento", cce.ClaveDePedimento);
            }

            if (cce.CertificadoOrigenSpecified) {
                // Numeric fields are formatted with the invariant culture so the decimal separator
                // is always a dot. For example, 17.5 gives "17.5" even when the thread culture
                // uses a comma.
                ProcesaAtributoParaNodo(ref xComercioExt, "CertificadoOrigen",
                    cce.CertificadoOrigen.ToString(NumberFormatInfo.InvariantInfo));
            }

            // Reference-typed optional values need no flag: a null value is simply not written.
            ProcesaAtributoParaNodo(ref xComercioExt, "NumCertificadoOrigen", cce.NumCertificadoOrigen);
            ProcesaAtributoParaNodo(ref xComercioExt, "NumeroExportadorConfiable", cce.NumeroExportadorConfiable);

            if (cce.IncotermSpecified) {
                ProcesaAtributoParaNodo(ref xComercioExt, "Incoterm", cce.Incoterm);
            }

            if (cce.SubdivisionSpecified) {
                ProcesaAtributoParaNodo(ref xComercioExt, "Subdivision",
                    cce.Subdivision.ToString(NumberFormatInfo.InvariantInfo));
            }

            ProcesaAtributoParaNodo(ref xComercioExt, "Observaciones", cce.Observaciones);

            if (cce.TipoCambioUSDSpecified) {
                ProcesaAtributoParaNodo(ref xComercioExt, "TipoCambioUSD",
                    cce.TipoCambioUSD.ToString(NumberFormatInfo.InvariantInfo));
            }
            if (cce.TotalUSDSpecified) {
                ProcesaAtributoParaNodo(ref xComercioExt, "TotalUSD",
                    cce.TotalUSD.ToString(NumberFormatInfo.InvariantInfo));
            }
            #endregion

            #region Nodo Emisor
            // Child elements are appended in the order of these regions: Emisor, the Propietario
            // list, Receptor, the Destinatario list, then Mercancias.
            node = EscribeNodo_Emisor(cce.Emisor);
            if (node != null) {
                xComercioExt.Add(node);
            }

            #endregion Nodo Emisor

            #region Nodo Propietario
            if (cce.Propietario != null) {
                // A null list is skipped, and so is each null entry in it.
                foreach (var propietario in cce.Propietario) {
                    node = EscribeNodo_Propietario(propietario);
                    if (node != null) {
                        xComercioExt.Add(node);
                    }
                }
            }
            #endregion Nodo Propietario

            #region Nodo Receptor
            node = EscribeNodo_Receptor(cce.Receptor);
            if (node != null) {
                xComercioExt.Add(node);
            }
            #endregion Nodo Receptor

            #region Nodo Destinatario
            if (cce.Destinatario != null) {
                foreach (var destinatario in cce.Destinatario) {
                    node = EscribeNodo_Destinatario(destinatario);
                    if (node != null) {
                        xComercioExt.Add(node);
                    }
                }
            }
            #endregion Nodo Destinatario

            #region Nodo Mercancías
            XElement xCceMercancias;
            // The Mercancias wrapper is added whenever the list is non-null. An empty list, or one
            // holding only nulls, therefore yields an empty Mercancias element.
            if (cce.Mercancias != null) {
                xCceMercancias = new XElement(nsCce + "Mercancias");
                foreach (var mercancia in cce.Mercancias) {
                    node = EscribeNodo_Mercancia(mercancia);
                    if (node != null) {
                        xCceMercancias.Add(node);
                    }
                }
                xComercioExt.Add(xCceMercancias);
            }
            #endregion Nodo Mercancías

            return xComercioExt;
        }

        /// <summary>
        /// Builds one Mercancia with its attributes and its DescripcionesEspecificas children. A
        /// null item returns null and is skipped by the caller.
        /// </summary>
        static XElement EscribeNodo_Mercancia(ComercioExteriorMercancia mercancia) {
            if (mercancia == null) {
                return null;
            }
            XElement xeMercancia;
            XElement node;

            xeMercancia = new XElement(nsCce + "Mercancia");
            ProcesaAtributoParaNodo(ref xeMercancia, "NoIdentificacion", mercancia.NoIdentificacion);

            if (mercancia.FraccionArancelariaSpecified) {
                ProcesaAtributoParaNodo(ref xeMercancia, "FraccionArancelaria", mercancia.FraccionArancelaria);
            }

            if (mercancia.CantidadAduanaSpecified) {
                ProcesaAtributoParaNodo(ref xeMercancia, "CantidadAduana",
                    mercancia.CantidadAduana.ToString(NumberFormatInfo.InvariantInfo));
            }

            if (mercancia.UnidadAduanaSpecified) {
                ProcesaAtributoParaNodo(ref xeMercancia, "UnidadAduana", mercancia.UnidadAduana);
            }

            if (mercancia.ValorUnitarioAduanaSpecified) {
                ProcesaAtributoParaNodo(ref xeMercancia, "ValorUnitarioAduana",
                    mercancia.ValorUnitarioAduana.ToString(NumberFormatInfo.InvariantInfo));
            }

            // ValorDolares has no Specified check, so it is always written, even when it holds its
            // default value.
            ProcesaAtributoParaNodo(ref xeMercancia, "ValorDolares",
                mercancia.ValorDolares.ToString(NumberFormatInfo.InvariantInfo));

            if (mercancia.DescripcionesEspecificas != null) {
                foreach (var item in mercancia.DescripcionesEspecificas) {
                    node = EscribeNodo_DescripcionesEspecificas(item);
                    if (node != null) {
                        xeMercancia.Add(node);
                    }
                }
            }
            return xeMercancia;
        }

        /// <summary>
        /// Writes Marca, Modelo, SubModelo and NumeroSerie, each only when non-null. An instance
        /// with all four null still yields an empty element.
        /// </summary>
        static XElement EscribeNodo_DescripcionesEspecificas(ComercioExteriorMercanciaDescripcionesEspecificas descEspec) {
            if (descEspec == null) {
                return null;
            }
            XElement xDescrEspec = new XElement(nsCce + "DescripcionesEspecificas");

            ProcesaAtributoParaNodo(ref xDescrEspec, "Marca", descEspec.Marca);
            ProcesaAtributoParaNodo(ref xDescrEspec, "Modelo", descEspec.Modelo);
            ProcesaAtributoParaNodo(ref xDescrEspec, "SubModelo", descEspec.SubModelo);
            ProcesaAtributoParaNodo(ref xDescrEspec, "NumeroSerie", descEspec.NumeroSerie);

            return xDescrEspec;
        }

        /// <summary>
        /// A Destinatario may carry several Domicilio entries. Each is written through the overload
        /// for the destinatario address type.
        /// </summary>
        static XElement EscribeNodo_Destinatario(ComercioExteriorDestinatario destinatario) {
            if (destinatario == null) {
                return null;
            }
            XElement xeDestinatario = new XElement(nsCce + "Destinatario");
            XElement node;

            ProcesaAtributoParaNodo(ref xeDestinatario, "NumRegIdTrib", destinatario.NumRegIdTrib);
            ProcesaAtributoParaNodo(ref xeDestinatario, "Nombre", destinatario.Nombre);

            if (destinatario.Domicilio != null) {
                foreach (var item in destinatario.Domicilio) {
                    node = EscribeNodo_Domicilio(item);
                    if (node != null) {
                        xeDestinatario.Add(node);
                    }
                }
            }
            return xeDestinatario;
        }

        /// <summary>
        /// There are three EscribeNodo_Domicilio overloads, and the compiler picks one by the
        /// argument's static type. This one and the receptor one write all ten address attributes
        /// with only the null check.
        /// </summary>
        static XElement EscribeNodo_Domicilio(ComercioExteriorDestinatarioDomicilio destinDomicilio) {
            if (destinDomicilio == null) {
                return null;
            }
            XElement xeDomicilio = new XElement(nsCce + "Domicilio");

            ProcesaAtributoParaNodo(ref xeDomicilio, "Calle", destinDomicilio.Calle);
            ProcesaAtributoParaNodo(ref xeDomicilio, "NumeroExterior", destinDomicilio.NumeroExterior);
            ProcesaAtributoParaNodo(ref xeDomicilio, "NumeroInterior", destinDomicilio.NumeroInterior);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Colonia", destinDomicilio.Colonia);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Localidad", destinDomicilio.Localidad);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Referencia", destinDomicilio.Referencia);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Municipio", destinDomicilio.Municipio);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Estado", destinDomicilio.Estado);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Pais", destinDomicilio.Pais);
            ProcesaAtributoParaNodo(ref xeDomicilio, "CodigoPostal", destinDomicilio.CodigoPostal);

            return xeDomicilio;
        }

        static XElement EscribeNodo_Receptor(ComercioExteriorReceptor cceReceptor) {
            if (cceReceptor == null) {
                return null;
            }
            XElement xeReceptor = new XElement(nsCce + "Receptor");
            XElement node;
            ProcesaAtributoParaNodo(ref xeReceptor, "NumRegIdTrib", cceReceptor.NumRegIdTrib);

            // Unlike Destinatario, Receptor holds a single Domicilio.
            node = EscribeNodo_Domicilio(cceReceptor.Domicilio);
            if (node != null) {
                xeReceptor.Add(node);
            }
            return xeReceptor;
        }

        static XElement EscribeNodo_Domicilio(ComercioExteriorReceptorDomicilio cceReceptDomicilio) {
            if (cceReceptDomicilio == null) {
                return null;
            }

            XElement xeDomicilio = new XElement(nsCce + "Domicilio");
            ProcesaAtributoParaNodo(ref xeDomicilio, "Calle", cceReceptDomicilio.Calle);
            ProcesaAtributoParaNodo(ref xeDomicilio, "NumeroExterior", cceReceptDomicilio.NumeroExterior);
            ProcesaAtributoParaNodo(ref xeDomicilio, "NumeroInterior", cceReceptDomicilio.NumeroInterior);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Colonia", cceReceptDomicilio.Colonia);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Localidad", cceReceptDomicilio.Localidad);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Referencia", cceReceptDomicilio.Referencia);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Municipio", cceReceptDomicilio.Municipio);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Estado", cceReceptDomicilio.Estado);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Pais", cceReceptDomicilio.Pais);
            ProcesaAtributoParaNodo(ref xeDomicilio, "CodigoPostal", cceReceptDomicilio.CodigoPostal);

            return xeDomicilio;
        }

        static XElement EscribeNodo_Propietario(ComercioExteriorPropietario propietario) {
            if (propietario == null) {
                return null;
            }
            XElement xePropietario = new XElement(nsCce + "Propietario");
            ProcesaAtributoParaNodo(ref xePropietario, "NumRegIdTrib", propietario.NumRegIdTrib);
            ProcesaAtributoParaNodo(ref xePropietario, "ResidenciaFiscal", propietario.ResidenciaFiscal);

            return xePropietario;
        }

        /// <summary>
        /// Emisor writes Curp and at most one Domicilio.
        /// </summary>
        static XElement EscribeNodo_Emisor(ComercioExteriorEmisor cceEmisor) {
            if (cceEmisor == null) {
                return null;
            }
            XElement node;
            XElement xeEmisor = new XElement(nsCce + "Emisor");
            ProcesaAtributoParaNodo(ref xeEmisor, "Curp", cceEmisor.Curp);
            node = EscribeNodo_Domicilio(cceEmisor.Domicilio);
            if (node != null) {
                xeEmisor.Add(node);
            }
            return xeEmisor;
        }

        static XElement EscribeNodo_Domicilio(ComercioExteriorEmisorDomicilio cceEmisorDomicilio) {
            if (cceEmisorDomicilio == null) {
                return null;
            }

            XElement xeDomicilio = new XElement(nsCce + "Domicilio");
            ProcesaAtributoParaNodo(ref xeDomicilio, "Calle", cceEmisorDomicilio.Calle);
            ProcesaAtributoParaNodo(ref xeDomicilio, "NumeroExterior", cceEmisorDomicilio.NumeroExterior);
            ProcesaAtributoParaNodo(ref xeDomicilio, "NumeroInterior", cceEmisorDomicilio.NumeroInterior);
            // In the emisor address, Colonia, Localidad and Municipio are gated by Specified
            // flags. These three are omitted unless their flag is set, whatever their value.
            if (cceEmisorDomicilio.ColoniaSpecified) {
                ProcesaAtributoParaNodo(ref xeDomicilio, "Colonia", cceEmisorDomicilio.Colonia);
            }
            if (cceEmisorDomicilio.LocalidadSpecified) {
                ProcesaAtributoParaNodo(ref xeDomicilio, "Localidad", cceEmisorDomicilio.Localidad);
            }
            ProcesaAtributoParaNodo(ref xeDomicilio, "Referencia", cceEmisorDomicilio.Referencia);
            if (cceEmisorDomicilio.MunicipioSpecified) {
                ProcesaAtributoParaNodo(ref xeDomicilio, "Municipio", cceEmisorDomicilio.Municipio);
            }
            ProcesaAtributoParaNodo(ref xeDomicilio, "Estado", cceEmisorDomicilio.Estado);
            ProcesaAtributoParaNodo(ref xeDomicilio, "Pais", cceEmisorDomicilio.Pais);
            ProcesaAtributoParaNodo(ref xeDomicilio, "CodigoPostal", cceEmisorDomicilio.CodigoPostal);

            return xeDomicilio;
        }

        /// <summary>
        /// This is the shared writer for every attribute. A null value adds nothing, and any other
        /// value becomes an unqualified attribute; non-string values are converted by XAttribute's
        /// own object-to-string rules. Adding the same name twice to one element throws, and the
        /// catch in the entry method turns that into pMsgError. Each name here is used only once
        /// per element.
        /// </summary>
        static void ProcesaAtributoParaNodo(ref XElement nodo, string nombreAtributo, object value) {
            if (value != null) {
                nodo.Add(new XAttribute(nombreAtributo, value));
            }
        }
    }
}
