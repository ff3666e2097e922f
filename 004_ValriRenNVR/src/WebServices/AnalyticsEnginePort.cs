using WebServices;

namespace WebServices
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver20/analytics/wsdl", ConfigurationName="WebServices.AnalyticsEnginePort")]
    public interface AnalyticsEnginePort
    {
        
        // CODEGEN: Generating message contract since the operation GetSupportedAnalyticsModules is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetSupportedAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="SupportedAnalyticsModules")]
        WebServices.SupportedAnalyticsModules GetSupportedAnalyticsModules(string ConfigurationToken);
        
        // CODEGEN: Generating message contract since the operation CreateAnalyticsModules is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/CreateAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        WebServices.CreateAnalyticsModulesResponse CreateAnalyticsModules(WebServices.CreateAnalyticsModulesRequest request);
        
        // CODEGEN: Generating message contract since the operation DeleteAnalyticsModules is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/DeleteAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        WebServices.DeleteAnalyticsModulesResponse DeleteAnalyticsModules(WebServices.DeleteAnalyticsModulesRequest request);
        
        // CODEGEN: Generating message contract since the operation GetAnalyticsModules is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/GetAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AnalyticsModule")]
        WebServices.GetAnalyticsModulesResponse GetAnalyticsModules(WebServices.GetAnalyticsModulesRequest request);
        
        // CODEGEN: Generating message contract since the operation ModifyAnalyticsModules is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver20/analytics/wsdl/ModifyAnalyticsModules", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MessageDescription))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        WebServices.ModifyAnalyticsModulesResponse ModifyAnalyticsModules(WebServices.ModifyAnalyticsModulesRequest request);
    }
}
