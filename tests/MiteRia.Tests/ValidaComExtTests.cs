/*
 * Checks three Comercio Exterior validators against one export invoice built by ComExt, with a few
 * parameters varied: complement 1.1 under CFDI 3.3, 1.1 under CFDI 4.0, and 2.0. xUnit creates the
 * ComExtDb fixture once and gives its connection string to every test instance through the
 * constructor. Valida picks the validator from the pair of versions and returns its message. A
 * document passes when that message is empty and ok is true, and fails with a given rule when the
 * message starts with that code followed by " - ".
 */
using System;
using System.Xml;
using MiteRia.Validaciones;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>Catalogue rows the Comercio Exterior documents below need.</summary>
    public sealed class ComExtDb
    {
        public readonly string Cn;

        public ComExtDb()
        {
            // Values go in through "?" parameters rather than being spliced into the SQL.
            var db = TestDb.Create("comext");
            db.Exec("INSERT INTO c_incoterm (INCOTERM) VALUES (?)", "FOB");
            // DEU gets a NULL Formato and, below, no states, so it has neither a postcode pattern
            // nor states to check against.
            db.Exec("INSERT INTO c_pais (Pais, Formato) VALUES (?, ?), (?, ?), (?, NULL)", "MEX", "[0-9]{5}", "USA", "[0-9]{5}(-[0-9]{4})?", "DEU");
            // Each table string holds the opening parenthesis of its column list, and the
            // concatenation closes it. The loop writes the same rows into the unprefixed and the
            // 40_ table: JAL under MEX, TX under USA.
            foreach (string t in new[] { "c_estado (Estado, Pais", "40_c_estado (estado, pais" })
                db.Exec("INSERT INTO " + t + ") VALUES (?, ?), (?, ?)", "JAL", "MEX", "TX", "USA");
            foreach (string t in new[] { "c_municipio (Municipio, Estado", "40_c_municipio (municipio, estado" })
                db.Exec("INSERT INTO " + t + ") VALUES (?, ?)", "039", "JAL");
            // 44100 lies in JAL and municipality 039, matching the issuer's Domicilio; 44101 is
            // seeded nowhere, which is how CCE134 is provoked.
            foreach (string t in new[] { "c_codigopostal2017", "40_c_codigopostal" })
                db.Exec("INSERT INTO " + t + " (codigoPostal, estado, municipio) VALUES (?, ?, ?)", "44100", "JAL", "039");
            db.Exec("INSERT INTO c_moneda (Moneda, Decimales, PorcVariacion) VALUES (?, ?, ?)", "MXN", 2, 0);
            db.Exec("INSERT INTO 40_c_moneda (c_moneda, decimales, porcvariacion) VALUES (?, ?, ?)", "MXN", 2, 0);
            db.Exec("INSERT INTO c_unidadaduana2017 (Unidad) VALUES (?)", "06");
            // Fraction 8471300100 takes unit 06, the Unidad written on the concept.
            db.Exec("INSERT INTO c_fraccionarancelaria2017 (FraccArancelaria, UnidadMedida) VALUES (?, ?)", "8471300100", "06");
            Cn = db.ConnectionString;
        }
    }

    public class ValidaComExtTests : IClassFixture<ComExtDb>
    {
        private readonly string cn;
        public ValidaComExtTests(ComExtDb db) { cn = db.Cn; }

        // An export invoice (CFDI 3.3 or 4.0) of ten pieces at 200 MXN, 100 USD at 20 MXN/USD,
        // with the Comercio Exterior 1.1 or 2.0 complement: issuer in Jalisco, receptor abroad.
        private static XmlDocument ComExt(string cfdi, string cce, string incoterm = "FOB", string emisorCp = "44100", string pais = "USA", string estado = "TX", string cp = "78701", string tipoCambio = " TipoCambio=\"1\"")
        {
            // "1.1" selects the 11 namespace and the cce11 prefix; any other value selects the 2.0
            // ones.
            string ns = cce == "1.1" ? "ComercioExterior11" : "ComercioExterior20";
            string p = cce == "1.1" ? "cce11" : "cce20";
            // tipoCambio keeps its leading space, so passing "" drops the attribute without
            // leaving a gap; the 3.3 root never has it, nor Exportacion.
            string root = cfdi == "4.0"
                ? "xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" Version=\"4.0\" Exportacion=\"02\"" + tipoCambio
                : "xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" Version=\"3.3\"";
            string receptor = cfdi == "4.0"
                ? "DomicilioFiscalReceptor=\"44100\" RegimenFiscalReceptor=\"616\" UsoCFDI=\"S01\" ResidenciaFiscal=\"USA\" NumRegIdTrib=\"123456789\""
                : "UsoCFDI=\"P01\"";
            var xml = new XmlDocument();
            // Amounts agree at both levels: 10 x 200.00 = 2000.00 MXN for SubTotal, Total and the
            // concept, and TotalUSD 100.00 x TipoCambioUSD 20.00 = 2000.00. The concept and the
            // Mercancia share NoIdentificacion A1. TipoOperacion is written only for 1.1;
            // ObjetoImp and the receptor's NumRegIdTrib only for 4.0.
            xml.LoadXml(
"<cfdi:Comprobante " + root + " xmlns:" + p + "=\"http://www.sat.gob.mx/" + ns + "\" Fecha=\"2023-05-15T10:00:00\" SubTotal=\"2000.00\" Moneda=\"MXN\" Total=\"2000.00\" TipoDeComprobante=\"I\" FormaPago=\"01\" MetodoPago=\"PUE\" LugarExpedicion=\"44100\">" +
" <cfdi:Emisor Rfc=\"EKU9003173C9\" Nombre=\"EMPRESA DEMO\" RegimenFiscal=\"601\"/>" +
" <cfdi:Receptor Rfc=\"XEXX010101000\" Nombre=\"ACME INC\" " + receptor + "/>" +
" <cfdi:Conceptos><cfdi:Concepto ClaveProdServ=\"43211500\" NoIdentificacion=\"A1\" Cantidad=\"10\" ClaveUnidad=\"H87\" Unidad=\"06\" Descripcion=\"Computadora\" ValorUnitario=\"200.00\" Importe=\"2000.00\"" + (cfdi == "4.0" ? " ObjetoImp=\"01\"" : "") + "/></cfdi:Conceptos>" +
" <cfdi:Complemento>" +
"  <" + p + ":ComercioExterior Version=\"" + cce + "\"" + (cce == "1.1" ? " TipoOperacion=\"2\"" : "") + " ClaveDePedimento=\"A1\" CertificadoOrigen=\"0\" Incoterm=\"" + incoterm + "\" Subdivision=\"0\" TipoCambioUSD=\"20.00\" TotalUSD=\"100.00\">" +
"   <" + p + ":Emisor><" + p + ":Domicilio Calle=\"Av Juarez\" Municipio=\"039\" Estado=\"JAL\" Pais=\"MEX\" CodigoPostal=\"" + emisorCp + "\"/></" + p + ":Emisor>" +
"   <" + p + ":Receptor" + (cfdi == "4.0" ? " NumRegIdTrib=\"123456789\"" : "") + "><" + p + ":Domicilio Calle=\"Main St\" Estado=\"" + estado + "\" Pais=\"" + pais + "\" CodigoPostal=\"" + cp + "\"/></" + p + ":Receptor>" +
"   <" + p + ":Mercancias><" + p + ":Mercancia NoIdentificacion=\"A1\" FraccionArancelaria=\"8471300100\" ValorDolares=\"100.00\"/></" + p + ":Mercancias>" +
"  </" + p + ":ComercioExterior>" +
" </cfdi:Complemento>" +
"</cfdi:Comprobante>");
            return xml;
        }

        private string Valida(string cfdi, string cce, XmlDocument xml, out bool ok)
        {
            string msg = null;
            // Complement 2.0 goes to ValidaComExt20 whatever the CFDI version, and it is the only
            // validator given a rounding mode; for 1.1 the CFDI version chooses between the other
            // two. msg starts null, yet the tests expect "" on success.
            if (cce == "2.0") ok = new ValidaComExt20(xml, cn, MidpointRounding.AwayFromZero).esComprobanteComExt20ValidoReglasSAT(ref msg);
            else if (cfdi == "4.0") ok = new ValidaComExt11_Cfdi40(xml, cn).esComprobanteComExt11ValidoReglasSAT(ref msg);
            else ok = new ValidaComExt11(xml, cn).esComprobanteComExt11ValidoReglasSAT(ref msg);
            return msg;
        }

        // Valid, then one rule broken: an Incoterm not in c_INCOTERM (CCE218 under 3.3, CCE120 in
        // 2.0), the issuer's postcode not in its state and municipality (CCE134).
        [Theory]
        [InlineData("3.3", "1.1", "XYZ", "44100", "CCE218")]
        [InlineData("4.0", "1.1", "FOB", "44101", "CCE134")]
        [InlineData("4.0", "2.0", "XYZ", "44100", "CCE120")]
        public void Valid_then_one_rule_broken(string cfdi, string cce, string incoterm, string emisorCp, string code)
        {
            // The default document must pass before the changed one is tried. The 4.0/1.1 row
            // keeps FOB and the other rows keep 44100, so each row breaks exactly one rule, and
            // that rule's code must come first.
            Assert.Equal("", Valida(cfdi, cce, ComExt(cfdi, cce), out bool ok));
            Assert.True(ok);
            Assert.StartsWith(code + " - ", Valida(cfdi, cce, ComExt(cfdi, cce, incoterm, emisorCp), out ok));
            Assert.False(ok);
        }

        // CFDI 4.0 may leave TipoCambio out for MXN: it counts as 1 in the USD range checks.
        [Theory]
        [InlineData("1.1")]
        [InlineData("2.0")]
        public void Mxn_without_TipoCambio(string cce)
        {
            // An empty tipoCambio removes the attribute from the root entirely.
            Assert.Equal("", Valida("4.0", cce, ComExt("4.0", cce, tipoCambio: ""), out bool ok));
            Assert.True(ok);
        }

        // The receptor's foreign address: the state must belong to the country unless the country
        // has no states (DEU); the postcode must match the country's whole pattern, if it has one.
        [Theory]
        [InlineData("3.3", "1.1", "USA", "JAL", "78701", "CCE185")]
        [InlineData("3.3", "1.1", "USA", "TX", "787011", "CCE186")]
        [InlineData("3.3", "1.1", "DEU", "BE", "10115", null)]
        [InlineData("4.0", "1.1", "USA", "JAL", "78701", "CCE143")]
        [InlineData("4.0", "1.1", "USA", "TX", "787011", "CCE144")]
        [InlineData("4.0", "1.1", "DEU", "BE", "10115", null)]
        [InlineData("4.0", "2.0", "USA", "JAL", "78701", "CCE139")]
        [InlineData("4.0", "2.0", "USA", "TX", "787011", "CCE140")]
        [InlineData("4.0", "2.0", "DEU", "BE", "10115", null)]
        public void Foreign_receptor_address(string cfdi, string cce, string pais, string estado, string cp, string code)
        {
            // USA with JAL fails because JAL is seeded only under MEX. 787011 fails USA's pattern
            // even though its first five digits alone would match it.
            string msg = Valida(cfdi, cce, ComExt(cfdi, cce, pais: pais, estado: estado, cp: cp), out bool ok);
            if (code == null) Assert.Equal("", msg);
            else Assert.StartsWith(code + " - ", msg);
            Assert.Equal(code == null, ok);
        }
    }
}
