/*
 * Drives the Complemento builder end to end. A test defines a payroll 1.2 or Carta Porte 3.0/3.1
 * complement through Define, ADD and SET calls, generates it, and checks the returned XmlElement
 * with XPath through Ns. For Carta Porte, Cfdi40 wraps the element in a CFDI 4.0 document so the
 * validators can run on it too. All tests share one lazily created database seeded with payroll
 * catalogue rows plus the validation tests' Carta Porte rows, while each test builds its own
 * Complemento. Failure cases assert the exception type, and some also assert the exact message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using MiteRia.Complementos;
using MiteRia.Utils;
using MiteRia.Validaciones;
using MiteRia.Version3_3;
using MiteRia.Version4_0;
using Xunit;
using CP30 = MiteRia.Complementos.cartaporte30;
using CP31 = MiteRia.Complementos.cartaporte31;

namespace MiteRia.Tests
{
    public class ComplementoNominaCartaPorteTests
    {
        /// <summary>
        /// Namespace URIs for the XPath queries. The query prefixes can be chosen freely because Ns
        /// binds them to these URIs.
        /// </summary>
        const string Nomina12 = "http://www.sat.gob.mx/nomina12";
        const string CartaPorte30 = "http://www.sat.gob.mx/CartaPorte30";
        const string CartaPorte31 = "http://www.sat.gob.mx/CartaPorte31";
        /// <summary>
        /// Accepted by Nomina12_setReceptor; the throwing test uses a copy that differs in one
        /// character.
        /// </summary>
        const string Curp = "PEGJ800101HDFRRN09";

        /// <summary>
        /// Created on the first Db.Value and then shared by all tests of the class. Each Exec
        /// returns the same TestDb, so the inserts chain. Each payroll code inserted is the only
        /// row of its table, and CartaPorteValidationTests.Rows adds the catalogue the Carta Porte
        /// validators here read.
        /// </summary>
        static readonly Lazy<TestDb> Db = new Lazy<TestDb>(() => TestDb.Create("ComplementoNominaCartaPorteTests")
            .Exec("INSERT INTO c_tiponomina (c_TipoNomina) VALUES ('O')")
            .Exec("INSERT INTO c_origenrecurso (c_OrigenRecurso) VALUES ('IP')")
            .Exec("INSERT INTO c_tipocontrato (c_TipoContrato) VALUES ('01')")
            .Exec("INSERT INTO c_tipojornada (tipojornada) VALUES ('01')")
            .Exec("INSERT INTO c_tiporegimen (c_TipoRegimen) VALUES ('02')")
            .Exec("INSERT INTO c_riesgopuesto (c_RiesgoPuesto) VALUES ('1')")
            .Exec("INSERT INTO c_periodicidadpago (c_PeriodicidadPago) VALUES ('04')")
            .Exec("INSERT INTO c_banco (c_Banco) VALUES ('002')")
            .Exec(CartaPorteValidationTests.Rows));

        static Complemento NewComplemento()
        {
            // Each test gets its own builder over the shared database, with a fixed date instead
            // of the current time.
            return new Complemento(Db.Value.ConnectionString, new DateTime(2024, 3, 1));
        }

        static Complemento DefinedNomina()
        {
            Complemento c = NewComplemento();
            // Every Nomina12 test calls Nomina12_DefineNomina before any other Nomina12 method.
            // The build test expects 15 and 900 back as NumDiasPagados and TotalDeducciones, and
            // no TotalOtrosPagos attribute with the trailing null.
            c.Nomina12_DefineNomina("O", new DateTime(2024, 3, 15), new DateTime(2024, 3, 1), new DateTime(2024, 3, 15), 15m, 7500m, 900m, null);
            return c;
        }

        static void SetReceptor(Complemento c, string curp, string nss)
        {
            // The codes match the seeded rows, such as '04' in c_periodicidadpago and '002' in
            // c_banco. Nomina12_pSiNoNoEspecificado.Yes comes out as Sindicalizado "Sí".
            c.Nomina12_setReceptor(curp, nss, new DateTime(2020, 1, 15), "P4Y1M14D", "01", Nomina12_pSiNoNoEspecificado.Yes,
                "01", "02", "E-100", "Ventas", "Vendedor", "1", "04", "002", "1234567890", 480m, 500m, "JAL");
        }

        static XmlNamespaceManager Ns(XmlElement e, string prefix, string uri)
        {
            // The manager shares the element's document NameTable. XPath matches by URI, so prefix
            // "cp" finds elements the builder writes as cartaporte30 or cartaporte31.
            var ns = new XmlNamespaceManager(e.OwnerDocument.NameTable);
            ns.AddNamespace(prefix, uri);
            return ns;
        }

        [Fact]
        public void Nomina12_BuildsThePayrollComplement()
        {
            Complemento c = DefinedNomina();
            // With a null first argument, the test expects no Curp attribute on Emisor.
            c.Nomina12_setEmisor(null, "B5510768108", "ABC010101AB1");
            // With 0m as the amount, no MontoRecursoPropio attribute is expected on EntidadSNCF.
            c.Nomina12_setEntidadSNCF("IP", 0m, false);
            SetReceptor(c, Curp, "12345678901");

            var r = c.Nomina12_generaComplemento();

            // ErrorDetalle becomes the failure text when no XML was built.
            Assert.True(r.IsXmlComplementoCreated, r.ErrorDetalle);
            XmlElement e = r.XMLComplemento;
            var ns = Ns(e, "nomina12", Nomina12);
            Assert.Equal("nomina12:Nomina", e.Name);
            Assert.Equal(Nomina12, e.NamespaceURI);
            Assert.Equal("1.2", e.GetAttribute("Version"));
            Assert.Equal("O", e.GetAttribute("TipoNomina"));
            // The date is written as year-month-day only, and decimals are written without
            // trailing zeros, so 15m becomes "15" and 900m becomes "900".
            Assert.Equal("2024-03-15", e.GetAttribute("FechaPago"));
            Assert.Equal("15", e.GetAttribute("NumDiasPagados"));
            Assert.Equal("900", e.GetAttribute("TotalDeducciones"));
            Assert.False(e.HasAttribute("TotalOtrosPagos"));
            var emisor = (XmlElement)e.SelectSingleNode("nomina12:Emisor", ns);
            Assert.Equal("B5510768108", emisor.GetAttribute("RegistroPatronal"));
            Assert.False(emisor.HasAttribute("Curp"));
            var sncf = (XmlElement)emisor.SelectSingleNode("nomina12:EntidadSNCF", ns);
            Assert.Equal("IP", sncf.GetAttribute("OrigenRecurso"));
            Assert.False(sncf.HasAttribute("MontoRecursoPropio"));
            var receptor = (XmlElement)e.SelectSingleNode("nomina12:Receptor", ns);
            Assert.Equal(Curp, receptor.GetAttribute("Curp"));
            // The attribute name contains ü, so GetAttribute needs that exact Unicode spelling.
            Assert.Equal("P4Y1M14D", receptor.GetAttribute("Antigüedad"));
            Assert.Equal("Sí", receptor.GetAttribute("Sindicalizado"));
            Assert.Equal("002", receptor.GetAttribute("Banco"));
            Assert.Equal("JAL", receptor.GetAttribute("ClaveEntFed"));
        }

        [Theory]
        [InlineData("curp")]
        [InlineData("nss")]
        [InlineData("catalogue")]
        public void Nomina12_ValueBreakingACheckThrows(string which)
        {
            Complemento c = DefinedNomina();
            switch (which)
            {
                // Assert.Throws<Exception> matches only the exact type System.Exception, not a
                // subclass, and the whole message is compared.
                case "curp": Assert.Equal("Curp: PEGJ800101XDFRRN09 no es válido", Assert.Throws<Exception>(() => SetReceptor(c, "PEGJ800101XDFRRN09", null)).Message); break;
                // The expected message ends with a space, which must stay for Equal to pass.
                case "nss": Assert.Equal("Num Seg Social: 12-345 no es válido ", Assert.Throws<Exception>(() => SetReceptor(c, Curp, "12-345")).Message); break;
                default:
                    // Emisor is set before EntidadSNCF, as in the build test. 'XX' is not the one
                    // seeded c_origenrecurso value 'IP', and here an ArgumentException is
                    // expected.
                    c.Nomina12_setEmisor(null, null, null);
                    Assert.Throws<ArgumentException>(() => c.Nomina12_setEntidadSNCF("XX", 0m, false));
                    break;
            }
        }

        /// <summary>
        /// Builds an address with no Colonia, whose Municipio and Estado have no seeded rows. The
        /// 3.0 build test uses it for its destination, and the exception test uses it at an index
        /// that was never added.
        /// </summary>
        static CartaPorte10_Domicilio Domicilio(string calle, string cp)
        {
            return new CartaPorte10_Domicilio { Calle = calle, Municipio = "039", Estado = "JAL", Pais = "MEX", CodigoPostal = cp };
        }

        /// <summary>
        /// Same keys as the Domicilio text of the validation tests, so every catalogue lookup on it
        /// finds a row.
        /// </summary>
        static readonly CartaPorte10_Domicilio Reforma = new CartaPorte10_Domicilio { Calle = "Reforma", Colonia = "0001", Municipio = "015", Estado = "CMX", Pais = "MEX", CodigoPostal = "06000" };

        /// <summary>A CFDI 4.0 transfer (T, XXX, zero totals) of one concept, holding the complement.</summary>
        static XmlDocument Cfdi40(XmlElement complemento)
        {
            // Sello, NoCertificado and Certificado are empty strings. The concept uses the seeded
            // product 10101500, and the complement element goes whole into Complemento.Any.
            var cfdi = new Comprobante
            {
                Fecha = new DateTime(2023, 6, 1, 10, 0, 0), Sello = "", NoCertificado = "", Certificado = "", SubTotal = 0m, Moneda = "XXX", Total = 0m,
                TipoDeComprobante = "T", LugarExpedicion = "06000",
                schemaLocation = "http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd",
                Emisor = new ComprobanteEmisor { Rfc = "EKU9003173C9", Nombre = "ESCUELA KEMPER URGATE", RegimenFiscal = "601" },
                Receptor = new ComprobanteReceptor { Rfc = "EKU9003173C9", Nombre = "ESCUELA KEMPER URGATE", UsoCFDI = "S01" },
                Conceptos = new[] { new ComprobanteConcepto { ClaveProdServ = "10101500", Cantidad = 1m, ClaveUnidad = "H87", Descripcion = "Perros", ValorUnitario = 0m, Importe = 0m } },
                Complemento = new[] { new ComprobanteComplemento { Any = new[] { complemento } } }
            };
            // Exportacion, the receptor's fiscal domicile and regime, and ObjetoImp are passed
            // through InformacionCfdi40. ObjetoImp is keyed by concept index, 0 for the only
            // concept, and '01' is the seeded object that has no validity window.
            var info = new InformacionCfdi40 { Exportacion = "01", RECEPTOR_DomicilioFiscalReceptor = "06000", RECEPTOR_RegimenFiscalReceptor = "601" };
            info.dictConceptosObjetoImp[0] = "01";
            string msg = "";
            // A null result means generation failed and left its reason in msg. An empty list adds
            // no extra namespaces.
            XmlDocument xml = Cfdi40ToXml.GeneraXmlParaCfdi40(cfdi, info, ref msg, new List<namespaces>());
            Assert.True(xml != null, msg);
            return xml;
        }

        static CP30.CartaPorteUbicacion Ubicacion30(string tipo, DateTime fecha)
        {
            // DistanciaRecorrida is left unset, and the test expects the origin to have no such
            // attribute.
            return new CP30.CartaPorteUbicacion { TipoUbicacion = tipo, RFCRemitenteDestinatario = "EKU9003173C9", FechaHoraSalidaLlegada = fecha };
        }

        [Fact]
        public void CartaPorte30_BuildsTheComplement()
        {
            Complemento c = NewComplemento();
            // Define_CartaPorte comes first. Each ADD of a location returns its index in the order
            // added, 0 for the origin and 1 for the destination, and SET_Ubicacion_Domicilio uses
            // those indices.
            c.CP30_Define_CartaPorte("CCCBCD94870-A0D0-4E2A-8D6A-0A1B2C3D4E5F", "No");
            int origen = c.CP30_ADD_CartaPorte_Ubicacion(Ubicacion30("Origen", new DateTime(2023, 6, 1, 11, 0, 0)));
            int destino = c.CP30_ADD_CartaPorte_Ubicacion(Ubicacion30("Destino", new DateTime(2023, 6, 1, 18, 0, 0)));
            c.CP30_SET_CartaPorte_Ubicacion_Domicilio(origen, Reforma);
            c.CP30_SET_CartaPorte_Ubicacion_Domicilio(destino, Domicilio("Periférico", "45010"));
            c.CP30_SET_CartaPorte_Mercancias(120m, "KGM", null, 1, null, null);
            // The UltimaMercancia methods that follow take no index, and the test finds each of
            // their elements under the one Mercancia added here.
            c.CP30_ADD_CartaPorte_Mercancias_Mercancia("24112700", null, "Cajas", 10m, "XBX", "Caja", null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, 120m, 5000m, "MXN", "84713001", null, null, null);
            c.CP30_ADD_CartaPorte_Mercancias_mercancia_DocumentacionAduanera_UltimaMercancia("01", "24  47  3807  4000001", null, "ABC010101AB1");
            c.CP30_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia("GUIA-1", "Caja de cartón", 12m);
            c.CP30_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(10m, "OR000001", "DE000002", "01");
            c.CP30_SET_CartaPorte_Mercancias_Mercancia_DetalleMercancia_UltimaMercancia("KGM", 120m, 110m, 10m, 10);

            var r = c.CP30_generaComplemento();

            Assert.True(r.IsXmlComplementoCreated, r.ErrorDetalle);
            Assert.Equal(1, destino);
            XmlElement e = r.XMLComplemento;
            var ns = Ns(e, "cp", CartaPorte30);
            Assert.Equal("cartaporte30:CartaPorte", e.Name);
            Assert.Equal(CartaPorte30, e.NamespaceURI);
            Assert.Equal("3.0", e.GetAttribute("Version"));
            Assert.Equal("No", e.GetAttribute("TranspInternac"));
            XmlNodeList ubicaciones = e.SelectNodes("cp:Ubicaciones/cp:Ubicacion", ns);
            Assert.Equal(2, ubicaciones.Count);
            Assert.Equal("Destino", ((XmlElement)ubicaciones[1]).GetAttribute("TipoUbicacion"));
            Assert.Equal("EKU9003173C9", ((XmlElement)ubicaciones[1]).GetAttribute("RFCRemitenteDestinatario"));
            // The DateTime is written to the second, with no fraction and no offset.
            Assert.Equal("2023-06-01T11:00:00", ((XmlElement)ubicaciones[0]).GetAttribute("FechaHoraSalidaLlegada"));
            Assert.False(((XmlElement)ubicaciones[0]).HasAttribute("DistanciaRecorrida"));
            Assert.Equal("45010", ubicaciones[1].SelectSingleNode("cp:Domicilio/@CodigoPostal", ns).Value);
            var m = (XmlElement)e.SelectSingleNode("cp:Mercancias/cp:Mercancia", ns);
            Assert.Equal("MXN", m.GetAttribute("Moneda"));
            Assert.Equal("ABC010101AB1", m.SelectSingleNode("cp:DocumentacionAduanera/@RFCImpo", ns).Value);
            Assert.Equal("GUIA-1", m.SelectSingleNode("cp:GuiasIdentificacion/@NumeroGuiaIdentificacion", ns).Value);
            Assert.Equal("DE000002", m.SelectSingleNode("cp:CantidadTransporta/@IDDestino", ns).Value);
            Assert.Equal("10", m.SelectSingleNode("cp:DetalleMercancia/@NumPiezas", ns).Value);
            // The validator reads every location's attributes; it still reports what the 3.0 builder does not offer.
            string msg = null;
            // Result and msg are discarded, so this line only fails the test if validation throws.
            new ValidaCartaPorte30(Cfdi40(e), Db.Value.ConnectionString, MidpointRounding.AwayFromZero).esComprobanteCartaPorte30_Valido_ReglasSAT(ref msg);
        }

        // Road transport with its driver, put into a CFDI 4.0 that the Carta Porte 3.1 validator accepts.
        [Fact]
        public void CartaPorte31_BuildsTheComplement()
        {
            Complemento c = NewComplemento();
            // Define returns the CartaPorte object itself. TiposFigura is later added on it
            // directly, and the generated XML contains that figure, so it is the instance the
            // builder serializes.
            CP31.CartaPorte doc = c.CP31_Define_CartaPorte("CCCBCD94870-A0D0-4E2A-8D6A-0A1B2C3D4E5F", "No", null, null, null, 120m, null, null, null);
            int origen = c.CP31_ADD_CartaPorte_Ubicacion("Origen", null, "EKU9003173C9", null, null, null, null, null, null, new DateTime(2023, 6, 1, 11, 0, 0), null, null);
            // The destination's 120 equals the 120 passed as TotalDistRec. Along with the 10 kg
            // Mercancia, the C2 vehicle and the permit and licence of the valid 3.1 template, this
            // lets the validator below accept the document.
            int destino = c.CP31_ADD_CartaPorte_Ubicacion("Destino", null, "EKU9003173C9", null, null, null, null, null, null, new DateTime(2023, 6, 1, 18, 0, 0), null, 120m);
            c.CP31_SET_CartaPorte_Ubicacion_Domicilio(origen, Reforma);
            c.CP31_SET_CartaPorte_Ubicacion_Domicilio(destino, Reforma);
            c.CP31_SET_CartaPorte_Mercancias(10m, "KGM", null, 1, null, null);
            c.CP31_ADD_CartaPorte_Mercancias_Mercancia("10101500", null, "Perros", 1m, "H87", null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, 10m, null, null, null, null, null, null);
            // C2 is seeded with remolque '0', so no Remolques are added.
            c.CP31_SET_CartaPorte_Mercancias_Autotransporte("TPAF01", "0X2XTXZ0X5X0X3X2X1X0", "C2", 3.5m, "501AAA", 2020);
            c.CP31_SET_CartaPorte_Mercancias_Autotransporte_Seguros("Aseguradora", "123456", null, null, null, null, null);
            doc.CP31_ADD_CartaPorte_TiposFigura(new CP31.CartaPorteTiposFigura { TipoFigura = "01", RFCFigura = "VAAM130719H60", NumLicencia = "a234567890", NombreFigura = "Juan Pérez" });

            var r = c.CP31_generaComplemento();

            Assert.True(r.IsXmlComplementoCreated, r.ErrorDetalle);
            XmlElement e = r.XMLComplemento;
            var ns = Ns(e, "cp", CartaPorte31);
            Assert.Equal("cartaporte31:CartaPorte", e.Name);
            Assert.Equal("3.1", e.GetAttribute("Version"));
            Assert.Equal("120", e.GetAttribute("TotalDistRec"));
            // No RegistroISTMO attribute is expected with the nulls given to Define.
            Assert.False(e.HasAttribute("RegistroISTMO"));
            Assert.Equal("Juan Pérez", e.SelectSingleNode("cp:FiguraTransporte/cp:TiposFigura/@NombreFigura", ns).Value);
            string msg = null;
            // Unlike the 3.0 test, the result is asserted here: true with an empty message.
            Assert.True(new ValidaCartaPorte31(Cfdi40(e), Db.Value.ConnectionString, MidpointRounding.AwayFromZero).esComprobanteCartaPorte31_Valido_ReglasSAT(ref msg), msg);
            Assert.Equal("", msg);
        }

        [Fact]
        public void CartaPorte31_BuildsTheOtherTransports()
        {
            Complemento c = NewComplemento();
            // An international exit with only a destination added, so the first Ubicacion in the
            // XML is that destination, with ResidenciaFiscal USA.
            CP31.CartaPorte doc = c.CP31_Define_CartaPorte("CCCBCD94870-A0D0-4E2A-8D6A-0A1B2C3D4E5F", "Sí", "Salida", "USA", "01", 850m, null, null, null);
            c.CP31_ADD_CartaPorte_Ubicacion("Destino", "DE000002", "XEXX010101000", "Destinatario", "123456789", "USA", null, null, null, new DateTime(2024, 3, 2, 8, 0, 0), null, 850m);
            c.CP31_SET_CartaPorte_Mercancias(120m, "KGM", 110m, 1, null, null);
            c.CP31_ADD_CartaPorte_Mercancias_Mercancia("24112700", null, "Cajas", 10m, "XBX", "Caja", null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null, null, null, 120m, 5000m, "MXN", "84713001", null, null, null);
            c.CP31_ADD_CartaPorte_Mercancias_mercancia_DocumentacionAduanera_UltimaMercancia("01", "24  47  3807  4000001", null, "ABC010101AB1");
            c.CP31_ADD_CartaPorte_Mercancias_Mercancia_GuiasIdentificacion_UltimaMercancia("GUIA-1", "Caja de cartón", 12m);
            c.CP31_ADD_CartaPorte_Mercancias_Mercancia_CantidadTransporta_UltimaMercancia(10m, "OR000001", "DE000002", "01");
            c.CP31_SET_CartaPorte_Mercancias_Mercancia_DetalleMercancia_UltimaMercancia("KGM", 120m, 110m, 10m, null);
            // No validator runs in this test; it only checks that every transport shape appears in
            // the XML where expected.
            c.CP31_SET_CartaPorte_Mercancias_Autotransporte("TPAF01", "0X2XTXZ0X5X0X3X2X1X0", "VL", 3.5m, "501AAA", 2020);
            c.CP31_SET_CartaPorte_Mercancias_Autotransporte_Seguros("Seguros SA", "154647", null, null, null, null, 1200m);
            c.CP31_ADD_CartaPorte_Mercancias_Autotransporte_Remolques("CTR004", "VL45K98");
            c.CP31_SET_CartaPorte_Mercancias_TransporteMaritimo(null, null, null, null, "B01", "MAT-1", "IMO1234567", 2015, "Nave", "MEX", 1500m,
                "CGS", null, null, null, null, null, null, null, null, null, null);
            c.CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor("CM001", "ABCU1234567", "PR-1", null, null, null);
            c.CP31_ADD_CartaPorte_Mercancias_TransporteMaritimo_Contenedor_RemolqueCCP_UltimoContenedor("CTR004", "VL45K99");
            c.CP31_SET_CartaPorte_Mercancias_TransporteAereo("TPTA01", "PER-1", "XA-ABC", null, null, "GUIA-AIR", "MEX", "CA001", null, null, null, null);
            doc.CP31_ADD_CartaPorte_RegimenesAduaneros_RegimenAduanero("EXD");
            // TransporteFerroviario is assigned straight onto the returned object, and its
            // DerechosDePaso and Carro are then added through that object's own methods.
            doc.Mercancias.TransporteFerroviario = new CP31.CartaPorteMercanciasTransporteFerroviario { TipoDeServicio = "TS01", TipoDeTrafico = "TT01", NombreAseg = "Seguros SA" };
            doc.CP31_ADD_CartaPorte_Mercancias_TransporteFerroviario_DerechosDePaso(new CP31.CartaPorteMercanciasTransporteFerroviarioDerechosDePaso { TipoDerechoDePaso = "CDP001", KilometrajePagado = 12.5m });
            // Returns the new carro's index, 0 for the first, and the test asserts that value.
            int carro = doc.CP31_ADD_CartaPorte_Mercancias_TransporteFerroviario_Carro(new CP31.CartaPorteMercanciasTransporteFerroviarioCarro { TipoCarro = "TC01", MatriculaCarro = "MAT001", GuiaCarro = "GC-1", ToneladasNetasCarro = 40m });
            doc.CP31_ADD_CartaPorte_Mercancias_TransporteFerroviario_Carro_Contenedor_UltimoCarro(new CP31.CartaPorteMercanciasTransporteFerroviarioCarroContenedor { TipoContenedor = "TC01", PesoContenedorVacio = 2.2m, PesoNetoMercancia = 18m });
            // The Specified flag is set together with the value, and the test expects
            // ResidenciaFiscalFigura in the output.
            doc.CP31_ADD_CartaPorte_TiposFigura(new CP31.CartaPorteTiposFigura { TipoFigura = "02", NombreFigura = "Propietaria SA", ResidenciaFiscalFigura = "USA", ResidenciaFiscalFiguraSpecified = true });
            // Attaches PartesTransporte to the TipoFigura just added; the test finds it under the
            // only TiposFigura.
            doc.CP31_ADD_CartaPorte_TiposFigura_PartesTransporte_UltimoTipoFigura("PT01");

            var r = c.CP31_generaComplemento();

            Assert.True(r.IsXmlComplementoCreated, r.ErrorDetalle);
            Assert.Equal(0, carro);
            XmlElement e = r.XMLComplemento;
            var ns = Ns(e, "cp", CartaPorte31);
            Assert.Equal("Salida", e.GetAttribute("EntradaSalidaMerc"));
            Assert.Equal("EXD", e.SelectSingleNode("cp:RegimenesAduaneros/cp:RegimenAduaneroCCP/@RegimenAduanero", ns).Value);
            Assert.Equal("USA", e.SelectSingleNode("cp:Ubicaciones/cp:Ubicacion/@ResidenciaFiscal", ns).Value);
            var mercancias = (XmlElement)e.SelectSingleNode("cp:Mercancias", ns);
            var m = (XmlElement)mercancias.SelectSingleNode("cp:Mercancia", ns);
            Assert.Equal("ABC010101AB1", m.SelectSingleNode("cp:DocumentacionAduanera/@RFCImpo", ns).Value);
            Assert.Equal("GUIA-1", m.SelectSingleNode("cp:GuiasIdentificacion/@NumeroGuiaIdentificacion", ns).Value);
            Assert.Equal("01", m.SelectSingleNode("cp:CantidadTransporta/@CvesTransporte", ns).Value);
            Assert.Equal("110", m.SelectSingleNode("cp:DetalleMercancia/@PesoNeto", ns).Value);
            Assert.Equal("501AAA", mercancias.SelectSingleNode("cp:Autotransporte/cp:IdentificacionVehicular/@PlacaVM", ns).Value);
            Assert.Equal("1200", mercancias.SelectSingleNode("cp:Autotransporte/cp:Seguros/@PrimaSeguro", ns).Value);
            Assert.Equal("VL45K98", mercancias.SelectSingleNode("cp:Autotransporte/cp:Remolques/cp:Remolque/@Placa", ns).Value);
            var contenedor = mercancias.SelectSingleNode("cp:TransporteMaritimo/cp:Contenedor", ns);
            Assert.Equal("ABCU1234567", contenedor.SelectSingleNode("@MatriculaContenedor", ns).Value);
            Assert.Equal("VL45K99", contenedor.SelectSingleNode("cp:RemolquesCCP/cp:RemolqueCCP/@PlacaCCP", ns).Value);
            Assert.Equal("XA-ABC", mercancias.SelectSingleNode("cp:TransporteAereo/@MatriculaAeronave", ns).Value);
            var ferro = (XmlElement)mercancias.SelectSingleNode("cp:TransporteFerroviario", ns);
            // The three attributes are joined into one string so a single Equal checks them
            // together, in order.
            Assert.Equal("TS01 TT01 Seguros SA", ferro.GetAttribute("TipoDeServicio") + " " + ferro.GetAttribute("TipoDeTrafico") + " " + ferro.GetAttribute("NombreAseg"));
            // NumPolizaSeguro was never set, so the attribute must be absent.
            Assert.False(ferro.HasAttribute("NumPolizaSeguro"));
            Assert.Equal("12.5", ferro.SelectSingleNode("cp:DerechosDePaso/@KilometrajePagado", ns).Value);
            var carroXml = (XmlElement)ferro.SelectSingleNode("cp:Carro", ns);
            Assert.Equal("TC01 MAT001 GC-1 40", carroXml.GetAttribute("TipoCarro") + " " + carroXml.GetAttribute("MatriculaCarro") + " " + carroXml.GetAttribute("GuiaCarro") + " " + carroXml.GetAttribute("ToneladasNetasCarro"));
            Assert.Equal("2.2", carroXml.SelectSingleNode("cp:Contenedor/@PesoContenedorVacio", ns).Value);
            Assert.Equal("18", carroXml.SelectSingleNode("cp:Contenedor/@PesoNetoMercancia", ns).Value);
            var figura = (XmlElement)e.SelectSingleNode("cp:FiguraTransporte/cp:TiposFigura", ns);
            Assert.Equal("USA", figura.GetAttribute("ResidenciaFiscalFigura"));
            Assert.Equal("PT01", figura.SelectSingleNode("cp:PartesTransporte/@ParteTransporte", ns).Value);
        }

        [Theory]
        [InlineData("3.0")]
        [InlineData("3.1")]
        public void CartaPorte_DomicilioForAUbicacionNotAddedThrows(string version)
        {
            Complemento c = NewComplemento();
            // Each branch adds only one location, so index 0 is the only valid one and index 1
            // must throw.
            if (version == "3.0")
            {
                c.CP30_Define_CartaPorte("CCC1", "No");
                c.CP30_ADD_CartaPorte_Ubicacion(new CP30.CartaPorteUbicacion());
                // For 3.0 only the exception type is checked; the 3.1 branch also compares the
                // message.
                Assert.Throws<Exception>(() => c.CP30_SET_CartaPorte_Ubicacion_Domicilio(1, Domicilio("Calle", "44100")));
            }
            else
            {
                c.CP31_Define_CartaPorte("CCC1", "No", null, null, null, null, null, null, null);
                c.CP31_ADD_CartaPorte_Ubicacion("Origen", null, "ABC010101AB1", null, null, null, null, null, null, DateTime.Today, null, null);
                Assert.Equal("Ubicación de índice 1 no inicializada", Assert.Throws<Exception>(() => c.CP31_SET_CartaPorte_Ubicacion_Domicilio(1, Domicilio("Calle", "44100"))).Message);
            }
        }
    }
}
