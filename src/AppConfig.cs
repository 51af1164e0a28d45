/*
 * Reads and writes string settings in the appSettings section of the executable's own config file.
 * Every call opens the file afresh, so a Get sees whatever the last Set saved.
 */
using System;
using System.Configuration;
using System.Windows.Forms;

namespace tubetilla
{
    class AppConfig
    {
        static String appPath = Application.ExecutablePath;

        public static void Set(String key, String value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(appPath);
            // A missing key is added first, because the assignment below goes through the indexer
            // and would get null for an unknown key.
            if (config.AppSettings.Settings[key] == null)
            {
                KeyValueConfigurationElement kvce = new KeyValueConfigurationElement(key, value);
                config.AppSettings.Settings.Add(kvce);
            }
            config.AppSettings.Settings[key].Value = value;
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(key);
        }

        public static String Get(String key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(appPath);
            if (config.AppSettings.Settings[key] != null)
            {
                return config.AppSettings.Settings[key].Value;
            }

            // A missing key reads as an empty string, never null, so callers test Length or
            // IsNullOrEmpty.
            return String.Empty;
        }
    }
}
