/*
 * Lists installed packages as the names of the files directly inside /var/log/packages, one
 * LinuxSoftwareInfo per file with only its name set. For example, a file pkg-1.0-x86_64-1 gives
 * that name; subdirectories are not read.
 */
namespace LinuxAgent.Slackware
{
    using System.Collections.Generic;
    using System.IO;

    public class SlackwareSoftwareEnumerator : ILinuxSoftwareEnumerator
    {
        const string pkgdir = "/var/log/packages";

        public LinuxSoftwareInfo[] GetSoftware()
        {
            var l = new List<LinuxSoftwareInfo>();

            foreach (var f in Directory.GetFiles(pkgdir))
            {
                var li = new LinuxSoftwareInfo();
                li.name = Path.GetFileName(f);
                l.Add(li);
            }

            return l.ToArray();
        }
    }
}
