using System;
using System.Text;
using System.Xml;
using MiteRia.Returns;
using MiteRia.Utils;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using MySql.Data.MySqlClient;
using System.ServiceModel.Channels;
using System.Net;
using System.ServiceModel;


namespace MiteRia.Timbrar
{
    /// <summary>
    /// The class has no instance fields. Every call creates, uses and closes its own client, so one
    /// instance can serve any number of calls, and the only effect shared between them is the
    /// process-wide protocol change made in the constructor.
    /// </summary>
    public class TimbraBralador
    {
        public TimbraBralador()
        {
            // Printing the protocol set before and after the change shows on the console whether
            // Tls12 was already enabled when this instance was created.
            Console.WriteLine("Enabled protocols:   " + System.Net.ServicePointManager.SecurityProtocol);
            // The OR keeps whatever protocols the process already allowed and adds Tls12,
            // so HTTPS calls made later in this process can negotiate TLS 1.2. Because this
            // setting is process-wide, the first instance created changes it for every other
            // caller too.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12;
            Console.WriteLine("Enabled protocols:   " + System.Net.ServicePointManager.SecurityProtocol);
        }

        /// <summary>
        /// Deposits a document for deferred processing instead of stamping it at once. Failed input
        /// checks and a failed compression return null with the reason in msg. Once the service is
        /// called, a ReturnTimbre is always returned, with EsFacturaGlobalDepositada true and
        /// IdPeticionFacturaGlobal set only when the service accepted the deposit. That id is the
        /// pIdPeticion that ObtenTimbreFacturaGlobalDepositada expects.
        /// </summary>
        public ReturnTimbre DepositaFacturaGlobal(Definiciones.TipoTimbrado pTipoTimbrado, XmlDocument pCfdi, string pUsuario, string pPassword, string pSerie, string pIdEquipo, ref string msg)
        {
            // pSerie is not checked, so a null or empty series is passed to the service as it is.
            if (pCfdi == null || pCfdi.InnerXml.Length == 0) { msg = "Documento XML Cfdi vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pUsuario)) { msg = "Nombre de Usuario vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pPassword)) { msg = "Contraseña vacía o nula"; return null; }
            if (string.IsNullOrEmpty(pIdEquipo)) { msg = "IdEquipo vacío o nulo"; return null; }

            // A new client is created on each call, and the finally block below closes or aborts
            // it, so no channel outlives this method.
            srvBraladorTimbrador.BRALADORClient braladorTimbradorClient = new srvBraladorTimbrador.BRALADORClient();

            byte[] arraybytesComprimido = null;
            bool blnAddendaBraladorPrevia = false;
            ReturnTimbre rt = new ReturnTimbre();
            string[] arrRespuesta;

