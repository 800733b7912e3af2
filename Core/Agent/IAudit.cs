/*
 * The audit a platform supplies: AgentEngine and CustomFieldsMonitor call Init, then AddInstances
 * once per field.
 */
namespace AlveNix.Cag.Core.Agent
{
    using System;

    public interface IAudit
    {
        void Init();

        void AddInstances(AuditValues values);

        DateTime LastRebootTime();

        string GetDeviceDescription();

        wmiAuditDto[] GetMemoryInformation();

        void AuditExtra(auditRequest ar);

        bool IsRebootNeeded();
    }
}
