/*
 * Serializable record that ties a camera ID, a file name and a reference ID to that file's frame
 * index table.
 */
using ValriRen.NVR.VideoCapture.VideoIndexing;
using System;

namespace ValriRen.NVR.VideoDatabase
{
	[Serializable()]
	public class DataFileReference
	{
		public int CameraID { get; set; }
		public string Filename { get; set; }
		public long ReferenceID { get; set; }
		public VideoFileFrameIndexTable Index { get; set; }

	}
}
