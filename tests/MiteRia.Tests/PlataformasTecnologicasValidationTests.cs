/*
 * Checks the rule validator for the platform-services withholding complement by starting from one
 * valid document and making text substitutions that each break particular rules. Valida applies
 * the substitutions and runs ValidaPlataformasTecnologicas10 against a database seeded with Rows.
 * AssertBroken turns the validator's message into the set of rule codes and compares it with the
 * expected codes exactly, so one extra or missing code fails the test.
 */
using System;
using System.Xml;
using MiteRia.ValidacionesRetenciones;
using Xunit;

namespace MiteRia.Tests
{
    public class PlataformasTecnologicasValidationTests
    {
        /// <summary>
        /// The '01' periodicity is valid only through 2022 while the document's period is 2023;
        /// service type '01' has ISR rate 0.01 in 2023 and 0.02 in 2022.
        /// </summary>
        const string Rows = @"
INSERT INTO c_periodicidad_reten (c_periodicidad) VALUES ('02');
INSERT INTO c_periodicidad_reten (c_periodicidad, InicioVig, FinVig) VALUES ('01', '2019-01-01', '2022-12-31');
INSERT INTO c_formapagoserv_reten (c_formapagoserv) VALUES ('03');
INSERT INTO c_tipodeserv_reten (c_tipodeserv, tasaretenISR, ejercicio) VALUES ('01', '0.01', '2023');
INSERT INTO c_tipodeserv_reten (c_tipodeserv, tasaretenISR, ejercicio) VALUES ('01', '0.02', '2022');
";
        /// <summary>
        /// Built eagerly with the class; the fixed name means the database is dropped and rebuilt
        /// on each run.
        /// </summary>
        static readonly string Db = TestDb.Create("PlataformasTecnologicasValidation").Exec(Rows).ConnectionString;

        /// <summary>
        /// Single quotes keep the XML readable in a verbatim string, and the find/replace texts use
        /// them too because Doc converts quotes only after substitution. The amounts agree: ISR
        /// 10.00 is 1% of 1000.00, MontoTotRet 90.00 = 10.00 + 80.00, and the commission is 1000.00
        /// × 0.10 = 100.00.
        /// </summary>
        const string Spt = @"<retenciones:Retenciones xmlns:retenciones='http://www.sat.gob.mx/esquemas/retencionpago/2' xmlns:plataformasTecnologicas='http://www.sat.gob.mx/esquemas/retencionpago/1/PlataformasTecnologicas10' Version='2.0' CveRetenc='26' FechaExp='2023-02-10T10:00:00' LugarExpRetenc='06000'>
<retenciones:Emisor RfcE='EKU9003173C9' NomDenRazSocE='ESCUELA KEMPER URGATE' RegimenFiscalE='601'/>
<retenciones:Receptor NacionalidadR='Nacional'><retenciones:Nacional RfcR='URE180429TM6' NomDenRazSocR='UNIVERSIDAD ROBOTICA ESPAÑOLA' DomicilioFiscalR='65000'/></retenciones:Receptor>
<retenciones:Periodo MesIni='1' MesFin='1' Ejercicio='2023'/>
<retenciones:Totales MontoTotOperacion='1000.00' MontoTotGrav='1000.00' MontoTotExent='0.00' MontoTotRet='90.00'>
<retenciones:ImpRetenidos BaseRet='1000.00' ImpuestoRet='001' MontoRet='10.00' TipoPagoRet='01'/>
<retenciones:ImpRetenidos BaseRet='160.00' ImpuestoRet='002' MontoRet='80.00' TipoPagoRet='01'/></retenciones:Totales>
<retenciones:Complemento><plataformasTecnologicas:ServiciosPlataformasTecnologicas Version='1.0' Periodicidad='02' NumServ='1' MonTotServSIVA='1000.00' TotalIVATrasladado='160.00' TotalIVARetenido='80.00' TotalISRRetenido='10.00' DifIVAEntregadoPrestServ='80.00' MonTotalporUsoPlataforma='100.00'>
<plataformasTecnologicas:Servicios><plataformasTecnologicas:DetallesDelServicio FormaPagoServ='03' TipoDeServ='01' FechaServ='2023-01-15' PrecioServSinIVA='1000.00'>
<plataformasTecnologicas:ImpuestosTrasladadosdelServicio Base='1000.00' Impuesto='02' TipoFactor='Tasa' TasaCuota='0.160000' Importe='160.00'/>
<plataformasTecnologicas:ComisionDelServicio Base='1000.00' Porcentaje='0.10' Importe='100.00'/>
</plataformasTecnologicas:DetallesDelServicio></plataformasTecnologicas:Servicios></plataformasTecnologicas:ServiciosPlataformasTecnologicas></retenciones:Complemento>
</retenciones:Retenciones>";

        static XmlDocument Doc(string xml) { var d = new XmlDocument(); d.LoadXml(xml.Replace('\'', '"')); return d; }

