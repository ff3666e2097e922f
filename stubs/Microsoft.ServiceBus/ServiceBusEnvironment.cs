// Stand-in for the Azure Service Bus environment: builds the address of a relayed service. The relay scheme
// "sb" becomes net.tcp, the scheme of the stand-in's NetTcpRelayBinding, and the namespace is taken as the host.
using System;

namespace Microsoft.ServiceBus
{
    public static class ServiceBusEnvironment
    {
        public static Uri CreateServiceUri(string scheme, string service_namespace, string service_path)
        {
            var uri_scheme = scheme == "sb" ? Uri.UriSchemeNetTcp : scheme;
            return new Uri(uri_scheme + "://" + service_namespace + "/" + service_path);
        }
    }
}
