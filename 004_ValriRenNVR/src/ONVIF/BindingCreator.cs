/*
 * Builds WCF bindings for SOAP 1.2 calls to ONVIF devices over HTTP. The variants differ in how
 * they authenticate. _CreateBinding5 uses HTTP Digest at the transport. _CreateBinding4 adapts
 * BasicHttpBinding's digest stack. _CreateBinding and _CreateBinding2 put a WS-Security
 * UsernameToken element in front of the text encoder. Each custom stack is ordered security, then
 * encoding, then transport, as CustomBinding requires.
 */
using System;
using System.Text;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.ServiceModel.Description;
using System.ServiceModel.Security.Tokens;
using Microsoft.ServiceModel.Samples.CustomToken;

namespace ValriRen.NVR.ONVIF
{
    public class BindingCreator
    {
        /// <summary>
        /// Returns null when security is false. Otherwise it uses SOAP 1.2 with no WS-Addressing
        /// headers and HTTP Digest authentication at the transport.
        /// </summary>
        public Binding _CreateBinding5(bool security)
        {
            Binding binding = null;
            if (security)
            {
                HttpTransportBindingElement myHttpTransport = new HttpTransportBindingElement();
                myHttpTransport.AuthenticationScheme = AuthenticationSchemes.Digest;

                TextMessageEncodingBindingElement myTextMessage = new TextMessageEncodingBindingElement();
                myTextMessage.MessageVersion = MessageVersion.CreateVersion(EnvelopeVersion.Soap12, AddressingVersion.None);
                binding = new CustomBinding(new BindingElement[] { myTextMessage, myHttpTransport });
            }

            return binding;
        }

        /// <summary>
        /// Takes BasicHttpBinding's elements for TransportCredentialOnly with Digest. It drops that
        /// binding's own encoder and uses a SOAP 1.2 UTF-8 text encoder at the front instead. It
        /// optionally puts a UsernameToken security element before everything else.
        /// </summary>
        public Binding _CreateBinding4(bool security)
        {
            TransportSecurityBindingElement security1 = new TransportSecurityBindingElement();
            TextMessageEncodingBindingElement text = new TextMessageEncodingBindingElement(MessageVersion.Soap12, System.Text.Encoding.UTF8);

            security1.EndpointSupportingTokenParameters.SignedEncrypted.Add(new UsernameTokenParameters());

            // Lets the UsernameToken travel over plain http, which WCF otherwise refuses for a
            // transport security element.
            security1.AllowInsecureTransport = true;
            security1.IncludeTimestamp = false;

            BasicHttpBinding security2 = new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly);
            security2.Security.Transport.ClientCredentialType = HttpClientCredentialType.Digest;
            BindingElementCollection authenticationParameters = new BindingElementCollection(new BindingElement[] { text });

            foreach (BindingElement elem in security2.CreateBindingElements())
            {
                // BasicHttpBinding carries a SOAP 1.1 text encoder. Skipping it leaves only the
                // SOAP 1.2 encoder, because a stack may hold only one encoder.
                if (elem is TextMessageEncodingBindingElement) continue;
                else authenticationParameters.Add(elem);
            }

            // Index 0 keeps the security element ahead of the encoder, as the stack order
            // requires.
            if (security) authenticationParameters.Insert(0, security1);

            var binding = new CustomBinding(authenticationParameters);

            return binding;

        }

        /// <summary>
        /// With useTls, returns an https element that does not ask for a client certificate;
        /// otherwise returns a plain http element.
        /// </summary>
        private HttpTransportBindingElement CreateTransportBindingElement(bool useTls)
        {
            if (useTls)
            {
                HttpsTransportBindingElement result = new HttpsTransportBindingElement();
                result.RequireClientCertificate = false;
                return result;
            }
            else
            {
                return new HttpTransportBindingElement();
            }
        }
        
        /// <summary>
        /// The security flag chooses between a UsernameToken element over the transport and no
        /// HTTP auth (unsecured channels get no user name). Message sizes are raised to
        /// int.MaxValue for large camera replies.
        /// </summary>
        public Binding _CreateBinding(bool security)
        {
            var transport = new HttpTransportBindingElement();
            transport.MaxReceivedMessageSize = int.MaxValue;
            if (!security)
            {
                // Unsecured channels use a new connection for each request and ignore the system
                // proxy.
                transport.KeepAliveEnabled = false;
                transport.MaxBufferSize = int.MaxValue ;
                transport.ProxyAddress = null;
                transport.BypassProxyOnLocal = true;
                transport.UseDefaultWebProxy = false;
                // Responses are streamed while requests stay buffered.
                transport.TransferMode = TransferMode.StreamedResponse;
                transport.AuthenticationScheme = System.Net.AuthenticationSchemes.Anonymous;
            }

            var text = new TextMessageEncodingBindingElement(MessageVersion.Soap12, System.Text.Encoding.UTF8);
            text.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            CustomBinding binding;
            if (security)
            {
                // Security element first, then encoder, then transport; the unsecured stack below
                // just omits the first.
                binding = new CustomBinding(_CreateUsernameTokenSecurity(), text, transport);
            }
            else
            {
                binding = new CustomBinding(text, transport);
            }
            // Opening and closing give up after 30 seconds; a send may take up to 10 minutes and a
            // receive up to 3.
            binding.CloseTimeout = TimeSpan.FromSeconds(30);
            binding.OpenTimeout = TimeSpan.FromSeconds(30);
            binding.SendTimeout = TimeSpan.FromMinutes(10);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(3);

            return binding;

        }

        /// <summary>
        /// The UsernameToken element of a secured binding. Kept apart from _CreateBinding because
        /// Mono lacks AllowInsecureTransport, and a method that sets it fails to compile there.
        /// </summary>
        private TransportSecurityBindingElement _CreateUsernameTokenSecurity()
        {
            var security1 = new TransportSecurityBindingElement();
            security1.EndpointSupportingTokenParameters.SignedEncrypted.Add(new UsernameTokenParameters());
            security1.AllowInsecureTransport = true;
            security1.IncludeTimestamp = false;
            return security1;
        }

        /// <summary>
        /// Same stack as the secured _CreateBinding, but with the default size limits and timeouts.
        /// </summary>
        private Binding _CreateBinding2()
        {
            var transport = new HttpTransportBindingElement();
            var security1 = new TransportSecurityBindingElement();
            security1.EndpointSupportingTokenParameters.SignedEncrypted.Add(new UsernameTokenParameters());
            security1.AllowInsecureTransport = true;
            security1.IncludeTimestamp = false;

            var text = new TextMessageEncodingBindingElement(MessageVersion.Soap12, System.Text.Encoding.UTF8);

            CustomBinding binding = new CustomBinding(security1, text, transport);

            return binding;

        }
    }
}
