/*
 * Starts the agent from the services registered in TinyIoC: it logs the agent's metadata and
 * physical adapters, resets DNS, can log one full audit, and can load the assigned monitors from a
 * JSON file. Each monitor gets a one-shot timer that Run re-arms only after its execution ends, so
 * two runs of one monitor do not overlap. The Scheduled list is shared by StartMonitors, the timer
 * callbacks and Stop, and all of them touch it under its lock. Stop disposes every timer and
 * monitor, then ends the process.
 */
namespace AlveNix.Cag.Core.Agent
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using AlveNix.Cag.Core.Serialization;
    using AlveNix.Cag.Core.Util;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using NLog;
    using TinyIoC;

    /// <summary>
    /// Runs the agent on the services that the platform has registered in TinyIoC. What it would
    /// send to the management server, its identity, the audit and the alerts, it logs.
    /// </summary>
    public static class AgentEngine
    {
        /// <summary>
        /// The monitors the management server assigns, kept in CommonAppDataFolder.
        /// </summary>
        public const string MonitorsFileName = "monitors.json";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The monitors that are running. Run re-arms a timer only while its entry is still in this
        /// list, so clearing the list stops all rescheduling.
        /// </summary>
        private static readonly List<ScheduledMonitor> Scheduled = new List<ScheduledMonitor>();

        public static void Start(bool runStartupAudit, bool startMonitors)
        {
            var container = TinyIoCContainer.Current;
            // The core supplies this executor itself; every other service here comes from the
            // platform's registrations.
            container.Register<IProcessExecutor, ProcessExecutor>();

            var metadata = container.Resolve<IAgentMetadataProvider>();
            Logger.Info("Agent {0} {1}", metadata.Product, metadata.Version);
            // Only adapters whose MAC address the platform's filter lists are logged, so virtual
            // adapters are left out.
            foreach (var adapter in container.Resolve<BaseNicFilter>().FilterPhysical(NetworkInterface.GetAllNetworkInterfaces()))
            {
                Logger.Info("Physical network adapter {0}: {1}", adapter.Name, StringUtil.FormatMACAddress(adapter.GetPhysicalAddress().ToString()));
            }

            // Done before the audit and monitors, so the DNS changes made on the device already
            // apply in this process when they run.
            container.Resolve<ISocketSetup>().ResetDns();

            if (runStartupAudit)
            {
                RunAudit(container.Resolve<IAudit>(), container.Resolve<IDeviceInfo>());
            }

            if (startMonitors)
            {
                StartMonitors(container, Path.Combine(Settings.Default.CommonAppDataFolder, MonitorsFileName));
            }
        }

        /// <summary>
        /// Ends the monitors and the process, with exit code 0.
        /// </summary>
        public static void Stop()
        {
            // Clearing under the lock means that a Run finishing later finds its entry gone and
            // leaves the disposed timer alone.
            lock (Scheduled)
            {
                foreach (var scheduled in Scheduled)
                {
                    scheduled.Timer.Dispose();
                    scheduled.Monitor.Dispose();
                }

                Scheduled.Clear();
            }

            // Flushed before Environment.Exit, so buffered log entries are written before the
            // process ends.
            LogManager.Flush();
            Environment.Exit(0);
        }

        private static void RunAudit(IAudit audit, IDeviceInfo deviceInfo)
        {
            audit.Init();
            // Init runs once, then every AuditFieldId value is queried in declaration order, each
            // into a fresh AuditValues.
            foreach (AuditFieldId field in Enum.GetValues(typeof(AuditFieldId)))
            {
                var values = new AuditValues(field);
                audit.AddInstances(values);
                foreach (var item in values.Instances)
                {
                    Logger.Info("Audit {0}: {1} = {2}", field, item.InstanceName, item.Value);
                }
            }

            foreach (var slot in audit.GetMemoryInformation())
            {
                Logger.Info("Audit {0} {1}: {2}", slot.cls, slot.instance, slot.value);
            }

            // LastRebootTime is a point in time, written in the sortable "s" pattern, while
            // deviceInfo.LastReboot is the time elapsed since the device started.
            Logger.Info("Audit last reboot {0:s}, up for {1}, reboot required: {2}", audit.LastRebootTime(), deviceInfo.LastReboot, audit.IsRebootNeeded());
        }

        /// <summary>
        /// Each entry of the file names a monitor by its registration name, its interval and its
        /// MonitorData: an object for a resource monitor (with ProcessName for a process), an
        /// array of AuditFieldId names for the custom fields monitor.
        /// </summary>
        private static void StartMonitors(TinyIoCContainer container, string path)
        {
            // A missing file means that nothing is assigned, not that something failed.
            if (!File.Exists(path))
            {
                Logger.Info("No monitors are assigned: {0} does not exist", path);
                return;
            }

            // JSON that does not parse throws out of StartMonitors and Start.
            foreach (var assignment in JsonConvert.DeserializeObject<MonitorAssignment[]>(File.ReadAllText(path), SerializationOption.Default))
            {
                var data = assignment.MonitorData;
                // The shape chooses the settings type: a JSON array becomes AuditFieldId[] for the
                // custom fields monitor, an object with ProcessName becomes
                // ProcessResourceMonitorData, and any other object becomes ResourceMonitorData.
                var monitorData = data is JArray ? data.ToObject<AuditFieldId[]>()
                    : data["ProcessName"] != null ? data.ToObject<ProcessResourceMonitorData>()
                    : (object)data.ToObject<ResourceMonitorData>();

                // The entry's Monitor string is the name the monitor is registered under in the
                // container.
                var monitor = container.Resolve<IMonitor>(assignment.Monitor);
                monitor.Initialize(new Hashtable { { "MonitorData", monitorData } });
                Logger.Info("Monitor {0} runs every {1} s", assignment.Monitor, assignment.IntervalSeconds);

                // IntervalSeconds 300 gives a 5-minute gap between the end of one run and the
                // start of the next.
                var scheduled = new ScheduledMonitor { Monitor = monitor, Interval = TimeSpan.FromSeconds(assignment.IntervalSeconds) };
                lock (Scheduled)
                {
                    Scheduled.Add(scheduled);
                    // A due time of zero starts the first run at once on a pool thread, and the
                    // infinite period makes it fire once. The timer is created inside the lock, so
                    // Timer is set before that first run can reach its own lock to re-arm it.
                    scheduled.Timer = new Timer(Run, scheduled, TimeSpan.Zero, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Executes the monitor, logs the alerts it queued since the last run and schedules the
        /// next run, unless the monitor answers Disabled or the engine has stopped.
        /// </summary>
        private static void Run(object state)
        {
            var scheduled = (ScheduledMonitor)state;
            try
            {
                var schedule = scheduled.Monitor.Execute();
                // A snapshot of the queue, compared with the one taken on the previous run.
                var alerts = scheduled.Monitor.Alerts.Cast<object>().ToList();
                // Except compares with Equals, which ResourceMonitorAlert does not override, so an
                // alert object is logged only once while it stays queued. Example: the last run
                // saw A and B, now the queue holds A, B and C, so only C is logged.
                foreach (var alert in alerts.Except(scheduled.LoggedAlerts))
                {
                    Logger.Warn("{0}", alert);
                }

                scheduled.LoggedAlerts = alerts;
                // A Disabled monitor is not re-armed; its entry stays in Scheduled until Stop
                // disposes it.
                if (schedule == MonitorSchedule.Disabled)
                {
                    Logger.Info("Monitor {0} is disabled", scheduled.Monitor);
                    return;
                }
            }
            catch (Exception e)
            {
                // A run that throws is logged and still re-armed below.
                Logger.Error(e, "Monitor {0} failed", scheduled.Monitor);
            }

            lock (Scheduled)
            {
                if (Scheduled.Contains(scheduled))
                {
                    // The next run comes Interval after this one ended, not after it began.
                    scheduled.Timer.Change(scheduled.Interval, Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// One entry of monitors.json.
        /// </summary>
        private sealed class MonitorAssignment
        {
            public string Monitor { get; set; }

            public int IntervalSeconds { get; set; }

            public JToken MonitorData { get; set; }
        }

        /// <summary>
        /// The state of one running monitor, passed as the timer's state to each Run.
        /// </summary>
        private sealed class ScheduledMonitor
        {
            public IMonitor Monitor;
            public TimeSpan Interval;
            public Timer Timer;
            /// <summary>
            /// The alerts already logged, as they were at the end of the last run.
            /// </summary>
            public List<object> LoggedAlerts = new List<object>();
        }
    }
}
