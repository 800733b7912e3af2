/*
 * Plugs into Mono.Addins a process-owner lookup that returns an empty string for any process.
 */
using System.Diagnostics;
using AlveNix.Cag.Core.Agent.ExtensionPoints;
using Mono.Addins;

namespace LinuxAgent
{
    [Extension]
    public class Process_ExtensionPoint : IProcess_ExtensionPoint
    {
        public string GetOwner(System.Diagnostics.Process process)
        {
            // The argument is never read, so a null process also yields an empty string.
            return string.Empty;
        }
    }
}
