/*
 * Builds a video clip for one camera from recorded data files between a start and an end time. The
 * constructor clones the bookmark, takes the camera from the catalogs and hooks a FramePlayer.
 * Start finds the data file that covers the start time, or failing that the next one, plays its
 * frame index and opens a VideoBuilderAndIndexer. Each played frame is decoded by ffmpeg,
 * captioned when there is a bookmark, and appended to the clip; at the end of a file the next file
 * is swapped in. A locked stop flag ends playback, and _DoProgressCompleted closes the clip and
 * sends the final report.
 */
using AForge.Vision.Motion;
using NAudio.Wave;
using ValriRen.NVR.Database;
using static ValriRen.NVR.Database.LowLevel.IndexIO;
using ValriRen.NVR.FFMPEG;
using ValriRen.NVR.Utilities;
using ValriRen.NVR.VideoCapture.VideoIndexing;
using ValriRen.NVR.VideoDatabase.DataFileLenses;
using ValriRen.NVR.VideoDatabase.FrameExtraction;
using ValriRen.Utilities.XML.Binary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace ValriRen.NVR.VideoDatabase
{
	public class VideoSegmentExtractor : LoggingBase
	{
		private Constants _constants = new Constants();

		private Size DEFAULT_RESOLUTION = new Size(640, 480);

		private Dictionary<long, CameraRecordCatalog> _catalog;

		private FramePlayer _player = new FramePlayer();
		
		private DayTableCollection _day_collection = new DayTableCollection();
		private DayTable _daytable = new DayTable();
		private Dictionary<long, DayTable> _daytable_storage = new Dictionary<long, DayTable>();

		/// <summary>
		/// Key into _catalog for the file now playing; it is -1 until Start finds a data file and
		/// moves each time AttemptToReadPast switches files.
		/// </summary>
		private long _current_catalog_index = -1;

		private string _ffmpeg_exe = string.Empty;

		private VideoBuilderAndIndexer _videocreator;

		private bool _stop_extraction = false;
		private object _sync_stop_extraction = new object();

		private VideoBookmark _bookmark = null;

		private ImageLayoutParameters _image_layout_parameters = null;

		// Tell caller that stopped because of user
		private bool _user_cancelled = false;

		private IDatafileLens _datafilelens = null;

		public string ID { get; set; }

		public int CameraID { get; set; }

		public DateTime EndTime { get; set; }

		public DateTime StartTime { get; set; }

		public string OutputFolder { get; set; }

		public Size OutputResolution { get; set; }

		public VideoBookmark BookMark { get { return _bookmark; } }

		public string VideoOutputFile { get { return _videocreator.VideoFileCreatorWorkingSet.VideoFileBuilder.VideoOutputFile; } }
		
		public event EventHandler<ExtractionProgressEventArgs> ExtractionProgress;

		/// <summary>
		/// The serialization round trip gives this instance its own bookmark, so setting StartDate
		/// on each frame for captions never touches the caller's object. Without a bookmark,
		/// OutputResolution stays 0x0 and is resolved later from the frame index.
		/// </summary>
		public VideoSegmentExtractor(Dictionary<long, CameraRecordCatalog> catalog, VideoBookmark bookmark)
		{
			// Clone the bookmark through serialization / deserialization
			if (bookmark != null)
			{
				Serialize ser = new Serialize();
				byte[] rawvalue = ser.ToArray(bookmark);
				if (rawvalue.Length > 0)
					_bookmark = (VideoBookmark)ser.FromArray(rawvalue);
			}

			OutputFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

			OutputResolution = new Size(0, 0);
			if (_bookmark != null)
			{
				_image_layout_parameters = _bookmark.GetImageLayoutParameters();
				OutputResolution = new Size(_image_layout_parameters.FrameResolution.Width, _image_layout_parameters.FrameResolution.Height);
			}

			_catalog = catalog;

			// Takes the camera number from whichever catalog the dictionary enumerates first; the
			// loop body runs at most once.
			foreach (long key in _catalog.Keys)
			{
				CameraID = _catalog[key].DataFileInformation.CameraNumber;
				break;
			}

			_player.SetPlaySpeed(0); // Greatest speed

			_player.GotFrame += new EventHandler<FramePlayer.FrameInformationEventArgs>(_player_GotFrame);
			_player.AttemptToReadPast += new EventHandler<FramePlayer.FrameInformationEventArgs>(_player_AttemptToReadPast);

			FFMPEGResource ffmpeg_resource = new FFMPEGResource();
			ffmpeg_resource.ExtractFFMPEG(out _ffmpeg_exe);
		}

		/// <summary>
		/// Returns false in three cases: OutputFolder does not exist, no data file is found at or
		/// after start, or the video builder fails to start, in which case the player is stopped
		/// again. BookMark must be non-null because its ID is passed to the lens.
		/// </summary>
		public bool Start(DateTime start, DateTime end)
		{
			string date_string_format = "dddd, MMMM d yyyy, HH:mm:ss.fff";
			_WriteToLog(LoggingBase.LogActivityType.Information, "Starting, Start Time : " + start.ToString(date_string_format) + ", End Time : " + end.ToString(date_string_format));
			_WriteToLog(LoggingBase.LogActivityType.Information, "Output path " + OutputFolder);

			StartTime = start;
			EndTime = end;

			// Datafile lens
			_datafilelens = new CameraRecordCatalogDataLens(_catalog, StartTime, EndTime);

			bool success = false;
			// Reset here so the same extractor can run again after an earlier stop or cancel.
			_stop_extraction = false;
			_user_cancelled = false;
			if (Directory.Exists(OutputFolder))
			{
				{
					VideoFileFrameIndexTable index;
					long catalog_index;
					string video_file;
					DatafileInfo datafile_info;
					int indent;
					success = _datafilelens.GetDatafile(BookMark.ID, CameraID, start, out catalog_index, out video_file, out datafile_info, out index, out indent);
					if (success)
					{
						_current_catalog_index = catalog_index;
					}
					else
					{
						// No file covers start itself, for example when start falls in a gap
						// between recordings, so the next file forward from start is used.
						long catalogindex;
						string filename;
						DatafileInfo di;
						bool indexable;
						success = _datafilelens.GetNextDatafile(BookMark.ID, CameraID, start,
							FramePlayer.PlayDirection.Forward, out index, out catalogindex, out filename, out di, out indexable);

						if (success)
							_current_catalog_index = catalogindex;

					}

					if (success)
					{
						_videocreator = new VideoBuilderAndIndexer();
						
						// Set player index table
						_player.FrameIndextable = index;
						// Start player
						_player.Play(CameraID, FramePlayer.PlayDirection.Forward);

						success = _videocreator.Start(CameraID, _GetOutputResolution(index), false, OutputFolder, "");

						if (!success)
							_player.Play(CameraID, FramePlayer.PlayDirection.Stop);

					}

				}
				
				
			}
			else
				_WriteToLog(LoggingBase.LogActivityType.Error, "Invalid output folder, " + OutputFolder);

			return success;
		}

		/// <summary>
		/// If either side of OutputResolution is zero, the index's "resolution" entry is parsed
		/// instead, and 640x480 is used when the parse fails; if the entry is missing, the zero
		/// size is kept. The result is stored back, and GetFrame uses it for every decode.
		/// </summary>
		private Size _GetOutputResolution(VideoFileFrameIndexTable index)
		{
			string resolution = "resolution";

			Size value = OutputResolution;
			if (value.Width == 0 || value.Height == 0)
			{
				if (index.ExtendedData.ContainsKey(resolution))
				{
					if (!General.TryParseResolution(index.ExtendedData[resolution], out value))
						value = DEFAULT_RESOLUTION;
				}
			}

			OutputResolution = value;

			return value;
		}

		/// <summary>
		/// Passing true makes _DoProgressCompleted report "Cancelled By User." with Success false;
		/// the player handlers act on the flag at their next callback.
		/// </summary>
		public void SignalStopExtraction(bool user_cancel)
		{
			lock (_sync_stop_extraction)
			{
				_user_cancelled = user_cancel;
				_stop_extraction = true;
			}
		}

		public bool IsStopExtractionSignalled()
		{
			bool mode = false;
			lock (_sync_stop_extraction)
			{
				mode = _stop_extraction;
			}
			return mode;
		}

		public class ExtractionProgressEventArgs : ProgressEventArgs
		{
			public string ID { get; set; }

			public DateTime StartTime { get; set; }

			public DateTime EndTime { get; set; }

			public DateTime CurrentTime { get; set; }

			public bool Completed { get; set; }

			public bool Success { get; set; }

			public ExtractionProgressEventArgs()
			{
				Completed = false;
				Success = true;
			}
		}

		private ValriRen.Utilities.UI.Graphics g = new ValriRen.Utilities.UI.Graphics();

		/// <summary>
		/// Frames earlier than StartTime are skipped without decoding. When a decode fails, that
		/// frame is dropped with no progress report, but the end-time check below still runs.
		/// </summary>
		private void _player_GotFrame(object sender, FramePlayer.FrameInformationEventArgs e)
		{
			if (!IsStopExtractionSignalled() && e.Frame.Time >= StartTime)
			{
					byte[] image_data = new byte[] {};

					VideoFileFrameIndexTable index = _player.FrameIndextable;

					_WriteToLog(LoggingBase.LogActivityType.DebugData, "_player_GotFrame", "Position :  " + e.Frame.Position.ToString() + ", time : " + e.Frame.Time.ToString("HH:mm:ss.fff") + ", file : " + _catalog[_current_catalog_index].DataFilePath);
					
					string codec = string.Empty;
					if (index.ExtendedData.ContainsKey("codec"))
					{
						codec = index.ExtendedData["codec"];
					}

					// The frame rate passed is 10, so position 25 becomes 25 x 0.1 = 2.5 seconds
					// into the data file.
					bool success = GetFrame(_ffmpeg_exe, _catalog[_current_catalog_index].DataFilePath, codec, 10, e.Frame.Position, out image_data);
					if (success)
					{
						// Add time data in image
						if (_bookmark != null)
						{
							// Bookmark properties are applied to the image
							_bookmark.StartDate = e.Frame.Time;
							_image_layout_parameters.ApplyToImage(ref image_data, _bookmark.GetCaptionText());
						}

						int result = 0;
						success = _videocreator.AddFrameToVideoBuild(image_data, e.Frame.Time, out result, "");
						if (!success)
						{
							// player error
							_player.Play(CameraID, FramePlayer.PlayDirection.Stop);
							SignalStopExtraction(false);
							_WriteToLog(LoggingBase.LogActivityType.Error, "AddFrameToVideoBuild ERROR");
							// A failing frame at or after EndTime also reaches the end-time branch
							// below, so completing here only for earlier frames keeps the final
							// report to one.
							if (e.Frame.Time < EndTime)
								_DoProgressCompleted(e);
						}
						else
						{
							if (ExtractionProgress != null)
							{
								ExtractionProgressEventArgs args = new ExtractionProgressEventArgs();

								args.ID = ID;

								args.StartTime = StartTime;

								args.EndTime = EndTime;

								args.CurrentTime = e.Frame.Time;

								args.Completed = false;

								args.Percentage = General.CalculateTimePercentage(StartTime, EndTime, e.Frame.Time);

								args.Message = "Creating Video Clip..." + args.CurrentTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.DATE_SHORT_DISPLAYFORMATSTRING) + " " + args.CurrentTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING);

								ExtractionProgress(this, args);
							}
						}
					}
					// The player is stopped before completing, so later callbacks find it idle and
					// don't complete a second time.
					if (e.Frame.Time >= EndTime)
					{
						// signal stop
						SignalStopExtraction(false);
						_player.Play(CameraID, FramePlayer.PlayDirection.Stop);

						_DoProgressCompleted(e);
					}
			}
			else
			{
				// This is where a cancel takes effect: the first callback after the flag is set
				// stops the player and sends the final report, and the IsPlaying check keeps later
				// callbacks from completing again.
				if (IsStopExtractionSignalled())
				{
					if (_player.IsPlaying())
					{
						_player.Play(CameraID, FramePlayer.PlayDirection.Stop);
						_DoProgressCompleted(e);
					}
				}
			}
		}

		/// <summary>
		/// Closes the clip and sends the single Completed report at 100%. A last frame before
		/// EndTime (recordings end earlier) only notes a mismatch in the message and the log; a
		/// user cancel always overrides the message and success.
		/// </summary>
		private void _DoProgressCompleted(FramePlayer.FrameInformationEventArgs e)
		{
			// Video Snippet event data
			Dictionary<string, string> extended_data = VideoBuilderAndIndexer.GetExtendedDataFromBookmark(_bookmark);

			// Tell things to stop
			bool success = _videocreator.EndVideoBuild(extended_data);

			if (ExtractionProgress != null)
			{
				ExtractionProgressEventArgs args = new ExtractionProgressEventArgs();

				args.ID = ID;

				args.StartTime = StartTime;

				args.EndTime = EndTime;

				args.CurrentTime = e.Frame.Time;

				args.Completed = true;

				args.Percentage = 100;

				args.Success = success;

				if (success)
					args.Message = "Video segment created successfully";
				else
					args.Message = "Error creating video segment";

				if (success)
				{
					// Reassigning success leaves args.Success as the build result but changes the
					// last log line. If the clip builds fine and its last frame is two seconds
					// before EndTime, Success stays true, the message gains ", but end time
					// mismatch." and the log reads "EndVideoBuild result : False".
					success = e.Frame.Time >= EndTime;
					
					if (!success)
					{
						args.Message = args.Message + ", but end time mismatch.";
						_WriteToLog(LoggingBase.LogActivityType.Error, args.Message);
					}
				}

				if (_user_cancelled)
				{
					args.Message = "Cancelled By User.";
					args.Success = false;
					_WriteToLog(LoggingBase.LogActivityType.Information, "Extraction Cancelled By User");
				}

				ExtractionProgress(this, args);
			}

			_WriteToLog(LoggingBase.LogActivityType.Information, "Extraction Completed");
			_WriteToLog((success) ? LoggingBase.LogActivityType.Information : LoggingBase.LogActivityType.Error, "EndVideoBuild result : " + success.ToString());

			
		}

		/// <summary>
		/// Raised when the player reaches the end of its current frame index. While no stop is
		/// signalled, the lens is asked for the next data file after the last frame's time; if one
		/// is found, its index replaces the player's and playback goes on.
		/// </summary>
		private void _player_AttemptToReadPast(object sender, FramePlayer.FrameInformationEventArgs e)
		{
			if (!IsStopExtractionSignalled())
			{
				VideoFileFrameIndexTable index;
				long catalog_index;
				string filename;
				DatafileInfo datafile_info;
				bool indexable;

				if (_datafilelens.GetNextDatafile(BookMark.ID, CameraID, e.Frame.Time,
					FramePlayer.PlayDirection.Forward, out index, out catalog_index, out filename, out datafile_info,
					out indexable))
				{
						_current_catalog_index = catalog_index;
						_player.FrameIndextable = index;

						if (e.Direction == FramePlayer.PlayDirection.Forward || e.Direction == FramePlayer.PlayDirection.SingleForward)
							_player.SetCurrentPosition(-1);
				}
				else
				{
					// Stop and return
					SignalStopExtraction(false);

					// The event is marked cancelled before completing, since there is no further
					// data file to play.
					e.Cancel = true;

					_WriteToLog(LoggingBase.LogActivityType.DebugData, "_player_AttemptToReadPast", "Frame Time : " + e.Frame.Time.ToString(_constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING) + ", End Time : " + EndTime.ToString(_constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_MILLISECONDS_DISPLAYFORMATSTRING));
					
					_DoProgressCompleted(e);
				}

			}
			else
			{
				// Mirrors the stopped branch of _player_GotFrame, so a stop is acted on by
				// whichever player event fires first.
				if (_player.IsPlaying())
				{
					_player.Play(CameraID, FramePlayer.PlayDirection.Stop);
					_DoProgressCompleted(e);
				}
			}
		}

		/// <summary>
		/// The offset is position x seconds per frame, with seconds per frame rounded to one
		/// decimal place. The decoded image is scaled to OutputResolution; image_data holds an
		/// empty array until the ffmpeg call fills it.
		/// </summary>
		private bool GetFrame(string ffmpeg_exe, string video_file, string codec, int framerate, int position, out byte[] image_data)
		{
			bool success = false;
			image_data = new byte[] { };

			decimal fps = (decimal)framerate;
			decimal seconds_per_frame = decimal.One / fps;
			seconds_per_frame = Math.Round(seconds_per_frame, 1);
			decimal seconds_from_position = (decimal)position * seconds_per_frame;
			
			string ffmpeg_message = string.Empty;

			success = ValriRen.NVR.FFMPEG.FrameExtractor.ExtractOneFrame(ffmpeg_exe, video_file, codec, seconds_from_position, Convert.ToInt32(OutputResolution.Width), Convert.ToInt32(OutputResolution.Height), out image_data, out ffmpeg_message);

			return success;
		}
	}
}
