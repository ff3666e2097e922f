using System.Runtime.Serialization;
using System.ServiceModel;

namespace ValriRen.WPF.UI.SGQuickMail {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Send", Namespace="http://quickmail.example/", Order=0)]
        public ValriRen.WPF.UI.SGQuickMail.SendRequestBody Body;
        
        public SendRequest() {
        }
        
        public SendRequest(ValriRen.WPF.UI.SGQuickMail.SendRequestBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://quickmail.example/")]
    public class SendRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string access_code;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string to_address;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string subject;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string body;
        
        public SendRequestBody() {
        }
        
        public SendRequestBody(string access_code, string to_address, string subject, string body) {
            this.access_code = access_code;
            this.to_address = to_address;
            this.subject = subject;
            this.body = body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendResponse", Namespace="http://quickmail.example/", Order=0)]
        public ValriRen.WPF.UI.SGQuickMail.SendResponseBody Body;
        
        public SendResponse() {
        }
        
        public SendResponse(ValriRen.WPF.UI.SGQuickMail.SendResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class SendResponseBody {
        
        public SendResponseBody() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class QuickMailSoapClient : System.ServiceModel.ClientBase<ValriRen.WPF.UI.SGQuickMail.QuickMailSoap>, ValriRen.WPF.UI.SGQuickMail.QuickMailSoap {
        
        public QuickMailSoapClient() {
        }
        
        public QuickMailSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public QuickMailSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public QuickMailSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public QuickMailSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ValriRen.WPF.UI.SGQuickMail.SendResponse ValriRen.WPF.UI.SGQuickMail.QuickMailSoap.Send(ValriRen.WPF.UI.SGQuickMail.SendRequest request) {
            return base.Channel.Send(request);
        }
        
        public void Send(string access_code, string to_address, string subject, string body) {
            ValriRen.WPF.UI.SGQuickMail.SendRequest inValue = new ValriRen.WPF.UI.SGQuickMail.SendRequest();
            inValue.Body = new ValriRen.WPF.UI.SGQuickMail.SendRequestBody();
            inValue.Body.access_code = access_code;
            inValue.Body.to_address = to_address;
            inValue.Body.subject = subject;
            inValue.Body.body = body;
            ValriRen.WPF.UI.SGQuickMail.SendResponse retVal = ((ValriRen.WPF.UI.SGQuickMail.QuickMailSoap)(this)).Send(inValue);
        }
    }
}