            // The switch has no default branch, so a TipoTimbrado outside these three cases keeps
            // the address and binding from the client's configuration.
            switch (pTipoTimbrado)
            {
                case Definiciones.TipoTimbrado.Productivo:

                    // The test is made on the literal address itself. Both HTTPS addresses take
                    // the first branch and get a BasicHttpBinding in Transport mode, which
                    // replaces whatever binding the configuration gave the client.
                    if ("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                    }

                    break;
                case Definiciones.TipoTimbrado.Pruebas:

                    if ("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                    }
                    break;
                case Definiciones.TipoTimbrado.PruebasInternas:
                    // This internal address begins with http, so the else branch runs: only the
                    // address changes, and the binding stays as the client's configuration set it.
                    if ("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                    }
                    break;
            }

            Console.WriteLine(string.Format("{0} - Inicia comprimir cfdi", DateTime.Now));
            // The addenda is attached before compression so that it travels with the document.
            // blnAddendaBraladorPrevia reports whether the document already carried it, and the
            // document is passed by ref, so pCfdi refers to whatever document the call leaves.
            Addenda.PegaAddendaEstandarBralador(ref pCfdi, ref blnAddendaBraladorPrevia, false);

            // The compressed bytes are the only form of the document sent. A null result stops the
            // method before the try block, so the service is never called.
            arraybytesComprimido = Compresion.ComprimeCfdiATimbrar(pCfdi);

            Console.WriteLine(string.Format("{0} - termina comprimir cfdi", DateTime.Now));

            if (arraybytesComprimido == null) { msg = "Error al preparar archivo para su envio a timbrado "; return null; }

            try
            {
                Console.WriteLine(string.Format("{0} - Inicia consumir getCFDIProcesa", DateTime.Now));
                // getCFDIProcesa answers with an array of strings, not with a stamp. Only the
                // exact two-element shape tested next counts as a deposit.
                arrRespuesta = braladorTimbradorClient.getCFDIProcesa(pUsuario, pPassword, arraybytesComprimido, pSerie, pIdEquipo);
                Console.WriteLine(string.Format("{0} - termina consumir getCFDIProcesa", DateTime.Now));

                // Example: ["Cfdi en proceso de validacion, verificar mas tarde", "4521"] is
                // matched case-insensitively and gives a deposit with id 4521. ["Rechazado", "RFC
                // inválido"] gives code 9999 with detail "Rechazado - RFC inválido".
                if (arrRespuesta.Length == 2)
                {
                    if (arrRespuesta[0].ToUpper() == "Cfdi en proceso de validacion, verificar mas tarde".ToUpper())
                    {
                        rt.EsFacturaGlobalDepositada = true;
                        // A second element that is not a whole number makes Convert.ToInt64 throw.
                        // The general catch below then turns it into code 9999 with the conversion
                        // message.
                        rt.IdPeticionFacturaGlobal = Convert.ToInt64(arrRespuesta[1]);
                    }
                    else
                    {
                        rt.EsFacturaGlobalDepositada = false;
                        rt.CodigoError = "9999";
                        rt.ErrorDetalle = string.Format("{0} - {1}", arrRespuesta[0], arrRespuesta[1]);
                    }
                }
                else
                {
                    // Any other length, such as a single element or three, is reported with its
                    // count in parentheses, followed by every element on its own line, so nothing
                    // the service sent is lost.
                    rt.EsFacturaGlobalDepositada = false;
                    rt.CodigoError = "9999";
                    rt.ErrorDetalle = "Respuesta desconocida del servicio de timbrado: (" + arrRespuesta.Length.ToString() + ")" + Environment.NewLine;
                    foreach (string strLinea in arrRespuesta)
                    {
                        rt.ErrorDetalle = rt.ErrorDetalle + strLinea + Environment.NewLine;
                    }
                }

                return rt;
            }
            catch (FaultException<srvBraladorTimbrador.BraladorException> ex)
            {
                rt.EsFacturaGlobalDepositada = false;

                rt.CodigoError = ex.Detail.codigo;
                rt.ErrorDetalle = ex.Detail.error;

                // The service message is added only when it differs from the error text, ignoring
                // case. Error "X" with message "x" gives "X"; error "X" with message "Y" gives "X
                // | Y".
                if (ex.Detail.error.ToUpper() != ex.Detail.message.ToUpper())
                {
                    rt.ErrorDetalle = rt.ErrorDetalle + " | " + ex.Detail.message;
                }

                return rt;
            }
            catch (FaultException ex)
            {
                rt.EsFacturaGlobalDepositada = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Excepcion desconocida al Depositar Cfdi: " + ex.Message;
                return rt;
            }
            catch (CommunicationException ex)
            {
                rt.EsFacturaGlobalDepositada = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Error de comunicación con el servicio: " + ex.Message;
                return rt;
            }
            catch (TimeoutException ex)
            {
                rt.EsFacturaGlobalDepositada = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "La operación del servicio ha expirado: " + ex.Message;
                return rt;
            }
            catch (Exception e)
            {
                rt.EsFacturaGlobalDepositada = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = e.Message;
                return rt;
            }
            finally
            {
                // The finally block runs on every path out of the try, including each return in
                // the catches, so the client is released whether the call succeeded or not.
                CloseOrAbortServiceChannel(braladorTimbradorClient);
            }
        }

        /// <summary>
        /// Fetches the stamp for a request id returned earlier by DepositaFacturaGlobal and joins
        /// it to pCfdi. integraTimbre requires the stamp's SelloCFD to equal pCfdi's Sello, so
        /// pCfdi must be the same sealed document that was deposited. Failed input checks return
        /// null with msg; every later outcome is a ReturnTimbre.
        /// </summary>
        public ReturnTimbre ObtenTimbreFacturaGlobalDepositada(Definiciones.TipoTimbrado pTipoTimbrado, long pIdPeticion, string pUsuario, string pPassword, ref string msg, XmlDocument pCfdi)
        {
            // Zero and negative ids are rejected before any client is created.
            if (pIdPeticion <= 0) { msg = "IdPetición inválido"; return null; }
            if (pCfdi == null || pCfdi.InnerXml.Length == 0) { msg = "Documento XML Cfdi vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pUsuario)) { msg = "Nombre de Usuario vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pPassword)) { msg = "Contraseña vacía o nula"; return null; }

            ReturnTimbre rt = new ReturnTimbre();
            XmlDocument oXmlDocSalida = null;
            string strErrorIntegraTimbre = "";

            srvBraladorTimbrador.BRALADORClient braladorTimbradorClient = new srvBraladorTimbrador.BRALADORClient();
            string[] arrRespuesta;

            switch (pTipoTimbrado)
            {
                case Definiciones.TipoTimbrado.Productivo:

                    if ("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                    }

                    break;
                case Definiciones.TipoTimbrado.Pruebas:

                    if ("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                    }
                    break;
                case Definiciones.TipoTimbrado.PruebasInternas:
                    if ("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                    }
                    break;
            }

            try
            {
                Console.WriteLine(string.Format("{0} - Inicia consumir getXMLProceso", DateTime.Now));
                // getXMLProceso is expected to return the stamp XML first and the count of
                // consumed folios second.
                arrRespuesta = braladorTimbradorClient.getXMLProceso(pUsuario, pPassword, pIdPeticion);
                Console.WriteLine(string.Format("{0} - termina consumir getXMLProceso", DateTime.Now));

                if (arrRespuesta.Length == 2)
                {
                    // An empty first element means no stamp was produced for this request, and it
                    // is reported as an invalid stamp reply.
                    if (string.IsNullOrEmpty(arrRespuesta[0]))
                    {
                        rt.IsTimbrado = false;
                        rt.CodigoError = "9999";
                        rt.ErrorDetalle = "Respuesta inválida del timbre.";
                        return rt;
                    }

                    // integraTimbre changes pCfdi in place. A null result covers an unsupported
                    // version, a parse failure or a Sello that does not match, and
                    // strErrorIntegraTimbre holds a reason only for the first two.
                    oXmlDocSalida = integraTimbre(pCfdi, arrRespuesta[0], ref strErrorIntegraTimbre);

                    if (oXmlDocSalida == null)
                    {
                        rt.IsTimbrado = false;
                        rt.CodigoError = "9999";
                        rt.ErrorDetalle = "No fue posible integrar el Timbre al Cfdi. " + strErrorIntegraTimbre;
                        return rt;
                    }

                    // false is passed because this method never attached the addenda, so
                    // ProcesaRespuestaTimbradoCorrecto calls DeleteAddendaEstandarBralador on the
                    // joined document.
                    rt = ProcesaRespuestaTimbradoCorrecto(oXmlDocSalida, false, pUsuario, pTipoTimbrado);
                    // This runs after rt has been replaced by the success result. If the count is
                    // not numeric, the general catch marks that same object IsTimbrado false with
                    // code 9999, while its Xml and Timbre stay filled in.
                    rt.FoliosConsumidosFacturaGlobal = Convert.ToInt32(arrRespuesta[1]);
                    return rt;
                }

                // Reached only when the reply does not have exactly two elements. The count and
                // every element are written into ErrorDetalle.
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Respuesta desconocida del servicio de timbrado: (" + arrRespuesta.Length.ToString() + ")" + Environment.NewLine;
                foreach (string strLinea in arrRespuesta)
                {
                    rt.ErrorDetalle = rt.ErrorDetalle + strLinea + Environment.NewLine;
                }
                return rt;
            }
            catch (FaultException<srvBraladorTimbrador.BraladorException> ex)
            {
                rt.IsTimbrado = false;

                rt.CodigoError = ex.Detail.codigo;
                rt.ErrorDetalle = ex.Detail.error;

                if (ex.Detail.error.ToUpper() != ex.Detail.message.ToUpper())
                {
                    rt.ErrorDetalle = rt.ErrorDetalle + " | " + ex.Detail.message;
                }

                return rt;
            }
            catch (FaultException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Excepcion desconocida al Consultar timbre factura global: " + ex.Message;
                return rt;
            }
            catch (CommunicationException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Error de comunicación con el servicio: " + ex.Message;
                return rt;
            }
            catch (TimeoutException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "La operación del servicio ha expirado: " + ex.Message;
                return rt;
            }
            catch (Exception e)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = e.Message;
                return rt;
            }
            finally
            {
                // Closing here also covers the early returns inside the try, such as the
                // empty-stamp and failed-integration cases.
                CloseOrAbortServiceChannel(braladorTimbradorClient);
            }
        }

        private const System.Security.Authentication.SslProtocols _Tls12 = System.Security.Authentication.SslProtocols.Tls12;
        private const SecurityProtocolType Tls12 = SecurityProtocolType.Tls12;

        /// <summary>
        /// Stamps a CFDI in one call and never returns null. Code 8888 marks bad input or a failed
        /// compression, 9999 a transport or unknown failure, 7777 a reply that could not be
        /// unpacked, and any other code comes from the service fault. msg is set on the 8888 and
        /// 7777 paths.
        /// </summary>
        public ReturnTimbre TimbraCfdi(Definiciones.TipoTimbrado pTipoTimbrado, XmlDocument pCfdi, string pUsuario, string pPassword, string pSerie, string pIdEquipo, ref string msg)
        {
            ReturnTimbre rt = new ReturnTimbre();

            // Unlike DepositaFacturaGlobal, failed checks fill a ReturnTimbre with code 8888 and
            // copy the message into both msg and ErrorDetalle.
            if (pCfdi == null || pCfdi.InnerXml.Length == 0) { msg = "Documento XML Cfdi vacío o nulo"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }
            if (string.IsNullOrEmpty(pUsuario)) { msg = "Nombre de Usuario vacío o nulo"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }
            if (string.IsNullOrEmpty(pPassword)) { msg = "Contraseña vacía o nula"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }
            if (string.IsNullOrEmpty(pIdEquipo)) { msg = "IdEquipo vacío o nulo"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }

            srvBraladorTimbrador.BRALADORClient braladorTimbradorClient = new srvBraladorTimbrador.BRALADORClient();

            byte[] arrayBytesResp = null;
            byte[] arraybytesComprimido = null;

            XmlDocument oXmlDocSalida = null;
            bool blnAddendaBraladorPrevia = false;

            switch (pTipoTimbrado)
            {
                case Definiciones.TipoTimbrado.Productivo:

                    if ("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                    }

                    break;
                case Definiciones.TipoTimbrado.Pruebas:

                    if ("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                    }
                    break;
                case Definiciones.TipoTimbrado.PruebasInternas:
                    if ("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                    }
                    break;
            }

            Console.WriteLine(string.Format("{0} - Inicia comprimir cfdi", DateTime.Now));
            // The flag set here is used twice: it is passed to the 307 recovery, and it goes to
            // ProcesaRespuestaTimbradoCorrecto, which removes the addenda only when the caller's
            // document did not already have it.
            Addenda.PegaAddendaEstandarBralador(ref pCfdi, ref blnAddendaBraladorPrevia, false);

            arraybytesComprimido = Compresion.ComprimeCfdiATimbrar(pCfdi);

            Console.WriteLine(string.Format("{0} - termina comprimir cfdi", DateTime.Now));

            if (arraybytesComprimido == null) { msg = "Error al preparar archivo para su envio a timbrado "; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }

            try
            {
                Console.WriteLine(string.Format("{0} - Inicia consumir getCfdi", DateTime.Now));
                // On success getCFDI returns compressed bytes, which are unpacked after the try
                // block. Every catch returns, so the code after the finally block runs only when
                // this call returned normally.
                arrayBytesResp = braladorTimbradorClient.getCFDI(pUsuario, pPassword, arraybytesComprimido, pSerie, pIdEquipo);
                Console.WriteLine(string.Format("{0} - termina consumir getCfdi", DateTime.Now));

            }
            catch (FaultException<srvBraladorTimbrador.BraladorException> ex)
            {
                rt.IsTimbrado = false;

                rt.CodigoError = ex.Detail.codigo;
                rt.ErrorDetalle = ex.Detail.error;

                if (ex.Detail.error.ToUpper() != ex.Detail.message.ToUpper())
                {
                    rt.ErrorDetalle = rt.ErrorDetalle + " | " + ex.Detail.message;
                }

                // Code 307 is the only fault code that starts recovery. The original string of the
                // sent document is rebuilt with the stylesheet of its version, and the stamp is
                // requested by its SHA-256 hash through the same client before the finally block
                // closes it.
                if (rt.CodigoError == "307")
                {
                    string strCadenaOriginal;
                    Console.WriteLine(string.Format("{0} - Inicia construir cadena original", DateTime.Now));
                    // The stylesheet is chosen by the root's Version attribute. "3.3" selects the
                    // 3.3 stylesheet, and any other value, including a missing attribute, selects
                    // the 4.0 one. The original string is built from pCfdi as it stands after the
                    // addenda step.
                    strCadenaOriginal = UtilsXml.CreateOriginalString(ref msg, pCfdi, Path.Combine(UtilsXml.ApplicationPath(), pCfdi.DocumentElement.GetAttribute("Version") == "3.3" ? "SAT\\Xslt\\cadenaoriginal_3_3.xslt" : "SAT\\Xslt\\cadenaoriginal_4_0.xslt"));
                    Console.WriteLine(string.Format("{0} - termina construir cadena original", DateTime.Now));

                    // An empty result or the exact text "|||" counts as a failed original string.
                    // The 307 result is then returned with this note and msg added, and no hash
                    // lookup is made.
                    if (strCadenaOriginal == "" || strCadenaOriginal == "|||")
                    {
                        rt.ErrorDetalle = rt.ErrorDetalle + " Hubo un error al generar la cadena original para obtener el timbre en base a HASH: " + msg;
                    }
                    else
                    {
                        Console.WriteLine(string.Format("{0} - Inicia obtentimbreporerror307", DateTime.Now));
                        // This call runs inside a catch clause, so an exception it lets out is not
                        // handled by the catch clauses below. It reaches the caller after the
                        // finally block has closed the client.
                        rt = ObtenTimbrePorError307(pUsuario, pPassword, pCfdi, strCadenaOriginal, braladorTimbradorClient, blnAddendaBraladorPrevia, pTipoTimbrado);
                        Console.WriteLine(string.Format("{0} - termina obtentimbreporerror307", DateTime.Now));
                    }


                    return rt;
                }

                return rt;
            }
            catch (FaultException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Excepcion desconocida al Timbrar Cfdi: " + ex.Message;
                return rt;
            }
            catch (CommunicationException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Error de comunicación con el servicio: " + ex.Message;
                return rt;
            }
            catch (TimeoutException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "La operación del servicio ha expirado: " + ex.Message;
                return rt;
            }
            catch (Exception e)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = e.Message;
                return rt;
            }
            finally
            {
                CloseOrAbortServiceChannel(braladorTimbradorClient);
            }

            // Execution arrives here only after getCFDI returned without an exception and the
            // client has already been closed.
            Console.WriteLine(string.Format("{0} - Inicia DescomprimeArchivoRespuestaTimbrado", DateTime.Now));
            oXmlDocSalida = Compresion.DescomprimeArchivoRespuestaTimbrado(arrayBytesResp, ref msg);
            Console.WriteLine(string.Format("{0} - termina DescomprimeArchivoRespuestaTimbrado", DateTime.Now));
            // msg first receives the reason from DescomprimeArchivoRespuestaTimbrado and is then
            // prefixed, so the returned ErrorDetalle holds both parts.
            if (oXmlDocSalida == null) { msg = "Error al procesar la respuesta de timbrado: " + msg; rt.IsTimbrado = false; rt.CodigoError = "7777"; rt.ErrorDetalle = msg; return rt; }

            Console.WriteLine(string.Format("{0} - Inicia ProcesaRespuestaTimbradoCorrecto", DateTime.Now));
            // Exceptions from ProcesaRespuestaTimbradoCorrecto are not caught here and reach the
            // caller.
            return ProcesaRespuestaTimbradoCorrecto(oXmlDocSalida, blnAddendaBraladorPrevia, pUsuario, pTipoTimbrado);
        }


        /// <summary>
        /// Same checks, endpoints and error codes as TimbraCfdi, but the stamp is requested through
        /// getCFDISign. On fault 307 the stamp bytes are taken from the fault itself rather than
        /// looked up by hash.
        /// </summary>
        public ReturnTimbre TimbraCfdiSectorPrimario(Definiciones.TipoTimbrado pTipoTimbrado, XmlDocument pCfdi, string pUsuario, string pPassword, string pSerie, string pIdEquipo, ref string msg)
        {
            ReturnTimbre rt = new ReturnTimbre();

            if (pCfdi == null || pCfdi.InnerXml.Length == 0) { msg = "Documento XML Cfdi vacío o nulo"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }
            if (string.IsNullOrEmpty(pUsuario)) { msg = "Nombre de Usuario vacío o nulo"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }
            if (string.IsNullOrEmpty(pPassword)) { msg = "Contraseña vacía o nula"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }
            if (string.IsNullOrEmpty(pIdEquipo)) { msg = "IdEquipo vacío o nulo"; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }

            srvBraladorTimbrador.BRALADORClient braladorTimbradorClient = new srvBraladorTimbrador.BRALADORClient();

            byte[] arraybytesComprimido = null;
            byte[] arrayBytesResp = null;

            XmlDocument oXmlDocSalida = null;
            bool blnAddendaBraladorPrevia = false;

            switch (pTipoTimbrado)
            {
                case Definiciones.TipoTimbrado.Productivo:


                    if ("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                    }

                    break;
                case Definiciones.TipoTimbrado.Pruebas:

                    if ("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                    }
                    break;
                case Definiciones.TipoTimbrado.PruebasInternas:
                    if ("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                    }
                    break;
            }

            Console.WriteLine(string.Format("{0} - Inicia comprimir cfdi", DateTime.Now));
            Addenda.PegaAddendaEstandarBralador(ref pCfdi, ref blnAddendaBraladorPrevia, false);

            arraybytesComprimido = Compresion.ComprimeCfdiATimbrar(pCfdi);

            Console.WriteLine(string.Format("{0} - termina comprimir cfdi", DateTime.Now));

            if (arraybytesComprimido == null) { msg = "Error al preparar archivo para su envio a timbrado "; rt.IsTimbrado = false; rt.CodigoError = "8888"; rt.ErrorDetalle = msg; return rt; }

            try
            {
                Console.WriteLine(string.Format("{0} - Inicia consumir getCfdi", DateTime.Now));
                // The console text names getCfdi, but the operation invoked is getCFDISign.
                arrayBytesResp = braladorTimbradorClient.getCFDISign(pUsuario, pPassword, arraybytesComprimido, pSerie, pIdEquipo);
                Console.WriteLine(string.Format("{0} - termina consumir getCfdi", DateTime.Now));
            }
            catch (FaultException<srvBraladorTimbrador.BraladorException> ex)
            {
                rt.IsTimbrado = false;

                rt.CodigoError = ex.Detail.codigo;
                rt.ErrorDetalle = ex.Detail.error;

                if (ex.Detail.error.ToUpper() != ex.Detail.message.ToUpper())
                {
                    rt.ErrorDetalle = rt.ErrorDetalle + " | " + ex.Detail.message;
                }

                // For code 307 the fault detail carries the document bytes in ex.Detail.xml. No
                // return is made, so control passes through the finally block and on to the same
                // unpacking as a normal reply.
                if (rt.CodigoError == "307")
                {
                    arrayBytesResp = ex.Detail.xml;
                }
                else
                {
                    // Any other fault code ends the call with the code and the merged error text.
                    return rt;
                }
            }
            catch (FaultException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Excepcion desconocida al Timbrar Cfdi: " + ex.Message;
                return rt;
            }
            catch (CommunicationException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Error de comunicación con el servicio: " + ex.Message;
                return rt;
            }
            catch (TimeoutException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "La operación del servicio ha expirado: " + ex.Message;
                return rt;
            }
            catch (Exception e)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = e.Message;
                return rt;
            }
            finally
            {
                CloseOrAbortServiceChannel(braladorTimbradorClient);
            }

            Console.WriteLine(string.Format("{0} - Inicia DescomprimeArchivoRespuestaTimbrado", DateTime.Now));
            // arrayBytesResp holds either the normal reply or the 307 fault bytes. The partly
            // filled rt from the fault is either overwritten with code 7777 or replaced by a fresh
            // success result.
            oXmlDocSalida = Compresion.DescomprimeArchivoRespuestaTimbrado(arrayBytesResp, ref msg);
            Console.WriteLine(string.Format("{0} - termina DescomprimeArchivoRespuestaTimbrado", DateTime.Now));
            if (oXmlDocSalida == null) { msg = "Error al procesar la respuesta de timbrado: " + msg; rt.IsTimbrado = false; rt.CodigoError = "7777"; rt.ErrorDetalle = msg; return rt; }

            Console.WriteLine(string.Format("{0} - Inicia ProcesaRespuestaTimbradoCorrecto", DateTime.Now));
            return ProcesaRespuestaTimbradoCorrecto(oXmlDocSalida, blnAddendaBraladorPrevia, pUsuario, pTipoTimbrado);
        }


        /// <summary>
        /// Builds the success result from a stamped document. The order matters: addenda removal
        /// and CorrigePosicionNodoComplemento run before the Xml is stored and before any attribute
        /// is read, so every field reflects the document in its final form. rfcUsuario and
        /// pTipoTimbrado are not read here.
        /// </summary>
        private ReturnTimbre ProcesaRespuestaTimbradoCorrecto(XmlDocument xmlDoc, bool addendaBraladorPrevia, string rfcUsuario, Definiciones.TipoTimbrado pTipoTimbrado)
        {
            string strCadenaOriginal = "";


            //obtiene la cadena original para responder al cliente
            ReturnTimbre rtCliente = new ReturnTimbre();
            // IsTimbrado true with null code and detail is the success shape that callers tell
            // apart from the failure results built elsewhere in this class.
            rtCliente.IsTimbrado = true;
            rtCliente.ErrorDetalle = null;
            rtCliente.CodigoError = null;


            // When the caller's document already carried the provider's standard addenda before
            // sending, it is kept. Otherwise the addenda that PegaAddendaEstandarBralador added is
            // removed, so the returned XML matches what the caller gave.
            if (!addendaBraladorPrevia)
            {
                Addenda.DeleteAddendaEstandarBralador(ref xmlDoc, false);
            }

            // The document is passed by ref, so rtCliente.Xml, set just below, refers to whatever
            // document this call leaves in xmlDoc.
            UtilsXml.CorrigePosicionNodoComplemento(ref xmlDoc);

            //obtiene una referencia de xmldocument con el comprobante devuelto
            rtCliente.Xml = xmlDoc;

            // These five values feed Cbb.formaCBBParaCfdi_33. The same helper is used whatever the
            // CFDI version, with the cfdi prefix for the comprobante values and the tfd prefix for
            // the stamp.
            string strRfcE = UtilsXml.GetAttribute(xmlDoc, "Emisor", "Rfc", "cfdi");
            string strRfcR = UtilsXml.GetAttribute(xmlDoc, "Receptor", "Rfc", "cfdi");
            string strTotal = UtilsXml.GetAttribute(xmlDoc, "Comprobante", "Total", "cfdi");
            string strUuid = UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "UUID", "tfd");
            string strSello = UtilsXml.GetAttribute(xmlDoc, "Comprobante", "Sello", "cfdi");

            // Convert.ToDecimal parses with the current culture. A Total that cannot be parsed
            // throws a FormatException, which leaves this method without a result.
            rtCliente.Cbb = Cbb.formaCBBParaCfdi_33(strRfcE, strRfcR, Convert.ToDecimal(strTotal), strUuid, strSello);
            // The stamp attributes are passed in this order, followed by the value
            // CreateOriginalString returns for the first tfd:TimbreFiscalDigital node.
            // strCadenaOriginal is handed to that overload by ref.
            rtCliente.Timbre = new Timbre11.TimbreBE(UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "Version", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "UUID", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "FechaTimbrado", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "RfcProvCertif", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "Leyenda", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "SelloCFD", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "NoCertificadoSAT", "tfd"),
               UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "SelloSAT", "tfd"),
               UtilsXml.CreateOriginalString(xmlDoc.GetElementsByTagName("tfd:TimbreFiscalDigital")[0], ref strCadenaOriginal));
            // GetElementsByTagName matches the qualified name, so this finds the stamp only when
            // it uses the tfd prefix. With no match, [0] gives null and both this line and the
            // previous argument see null.
            rtCliente.NodoTimbre = xmlDoc.GetElementsByTagName("tfd:TimbreFiscalDigital")[0];

            return rtCliente;
        }

        /// <summary>
        /// This method looks up an existing stamp by the SHA-256 of the CFDI original string and
        /// attaches it to pCfdi. It does not close pSrvBraladorCfdi; the caller owns the client and
        /// closes it.
        /// </summary>
        private ReturnTimbre ObtenTimbrePorError307(string pUsuario, string pPassword, XmlDocument pCfdi, string pCadenaOriginalCfdi, srvBraladorTimbrador.BRALADORClient pSrvBraladorCfdi, bool addendaBraladorPrevia, Definiciones.TipoTimbrado pTipoTimbrado)
        {
            string strRespCIS;

            ReturnTimbre rt = new ReturnTimbre();

            XmlDocument oXmlDoc = null;
            string strErrorIntegraTimbre = "";

            try
            {
                // The lookup key is the SHA-256 of the original string as 64 lowercase hex
                // characters. A different stylesheet or a changed document gives another key and
                // no match.
                strRespCIS = pSrvBraladorCfdi.getXML(pUsuario, pPassword, GetHash256(pCadenaOriginalCfdi));
            }
            catch (FaultException<srvBraladorTimbrador.BraladorException> ex)
            {
                rt.IsTimbrado = false;

                rt.CodigoError = ex.Detail.codigo;
                rt.ErrorDetalle = ex.Detail.error;

                if (ex.Detail.error.ToUpper() != ex.Detail.message.ToUpper())
                {
                    rt.ErrorDetalle = rt.ErrorDetalle + " | " + ex.Detail.message;
                }

                return rt;
            }
            catch (FaultException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Excepcion desconocida al Timbrar Cfdi: " + ex.Message;
                return rt;
            }
            catch (CommunicationException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Error de comunicación con el servicio: " + ex.Message;
                return rt;
            }
            catch (TimeoutException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "La operación del servicio ha expirado: " + ex.Message;
                return rt;
            }
            catch (Exception e)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = e.Message;
                return rt;
            }

            // A null or empty reply is treated as no stamp found, with code 9999.
            if (String.IsNullOrEmpty(strRespCIS))
            {
                strRespCIS = "";

                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Respuesta invalida del timbre.";
                return rt;
            }

            // integraTimbre changes pCfdi in place, so even a null result can leave the stamp node
            // already inserted into the caller's document.
            oXmlDoc = integraTimbre(pCfdi, strRespCIS, ref strErrorIntegraTimbre);

            if (oXmlDoc == null)
            {
                rt.IsTimbrado = false;
                // Here a failed integration uses code 7777, while
                // ObtenTimbreFacturaGlobalDepositada and the withholding version use 9999 for the
                // same case.
                rt.CodigoError = "7777";
                rt.ErrorDetalle = "No fue posible integrar el Timbre al Cfdi." + strErrorIntegraTimbre;
                return rt;
            }

            // This call sits outside any try, so an exception from building the result reaches the
            // caller. Through ObtenTimbreCfdiPrevioPorHash, it passes that method's finally block
            // on the way.
            return ProcesaRespuestaTimbradoCorrecto(oXmlDoc, addendaBraladorPrevia, pUsuario, pTipoTimbrado);
        }


        /// <summary>
        /// Inserts a TimbreFiscalDigital string as the first child of the document's Complemento,
        /// creating Complemento if needed, and accepts the result only when the stamp's SelloCFD
        /// equals the document's Sello. It returns the same XmlDocument it was given, or null.
        /// Reasons are appended to msg, not assigned.
        /// </summary>
        private XmlDocument integraTimbre(XmlDocument pCfdi, string strRespWS, ref string msg)
        {
            try
            {
                // A root without Version makes this line throw, and the catch below reports it.
                // Only 3.3 and 4.0 map to a cfdi namespace.
                string strVersion = pCfdi.DocumentElement.Attributes["Version"].Value;
                string strXmlNSCfdi = "";
                switch (strVersion)
                {
                    case "3.3":
                        {
                            strXmlNSCfdi = "http://www.sat.gob.mx/cfd/3";
                            break;
                        }

                    case "4.0":
                        {
                            strXmlNSCfdi = "http://www.sat.gob.mx/cfd/4";
                            break;
                        }

                    default:
                        {
                            // Other versions fail before the document is touched, so pCfdi is left
                            // unchanged in this case.
                            msg = msg + "Excepción al integrar timbre: versión de Cfdi no soportada " + strVersion;
                            return null;
                        }
                }

                // Only this exact text, including the trailing space, is removed. The parser
                // context built below still declares the xsi prefix, so any xsi: attributes left
                // in the fragment parse without their declaration.
                strRespWS = strRespWS.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ", "");

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(pCfdi.NameTable);
                nsmgr.AddNamespace("cfdi", strXmlNSCfdi);
                nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");

                //comprueba si cuenta con nodo complemento en el xml, sino lo crea
                if (pCfdi.DocumentElement.SelectSingleNode("cfdi:Complemento", nsmgr) == null)
                {
                    //añade el nodo complemento
                    pCfdi.DocumentElement.AppendChild(pCfdi.CreateNode(XmlNodeType.Element, "cfdi", "Complemento", strXmlNSCfdi));
                }


                // A separate NameTable and namespace manager feed the parser context, so the xsi
                // prefix is known to the reader without being added to pCfdi's own namespace
                // manager.
                NameTable nt = new NameTable();
                XmlNamespaceManager nsmgr2 = new XmlNamespaceManager(nt);
                nsmgr2.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                XmlParserContext ctx = new XmlParserContext(null, nsmgr2, null, XmlSpace.None);

                XmlReaderSettings settings = new XmlReaderSettings();
                // Fragment conformance lets the reader accept the bare stamp element without the
                // rules of a full document.
                settings.ConformanceLevel = ConformanceLevel.Fragment;

                using (XmlReader xmlAuxReader = XmlReader.Create(new StringReader(strRespWS), settings, ctx))
                {
                    // ReadNode builds the node in pCfdi's context, so it can be inserted directly
                    // without ImportNode.
                    XmlNode nodoTimbre = pCfdi.ReadNode(xmlAuxReader);
                    // PrependChild puts the stamp before any complements already present, so it is
                    // the first child of Complemento.
                    pCfdi.DocumentElement.SelectSingleNode("cfdi:Complemento", nsmgr).PrependChild(nodoTimbre);
                }

                // The indexers match qualified names, so this check works only when the document
                // uses the cfdi and tfd prefixes; otherwise a null reference ends in the catch. On
                // a mismatch, null is returned and msg gets no reason.
                if (pCfdi.DocumentElement.Attributes["Sello"].Value != pCfdi.DocumentElement["cfdi:Complemento"]["tfd:TimbreFiscalDigital"].Attributes["SelloCFD"].Value)
                {
                    pCfdi = null;
                }

                return pCfdi;
            }
            catch (Exception e)
            {
                // Every failure, including a missing Sello or a malformed stamp string, is
                // reported as null with the exception message appended to msg.
                msg = msg + "Excepción al integrar timbre: " + e.Message;
                return null;
            }
        }


        /// <summary>
        /// The UTF-8 bytes of the text are hashed with SHA-256, and each byte is written as two
        /// lowercase hex digits: 10 becomes "0a" and 255 becomes "ff". The 32 bytes therefore give
        /// a 64-character string.
        /// </summary>
        private string GetHash256(string strToHash)
        {
            SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(strToHash);
            data = sha.ComputeHash(data);
            string s = "";
            foreach (byte d in data)
            {
                s += d.ToString("x2");
            }

            return s;
        }

        /// <summary>
        /// Same encoding as GetHash256, but with SHA-1, so the 20 hash bytes give a 40-character
        /// lowercase hex string.
        /// </summary>
        private string GetHashSha1(string strToHash)
        {
            SHA1CryptoServiceProvider ssha = new SHA1CryptoServiceProvider();
            byte[] data = System.Text.Encoding.UTF8.GetBytes(strToHash);
            data = ssha.ComputeHash(data);
            string s = "";
            foreach (byte d in data)
            {
                s += d.ToString("x2");
            }

            return s;
        }


        /// <summary>
        /// Recovers the stamp of a CFDI that is already sealed, without stamping it again. The
        /// document must have a Sello and Certificado, a supported Version and a seal that verifies
        /// against its own original string; any failure before the lookup returns null with msg.
        /// After that, the result of ObtenTimbrePorError307 is returned as it is.
        /// </summary>
        public ReturnTimbre ObtenTimbreCfdiPrevioPorHash(Definiciones.TipoTimbrado pTipoTimbrado, XmlDocument pCfdi, string pUsuario, string pPassword, ref string msg)
        {
            // msg starts empty, so a null result carries only the message from this call.
            msg = "";
            if (pCfdi == null || pCfdi.InnerXml.Length == 0) { msg = "Documento XML Cfdi vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pUsuario)) { msg = "Nombre de Usuario vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pPassword)) { msg = "Contraseña vacía o nula"; return null; }


            if (pCfdi.GetElementsByTagName("cfdi:Comprobante") == null) { msg = "El documento no es un CFDI."; return null; }
            // Indexing an empty node list gives null, so a document whose root is not named
            // cfdi:Comprobante is rejected by the next check.
            XmlElement xeComprobante = (XmlElement)pCfdi.GetElementsByTagName("cfdi:Comprobante")[0];
            if (xeComprobante == null) { msg = "El documento no es un CFDI."; return null; }

            // Sello and Certificado must both be present and non-empty, because the seal check
            // below needs both.
            if (!xeComprobante.HasAttribute("Sello")) { msg = "El comprobante no cuenta con el atributo Sello."; return null; }
            string strSello = xeComprobante.GetAttribute("Sello");
            if (strSello.Length == 0) { msg = "El atributo Sello no puede ser vacio."; return null; }

            if (!xeComprobante.HasAttribute("Certificado")) { msg = "El comprobante no cuenta con el atributo Certificado."; return null; }
            string strCert = xeComprobante.GetAttribute("Certificado");
            if (strCert.Length == 0) { msg = "El atributo Certificado no puede ser vacio."; return null; }

            // A root without Version makes this line throw, and nothing in this method catches it.
            string strVersion = pCfdi.DocumentElement.Attributes["Version"].Value;
            string strCadenaOriginal = "";

            // Unlike the 307 recovery in TimbraCfdi, a version other than 3.3 or 4.0 is rejected
            // here instead of falling back to the 4.0 stylesheet.
            switch(strVersion)
            {
                case "3.3":
                    {
                        strCadenaOriginal = UtilsXml.CreateOriginalString(ref msg, pCfdi, Path.Combine(UtilsXml.ApplicationPath(), "SAT\\Xslt\\cadenaoriginal_3_3.xslt"));
                        break;
                    }

                case "4.0":
                    {
                        strCadenaOriginal = UtilsXml.CreateOriginalString(ref msg, pCfdi, Path.Combine(UtilsXml.ApplicationPath(), "SAT\\Xslt\\cadenaoriginal_4_0.xslt"));
                        break;
                    }

                default:
                    {
                        msg = "Versión de Cfdi no soportada: " + strVersion;
                        return null;
                    }
            }

            // The same "" and "|||" test as in TimbraCfdi decides whether the original string can
            // be used.
            if (strCadenaOriginal == "" || strCadenaOriginal == "|||") { msg = "Hubo un error al generar la cadena original para obtener el timbre en base a HASH"; return null; }

            // The hash lookup is made only for a document whose Sello verifies against this
            // original string with its own certificate.
            if (!UtilsXml.verifySigned(strSello, strCadenaOriginal, strCert)) { msg = "El sello no corresponde al comprobante."; return null; }



            srvBraladorTimbrador.BRALADORClient braladorTimbradorClient = new srvBraladorTimbrador.BRALADORClient();
            ReturnTimbre rt = new ReturnTimbre();

            switch (pTipoTimbrado)
            {
                case Definiciones.TipoTimbrado.Productivo:

                    if ("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/BRALADOR/BRALADOR?wsdl");
                    }

                    break;
                case Definiciones.TipoTimbrado.Pruebas:

                    if ("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl".StartsWith("https"))
                    {
                        BasicHttpBinding binding = new BasicHttpBinding();
                        binding.Security.Mode = BasicHttpSecurityMode.Transport;
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                        braladorTimbradorClient.Endpoint.Binding = binding;
                    }
                    else
                    {
                        braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/BRALADOR33/BRALADOR?wsdl");
                    }
                    break;
                case Definiciones.TipoTimbrado.PruebasInternas:
                    // The internal case sets only the address, so the configured binding stays in
                    // place.
                    braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl");
                    break;
            }


            try
            {
                // true is passed because no addenda was added in this method, so
                // ProcesaRespuestaTimbradoCorrecto keeps every node the caller's document has.
                rt = ObtenTimbrePorError307(pUsuario, pPassword, pCfdi, strCadenaOriginal, braladorTimbradorClient, true, pTipoTimbrado);
                return rt;
            }
            finally
            {
                // There is no catch here: the finally block closes the client, and any exception
                // then continues to the caller.
                CloseOrAbortServiceChannel(braladorTimbradorClient);
            }
        }


        /// <summary>
        /// Closes a client gently when possible and aborts it otherwise. A null or already Closed
        /// object is left alone. Close is skipped in the Faulted state, and a Close that fails with
        /// a CommunicationException or TimeoutException is swallowed; in all these cases success
        /// stays false and the finally block aborts.
        /// </summary>
        void CloseOrAbortServiceChannel(ICommunicationObject communicationObject)
        {
            bool success = false;

            // The null check also covers a client whose creation failed.
            if (communicationObject == null || communicationObject.State == CommunicationState.Closed)
            {
                return;
            }

            try
            {
                // Example: a client that took a fault is Faulted, so Close is skipped, success
                // stays false and the finally block aborts it.
                if (communicationObject.State != CommunicationState.Faulted)
                {
                    communicationObject.Close();
                    success = true;
                }
            }
            catch (CommunicationException)
            {

            }
            catch (TimeoutException)
            {
            }
            catch (Exception)
            {
                // Any other exception is rethrown, but the finally block still runs first and
                // aborts the channel.
                throw;
            }
            finally
            {
                // success is true only when Close returned normally, so each other path ends in an
                // abort.
                if (!success)
                {
                    AbortServiceChannel(communicationObject);
                }
            }
        }


        /// <summary>
        /// Abort is wrapped so that its exceptions are dropped. It runs from a finally block, and
        /// an exception thrown there would replace the result or exception already on its way out.
        /// </summary>
        static void AbortServiceChannel(ICommunicationObject communicationObject)
        {
            try
            {
                communicationObject.Abort();
            }
            catch (Exception)
            {
            }
        }


        //Timbrado de retenciones
        public ReturnTimbre TimbraRetenciones(Definiciones.TipoTimbrado pTipoTimbrado, XmlDocument pReten, string pUsuario, string pPassword, string pSerie, string pIdEquipo, ref string msg)
        {

            // Stamps a withholding document. Failed input checks, an unknown TipoTimbrado, a
            // failed compression and an unreadable reply return null with msg. Service faults,
            // transport errors and the 307 recovery return a ReturnTimbre. The flow otherwise
            // matches TimbraCfdi, through the withholding client and getRetencion.
            if (pReten == null || pReten.InnerXml.Length == 0) { msg = "Documento XML Cfdi vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pUsuario)) { msg = "Nombre de Usuario vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pPassword)) { msg = "Contraseña vacía o nula"; return null; }
            if (string.IsNullOrEmpty(pIdEquipo)) { msg = "IdEquipo vacío o nulo"; return null; }

            // The withholding service has its own client type and its own BraladorException fault
            // type, so the catch clauses below name that type.
            srvBraladorTimbradorRetenciones.BRALADORClient braladorTimbradorClient = new srvBraladorTimbradorRetenciones.BRALADORClient();

            byte[] arraybytesComprimido = null;
            byte[] arrayBytesResp = null;

            XmlDocument oXmlDocSalida = null;

            ReturnTimbre oRespWsCfdi = new ReturnTimbre(); ;
            bool blnAddendaBraladorPrevia = false;

            switch (pTipoTimbrado)
            {
                case Definiciones.TipoTimbrado.Productivo:
                    braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/RETENCIONES/BRALADOR?wsdl");
                    break;
                case Definiciones.TipoTimbrado.Pruebas:
                    braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/RETENCIONES/BRALADOR?wsdl");
                    break;
                case Definiciones.TipoTimbrado.PruebasInternas:
                    braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/RETENCIONES/BRALADOR?wsdl");
                    break;
                // Unlike the CFDI methods, an unknown TipoTimbrado returns before any call.
                default:
                    msg = "Tipo de timbrado no soportado";
                    return null;
            }

            // Here the binding is chosen from the address that was set, so any https address gets
            // Transport security and the internal http one keeps the configured binding.
            if (braladorTimbradorClient.Endpoint.Address.Uri.ToString().StartsWith("https"))
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
                braladorTimbradorClient.Endpoint.Binding = binding;
            }

