/*
 * Implements the player helper for a remote server. Frames come from an NVRSearchClient that
 * shares the connection's client, and its GotFrame and BeforeGotFrame events are forwarded.
 * Recording availability by month, day and hour is fetched over RPC and memoised in an in-memory
 * TimeCache, so repeat queries skip the server. Camera names and numbers are resolved from the
 * search-device list, which only GetMaximumSupportedCameras loads, and from the property and
 * position dictionaries passed in. Until that method runs, the name lookups return empty results.
 * Lookups over these collections lock on _sync_search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR;
using ValriRen.NVR.UserAccess;
using ValriRen.NVR.VideoDatabase;
using System.Windows;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Networking;
using ValriRen.NVR.Utilities;
using ValriRen.Utilities;
using System.Windows.Controls;
using System.Windows.Media;
using ValriRen.NVR.UI.ClientServerCommon;
using System.Windows.Media.Imaging;
using RemoteAccess = ValriRen.RemoteAccess;

namespace CysaDex
{
	public class RemotePlayerUIHelper : IPlayerUIHelper
	{
		private RemoteAccess.RemoteProcedureCalls _RPC;
		private UserInformation _CurrentUser;
		/// <summary>
		/// Streams search frames. Its client is set in the constructor from the shared connection.
		/// </summary>
		private RemoteAccess.NVRSearchClient _player = new RemoteAccess.NVRSearchClient( );
		private List<SearchDeviceInformation> _search_devices = new List<SearchDeviceInformation>( );
		/// <summary>
		/// Lock object taken by the camera name, number and position lookups.
		/// </summary>
		private object _sync_search = new object( );
		private Dictionary<int, BasicPropertyBag> _device_properties = new Dictionary<int, BasicPropertyBag>( );
		private Dictionary<int, int> _livedisplay_positions = new Dictionary<int, int>( );
		private Dictionary<int, BitmapSource> _sample_images = new Dictionary<int, BitmapSource>( );
		private TimeCache _time_cache = new TimeCache( );
		/// <summary>
		/// Dates for which the all-camera (-1) hour query has been stored, so a date holding only
		/// single-camera entries is not treated as complete.
		/// </summary>
		private HashSet<DateTime> _all_hours_dates = new HashSet<DateTime>( );
		private string KEY_TIMECACHE = "time_cache";

		public UserInformation CurrentUser
		{
			set
			{
				_CurrentUser = value;
			}
			get
			{
				return _CurrentUser;
			}
		}

		public event EventHandler<SearchFrameInformationArgs> GotFrame;
		public event EventHandler<SearchFrameInformationArgs> BeforeGotFrame;

		public int? SingleCameraDisplay
		{
			set;
			get;
		}

		/// <summary>
		/// Null property and position dictionaries fall back to empty ones. The sample images
		/// dictionary is kept as given. A client is built on the connection if none exists.
		/// </summary>
		public RemotePlayerUIHelper( Window owner, ConnectionInformation connection,
			Dictionary<int, BasicPropertyBag> device_properties,
			Dictionary<int, int> livedisplay_positions,
			Dictionary<int, BitmapSource> sample_images )
		{
			_sample_images = sample_images;
			if( livedisplay_positions != null )
			{
				_livedisplay_positions = livedisplay_positions;
			}
			if( device_properties != null )
			{
				_device_properties = device_properties;
			}
			_RPC = new RemoteAccess.RemoteProcedureCalls( owner, connection );
			if( connection.Client == null )
			{
				connection.Client = RemoteAccess.ClientBuilder.Build( connection );
			}
			_player.Client = connection.Client;
			_CurrentUser = connection.User;
			_player.GotFrame += _player_GotFrame;
			_player.BeforeGotFrame += _player_BeforeGotFrame;
			var conf = new ApplicationConfigurationStorage<string>( );
			conf.Get<TimeCache>( "time_cache_" + connection.GetKeyByUser( ), new TimeCache( ) );
		}

		/// <summary>
		/// Writes the current cache under the "time_cache" key.
		/// </summary>
		public void SaveTimeCache(  )
		{
			var conf = new ApplicationConfigurationStorage<string>( );
			conf.Set( KEY_TIMECACHE, _time_cache );
		}

		void _player_BeforeGotFrame( object sender, SearchFrameInformationArgs e )
		{
			// Raised only when a handler is attached.
			if( BeforeGotFrame != null ) BeforeGotFrame( sender, e );
		}

		void _player_GotFrame( object sender, SearchFrameInformationArgs e )
		{
			GotFrame( sender, e );
		}

		/// <summary>
		/// In single-camera mode the device list is narrowed to that camera if it is found, and 1
		/// is returned. Otherwise the cached count is used, and the server is asked only while that
		/// count is 0. For example, the first call fetches 16 and caches it, and later calls return
		/// 16 without an RPC.
		/// </summary>
		public int GetMaximumSupportedCameras( )
		{
			int max_cameras = 1;
			_search_devices = _RPC.GetSearchDevices( _CurrentUser.Username );
			// if a single camera display, filter out all but the specified camera
			if( SingleCameraDisplay != null )
			{
				var filter = _search_devices.FirstOrDefault( s => s.ID == SingleCameraDisplay.Value );
				if( filter != null )
				{
					_search_devices = new List<SearchDeviceInformation> { filter };
				}
			}
			else
			{
				max_cameras = _time_cache.MaximumSupportedCameras;
				if( max_cameras ==0 )
				{
					max_cameras = _RPC.GetMaximumSupportedCameras( );
				}
				_time_cache.MaximumSupportedCameras = max_cameras;
			}
			return max_cameras;
		}

		public List<CaptureDevice> LoadDevices( )
		{
			return _RPC.LoadDevices( );
		}

		/// <summary>
		/// The cache is keyed first by camera and then by a DateTime built from the date and its
		/// hour. A server result, even an empty array, is stored and reused for later calls with
		/// the same key.
		/// </summary>
		public bool[] GetMinutes( string username, int camera_number, DateTime date )
		{
			bool[] minutes = new bool[ 0 ];
			DateTime key = DateAndTime.DateTimeTime( date, date.Hour );
			if( _time_cache.Minutes.ContainsKey( camera_number ) &&
				_time_cache.Minutes[ camera_number ].ContainsKey( key ) )
			{
				minutes = _time_cache.Minutes[ camera_number ][ key ];
			}
			else
			{
				minutes = _RPC.GetMinutes( username, camera_number, date );
				if( !_time_cache.Minutes.ContainsKey( camera_number ) )
				{
					_time_cache.Minutes[ camera_number ] = new Dictionary<DateTime, bool[]>( );
				}
				_time_cache.Minutes[ camera_number ][ key ] = minutes;
			}
			return minutes;
		}

		public void GetStartImage( int camera_number, DateTime date )
		{
			_player.GetStartImage( camera_number, date );
		}

		public void Play( FramePlayer.PlayDirection direction )
		{
			_player.Play( direction );
		}

		/// <summary>
		/// Keyed by the first of the month, so 17 March and 2 March share one entry. The username
		/// is not part of the key.
		/// </summary>
		public bool[] GetDays( string username, DateTime date )
		{
			bool[] days = new bool[ 0 ];
			DateTime key = new DateTime( date.Year, date.Month, 1 );
			if( _time_cache.Days.ContainsKey( key ) )
			{
				days = _time_cache.Days[ key ];
			}
			else
			{
				days = _RPC.GetDays( username, date );
				_time_cache.Days[ key ] = days;
			}
			return days;
		}

		/// <summary>
		/// A camera number of -1 means all cameras, unless single-camera mode replaces it with that
		/// camera. A per-camera hit is served from the date's entry. An all-camera request is
		/// served from the cache only if that date is in _all_hours_dates, so a date holding only
		/// camera 3 goes back to the server.
		/// </summary>
		public Dictionary<int, bool[]> GetHours( string username, int camera_number, DateTime date )
		{
			if( SingleCameraDisplay != null && camera_number == -1 )
			{
				camera_number = SingleCameraDisplay.Value;
			}
			var hours = new Dictionary<int, bool[]>( );
			if( _time_cache.Hours.ContainsKey( date.Date ) && _time_cache.Hours[ date.Date ].ContainsKey( camera_number ) )
			{
				hours[ camera_number ] = _time_cache.Hours[ date.Date ][ camera_number ];
			}
			else if( _time_cache.Hours.ContainsKey( date.Date ) && camera_number == -1 && _all_hours_dates.Contains( date.Date ) )
			{
				foreach( var kvp in _time_cache.Hours[ date.Date ] )
				{
					hours[ kvp.Key ] = kvp.Value;
				}
			}
			else
			{
				hours = _RPC.GetHours( username, camera_number, date );
				if( !_time_cache.Hours.ContainsKey( date.Date ) )
				{
					_time_cache.Hours[ date.Date ] = new Dictionary<int, bool[]>( );
				}
				// This flag covers the whole cache, not one date; all-camera cache hits are decided
				// per date.
				_time_cache.AllHoursCached = camera_number == -1;
				if( camera_number == -1 )
				{
					_all_hours_dates.Add( date.Date );
					// The all-camera reply replaces the date's whole entry, including any
					// single-camera results stored earlier.
					_time_cache.Hours[ date.Date ] = hours;
				}
				else
				{
					// Assumes the server reply contains the requested camera as a key.
					_time_cache.Hours[ date.Date ][ camera_number ] = hours[ camera_number ];
				}
			}
			return hours;
		}

		public SearchImage LastImage( )
		{
			return _player.LastImage( );
		}

		public void SetPlaySpeed( int speed )
		{
			_player.SetPlaySpeed( speed );
		}

		public int GetConnectionID( )
		{
			return _player.GetConnectionID( );
		}

		public string GetLastSearchImageResolution( int connection_id )
		{
			return _RPC.GetLastSearchImageResolution( connection_id );
		}

		public void SetRemoteSearchViewingResolution( int connection_id, string resolution )
		{
			_RPC.SetRemoteSearchViewingResolution( connection_id, resolution );
		}

		public bool IsPlaying( )
		{
			return _player.IsPlaying( );
		}

		/// <summary>
		/// Marked serialisable so it can be written through configuration storage. IsStale is true
		/// once Created is more than a day old, so an entry made 25 hours ago is stale.
		/// </summary>
		[Serializable]
		private class TimeCache
		{
			public int MaximumSupportedCameras { set; get; }
			public DateTime Created { set; get; }
			public Dictionary<DateTime, bool[]> Days { set; get; }
			public Dictionary<DateTime, Dictionary<int, bool[]>> Hours { set; get; }
			public Dictionary<int, Dictionary<DateTime, bool[]>> Minutes { set; get; }
			public bool AllHoursCached { set; get; }

			public TimeCache(  )
			{
				AllHoursCached = false;
				Created = DateTime.Now;
				Days = new Dictionary<DateTime, bool[]>( );
				Hours = new Dictionary<DateTime, Dictionary<int, bool[]>>( );
				Minutes = new Dictionary<int, Dictionary<DateTime, bool[]>>( );
			}

			public bool IsStale(  )
			{
				return DateTime.Now.Subtract( Created ).TotalDays > 1;
			}
		}

		/// <summary>
		/// Returns an empty string when the ID is not in the search list, including before the list
		/// has been loaded.
		/// </summary>
		public string GetCameraName( int camera_id )
		{
			string camera_name = string.Empty;
			lock( _sync_search )
			{
				foreach( var search in _search_devices )
				{
					if( search.ID == camera_id )
					{
						camera_name = search.CameraName;
						break;
					}
				}
			}
			return camera_name;
		}

		/// <summary>
		/// If two search devices share an ID, the later one's name wins.
		/// </summary>
		public Dictionary<int, string> GetCameraNames( )
		{
			Dictionary<int, string> camera_names = new Dictionary<int, string>( );
			lock( _sync_search )
			{
				foreach( var search in _search_devices )
				{
					camera_names[ search.ID ] = search.CameraName;
				}
			}
			return camera_names;
		}

		/// <summary>
		/// A camera number set in the device's property bag takes priority over the search list.
		/// The result is -1 when neither source has the camera.
		/// </summary>
		public int GetCameraNumber( int camera_id )
		{
			int camera_number = -1;
			lock( _sync_search )
			{
				if( _device_properties.ContainsKey( camera_id ) )
				{
					camera_number = _device_properties[ camera_id ].Get( new Constants( ).VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1 );
				}
				// This value is also stored in the Search Devices table from NVR Stsrup
				if( camera_number == -1 )
				{
					foreach( var search in _search_devices )
					{
						if( search.ID == camera_id )
						{
							camera_number = search.CameraNumber;
							break;
						}
					}
				}
			}
			return camera_number;
		}

		/// <summary>
		/// Reverse of GetCameraNumber: the property bags are checked first, in dictionary order,
		/// and the first match wins. The search list is checked next, and -1 is returned if nothing
		/// matches.
		/// </summary>
		public int GetDeviceIDFromCameraNumber( int camera_number )
		{
			int camera_id = -1;
			lock( _sync_search )
			{
				// first look in the properties grid to see if it is changed from Setup
				foreach( var kvp in _device_properties )
				{
					if( kvp.Value.Get( new Constants( ).VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NUMBER, -1 ) == camera_number )
					{
						camera_id = kvp.Key;
						break;
					}
				}
				// else look in the search device list
				if( camera_id == -1 )
				{
					foreach( var search in _search_devices )
					{
						if( search.CameraNumber == camera_number )
						{
							camera_id = search.ID;
							break;
						}
					}
				}
			}
			return camera_id;
		}

		/// <summary>
		/// Returns -1 when the position has no mapped device.
		/// </summary>
		public int GetDeviceIDFromPositionNumber( int position_number )
		{
			int device_id = -1;
			lock( _sync_search )
			{
				if( _livedisplay_positions.ContainsKey( position_number ) )
				{
					device_id = _livedisplay_positions[ position_number ];
				}
			}
			return device_id;
		}

		/// <summary>
		/// A saved zoom layout, if one exists, is applied to the bookmark before the save prompt.
		/// The bookmark's layout is stored back only when PromptAndSave returns true.
		/// </summary>
		public void SaveStillImage( VideoBookmark bookmark, ImageSource image_source,
			Window parent_window, Slider zoom_slider, ScrollViewer zoom_scroll )
		{
			var conf = new ApplicationConfigurationStorage<ValriRen.RemoteAccess.ConfigurationSections>();
			var client_zoom_layout = ValriRen.RemoteAccess.ConfigurationSections.ClientZoomLayout;
			if( conf.Exists( client_zoom_layout ) )
			{
				bookmark.SetImageLayoutParameters( conf.Get<ImageLayoutParameters>( client_zoom_layout, new ImageLayoutParameters() ) );
			}
			var res = SaveUIZoomableImage.PromptAndSave( parent_window, bookmark, image_source, null, zoom_slider, zoom_scroll );
			if( res )
			{
				conf.Set( client_zoom_layout, bookmark.GetImageLayoutParameters( ) );
			}
		}

		/// <summary>
		/// Returns the dictionary held by this helper, not a copy, so changes made by the caller
		/// are seen here.
		/// </summary>
		public Dictionary<int, int> GetDisplayPositions( )
		{
			return _livedisplay_positions;
		}

		public BitmapSource GetSampleImage( int camera_id )
		{
			BitmapSource sample = null;
			if( _sample_images.ContainsKey( camera_id ) )
			{
				sample = _sample_images[ camera_id ];
			}
			return sample;
		}

		/// <summary>
		/// Without a current user the answer is false. A refusal shows a message box unless
		/// show_reject_dialog is false.
		/// </summary>
		public bool UserAuthorization( UserAuthority authority, bool show_reject_dialog = true )
		{
			bool ret = false;
			if( _CurrentUser != null )
			{
				ret = _CurrentUser.IsAuthorized( authority );
			}
			if( !ret & show_reject_dialog )
			{
				MessageBox.Show( "User is not authorized to use this feature.", "No Access" );
			}
			return ret;
		}

		/// <summary>
		/// Always throws, because this helper does not provide the full camera ID list.
		/// </summary>
		public List<int> GetAllCameraIDs( string username )
		{
			throw new NotSupportedException( );
		}
	}
}
