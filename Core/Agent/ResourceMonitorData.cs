namespace AlveNix.Cag.Core.Agent
{
    /// <summary>
    /// The settings of a resource monitor, as the management server assigns them.
    /// </summary>
    public class ResourceMonitorData
    {
        public string InstanceID { get; set; }

        public int Severity { get; set; }

        /// <summary>
        /// The usage in percent above which a sample is a breach.
        /// </summary>
        public float ThreshHold { get; set; }

        public string UsageType { get; set; }

        /// <summary>
        /// On: alert only after more than FailSampleCount net breaches. Off: alert on every sample.
        /// </summary>
        public bool RespondOnThresholdOnly { get; set; }

        public int FailSampleCount { get; set; }

        /// <summary>
        /// An alert is resolved when usage has stayed below the threshold this long; 0 never.
        /// </summary>
        public int AutoResolveMinutes { get; set; }

        public MonitorResponse Response { get; set; }
    }

    /// <summary>
    /// What an alert sets off at the management server.
    /// </summary>
    public class MonitorResponse
    {
        public bool CreatesTicket { get; set; }

        public bool SendsEmails { get; set; }
    }

    /// <summary>
    /// Resource monitor settings for the processes whose name contains ProcessName.
    /// </summary>
    public class ProcessResourceMonitorData : ResourceMonitorData
    {
        public string ProcessName { get; set; }
    }
}
