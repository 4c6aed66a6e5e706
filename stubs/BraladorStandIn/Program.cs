// Stand-in for the BRALADOR stamping service (the SOAP contracts of src/MiteRia/srvBraladorTimbrador
// and src/MiteRia/srvBraladorTimbradorRetenciones), which cannot be had. A console program that
// hosts both contracts with WCF's ServiceHost over plain HTTP, sharing the library's contract and
// message classes:
//   <base>BRALADOR     CFDI contract: getCFDI, getCFDISign, getCFDIProcesa, getXMLProceso, getXML,
//                      cancelaCFDI
//   <base>RETENCIONES  withholding contract: getRetencion, getTimbrePorHash
// (the clients take the base from MITERIA_BRALADOR_URL and add these paths). It stamps for real:
// unzips the document, checks its seal (getCFDISign: seals it with the certificate and key of its
// SectorPrimarioBRALADOR addenda), adds a TimbreFiscalDigital 1.1 (new UUID, date, the document's
// seal, a SelloSAT signed with a stand-in certificate over the stamp's original string), zips the
// answer and remembers every stamp (Almacen.cs). A document stamped twice gets fault 307.
// cancelaCFDI answers SAT's acknowledgement with a status per UUID from those stamps. Every
// call checks the user and password it was started with. Other operations answer a fault.
// Start:  MONO_IOMAP=all mono BraladorStandIn.exe http://127.0.0.1:<port>/ <user> <password>
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using MiteRia.Utils;
using Cfdi = MiteRia.srvBraladorTimbrador;
using Ret = MiteRia.srvBraladorTimbradorRetenciones;

