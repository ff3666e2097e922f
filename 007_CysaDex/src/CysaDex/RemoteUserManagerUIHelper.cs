/*
 * Implements the user manager helper for a remote server. User listing, adding, updating and
 * removal go through a UserManager bound to the connection's client, while camera names and the
 * camera limit come from a RemoteProcedureCalls proxy. The constructor builds the client on the
 * shared connection if it has none and hands it to the UserManager, so every user call uses that
 * client.
 */
using System.Collections.Generic;
using System.Windows;
using System.Net.Sockets;
using ValriRen.NVR.Networking;
using ValriRen.RemoteAccess;
using ValriRen.NVR.UserAccess;
using CysaDex;

namespace CysaDex
{
	public class RemoteUserManagerUIHelper : IUserManagerUIHelper
	{
		private Window _owner;
		private RemoteProcedureCalls _rpc;
		private UserManager _um = new UserManager( );

		public RemoteUserManagerUIHelper( Window owner, ConnectionInformation connection )
		{
			_owner = owner;
			_rpc = new RemoteProcedureCalls( owner, connection );
			if( connection.Client == null )
			{
				connection.Client = ClientBuilder.Build( connection );
			}
			_um.Client = connection.Client;
		}

		public bool Add( UserInformation user )
		{
			return _um.Add( user );
		}

		public Dictionary<int, string> GetCameraNames( )
		{
			return _rpc.GetCameraNames( "CAMERANUMBERS" );
		}

		public int GetMaximumSupportedCameras( )
		{
			return _rpc.GetMaximumSupportedCameras( );
		}

		/// <summary>
		/// The owner window is given to the UserManager on every call before users are fetched.
		/// </summary>
		public System.Collections.Generic.List<ValriRen.NVR.UserAccess.UserInformation> GetUsers( )
		{
			_um.OwnerWindow = _owner;
			return _um.GetUsers( );
		}

		/// <summary>
		/// Forwards the check to the UserManager, passing the username unchanged.
		/// </summary>
		public bool IsAnyAdminUserLeft( string username )
		{
			return _um.IsAnyAdminUserLeft( username );
		}

		public void Remove( string username )
		{
			_um.Remove( username );
		}

		public bool Update( string username, UserInformation user )
		{
			return _um.Update( username, user );
		}
	}
}
