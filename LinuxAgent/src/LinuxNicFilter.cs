/*
 * Collects the hardware addresses of the non-virtual network interfaces under /sys/class/net for
 * the inherited NIC filter. Each entry there is a symbolic link. The link's target path decides
 * whether the interface is virtual, and the interface's address file supplies the MAC bytes.
 */
namespace LinuxAgent
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using Mono.Unix;

    public class LinuxNicFilter : BaseNicFilter
    {
        protected override byte[][] PhysicalAddresses()
        {
            var filelist = Directory.EnumerateFileSystemEntries("/sys/class/net"); // get all adapters
            var bytelist = new List<byte[]>();

            foreach (var symlink in filelist.Select(f => new UnixSymbolicLinkInfo(f))) // get symbolic links for each adapter
            {
                var contents = symlink.ContentsPath.ToLowerInvariant();

                // Virtual interfaces, such as loopback, link into a device path containing
                // "virtual" and are skipped.
                if (contents.Contains("virtual"))
                {
                    Logger.Info("Ignoring {deviceName} linked to {symbolicLink} because it is virtual", symlink.FullName, contents);
                    continue;
                }

                Logger.Info("Found device {deviceName} linked to {symbolicLink}", symlink.FullName, contents);

                var macpath = Path.Combine(symlink.FullName, "address");

                if (File.Exists(macpath))
                {
                    // The address file holds text such as "00:1a:2b:3c:4d:5e\n". Uppercasing,
                    // trimming and dropping colons gives "001A2B3C4D5E", which
                    // PhysicalAddress.Parse turns into six bytes.
                    var mac = File.ReadAllText(macpath).ToUpper().TrimEnd().Replace(":", string.Empty);
                    bytelist.Add(PhysicalAddress.Parse(mac).GetAddressBytes());
                    Logger.Info("Read MAC from {addressPath}", macpath);
                }
                else
                {
                    Logger.Info("Ignoring {deviceName} because {addressPath} could not be found", symlink.FullName, macpath);
                }
            }

            return bytelist.ToArray();
        }
    }
}
