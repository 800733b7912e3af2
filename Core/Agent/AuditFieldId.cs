/*
 * The fields an audit is asked for, one AuditValues each.
 */
namespace AlveNix.Cag.Core.Agent
{
    /// <summary>
    /// The fields an audit reports.
    /// </summary>
    public enum AuditFieldId
    {
        /// <summary>
        /// RunAudit asks for every value, in this order.
        /// </summary>
        ComputerManufacturer,
        ComputerModel,
        UUID,
        ComputerName,
        CurrentActiveUser,
        MotherBoardVendor,
        MotherBoardProduct,
        OSVersion,
        OSKernel,
        RebootRequired,
        /// <summary>
        /// OS64Bit and OSIs64Bit are separate values, and each is queried on its own.
        /// </summary>
        OS64Bit,
        OSIs64Bit,
        CPUName,
        CPUCores,
        Memory,
        DriveName,
        DriveFixationStatus,
        DriveType,
        DriveSizeTotalBytes,
        DriveSizeUsedBytes,
        MACAddress,
        NetworkType,
        DeviceType,
        AddRemoveProgramsList,
        IPAddress,
        SubnetMask
    }
}
