/*
 * Tests TimbraBralador's stamping calls end to end. Each test builds a CFDI 3.3, CFDI 4.0 or
 * Retenciones 2.0 document from a text template, seals it with the fixture's certificate through
 * UtilsXml, and sends it with fixed test credentials and equipment id. It then checks the returned
 * timbre, the stamped XML and what happens when the same document is sent again. A repeat send is
 * expected to return the first stamp, so every document needs a folio the service has not seen,
 * and Documento draws a fresh one each time. The class fixture creates one TestCerts set shared by
 * all tests here, and the Bralador collection keeps xUnit from running these tests in parallel
 * with each other.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MiteRia.Addendas;
using MiteRia.Returns;
using MiteRia.Timbrar;
using MiteRia.Utils;
using MiteRia.Version3_3;
using MiteRia.Version4_0;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>
    /// Stamping through TimbraBralador against the stand-in. Each document gets its own folio, so
    /// its original string (the stand-in's key) is new.
    /// </summary>
    [Collection("Bralador")]
    public class TimbraBraladorTests : IClassFixture<TimbraBraladorTests.Certificado>
    {
        /// <summary>
        /// xUnit builds this fixture once for the class and passes it to each test instance, so
        /// certificate, key and RFC are generated only once.
        /// </summary>
        public sealed class Certificado { public readonly TestCerts C = TestCerts.Create(); }

        /// <summary>
        /// Every call stamps in test (Pruebas) mode with the user and password constants from
        /// StandInBralador; the fault test swaps in a wrong password to get a 403.
        /// </summary>
        const Definiciones.TipoTimbrado Tipo = Definiciones.TipoTimbrado.Pruebas;
        const string U = StandInBralador.Usuario, P = StandInBralador.Password;
        readonly TestCerts cert;

        public TimbraBraladorTests(Certificado c) { cert = c.C; }

        /// <summary>
        /// Placeholders are {F} folio, {D} issue date and {R} issuer RFC; Sello starts empty and is
        /// filled by sealing.
        /// </summary>
        const string Cfdi33 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/3"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd"" Version=""3.3"" Serie=""A"" Folio=""{F}"" Fecha=""{D}"" Sello="""" FormaPago=""01"" NoCertificado="""" Certificado="""" SubTotal=""100.00"" Moneda=""MXN"" Total=""100.00"" TipoDeComprobante=""I"" MetodoPago=""PUE"" LugarExpedicion=""64000"">
  <cfdi:Emisor Rfc=""{R}"" Nombre=""EMPRESA DEMO"" RegimenFiscal=""601"" />
  <cfdi:Receptor Rfc=""XAXX010101000"" Nombre=""PUBLICO EN GENERAL"" UsoCFDI=""G03"" />
  <cfdi:Conceptos>
    <cfdi:Concepto ClaveProdServ=""01010101"" Cantidad=""1"" ClaveUnidad=""H87"" Descripcion=""Producto"" ValorUnitario=""100.00"" Importe=""100.00"" />
  </cfdi:Conceptos>
</cfdi:Comprobante>";

        /// <summary>
        /// The 4.0 template adds Exportacion, the receptor's fiscal domicile and regime, and
        /// ObjetoImp, and has an {A} slot after Conceptos where an addenda can be inserted; with no
        /// addenda the slot is replaced by an empty string.
        /// </summary>
        const string Cfdi40 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/4"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd"" Version=""4.0"" Serie=""A"" Folio=""{F}"" Fecha=""{D}"" Sello="""" FormaPago=""01"" NoCertificado="""" Certificado="""" SubTotal=""100.00"" Moneda=""MXN"" Total=""100.00"" TipoDeComprobante=""I"" Exportacion=""01"" MetodoPago=""PUE"" LugarExpedicion=""64000"">
  <cfdi:Emisor Rfc=""{R}"" Nombre=""EMPRESA DEMO"" RegimenFiscal=""601"" />
  <cfdi:Receptor Rfc=""XAXX010101000"" Nombre=""PUBLICO EN GENERAL"" DomicilioFiscalReceptor=""64000"" RegimenFiscalReceptor=""616"" UsoCFDI=""S01"" />
  <cfdi:Conceptos>
    <cfdi:Concepto ClaveProdServ=""01010101"" Cantidad=""1"" ClaveUnidad=""H87"" Descripcion=""Producto"" ValorUnitario=""100.00"" Importe=""100.00"" ObjetoImp=""01"" />
  </cfdi:Conceptos>{A}
</cfdi:Comprobante>";

        /// <summary>
        /// Retenciones 2.0 puts {F} in FolioInt, {D} in FechaExp and {R} in RfcE; it has no {A}
        /// slot, so the addenda replacement leaves it unchanged.
        /// </summary>
        const string Retencion20 = @"<?xml version=""1.0"" encoding=""utf-8""?>
<retenciones:Retenciones xmlns:retenciones=""http://www.sat.gob.mx/esquemas/retencionpago/2"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.sat.gob.mx/esquemas/retencionpago/2 http://www.sat.gob.mx/esquemas/retencionpago/2/retencionpagov2.xsd"" Version=""2.0"" FolioInt=""{F}"" Sello="""" NoCertificado="""" Certificado="""" FechaExp=""{D}"" LugarExpRetenc=""64000"" CveRetenc=""14"">
  <retenciones:Emisor RfcE=""{R}"" NomDenRazSocE=""EMPRESA DEMO"" RegimenFiscalE=""601"" />
  <retenciones:Receptor NacionalidadR=""Nacional"">
    <retenciones:Nacional RfcR=""XAXX010101000"" NomDenRazSocR=""PUBLICO EN GENERAL"" DomicilioFiscalR=""64000"" />
  </retenciones:Receptor>
  <retenciones:Periodo MesIni=""1"" MesFin=""1"" Ejercicio=""2026"" />
  <retenciones:Totales MontoTotOperacion=""1000.00"" MontoTotGrav=""1000.00"" MontoTotExent=""0.00"" MontoTotRet=""100.00"" />
</retenciones:Retenciones>";

        /// <summary>
        /// The addenda declares the si prefix on itself; stamping is expected to keep it and extend
        /// its Origen value, as the test that uses it checks.
        /// </summary>
        const string AddendaEstandar = @"
  <cfdi:Addenda xmlns:si=""https://cfd.bralador.com.mx/publicar""><si:Encabezado Origen=""ERP"" /></cfdi:Addenda>";

        /// <summary>
        /// Fills a template. The folio is the first 20 hex digits of a new GUID. The date is local
        /// time plus one second, written without an offset: a call at 10:15:30 writes 10:15:31 as
        /// the time part.
        /// </summary>
        string Documento(string plantilla, string addenda = "")
        {
            // Replace leaves a template unchanged when it lacks a placeholder, so one method
            // serves all three templates.
            return plantilla.Replace("{F}", Guid.NewGuid().ToString("N").Substring(0, 20)).Replace("{R}", cert.Rfc)
                .Replace("{D}", DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd'T'HH:mm:ss")).Replace("{A}", addenda);
        }

        /// <summary>A sealed CFDI of the given version, as text (each stamping call changes its document).</summary>
        string Sellado(string version, string addenda = "")
        {
            var doc = new XmlDocument();
            // Any version other than "3.3" picks the 4.0 template.
            doc.LoadXml(Documento(version == "3.3" ? Cfdi33 : Cfdi40, addenda));
            var modelo = new Comprobante();
            // Both sealers take the document, certificate, key, password, two false flags and a
            // model by ref; the sealed document comes back in r.XML.
            ReturnXML r = version == "3.3"
                ? UtilsXml.sellaComprobante33(doc, cert.Cer, cert.Key, cert.Password, false, false, ref modelo)
                : UtilsXml.sellaComprobante40(doc, cert.Cer, cert.Key, cert.Password, false, false, ref modelo);
            // Stops here with the sealer's code and detail, so stamping is never tried on an
            // unsealed document.
            Assert.True(r.EstaSellado, r.CodigoError + " " + r.ErrorDetalle);
            return r.XML.OuterXml;
        }

        /// <summary>
        /// Each send gets its own parse, so a second send does not see changes the first call made
        /// to its document.
        /// </summary>
        static XmlDocument Xml(string texto)
        {
            var d = new XmlDocument();
            d.LoadXml(texto);
            return d;
        }

        [Theory]
        [InlineData("3.3")]
        [InlineData("4.0")]
        public void TimbraCfdi_StampsAndRecoversTheFirstStampByHashWhenSentAgain(string version)
        {
            // The sealed text is kept as a string so the identical document can be sent twice and
            // compared against.
            string sellado = Sellado(version);
            string msg = "";
            ReturnTimbre rt = new TimbraBralador().TimbraCfdi(Tipo, Xml(sellado), U, P, "A", "EQ1", ref msg);

            Assert.True(rt.IsTimbrado, rt.CodigoError + " " + rt.ErrorDetalle);
            // The seal is read from a fresh parse of the sealed text, not from rt.Xml, and must
            // equal SelloCFD in the timbre.
            string sello = Xml(sellado).DocumentElement.GetAttribute("Sello");
            Assert.True(Guid.TryParse(rt.Timbre.UUID, out _));
            Assert.False(string.IsNullOrEmpty(rt.Timbre.FechaTimbre));
            Assert.Equal(sello, rt.Timbre.SelloCFD);
            Assert.False(string.IsNullOrEmpty(rt.Timbre.SelloPAC));
            Assert.False(string.IsNullOrEmpty(rt.Timbre.NoCertificado));
            // The timbre's original string must start with ||1.1|u| and end with |n||, where u is
            // the UUID and n the certificate number.
            Assert.StartsWith("||1.1|" + rt.Timbre.UUID + "|", rt.Timbre.CadenaOriginalTimbre);
            Assert.EndsWith("|" + rt.Timbre.NoCertificado + "||", rt.Timbre.CadenaOriginalTimbre);
            // Indexing by qualified name finds TimbreFiscalDigital inside Complemento; Assert.Same
            // requires NodoTimbre to be that very node, not an equal copy.
            XmlNode tfd = rt.Xml.DocumentElement["cfdi:Complemento"]["tfd:TimbreFiscalDigital"];
            Assert.Same(tfd, rt.NodoTimbre);
            // Code page 28591 (ISO-8859-1) maps each byte to one char, so the first four bytes of
            // the QR image compare as text against the PNG signature.
            Assert.Equal("\x89PNG", System.Text.Encoding.GetEncoding(28591).GetString(rt.Cbb, 0, 4));
            // The standard addenda that stamping attached is taken off again.
            Assert.Empty(rt.Xml.GetElementsByTagName("cfdi:Addenda"));

            // Second send of the same sealed text: success with the same UUID means the first
            // stamp came back rather than a new one.
            ReturnTimbre otra = new TimbraBralador().TimbraCfdi(Tipo, Xml(sellado), U, P, "A", "EQ1", ref msg);
            Assert.True(otra.IsTimbrado, otra.CodigoError + " " + otra.ErrorDetalle);
            Assert.Equal(rt.Timbre.UUID, otra.Timbre.UUID);
        }

        [Fact]
        public void TimbraCfdi_KeepsTheStandardAddendaTheDocumentBrought()
        {
            string msg = "";
            // The addenda is inserted before sealing, so it is part of the sealed document the
            // service receives.
            ReturnTimbre rt = new TimbraBralador().TimbraCfdi(Tipo, Xml(Sellado("4.0", AddendaEstandar)), U, P, "A", "EQ1", ref msg);

            Assert.True(rt.IsTimbrado, rt.CodigoError + " " + rt.ErrorDetalle);
            XmlElement encabezado = (XmlElement)rt.Xml.GetElementsByTagName("si:Encabezado")[0];
            // The Origen value keeps its start and is extended, so "ERP" must become "ERP -
            // MiteRia " followed by more text.
            Assert.StartsWith("ERP - MiteRia ", encabezado.GetAttribute("Origen"));
            // Complemento is put back before the Addenda.
            Assert.Equal("cfdi:Complemento", rt.Xml.DocumentElement["cfdi:Addenda"].PreviousSibling.Name);
        }

        [Fact]
        public void TimbraCfdi_ReportsServiceFaultsAndBadInput()
        {
            string sellado = Sellado("4.0");
            string msg = "";
            // A wrong password must come back as code 403 with the service's text, not as an
            // exception.
            ReturnTimbre mal = new TimbraBralador().TimbraCfdi(Tipo, Xml(sellado), U, "otra", "A", "EQ1", ref msg);
            Assert.False(mal.IsTimbrado);
            Assert.Equal("403", mal.CodigoError);
            Assert.Equal("Usuario o contraseña incorrectos", mal.ErrorDetalle);

            // An empty equipment id is refused with code 8888.
            ReturnTimbre sinEquipo = new TimbraBralador().TimbraCfdi(Tipo, Xml(sellado), U, P, "A", "", ref msg);
            Assert.Equal("8888", sinEquipo.CodigoError);
            Assert.Equal("IdEquipo vacío o nulo", sinEquipo.ErrorDetalle);

            // Neither call stamped: the service knows no stamp for this document.
            ReturnTimbre previo = new TimbraBralador().ObtenTimbreCfdiPrevioPorHash(Tipo, Xml(sellado), U, P, ref msg);
            // A hash lookup on a document that was never stamped reports code 9999 with the
            // generic invalid-answer detail.
            Assert.False(previo.IsTimbrado);
            Assert.Equal("9999", previo.CodigoError);
            Assert.Equal("Respuesta invalida del timbre.", previo.ErrorDetalle);
        }

        [Theory]
        [InlineData("3.3")]
        [InlineData("4.0")]
        public void ObtenTimbreCfdiPrevioPorHash_FindsTheStampOfAStampedDocument(string version)
        {
            string sellado = Sellado(version);
            string msg = "";
            ReturnTimbre rt = new TimbraBralador().TimbraCfdi(Tipo, Xml(sellado), U, P, "A", "EQ1", ref msg);
            Assert.True(rt.IsTimbrado, rt.CodigoError + " " + rt.ErrorDetalle);

            // The lookup uses a fresh parse of the same sealed text after a successful stamp; its
            // UUID and PAC seal must match the first answer.
            ReturnTimbre previo = new TimbraBralador().ObtenTimbreCfdiPrevioPorHash(Tipo, Xml(sellado), U, P, ref msg);
            Assert.True(previo.IsTimbrado, msg + previo?.CodigoError + " " + previo?.ErrorDetalle);
            Assert.Equal(rt.Timbre.UUID, previo.Timbre.UUID);
            Assert.Equal(rt.Timbre.SelloPAC, previo.Timbre.SelloPAC);
        }

        [Fact]
        public void TimbraCfdiSectorPrimario_LetsTheServiceSealWithTheAddendaCertificate()
        {
            // The 4.0 model is built in code instead of from a template; Folio again comes from a
            // new GUID, and the addenda holds the element generaXml builds from the test
            // certificate.
            var cfdi = new Comprobante
            {
                schemaLocation = "http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd",
                Serie = "SP", Folio = Guid.NewGuid().ToString("N").Substring(0, 20), Fecha = DateTime.Now,
                FormaPago = "01", FormaPagoSpecified = true, SubTotal = 100m, Moneda = "MXN", Total = 100m,
                TipoDeComprobante = "I", MetodoPago = "PUE", MetodoPagoSpecified = true, LugarExpedicion = "64000",
                Emisor = new ComprobanteEmisor { Rfc = cert.Rfc, Nombre = "EMPRESA DEMO", RegimenFiscal = "601" },
                Receptor = new ComprobanteReceptor { Rfc = "XAXX010101000", Nombre = "PUBLICO EN GENERAL", UsoCFDI = "S01" },
                Conceptos = new[] { new ComprobanteConcepto { ClaveProdServ = "01010101", Cantidad = 1, ClaveUnidad = "H87", Descripcion = "Maíz", ValorUnitario = 100m, Importe = 100m } },
                Addenda = new ComprobanteAddenda { Any = new[] { new utilsAddendaSectorPrimario().generaXml(cert.Cer, cert.Key, cert.Password) } },
            };
            // 4.0 fields not set on the model are supplied here.
            var info = new InformacionCfdi40 { Exportacion = "01", RECEPTOR_DomicilioFiscalReceptor = "64000", RECEPTOR_RegimenFiscalReceptor = "616" };
            string msg = "";
            // Generation reports problems through msg, which the next assert shows if no document
            // comes back.
            XmlDocument doc = Cfdi40ToXml.GeneraXmlParaCfdi40(cfdi, info, ref msg, new List<namespaces>(), true);
            Assert.True(doc != null, msg);
            // A Sello of "@" leaves the document unsealed, so the seal is expected to come from
            // the service using the certificate carried in the addenda.
            Assert.Equal("@", doc.DocumentElement.GetAttribute("Sello"));
            // The addenda is found by local name SectorPrimarioBRALADOR in the SectorPrimario
            // namespace, and its xsi:schemaLocation must be exactly this pair.
            XmlElement addenda = (XmlElement)doc.GetElementsByTagName("SectorPrimarioBRALADOR", "SectorPrimario")[0];
            Assert.Equal("http://signer.example http://signer.example/entidades.xsd", addenda.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
            // The unstamped text is saved so the repeat send starts from the same document.
            string texto = doc.OuterXml;

            ReturnTimbre rt = new TimbraBralador().TimbraCfdiSectorPrimario(Tipo, doc, U, P, "SP", "EQ1", ref msg);

            Assert.True(rt.IsTimbrado, rt.CodigoError + " " + rt.ErrorDetalle);
            XmlElement raiz = rt.Xml.DocumentElement;
            // After stamping, the root must carry the test certificate's number and a Sello equal
            // to the timbre's SelloCFD.
            Assert.Equal(TestCerts.NoCertificado, raiz.GetAttribute("NoCertificado"));
            Assert.Equal(rt.Timbre.SelloCFD, raiz.GetAttribute("Sello"));
            // The 4.0 original string is rebuilt from the stamped XML with the shipped XSLT, and
            // Sello is verified against it with the embedded certificate, which shows the seal is
            // valid.
            string cadena = UtilsXml.CreateOriginalString(ref msg, rt.Xml, System.IO.Path.Combine(UtilsXml.ApplicationPath(), "SAT\\Xslt\\cadenaoriginal_4_0.xslt"));
            Assert.True(UtilsXml.verifySigned(raiz.GetAttribute("Sello"), cadena, raiz.GetAttribute("Certificado")));

            // Sent again: fault 307 carries the first answer.
            ReturnTimbre otra = new TimbraBralador().TimbraCfdiSectorPrimario(Tipo, Xml(texto), U, P, "SP", "EQ1", ref msg);
            Assert.True(otra.IsTimbrado, otra.CodigoError + " " + otra.ErrorDetalle);
            Assert.Equal(rt.Timbre.UUID, otra.Timbre.UUID);
        }

        [Fact]
        public void DepositaFacturaGlobal_ThenObtenTimbreFacturaGlobalDepositada()
        {
            string sellado = Sellado("4.0");
            XmlDocument doc = Xml(sellado);
            string msg = "";
            // Depositing returns a request id instead of a stamp; it must be positive for the
            // later fetch.
            ReturnTimbre dep = new TimbraBralador().DepositaFacturaGlobal(Tipo, doc, U, P, "G", "EQ1", ref msg);
            Assert.True(dep.EsFacturaGlobalDepositada, dep.CodigoError + " " + dep.ErrorDetalle);
            Assert.True(dep.IdPeticionFacturaGlobal > 0);

            // The fetch takes that id plus the document. One folio consumed and a SelloCFD equal
            // to the sealed Sello tie the result to this document, and no addenda may remain.
            ReturnTimbre rt = new TimbraBralador().ObtenTimbreFacturaGlobalDepositada(Tipo, dep.IdPeticionFacturaGlobal, U, P, ref msg, doc);
            Assert.True(rt.IsTimbrado, rt.CodigoError + " " + rt.ErrorDetalle);
            Assert.Equal(1, rt.FoliosConsumidosFacturaGlobal);
            Assert.Equal(Xml(sellado).DocumentElement.GetAttribute("Sello"), rt.Timbre.SelloCFD);
            Assert.Empty(rt.Xml.GetElementsByTagName("cfdi:Addenda"));
        }

        [Fact]
        public void TimbraRetenciones_Version20_StampsAndIsFoundAgainByHash()
        {
            var doc = Xml(Documento(Retencion20));
            // The model carries only the issuer RFC and issue time, and receives the seal by ref;
            // that seal is compared with SelloCFD below.
            var modelo = new ClasesRetenciones.Ver20.Retenciones { Emisor = new ClasesRetenciones.Ver20.RetencionesEmisor { RfcE = cert.Rfc }, FechaExp = DateTime.Now };
            ReturnXML sello = UtilsXml.sellaRetencion20(doc, cert.Cer, cert.Key, cert.Password, false, false, ref modelo);
            Assert.True(sello.EstaSellado, sello.CodigoError + " " + sello.ErrorDetalle);
            string sellado = sello.XML.OuterXml;
            string msg = "";

            ReturnTimbre rt = new TimbraBralador().TimbraRetenciones(Tipo, Xml(sellado), U, P, "R", "EQ1", ref msg);
            Assert.True(rt.IsTimbrado, msg + rt?.CodigoError + " " + rt?.ErrorDetalle);
            Assert.Equal(modelo.Sello, rt.Timbre.SelloCFD);
            // Retention stamps sit under retenciones:Complemento, not cfdi:Complemento.
            Assert.NotNull(rt.Xml.DocumentElement["retenciones:Complemento"]["tfd:TimbreFiscalDigital"]);
            Assert.Empty(rt.Xml.GetElementsByTagName("retenciones:Addenda"));

            // Sent again: fault 307, recovered by hash.
            ReturnTimbre otra = new TimbraBralador().TimbraRetenciones(Tipo, Xml(sellado), U, P, "R", "EQ1", ref msg);
            Assert.True(otra.IsTimbrado, msg + otra?.CodigoError + " " + otra?.ErrorDetalle);
            Assert.Equal(rt.Timbre.UUID, otra.Timbre.UUID);

            // Retentions have their own lookup method; it must return the same UUID as the first
            // stamp.
            ReturnTimbre previo = new TimbraBralador().ObtenTimbreRetencionPrevioPorHash(Tipo, Xml(sellado), U, P, ref msg);
            Assert.True(previo != null && previo.IsTimbrado, msg + previo?.CodigoError + " " + previo?.ErrorDetalle);
            Assert.Equal(rt.Timbre.UUID, previo.Timbre.UUID);
        }

        [Fact]
        public void AddendaBraladorRecepcion_GeneraXml()
        {
            // Builds the reception addenda only from setters; no certificate or service is
            // involved.
            var a = new addendaBraladorRecepcion();
            a.setOwner("EKU9003173C9");
            a.setPdfImpl("factura");
            a.setInfoMail("cliente@example.com", "copia@example.com", "Su factura", "Adjunta", true);
            a.setSucursal("Centro");
            a.addCampoAdicional("pedido", "PO-7");
            a.addCampoAdicional("ruta", "12");
            a.setDireccion("MEX", "NL", "64000", "Juárez 1", "Centro", "Monterrey");

            XmlElement e = a.generaXml();

            Assert.Equal("braladorRecepcion", e.Name);
            // The version is compared after trimming trailing zeros and then the dot, so "1.0" and
            // "1.00" both reduce to "1".
            Assert.Equal("1", e.GetAttribute("version").TrimEnd('0').TrimEnd('.'));
            Assert.Equal("EKU9003173C9", e["owner"].InnerText);
            Assert.Equal("factura", e["pdfImpl"].InnerText);
            Assert.Equal("cliente@example.com", e["emailTo"].InnerText);
            // The final true passed to setInfoMail appears as incluirPdf "Si".
            Assert.Equal("Si", e["incluirPdf"].InnerText);
            Assert.Equal("Centro", e["sucursal"].InnerText);
            XmlNodeList campos = e["camposAdicionales"].ChildNodes;
            // Additional fields keep insertion order: ruta, added second, is child 1 with value
            // 12.
            Assert.Equal(2, campos.Count);
            Assert.Equal("ruta", ((XmlElement)campos[1]).GetAttribute("name"));
            Assert.Equal("12", campos[1].InnerText);
            // setDireccion's third argument becomes cp and its sixth becomes ciudad.
            Assert.Equal("64000", e["direccion"]["cp"].InnerText);
            Assert.Equal("Monterrey", e["direccion"]["ciudad"].InnerText);
        }
    }
}
