/*
 * Cancels and queries CFDI documents through two generated SOAP clients: a direct status query
 * client (srvSatConsultaQR) and CancelacionClient, which handles cancellation, related documents,
 * pending requests and acceptance or rejection. The signing operations follow one path: check the
 * input, check the .cer and .key file types, validate the certificate locally through
 * CancellationBridge, write a PFX next to the .cer file, choose the endpoint from EndpointChoice,
 * send the PFX bytes, then parse the XML reply into a Return* object. Service faults and other
 * failures during a call come back as Procesado = false with a code and detail instead of an
 * exception. CancelCfdiByQrData first screens each folio through QueryCfdiQr and cancels only the
 * folios still in force. The constructor changes the calling thread's culture and the process-wide
 * TLS setting before any call.
 */
using MiteRia.Cancelacion;
using MiteRia.Cancelacion.Cancelacion2018;
using MiteRia.Returns;
using MiteRia.srvBraladorCancelacion2018;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Authentication;
using System.ServiceModel;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace App.Documents
{
    /// <summary>
    /// Holds no instance state: every public method builds its own service client and result
    /// object, so calls do not share data through the instance. They do share process-wide
    /// ServicePointManager settings, which the constructor and QueryCfdiQr change.
    /// </summary>
    internal sealed class SatCancellationService
    {
        private const SslProtocols SslTls12 = SslProtocols.Tls12;

        /// <summary>
        /// The constructor ORs this flag into ServicePointManager.SecurityProtocol.
        /// </summary>
        private const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;

        /// <summary>
        /// Constructor que establece la cultura y los protocolos de seguridad a utilizar.
        /// </summary>
        public SatCancellationService()
        {
            // Applies only to the thread that builds the service. On that thread decimals format
            // with a period separator, so a total of 2333.00m becomes "2333.00" where
            // total.ToString() and string.Format are used later. A method called from another
            // thread formats with that thread's culture instead.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);

            Console.WriteLine("SecurityProtocol Previo: " + ServicePointManager.SecurityProtocol);
            // TLS 1.2 is added with |=, so protocols enabled elsewhere in the process are
            // kept. The setting is process-wide and must be in place before the first connection
            // is opened.
            ServicePointManager.SecurityProtocol |= Tls12;
            // Writes the flags after TLS 1.2 has been added, for comparison with the value logged
            // before the change.
            Console.WriteLine("SecurityProtocol Previo: " + ServicePointManager.SecurityProtocol);
        }

        /// <summary>
        /// Convierte un objeto en un documento XML.
        /// </summary>
        /// <typeparam name="Tipo"></typeparam>
        /// <param name="o"></param>
        /// <returns></returns>
        private XmlDocument ConvertirObjetoXml<Tipo>(Tipo o)
        {
            // Serializes straight into an in-memory DOM: the writer from AppendChild on the
            // document's navigator adds the serialized nodes as children of the empty document.
            XmlDocument xmlToReturn = new XmlDocument();
            XmlWriter xmlWriter = xmlToReturn.CreateNavigator().AppendChild();

            try
            {
                // Building the serializer from typeof(Tipo) means the compile-time type argument
                // sets the XML shape, not the runtime type of o.
                XmlSerializer ser = new XmlSerializer(typeof(Tipo));
                ser.Serialize(xmlWriter, o);
            }
            finally
            {
                // Disposing the writer closes it, and the nodes written through a navigator
                // AppendChild writer reach the document only on close. Returning before this point
                // would give an empty document.
                if (xmlWriter != null)
                    xmlWriter.Dispose();
            }

            // Callers read InnerXml from this document to get the serialized text.
            return xmlToReturn;
        }

        /// <summary>
        /// Deserializa un objeto string basado en la estructura del Tipo suministrado.
        /// </summary>
        /// <typeparam name="Tipo"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        private Tipo DeserializaObjetoXml<Tipo>(string obj) where Tipo : class
        {
            // Parses the whole string as one Tipo. Input that does not match Tipo's XML mapping
            // makes Deserialize throw InvalidOperationException, and a null string makes the
            // StringReader constructor throw.
            XmlSerializer deserializer = new XmlSerializer(typeof(Tipo));

            using (StringReader reader = new StringReader(obj))
            {
                // The cast is safe for a matching root element because the serializer was built
                // for the same type.
                return (Tipo)deserializer.Deserialize(reader);
            }
        }

        #region Cancelación.
        /// <summary>
        /// Consulta CFDI hacia el SAT (utilizando el servicio de BRALADOR)
        /// </summary>
        /// <param name="uuid">Indica el UUID del CFDI.</param>
        /// <param name="rfcEmisor">Indica el RFC Emisor, obtenido de la estructura del CFDI.</param>
        /// <param name="rfcReceptor">Indica el RFC Receptor, obtenido de la estructura del CFDI.</param>
        /// <param name="total">Indica el Total del CFDI.</param>
        /// <param name="sello8UltimosCaracteres">Indica los últimos 8 caracteres del sello del CFDI.</param>
        /// <param name="tipoComprobante">Indica el ambiente del servicio a utilizar.</param>
        /// <param name="usuario">Indica el Usuario de BRALADOR</param>
        /// <param name="pass">Indica el password del usuario BRALADOR.</param>
        /// <returns></returns>
        private string ConsultaCFDIConBralador(string uuid, string rfcEmisor, string rfcReceptor, decimal total, string sello8UltimosCaracteres, CancelEndpoints.EndpointChoice tipoComprobante, string usuario, string pass)
        {
            // Starts from the client's configured endpoint. The switch replaces only the address
            // for http values; for addresses starting with "https" it also replaces the binding
            // with a BasicHttpBinding that uses transport security. An EndpointChoice outside the
            // three cases keeps the configured address and binding.
            CancelacionClient oServicio = new CancelacionClient();

            switch (tipoComprobante)
            {
                case CancelEndpoints.EndpointChoice.cditPruebas:
                    // The same resource string is read three times here: once for the scheme test
                    // and once in each branch to build the address.
                    if (StringResources.Get(1861).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));

                    break;

                case CancelEndpoints.EndpointChoice.cditProduccion:
                    if (StringResources.Get(1988).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));

                    break;

                case CancelEndpoints.EndpointChoice.cditPruebasEO:
                    if (StringResources.Get(2124).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));

                    break;
            }

            // A successful call returns the service's XML text, and a service fault returns an
            // error sentence instead, so the caller gets a string in both cases and must tell them
            // apart by content.
            string xmlResponse = "";

            try
            {
                // The total is sent as text formatted with the current thread culture, for example
                // 2333.00m becomes "2333.00" under the culture the constructor sets.
                xmlResponse = oServicio.consultaSATCFDI(usuario, pass, uuid, rfcEmisor, rfcReceptor, total.ToString(),
                    sello8UltimosCaracteres);

                return xmlResponse;
            }
            catch (System.ServiceModel.FaultException<braladorServiceFault> ex)
            {
                // A fault carrying braladorServiceFault detail is turned into a readable message
                // that embeds codigo, error and detalle, so it does not reach the caller as an
                // exception.
                return string.Format("Error procesado en el servicio de Bralador Cancelación. Código:{0}, Error asociado*:{1}, Detalle: {2}",
                    ex.Detail.codigo, ex.Detail.error, ex.Detail.detalle);
            }
            catch (Exception)
            {
                // Any other failure, such as a transport error or timeout, is rethrown with its
                // original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Realiza la consulta del QR34 desde el servicio del SAT.
        /// </summary>
        /// <param name="uuid">Ej: B291A225-67E0-4831-A31D-467BF941A0B6</param>
        /// <param name="rfcEmisor">Ej: AAA010101AAA</param>
        /// <param name="rfcReceptor">Ej: AAA010102BBB</param>
        /// <param name="total">Ej: 2333.00</param>
        /// <param name="sellocfd8">Ej: Sello8Caracteres</param>
        /// <param name="tipoComprobante">Indica el ambiente del servicio a utilizar.</param>
        /// <returns>Resultado de la consulta con los datos del acuse.</returns>
        public ReturnQrAcuse QueryCfdiQr(string uuid, string rfcEmisor, string rfcReceptor, decimal total,
            string sellocfd8, CancelEndpoints.EndpointChoice tipoComprobante)
        {
            // Uses a client separate from CancelacionClient, with its own endpoints: the test
            // choice uses one resource address and the production and EO choices share another.
            // Every case forces transport security.
            MiteRia.srvSatConsultaQR.ConsultaCFDIServiceClient oServicio = new MiteRia.srvSatConsultaQR.ConsultaCFDIServiceClient();

            // An EndpointChoice outside these cases leaves the client's configured endpoint and
            // binding in place.
            switch (tipoComprobante)
            {
                case CancelEndpoints.EndpointChoice.cditPruebas:
                    // objBinding is declared in the first case and reused in the second, which C#
                    // allows because switch sections share one scope.
                    BasicHttpBinding objBinding = new BasicHttpBinding();
                    objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2316));
                    oServicio.Endpoint.Binding = objBinding;
                    break;

                case CancelEndpoints.EndpointChoice.cditProduccion:
                case CancelEndpoints.EndpointChoice.cditPruebasEO:
                    // Sets the validation callback for the whole process, replacing any earlier
                    // one. It stays in force after this method returns and applies to every later
                    // HTTPS connection. The callback accepts a server certificate only when there
                    // are no SSL policy errors.
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateRemoteCertificate);
                    objBinding = new BasicHttpBinding();
                    objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2462));
                    oServicio.Endpoint.Binding = objBinding;
                    break;
            }

            // A placeholder that the service result replaces on a successful call.
            MiteRia.srvSatConsultaQR.Acuse oAcuse = new MiteRia.srvSatConsultaQR.Acuse();
            var oReturn = new ReturnQrAcuse();

            try
            {
                //Se invoca el servicio del SAT
                rfcReceptor = rfcReceptor.Replace("&", "&amp;");
                // Ampersands in both RFCs are escaped as the XML entity &amp; before they go into
                // the formatted query text; for example "A&B010101AAA" becomes "A&amp;B010101AAA".
                // The other values are inserted unchanged.
                rfcEmisor = rfcEmisor.Replace("&", "&amp;");

                // The query text is the resource format string filled with uuid, the two RFCs,
                // total and the last eight seal characters in that order. The total is formatted
                // with the current culture.
                oAcuse = oServicio.Consulta(string.Format(StringResources.Get(2608),
                    uuid, rfcEmisor, rfcReceptor, total, sellocfd8));

                // Procesado is set to true only once the service has answered. The status fields
                // are copied as returned and may be null or empty if the service leaves them out.
                oReturn.Procesado = true;
                oReturn.CodigoEstatus = oAcuse.CodigoEstatus;
                oReturn.EsCancelable = oAcuse.EsCancelable;
                oReturn.Estado = oAcuse.Estado;
                oReturn.EstatusCancelacion = oAcuse.EstatusCancelacion;

                // Serializes the whole Acuse again so the caller gets the full reply as XML text
                // along with the single copied fields.
                XmlDocument xmlDoc = ConvertirObjetoXml(oAcuse);

                if (xmlDoc != null)
                {
                    // AcuseXml is set only when the serialized text is non-empty; otherwise it
                    // keeps its default value.
                    if (xmlDoc.InnerXml.Length > 0) oReturn.AcuseXml = xmlDoc.InnerXml;
                }

                return oReturn;
            }
            catch (FaultException<braladorServiceFault> exception)
            {
                // A service fault becomes error code codigo and detail "error.detalle", for
                // example codigo "301" with error "X" and detalle "Y" gives "X.Y".
                oReturn.Procesado = false;
                oReturn.CodigoError = exception.Detail.codigo;
                oReturn.ErrorDetalle = exception.Detail.error + "." + exception.Detail.detalle;
                return oReturn;
            }
            catch (Exception exception)
            {
                // Every other failure inside the call, including transport and serialization
                // errors, gives code "-1" and the exception message. This method returns a result
                // for call failures rather than throwing.
                oReturn.CodigoError = "-1";
                oReturn.ErrorDetalle = exception.Message;
                oReturn.Procesado = false;
                return oReturn;
            }
        }
        #endregion

        /// <summary>
        /// Consulta los documentos relacionados de un UUID mediante el servicio de BRALADOR.
        /// </summary>
        /// <param name="usuario">Cuenta de BRALADOR.</param>
        /// <param name="pass">Password de la cuenta de BRALADOR.</param>
        /// <param name="tipoConsulta">Indica si la consulta se realiza como emisor o receptor.</param>
        /// <param name="rfcEmisor">RFC del emisor del CFD.</param>
        /// <param name="rfcReceptor">RFC del receptor del CFD.</param>
        /// <param name="pathCer">Path del archivo CER.</param>
        /// <param name="pathKey">Path del archivo KEY.</param>
        /// <param name="passwordCertificado">Password del certificado.</param>
        /// <param name="uuid">UUID a consultar.</param>
        /// <param name="Cadena">Cadena de error.</param>
        /// <param name="tipoComprobante">Indica el ambiente del servicio a utilizar.</param>
        /// <returns>Respuesta de la consulta de documentos relacionados.</returns>
        public ReturnDocumentosRelacionados QueryRelatedDocuments(string usuario, string pass,
           tipoConsultaRelacionados tipoConsulta, string rfcEmisor, string rfcReceptor, string pathCer, string pathKey,
           string passwordCertificado, string uuid, ref string Cadena, CancelEndpoints.EndpointChoice tipoComprobante)
        {
            // The RFC the certificate is checked against, taken from the emisor or the receptor
            // depending on tipoConsulta.
            string rfcCertificado = "";

            // Both account values must be non-empty. The RFCs are checked later, depending on the
            // query type.
            if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(pass))
                throw new Exception("Ingrese la cuenta, password o RFC receptor del CFD.");

            if (string.IsNullOrEmpty(uuid))
                throw new Exception(StringResources.Get(2845));

            // Only the RFC for the chosen side is kept. The other one is set to null so the
            // service call carries a single RFC, and the certificate must belong to the kept one.
            // Any tipoConsulta other than Emisor or Receptor throws.
            switch (tipoConsulta)
            {
                case tipoConsultaRelacionados.Emisor:
                    if (string.IsNullOrEmpty(rfcEmisor))
                        throw new Exception(StringResources.Get(2904));

                    rfcCertificado = rfcEmisor;
                    rfcReceptor = null;
                    break;

                case tipoConsultaRelacionados.Receptor:
                    if (string.IsNullOrEmpty(rfcReceptor))
                        throw new Exception(StringResources.Get(3017));

                    rfcCertificado = rfcReceptor;
                    rfcEmisor = null;
                    break;

                default:
                    throw new Exception("El tipo de consulta a realizar no se encuentra válida, por favor indíquelo.");
            }

            //Definir el folder donde se guardará el SAT.
            string pathMain = Path.Combine(AppPaths.GetDataPath(), "Files");
            // Set once the PFX has been created; the service call reads this path.
            string fileToSend = null;

            // Both files must pass the type checks before any certificate work or file writing
            // happens; either failure throws the same resource message.
            if (!FileHelpers.IsFileOfType(pathCer, StringResources.Get(151)) || !FileHelpers.IsFileOfType(pathKey, StringResources.Get(158)))
                throw new Exception(StringResources.Get(165));

            //Validamos información en modo Local.
            if (!CancellationBridge.ValidateCertificate(pathCer, pathKey, passwordCertificado, rfcCertificado, DateTime.Now, pathMain, ref Cadena))
                throw new Exception("Falló Validación de Certificado Local: " + Cadena);

            // Writes a PFX whose path is pathCer with its last three characters replaced by the
            // resource suffix; for example "C:\certs\abc.cer" becomes "C:\certs\abc." plus that
            // suffix. pathCer must be at least three characters long or Substring throws. The
            // password is passed by ref, so whatever CreatePfx leaves in it is what is sent with
            // the PFX.
            if (!CancellationBridge.CreatePfx(pathCer, pathKey, ref passwordCertificado, pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358), ref Cadena, pathMain))
                throw new Exception(StringResources.Get(365) + Cadena);

            // Rebuilt from the same expression as the path given to CreatePfx. The two must stay
            // identical or the file read later is not the one just written.
            fileToSend = pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358);

            var nreturn = new ReturnDocumentosRelacionados();
            // Endpoint selection is the same as in ConsultaCFDIConBralador: the address comes from
            // the choice, and a transport-secured binding is added only for https addresses.
            CancelacionClient oServicio = new CancelacionClient();

            switch (tipoComprobante)
            {
                case CancelEndpoints.EndpointChoice.cditPruebas:
                    if (StringResources.Get(1861).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                    break;

                case CancelEndpoints.EndpointChoice.cditProduccion:
                    if (StringResources.Get(1988).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                    break;

                case CancelEndpoints.EndpointChoice.cditPruebasEO:
                    if (StringResources.Get(2124).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding_EO = new BasicHttpBinding();
                        objBinding_EO.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));
                        oServicio.Endpoint.Binding = objBinding_EO;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));
                    break;
            }

            string xmlResponse = "";

            try
            {
                // This existence check is inside the try, so a missing PFX here gives Procesado =
                // false with code "-1" rather than an exception. The cancellation methods check
                // the file before their try and throw.
                if (!File.Exists(fileToSend))
                    throw new Exception(StringResources.Get(615));

                // The receptor is passed before the emisor, and exactly one of them is null
                // according to tipoConsulta. The PFX bytes are read fresh from disk for the call.
                xmlResponse = oServicio.cfdiRelacionado(usuario, pass, rfcReceptor, rfcEmisor, uuid,
                    FileHelpers.ReadFileBytes(fileToSend), passwordCertificado);

                // Parsing runs inside the try, so malformed response XML ends in the generic catch
                // with code "-1".
                this.ProcesaResultadoServicioconsultaRelacionadosBralador(xmlResponse, ref nreturn, uuid);
                // The success fields are set only after parsing succeeded, so Procesado = true
                // always comes with a filled Result.
                nreturn.Procesado = true;
                nreturn.CodigoError = "";
                nreturn.ErrorDetalle = "";
                return nreturn;
            }
            catch (System.ServiceModel.FaultException<braladorServiceFault> ex)
            {
                nreturn.Procesado = false;
                nreturn.CodigoError = ex.Detail.codigo;
                nreturn.ErrorDetalle = ex.Detail.error + "." + ex.Detail.detalle;
                return nreturn;
            }
            catch (Exception ex)
            {
                nreturn.Procesado = false;
                nreturn.CodigoError = "-1";
                nreturn.ErrorDetalle = ex.Message;
                return nreturn;
            }
        }

        /// <summary>
        /// Procesa la respuesta de la consulta de documentos relacionados.
        /// </summary>
        /// <param name="resultado">Respuesta del servicio.</param>
        /// <param name="nreturn">Respuesta de la consulta.</param>
        /// <param name="uuid">UUID consultado.</param>
        private void ProcesaResultadoServicioconsultaRelacionadosBralador(string resultado, ref ReturnDocumentosRelacionados nreturn, string uuid)
        {
            // The unmodified reply is kept for AcuseXml; only the working copy is trimmed and
            // wrapped.
            string original = resultado;
            // Only this exact UTF-8 declaration spelling is removed. It has to go because the
            // reply is then placed between the two resource fragments, and a declaration in the
            // middle of a document would make LoadXml fail. A declaration written differently
            // stays and fails parsing.
            resultado = resultado.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
            // Only CRLF pairs are removed; lone line feeds stay in the text.
            resultado = resultado.Replace("\r\n", "");
            resultado = StringResources.Get(3271) + resultado + StringResources.Get(3599);

            XmlDocument xmlDoc = new XmlDocument();

            try
            {
                // Loading into the DOM works only as a well-formedness check; the document itself
                // is not read afterwards.
                xmlDoc.LoadXml(resultado);

                // Deserializes the wrapped text as ProcesarRespuestaResponse and keeps only its
                // ProcesarRespuestaResult, so the wrapper fragments must produce that type's root
                // element.
                nreturn.Result = this.DeserializaObjetoXml<MiteRia.Cancelacion.Clases.ProcesarRespuestaResponse>(resultado).ProcesarRespuestaResult;
                nreturn.AcuseXml = original;
            }
            catch (Exception exception)
            {
                // Replaces the original exception with a plain Exception carrying only its
                // message, which drops the original type and stack. The caller's generic catch
                // then reports it as code "-1".
                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Cancela el conjunto de UUIDs indicado.
        /// </summary>
        /// <param name="Cadena">Cadena de error.</param>
        /// <param name="lstUUIDs">UUIDs a cancelar.</param>
        /// <param name="usuario">Cuenta de BRALADOR.</param>
        /// <param name="pass">Password de la cuenta de BRALADOR.</param>
        /// <param name="rfcEmisor">RFC del emisor del CFD.</param>
        /// <param name="pathCer">Path del archivo CER.</param>
        /// <param name="pathKey">Path del archivo KEY.</param>
        /// <param name="passwordCertificado">Password del certificado.</param>
        /// <param name="tipoComprobante">Indica el ambiente del servicio a utilizar.</param>
        /// <returns></returns>
        public ReturnCancelacion2018 CancelCfdiByUuids(ref string Cadena, string[] lstUUIDs, string usuario, string pass, string rfcEmisor, string pathCer, string pathKey, string passwordCertificado, CancelEndpoints.EndpointChoice tipoComprobante)
        {
            #region Validaciones de Cancelación V2-2018

            // Both account values must be non-empty. rfcEmisor is not checked here but is needed
            // by the certificate validation below.
            if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(pass))
                throw new Exception("Ingrese la cuenta, password o RFC receptor del CFD.");

            // A null or empty array is rejected before any file is touched.
            if (lstUUIDs == null || lstUUIDs.Count() == 0)
                throw new Exception("Debe de especificar el conjunto de folios de cancelación para las peticiones de cancelación.");

            // Each UUID must be non-empty. Duplicates are not filtered and go to the service as
            // given.
            foreach (var item in lstUUIDs)
            {
                if (string.IsNullOrEmpty(item))
                    throw new Exception("Verifique que cada elemento de los uuids posean el folio a cancelar.");
            }

            #endregion

            //Definir el folder donde se guardará el SAT.
            string pathMain = Path.Combine(AppPaths.GetDataPath(), "Files");
            string fileToSend = null;

            // Same file type checks as in QueryRelatedDocuments, done before the certificate is
            // validated.
            if (!FileHelpers.IsFileOfType(pathCer, StringResources.Get(151)) || !FileHelpers.IsFileOfType(pathKey, StringResources.Get(158)))
                throw new Exception(StringResources.Get(165));

            //Validamos información en modo Local.
            if (!CancellationBridge.ValidateCertificate(pathCer, pathKey, passwordCertificado, rfcEmisor, DateTime.Now, pathMain, ref Cadena))
                throw new Exception("Falló Validación de Certificado Local: " + Cadena);

            // Same PFX naming rule as in QueryRelatedDocuments, based on pathCer minus its last
            // three characters.
            if (!CancellationBridge.CreatePfx(pathCer, pathKey, ref passwordCertificado, pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358), ref Cadena, pathMain))
                throw new Exception(StringResources.Get(365) + Cadena);

            fileToSend = pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358);

            // Here a missing PFX throws before the service is called, instead of being turned into
            // an error result.
            if (!File.Exists(fileToSend))
                throw new Exception(StringResources.Get(615));

            CancelacionClient oServicio = new CancelacionClient();

            // Only the address is set in the switch. An EndpointChoice outside these cases leaves
            // the configured address, which the scheme test below then examines.
            switch (tipoComprobante)
            {
                case CancelEndpoints.EndpointChoice.cditPruebas:
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                    break;

                case CancelEndpoints.EndpointChoice.cditProduccion:
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                    break;

                case CancelEndpoints.EndpointChoice.cditPruebasEO:
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));
                    break;
            }

            if (oServicio.Endpoint.Address.Uri.ToString().StartsWith("https"))
            {
                BasicHttpBinding objBinding = new BasicHttpBinding();
                objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                oServicio.Endpoint.Binding = objBinding;
            }

            string resultString = "";
            ReturnCancelacion2018 rc = new ReturnCancelacion2018();

            try
            {
                // Sends every UUID in one request, signed with the PFX bytes and the password that
                // CreatePfx may have changed.
                resultString = oServicio.cancelaCFDI(usuario, pass, rfcEmisor, FileHelpers.ReadFileBytes(fileToSend), passwordCertificado,
                   lstUUIDs);

                // The acuse is parsed before Procesado is set, so a parse failure lands in the
                // generic catch with code "-1".
                this.ProcesaResultadoCancelacion(resultString, ref rc);
                rc.Procesado = true;
                rc.CodigoError = "";
                rc.ErrorDetalle = "";
                return rc;
            }
            catch (System.ServiceModel.FaultException<braladorServiceFault> ex)
            {
                rc.Procesado = false;
                rc.CodigoError = ex.Detail.codigo;
                rc.ErrorDetalle = ex.Detail.error + "." + ex.Detail.detalle;
                // Cadena builds up across calls: a fault appends "error.detalle" with no
                // separator, while other errors append "." and the message; for example a Cadena
                // of "" and a message "Timeout" give ".Timeout".
                Cadena = Cadena + rc.ErrorDetalle;
                return rc;
            }
            catch (Exception ex)
            {
                rc.Procesado = false;
                rc.CodigoError = "-1";
                rc.ErrorDetalle = ex.Message;
                Cadena = Cadena + "." + ex.Message;
                return rc;
            }
        }

        /// <summary>
        /// CFDI que desean ser cancelados.
        /// </summary>
        /// <param name="Cadena">Cadena de error.</param>
        /// <param name="lstArchivos">Datos de los CFDI a cancelar.</param>
        /// <param name="usuario">Cuenta de BRALADOR.</param>
        /// <param name="pass">Password de la cuenta de BRALADOR.</param>
        /// <param name="rfcEmisor">RFC del emisor del CFD.</param>
        /// <param name="pathCer">Path del archivo CER.</param>
        /// <param name="pathKey">Path del archivo KEY.</param>
        /// <param name="passwordCertificado">Password del certificado.</param>
        /// <param name="tipoComprobante">Indica el ambiente del servicio a utilizar.</param>
        /// <returns></returns>
        public ReturnCancelacion2018 CancelCfdiByQrData(ref string Cadena,
            estructuraConsultaQr[] lstArchivos, string usuario, string pass, string rfcEmisor, string pathCer, string pathKey,
            string passwordCertificado, CancelEndpoints.EndpointChoice tipoComprobante)
        {
            #region Validaciones de Cancelación V2-2018

            if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(pass))
                throw new Exception("Ingrese la cuenta, password o RFC receptor del CFD.");

            if (lstArchivos == null || lstArchivos.Count() == 0)
                throw new Exception("Debe de especificar el conjunto de folios de cancelación para las peticiones de cancelación.");

            // A 1-based position used only in the error message, so a problem in the first element
            // reports index 1.
            int indice = 0;
            foreach (var item in lstArchivos)
            {
                indice++;

                // A null element throws a message that carries no index.
                if (item == null)
                    throw new Exception("Debe de especificar los datos obligatorios para cancelar el UUID: # ");

                // uuid, rfcReceptor, selloCfd8 and motivoCancelacion must all be non-empty; total
                // is a value type and is not checked.
                if (string.IsNullOrEmpty(item.uuid) || string.IsNullOrEmpty(item.rfcReceptor)
                    || string.IsNullOrEmpty(item.selloCfd8) || string.IsNullOrEmpty(item.motivoCancelacion))
                    throw new Exception(string.Format("Debe de indicar todos los datos obligatorios para la cancelación de un UUID. Verificar el índice: {0}", indice));
            }

            #endregion

            // The PFX is created before the folios are screened, so the certificate work happens
            // even when no folio qualifies.
            string pathMain = Path.Combine(AppPaths.GetDataPath(), "Files");

            string fileToSend = null;

            if (!FileHelpers.IsFileOfType(pathCer, StringResources.Get(151)) || !FileHelpers.IsFileOfType(pathKey, StringResources.Get(158)))
                throw new Exception(StringResources.Get(165));

            //Validamos información en modo Local.
            if (!CancellationBridge.ValidateCertificate(pathCer, pathKey, passwordCertificado, rfcEmisor, DateTime.Now, pathMain, ref Cadena))
                throw new Exception("Falló Validación de Certificado Local: " + Cadena);

            if (!CancellationBridge.CreatePfx(pathCer, pathKey, ref passwordCertificado, pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358), ref Cadena, pathMain))
                throw new Exception(StringResources.Get(365) + Cadena);

            fileToSend = pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358);

            if (!File.Exists(fileToSend))
                throw new Exception(StringResources.Get(615));

            CancelacionClient oServicio = new CancelacionClient();

            switch (tipoComprobante)
            {
                case CancelEndpoints.EndpointChoice.cditPruebas:
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                    break;

                case CancelEndpoints.EndpointChoice.cditProduccion:
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                    break;

                case CancelEndpoints.EndpointChoice.cditPruebasEO:
                    oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));
                    break;
            }

            // Same scheme-based binding choice as in CancelCfdiByUuids.
            if (oServicio.Endpoint.Address.Uri.ToString().StartsWith("https"))
            {
                BasicHttpBinding objBinding = new BasicHttpBinding();
                objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                oServicio.Endpoint.Binding = objBinding;
            }

            // The UUIDs that pass screening and will be sent for cancellation.
            List<string> uuidsEnvios = new List<string>();
            // Readable descriptions of the folios left out, returned to the caller in
            // UuidsNoProcesados.
            List<string> uuidsRechazados = new List<string>();

            foreach (var folio in lstArchivos)
            {
                // Each folio is screened with its own status query, one network call per folio,
                // made in order before the single cancellation request. The issuer RFC comes from
                // this method's argument and not from the folio. For production and EO this also
                // installs the process-wide certificate callback.
                var resResult = this.QueryCfdiQr(
                    folio.uuid,
                    rfcEmisor,
                    folio.rfcReceptor,
                    folio.total,
                    folio.selloCfd8,
                    tipoComprobante);

                // A folio whose status query failed is rejected with the resource text in place of
                // the state and empty cancellability fields; the query's own error detail is not
                // kept.
                if (!resResult.Procesado)
                {
                    uuidsRechazados.Add(
                             string.Format("Folio UUID: {0}, SAT Estado:{1}, EsCancelable:{2}, EstatusCancelacion:{3}",
                             folio.uuid,
                             StringResources.Get(4285),
                             "",
                             ""
                            ));
                    continue;
                }

                // A folio is sent only when its state equals "Vigente" in any letter case and its
                // cancellation status is not the resource value 4206, also compared ignoring case.
                // For example Estado "vigente" with another status is sent, while Estado
                // "Cancelado" is rejected.
                if (resResult.Estado.Equals("Vigente", StringComparison.InvariantCultureIgnoreCase) && !resResult.EstatusCancelacion.Equals(StringResources.Get(4206), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Only the bare UUID goes into the request; the other folio fields served only
                    // the screening query.
                    uuidsEnvios.Add(folio.uuid);
                    continue;
                }

                // Records the state, cancellability and cancellation status the query returned so
                // the caller can see why the folio was left out.
                uuidsRechazados.Add(
                    string.Format("Folio UUID: {0}, SAT Estado:{1}, EsCancelable:{2}, EstatusCancelacion:{3}",
                    folio.uuid,
                    resResult.Estado,
                    resResult.EsCancelable,
                    resResult.EstatusCancelacion
                    ));
            }

            ReturnCancelacion2018 rc = new ReturnCancelacion2018();

            // When no folio qualifies, the service is not called and the result gets code "-1000"
            // with every rejection attached.
            if (uuidsEnvios.Count == 0)
            {
                rc.Procesado = false;
                rc.CodigoError = "-1000";
                rc.ErrorDetalle = "No se han encontrado UUIDs para cancelar.";
                rc.UuidsNoProcesados = uuidsRechazados;
                return rc;
            }

            // When only some folios were rejected, the request still goes ahead and the rejections
            // travel with the result.
            if (uuidsRechazados.Count > 0)
                rc.UuidsNoProcesados = uuidsRechazados;

            string resultString = "";

            try
            {
                // The provider receives the bare UUIDs of the folios that qualified, as in
                // CancelCfdiByUuids.
                resultString = oServicio.cancelaCFDI(usuario, pass, rfcEmisor, FileHelpers.ReadFileBytes(fileToSend), passwordCertificado,
                   uuidsEnvios.ToArray());

                // Parses the acuse into rc. The UuidsNoProcesados set above stay in place because
                // the parser fills only AcuseBE.
                this.ProcesaResultadoCancelacion(resultString, ref rc);
                rc.Procesado = true;
                rc.CodigoError = "";
                rc.ErrorDetalle = "";
                return rc;
            }
            catch (System.ServiceModel.FaultException<braladorServiceFault> ex)
            {
                rc.Procesado = false;
                rc.CodigoError = ex.Detail.codigo;
                rc.ErrorDetalle = ex.Detail.error + "." + ex.Detail.detalle;
                Cadena = Cadena + rc.ErrorDetalle;
                return rc;
            }
            catch (Exception ex)
            {
                rc.Procesado = false;
                rc.CodigoError = "-1";
                rc.ErrorDetalle = ex.Message;
                Cadena = Cadena + "." + ex.Message;
                return rc;
            }
        }

        /// <summary>
        /// Procesa el acuse de la cancelación.
        /// </summary>
        /// <param name="resulString">Resultado de la cancelación.</param>
        /// <param name="nreturn">Resultado de la operación.</param>
        private void ProcesaResultadoCancelacion(string resulString, ref ReturnCancelacion2018 nreturn)
        {
            XmlDocument xmlDoc = new XmlDocument();
            MiteRia.Cancelacion.Clases.Acuse acuse = null;

            try
            {
                // Loading into the DOM only checks that the text is well-formed; the document is
                // not used afterwards.
                xmlDoc.LoadXml(resulString);

                // The same text is deserialized again into the typed Acuse that the fields below
                // are copied from.
                acuse = DeserializaObjetoXml<MiteRia.Cancelacion.Clases.Acuse>(resulString);

                nreturn.AcuseBE = new MiteRia.Cancelacion.Acuse();
                // The raw acuse text is kept so the caller has the signed document as it was
                // received.
                nreturn.AcuseBE.AcuseXml = resulString;
                nreturn.AcuseBE.Fecha = acuse.Fecha;
                nreturn.AcuseBE.Rfc = acuse.RfcEmisor;
                nreturn.AcuseBE.Status = acuse.CodEstatus;

                // The signature value bytes are stored as Base64 text in Sello.
                nreturn.AcuseBE.Sello = Convert.ToBase64String(acuse.Signature.SignatureValue);

                // The detail list is always created, so it is empty rather than null when the
                // acuse carries no folios.
                nreturn.AcuseBE.AcuseDetalle = new List<MiteRia.Cancelacion.AcuseDetalle>();

                if (acuse.Folios != null)
                {
                    // One detail entry per folio in the acuse, carrying the UUID and that UUID's
                    // own status.
                    foreach (var item in acuse.Folios)
                    {
                        var detalle = new MiteRia.Cancelacion.AcuseDetalle()
                        {
                            UUID = item.UUID,
                            Status = item.EstatusUUID
                        };
                        nreturn.AcuseBE.AcuseDetalle.Add(detalle);
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows with the original stack; the public method's generic catch reports it
                // as code "-1".
                throw;
            }
        }

        #region Otros Servicios de Cancelación de BRALADOR.

        /// <summary>
        /// Consulta las peticiones pendientes por aprobar en el portal del SAT.
        /// </summary>
        /// <param name="usuario">Cuenta configurada en el servicio de BRALADOR.</param>
        /// <param name="pass">Password de la cuenta configurada en el servicio de BRALADOR.</param>
        /// <param name="rfcReceptor">RFC del receptor CFD.</param>
        /// <param name="tipoComprobante">Indica el ambiente del servicio a utilizar.</param>
        /// <returns>Respuesta del servicio especializado para peticiones pendientes.</returns>
        public ReturnPeticionesPendientes QueryPendingRequests(string usuario, string pass, string rfcReceptor, CancelEndpoints.EndpointChoice tipoComprobante)
        {
            // Both account values must be non-empty.
            if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(pass))
                throw new Exception("Ingrese la cuenta, password o RFC receptor del CFD.");

            // The receiver RFC is required because the pending requests are listed for that
            // taxpayer.
            if (string.IsNullOrEmpty(rfcReceptor))
                throw new Exception("Debe de indicar el RFC del receptor del CFD proporcionado por el servicio de BRALADOR.");

            // Endpoint selection is the same as in ConsultaCFDIConBralador. This call sends no
            // certificate, so no PFX is created.
            CancelacionClient oServicio = new CancelacionClient();

            switch (tipoComprobante)
            {
                case CancelEndpoints.EndpointChoice.cditPruebas:
                    if (StringResources.Get(1861).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                    break;

                case CancelEndpoints.EndpointChoice.cditProduccion:
                    if (StringResources.Get(1988).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                    break;

                case CancelEndpoints.EndpointChoice.cditPruebasEO:
                    if (StringResources.Get(2124).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding_EO = new BasicHttpBinding();
                        objBinding_EO.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));
                        oServicio.Endpoint.Binding = objBinding_EO;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));

                    break;
            }

            string xmlResponse = "";
            var oReturn = new ReturnPeticionesPendientes();

            try
            {
                // Only the account and the receiver RFC are sent.
                xmlResponse = oServicio.peticionesPendientes(
                    usuario,
                    pass,
                    rfcReceptor
                    );

                // Parsing happens inside the try, so a malformed reply gives code "-1" instead of
                // an exception.
                this.ProcesarRespuestaPeticionesPendientes(xmlResponse, ref oReturn);
                oReturn.Procesado = true;
                oReturn.CodigoError = "";
                oReturn.ErrorDetalle = "";
                return oReturn;

            }
            catch (System.ServiceModel.FaultException<braladorServiceFault> ex)
            {
                oReturn.Procesado = false;
                oReturn.CodigoError = ex.Detail.codigo;
                oReturn.ErrorDetalle = ex.Detail.error + "." + ex.Detail.detalle;
                return oReturn;
            }
            catch (Exception ex)
            {
                oReturn.Procesado = false;
                oReturn.CodigoError = "-1";
                oReturn.ErrorDetalle = ex.Message;
                return oReturn;
            }
        }

        private void ProcesarRespuestaPeticionesPendientes(string respuesta, ref ReturnPeticionesPendientes nreturn)
        {
            // Every occurrence of the resource 4634 text is replaced with the resource 4701 text
            // before parsing; the unmodified reply is what is stored in AcuseXml.
            string respuestaCleaned = respuesta.Replace(StringResources.Get(4634), StringResources.Get(4701));

            XmlDocument xmlDoc = new XmlDocument();

            MiteRia.Cancelacion.Clases.AcusePeticionesPendientes acuse = null;

            try
            {
                // Loading only checks that the cleaned text is well-formed before deserialization.
                xmlDoc.LoadXml(respuestaCleaned);

                //Generar el XML a deserializar de la consulta Peticiones Pendientes
                acuse = DeserializaObjetoXml<MiteRia.Cancelacion.Clases.AcusePeticionesPendientes>(respuestaCleaned);

                nreturn.CodEstatus = acuse.CodEstatus;
                // The description is derived from the code just copied, so it follows CodEstatus
                // exactly.
                nreturn.CodEstatusDescripcion = AyudaPeticionCancelacionPendientes(nreturn.CodEstatus);
                nreturn.UUID = acuse.UUID;
                nreturn.AcuseXml = respuesta;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps a pending-request status code to a fixed Spanish description. Matching is exact and
        /// case-sensitive: "PC01" matches but "pc01" does not. Any other value, including null,
        /// falls to the default resource text.
        /// </summary>
        private static string AyudaPeticionCancelacionPendientes(string codEstatus)
        {
            string resultado = "";

            switch (codEstatus)
            {
                case "PC01":
                    resultado = "Hay peticiones de cancelación: Pendientes por atender.";
                    break;

                case "PC02":
                    resultado = "La petición pendiente de cancelación se encuentra vigente: Falta que el contribuyente receptor apruebe o rechace la cancelación.";
                    break;

                case "PC03":
                    resultado = "La petición pendiente de cancelación no se encuentra vigente: El contribuyente receptor no respondio la petición de cancelación en el límite de tiempo establecido.";
                    break;

                case "PC04":
                    resultado = "No hay peticiones pendientes de cancelación.";
                    break;

                default:
                    resultado = StringResources.Get(5013);
                    break;
            }

            return resultado;
        }

        #region Aceptación Rechazo 2018

        /// <summary>
        /// Realiza el procesamiento de las peticiones pendientes para aprobar o rechazar la cancelación de UUID.
        /// </summary>
        /// <param name="usuario">Cuenta de BRALADOR</param>
        /// <param name="pass">Password de la cuenta de BRALADOR.</param>
        /// <param name="rfcReceptor">RFC del receptor del CFD.</param>
        /// <param name="pathCer">Path del archivo CER.</param>
        /// <param name="pathKey">Path del archivo KEY.</param>
        /// <param name="passwordCertificado">Password del certificado.</param>
        /// <param name="Cadena">Cadena de error.</param>
        /// <param name="folios">Conjunto de objetos Folios a procesar con los estatus correspondientes para aprobación o rechazo.</param>
        /// <param name="tipoComprobante">Indica el ambiente del servicio a utilizar.</param>
        /// <returns>Objeto acuse que contiene el resultado de la operación.</returns>
        public ReturnAceptacionRechazoResult ProcessAcceptanceRejection(string usuario,
            string pass, string rfcReceptor, string pathCer, string pathKey, string passwordCertificado, ref string Cadena,
            folios[] folios, CancelEndpoints.EndpointChoice tipoComprobante)
        {
            // Both account values must be non-empty.
            if (string.IsNullOrEmpty(usuario) || string.IsNullOrEmpty(pass))
                throw new Exception("Ingrese la cuenta, password o RFC receptor del CFD.");

            // A null or empty folio array is rejected before any file is touched.
            if (folios == null || folios.Length == 0)
                throw new Exception("Debe de indicar todas las transacciones pendientes de aprobación ó rechazo de cancelación del SAT.");

            foreach (var folio in folios)
            {
                // Each folio must be non-null, carry a uuid and have respuestaSpecified set; under
                // the XmlSerializer Specified convention a false flag leaves respuesta out of the
                // request.
                if (folio == null || (!folio.respuestaSpecified || string.IsNullOrEmpty(folio.uuid)))
                    throw new Exception("Ingrese los datos obligatorios del folio de la peticion para la aprobación o rechazo de cancelación del cliente. Ej. Bralador.folio[] parámetro Folios tiene los datos null.");
            }

            //Definir el folder donde se guardará el SAT.
            string pathMain = Path.Combine(AppPaths.GetDataPath(), "Files");
            string fileToSend = null;

            // Same file type checks as the other signing methods.
            if (!FileHelpers.IsFileOfType(pathCer, StringResources.Get(151)) || !FileHelpers.IsFileOfType(pathKey, StringResources.Get(158)))
                throw new Exception(StringResources.Get(165));

            //Validamos información en modo Local.
            if (!CancellationBridge.ValidateCertificate(pathCer, pathKey, passwordCertificado, rfcReceptor, DateTime.Now, pathMain, ref Cadena))
                throw new Exception("Falló Validación de Certificado Local: " + Cadena);

            // Same PFX naming rule; here the certificate was validated against rfcReceptor, since
            // the receiver signs this reply.
            if (!CancellationBridge.CreatePfx(pathCer, pathKey, ref passwordCertificado, pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358), ref Cadena, pathMain))
                throw new Exception(StringResources.Get(365) + Cadena);

            fileToSend = pathCer.Substring(0, pathCer.Length - 3) + StringResources.Get(358);

            // A missing PFX throws here, before the service is called.
            if (!File.Exists(fileToSend))
                throw new Exception(StringResources.Get(615));

            //Indicar la URL del servicio a consumir.
            CancelacionClient oServicio = new CancelacionClient();

            // Endpoint selection is the same as in ConsultaCFDIConBralador, with the binding
            // replaced only for https addresses.
            switch (tipoComprobante)
            {
                case CancelEndpoints.EndpointChoice.cditPruebas:
                    if (StringResources.Get(1861).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1861));
                    break;

                case CancelEndpoints.EndpointChoice.cditProduccion:
                    if (StringResources.Get(1988).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding = new BasicHttpBinding();
                        objBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                        oServicio.Endpoint.Binding = objBinding;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(1988));
                    break;

                case CancelEndpoints.EndpointChoice.cditPruebasEO:
                    if (StringResources.Get(2124).StartsWith("https"))
                    {
                        BasicHttpBinding objBinding_EO = new BasicHttpBinding();
                        objBinding_EO.Security.Mode = BasicHttpSecurityMode.Transport;
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));
                        oServicio.Endpoint.Binding = objBinding_EO;
                    }
                    else
                        oServicio.Endpoint.Address = new EndpointAddress(StringResources.Get(2124));

                    break;
            }

            string xmlResponse = "";

            var oReturn = new ReturnAceptacionRechazoResult();

            try
            {
                // The folio array is sent as given, together with the PFX bytes and the password
                // that CreatePfx may have changed.
                xmlResponse = oServicio.procesarRespuesta(
                    usuario,
                    pass,
                    rfcReceptor,
                    folios, FileHelpers.ReadFileBytes(fileToSend), passwordCertificado
                    );

                // A reply that cannot be parsed, including an unknown response type in any folio,
                // ends in the generic catch with code "-1".
                this.ProcesarRespuestaAceptacionRechazo(xmlResponse, ref oReturn);
                oReturn.Procesado = true;
                oReturn.CodigoError = "";
                oReturn.ErrorDetalle = "";
                return oReturn;
            }
            catch (System.ServiceModel.FaultException<braladorServiceFault> ex)
            {
                oReturn.Procesado = false;
                oReturn.CodigoError = ex.Detail.codigo;
                oReturn.ErrorDetalle = ex.Detail.error + "." + ex.Detail.detalle;
                // Cadena gets "error.detalle" appended with no separator, the same way the
                // cancellation methods do it.
                Cadena = Cadena + oReturn.ErrorDetalle;
                return oReturn;
            }
            catch (Exception ex)
            {
                oReturn.Procesado = false;
                oReturn.CodigoError = "-1";
                oReturn.ErrorDetalle = ex.Message;
                Cadena = Cadena + "." + ex.Message;
                return oReturn;
            }
        }

        /// <summary>
        /// Procesa la estructura del acuse de respuesta a la aceptación / rechazo de cancelación.
        /// </summary>
        /// <param name="respuesta">Cadena serializada del acuse que llega del SAT.</param>
        /// <param name="nreturn">Referencia de retorno con los atributos necesarios para ser entregado al cliente.</param>
        private void ProcesarRespuestaAceptacionRechazo(string respuesta, ref ReturnAceptacionRechazoResult nreturn)
        {
            // Every occurrence of the resource 5256 text is replaced with the resource 5303 text
            // before parsing; AcuseXML keeps the unmodified reply.
            string respuestaCleaned = respuesta.Replace(StringResources.Get(5256), StringResources.Get(5303));

            XmlDocument xmlDoc = new XmlDocument();
            MiteRia.Cancelacion.Clases.AcuseAceptacionRechazo acuse = null;

            try
            {
                // Loading only checks that the cleaned text is well-formed before deserialization.
                xmlDoc.LoadXml(respuestaCleaned);
                acuse = DeserializaObjetoXml<MiteRia.Cancelacion.Clases.AcuseAceptacionRechazo>(respuestaCleaned);

                nreturn.AcuseXML = respuesta;
                nreturn.RfcReceptor = acuse.RfcReceptor;
                nreturn.RfcPac = acuse.RfcPac;
                nreturn.CodEstatus = acuse.CodEstatus;
                nreturn.Fecha = acuse.Fecha;
                // The signature value bytes are stored as Base64 text in Sello.
                nreturn.Sello = Convert.ToBase64String(acuse.Signature.SignatureValue);

                // Here a reply without folios gives Folios = null, while the cancellation acuse
                // gives an empty list in the same case.
                if (acuse.Folios == null)
                {
                    nreturn.Folios = null;
                }
                else
                {
                    nreturn.Folios = new List<DetalleFolios>();
                    foreach (var item in acuse.Folios)
                    {
                        DetalleFolios folio = new DetalleFolios();
                        folio.UUID = item.UUID;

                        // The reply value is upper-cased with the current culture before matching,
                        // so "Rechazo" and "rechazo" both map to Rechazo. Any other value throws
                        // and aborts the whole parse, including folios already mapped.
                        switch (item.Respuesta.ToUpper())
                        {
                            case "RECHAZO":
                                folio.Respuesta = DetalleFolios.TipoRespuesta.Rechazo;
                                break;

                            case "ACEPTACION":
                                folio.Respuesta = DetalleFolios.TipoRespuesta.Aceptacion;
                                break;

                            default:
                                throw new Exception("No se ha encontrado el tipo de acuse de proceso de petición de cancelación Aceptación / Rechazo.");
                        }

                        // The per-UUID status is copied as returned, whatever the response type.
                        folio.EstatusUUID = item.EstatusUUID;

                        nreturn.Folios.Add(folio);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Passed as the process-wide callback in QueryCfdiQr. It accepts a server certificate only
        /// when the SSL policy errors are None and ignores the sender, certificate and chain
        /// arguments.
        /// </summary>
        private static bool ValidateRemoteCertificate(Object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert,
            System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }
    }
}
