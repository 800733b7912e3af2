namespace AlveNix.Cag.Core.Agent.Networking
{
    using System.Collections.Generic;
    using System.Net;

    public delegate void NetworkResourceFoundEvent(NetworkResource resource);

    /// <summary>
    /// A device or share found on the network.
    /// </summary>
    public class NetworkResource
    {
    }

    public interface INetwork
    {
        /// <summary>
        /// The MAC address of a host on the local network, or null where none is known.
        /// </summary>
        string GetMacAddress(IPAddress ipAddress);

        IEnumerable<NetworkResource> GetNetworkResources();

        NetworkResource Scan(string userName, string password, NetworkResourceFoundEvent callback);
    }

    public abstract class NetworkBase : INetwork
    {
        protected NetworkBase(IArpTable arpTable)
        {
            ArpTable = arpTable;
        }

        protected IArpTable ArpTable { get; }

        public abstract string GetMacAddress(IPAddress ipAddress);

        public abstract IEnumerable<NetworkResource> GetNetworkResources();

        public abstract NetworkResource Scan(string userName, string password, NetworkResourceFoundEvent callback);
    }
}
