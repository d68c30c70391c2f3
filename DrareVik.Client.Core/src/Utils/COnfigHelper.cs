/*
 * Reads and writes appSettings entries in the executable's configuration file, opening the file
 * afresh on each call. ReadKey returns null for an absent key. SetKey only updates an entry that
 * already exists, and saves the file at once.
 */
using System.Configuration;

namespace DrareVik.Client.Core.Utils
{
    public class ConfigHelper
    {
        public static string ReadKey(string key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var con = config.AppSettings.Settings[key];
            if (con != null)
                return config.AppSettings.Settings[key].Value.ToString();
            else
                return null;
        }

        public static void SetKey(string key, string value = "")
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings[key].Value = value;
            config.Save();
        }
    }
}
