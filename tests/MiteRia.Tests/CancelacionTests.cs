using System;
using System.IO;
using System.Linq;
using System.Xml;
using MiteRia.Returns;
using MiteRia.Timbrar;
using MiteRia.Utils;
using MiteRia.Version3_3;
using Xunit;
using Cancelador = MiteRia.Cancelacion.Cancelacion;

namespace MiteRia.Tests
{
    /// <summary>Cancelling through Cancelacion.cancela against the stand-in.</summary>
    [Collection("Bralador")]
    public class CancelacionTests : IClassFixture<CancelacionTests.Certificados>
    {
        public sealed class Certificados
        {
            /// <summary>
            /// Otro gets an explicit RFC. The 203 expectation below needs it to differ from
            /// Emisor's RFC.
            /// </summary>
            public readonly TestCerts Emisor = TestCerts.Create(), Otro = TestCerts.Create("XIA190128J61");
        }

        const Definiciones.TipoTimbrado Tipo = Definiciones.TipoTimbrado.Pruebas;
        const string U = StandInBralador.Usuario, P = StandInBralador.Password;
        readonly Certificados certs;

        public CancelacionTests(Certificados c) { certs = c; }

        const string Cfdi40 = @"<cfdi:Comprobante xmlns:cfdi=""http://www.sat.gob.mx/cfd/4"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://www.sat.gob.mx/cfd/4 http://www.sat.gob.mx/sitio_internet/cfd/4/cfdv40.xsd"" Version=""4.0"" Serie=""C"" Folio=""{F}"" Fecha=""{D}"" Sello="""" FormaPago=""01"" NoCertificado="""" Certificado="""" SubTotal=""100.00"" Moneda=""MXN"" Total=""100.00"" TipoDeComprobante=""I"" Exportacion=""01"" MetodoPago=""PUE"" LugarExpedicion=""64000"">
  <cfdi:Emisor Rfc=""{R}"" Nombre=""EMPRESA DEMO"" RegimenFiscal=""601"" />
  <cfdi:Receptor Rfc=""XAXX010101000"" Nombre=""PUBLICO EN GENERAL"" DomicilioFiscalReceptor=""64000"" RegimenFiscalReceptor=""616"" UsoCFDI=""S01"" />
  <cfdi:Conceptos>
    <cfdi:Concepto ClaveProdServ=""01010101"" Cantidad=""1"" ClaveUnidad=""H87"" Descripcion=""Producto"" ValorUnitario=""100.00"" Importe=""100.00"" ObjetoImp=""01"" />
  </cfdi:Conceptos>
</cfdi:Comprobante>";

        /// <summary>Seals and stamps a new CFDI 4.0 of the certificate's RFC; returns its UUID.</summary>
        static string Timbra(TestCerts c)
        {
            var doc = new XmlDocument();
            // A folio taken from a new GUID makes every generated document differ from the ones
            // before it, so no call repeats an earlier document.
            doc.LoadXml(Cfdi40.Replace("{F}", Guid.NewGuid().ToString("N").Substring(0, 20)).Replace("{R}", c.Rfc)
                .Replace("{D}", DateTime.Now.AddSeconds(1).ToString("yyyy-MM-dd'T'HH:mm:ss")));
            var modelo = new Comprobante();
            ReturnXML s = UtilsXml.sellaComprobante40(doc, c.Cer, c.Key, c.Password, false, false, ref modelo);
            Assert.True(s.EstaSellado, s.CodigoError + " " + s.ErrorDetalle);
            string msg = "";
            ReturnTimbre rt = new TimbraBralador().TimbraCfdi(Tipo, s.XML, U, P, "C", "EQ1", ref msg);
            Assert.True(rt.IsTimbrado, rt.CodigoError + " " + rt.ErrorDetalle);
            return rt.Timbre.UUID;
        }

        /// <summary>
        /// Emisor's RFC, certificate, key and key password are always used; only the service
        /// password can be changed, to test the authentication fault.
        /// </summary>
        ReturnCancelacion Cancela(string[] uuids, string password = P)
        {
            TestCerts c = certs.Emisor;
            string msg = "";
            return new Cancelador().cancela(ref msg, uuids, U, password, c.Rfc, c.Cer, c.Key, c.Password, Tipo);
        }

