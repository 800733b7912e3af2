namespace AlveNix.Cag.Core.Util
{
    /// <summary>
    /// A program to run: a path, or a bare name that is looked up on PATH, and its arguments.
    /// </summary>
    public class ProcessInfo
    {
        public ProcessInfo(string path, string arguments = "")
        {
            Path = path;
            Arguments = arguments;
        }

        public string Path { get; }

        public string Arguments { get; }
    }
}
