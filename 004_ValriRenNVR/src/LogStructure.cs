using System.Collections.Generic;
using ValriRen.NVR.Logging;

namespace ValriRen.NVR
{
	namespace LogReader
	{
		public enum DatePart { Year, Month, Day, Hour, Minute, Seconds, Milliseconds, Unknown };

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
