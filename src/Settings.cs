using System;

namespace Britetec.Utilities
{
    public class Settings
    {
        public bool AutoUpdate { get; set; }
        public bool DisableNotifications { get; set; }
        /// <summary>
        /// Stored as UTC and handed back as local time, as LastChecked is, so 23:30 local reads back as 23:30 local
        /// after the settings file is saved and loaded.
        /// </summary>
        private DateTime _startupTime;
        public DateTime StartupTime
        {
            get { return _startupTime.ToLocalTime(); }
            set { _startupTime = value.ToUniversalTime(); }
        }
        public string LocationId { get; set; }
        /// <summary>
        /// Stored as UTC and handed back as local time, so a value set at 14:00 local reads back as
        /// 14:00 local whatever its Kind was.
        /// </summary>
        private DateTime _lastChecked;
        public DateTime LastChecked
        {
            get { return _lastChecked.ToLocalTime(); }
            set { _lastChecked = value.ToUniversalTime(); }
        }
    }
}
