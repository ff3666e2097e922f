/*
 * Attaches extra HTTP headers to every outgoing WCF client request. NVRClientEndpointBehavior is
 * added to a client endpoint and installs an NVRClientMessageInspector in the client runtime.
 * Before each request, the inspector hands an empty dictionary and its client id to the callback.
 * It then copies whatever name/value pairs the callback put in the dictionary into the request's
 * HttpRequestMessageProperty headers. Replies pass through unchanged.
 */
using System;
using System.Collections.Generic;

using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;



using ValriRen.NVR.Networking;
using ValriRen.NVR.UserAccess;

using ValriRen.NVR.Utilities;

namespace ValriRen.RemoteAccess
{
	public class NVRClientMessageInspector : IClientMessageInspector
	{
		/// <summary>
		/// The state argument is the Dictionary&lt;string, string&gt; that the callee fills with
		/// header names and values for this request.
		/// </summary>
		public delegate void NVRClientMessageInspectorDelegate(string clientid, Object state);

		NVRClientMessageInspectorDelegate _callback = null;

		String _clientid = String.Empty;

		public NVRClientMessageInspector(String clientid, NVRClientMessageInspectorDelegate callback)
		{
			_callback = callback;
			_clientid = clientid;
		}

		public void AfterReceiveReply(ref Message reply, object correlationState)
		{
		}

		public object BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			Dictionary<string, string> headers = new Dictionary<string, string>();

			// A callback is required: it is invoked for every request, even when it adds no
			// headers.
			_callback.Invoke(_clientid, headers);

			// The HTTP property is created when absent so headers can be attached whatever
			// transport properties the message already carries.
			if (!request.Properties.ContainsKey(HttpRequestMessageProperty.Name))
			{
				request.Properties.Add(HttpRequestMessageProperty.Name, new HttpRequestMessageProperty());
			}

			foreach (KeyValuePair<string, string> kvp in headers)
			{
				((HttpRequestMessageProperty)request.Properties[HttpRequestMessageProperty.Name]).Headers.Add(kvp.Key, kvp.Value);
			}

			// No correlation state is needed because AfterReceiveReply does nothing with replies.
			return null;
		}
	}

	public class NVRClientEndpointBehavior : IEndpointBehavior
	{
		NVRClientMessageInspector.NVRClientMessageInspectorDelegate _callback = null;

		String _clientid = String.Empty;

		public NVRClientEndpointBehavior(String clientid, NVRClientMessageInspector.NVRClientMessageInspectorDelegate callback)
		{
			_callback = callback;
			_clientid = clientid;
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.ClientRuntime clientRuntime)
		{
			// Each client runtime gets its own inspector, but all of them share this behavior's
			// client id and callback.
			clientRuntime.MessageInspectors.Add(new NVRClientMessageInspector(_clientid, _callback));
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, System.ServiceModel.Dispatcher.EndpointDispatcher endpointDispatcher)
		{
		}

		public void Validate(ServiceEndpoint endpoint)
		{
		}
	}
}
