/*
 * Checks ValidaPagos10, the Pagos 1.0 validator on CFDI 3.3, against one payment document and
 * copies with one attribute swapped. Valida parses the XML and returns the message filled in by
 * esComprobantePagos10ValidoReglasSAT. The lazily built catalogue is shared by all tests of the
 * class. A pass is an empty message with ok true; a failure is ok false with the rule's code in
 * the message.
 */
using System;
using System.Xml;
using MiteRia.Validaciones;
using Xunit;

namespace MiteRia.Tests
{
    public class ValidaPagos10Tests
    {
        /// <summary>
        /// FormaPago 03 accepts only accounts of 10 or 11 digits or of 18 digits, so CtaOrdenante
        /// 123 fails. USD has rate 17.0 with variation 35, and TipoCambioP 24 lies above 17.0 x
        /// 1.35 = 22.95.
        /// </summary>
        static readonly Lazy<TestDb> Db = new Lazy<TestDb>(() => TestDb.Create("ValidaPagos10Tests")
            .Exec("INSERT INTO c_moneda (Moneda, Decimales, PorcVariacion) VALUES ('MXN', 2, 0), ('USD', 2, 35)")
            .Exec("INSERT INTO tipocambiobanxico (Moneda, TipoCambio) VALUES ('USD', 17.0)")
            .Exec("INSERT INTO c_formapago (c_FormaPago, PatronCuentaOrdenante, PatronCuentaBeneficiaria) VALUES ('01', 'No', 'No'), ('03', '[0-9]{10,11}|[0-9]{18}', '[0-9]{10,11}|[0-9]{18}')")
            .Exec("INSERT INTO c_tipodecomprobante (c_TipoDeComprobante, ValorMaximo) VALUES ('P', 999999999999)"));

        /// <summary>
        /// Moneda XXX with zero totals and a single 116.00 MXN payment that settles one PPD
        /// document: ImpSaldoAnt 116.00 - ImpPagado 116.00 = ImpSaldoInsoluto 0.00.
        /// </summary>
        const string Doc = @"<cfdi:Comprobante xmlns:cfdi='http://www.sat.gob.mx/cfd/3' xmlns:pago10='http://www.sat.gob.mx/Pagos' Version='3.3' Fecha='2022-05-01T10:00:00' NoCertificado='30001000000500003416' Certificado='' Sello='' SubTotal='0' Moneda='XXX' Total='0' TipoDeComprobante='P' LugarExpedicion='64000'>
  <cfdi:Emisor Rfc='EKU9003173C9' Nombre='ESCUELA KEMPER URGATE' RegimenFiscal='601'/>
  <cfdi:Receptor Rfc='URE180429TM6' Nombre='UNIVERSIDAD ROBOTICA ESPAÑOLA' UsoCFDI='P01'/>
  <cfdi:Conceptos><cfdi:Concepto ClaveProdServ='84111506' Cantidad='1' ClaveUnidad='ACT' Descripcion='Pago' ValorUnitario='0' Importe='0'/></cfdi:Conceptos>
  <cfdi:Complemento>
    <pago10:Pagos Version='1.0'>
      <pago10:Pago FechaPago='2022-05-01T12:00:00' FormaDePagoP='01' MonedaP='MXN' Monto='116.00'>
        <pago10:DoctoRelacionado IdDocumento='5FB2822E-396D-4725-8521-CDC4BDD20CCF' MonedaDR='MXN' MetodoDePagoDR='PPD' NumParcialidad='1' ImpSaldoAnt='116.00' ImpPagado='116.00' ImpSaldoInsoluto='0.00'/>
      </pago10:Pago>
    </pago10:Pagos>
  </cfdi:Complemento>
</cfdi:Comprobante>";

        static string Valida(string xml, out bool ok)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            string msg = "";
            ok = new ValidaPagos10(doc, Db.Value.ConnectionString).esComprobantePagos10ValidoReglasSAT(ref msg);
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
            // Monto 115.00 falls below the 116.00 paid to the document.
            string msg = Valida(Doc.Replace("Monto='116.00'", "Monto='115.00'"), out bool ok);
            Assert.False(ok);
            Assert.Contains("CRP206 - ", msg);
        }

        // Each case breaks one rule of the valid document.
        [Theory]
        [InlineData("Monto='116.00'", "Monto='116.001'", "CRP208")]                             // Monto with more decimals than MonedaP has
        [InlineData("ImpSaldoInsoluto='0.00'", "ImpSaldoInsoluto='1.00'", "CRP226")]            // balance is not ImpSaldoAnt - ImpPagado
        [InlineData("FormaDePagoP='01'", "FormaDePagoP='03' CtaOrdenante='123'", "CRP213")]     // account not matching c_FormaPago's pattern
        [InlineData("MonedaP='MXN'", "MonedaP='USD' TipoCambioP='24'", "CRP205")]              // exchange rate outside Banxico's rate +/- the variation
        public void BrokenRuleIsReported(string from, string to, string code)
        {
            Assert.Contains(from, Doc);
            string msg = Valida(Doc.Replace(from, to), out bool ok);
            Assert.False(ok);
            Assert.Contains(code, msg);
        }

        // A document in USD paid in MXN: ImpPagado / TipoCambioDR (USD per peso) must not exceed
        // Monto. 6.82 / 0.0588 = 115.99 fits 116.00; 7.00 / 0.0588 = 119.05 does not.
        [Theory]
        [InlineData("6.82", "")]
        [InlineData("7.00", "CRP206")]
        public void PaidAmountIsConvertedToThePaymentCurrency(string paid, string code)
        {
            // ImpSaldoAnt is set to the paid amount as well, so the balance stays 0.00 and only
            // the comparison with Monto can fail.
            string doc = Doc.Replace("MonedaDR='MXN'", "MonedaDR='USD' TipoCambioDR='0.0588'")
                .Replace("ImpSaldoAnt='116.00' ImpPagado='116.00'", "ImpSaldoAnt='" + paid + "' ImpPagado='" + paid + "'");
            string msg = Valida(doc, out bool ok);
            Assert.Equal(code == "", ok);
            if (code == "") Assert.Equal("", msg); else Assert.Contains(code, msg);
        }

        // A document with TipoCambioDR needs ImpPagado (CRP235). Without it the document is paid
        // Monto x TipoCambioDR, 116.00 x 0.05 = 5.80 USD, so neither the balance nor the sum fails.
        [Fact]
        public void MissingImpPagadoIsTheMontoInTheDocumentCurrency()
        {
            // ImpPagado is removed and ImpSaldoAnt becomes 5.80, which the derived payment brings
            // to a zero balance.
            string msg = Valida(Doc.Replace("MonedaDR='MXN'", "MonedaDR='USD' TipoCambioDR='0.05'")
                .Replace("ImpSaldoAnt='116.00' ImpPagado='116.00'", "ImpSaldoAnt='5.80'"), out bool ok);
            Assert.False(ok);
            Assert.StartsWith("CRP235 - ", msg);
            // Splitting on newlines with empty entries dropped must leave exactly one message, so
            // CRP235 is reported alone.
            Assert.Single(msg.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
