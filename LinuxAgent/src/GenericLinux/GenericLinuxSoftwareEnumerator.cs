namespace LinuxAgent.GenericLinux
{
    using System.IO;
    using LinuxAgent.Debian;
    using LinuxAgent.RedHat;

    /// <summary>
    /// For a distribution that is not recognised: lists the packages of whichever package
    /// database the machine has, dpkg's first, then rpm's. With neither, the list is empty.
    /// </summary>
    public class GenericLinuxSoftwareEnumerator : ILinuxSoftwareEnumerator
    {
        public LinuxSoftwareInfo[] GetSoftware()
        {
            if (File.Exists("/usr/bin/dpkg"))
            {
                return new DebianSoftwareEnumerator().GetSoftware();
            }

            if (File.Exists("/bin/rpm"))
            {
                return new RedHatSoftwareEnumerator().GetSoftware();
            }

            return new LinuxSoftwareInfo[0];
        }
    }
}
