// Stand-in for the Azure Service Bus relay binding: a plain NetTcp binding without security, like the NVR's
// own NetTcp hosts, so a gateway connection goes straight to the host named in its address.
using System.ServiceModel;

namespace Microsoft.ServiceBus
{
    public class NetTcpRelayBinding : NetTcpBinding
    {
        public NetTcpRelayBinding() : base(SecurityMode.None)
        {
        }
    }
}
