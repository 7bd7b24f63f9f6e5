/*
 * Keeps a static list of this computer's IPv4 addresses and answers whether a given address is one
 * of them. GetLocalIps must run first; until then both checks return false.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using AlredorBasics;
using System.Net.Sockets;

namespace GuideMaster.Remote
{
    public static class LocalIps
    {
        public static List<string> LocalIpAdresses { get; private set; }

        public static bool IsExternalIpAddress(string ip)
        {
            // Before GetLocalIps the list is null, so no address counts as external either.
            return LocalIpAdresses != null && !IsLocalIpAddress(ip);
        }

        public static bool IsLocalIpAddress(string ip)
        {
            // The match is exact string equality with the stored address text.
            return LocalIpAdresses != null && LocalIpAdresses.Contains(ip);
        }

        public static void GetLocalIps()
        {
            // Each call replaces the earlier list instead of adding to it.
            LocalIpAdresses = new List<string>();
            NetworkInterfaceType type;

            foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
            {
                UnicastIPAddressInformationCollection uniCast = item.GetIPProperties().UnicastAddresses;
 
                if (item.OperationalStatus == OperationalStatus.Up)
                {
                    type = item.NetworkInterfaceType;
                    if ((type == NetworkInterfaceType.Ethernet || type == NetworkInterfaceType.Wireless80211))
                    {
                        foreach (UnicastIPAddressInformation item2 in uniCast)
                        {
                            // Skips link-local 169.254 addresses by their first seven characters
                            // and keeps IPv4 addresses only, from up Ethernet or Wi-Fi interfaces.
                            if (item2.Address.ToString().Left(7) != "169.254" && item2.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                string txt = item2.Address.ToString();
                                LocalIpAdresses.Add(txt);
                            }
                        }
                    }
                }
            }
            MyDebug.MyDbg.WriteLine("local IPs: " + string.Join(", ", LocalIpAdresses));
        }
    }
}
