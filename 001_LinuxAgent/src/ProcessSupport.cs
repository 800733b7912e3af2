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

        /// <summary>
        /// Returns an unconfigured Process, with no credentials applied.
        /// </summary>
        public System.Diagnostics.Process GetCredentialSupport()
        {
            return new System.Diagnostics.Process();
        }

        public void KillChildren(int processId)
        {
        }

        public IEnumerable<ProcessInfoData> GetAllProcesses()
        {
            var result = new List<ProcessInfoData>();
            try
            {
                // Any failure, such as MainModule throwing for a process that can't be accessed,
                // aborts the whole loop. The list gathered so far is returned, and the failure is
                // logged only at Debug.
                var processes = Process.GetProcesses();

                foreach (var process in processes)
                {
                    result.Add(new ProcessInfoData(process.Id, process.ProcessName, process.MainModule.FileName));
                }
            }
            catch (Exception e)
            {
                Logger.Debug(CultureInfo.InvariantCulture, "GetAllProcesses failed. Exception: {0}", e);
            }

            return result;
        }

        public uint GetParentProcessId(int processId)
        {
            // Parent ID and owner aren't resolved here: these always return 0 and empty.
            return (uint)0;
        }

        public string GetOwner(Process process)
        {
            return string.Empty;
        }
    }
}
