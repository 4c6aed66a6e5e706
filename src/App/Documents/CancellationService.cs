/*
 * Cancels documents identified by UUIDs through a SOAP web service client, then turns the
 * service's XML acknowledgment into a result object. CancelCfdi checks the certificate and key
 * files and validates them through CancellationBridge. It builds a PFX file next to the
 * certificate and points the client at one of two configured addresses. It then sends the PFX
 * contents with the credentials and UUIDs, and hands the returned XML to ParseAcuse, which uses
 * GetStatusMessage to turn each status code into message text. The ref response string gathers
 * diagnostic text across all these steps.
 */
namespace App.Documents
{
    sealed class CancellationService
    {
        public CancellationService()
        {
            // Setting the culture changes the calling thread, not just this instance. ParseAcuse's
            // DateTime.Parse reads the acknowledgment date with the current culture, so this
            // choice decides how that date is interpreted. Passing false ignores any user
            // overrides of that culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(StringResources.GetString(93), false);
        }

        /// <summary>
        /// Failures before the service call throw: a wrong file extension, a failed certificate
        /// validation or a failed PFX creation. Once the try block is reached, failures come back
        /// in the result with IsCancelado false and are not thrown. The response string is only
        /// ever appended to, never cleared.
        /// </summary>
        public MiteRia.Returns.ReturnCancelacion CancelCfdi(ref string response, string[] uuids, string userName, string password, string issuerRfc, string certificatePath, string keyPath, string keyPassword, CancelEndpoints.EndpointChoice endpoint)
        {
            // The same work directory is passed to both CancellationBridge calls, so validation
            // and PFX creation share it.
            string workDirectory = System.IO.Path.Combine(AppPaths.GetBaseDirectory(), StringResources.GetString(104));
            string pfxPath = null;

            // Both extension checks must pass; a mismatch on either file raises the same
            // exception.
            if (!FileHelpers.HasExtension(certificatePath, StringResources.GetString(151)) || !FileHelpers.HasExtension(keyPath, StringResources.GetString(158)))
            {
                throw new System.Exception(StringResources.GetString(165));
            }

            // Validity is checked against the local clock at the moment of the call. Whatever the
            // bridge wrote into response is added to the exception message.
            if (!CancellationBridge.ValidateCertificate(certificatePath, keyPath, keyPassword, issuerRfc, System.DateTime.Now, workDirectory, ref response))
            {
                throw new System.Exception(StringResources.GetString(309) + response);
            }

            // The PFX path is the certificate path with its last three characters cut off and the
            // resource suffix added. For example, "C:\c\cert.cer" becomes "C:\c\cert." plus the
            // suffix. The pfxPath assignment below rebuilds the same path, so both must stay identical.
            if (!CancellationBridge.CreatePfx(certificatePath, keyPath, ref keyPassword, certificatePath.Substring(0, certificatePath.Length - 3) + StringResources.GetString(358), ref response, workDirectory))
            {
                throw new System.Exception(StringResources.GetString(365) + response);
            }

            pfxPath = certificatePath.Substring(0, certificatePath.Length - 3) + StringResources.GetString(358);
            // The client starts from its default configuration, and the switch below only
            // overrides it. An endpoint value matching neither case leaves the default address and
            // binding in place.
            MiteRia.srvBraladorTimbrador.BRALADORClient client = new MiteRia.srvBraladorTimbrador.BRALADORClient();
            System.ServiceModel.BasicHttpBinding productionBinding, sandboxBinding;
            string responseXml;
            MiteRia.Cancelacion.Acuse acuse;
            MiteRia.Returns.ReturnCancelacion result;

            switch (endpoint)
            {
                case CancelEndpoints.EndpointChoice.Production:
                    // When the configured address starts with the resource prefix, a new binding
                    // with Transport security replaces the configured one. Otherwise only the
                    // address changes and the existing binding is kept.
                    if (StringResources.GetString(418).StartsWith(StringResources.GetString(511)))
                    {
                        productionBinding = new System.ServiceModel.BasicHttpBinding();
                        productionBinding.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                        client.Endpoint.Address = new System.ServiceModel.EndpointAddress(StringResources.GetString(418));
                        client.Endpoint.Binding = productionBinding;
                    }
                    else
                    {
                        client.Endpoint.Address = new System.ServiceModel.EndpointAddress(StringResources.GetString(418));
                    }
                    break;
                case CancelEndpoints.EndpointChoice.Sandbox:
                    // Same rule as the production case, applied to the sandbox address.
                    if (StringResources.GetString(522).StartsWith(StringResources.GetString(511)))
                    {
                        sandboxBinding = new System.ServiceModel.BasicHttpBinding();
                        sandboxBinding.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                        client.Endpoint.Address = new System.ServiceModel.EndpointAddress(StringResources.GetString(522));
                        client.Endpoint.Binding = sandboxBinding;
                    }
                    else
                    {
                        client.Endpoint.Address = new System.ServiceModel.EndpointAddress(StringResources.GetString(522));
                    }
                    break;
            }

            responseXml = "";
            acuse = new MiteRia.Cancelacion.Acuse();
            result = new MiteRia.Returns.ReturnCancelacion();
            try
            {
                // This check sits inside the try block, so a missing PFX becomes a failed result
                // with the generic error code instead of an exception to the caller.
                if (!System.IO.File.Exists(pfxPath))
                {
                    throw new System.Exception(StringResources.GetString(615));
                }

                // keyPassword is sent as CreatePfx left it, since that call received it by
                // reference and may have changed it.
                responseXml = client.cancelaCFDI(userName, password, issuerRfc, FileHelpers.ReadFile(pfxPath), keyPassword, uuids);
                acuse = ParseAcuse(responseXml, ref response);
                result.AcuseBE = acuse;
                // IsCancelado becomes true whenever the service answers and the XML parses. The
                // individual statuses inside the acknowledgment are not inspected here.
                result.IsCancelado = true;
                result.CodigoError = "";
                result.ErrorDetalle = "";
            }
            catch (System.ServiceModel.FaultException<MiteRia.srvBraladorTimbrador.BraladorException> fault)
            {
                // Service faults supply their own code. The detail text joins the fault's error
                // and message with a resource separator, and that text is also appended to
                // response.
                result.CodigoError = fault.Detail.codigo;
                result.ErrorDetalle = fault.Detail.error + StringResources.GetString(706) + fault.Detail.message;
                result.IsCancelado = false;
                response = response + result.ErrorDetalle;
            }
            catch (System.Exception ex)
            {
                result.IsCancelado = false;
                result.CodigoError = StringResources.GetString(713);
                result.ErrorDetalle = ex.Message;
                response = response + StringResources.GetString(722) + ex.Message;
            }
            finally
            {
                client = null;
                responseXml = null;
                acuse = null;
            }

            return result;
        }