            // true selects the withholding form of the addenda. The same flag must be passed to
            // DeleteAddendaEstandarBralador in ProcesaRespuestaTimbradoRetencionesCorrecto.
            Addenda.PegaAddendaEstandarBralador(ref pReten, ref blnAddendaBraladorPrevia, true);

            arraybytesComprimido = Compresion.ComprimeCfdiATimbrar(pReten);
            // As in DepositaFacturaGlobal, this return happens before the try, so the service is
            // never called.
            if (arraybytesComprimido == null) { msg = "Error al preparar archivo para su envio a timbrado "; return null; }

            try
            {
                // On success the reply is compressed bytes, which are unpacked after the finally
                // block, as in TimbraCfdi.
                arrayBytesResp = braladorTimbradorClient.getRetencion(pUsuario, pPassword, arraybytesComprimido, pSerie, pIdEquipo);
            }
            catch (FaultException<srvBraladorTimbradorRetenciones.BraladorException> ex)
            {
                oRespWsCfdi.IsTimbrado = false;

                oRespWsCfdi.CodigoError = ex.Detail.codigo;
                oRespWsCfdi.ErrorDetalle = ex.Detail.error;

                if (ex.Detail.error.ToUpper() != ex.Detail.message.ToUpper())
                {
                    oRespWsCfdi.ErrorDetalle = oRespWsCfdi.ErrorDetalle + " | " + ex.Detail.message;
                }


                if (oRespWsCfdi.CodigoError == "307")
                {
                    //mayormente el cfdi ya estuvo previamente timbrado
                    //tratar de obtener por el hash de cadena original el comprobante

                    //calcular cadena original
                    string strCadenaOriginal;
                    Console.WriteLine(string.Format("{0} - Inicia construir cadena original", DateTime.Now));
                    // The recovery hash uses the retenciones20 stylesheet, as
                    // ObtenTimbreRetencionPrevioPorHash does.
                    strCadenaOriginal = UtilsXml.CreateOriginalString(ref msg, pReten, Path.Combine(UtilsXml.ApplicationPath(), "SAT\\XsltRetenciones\\retenciones20.xslt"));
                    Console.WriteLine(string.Format("{0} - termina construir cadena original", DateTime.Now));

                    if (strCadenaOriginal == "" || strCadenaOriginal == "|||")
                    {
                        oRespWsCfdi.ErrorDetalle = oRespWsCfdi.ErrorDetalle + " Hubo un error al generar la cadena original para obtener el timbre en base a HASH: " + msg;
                    }
                    else
                    {
                        Console.WriteLine(string.Format("{0} - Inicia obtentimbreporerror307", DateTime.Now));
                        // The recovery uses the same open client, because the finally block that
                        // closes it runs only after this catch returns.
                        oRespWsCfdi = ObtenTimbreRetencionPorError307(pUsuario, pPassword, pReten, strCadenaOriginal, braladorTimbradorClient, blnAddendaBraladorPrevia, pTipoTimbrado);
                        Console.WriteLine(string.Format("{0} - termina obtentimbreporerror307", DateTime.Now));
                    }


                    return oRespWsCfdi;
                }

                return oRespWsCfdi;
            }
            catch (FaultException ex)
            {
                oRespWsCfdi.IsTimbrado = false;
                oRespWsCfdi.CodigoError = "9999";
                oRespWsCfdi.ErrorDetalle = "Excepcion desconocida al Timbrar Retencion: " + ex.Message;
                return oRespWsCfdi;
            }
            catch (CommunicationException ex)
            {
                oRespWsCfdi.IsTimbrado = false;
                oRespWsCfdi.CodigoError = "9999";
                oRespWsCfdi.ErrorDetalle = "Error de comunicación con el servicio: " + ex.Message;
                return oRespWsCfdi;
            }
            catch (TimeoutException ex)
            {
                oRespWsCfdi.IsTimbrado = false;
                oRespWsCfdi.CodigoError = "9999";
                oRespWsCfdi.ErrorDetalle = "La operación del servicio ha expirado: " + ex.Message;
                return oRespWsCfdi;
            }
            catch (Exception e)
            {
                oRespWsCfdi.IsTimbrado = false;
                oRespWsCfdi.CodigoError = "9999";
                oRespWsCfdi.ErrorDetalle = e.Message;
                return oRespWsCfdi;
            }
            finally
            {
                CloseOrAbortServiceChannel(braladorTimbradorClient);
            }

