/*
 * Hosts a WCF service on one transport chosen by ServiceType, mirroring the client helper's
 * bindings but listening on localhost. Start creates a ServiceHost, either from type T or from a
 * ready service object. It then builds the endpoint description, adds the endpoint plus any extra
 * endpoints and behaviors, and opens the host. Errors are kept in ErrorMessage and, when a
 * reporting delegate is set, are also sent through it. Stop closes the host created by the last
 * Start.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Runtime;

namespace ValriRen.WCF.Utilities
{
    public class WCFServerHelper<T>
    {
        public Boolean AllowStreaming { get; set; }

        public int Port { get; set; }

        public string ServiceName { get; set; }

        public int MaximumMessageSize { get; set; }

        public string ErrorMessage { get; set; }

        public WCFServiceType ServiceType { get; set; }

        /// <summary>
        /// Added to the primary endpoint only; additional endpoints carry their own behavior lists.
        /// </summary>
        public List<IEndpointBehavior> CustomServiceEndpointBehaviors { get; set; }

        /// <summary>
        /// Added to the host description, which applies them to all of its endpoints.
        /// </summary>
        public List<IServiceBehavior> CustomHostBehaviors { get; set; }

        public List<AdditionalServiceEndpoint> AdditionalServiceEndpoints { get; set; }

        public delegate void ErrorMessageReportingDeletage(String message);
        /// <summary>
        /// Optional sink for error text; each message it receives is prefixed with the name of the
        /// method that produced it.
        /// </summary>
        public ErrorMessageReportingDeletage ErrorMessageReporting;

        public WCFServerHelper()
        {
            this.Port = 0;
            this.MaximumMessageSize = 1000 * 1000;
            this.ErrorMessage = String.Empty;
            this.CustomServiceEndpointBehaviors = new List<IEndpointBehavior>();
            // As in the client, REST is the default, but a Port left at 0 turns Start into a
            // named-pipe host.
            this.ServiceType = WCFServiceType.REST;
            this.AdditionalServiceEndpoints = new List<AdditionalServiceEndpoint>();
            this.CustomHostBehaviors = new List<IServiceBehavior>();
            this.AllowStreaming = false;
        }

        private ServiceHost _host = null;

        /// <summary>
        /// Hosts type T and lets WCF create service instances according to T's instancing settings;
        /// endpoint_contract is the contract interface the endpoint exposes.
        /// </summary>
        public Boolean Start(Type endpoint_contract)
        {
            if (this.Port == 0) this.ServiceType = WCFServiceType.InterProcess;
            return this._StartTypeOnly(endpoint_contract);
        }

        /// <summary>
        /// Hosts the given object. WCF accepts a ready instance only when its service type uses
        /// InstanceContextMode.Single, as BasicServiceContract does.
        /// </summary>
        public Boolean Start(object instance_contract, Type endpoint_contract)
        {
            if (this.Port == 0) this.ServiceType = WCFServiceType.InterProcess;
            return this._StartInstanceOnly(instance_contract, endpoint_contract);
        }

        private Boolean _StartInstanceOnly(object instance_contract, Type endpoint_contract)
        {
            Boolean returnValue = false;
            // No base addresses are given, so every endpoint is added later with a full absolute
            // address.
            this._host = new ServiceHost(instance_contract, new Uri[] { });
            returnValue = this._OpenHost(this._GetConnectionMethod(),    endpoint_contract);
            return returnValue;
        }

        private Boolean _StartTypeOnly(Type endpoint_contract)
        {
            Boolean returnValue = false;
            this._host = new ServiceHost(typeof(T), new Uri[] { });
            returnValue =this._OpenHost(this._GetConnectionMethod(), endpoint_contract);
            return returnValue;
        }

        /// <summary>
        /// For each successful connection method it adds the primary endpoint, then the extra
        /// endpoints and host behaviors; a failed method copies its error into ErrorMessage. The
        /// host is opened either way, and returnValue ends true only when Open succeeds.
        /// </summary>
        private Boolean _OpenHost(List<ConnectionMethod> connection_list, Type endpoint_contract)
        {
            Boolean returnValue = false;

            foreach (ConnectionMethod TheConnection in connection_list)
            {
                if (TheConnection.Success)
                {
                    ServiceEndpoint Endpoint = this._host.AddServiceEndpoint(endpoint_contract, TheConnection.Binding, TheConnection.Address.Uri);
                    // REST endpoints need WebHttpBehavior. Automatic format selection picks the
                    // reply format from the request's Accept header or content type, and the help
                    // page stays off.
                    if (this.ServiceType == WCFServiceType.REST)
                    {
                        WebHttpBehavior TheBehavior = new WebHttpBehavior();
                        TheBehavior.AutomaticFormatSelectionEnabled = true;
                        TheBehavior.HelpEnabled = false;
                        Endpoint.Behaviors.Add(TheBehavior);
                    }

                    foreach (IEndpointBehavior behavior in this.CustomServiceEndpointBehaviors)
                    {
                        Endpoint.Behaviors.Add(behavior);
                    }

                    // Each extra endpoint is added in its own try, so one bad binding or address
                    // is recorded and skipped rather than stopping the host. Errors are appended
                    // after a comma, so ErrorMessage then starts with ", " when it was empty.
                    foreach (AdditionalServiceEndpoint additional in this.AdditionalServiceEndpoints)
                    {
                        try
                        {
                            Endpoint = this._host.AddServiceEndpoint(endpoint_contract, additional.Binding, additional.URI);
                            foreach (IEndpointBehavior behavior in additional.Behavior)
                            {
                                Endpoint.Behaviors.Add(behavior);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.ErrorMessage += ", " + ex.Message;
                        }
                    }

                    // _GetConnectionMethod returns at most one entry, so these host behaviors are
                    // added once to the fresh host.
                    foreach (IServiceBehavior behavior in this.CustomHostBehaviors)
                    {
                        this._host.Description.Behaviors.Add(behavior);
                    }
                }
                else
                {
                    returnValue = false;
                    this.ErrorMessage = TheConnection.ErrorMessage;
                }
            }
            try
            {
                this._host.Open();
                returnValue = true;
                // Removing the handler before adding it keeps a single subscription on this host.
                this._host.Faulted -= new EventHandler(this._host_Faulted);
                this._host.Faulted += new EventHandler(this._host_Faulted);
            }
            catch (Exception ex)
            {
                returnValue = false;
                this.ErrorMessage = ex.Message;
                if (this.ErrorMessageReporting != null) this.ErrorMessageReporting("WCF Error (_OpenHost): " + ex.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Only reports the fault; the host is not restarted here.
        /// </summary>
        private void _host_Faulted(object sender, EventArgs e)
        {
            if(this.ErrorMessageReporting != null) this.ErrorMessageReporting("WCF Error (_host_Faulted): Host Faulted");
        }

        /// <summary>
        /// Closes, then aborts, then drops the host. Any exception is swallowed, so calling Stop
        /// before Start, or twice, does nothing visible.
        /// </summary>
        public void Stop()
        {
            try
            {
                this._host.Close();
                this._host.Abort();
                this._host = null;
            }
            catch (Exception ex)
            { }
        }

        private List<ConnectionMethod> _GetConnectionMethod()
        {
            List<ConnectionMethod> returnValue = new List<ConnectionMethod>();
            try
            {
                ConnectionMethod TheConnection = null;
                switch (this.ServiceType)
                {
                    case WCFServiceType.NetTcp:
                    case WCFServiceType.CLIP:
                        var b1 = new NetTcpBinding(SecurityMode.None);
                        b1.MaxReceivedMessageSize = this.MaximumMessageSize;
                        b1.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                        b1.Security.Mode = SecurityMode.None;
                        
                        if (this.AllowStreaming)
                        {
                            b1.TransferMode = System.ServiceModel.TransferMode.Streamed;
                            b1.SendTimeout = new TimeSpan(24, 0, 0);
                        }
                        TheConnection = new ConnectionMethod();
                        
                        TheConnection.Binding = b1;
                        TheConnection.Address = new EndpointAddress("net.tcp://localhost:" + this.Port.ToString() + "/" + this.ServiceName);
                        TheConnection.Success = true;
                        returnValue.Add(TheConnection);
                        break;
                    case WCFServiceType.InterProcess:
                        var b2 = new NetNamedPipeBinding();
                        b2.MaxReceivedMessageSize = this.MaximumMessageSize;
                        b2.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                        if (this.AllowStreaming)
                        {
                            b2.TransferMode = System.ServiceModel.TransferMode.Streamed;
                            b2.SendTimeout = new TimeSpan(24, 0, 0);
                        }
                        TheConnection = new ConnectionMethod();
                        TheConnection.Binding = b2;
                        TheConnection.Address = new EndpointAddress("net.pipe://localhost/" + this.ServiceName);
                        TheConnection.Success = true;
                        returnValue.Add(TheConnection);
                        break;
                    case WCFServiceType.REST:
                        var b3 = new WebHttpBinding();
                        b3.MaxReceivedMessageSize = this.MaximumMessageSize;
                        b3.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                        b3.Security.Mode = WebHttpSecurityMode.None;
                        if (this.AllowStreaming)
                        {
                            b3.TransferMode = System.ServiceModel.TransferMode.Streamed;
                            b3.SendTimeout = new TimeSpan(24, 0, 0);
                        }
                        TheConnection = new ConnectionMethod();
                        TheConnection.Binding = b3;
                        TheConnection.Address = new EndpointAddress("http://localhost:" + this.Port.ToString() + "/" + this.ServiceName);
                        TheConnection.Success = true;
                        returnValue.Add(TheConnection);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ConnectionMethod TheConnection = new ConnectionMethod();
                TheConnection.ErrorMessage = ex.Message;
                TheConnection.Success = false;
                returnValue.Add(TheConnection);
                if (this.ErrorMessageReporting != null) this.ErrorMessageReporting("WCF Error (_GetConnectionMethod): " + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Closes the host without clearing _host, so a later Stop still has an object to close and
        /// abort.
        /// </summary>
        public void _TestFault()
        {
            this._host.Close();
        }
    }
}
