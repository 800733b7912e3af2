/*
 * Shuts down, restarts or logs off the device, each with a Can check and a Normal or Force option.
 */
namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    public enum ShutdownOption
    {
        Normal,
        Force
    }

    public interface IDeviceShutdown
    {
        bool CanShutdownDevice { get; }

        bool CanRestartDevice { get; }

        bool CanLogoffDevice { get; }

        bool ShutdownDevice(ShutdownOption option);

        bool RestartDevice(ShutdownOption option);

        bool LogoffDevice(ShutdownOption option);
    }
}
