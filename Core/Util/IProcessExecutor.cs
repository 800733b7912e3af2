/*
 * Runs a program and returns its exit code and standard output.
 */
namespace AlveNix.Cag.Core.Util
{
    public interface IProcessExecutor
    {
        ProcessResult Execute(ProcessInfo info);
    }
}
