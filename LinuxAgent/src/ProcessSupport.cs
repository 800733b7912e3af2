/*
 * Supplies process information to the agent on Linux. GetAllProcesses builds a list of ID, name
 * and main module path for every readable process from Process.GetProcesses. The other members do
 * no lookup: they return fixed results (a new unstarted Process, 0 or an empty string) or do
 * nothing.
 */
namespace LinuxAgent
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using AlveNix.Cag.Core.Agent;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using NLog;

    public class ProcessSupport : IProcess
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Process GetCredentialSupport()
        {
            return new Process();
        }

        public void KillChildren(int processId)
        {
        }

        public IEnumerable<ProcessInfoData> GetAllProcesses()
        {
            var result = new List<ProcessInfoData>();
            // The list reflects the snapshot taken here, so processes started afterwards are not
            // included. Entries that fail are only logged at debug level.
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    // A process that exits or can't be read meanwhile, so that ProcessName or
                    // MainModule throws, is left out and the rest are still listed.
                    result.Add(new ProcessInfoData(process.Id, process.ProcessName, process.MainModule.FileName));
                }
                catch (Exception e)
                {
                    Logger.Debug(CultureInfo.InvariantCulture, "GetAllProcesses failed. Exception: {0}", e);
                }
            }

            return result;
        }

        public uint GetParentProcessId(int processId)
        {
            return 0;
        }

        public string GetOwner(Process process)
        {
            return string.Empty;
        }
    }
}
