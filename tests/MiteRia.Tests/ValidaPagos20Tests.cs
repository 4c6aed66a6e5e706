/*
 * Checks ValidaPagos20, the Pagos 2.0 validator on CFDI 4.0, built with half-up rounding. It runs
 * one valid payment document, whose taxes appear per related document, per payment and in Totales,
 * plus copies with one attribute swapped. Valida returns the filled message: empty with ok true
 * for a pass, or ok false with the rule's code in the message. The lazily built catalogue is
 * shared by all tests of the class.
 */
using System;
using System.Xml;
using MiteRia.Validaciones;
using Xunit;

namespace MiteRia.Tests
{
    public class ValidaPagos20Tests
    {
        /// <summary>
        /// XXX with 0 decimals backs the Comprobante's Moneda. Account pattern for 03 and USD's
        /// 17.0 with variation 35 are as in the 1.0 tests.
        /// </summary>
        static readonly Lazy<TestDb> Db = new Lazy<TestDb>(() => TestDb.Create("ValidaPagos20Tests")
            .Exec("INSERT INTO 40_c_moneda (c_moneda, decimales, porcvariacion) VALUES ('MXN', 2, 0), ('XXX', 0, 0), ('USD', 2, 35)")
            .Exec("INSERT INTO tipocambiobanxico (Moneda, TipoCambio) VALUES ('USD', 17.0)")
            .Exec("INSERT INTO 40_c_formapago (c_formapago, patroncuentaordenante, patroncuentabeneficiaria) VALUES ('01', 'No', 'No'), ('03', '[0-9]{10,11}|[0-9]{18}', '[0-9]{10,11}|[0-9]{18}')")
            .Exec("INSERT INTO 40_c_tipodecomprobante (c_tipodecomprobante, valormaximo) VALUES ('P', 999999999999)")
            .Exec("INSERT INTO 40_c_objetoimp (c_objetoimp) VALUES ('01'), ('02')")
            .Exec("INSERT INTO c_impuesto (c_Impuesto, Traslado, Retencion) VALUES ('001', 'N', 'Y'), ('002', 'Y', 'Y')")
            .Exec("INSERT INTO c_tipofactor (c_TipoFactor) VALUES ('Tasa'), ('Cuota')")
            .Exec("INSERT INTO c_tasaocuota (RangoFijo, Minimo, Maximo, impuesto, factor, Traslado, Retencion) VALUES ('Fijo', NULL, 0.16, '002', 'Tasa', 'Si', 'No'), ('Rango', 0, 0.35, '001', 'Tasa', 'No', 'Si')"));

        /// <summary>
        /// The three tax levels agree: TrasladoDR 16.00 on base 100.00 at 0.16, TrasladoP 16.00 as
        /// the sum of the DR amounts, and Totales 100.00 and 16.00 in pesos with MontoTotalPagos
        /// 116.00 at TipoCambioP 1. EquivalenciaDR is 1 because document and payment are both MXN.
        /// </summary>
        const string Doc = @"<cfdi:Comprobante xmlns:cfdi='http://www.sat.gob.mx/cfd/4' xmlns:pago20='http://www.sat.gob.mx/Pagos20' Version='4.0' Fecha='2024-05-01T10:00:00' NoCertificado='00000000000000000000' Certificado='' Sello='' SubTotal='0' Moneda='XXX' Total='0' TipoDeComprobante='P' Exportacion='01' LugarExpedicion='64000'>
  <cfdi:Emisor Rfc='EKU9003173C9' Nombre='ESCUELA KEMPER URGATE' RegimenFiscal='601'/>
  <cfdi:Receptor Rfc='URE180429TM6' Nombre='UNIVERSIDAD ROBOTICA ESPAÑOLA' DomicilioFiscalReceptor='65000' RegimenFiscalReceptor='601' UsoCFDI='CP01'/>
  <cfdi:Conceptos><cfdi:Concepto ClaveProdServ='84111506' Cantidad='1' ClaveUnidad='ACT' Descripcion='Pago' ValorUnitario='0' Importe='0' ObjetoImp='01'/></cfdi:Conceptos>
  <cfdi:Complemento>
    <pago20:Pagos Version='2.0'>
      <pago20:Totales TotalTrasladosBaseIVA16='100.00' TotalTrasladosImpuestoIVA16='16.00' MontoTotalPagos='116.00'/>
      <pago20:Pago FechaPago='2024-05-01T12:00:00' FormaDePagoP='01' MonedaP='MXN' TipoCambioP='1' Monto='116.00'>
        <pago20:DoctoRelacionado IdDocumento='5FB2822E-396D-4725-8521-CDC4BDD20CCF' MonedaDR='MXN' EquivalenciaDR='1' NumParcialidad='1' ImpSaldoAnt='116.00' ImpPagado='116.00' ImpSaldoInsoluto='0.00' ObjetoImpDR='02'>
          <pago20:ImpuestosDR><pago20:TrasladosDR><pago20:TrasladoDR BaseDR='100.00' ImpuestoDR='002' TipoFactorDR='Tasa' TasaOCuotaDR='0.160000' ImporteDR='16.00'/></pago20:TrasladosDR></pago20:ImpuestosDR>
        </pago20:DoctoRelacionado>
        <pago20:ImpuestosP><pago20:TrasladosP><pago20:TrasladoP BaseP='100.00' ImpuestoP='002' TipoFactorP='Tasa' TasaOCuotaP='0.160000' ImporteP='16.00'/></pago20:TrasladosP></pago20:ImpuestosP>
      </pago20:Pago>
    </pago20:Pagos>
  </cfdi:Complemento>
</cfdi:Comprobante>";

