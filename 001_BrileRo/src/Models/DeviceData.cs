using System;
using Xamarin.Essentials;

namespace BrileRo.Models
{
    /// <summary>
    /// Device settings kept in Preferences, so they last between runs. Guids are stored as text and
    /// enums as numbers.
    /// </summary>
    public static class DeviceData
    {
        private const string SiteNameKey = "SiteName";
        private const string UserNameKey = "UserName";
        private const string UserDisplayNameKey = "UserDisplayName";
        private const string UserIdKey = "UserId";
        private const string DeviceIdKey = "DeviceId";
        private const string DisplayNotificationsKey = "DisplayNotifications";
        private const string ServerNotificationTypeKey = "ServerNotificationType";
        private const string RememberMeKey = "RememberMe";

        /// <summary>
        /// Setting it also points AppInfo.APP_BASE at the site ("d" when empty), as AppInfo's
        /// static constructor does, so later requests go to the chosen site.
        /// </summary>
        public static string SiteName
        {
            get { return Preferences.Get(SiteNameKey, string.Empty); }
            set
            {
                Preferences.Set(SiteNameKey, value);
                AppInfo.APP_BASE = AppInfo.URL_BASE + "/" + (string.IsNullOrEmpty(value) ? "d" : value) + "/";
            }
        }

        public static string UserName
        {
            get { return Preferences.Get(UserNameKey, "Guest"); }
            set { Preferences.Set(UserNameKey, value); }
        }

        public static string UserDisplayName
        {
            get { return Preferences.Get(UserDisplayNameKey, string.Empty); }
            set { Preferences.Set(UserDisplayNameKey, value); }
        }

        public static Guid UserId
        {
            get { return GetGuid(UserIdKey, Constants.UserIdDefault); }
            set { Preferences.Set(UserIdKey, value.ToString()); }
        }

        /// <summary>
        /// The id the portal keeps this device's settings under; Guid.Empty until it gives one.
        /// </summary>
        public static Guid DeviceId
        {
            get { return GetGuid(DeviceIdKey, Guid.Empty); }
            set { Preferences.Set(DeviceIdKey, value.ToString()); }
        }

        public static bool DisplayNotifications
        {
            get { return Preferences.Get(DisplayNotificationsKey, false); }
            set { Preferences.Set(DisplayNotificationsKey, value); }
        }

        public static NotificationTypeCode ServerNotificationType
        {
            get { return (NotificationTypeCode)Preferences.Get(ServerNotificationTypeKey, (int)NotificationTypeCode.None); }
            set { Preferences.Set(ServerNotificationTypeKey, (int)value); }
        }

        public static bool RememberMe
        {
            get { return Preferences.Get(RememberMeKey, false); }
            set { Preferences.Set(RememberMeKey, value); }
        }

        private static Guid GetGuid(string key, Guid defaultValue)
        {
            return Guid.TryParse(Preferences.Get(key, string.Empty), out var value) ? value : defaultValue;
        }
    }
}
