/*
 * Validates certificate and private-key files and turns them into the forms that signing needs,
 * partly with X509Certificate2 and partly by launching the openssl executable whose path callers
 * pass in. EsCertificadoValido runs every check (owner RFC, validity now and at issue time,
 * certificate type, key password, key-to-certificate match) and joins the failures into one
 * message. Key checks and conversions write PEM files into a fresh random folder under the system
 * temp path and delete them in finally blocks. convierteCertificadoAPFX chains key PEM,
 * certificate PEM and PKCS#12 export, and sellaCadenaOriginal signs a file and returns the
 * signature as single-line base64.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MiteRia.Utils
{
    /// <summary>
    /// Stateless helpers; every member is static, and failures mostly come back as false, an empty
    /// string, null or OTRO rather than as exceptions.
    /// </summary>
    class UtilsCerts
    {
        /// <summary>
        /// Separator placed before every message after the first in EsCertificadoValido.
        /// </summary>
        internal static readonly string vbCrLf = Environment.NewLine;
        /// <summary>
        /// Result of getTipoCertificado; OTRO covers ties and unreadable certificates.
        /// </summary>
        public enum tipoCertificado
        {
            CSD,
            FIEL,
            OTRO
        };

        /// <summary>
        /// Each check runs even after an earlier one fails, so the caller gets every problem at
        /// once; rfcSujeto is only used to name the certificate's actual owner in the message.
        /// </summary>
        public static bool EsCertificadoValido(string rutaCert, string rutaKey, string pwdCert, string rfcEmisor, DateTime fechaEmision, string rutaOpenssl, ref string msgError)
        {
            msgError = "";
            string rfcSujeto = "";


            // Any type other than CSD, OTRO included, later adds the same not-a-CSD message.
            tipoCertificado tC = getTipoCertificado(rutaCert);

            // Esta función puede decirnos si el archivo .cert corresponde a la empresa... Obtiene el RFC de Emisor dentro del certificado y lo compara con el que viene en el XML
            if (!esCertificadoDeContribuyente(rutaCert, rfcEmisor, ref rfcSujeto))
                msgError += string.Format("Certificado no pertenece al contribuyente <{0}> (Pertenece a <{1}>)", rfcEmisor, rfcSujeto);

            // ¿El certificado es 'Valido' (Vigente) según la fecha actual?
            if (!esCertificadoVigente(rutaCert))
                msgError += vbCrLf + "El certificado no es vigente con respecto a la fecha actual.";

            // ¿El certificado es 'Valido' (Vigente) con respecto a la fecha del XML?
            if (!esCertificadoVigente(rutaCert, fechaEmision))
                msgError += vbCrLf + "El certificado no es vigente con respecto a la fecha y hora del comprobante";

            // Esta función puede decir si el certificado que waos a usar es .cert de tipo CSD o FIEL
            if (tC != tipoCertificado.CSD)
                msgError += vbCrLf + "El certificado no es un CSD, es una FIEL";

            //Esta función checa que la contraseña .key sea correcta
            if (!esContraseñaKeyCorrecta(rutaKey, pwdCert, rutaOpenssl))
                msgError += vbCrLf + "La contraseña es incorrecta para el archivo .key";

            //Esta función checa que el archivo .key corresponda al .cert
            //Función esKeyDeCert 
            if (!esKeyDeCert(rutaCert, rutaKey, pwdCert, rutaOpenssl))
                msgError += vbCrLf + "El certificado no corresponde a la llave";

            // True only when no check appended text; because only the first message lacks the
            // vbCrLf prefix, a failure list that does not include the RFC check starts with a line
            // break.
            return msgError == "";
        }

        /// <summary>
        /// Decrypts a DER private key into PEM with openssl pkcs8. The result only means the
        /// process started and exited; its exit code is not read, so callers confirm success by
        /// checking that the output file exists and is not blank.
        /// </summary>
        public static bool generaPemDeKey(string rutaKey, string pwdCert, string rutaOpenssl, string rutaDepositarPem)
        {
            ProcessStartInfo cmdProc = new ProcessStartInfo();
            cmdProc.FileName = rutaOpenssl;
            cmdProc.Arguments = " pkcs8 " + "-passin env:OPENSSL_PASSIN -inform DER -in \"" + rutaKey + "\" -out \"" + rutaDepositarPem + "\"";
            // The password travels through the OPENSSL_PASSIN environment variable named by
            // -passin env:, keeping it off the command line; null becomes an empty password.
            cmdProc.EnvironmentVariables["OPENSSL_PASSIN"] = pwdCert ?? "";
            cmdProc.CreateNoWindow = true;
            cmdProc.UseShellExecute = false;
            cmdProc.ErrorDialog = false;

            try
            {
                using (Process proceso = Process.Start(cmdProc))
                {
                    // Blocks until openssl finishes so the output file is complete before callers
                    // look for it.
                    proceso.WaitForExit();
                }
            }
            catch (Exception)
            {

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same pattern as generaPemDeKey for a DER certificate, with no password, converting it to
        /// PEM with openssl x509.
        /// </summary>
        public static bool generaPemDeCert(string rutaCert, string rutaOpenssl, string rutaDepositarPem)
        {
            ProcessStartInfo cmdProc = new ProcessStartInfo();
            cmdProc.FileName = rutaOpenssl;
            cmdProc.Arguments = string.Format(" x509 -inform DER -in \"{0}\" -out \"{1}\"", rutaCert, rutaDepositarPem);
            cmdProc.CreateNoWindow = true;
            cmdProc.UseShellExecute = false;
            cmdProc.ErrorDialog = false;

            try
            {
                using (Process proceso = Process.Start(cmdProc))
                {
                    proceso.WaitForExit();
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// pwdCert is passed by ref, so removing ñ and Ñ also changes the caller's password; the
        /// PKCS#12 file is protected by this stripped value.
        /// </summary>
        private static bool generaPfx(string rutaCertPem, string rutaKeyPem, ref string pwdCert,
string rutaOpenssl, string rutaDepositarPfx)
        {
            // Quita los caracteres especiales
            if (pwdCert.Contains("ñ"))
                pwdCert = pwdCert.Replace("ñ", "");
            if (pwdCert.Contains("Ñ"))
                pwdCert = pwdCert.Replace("Ñ", "");

            /// Guarda el password en formato texto
            string pathPassword = Path.Combine(Path.GetDirectoryName(rutaKeyPem), "pwd.txt");
            // openssl reads the export password from this file via -passout file:, placed in the
            // same folder as the key PEM.
            File.WriteAllText(pathPassword, pwdCert);

            ProcessStartInfo cmdProc = new ProcessStartInfo();
            cmdProc.FileName = rutaOpenssl;
            // Bundles the PEM key and certificate into a PKCS#12 file at rutaDepositarPfx.
            cmdProc.Arguments = string.Format(" pkcs12 -export -out \"{0}\" -inkey \"{1}\" -in \"{2}\" -passout file:\"{3}\"",
                                              rutaDepositarPfx,
                                              rutaKeyPem,
                                              rutaCertPem,
                                              pathPassword);
            cmdProc.CreateNoWindow = true;
            cmdProc.UseShellExecute = false;
            cmdProc.ErrorDialog = false;

            try
            {
                using (Process proceso = Process.Start(cmdProc))
                {
                    proceso.WaitForExit();
                }
            }
            catch (Exception)
            {
                return false;
            }

            /// Elimina archivo temporal de contraseña
            if (File.Exists(pathPassword))
            {
                // Removes the password file after openssl has exited.
                File.Delete(pathPassword);
            }

            return true;
        }

        /// <summary>
        /// Decides whether the key belongs to the certificate by comparing the RSA modulus openssl
        /// prints for each; the key is first decrypted to a temporary PEM because the rsa command
        /// reads it from there.
        /// </summary>
        private static bool esKeyDeCert(string rutaCert, string rutaKey, string pwdCert, string rutaOpenssl)
        {
            // A random folder per call means two calls for the same key file name do not write to
            // the same PEM path.
            string rutaPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string rutaKeyPem = Path.Combine(rutaPath, Path.GetFileNameWithoutExtension(rutaKey) + ".pem");

            ProcessStartInfo cmdProc = new ProcessStartInfo();
            string stdoutCert = string.Empty; string stdoutKey = string.Empty;

            Directory.CreateDirectory(rutaPath);

            if (!generaPemDeKey(rutaKey, pwdCert, rutaOpenssl, rutaKeyPem))
                return false;

            if (!File.Exists(rutaKeyPem))
                return false;

            try
            {
                string resMsg = "";
                // A blank PEM is treated as a failure to decrypt the key.
                if (string.IsNullOrEmpty(Archivos.leeArchivo(rutaKeyPem, ref resMsg).Trim()))
                {
                    return false;
                }

                cmdProc.FileName = rutaOpenssl;
                // -noout -modulus prints only a Modulus= line, which the key command below prints
                // in the same form for a matching key.
                cmdProc.Arguments = " x509 -inform DER -in \"" + rutaCert + "\" -noout -modulus";
                cmdProc.UseShellExecute = false;
                // Output is redirected and read to the end so the modulus line can be captured.
                cmdProc.RedirectStandardOutput = true;
                cmdProc.WindowStyle = ProcessWindowStyle.Hidden;
                cmdProc.CreateNoWindow = true;
                cmdProc.ErrorDialog = false;

                try
                {
                    using (Process proceso = Process.Start(cmdProc))
                    {
                        using (StreamReader sr = proceso.StandardOutput)
                        {
                            stdoutCert = sr.ReadToEnd();
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                // Reuses the same start info, so only the arguments change; the key is read as
                // PEM, unlike the DER certificate.
                cmdProc.Arguments = "rsa -in  \"" + rutaKeyPem + "\" -noout -modulus";
                try
                {
                    using (Process proceso = Process.Start(cmdProc))
                    {
                        using (StreamReader sr = proceso.StandardOutput)
                        {
                            stdoutKey = sr.ReadToEnd();
                        }
                    }
                }
                catch (Exception)
                {
                    return false;
                }


                // Empty output from either command is taken as failure, so no comparison is made.
                if (string.IsNullOrEmpty(stdoutCert) || string.IsNullOrEmpty(stdoutKey))
                {
                    return false;
                }

                // Exact string match, trailing newline included.
                return stdoutCert == stdoutKey;
            }
            finally
            {
                // The decrypted key PEM is deleted on every path that reaches the try, including
                // early returns.
                if (File.Exists(rutaKeyPem))
                {
                    File.Delete(rutaKeyPem);
                }
            }
        }

        /// <summary>
        /// The password counts as correct when openssl pkcs8 yields a non-blank PEM; the PEM is
        /// then deleted.
        /// </summary>
        private static bool esContraseñaKeyCorrecta(string rutaKey, string pwdCert, string rutaOpenssl)
        {
            string resMsg = "";
            string rutaPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string rutaKeyPem = Path.Combine(rutaPath, Path.GetFileNameWithoutExtension(rutaKey) + ".pem");

            Directory.CreateDirectory(rutaPath);

            if (!generaPemDeKey(rutaKey, pwdCert, rutaOpenssl, rutaKeyPem))
                return false;

            if (!File.Exists(rutaKeyPem))
                return false;

            try
            {
                return !string.IsNullOrEmpty(Archivos.leeArchivo(rutaKeyPem, ref resMsg).Trim());
            }
            finally
            {
                if (File.Exists(rutaKeyPem))
                {
                    File.Delete(rutaKeyPem);
                }
            }
        }

        /// <summary>
        /// Loads the certificate from disk and delegates; a file that cannot be loaded yields OTRO.
        /// </summary>
        private static tipoCertificado getTipoCertificado(string rutaCert)
        {
            X509Certificate2 objCert = new X509Certificate2();

            try
            {
                objCert = new X509Certificate2(rutaCert);
                return getTipoCertificado(objCert);
            }
            catch (Exception)
            {
                return tipoCertificado.OTRO;
            }
            finally
            {
                objCert = null;
            }
        }

        /// <summary>
        /// Scores the certificate as CSD or FIEL from the first key usage extension and the
        /// subject, and returns the higher score, with equal scores giving OTRO. Example: no key
        /// usage extension and a subject starting with OU= gives csd 1, fiel 0, so CSD; the same
        /// certificate with any other subject gives FIEL.
        /// </summary>
        public static tipoCertificado getTipoCertificado(X509Certificate2 objCert)
        {
            List<X509KeyUsageExtension> extensiones;
            int csd = 0, fiel = 0;
            try
            {
                // Only the first key usage extension found is examined below.
                extensiones = objCert.Extensions.OfType<X509KeyUsageExtension>().ToList();
                // The flags are compared as an upper-case hex string against fixed values, then
                // tested bit by bit; each match adds to one or both counters.
                if (extensiones != null && extensiones.Count > 0)
                {
                    // Certificados de Firma.
                    if (String.Format("{0:x}", Convert.ToInt32(extensiones[0].KeyUsages)).ToUpper() == "E8" ||
                        String.Format("{0:x}", Convert.ToInt32(extensiones[0].KeyUsages)).ToUpper() == "D8")
                        fiel++;

                    // Certificados de CSD
                    if (String.Format("{0:x}", Convert.ToInt32(extensiones[0].KeyUsages)).ToUpper() == "C0")
                        csd++;

                    // DigitalSignature and NonRepudiation add to both counters, so they do not
                    // change the difference between them; DataEncipherment and KeyAgreement favour
                    // FIEL only.
                    if ((extensiones[0].KeyUsages & X509KeyUsageFlags.DigitalSignature) == X509KeyUsageFlags.DigitalSignature)
                    {
                        fiel++;
                        csd++;
                    }
                    if ((extensiones[0].KeyUsages & X509KeyUsageFlags.NonRepudiation) == X509KeyUsageFlags.NonRepudiation)
                    {
                        fiel++;
                        csd++;
                    }
                    if ((extensiones[0].KeyUsages & X509KeyUsageFlags.DataEncipherment) == X509KeyUsageFlags.DataEncipherment)
                    {
                        fiel++;
                    }
                    if ((extensiones[0].KeyUsages & X509KeyUsageFlags.KeyAgreement) == X509KeyUsageFlags.KeyAgreement)
                    {
                        fiel++;
                    }
                }

                // CSD si el sujeto inicia con OU=, de lo contrario Fiel.
                if (objCert.Subject.StartsWith("OU="))
                    csd++;
                else
                    fiel++;

                // Determina si es CSD o FIEL
                if (fiel > csd)
                    return tipoCertificado.FIEL;
                else if (fiel < csd)
                    return tipoCertificado.CSD;
                else
                    return tipoCertificado.OTRO;
            }
            catch (Exception)
            {
                // Any exception, such as a null certificate, is reported as OTRO.
                return tipoCertificado.OTRO;
            }
            finally
            {
                objCert = null;
            }
        }

        /// <summary>
        /// Both bounds are exclusive: an emission time equal to NotBefore or NotAfter counts as
        /// outside the validity period; an unreadable file also gives false.
        /// </summary>
        private static bool esCertificadoVigente(string rutaCert, DateTime fechaEmision)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(rutaCert);

                DateTime fini = cert.NotBefore;
                DateTime ffin = cert.NotAfter;

                return ((fechaEmision > fini && fechaEmision < ffin));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same strict bounds test as the path overload, for an already loaded certificate.
        /// </summary>
        public static bool esCertificadoVigenteAFechaEmision(X509Certificate2 objCert, DateTime fechaEmision)
        {
            try
            {
                DateTime fini = objCert.NotBefore;
                DateTime ffin = objCert.NotAfter;

                return ((fechaEmision > fini && fechaEmision < ffin));
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static bool esCertificadoVigente(string rutaCert)
        {
            try
            {
                X509Certificate2 cert = new X509Certificate2(rutaCert);

                DateTime fini = cert.NotBefore;
                DateTime ffin = cert.NotAfter;

                // Compares against the current local time with the same exclusive bounds.
                return ((DateTime.Now > fini && DateTime.Now < ffin));
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Pulls the 13-character identifier from the subject fragment keyed OID.2.5.4.45 and
        /// compares it case-insensitively with rfcEmisor; rfcSujeto returns what was found so
        /// callers can report it.
        /// </summary>
        public static bool esCertificadoDeContribuyente(X509Certificate2 objCert, string rfcEmisor, ref string rfcSujeto)
        {
            rfcSujeto = "";
            bool resultado;
            int largo;

            try
            {
                foreach (string fragmento in objCert.Subject.Split(','))
                {
                    if (fragmento.Trim().StartsWith("OID.2.5.4.45"))
                    {
                        largo = -1;
                        largo = fragmento.IndexOf("=") + 1;
                        // Skips an opening quote after the equals sign when the value is quoted.
                        if (fragmento.Substring(largo, 1) == "\"")
                            largo += 1;
                        // Takes exactly 13 characters; a shorter value makes Substring throw,
                        // which the catch turns into false.
                        rfcSujeto = fragmento.Substring(largo, 13).Trim().ToUpper();
                        break;
                    }
                }

                // With no matching fragment rfcSujeto stays empty; a null rfcEmisor throws here
                // and also ends in false.
                resultado = rfcEmisor.Equals(rfcSujeto, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                resultado = false;
            }

            return resultado;
        }

        private static bool esCertificadoDeContribuyente(string rutaCert, string rfcEmisor, ref string rfcSujeto)
        {
            rfcSujeto = "";
            try
            {
                X509Certificate2 cert = new X509Certificate2(rutaCert);

                return esCertificadoDeContribuyente(cert, rfcEmisor, ref rfcSujeto);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string when the file cannot be loaded or the serial cannot be
        /// converted.
        /// </summary>
        public static string getSerieCertificado(string pRutaCert)
        {
            try
            {
                X509Certificate2 objCert = new X509Certificate2(pRutaCert);

                return getSerieCertificado(objCert);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// SerialNumber is a hex string; each pair of hex digits becomes one character. Example:
        /// "3132" yields '1' and '2', so "12". An odd-length serial makes Substring throw,
        /// returning an empty string.
        /// </summary>
        public static string getSerieCertificado(X509Certificate2 objCert)
        {
            try
            {
                string serial2 = objCert.SerialNumber;

                string serialstr = "";
                string serial = "";
                while (serial2.Length > 0)
                {
                    serialstr = Convert.ToChar(Convert.ToUInt32(serial2.Substring(0, 2), 16)).ToString();
                    serial += serialstr;
                    serial2 = serial2.Substring(2, serial2.Length - 2);
                }
                return serial;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the certificate's raw DER bytes as Base64, or an empty string if the file cannot
        /// be loaded.
        /// </summary>
        public static string getContentCertificado(string pRutaCert)
        {

            try
            {
                X509Certificate2 objCert = new X509Certificate2(pRutaCert);

                byte[] objCertContent = objCert.GetRawCertData();

                return Convert.ToBase64String(objCertContent);
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Signs the file at rutaCadOrig with openssl dgst, with tipoDigest inserted as a raw
        /// option, writes the binary signature, then base64-encodes it into a text file and returns
        /// its content as one line.
        /// </summary>
        public static string sellaCadenaOriginal(string rutaOpenssl, string tipoDigest, string rutaPem, string rutaCadOrig,
        string rutaDepositarSelloBin, string rutaDepositarSello)
        {
            ProcessStartInfo cmdProc = new ProcessStartInfo();
            string sello = "";

            // A missing PEM key returns an empty string without running openssl.
            if (File.Exists(rutaPem))
            {
                cmdProc.FileName = rutaOpenssl;
                cmdProc.Arguments = " dgst " + tipoDigest + " -sign \"" + rutaPem + "\" -out \"" + rutaDepositarSelloBin + "\" \"" + rutaCadOrig + "\"";
                cmdProc.CreateNoWindow = true;
                cmdProc.UseShellExecute = false;
                cmdProc.ErrorDialog = false;

                try
                {
                    using (Process proceso = Process.Start(cmdProc))
                    {
                        proceso.WaitForExit();
                    }
                }
                catch (Exception)
                {
                    return "";
                }

                // Encoding only runs when Archivos.IsReady accepts the binary signature; otherwise
                // the empty string is returned.
                if (Archivos.IsReady(rutaDepositarSelloBin))
                {
                    cmdProc.FileName = rutaOpenssl;
                    cmdProc.Arguments = " enc -base64 -in \"" + rutaDepositarSelloBin + "\" -out \"" + rutaDepositarSello + "\"";
                    cmdProc.CreateNoWindow = true;
                    cmdProc.UseShellExecute = false;
                    cmdProc.ErrorDialog = false;
                    try
                    {
                        using (Process proceso = Process.Start(cmdProc))
                        {
                            proceso.WaitForExit();
                        }
                    }
                    catch (Exception)
                    {
                        return "";
                    }

                    if (Archivos.IsReady(rutaDepositarSello))
                    {
                        using (StreamReader rd_sello_txt = new StreamReader(rutaDepositarSello))
                        {
                            sello = rd_sello_txt.ReadToEnd();
                            // openssl enc -base64 wraps its output over several lines, so CR and
                            // LF are removed to get a single-line value.
                            sello = sello.Replace("\r", "");
                            sello = sello.Replace("\n", "");
                        }
                    }
                }
            }

            return sello;
        }

        /// <summary>
        /// Returns the value of the first subject fragment starting with O=, or null when none
        /// exists or an exception occurs; OU= fragments do not match because their second character
        /// is U.
        /// </summary>
        public static string getNombreSujeto(X509Certificate2 objCert)
        {
            string nombre = null;
            int largo;
            try
            {
                foreach (string fragmento in objCert.Subject.Split(','))
                {
                    if (fragmento.Trim().StartsWith("O="))
                    {
                        largo = -1;
                        largo = fragmento.IndexOf("=") + 1;
                        if (fragmento.Substring(largo, 1) == "\"")
                            largo += 1;
                        nombre = fragmento.Substring(largo).Trim();
                        break;
                    }
                }
                return nombre;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts a DER certificate and key into a PKCS#12 file via two temporary PEM files,
        /// checking after each openssl step that the output exists and is not blank; exceptions are
        /// appended to pResMsg and the PEMs are removed in finally.
        /// </summary>
        public static bool convierteCertificadoAPFX(string pRutaCer, string pRutaKey, ref string pPwd,
        string pDepositaPFXen, ref string pResMsg, string rutaOpenssl)
        {
            string rutaPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string keyPem = Path.Combine(rutaPath, Path.GetFileNameWithoutExtension(pRutaKey) + "_key.pem");
            // Both PEM names come from the key file name, told apart by the _key and _cer
            // suffixes.
            string certPem = Path.Combine(rutaPath, Path.GetFileNameWithoutExtension(pRutaKey) + "_cer.pem");
            string pathFolderPfx = null;
            try
            {
                // Creates the PFX folder when missing; a bare file name gives an empty folder
                // name, which CreateDirectory rejects, so its message goes to pResMsg.
                pathFolderPfx = Path.GetDirectoryName(pDepositaPFXen);
                if (!Directory.Exists(pathFolderPfx))
                {
                    Directory.CreateDirectory(pathFolderPfx);
                }

                Directory.CreateDirectory(rutaPath);


                Console.WriteLine(string.Format("{0} - ", DateTime.Now) + "generapemdekey");
                if (!generaPemDeKey(pRutaKey, pPwd, rutaOpenssl, keyPem))
                    return false;

                if (!File.Exists(keyPem))
                    return false;

                if (string.IsNullOrEmpty(Archivos.leeArchivo(keyPem, ref pResMsg).Trim()))
                    return false;


                Console.WriteLine(string.Format("{0} - ", DateTime.Now) + "generapemdecert");
                if (!generaPemDeCert(pRutaCer, rutaOpenssl, certPem))
                    return false;

                if (!File.Exists(certPem))
                    return false;

                if (string.IsNullOrEmpty(Archivos.leeArchivo(certPem, ref pResMsg).Trim()))
                    return false;

                Console.WriteLine(string.Format("{0} - ", DateTime.Now) + "generapfx");
                // pPwd is passed by ref, so any ñ or Ñ that generaPfx strips is also gone from the
                // caller's value.
                if (!generaPfx(certPem, keyPem, ref pPwd, rutaOpenssl, pDepositaPFXen))
                    return false;

                if (!File.Exists(pDepositaPFXen))
                    return false;

                if (string.IsNullOrEmpty(Archivos.leeArchivo(pDepositaPFXen, ref pResMsg).Trim()))
                    return false;

                Console.WriteLine(string.Format("{0} - ", DateTime.Now) + "return");
                return true;
            }
            catch (Exception ex)
            {
                // Appended rather than assigned, after whatever Archivos.leeArchivo may have
                // written into pResMsg.
                pResMsg += ex.Message;
                return false;
            }
            finally
            {
                // Only the PEM files are deleted; the PFX at pDepositaPFXen is left as the result.
                if (File.Exists(keyPem))
                {
                    File.Delete(keyPem);
                }

                if (File.Exists(certPem))
                {
                    File.Delete(certPem);
                }
            }
        }
    }

}
