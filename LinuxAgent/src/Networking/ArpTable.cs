namespace LinuxAgent.Networking
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using AlveNix.Cag.Core.Agent.Networking;

    public class ArpTable : IArpTable
    {
        public IList<ArpEntry> GetEntries()
        {
            // /proc/net/arp: a header line, then "IP address  HW type  Flags  HW address  Mask  Device".
            return ProcFS.ProcFSReader.ReadProcFileLines("/proc/net/arp").Skip(1)
                .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Select(c => new ArpEntry { Address = IPAddress.Parse(c[0]), MacAddress = c[3] })
                .ToList();
        }
    }
}
