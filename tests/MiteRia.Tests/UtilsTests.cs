/*
 * Tests helpers from MiteRia.Utils: certificate checks and PFX conversion through the bundled
 * openssl.exe, QR images holding verification URLs, and compression of documents sent for
 * stamping. The certificate set is generated lazily once and shared by the certificate tests. The
 * QR test reads each PNG back with ZXing and compares the encoded text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using MiteRia.Utils;
using Xunit;
using ZXing;

namespace MiteRia.Tests
{
    public class UtilsTests
    {
        /// <summary>
        /// Both certificate helpers take this path, which sits under SAT/Openssl in the test output
        /// folder.
        /// </summary>
        static readonly string Openssl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SAT", "Openssl", "openssl.exe");
        /// <summary>
        /// Lazy defers generating certificates until a test needs them, then reuses the same set.
        /// </summary>
        static readonly Lazy<TestCerts> Certs = new Lazy<TestCerts>(() => TestCerts.Create());

        [Fact]
        public void EsCertificadoValido_AcceptsAMatchingSetAndReportsEachFault()
        {
            var t = Certs.Value;
            string msg = "";
            // A matching cer, key, password, RFC and current date returns true and leaves msg
            // empty.
            Assert.True(UtilsCerts.EsCertificadoValido(t.Cer, t.Key, t.Password, t.Rfc, DateTime.Now, Openssl, ref msg), msg);
            Assert.Equal("", msg);

            Assert.False(UtilsCerts.EsCertificadoValido(t.Cer, t.Key, "otra", t.Rfc, DateTime.Now, Openssl, ref msg));
            Assert.Contains("La contraseña es incorrecta para el archivo .key", msg);

            // A second generated set supplies a key that does not belong to t.Cer; the check must
            // report the mismatch and must not report a password error.
            var other = TestCerts.Create();
            File.Copy(other.Key, Path.Combine(t.Dir, "other.key"), true);
            Assert.False(UtilsCerts.EsCertificadoValido(t.Cer, Path.Combine(t.Dir, "other.key"), t.Password, t.Rfc, DateTime.Now, Openssl, ref msg));
            Assert.Contains("El certificado no corresponde a la llave", msg);
            Assert.DoesNotContain("contraseña", msg);

            // A date before the certificate's validity fails with only the validity message,
            // preceded by a newline.
            Assert.False(UtilsCerts.EsCertificadoValido(t.Cer, t.Key, t.Password, t.Rfc, new DateTime(2000, 1, 1), Openssl, ref msg));
            Assert.Equal(Environment.NewLine + "El certificado no es vigente con respecto a la fecha y hora del comprobante", msg);

            // A different RFC reports both the expected RFC and the one the certificate belongs
            // to.
            Assert.False(UtilsCerts.EsCertificadoValido(t.Cer, t.Key, t.Password, "XAXX010101000", DateTime.Now, Openssl, ref msg));
            Assert.Equal("Certificado no pertenece al contribuyente <XAXX010101000> (Pertenece a <" + t.Rfc + ">)", msg);
        }

        [Fact]
        public void ConvierteCertificadoAPFX_WritesAPfxThatOpensWithThePassword()
        {
            var t = Certs.Value;
            string pwd = t.Password, msg = "";
            string pfx = Path.Combine(t.Dir, "csd.pfx");
            // pwd is passed by ref, and the PFX is opened with whatever value it holds afterwards.
            Assert.True(UtilsCerts.convierteCertificadoAPFX(t.Cer, t.Key, ref pwd, pfx, ref msg, Openssl), msg);
            var cert = new X509Certificate2(pfx, pwd, X509KeyStorageFlags.Exportable);
            Assert.True(cert.HasPrivateKey);
            // An equal thumbprint shows that the PFX holds the certificate from t.Cer.
            Assert.Equal(new X509Certificate2(t.Cer).Thumbprint, cert.Thumbprint);
        }

        /// <summary>
        /// Checks the four PNG signature bytes, then decodes the image with ZXing and returns the
        /// encoded text.
        /// </summary>
        static string Decode(byte[] png)
        {
            Assert.NotNull(png);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, new[] { png[0], png[1], png[2], png[3] });
            using (var bmp = new Bitmap(new MemoryStream(png)))
                return new BarcodeReader().Decode(bmp).Text;
        }

        [Fact]
        public void Cbb_EncodesTheVerificationUrl()
        {
            string sello = "AbCdEfGh12345678";
            // fe carries the last eight characters of the seal, and tt the total padded to 18
            // integer and 6 decimal digits: 1234.5 becomes 000000000000001234.500000.
            Assert.Equal("https://verificacfdi.facturaelectronica.sat.gob.mx/default.aspx?&id=5FB2822E-396D-4725-8521-CDC4BDD20CCF&re=EKU9003173C9&rr=XAXX010101000&tt=000000000000001234.500000&fe=12345678",
                Decode(Cbb.formaCBBParaCfdi_33("EKU9003173C9", "XAXX010101000", 1234.5m, "5FB2822E-396D-4725-8521-CDC4BDD20CCF", sello)));
            // The retention variant takes the receptor key name and its value as arguments, so
            // nr=ABC123 stands where the CFDI URL has rr.
            Assert.Equal("https://prodretencionverificacion.clouda.sat.gob.mx/?&id=5FB2822E-396D-4725-8521-CDC4BDD20CCF&re=EKU9003173C9&nr=ABC123&tt=000000000000000010.000000&fe=12345678",
                Decode(Cbb.formaCBBParaRetenciones10("EKU9003173C9", "nr", "ABC123", 10m, "5FB2822E-396D-4725-8521-CDC4BDD20CCF", sello)));
            // With a seven-character seal and an id of x, the call returns null instead of an
            // image.
            Assert.Null(Cbb.formaCBBParaCfdi_33("EKU9003173C9", "XAXX010101000", 1m, "x", "1234567"));
        }

        [Fact]
        public void Compresion_RoundTripsTheDocument()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><cfdi:Comprobante xmlns:cfdi=\"http://www.sat.gob.mx/cfd/4\" Version=\"4.0\" Total=\"100.00\"><cfdi:Emisor Rfc=\"EKU9003173C9\" Nombre=\"Señal\"/></cfdi:Comprobante>");
            string msg = "";
            // Compressing and then decompressing must reproduce the exact OuterXml, including the
            // non-ASCII "Señal".
            var back = Compresion.DescomprimeArchivoRespuestaTimbrado(Compresion.ComprimeCfdiATimbrar(doc), ref msg);
            Assert.Equal("", msg);
            Assert.Equal(doc.OuterXml, back.OuterXml);
            // Empty input returns null with a fixed message; bytes that are not compressed data
            // return null with a message that starts with the decompression error text.
            Assert.Null(Compresion.DescomprimeArchivoRespuestaTimbrado(new byte[0], ref msg));
            Assert.Equal("La Respuesta de Timbrado es nula o vacía.", msg);
            Assert.Null(Compresion.DescomprimeArchivoRespuestaTimbrado(System.Text.Encoding.UTF8.GetBytes("Servicio no disponible"), ref msg));
            Assert.StartsWith("Error al descomprimir la respuesta de timbrado: ", msg);
        }
    }
}
