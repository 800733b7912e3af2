namespace AlveNix.Cag.Core.Util
{
    public class ProcessResult
    {
        public ProcessResult(int exitCode, string standardOutput)
        {
            ExitCode = exitCode;
            StandardOutput = standardOutput;
        }

        public int ExitCode { get; }

        public string StandardOutput { get; }

        /// <summary>
        /// True when the program exited with a code other than 0 or could not be started.
        /// </summary>
        public bool Failed => ExitCode != 0;
    }
}