        static string Valida(string xml, out bool ok)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            string msg = "";
            ok = new ValidaPagos20(doc, Db.Value.ConnectionString, MidpointRounding.AwayFromZero).esComprobantePagos20ValidoReglasSAT(ref msg);
            return msg;
        }

        [Fact]
        public void ValidDocumentPasses()
        {
            string msg = Valida(Doc, out bool ok);
            Assert.Equal("", msg);
            Assert.True(ok);
        }

        [Fact]
        public void PaidAmountsAboveTheMontoFail()
        {
            // Monto 115.00 falls below the 116.00 paid.
            string msg = Valida(Doc.Replace("Monto='116.00'", "Monto='115.00'"), out bool ok);
            Assert.False(ok);
            Assert.Contains("CRP20217 - ", msg);
        }

        // Each case breaks one rule of the valid document.
        [Theory]
        [InlineData("Monto='116.00'", "Monto='116.001'", "CRP20219")]                                        // Monto with more decimals than MonedaP has
        [InlineData("TasaOCuotaP='0.160000'", "TasaOCuotaP='0.150000'", "CRP20272")]                          // rate neither fixed in c_TasaOCuota nor in a range
        [InlineData("ImporteP='16.00'", "ImporteP='16.01'", "CRP20274")]                                      // ImporteP is not the sum of the related documents' ImporteDR
        [InlineData("FormaDePagoP='01'", "FormaDePagoP='03' CtaOrdenante='123'", "CRP20225")]                // account not matching c_FormaPago's pattern
        [InlineData("MonedaP='MXN' TipoCambioP='1'", "MonedaP='USD' TipoCambioP='24'", "CRP20216")]         // exchange rate outside Banxico's rate +/- the variation
        public void BrokenRuleIsReported(string from, string to, string code)
        {
            // The TasaOCuotaP and ImporteP rows change only the payment level and leave the DR
            // lines untouched, so the mismatch lies between the two levels.
            Assert.Contains(from, Doc);
            string msg = Valida(Doc.Replace(from, to), out bool ok);
            Assert.False(ok);
            Assert.Contains(code, msg);
        }

        // Totales are the payment's taxes times TipoCambioP, rounded half up (SAT 5.A.9) to the
        // declared decimals: 16.03 x 17.5 = 280.525 gives 280.53, never 280.52.
        [Theory]
        [InlineData("280.53", "")]
        [InlineData("280.52", "CRP20205")]
        public void TotalsInPesosRoundHalfUp(string ivaTotal, string code)
        {
            // Monto 116.22 x 17.5 = 2033.85, and base 100.19 x 17.5 = 1753.325 gives 1753.33.
            // 100.19 x 0.16 = 16.0304 gives 16.03 for both ImporteDR and ImporteP, and 100.19 +
            // 16.03 = 116.22 is paid in full. MonedaDR turns to USD with EquivalenciaDR still 1,
            // since both currencies now agree.
            string doc = Doc.Replace("TotalTrasladosBaseIVA16='100.00' TotalTrasladosImpuestoIVA16='16.00' MontoTotalPagos='116.00'",
                    "TotalTrasladosBaseIVA16='1753.33' TotalTrasladosImpuestoIVA16='" + ivaTotal + "' MontoTotalPagos='2033.85'")
                .Replace("MonedaP='MXN' TipoCambioP='1' Monto='116.00'", "MonedaP='USD' TipoCambioP='17.5' Monto='116.22'")
                .Replace("MonedaDR='MXN'", "MonedaDR='USD'")
                .Replace("ImpSaldoAnt='116.00' ImpPagado='116.00'", "ImpSaldoAnt='116.22' ImpPagado='116.22'")
                .Replace("BaseDR='100.00'", "BaseDR='100.19'").Replace("ImporteDR='16.00'", "ImporteDR='16.03'")
                .Replace("BaseP='100.00'", "BaseP='100.19'").Replace("ImporteP='16.00'", "ImporteP='16.03'");
            // Math.Round of the decimal 280.525 to two places gives 280.52 under ToEven and 280.53
            // under AwayFromZero, the mode Valida passes.
            string msg = Valida(doc, out bool ok);
            Assert.Equal(code == "", ok);
            if (code == "") Assert.Equal("", msg); else Assert.Contains(code, msg);
        }
    }
}
