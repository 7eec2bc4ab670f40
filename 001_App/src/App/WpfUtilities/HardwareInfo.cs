using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Resources;

namespace App.WpfUtilities
{
    /// <summary>
    /// MAC addresses of this computer's network adapters (loopback excluded), as hexadecimal strings.
    /// </summary>
    public static class HardwareInfo
    {
        public static List<string> GetLocalMac()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(mac => mac.Length > 0)
                .Distinct()
                .ToList();
        }
    }

    /// <summary>
    /// The ids a device licence request sends: user, domain, IPv4 address, operating system and the
    /// MAC addresses (joined as LicenseChecker sends them).
    /// </summary>
    public static class SystemIdentifier
    {
        public static List<string> GetAllIds()
        {
            var ipv4 = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return new List<string>
            {
                Environment.UserName,
                Environment.UserDomainName,
                ipv4?.ToString() ?? StringTable.Lookup106(),
                Environment.OSVersion.ToString(),
                string.Join(StringTable.Lookup002(), HardwareInfo.GetLocalMac())
            };
        }
    }
}