        /// <summary>
        /// Returns an empty string for null and for any status matching none of the branches. The
        /// == comparisons are ordinal and case-sensitive, and the first matching branch wins.
        /// </summary>
        private static string GetStatusMessage(string status)
        {
            string message = "";
            if (status == null)
            {
                return message;
            }

            if (status == StringResources.GetString(727))
            {
                message = StringResources.GetString(825);
            }
            else if (status == StringResources.GetString(734))
            {
                message = StringResources.GetString(844);
            }
            else if (status == StringResources.GetString(741))
            {
                message = StringResources.GetString(887);
            }
            else if (status == StringResources.GetString(748))
            {
                message = StringResources.GetString(944);
            }
            else if (status == StringResources.GetString(755))
            {
                message = StringResources.GetString(1013);
            }
            else if (status == StringResources.GetString(762))
            {
                message = StringResources.GetString(1042);
            }
            else if (status == StringResources.GetString(769))
            {
                message = StringResources.GetString(1087);
            }
            else if (status == StringResources.GetString(776))
            {
                message = StringResources.GetString(1118);
            }
            else if (status == StringResources.GetString(783))
            {
                message = StringResources.GetString(1175);
            }
            else if (status == StringResources.GetString(790))
            {
                message = StringResources.GetString(1252);
            }
            else if (status == StringResources.GetString(797))
            {
                message = StringResources.GetString(1311);
            }
            else if (status == StringResources.GetString(804))
            {
                message = StringResources.GetString(1449);
            }
            else if (status == StringResources.GetString(811))
            {
                message = StringResources.GetString(1520);
            }
            else if (status == StringResources.GetString(818))
            {
                message = StringResources.GetString(1587);
            }

            return message;
        }

