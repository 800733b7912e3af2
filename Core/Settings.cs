namespace AlveNix.Cag.Core
{
    using System.Configuration;

    /// <summary>
    /// The agent's application settings, kept in the user settings file by Save().
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The folder of the agent's shared data, such as the monitors the server assigns.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CommonAppDataFolder
        {
            get { return (string)this["CommonAppDataFolder"]; }
            set { this["CommonAppDataFolder"] = value; }
        }
    }
}
