using System;

namespace Britetec.Utilities
{
    public class Settings
    {
        public bool AutoUpdate { get; set; }
        public bool DisableNotifications { get; set; }
        public DateTime StartupTime { get; set; }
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
