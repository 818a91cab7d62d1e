/*
 * Loads the updater's Settings from a JSON file when constructed, and falls back to defaults and
 * rewrites the file when it is missing or cannot be read as Settings. The path is built by joining
 * the updater directory and settings file name strings. The defaults turn auto-update on, leave
 * notifications enabled, set the startup time to 23:30 today and record the last check as now.
 * SaveSettings serializes the current Settings and writes them back, logging the content and
 * swallowing any failure.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;

namespace Britetec.Utilities
{
    public class UpdaterSettings
    {
        public Settings Settings { get; set; }


        public UpdaterSettings()
        {
            if (!File.Exists(string.Format("{0}{1}", Strings.UpdaterDirectory, Strings.SettingsFile)))
            {
                Settings = new Settings { AutoUpdate = true, DisableNotifications = false, 
                    StartupTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23,
                    30, 0), LastChecked = DateTime.Now};

                SaveSettings();
            }
            else
            {
                // The file is read outside the try, so an I/O error here escapes the constructor
                // instead of leading to the default fallback.
                var textData = File.ReadAllText(string.Format("{0}{1}", Strings.UpdaterDirectory, Strings.SettingsFile));
                try
                {
                    var s = new JavaScriptSerializer().Deserialize<Settings>(textData);
                    // A file holding JSON null deserializes to null, and throwing here sends it
                    // down the same default-and-save path as malformed JSON.
                    if (s == null) throw new InvalidDataException("Settings.json holds no settings");
                    Settings = s;
                }
                catch (Exception)
                {
                    // The raw text is logged before the defaults overwrite it on disk.
                    Log.WriteLog(string.Format("Invalid settings, writing default settings - {0}", textData));
                    Settings = new Settings
                    {
                        AutoUpdate = true,
                        DisableNotifications = false,
                        StartupTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 30, 0),
                        LastChecked = DateTime.Now
                    };
                    SaveSettings();
                }

            }
        }

        public string Serialize()
        {
            return new JavaScriptSerializer().Serialize(Settings);
        }

        public void SaveSettings()
        {
            try
            {
                Log.WriteLog("--- Saving Settings ---");
                var content = Serialize();
                Log.WriteLog(string.Format("--- Settings: {0} ---", content));
                File.WriteAllText(string.Format("{0}{1}", Strings.UpdaterDirectory, Strings.SettingsFile), content);
                Log.WriteLog("--- Settings Saved ---");
            }
            catch (Exception e)
            {
                // Errors are only logged, so callers cannot tell whether the file was written.
                Log.Instance.WriteLog(e, Verbosity.Error);
            }
        }
    }
}
