/*
 * Stores one DateTime, starting at construction-time local time, replaced by Set and returned by
 * Get.
 */
using System;

namespace ValriRen.NVR.ONVIF {
    public class DateTimeSync {
        DateTime _datetime_sync = DateTime.Now;

        public void Set(DateTime date) {
            _datetime_sync = date;
        }

        public DateTime Get() {
            return _datetime_sync;
        }
    }
}
