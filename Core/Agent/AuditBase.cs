namespace AlveNix.Cag.Core.Agent
{
    using System;

    /// <summary>
    /// The platform audits derive from this. Init must run before AddInstances.
    /// </summary>
    public abstract class AuditBase : IAudit
    {
        public virtual void Init()
        {
        }

        public virtual void AddInstances(AuditValues values)
        {
        }

        public abstract DateTime LastRebootTime();

        public abstract string GetDeviceDescription();

        public abstract wmiAuditDto[] GetMemoryInformation();

        public abstract void AuditExtra(auditRequest ar);

        public abstract bool IsRebootNeeded();
    }
}
