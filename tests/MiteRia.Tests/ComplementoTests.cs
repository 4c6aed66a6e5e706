/*
 * Exercises the foreign-trade complement builder against a MySQL catalogue database created for
 * this class. Each test makes a Complemento over the shared connection string and defines the
 * complement. It then either adds parties and goods, builds the XML and inspects it with
 * namespace-aware XPath, or expects a define/add call to throw. The 2.0 tests build through
 * CCE20_generaComplemento. The 1.1 tests take the object returned by Cce11_Define_ComercioExterior
 * and pass it to Cce11ToXml.GeneraXmlParaCce11. The catalogue rows inserted once by the lazy
 * database decide which codes count as valid, so a code meant to pass must be seeded and one meant
 * to fail must not be.
 */
using System;
using System.Xml;
using MiteRia.Complementos;
using MiteRia.Utils;
using Xunit;

namespace MiteRia.Tests
{
    public class ComplementoTests
    {
        /// <summary>
        /// These URIs are bound to prefixes in an XmlNamespaceManager so XPath can reach the
        /// namespaced child elements; unprefixed names in the XPath would match nothing.
        /// </summary>
        const string Cce20 = "http://www.sat.gob.mx/ComercioExterior20";
        const string Cce11 = "http://www.sat.gob.mx/ComercioExterior11";

        /// <summary>
        /// Lazy, so the database is built and filled once, on first use, and every test in the
        /// class shares it; Exec returns the same TestDb, which lets the calls chain. The tests
        /// rely on 'FOB', '84713001', 'MEX'/'USA', 'JAL', '44100' and '06' being present, and on
        /// 'XXX', 'ZZZ', '99999' and '99999999' being absent.
        /// </summary>
        static readonly Lazy<TestDb> Db = new Lazy<TestDb>(() => TestDb.Create("ComplementoTests")
            .Exec("INSERT INTO c_clavepedimento (ClavePedimento) VALUES ('A1')")
            .Exec("INSERT INTO c_motivotraslado2017 (motivoTraslado) VALUES ('01')")
            .Exec("INSERT INTO c_incoterm (INCOTERM) VALUES ('FOB')")
            .Exec("INSERT INTO c_pais (Pais) VALUES ('MEX'), ('USA')")
            .Exec("INSERT INTO c_estado (Estado, Pais) VALUES ('JAL', 'MEX')")
            .Exec("INSERT INTO c_municipio (Municipio, Estado) VALUES ('039', 'JAL')")
            .Exec("INSERT INTO c_localidad (Localidad, Estado) VALUES ('02', 'JAL')")
            .Exec("INSERT INTO c_colonia2017 (colonia, codigoPostal) VALUES ('0001', '44100')")
            .Exec("INSERT INTO c_codigopostal2017 (codigoPostal, estado) VALUES ('44100', 'JAL')")
            .Exec("INSERT INTO c_fraccionarancelaria2017 (FraccArancelaria) VALUES ('84713001')")
            .Exec("INSERT INTO c_unidadaduana2017 (Unidad) VALUES ('06')"));

        static Complemento NewComplemento()
        {
            // A fixed date instead of the clock keeps the input identical on every run.
            return new Complemento(Db.Value.ConnectionString, new DateTime(2024, 3, 1));
        }

        static Complemento DefinedCce20()
        {
            Complemento c = NewComplemento();
            // Uses reason '01', pedimento key 'A1' and incoterm 'FOB', all seeded; the 17.25m rate
            // is what the first test later expects back as TipoCambioUSD.
            c.CCE20_Define_ComercioExterior("01", "A1", 0, null, null, "FOB", "Entrega en planta", 17.25m, 300m);
            return c;
        }

