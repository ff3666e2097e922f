/*
 * Estimates time left by dividing the remaining amount by a rate from FrequencyCalculator and
 * averaging the most recent estimates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Utilities
{
    public class EstimateRemainingSeconds
    {
        private Queue<double> _last_estimated_times = new Queue<double>();
        private FrequencyCalculator _frequency = new FrequencyCalculator();
        private int _SamplingCount = -1;

        public int SamplingCount
        {
            get
            {
                return _SamplingCount;
            }
            set
            {
                _SamplingCount = value;
            }
        }

        public double RegisterActivity(double total, double current)
        {
            if (_SamplingCount == -1)
                _SamplingCount = Convert.ToInt32(total * 0.1); // take sampling count as 10% of total

            double freq = _frequency.LogActivity(1);
            double remainingbytes = total - current;
            double elapsedtimeinsecs = remainingbytes / Convert.ToDouble(freq);

            _last_estimated_times.Enqueue(elapsedtimeinsecs);

            // One estimate leaves per call and at least one stays: with a window of 3, estimates
            // 10, 8, 6, 5 average to 6.33.
            if (_last_estimated_times.Count > SamplingCount && _last_estimated_times.Count > 1)
                _last_estimated_times.Dequeue();

            return _last_estimated_times.Average();
        }
    }
}
