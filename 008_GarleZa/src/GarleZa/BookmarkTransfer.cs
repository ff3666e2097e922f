using System;
using System.Linq;
using System.Windows;


using ValriRen.NVR.Networking;
using ValriRen.NVR.VideoDatabase;
using ValriRen.WPF.Utilities;

namespace GarleZa
{
	/// <summary>
	/// Implementation of methods for the <see cref="ValriRen.NVR.Networking.IBookmarkTransfer"/> service contract.
	/// </summary>
	[System.ServiceModel.ServiceBehavior ( InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
		IncludeExceptionDetailInFaults = true, AddressFilterMode = System.ServiceModel.AddressFilterMode.Any )]
	public class BookmarkTransfer : ValriRen.NVR.Networking.IBookmarkTransfer, ValriRen.WCF.IServiceContractBase
	{
		/// <summary>
		/// Called when a bookmark has been received for transfer
		/// </summary>
		public event BookmarkReceivedDelegate BookmarkReceived;

		/// <summary>
		/// Implementation of the <see cref="ValriRen.NVR.Networking.IBookmarkTransfer"/> StartProcessing method.
		/// <para />
		/// This service method will inform the main transfer manager window that a new bookmark has been received.
		/// This approach allows the local application to continue to function while the bookmark is transfered.
		/// </summary>
		/// <param name="bookmark"></param>
		/// <returns></returns>
		public bool StartProcessing(VideoBookmark bookmark)
		{
			// Always true; the method reports only that the bookmark was handed to subscribers,
			// not that a transfer succeeded.
			bool result = true;

			// notify our subscribers that a new bookmark has been received
			if (BookmarkReceived != null)
			{
				// Handlers run synchronously on the WCF call thread. The service is a single
				// instance, so every call reaches the same subscriber list, and a handler that
				// updates the window must marshal to the UI thread itself.
				BookmarkReceived(this, new BookmarkReceivedEventArgs(bookmark));
			}
            
			// With no subscriber attached the bookmark is dropped and true is still returned.
			return result;
		}


		/// <summary>
		/// Implementation of <see cref="ValriRen.NVR.Networking.IBookmarkTransfer.Ping()"/> method
		/// </summary>
		public void Ping()
		{
		}


		/// <summary>
		/// Provides event arguments to bookmark received
		/// </summary>
		public class BookmarkReceivedEventArgs : EventArgs
		{
			/// <summary>
			/// Gets or sets the <see cref="VideoBookmark"/> received
			/// </summary>
			public VideoBookmark Bookmark { get; set; }

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="bookmark"></param>
			public BookmarkReceivedEventArgs( VideoBookmark bookmark )
			{
				// Stored as given; a null bookmark is passed through to handlers unchanged.
				Bookmark = bookmark;
			}
		}


		/// <summary>
		/// Delegate for when a bookmark has been received
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void BookmarkReceivedDelegate ( object sender, BookmarkReceivedEventArgs e );
	}
}
