/*
 * Lists installed packages by running rpm -qa and turning each output line into a
 * LinuxSoftwareInfo whose name is the full line, e.g. "pkg-1.2-3.x86_64", with version left unset.
 * If rpm fails, the array is empty. The process runs through a directly created ProcessExecutor,
 * not one from the container.
 */
namespace LinuxAgent.RedHat
{
    using System.Collections.Generic;
    using System.IO;
    using AlveNix.Cag.Core.Util;

    public class RedHatSoftwareEnumerator : ILinuxSoftwareEnumerator
    {
        const string rpmpath = "/bin/rpm";
        const string listallarg = "-qa";

        public LinuxSoftwareInfo[] GetSoftware()
        {
            var l = new List<LinuxSoftwareInfo>();

            var psi = new ProcessInfo(rpmpath, listallarg);
            var result = new ProcessExecutor().Execute(psi);
            if (!result.Failed)
            {
                var r = new StringReader(result.StandardOutput);
                var line = r.ReadLine();
                while (line != null)
                {
                    var lsi = new LinuxSoftwareInfo();
                    lsi.name = line;
                    l.Add(lsi);
                    line = r.ReadLine();
                }
            }

            return l.ToArray();
        }
    }
}
