/*
 * Declares the contracts for log writers, table property lookup and log messaging; none of them
 * holds any state or logic.
 */
using System;
using System.Collections.Generic;
using ValriRen.WCF.Utilities;
using System.ServiceModel;

namespace ValriRen.NVR
{
	namespace Logging
	{
        public interface ILogWriter
        {
            string GetName();
            void Write(string folder, Queue<LoggingBase.LogActivity> activity);
			/// <summary>
			/// A failure is reported through the error out parameter, not a return value.
			/// </summary>
			void Delete(string folder, TimeSpan older_than, out string error);
        }

		public interface ITableLogAccess
		{
			/// <summary>
			/// The caller supplies default_value, and T can be inferred from it.
			/// </summary>
			T GetTableLogProperty<T>(string property_name, T default_value);
        }
        
		public interface ILogMessaging
		{
			void UIMessage(string message);
			void UIMessage(int deviceid, string message);
			void Message(LoggingBase.LogActivityType activity_type, string section, string message);
			void Message(LoggingBase.LogActivityType activity_type, string category, string section, string message);
			bool CancelRequest();
		}
	}
}
