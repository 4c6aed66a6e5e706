/*
 * Checks the CFDI 4.0 validator against a small catalogue database, using one valid invoice and
 * copies of it with one attribute swapped by string replacement. Every test goes through Valida,
 * which parses the XML, builds a ValidaCfdi40 with half-up rounding and returns the message it
 * fills in. A pass is an empty message with ok true; a failure is ok false with the rule's code
 * somewhere in the message. The catalogue is built lazily on first use and shared by all tests of
 * the class, so no test may change it.
 */
using System;
using System.Xml;
using MiteRia.Validaciones;
using Xunit;

namespace MiteRia.Tests
{
    public class ValidaCfdi40Tests
    {
        /// <summary>
        /// Only the rows the sample and its broken variants touch are seeded. FormaPago 01 stays in
        /// force, while 02 ends on 2023-12-31, before the 2024-05-01 invoice date. IVA (002) may be
        /// transferred at the fixed 0.16, and ISR (001) withheld at any rate from 0 to 0.35. USD
        /// gets a rate of 17.0 and a variation of 35, so TipoCambio 24.00 lies above 17.0 x 1.35 =
        /// 22.95.
        /// </summary>
        static readonly Lazy<TestDb> Db = new Lazy<TestDb>(() => TestDb.Create("ValidaCfdi40Tests")
            .Exec("INSERT INTO 40_c_moneda (c_moneda, decimales, porcvariacion) VALUES ('MXN', 2, 0), ('USD', 2, 35)")
            .Exec("INSERT INTO tipocambiobanxico (Moneda, TipoCambio) VALUES ('USD', 17.0)")
            .Exec("INSERT INTO 40_c_formapago (c_formapago, patroncuentaordenante, patroncuentabeneficiaria, finvig) VALUES ('01', 'No', 'No', '9999-12-31'), ('02', 'No', 'No', '2023-12-31')")
            .Exec("INSERT INTO 40_c_tipodecomprobante (c_tipodecomprobante, valormaximo) VALUES ('I', 999999999999)")
            .Exec("INSERT INTO 40_c_exportacion (c_exportacion) VALUES ('01')")
            .Exec("INSERT INTO c_metodopago (c_metodopago) VALUES ('PUE')")
            .Exec("INSERT INTO 40_c_codigopostal (codigoPostal, estado) VALUES ('64000', 'NLE'), ('65000', 'NLE')")
            .Exec("INSERT INTO 40_c_regimenfiscal (c_regimenfiscal, fisica, moral) VALUES ('601', 'No', 'Sí')")
            .Exec("INSERT INTO 40_c_usocfdi (c_usocfdi, fisica, moral, regimenreceptor) VALUES ('G03', 'Sí', 'Sí', '601, 612')")
            .Exec("INSERT INTO c_claveprodserv (c_ClaveProdServ, IvaTrasladado, IepsTrasladado) VALUES ('01010101', 'Opcional', 'Opcional')")
            .Exec("INSERT INTO c_claveprodserv (c_ClaveProdServ, IvaTrasladado, IepsTrasladado) VALUES ('50211503', 'Sí', 'Sí')")
            .Exec("INSERT INTO c_claveprodserv (c_ClaveProdServ, IvaTrasladado, IepsTrasladado, complemento) VALUES ('84101600', 'Opcional', 'Opcional', 'donat')")
            .Exec("INSERT INTO c_claveunidad (c_ClaveUnidad) VALUES ('H87')")
            .Exec("INSERT INTO 40_c_objetoimp (c_objetoimp) VALUES ('01'), ('02')")
            .Exec("INSERT INTO c_impuesto (c_Impuesto, Traslado, Retencion) VALUES ('001', 'N', 'Y'), ('002', 'Y', 'Y')")
            .Exec("INSERT INTO c_tipofactor (c_TipoFactor) VALUES ('Tasa'), ('Cuota')")
            .Exec("INSERT INTO c_tasaocuota (RangoFijo, Minimo, Maximo, impuesto, factor, Traslado, Retencion) VALUES ('Fijo', NULL, 0.16, '002', 'Tasa', 'Si', 'No'), ('Rango', 0, 0.35, '001', 'Tasa', 'No', 'Si')"));

        /// <summary>
        /// One concept of 100.00 carries a 16% IVA transfer of 16.00, so Total is 100.00 + 16.00 =
        /// 116.00. The summary Traslado puts Importe before Base and closes its Impuestos on the
        /// next line, unlike the concept's. Anchors such as
        /// "Importe='16.00'/&gt;&lt;/cfdi:Traslados&gt;&lt;/cfdi:Impuestos&gt;" or "Importe='16.00'
        /// Impuesto" therefore hit only one of the two.
        /// </summary>
        const string Doc = @"<cfdi:Comprobante xmlns:cfdi='http://www.sat.gob.mx/cfd/4' Version='4.0' Fecha='2024-05-01T10:00:00' FormaPago='01' NoCertificado='00000000000000000000' Certificado='' Sello='' SubTotal='100.00' Moneda='MXN' Total='116.00' TipoDeComprobante='I' Exportacion='01' MetodoPago='PUE' LugarExpedicion='64000'>
  <cfdi:Emisor Rfc='EKU9003173C9' Nombre='ESCUELA KEMPER URGATE' RegimenFiscal='601'/>
  <cfdi:Receptor Rfc='URE180429TM6' Nombre='UNIVERSIDAD ROBOTICA ESPAÑOLA' DomicilioFiscalReceptor='65000' RegimenFiscalReceptor='601' UsoCFDI='G03'/>
  <cfdi:Conceptos>
    <cfdi:Concepto ClaveProdServ='01010101' Cantidad='1' ClaveUnidad='H87' Descripcion='Servicio' ValorUnitario='100.00' Importe='100.00' ObjetoImp='02'>
      <cfdi:Impuestos><cfdi:Traslados><cfdi:Traslado Base='100.00' Impuesto='002' TipoFactor='Tasa' TasaOCuota='0.160000' Importe='16.00'/></cfdi:Traslados></cfdi:Impuestos>
    </cfdi:Concepto>
  </cfdi:Conceptos>
  <cfdi:Impuestos TotalImpuestosTrasladados='16.00'>
    <cfdi:Traslados><cfdi:Traslado Importe='16.00' Impuesto='002' TipoFactor='Tasa' TasaOCuota='0.160000' Base='100.00'/></cfdi:Traslados>
  </cfdi:Impuestos>
</cfdi:Comprobante>";

