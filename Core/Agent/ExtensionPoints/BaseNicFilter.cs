namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using NLog;

    /// <summary>
    /// Tells the device's physical network adapters from its virtual ones.
    /// </summary>
    public abstract class BaseNicFilter
    {
        protected static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The adapters whose address is one that PhysicalAddresses lists.
        /// </summary>
        public IEnumerable<NetworkInterface> FilterPhysical(IEnumerable<NetworkInterface> adapters)
        {
            var physical = PhysicalAddresses();
            return adapters.Where(a => physical.Any(p => p.SequenceEqual(a.GetPhysicalAddress().GetAddressBytes()))).ToList();
        }

        /// <summary>
        /// The addresses of the physical adapters.
        /// </summary>
        protected abstract byte[][] PhysicalAddresses();
    }
}
