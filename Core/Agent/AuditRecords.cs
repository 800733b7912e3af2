namespace AlveNix.Cag.Core.Agent
{
    /// <summary>
    /// One disk as the audit reports it. Sizes are in bytes; fixationstatus holds a
    /// DiskFixationStatusCode, or 0 while it is not known.
    /// </summary>
    public class CSAuditDiskInfo
    {
        public string deviceid;
        public long size;
        public long freespace;
        public string description;
        public long fixationstatus;
    }

    public enum DiskFixationStatusCode
    {
        FixedDrive = 1,
        FlashDrive = 2,
        CDRom = 3
    }

    /// <summary>
    /// One instance of an audit class: its class name, instance key and JSON value.
    /// </summary>
    public class wmiAuditDto
    {
        public string cls;
        public string instance;
        public string value;
    }

    /// <summary>
    /// A request for a platform's extra audit data.
    /// </summary>
    public class auditRequest
    {
    }
}
