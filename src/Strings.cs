/*
 * Holds the settings keys, user-facing status texts and folder paths shared by the updater
 * classes. The paths are rebuilt on each access under the common application data folder. Each
 * path ends in a backslash, so callers can append names directly.
 */
using System;

namespace Britetec.Utilities
{
    public static class Strings
    {
        public const char TAB = '\t';
        public const string SettingsFile = "Settings.json";
        public const string EnableAutoUpdate = "AutoUpdate";
        public const string WakeupTime = "WakeupTime";
        public const string DisableNotifications = "DisableNotifications";
        public const string Title = "MivoNo Updater2";
        public const string LocationId = "LocationId";
        public const string UpdatesWaiting = "Updates waiting for install.";
        public const string DownloadingUpdates = "Downloading updates...";
        public const string NoUpdatesFound = "No Updates Found";
        public const string CheckingForUpdates = "Checking for updates...";
        public const string PleaseSelectLocation = "Please select a location.";
        public const string StartingAutoUpdate = "Starting auto update.";
        public const string RequirementsNotMet = "Cannot update, requirements not met.";

        public static string LogPath => string.Format(@"{0}\GalriNex\Log\Updater\", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        public static string UpdaterDirectory => string.Format(@"{0}\GalriNex\Updater\", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        /// <summary>
        /// Backup and Downloads are subfolders of the updater folder too; GetLocationIds skips them
        /// only because they hold no Computer.txt.
        /// </summary>
        public static string BackupDirectory => string.Format(@"{0}\GalriNex\Updater\Backup\", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        public static string DownloadFolder => string.Format(@"{0}\GalriNex\Updater\Downloads\", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
    }
}
