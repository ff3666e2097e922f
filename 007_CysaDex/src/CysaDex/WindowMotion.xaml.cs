/*
 * Dialog for editing a camera's motion mask over a live preview. Before showing it, the caller
 * sets CameraNumber, RPC and MotionPoints. On load, a 32 by 32 point grid is laid over the image
 * and filled from MotionPoints, and a 30 ms timer starts pulling motion-highlighted frames by
 * CameraNumber and drawing them on the UI thread. An empty list means the whole frame: on load it
 * is shown as all selected, and a full selection is saved back as empty. Closing the window stops
 * the timer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Threading;
using System.IO;

using ValriRen.RemoteAccess;
using ValriRen.NVR.Utilities;

namespace CysaDex
{
	public partial class WindowMotion : Window
	{
		ImagePointSelectionHelper _ips;
		Timer _t;
		int _is_busy;
		WriteableBitmap _writable_bm;

		public int CameraID  { get; set; }
		public List<Point> MotionPoints { get; set; }
		public RemoteProcedureCalls RPC { get; set; }
		public int CameraNumber { get; set; }

		public WindowMotion()
		{
			this.InitializeComponent();
			MotionPoints = new List<Point>();
			// The timer is created with no due time, so nothing fires until WindowMotion_Loaded
			// sets the period, and by then _ips exists.
			_t = new Timer( new TimerCallback( _t_cb ) );
			Loaded += new RoutedEventHandler(WindowMotion_Loaded);
			Closing += new System.ComponentModel.CancelEventHandler(WindowMotion_Closing);
		}

		void WindowMotion_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			_t.Change( -1, -1 );
		}

		void WindowMotion_Loaded(object sender, RoutedEventArgs e)
		{
			_ips = new ImagePointSelectionHelper( GridImageSurface, 32, 32 );

			_ips.SetUndoElement( ButtonUndo );
			_ips.UserIndicatesPointsNotSelected = false;
			_ips.PointColourSelected = Brushes.LawnGreen;
			_ips.PointColourNotSelected = Brushes.Transparent;

			// The saved points are applied before the all-selected fallback, so a non-empty mask
			// is what the grid shows.
			_ips.SetSelection( MotionPoints, true );

			if( MotionPoints.Count == 0 ) // empty can mean all are selected as a default
			{
				_ips.SetAllSelected();
			}

			_t.Change( 30, 30 );
		}

		private void _t_cb( object state )
		{
			// Skips this tick while an earlier fetch or draw is still running, so slow server
			// calls do not pile up.
			if( 0 == Interlocked.CompareExchange( ref _is_busy, 1, 0 ) )
			{
				if( RPC != null )
				{
					byte[] image_data = RPC.GetMotionHighlightedImage( CameraNumber );

					// An empty array is treated as no new frame, and the display keeps its last
					// image.
					if( image_data.Length > 0 )
					{
						// Invoke blocks the timer thread until the bitmap update finishes on the
						// UI thread, so the busy flag stays set for the whole draw.
						Dispatcher.Invoke( new Action( () =>
						{
							_AssignWritableBitmap( ref _writable_bm, _ips.ImageSurface, image_data, new System.Windows.Size( 320, 240 ) );
						} ) );
					}
				}

				_is_busy = 0;
			}
		}

		private void _AssignWritableBitmap( ref WriteableBitmap writable_bm, Image display_sruface, byte[] data, System.Windows.Size display_size )
		{
			// Convert to a bitmap source
			var d = new BitmapImage();
			d.BeginInit();
			// Decoding at the display width scales larger frames down. Because DecodePixelHeight
			// is left unset, the height follows the frame's aspect ratio.
			d.DecodePixelWidth = (int)display_size.Width;
			d.StreamSource = new MemoryStream( data );
			d.EndInit();

			var p = d as BitmapSource;

			bool create_writeable = false;

			// check if need to create it
			if( writable_bm == null )
			{
				create_writeable = true;
			}
			else if( writable_bm.Width != p.Width || writable_bm.Height != p.Height )
			{
				create_writeable = true;
			}

			if( create_writeable == true )
			{
				// Matching the decoded frame's pixel size, DPI and format lets WritePixels below
				// copy the rows straight in. Later frames of the same size reuse this bitmap
				// instead of replacing the image source.
				writable_bm = new WriteableBitmap( p.PixelWidth, p.PixelHeight, p.DpiX, p.DpiY, p.Format, null );

				// and replace it in the image display
				if( display_sruface != null )
				{
					display_sruface.Source = writable_bm;
				}
			}


			// Copy the pixels from the source bitmap into the writeable bitmap
			int width_bytes = ((p.PixelWidth * p.Format.BitsPerPixel) + 7) / 8;
			// The stride rounds bits up to whole bytes. For example, 320 pixels at 32 bits per
			// pixel gives (10240 + 7) / 8 = 1280 bytes per row, so 240 rows need 307200 bytes.
			byte[] pixels = new byte[width_bytes * p.PixelHeight];
			p.CopyPixels( pixels, width_bytes, 0 );

			writable_bm.WritePixels( new System.Windows.Int32Rect( 0, 0, p.PixelWidth, p.PixelHeight ), pixels, width_bytes, 0 );
		}

		private void ButtonSave_Click( object sender, RoutedEventArgs e )
		{
			if( true == _ips.IsAllSelected() )
			{
				MotionPoints = new List<Point>(); // empty means no mask
			}
			else
			{
				MotionPoints = _ips.GetSelection();
			}

			this.DialogResult = true;
		}

		private void ButtonCancel_Click( object sender, RoutedEventArgs e )
		{
			this.DialogResult = false;
		}

		private void ButtonClear_Click( object sender, RoutedEventArgs e )
		{
			_ips.SetAllNotSelected();
		}

		private void ButtonSelectAll_Click( object sender, RoutedEventArgs e )
		{
			_ips.SetAllSelected();
		}

		private void ButtonUndo_Click( object sender, RoutedEventArgs e )
		{
		}
	}
}
