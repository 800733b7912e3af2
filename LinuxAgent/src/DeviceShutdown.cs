/*
 * Carries out device power actions by running /sbin/shutdown with halt or reboot arguments through
 * the container's process executor, returning true when the command does not report failure and
 * false on failure or exception. CanLogoffDevice reports false, and LogoffDevice returns true
 * without running anything.
 */
namespace LinuxAgent
{
    using System;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using AlveNix.Cag.Core.Util;
    using NLog;
    using TinyIoC;

    public class DeviceShutdown : IDeviceShutdown
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public const string ShutdownPath = "/sbin/shutdown";
        public const string ShutdownArgs = "-h now";
        public const string RebootArgs = "-r now";

        public DeviceShutdown()
        {
        }

        public bool CanShutdownDevice => true;

        public bool CanRestartDevice => true;

        public bool CanLogoffDevice => false;

        /// <summary>
        /// The option argument is not read. The executor is resolved outside the try, so a resolve
        /// failure propagates instead of returning false.
        /// </summary>
        public bool ShutdownDevice(ShutdownOption option)
        {
            var executor = TinyIoCContainer.Current.Resolve<IProcessExecutor>();
            var pi = new ProcessInfo(ShutdownPath, ShutdownArgs);

            try
            {
                // Returns true only when the command succeeds.
                return !executor.Execute(pi).Failed;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error shutting down");
                return false;
            }
        }

        /// <summary>
        /// Same flow as ShutdownDevice with "-r now"; the option argument is not read.
        /// </summary>
        public bool RestartDevice(ShutdownOption option)
        {
            var executor = TinyIoCContainer.Current.Resolve<IProcessExecutor>();
            var pi = new ProcessInfo(ShutdownPath, RebootArgs);

            try
            {
                return !executor.Execute(pi).Failed;
            }
            catch (Exception e)
            {
                Logger.Warn(e, "Error rebooting");
                return false;
            }
        }

        public bool LogoffDevice(ShutdownOption option)
        {
            return true;
        }
    }
}