            Console.WriteLine(string.Format("{0} - Inicia DescomprimeArchivoRespuestaTimbrado", DateTime.Now));
            oXmlDocSalida = Compresion.DescomprimeArchivoRespuestaTimbrado(arrayBytesResp, ref msg);
            Console.WriteLine(string.Format("{0} - termina DescomprimeArchivoRespuestaTimbrado", DateTime.Now));
            // Unlike TimbraCfdi, an unreadable reply returns null here, with the reason only in
            // msg.
            if (oXmlDocSalida == null) { msg = "Error al procesar la respuesta de timbrado: " + msg; return null; }

            Console.WriteLine(string.Format("{0} - Inicia ProcesaRespuestaTimbradoCorrecto", DateTime.Now));
            // Exceptions from building the result are not caught in this method.
            return ProcesaRespuestaTimbradoRetencionesCorrecto(oXmlDocSalida, blnAddendaBraladorPrevia, pUsuario, pTipoTimbrado);

        }

        /// <summary>
        /// Builds the withholding success result the same way ProcesaRespuestaTimbradoCorrecto
        /// builds the CFDI one, reading the emitter, receiver, total and seal from the withholding
        /// elements instead of the comprobante.
        /// </summary>
        private ReturnTimbre ProcesaRespuestaTimbradoRetencionesCorrecto(XmlDocument xmlDoc, bool addendaBraladorPrevia, string rfcUsuario, Definiciones.TipoTimbrado pTipoTimbrado)
        {
            string strCadenaOriginal = "";

            ReturnTimbre rtCliente = new ReturnTimbre();
            rtCliente.IsTimbrado = true;
            rtCliente.ErrorDetalle = null;
            rtCliente.CodigoError = null;


            // true must match the flag used when the addenda was attached in TimbraRetenciones, so
            // that the withholding form is the one removed.
            if (!addendaBraladorPrevia)
            {
                Addenda.DeleteAddendaEstandarBralador(ref xmlDoc, true);
            }

            UtilsXml.CorrigePosicionNodoComplemento(ref xmlDoc);

            //obtiene una referencia de xmldocument con el comprobante devuelto
            rtCliente.Xml = xmlDoc;


            // Attributes are read with the retenciones prefix, matching the namespace that
            // integraTimbreRetencion registers for that prefix.
            string strRfcE = UtilsXml.GetAttribute(xmlDoc, "Emisor", "RfcE", "retenciones");
            string strPrefijoReceptor;
            string strIdReceptor = "";

            // Only the exact value "Nacional" takes the first branch, with prefix "rr" and RfcR
            // from the Nacional element. Every other value, empty included, uses prefix "nr" and
            // NumRegIdTribR from Extranjero.
            if (UtilsXml.GetAttribute(xmlDoc, "Receptor", "NacionalidadR", "retenciones") == ("Nacional"))
            {
                strPrefijoReceptor = "rr";
                strIdReceptor = UtilsXml.GetAttribute(xmlDoc, "Nacional", "RfcR", "retenciones");
            }
            else
            {
                strPrefijoReceptor = "nr";
                strIdReceptor = UtilsXml.GetAttribute(xmlDoc, "Extranjero", "NumRegIdTribR", "retenciones");
            }

            // MontoTotOperacion takes the place of the CFDI Total and goes through the same
            // culture-dependent Convert.ToDecimal below.
            string strTotal = UtilsXml.GetAttribute(xmlDoc, "Totales", "MontoTotOperacion", "retenciones");
            string strUuid = UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "UUID", "tfd");
            string strSello = UtilsXml.GetAttribute(xmlDoc, "Retenciones", "Sello", "retenciones");