        /// <summary>Runs the validator on the valid document with texts replaced ("a|b" → "c|d").</summary>
        static bool Valida(string find, string replace, out string msg)
        {
            string xml = Spt;
            // find and replace split into parallel lists, so pair i swaps every occurrence of f[i]
            // for r[i]. The find != "" guard skips the valid case, whose single empty search text
            // would make string.Replace throw.
            string[] f = find.Split('|'), r = replace.Split('|');
            for (int i = 0; i < f.Length && find != ""; i++)
            {
                // Fails at once if a search text no longer occurs, so a substitution can't
                // silently do nothing.
                Assert.Contains(f[i], xml);
                xml = xml.Replace(f[i], r[i]);
            }
            msg = null;
            return new ValidaPlataformasTecnologicas10(Doc(xml), Db).esServiciosPlataformasTecnologicasValidoReglasSAT(ref msg);
        }

        /// <summary>The document is rejected with exactly these rule codes (space-separated).</summary>
        static void AssertBroken(string find, string replace, string codes)
        {
            Assert.False(Valida(find, replace, out string msg));
            var found = new System.Collections.Generic.SortedSet<string>();
            foreach (string line in msg.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                found.Add(line.Substring(0, line.IndexOf(" - ")));
            Assert.Equal(codes, string.Join(" ", found));
        }

        [Fact]
        public void PlataformasTecnologicas10()
        {
            // The untouched document must pass with an empty message; cutting the platform total
            // from 100.00 to 90.00 is expected to raise only SPT133.
            Assert.True(Valida("", "", out string msg), msg);
            Assert.Equal("", msg);
            AssertBroken("MonTotalporUsoPlataforma='100.00'", "MonTotalporUsoPlataforma='90.00'", "SPT133");
        }

        // Keys are looked up in the withholding catalogues within their validity; the ISR rate of
        // the service type is the one of the period's year (2022 has 0.02, 2023 has 0.01).
        [Theory]
        [InlineData("Periodicidad='02'", "Periodicidad='01'", "SPT125")]
        [InlineData("FormaPagoServ='03'", "FormaPagoServ='04'", "SPT135")]
        [InlineData("TipoDeServ='01'", "TipoDeServ='02'", "SPT136")]
        [InlineData("MontoTotRet='90.00'|ImpuestoRet='001' MontoRet='10.00'|TotalISRRetenido='10.00'", "MontoTotRet='100.00'|ImpuestoRet='001' MontoRet='20.00'|TotalISRRetenido='20.00'", "SPT118")]
        public void CatalogueKeysAndRates(string find, string replace, string codes)
        {
            AssertBroken(find, replace, codes);
        }

        // Withheld amounts must agree with the totals and bases they are derived from.
        [Theory]
        [InlineData("MontoTotRet='90.00'|ImpuestoRet='002' MontoRet='80.00'|TotalIVARetenido='80.00'|DifIVAEntregadoPrestServ='80.00'", "MontoTotRet='110.00'|ImpuestoRet='002' MontoRet='100.00'|TotalIVARetenido='100.00'|DifIVAEntregadoPrestServ='60.00'", "SPT117")]
        [InlineData("MontoTotRet='90.00'", "MontoTotRet='95.00'", "SPT110")]
        [InlineData("BaseRet='1000.00'", "BaseRet='900.00'", "SPT115 SPT118")]
        [InlineData("DifIVAEntregadoPrestServ='80.00'", "DifIVAEntregadoPrestServ='160.00'", "SPT131")]
        public void WithholdingsMatchTheirBases(string find, string replace, string codes)
        {
            // Each case moves one amount away from what it derives from, e.g. MontoTotRet 95.00
            // while the two withholdings still add to 10.00 + 80.00 = 90.00.
            AssertBroken(find, replace, codes);
        }

        // A document without the complement, or with a foreign receptor lacking NumRegIdTribR, is
        // reported and the remaining checks do not throw.
        [Theory]
        [InlineData("plataformasTecnologicas:ServiciosPlataformasTecnologicas", "plataformasTecnologicas:Otro", "SPT102 SPT999")]
        [InlineData("NacionalidadR='Nacional'><retenciones:Nacional RfcR='URE180429TM6' NomDenRazSocR='UNIVERSIDAD ROBOTICA ESPAÑOLA' DomicilioFiscalR='65000'/>", "NacionalidadR='Extranjero'><retenciones:Extranjero NomDenRazSocR='UNIVERSIDAD'/>", "SPT104 SPT132")]
        public void MissingNodesAreReported(string find, string replace, string codes)
        {
            // Renaming the complement element removes it for the validator, and the Extranjero
            // receptor has no NumRegIdTribR; reaching the code comparison also shows the validator
            // returned instead of throwing.
            AssertBroken(find, replace, codes);
        }
    }
}
