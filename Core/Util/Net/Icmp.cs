/*
 * Checks that a host answers a ping, throwing with the reply status when it does not.
 */
namespace AlveNix.Cag.Core.Util.Net
{
    using System;
    using System.Net;
    using System.Net.NetworkInformation;

    public static class Icmp
    {
        /// <summary>
        /// The longest wait for a reply: 2000 ms, or 2 seconds.
        /// </summary>
        private const int TimeoutMilliseconds = 2000;

        /// <summary>
        /// Throws when the address does not answer a ping.
        /// </summary>
        public static void CheckPingEnabled(IPAddress address)
        {
            using (var ping = new Ping())
            {
                // The call blocks; no reply in time gives status TimedOut, and that throws.
                var reply = ping.Send(address, TimeoutMilliseconds);
                if (reply.Status != IPStatus.Success)
                {
                    throw new ApplicationException(string.Format("{0} does not answer a ping: {1}", address, reply.Status));
                }
            }
        }
    }
}
