/*
 * Estimates speed and time left for a transfer from its total size, its percentage done and the
 * time since StartTime. Bytes done are FileSize times PercentageDone / 100, and the rate is that
 * figure over the elapsed seconds. Example: 1,000,000 bytes at 25% after 10 seconds gives 250,000
 * bytes and 25,000 bytes per second, and 750,000 / 25,000 leaves 30 seconds.
 */
using System;

using ValriRen.Utilities.StringManipulation;

namespace ValriRen.NVR.Networking.FileTransfer
{
    public class TransferRate
    {
        public DateTime StartTime { get; set; }
        public long FileSize { get; set; }
        public int PercentageDone { get; set; }
        public TransferRate()
        {
            FileSize = 0;
            // StartTime defaults to the creation time, so the object should be created, or
            // StartTime reset, when the transfer begins.
            StartTime = DateTime.Now;
            PercentageDone = 0;
        }

        /// <summary>
        /// Returns "Unknown" until both FileSize and PercentageDone are above zero; otherwise it
        /// returns whole seconds formatted by SecondsToString.
        /// </summary>
        public string GetTimeRemaining()
        {
            string result = "Unknown";
            double bytes_per_second = 0.0;
            if (FileSize > 0 && PercentageDone > 0)
            {
                double bytes_remaining = (FileSize- CalcBytesTransferred());                
                bytes_per_second = bytes_remaining/CalcBytesPerSecond();
                result =  SizeMeasurementToStringConversions.SecondsToString((int)bytes_per_second);
            }
            return result;
        }

        private double CalcBytesTransferred()
        {
            return FileSize * ((double)PercentageDone / 100.00);
        }
        
        /// <summary>
        /// Returns 0 when the size, the percentage or the elapsed time is zero.
        /// </summary>
        private double CalcBytesPerSecond()
        {
            double bytes_per_second = 0.0;
            if (FileSize > 0)
            {
                TimeSpan time_so_far = DateTime.Now - StartTime;
                if (PercentageDone > 0)
                {                    
                    double bytes_transferred = CalcBytesTransferred();
                    if (time_so_far.TotalSeconds > 0.0)
                    {
                        bytes_per_second = bytes_transferred / time_so_far.TotalSeconds;
                    }
                }
            }
            return bytes_per_second;
        }

        /// <summary>
        /// Returns "Unknown" while the rate is zero; otherwise the rate is rounded to whole bytes
        /// and formatted as a file size.
        /// </summary>
        public string GetRate()
        {
            string result = "Unknown";
            double bytes_per_second = CalcBytesPerSecond();
            if (bytes_per_second > 0.0)
            {
                result = SizeMeasurementToStringConversions.FileSizeToString(Convert.ToInt64(bytes_per_second));
            }
            return result;
        }
    }
}
