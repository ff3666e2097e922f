/*
 * Wraps a few Windows network and disk calls. It reads free and total space for a UNC or local
 * path, falling back to .NET drive information when the native call fails. It looks up this host's
 * first IPv4 address and the first adapter's MAC address, and sets the machine's DNS host name. It
 * also asks SendARP for the MAC address behind a given IPv4 address.
 */
using System.Net;
using System;

namespace ValriRen.Utilities
{
    public class Networking
    {
        /// <summary>
        /// The members rely on their implicit values 0 to 7 in this order, because the enum is
        /// passed to SetComputerNameEx as its integer value.
        /// </summary>
        private enum COMPUTER_NAME_FORMAT
        {
            ComputerNameNetBIOS,
            ComputerNameDnsHostname,
            ComputerNameDnsDomain,
            ComputerNameDnsFullyQualified,
            ComputerNamePhysicalNetBIOS,
            ComputerNamePhysicalDnsHostname,
            ComputerNamePhysicalDnsDomain,
            ComputerNamePhysicalDnsFullyQualified
        }
        /// <summary>
        /// GetDiskFreeSpaceEx returns a nonzero value on success; where it is missing or fails, the
        /// drive that holds the path gives the figures. When both fail, all three outputs stay 0.
        /// </summary>
        public bool GetUNCFreeSpace(string uncpath, ref long bytes_free, ref long total_bytes, ref long total_bytes_free)
        {
            bool Result = false;
            bytes_free = total_bytes = total_bytes_free = 0;

            // A null or empty path skips both lookups and returns false.
            if (!string.IsNullOrEmpty(uncpath))
            {
                try
                {
                    int retval = GetDiskFreeSpaceEx(uncpath, ref bytes_free, ref total_bytes, ref total_bytes_free);
                    if (retval != 0)
                        Result = true;
                }
                catch (Exception)
                { }
                if (!Result)
                    Result = _GetDriveFreeSpace(uncpath, ref bytes_free, ref total_bytes, ref total_bytes_free);
            }
            return Result;
        }

        /// <summary>
        /// Reads the free and total space of the mounted drive whose root is the longest prefix of the full path.
        /// </summary>
        private bool _GetDriveFreeSpace(string path, ref long bytes_free, ref long total_bytes, ref long total_bytes_free)
        {
            try
            {
                // GetFullPath resolves a relative path against the current directory before drive
                // roots are matched.
                string full_path = System.IO.Path.GetFullPath(path);
                System.IO.DriveInfo drive = null;
                foreach (System.IO.DriveInfo candidate in System.IO.DriveInfo.GetDrives())
                {
                    string root = candidate.RootDirectory.FullName;
                    // For "D:\mnt\data\file", with ready drives rooted at "D:\" and
                    // "D:\mnt\data\", the longer root wins. Matching ignores case, and drives that
                    // are not ready are skipped.
                    if (full_path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (drive == null || root.Length > drive.RootDirectory.FullName.Length) && candidate.IsReady)
                        drive = candidate;
                }
                if (drive == null)
                    return false;

                // AvailableFreeSpace counts the space available to the current user, which can be
                // less than TotalFreeSpace when quotas apply.
                bytes_free = drive.AvailableFreeSpace;
                total_bytes = drive.TotalSize;
                total_bytes_free = drive.TotalFreeSpace;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [System.Runtime.InteropServices.DllImport("kernel32")]
        public static extern int GetDiskFreeSpaceEx(string lpDirectoryName, ref long lpFreeBytesAvailable, ref long lpTotalNumberOfBytes, ref long lpTotalNumberOfFreeBytes);
        
        /// <summary>
        /// Returns the IP Address if found. Otherwise returns 
        /// back the address 0.0.0.0.
        /// </summary>
        /// <returns></returns>
        public string GetIPAddress()
        {
            System.Net.IPAddress ipv4 = new System.Net.IPAddress(new byte[4]);
            System.Net.IPAddress[] all_ip = System.Net.Dns.GetHostAddresses(GetComputerName());
            for (int x = 0; x < all_ip.Length; x++)
            {
                // The first InterNetwork address with four bytes, in the order DNS returns them,
                // is kept. Later addresses and IPv6 addresses are ignored.
                if (all_ip[x].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    if (all_ip[x].GetAddressBytes().Length == 4)
                    {
                        ipv4 = all_ip[x];
                        break;
                    }
                }
            }

            return ipv4.ToString();
        }

        /// <summary>
        /// Runs the same lookup as GetIPAddress and returns one address as text.
        /// </summary>
        public string GetIPAddresses()
        {   
            System.Net.IPAddress ipv4 = new System.Net.IPAddress(new byte[4]);
            System.Net.IPAddress[] all_ip = System.Net.Dns.GetHostAddresses(GetComputerName());
            for (int x = 0; x < all_ip.Length; x++)
            {
                if (all_ip[x].AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    if (all_ip[x].GetAddressBytes().Length == 4)
                    {
                        ipv4 = all_ip[x];
                        break;
                    }
                }
            }

            return ipv4.ToString();
        }

        private string GetComputerName()
        {
            string current_name;

            // The local host name, which Dns.GetHostAddresses then resolves.
            current_name = System.Net.Dns.GetHostName();

            return current_name;
        }

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern bool SetComputerNameEx(COMPUTER_NAME_FORMAT NameType, string lpBuffer);

        /// <summary>
        /// Sets the computer name with the given argument.
        /// Returns true if the operation is successful, false if not successful.
        /// </summary>
        /// <param name="computer_name"></param>
        /// <returns></returns>
        public bool SetComputerName(string computer_name)
        {
            bool bRet = false;

            // A null, empty or whitespace-only name returns false without calling Windows.
            if (!string.IsNullOrWhiteSpace(computer_name))
            {
                // The physical DNS host name format changes the name stored for this machine
                // rather than only the current session's name.
                bRet = SetComputerNameEx(COMPUTER_NAME_FORMAT.ComputerNamePhysicalDnsHostname, computer_name);
            }
            
            return bRet;
        }

        public string GetMACAddress()
        {
            // Returns empty text when there is no adapter. Otherwise it gives the first adapter as
            // listed, written as hex digits with no separators.
            string mac_address = string.Empty;
            System.Net.NetworkInformation.NetworkInterface[] all_adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            if (all_adapters.Length > 0)
                mac_address = all_adapters[0].GetPhysicalAddress().ToString();

            return mac_address;
        }

        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref int PhyAddrLen);

        public static System.Net.NetworkInformation.PhysicalAddress GetMacAddress(IPAddress ipAddress)
        {
            // The buffer length goes in as 6, and SendARP writes back how many bytes it filled.
            int iLen = 6;
            byte[] btMacAddr = new byte[6];
            //Get the remote's MAC address by using SendARP
            if (SendARP(BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0), 0, btMacAddr, ref iLen) != 0)
                return System.Net.NetworkInformation.PhysicalAddress.None;
            // A zero result from SendARP means success. The four IPv4 bytes were passed as one int
            // read in memory order, which keeps them in network order.
            return new System.Net.NetworkInformation.PhysicalAddress(btMacAddr);
        }
    }
}
