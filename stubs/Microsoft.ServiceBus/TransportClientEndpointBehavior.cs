// Stand-in for the Azure Service Bus relay credentials behavior: holds the token provider and adds nothing to
// the channel, since the stand-in relay is a direct NetTcp connection.
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Microsoft.ServiceBus
{
    public class TransportClientEndpointBehavior : IEndpointBehavior
    {
        public TokenProvider TokenProvider { get; set; }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection binding_parameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime client_runtime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpoint_dispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
