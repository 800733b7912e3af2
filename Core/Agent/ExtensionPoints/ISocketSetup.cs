namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    using System.Net.Sockets;

    public interface ISocketSetup
    {
        /// <summary>
        /// Makes DNS changes on the device take effect in this process.
        /// </summary>
        void ResetDns();

        void SetReusePort(Socket socket);
    }
}
