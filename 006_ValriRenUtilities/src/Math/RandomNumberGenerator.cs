using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace ValriRen.Utilities.Math
{
    /// <summary>
    /// random number and tag helpers
    /// </summary>
    public class RandomNumberGenerator
    {
        /// <summary>
        /// static method to generate random numbers within a range
        /// </summary>
        /// <param name="min_value">random number should be of this number or larger</param>
        /// <param name="max_value">random number should be of this number or smaller</param>
        /// <returns>a random number betwen the two numbers</returns>
        public static int GetRandomNumber(int min_value, int max_value)
        {
            int and_over = max_value;
            int from = min_value;

            RNGCryptoServiceProvider rngServiceProvider = new RNGCryptoServiceProvider();

            byte[] rndBuffer = new byte[4];
            rngServiceProvider.GetBytes(rndBuffer);

            int incomingRndSeedNo = System.Math.Abs(BitConverter.ToInt32(rndBuffer, 0));

            int outno = 0;
            try
            {
                // this is to help prevent any errors in the random number generation.
                outno = (int)((incomingRndSeedNo % (and_over - from + 1)) + from);
            }
            catch { }


            return outno;

        }

        /// <summary>
        /// A special method to create random string "tags" for marking records.
        /// </summary>
        /// <param name="length">number of characters to take from a new guid string.</param>
        /// <returns>the guid string, cut to length when shorter than the guid</returns>
        public static string GenerateGUID(int length)
        {
            System.Guid guid = System.Guid.NewGuid();
            string strGUID = guid.ToString();
            // A Guid string is 36 characters with hyphens, so a tag can contain hyphens. A length
            // of 36 or more returns the whole string.
            if (length < strGUID.Length)
            {
                strGUID = strGUID.Substring(0, length);
            }

            return strGUID;
        }
    }
}
