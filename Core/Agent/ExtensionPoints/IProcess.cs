namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Process queries the platform supplies: listing, parentage, ownership and killing children.
    /// </summary>
    public interface IProcess
    {
        Process GetCredentialSupport();

        void KillChildren(int processId);

        IEnumerable<ProcessInfoData> GetAllProcesses();

        /// <summary>
        /// The parent's id comes back as uint, though process ids elsewhere here are int.
        /// </summary>
        uint GetParentProcessId(int processId);

        string GetOwner(Process process);
    }

    /// <summary>
    /// An immutable snapshot of one process, set by the constructor.
    /// </summary>
    public class ProcessInfoData
    {
        public ProcessInfoData(int processId, string processName, string fileName)
        {
            ProcessId = processId;
            ProcessName = processName;
            FileName = fileName;
        }

        public int ProcessId { get; }

        public string ProcessName { get; }

        public string FileName { get; }
    }
}
