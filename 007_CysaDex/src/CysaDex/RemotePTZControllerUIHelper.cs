/*
 * Implements the PTZ controller helper for a remote server by forwarding every call, with the same
 * arguments, to one RemoteProcedureCalls proxy built at construction. The only state kept is that
 * proxy, so presets, speeds and sessions live on the server side. The constructor also builds a
 * client on the shared ConnectionInformation if it has none, and other helpers given the same
 * connection object then reuse that client.
 */
using System.Collections.Generic;
using ValriRen.NVR.Networking;
using ValriRen.NVR.DeviceDiscovery;
using System.Windows;
using ValriRen.NVR.DeviceDiscovery.PTZCommands;
using ValriRen.NVR.UI.PTZ;
using RemoteAccess = ValriRen.RemoteAccess;

namespace CysaDex
{
	class RemotePTZControllerUIHelper : IPTZControllerUIHelper
	{
		private RemoteAccess.RemoteProcedureCalls _RPC;

		/// <summary>
		/// The proxy is created before the client check, and the client is stored on the connection
		/// object, not on this helper.
		/// </summary>
		public RemotePTZControllerUIHelper( Window owner, ConnectionInformation connection )
		{
			_RPC = new RemoteAccess.RemoteProcedureCalls( owner, connection );
			if( connection.Client == null )
			{
				connection.Client = RemoteAccess.ClientBuilder.Build( connection );
			}
		}

		public void DeletePreset( CaptureDevice device, int preset_number )
		{
			_RPC.DeletePreset( device, preset_number );
		}

		public void EndSession( CaptureDevice device )
		{
			_RPC.EndSession( device );
		}

		public void FocusContinous( CaptureDevice device, PTZDirection focus, int speed )
		{
			_RPC.FocusContinous( device, focus, speed );
		}

		public int GetDefaultSpeed( CaptureDevice device ) { return _RPC.GetDefaultSpeed( device ); }

		/// <summary>
		/// The caller's preset dictionary is passed to the server as is, and the number it returns
		/// is passed back unchanged.
		/// </summary>
		public int GetFreePresetNumber( CaptureDevice device, Dictionary<int, string> presets )
		{
			return _RPC.GetFreePresetNumber( device, presets );
		}

		public int GetMaximumSpeed( CaptureDevice device ) { return _RPC.GetMaximumSpeed( device ); }
		public int GetMinimumSpeed( CaptureDevice device ) { return _RPC.GetMinimumSpeed( device ); }

		public void GotoPreset( CaptureDevice device, int preset_number, string preset_name, int speed )
		{
			_RPC.GotoPreset( device, preset_number, preset_name, speed );
		}

		public Dictionary<int, string> LoadPresets( CaptureDevice device )
		{
			return _RPC.LoadPresets( device );
		}

		public void MoveContinous( CaptureDevice device, PTZDirection direction, int speed )
		{
			_RPC.MoveContinous( device, direction, speed );
		}

		/// <summary>
		/// Sends the whole preset dictionary in one call.
		/// </summary>
		public void SavePresets( CaptureDevice device, Dictionary<int, string> presets )
		{
			_RPC.SavePresets( device, presets );
		}

		/// <summary>
		/// Returns the preset number that the server reports for the new preset name.
		/// </summary>
		public int SetPreset( CaptureDevice device, string name )
		{
			return _RPC.SetPreset( device, name );
		}

		/// <summary>
		/// Returns the server's answer on whether a control session for the device could be
		/// started.
		/// </summary>
		public bool StartSession( CaptureDevice device ) { return _RPC.StartSession( device ); }

		public void Stop( CaptureDevice device )
		{
			_RPC.Stop( device );
		}

		public void ZoomContinous( CaptureDevice device, PTZDirection zoom, int speed )
		{
			_RPC.ZoomContinous( device, zoom, speed );
		}
	}
}
