/*
 * Picks the machine's local IPv4 address by scanning network interfaces in the order the OS
 * reports them and returning the first match, or an empty string when none qualifies, so callers
 * must handle that empty result.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace veltelix
{
    public class NetWorkHelper
    {
        public static string GetAddressIP()
        {
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface eNetworkInterface in fNetworkInterfaces)
            {
                // An interface is skipped if it is not Up or its lowercased description contains
                // any of the listed substrings.
                if (!eNetworkInterface.Description.ToLower().Contains("vmware") && 
                   !eNetworkInterface.Description.ToLower().Contains("ppoe") &&
                    !eNetworkInterface.Description.ToLower().Contains("bthpan") &&
                    !eNetworkInterface.Description.ToLower().Contains("tapvpn") && 
                    !eNetworkInterface.Description.ToLower().Contains("ndisip") &&
                    !eNetworkInterface.Description.ToLower().Contains("sinforvnic") && 
                    eNetworkInterface.OperationalStatus == OperationalStatus.Up)
                {
                    UnicastIPAddressInformationCollection fUnicastIPAddressInformationCollection = eNetworkInterface.GetIPProperties().UnicastAddresses;
                    foreach (UnicastIPAddressInformation eUnicastIPAddressInformation in fUnicastIPAddressInformationCollection)
                    {
                        // Only IPv4 addresses count; IPv6 entries on the same interface are passed
                        // over.
                        if (eUnicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            string address = eUnicastIPAddressInformation.Address.ToString();
                            if (address != "127.0.0.1") {
                                return address;
                            }
                        }
                    }
                }
            }

            return "";
        }
    }
}
