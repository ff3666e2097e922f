using System;


namespace ValriRen.Utilities.Math
{
    /// <summary>
    /// faster clamp, for ints, longs, doubles
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// IComparable min max clamp for speed
        /// </summary>
        /// <typeparam name="T">a value comparable type</typeparam>
        /// <param name="val">the type</param>
        /// <param name="min">lower bounds value</param>
        /// <param name="max">uper bounds value</param>
        /// <returns>value clamped to</returns>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // min is tested first. For example, Clamp(5,0,10) is 5 and Clamp(-3,0,10) is 0. If min
            // exceeds max, the result is always min or max.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

    }
}
