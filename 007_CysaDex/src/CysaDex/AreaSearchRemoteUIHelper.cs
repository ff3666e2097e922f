/*
 * Runs a remote area (motion) search session and shows its results on a point-selection grid.
 * SetStartImage has to come first: its _Init call creates the session ID, starts a 100 ms polling
 * timer the first time, and builds the RPC proxy that Start, Stop and UpdateMotionTriggerPoints
 * all use. Each timer tick fetches the latest image and a list of times, decodes the image on the
 * image surface's UI thread, and raises GotImageEvent once for each time. Ticks share the last
 * image bytes and the last packet ID. DisposeOf stops the timer and clears the session, so a later
 * SetStartImage starts a new one.
 */
using ValriRen.NVR;
using ValriRen.NVR.Networking;
using ValriRen.NVR.UI.ClientServerCommon;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.UI;
using ValriRen.NVR.VideoDatabase;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.IO;
using ValriRen.Utilities;
using RemoteAccess = ValriRen.RemoteAccess;
using Timer = System.Threading.Timer;

namespace CysaDex
{
	public class AreaSearchRemoteUIHelper : IAreaSearchUIHelper
	{
		private delegate void _DisplayImageDelegate( MotionImageDisplayInfoEventArgs image_info );

		private ImagePointSelectionHelper _ips;
		private ConnectionInformation _connection;
		private RemoteAccess.RemoteProcedureCalls _rpc;
		private Timer _t;
		/// <summary>
		/// Set to 1 or 0 only through Interlocked, so a timer tick that fires while the previous
		/// one is still running skips its poll.
		/// </summary>
		private int _is_busy = 0;
		private int _camera_id;
		private Window _owner_window;
		/// <summary>
		/// Starts empty, so a tick that gets no image before any image has arrived passes a
		/// zero-length array, which _DisplayImage is never given.
		/// </summary>
		private byte[] _last_image_data = new byte[ 0 ];
		private int _last_image_requestid;
		private int _last_motiontime_requestid;

		public event EventHandler<MotionImageDisplayInfoEventArgs> GotImageEvent;

		public TimeSpan MotionIntervalDelaySeconds
		{
			set;
			get;
		}

		public int SkipFrames
		{
			get;
			set;
		}

		public string SessionID
		{
			set;
			get;
		}


		public AreaSearchRemoteUIHelper( Window owner_window, ConnectionInformation connection )
		{
			_connection = connection;
			_owner_window = owner_window;
			// Start turns this into whole seconds with Convert.ToInt32, which rounds to the
			// nearest even number, so 2.5 s is sent as 2 and 1.5 s as 2.
			MotionIntervalDelaySeconds = new TimeSpan( 0 );
			SkipFrames = 0;
		}

		/// <summary>
		/// A new ID and timer are made only while SessionID is empty, so repeated SetStartImage
		/// calls reuse one session and one timer. The proxy is rebuilt on every call.
		/// </summary>
		void _Init( )
		{
			if( string.IsNullOrEmpty( SessionID ) )
			{
				// Keeps the first 10 characters of the GUID's hyphenated form: eight hex digits,
				// the first hyphen and one more digit.
				SessionID = Guid.NewGuid( ).ToString( ).Substring( 0, 10 );
				_t = new Timer( _t_cb );
				// The first tick comes after 100 ms and later ticks every 100 ms.
				_t.Change( 100, 100 );
			}
			_rpc = new RemoteAccess.RemoteProcedureCalls( _owner_window, _connection );
		}

		public void SetUIElements( Grid GridImageSurface, UIElement undo_button )
		{
			_ips = new ImagePointSelectionHelper( GridImageSurface, 32, 32 );
			_ips.SetUndoElement( undo_button );
			_ips.UserIndicatesPointsNotSelected = false; // for Area Search
			// Selected points are drawn green and unselected ones are invisible, which fits the
			// selection-only mode set above.
			_ips.PointColourSelected = Brushes.LawnGreen;
			_ips.PointColourNotSelected = Brushes.Transparent;
		}

		public void Stop(  )
		{
			_rpc.AreaSearchStop( SessionID );
		}

		public void Start( int cameraid, DateTime start, TimeSpan duration )
		{
			_camera_id = cameraid;
			_rpc.AreaSearchStart( SessionID, cameraid, start, duration, SkipFrames, Convert.ToInt32( MotionIntervalDelaySeconds.TotalSeconds ) );
		}

		public void SetStartImage( int camera_id, DateTime start )
		{
			_Init( );
			_camera_id = camera_id;
			_rpc.AreaSearchSetStartImage( SessionID, camera_id, start );
		}

		public void ClearAllMotionPoints(  )
		{
			_ips.SetAllNotSelected( );
		}

		public void SelectAllMotionPoints(  )
		{
			_ips.SetAllSelected( );
		}

