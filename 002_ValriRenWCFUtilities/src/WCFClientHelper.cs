/*
 * Wraps a WCF client channel for contract T. It builds a binding and address from the chosen
 * transport, opens a plain or duplex channel factory, and runs caller code against the channel,
 * turning failures into ServiceResult values. Connect builds the factory and pings once.
 * CallProcedure then calls IsConnected before each attempt; for non-REST transports this pings the
 * service and rebuilds the factory when the channel faulted, closed or was never made. The
 * channel, its factories and the faulted flag are shared state that these methods replace in
 * place. SetCallbackObject must run before Connect for the duplex factory to be used.
 */
using System.Runtime;

namespace ValriRen.WCF.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Security;
    using System.ServiceModel.Description;

    /// <summary>
    /// NetPipe is an alias of InterProcess. CLIP gets the same net.tcp binding as NetTcp but falls
    /// to the default case, with no transport-specific behavior, when the factory is built.
    /// </summary>
    public enum WCFServiceType
    {
        NetTcp = 0,
        InterProcess = 1,
        REST = 2,
        CLIP = 3,
        NetPipe = InterProcess
    }

    /// <summary>
    /// Invoked when a call fails with a message security error, before the one retry; the Result it
    /// returns replaces the outcome's status.
    /// </summary>
    public delegate ServiceResult OnServiceMessageSecurityExceptionCallBackDelegate(Object state);

    public class WCFClientHelper<T> where T : IServiceContractBase
    {
        /// <summary>
        /// Set only when a callback context exists; otherwise the plain factory field is used, and
        /// IsConnected checks whichever one matches.
        /// </summary>
        private DuplexChannelFactory<T> factory_cb = null;
        private ChannelFactory<T> factory = null;
        private InstanceContext _context_for_callback = null;

        public string IPAddress { get; set; }
        public int Port { get; set; }

        public string ServiceName { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Applied to both MaxReceivedMessageSize and the reader quota's MaxArrayLength of every
        /// built binding; the default is 1,000,000.
        /// </summary>
        public int MaximumMessageSize { get; set; }
        /// <summary>
        /// The number of extra ping passes IsConnected makes after a failed one; with the default
        /// of 2 it pings up to four times.
        /// </summary>
        public int ConnectionRetries { get; set; }

        /// <summary>
        /// Used as the channel's OperationTimeout, so each call, Ping included, gives up after this
        /// long (15 seconds by default).
        /// </summary>
        public TimeSpan ConnectionTimeout { get; set; }

        public List<IEndpointBehavior> CustomBehaviors { get; set; }
        public WCFServiceType ServiceType { get; set; }

        public OnServiceMessageSecurityExceptionCallBackDelegate ServiceMessageSecurityExceptionCallBack { get; set; }
        public object ServiceMessageSecurityExceptionData { get; set; }

        /// <summary>
        /// Runs codeBlock against the channel, records its return value and makes at most two
        /// attempts. Trace: the first attempt bumps the_count to 1. A result other than
        /// AccessDenied bumps it to 2 and ends the loop. AccessDenied with a callback keeps it at
        /// 1, so the call runs once more whatever the callback returned. Without a callback
        /// the_count reaches 2 and the AccessDenied result is returned.
        /// </summary>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<T, TResult> codeBlock)
        {
            int the_count = 0;
            ServiceResult<TResult> the_result = new ServiceResult<TResult>();
            while (the_count < 2)
            {
                try
                {
                    // IsConnected may ping and rebuild the channel first, so mysvc is read only
                    // after it returns.
                    if (this.IsConnected())
                    {
                        the_result.ResultData = codeBlock.Invoke(this.mysvc);
                        the_result.Result = ServiceResultType.RequestSuccess;
                    }
                    else
                    {
                        the_result.Message = "Failed To Connect";
                        the_result.ExtendedMessage = this.ErrorMessage;
                        the_result.Result = ServiceResultType.CommunicationFailure;
                    }
                }
                catch (MessageSecurityException mse)
                {
                    the_result.Message = "Access Denied";
                    the_result.ExtendedMessage = mse.Message;
                    the_result.Result = ServiceResultType.AccessDenied;
                }
                catch (Exception ex)
                {
                    the_result.Message = "Request Failure";
                    the_result.ExtendedMessage = ex.Message;
                    // Timeouts and channel-level CommunicationExceptions count as transport
                    // trouble. FaultException also derives from CommunicationException but carries
                    // a service-side error, so it is excluded and reported as RequestFailure.
                    the_result.Result = (ex is TimeoutException || (ex is CommunicationException && !(ex is FaultException))) ? ServiceResultType.CommunicationFailure : ServiceResultType.RequestFailure;
                }

                the_count += 1;

                if (the_result.Result == ServiceResultType.AccessDenied && the_count < 2)
                {
                    if (this.ServiceMessageSecurityExceptionCallBack != null)
                    {
                        // The helper itself is passed as the state argument. The callback's Result
                        // overwrites the status, and its messages replace the Access Denied text
                        // only when that status is not a success.
                        ServiceResult TEMP = this.ServiceMessageSecurityExceptionCallBack.Invoke(this);
                        the_result.Result = TEMP.Result;
                        if (!the_result.IsSuccess)
                        {
                            the_result.Message = TEMP.Message;
                            the_result.ExtendedMessage = TEMP.ExtendedMessage;
                        }
                    }
                    else
                    {
                        the_count += 1;
                    }
                }
                else
                {
                    the_count += 1;
                }
            }
            return the_result;
        }

        /// <summary>
        /// Uses the same loop and retry rules as the generic overload, for code that returns no
        /// value.
        /// </summary>
        public ServiceResult CallProcedure(Action<T> codeBlock)
        {
            int the_count = 0;
            ServiceResult the_result = new ServiceResult();
            while (the_count < 2)
            {
                try
                {
                    if (this.IsConnected())
                    {
                        codeBlock.Invoke(this.mysvc);
                        the_result.Result = ServiceResultType.RequestSuccess;
                    }
                    else
                    {
                        the_result.Message = "Failed To Connect";
                        the_result.ExtendedMessage = this.ErrorMessage;
                        the_result.Result = ServiceResultType.CommunicationFailure;
                    }
                }
                catch (MessageSecurityException mse)
                {
                    the_result.Message = "Access Denied";
                    the_result.ExtendedMessage = mse.Message;
                    the_result.Result = ServiceResultType.AccessDenied;
                }
                catch (Exception ex)
                {
                    the_result.Message = "Request Failure";
                    the_result.ExtendedMessage = ex.Message;
                    the_result.Result = (ex is TimeoutException || (ex is CommunicationException && !(ex is FaultException))) ? ServiceResultType.CommunicationFailure : ServiceResultType.RequestFailure;
                }

                the_count += 1;

                if (the_result.Result == ServiceResultType.AccessDenied && the_count < 2)
                {
                    if (this.ServiceMessageSecurityExceptionCallBack != null)
                    {
                        ServiceResult TEMP = this.ServiceMessageSecurityExceptionCallBack.Invoke(this);
                        the_result.Result = TEMP.Result;
                        if (!the_result.IsSuccess)
                        {
                            the_result.Message = TEMP.Message;
                            the_result.ExtendedMessage = TEMP.ExtendedMessage;
                        }
                    }
                    else
                    {
                        the_count += 1;
                    }
                }
                else
                {
                    the_count += 1;
                }
            }
            return the_result;
        }

        public EndpointAddress AlternateEndpointAddress { get; set; }
        public Binding AlternateBinding { get; set; }
        public bool WasDisconnected { get; set; }
        public bool AllowStreaming { get; set; }

        /// <summary>
        /// With Port left at 0, CreateConnection later switches this REST default to InterProcess.
        /// </summary>
        public WCFClientHelper()
        {
            this.CustomBehaviors = new List<IEndpointBehavior>();
            this.IPAddress = String.Empty;
            this.Port = 0;
            this.ServiceName = String.Empty;
            this.ErrorMessage = String.Empty;
            this.MaximumMessageSize = 1000 * 1000;
            this.ConnectionRetries = 2;
            this.ConnectionTimeout = new TimeSpan(0, 0, 15);
            this.ServiceType = WCFServiceType.REST;
            this._context_for_callback = null;
            // Starts true because no ping has succeeded yet; for non-REST transports IsConnected
            // updates it on every pass.
            this.WasDisconnected = true;
            this.AllowStreaming = false;
        }

        private T mysvc = default(T);
        private bool _is_faulted = false;

        /// <summary>
        /// Returns true only if the binding and factory were built and one Ping reached the
        /// service; otherwise ErrorMessage holds whatever reason was recorded.
        /// </summary>
        public bool Connect()
        {
            bool returnValue = this.CreateConnection();
            if (returnValue) { returnValue = this.Ping(); }
            return returnValue;
        }

        /// <summary>
        /// Aborts and closes the factories; the channel object returned by TheService is left as it
        /// is.
        /// </summary>
        public void Close()
        {
            this.CloseFactoryConnection();
        }

        /// <summary>
        /// The channel is replaced whenever IsConnected reconnects, so read this property fresh
        /// each time rather than holding on to the value.
        /// </summary>
        public T TheService
        {
            get { return mysvc; }
        }

        /// <summary>
        /// Must be called before Connect: CreateConnection passes this context along, and a
        /// non-null context switches to a DuplexChannelFactory for callback contracts.
        /// </summary>
        public InstanceContext SetCallbackObject(Object implementation)
        {
            this._context_for_callback = new InstanceContext(implementation);
            return this._context_for_callback;
        }

        private Boolean CreateConnection()
        {
            // A zero port means no network address, so the transport is permanently switched to
            // named pipes; this also changes what IsConnected does afterwards.
            if (this.Port == 0) this.ServiceType = WCFServiceType.InterProcess;
            return this._CreateConnection(this._context_for_callback);
        }

        private Boolean _CreateConnection(InstanceContext context)
        {
            ConnectionMethod TheConnection = this.GetConnectionMethod();
            // Without a callback context a plain ChannelFactory is used and receives the REST and
            // custom behaviors; the duplex branch below adds neither.
            if (context == null)
            {
                if (TheConnection.Success)
                {
                    this.factory = new ChannelFactory<T>(TheConnection.Binding, TheConnection.Address);
                    switch (this.ServiceType)
                    {
                        case WCFServiceType.NetTcp:
                            break;
                        case WCFServiceType.InterProcess:
                            break;
                        case WCFServiceType.REST:
                            // WebHttpBehavior is added only when no AlternateBinding is set, since
                            // GetConnectionMethod swaps the WebHttpBinding for that binding.
                            if (this.AlternateBinding == null)this.factory.Endpoint.Behaviors.Add(new WebHttpBehavior());
                            break;
                        default:
                            break;
                    }

                    foreach (IEndpointBehavior behavior in CustomBehaviors)
                    {
                        if (this.factory != null)
                        {
                            this.factory.Endpoint.EndpointBehaviors.Add(behavior);
                        }
                    }

                    // The channel is cast to IContextChannel and ICommunicationObject to set its
                    // timeout and its state events. Closed and Faulted both set _is_faulted, so
                    // any closed channel is treated as needing a rebuild.
                    this.mysvc = this.factory.CreateChannel();
                    ((IContextChannel)this.mysvc).OperationTimeout = this.ConnectionTimeout;

                    ((ICommunicationObject)this.mysvc).Faulted += new EventHandler(this.factory_Faulted);
                    ((ICommunicationObject)this.mysvc).Closed += new EventHandler(this.factory_Faulted);
                }
                else
                {
                    this.ErrorMessage = TheConnection.ErrorMessage;
                }
            }
            else
            {
                if (TheConnection.Success)
                {
                    this.factory_cb = new DuplexChannelFactory<T>(context, TheConnection.Binding, TheConnection.Address);
                    
                    
                    this.mysvc = this.factory_cb.CreateChannel();
                    ((IContextChannel)this.mysvc).OperationTimeout = this.ConnectionTimeout;

                    ((ICommunicationObject)this.mysvc).Faulted += new EventHandler(this.factory_Faulted);
                    ((ICommunicationObject)this.mysvc).Closed += new EventHandler(this.factory_Faulted);
                }
                else
                {
                    this.ErrorMessage = TheConnection.ErrorMessage;
                }
            }

            // Reports only whether a binding and address were produced; the service itself is not
            // contacted until Ping.
            return TheConnection.Success;
        }

        private ConnectionMethod GetConnectionMethod()
        {
            ConnectionMethod returnValue = new ConnectionMethod();
            try
            {
                switch (this.ServiceType)
                {
                    case WCFServiceType.NetTcp:
                    case WCFServiceType.CLIP:
                        var b1 = new NetTcpBinding();
                        b1.MaxReceivedMessageSize = this.MaximumMessageSize;
                        b1.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                        b1.Security.Mode = SecurityMode.None;
                        if (this.AllowStreaming)
                        {
                            b1.TransferMode = System.ServiceModel.TransferMode.Streamed;
                        }
                        returnValue.Binding = b1;
                        returnValue.Address = this.AlternateEndpointAddress == null ? new EndpointAddress(new Uri("net.tcp://" + this.IPAddress + ":" + this.Port.ToString() + "/" + this.ServiceName)) : this.AlternateEndpointAddress;
                        returnValue.Success = true;
                        break;
                    case WCFServiceType.InterProcess:
                        var b2 = new NetNamedPipeBinding();
                        b2.MaxReceivedMessageSize = this.MaximumMessageSize;
                        b2.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                        if (this.AllowStreaming) b2.TransferMode = System.ServiceModel.TransferMode.Streamed;
                        returnValue.Binding = b2;
                        returnValue.Address = this.AlternateEndpointAddress == null ? new EndpointAddress(new Uri("net.pipe://localhost/" + this.ServiceName)) : this.AlternateEndpointAddress;
                        returnValue.Success = true;
                        break;
                    case WCFServiceType.REST:
                        var b3 = new WebHttpBinding();
                        b3.MaxReceivedMessageSize = this.MaximumMessageSize;
                        b3.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
                        b3.ReaderQuotas.MaxArrayLength = this.MaximumMessageSize;
                        b3.Security.Mode = WebHttpSecurityMode.None;
                        if (this.AllowStreaming) b3.TransferMode = System.ServiceModel.TransferMode.Streamed;
                        returnValue.Binding = b3;
                        returnValue.Address = this.AlternateEndpointAddress == null ? new EndpointAddress("http://" + this.IPAddress + ":" + this.Port.ToString() + "/" + this.ServiceName) : this.AlternateEndpointAddress;
                        returnValue.Success = true;
                        break;
                    default:
                        break;
                }

                // Applied after the switch, so it overrides the binding of every transport,
                // including its size and streaming settings.
                if (this.AlternateBinding != null) returnValue.Binding = this.AlternateBinding;
            }
            catch (Exception ex)
            {
                returnValue.ErrorMessage = ex.Message;
                returnValue.Success = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Subscribed to both Faulted and Closed of the channel; IsConnected reads the flag to
        /// decide whether to rebuild.
        /// </summary>
        private void factory_Faulted(object sender, EventArgs e)
        {
            this._is_faulted = true;
        }

        /// <summary>
        /// Calls the contract's Ping operation as a reachability check. It returns false without
        /// setting ErrorMessage when no channel exists yet, and stores the exception text when the
        /// call fails.
        /// </summary>
        private Boolean Ping()
        {
            bool returnValue = false;
            try
            {
                if (this.mysvc != null)
                {
                    this.mysvc.Ping();
                    returnValue = true;
                }
            }catch (Exception ex)
            {
                this.ErrorMessage = ex.Message;
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// Abort drops the factory at once, then Close runs on the aborted object. Both fields are
        /// nulled, so IsConnected sees the missing factory as a fault. Returns false if either step
        /// throws, and in that case IsConnected does not rebuild.
        /// </summary>
        private bool CloseFactoryConnection()
        {
           bool returnValue = false;
            try
            {
                if (this.factory != null)
                {
                    this.factory.Abort();
                    this.factory.Close();
                    this.factory = null;
                }

                if (this.factory_cb != null)
                {
                    this.factory_cb.Abort();
                    this.factory_cb.Close();
                    this.factory_cb = null;
                }

                returnValue = true;
            }
            catch (Exception ex)
            {
                returnValue = false;
            }
            return returnValue;
        }

        /// <summary>
        /// For non-REST transports it loops: each pass pings, marks a missing factory as a fault,
        /// and rebuilds the factory only when the ping failed and a fault was seen. With
        /// ConnectionRetries at 2, the_max_count is 3, and a service that never answers is pinged
        /// four times: the_pad_count values 0, 1 and 2 allow a repeat and 3 stops. REST has no
        /// connection state, so it builds a connection only when none exists and returns true
        /// without contacting the service.
        /// </summary>
        public bool IsConnected()
        {
            bool returnValue = false;

            if (this.ServiceType != WCFServiceType.REST)
            {
                int the_max_count = this.ConnectionRetries + 1;
                var done = true;
                int the_pad_count = 0;
                while (done)
                {
                    done = false;
                    returnValue = this.Ping();
                    // Which factory to check depends on whether a callback context was set,
                    // matching the choice made in _CreateConnection.
                    if (this._context_for_callback == null)
                    {
                        if (this.factory == null) this._is_faulted = true;
                    }
                    else
                    {
                        if (this.factory_cb == null) this._is_faulted = true;
                    }

                    // A failed ping alone does not rebuild; the channel must also have faulted or
                    // closed, or the factory be gone. The new channel is tried only by the next
                    // pass's ping, if there is one.
                    if (!returnValue && _is_faulted)
                    {
                        if (this.CloseFactoryConnection())
                        {
                            this.CreateConnection();
                        }
                    }

                    if (!returnValue)
                    {
                        if (the_pad_count < the_max_count)
                        {
                            the_pad_count += 1;
                            done = true;
                        }
                        this.WasDisconnected = true;
                    }
                    else
                        this.WasDisconnected = false;
                }
            }
            else
            {
                //REST does not support connection states.   Therefore 
                //we will  asume that the services is up unless somethign is messed up
                returnValue = true;
                if(this.factory == null || this.mysvc == null) returnValue =this.CreateConnection();
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Holds the result of building a binding and address for both helpers; Success starts false,
    /// so any path that does not set it reads as a failure.
    /// </summary>
    internal class ConnectionMethod
    {
        public EndpointAddress Address { get; set; }
        public Binding Binding { get; set; }
        public Boolean Success { get; set; }
        public string ErrorMessage { get; set; }

        public ConnectionMethod()
        {
            this.Success = false;
            this.ErrorMessage = String.Empty;
        }
    }
}
