using System;
using System.Collections.Generic;

namespace ValriRen.Utilities.Net.IPAddress
{
    /// <summary>
    /// An IPv4 subnet given by an address in it and its mask, with numbers in IpHelpers' byte order.
    /// </summary>
    public class IPSegment
    {
        #region Fields

        private readonly uint _address;
        private readonly uint _mask;

        #endregion

        public IPSegment(string ip, string mask)
        {
            _address = IpHelpers.ParseIp(ip);
            _mask = IpHelpers.ParseIp(mask);
        }

        #region Methods

        /// <summary>
        /// The host addresses of the subnet, without its network and broadcast addresses.
        /// </summary>
        public IEnumerable<uint> Hosts()
        {
            uint network = _address & _mask;
            uint broadcast = network | ~_mask;
            for (uint host = network + 1; host < broadcast; host++)
            {
                yield return host;
            }
        }

        #endregion
    }
}
