/*
 * The tests build or load a document, seal it with the shared test certificate, key and password,
 * and then check the result in AssertSealed. That check needs the seal to verify with the
 * certificate's public key over the returned original string, and the certificate number and
 * base64 certificate to appear on the root. Modelo supplies a fixed 3.3-shaped model and Info the
 * 4.0 data it lacks; GeneraXmlParaCfdi40 merges the two into XML, and the sealing calls then take
 * that XML. Each sealing call also receives the model or withholding by ref, and the tests require
 * Sello and the certificate number to be copied back into it, or Sello left empty when sealing
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using MiteRia.Returns;
using MiteRia.Utils;
using MiteRia.Version3_3;
using MiteRia.Version4_0;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>Sealing CFDI 3.3/4.0 and withholdings 1.0/2.0; building the CFDI 4.0 XML.</summary>
    public class SelladoTests
    {
        /// <summary>
        /// Built once when the class is first used and shared by every test, including the 400
        /// parallel iterations below, so no test may change it.
        /// </summary>
        static readonly TestCerts Certs = TestCerts.Create();
        // Inside the certificate's validity (it starts when the test certificate is made).
        static readonly string Fecha = DateTime.Now.AddMinutes(5).ToString("s");

        /// <summary>
        /// LoadXml throws on malformed markup, so a typo in a fixture fails the test with an
        /// exception rather than an assertion message.
        /// </summary>
        static XmlDocument Load(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc;
        }

        /// <summary>Checks the seal with the certificate's public key over CadenaOriginal and the certificate attributes.</summary>
        static void AssertSealed(ReturnXML r, string noCertAttr, string certAttr, string hash)
        {
            // The assertion message joins code and detail, so a failed sealing reports why it
            // stopped.
            Assert.True(r.EstaSellado, r.CodigoError + " " + r.ErrorDetalle);
            Assert.StartsWith("||", r.CadenaOriginal);
            Assert.EndsWith("||", r.CadenaOriginal);
            var root = r.XML.DocumentElement;
            // noCertAttr is "NoCertificado" for CFDI and withholding 2.0 and "NumCert" for
            // withholding 1.0; certAttr likewise is "Certificado" or "Cert".
            Assert.Equal(TestCerts.NoCertificado, root.GetAttribute(noCertAttr));
            var cert = new X509Certificate2(Certs.Cer);
            Assert.Equal(Convert.ToBase64String(cert.RawData), root.GetAttribute(certAttr));
            var rsa = (RSACryptoServiceProvider)cert.PublicKey.Key;
            // The seal is checked over the UTF-8 bytes of CadenaOriginal with the given hash name,
            // so sealing must have signed exactly that string; one changed separator or space
            // makes this false.
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(r.CadenaOriginal), hash, Convert.FromBase64String(root.GetAttribute("Sello"))));
        }

        /// <summary>
        /// The amounts are consistent: concept 1 is 2 × 100 = 200 with 16% transfer 32 and 10%
        /// retention 20; concept 2 is 100 with transfer 16. That gives SubTotal 300, transfers 48
        /// and Total 300 + 48 − 20 = 328. The second Parte sets no ValorUnitario or Importe, so in
        /// the 4.0 original string "Rin" is followed directly by the document taxes.
        /// </summary>
        static Comprobante Modelo()
        {
            return new Comprobante
            {
                schemaLocation = "http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd",
                Serie = "A", Folio = "1", Fecha = DateTime.Parse(Fecha), Sello = "", NoCertificado = "", Certificado = "",
                FormaPago = "01", FormaPagoSpecified = true, MetodoPago = "PUE", MetodoPagoSpecified = true,
                SubTotal = 300.00m, Moneda = "MXN", Total = 328.00m, TipoDeComprobante = "I", LugarExpedicion = "65000",
                Emisor = new ComprobanteEmisor { Rfc = Certs.Rfc, Nombre = "EMPRESA DEMO", RegimenFiscal = "601" },
                Receptor = new ComprobanteReceptor { Rfc = "URE180429TM6", Nombre = "UNIVERSIDAD ROBOTICA ESPAÑOLA", UsoCFDI = "G03" },
                Conceptos = new[]
                {
                    new ComprobanteConcepto
                    {
                        // Concept at position 0, which Info's index-0 entries (ACuentaTerceros,
                        // ObjetoImp, the transfer base) refer to.
                        ClaveProdServ = "50211503", Cantidad = 2m, ClaveUnidad = "H87", Descripcion = "Cigarros", ValorUnitario = 100.00m, Importe = 200.00m,
                        Impuestos = new ComprobanteConceptoImpuestos
                        {
                            Traslados = new[] { new ComprobanteConceptoImpuestosTraslado { Base = 200.00m, Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = 0.160000m, TasaOCuotaSpecified = true, Importe = 32.00m, ImporteSpecified = true } },
                            Retenciones = new[] { new ComprobanteConceptoImpuestosRetencion { Base = 200.00m, Impuesto = "001", TipoFactor = "Tasa", TasaOCuota = 0.100000m, Importe = 20.00m } }
                        }
                    },
                    new ComprobanteConcepto
                    {
                        ClaveProdServ = "80131500", Cantidad = 1m, ClaveUnidad = "E48", Descripcion = "Renta con partes", ValorUnitario = 100.00m, Importe = 100.00m,
                        Impuestos = new ComprobanteConceptoImpuestos
                        {
                            Traslados = new[] { new ComprobanteConceptoImpuestosTraslado { Base = 100.00m, Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = 0.160000m, TasaOCuotaSpecified = true, Importe = 16.00m, ImporteSpecified = true } }
                        },
                        Parte = new[]
                        {
                            new ComprobanteConceptoParte { ClaveProdServ = "25172504", Cantidad = 1m, Descripcion = "Llanta", ValorUnitario = 60m, ValorUnitarioSpecified = true, Importe = 60m, ImporteSpecified = true },
                            new ComprobanteConceptoParte { ClaveProdServ = "25172505", Cantidad = 2m, Descripcion = "Rin" }
                        }
                    }
                },
                Impuestos = new ComprobanteImpuestos
                {
                    TotalImpuestosRetenidos = 20.00m, TotalImpuestosRetenidosSpecified = true,
                    TotalImpuestosTrasladados = 48.00m, TotalImpuestosTrasladadosSpecified = true,
                    Retenciones = new[] { new ComprobanteImpuestosRetencion { Impuesto = "001", Importe = 20.00m } },
                    Traslados = new[] { new ComprobanteImpuestosTraslado { Impuesto = "002", TipoFactor = "Tasa", TasaOCuota = 0.160000m, Importe = 48.00m } }
                }
            };
        }

        /// <summary>
        /// Fresh on each call, because its lists and dictionaries are mutable and the parallel test
        /// builds one per iteration.
        /// </summary>
        static InformacionCfdi40 Info()
        {
            var info = new InformacionCfdi40
            {
                Exportacion = "01", RECEPTOR_DomicilioFiscalReceptor = "65000", RECEPTOR_RegimenFiscalReceptor = "601",
                lsCfdisRelacionados = new List<Cfdi40_CfdisRelacionados> { new Cfdi40_CfdisRelacionados { TipoRelacion = "04", lsUUIDs = new[] { "5FB2822E-396D-4725-8521-CDC4BDD20CCF" } } }
            };
            // indexConcepto 0 places this ACuentaTerceros under the first Concepto.
            info.lsConceptosACuentaTerceros.Add(new Cfdi40_Concepto_ACuentaTerceros { indexConcepto = 0, RfcACuentaTerceros = "JUFA7608212V6", NombreACuentaTerceros = "ADRIANA JUAREZ FERNANDEZ", RegimenFiscalACuentaTerceros = "612", DomicilioFiscalACuentaTerceros = "29133" });
            // indexConcepto 1 places the predial account under the second Concepto, the one with
            // parts.
            info.lsConceptosPredial.Add(new Cfdi40_Concepto_CuentasPredial { indexConcepto = 1, lsNumeros = new[] { "15956011002" } });
            info.dictConceptosObjetoImp[0] = "02";
            info.dictConceptosObjetoImp[1] = "02";
            // Key 0 is the only document-level transfer; its base 300.00 is the sum of the concept
            // bases 200 + 100 and appears in the expected original string as "|300.00|002|Tasa|".
            info.dicImpTraslBase[0] = 300.00m;
            return info;
        }

        [Fact]
        public void GeneraXmlParaCfdi40_SellaYPasaEsquema()
        {
            var cfdi = Modelo();
            string msg = "";
            // Errors come back through msg, which the next assertion prints if no document was
            // built.
            XmlDocument xml = Cfdi40ToXml.GeneraXmlParaCfdi40(cfdi, Info(), ref msg, new List<namespaces>());
            Assert.True(xml != null, msg);
            var ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace("cfdi", "http://www.sat.gob.mx/cfd/4");
            // XPath positions start at 1, so Concepto[2] is the item at index 1 of Conceptos, the
            // one the predial entry names.
            Assert.Equal(2, xml.SelectNodes("/cfdi:Comprobante/cfdi:Conceptos/cfdi:Concepto[2]/cfdi:Parte", ns).Count);
            Assert.NotNull(xml.SelectSingleNode("//cfdi:Concepto[1]/cfdi:ACuentaTerceros[@RfcACuentaTerceros='JUFA7608212V6']", ns));
            Assert.NotNull(xml.SelectSingleNode("//cfdi:Concepto[2]/cfdi:CuentaPredial[@Numero='15956011002']", ns));

            ReturnXML r = UtilsXml.sellaComprobante40(xml, Certs.Cer, Certs.Key, Certs.Password, false, true, ref cfdi);

            AssertSealed(r, "NoCertificado", "Certificado", "SHA256");
            // Fields follow in order: Version, Serie, Folio, Fecha, FormaPago, NoCertificado,
            // SubTotal, Moneda, Total, TipoDeComprobante, Exportacion "01", MetodoPago and
            // LugarExpedicion, then TipoRelacion and the first related UUID.
            Assert.StartsWith("||4.0|A|1|" + Fecha + "|01|" + TestCerts.NoCertificado + "|300.00|MXN|328.00|I|01|PUE|65000|04|5FB2822E", r.CadenaOriginal);
            // Document-level taxes in SAT's order: retentions, their total, transfers, their total.
            Assert.EndsWith("|2|Rin|001|20.00|20.00|300.00|002|Tasa|0.160000|48.00|48.00||", r.CadenaOriginal);
            // Sealing writes Sello, NoCertificado and Certificado back into the model passed by
            // ref, matching the XML.
            Assert.Equal(r.XML.DocumentElement.GetAttribute("Sello"), cfdi.Sello);
            Assert.Equal(TestCerts.NoCertificado, cfdi.NoCertificado);
            Assert.Equal(r.XML.DocumentElement.GetAttribute("Certificado"), cfdi.Certificado);
        }

        [Fact]
        public void GeneraXmlParaCfdi40_SectorPrimarioEscribeMarcadores()
        {
            var cfdi = Modelo();
            var info = Info();
            string msg = "";
            // The fifth argument asks for the primary-sector variant, which the following
            // assertions expect to carry placeholder seal, certificate and certificate-number
            // values.
            XmlDocument xml = Cfdi40ToXml.GeneraXmlParaCfdi40(cfdi, info, ref msg, new List<namespaces>(), true);
            var root = xml.DocumentElement;
            Assert.Equal("@", root.GetAttribute("Sello"));
            Assert.Equal("@", root.GetAttribute("Certificado"));
            Assert.Equal("00000000000000000000", root.GetAttribute("NoCertificado"));
            Assert.Equal("0000000000", ((XmlElement)root.GetElementsByTagName("cfdi:Emisor")[0]).GetAttribute("FacAtrAdquirente"));

            // Built at the same time as ordinary documents, each keeps its own flag.
            cfdi.NoCertificado = TestCerts.NoCertificado;
            // Even iterations ask for the placeholders and odd ones do not, all sharing the same
            // cfdi model; each must see the NoCertificado of its own flag, so a flag kept in state
            // shared between concurrent calls would show up as a mismatch here.
            System.Threading.Tasks.Parallel.For(0, 400, i =>
            {
                string error = "";
                XmlDocument uno = Cfdi40ToXml.GeneraXmlParaCfdi40(cfdi, Info(), ref error, new List<namespaces>(), i % 2 == 0);
                Assert.Equal(i % 2 == 0 ? "00000000000000000000" : TestCerts.NoCertificado, uno.DocumentElement.GetAttribute("NoCertificado"));
            });
        }

        /// <summary>
        /// Placeholders: {0} is Fecha and {1} the issuer RFC. Nombre holds two spaces and the
        /// expected original string one; the Addenda and the empty Sello and Certificado attributes
        /// must not appear in the original string at all.
        /// </summary>
        const string Cfdi33 = "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\""
            + " xsi:schemaLocation=\"http://www.sat.gob.mx/cfd/3 http://www.sat.gob.mx/sitio_internet/cfd/3/cfdv33.xsd\""
            + " Version=\"3.3\" Folio=\"7\" Fecha=\"{0}\" Sello=\"\" FormaPago=\"01\" NoCertificado=\"\" Certificado=\"\" SubTotal=\"100.00\" Moneda=\"MXN\""
            + " Total=\"116.00\" TipoDeComprobante=\"I\" MetodoPago=\"PUE\" LugarExpedicion=\"65000\">"
            + "<cfdi:Emisor Rfc=\"{1}\" Nombre=\"EMPRESA  DEMO\" RegimenFiscal=\"601\"/><cfdi:Receptor Rfc=\"URE180429TM6\" UsoCFDI=\"G03\"/>"
            + "<cfdi:Conceptos><cfdi:Concepto ClaveProdServ=\"50211503\" Cantidad=\"1\" ClaveUnidad=\"H87\" Descripcion=\"Cigarros\" ValorUnitario=\"100.00\" Importe=\"100.00\">"
            + "<cfdi:Impuestos><cfdi:Traslados><cfdi:Traslado Base=\"100.00\" Impuesto=\"002\" TipoFactor=\"Tasa\" TasaOCuota=\"0.160000\" Importe=\"16.00\"/></cfdi:Traslados></cfdi:Impuestos>"
            + "</cfdi:Concepto></cfdi:Conceptos>"
            + "<cfdi:Impuestos TotalImpuestosTrasladados=\"16.00\"><cfdi:Traslados><cfdi:Traslado Impuesto=\"002\" TipoFactor=\"Tasa\" TasaOCuota=\"0.160000\" Importe=\"16.00\"/></cfdi:Traslados></cfdi:Impuestos>"
            + "<cfdi:Addenda><x:Libre xmlns:x=\"urn:x\" Dato=\"no entra\"/></cfdi:Addenda></cfdi:Comprobante>";

        [Fact]
        public void SellaComprobante33()
        {
            var xml = Load(string.Format(Cfdi33, Fecha, Certs.Rfc));
            // An empty model is enough; sealing fills its Sello and NoCertificado from the XML it
            // seals.
            var cfdi = new Comprobante();
            ReturnXML r = UtilsXml.sellaComprobante33(xml, Certs.Cer, Certs.Key, Certs.Password, false, true, ref cfdi);

            AssertSealed(r, "NoCertificado", "Certificado", "SHA256");
            // The Receptor has no Nombre, so only its Rfc and UsoCFDI appear.
            // "100.00|100.00|100.00" is ValorUnitario, Importe and the transfer Base; the final
            // "16.00|16.00" is the document transfer Importe followed by
            // TotalImpuestosTrasladados.
            Assert.Equal("||3.3|7|" + Fecha + "|01|" + TestCerts.NoCertificado + "|100.00|MXN|116.00|I|PUE|65000|" + Certs.Rfc + "|EMPRESA DEMO|601|URE180429TM6|G03"
                + "|50211503|1|H87|Cigarros|100.00|100.00|100.00|002|Tasa|0.160000|16.00|002|Tasa|0.160000|16.00|16.00||", r.CadenaOriginal);
            Assert.Equal(r.XML.DocumentElement.GetAttribute("Sello"), cfdi.Sello);
            Assert.Equal(TestCerts.NoCertificado, cfdi.NoCertificado);
        }

        [Fact]
        public void SellaRetencion10()
        {
            var xml = Load("<retenciones:Retenciones xmlns:retenciones=\"http://www.sat.gob.mx/esquemas/retencionpago/1\" Version=\"1.0\" FolioInt=\"1\" Sello=\"\" NumCert=\"\" Cert=\"\""
                + " FechaExp=\"" + Fecha + "\" CveRetenc=\"14\"><retenciones:Emisor RFCEmisor=\"" + Certs.Rfc + "\"/>"
                + "<retenciones:Receptor Nacionalidad=\"Nacional\"><retenciones:Nacional RFCRecep=\"URE180429TM6\"/></retenciones:Receptor>"
                + "<retenciones:Periodo MesIni=\"1\" MesFin=\"1\" Ejerc=\"2026\"/>"
                + "<retenciones:Totales montoTotOperacion=\"1000.00\" montoTotGrav=\"1000.00\" montoTotExent=\"0.00\" montoTotRet=\"100.00\">"
                + "<retenciones:ImpRetenidos BaseRet=\"1000.00\" Impuesto=\"01\" montoRet=\"100.00\" TipoPagoRet=\"Pago definitivo\"/></retenciones:Totales></retenciones:Retenciones>");
            // Only the issuer RFC and FechaExp are set on the model; sealing writes Sello and
            // NumCert into it.
            var ret = new ClasesRetenciones.Retenciones { Emisor = new ClasesRetenciones.RetencionesEmisor { RFCEmisor = Certs.Rfc }, FechaExp = DateTime.Parse(Fecha) };
            ReturnXML r = UtilsXml.sellaRetencion10(xml, Certs.Cer, Certs.Key, Certs.Password, false, true, ref ret);

            // Withholdings 1.0 are sealed with SHA-1.
            AssertSealed(r, "NumCert", "Cert", "SHA1");
            // Version, FolioInt, NumCert, FechaExp, CveRetenc, RFCEmisor and Nacionalidad, in that
            // order.
            Assert.StartsWith("||1.0|1|" + TestCerts.NoCertificado + "|" + Fecha + "|14|" + Certs.Rfc + "|Nacional|", r.CadenaOriginal);
            Assert.Equal(r.XML.DocumentElement.GetAttribute("Sello"), ret.Sello);
            Assert.Equal(TestCerts.NoCertificado, ret.NumCert);
        }

        [Fact]
        public void SellaRetencion20()
        {
            var xml = Load("<retenciones:Retenciones xmlns:retenciones=\"http://www.sat.gob.mx/esquemas/retencionpago/2\" Version=\"2.0\" FolioInt=\"1\" Sello=\"\" NoCertificado=\"\" Certificado=\"\""
                + " FechaExp=\"" + Fecha + "\" LugarExpRetenc=\"65000\" CveRetenc=\"14\"><retenciones:Emisor RfcE=\"" + Certs.Rfc + "\" NomDenRazSocE=\"EMPRESA DEMO\" RegimenFiscalE=\"601\"/>"
                + "<retenciones:Receptor NacionalidadR=\"Nacional\"><retenciones:Nacional RfcR=\"URE180429TM6\" NomDenRazSocR=\"UNIVERSIDAD\" DomicilioFiscalR=\"65000\"/></retenciones:Receptor>"
                + "<retenciones:Periodo MesIni=\"01\" MesFin=\"01\" Ejercicio=\"2026\"/>"
                + "<retenciones:Totales MontoTotOperacion=\"1000.00\" MontoTotGrav=\"1000.00\" MontoTotExent=\"0.00\" MontoTotRet=\"100.00\">"
                + "<retenciones:ImpRetenidos BaseRet=\"1000.00\" ImpuestoRet=\"001\" MontoRet=\"100.00\" TipoPagoRet=\"01\"/></retenciones:Totales></retenciones:Retenciones>");
            // The 2.0 model names its fields RfcE, NoCertificado and Certificado where 1.0 used
            // RFCEmisor, NumCert and Cert.
            var ret = new ClasesRetenciones.Ver20.Retenciones { Emisor = new ClasesRetenciones.Ver20.RetencionesEmisor { RfcE = Certs.Rfc }, FechaExp = DateTime.Parse(Fecha) };
            // A pfx left beside the certificate from an earlier key is rebuilt, not reused.
            var old = TestCerts.Create();
            // The pfx path is Certs.Cer with its last three characters replaced, so a certificate
            // "x.cer" gets "x.pfx" beside it, built from the other key and certificate; sealing
            // must still verify with Certs' own key.
            TestCerts.Run("pkcs12 -export -inkey \"" + System.IO.Path.Combine(old.Dir, "k.pem") + "\" -in \"" + System.IO.Path.Combine(old.Dir, "c.pem") + "\" -out \""
                + Certs.Cer.Substring(0, Certs.Cer.Length - 3) + "pfx\" -passout pass:" + Certs.Password + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            ReturnXML r = UtilsXml.sellaRetencion20(xml, Certs.Cer, Certs.Key, Certs.Password, false, true, ref ret);

            AssertSealed(r, "NoCertificado", "Certificado", "SHA256");
            // Unlike 1.0, the 2.0 original string carries LugarExpRetenc after FechaExp and the
            // issuer name and regime after its RFC.
            Assert.StartsWith("||2.0|1|" + TestCerts.NoCertificado + "|" + Fecha + "|65000|14|" + Certs.Rfc + "|EMPRESA DEMO|601|Nacional|", r.CadenaOriginal);
            Assert.Equal(r.XML.DocumentElement.GetAttribute("Sello"), ret.Sello);
            Assert.Equal(TestCerts.NoCertificado, ret.NoCertificado);
        }

        [Theory]
        [InlineData(false, "12345678a", "103", "Exportacion")]   // required by the 4.0 schema
        [InlineData(true, "otra", "101", "contraseña")]          // wrong key password
        public void SellaComprobante40_Errores(bool exportacion, string password, string codigo, string detalle)
        {
            var cfdi = Modelo();
            var info = Info();
            // Removing Exportacion is expected to stop sealing with code 103 and a detail naming
            // the attribute.
            if (!exportacion) info.Exportacion = null;
            string msg = "";
            XmlDocument xml = Cfdi40ToXml.GeneraXmlParaCfdi40(cfdi, info, ref msg, new List<namespaces>());
            ReturnXML r = UtilsXml.sellaComprobante40(xml, Certs.Cer, Certs.Key, password, false, true, ref cfdi);
            Assert.False(r.EstaSellado);
            Assert.Equal(codigo, r.CodigoError);
            Assert.Contains(detalle, r.ErrorDetalle);
            // Modelo sets Sello to "", and a failed sealing must leave it unchanged.
            Assert.Equal("", cfdi.Sello);
        }

        [Fact]
        public void CadenaOriginalDelTimbre_DesdeElNodo()
        {
            var xml = Load("<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\"><cfdi:Complemento>"
                + "<tfd:TimbreFiscalDigital xmlns:tfd=\"http://www.sat.gob.mx/TimbreFiscalDigital\" Version=\"1.1\" UUID=\"AAAA0000-0000-0000-0000-000000000001\""
                + " FechaTimbrado=\"2026-01-01T10:00:00\" RfcProvCertif=\"SAT970701NN3\" SelloCFD=\"abc=\" NoCertificadoSAT=\"30001000000500003456\" SelloSAT=\"xyz=\"/>"
                + "</cfdi:Complemento></cfdi:Comprobante>");
            string msg = "";
            // The TimbreFiscalDigital node is passed on its own, not the whole document, so the
            // original string comes from that subtree alone.
            string cadena = UtilsXml.CreateOriginalString(xml.GetElementsByTagName("tfd:TimbreFiscalDigital")[0], ref msg);
            // Version, UUID, FechaTimbrado, RfcProvCertif, SelloCFD and NoCertificadoSAT, in that
            // order; SelloSAT is left out.
            Assert.Equal("||1.1|AAAA0000-0000-0000-0000-000000000001|2026-01-01T10:00:00|SAT970701NN3|abc=|30001000000500003456||", cadena);
        }
    }
}