        [Fact]
        public void Cce20_BuildsTheComplementWithEverythingSet()
        {
            Complemento c = DefinedCce20();
            // The address codes (colonia '0001', locality '02', municipality '039', state 'JAL',
            // country 'MEX', postal code '44100') each match a seeded row, and the colonia and
            // postal code rows tie back to JAL.
            c.CCE20_setEmisor(null, "Av. Vallarta", "100", null, "0001", "02", null, "039", "JAL", "MEX", "44100");
            c.CCE20_setReceptor("123456789", "Main St", "5", null, null, null, null, null, "CA", "USA", "90001");
            c.CCE20_addPropietario("987654321", "USA");
            // The returned index identifies this Destinatario so the next call can attach a second
            // Domicilio, which is why the XPath below counts two.
            int d = c.CCE20_addDestinatario("123456789", "Acme Inc", "Main St", "5", null, null, null, null, null, "CA", "USA", "90001");
            c.CCE20_addDestinatarioDomicilio(d, "Second St", null, null, null, null, null, null, "TX", "USA", "73301");
            int m0 = c.CCE20_addMercancia("SKU-1", "84713001", 2m, "06", 100m, 200m);
            c.CCE20_addDescripcionEspecifica(m0, "Marca", "Modelo X", null, "SN-1");
            // A second good with no tariff fraction, quantity or unit; the test expects index 1,
            // so the first good got 0, and no FraccionArancelaria attribute on its element.
            int m1 = c.CCE20_addMercancia("SKU-2", null, null, null, null, 100m);

            var r = c.CCE20_generaComplemento();

            // ErrorDetalle is the assertion message, so a failed build reports its reason.
            Assert.True(r.IsXmlComplementoCreated, r.ErrorDetalle);
            Assert.Equal(1, m1);
            XmlElement e = r.XMLComplemento;
            var ns = new XmlNamespaceManager(e.OwnerDocument.NameTable);
            ns.AddNamespace("cce20", Cce20);
            Assert.Equal("cce20:ComercioExterior", e.Name);
            Assert.Equal(Cce20, e.NamespaceURI);
            Assert.Equal("2.0", e.GetAttribute("Version"));
            Assert.Equal("01", e.GetAttribute("MotivoTraslado"));
            Assert.Equal("A1", e.GetAttribute("ClaveDePedimento"));
            Assert.Equal("FOB", e.GetAttribute("Incoterm"));
            Assert.Equal("17.25", e.GetAttribute("TipoCambioUSD"));
            Assert.Equal("0001", e.SelectSingleNode("cce20:Emisor/cce20:Domicilio/@Colonia", ns).Value);
            Assert.Equal("USA", e.SelectSingleNode("cce20:Propietario/@ResidenciaFiscal", ns).Value);
            Assert.Equal("90001", e.SelectSingleNode("cce20:Receptor/cce20:Domicilio/@CodigoPostal", ns).Value);
            Assert.Equal(2, e.SelectNodes("cce20:Destinatario/cce20:Domicilio", ns).Count);
            XmlNodeList mercancias = e.SelectNodes("cce20:Mercancias/cce20:Mercancia", ns);
            Assert.Equal(2, mercancias.Count);
            Assert.Equal("84713001", ((XmlElement)mercancias[0]).GetAttribute("FraccionArancelaria"));
            Assert.Equal("Marca", mercancias[0].SelectSingleNode("cce20:DescripcionesEspecificas/@Marca", ns).Value);
            // A null optional value is expected to leave the attribute out entirely, not write it
            // empty.
            Assert.False(((XmlElement)mercancias[1]).HasAttribute("FraccionArancelaria"));
        }

        [Theory]
        [InlineData("define")]
        [InlineData("emisor")]
        [InlineData("propietario")]
        [InlineData("mercancia")]
        public void Cce20_ValueNotInItsCatalogueThrowsArgumentException(string where)
        {
            // The valid definition runs first so that only the call picked by 'where' can throw.
            Complemento c = DefinedCce20();
            Action act;
            // Each case feeds exactly one unseeded value: incoterm 'XXX', postal code '99999',
            // residence 'ZZZ' or tariff fraction '99999999'.
            switch (where)
            {
                case "define": act = () => c.CCE20_Define_ComercioExterior("01", "A1", 0, null, null, "XXX", null, 17m, 1m); break;
                case "emisor": act = () => c.CCE20_setEmisor(null, "Calle", null, null, null, null, null, null, "JAL", "MEX", "99999"); break;
                case "propietario": act = () => c.CCE20_addPropietario("987654321", "ZZZ"); break;
                default: act = () => c.CCE20_addMercancia("SKU-1", "99999999", null, null, null, 1m); break;
            }
            Assert.Throws<ArgumentException>(act);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(-1)]
        public void Cce20_DescriptionForAMercanciaThatDoesNotExistThrows(int index)
        {
            Complemento c = DefinedCce20();
            // Only index 0 exists, so both 1 and -1 are out of range; the message must also
            // contain the bad index.
            c.CCE20_addMercancia("SKU-1", null, null, null, null, 1m);

            // Assert.Throws matches the exact type, so a subclass such as ArgumentException would
            // fail this test.
            var ex = Assert.Throws<Exception>(() => c.CCE20_addDescripcionEspecifica(index, "Marca", null, null, null));
            Assert.Contains(index.ToString(), ex.Message);
        }

