/*
 * Checks the two Nómina 1.2 validators: ValidaNomina12 for payroll under CFDI 3.2 and 3.3, and
 * ValidaNomina12RevC under CFDI 4.0. Nomina builds one payroll document in the chosen version and
 * lets a test vary the seniority, the start of employment and the bank account. NominaDb seeds the
 * catalogue rows once for the whole class. Valida runs the validator chosen by the flag and
 * returns its message: empty on success, or starting with the rule's code and " - ". The CLABE
 * test calls the control-digit check on its own, without a full validation.
 */
using System.Xml;
using MiteRia.Validaciones;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>Catalogue rows the Nómina 1.2 documents below need.</summary>
    public sealed class NominaDb
    {
        public readonly string Cn;

        public NominaDb()
        {
            var db = TestDb.Create("nomina12");
            // The column list is opened inside each table string and closed by the concatenation;
            // the 01 row matches the receptor's TipoContrato, TipoJornada and RiesgoPuesto.
            foreach (string t in new[] { "c_tipocontrato (c_TipoContrato", "c_tipojornada (tipojornada", "c_riesgopuesto (c_RiesgoPuesto" })
                db.Exec("INSERT INTO " + t + ") VALUES (?)", "01");
            db.Exec("INSERT INTO c_tiporegimen (c_TipoRegimen) VALUES (?)", "02");
            db.Exec("INSERT INTO c_periodicidadpago (c_PeriodicidadPago) VALUES (?)", "04");
            db.Exec("INSERT INTO c_tipopercepcion (c_TipoPercepcion) VALUES (?)", "001");
            db.Exec("INSERT INTO c_tipodeduccion (c_TipoDeduccion) VALUES (?)", "002");
            db.Exec("INSERT INTO c_tipootropago (c_TipoOtroPago) VALUES (?)", "002");
            // JAL is the receptor's ClaveEntFed and goes into both the unprefixed and the 40_
            // table.
            db.Exec("INSERT INTO c_estado (Estado, Pais) VALUES (?, ?)", "JAL", "MEX");
            db.Exec("INSERT INTO 40_c_estado (estado, pais) VALUES (?, ?)", "JAL", "MEX");
            Cn = db.ConnectionString;
        }
    }

    public class ValidaNominaTests : IClassFixture<NominaDb>
    {
        private readonly string cn;
        public ValidaNominaTests(NominaDb db) { cn = db.Cn; }

        // A payroll CFDI 3.2, 3.3 (revB rules) or 4.0 (rev C) for one employee: 1000 of salary, 100
        // of ISR withheld, a zero employment subsidy, seniority from 2020-01-01 to 2023-05-15.
        private static XmlDocument Nomina(string version, string antiguedad = "P3Y4M15D", string inicio = "2020-01-01", string clabe = "002010077777777771")
        {
            // The 3.2 header uses lower-case attribute names, tipoDeComprobante egreso and a
            // RegimenFiscal child element. 3.3 and 4.0 share one header with TipoDeComprobante N,
            // differing in namespace, FormaPago 99 (3.3 only), Exportacion, the receptor's
            // attributes and ObjetoImp. In every version Total 900.00 = SubTotal 1000.00 -
            // Descuento 100.00.
            string cfdi = version == "3.2"
? "<cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" version=\"3.2\" fecha=\"2023-05-15T10:00:00\" subTotal=\"1000.00\" descuento=\"100.00\" Moneda=\"MXN\" total=\"900.00\" tipoDeComprobante=\"egreso\" metodoDePago=\"NA\" formaDePago=\"En una sola exhibición\" LugarExpedicion=\"44100\" noCertificado=\"30001000000500003416\" {0}>" +
  " <cfdi:Emisor rfc=\"EKU9003173C9\" nombre=\"EMPRESA DEMO\"><cfdi:RegimenFiscal Regimen=\"601\"/></cfdi:Emisor>" +
  " <cfdi:Receptor rfc=\"XOJI740919U48\" nombre=\"JUAN PEREZ\"/>" +
  " <cfdi:Conceptos><cfdi:Concepto cantidad=\"1\" unidad=\"ACT\" descripcion=\"Pago de nómina\" valorUnitario=\"1000.00\" importe=\"1000.00\"/></cfdi:Conceptos>" +
  " <cfdi:Impuestos/>"
: "<cfdi:Comprobante " + (version == "4.0"
    ? "xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" Version=\"4.0\" Exportacion=\"01\""
    : "xmlns:cfdi=\"http://www.sat.gob.mx/cfd/3\" Version=\"3.3\" FormaPago=\"99\"") +
  " Fecha=\"2023-05-15T10:00:00\" SubTotal=\"1000.00\" Descuento=\"100.00\" Moneda=\"MXN\" Total=\"900.00\" TipoDeComprobante=\"N\" MetodoPago=\"PUE\" LugarExpedicion=\"44100\" NoCertificado=\"30001000000500003416\" {0}>" +
  " <cfdi:Emisor Rfc=\"EKU9003173C9\" Nombre=\"EMPRESA DEMO\" RegimenFiscal=\"601\"/>" +
  " <cfdi:Receptor Rfc=\"XOJI740919U48\" Nombre=\"JUAN PEREZ\" " + (version == "4.0" ? "DomicilioFiscalReceptor=\"44100\" RegimenFiscalReceptor=\"605\" UsoCFDI=\"CN01\"" : "UsoCFDI=\"P01\"") + "/>" +
  " <cfdi:Conceptos><cfdi:Concepto ClaveProdServ=\"84111505\" Cantidad=\"1\" ClaveUnidad=\"ACT\" Descripcion=\"Pago de nómina\" ValorUnitario=\"1000.00\" Importe=\"1000.00\" Descuento=\"100.00\"" + (version == "4.0" ? " ObjetoImp=\"01\"" : "") + "/></cfdi:Conceptos>";
            var xml = new XmlDocument();
            // Only the header goes through string.Format, which fills {0} with the nomina12
            // namespace declaration, so any brace added to the header must be doubled; the
            // complement is appended as is. Its totals: 800.00 taxed + 200.00 exempt = 1000.00 of
            // perceptions, 100.00 of ISR as the deduction, and 0.00 of other payments.
            xml.LoadXml(string.Format(cfdi, "xmlns:nomina12=\"http://www.sat.gob.mx/nomina12\"") +
" <cfdi:Complemento>" +
"  <nomina12:Nomina Version=\"1.2\" TipoNomina=\"O\" FechaPago=\"2023-05-15\" FechaInicialPago=\"2023-05-01\" FechaFinalPago=\"2023-05-15\" NumDiasPagados=\"15\" TotalPercepciones=\"1000.00\" TotalDeducciones=\"100.00\" TotalOtrosPagos=\"0.00\">" +
"   <nomina12:Emisor RegistroPatronal=\"B5510768108\"/>" +
"   <nomina12:Receptor Curp=\"XOJI740919HJCXXX01\" NumSeguridadSocial=\"12345678901\" FechaInicioRelLaboral=\"" + inicio + "\" Antigüedad=\"" + antiguedad + "\" TipoContrato=\"01\" TipoJornada=\"01\" TipoRegimen=\"02\" NumEmpleado=\"1\" RiesgoPuesto=\"01\" PeriodicidadPago=\"04\" CuentaBancaria=\"" + clabe + "\" SalarioDiarioIntegrado=\"70.00\" ClaveEntFed=\"JAL\"/>" +
"   <nomina12:Percepciones TotalSueldos=\"1000.00\" TotalGravado=\"800.00\" TotalExento=\"200.00\"><nomina12:Percepcion TipoPercepcion=\"001\" Clave=\"001\" Concepto=\"Sueldo\" ImporteGravado=\"800.00\" ImporteExento=\"200.00\"/></nomina12:Percepciones>" +
"   <nomina12:Deducciones TotalImpuestosRetenidos=\"100.00\"><nomina12:Deduccion TipoDeduccion=\"002\" Clave=\"002\" Concepto=\"ISR\" Importe=\"100.00\"/></nomina12:Deducciones>" +
"   <nomina12:OtrosPagos><nomina12:OtroPago TipoOtroPago=\"002\" Clave=\"002\" Concepto=\"Subsidio\" Importe=\"0.00\"><nomina12:SubsidioAlEmpleo SubsidioCausado=\"0.00\"/></nomina12:OtroPago></nomina12:OtrosPagos>" +
"  </nomina12:Nomina>" +
" </cfdi:Complemento>" +
"</cfdi:Comprobante>");
            return xml;
        }

        private string Valida(bool cfdi40, XmlDocument xml, out bool ok)
        {
            string msg = null;
            // The flag selects rev C for CFDI 4.0; 3.2 and 3.3 both go to ValidaNomina12.
            ok = cfdi40 ? new ValidaNomina12RevC(xml, cn).esComprobanteNominaValidoReglasSAT(ref msg)
                        : new ValidaNomina12(xml, cn).esComprobanteNominaValidoReglasSAT(ref msg);
            return msg;
        }

        [Fact]
        public void Nomina12_Cfdi33()
        {
            Assert.Equal("", Valida(false, Nomina("3.3"), out bool ok));
            Assert.True(ok);
            // The last CLABE digit goes from 1 to 2, which breaks the control digit; NOM184 is
            // expected as the first message.
            string msg = Valida(false, Nomina("3.3", clabe: "002010077777777772"), out ok);
            Assert.False(ok);
            Assert.StartsWith("NOM184 - ", msg);
        }

        // A CFDI 3.2 is told by its lower-case "version" and dated by "fecha".
        [Fact]
        public void Nomina12_Cfdi32()
        {
            Assert.Equal("", Valida(false, Nomina("3.2"), out bool ok));
            Assert.True(ok);
        }

        [Fact]
        public void Nomina12RevC_Cfdi40()
        {
            Assert.Equal("", Valida(true, Nomina("4.0"), out bool ok));
            Assert.True(ok);
            // One day short of the exact 3Y4M15D.
            string msg = Valida(true, Nomina("4.0", antiguedad: "P3Y4M14D"), out ok);
            Assert.False(ok);
            Assert.StartsWith("NOM55 - ", msg);
        }

        // Seniority 2020-01-01 .. 2023-05-15 is 1231 days counted inclusively: at most 175 whole
        // weeks, or exactly 3 years, 4 months and 15 days; the day count borrows the length of the
        // month before the end when the start day is later (2020-01-31 .. 2023-05-15: 3Y3M15D).
        [Theory]
        [InlineData(false, "2020-01-01", "P175W", null)]
        [InlineData(false, "2020-01-01", "P176W", "NOM174")]
        [InlineData(false, "2020-01-31", "P3Y3M15D", null)]
        [InlineData(false, "2020-01-01", "P3Y4M16D", "NOM175")]
        [InlineData(false, "2020-01-01", "175W", "NOM225")]
        [InlineData(true, "2020-01-01", "P175W", null)]
        [InlineData(true, "2020-01-01", "P176W", "NOM54")]
        [InlineData(true, "2020-01-31", "P3Y3M15D", null)]
        [InlineData(true, "2020-01-01", "P3Y4M", "NOM109")]
        public void Antiguedad_forms(bool cfdi40, string inicio, string antiguedad, string code)
        {
            // 175 x 7 = 1225 days fits within 1231, but 176 x 7 = 1232 does not. From 2020-01-31
            // the whole months end in April, and the days are 30 - 31 + 15 + 1 = 15, the + 1
            // counting both ends. The last rows drop the leading P (NOM225) or the day part
            // (NOM109).
            string msg = Valida(cfdi40, Nomina(cfdi40 ? "4.0" : "3.3", antiguedad, inicio), out bool ok);
            if (code == null) Assert.Equal("", msg);
            else Assert.StartsWith(code + " - ", msg);
            Assert.Equal(code == null, ok);
        }

        // Weights 3,7,1 over the first 17 digits, each product mod 10; the control digit is
        // (10 - sum mod 10) mod 10, so a sum ending in 0 gives 0, not 10.
        [Theory]
        [InlineData("002010077777777771", true)]
        [InlineData("002010077777777772", false)]
        [InlineData("000000000000000000", true)]
        public void Clabe_control_digit(string clabe, bool expected)
        {
            // For 002010077777777771 the products mod 10 sum to 69, and (10 - 9) mod 10 = 1 is the
            // 18th digit. Eighteen zeros sum to 0 and need control digit 0. Both validators must
            // agree on every case.
            Assert.Equal(expected, new ValidaNomina12(Nomina("3.3"), "Server=127.0.0.1").esDigitoControlCorrectoParaClabe(clabe));
            Assert.Equal(expected, new ValidaNomina12RevC(Nomina("4.0"), "Server=127.0.0.1").esDigitoControlCorrectoParaClabe(clabe));
        }
    }
}
