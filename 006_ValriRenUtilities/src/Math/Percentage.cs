using System;

namespace ValriRen.Utilities.Math
{
    /// <summary>
    /// percentage helpers, results are capped at 100
    /// </summary>
    public static class Percentage
    {
        /// <summary>
        /// calculates the percentage of current against total
        /// </summary>
        /// <param name="total">the total value</param>
        /// <param name="current">the current value</param>
        /// <returns>percentage 0-100, 0 when total is not positive</returns>
        public static int CalculatePercentage(long total, long current)
        {
            int percent = 0;
            // A zero or negative total returns 0 instead of dividing.
            if (total > 0L)
            {
                // The cast truncates toward zero, so 2 of 3 gives 66. Only the upper bound is
                // capped, so a negative current gives a negative result.
                percent = (int)((double)current / (double)total * 100d);
                if (percent > 100) percent = 100;
            }
            return percent;
        }

        /// <summary>
        /// calculates the percentage of current against total
        /// </summary>
        /// <param name="total">the total value</param>
        /// <param name="current">the current value</param>
        /// <returns>percentage 0-100, 0 when total is not positive</returns>
        public static int CalculatePercentage(int total, int current)
        {
            int percent = 0;
            if (total > 0)
            {
                // The same rule applies as for longs: 1 of 8 gives 12, and 9 of 8 is capped at
                // 100.
                percent = (int)((double)current / (double)total * 100d);
                if (percent > 100) percent = 100;
            }
            return percent;
        }

        /// <summary>
        /// calculates the percentage of current against total
        /// </summary>
        /// <param name="total">the total value</param>
        /// <param name="current">the current value</param>
        /// <returns>percentage 0-100, 0 when total is not positive</returns>
        public static int CalculatePercentage(double total, double current)
        {
            int percent = 0;
            if (total > 0d)
            {
                percent = (int)(current / total * 100d);
                if (percent > 100) percent = 100;
            }
            return percent;
        }
    }
}
