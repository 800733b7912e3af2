namespace AlveNix.Cag.Core.Agent
{
    using System;
    using System.Collections;

    public enum MonitorSchedule
    {
        /// <summary>
        /// Run again on the monitor's own interval.
        /// </summary>
        Automatic,

        /// <summary>
        /// Run no more.
        /// </summary>
        Disabled
    }

    public interface IMonitor : IDisposable
    {
        /// <summary>
        /// The alerts the monitor has queued, newest last.
        /// </summary>
        IEnumerable Alerts { get; }

        void Initialize(IDictionary settings);

        MonitorSchedule Execute();
    }
}
