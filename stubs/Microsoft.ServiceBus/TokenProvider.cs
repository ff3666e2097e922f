// Stand-in for the Azure Service Bus token provider: keeps the shared-access key name and key; the stand-in
// relay sends no token.
namespace Microsoft.ServiceBus
{
    public class TokenProvider
    {
        public string KeyName { get; private set; }
        public string SharedAccessKey { get; private set; }

        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string key_name, string shared_access_key)
        {
            return new TokenProvider { KeyName = key_name, SharedAccessKey = shared_access_key };
        }
    }
}
