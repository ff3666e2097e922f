// Stand-in for the Azure Service Bus token provider: the stand-in relay sends no token, so it holds nothing.
namespace Microsoft.ServiceBus
{
    public class TokenProvider
    {
        public static TokenProvider CreateSharedAccessSignatureTokenProvider(string key_name, string shared_access_key)
        {
            return new TokenProvider();
        }
    }
}
