namespace AlveNix.Cag.Core.Util
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using NLog;

    public class ProcessExecutor : IProcessExecutor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the program, reads all its standard output and waits for it to exit. A program
        /// that cannot be started gives a failed result with exit code -1 and no output.
        /// </summary>
        public ProcessResult Execute(ProcessInfo info)
        {
            var startInfo = new ProcessStartInfo(info.Path, info.Arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };

            try
            {
                using (var process = Process.Start(startInfo))
                {
                    var output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return new ProcessResult(process.ExitCode, output);
                }
            }
            catch (Win32Exception e)
            {
                Logger.Warn("Could not start '{0}': {1}", info.Path, e.Message);
                return new ProcessResult(-1, string.Empty);
            }
        }
    }
}