            // The prefix and receiver id chosen above are passed to formaCBBParaRetenciones10
            // together with the emitter, total, UUID and seal.
            rtCliente.Cbb = Cbb.formaCBBParaRetenciones10(strRfcE, strPrefijoReceptor, strIdReceptor, Convert.ToDecimal(strTotal), strUuid, strSello);
            rtCliente.Timbre = new Timbre11.TimbreBE(UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "Version", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "UUID", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "FechaTimbrado", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "RfcProvCertif", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "Leyenda", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "SelloCFD", "tfd"),
                UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "NoCertificadoSAT", "tfd"),
               UtilsXml.GetAttribute(xmlDoc, "TimbreFiscalDigital", "SelloSAT", "tfd"),
               UtilsXml.CreateOriginalString(xmlDoc.GetElementsByTagName("tfd:TimbreFiscalDigital")[0], ref strCadenaOriginal));
            rtCliente.NodoTimbre = xmlDoc.GetElementsByTagName("tfd:TimbreFiscalDigital")[0];

            return rtCliente;
        }

        /// <summary>
        /// The withholding counterpart of ObtenTimbrePorError307. It uses the same hash, but calls
        /// getTimbrePorHash and integraTimbreRetencion, and it leaves closing the client to its
        /// caller.
        /// </summary>
        private ReturnTimbre ObtenTimbreRetencionPorError307(string pUsuario, string pPassword, XmlDocument pCfdi, string pCadenaOriginalCfdi, srvBraladorTimbradorRetenciones.BRALADORClient pSrvBraladorCfdi, bool addendaBraladorPrevia, Definiciones.TipoTimbrado pTipoTimbrado)
        {
            string strRespCIS;
            ReturnTimbre rt = new ReturnTimbre();

            XmlDocument oXmlDoc = null;
            string strErrorIntegraTimbre = "";

            try
            {
                // The key is the 64-character lowercase SHA-256 hex of the retenciones20 original
                // string built by the caller.
                strRespCIS = pSrvBraladorCfdi.getTimbrePorHash(pUsuario, pPassword, GetHash256(pCadenaOriginalCfdi));
            }
            catch (FaultException<srvBraladorTimbradorRetenciones.BraladorException> ex)
            {
                rt.IsTimbrado = false;

                rt.CodigoError = ex.Detail.codigo;
                rt.ErrorDetalle = ex.Detail.error;

                if (ex.Detail.error.ToUpper() != ex.Detail.message.ToUpper())
                {
                    rt.ErrorDetalle = rt.ErrorDetalle + " | " + ex.Detail.message;
                }

                return rt;
            }
            catch (FaultException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Excepcion desconocida al Timbrar Retencion: " + ex.Message;
                return rt;
            }
            catch (CommunicationException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Error de comunicación con el servicio: " + ex.Message;
                return rt;
            }
            catch (TimeoutException ex)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "La operación del servicio ha expirado: " + ex.Message;
                return rt;
            }
            catch (Exception e)
            {
                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = e.Message;
                return rt;
            }

            // A null or empty reply gives code 9999 without touching the document.
            if (String.IsNullOrEmpty(strRespCIS))
            {
                strRespCIS = "";

                rt.IsTimbrado = false;
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "Respuesta invalida del timbre.";
                return rt;
            }

            oXmlDoc = integraTimbreRetencion(pCfdi, strRespCIS, ref strErrorIntegraTimbre);

            if (oXmlDoc == null)
            {
                rt.IsTimbrado = false;
                // A failed integration is code 9999 here, where the CFDI recovery uses 7777.
                rt.CodigoError = "9999";
                rt.ErrorDetalle = "No fue posible integrar el Timbre al Cfdi." + strErrorIntegraTimbre;
                return rt;
            }

            // true or false comes from the caller, so the addenda is removed only when the
            // caller's own document lacked it.
            return ProcesaRespuestaTimbradoRetencionesCorrecto(oXmlDoc, addendaBraladorPrevia, pUsuario, pTipoTimbrado);
        }


        /// <summary>
        /// Same steps as integraTimbre, but with a single fixed withholding namespace and no
        /// version check. Complemento is created under that namespace, and the stamp is inserted
        /// first into it.
        /// </summary>
        private XmlDocument integraTimbreRetencion(XmlDocument pReten, string strRespWS, ref string msg)
        {
            try
            {
                // After the declaration is removed, the xsi prefix is still resolved through the
                // parser context built below.
                strRespWS = strRespWS.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ", "");

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(pReten.NameTable);
                // Only withholding version 2 elements are found through this namespace manager, so
                // a document in another namespace gets a new Complemento appended.
                nsmgr.AddNamespace("retenciones", "http://www.sat.gob.mx/esquemas/retencionpago/2");
                nsmgr.AddNamespace("tfd", "http://www.sat.gob.mx/TimbreFiscalDigital");

                //comprueba si cuenta con nodo complemento en el xml, sino lo crea
                if (pReten.DocumentElement.SelectSingleNode("retenciones:Complemento", nsmgr) == null)
                {
                    //añade el nodo complemento
                    pReten.DocumentElement.AppendChild(pReten.CreateNode(XmlNodeType.Element, "retenciones", "Complemento", "http://www.sat.gob.mx/esquemas/retencionpago/2"));
                }


                System.Xml.NameTable nt = new System.Xml.NameTable();
                XmlNamespaceManager nsmgr2 = new XmlNamespaceManager(nt);
                nsmgr2.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                XmlParserContext ctx = new XmlParserContext(null, nsmgr2, null, XmlSpace.None);

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ConformanceLevel = ConformanceLevel.Fragment;

                // The stamp is read as a fragment and built inside pReten, so it can be prepended
                // without importing it.
                using (XmlReader xmlAuxReader = XmlReader.Create(new StringReader(strRespWS), settings, ctx))
                {
                    XmlNode nodoTimbre = pReten.ReadNode(xmlAuxReader);
                    pReten.DocumentElement.SelectSingleNode("retenciones:Complemento", nsmgr).PrependChild(nodoTimbre);
                }


                // The stamp's SelloCFD must equal the document's Sello. Both must be present, or
                // the resulting null reference is reported through the catch below.
                if (pReten.DocumentElement.Attributes["Sello"].Value != pReten.DocumentElement["retenciones:Complemento"]["tfd:TimbreFiscalDigital"].Attributes["SelloCFD"].Value)
                {
                    pReten = null;
                }

                return pReten;
            }
            catch (Exception e)
            {
                // Every failure appends its message to msg and returns null, so the caller adds
                // only that text to its error detail.
                msg = msg + "Excepción al integrar timbre: " + e.Message;
                return null;
            }
        }


        /// <summary>
        /// Recovers the stamp of a sealed withholding 2.0 document. The seal is checked against the
        /// retenciones20 stylesheet string before the hash lookup.
        /// </summary>
        public ReturnTimbre ObtenTimbreRetencionPrevioPorHash(Definiciones.TipoTimbrado pTipoTimbrado, XmlDocument pReten, string pUsuario, string pPassword, ref string msg)
        {
            msg = "";
            if (pReten == null || pReten.InnerXml.Length == 0) { msg = "Documento XML Retenciones vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pUsuario)) { msg = "Nombre de Usuario vacío o nulo"; return null; }
            if (string.IsNullOrEmpty(pPassword)) { msg = "Contraseña vacía o nula"; return null; }


            if (pReten.GetElementsByTagName("retenciones:Retenciones") == null) { msg = "El documento no es un Xml de Retenciones."; return null; }
            // Indexing an empty node list gives null, so a root not named retenciones:Retenciones
            // is rejected by the next check.
            XmlElement xeRetenciones = (XmlElement)pReten.GetElementsByTagName("retenciones:Retenciones")[0];
            if (xeRetenciones == null) { msg = "El documento no es un XML de Retenciones."; return null; }

            if (!xeRetenciones.HasAttribute("Sello")) { msg = "El comprobante no cuenta con el atributo Sello."; return null; }
            string strSello = xeRetenciones.GetAttribute("Sello");
            if (strSello.Length == 0) { msg = "El atributo Sello no puede ser vacio."; return null; }

            if (!xeRetenciones.HasAttribute("Certificado")) { msg = "El comprobante no cuenta con el atributo Certificado."; return null; }
            string strCert = xeRetenciones.GetAttribute("Certificado");
            if (strCert.Length == 0) { msg = "El atributo Certificado no puede ser vacio."; return null; }


            // The original string comes only from the retenciones20 stylesheet, so it must match
            // the one TimbraRetenciones uses in its 307 recovery for both hashes to agree.
            string strCadenaOriginal = UtilsXml.CreateOriginalString(ref msg, pReten, Path.Combine(UtilsXml.ApplicationPath(), "SAT\\XsltRetenciones\\retenciones20.xslt"));
            if (strCadenaOriginal == "" || strCadenaOriginal == "|||") { msg = "Hubo un error al generar la cadena original para obtener el timbre en base a HASH"; return null; }

            // The lookup is made only for a document whose Sello verifies against its own original
            // string and certificate.
            if (!UtilsXml.verifySigned(strSello, strCadenaOriginal, strCert)) { msg = "El sello no corresponde al comprobante."; return null; }



            srvBraladorTimbradorRetenciones.BRALADORClient braladorTimbradorClient = new srvBraladorTimbradorRetenciones.BRALADORClient();
            ReturnTimbre oCfdi = new ReturnTimbre();

            // The switch has no default, so an unknown TipoTimbrado keeps the configured address,
            // and the https test below then decides the binding from that address.
            switch (pTipoTimbrado)
            {
                case Definiciones.TipoTimbrado.Productivo:
                    braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://prod.stamping.example:8443/RETENCIONES/BRALADOR?wsdl");
                    break;
                case Definiciones.TipoTimbrado.Pruebas:
                    braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("https://test.stamping.example:8443/RETENCIONES/BRALADOR?wsdl");
                    break;
                case Definiciones.TipoTimbrado.PruebasInternas:
                    braladorTimbradorClient.Endpoint.Address = new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/RETENCIONES/BRALADOR?wsdl");
                    break;
            }

            // Any https address gets Transport security, and an http one keeps the configured
            // binding.
            if (braladorTimbradorClient.Endpoint.Address.Uri.ToString().StartsWith("https"))
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
                braladorTimbradorClient.Endpoint.Binding = binding;
            }

            try
            {
                // true keeps any addenda already in the caller's document, because none was added
                // in this method.
                oCfdi = ObtenTimbreRetencionPorError307(pUsuario, pPassword, pReten, strCadenaOriginal, braladorTimbradorClient, true, pTipoTimbrado);
                return oCfdi;
            }
            finally
            {
                // No catch is present, so an exception from building the result reaches the caller
                // after the client is closed or aborted here.
                CloseOrAbortServiceChannel(braladorTimbradorClient);
            }

        }

    }
}
