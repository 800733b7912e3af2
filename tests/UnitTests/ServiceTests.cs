/*
 * Tests that run UnixService.exe under mono as a child process, read its standard output until the
 * audit has run, then stop it with SIGTERM. The test then checks the exit code and the expected
 * log lines. Two further tests cover the start-up pieces: recovering a corrupt user.config and the
 * InvariantCulture layout renderer.
 */
namespace UnitTests
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using AlveNix.Cag.Core;
    using Mono.Unix.Native;
    using NLog;
    using NLog.Config;
    using Xunit;

    /// <summary>
    /// UnixService as a user runs it, and the pieces it starts with.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public void ServiceRunsTheAgentUntilSigterm()
        {
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            // A fresh directory per run serves as the service's working directory, with
            // nlog.config copied into it.
            var scratch = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            File.Copy(Path.Combine(bin, "nlog.config"), Path.Combine(scratch, "nlog.config"));
            var output = new StringBuilder();
            var audited = new ManualResetEventSlim();
            var start = new ProcessStartInfo("mono", Path.Combine(bin, "UnixService.exe")) { WorkingDirectory = scratch, UseShellExecute = false, RedirectStandardOutput = true };

            using (var service = Process.Start(start))
            {
                // The handler runs on another thread, hence the lock, and it receives null data
                // when the stream ends.
                service.OutputDataReceived += (s, e) =>
                {
                    lock (output)
                    {
                        output.AppendLine(e.Data);
                    }

                    if (e.Data != null && e.Data.Contains("Audit last reboot"))
                    {
                        audited.Set();
                    }
                };
                service.BeginOutputReadLine();
                // The wait result is kept and asserted only after SIGTERM, so a failed wait still
                // stops the service.
                var wasAudited = audited.Wait(TimeSpan.FromMinutes(2));
                Syscall.kill(service.Id, Signum.SIGTERM);
                Assert.True(service.WaitForExit(30000));
                // The parameterless WaitForExit also waits for redirected output to finish
                // arriving, so the text checked below is complete.
                service.WaitForExit();

                Assert.True(wasAudited, output.ToString());
                // Exit code 0 after SIGTERM means the service handled the signal and shut down in
                // order.
                Assert.Equal(0, service.ExitCode);
            }

            var text = output.ToString();
            Assert.Contains("Starting...", text);
            Assert.Contains("Agent LinuxAgent 4.4.10748.10748", text);
            Assert.Contains("Audit ComputerName: " + Environment.MachineName, text);
            Assert.Contains("Caught signal SIGTERM", text);
            Assert.Contains("Stopping...", text);
            Directory.Delete(scratch, true);
        }

        [Fact]
        public void CorruptSettingsFileIsRemovedAndSoundOneKept()
        {
            var settings = Settings.Default;
            settings.CommonAppDataFolder = "/tmp/settings-test";
            settings.Save();
            // The most recently written user.config is taken as the one Save just wrote.
            var file = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "user.config", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).Last();

            // A sound file must survive recovery, with its value intact.
            SettingsFileRecovery.HealUserSettings();
            Assert.True(File.Exists(file));
            Assert.Equal("/tmp/settings-test", settings.CommonAppDataFolder);

            // Cutting the file to 60 characters leaves invalid XML. Recovery must delete it, and
            // the setting then reads as empty.
            File.WriteAllText(file, File.ReadAllText(file).Substring(0, 60));
            SettingsFileRecovery.HealUserSettings();
            Assert.False(File.Exists(file));
            Assert.Equal(string.Empty, settings.CommonAppDataFolder);
        }

        [Fact]
        public void InvariantCultureRendersADecimalPoint()
        {
            // Registered under the name the layout below uses.
            ConfigurationItemFactory.Default.LayoutRenderers.RegisterDefinition("InvariantCulture", typeof(InvariantCultureLayoutRendererWrapper));
            var culture = Thread.CurrentThread.CurrentCulture;
            // German culture writes 1.5 as "1,5", so the expected "1.5 of 2.25" only appears if
            // the wrapper renders invariantly.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var log = Agent.CaptureLog("${InvariantCulture:${message}}");
                LogManager.GetLogger("test").Info("{0} of {1}", 1.5, 2.25);

                Assert.Equal("1.5 of 2.25", log.Logs.Single());
            }
            finally
            {
                // Restored because the culture belongs to the thread and would leak into later
                // tests.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
