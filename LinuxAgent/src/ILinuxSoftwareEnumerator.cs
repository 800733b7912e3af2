/*
 * Contract for platform-specific enumerators that return installed software as an array.
 */
namespace LinuxAgent
{
    public interface ILinuxSoftwareEnumerator
    {
        LinuxSoftwareInfo[] GetSoftware();
    }
}
