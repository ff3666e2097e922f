/*
 * Saves, loads and deletes DayTable objects, each kept under the key "dt" in its own
 * ConfigurationStorage file inside one root folder. Every call builds a fresh storage object
 * through _GetDayTableStorage, so nothing is held open between calls. SetRootFolder must be called
 * first, or files resolve against an empty folder name.
 */
using System;
using System.IO;

using ValriRen.NVR.Database;
using ValriRen.Utilities;

namespace ValriRen.NVR.VideoDatabase
{
	public class DayTableReaderWriter : LoggingBase, IDayTableReadWrite
	{
		/// <summary>
		/// Filename is assigned twice. The second assignment keeps only the file name, so a full
		/// path passed in still lands in the configured folder. With AutoSave and BackupOnSave set,
		/// every write is persisted at once and backed up.
		/// </summary>
		private ConfigurationStorage _GetDayTableStorage(string filename)
		{
			var result = new ConfigurationStorage();
			result.AllUsers = true;
			result.ApplicationName = "DAYTABLES";
			result.Filename = filename;
			result.AutoSave = true;
			result.BackupOnSave = true;
			result.SetFolderName(_folder);
			result.ErrorMessageLoggingCallBack = WriteToDebugLog;
			result.Filename = Path.GetFileName(filename);

			return result;
		}

		private string _folder = string.Empty;
		/// <summary>
		/// Any failure to create the directory is swallowed. The folder is still recorded, so later
		/// loads and saves fail on their own instead.
		/// </summary>
		public void SetRootFolder(string folder)
		{
			_folder = folder;
			try
			{
				Directory.CreateDirectory(GetFolderName());
			}
			catch (Exception)
			{
				
			}

		}

		/// <summary>
		/// Returns null for a null or empty file name, and passes null as the default when the "dt"
		/// entry is read.
		/// </summary>
		public DayTable LoadDayTable(string filename)
		{
			DayTable result = null;

			if (!string.IsNullOrEmpty(filename))
			{
				var cfg = _GetDayTableStorage(filename);
				result = cfg.GetPrivate<DayTable>("dt", null);
			}

			return result;
		}

		/// <summary>
		/// Returns false for a null or empty file name, and otherwise returns what SetPrivateEx
		/// reports.
		/// </summary>
		public bool SaveDayTable(string filename, DayTable dt)
		{
			bool result = false;
			if (!string.IsNullOrEmpty(filename))
			{
				var cfg = _GetDayTableStorage(filename);
				result = cfg.SetPrivateEx("dt", dt);
			}

			return result;
		}

		public void DeleteDayTable(string filename)
		{
			if (!string.IsNullOrEmpty(filename))
			{
				try
				{
					// A rooted path is cut down to its file name so the delete targets the file
					// inside the root folder. Any exception from the delete is swallowed.
					if (Path.IsPathRooted(filename)) filename = Path.GetFileName(filename);
					var cfg = _GetDayTableStorage(filename);
					cfg.DeleteFile();
				}
				 catch (Exception)
				{
				}
			}
		}

		public string GetFolderName()
		{
			// Builds a storage object with a fixed file name only to ask it which folder it
			// resolves to.
			return _GetDayTableStorage("NOTSET.idx").GetFolderName();
		}

	}
}
