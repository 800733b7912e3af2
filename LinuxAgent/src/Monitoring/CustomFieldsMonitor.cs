/*
 * Supplies a new Audit on every read of AuditInstance for the inherited custom-fields monitor.
 */
namespace LinuxAgent.Monitoring
{
   using AlveNix.Cag.Core.Agent;
   using AlveNix.Cag.Core.Agent.ExtensionPoints;

   class CustomFieldsMonitor : AlveNix.Cag.Core.Agent.CustomFieldsMonitor
   {
      public override IAudit AuditInstance
      {
         get { return new Audit(); }
      }
   }
}
