/*
 * Runs the CFDI 3.3 rule validator on one valid invoice and on variants that each break one rule.
 * The seeded catalogue database and the document are lazy and shared by all tests. The document
 * embeds a freshly generated certificate whose RFC is the issuer's. Valida parses the XML, runs
 * ValidaCfdi33 with the connection string and returns the message, with the result through ok.
 */
using System;
using System.IO;
using System.Xml;
using MiteRia.Validaciones;
using Xunit;

namespace MiteRia.Tests
{
    public class ValidaCfdi33Tests
    {
        /// <summary>
        /// Seeds what the document's codes need: MXN with 2 decimals, and USD with a 35 variation
        /// around reference rate 17.0. Tax 002 gets fixed rate 0.16 for transfers and tax 001 a
        /// withholding range of 0 to 0.35. Key 50211503 requires IVA and IEPS.
        /// </summary>
        static readonly Lazy<TestDb> Db = new Lazy<TestDb>(() => TestDb.Create("ValidaCfdi33Tests")
            .Exec("INSERT INTO c_moneda (Moneda, Decimales, PorcVariacion) VALUES ('MXN', 2, 0), ('USD', 2, 35)")
            .Exec("INSERT INTO tipocambiobanxico (Moneda, TipoCambio) VALUES ('USD', 17.0)")
            .Exec("INSERT INTO c_formapago (c_FormaPago, PatronCuentaOrdenante, PatronCuentaBeneficiaria) VALUES ('01', 'No', 'No')")
            .Exec("INSERT INTO c_tipodecomprobante (c_TipoDeComprobante, ValorMaximo) VALUES ('I', 999999999999)")
            .Exec("INSERT INTO c_metodopago (c_metodopago) VALUES ('PUE')")
            .Exec("INSERT INTO c_codigopostal2017 (codigoPostal, estado) VALUES ('64000', 'NLE')")
            .Exec("INSERT INTO c_regimenfiscal2017 (Regimen, Fisica, Moral) VALUES ('601', 'No', 'Si')")
            .Exec("INSERT INTO c_usocfdi (c_UsoCFDI, Persona) VALUES ('G03', 'FM'), ('D01', 'F')")
            .Exec("INSERT INTO c_claveprodserv (c_ClaveProdServ, IvaTrasladado, IepsTrasladado) VALUES ('01010101', 'Opcional', 'Opcional')")
            .Exec("INSERT INTO c_claveprodserv (c_ClaveProdServ, IvaTrasladado, IepsTrasladado) VALUES ('50211503', 'Sí', 'Sí')")
            .Exec("INSERT INTO c_claveunidad (c_ClaveUnidad) VALUES ('H87')")
            .Exec("INSERT INTO c_impuesto (c_Impuesto, Traslado, Retencion) VALUES ('001', 'N', 'Y'), ('002', 'Y', 'Y')")
            .Exec("INSERT INTO c_tipofactor (c_TipoFactor) VALUES ('Tasa'), ('Cuota')")
            .Exec("INSERT INTO c_tasaocuota (RangoFijo, Minimo, Maximo, impuesto, factor, Traslado, Retencion) VALUES ('Fijo', NULL, 0.16, '002', 'Tasa', 'Si', 'No'), ('Rango', 0, 0.35, '001', 'Tasa', 'No', 'Si')"));

