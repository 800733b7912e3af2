/*
 * Samples CPU usage on each Execute and turns the result into performance alerts. Without a
 * process name, it compares the summed counters in /proc/stat with the previous sample. With one,
 * it tracks every process whose name contains that text through /proc/<pid>/stat and reports the
 * busiest of them. The percentage feeds a failure counter that decides when a new alert replaces
 * the queued one and when an old alert is auto-resolved. Initialize must run before Execute
 * because sampling reads MonitorData, and state carried between calls makes each result depend on
 * the previous one.
 */
namespace LinuxAgent.Monitoring
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using AlveNix.Cag.Core.Agent;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using Mono.Unix.Native;
    using NLog;

    public class CPUUsageMonitor : Monitor<ResourceMonitorData, ResourceMonitorAlert>
    {
        /// <summary>
        /// Last reading for one tracked PID: cumulative user and system ticks, when they were read,
        /// the resulting usage ratio, and whether the PID was seen in the current pass.
        /// </summary>
        private class ProcInfo
        {
            public int processid;
            public long userusage;
            public long systemusage;
            public DateTime lastcheck;
            public bool found;
            public float usedratio;
        }
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Used in threshold-only mode: rises by one per sample above ThreshHold, falls by one per
        /// sample at or below it, and never drops below zero.
        /// </summary>
        private int _failedCount;

        private bool forprocess;

        private string command = string.Empty;
        /// <summary>
        /// Summed busy and total ticks from the previous /proc/stat sample. Both start at zero, so
        /// the first sample gives the average since boot.
        /// </summary>
        private long cpubusy;
        private long cputotal;
        /// <summary>
        /// Tracked processes keyed by PID, kept between calls so each pass can take the difference
        /// in tick counts.
        /// </summary>
        private Dictionary<int, ProcInfo> procs = new Dictionary<int, ProcInfo>();
        private IProcess procEnumerator;

        public CPUUsageMonitor()
        {
        }

        public override MonitorSchedule Execute()
        {
            if (Disposed)
            {
                return MonitorSchedule.Disabled;
            }

            return this.DoMonitor();
        }

        private IProcess ProcEnumerator
        {
            // Resolved from the container on first use and then cached, so IProcess must be
            // registered by then.
            get { return procEnumerator ?? (procEnumerator = TinyIoC.TinyIoCContainer.Current.Resolve<IProcess>()); }
        }

        private MonitorSchedule DoMonitor()
        {
            Logger.Debug("CPUUsageMonitor.Execute forprocess = {0}", forprocess);
            if (forprocess)
            {
                Logger.Debug("CPUUsageMonitor.Execute for process : '{0}'", command);
            }

            var totcpuratio = 0.0f;

            if (forprocess == false)
            {
                // The "cpu " line sums all cores. Fields 1 to 4 are user, nice, system and idle
                // ticks, and the later columns are left out of both sums.
                var cpulineparts = new List<string>(ProcFS.ProcFSReader.ReadProcFileLines("/proc/stat")).Find(s => s.StartsWith("cpu ")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                var user = long.Parse(cpulineparts[1]);
                var nice = long.Parse(cpulineparts[2]);
                var system = long.Parse(cpulineparts[3]);
                var idle = long.Parse(cpulineparts[4]);

                var busy = user + nice + system;
                var total = user + nice + system + idle;

                // Ratio of busy ticks to all ticks since the last call, e.g. busy going from 1000
                // to 1300 and total from 5000 to 6000 gives 300/1000 = 0.3.
                totcpuratio = (float) (busy - cpubusy) / (total - cputotal);

                cpubusy = busy;
                cputotal = total;
            }
            else
            {
                // Clock ticks per second, used to turn tick differences into seconds.
                var ticksPerSecond = Syscall.sysconf(SysconfName._SC_CLK_TCK);

                var processes = new List<ProcessInfoData>(ProcEnumerator.GetAllProcesses());

                var matches = processes.FindAll(p =>
                    {
                        // A case-insensitive substring match, so every process whose name contains
                        // the command text is tracked.
                        return p.ProcessName.ToLower().Contains(command.ToLower());
                    });

                var newprocs = new List<ProcInfo>();

                foreach (var mitem in matches)
                {
                    var procid = mitem.ProcessId;

                    // get stats for this process, unless it has exited since the listing
                    string statcontents;
                    try
                    {
                        statcontents = ProcFS.ProcFSReader.ReadProcFile(string.Format("/proc/{0}/stat", procid));
                    }
                    catch (System.IO.IOException)
                    {
                        continue;
                    }

                    var curcheck = DateTime.UtcNow;

                    // The process name in parentheses can contain spaces or ')', so fields are
                    // split only after the last ')'. Index 0 is then the state, which puts utime
                    // at index 11 and stime at index 12.
                    var rparen = statcontents.LastIndexOf(')');

                    var statlineparts = statcontents.Substring(rparen + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    var puser = long.Parse(statlineparts[11]);
                    var psystem = long.Parse(statlineparts[12]);

                    if (procs.ContainsKey(procid))
                    {
                        var oldproc = procs[procid];

                        oldproc.found = true;
                        // Tick difference divided by the ticks available in the elapsed wall time,
                        // e.g. 50 ticks in 1 second at 100 ticks per second gives 0.5. A process
                        // busy on two cores can go above 1.
                        oldproc.usedratio = (float)(puser + psystem - oldproc.userusage - oldproc.systemusage) / (float)(ticksPerSecond * (curcheck - oldproc.lastcheck).TotalSeconds);
                        oldproc.lastcheck = curcheck;

                        oldproc.userusage = puser;
                        oldproc.systemusage = psystem;

                        Logger.Debug("Existing process '{0}' with PID={1} has {2}% CPU usage", command, procid, oldproc.usedratio * 100);
                    }
                    else
                    {
                        // A first sighting has no earlier reading, so its ratio starts at 0 and
                        // real usage shows from the next call.
                        var newproc = new ProcInfo
                        {
                            found = true,
                            lastcheck = DateTime.UtcNow,
                            userusage = puser,
                            systemusage = psystem,
                            usedratio = 0.0f,
                            processid = procid
                        };

                        newprocs.Add(newproc);

                        Logger.Debug("New process '{0}' with PID={1} has {2}% CPU usage", command, procid, newproc.usedratio * 100);
                    }
                }

                foreach (var newproc in newprocs)
                {
                    procs[newproc.processid] = newproc;
                }

                // The key list is copied because removing from the dictionary while enumerating
                // its keys would throw. Entries not seen in this pass belong to processes that
                // exited or no longer match.
                foreach (var procid in new List<int>(procs.Keys))
                {
                    if (!procs[procid].found)
                    {
                        procs.Remove(procid);
                    }
                }

                // Flags are cleared only after the removal pass, so the next call starts with
                // every entry unseen; clearing them earlier would drop every entry.
                foreach (var procval in procs.Values)
                {
                    procval.found = false;
                }

                // Reports the busiest single match, not the sum over matches; with no matches the
                // value stays 0.
                foreach (var procval in procs.Values)
                {
                    if (procval.usedratio > totcpuratio)
                    {
                        totcpuratio = procval.usedratio;
                    }
                }
            }

            // From here on the value is a percentage, e.g. 0.3 becomes 30.
            totcpuratio *= 100;

            if (MonitorData.RespondOnThresholdOnly)
            {
                if (totcpuratio > MonitorData.ThreshHold)
                {
                    _failedCount++;
                }
                else if (_failedCount > 0)
                {
                    _failedCount--;
                }
            }

            Logger.Debug("DEBUG CPUUsageMonitor.Execute usedratio = {0}", totcpuratio);

            // In threshold-only mode an alert is raised once the counter exceeds FailSampleCount;
            // otherwise every sample raises one. The queue is cleared first so it holds only the
            // newest alert.
            if ((MonitorData.RespondOnThresholdOnly
                 && _failedCount > MonitorData.FailSampleCount)
                ||
                !MonitorData.RespondOnThresholdOnly)
            {
                Logger.Debug("DEBUG CPUUsageMonitor.Execute creating alert");

                var alert = new PerformanceResourceMonitorAlert(MonitorData.InstanceID, DateTime.UtcNow, MonitorSchedule.Automatic, MonitorData.Severity, MonitorData.Response != null ? MonitorData.Response.CreatesTicket : false, MonitorData.Response != null ? MonitorData.Response.SendsEmails : false, MonitorData.AutoResolveMinutes, MonitorData.ThreshHold, MonitorData.UsageType, totcpuratio);

                AlertsQueue.Clear();
                AlertsQueue.Add(alert);
            }

            // After an alert the counter restarts at 1, or at 0 when FailSampleCount is 0. With
            // FailSampleCount 3, the counter reaches 4 to alert, restarts at 1, and needs three
            // more over-threshold samples to reach 4 again.
            if (_failedCount > MonitorData.FailSampleCount)
            {
                _failedCount = (MonitorData.FailSampleCount == 0) ? 0 : 1;
            }

            // With one queued alert and the counter back at 0, an unresolved alert older than
            // AutoResolveMinutes is marked Resolved. An AutoResolveMinutes of 0 or less turns this
            // off.
            if ((AlertCount == 1) &&
                (_failedCount == 0))
            {
                var currentAlert = AlertsQueue.First();

                if (currentAlert.AlertStatus != AlertStatus.Resolved)
                {
                    if (MonitorData.AutoResolveMinutes > 0)
                    {
                        if ((DateTime.UtcNow - currentAlert.TimeTaken).TotalMinutes > MonitorData.AutoResolveMinutes)
                        {
                            currentAlert.AlertStatus = AlertStatus.Resolved;
                            _failedCount = 0;

                            Logger.Info(currentAlert);
                        }
                    }
                }
            }

            return MonitorSchedule.Automatic;
        }

        public override void Initialize(System.Collections.IDictionary settings)
        {
            // Settings must hold a ResourceMonitorData under "MonitorData". The process subtype
            // switches sampling to per-process mode for its ProcessName.
            MonitorData = (ResourceMonitorData) settings["MonitorData"];

            if (MonitorData is ProcessResourceMonitorData)
            {
                forprocess = true;
                command = ((ProcessResourceMonitorData) MonitorData).ProcessName;
            }
        }

        public override bool CanSuspend
        {
            get { return true; }
        }

        protected override void Dispose(bool disposing)
        {
        }
    }
}
