/*
 * Reads the device's ARP table as pairs of IP and MAC address; NetworkBase is given one.
 */
namespace AlveNix.Cag.Core.Agent.Networking
{
    using System.Collections.Generic;
    using System.Net;

    public interface IArpTable
    {
        IList<ArpEntry> GetEntries();
    }

    public class ArpEntry
    {
        public IPAddress Address { get; set; }

        public string MacAddress { get; set; }
    }
}
