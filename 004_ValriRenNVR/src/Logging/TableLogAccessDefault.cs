/*
 * Reads a typed value from the shared table log by property name, lowercased before lookup, and
 * returns the given default when the name is null or empty or no value is found.
 */
using System;

namespace ValriRen.NVR.Logging
{
    public class TableLogAccessDefault : ITableLogAccess
    {
        public T GetTableLogProperty<T>(string property_name, T default_value)
        {
            T result = default_value;
            if (!string.IsNullOrEmpty(property_name))
            {
                if (!Log.StaticTableLog.GetFirst<T>(property_name.ToLower(), out result))
                    result = default_value;
            }
            return result;
        }
    }
}
