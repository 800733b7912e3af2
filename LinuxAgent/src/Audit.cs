/*
 * Collects hardware, OS, disk, network, memory and installed-software facts about a Linux host for
 * audit fields, mostly by running system tools (dmidecode, df, lsblk, whoami, lscpu) through a
 * process executor and by reading /proc files. Init must run before AddInstances: it builds the
 * disk list from df, tags each disk with a fixation status parsed from lsblk, and caches the
 * distribution and its package list. The drive, OS and program cases of AddInstances later read
 * that cached state. AddInstances dispatches on the requested field id and appends one value per
 * instance, logging failures inside its switch instead of throwing them. Memory slot details come
 * from dmidecode type 17 output, parsed into one JSON-valued record per slot.
 */
namespace LinuxAgent
{
    using System;
    using System.Globalization;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using NLog;
    using System.IO;
    using AlveNix.Cag.Core;
    using AlveNix.Cag.Core.Agent;
    using AlveNix.Cag.Core.Serialization;
    using AlveNix.Cag.Core.Util;
    using TinyIoC;
    using System.Linq;
    using LinuxAgent.ProcFS;

    public class Audit : AuditBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public const string dmidecodepath = "/usr/sbin/dmidecode";
        public const string whoamipath = "/usr/bin/whoami";

        //Disk parameters
        public const string dfpath = "/bin/df";
        /// <summary>
        /// Block size 1 makes every size column plain bytes, and -P keeps each filesystem on a
        /// single line. -T adds the type column, so each row reads device, type, total, used,
        /// available, use%, mount, which GetDisksInfo indexes as fields 0, 1, 2, 4 and 6. The -x
        /// options drop the listed pseudo filesystems.
        /// </summary>
        public const string dfparams = "--block-size=1 --local --no-sync -P -T -x tmpfs -x procfs -x devtmpfs";

        //Find Mounted & Unmounted CD/Rom drives
        public const string lsblk = "/bin/lsblk";
        /// <summary>
        /// List format with one header row followed by NAME FSTYPE RM per device; RM is the
        /// removable flag. PopulateDisksFixationStatuses skips the first line as that header.
        /// </summary>
        public const string lsblkparams = "-l -o NAME,FSTYPE,RM";

        // Name of file that provides information about system started uptime and time passed since started.
        // STAT: http://man7.org/linux/man-pages/man5/proc.5.html
        private const string StatFilePath = "/proc/stat";


        /// <summary>
        /// Maps the chassis-type text printed by dmidecode to the code GetDeviceType returns.
        /// Lookup uses the default comparer, so it is exact and case-sensitive; text not listed
        /// here throws KeyNotFoundException, which GetDeviceType catches before returning "56".
        /// </summary>
        private static readonly Dictionary<string, string> chassisCodes = new Dictionary<string, string>
        {
            {"Other", "56"},
            {"Unknown", "56"},
            {"Desktop", "3"},
            {"Low Profile Desktop", "3"},
            {"Pizza Box", "56"},
            {"Mini Tower", "56"},
            {"Tower", "56"},
            {"Portable", "9"},
            {"Laptop", "9"},
            {"Notebook", "9"},
            {"Hand Held", "9"},
            {"Docking Station", "9"},
            {"All In One", "56"},
            {"Sub Notebook", "9"},
            {"Space-saving", "56"},
            {"Lunch Box", "56"},
            {"Main Server Chassis", "56"},
            {"Expansion Chassis", "56"},
            {"Sub Chassis", "56"},
            {"Bus Expansion Chassis", "56"},
            {"Peripheral Chassis", "56"},
            {"RAID Chassis", "56"},
            {"Rack Mount Chassis", "56"},
            {"Sealed-case PC", "56"},
            {"Multi-system", "9"},
            {"CompactPCI", "9"},
            {"AdvancedTCA", "9"},
            {"Blade", "9"},
            {"Blade Enclosing", "9"},
            {"Tablet", "9"},
            {"Convertible", "9"},
            {"Detachable", "9"},
            {"IoT Gateway", "9"},
            {"Embedded PC", "9"},
            {"Mini PC", "9"},
            {"Stick PC", "9"}
        };

        /// <summary>
        /// Replaced in Init by the list GetDisksInfo returns; every Drive* case of AddInstances
        /// walks this list, so before Init those cases add nothing.
        /// </summary>
        private List<CSAuditDiskInfo> disks = new List<CSAuditDiskInfo>();

