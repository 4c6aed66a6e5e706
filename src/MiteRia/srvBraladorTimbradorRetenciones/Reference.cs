// Client side of the withholding stamping contract (BRALADOR.cs), svcutil style: the fault
// detail, the message classes and BRALADORClient. The message classes of the operations the
// library calls carry their parameters; the others only exist. Wire element names are our own
// (unqualified children of a wrapper in http://MApeados/); the stand-in service shares them.
namespace MiteRia.srvBraladorTimbradorRetenciones {
    using System;
    
    
    // Mono's WCF writes and reads fault details with the DataContractSerializer, so the detail
    // carries data-contract names as well (codigo, error, message, xml in http://MApeados/).
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://MApeados/")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MApeados/")]
    public partial class BraladorException {
        
        /// <summary>
        /// Order=0 appears on both serializer attributes so that XmlSerializer and
        /// DataContractSerializer read and write codigo first. Changing one Order without the other
        /// makes the two serializers expect different element sequences.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string codigo { get; set; }
        
        /// <summary>
        /// The second element of the detail. Its Order stays at 1 on both attributes for the same
        /// reason as codigo.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string error { get; set; }
        
        /// <summary>
        /// The third element of the detail. Any member added after it needs Order 3 or higher on
        /// both attributes to keep the sequence.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string message { get; set; }
        
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaRetencion", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaRetencionRequest {
        
