namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    /// <summary>
    /// Makes a file executable.
    /// </summary>
    public interface IExecuteFilePermision
    {
        void Execute(string filePath);
    }
}