        /// <summary>
        /// Null until Init runs; the OSVersion, OSKernel and 64-bit cases dereference it, and a
        /// resulting exception lands in AddInstances' outer catch.
        /// </summary>
        private LinuxDistribution distro;
        /// <summary>
        /// Filled once in Init, so AddRemoveProgramsList reports the packages present at that
        /// moment, not at the time of the query.
        /// </summary>
        private LinuxSoftwareInfo[] packages;

        public static bool Dmidecodeinstalled()
        {
            return File.Exists(dmidecodepath);
        }

        /// <summary>
        /// Runs whoami through the container's IProcessExecutor and returns its trimmed output, or
        /// an empty string when the command reports failure. Any exception, including a failed
        /// container resolve, is logged and rethrown to the caller.
        /// </summary>
        public static string GetCurrentUser()
        {
            string r = string.Empty;

            try
            {
                IProcessExecutor executor = TinyIoCContainer.Current.Resolve<IProcessExecutor>();
                ProcessInfo pi = new ProcessInfo(whoamipath);
                ProcessResult result = executor.Execute(pi);

                if (!result.Failed)
                {
                    r = result.StandardOutput.Trim();
                }
                else
                {
                    Logger.Warn(CultureInfo.InvariantCulture, "'{0}' failed with exit code {1}", whoamipath, result.ExitCode);
                }

                return r;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in GetCurrentUser()");
                throw;
            }
        }

