/*
 * Loads the menu and then the user's settings from the server, and fills a start-page picker and a
 * list of notification opt-ins from them. The Save button, a "BackTapped" message naming this
 * page, or a "NewMenuItemRequested" message all run SaveChanges, which posts the chosen menu id
 * and the notification choices as form fields. SetMenuDictionaries must run before the settings
 * are handled, because it sets the default selection and _hasLogin, which decide what is shown.
 * The fields hold the state that the loading code, the picker handler and the save code share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Toasts;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using BrileRo.Classes;
using BrileRo.ContentViews;
using BrileRo.Helpers;
using BrileRo.Interfaces;
using BrileRo.Models;
using BrileRo.Utilities;
using mobile.Models;
using PickerIos = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker;

namespace BrileRo.Pages
{
    public partial class SettingsPage : HeaderPage
    {
        #region Fields
        /// <summary>
        /// Maps a menu id string to its title, ignoring case; _menuNameDictionary is the reverse
        /// map, so ids and titles must each be unique among the selectable items for ToDictionary
        /// to build them.
        /// </summary>
        private IDictionary<string, string> _menuIdDictionary;
        private IDictionary<string, string> _menuNameDictionary;
        /// <summary>
        /// This is the logged-in page's menu id, or the empty-Guid string paired with the name
        /// "Default" when that page is not one of the choices.
        /// </summary>
        private string _defaultMenuItemKey;
        private string _defaultMenuItemName;
        /// <summary>
        /// Holds the current picker choice; SaveChanges sends it as an empty string when it equals
        /// the default key.
        /// </summary>
        private string _menuItemKey;
        private string _menuItemName;
        private UserSettings _userSettings;
        private IList<NotificationSettingItem> _notificationSettingItems;
        /// <summary>
        /// True when the menu contains a Login item; it decides which layout is shown.
        /// </summary>
        private bool _hasLogin;
        /// <summary>
        /// False when the settings call returned NotAuthenticated; SaveChanges then posts nothing.
        /// </summary>
        private bool _isAuthenticated;
        #endregion

        #region Constructors
        public SettingsPage() : base(new HeaderPageParms {ScrollEnabled = false, ShowNotificationIcon = false})
        {
            InitializeComponent();
            // DisplaySettings is async void, so the constructor does not wait for it and the
            // subscriptions below are registered while loading is still under way.
            DisplaySettings();

            // SaveChanges removes both subscriptions first, so each one triggers at most one save.
            MessagingCenter.Subscribe<MsgCenterMessage>(this, "NewMenuItemRequested", async sender => await SaveChanges());
            MessagingCenter.Subscribe<MsgCenterMessage, string>(this, "BackTapped", async (sender, arg) =>
            {
                // Saves only when the message text contains "SettingsPage" (ordinal match), so
                // back taps on other pages are ignored.
                if (arg.IndexOf("SettingsPage", StringComparison.Ordinal) != -1)
                {
                    await SaveChanges();
                }
            });
        }
        #endregion

        #region Methods
        public async void DisplaySettings()
        {
            IsBusy = true;
            HeaderLabel = Globalization.TXT_SETTINGS;
            // The menu is fetched before the settings; a network failure replaces the page content
            // with an ErrorView and stops.
            var menuResponse = await MenuUtilities.GetMenuAsync(null);
            if (menuResponse.StatusCode == ApiStatusCode.NetworkFailure)
            {
                HeaderPageContent = new ErrorView(null, "Network Error", menuResponse.StatusText);
                IsBusy = false;
                return;
            }
            SetMenuDictionaries(menuResponse.Data.MenuList);

            var settingsResponse = await SettingsUtilities.GetUserSettingsAsync();

            if (settingsResponse.StatusCode == ApiStatusCode.NetworkFailure)
            {
                HeaderPageContent = new ErrorView(null, "Network Error", settingsResponse.StatusText);
                IsBusy = false;
                return;
            }

            // Only Success, NotAuthenticated and NoDataReturned continue; any other status shows a
            // five-second error toast and disables the page.
            if (settingsResponse.StatusCode != ApiStatusCode.Success && settingsResponse.StatusCode != ApiStatusCode.NotAuthenticated && settingsResponse.StatusCode != ApiStatusCode.NoDataReturned)
            {
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, Globalization.TXT_ERROR, Globalization.TXT_ERROR_RETRIEVING_SETTINGS, 5, this);
                IsBusy = false;
                IsDisabled = true;
                return;
            }

            _userSettings = settingsResponse.Data;
            DeviceData.ServerNotificationType = _userSettings.ServerNotificationType;

            _isAuthenticated = settingsResponse.StatusCode != ApiStatusCode.NotAuthenticated;

            // User settings appear only when the user is authenticated and the menu has a login;
            // the logged-out layout appears only when a login exists but the user is not
            // authenticated.
            if (!_isAuthenticated || !_hasLogin)
            {
                UserSettingsLayout.IsVisible = false;
                LoggedOutLayout.IsVisible = _hasLogin;
            }
            else
            {
                UserSettingsLayout.IsVisible = true;
                LoggedOutLayout.IsVisible = false;
                if (settingsResponse.StatusCode == ApiStatusCode.NoDataReturned)
                {
                    await HelperUtilities.DisplayToast(ToastNotificationType.Warning, Globalization.TXT_WARNING,  settingsResponse.StatusText, 2, this);
                }

                // A full-page menu hides the start-page picker altogether.
                if (AppInfo.SiteProperties.AppMenuType == AppMenuType.FullPage)
                {
                    MenuItemLayout.IsVisible = false;
                }
                else
                {
                    MenuItemLayout.IsVisible = true;
                    // The picker lists every dictionary title, including the added "Default" entry
                    // when the logged-in page was not found.
                    foreach (var item in _menuIdDictionary)
                    {
                        MenuItemPicker.Items.Add(item.Value);
                    }

                    // A saved start page is restored only when a settings record exists and its
                    // menu id is set and still one of the menu's choices.
                    if (_userSettings.SettingsId != Guid.Empty)
                    {
                        if (_userSettings.LoggedInMenuId != null && _userSettings.LoggedInMenuId != Guid.Empty && _menuIdDictionary.ContainsKey(_userSettings.LoggedInMenuId.ToString()))
                        {
                            _menuItemKey = _userSettings.LoggedInMenuId.ToString();
                            _menuItemName = _menuIdDictionary[_menuItemKey];
                        }
                    }

                    // On iOS the selection is committed when the user finishes with the picker,
                    // not on each scroll step.
                    MenuItemPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
                    MenuItemPicker.SelectedIndexChanged += (sender, args) =>
                    {
                        // An index of -1 falls back to the default name; the key is then looked up
                        // from the title through the reverse dictionary.
                        _menuItemName = MenuItemPicker.SelectedIndex == -1 ? _defaultMenuItemName : MenuItemPicker.Items[MenuItemPicker.SelectedIndex];
                        _menuItemKey = _menuNameDictionary[_menuItemName];
                    };
                    // The handler is attached before this assignment, so selecting the restored or
                    // default name also updates the key through it.
                    MenuItemPicker.SelectedIndex = MenuItemPicker.Items.IndexOf(_menuItemName);
                }

                // SaveChanges reads IsOptedIn from this same list, so the list view's items carry
                // the user's choices to the save.
                _notificationSettingItems = _userSettings.NotificationSettings.Items?.ToList();
                NotifyListView.ItemsSource = _notificationSettingItems;

                // With no items, or with server notifications turned off, the notification section
                // is hidden and its padding zeroed so it leaves no gap.
                if (_notificationSettingItems == null || !_notificationSettingItems.Any() || _userSettings.ServerNotificationType == NotificationTypeCode.None)
                {
                    NotifyListView.IsVisible = NotificationLabelLayout.IsVisible = NotificationDescriptionLayout.IsVisible = false;
                    NotificationLabelLayout.Padding = NotificationDescriptionLayout.Padding = new Thickness(0, 0);
                }
                UserSettingsLayout.IsVisible = true;
            }

            // _userSettings is read here even for logged-out users; the site button appears only
            // with two or more sites.
            if (_userSettings.Sites.Count > 1)
            {
                ChangeSiteButton.IsVisible = true;
            }
            IsBusy = false;
        }

        private void OnDeviceDataClicked(object sender, EventArgs e)
        {
            // Shows the stored device and analytics values in an alert for inspection.
            DisplayAlert("Device Data", $"UserName = {DeviceData.UserName}\nUser Id = {DeviceData.UserId}\nDisplay Name = {DeviceData.UserDisplayName}\nRemember Me = {DeviceData.RememberMe.ToString()}\nDevice Id = {DeviceData.DeviceId}\nDisplay Notifications = {DeviceData.DisplayNotifications.ToString()}\nNotification Type = {DeviceData.ServerNotificationType}\nLog Analytics = {AppInfo.LogAnalytics.ToString()}\nAnalytics Key = {AppInfo.AnalyticsKey}", "Done");
        }

        private void OnChangeSiteClicked(object sender, EventArgs e)
        {
            // Assumes the parent is a NavigationPage and passes the site list and the
            // authentication state on.
            PageUtilities.PushPageNoBackAsync((Xamarin.Forms.NavigationPage)Parent, new SiteListPage(_userSettings.Sites, _isAuthenticated));
        }

        private async void OnClearCacheTapped(object sender, EventArgs e)
        {
            var platform = DependencyService.Get<IPlatform>();
            // Clears the web view cache through the platform service, then confirms with a
            // two-second toast.
            platform.ClearWebViewCache();
            await HelperUtilities.DisplayToast(ToastNotificationType.Success, Globalization.TXT_WEB_CACHE, Globalization.TXT_CACHE_CLEARED, 2, this);
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            await SaveChanges();
        }

        private async Task SaveChanges()
        {
            MessagingCenter.Unsubscribe<MsgCenterMessage>(this, "NewMenuItemRequested");
            MessagingCenter.Unsubscribe<MsgCenterMessage, string>(this, "BackTapped");

            // Unauthenticated users return here after the unsubscribes, so nothing is posted.
            if (!_isAuthenticated)
            {
                return;
            }

            var pushHandle = _userSettings.PushHandle;
            // With push configured but no stored handle, the flag is reset so that an opted-in
            // user differs from it below and registration is tried again.
            if (_userSettings.ServerNotificationType == NotificationTypeCode.Push && DeviceData.DisplayNotifications && string.IsNullOrEmpty(pushHandle) )
            {
                DeviceData.DisplayNotifications = false; // App was not previously registered for push notifications.
            }
            // Choosing the default page is saved as an empty menu id.
            if (_menuItemKey == _defaultMenuItemKey)
            {
                _menuItemKey = "";
            }

            // A null list gives an empty list, which makes displayNotifications false.
            var notifySettings = _notificationSettingItems?.Select(n => new NotificationSettingInput {NotifySiteId = n.NotifySiteId, IsOptedIn = n.IsOptedIn}).ToList() ?? new List<NotificationSettingInput>();
            var displayNotifications = notifySettings.Where(n => n.IsOptedIn).Any();

            var pushRegFailed = false;
            // Push registration changes only when the on/off state actually changes.
            if (_userSettings.ServerNotificationType == NotificationTypeCode.Push && DeviceData.DisplayNotifications != displayNotifications)
            {
                if (displayNotifications)
                {
                    // The handle is cleared first; on iOS the value written to AppInfo.PushHandle
                    // is preferred over the returned one unless it is "REGISTER_ERROR".
                    AppInfo.PushHandle = string.Empty;
                    pushHandle = await Notifier.Current.RegisterPushNotification();
                    if (Device.RuntimePlatform == "iOS" && AppInfo.PushHandle != "REGISTER_ERROR")
                    {
                        pushHandle = AppInfo.PushHandle;
                    }

                    // An empty handle counts as a failure; the alert tells the user that local
                    // notifications are used instead, which the block below starts.
                    pushRegFailed = pushHandle == string.Empty;
                    if (pushRegFailed)
                    {
                        await DisplayAlert(Globalization.TXT_REGISTRATION_FAILED, Globalization.TXT_REGISTERING_FOR_LOCAL_NOTIFICATIONS, Globalization.TXT_OK);
                    }
                }
                else
                {
                    // Turning off without a stored handle sets pushRegFailed, so the local branch
                    // below stops local notifications instead.
                    if (string.IsNullOrEmpty(_userSettings.PushHandle))
                    {
                        // Device is not currently registered for push
                        pushRegFailed = true;
                    }
                    else
                    {
                        // Unregister from push
                        DeviceData.DisplayNotifications = false;
                        Notifier.Current.UnRegisterPushNotification();
                        pushHandle = string.Empty;
                    }
                }
            }
            // Runs for local notifications when the state changed, or as the push fallback; for
            // example, a failed push registration with opt-ins present calls StartNotifications.
            if ((_userSettings.ServerNotificationType == NotificationTypeCode.Local && DeviceData.DisplayNotifications != displayNotifications) || pushRegFailed)
            {
                if (displayNotifications)
                {
                    Notifier.Current.StartNotifications();
                }
                else
                {
                    Notifier.Current.StopNotifications();
                }
            }
            // The stored flag follows the opt-ins whatever happened with registration.
            DeviceData.DisplayNotifications = displayNotifications;

            // The push handle sent is the stored one, a new registration result, or empty after
            // unregistering.
            var userDevice = new UserDevice
            {
                DeviceId = DeviceData.DeviceId,
                DeviceType = DeviceInfo.Platform,
                DevicePlatform = HelperUtilities.GetDevicePlatformString(),
                PushHandle = pushHandle
            };
            var userNotifySettings = new UserNotificationSettings {NotifySettingInputs = notifySettings, UserDeviceSettings = userDevice};

            var response = await SettingsUtilities.PostUserSettingsAsync(new []
            {
                new KeyValuePair<string, string>("menuIdStr", _menuItemKey ),
                new KeyValuePair<string, string>("notifySettingsStr", JsonConvert.SerializeObject(userNotifySettings)),
                new KeyValuePair<string, string>("deviceId", DeviceData.DeviceId.ToString()),
            });

            var toastType = ToastNotificationType.Error;
            var toastTitle = Globalization.TXT_ERROR_SAVING_SETTINGS;
            if (response.StatusCode == ApiStatusCode.Success)
            {
                toastType = ToastNotificationType.Success;
                toastTitle = Globalization.TXT_SETTINGS_SAVED;

                // The server may return a device id; an empty Guid keeps the current one.
                if (response.Data != Guid.Empty)
                {
                    DeviceData.DeviceId = response.Data;
                }

                // The stored user id changes only when the current user differs from it and is not
                // the default constant.
                if (DeviceData.UserId != UserInfo.CurrentUserId && UserInfo.CurrentUserId != Constants.UserIdDefault)
                {
                    DeviceData.UserId = UserInfo.CurrentUserId;
                }
            }
            // Shows the server's status text under a success or error title for two seconds.
            await HelperUtilities.DisplayToast(toastType, toastTitle, response.StatusText, 2, this);
        }

        private void SetMenuDictionaries(IEnumerable<MobileMenu> menuList)
        {
            // Reuses the list when possible so the menu is enumerated only once.
            var mobileMenus = menuList as IList<MobileMenu> ?? menuList.ToList();
            _hasLogin = mobileMenus.Any(item => item.ItemType == MenuItemType.Login);

            // Only these seven item types can be chosen as a start page.
            var menuItems = mobileMenus.Where(item =>
                item.ItemType == MenuItemType.Base ||
                item.ItemType == MenuItemType.StudentCenter ||
                item.ItemType == MenuItemType.FacultyCenter ||
                item.ItemType == MenuItemType.AdmissionsCenter ||
                item.ItemType == MenuItemType.Dashboard ||
                item.ItemType == MenuItemType.AppView ||
                item.ItemType == MenuItemType.Shortcut).ToList();

            _menuIdDictionary = menuItems.ToDictionary(si => si.MenuID.ToString(), si => si.Title.ToString(), StringComparer.OrdinalIgnoreCase);
            _menuNameDictionary = menuItems.ToDictionary(si => si.Title.ToString(), si => si.MenuID.ToString(), StringComparer.OrdinalIgnoreCase);

            _defaultMenuItemKey = AppInfo.SiteProperties.LoggedInPage.MenuID;
            // The configured logged-in page is kept as the default only if it is among the
            // selectable items.
            if (menuItems.Any(item => item.MenuID == _defaultMenuItemKey))
            {
                _defaultMenuItemName = _menuIdDictionary[_defaultMenuItemKey];
            }
            else
            {
                // Otherwise an extra "Default" entry keyed by the empty Guid is added to both
                // maps, so the picker and the reverse lookup can still find it.
                _defaultMenuItemKey = Guid.Empty.ToString();
                _defaultMenuItemName = "Default";
                _menuIdDictionary.Add(_defaultMenuItemKey, _defaultMenuItemName);
                _menuNameDictionary.Add(_defaultMenuItemName, _defaultMenuItemKey);
            }
            // The selection starts at the default; DisplaySettings replaces it with a saved menu
            // id that still exists.
            _menuItemKey = _defaultMenuItemKey;
            _menuItemName = _defaultMenuItemName;
        }
        #endregion
    }
}
