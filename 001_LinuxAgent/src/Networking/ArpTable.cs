namespace LinuxAgent.Networking
{
    using System.Collections.Generic;
    using AlveNix.Cag.Core.Agent.Networking;

    public class ArpTable : IArpTable
    {
        public IList<ArpEntry> GetEntries()
        {
            // The ARP table is always empty, so LinuxNetwork.GetMacAddress never finds a MAC here.
            return new List<ArpEntry>();
        }
    }
}
