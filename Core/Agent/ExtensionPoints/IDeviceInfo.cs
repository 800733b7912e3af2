namespace AlveNix.Cag.Core.Agent.ExtensionPoints
{
    using System;

    public interface IDeviceInfo
    {
        bool IsServerOS { get; }

        /// <summary>
        /// The time since the device last started.
        /// </summary>
        TimeSpan LastReboot { get; }

        bool KBInstalled(string kb);

        bool USBMassStoragePluggedIn();
    }
}
