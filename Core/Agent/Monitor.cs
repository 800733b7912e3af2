/*
 * Base of the monitors: settings of type TData and an alerts queue of type TAlert.
 */
namespace AlveNix.Cag.Core.Agent
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A monitor with its settings of type TData, queuing alerts of type TAlert.
    /// </summary>
    public abstract class Monitor<TData, TAlert> : IMonitor
    {
        public TData MonitorData { get; protected set; }

        public List<TAlert> AlertsQueue { get; } = new List<TAlert>();

        public int AlertCount => AlertsQueue.Count;

        public bool Disposed { get; private set; }

        public virtual bool CanSuspend => false;

        /// <summary>
        /// Exposes the live queue, not a copy, which the engine snapshots after each run.
        /// </summary>
        IEnumerable IMonitor.Alerts => AlertsQueue;

        public abstract void Initialize(IDictionary settings);

        public abstract MonitorSchedule Execute();

        /// <summary>
        /// Disposed is set before Dispose(true), so a repeated call does nothing, and Execute can
        /// check the flag.
        /// </summary>
        public void Dispose()
        {
            if (!Disposed)
            {
                Disposed = true;
                Dispose(true);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
