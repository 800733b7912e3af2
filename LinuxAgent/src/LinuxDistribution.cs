/*
 * Detects the running Linux distribution once per process and exposes it through the static
 * CurrentDistribution. The static constructor runs uname for the kernel release and machine type.
 * It then checks distribution marker files under /etc to pick a software enumerator and a release
 * string. When /etc/os-release is present, it overrides the release and, for Debian-like systems,
 * the enumerator. Because uname runs through an IProcessExecutor resolved from the TinyIoC
 * container, that service must be registered before CurrentDistribution is first read.
 */
namespace LinuxAgent
{
    using System.Collections.Generic;
    using System.Linq;
    using AlveNix.Cag.Core.Util;
    using GenericLinux;
    using System.IO;
    using LinuxAgent.Debian;
    using RedHat;
    using Slackware;
    using TinyIoC;

    public class LinuxDistribution
    {
        const string unamepath = "/bin/uname";
        const string kernelreleasearg = "-r";
        const string kernelarchinfo = "-m";
        /// <summary>
        /// Set once by the static constructor, so every later read of CurrentDistribution returns
        /// the same object.
        /// </summary>
        static LinuxDistribution inst;
        public string Name;
        public string Release;
        public string KernelVersion;
        public bool Is64Bit;

        public ILinuxSoftwareEnumerator SoftwareEnumerator;

        /// <summary>
        /// Runs on the first access to the type. An exception here surfaces as a
        /// TypeInitializationException, and the type then stays unusable for the rest of the
        /// process.
        /// </summary>
        static LinuxDistribution()
        {
            if (inst == null)
            {
                inst = GetLinuxDistribution();
            }
        }

        public static LinuxDistribution CurrentDistribution
        {
            get { return inst; }
        }

        private static LinuxDistribution GetLinuxDistribution()
        {
            var linuxDist = new LinuxDistribution();
            // These defaults stay in place when uname fails or no release file is found.
            linuxDist.Name = "Linux";
            linuxDist.Release = "Generic Linux";
            linuxDist.KernelVersion = "2.6 or later";

            var procInfo = new ProcessInfo(unamepath, kernelreleasearg);
            var procResult = TinyIoCContainer.Current.Resolve<IProcessExecutor>().Execute(procInfo);
            if (!procResult.Failed)
            {
                // Trimmed because uname output ends with a newline.
                linuxDist.KernelVersion = procResult.StandardOutput.Trim();
            }

            var archInfo = string.Empty;
            procInfo = new ProcessInfo(unamepath, kernelarchinfo);
            procResult = TinyIoCContainer.Current.Resolve<IProcessExecutor>().Execute(procInfo);
            if (!procResult.Failed)
            {
                archInfo = procResult.StandardOutput;
            }
            // Any machine name containing "64" counts as 64-bit, e.g. "x86_64" or "aarch64".
            // "i686", or the empty string left by a failed uname, gives false.
            linuxDist.Is64Bit = archInfo.Contains("64");

            // Marker files are checked in this order, and the first one present picks the
            // enumerator. SUSE-release, redhat-release, and a system-release whose text starts
            // with "amazon" in any case all map to RedHatSoftwareEnumerator.
            if (File.Exists("/etc/SUSE-release"))
            {
                linuxDist.SoftwareEnumerator = new RedHatSoftwareEnumerator();
            }
            else if (File.Exists("/etc/redhat-release"))
            {
                linuxDist.SoftwareEnumerator = new RedHatSoftwareEnumerator();
            }
            else if (File.Exists("/etc/slackware-version"))
            {
                linuxDist.SoftwareEnumerator = new SlackwareSoftwareEnumerator();
            }
            else if (File.Exists("/etc/system-release"))
            {
                if (File.ReadAllText("/etc/system-release").ToLower().StartsWith("amazon"))
                {
                    linuxDist.SoftwareEnumerator = new RedHatSoftwareEnumerator();
                }
            }
            else
            {
                linuxDist.SoftwareEnumerator = new GenericLinuxSoftwareEnumerator();
            }

            if (File.Exists("/etc/system-release"))
            {
                // The whole file text, trailing newline included, becomes the release until
                // os-release overrides it.
                linuxDist.Release = File.ReadAllText("/etc/system-release");
            }

            if (File.Exists("/etc/os-release"))
            {
                var d = new Dictionary<string, string>();
                // Only lines with exactly one '=' are kept, and surrounding quotes are trimmed, so
                // PRETTY_NAME="Example OS 1" yields Example OS 1. A later duplicate key overwrites
                // an earlier one.
                foreach (var line in File.ReadAllLines("/etc/os-release"))
                {
                    var p = line.Split('=');
                    if (p.Length == 2)
                    {
                        d[p[0]] = p[1].Trim().Trim(new[] { '"', '\'' });
                    }
                }

                // PRETTY_NAME takes precedence over NAME plus VERSION.
                if (d.ContainsKey("PRETTY_NAME"))
                {
                    linuxDist.Release = d["PRETTY_NAME"];
                }
                else if (d.ContainsKey("VERSION"))
                {
                    linuxDist.Release = string.Format("{0} {1}", d["NAME"], d["VERSION"]);
                }

                // An ID or ID_LIKE of exactly "debian" switches to the Debian enumerator,
                // overriding the marker-file choice. An ID_LIKE that lists several names, such as
                // "debian other", does not match.
                if (d.ContainsKey("ID") && d["ID"] == "debian")
                {
                    linuxDist.SoftwareEnumerator = new DebianSoftwareEnumerator();
                }

                if (d.ContainsKey("ID_LIKE") && d["ID_LIKE"] == "debian")
                {
                    linuxDist.SoftwareEnumerator = new DebianSoftwareEnumerator();
                }

                // Returning here means the older release files are read only when os-release is
                // missing.
                return linuxDist;
            }
            else if (File.Exists("/etc/SUSE-release"))
            {
                // Only the first line is used, and for SUSE the 64-bit flag is recomputed from
                // that line, replacing the uname result.
                linuxDist.Release = File.ReadAllLines("/etc/SUSE-release")[0];
                linuxDist.Is64Bit = linuxDist.Release.Contains("64");
            }
            else if (File.Exists("/etc/redhat-release"))
            {
                linuxDist.Release = File.ReadAllLines("/etc/redhat-release")[0];
            }
            else if (File.Exists("/etc/slackware-version"))
            {
                linuxDist.Release = File.ReadAllLines("/etc/slackware-version")[0];
            }

            return linuxDist;
        }
    }
}
