using System;
using System.Collections.Generic;

namespace BrileRo.Models
{
    /// <summary>
    /// The signed-in user's settings on this device. SettingsId is Guid.Empty when none are saved
    /// yet, and LoggedInMenuId is the chosen start page, if any.
    /// </summary>
    public class UserSettings
    {
        public Guid SettingsId { get; set; }
        public Guid? LoggedInMenuId { get; set; }
        public NotificationTypeCode ServerNotificationType { get; set; }
        public string PushHandle { get; set; }
        public NotificationSettings NotificationSettings { get; set; }
        public IList<SitePropMenuDetail> Sites { get; set; }
    }

    public class NotificationSettings
    {
        public IList<NotificationSettingItem> Items { get; set; }
    }

    /// <summary>
    /// One site the user can get notifications from; IsOptedIn is bound two-way to its switch.
    /// </summary>
    public class NotificationSettingItem
    {
        public Guid NotifySiteId { get; set; }
        public string Description { get; set; }
        public bool IsOptedIn { get; set; }
    }

    public class NotificationSettingInput
    {
        public Guid NotifySiteId { get; set; }
        public bool IsOptedIn { get; set; }
    }

    /// <summary>
    /// Posted as notifySettingsStr when the settings are saved.
    /// </summary>
    public class UserNotificationSettings
    {
        public IList<NotificationSettingInput> NotifySettingInputs { get; set; }
        public UserDevice UserDeviceSettings { get; set; }
    }

    /// <summary>
    /// DeviceType is the Essentials platform; DevicePlatform is the descriptive text built by
    /// HelperUtilities.GetDevicePlatformString.
    /// </summary>
    public class UserDevice
    {
        public Guid DeviceId { get; set; }
        public Xamarin.Essentials.DevicePlatform DeviceType { get; set; }
        public string DevicePlatform { get; set; }
        public string PushHandle { get; set; }
    }
}
