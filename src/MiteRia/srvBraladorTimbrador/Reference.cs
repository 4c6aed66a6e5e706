// Client side of the CFDI stamping and cancellation contract (BRALADOR.cs), svcutil style: the
// fault detail, the message classes and BRALADORClient. The message classes of the operations the
// library calls carry their parameters; the others only exist. Wire element names are our own
// (unqualified children of a wrapper in http://MApeados/); the stand-in service shares them.
namespace MiteRia.srvBraladorTimbrador {
    using System;
    
    
    // Mono's WCF writes and reads fault details with the DataContractSerializer, so the detail
    // carries data-contract names as well (codigo, error, message, xml in http://MApeados/).
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://MApeados/")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://MApeados/")]
    public partial class BraladorException {
        
        /// <summary>
        /// Order 0 here and in DataMember puts codigo first for both serializers; any reorder must
        /// change both attributes together, or the two views of the detail stop agreeing.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=0)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public string codigo { get; set; }
        
        /// <summary>
        /// error follows codigo at position 1 in both serializers' sequence; when it is absent from
        /// the detail, the property stays null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=1)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public string error { get; set; }
        
        /// <summary>
        /// message takes position 2 and, like codigo and error, is an ordinary string member.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=2)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string message { get; set; }
        
        /// <summary>
        /// xml comes last and travels as base64 text; both serializers turn it back into the raw
        /// bytes, so a 3-byte value appears as 4 characters.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, Order=3)]
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public byte[] xml { get; set; }
        
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaCFDISectorPrimario", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaCFDISectorPrimarioRequest {
        
