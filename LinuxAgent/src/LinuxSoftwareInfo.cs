/*
 * Holds one installed package's name and version for the software enumerators.
 */
namespace LinuxAgent
{
    public class LinuxSoftwareInfo
    {
        public string name;

        public string version;
    }
}
