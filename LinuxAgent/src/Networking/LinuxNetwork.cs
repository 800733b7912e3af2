/*
 * Answers the agent's network queries on Linux. MAC lookups come from the ARP table passed to the
 * constructor; GetNetworkResources returns an empty list and Scan returns null.
 */
namespace LinuxAgent.Networking
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using AlveNix.Cag.Core.Agent;
    using AlveNix.Cag.Core.Agent.Networking;
    using AlveNix.Cag.Core.Util.Net;

    public class LinuxNetwork : NetworkBase
    {
        public LinuxNetwork(IArpTable arpTable)
            : base(arpTable)
        {
        }

        public override string GetMacAddress(IPAddress ipAddress)
        {
            // test the destination is pingable
            Icmp.CheckPingEnabled(ipAddress);

            // ARP it
            var entries = ArpTable.GetEntries();

            if (entries == null)
            {
                // no MAC addresses available on this platform.
                return null;
            }

            // The first entry whose address equals the target wins. IPAddress.Equals also compares
            // address family, so an IPv4 target never matches an IPv6 entry, and no match gives
            // null.
            var entry = entries.FirstOrDefault(e => ipAddress.Equals(e.Address));

            return entry == null ? null : entry.MacAddress;
        }

        public override IEnumerable<NetworkResource> GetNetworkResources()
        {
            return new List<NetworkResource>();
        }

        public override NetworkResource Scan(string userName, string password, NetworkResourceFoundEvent callback)
        {
            return null;
        }
    }
}
