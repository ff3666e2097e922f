using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using ValriRen.NVR.Logging;

namespace ValriRen.NVR
{
	namespace LogReader
	{
		public enum DatePart { Year, Month, Day, Hour, Minute, Seconds, Milliseconds, Unknown };

		/// <summary>
		/// One folder of a log folder tree: the date part it stands for, its number, and the folders
		/// and files beneath it.
		/// </summary>
		[System.Serializable]
		[DataContract]
		public class FolderInfo
		{
			[DataMember]
			public DatePart DateTimePart { get; set; }
			[DataMember]
			public int DateTimeNumber { get; set; }
			[DataMember]
			private List<FolderInfo> _folders = new List<FolderInfo>();
			[DataMember]
			private List<FileItem> _files = new List<FileItem>();

			public FolderInfo(DatePart date_part, int date_number)
			{
				DateTimePart = date_part;
				DateTimeNumber = date_number;
			}

			/// <summary>
			/// The list itself, so that a reader adds to it.
			/// </summary>
			public List<FolderInfo> GetFolders()
			{
				return _folders;
			}

			public List<FileItem> GetFiles()
			{
				return _files;
			}

			/// <summary>
			/// The tree header, for example "Year 2024" or "Hour 7".
			/// </summary>
			public override string ToString()
			{
				return DateTimePart.ToString() + " " + DateTimeNumber.ToString();
			}
		}

		/// <summary>
		/// One log file of a folder tree. DateTimeNumber is its minute, or -1 when its name holds none.
		/// </summary>
		[System.Serializable]
		[DataContract]
		public class FileItem
		{
			[DataMember]
			public int DateTimeNumber { get; set; }
			[DataMember]
			public string FullPath { get; set; }

			public FileItem(int date_number, string full_path)
			{
				DateTimeNumber = date_number;
				FullPath = full_path;
			}

			/// <summary>
			/// The leaf text: the file name.
			/// </summary>
			public override string ToString()
			{
				return Path.GetFileName(FullPath);
			}
		}

		public interface ILogFolderStructureReader
		{
			List<FolderInfo> GetDebugLogFolderInfo();
			List<FolderInfo> GetApplicationLogFolderInfo();
			/// <summary>
			/// Returns activities parsed from a single file named by its full path.
			/// </summary>
			List<LoggingBase.LogActivity> ReadParseLogFile(string full_filename);
			List<LoggingBase.LogActivity> ReadParseLogFile(List<FileItem> file_items);
		}
	}
}
