/*
 * Registers the Linux implementations of the agent's extension points in the current TinyIoC
 * container. Register has to run before anything resolves these services; CPUUsageMonitor, for
 * instance, resolves IProcess lazily and gets ProcessSupport from this registration.
 */
namespace LinuxAgent
{
    using System;
    using AlveNix.Cag.Core.Agent;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using AlveNix.Cag.Core.Agent.Networking;
    using LinuxAgent.Monitoring;
    using LinuxAgent.Networking;
    using TinyIoC;

    public class Registrations
    {
        public static void Register()
        {
            TinyIoCContainer.Current.Register<IAudit, Audit>();
            TinyIoCContainer.Current.Register<IDeviceInfo, DeviceInfo>();
            TinyIoCContainer.Current.Register<IDeviceShutdown, DeviceShutdown>();
            TinyIoCContainer.Current.Register<IExecuteFilePermision, ExecuteFilePermission>();
            TinyIoCContainer.Current.Register<IAgentMetadataProvider, AgentMetadataProvider>();
            TinyIoCContainer.Current.Register<IProcess, ProcessSupport>();
            TinyIoCContainer.Current.Register<BaseNicFilter, LinuxNicFilter>();

            TinyIoCContainer.Current.Register<IFileTransferFileNameValidator, FileTransferNameValidator>();
            TinyIoCContainer.Current.Register<ISocketSetup, LinuxSocketSetup>();

            // The Func factory gives a new CPUUsageMonitor on each call.
            TinyIoCContainer.Current.Register<Func<IMonitor>>(() => new CPUUsageMonitor());
            // The string names are lookup keys for these monitor registrations. The
            // CPUUsageMonitor one is multi-instance, so each resolve gives a new object.
            TinyIoCContainer.Current.Register<IMonitor, CPUUsageMonitor>("708CF386-1A05-4E0D-9E90-FE947C712CB7").AsMultiInstance();
            // Unlike the CPU monitor registration, this one lacks AsMultiInstance, so it keeps the
            // container's default lifetime.
            TinyIoCContainer.Current.Register<IMonitor, Monitoring.CustomFieldsMonitor>("23A80F22-1E76-2F4A-5E3F-FE1AE88DDCC8");

            // LinuxNetwork takes an IArpTable in its constructor, which the container fills from
            // this ArpTable registration when INetwork is resolved.
            TinyIoCContainer.Current.Register<IArpTable, ArpTable>();
            TinyIoCContainer.Current.Register<INetwork, LinuxNetwork>();
        }
    }
}