        [Fact]
        public void Cce11_MercanciaAndDescriptionAreWrittenAsCce11()
        {
            Complemento c = NewComplemento();
            // The returned complement object is later handed straight to the 1.1 serializer.
            var cce = c.Cce11_Define_ComercioExterior("", "2", "A1", 0, null, null, "FOB", 0, null, 17.25m, 300m);
            int i = c.Cce11_addMercancia("SKU-1", "84713001", 2.5m, "06", 120m, 300m);
            c.Cce11_addDescripcionEspecifica(i, "Marca", "Modelo X", "", null);

            string msg = null;
            // msg is filled by reference when generation fails and then serves as the assertion
            // message.
            XmlElement e = Cce11ToXml.GeneraXmlParaCce11(cce, ref msg);

            Assert.True(e != null, msg);
            var ns = new XmlNamespaceManager(e.OwnerDocument.NameTable);
            ns.AddNamespace("cce11", Cce11);
            Assert.Equal("cce11:ComercioExterior", e.Name);
            Assert.Equal("1.1", e.GetAttribute("Version"));
            Assert.False(e.HasAttribute("MotivoTraslado"));
            var m = (XmlElement)e.SelectSingleNode("cce11:Mercancias/cce11:Mercancia", ns);
            // 2.5m is expected as "2.5", keeping only its own decimal.
            Assert.Equal("2.5", m.GetAttribute("CantidadAduana"));
            Assert.Equal("06", m.GetAttribute("UnidadAduana"));
            var d = (XmlElement)m.SelectSingleNode("cce11:DescripcionesEspecificas", ns);
            Assert.Equal("Modelo X", d.GetAttribute("Modelo"));
            // The empty string passed after the model is expected to leave SubModelo out, not
            // write it empty.
            Assert.False(d.HasAttribute("SubModelo"));
        }

        [Theory]
        [InlineData("0", null, null, 1, "El valor 0 no puede ser cero")]                      // identification zero
        [InlineData("SKU-1", "99999999", null, 1, "99999999 no es un Valor Válido.")]          // tariff fraction not in the catalogue
        [InlineData("SKU-1", null, 0.0000001, 1, "El valor 0.0000001 no puede ser cero")]      // customs quantity below 0.001
        [InlineData("SKU-1", null, null, 1.1234567, "1.1234567 no es un Valor Válido.")]       // more than 6 decimals
        [InlineData("SKU-1", null, null, -1, "El valor -1 no puede ser cero")]                 // negative dollar value
        public void Cce11_MercanciaBreakingARuleIsRejected(string id, string fraccion, double? cantidad, double dolares, string mensaje)
        {
            Complemento c = NewComplemento();
            var cce = c.Cce11_Define_ComercioExterior(null, "2", null, null, null, null, null, null, null, null, null);

            // Attribute arguments cannot be decimal, so the theory passes doubles that are cast
            // here, e.g. 0.0000001 becomes 0.0000001m.
            var ex = Assert.ThrowsAny<Exception>(() => c.Cce11_addMercancia(id, fraccion, (decimal?)cantidad, null, null, (decimal)dolares));
            // ThrowsAny accepts subtypes; this line narrows the accepted types to exactly
            // Exception or ArgumentException.
            Assert.True(ex.GetType() == typeof(Exception) || ex.GetType() == typeof(ArgumentException), ex.ToString());
            Assert.StartsWith(mensaje, ex.Message);
            // A rejected good must leave no trace: Mercancias stays null because no good was ever
            // accepted.
            Assert.Null(cce.Mercancias);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(101)]
        public void Cce11_DescriptionWithoutBrandOrWithTooLongBrandIsRejected(int length)
        {
            Complemento c = NewComplemento();
            c.Cce11_Define_ComercioExterior(null, "2", null, null, null, null, null, null, null, null, null);
            int i = c.Cce11_addMercancia("SKU-1", null, null, null, null, 1m);

            // Both an empty brand (length 0) and a 101-character brand are rejected, and the
            // message is the brand text followed by the fixed suffix.
            var ex = Assert.Throws<Exception>(() => c.Cce11_addDescripcionEspecifica(i, new string('M', length), null, null, null));
            Assert.Equal(new string('M', length) + " no es un Valor Válido.", ex.Message);
        }
    }
}
