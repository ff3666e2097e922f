namespace WebServices.WSBaseNotification {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="WebServices.WSBaseNotification.CreatePullPoint")]
    public interface CreatePullPoint {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/CreatePullPoint", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnableToCreatePullPointFaultType), Action="http://www.onvif.org/ver10/events/wsdl/CreatePullPoint", Name="UnableToCreatePullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.CreatePullPointResponse CreatePullPoint(WebServices.WSBaseNotification.CreatePullPointRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="WebServices.WSBaseNotification.NotificationConsumer")]
    public interface NotificationConsumer {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://www.onvif.org/ver10/events/wsdl/Notify")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        void Notify(WebServices.WSBaseNotification.Notify request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="WebServices.WSBaseNotification.NotificationProducer")]
    public interface NotificationProducer {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.InvalidFilterFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="InvalidFilterFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.TopicExpressionDialectUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="TopicExpressionDialectUnknownFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.InvalidTopicExpressionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="InvalidTopicExpressionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.TopicNotSupportedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="TopicNotSupportedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.InvalidProducerPropertiesExpressionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="InvalidProducerPropertiesExpressionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.InvalidMessageContentExpressionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="InvalidMessageContentExpressionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnacceptableInitialTerminationTimeFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="UnacceptableInitialTerminationTimeFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnrecognizedPolicyRequestFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="UnrecognizedPolicyRequestFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnsupportedPolicyRequestFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="UnsupportedPolicyRequestFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.NotifyMessageNotSupportedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="NotifyMessageNotSupportedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.SubscribeCreationFailedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Subscribe", Name="SubscribeCreationFailedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.SubscribeResponse Subscribe(WebServices.WSBaseNotification.SubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/GetCurrentMessage", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetCurrentMessage", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.TopicExpressionDialectUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetCurrentMessage", Name="TopicExpressionDialectUnknownFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.InvalidTopicExpressionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetCurrentMessage", Name="InvalidTopicExpressionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.TopicNotSupportedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetCurrentMessage", Name="TopicNotSupportedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.NoCurrentMessageOnTopicFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetCurrentMessage", Name="NoCurrentMessageOnTopicFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.MultipleTopicsSpecifiedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetCurrentMessage", Name="MultipleTopicsSpecifiedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.GetCurrentMessageResponse GetCurrentMessage(WebServices.WSBaseNotification.GetCurrentMessageRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="WebServices.WSBaseNotification.PausableSubscriptionManager")]
    public interface PausableSubscriptionManager {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/Renew", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Renew", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnacceptableTerminationTimeFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Renew", Name="UnacceptableTerminationTimeFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.RenewResponse Renew(WebServices.WSBaseNotification.RenewRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/Unsubscribe", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Unsubscribe", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnableToDestroySubscriptionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Unsubscribe", Name="UnableToDestroySubscriptionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.UnsubscribeResponse Unsubscribe(WebServices.WSBaseNotification.UnsubscribeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PauseSubscription", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/PauseSubscription", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.PauseFailedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/PauseSubscription", Name="PauseFailedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.PauseSubscriptionResponse PauseSubscription(WebServices.WSBaseNotification.PauseSubscriptionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/ResumeSubscription", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/ResumeSubscription", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResumeFailedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/ResumeSubscription", Name="ResumeFailedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.ResumeSubscriptionResponse ResumeSubscription(WebServices.WSBaseNotification.ResumeSubscriptionRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="WebServices.WSBaseNotification.PullPoint")]
    public interface PullPoint {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/GetMessages", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetMessages", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnableToGetMessagesFaultType), Action="http://www.onvif.org/ver10/events/wsdl/GetMessages", Name="UnableToGetMessagesFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.GetMessagesResponse GetMessages(WebServices.WSBaseNotification.GetMessagesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/DestroyPullPoint", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/DestroyPullPoint", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnableToDestroyPullPointFaultType), Action="http://www.onvif.org/ver10/events/wsdl/DestroyPullPoint", Name="UnableToDestroyPullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.DestroyPullPointResponse DestroyPullPoint(WebServices.WSBaseNotification.DestroyPullPointRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/Notify", IsOneWay=true)]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        void Notify(WebServices.WSBaseNotification.Notify request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="WebServices.WSBaseNotification.SubscriptionManager")]
    public interface SubscriptionManager {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/Renew", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Renew", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnacceptableTerminationTimeFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Renew", Name="UnacceptableTerminationTimeFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.RenewResponse Renew(WebServices.WSBaseNotification.RenewRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/Unsubscribe", ReplyAction="*")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Unsubscribe", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
        [System.ServiceModel.FaultContractAttribute(typeof(WebServices.WSBaseNotification.UnableToDestroySubscriptionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/Unsubscribe", Name="UnableToDestroySubscriptionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.ExtensibleDocumented))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.ConfigurationEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.DeviceEntity))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WebServices.WSBaseNotification.MessageDescription))]
        WebServices.WSBaseNotification.UnsubscribeResponse Unsubscribe(WebServices.WSBaseNotification.UnsubscribeRequest request);
    }
}
