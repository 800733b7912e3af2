/*
 * Reports fixed device facts for Linux: it always claims a server OS, always answers false to
 * KBInstalled and USBMassStoragePluggedIn, and reads the time since boot from /proc/uptime.
 */
namespace LinuxAgent
{
    using System;
    using System.Globalization;
    using System.IO;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;

    public class DeviceInfo : IDeviceInfo
    {
        const string uptimepath = "/proc/uptime";

        public bool IsServerOS
        {
            get { return true; }
        }

        public TimeSpan LastReboot
        {
            get
            {
                try
                {
                    int sec;
                    // The first field of /proc/uptime is seconds since boot, and only its whole
                    // part is parsed, so "12345.67 54321.00" gives 12345 seconds; any read or
                    // parse failure yields TimeSpan.Zero.
                    return int.TryParse(File.ReadAllText(uptimepath).Split(' ')[0].Split('.')[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out sec) ?
                        TimeSpan.FromSeconds(sec) : TimeSpan.Zero;
                }
                catch
                {
                    return TimeSpan.Zero;
                }
            }
        }

        public bool KBInstalled(string kb)
        {
            return false;
        }

        public bool USBMassStoragePluggedIn()
        {
            return false;
        }
    }
}
