using System.ServiceModel;

namespace ValriRen.WPF.UI.SGQuickMail
{
    /// <summary>
    /// The QuickMail SOAP mail service that QuickMailSoapClient calls.
    /// </summary>
    [ServiceContract(Namespace = "http://quickmail.example/", ConfigurationName = "ValriRen.WPF.UI.SGQuickMail.QuickMailSoap")]
    public interface QuickMailSoap
    {
        [OperationContract(Action = "http://quickmail.example/Send", ReplyAction = "*")]
        SendResponse Send(SendRequest request);
    }
}