        static readonly Lazy<string> Doc = new Lazy<string>(() =>
        {
            TestCerts cert = TestCerts.Create();
            // Fecha is two seconds past the moment of first use and stays fixed for every test
            // because the value is lazy. SubTotal 100.00 + Traslado 16.00 = Total 116.00, and
            // Sello is empty.
            return @"<cfdi:Comprobante xmlns:cfdi='http://www.sat.gob.mx/cfd/3' Version='3.3' Fecha='" + DateTime.Now.AddSeconds(2).ToString("yyyy-MM-ddTHH:mm:ss") + @"' FormaPago='01' NoCertificado='" + TestCerts.NoCertificado + "' Certificado='" + Convert.ToBase64String(File.ReadAllBytes(cert.Cer)) + @"' Sello='' SubTotal='100.00' Moneda='MXN' Total='116.00' TipoDeComprobante='I' MetodoPago='PUE' LugarExpedicion='64000'>
  <cfdi:Emisor Rfc='" + cert.Rfc + @"' Nombre='ESCUELA KEMPER URGATE' RegimenFiscal='601'/>
  <cfdi:Receptor Rfc='URE180429TM6' Nombre='UNIVERSIDAD ROBOTICA ESPAÑOLA' UsoCFDI='G03'/>
  <cfdi:Conceptos>
    <cfdi:Concepto ClaveProdServ='01010101' Cantidad='1' ClaveUnidad='H87' Descripcion='Servicio' ValorUnitario='100.00' Importe='100.00'>
      <cfdi:Impuestos><cfdi:Traslados><cfdi:Traslado Base='100.00' Impuesto='002' TipoFactor='Tasa' TasaOCuota='0.160000' Importe='16.00'/></cfdi:Traslados></cfdi:Impuestos>
    </cfdi:Concepto>
  </cfdi:Conceptos>
  <cfdi:Impuestos TotalImpuestosTrasladados='16.00'>
    <cfdi:Traslados><cfdi:Traslado Importe='16.00' Impuesto='002' TipoFactor='Tasa' TasaOCuota='0.160000'/></cfdi:Traslados>
  </cfdi:Impuestos>
</cfdi:Comprobante>";
        });

        static string Valida(string xml, out bool ok)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            string msg = "";
            ok = new ValidaCfdi33(doc, Db.Value.ConnectionString).esCfdi33ValidoReglasSAT(ref msg);
            return msg;
        }

        [Fact]
        public void ValidDocumentPasses()
        {
            string msg = Valida(Doc.Value, out bool ok);
            // An empty message together with true is the passing result.
            Assert.Equal("", msg);
            Assert.True(ok);
        }

        // The key's catalogue row asks for IVA and IEPS ("Sí"); the IVA transfer is there.
        [Fact]
        public void KeyWhoseTaxesAreRequiredPasses()
        {
            string msg = Valida(Doc.Value.Replace("ClaveProdServ='01010101'", "ClaveProdServ='50211503'"), out bool ok);
            Assert.Equal("", msg);
            Assert.True(ok);
        }

        [Fact]
        public void CertificateOfAnotherTaxpayerFails()
        {
            // The search text depends on TestCerts.Create's default RFC being the issuer; changing
            // only the issuer RFC makes it differ from the certificate's, which is expected to
            // give CFDI33105.
            string msg = Valida(Doc.Value.Replace("<cfdi:Emisor Rfc='EKU9003173C9'", "<cfdi:Emisor Rfc='AAA010101AAA'"), out bool ok);
            Assert.False(ok);
            Assert.Contains("CFDI33105 - ", msg);
        }

        // Each case breaks one rule of the valid document.
        [Theory]
        [InlineData("TasaOCuota='0.160000' Importe='16.00'", "TasaOCuota='0.150000' Importe='16.00'", "CFDI33159")] // IVA rate neither fixed in c_TasaOCuota nor in a range
        [InlineData("Importe='16.00' Impuesto", "Importe='16.000' Impuesto", "CFDI33194")]                         // summary Importe with more decimals than MXN has
        [InlineData("Total='116.00'", "Total='117.00'", "CFDI33118")]                                               // Total is not SubTotal + taxes
        [InlineData("UsoCFDI='G03'", "UsoCFDI='D01'", "CFDI33141")]                                                 // use only for natural persons, issuer RFC of a company
        [InlineData("Moneda='MXN'", "Moneda='USD' TipoCambio='17.1234567'", "CFDI33116")]                          // TipoCambio with more than six decimals
        [InlineData("Moneda='MXN'", "Moneda='USD' TipoCambio='24.00'", "CFDI33117")]                               // exchange rate outside Banxico's rate +/- the variation
        public void BrokenRuleIsReported(string from, string to, string code)
        {
            // Guards that the search text still occurs. Example: with USD, 17.0 ± 35% spans 11.05
            // to 22.95, so TipoCambio 24.00 is expected to give CFDI33117, and Total 117.00 ≠
            // 100.00 + 16.00 gives CFDI33118.
            Assert.Contains(from, Doc.Value);
            string msg = Valida(Doc.Value.Replace(from, to), out bool ok);
            Assert.False(ok);
            Assert.Contains(code, msg);
        }
    }
}
