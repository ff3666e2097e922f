/*
 * Creates typed WCF client channels for a service address and a binding. Each variant turns off
 * Expect: 100-continue for the whole process before building a ChannelFactory. _GetChannel5
 * supplies HTTP Digest credentials. _GetChannel attaches a UsernameClientCredentials behaviour
 * only when the binding has a transport security element. _GetChannel2 attaches that behaviour
 * every time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.ServiceModel.Description;
using System.ServiceModel.Security.Tokens;
using Microsoft.ServiceModel.Samples.CustomToken;

namespace ValriRen.NVR.ONVIF
{
    public class ChannelCreator
    {
        public TChannel _GetChannel5<TChannel>(Binding binding, string serviceAddressText, string serverUsername, string serverPassword, DateTime created)
        {
            // A process-wide ServicePointManager setting that affects every later HTTP connection:
            // request bodies are sent without first waiting for a 100 Continue reply.
            ServicePointManager.Expect100Continue = false;
            
            EndpointAddress address = new EndpointAddress(serviceAddressText);

            var cFactory = new ChannelFactory<TChannel>(binding, address);

            cFactory.Credentials.HttpDigest.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;

            cFactory.Credentials.HttpDigest.ClientCredential.UserName = serverUsername;
            cFactory.Credentials.HttpDigest.ClientCredential.Password = serverPassword;

            return cFactory.CreateChannel();
        }
        /// <summary>
        /// The binding must be a CustomBinding, because it is cast to one to inspect its elements.
        /// </summary>
        public TChannel _GetChannel<TChannel>(Binding binding, string serviceAddressText, string serverUsername, string serverPassword, DateTime created)
        {
            ServicePointManager.Expect100Continue = false;
            
            EndpointAddress address = new EndpointAddress(serviceAddressText);

            var cFactory = new ChannelFactory<TChannel>(binding, address);


            var cred = new UsernameClientCredentials(new UsernameInfo(serverUsername, serverPassword, created ));
            // These default credentials are the ones used when the binding has no security element
            // and the behaviour below is not swapped.
            cFactory.Credentials.UserName.UserName = serverUsername;
            cFactory.Credentials.UserName.Password = serverPassword;

            if (  ((CustomBinding)(object) binding).Elements.Contains(typeof(TransportSecurityBindingElement)) )
            {
                // Takes out the factory's default ClientCredentials behaviour, so the
                // UsernameClientCredentials added next is the one attached to the endpoint.
                cFactory.Endpoint.Behaviors.Remove(typeof(ClientCredentials));
                cFactory.Endpoint.Behaviors.Add(cred);
            }

            return cFactory.CreateChannel();
        }
        /// <summary>
        /// Swaps in UsernameClientCredentials whatever the binding holds.
        /// </summary>
        private TChannel _GetChannel2<TChannel>(Binding binding, string serviceAddressText, string serverUsername, string serverPassword, DateTime created)
        {
            ServicePointManager.Expect100Continue = false;
            EndpointAddress address = new EndpointAddress(serviceAddressText);

            var cFactory = new ChannelFactory<TChannel>(binding, address);


            var cred = new UsernameClientCredentials(new UsernameInfo(serverUsername, serverPassword, created));
            cFactory.Endpoint.Behaviors.Remove(typeof(ClientCredentials));
            cFactory.Endpoint.Behaviors.Add(cred);
            return cFactory.CreateChannel();
        }
    }
}
