/*
 * Lets the agent make the C library reload its DNS resolver settings by calling __res_init in
 * libc. Failures, including a missing entry point, are logged at debug level and not rethrown.
 */
namespace LinuxAgent
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using NLog;

    public class LinuxSocketSetup : ISocketSetup
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public void ResetDns()
        {
            try
            {
                Logger.Debug("Resetting Dns");
                res_init();
            }
            catch (Exception e)
            {
                Logger.Debug("Error in LinuxSocketSetup.ResetDns() : {0} at {1}", e.Message, e.StackTrace);
            }
        }

        [DllImport("libc", EntryPoint = "__res_init")]
        public static extern int res_init();

        public void SetReusePort(Socket socket)
        {
        }
    }
}
