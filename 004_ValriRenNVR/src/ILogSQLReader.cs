/*
 * Declares a paged query for log records between two times, with sort, filter and custom query
 * inputs.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.NVR
{
	namespace Logging
	{
		public interface ILogSQLReader
		{
			List<LoggingBase.LogDataModel> Find(DateTime start_time, DateTime end_time, string order_direction, string field, 
				Dictionary<bool, List<string>> filter, string custom_query, int page_index, int page_size);
		}
	}
}
