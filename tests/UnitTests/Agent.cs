[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace UnitTests
{
    using System.Collections.Generic;
    using System.Linq;
    using AlveNix.Cag.Core.Agent;
    using AlveNix.Cag.Core.Util;
    using LinuxAgent;
    using NLog;
    using NLog.Config;
    using NLog.Targets;
    using TinyIoC;
    using Xunit;

    /// <summary>
    /// The container as the program joins it: the Linux services, and the core's IProcessExecutor
    /// as the engine registers it.
    /// </summary>
    internal static class Agent
    {
        static Agent()
        {
            Registrations.Register();
            TinyIoCContainer.Current.Register<IProcessExecutor, ProcessExecutor>();
            // LinuxDistribution reads the machine once, with the real executor.
            Assert.NotNull(LinuxDistribution.CurrentDistribution);
        }

        public static T Resolve<T>(string name = "")
            where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>(name);
        }

        public static List<AuditValues.Item> Get(this IAudit audit, AuditFieldId field)
        {
            var values = new AuditValues(field);
            audit.AddInstances(values);
            return values.Instances;
        }

        /// <summary>
        /// Runs the action with an IProcessExecutor that serves the crafted output for each
        /// "path arguments" key and fails for any other command.
        /// </summary>
        public static List<string> WithCommands(Dictionary<string, string> outputs, System.Action action)
        {
            var executor = new CraftedExecutor(outputs);
            TinyIoCContainer.Current.Register<IProcessExecutor>(executor);
            try
            {
                action();
            }
            finally
            {
                TinyIoCContainer.Current.Register<IProcessExecutor, ProcessExecutor>();
            }

            return executor.Commands;
        }

        /// <summary>
        /// Sends the log to memory, rendered with the layout, for the rest of the test.
        /// </summary>
        public static MemoryTarget CaptureLog(string layout = "${message}")
        {
            var target = new MemoryTarget { Layout = layout };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target);
            LogManager.Configuration = config;
            return target;
        }

        private sealed class CraftedExecutor : IProcessExecutor
        {
            private readonly Dictionary<string, string> outputs;

            public CraftedExecutor(Dictionary<string, string> outputs)
            {
                this.outputs = outputs;
            }

            public List<string> Commands { get; } = new List<string>();

            public ProcessResult Execute(ProcessInfo info)
            {
                var command = (info.Path + " " + info.Arguments).Trim();
                Commands.Add(command);
                string output;
                return outputs.TryGetValue(command, out output) ? new ProcessResult(0, output) : new ProcessResult(1, string.Empty);
            }
        }
    }
}
