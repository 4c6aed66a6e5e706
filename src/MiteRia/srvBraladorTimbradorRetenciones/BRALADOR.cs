namespace MiteRia.srvBraladorTimbradorRetenciones {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="srvBraladorTimbradorRetenciones.BRALADOR", Namespace="http://MApeados/")]
    public interface BRALADOR {
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://MApeados/BRALADOR/cancelaRetencionRequest", ReplyAction="http://MApeados/BRALADOR/cancelaRetencionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(MiteRia.srvBraladorTimbradorRetenciones.BraladorException), Action="http://MApeados/BRALADOR/cancelaRetencion/Fault/BraladorException", Name="BraladorException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        MiteRia.srvBraladorTimbradorRetenciones.cancelaRetencionResponse cancelaRetencion(MiteRia.srvBraladorTimbradorRetenciones.cancelaRetencionRequest request);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://MApeados/BRALADOR/getTimbrePorHashRequest", ReplyAction="http://MApeados/BRALADOR/getTimbrePorHashResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(MiteRia.srvBraladorTimbradorRetenciones.BraladorException), Action="http://MApeados/BRALADOR/getTimbrePorHash/Fault/BraladorException", Name="BraladorException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        MiteRia.srvBraladorTimbradorRetenciones.getTimbrePorHashResponse getTimbrePorHash(MiteRia.srvBraladorTimbradorRetenciones.getTimbrePorHashRequest request);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://MApeados/BRALADOR/getRetencionRequest", ReplyAction="http://MApeados/BRALADOR/getRetencionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(MiteRia.srvBraladorTimbradorRetenciones.BraladorException), Action="http://MApeados/BRALADOR/getRetencion/Fault/BraladorException", Name="BraladorException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        MiteRia.srvBraladorTimbradorRetenciones.getRetencionResponse getRetencion(MiteRia.srvBraladorTimbradorRetenciones.getRetencionRequest request);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://MApeados/BRALADOR/getTimbreRetencionesRequest", ReplyAction="http://MApeados/BRALADOR/getTimbreRetencionesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(MiteRia.srvBraladorTimbradorRetenciones.BraladorException), Action="http://MApeados/BRALADOR/getTimbreRetenciones/Fault/BraladorException", Name="BraladorException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        MiteRia.srvBraladorTimbradorRetenciones.getTimbreRetencionesResponse getTimbreRetenciones(MiteRia.srvBraladorTimbradorRetenciones.getTimbreRetencionesRequest request);
        
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.OperationContractAttribute(Action="http://MApeados/BRALADOR/getCancelacionPorSeguimientoRequest", ReplyAction="http://MApeados/BRALADOR/getCancelacionPorSeguimientoResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(MiteRia.srvBraladorTimbradorRetenciones.BraladorException), Action="http://MApeados/BRALADOR/getCancelacionPorSeguimiento/Fault/BraladorException", Name="BraladorException")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="return")]
        MiteRia.srvBraladorTimbradorRetenciones.getCancelacionPorSeguimientoResponse getCancelacionPorSeguimiento(MiteRia.srvBraladorTimbradorRetenciones.getCancelacionPorSeguimientoRequest request);
    }
    
}
