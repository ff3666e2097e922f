/*
 * Implements the schedule manager helper for a remote server by forwarding each job, event and
 * action operation to the matching Schedule-prefixed call on a RemoteProcedureCalls proxy. No
 * state is kept beyond that proxy. The constructor builds a client on the shared connection if it
 * has none.
 */
using System.Collections.Generic;
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using System.Windows;
using ValriRen.NVR.EventItems;
using ValriRen.NVR.ActionItems;
using RemoteAccess = ValriRen.RemoteAccess;

namespace CysaDex
{
	public class RemoteScheduleManagerUIHelper : IScheduleManagerUIHelper
	{
		private RemoteAccess.RemoteProcedureCalls _RPC;

		public RemoteScheduleManagerUIHelper( Window owner, ConnectionInformation connection )
		{
			_RPC = new RemoteAccess.RemoteProcedureCalls( owner, connection );
			if( connection.Client == null )
			{
				connection.Client = RemoteAccess.ClientBuilder.Build( connection );
			}
		}

		/// <summary>
		/// Adds the job on the server. Nothing is returned to confirm it.
		/// </summary>
		public void AddJob( EventItem item )
		{
			_RPC.ScheduleAddJob( item );
		}

		public ActionItem CreateAction( string name )
		{
			return _RPC.ScheduleCreateAction( name );
		}

		public EventItem CreateEvent( string name )
		{
			return _RPC.ScheduleCreateEvent( name );
		}

		public List<string> GetActionNames( )
		{
			return _RPC.ScheduleGetActionNames( );
		}

		public List<string> GetEventNames( )
		{
			return _RPC.ScheduleGetEventNames( );
		}

		public List<EventItem> GetExistingEvents( )
		{
			return _RPC.ScheduleGetExistingEvents( );
		}

		public void RemoveJob( string name )
		{
			_RPC.ScheduleRemoveJob( name );
		}
	}
}
