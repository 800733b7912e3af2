/*
 * Tests that resolve each Linux agent service from the shared container through Agent.Resolve and
 * check its answers against what the same machine reports directly. The machine's answers come
 * from /proc, /etc/os-release, /sys, NetworkInterface and live processes. A few tests use
 * Agent.WithCommands instead, which swaps in an executor serving crafted command output. The tests
 * depend on the machine they run on: a dpkg-based distribution, no dmidecode, at least one
 * physical network adapter and a default route whose gateway is in the neighbour table. Swapping
 * the executor and the logging configuration changes static state, which is why the assembly turns
 * off test parallelization.
 */
namespace UnitTests
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using AlveNix.Cag.Core.Agent;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using AlveNix.Cag.Core.Agent.Networking;
    using AlveNix.Cag.Core.Util;
    using LinuxAgent;
    using LinuxAgent.Debian;
    using LinuxAgent.GenericLinux;
    using LinuxAgent.RedHat;
    using LinuxAgent.Slackware;
    using Mono.Unix;
    using Xunit;

    /// <summary>
    /// One test a job of the Linux agent, through the services that Registrations registers.
    /// </summary>
    public class AgentJobsTests
    {
        /// <summary>
        /// Passed as the registration name to Agent.Resolve; it is internal so that RulesTests can
        /// resolve the same monitor.
        /// </summary>
        internal const string CpuMonitor = "708CF386-1A05-4E0D-9E90-FE947C712CB7";
        private const string CustomFieldsMonitor = "23A80F22-1E76-2F4A-5E3F-FE1AE88DDCC8";

        [Fact]
        public void AuditReportsTheDevice()
        {
            var audit = Agent.Resolve<IAudit>();
            audit.Init();

            Assert.Equal(Environment.MachineName, audit.Get(AuditFieldId.ComputerName).Single().Value);
            Assert.Equal(Environment.UserName, audit.Get(AuditFieldId.CurrentActiveUser).Single().Value);
            Assert.Equal(LinuxDistribution.CurrentDistribution.Release, audit.Get(AuditFieldId.OSVersion).Single().Value);
            // The first line of /proc/meminfo reads "MemTotal: <n> kB". Splitting on spaces and
            // reversing puts "kB" first, so Skip(1) yields the kibibyte count. Multiplying by 1024
            // gives bytes, for example 16384 becomes 16777216.
            var memTotal = File.ReadLines("/proc/meminfo").First().Split(' ').Reverse().Skip(1).First();
            Assert.Equal((ulong.Parse(memTotal) * 1024).ToString(), audit.Get(AuditFieldId.Memory).Single().Value);
            // Expects a DriveType entry for the root filesystem, in the "<type> mounted on
            // <mount>" form that RulesTests also checks.
            Assert.Contains(audit.Get(AuditFieldId.DriveType), d => d.Value.EndsWith(" mounted on /"));
            Assert.Contains(audit.Get(AuditFieldId.IPAddress), a => a.Value == "127.0.0.1");
            Assert.Contains(audit.Get(AuditFieldId.AddRemoveProgramsList), p => p.InstanceName == "dpkg");
            // Without dmidecode, as on this machine, the device type falls back to a server chassis.
            Assert.False(Audit.Dmidecodeinstalled());
            Assert.Equal("56", audit.Get(AuditFieldId.DeviceType).Single().Value);
        }

        [Fact]
        public void MemorySlotsNeedDmidecode()
        {
            Assert.Empty(Agent.Resolve<IAudit>().GetMemoryInformation());
        }

        [Fact]
        public void LastRebootComesFromBtime()
        {
            var audit = Agent.Resolve<IAudit>();
            // The btime line of /proc/stat holds the boot time in seconds since the Unix epoch.
            // Substring(6) drops the "btime " prefix, and the audit is expected to report that
            // moment in local time.
            var btime = long.Parse(File.ReadLines("/proc/stat").First(l => l.StartsWith("btime ")).Substring(6));

            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(btime).LocalDateTime, audit.LastRebootTime());
            // The reboot flag must simply mirror whether that file exists.
            Assert.Equal(File.Exists("/var/run/reboot-required"), audit.IsRebootNeeded());
        }

        [Fact]
        public void DistributionIsDetected()
        {
            var distro = LinuxDistribution.CurrentDistribution;
            // Each line of os-release is KEY=value, and the surrounding quotes are trimmed from
            // the value.
            var osRelease = File.ReadAllLines("/etc/os-release").ToDictionary(l => l.Split('=')[0], l => l.Split('=')[1].Trim('"'));

            Assert.Equal("Linux", distro.Name);
            Assert.Equal(osRelease["PRETTY_NAME"], distro.Release);
            Assert.Equal(File.ReadAllText("/proc/sys/kernel/osrelease").Trim(), distro.KernelVersion);
            Assert.Equal(Environment.Is64BitOperatingSystem, distro.Is64Bit);
            // Only holds on a dpkg-based distribution, where the Debian enumerator is chosen.
            Assert.IsType<DebianSoftwareEnumerator>(distro.SoftwareEnumerator);
            var packages = distro.SoftwareEnumerator.GetSoftware();
            Assert.Contains(packages, p => p.name == "mono-runtime");
            // The fallback reads the same dpkg database; without rpm or /var/log/packages the
            // other enumerators list nothing or fail.
            Assert.Equal(packages.Select(p => p.name), new GenericLinuxSoftwareEnumerator().GetSoftware().Select(p => p.name));
            Assert.Empty(new RedHatSoftwareEnumerator().GetSoftware());
            Assert.Throws<DirectoryNotFoundException>(() => new SlackwareSoftwareEnumerator().GetSoftware());
        }

        [Fact]
        public void DeviceInfoGivesTimeSinceBoot()
        {
            var deviceInfo = Agent.Resolve<IDeviceInfo>();
            // The first field of /proc/uptime is seconds since boot with a decimal point, hence
            // the invariant culture.
            var uptime = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);

            // Two seconds either way absorbs the time between reading /proc/uptime and the
            // service's own read.
            Assert.InRange(deviceInfo.LastReboot.TotalSeconds, uptime - 2, uptime + 2);
            Assert.True(deviceInfo.IsServerOS);
            Assert.False(deviceInfo.KBInstalled("KB123456"));
            Assert.False(deviceInfo.USBMassStoragePluggedIn());
        }

        [Fact]
        public void ShutdownAndRestartRunShutdown()
        {
            var shutdown = Agent.Resolve<IDeviceShutdown>();
            bool shut = false, restarted = false;

            // Both shutdown commands get empty output with exit code 0. Any other command would
            // get exit code 1 from the crafted executor.
            var commands = Agent.WithCommands(new System.Collections.Generic.Dictionary<string, string> { { "/sbin/shutdown -h now", string.Empty }, { "/sbin/shutdown -r now", string.Empty } }, () =>
            {
                shut = shutdown.ShutdownDevice(ShutdownOption.Normal);
                restarted = shutdown.RestartDevice(ShutdownOption.Force);
            });

            Assert.True(shut && restarted);
            // Commands are recorded in the order they run: Normal is expected to map to -h, halt,
            // and Force to -r, reboot.
            Assert.Equal(new[] { "/sbin/shutdown -h now", "/sbin/shutdown -r now" }, commands);
            Assert.False(shutdown.CanLogoffDevice);
            Assert.True(shutdown.LogoffDevice(ShutdownOption.Normal));
        }

        [Fact]
        public void FileBecomesExecutable()
        {
            // GetTempFileName creates an empty file; the finally block removes it even when the
            // assertion fails.
            var path = Path.GetTempFileName();
            try
            {
                Agent.Resolve<IExecuteFilePermision>().Execute(path);

                Assert.True(new UnixFileInfo(path).FileAccessPermissions.HasFlag(FileAccessPermissions.UserExecute));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileNamesAreValidatedAndRenamed()
        {
            var validator = Agent.Resolve<IFileTransferFileNameValidator>();

            Assert.True(validator.ValidateFileName("report 2024.txt"));
            // For each of these eight characters, the name must be rejected and the character
            // replaced by an underscore.
            foreach (var c in "<>?*:\"/|")
            {
                Assert.False(validator.ValidateFileName("a" + c + "b"));
                Assert.Equal("a_b", validator.SuggestFileRename("a" + c + "b"));
            }
        }

        [Fact]
        public void OnlyPhysicalAdaptersPassTheFilter()
        {
            var adapters = NetworkInterface.GetAllNetworkInterfaces();

            var physical = Agent.Resolve<BaseNicFilter>().FilterPhysical(adapters).Select(a => a.Name).ToList();

            // Fails on a machine whose only interfaces are virtual ones, such as lo.
            Assert.NotEmpty(physical);
            foreach (var adapter in adapters)
            {
                // Linux lists virtual interfaces such as loopback and bridges under
                // /sys/devices/virtual/net. An adapter must pass the filter exactly when it has no
                // entry there.
                Assert.Equal(!Directory.Exists("/sys/devices/virtual/net/" + adapter.Name), physical.Contains(adapter.Name));
            }
        }

        [Fact]
        public void DnsIsReset()
        {
            Agent.Resolve<ISocketSetup>().ResetDns();

            // Calling res_init again after ResetDns must still return 0, the success value.
            Assert.Equal(0, LinuxSocketSetup.res_init());
        }

        [Fact]
        public void CpuMonitorSamplesSystemAndProcess()
        {
            var system = Agent.Resolve<IMonitor>(CpuMonitor);
            system.Initialize(new Hashtable { { "MonitorData", new ResourceMonitorData { UsageType = "CPU" } } });
            // A second resolve under the same name must give a separate monitor. With this
            // container that holds only if the registration was made with AsMultiInstance;
            // otherwise the cached instance comes back.
            var process = Agent.Resolve<IMonitor>(CpuMonitor);
            process.Initialize(new Hashtable { { "MonitorData", new ProcessResourceMonitorData { ProcessName = Process.GetCurrentProcess().ProcessName } } });

            Assert.NotSame(system, process);
            Assert.Equal(MonitorSchedule.Automatic, system.Execute());
            // The whole-system sample must produce exactly one alert, whose usage is a percentage.
            Assert.InRange(system.Alerts.Cast<PerformanceResourceMonitorAlert>().Single().Usage, 0, 100);
            process.Execute();
            // Spinning for 300 ms between two Execute calls keeps this process on the CPU, so the
            // second sample is expected above 10 percent.
            var busyUntil = DateTime.UtcNow.AddMilliseconds(300);
            while (DateTime.UtcNow < busyUntil)
            {
            }

            process.Execute();
            Assert.True(process.Alerts.Cast<PerformanceResourceMonitorAlert>().Single().Usage > 10);
            system.Dispose();
            // After Dispose the monitor must report itself disabled instead of sampling.
            Assert.Equal(MonitorSchedule.Disabled, system.Execute());
        }

        [Fact]
        public void CustomFieldsMonitorLogsTheFieldsItIsGiven()
        {
            var monitor = Agent.Resolve<IMonitor>(CustomFieldsMonitor);
            monitor.Initialize(new Hashtable { { "MonitorData", new[] { AuditFieldId.ComputerName } } });
            // Capture starts after Initialize, so only lines written by Execute are checked.
            var log = Agent.CaptureLog();

            Assert.Equal(MonitorSchedule.Automatic, monitor.Execute());
            // The machine name is expected twice in the line, as the format repeats argument 0.
            Assert.Contains(string.Format("Custom field ComputerName: {0} = {0}", Environment.MachineName), log.Logs);
        }

        [Fact]
        public void ProcessesAreListed()
        {
            var processes = Agent.Resolve<IProcess>();
            var current = Process.GetCurrentProcess();

            Assert.Contains(processes.GetAllProcesses(), p => p.ProcessId == current.Id && p.ProcessName == current.ProcessName);
            Assert.NotNull(processes.GetCredentialSupport());
            // This implementation is expected to report 0 as the parent and an empty owner,
            // whatever the real values are.
            Assert.Equal(0u, processes.GetParentProcessId(current.Id));
            Assert.Equal(string.Empty, processes.GetOwner(current));

            // Processes that exit one by one while the list is read leave a later one listed.
            var exiting = Enumerable.Range(0, 40).Select(i => Process.Start("sleep", (0.5 + (i * 0.025)).ToString(System.Globalization.CultureInfo.InvariantCulture))).ToList();
            using (var later = Process.Start("sleep", "30"))
            {
                // Each pass re-reads the process list; a process vanishing mid-read must not drop
                // the long-lived one.
                while (!exiting.All(p => p.HasExited))
                {
                    Assert.Contains(processes.GetAllProcesses(), p => p.ProcessId == later.Id);
                }

                // Killed before disposal so the 30-second sleep does not outlive the test.
                later.Kill();
            }
        }

        [Fact]
        public void MacAddressComesFromTheArpTable()
        {
            var network = Agent.Resolve<INetwork>();
            // In /proc/net/route the columns are tab separated: column 1 is the destination, where
            // 00000000 marks the default route, and column 2 is the gateway as little-endian hex.
            // IPAddress(long) takes the low byte as the first octet, so 0101A8C0 becomes
            // 192.168.1.1.
            var gatewayHex = File.ReadLines("/proc/net/route").Skip(1).Select(l => l.Split('\t')).First(c => c[1] == "00000000")[2];
            var gateway = new IPAddress(Convert.ToInt64(gatewayHex, 16));

            var mac = network.GetMacAddress(gateway);

            // "ip neigh show" prints "<ip> dev <if> lladdr <mac> <state>", so the word after
            // lladdr is the MAC. This needs the gateway to be present in the neighbour table.
            var neigh = Agent.Resolve<IProcessExecutor>().Execute(new ProcessInfo("ip", "neigh show " + gateway));
            var words = neigh.StandardOutput.Split(' ').ToList();
            Assert.Equal(words[words.IndexOf("lladdr") + 1], mac);
            // Loopback has no neighbour entry, so null is expected.
            Assert.Null(network.GetMacAddress(IPAddress.Loopback));
            Assert.Empty(network.GetNetworkResources());
            Assert.Null(network.Scan("user", "password", r => { }));
        }

        [Fact]
        public void MetadataIsTheAgentsAssembly()
        {
            var metadata = Agent.Resolve<IAgentMetadataProvider>();

            Assert.Equal("LinuxAgent", metadata.Product);
            // The version must be that of the assembly holding Registrations, not of the test
            // assembly.
            Assert.Equal(typeof(Registrations).Assembly.GetName().Version.ToString(), metadata.Version);
        }
    }
}
