/*
 * Logs the assigned audit fields on each run, using a fresh Init of the platform's audit. It never
 * queues alerts and runs until it is disposed.
 */
namespace AlveNix.Cag.Core.Agent
{
    using System.Collections;
    using NLog;

    /// <summary>
    /// Reports the audit fields that its settings name ("MonitorData", an AuditFieldId array),
    /// read from a new audit on each run.
    /// </summary>
    public abstract class CustomFieldsMonitor : Monitor<AuditFieldId[], ResourceMonitorAlert>
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public abstract IAudit AuditInstance { get; }

        public override void Initialize(IDictionary settings)
        {
            // The cast throws unless the settings hold an AuditFieldId array, which AgentEngine
            // passes for a JSON array.
            MonitorData = (AuditFieldId[])settings["MonitorData"];
        }

        public override MonitorSchedule Execute()
        {
            // A disposed monitor answers Disabled, so the engine stops scheduling it.
            if (Disposed)
            {
                return MonitorSchedule.Disabled;
            }

            // Read once per run; Init has to come before AddInstances.
            var audit = AuditInstance;
            audit.Init();
            foreach (var field in MonitorData)
            {
                var values = new AuditValues(field);
                audit.AddInstances(values);
                foreach (var item in values.Instances)
                {
                    Logger.Info("Custom field {0}: {1} = {2}", field, item.InstanceName, item.Value);
                }
            }

            return MonitorSchedule.Automatic;
        }
    }
}