        /// <summary>
        /// Asks dmidecode for one DMI string. The missing-binary check throws ApplicationException
        /// before the try, so that case is not logged here. An unregistered ProcessExecutor gives
        /// an empty string instead of an exception; other exceptions are logged and rethrown.
        /// </summary>
        public static string GetDmiDecodeString(string akeyword)
        {
            string r = string.Empty;

            if (!Dmidecodeinstalled())
            {
                throw new ApplicationException(string.Format(CultureInfo.InvariantCulture, "could not find {0}", dmidecodepath));
            }

            try
            {
                ProcessExecutor executor = null;
                // Resolves the concrete ProcessExecutor type with TryResolve, unlike the other
                // helpers, which call Resolve on IProcessExecutor and throw when it is absent.
                if (!TinyIoCContainer.Current.TryResolve(out executor))
                {
                    Logger.Warn("Can't resolve ProcessExecutor");
                    return string.Empty;
                }

                // The keyword goes into the argument string as is, for example "--string
                // system-uuid".
                ProcessInfo pi = new ProcessInfo(dmidecodepath, string.Format(CultureInfo.InvariantCulture, "--string {0}", akeyword));
                ProcessResult result = executor.Execute(pi);

                if (!result.Failed)
                {
                    r = result.StandardOutput.Trim();
                }
                else
                {
                    Logger.Warn(CultureInfo.InvariantCulture, "'{0} {1}' failed with exit code {2}", dmidecodepath, akeyword, result.ExitCode);
                }

                // Output spanning several lines is flattened to one value, e.g. "Chassis A" and
                // "Chassis B" on two lines become "Chassis A|Chassis B".
                return r.Trim().Replace(Environment.NewLine, "|");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, CultureInfo.InvariantCulture, "Error in GetDmiDecodeString({0})", akeyword);
                throw;
            }
        }

        /// <summary>
        /// Order matters: base state first, then the df disk list, then lsblk statuses written onto
        /// those same disk objects. PopulateDisksFixationStatuses only updates existing entries, so
        /// it has to follow GetDisksInfo.
        /// </summary>
        public override void Init()
        {
            base.Init();

            disks = GetDisksInfo();
            string lsblkRawOutput = GetRawDisksFixationStatuses();
            PopulateDisksFixationStatuses(lsblkRawOutput, disks);
            distro = LinuxDistribution.CurrentDistribution;
            packages = distro.SoftwareEnumerator.GetSoftware();
        }

        /// <summary>
        /// Builds its own ProcessExecutor rather than resolving one from the container. It returns
        /// an empty string on a failed run or on any exception, which makes
        /// PopulateDisksFixationStatuses return at once and leaves every disk's status untouched.
        /// </summary>
        private string GetRawDisksFixationStatuses()
        {
            var rawOutput = string.Empty;
            try
            {
                var executor = new ProcessExecutor();
                var pi = new ProcessInfo(lsblk, lsblkparams);
                var result = executor.Execute(pi);

                if (!result.Failed)
                {
                    rawOutput = result.StandardOutput.Trim();
                }
                else
                {
                    Logger.Warn(string.Format(CultureInfo.InvariantCulture, "'{0} {1}' failed with exit code {2}", lsblk, lsblkparams, result.ExitCode));
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Get Raw Disks Fixation Statuses failed");
            }

            return rawOutput;
        }

        /// <summary>
        /// Sets fixationstatus on disks whose deviceid ends with an lsblk NAME. For example, row
        /// "sr0 iso9660" marks "/dev/sr0" as CDRom, "sda1 ext4 0" marks "/dev/sda1" FixedDrive and
        /// "sdb1 vfat 1" marks "/dev/sdb1" FlashDrive. A row with only two columns and no CD type,
        /// such as "sda1 0", leaves the status unchanged. Empty output, a null or empty disk list,
        /// or a header-only output returns without changes.
        /// </summary>
        public void PopulateDisksFixationStatuses(string lsblkOutput, List<CSAuditDiskInfo> targetDisks)
        {
            if (string.IsNullOrEmpty(lsblkOutput)
                || targetDisks == null
                || !targetDisks.Any())
            {
                return;
            }

            var lines = lsblkOutput.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // A single line is only the column header, so there is no device row to apply.
            if (lines.Length < 2)
            {
                return;
            }

            // Add other CD/DVD-ROM types as they are discovered.
            // isofs, iso9660 are the common types.
            // cdfs, iso13490, hsf, udf (Universal Disk Format) are types seen in VMs.
            var cdRomTypes = new[] { "isofs", "iso9660", "iso13490", "cdfs", "hsf", "udf" };

            // Columns\Example: NAME FSTYPE RM
            // Rows\Examples:
            // sda1 0 = Mounted fixed drive
            // sda2 ext4 0 = Mounted fixed drive with valid FSTYPE
            // sda3 swap 1 = Mounted removable drive with valid FSTYPE
            // sdb     = Not mounted fixed or removable drive
            // sr0 iso9660 = Mounted CD drive
            // sr0      = Not mounted CD drive (Maybe due to no disk in the drive)
            for (int iRow = 1; iRow < lines.Length; iRow++)
            {
                try
                {
                    // Empty FSTYPE or RM cells collapse on the space split, so a row can yield
                    // one, two or three columns and later columns shift left.
                    var cols = lines[iRow].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    var diskName = cols.Length > 0 ? cols[0].Trim() : string.Empty;

                    // Skip if we can't identify the disk name.
                    if (string.IsNullOrEmpty(diskName))
                    {
                        continue;
                    }

                    // Suffix match with the first hit winning: "sda1" matches "/dev/sda1". A null
                    // deviceid throws here, and the per-row catch skips that row.
                    var matchingDisk = targetDisks.FirstOrDefault(d => d.deviceid.EndsWith(diskName, StringComparison.InvariantCulture));

                    // Skip if there is no matching disk.
                    if (matchingDisk == null)
                    {
                        continue;
                    }

                    // A CD filesystem type takes precedence over the RM column; the type is
                    // lowercased before comparison, so "ISO9660" also matches.
                    if (cols.Length > 1 && cdRomTypes.Contains(cols[1].ToLowerInvariant().Trim()))
                    {
                        matchingDisk.fixationstatus = (long)DiskFixationStatusCode.CDRom;
                    }
                    else if (cols.Length > 2)
                    {
                        // RM "0" means fixed; any other value, such as "1", is recorded as a flash
                        // drive.
                        matchingDisk.fixationstatus = cols[2].Trim() == "0"
                            ? (long)DiskFixationStatusCode.FixedDrive
                            : (long)DiskFixationStatusCode.FlashDrive;
                    }
                }
                catch (Exception ex)
                {
                    // Catching per row means one malformed line is logged and the remaining rows
                    // are still processed.
                    Logger.Warn(ex, $"Populate Disks Fixation Statuses failed to parse row: {lines[iRow]}");
                }
            }
        }

        /// <summary>
        /// Runs df and turns each data row into a disk record. For example, "/dev/sda1 ext4
        /// 105000000000 40000000000 60000000000 40% /" gives deviceid "/dev/sda1", size
        /// 105000000000, freespace 60000000000 (the available column) and description "ext4 mounted
        /// on /". A parse error or short row is logged, and the records built before it are still
        /// returned.
        /// </summary>
        private List<CSAuditDiskInfo> GetDisksInfo()
        {
            List<CSAuditDiskInfo> disks = new List<CSAuditDiskInfo>();
            string dfOutput = string.Empty;

            try
            {
                IProcessExecutor executor = TinyIoCContainer.Current.Resolve<IProcessExecutor>();
                ProcessInfo pi = new ProcessInfo(dfpath, dfparams);
                ProcessResult result = executor.Execute(pi);

                if (!result.Failed)
                {
                    dfOutput = result.StandardOutput.Trim();
                }
                else
                {
                    Logger.Warn(string.Format(CultureInfo.InvariantCulture, "'{0} {1}' failed with exit code {2}", dfpath, dfparams, result.ExitCode));
                    return disks;
                }

                List<string> outputlines = new List<string>(dfOutput.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
                // Drops the header row. When df prints nothing, the list is empty and RemoveAt
                // throws; the catch below then returns an empty list.
                outputlines.RemoveAt(0);
                // Clears the field list, while the records go into the local list of the same
                // name, which Init then assigns to the field.
                this.disks.Clear();

                foreach (string line in outputlines)
                {
                    // Fields are split on spaces, so field 6 holds the mount point only up to its
                    // first space.
                    string[] fields = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    CSAuditDiskInfo info = new CSAuditDiskInfo
                    {
                        deviceid = fields[0],
                        size = long.Parse(fields[2]),
                        freespace = long.Parse(fields[4]),
                        description = string.Format(CultureInfo.InvariantCulture, "{0} mounted on {1}", fields[1], fields[6])
                    };

                    disks.Add(info);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error in GetDisksInfo()");
            }

            return disks;
        }

        /// <summary>
        /// Calls base.AddInstances, then appends instances for the one field id requested; ids
        /// without a case add nothing. Each case calls values.Add() before computing the value, so
        /// if the value computation throws, the new instance stays in values with its value unset,
        /// and the outer catch logs the field id at debug level only.
        /// </summary>
        public override void AddInstances(AuditValues values)
        {
            base.AddInstances(values);

            try
            {
                Logger.Debug("Getting {0}", values.FieldId);
                switch (values.FieldId)
                {
                    case AuditFieldId.ComputerManufacturer:
                        var manuf = values.Add();
                        manuf.InstanceName = Environment.MachineName;
                        manuf.Value = GetDmiDecodeString("system-manufacturer");
                        break;
                    case AuditFieldId.ComputerModel:
                        var model = values.Add();
                        model.InstanceName = Environment.MachineName;
                        model.Value = GetDmiDecodeString("system-product-name");
                        break;
                    case AuditFieldId.UUID:
                        var uuid = values.Add();
                        // UUID uses a fixed instance name instead of the machine name used by most
                        // other single-value cases.
                        uuid.InstanceName = "Not available";
                        uuid.Value = GetDmiDecodeString("system-uuid");
                        break;
                    case AuditFieldId.ComputerName:
                        var name = values.Add();
                        name.InstanceName = Environment.MachineName;
                        name.Value = Environment.MachineName;
                        break;
                    case AuditFieldId.CurrentActiveUser:
                        var user = values.Add();
                        user.InstanceName = Environment.MachineName;
                        user.Value = GetCurrentUser();
                        break;
                    case AuditFieldId.MotherBoardVendor:
                        var mvendor = values.Add();
                        mvendor.InstanceName = Environment.MachineName;
                        mvendor.Value = GetDmiDecodeString("baseboard-manufacturer");
                        break;
                    case AuditFieldId.MotherBoardProduct:
                        var mprod = values.Add();
                        mprod.InstanceName = Environment.MachineName;
                        mprod.Value = GetDmiDecodeString("baseboard-product-name");
                        break;
                    case AuditFieldId.OSVersion:
                        var ver = values.Add();
                        ver.InstanceName = distro.Name;
                        ver.Value = distro.Release;
                        break;
                    case AuditFieldId.OSKernel:
						var ker = values.Add();
						ker.InstanceName = distro.Name;
						ker.Value = distro.KernelVersion;
                        break;
                    case AuditFieldId.RebootRequired:
                        var r = values.Add();
                        r.InstanceName = Environment.MachineName;
                        // bool.ToString gives "True" or "False", so it is lowercased to "true" or
                        // "false" here, unlike the 64-bit cases below.
                        r.Value = IsRebootNeeded().ToString().ToLowerInvariant();
                        break;
                    case AuditFieldId.OS64Bit:
                    // Both field ids share one case and report the same value.
                    case AuditFieldId.OSIs64Bit:
                        var b64 = values.Add();
                        b64.InstanceName = distro.Name;
                        b64.Value = distro.Is64Bit.ToString();
                        break;
                    case AuditFieldId.CPUName:
                        var cpu = values.Add();
						// The same CPU name is used as both the instance name and the value.
						string cpuName = ProcFSReader.ReadProcFsFileKey("/proc/cpuinfo", "model name");
						Logger.Info(String.Format(CultureInfo.InvariantCulture, "DEBUG: CPU - {0}", cpuName));
                        cpu.InstanceName = cpuName;
                        cpu.Value = cpuName;
                        break;
                    case AuditFieldId.CPUCores:
						int cpuCoresCount = GetNumberOfPhysicalCores();
						Logger.Info(String.Format(CultureInfo.InvariantCulture, "DEBUG: CPU Cores - {0}", cpuCoresCount));
						// The core count is added only when positive: GetNumberOfPhysicalCores
						// gives -1 when lscpu fails and 0 when it lacks either needed line.
						if(cpuCoresCount > 0)
						{
							var cpuCores = values.Add();
							cpuCores.InstanceName = Environment.MachineName;
							cpuCores.Value = cpuCoresCount.ToString();
						}
                        break;
                    case AuditFieldId.Memory:
                        var mem = values.Add();
                        mem.InstanceName = Environment.MachineName;
                        string memTotal = ProcFSReader.ReadProcFsFileKey("/proc/meminfo", "MemTotal");
                        // MemTotal is in kB, e.g. "16318012 kB" trims to "16318012", and times
                        // 1024 gives 16709644288 bytes.
                        memTotal = memTotal.TrimEnd(' ', 'k', 'B');
                        mem.Value = (ulong.Parse(memTotal) * 1024).ToString();
                        break;
                    case AuditFieldId.DriveName:
                        // Every Drive* case walks the same disks list with deviceid as the
                        // instance name, so values for one drive line up across fields.
                        foreach (CSAuditDiskInfo disk in disks)
                        {
                            var driveName = values.Add();
                            driveName.InstanceName = disk.deviceid;
                            driveName.Value = disk.deviceid;
                        }
                        break;
                    case AuditFieldId.DriveFixationStatus:
                        // disk.fixationstatus set previously to default or from PopulateDisksFixationStatuses().
                        foreach (CSAuditDiskInfo disk in disks)
                        {
                            var driveStatus = values.Add();
                            driveStatus.InstanceName = disk.deviceid;
                            driveStatus.Value = disk.fixationstatus.ToString();
                        }
                        break;
                    case AuditFieldId.DriveType:
                        foreach (CSAuditDiskInfo disk in disks)
                        {
                            var driveLabel = values.Add();
                            driveLabel.InstanceName = disk.deviceid;
                            // Description built by GetDisksInfo as "<fstype> mounted on <mount
                            // point>".
                            driveLabel.Value = disk.description;
                        }
                        break;
                    case AuditFieldId.DriveSizeTotalBytes:
                        foreach (CSAuditDiskInfo disk in disks)
                        {
                            var driveSize = values.Add();
                            driveSize.InstanceName = disk.deviceid;
                            driveSize.Value = disk.size.ToString();
                        }
                        break;
                    case AuditFieldId.DriveSizeUsedBytes:
                        foreach (CSAuditDiskInfo disk in disks)
                        {
                            var driveSize = values.Add();
                            driveSize.InstanceName = disk.deviceid;
                            // Used is the size less disk.freespace, which GetDisksInfo fills from
                            // df's available column.
                            driveSize.Value = (disk.size - disk.freespace).ToString();
                        }
                        break;
                       
                    case AuditFieldId.MACAddress:
                        // One instance per interface, keyed by interface Name, including
                        // interfaces without a hardware address.
                        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            var ad = values.Add();
                            ad.InstanceName = adapter.Name;
                            ad.Value = StringUtil.FormatMACAddress(adapter?.GetPhysicalAddress()?.ToString()?.XmlBadCharRemove());
                            Logger.Warn(String.Format(CultureInfo.InvariantCulture, "found {0}-{1}", adapter.Name, adapter.GetPhysicalAddress().ToString()));
                        }
                        break;
                    case AuditFieldId.NetworkType:
                        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            var adapterType = values.Add();
                            adapterType.InstanceName = adapter.Name;
                            // The NetworkInterfaceType enum name, such as "Ethernet" or
                            // "Loopback", is passed through XmlBadCharRemove.
                            adapterType.Value = adapter?.NetworkInterfaceType.ToString()?.XmlBadCharRemove();
                        }
                        break;
                    case AuditFieldId.DeviceType:
                        var devType = values.Add();
                        devType.InstanceName = "System Enclosure";
                        // GetDeviceType never throws; it falls back to "56".
                        devType.Value = GetDeviceType();
                        break;
                    case AuditFieldId.AddRemoveProgramsList:
                        // Packages cached in Init, with the package name as the instance and the
                        // version as the value.
                        foreach (LinuxSoftwareInfo pack in packages)
                        {
                            var pa = values.Add();
                            pa.InstanceName = pack.name;
                            pa.Value = pack.version;
                        }
						Logger.Debug("Applications done.");
						break;
                    case AuditFieldId.IPAddress:
                        // This inner catch keeps the addresses added before a failure and keeps
                        // the error away from the outer catch.
                        try
                        {
                            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                            {
                                foreach (UnicastIPAddressInformation uni in adapter.GetIPProperties().UnicastAddresses)
                                {
                                    // Only IPv4 addresses are reported. The instance name is the
                                    // adapter Description, whereas the MAC and network-type cases
                                    // use Name.
                                    if (uni.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        var ad = values.Add();
                                        ad.InstanceName = adapter.Description;
                                        ad.Value = uni.Address.ToString();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(e, "Could not get IPs.");
                        }
                        break;
                    case AuditFieldId.SubnetMask:
                        try
                        {
                            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                            {
                                foreach (UnicastIPAddressInformation uni in adapter.GetIPProperties().UnicastAddresses)
                                {
                                    if (uni.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                                    {
                                        var ad = values.Add();
                                        ad.InstanceName = adapter.Description;
                                        ad.Value = uni.IPv4Mask.ToString();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(e, "Could not get subnet mask.");
                        }
                        break;
                }
            }
            catch (Exception)
            {
                Logger.Debug("Failed adding audit value for Field ID : {0}", values.FieldId);
            }
        }

        /// <summary>
        /// Reads the "btime" line of /proc/stat, which holds whole seconds since the Unix epoch.
        /// For example, "btime 3600" becomes one hour after the epoch in UTC, then converted to
        /// local time. Every failure path, including a missing file, a missing or malformed line,
        /// or an exception, returns DateTime.MinValue.
        /// </summary>
        public override DateTime LastRebootTime()
        {
            try
            {
                if (!File.Exists(StatFilePath))
                {
                    Logger.Warn("Failed to read last boot time. File {file} not found", StatFilePath);
                    return DateTime.MinValue;
                }

                // ReadLines is lazy, so reading stops at the first line starting with "btime".
                var bootTimeLine = File.ReadLines(StatFilePath).FirstOrDefault(l => l.StartsWith("btime"));
                if (string.IsNullOrWhiteSpace(bootTimeLine))
                {
                    Logger.Warn("Failed to read last boot time. 'btime' line not found in {file}", StatFilePath);
                    return DateTime.MinValue;
                }

                var timesLine = bootTimeLine.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Some basic validation - make sure we entered correct line if we read from file.
                if (timesLine.Length != 2)
                {
                    Logger.Warn("Unexpected 'btime' line format: {line}", bootTimeLine);
                    return DateTime.MinValue;
                }

                // TryParse rejects a non-numeric value and values outside the long range, without
                // throwing.
                if (!long.TryParse(timesLine[1], out long bootSeconds))
                {
                    Logger.Warn("Failed to parse boot timestamp: {boottime}", timesLine[1]);
                    return DateTime.MinValue;
                }

                // January 1, 1970 is the Unix Epoch in which 'btime' is being read, so add to this value to get final result.
                var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime bootTime = unixEpoch.AddSeconds(bootSeconds).ToLocalTime();
                Logger.Debug("Boot time parsed successfully: {bootTime}", bootTime);
                return bootTime;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read last boot time");
                return DateTime.MinValue;
            }
        }

        public override string GetDeviceDescription()
        {
            return null;
        }

        /// <summary>
        /// Returns one record per memory slot from dmidecode type 17. A missing binary, a failed
        /// run or any exception gives an empty array; in the catch the exception itself is not
        /// logged.
        /// </summary>
        public override wmiAuditDto[] GetMemoryInformation()
        {
            if (!Dmidecodeinstalled())
            {
                Logger.Warn("Could not find dmidecode. No memory related information will be available in the audit.");
                return new wmiAuditDto[] { };
            }

            List<wmiAuditDto> results = new List<wmiAuditDto>();
            try
            {
                IProcessExecutor executor = TinyIoCContainer.Current.Resolve<IProcessExecutor>();
                ProcessInfo pi = new ProcessInfo(dmidecodepath, "-t 17");
                ProcessResult result = executor.Execute(pi);

                if (!result.Failed)
                {
                    var memoryInformation = result.StandardOutput.Trim();
                    // GetMemoryWMIAuditDtos is lazily evaluated, so slot parsing runs here inside
                    // the try; an exception from any slot discards all slots.
                    results.AddRange(GetMemoryWMIAuditDtos(memoryInformation));
                }
                else
                {
                    Logger.Warn("GetMemoryInformation - Dmidecode failed. No memory related information will be available in the audit.");
                }
            }
            catch (Exception)
            {
                Logger.Warn("GetMemoryInformation - Dmidecode failed. No memory related information will be available in the audit.");
            }

            return results.ToArray();
        }

        /// <summary>
        /// Splits dmidecode output into blocks on blank lines, skips the first block, and reads
        /// each remaining block by fixed line positions. Each block must follow the layout shown
        /// below; a block with fewer than 18 lines throws IndexOutOfRangeException when the
        /// sequence is enumerated.
        /// </summary>
        internal IEnumerable<wmiAuditDto> GetMemoryWMIAuditDtos(string info)
        {
            //split memory slots
            string[] slots = info.Split(new[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            // skip first since dmidecoded prints a header for type 17, that's not part of the info we want
            return slots.Skip(1).Select(s =>
                {
                    // output lines are in format "  Bank Locator: Bank 1". would have been better to use dmidecode to generate the output but the older distros doesn't
                    // have the option to print it kv format. (-q).
                    var slotLines = s.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    // line[0] = "Handle 0x0021, DMI type 17, 40 bytes"
                    // line[1] = "Memory Device"
                    // line[2] = "	Array Handle: 0x0020"
                    // line[3] = "	Error Information Handle: Not Provided"
                    // line[4] = "	Total Width: Unknown"
                    // line[5] = "	Data Width: Unknown"
                    // line[6] = "	Size: 4096 MB"
                    // line[7] = "	Form Factor: DIMM"
                    // line[8] = "	Set: None"
                    // line[9] = "	Locator: ChannelA-DIMM0"
                    // line[10] = "	Bank Locator: BANK 0"
                    // line[11] = "	Type: DDR3"
                    // line[12] = "	Type Detail: Synchronous"
                    // line[13] = "	Speed: 1600 MHz"
                    // line[14] = "	Manufacturer: Kingston"
                    // line[15] = "	Serial Number: 12345678"
                    // line[16] = "	Asset Tag: 12345678"
                    // line[17] = "	Part Number: 0x9B9B"
                    // line[18] = "	Rank: 1"
                    // line[19] = "	Configured Clock Speed: Unknown"
                    // line[20] = "	Minimum Voltage: Unknown"
                    // line[21] = "	Maximum Voltage: Unknown"
                    // line[22] = "	Configured Voltage: Unknown"

                    var bankLabel = ExtractValue(slotLines[10]);
                    // Size text such as "4096 MB" becomes 4294967296 bytes in ParseMemorySize
                    // below.
                    var size = ExtractValue(slotLines[6]);
                    var locator = ExtractValue(slotLines[9]);
                    var formFactor = ExtractValue(slotLines[7]);
                    var manufacturer = ExtractValue(slotLines[14]);
                    var type = ExtractValue(slotLines[11]);
                    var partNumber = ExtractValue(slotLines[17]);
                    var serialNumber = ExtractValue(slotLines[15]);
                    var speed = ExtractValue(slotLines[13]);

                    // parse memory size label in the form xxx {MB|GB}
                    long capacity = ParseMemorySize(size);

                    // Capacity is passed on as a decimal string of bytes.
                    wmiAuditDto dto = GetMemoryWMIAuditDto(bankLabel, capacity.ToString(), locator, formFactor, manufacturer, type, partNumber, serialNumber, speed);

                    Logger.Debug(String.Format(CultureInfo.InvariantCulture, "GetMemoryInformation - {0}", dto.value));
                    return dto;
                });
        }

        // takes "123456 MB" and converts to 123456 * 1024 * 1024
        private long ParseMemorySize(string sz)
        {
            // Examples: "4096 MB" gives 4294967296, "8 GB" gives 8589934592, and "No Module
            // Installed" gives 0 because "No" fails TryParse. With any other unit the bare number
            // is kept unscaled. Text without a space is parsed whole, and null or unparsable text
            // gives 0.
            long size = 0;

            if (!String.IsNullOrEmpty(sz) && sz.Contains(" "))
            {
                // string format: "XXXX [M|G]B"
                var parts = sz.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

                if (parts.Length >= 2)
                {
                    // XXX
                    long.TryParse(parts[0], out size);

                    // Units compare after upper-casing, so "mb" and "Gb" also scale.
                    if (parts[1].ToUpperInvariant().Equals("MB"))
                        size = size * 1024 * 1024;

                    if (parts[1].ToUpperInvariant().Equals("GB"))
                        size = size * 1024 * 1024 * 1024;
                }
            }
            else
            {
                // symple string with bytes, either convertible to a long or empty
                long.TryParse(sz, out size);
            }
            return size;
        }

        /// <summary>
        /// Returns the text after the first colon, trimmed: "\tSize: 4096 MB" gives "4096 MB". Text
        /// without a colon is returned trimmed, and null or empty text gives an empty string.
        /// </summary>
        private string ExtractValue(string labelAndValue)
        {
            // remove the label, return trimmed value
            if (String.IsNullOrEmpty(labelAndValue))
                return String.Empty;

            if (!labelAndValue.Contains(":"))
                return labelAndValue.Trim();

            // Only the first colon counts, so a value that itself contains colons keeps them.
            return labelAndValue.Substring(labelAndValue.IndexOf(":") + 1).Trim();
        }

        /// <summary>
        /// Builds one slot record with a fixed class name and the bank label as instance; the value
        /// is the JSON of the named properties. The bank label is stored as is, while every other
        /// property goes through PurgeUnavailable.
        /// </summary>
        private wmiAuditDto GetMemoryWMIAuditDto(string bankLabel, string capacity, string deviceLocator, string formFactor, string manufacturer, string memoryType, string partNumber, string serialNumber, string speed)
        {
            wmiAuditDto item = new wmiAuditDto
            {
                cls = "MellalioCustom/MemorySlots",
                instance = bankLabel
            };

            var dto = new {
                DeviceBankLabel = bankLabel,
                Capacity = StringUtil.PurgeUnavailable(capacity),
                DeviceLocator = StringUtil.PurgeUnavailable(deviceLocator),
                FormFactor = StringUtil.PurgeUnavailable(formFactor),
                Manufacturer = StringUtil.PurgeUnavailable(manufacturer),
                MemoryType = StringUtil.PurgeUnavailable(memoryType),
                PartNumber = StringUtil.PurgeUnavailable(partNumber),
                SerialNumber = StringUtil.PurgeUnavailable(serialNumber),
                Speed = StringUtil.PurgeUnavailable(speed)
            };

            item.value = JsonConvert.SerializeObject(dto, SerializationOption.Default);

            return item;
        }

        public override void AuditExtra(auditRequest ar)
        {
        }

        public override bool IsRebootNeeded()
        {
            // A reboot counts as needed only while this marker file exists.
            return File.Exists("/var/run/reboot-required");
        }
		
		/// <summary>
		/// Runs lscpu and multiplies "Core(s) per socket" by "Socket(s)"; for example 4 and 2 give
		/// 8. A missing line leaves its count at 0, making the product 0, and a failed run returns
		/// -1. int.Parse or resolve exceptions propagate to AddInstances' outer catch.
		/// </summary>
		private int GetNumberOfPhysicalCores()
		{
        IProcessExecutor executor = TinyIoCContainer.Current.Resolve<IProcessExecutor>();
        ProcessInfo pi = new ProcessInfo("lscpu", "");
        ProcessResult result = executor.Execute(pi);

        if (!result.Failed)
            {
				int numberOfCoresPerSocket = 0;
				int numberOfSockets = 0;
            	var lscpuOutputLines = result.StandardOutput.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            	foreach(string lscpuOutputLine in lscpuOutputLines)
            	{
            		if(lscpuOutputLine.ToLower().Contains("core(s) per socket"))
            		{
            			// The text after the first colon is parsed; int.Parse accepts the
            			// surrounding spaces, as in " 4".
            			numberOfCoresPerSocket = int.Parse(lscpuOutputLine.Split(':')[1]);
            		}
            		
            		// Only the Socket(s) line holds "socket(s)": "Core(s) per socket" does not.
            		if(lscpuOutputLine.ToLower().Contains("socket(s)"))
            		{
            			numberOfSockets = int.Parse(lscpuOutputLine.Split(':')[1]);
            		}
            	}
				// Multiplying number of cores per socket and number of sockets we get the value for
				// number of physical cores
            	return numberOfSockets*numberOfCoresPerSocket;
            }
			
			Logger.Info("Audit - Could not get the value of NumberOfCores" );
			return -1;
    	}

        /// <summary>
        /// Maps dmidecode's chassis type to a code through chassisCodes, using "Main Server
        /// Chassis" when the result is empty. A missing dmidecode, an unlisted name, or several
        /// chassis joined as "A|B" all end in the catch, and the method returns "56".
        /// </summary>
        static string GetDeviceType()
        {
            try
            {
                var deviceChassisName = GetDmiDecodeString(@"chassis-type");

                // fallback to "Main Server Chassis"
                return chassisCodes[string.IsNullOrEmpty(deviceChassisName) ? "Main Server Chassis" : deviceChassisName];
            }
            catch (Exception e)
            {
                Logger.Warn("GetDeviceType failed with error - " + e.Message);
            }

            return "56";
        }
	}
}