		/// <summary>
		/// With no points given, the grid's current selection is sent, along with the default
		/// trigger amount of 0.06.
		/// </summary>
		public void UpdateMotionTriggerPoints( List<Point> points = null, float motion_trigger_amount = 0.06f )
		{
			if( points == null )
			{
				points = _ips.GetSelection( );
			}
			_rpc.AreaSearchUpdateMotionTriggerPoints( SessionID, points, motion_trigger_amount );
		}

		public FrameData GetImage( int last_image_requestid, int last_motiontime_requestid, int resolution )
		{
			return new FrameData( );
		}

		void _t_cb( object state )
		{
			// Only the tick that changes the flag from 0 to 1 polls. A tick that overlaps a
			// running one returns at once.
			if( Interlocked.CompareExchange( ref _is_busy, 1, 0 ) == 0 )
			{
				try
				{
				// The packet ID from the previous reply is passed back on each request, and 5 is
				// the resolution argument.
				var img = _rpc.AreaSearchGetImage( SessionID, _last_image_requestid, _last_motiontime_requestid, 5 );
				List<DateTime> dt_list = new List<DateTime>( );
				if( !string.IsNullOrEmpty( img.MetaData ) )
				{
					// Metadata is a ';'-separated list of times, and empty entries are dropped, so
					// "a;b;" gives two. A malformed time makes DateTime.Parse throw, and the catch
					// below drops the whole tick.
					var packed_dt_list = img.MetaData.Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries );
					foreach( var pdt in packed_dt_list )
					{
						dt_list.Add( DateTime.Parse( pdt ) );
					}
				}
				bool show_alert = false;
				// With two or more times the first is dropped and the rest are flagged as motion,
				// so [t0, t1, t2] gives t1 and t2 with an alert. A single time is shown without an
				// alert, and no times means nothing is shown or raised.
				if( dt_list.Count > 1 )
				{
					dt_list.RemoveAt( 0 );
					show_alert = true;
				}
				foreach( var dt in dt_list )
				{
					MotionImageDisplayInfoEventArgs img_info = new MotionImageDisplayInfoEventArgs( );
					// Every time in the list gets the same image bytes. When the reply has no
					// image, the previous one is reused.
					if( img.Data.Count > 0 && img.Data[ 0 ].Length > 0 )
					{
						img_info.ImageData = img.Data[ 0 ];
					}
					else
					{
						img_info.ImageData = _last_image_data;
					}
					img_info.CameraID = _camera_id;
					img_info.Message = "No Message";
					img_info.State = ImageState.Foreground;
					img_info.Time = dt;
					img_info.DatafileName = string.Empty;
					img_info.MinutePositionInfo = null;
					img_info.MotionDetected = show_alert;
					// Kept as the fallback for the next reply that carries no image.
					_last_image_data = img_info.ImageData;
					_last_image_requestid = img.PacketID;
					// Empty data is never decoded, but the event is still raised for that time.
					if( img_info.ImageData.Length > 0 )
					{
						_DisplayImage( img_info );
					}
					if( GotImageEvent != null )
					{
						GotImageEvent( this, img_info );
					}
				}
				}
				catch( Exception )
				{
					// A failed poll is dropped; the next tick tries again.
				}
				finally
				{
					// Busy is cleared in every case, so later ticks keep polling.
					_is_busy = 0;
				}
			}
		}

		/// <summary>
		/// When called from the timer thread, it re-invokes itself on the image surface's
		/// dispatcher. Invoke blocks until the bitmap is set, so _is_busy stays set for that whole
		/// time.
		/// </summary>
		void _DisplayImage( MotionImageDisplayInfoEventArgs image_info )
		{
			if( !_ips.ImageSurface.Dispatcher.CheckAccess( ) )
			{
				_ips.ImageSurface.Dispatcher.Invoke( new _DisplayImageDelegate( _DisplayImage ), image_info );
				return;
			}
			BitmapImage bitmap = new BitmapImage( );
			bitmap.BeginInit( );
			bitmap.StreamSource = new MemoryStream( image_info.ImageData );
			bitmap.EndInit( );
			_ips.ImageSurface.Source = bitmap;
		}

		/// <summary>
		/// Passing -1 to Change stops the timer, and the cleared SessionID makes the next _Init
		/// create a new session and a new timer.
		/// </summary>
		public void DisposeOf( )
		{
			_t.Change( -1, -1 );
			_rpc = null;
			SessionID = string.Empty;
		}

		/// <summary>
		/// Rebuilds the proxy so that later calls use the new owner window.
		/// </summary>
		public void SetOwnerWindow( Window owner )
		{
			_owner_window = owner;
			_rpc = new ValriRen.RemoteAccess.RemoteProcedureCalls( _owner_window, _connection );
		}
	}
}
