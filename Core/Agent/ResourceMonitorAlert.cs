/*
 * Alerts a monitor queues, and their log text. The base alert holds the instance, time, severity
 * and what it sets off; the performance alert adds the measured usage and the threshold.
 */
namespace AlveNix.Cag.Core.Agent
{
    using System;
    using System.Globalization;

    public enum AlertStatus
    {
        /// <summary>
        /// Raised is the first value, so a new alert reads Raised until AlertStatus is set.
        /// </summary>
        Raised,
        Resolved
    }

    public class ResourceMonitorAlert
    {
        public ResourceMonitorAlert(string instanceId, DateTime timeTaken, MonitorSchedule schedule, int severity, bool createsTicket, bool sendsEmails, int autoResolveMinutes)
        {
            InstanceID = instanceId;
            TimeTaken = timeTaken;
            Schedule = schedule;
            Severity = severity;
            CreatesTicket = createsTicket;
            SendsEmails = sendsEmails;
            AutoResolveMinutes = autoResolveMinutes;
        }

        public string InstanceID { get; }

        public DateTime TimeTaken { get; }

        public MonitorSchedule Schedule { get; }

        public int Severity { get; }

        public bool CreatesTicket { get; }

        public bool SendsEmails { get; }

        public int AutoResolveMinutes { get; }

        /// <summary>
        /// The only settable member, so a queued alert can later be marked Resolved.
        /// </summary>
        public AlertStatus AlertStatus { get; set; }

        public override string ToString()
        {
            // TimeTaken is written in the universal sortable "u" pattern as it stands; it is not
            // converted to UTC first.
            return string.Format(CultureInfo.InvariantCulture, "Alert {0} of monitor {1} at {2:u}, severity {3}", AlertStatus, InstanceID, TimeTaken, Severity);
        }
    }

    /// <summary>
    /// An alert on a measured usage, in percent, against the monitor's threshold.
    /// </summary>
    public class PerformanceResourceMonitorAlert : ResourceMonitorAlert
    {
        public PerformanceResourceMonitorAlert(string instanceId, DateTime timeTaken, MonitorSchedule schedule, int severity, bool createsTicket, bool sendsEmails, int autoResolveMinutes, float threshHold, string usageType, float usage)
            : base(instanceId, timeTaken, schedule, severity, createsTicket, sendsEmails, autoResolveMinutes)
        {
            ThreshHold = threshHold;
            UsageType = usageType;
            Usage = usage;
        }

        public float ThreshHold { get; }

        public string UsageType { get; }

        public float Usage { get; }

        public override string ToString()
        {
            // "0.#" keeps at most one decimal: Usage 87.46 prints "87.5", 90 prints "90", and
            // threshold 80 prints "(threshold 80%)".
            return string.Format(CultureInfo.InvariantCulture, "{0}: {1} usage {2:0.#}% (threshold {3}%)", base.ToString(), UsageType, Usage, ThreshHold);
        }
    }
}