namespace BraladorStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("uso: BraladorStandIn.exe http://127.0.0.1:<puerto>/ <usuario> <password>");
                return 2;
            }
            var host = new ServiceHost(new Servicio(args[1], args[2]), new Uri(args[0]));
            // One binding each: under Mono a binding shared by two endpoints leaves the second one
            // unanswered.
            host.AddServiceEndpoint(typeof(Cfdi.BRALADOR), Binding(), "BRALADOR");
            host.AddServiceEndpoint(typeof(Ret.BRALADOR), Binding(), "RETENCIONES");
            host.Open();
            Console.WriteLine("BraladorStandIn escuchando en " + args[0]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        static BasicHttpBinding Binding()
        {
            var binding = new BasicHttpBinding { MaxReceivedMessageSize = 16 << 20 };
            binding.ReaderQuotas.MaxStringContentLength = 16 << 20;
            binding.ReaderQuotas.MaxArrayLength = 16 << 20;
            return binding;
        }
    }

    /// <summary>A refusal; each operation turns it into its contract's BraladorException fault.</summary>
    public sealed class Rechazo : Exception
    {
        public readonly string Codigo;
        public readonly byte[] Xml;
        public Rechazo(string codigo, string error, byte[] xml = null) : base(error) { Codigo = codigo; Xml = xml; }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public sealed class Servicio : Cfdi.BRALADOR, Ret.BRALADOR
    {
        const string NsTfd = "http://www.sat.gob.mx/TimbreFiscalDigital";
        const string NsXsi = "http://www.w3.org/2001/XMLSchema-instance";
        const string RfcProvCertif = "AAA010101AAA";
        public const string EnProceso = "Cfdi en proceso de validacion, verificar mas tarde";

        readonly string usuario, password;
        public readonly Almacen Almacen = new Almacen();
        readonly X509Certificate2 certSat;
        readonly string noCertificadoSat;

        public Servicio(string usuario, string password)
        {
            this.usuario = usuario;
            this.password = password;
            // The stand-in certificate that signs SelloSAT: self-signed, made once per start.
            string dir = Directorio();
            noCertificadoSat = "30001000000" + new Random().Next(100000000, 999999999);
            string serie = "0x";
            foreach (char c in noCertificadoSat) serie += ((int)c).ToString("x2");
            Openssl("req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 3650 -subj /CN=SAT-STAND-IN -set_serial " + serie, dir, null);
            certSat = Pfx(dir);
        }

        // ---- CFDI contract ----

        public Cfdi.getCFDIResponse getCFDI(Cfdi.getCFDIRequest r)
        {
            return EnCfdi(r.usuario, r.password, () => new Cfdi.getCFDIResponse(Timbra(r.archivo, "CFDI", false).Respuesta));
        }

        public Cfdi.getCFDISignResponse getCFDISign(Cfdi.getCFDISignRequest r)
        {
            return EnCfdi(r.usuario, r.password, () => new Cfdi.getCFDISignResponse(Timbra(r.archivo, "CFDI", true).Respuesta));
        }

        public Cfdi.getCFDIProcesaResponse getCFDIProcesa(Cfdi.getCFDIProcesaRequest r)
        {
            return EnCfdi(r.usuario, r.password, () => new Cfdi.getCFDIProcesaResponse(new[] { EnProceso, Almacen.Deposita(Timbra(r.archivo, "CFDI", false)).ToString() }));
        }

        public Cfdi.getXMLProcesoResponse getXMLProceso(Cfdi.getXMLProcesoRequest r)
        {
            return EnCfdi(r.usuario, r.password, () =>
            {
                Timbrado t = Almacen.PorPeticion(r.idPeticion);
                if (t == null) throw new Rechazo("404", "No existe la petición " + r.idPeticion);
                // One document, one folio.
                return new Cfdi.getXMLProcesoResponse(new[] { t.Timbre, "1" });
            });
        }

        public Cfdi.getXMLResponse getXML(Cfdi.getXMLRequest r)
        {
            return EnCfdi(r.usuario, r.password, () => new Cfdi.getXMLResponse(Almacen.PorHash("CFDI", r.hash)?.Timbre));
        }

        public Cfdi.cancelaCFDIResponse cancelaCFDI(Cfdi.cancelaCFDIRequest r)
        {
            return EnCfdi(r.usuario, r.password, () => new Cfdi.cancelaCFDIResponse(Cancela(r.rfcEmisor, r.pfx, r.passwordPfx, r.uuids)));
        }
        Cfdi.cancelaCFDISectorPrimarioResponse Cfdi.BRALADOR.cancelaCFDISectorPrimario(Cfdi.cancelaCFDISectorPrimarioRequest r) { throw Falla(NoDisponible("cancelaCFDISectorPrimario")); }
        Cfdi.cancelaCFDISignatureResponse Cfdi.BRALADOR.cancelaCFDISignature(Cfdi.cancelaCFDISignatureRequest r) { throw Falla(NoDisponible("cancelaCFDISignature")); }
        Cfdi.getTimbreCFDIResponse Cfdi.BRALADOR.getTimbreCFDI(Cfdi.getTimbreCFDIRequest r) { throw Falla(NoDisponible("getTimbreCFDI")); }
        Cfdi.CambiaPasswordResponse Cfdi.BRALADOR.CambiaPassword(Cfdi.CambiaPasswordRequest r) { throw Falla(NoDisponible("CambiaPassword")); }

        // ---- withholding contract ----

        public Ret.getRetencionResponse getRetencion(Ret.getRetencionRequest r)
        {
            return EnRetencion(r.usuario, r.password, () => new Ret.getRetencionResponse(Timbra(r.archivo, "RETENCIONES", false).Respuesta));
        }

        public Ret.getTimbrePorHashResponse getTimbrePorHash(Ret.getTimbrePorHashRequest r)
        {
            return EnRetencion(r.usuario, r.password, () => new Ret.getTimbrePorHashResponse(Almacen.PorHash("RETENCIONES", r.hash)?.Timbre));
        }

        Ret.cancelaRetencionResponse Ret.BRALADOR.cancelaRetencion(Ret.cancelaRetencionRequest r) { throw FallaRet(NoDisponible("cancelaRetencion")); }
        Ret.getTimbreRetencionesResponse Ret.BRALADOR.getTimbreRetenciones(Ret.getTimbreRetencionesRequest r) { throw FallaRet(NoDisponible("getTimbreRetenciones")); }
        Ret.getCancelacionPorSeguimientoResponse Ret.BRALADOR.getCancelacionPorSeguimiento(Ret.getCancelacionPorSeguimientoRequest r) { throw FallaRet(NoDisponible("getCancelacionPorSeguimiento")); }

        // ---- faults ----

        static Rechazo NoDisponible(string op) { return new Rechazo("501", "Operación no disponible en el sustituto: " + op); }

        void Autentica(string u, string p)
        {
            if (u != usuario || p != password) throw new Rechazo("403", "Usuario o contraseña incorrectos");
        }

        T EnCfdi<T>(string u, string p, Func<T> op)
        {
            try { Autentica(u, p); return op(); }
            catch (Rechazo r) { throw Falla(r); }
        }

        T EnRetencion<T>(string u, string p, Func<T> op)
        {
            try { Autentica(u, p); return op(); }
            catch (Rechazo r) { throw FallaRet(r); }
        }

        static FaultException Falla(Rechazo r)
        {
            return new FaultException<Cfdi.BraladorException>(new Cfdi.BraladorException { codigo = r.Codigo, error = r.Message, message = r.Message, xml = r.Xml }, r.Message);
        }

        static FaultException FallaRet(Rechazo r)
        {
            return new FaultException<Ret.BraladorException>(new Ret.BraladorException { codigo = r.Codigo, error = r.Message, message = r.Message }, r.Message);
        }

        // ---- stamping ----

        /// <summary>
        /// Unzips, checks (or, for getCFDISign, makes) the seal, stamps, zips and remembers. A
        /// document whose original string was stamped before gets fault 307 with the earlier answer.
        /// </summary>
        Timbrado Timbra(byte[] archivo, string contrato, bool sella)
        {
            XmlDocument doc = Descomprime(archivo);
            XmlElement raiz = doc.DocumentElement;
            string xslt, attCert, rfcEmisor;
            bool sha1 = false;
            switch (contrato + " " + raiz.NamespaceURI)
            {
                case "CFDI http://www.sat.gob.mx/cfd/3": xslt = @"SAT\Xslt\cadenaoriginal_3_3.xslt"; attCert = "Certificado"; rfcEmisor = Hijo(raiz, "Emisor")?.GetAttribute("Rfc"); break;
                case "CFDI http://www.sat.gob.mx/cfd/4": xslt = @"SAT\Xslt\cadenaoriginal_4_0.xslt"; attCert = "Certificado"; rfcEmisor = Hijo(raiz, "Emisor")?.GetAttribute("Rfc"); break;
                case "RETENCIONES http://www.sat.gob.mx/esquemas/retencionpago/2": xslt = @"SAT\XsltRetenciones\retenciones20.xslt"; attCert = "Certificado"; rfcEmisor = Hijo(raiz, "Emisor")?.GetAttribute("RfcE"); break;
                case "RETENCIONES http://www.sat.gob.mx/esquemas/retencionpago/1": xslt = @"SAT\XsltRetenciones\retenciones.xslt"; attCert = "Cert"; sha1 = true; rfcEmisor = Hijo(raiz, "Emisor")?.GetAttribute("RFCEmisor"); break;
                default: throw new Rechazo("301", "XML mal formado: documento no soportado en " + contrato + ": " + raiz.NamespaceURI);
            }
            xslt = Path.Combine(UtilsXml.ApplicationPath(), xslt);
            if (sella) SellaConAddenda(doc, xslt);

            string msg = "";
            string cadena = UtilsXml.CreateOriginalString(ref msg, doc, xslt);
            if (cadena == "") throw new Rechazo("301", "XML mal formado: " + msg);
            string sello = raiz.GetAttribute("Sello");
            bool valido;
            try { valido = sha1 ? UtilsXml.verifySignedSha1(sello, cadena, raiz.GetAttribute(attCert)) : UtilsXml.verifySigned(sello, cadena, raiz.GetAttribute(attCert)); }
            catch (Exception e) { throw new Rechazo("302", "Sello mal formado o inválido: " + e.Message); }
            if (!valido) throw new Rechazo("302", "Sello mal formado o inválido");

            string hash = Sha256(cadena);
            lock (Almacen)
            {
                Timbrado previo = Almacen.PorHash(contrato, hash);
                if (previo != null) throw new Rechazo("307", "El CFDI contiene un timbre previo", previo.Respuesta);

                Timbrado t = new Timbrado { Contrato = contrato, Hash = hash, Uuid = Guid.NewGuid().ToString().ToUpper(), RfcEmisor = rfcEmisor, Fecha = DateTime.Now };
                XmlElement tfd = TimbreFiscalDigital(t, sello);
                t.Timbre = tfd.OuterXml;

                XmlElement compl = Hijo(raiz, "Complemento");
                if (compl == null)
                {
                    compl = doc.CreateElement(raiz.Prefix, "Complemento", raiz.NamespaceURI);
                    raiz.InsertBefore(compl, Hijo(raiz, "Addenda"));
                }
                compl.AppendChild(doc.ImportNode(tfd, true));
                t.Respuesta = Comprime(t.Uuid + ".xml", doc.OuterXml);
                Almacen.Guarda(t);
                return t;
            }
        }

        XmlElement TimbreFiscalDigital(Timbrado t, string selloCfd)
        {
            XmlDocument d = new XmlDocument();
            XmlElement tfd = d.CreateElement("tfd", "TimbreFiscalDigital", NsTfd);
            d.AppendChild(tfd);
            tfd.SetAttribute("xmlns:tfd", NsTfd);
            tfd.SetAttribute("xmlns:xsi", NsXsi);
            tfd.SetAttribute("schemaLocation", NsXsi, NsTfd + " http://www.sat.gob.mx/sitio_internet/cfd/TimbreFiscalDigital/TimbreFiscalDigitalv11.xsd");
            tfd.SetAttribute("Version", "1.1");
            tfd.SetAttribute("UUID", t.Uuid);
            tfd.SetAttribute("FechaTimbrado", t.Fecha.ToString("yyyy-MM-dd'T'HH:mm:ss"));
            tfd.SetAttribute("RfcProvCertif", RfcProvCertif);
            tfd.SetAttribute("SelloCFD", selloCfd);
            tfd.SetAttribute("NoCertificadoSAT", noCertificadoSat);
            string msg = "";
            string cadena = UtilsXml.CreateOriginalString(tfd, ref msg);
            if (cadena == "") throw new Exception("Cadena original del timbre: " + msg);
            tfd.SetAttribute("SelloSAT", Firma(certSat, cadena));
            return tfd;
        }

        /// <summary>
        /// getCFDISign: takes the issuer's certificate, key and key password from the addenda
        /// SectorPrimarioBRALADOR, writes NoCertificado, Certificado and Sello, and drops the addenda.
        /// </summary>
        void SellaConAddenda(XmlDocument doc, string xslt)
        {
            XmlElement sp = null;
            foreach (XmlElement e in doc.GetElementsByTagName("*")) if (e.LocalName == "SectorPrimarioBRALADOR") { sp = e; break; }
            if (sp == null) throw new Rechazo("301", "XML mal formado: falta la addenda SectorPrimarioBRALADOR");
            byte[] cer = Convert.FromBase64String(Hijo(sp, "certificado")?.InnerText ?? "");
            byte[] key = Convert.FromBase64String(Hijo(sp, "key")?.InnerText ?? "");
            X509Certificate2 csd;
            try
            {
                string dir = Directorio();
                File.WriteAllBytes(Path.Combine(dir, "csd.cer"), cer);
                File.WriteAllBytes(Path.Combine(dir, "csd.key"), key);
                Openssl("pkcs8 -inform DER -in csd.key -passin env:CLAVE_KEY -out k.pem", dir, Hijo(sp, "claveKey")?.InnerText ?? "");
                Openssl("x509 -inform DER -in csd.cer -out c.pem", dir, null);
                csd = Pfx(dir);
            }
            catch (Exception e) { throw new Rechazo("303", "No fue posible usar el certificado y la llave de la addenda: " + e.Message); }
            sp.ParentNode.RemoveChild(sp);

            string serie = csd.SerialNumber, noCertificado = "";
            for (int i = 0; i + 1 < serie.Length; i += 2) noCertificado += (char)Convert.ToByte(serie.Substring(i, 2), 16);
            XmlElement raiz = doc.DocumentElement;
            raiz.SetAttribute("NoCertificado", noCertificado);
            raiz.SetAttribute("Certificado", Convert.ToBase64String(cer));
            string msg = "";
            string cadena = UtilsXml.CreateOriginalString(ref msg, doc, xslt);
            if (cadena == "") throw new Rechazo("301", "XML mal formado: " + msg);
            raiz.SetAttribute("Sello", Firma(csd, cadena));
        }

        // ---- cancelling ----

        /// <summary>
        /// Opens the issuer's PFX with its password, gives each UUID SAT's cancellation status from
        /// the stamps made here (201 cancelled now, 202 cancelled before, 203 stamped for another
        /// issuer, 205 unknown) and answers SAT's acknowledgement, signed with the PFX's key.
        /// </summary>
        string Cancela(string rfcEmisor, byte[] pfx, string passwordPfx, string[] uuids)
        {
            X509Certificate2 csd;
            try
            {
                string dir = Directorio();
                File.WriteAllBytes(Path.Combine(dir, "e.pfx"), pfx ?? new byte[0]);
                Openssl("pkcs12 -in e.pfx -passin env:CLAVE_KEY -nocerts -nodes -out k.pem", dir, passwordPfx ?? "");
                Openssl("pkcs12 -in e.pfx -passin env:CLAVE_KEY -clcerts -nokeys -out c.pem", dir, passwordPfx ?? "");
                csd = Pfx(dir);
            }
            catch (Exception e) { throw new Rechazo("305", "Certificado inválido: " + e.Message); }

            const string NsAcuse = "http://cancelacfd.sat.gob.mx";
            var doc = new XmlDocument();
            XmlElement acuse = doc.CreateElement("Acuse", NsAcuse);
            doc.AppendChild(acuse);
            acuse.SetAttribute("Fecha", DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff"));
            acuse.SetAttribute("RfcEmisor", rfcEmisor);
            lock (Almacen)
                foreach (string uuid in uuids ?? new string[0])
                {
                    Timbrado t = Almacen.PorUuid(uuid);
                    string estatus = t == null || t.Contrato != "CFDI" ? "205" : t.RfcEmisor != rfcEmisor ? "203" : t.Cancelado ? "202" : "201";
                    if (estatus == "201") t.Cancelado = true;
                    XmlElement folios = (XmlElement)acuse.AppendChild(doc.CreateElement("Folios", NsAcuse));
                    folios.AppendChild(doc.CreateElement("UUID", NsAcuse)).InnerText = uuid;
                    folios.AppendChild(doc.CreateElement("EstatusUUID", NsAcuse)).InnerText = estatus;
                }

            var firma = new SignedXml(doc) { SigningKey = csd.PrivateKey };
            var referencia = new Reference("");
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            firma.AddReference(referencia);
            firma.ComputeSignature();
            acuse.AppendChild(doc.ImportNode(firma.GetXml(), true));
            return doc.OuterXml;
        }

        // ---- helpers ----

        static XmlElement Hijo(XmlElement padre, string nombre)
        {
            foreach (XmlNode n in padre.ChildNodes)
                if (n is XmlElement e && e.LocalName == nombre) return e;
            return null;
        }

        static XmlDocument Descomprime(byte[] archivo)
        {
            try
            {
                using (var zip = new ZipInputStream(new MemoryStream(archivo)))
                {
                    zip.GetNextEntry();
                    var ms = new MemoryStream();
                    zip.CopyTo(ms);
                    var doc = new XmlDocument { XmlResolver = null };
                    doc.LoadXml(Encoding.UTF8.GetString(ms.ToArray()));
                    return doc;
                }
            }
            catch (Exception e) { throw new Rechazo("301", "XML mal formado: " + e.Message); }
        }

        static byte[] Comprime(string nombre, string xml)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms) { IsStreamOwner = false })
            {
                zip.PutNextEntry(new ZipEntry(nombre));
                byte[] b = Encoding.UTF8.GetBytes(xml);
                zip.Write(b, 0, b.Length);
                zip.CloseEntry();
            }
            return ms.ToArray();
        }

        static string Sha256(string s)
        {
            string r = "";
            using (var sha = SHA256.Create())
                foreach (byte b in sha.ComputeHash(Encoding.UTF8.GetBytes(s))) r += b.ToString("x2");
            return r;
        }

        static string Firma(X509Certificate2 cert, string cadena)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(((RSA)cert.PrivateKey).ExportParameters(true));
            return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(cadena), "SHA256"));
        }

        static string Directorio()
        {
            string dir = Path.Combine(Path.GetTempPath(), "bralador-standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// k.pem + c.pem of dir to a PFX, loaded with its private key. Mono 6.8 opens only a PFX
        /// with the older 3DES encryption and SHA-1 MAC, not OpenSSL 3's defaults. The folder, with
        /// its key files, is deleted afterwards.
        /// </summary>
        static X509Certificate2 Pfx(string dir)
        {
            try
            {
                Openssl("pkcs12 -export -inkey k.pem -in c.pem -passout pass:standin -out s.pfx -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", dir, null);
                return new X509Certificate2(Path.Combine(dir, "s.pfx"), "standin", X509KeyStorageFlags.Exportable);
            }
            finally { Directory.Delete(dir, true); }
        }

        static void Openssl(string args, string dir, string claveKey)
        {
            var psi = new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            if (claveKey != null) psi.EnvironmentVariables["CLAVE_KEY"] = claveKey;
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("openssl " + args.Split(' ')[0] + ": " + err);
            }
        }
    }
}
