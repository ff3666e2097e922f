/*
 * Holds four client display and download option flags, all false by default, and is marked
 * Serializable so it can be persisted.
 */
using System;

namespace ValriRen.WPF.UI
{	
	/// <summary>
	/// Client Options Data Structure to be serializable.
	/// </summary>
	[Serializable]
	public class ClientOptionsDataItem
	{
        public bool ShowFPS { get; set; }
        public bool ShowSerialNumber { get; set; }
        public bool ConcurrentDownloads { get; set; }
        public bool ShowAdvancedSettings { get; set; }

		public ClientOptionsDataItem()
		{
            ShowFPS = false;
            ShowSerialNumber = false;
            ConcurrentDownloads = false;
            ShowAdvancedSettings = false;
		}
	}
}
