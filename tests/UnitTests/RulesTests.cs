/*
 * Tests that feed hand-written output of df, lsblk, dmidecode and lscpu into Audit and check the
 * values it derives. Agent.WithCommands swaps the container's executor for the duration of a call.
 * Where Audit exposes a parser, the text is passed straight in instead. The last test drives the
 * CPU monitor's threshold, sample count and auto-resolve rules with a process that never exists.
 */
namespace UnitTests
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using AlveNix.Cag.Core.Agent;
    using LinuxAgent;
    using Newtonsoft.Json.Linq;
    using Xunit;

    /// <summary>
    /// The rules the jobs rest on, fed with crafted command output.
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void DfLinesBecomeDisks()
        {
            var audit = Agent.Resolve<IAudit>();
            // A header line, then one line per filesystem: device, type, size, used, available,
            // capacity and mount point.
            var df = "Filesystem Type 1-blocks Used Available Capacity Mounted on\n" +
                     "/dev/sdx1  ext4 1000000  400000 600000  40% /\n" +
                     "/dev/sdx2  vfat 2000     500    1500    25% /boot/efi\n";

            // The key must equal the path and parameters exactly as Audit joins them, or the
            // crafted executor answers with exit code 1.
            var commands = Agent.WithCommands(new Dictionary<string, string> { { Audit.dfpath + " " + Audit.dfparams, df } }, audit.Init);

            Assert.Contains(Audit.dfpath + " " + Audit.dfparams, commands);
            Assert.Equal(new[] { "/dev/sdx1", "/dev/sdx2" }, audit.Get(AuditFieldId.DriveName).Select(d => d.Value));
            Assert.Equal(new[] { "ext4 mounted on /", "vfat mounted on /boot/efi" }, audit.Get(AuditFieldId.DriveType).Select(d => d.Value));
            // The size columns are expected as they stand, with no unit conversion applied.
            Assert.Equal(new[] { "1000000", "2000" }, audit.Get(AuditFieldId.DriveSizeTotalBytes).Select(d => d.Value));
            Assert.Equal(new[] { "400000", "500" }, audit.Get(AuditFieldId.DriveSizeUsedBytes).Select(d => d.Value));

            // df failing leaves no disks.
            Agent.WithCommands(new Dictionary<string, string>(), audit.Init);
            Assert.Empty(audit.Get(AuditFieldId.DriveName));
        }

        [Fact]
        public void LsblkRowsSetFixationStatuses()
        {
            // Each disk starts at 7, a value the test checks to tell which disks were left
            // untouched.
            var disks = new[] { "/dev/sr0", "/dev/sda1", "/dev/sdb1", "/dev/sdc" }.Select(d => new CSAuditDiskInfo { deviceid = d, fixationstatus = 7 }).ToList();
            var audit = new Audit();

            // Output with only the header must change no disk.
            audit.PopulateDisksFixationStatuses("NAME FSTYPE RM", disks);
            Assert.All(disks, d => Assert.Equal(7, d.fixationstatus));

            // Rows are matched by name against the /dev/ path. sr0 with iso9660 becomes a CD-ROM,
            // sda1 with RM 0 a fixed drive, and sdb1 with RM 1 a flash drive. sdz matches no disk
            // and /dev/sdc has no row, so that disk keeps 7.
            audit.PopulateDisksFixationStatuses("NAME FSTYPE RM\nsr0 iso9660 1\nsda1 ext4 0\nsdb1 vfat 1\nsdz ext4 0\n", disks);
            Assert.Equal(new long[] { (long)DiskFixationStatusCode.CDRom, (long)DiskFixationStatusCode.FixedDrive, (long)DiskFixationStatusCode.FlashDrive, 7 }, disks.Select(d => d.fixationstatus));
        }

        [Fact]
        public void DmidecodeSlotsBecomeMemorySlots()
        {
            // The dmidecode header sits before the first blank line, and the records are separated
            // by blank lines as dmidecode prints them.
            var info = "# dmidecode 3.4\nGetting SMBIOS data from sysfs.\nSMBIOS 3.0.0 present.\n\n" +
                       string.Join("\n\n", Slot("4096 MB", "0", "Kingston"), Slot("8 GB", "1", "Samsung"), Slot("No Module Installed", "2", "Not Specified"));

            var slots = new Audit().GetMemoryWMIAuditDtos(info).ToList();

            Assert.All(slots, s => Assert.Equal("MellalioCustom/MemorySlots", s.cls));
            // Each instance is named after the record's Bank Locator.
            Assert.Equal(new[] { "BANK 0", "BANK 1", "BANK 2" }, slots.Select(s => s.instance));
            var values = slots.Select(s => JObject.Parse(s.value)).ToList();
            // "4096 MB" is 4096 × 1048576 = 4294967296 bytes and "8 GB" is 8589934592, while an
            // empty slot counts as 0.
            Assert.Equal(new[] { "4294967296", "8589934592", "0" }, values.Select(v => (string)v["Capacity"]));
            // "Not Specified" is expected to become an empty manufacturer.
            Assert.Equal(new[] { "Kingston", "Samsung", string.Empty }, values.Select(v => (string)v["Manufacturer"]));
            Assert.Equal("DIMM0", (string)values[0]["DeviceLocator"]);
            Assert.Equal("2666 MT/s", (string)values[0]["Speed"]);
        }

        [Fact]
        public void LscpuGivesSocketsTimesCores()
        {
            var audit = Agent.Resolve<IAudit>();
            // 2 sockets × 4 cores per socket gives the expected 8; threads per core do not enter.
            var lscpu = "Architecture:        x86_64\nThread(s) per core:  2\nCore(s) per socket:  4\nSocket(s):           2\n";
            List<AuditValues.Item> cores = null, failed = null;

            // audit.Get runs lscpu inside the callback, while the crafted executor is registered.
            Agent.WithCommands(new Dictionary<string, string> { { "lscpu", lscpu } }, () => cores = audit.Get(AuditFieldId.CPUCores));
            Agent.WithCommands(new Dictionary<string, string>(), () => failed = audit.Get(AuditFieldId.CPUCores));

            Assert.Equal("8", cores.Single().Value);
            // When lscpu fails, no value is expected instead of a zero.
            Assert.Empty(failed);
        }

        [Fact]
        public void CpuBreachesAlertPastFailSampleCountAndResolve()
        {
            // No process has this name, so every sample is 0% and the threshold decides.
            var data = new ProcessResourceMonitorData { ProcessName = "no process is named so", ThreshHold = -1, RespondOnThresholdOnly = true, FailSampleCount = 2, AutoResolveMinutes = 5 };
            // The cast exposes AlertCount and AlertsQueue, which IMonitor does not offer.
            var monitor = (Monitor<ResourceMonitorData, ResourceMonitorAlert>)Agent.Resolve<IMonitor>(AgentJobsTests.CpuMonitor);
            monitor.Initialize(new Hashtable { { "MonitorData", data } });

            // With a threshold of -1, every 0% sample breaches. Two breaches stay within
            // FailSampleCount, so only the third raises an alert.
            monitor.Execute();
            monitor.Execute();
            Assert.Equal(0, monitor.AlertCount);
            monitor.Execute();
            Assert.Equal(1, monitor.AlertCount);

            // Below the threshold again, an alert older than AutoResolveMinutes, counted in whole
            // time and not in the minutes part, is resolved.
            data.ThreshHold = 1000;
            // The alert is 65 minutes old, that is 1 h 5 min. TimeSpan.Minutes is 5, not over
            // AutoResolveMinutes, but the total of 65 minutes is, so it must be resolved.
            monitor.AlertsQueue[0] = new PerformanceResourceMonitorAlert("cpu", DateTime.UtcNow.AddMinutes(-65), MonitorSchedule.Automatic, 1, false, false, 5, 80, "CPU", 90);
            monitor.Execute();
            Assert.Equal(AlertStatus.Resolved, monitor.AlertsQueue.Single().AlertStatus);
        }

        /// <summary>
        /// Builds one dmidecode memory-device record with tab-indented fields, whose locators carry
        /// the bank number.
        /// </summary>
        private static string Slot(string size, string bank, string manufacturer)
        {
            return string.Join("\n", "Handle 0x0021, DMI type 17, 40 bytes", "Memory Device", "\tArray Handle: 0x0020", "\tError Information Handle: Not Provided",
                "\tTotal Width: 64 bits", "\tData Width: 64 bits", "\tSize: " + size, "\tForm Factor: DIMM", "\tSet: None", "\tLocator: DIMM" + bank,
                "\tBank Locator: BANK " + bank, "\tType: DDR4", "\tType Detail: Synchronous", "\tSpeed: 2666 MT/s", "\tManufacturer: " + manufacturer,
                "\tSerial Number: 1234", "\tAsset Tag: Not Specified", "\tPart Number: KHX2666", "\tRank: 1");
        }
    }
}
