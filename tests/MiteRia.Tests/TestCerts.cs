/*
 * Makes a throwaway certificate and key with the openssl command line, each call in its own new
 * temp directory. Create writes a config file and generates an RSA key. It then issues a
 * self-signed certificate and converts it to DER, and exports the key as DER PKCS#8 encrypted with
 * Password. Run executes one openssl command and throws with its stderr when the exit code is
 * non-zero.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace MiteRia.Tests
{
    /// <summary>
    /// A CSD-like test certificate made with the system's openssl: DER .cer, encrypted DER PKCS#8
    /// .key, the RFC in x500UniqueIdentifier (OID 2.5.4.45) and the subject starting with OU=, as
    /// UtilsCerts reads them. The serial number is the hex of a 20-digit certificate number.
    /// </summary>
    public sealed class TestCerts
    {
        public const string NoCertificado = "30001000000500003416";
        /// <summary>
        /// Password encrypts the .key; Dir holds every file Create writes, including the
        /// intermediate PEM and config files.
        /// </summary>
        public string Dir, Cer, Key, Password = "12345678a", Rfc;

        public static TestCerts Create(string rfc = "EKU9003173C9")
        {
            var t = new TestCerts { Rfc = rfc, Dir = Path.Combine(Path.GetTempPath(), "miteria-" + Guid.NewGuid().ToString("N")) };
            Directory.CreateDirectory(t.Dir);
            t.Cer = Path.Combine(t.Dir, "csd.cer");
            t.Key = Path.Combine(t.Dir, "csd.key");
            string pem = Path.Combine(t.Dir, "k.pem"), cpem = Path.Combine(t.Dir, "c.pem");
            string serial = "0x";
            // Each character's code becomes two hex digits, e.g. '3' → "33" and '0' → "30", so the
            // 20 characters give a 40-digit serial starting 0x3330303031.
            foreach (char c in NoCertificado) serial += ((int)c).ToString("x2");
            Run("genrsa -out \"" + pem + "\" 2048");
            string cnf = Path.Combine(t.Dir, "x.cnf");
            // The ext section makes an end-entity signing certificate, and the empty dn section
            // lets -subj supply the whole name.
            File.WriteAllText(cnf, "[req]\ndistinguished_name=dn\n[dn]\n[ext]\nkeyUsage=critical,digitalSignature,nonRepudiation\nbasicConstraints=critical,CA:FALSE\n");
            Run("req -x509 -new -key \"" + pem + "\" -out \"" + cpem + "\" -days 365 -set_serial " + serial + " -config \"" + cnf + "\" -extensions ext"
                + " -subj \"/CN=EMPRESA DEMO/x500UniqueIdentifier=" + rfc + " \\/ XIQB891116QE4/serialNumber= \\/ XIQB891116MGRMZR05/OU=Sucursal 1\"");
            Run("x509 -in \"" + cpem + "\" -outform DER -out \"" + t.Cer + "\"");
            // The key is written as PKCS#8 encrypted with triple-DES under Password.
            Run("pkcs8 -topk8 -in \"" + pem + "\" -outform DER -out \"" + t.Key + "\" -v2 des3 -passout pass:" + t.Password);
            return t;
        }

        public static string Run(string args)
        {
            var p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // Both streams are read to the end before WaitForExit, so ExitCode is available for
            // the check below.
            string output = p.StandardOutput.ReadToEnd();
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new InvalidOperationException("openssl " + args + ": " + err);
            return output;
        }
    }
}