        static string Valida(string xml, out bool ok)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            string msg = "";
            // msg starts empty and is passed by reference: the verdict comes back through ok, the
            // text as the return value.
            ok = new ValidaCfdi40(doc, Db.Value.ConnectionString, MidpointRounding.AwayFromZero).esCfdi40ValidoReglasSAT(ref msg);
            return msg;
        }

        [Fact]
        public void ValidDocumentPasses()
        {
            string msg = Valida(Doc, out bool ok);
            Assert.Equal("", msg);
            Assert.True(ok);
        }

        // The key's catalogue row asks for IVA and IEPS ("Sí"); the IVA transfer is there.
        [Fact]
        public void KeyWhoseTaxesAreRequiredPasses()
        {
            string msg = Valida(Doc.Replace("ClaveProdServ='01010101'", "ClaveProdServ='50211503'"), out bool ok);
            Assert.Equal("", msg);
            Assert.True(ok);
        }

        [Fact]
        public void TotalThatDoesNotAddUpFails()
        {
            // 117.00 no longer equals SubTotal 100.00 plus 16.00 of transferred tax.
            string msg = Valida(Doc.Replace("Total='116.00'", "Total='117.00'"), out bool ok);
            Assert.False(ok);
            Assert.Contains("CFDI40119 - ", msg);
        }

        // Each case breaks one rule of the valid document.
        [Theory]
        [InlineData("TasaOCuota='0.160000' Importe='16.00'", "TasaOCuota='0.150000' Importe='16.00'", "CFDI40179")] // IVA rate neither fixed in c_TasaOCuota nor in a range
        [InlineData("Importe='16.00' Impuesto", "Importe='16.000' Impuesto", "CFDI40220")]                         // summary Importe with more decimals than MXN has
        [InlineData("Importe='16.00'/></cfdi:Traslados></cfdi:Impuestos>", "Importe='17.00'/></cfdi:Traslados></cfdi:Impuestos>", "CFDI40180")] // concept tax outside Base x rate
        [InlineData("FormaPago='01'", "FormaPago='02'", "CFDI40104")]                                               // catalogue key no longer in force on the document date
        [InlineData("Moneda='MXN'", "Moneda='USD' TipoCambio='24.00'", "CFDI40118")]                               // exchange rate outside Banxico's rate +/- the variation
        [InlineData("ClaveProdServ='01010101'", "ClaveProdServ='84101600'", "CFDI40163")]                          // key that requires the donat complement, which is missing
        public void BrokenRuleIsReported(string from, string to, string code)
        {
            // Proves the anchor is in Doc, so an edit to the sample that drops it shows up here
            // and not as a missing rule code.
            Assert.Contains(from, Doc);
            string msg = Valida(Doc.Replace(from, to), out bool ok);
            Assert.False(ok);
            // Contains accepts the code anywhere, so other rules may be reported alongside it.
            Assert.Contains(code, msg);
        }

        // An ISR withholding rate is not a fixed catalogue value: it must fall in c_TasaOCuota's range (0 to 0.35 here).
        [Theory]
        [InlineData("0.100000", "")]
        [InlineData("0.400000", "CFDI40185")]
        public void WithholdingRateMustLieInTheCatalogueRange(string rate, string code)
        {
            // The 10.00 withholding goes in three places: inside the concept's Impuestos after its
            // Traslados, in the summary as TotalImpuestosRetenidos with one Retencion per tax, and
            // in Total, now 100.00 + 16.00 - 10.00 = 106.00. At 0.10 the concept's Importe is
            // exactly 100.00 x 0.10. At 0.40 it no longer matches either, which is why the failing
            // row only asks that CFDI40185 appear in the message.
            string doc = Doc.Replace("Total='116.00'", "Total='106.00'")
                .Replace("Importe='16.00'/></cfdi:Traslados></cfdi:Impuestos>",
                    "Importe='16.00'/></cfdi:Traslados><cfdi:Retenciones><cfdi:Retencion Base='100.00' Impuesto='001' TipoFactor='Tasa' TasaOCuota='" + rate + "' Importe='10.00'/></cfdi:Retenciones></cfdi:Impuestos>")
                .Replace("<cfdi:Impuestos TotalImpuestosTrasladados='16.00'>",
                    "<cfdi:Impuestos TotalImpuestosRetenidos='10.00' TotalImpuestosTrasladados='16.00'><cfdi:Retenciones><cfdi:Retencion Impuesto='001' Importe='10.00'/></cfdi:Retenciones>");
            string msg = Valida(doc, out bool ok);
            // An empty expected code means the document must pass with an empty message.
            Assert.Equal(code == "", ok);
            if (code == "") Assert.Equal("", msg); else Assert.Contains(code, msg);
        }
    }
}
