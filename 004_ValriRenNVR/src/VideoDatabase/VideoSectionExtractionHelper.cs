/*
 * Runs a clip export for one camera and time range on a thread-pool thread and reports it through
 * a single ExtractionProgress event. Start queues the work. The worker first builds the recording
 * catalogs for the range and fills in their file information, then hands them, with the stored
 * bookmark, to a VideoSegmentExtractor that writes the clip. Reports from both stages are raised
 * through vse_ExtractionProgress and never show 0%; catalog reports are held below 100 so only the
 * extractor's final report reaches 100. Cancel forwards to whichever stage exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ValriRen.NVR.Database;

namespace ValriRen.NVR.VideoDatabase
{
	public class VideoSectionExtractionHelper : LoggingBase
	{
		private IORequestGroup _iorequest_group;
		private VideoCatalogBuilder _catalog_builder;
		private VideoSegmentExtractor _video_extractor;
		private VideoBookmark _bookmark;
		private string _output_folder;

		public string ID { get; set; }

		public VideoBookmark Bookmark { get { return _bookmark; } }
		
		public string OutputFolder { get { return _video_extractor != null ? _video_extractor.OutputFolder : _output_folder; } set { _output_folder = value; if (_video_extractor != null) _video_extractor.OutputFolder = value; } }
		
		public string VideoOutputFile { get { return _video_extractor.VideoOutputFile; } }
		
		// Which mechanism to use for database accesses, default is iorequest_group, but for stuff
		// located in library directories, it may be necessary to use cache
		public IVideoDatabaseAccess DatabaseAccessMethod { get; set; }

		public event EventHandler<VideoSegmentExtractor.ExtractionProgressEventArgs> ExtractionProgress;

		/// <summary>
		/// When iorequest_group is null, DatabaseAccessMethod stays null until the caller sets it;
		/// set it before Start, because the worker copies it into the catalog builder.
		/// </summary>
		public VideoSectionExtractionHelper(string reference_id, IORequestGroup iorequest_group)
		{
			ID = reference_id;
			_iorequest_group = iorequest_group;

			if (iorequest_group != null)
				DatabaseAccessMethod = new VideoDatabaseDefaultAccess(iorequest_group);
		}

		/// <summary>
		/// The bookmark must not be null, since its CameraID is read here; it is kept and passed to
		/// the extractor, which captions frames from it.
		/// </summary>
		public void Start(VideoBookmark bookmark)
		{
			_bookmark = bookmark;
			Start(_bookmark.CameraID, bookmark.StartDate, bookmark.EndDate);
		}

		/// <summary>
		/// Returns at once and the work runs on a pool thread, so results arrive only through
		/// ExtractionProgress.
		/// </summary>
		public void Start(int camera_id, DateTime start, DateTime end)
		{
			// Keys 1, 2 and 3 carry camera, start and end; _Start(object) unpacks them with
			// matching casts, so the two must change together.
			Hashtable hashtable = new Hashtable() { { 1, camera_id }, { 2, start }, { 3, end } };
			System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(_Start), hashtable);

		}

		private void _Start(object state)
		{
			// Sends an immediate 1% "Starting..." report, so subscribers see activity before the
			// catalog scan reports any progress of its own.
			VideoSegmentExtractor.ExtractionProgressEventArgs extraction_progress_args = new VideoSegmentExtractor.ExtractionProgressEventArgs();

			extraction_progress_args.Count = 0;
			extraction_progress_args.CurrentTime = DateTime.Now;
			extraction_progress_args.EndTime = DateTime.Now;
			extraction_progress_args.ID = ID;
			extraction_progress_args.Message = "Starting...";
			extraction_progress_args.Percentage = 1;
			if (extraction_progress_args.Percentage == 100)
				extraction_progress_args.Percentage = 99;
			extraction_progress_args.StartTime = DateTime.Now;
			extraction_progress_args.Success = true;
			extraction_progress_args.Total = 0;
			extraction_progress_args.Completed = false;
			vse_ExtractionProgress(this, extraction_progress_args);

			Hashtable parameters = (Hashtable)state;
			_Start((int)parameters[1], (DateTime)parameters[2], (DateTime)parameters[3]);
		}

		/// <summary>
		/// If CreateCatalogIndex or GetFileInformation fails, no extractor is created and this
		/// helper raises nothing further for the run.
		/// </summary>
		private void _Start(int camera_id, DateTime start, DateTime end)
		{
			// Catalog builder
			_catalog_builder = new VideoCatalogBuilder(ID, _iorequest_group);
			_catalog_builder.DatabaseAccessMethod = DatabaseAccessMethod;
			_catalog_builder.CatalogProgress += new EventHandler<VideoCatalogBuilder.CatalogProgressEventArgs>(_catalog_builder_CatalogProgress);

			Dictionary<Int64, CameraRecordCatalog> catalogs;
			bool success = _catalog_builder.CreateCatalogIndex(camera_id, start, end, out catalogs); // start catalog builder

			if (success)
			{
				_WriteToLog(LoggingBase.LogActivityType.DebugData, "_Start", "CreateCatalogIndex completed successfully, catalogs found " + catalogs.Count.ToString());

				foreach (var cat in catalogs.Values)
				{
					_WriteToLog(LoggingBase.LogActivityType.DebugData, "_Start", "Catalog : " + cat.ToString());
				}

				success = _catalog_builder.GetFileInformation(catalogs);
			}

			// Video extractor
			if (success)
			{
				// Created only after the catalogs are filled in, so Cancel before this point
				// reaches only the catalog builder, and VideoOutputFile stays unusable until
				// then; a previously set OutputFolder is applied here.
				_video_extractor = new VideoSegmentExtractor(catalogs, _bookmark);
				_video_extractor.ID = ID;
				if (_output_folder != null)
					_video_extractor.OutputFolder = _output_folder;
				_video_extractor.ExtractionProgress += new EventHandler<VideoSegmentExtractor.ExtractionProgressEventArgs>(vse_ExtractionProgress);
				success = _video_extractor.Start(start, end);
			}
		}

		/// <summary>
		/// Converts a catalog report to the extractor's event type with 0 shown as 1 and 100 as 99;
		/// a catalog stage reporting 100 therefore appears as 99, and a Completed 100% report can
		/// come only from the extractor.
		/// </summary>
		private void _catalog_builder_CatalogProgress(object sender, VideoCatalogBuilder.CatalogProgressEventArgs e)
		{
			VideoSegmentExtractor.ExtractionProgressEventArgs extraction_progress_args = new VideoSegmentExtractor.ExtractionProgressEventArgs();
			
			extraction_progress_args.Count = e.Count;
			extraction_progress_args.CurrentTime = e.CurrentTime;
			extraction_progress_args.EndTime = e.EndTime;
			extraction_progress_args.ID = e.ID;
			extraction_progress_args.Message = e.Message;
			extraction_progress_args.Percentage = e.Percentage;
			if (extraction_progress_args.Percentage == 0)
				extraction_progress_args.Percentage = 1;
			if (extraction_progress_args.Percentage == 100)
				extraction_progress_args.Percentage = 99;
			extraction_progress_args.StartTime = e.StartTime;
			extraction_progress_args.Success = e.Success;
			extraction_progress_args.Total = e.Total;
            if (e.Success)
				e.Completed = false;
			vse_ExtractionProgress(this, extraction_progress_args);
		}

		/// <summary>
		/// Either stage may still be null, depending on how far the worker has got. The extractor
		/// is told the stop came from the user, which turns its final report into "Cancelled By
		/// User.".
		/// </summary>
		public void Cancel()
		{
			if (_catalog_builder != null)
				_catalog_builder.Cancel();

			if (_video_extractor != null)
				_video_extractor.SignalStopExtraction(true);
		}

		/// <summary>
		/// Common exit for both stages' reports, the extractor's own included: a 0% report is
		/// raised as 1%, with this helper as sender.
		/// </summary>
		private void vse_ExtractionProgress(object sender, VideoSegmentExtractor.ExtractionProgressEventArgs e)
		{
			if (e.Percentage == 0)
				e.Percentage = 1;

			if (ExtractionProgress != null)
				ExtractionProgress(this, e);
		}
	}


}