        /// <summary>
        /// This is the only constructor, because the operation takes no parameters and the request
        /// is just the empty cancelaCFDISectorPrimario wrapper element.
        /// </summary>
        public cancelaCFDISectorPrimarioRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaCFDISectorPrimarioResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaCFDISectorPrimarioResponse {
        
        /// <summary>
        /// With no body members, nothing in the reply wrapper is mapped to a field; the instance
        /// only shows that a reply arrived.
        /// </summary>
        public cancelaCFDISectorPrimarioResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaCFDI", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaCFDIRequest {
        
        /// <summary>
        /// usuario and password take Order 0 and 1, the same opening pair as every other request in
        /// this file that has parameters.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        /// <summary>
        /// The element is not nullable, so a null password is left out of the body, while an empty
        /// string is sent as an empty element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        /// <summary>
        /// rfcEmisor goes third, between the login pair and the certificate bytes; Order, not
        /// declaration order, fixes that position.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string rfcEmisor;
        
        /// <summary>
        /// pfx carries the whole certificate file as base64 text, which grows it by a third: a
        /// 3000-byte file becomes 4000 characters in the body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] pfx;
        
        /// <summary>
        /// passwordPfx follows the bytes it belongs to and is written as an ordinary string
        /// element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string passwordPfx;
        
        /// <summary>
        /// An array under XmlElement is written without a wrapping list element: three UUIDs become
        /// three sibling uuids elements after passwordPfx, and a null or empty array writes none.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute("uuids", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] uuids;
        
        /// <summary>
        /// The serializer needs this constructor to create instances, and the client wrapper also
        /// starts from it before filling the fields one by one.
        /// </summary>
        public cancelaCFDIRequest() {
        }
        
        /// <summary>
        /// Sets the same six fields that the client wrapper assigns, so either route yields an
        /// identical message.
        /// </summary>
        public cancelaCFDIRequest(string usuario, string password, string rfcEmisor, byte[] pfx, string passwordPfx, string[] uuids) {
            this.usuario = usuario;
            this.password = password;
            this.rfcEmisor = rfcEmisor;
            this.pfx = pfx;
            this.passwordPfx = passwordPfx;
            this.uuids = uuids;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaCFDIResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaCFDIResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        public cancelaCFDIResponse() {
        }
        
        /// <summary>
        /// This constructor wraps an already known result; the client code below does not call it,
        /// because replies come from the serializer.
        /// </summary>
        public cancelaCFDIResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaCFDISignature", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaCFDISignatureRequest {
        
        /// <summary>
        /// This is another operation without parameters: sending it writes only the
        /// cancelaCFDISignature wrapper, so no credentials go with it.
        /// </summary>
        public cancelaCFDISignatureRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="cancelaCFDISignatureResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class cancelaCFDISignatureResponse {
        
        /// <summary>
        /// This reply type has no members, so nothing inside its wrapper is mapped to a field.
        /// </summary>
        public cancelaCFDISignatureResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getXML", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getXMLRequest {
        
        /// <summary>
        /// getXML sends only three string elements, the login pair plus hash, at Order 0 to 2.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        /// <summary>
        /// hash is the only element beyond the login pair; it is sent exactly as given, with no
        /// format check on this side.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string hash;
        
        /// <summary>
        /// The getXML client wrapper starts from this constructor.
        /// </summary>
        public getXMLRequest() {
        }
        
        /// <summary>
        /// Equivalent to the three assignments that the client wrapper makes.
        /// </summary>
        public getXMLRequest(string usuario, string password, string hash) {
            this.usuario = usuario;
            this.password = password;
            this.hash = hash;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getXMLResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getXMLResponse {
        
        /// <summary>
        /// The reply is one string element named return; if the service leaves it out, the caller
        /// of getXML receives null.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string @return;
        
        /// <summary>
        /// The serializer uses this constructor while reading the getXML reply.
        /// </summary>
        public getXMLResponse() {
        }
        
        public getXMLResponse(string @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getXMLProceso", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getXMLProcesoRequest {
        
        /// <summary>
        /// getXMLProceso identifies its target by a number instead of by a file or a hash.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        /// <summary>
        /// idPeticion is a long, a value type, so it is always written; if it is never set, it goes
        /// out as 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public long idPeticion;
        
        public getXMLProcesoRequest() {
        }
        
        /// <summary>
        /// Lets a caller set all three fields in one expression, whereas the client wrapper assigns
        /// them separately.
        /// </summary>
        public getXMLProcesoRequest(string usuario, string password, long idPeticion) {
            this.usuario = usuario;
            this.password = password;
            this.idPeticion = idPeticion;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getXMLProcesoResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getXMLProcesoResponse {
        
        /// <summary>
        /// Each return element in the reply becomes one array entry, in document order, so two
        /// return elements give a two-item array.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] @return;
        
        public getXMLProcesoResponse() {
        }
        
        /// <summary>
        /// Wraps an already built array, and the client code here does not use it.
        /// </summary>
        public getXMLProcesoResponse(string[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCFDI", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCFDIRequest {
        
        /// <summary>
        /// getCFDI, getCFDIProcesa and getCFDISign share this five-element body layout and differ
        /// only in wrapper name and reply type.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        /// <summary>
        /// archivo is the file as base64, so, as with pfx, its size grows by a third on the wire.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] archivo;
        
        /// <summary>
        /// serie follows the file at position 3; like the other string members, a null value leaves
        /// the element out.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string serie;
        
        /// <summary>
        /// idEquipo closes the body at position 4.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string idEquipo;
        
        public getCFDIRequest() {
        }
        
        /// <summary>
        /// Sets the five fields in Order sequence, the same values the client wrapper assigns.
        /// </summary>
        public getCFDIRequest(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            this.usuario = usuario;
            this.password = password;
            this.archivo = archivo;
            this.serie = serie;
            this.idEquipo = idEquipo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCFDIResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCFDIResponse {
        
        /// <summary>
        /// The reply is bytes, decoded from one base64 return element before the caller sees them,
        /// unlike the string array of getCFDIProcesa.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] @return;
        
        /// <summary>
        /// The serializer uses this constructor while it reads the getCFDI reply.
        /// </summary>
        public getCFDIResponse() {
        }
        
        public getCFDIResponse(byte[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCFDIProcesa", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCFDIProcesaRequest {
        
        /// <summary>
        /// Same layout as getCFDIRequest; on the wire, only the wrapper name getCFDIProcesa tells
        /// the two apart.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] archivo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string serie;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string idEquipo;
        
        public getCFDIProcesaRequest() {
        }
        
        /// <summary>
        /// The five arguments map to the five Order positions, as in getCFDIRequest.
        /// </summary>
        public getCFDIProcesaRequest(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            this.usuario = usuario;
            this.password = password;
            this.archivo = archivo;
            this.serie = serie;
            this.idEquipo = idEquipo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCFDIProcesaResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCFDIProcesaResponse {
        
        /// <summary>
        /// Repeated return elements become a string array, as in getXMLProcesoResponse, rather than
        /// the single byte array of getCFDI.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("return", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string[] @return;
        
        public getCFDIProcesaResponse() {
        }
        
        public getCFDIProcesaResponse(string[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCFDISign", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCFDISignRequest {
        
        /// <summary>
        /// This is the third request with the getCFDI layout; the wrapper name getCFDISign selects
        /// the operation.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string usuario;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string password;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] archivo;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string serie;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string idEquipo;
        
        public getCFDISignRequest() {
        }
        
        /// <summary>
        /// Identical assignments to those of the getCFDI and getCFDIProcesa constructors.
        /// </summary>
        public getCFDISignRequest(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            this.usuario = usuario;
            this.password = password;
            this.archivo = archivo;
            this.serie = serie;
            this.idEquipo = idEquipo;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getCFDISignResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getCFDISignResponse {
        
        /// <summary>
        /// Returns bytes like getCFDIResponse, decoded from one base64 return element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://MApeados/", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public byte[] @return;
        
        public getCFDISignResponse() {
        }
        
        public getCFDISignResponse(byte[] @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getTimbreCFDI", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getTimbreCFDIRequest {
        
        /// <summary>
        /// getTimbreCFDI takes no parameters here; the message is the bare wrapper.
        /// </summary>
        public getTimbreCFDIRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getTimbreCFDIResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class getTimbreCFDIResponse {
        
        /// <summary>
        /// This reply object has no fields to fill.
        /// </summary>
        public getTimbreCFDIResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CambiaPassword", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class CambiaPasswordRequest {
        
        /// <summary>
        /// CambiaPassword is sent with no body members, so no credentials or values go out with it.
        /// </summary>
        public CambiaPasswordRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="CambiaPasswordResponse", WrapperNamespace="http://MApeados/", IsWrapped=true)]
    public partial class CambiaPasswordResponse {
        
        /// <summary>
        /// Empty reply type for CambiaPassword.
        /// </summary>
        public CambiaPasswordResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class BRALADORClient : System.ServiceModel.ClientBase<MiteRia.srvBraladorTimbrador.BRALADOR>, MiteRia.srvBraladorTimbrador.BRALADOR {
        
        /// <summary>
        /// A class library reads no app.config, so binding and address are set here; callers
        /// usually set Endpoint.Address and Endpoint.Binding afterwards.
        /// </summary>
        public BRALADORClient() : 
                base(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress("http://203.0.113.51:8080/DESKTOP33/BRALADOR?wsdl")) {
        }
        
        /// <summary>
        /// The environment variable MITERIA_BRALADOR_URL (a base address such as
        /// http://127.0.0.1:8099/), when set, sends every call of this client to
        /// "<base>BRALADOR" over plain HTTP, whatever address and binding were set before the
        /// first call. Unset, the client is left as the caller set it.
        /// </summary>
        private MiteRia.srvBraladorTimbrador.BRALADOR Canal {
            // This getter runs on every operation call, because each explicit member goes through
            // Canal, and it reads the environment anew each time.
            get {
                string url = System.Environment.GetEnvironmentVariable("MITERIA_BRALADOR_URL");
                // An empty value counts as unset. The State check limits the override to a client
                // still in Created, before its first call has opened it; once the client is open,
                // a later value is ignored.
                if (!string.IsNullOrEmpty(url) && this.State == System.ServiceModel.CommunicationState.Created) {
                    // TrimEnd removes every trailing slash before one is added back, so a base
                    // ending in 8099/ or 8099// becomes 8099/BRALADOR.
                    this.Endpoint.Address = new System.ServiceModel.EndpointAddress(url.TrimEnd('/') + "/BRALADOR");
                    // A fresh default BasicHttpBinding replaces the caller's binding, so any
                    // security mode, timeouts or message size limits set earlier are dropped; the
                    // default limit for received messages is 65536 bytes.
                    this.Endpoint.Binding = new System.ServiceModel.BasicHttpBinding();
                }
                // base.Channel builds the channel from Endpoint as it stands at this moment, which
                // is why the override has to come first.
                return base.Channel;
            }
        }
        
        /// <summary>
        /// Like all explicit members, this one can be reached only through a BRALADOR-typed
        /// reference, and it sends the empty request as is.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.cancelaCFDISectorPrimarioResponse MiteRia.srvBraladorTimbrador.BRALADOR.cancelaCFDISectorPrimario(MiteRia.srvBraladorTimbrador.cancelaCFDISectorPrimarioRequest request) {
            // Uses Canal instead of base.Channel so the environment override applies here too.
            return this.Canal.cancelaCFDISectorPrimario(request);
        }
        
        /// <summary>
        /// Explicit member that the public cancelaCFDI below reaches through a cast.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.cancelaCFDIResponse MiteRia.srvBraladorTimbrador.BRALADOR.cancelaCFDI(MiteRia.srvBraladorTimbrador.cancelaCFDIRequest request) {
            // Returns the reply object unchanged; exceptions from the channel propagate.
            return this.Canal.cancelaCFDI(request);
        }
        
        /// <summary>
        /// Builds the request from the parameters, sends it and unwraps the single string reply;
        /// nothing is caught, so channel errors and SOAP faults reach the caller as exceptions.
        /// </summary>
        public string cancelaCFDI(string usuario, string password, string rfcEmisor, byte[] pfx, string passwordPfx, string[] uuids) {
            // The parameterless constructor plus field assignments is equivalent to the
            // six-argument constructor.
            MiteRia.srvBraladorTimbrador.cancelaCFDIRequest inValue = new MiteRia.srvBraladorTimbrador.cancelaCFDIRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.rfcEmisor = rfcEmisor;
            inValue.pfx = pfx;
            inValue.passwordPfx = passwordPfx;
            inValue.uuids = uuids;
            // The cast is needed because an explicit interface member cannot be called through the
            // class type; it routes the call through Canal.
            MiteRia.srvBraladorTimbrador.cancelaCFDIResponse retVal = ((MiteRia.srvBraladorTimbrador.BRALADOR)(this)).cancelaCFDI(inValue);
            // Only the return string is handed back, and the reply object is discarded.
            return retVal.@return;
        }
        
        /// <summary>
        /// This operation has no parameters and is available only as an explicit member that takes
        /// an empty request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.cancelaCFDISignatureResponse MiteRia.srvBraladorTimbrador.BRALADOR.cancelaCFDISignature(MiteRia.srvBraladorTimbrador.cancelaCFDISignatureRequest request) {
            return this.Canal.cancelaCFDISignature(request);
        }
        
        /// <summary>
        /// Explicit form used by getXML below.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.getXMLResponse MiteRia.srvBraladorTimbrador.BRALADOR.getXML(MiteRia.srvBraladorTimbrador.getXMLRequest request) {
            return this.Canal.getXML(request);
        }
        
        /// <summary>
        /// Three strings in and one string out, through the same build, send and unwrap steps as
        /// cancelaCFDI.
        /// </summary>
        public string getXML(string usuario, string password, string hash) {
            MiteRia.srvBraladorTimbrador.getXMLRequest inValue = new MiteRia.srvBraladorTimbrador.getXMLRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.hash = hash;
            MiteRia.srvBraladorTimbrador.getXMLResponse retVal = ((MiteRia.srvBraladorTimbrador.BRALADOR)(this)).getXML(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.getXMLProcesoResponse MiteRia.srvBraladorTimbrador.BRALADOR.getXMLProceso(MiteRia.srvBraladorTimbrador.getXMLProcesoRequest request) {
            return this.Canal.getXMLProceso(request);
        }
        
        /// <summary>
        /// Returns the array unwrapped from the return elements; idPeticion is passed through as
        /// given, 0 included.
        /// </summary>
        public string[] getXMLProceso(string usuario, string password, long idPeticion) {
            MiteRia.srvBraladorTimbrador.getXMLProcesoRequest inValue = new MiteRia.srvBraladorTimbrador.getXMLProcesoRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.idPeticion = idPeticion;
            MiteRia.srvBraladorTimbrador.getXMLProcesoResponse retVal = ((MiteRia.srvBraladorTimbrador.BRALADOR)(this)).getXMLProceso(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Explicit form reached by the public getCFDI through the same cast.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.getCFDIResponse MiteRia.srvBraladorTimbrador.BRALADOR.getCFDI(MiteRia.srvBraladorTimbrador.getCFDIRequest request) {
            return this.Canal.getCFDI(request);
        }
        
        /// <summary>
        /// Returns the decoded bytes of the reply, so the caller gets raw content, not base64 text.
        /// </summary>
        public byte[] getCFDI(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            MiteRia.srvBraladorTimbrador.getCFDIRequest inValue = new MiteRia.srvBraladorTimbrador.getCFDIRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.archivo = archivo;
            inValue.serie = serie;
            inValue.idEquipo = idEquipo;
            MiteRia.srvBraladorTimbrador.getCFDIResponse retVal = ((MiteRia.srvBraladorTimbrador.BRALADOR)(this)).getCFDI(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.getCFDIProcesaResponse MiteRia.srvBraladorTimbrador.BRALADOR.getCFDIProcesa(MiteRia.srvBraladorTimbrador.getCFDIProcesaRequest request) {
            return this.Canal.getCFDIProcesa(request);
        }
        
        /// <summary>
        /// Takes the same arguments as getCFDI but yields the string array of the getCFDIProcesa
        /// reply.
        /// </summary>
        public string[] getCFDIProcesa(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            MiteRia.srvBraladorTimbrador.getCFDIProcesaRequest inValue = new MiteRia.srvBraladorTimbrador.getCFDIProcesaRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.archivo = archivo;
            inValue.serie = serie;
            inValue.idEquipo = idEquipo;
            MiteRia.srvBraladorTimbrador.getCFDIProcesaResponse retVal = ((MiteRia.srvBraladorTimbrador.BRALADOR)(this)).getCFDIProcesa(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.getCFDISignResponse MiteRia.srvBraladorTimbrador.BRALADOR.getCFDISign(MiteRia.srvBraladorTimbrador.getCFDISignRequest request) {
            return this.Canal.getCFDISign(request);
        }
        
        /// <summary>
        /// Same arguments again, and the reply is bytes, as with getCFDI.
        /// </summary>
        public byte[] getCFDISign(string usuario, string password, byte[] archivo, string serie, string idEquipo) {
            MiteRia.srvBraladorTimbrador.getCFDISignRequest inValue = new MiteRia.srvBraladorTimbrador.getCFDISignRequest();
            inValue.usuario = usuario;
            inValue.password = password;
            inValue.archivo = archivo;
            inValue.serie = serie;
            inValue.idEquipo = idEquipo;
            MiteRia.srvBraladorTimbrador.getCFDISignResponse retVal = ((MiteRia.srvBraladorTimbrador.BRALADOR)(this)).getCFDISign(inValue);
            return retVal.@return;
        }
        
        /// <summary>
        /// Sends an empty getTimbreCFDI request, and its reply has no fields to read.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.getTimbreCFDIResponse MiteRia.srvBraladorTimbrador.BRALADOR.getTimbreCFDI(MiteRia.srvBraladorTimbrador.getTimbreCFDIRequest request) {
            return this.Canal.getTimbreCFDI(request);
        }
        
        /// <summary>
        /// Like getTimbreCFDI, this explicit member sends and returns messages that have no
        /// members.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        MiteRia.srvBraladorTimbrador.CambiaPasswordResponse MiteRia.srvBraladorTimbrador.BRALADOR.CambiaPassword(MiteRia.srvBraladorTimbrador.CambiaPasswordRequest request) {
            return this.Canal.CambiaPassword(request);
        }
        
    }
}