        /// <summary>
        /// This request has no body members, so the call sends only an empty cancelaRetencion
        /// wrapper element.
        /// </summary>
        public cancelaRetencionRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaRetencionResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaRetencionResponse {
        
        /// <summary>
        /// The response has no members, so the caller gets back nothing beyond normal completion or
        /// an exception.
        /// </summary>
        public cancelaRetencionResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getTimbrePorHash", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getTimbrePorHashRequest {
        
        /// <summary>
        /// The Order values 0 to 2 fix where usuario, password and hash sit inside the
        /// getTimbrePorHash wrapper. When XmlSerializer handles the body, Form=Unqualified writes
        /// each child without a namespace, even though the message member names one.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        /// <summary>
        /// The password is a plain string member, so it goes into the SOAP body exactly as given.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        /// <summary>
        /// The third child. The hash string is passed through without checks, and
        /// BRALADORClient.getTimbrePorHash copies it in unchanged.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string hash;
        
        /// <summary>
        /// The serializer uses this constructor, and so does the client wrapper, which then fills
        /// the fields one at a time.
        /// </summary>
        public getTimbrePorHashRequest() {
        }
        
        /// <summary>
        /// The parameters follow the same order as the Order values of the fields.
        /// </summary>
        public getTimbrePorHashRequest(string usuario, string password, string hash) {
            this.usuario = usuario;
            this.password = password;
            this.hash = hash;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getTimbrePorHashResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getTimbrePorHashResponse {
        
        /// <summary>
        /// The @ prefix only lets the C# keyword be used as a name, so the element on the wire is
        /// called return.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public getTimbrePorHashResponse() {
        }
        
        public getTimbrePorHashResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getRetencion", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getRetencionRequest {
        
        /// <summary>
        /// usuario through idEquipo take positions 0 to 4 inside the getRetencion wrapper.
        /// Reordering the fields in code does not change the wire order, but changing an Order
        /// value does.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        /// <summary>
        /// DataType base64Binary makes the byte array travel as base64 text, which grows it by
        /// about a third. For example, a 3000-byte archivo becomes 4000 characters in the body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] archivo;
        
        /// <summary>
        /// The fourth child, sent as given with no check for null or empty.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string serie;
        
        /// <summary>
        /// The fifth and last child of the request wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string idEquipo;
        
        /// <summary>
        /// The serializer and getRetencion use this constructor, and the fields are then set one by
        /// one.
        /// </summary>
        public getRetencionRequest() {
        }
        
        /// <summary>
        /// The parameter order matches the five Order values, 0 to 4.
        /// </summary>
        public getRetencionRequest(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            this.usuario = usuario;
            this.password = password;
            this.archivo = archivo;
            this.serie = serie;
            this.idEquipo = idEquipo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getRetencionResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getRetencionResponse {
        
        /// <summary>
        /// The returned bytes are also read from base64 text. The client uses a new
        /// BasicHttpBinding with its default limits, so a reply body larger than the default
        /// maximum received size of 65536 bytes is rejected unless the caller supplies a larger
        /// binding and the environment override is unset.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] @return;
        
        /// <summary>
        /// Used when the reply is deserialized into this object.
        /// </summary>
        public getRetencionResponse() {
        }
        
        /// <summary>
        /// Stores the decoded byte array as the result that getRetencion returns.
        /// </summary>
        public getRetencionResponse(byte[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getTimbreRetenciones", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getTimbreRetencionesRequest {
        
        /// <summary>
        /// Like cancelaRetencion, this request carries no members and sends an empty wrapper.
        /// </summary>
        public getTimbreRetencionesRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getTimbreRetencionesResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getTimbreRetencionesResponse {
        
        /// <summary>
        /// The response has no members, so no data from the reply reaches the caller.
        /// </summary>
        public getTimbreRetencionesResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCancelacionPorSeguimiento", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCancelacionPorSeguimientoRequest {
        
        /// <summary>
        /// Another empty request wrapper with no parameters.
        /// </summary>
        public getCancelacionPorSeguimientoRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCancelacionPorSeguimientoResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCancelacionPorSeguimientoResponse {
        
        /// <summary>
        /// The response has no members to read.
        /// </summary>
        public getCancelacionPorSeguimientoResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class BRALADORClient : System.ServiceModel.ClientBase<MiteRia.srvBraladorTimbradorRetenciones.BRALADOR>, MiteRia.srvBraladorTimbradorRetenciones.BRALADOR {
        
        /// <summary>
        /// A class library reads no app.config, so binding and address are set here; callers
        /// usually set Endpoint.Address and Endpoint.Binding afterwards.
        /// </summary>
        public BRALADORClient() : 
                base(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/RETENCIONES/BRALADOR?wsdl")) {
        }
        
        /// <summary>
        /// The environment variable MITERIA_BRALADOR_URL (a base address such as
        /// http://127.0.0.1:8099/), when set, sends every call of this client to
        /// "<base>RETENCIONES" over plain HTTP, whatever address and binding were set before the
        /// first call. Unset, the client is left as the caller set it.
        /// </summary>
        private MiteRia.srvBraladorTimbradorRetenciones.BRALADOR Canal {
            // The getter runs on every call, but the override can only take effect while the
            // client is still in the Created state. Once base.Channel has been used and the client
            // has opened, later changes to the variable are ignored.
            get {
                // The variable is read again on each call rather than cached, so a value set
                // before the first call takes effect even if it was set after the constructor ran.
                string url = System.Environment.GetEnvironmentVariable("MITERIA_BRALADOR_URL");
                // An empty value is treated the same as an unset one, and the client keeps the
                // address and binding the caller chose.
                if (!string.IsNullOrEmpty(url) && this.State == System.ServiceModel.CommunicationState.Created) {
                    // TrimEnd removes every trailing slash before /RETENCIONES is appended. So
                    // "base/", "base//" and "base" all produce "base/RETENCIONES" with exactly one
                    // slash.
                    this.Endpoint.Address = new System.ServiceModel.EndpointAddress(url.TrimEnd('/') + "/RETENCIONES");
                    // A fresh BasicHttpBinding replaces any binding the caller set, including its
                    // security settings and size limits. The base address therefore has to use the
                    // http scheme.
                    this.Endpoint.Binding = new System.ServiceModel.BasicHttpBinding();
                }
                // base.Channel creates the channel on first access, using whatever Endpoint holds
                // at that moment.
                return base.Channel;
            }
        }
        
        /// <summary>
        /// This is an explicit interface implementation, so it can only be reached through a
        /// BRALADOR reference, as the public overloads do.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbradorRetenciones.cancelaRetencionResponse MiteRia.srvBraladorTimbradorRetenciones.BRALADOR.cancelaRetencion(MiteRia.srvBraladorTimbradorRetenciones.cancelaRetencionRequest request) {
            // Going through Canal rather than base.Channel lets the environment override apply to
            // this call too.
            return this.Canal.cancelaRetencion(request);
        }
        
        /// <summary>
        /// This is the message-level form of the hash lookup, and the string overload below
        /// delegates to it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbradorRetenciones.getTimbrePorHashResponse MiteRia.srvBraladorTimbradorRetenciones.BRALADOR.getTimbrePorHash(MiteRia.srvBraladorTimbradorRetenciones.getTimbrePorHashRequest request) {
            // Exceptions from the channel, including faults, are not caught here and reach the
            // caller unchanged.
            return this.Canal.getTimbrePorHash(request);
        }
        
        /// <summary>
        /// Packs the three strings into a request, sends it through the explicit implementation and
        /// unwraps the single return string.
        /// </summary>
        public string getTimbrePorHash(string usuario, string password, string hash) {
            MiteRia.srvBraladorTimbradorRetenciones.getTimbrePorHashRequest inValue = new MiteRia.srvBraladorTimbradorRetenciones.getTimbrePorHashRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.hash = hash;
            // The cast is needed because the message-contract overload is implemented explicitly
            // and cannot be called on the class type.
            MiteRia.srvBraladorTimbradorRetenciones.getTimbrePorHashResponse retVal = ((MiteRia.srvBraladorTimbradorRetenciones.BRALADOR)(this)).getTimbrePorHash(inValue);
            // The result is whatever the response's return member holds after deserialization. It
            // is passed through without checks.
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbradorRetenciones.getRetencionResponse MiteRia.srvBraladorTimbradorRetenciones.BRALADOR.getRetencion(MiteRia.srvBraladorTimbradorRetenciones.getRetencionRequest request) {
            return this.Canal.getRetencion(request);
        }
        
        /// <summary>
        /// Follows the same pattern as getTimbrePorHash: five arguments go into one request, and
        /// the byte array from the return element comes back.
        /// </summary>
        public byte[] getRetencion(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            MiteRia.srvBraladorTimbradorRetenciones.getRetencionRequest inValue = new MiteRia.srvBraladorTimbradorRetenciones.getRetencionRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.archivo = archivo;
            inValue.serie = serie;
            inValue.idEquipo = idEquipo;
            // The cast reaches the explicit BRALADOR.getRetencion, which goes through Canal and so
            // picks up the environment override.
            MiteRia.srvBraladorTimbradorRetenciones.getRetencionResponse retVal = ((MiteRia.srvBraladorTimbradorRetenciones.BRALADOR)(this)).getRetencion(inValue);
            // The decoded bytes are returned as-is, with no copy or validation.
            return retVal.@return;
        }
        
        /// <summary>
        /// There is no public convenience overload for this call. Callers cast the client to
        /// BRALADOR and pass an empty getTimbreRetencionesRequest.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbradorRetenciones.getTimbreRetencionesResponse MiteRia.srvBraladorTimbradorRetenciones.BRALADOR.getTimbreRetenciones(MiteRia.srvBraladorTimbradorRetenciones.getTimbreRetencionesRequest request) {
            return this.Canal.getTimbreRetenciones(request);
        }
        
        /// <summary>
        /// Reached the same way as getTimbreRetenciones: a cast to BRALADOR and an empty request,
        /// whose empty response carries nothing back.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbradorRetenciones.getCancelacionPorSeguimientoResponse MiteRia.srvBraladorTimbradorRetenciones.BRALADOR.getCancelacionPorSeguimiento(MiteRia.srvBraladorTimbradorRetenciones.getCancelacionPorSeguimientoRequest request) {
            // This call is also sent through Canal, so the environment override applies here as
            // well.
            return this.Canal.getCancelacionPorSeguimiento(request);
        }
        
    }
}
