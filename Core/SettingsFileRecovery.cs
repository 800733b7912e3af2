namespace AlveNix.Cag.Core
{
    using System.Configuration;
    using System.IO;
    using NLog;

    public static class SettingsFileRecovery
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Removes a user settings file that no longer loads, for example one cut short by a
        /// crash, so that the defaults load again. A sound file is left alone.
        /// </summary>
        public static void HealUserSettings()
        {
            try
            {
                // Reading a setting loads the file that Settings.Save() writes.
                Settings.Default.Reload();
                Logger.Debug("Settings load, CommonAppDataFolder = {0}", Settings.Default.CommonAppDataFolder);
            }
            catch (ConfigurationErrorsException e) when (e.Filename != null)
            {
                Logger.Warn("Removing the settings file {0}, which does not load: {1}", e.Filename, e.Message);
                File.Delete(e.Filename);
                Settings.Default.Reload();
            }
        }
    }
}