        private MiteRia.Cancelacion.Acuse ParseAcuse(string xml, ref string response)
        {
            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // With no resolver, loading the XML does not fetch external entities or DTDs.
            document.XmlResolver = null;
            System.Xml.XmlNodeList folios, signatures;
            System.Collections.Generic.List<MiteRia.Cancelacion.AcuseDetalle> details = new System.Collections.Generic.List<MiteRia.Cancelacion.AcuseDetalle>();
            MiteRia.Cancelacion.AcuseDetalle detail;
            MiteRia.Cancelacion.Acuse acuse = new MiteRia.Cancelacion.Acuse();
            System.DateTime date;
            string issuerRfc = "";
            try
            {
                document.LoadXml(xml);
                folios = document.GetElementsByTagName(StringResources.GetString(1656));
                signatures = document.GetElementsByTagName(StringResources.GetString(1667));
                // The acknowledgment must contain exactly one element of this tag. Zero or several
                // matches raise an exception.
                if (folios.Count != 1)
                {
                    throw new System.Exception(StringResources.GetString(1792));
                }

                // A missing date or RFC attribute makes GetNamedItem return null, and reading
                // Value then throws. The catch below rethrows with only the message, so the stack trace
                // is lost.
                date = System.DateTime.Parse(folios[0].Attributes.GetNamedItem(StringResources.GetString(1696)).Value);
                issuerRfc = folios[0].Attributes.GetNamedItem(StringResources.GetString(1707)).Value;
                // A status attribute on that single element selects the single-status form: Status
                // and Mensaje are filled and AcuseDetalle is an empty list. Without the attribute,
                // statuses are read per UUID from child elements instead.
                if (folios[0].Attributes.GetNamedItem(StringResources.GetString(1726)) != null)
                {
                    acuse.Fecha = date;
                    acuse.Rfc = issuerRfc;
                    acuse.AcuseXml = xml;
                    acuse.Status = folios[0].Attributes.GetNamedItem(StringResources.GetString(1726)).Value;
                    acuse.AcuseDetalle = new System.Collections.Generic.List<MiteRia.Cancelacion.AcuseDetalle>();
                    // The signature text is taken from the first signature element in the
                    // document.
                    acuse.Sello = signatures[0].InnerText;
                    acuse.Mensaje = GetStatusMessage(acuse.Status);
                }
                else
                {
                    // The node list is reused for the per-UUID elements. Each one yields a UUID
                    // and a status from its named child elements, and each status is mapped to its
                    // message separately.
                    folios = document.GetElementsByTagName(StringResources.GetString(1747));
                    foreach (System.Xml.XmlNode node in folios)
                    {
                        detail = new MiteRia.Cancelacion.AcuseDetalle();
                        detail.UUID = node[StringResources.GetString(1760)].InnerText;
                        detail.Status = node[StringResources.GetString(1769)].InnerText;
                        detail.Mensaje = GetStatusMessage(detail.Status);
                        details.Add(detail);
                    }

                    acuse.AcuseXml = xml;
                    acuse.AcuseDetalle = details;
                    acuse.Rfc = issuerRfc;
                    // In this branch acuse.Status and acuse.Mensaje are left at their defaults,
                    // because status lives only in the detail entries.
                    acuse.Fecha = date;
                    acuse.Sello = signatures[0].InnerText;
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(ex.Message);
            }
            finally
            {
                document = null;
                folios = null;
                details = null;
                detail = null;
                issuerRfc = null;
            }

            return acuse;
        }
    }
}