        [Fact]
        public void Cancela_GivesEachUuidTheStatusOfWhatTheServiceStamped()
        {
            string propio = Timbra(certs.Emisor), ajeno = Timbra(certs.Otro), desconocido = Guid.NewGuid().ToString().ToUpper();
            // Taken after both stamps, with one second of slack on each side of the range checked
            // for the acknowledgement date.
            DateTime antes = DateTime.Now.AddSeconds(-1);

            ReturnCancelacion r = Cancela(new[] { propio, ajeno, desconocido });

            Assert.True(r.IsCancelado, r.CodigoError + " " + r.ErrorDetalle);
            Assert.Equal(certs.Emisor.Rfc, r.AcuseBE.Rfc);
            Assert.InRange(r.AcuseBE.Fecha, antes, DateTime.Now.AddSeconds(1));
            Assert.False(string.IsNullOrEmpty(r.AcuseBE.Sello));
            // The details come back in the order the UUIDs were sent. The Emisor's own stamp is
            // cancelled (201), Otro's stamp belongs to another issuer (203), and the random UUID
            // was never stamped (205).
            Assert.Equal(new[] { propio + " 201 CANCELADO", ajeno + " 203 UUID NO CORRESPONDE A EMISOR", desconocido + " 205 UUID NO EXISTE" },
                r.AcuseBE.AcuseDetalle.Select(d => d.UUID + " " + d.Status + " " + d.Mensaje));

            // Cancelling the same UUID again must report it as cancelled before (202), not cancel
            // it a second time.
            ReturnCancelacion otra = Cancela(new[] { propio });
            Assert.True(otra.IsCancelado, otra.CodigoError + " " + otra.ErrorDetalle);
            Assert.Equal("202 PREVIAMENTE CANCELADO", otra.AcuseBE.AcuseDetalle.Single().Status + " " + otra.AcuseBE.AcuseDetalle.Single().Mensaje);
        }

        [Fact]
        public void Cancela_ReportsTheServiceFault()
        {
            // A wrong service password makes cancela return a result carrying the service's 403
            // code instead of throwing. The expected detail holds the message twice, joined by " |
            // ".
            ReturnCancelacion r = Cancela(new[] { Guid.NewGuid().ToString() }, "otra");
            Assert.False(r.IsCancelado);
            Assert.Equal("403", r.CodigoError);
            Assert.Equal("Usuario o contraseña incorrectos | Usuario o contraseña incorrectos", r.ErrorDetalle);
        }

        [Theory]
        [InlineData("cer")]
        [InlineData("key")]
        public void Cancela_ThrowsForACertificateOrKeyWithTheWrongExtension(string cual)
        {
            TestCerts c = certs.Emisor;
            // The copy exists but has a .txt extension. cancela must still refuse it with the "no
            // existe" message, before anything reaches the service.
            string copia = Path.Combine(c.Dir, "copia-" + cual + ".txt");
            File.Copy(cual == "cer" ? c.Cer : c.Key, copia, true);
            string msg = "";
            var e = Assert.Throws<Exception>(() => new Cancelador().cancela(ref msg, new[] { Guid.NewGuid().ToString() }, U, P, c.Rfc,
                cual == "cer" ? copia : c.Cer, cual == "key" ? copia : c.Key, c.Password, Tipo));
            Assert.Equal("El certificado o la llave del certificado no existe, imposible cancelar", e.Message);
        }

        [Fact]
        public void Cancela_ThrowsForAWrongKeyPassword()
        {
            TestCerts c = certs.Emisor;
            string msg = "";
            // A wrong key password must throw. The message must carry text after its fixed prefix,
            // so the cause of the failure is reported.
            var e = Assert.Throws<Exception>(() => new Cancelador().cancela(ref msg, new[] { Guid.NewGuid().ToString() }, U, P, c.Rfc, c.Cer, c.Key, "mala", Tipo));
            Assert.StartsWith("Certificados inválidos: ", e.Message);
            Assert.True(e.Message.Length > "Certificados inválidos: ".Length);
        }
    }
}
