/*
 * Lists installed Debian packages by running dpkg with its selections option through the process
 * executor. It keeps the first whitespace-separated token of each output line as a package name.
 * If the process reports failure, an empty array is returned instead of an error.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AlveNix.Cag.Core.Util;

namespace LinuxAgent.Debian
{
    public class DebianSoftwareEnumerator : ILinuxSoftwareEnumerator
    {
        const string dpkgpath = "/usr/bin/dpkg";
        const string getselectionsarg = "--get-selections";

        public LinuxSoftwareInfo[] GetSoftware()
        {
            List<LinuxSoftwareInfo> softwareList = new List<LinuxSoftwareInfo>();

            ProcessInfo info = new ProcessInfo(dpkgpath, getselectionsarg);
            ProcessResult res = new ProcessExecutor().Execute(info);
            if (!res.Failed)
            {
                StringReader reader = new StringReader(res.StandardOutput);
                string thisLine = reader.ReadLine();
                while (thisLine != null)
                {
                    // Splitting on spaces and tabs with empty entries removed turns
                    // "bash\t\t\tinstall" into ["bash", "install"], and only the first token is
                    // stored.
                    string[] tokens = thisLine.Split(new char[]{ ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    
                    LinuxSoftwareInfo software = new LinuxSoftwareInfo();
                    software.name = tokens[0];

                    softwareList.Add(software);

                    thisLine = reader.ReadLine();
                }
            }
            return softwareList.ToArray();
        }
    }
}
