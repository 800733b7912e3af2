/*
 * Adds an execute bit to a file by OR-ing a platform attribute flag into the file's current
 * attributes, and logs the attempt.
 */
namespace LinuxAgent
{
    using System;
    using System.IO;
    using AlveNix.Cag.Core.Agent.ExtensionPoints;
    using NLog;

    public class ExecuteFilePermission : IExecuteFilePermision
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // Unix execute permission flag understood by the Mono runtime.
        private const FileAttributes UnixExecuteAttribute = (FileAttributes)int.MinValue;

        public void Execute(string filePath)
        {
            Logger.Info("Setting Execute permission on " + filePath);
            try
            {
                // The current attributes are read first so the existing flags are kept. Errors
                // such as a missing file are logged as warnings and swallowed, so the caller gets
                // no exception.
                File.SetAttributes(filePath, File.GetAttributes(filePath) | UnixExecuteAttribute);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Could not set Execute permission");
            }
        }
    }
}
