using System;
using System.Net;

namespace ValriRen.Utilities.Net.IPAddress
{
    /// <summary>
    /// Converts between dotted IPv4 text and its 32-bit number, most significant byte first.
    /// </summary>
    public static class IpHelpers
    {
        public static String ToIpString(uint value)
        {
            uint octetMask = 0xFF000000;
            string[] octets = new string[4];
            //loop through the octets and isolate the octet into 4 string seperated fields
            for (int i = 0; i < 4; i++)
            {
                uint octet = (value & octetMask) >> ((3 - i) * 8); //get first 8 bits
                octetMask >>= 8;//shift mask by one octet
                octets[i] = octet.ToString();
            }
            return string.Join(".", octets);
        }

        public static UInt32 ParseIp(string ipAddress)
        {
            //split the ip
            String[] octets = ipAddress.Split('.');
            UInt32 result = 0;

            //get the numeric value for each one
            for (int i = 0; i < 4; i++)
            {
                result = (result << 8) + UInt32.Parse(octets[i]);
            }

            return result;
        }

        public static int IPToInt(string IP)
        {
            return System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(System.Net.IPAddress.Parse(IP).GetAddressBytes(), 0));
        }
    }
}
