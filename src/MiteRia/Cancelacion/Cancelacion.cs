/*
 * Cancels CFDI UUIDs through the BRALADORClient SOAP service. cancela checks that the .cer and
 * .key files exist and are valid for the issuer RFC, converts them to a .pfx beside the
 * certificate, points the client at the production or test endpoint, and sends the PFX bytes
 * together with the UUID list. The acuse XML that comes back is parsed by trataAcuse, which uses
 * getDescripcionEstatus to turn status codes into text. Validation failures before the service
 * call throw to the caller; later failures come back as a ReturnCancelacion with IsCancelado
 * false, and their text is appended to msg.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using MiteRia.srvBraladorTimbrador;
using System.ServiceModel;
using MiteRia.Returns;
using MiteRia.Utils;
using static MiteRia.Utils.Definiciones;

namespace MiteRia.Cancelacion
{
    ///<summary>
    ///Clase que cancela CFDIs
    ///</summary>
    /// Class that cancels CFDIs
    public class Cancelacion
    {
        private const string UrlCancelacionProduccion = "https://cancelacion-produccion.example:8443/Timbrado/Servicio?wsdl";
        private const string UrlCancelacionPruebas = "https://cancelacion-pruebas.example/Timbrado33/Servicio?wsdl";

        public Cancelacion()
        {
            // Sets the culture of the whole calling thread, not just this object, and
            // DateTime.Parse in trataAcuse parses the acuse Fecha attribute with that es-MX
            // culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-MX", false);
        }

        ///<summary>
        ///Metodo que realiza la cancelación de un UUID.
        ///regresa un objeto con la información del acuse, o caso contrario, null, se detalla el error en el parámetro msg
        ///</summary>
        // Method that performs cancellation of a UUID.Returns an object displaying the Acknowledgment information, but in the case of error, null.
        // Detail error in the parameter msg
        public ReturnCancelacion cancela(ref string msg, string[] listaUUIDS, string rfcBralador, string password, string rfcEmisor, string rutaCert, string rutaKey, string pwdCert, TipoTimbrado pTipoTimbrado)
        {
            // The openssl executable under the application folder is used both to validate the
            // certificate and to build the PFX.
            string opensslPath = Path.Combine(UtilsXml.ApplicationPath(), "SAT\\Openssl\\openssl.exe");
            // The PFX path is the certificate path with its last three characters replaced by
            // "pfx", so C:\certs\emisor.cer becomes C:\certs\emisor.pfx; pwdCert is passed by ref
            // to the converter, and whatever value it leaves there is the password later sent to
            // the service.
            string rutaCertPFX = null;

            // These checks sit outside the try block, so a missing or invalid certificate surfaces
            // as a thrown exception rather than as a ReturnCancelacion.
            if (!Archivos.esTipoArchivoCorrectoYExiste(rutaCert, "cer") || !Archivos.esTipoArchivoCorrectoYExiste(rutaKey, "key"))
                throw new Exception("El certificado o la llave del certificado no existe, imposible cancelar");

            // The validator fills msg, and that text becomes part of the exception message.
            if (!UtilsCerts.EsCertificadoValido(rutaCert, rutaKey, pwdCert, rfcEmisor, DateTime.Now, opensslPath, ref msg))
                throw new Exception("Certificados inválidos: " + msg);

            //Crear el PFX
            if (!UtilsCerts.convierteCertificadoAPFX(rutaCert, rutaKey, ref pwdCert, rutaCert.Substring(0, rutaCert.Length - 3) + "pfx", ref msg, opensslPath))
                throw new Exception("Imposible generar el PFX: " + msg);
            else
                rutaCertPFX = rutaCert.Substring(0, rutaCert.Length - 3) + "pfx";

            // The client starts with its configured endpoint; only Productivo and Pruebas override
            // it, and any other TipoTimbrado keeps that configured endpoint.
            BRALADORClient service = new BRALADORClient();
            switch (pTipoTimbrado)
            {
                case TipoTimbrado.Productivo:
                    // For an https URL the configured binding is replaced with a BasicHttpBinding
                    // using Transport security; otherwise only the address changes and the
                    // configured binding stays.
                    if (UrlCancelacionProduccion.StartsWith("https"))
                    {
                        var binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        service.Endpoint.Address = new EndpointAddress(UrlCancelacionProduccion);
                        service.Endpoint.Binding = binding;
                    }
                    else
                    {
                        service.Endpoint.Address = new EndpointAddress(UrlCancelacionProduccion);
                    }
                    break;
                case TipoTimbrado.Pruebas:
                    if (UrlCancelacionPruebas.StartsWith("https"))
                    {
                        var binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        service.Endpoint.Address = new EndpointAddress(UrlCancelacionPruebas);
                        service.Endpoint.Binding = binding;
                    }
                    else
                    {
                        service.Endpoint.Address = new EndpointAddress(UrlCancelacionPruebas);
                    }
                    break;
                default: break;
            }


            string acuseResult = "";
            ReturnCancelacion returnCancela = new ReturnCancelacion();
            Acuse acuseBE = new Acuse();
            try
            {
                // An exception thrown here lands in the generic catch below and is reported with
                // code 1000.
                if (File.Exists(rutaCertPFX))
                {
                    // The service receives the PFX file contents as bytes, plus the password that
                    // the PFX conversion left in pwdCert.
                    acuseResult = service.cancelaCFDI(rfcBralador, password, rfcEmisor, Archivos.convierteArchivoAByteArray(rutaCertPFX), pwdCert, listaUUIDS);
                    // If trataAcuse throws, IsCancelado is never set to true and the error goes to
                    // the generic catch; true therefore means the call returned and the acuse
                    // parsed, while the result for each UUID still lives in AcuseBE.
                    acuseBE = trataAcuse(acuseResult, ref msg);
                    returnCancela.AcuseBE = acuseBE;
                    returnCancela.IsCancelado = true;
                    returnCancela.CodigoError = "";
                    returnCancela.ErrorDetalle = "";
                }
                else
                    throw new Exception("El archivo PFX, no existe, imposible cancelar");

                return returnCancela;
            }
            catch (FaultException<BraladorException> se)
            {
                // A service fault carries its own code, error and message; the detail text is
                // appended to msg with no separator.
                returnCancela.CodigoError = se.Detail.codigo;
                returnCancela.ErrorDetalle = se.Detail.error + " | " + se.Detail.message;
                returnCancela.IsCancelado = false;
                msg = msg + returnCancela.ErrorDetalle;
                return returnCancela;
            }
            catch (Exception ue)
            {
                returnCancela.IsCancelado = false;
                // Local, parsing and transport errors share the fixed code "1000", and the message
                // is appended to msg after a CRLF.
                returnCancela.CodigoError = "1000";
                returnCancela.ErrorDetalle = ue.Message;
                msg = msg + "\r\n" + ue.Message;
                return returnCancela;
            }
            finally
            {
                // Only the locals are cleared; the returnCancela already returned is unaffected.
                service = null;
                acuseResult = null;
                acuseBE = null;
            }
        }

        /// <summary>
        /// Metodo que regresa la descripcion del estatus
        /// </summary>
        private static string getDescripcionEstatus(string estatus)
        {
            // Any code not listed, including null, yields an empty description.
            string retorno = "";
            switch (estatus)
            {
                case "201":
                    retorno = "CANCELADO";
                    break;
                case "202":
                    retorno = "PREVIAMENTE CANCELADO";
                    break;
                case "203":
                    retorno = "UUID NO CORRESPONDE A EMISOR";
                    break;
                case "204":
                    retorno = "UUID NO APLICABLE PARA CANCELACION";
                    break;
                case "205":
                    retorno = "UUID NO EXISTE";
                    break;
                case "300":
                    retorno = "AUTENTICACIÓN INVÁLIDA";
                    break;
                case "301":
                    retorno = "XML MAL FORMADO";
                    break;
                case "302":
                    retorno = "SELLO MAL FORMADO O INVÁLIDO";
                    break;
                case "303":
                    retorno = "SELLO NO CORRESPONDE A EMISOR O CADUCO";
                    break;
                case "304":
                    retorno = "CERTIFICADO REVOCADO O CADUCO";
                    break;
                case "305":
                    retorno = "LA FECHA DE EMISION NO ESTA DENTRO DE LA VIGENCIA DEL CSD DEL EMISOR";
                    break;
                case "306":
                    retorno = "EL CERTIFICADO NO ES DE TIPO DE CSD";
                    break;
                case "307":
                    retorno = "EL CFDI CONTIENE UN TIMBRE PREVIO";
                    break;
                case "308":
                    retorno = "CERTIFICADO NO EXPEDIDO POR EL SAT";
                    break;
            }
            return retorno;
        }

        /// <summary>
        /// Metodo que devuelve el acuse tratado
        /// </summary>
        private Acuse trataAcuse(string acuse, ref string msg)
        {
            XmlDocument xmlResult = new XmlDocument();
            XmlNodeList folios, selloList;
            List<AcuseDetalle> lstBEAcuseDetalle = new List<AcuseDetalle>();
            AcuseDetalle acuseDetalleBE;
            Acuse acuseBE = new Acuse();
            DateTime fecha;
            string rfc = "";
            try
            {
                // LoadXml throws on malformed text, and that exception is rewrapped by the catch
                // below.
                xmlResult.LoadXml(acuse);
                folios = xmlResult.GetElementsByTagName("Acuse");
                selloList = xmlResult.GetElementsByTagName("SignatureValue");

                // Exactly one Acuse element is required; zero or several fall through to the
                // exception.
                if (folios.Count == 1)
                {
                    // Fecha and RfcEmisor are read before the branch, so both are filled in either
                    // case.
                    fecha = DateTime.Parse(folios[0].Attributes.GetNamedItem("Fecha").Value);
                    rfc = folios[0].Attributes.GetNamedItem("RfcEmisor").Value;
                    // A CodEstatus on Acuse means the request as a whole got a single status; in
                    // that case AcuseDetalle is an empty list, and a CodEstatus of "300", for
                    // example, gives Mensaje "AUTENTICACIÓN INVÁLIDA".
                    if (folios[0].Attributes.GetNamedItem("CodEstatus") != null)
                    {
                        acuseBE.Fecha = fecha;
                        acuseBE.Rfc = rfc;
                        acuseBE.AcuseXml = acuse;
                        acuseBE.Status = folios[0].Attributes.GetNamedItem("CodEstatus").Value;
                        acuseBE.AcuseDetalle = new List<AcuseDetalle>();
                        acuseBE.Sello = selloList[0].InnerText;
                        acuseBE.Mensaje = getDescripcionEstatus(acuseBE.Status);
                    }
                    else
                    {
                        // Without CodEstatus, results are read per UUID from the UUID and
                        // EstatusUUID children of each Folios element, so an EstatusUUID of "201"
                        // gives "CANCELADO"; in this branch acuseBE.Status and Mensaje are left
                        // unset.
                        folios = xmlResult.GetElementsByTagName("Folios");
                        foreach (XmlNode folio in folios)
                        {
                            acuseDetalleBE = new AcuseDetalle();
                            acuseDetalleBE.UUID = folio["UUID"].InnerText;
                            acuseDetalleBE.Status = folio["EstatusUUID"].InnerText;
                            acuseDetalleBE.Mensaje = getDescripcionEstatus(acuseDetalleBE.Status);
                            lstBEAcuseDetalle.Add(acuseDetalleBE);
                        }
                        acuseBE.AcuseXml = acuse;
                        acuseBE.AcuseDetalle = lstBEAcuseDetalle;
                        acuseBE.Rfc = rfc;
                        acuseBE.Fecha = fecha;
                        acuseBE.Sello = selloList[0].InnerText;
                    }
                }
                else
                    throw new Exception("Error, no existe el elemento Acuse");

                return acuseBE;
            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception with only the message, so cancela
                // always reports it under code 1000.
                throw new Exception(e.Message);
            }
            finally
            {
                // Clearing these locals does not touch the acuseBE that has already been returned.
                xmlResult = null;
                folios = null;
                lstBEAcuseDetalle = null;
                acuseDetalleBE = null;
                rfc = null;
            }
        }
    }
}
