/*
 * Runs the app's startup and top-level navigation. The app opens on a loading page. GetSite then
 * fetches the properties for the stored site name, or the site list when there is none. It copies
 * the returned app, site and security settings into the static AppInfo, then shows the main page,
 * the notification list, a site picker or an error page. StartNotifications registers a push
 * handle with the server, or falls back to local notifications when push fails. AppInfo and
 * UserInfo hold process-wide settings, the shared notifications toolbar item, cookies, domains and
 * the HTTP client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Plugin.Iconize;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BrileRo.Helpers;
using BrileRo.Interfaces;
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Utilities;
using BrileRo.Views;
using mobile.Models;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using BrileRo.Classes;
using Newtonsoft.Json;

namespace BrileRo
{
  public class App : Application
  {
    /// <summary>
    /// Shared navigation used by ShouldGoBack and by the notifications toolbar item; when it is
    /// null, ShouldGoBack lets the platform go back.
    /// </summary>
    public static INavigation Navigation;
    public static int NotificationCount;

    public App()
    {
      // The loading page receives the start type; the other constructor passes a caller-chosen
      // type instead of Default.
      MainPage = new LoadingPage(StartType.Default);
    }

    public App(StartType type)
    {
      MainPage = new LoadingPage(type);
    }

    /// <summary>
    /// With a full-page menu a new full menu page is always built, and a notification start pushes
    /// the list onto it. Otherwise, if the root is already exactly a MainPage, only the list is
    /// pushed onto its Detail, so the existing menu page is kept. In every other case a new
    /// MainPage replaces the root.
    /// </summary>
    public void StartApp(StartType type)
    {
      switch (AppInfo.AppMenuType)
      {
        case AppMenuType.FullPage:
          PageUtilities.NewFullMenuPage();
          if (type == StartType.Notification)
            PageUtilities.PushPageNoBackAsync(MainPage as NavigationPage, new NotificationListPage());
          break;

        default:
          if (type == StartType.Notification && MainPage != null && MainPage.GetType() == typeof(MainPage))
          {
            PageUtilities.PushPageNoBackAsync((MainPage as MasterDetailPage).Detail as NavigationPage, new NotificationListPage());
            break;
          }
          MainPage = new MainPage(type);
          break;
      }
    }

    /// <summary>
    /// Runs as async void, so callers cannot await it; the try block is what keeps a failed
    /// registration or post from escaping. Push registration runs only when the server type is Push
    /// and notifications are displayed.
    /// </summary>
    public async void StartNotifications(StartType startType)
    {
      try
      {
        bool pushRegFailed = false;
        var pushHandleResult = string.Empty;

        if (DeviceData.ServerNotificationType == NotificationTypeCode.Push && DeviceData.DisplayNotifications)
        {
          // Cleared before the check so that on iOS only a handle delivered during this check is
          // read below.
          AppInfo.PushHandle = string.Empty;
          pushHandleResult = await Notifier.Current.CheckPushRegistration();

          if (Device.RuntimePlatform == Device.iOS)
          {
            // On iOS the check returns "True" and the handle arrives through AppInfo.PushHandle;
            // the error marker counts as no handle.
            if (pushHandleResult == true.ToString()) pushHandleResult = AppInfo.PushHandle != "REGISTER_ERROR" ? AppInfo.PushHandle : string.Empty;
          }

          // Only an empty result counts as failure.
          pushRegFailed = (pushHandleResult == string.Empty);

          if (!pushRegFailed)
          {
            var userDevice = new UserDevice
            {
              DeviceId = DeviceData.DeviceId,
              DeviceType = DeviceInfo.Platform,
              DevicePlatform = HelperUtilities.GetDevicePlatformString(),
              PushHandle = pushHandleResult
            };

            // Sends the user name and the JSON-serialized UserDevice to the server as form pairs.
            await SettingsUtilities.PostPushRegistrationAsync(new KeyValuePair<string, string>[] {
              new KeyValuePair<string, string>("uName", DeviceData.UserName),
              new KeyValuePair<string, string>("deviceInfoStr", JsonConvert.SerializeObject(userDevice))
            });
          }
        }

        // Local notifications also start when push registration yielded no handle: with a Push
        // server type and an empty result, pushRegFailed is true and this branch runs.
        if (DeviceData.DisplayNotifications && ((DeviceData.ServerNotificationType == NotificationTypeCode.Local) || pushRegFailed))
        {
          Notifier.Current.StartNotifications();
        }

        // A start from a notification skips this check for unseen notifications.
        if (startType != StartType.Notification)
          Notifications.CheckForNotifications(NotificationStatusFlag.NotSeen);

      }
      catch (Exception ex)
      {
        // Any exception, including one from the awaited registration post, is reported and then
        // swallowed.
        APIUtilities.PostError(ex);
      }

    }

    public void ShowSplashPage()
    {
      MainPage = new LoadingPage(StartType.Default);
    }

    public void GetSite(StartType startType)
    {
      if (!String.IsNullOrEmpty(DeviceData.SiteName))
        GetAppSiteProperties(DeviceData.SiteName, startType);
      else
        GetAppSiteChoice();
    }

    /// <summary>
    /// NoDataReturned falls back to the site choice, and any other non-success status shows an
    /// error page. On success, app properties go first, which may start analytics. Site properties
    /// must be set before the switch, because StartApp and ShowMainPage read AppInfo.AppMenuType
    /// and BASE_PAGE.
    /// </summary>
    public async void GetAppSiteProperties(string site, StartType startType)
    {
      var response = await SettingsUtilities.GetAppSitePropertiesAsync(site);
      if (response.StatusCode == ApiStatusCode.NoDataReturned)
      {
        GetAppSiteChoice();
        return;
      }
      if (response.StatusCode != ApiStatusCode.Success)
      {
        MainPage = new ErrorPage("appsites", Globalization.TXT_APPLICATION_PROPERTIES, Globalization.TXT_ERROR_RETRIEVING_APP_PROPERTIES);
        return;
      }

      InitializeAppProperties(response.Data.AppProperties);

      InitializeSiteProperties(response.Data.SiteProperties);
      AppInfo.SiteProperties = response.Data.SiteProperties;

      AppInfo.SecuritySettings = response.Data.SecuritySettings;

      // Only Notification and Default starts are handled; for any other start type the current
      // page stays in place.
      switch (startType)
      {
        case StartType.Notification:
          StartApp(startType);
          break;

        case StartType.Default:
          ShowMainPage(AppInfo.BASE_PAGE);
          break;
      }
    }

    public async void GetAppSiteChoice()
    {
      var response = await SettingsUtilities.GetAppSiteListAsync();
      // A success status without app properties is treated as a failure too.
      if (response.StatusCode != ApiStatusCode.Success || response.Data.AppProperties == null)
      {
        MainPage = new ErrorPage("appsites", Globalization.TXT_APPLICATION_PROPERTIES, Globalization.TXT_ERROR_RETRIEVING_APP_PROPERTIES);
        return;
      }

      InitializeAppProperties(response.Data.AppProperties);
      AppInfo.SecuritySettings = response.Data.SecuritySettings;

      // With no sites an error page names the app and APP_BASE. With exactly one site it is chosen
      // automatically. With two or more the user picks from SiteListPage.
      switch (response.Data.Sites.Count)
      {
        case 0:
          // Display error
          MainPage = new ErrorPage("nosites", Globalization.TXT_NO_SITES_AVAILABLE, string.Format(Globalization.FMT_NO_SITES_AVAILABLE_FOR_APP, AppInfo.DisplayName, AppInfo.APP_BASE));
          break;

        case 1:
          // Storing the name means a later GetSite call goes straight to GetAppSiteProperties for
          // this site.
          DeviceData.SiteName = response.Data.Sites[0].SiteName;
          InitializeSiteProperties(response.Data.Sites[0]);
          AppInfo.SiteProperties = response.Data.Sites[0];
          AppInfo.SecuritySettings = response.Data.SecuritySettings;
          ShowMainPage(AppInfo.BASE_PAGE);
          break;

        default:
          MainPage = new SiteListPage(response.Data.Sites);
          break;
      }
    }

    public void ShowMainPage()
    {
      // Uses an empty MobileMenu as the target.
      ShowMainPage(new MobileMenu());
    }

    /// <summary>
    /// The target item is used only when a new MainPage is built. The full-page branch ignores it,
    /// and when the root is exactly a MasterDetailPage a FeedbackPage is pushed onto its Detail
    /// instead.
    /// </summary>
    public void ShowMainPage(MobileMenu targetMenuItem)
    {
      switch (AppInfo.AppMenuType)
      {
        case AppMenuType.FullPage:
          PageUtilities.NewFullMenuPage();
          break;

        default:
          if (MainPage != null && MainPage.GetType() == typeof(MasterDetailPage))
          {
            PageUtilities.PushPageNoBackAsync((MainPage as MasterDetailPage).Detail as NavigationPage, new FeedbackPage());
            break;
          }
          MainPage = new MainPage(targetMenuItem);
          break;
      }
    }

    /// <summary>
    /// Returns true to let the platform handle the back button, and false when the press has been
    /// consumed here.
    /// </summary>
    public async Task<bool> ShouldGoBack()
    {
      // note -- this should never happen -- caller should check if current page can handle back button
      if ((Navigation == null) || (Navigation.NavigationStack == null)) return true;

      // if the top of the stack is a WebViewPage, then let it handle the back button itself
      var currentPage = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1];
      // The match is exact, so a subclass of WebViewPage falls through to the normal handling.
      if (currentPage.GetType() == typeof(WebViewPage))
      {
        (currentPage as WebViewPage).ProcessBackButton();
        return false;
      }

      // on the last page, ask the user before closing the application
      if ((Navigation.NavigationStack.Count == 1) && (!(await PromptToClose()))) return false;

      // Reached for stacks deeper than one page, or on the last page after the user confirmed
      // closing.
      return true;
    }

    /// <summary>
    /// The result is true only when the user picks "Yes".
    /// </summary>
    public async Task<bool> PromptToClose()
    {
      // always prompt to close
      return await MainPage.DisplayAlert("Exit", "Do you want to close this application?", "Yes", "No");
    }

    /// <summary>
    /// Picks the analytics key for the current platform. App Center is started only when logging is
    /// on and the key is non-empty; for key k on Android the string passed is "android=k;".
    /// Otherwise LogAnalytics is forced to false, so a server flag without a key still leaves
    /// analytics off.
    /// </summary>
    public void InitializeAppProperties(AppProperties appProperties)
    {
      AppInfo.AppProperties = appProperties;

      AppInfo.LogAnalytics = appProperties.LogAnalytics;
      string analyticsKeyPrefix;
      if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
      {
        analyticsKeyPrefix = "ios=";
        AppInfo.AnalyticsKey = appProperties.AnalyticsKeyiOS;
      }
      else
      {
        analyticsKeyPrefix = "android=";
        AppInfo.AnalyticsKey = appProperties.AnalyticsKeyAndroid;
      }

      if (AppInfo.LogAnalytics && !string.IsNullOrEmpty(AppInfo.AnalyticsKey))
      {
        AppCenter.Start(analyticsKeyPrefix + AppInfo.AnalyticsKey + ";",
        typeof(Analytics), typeof(Crashes));
      }
      else
      {
        AppInfo.LogAnalytics = false;
      }
    }

    /// <summary>
    /// Copies the menu type, base page, logged-in page and forgot-password flag into AppInfo. It
    /// does not set AppInfo.SiteProperties; each caller assigns that itself.
    /// </summary>
    public void InitializeSiteProperties(SitePropMenuDetail siteProperties)
    {
      AppInfo.AppMenuType = siteProperties.AppMenuType;

      AppInfo.BASE_PAGE = siteProperties.BasePage;
      AppInfo.LOGGED_IN_PAGE = siteProperties.LoggedInPage;


      AppInfo.ShowForgotPasswordLink = siteProperties.ShowForgotPassword;

    }

    protected override void OnStart()
    {
      // Handle when your app starts
      base.OnStart();
    }

    protected override void OnSleep()
    {
      // Handle when your app sleeps
      base.OnSleep();
    }

    /// <summary>
    /// In flyout mode the menu list is reloaded at the last menu id, but only when the flyout's
    /// Master is exactly a MenuListPage. In local notification mode it then checks for unseen
    /// notifications.
    /// </summary>
    protected override void OnResume()
    {
      if ((AppInfo.AppMenuType == AppMenuType.FlyOut) && (MainPage != null && MainPage is MasterDetailPage))
      {
        MasterDetailPage masterDetailPage = (MainPage as MasterDetailPage);
        if ((masterDetailPage.Master != null) && (masterDetailPage.Master.GetType() == typeof(MenuListPage)))
          (masterDetailPage.Master as MenuListPage).GetMenuList(AppInfo.LastMenuId);
      }

      if ((DeviceData.ServerNotificationType == NotificationTypeCode.Local) && DeviceData.DisplayNotifications)
        Notifications.CheckForNotifications(NotificationStatusFlag.NotSeen);

      base.OnResume();
    }

    public void DisplayNotificationResult()
    {
      // The counter is reset before StartApp shows the notification list.
      App.NotificationCount = 0;
      this.StartApp(StartType.Notification);
    }
  }

  /// <summary>
  /// Field initializers run in order before the static constructor, so anything SetCustomAppInfo
  /// assigns there replaces these defaults.
  /// </summary>
  public static class AppInfo
  {
    public static int ApiVersionNumber = 1;
    public static AppMenuModel AppMenuModel = new AppMenuModel
    {
      SubMenus = new List<SubMenu>(),
    };

    public static AppProperties AppProperties = new AppProperties();
    public static SitePropMenuDetail SiteProperties = new SitePropMenuDetail();
    public static SecuritySettings SecuritySettings = new SecuritySettings();
    public static LoginReturnTo LoginReturnTo = LoginReturnTo.Default;
    public static string AppVersion = "0";
    public static string AppBuild = "0";
    /// <summary>
    /// Built once at initialization from AppVersion's current value; a later change to AppVersion
    /// does not update UserAgent.
    /// </summary>
    public static string UserAgent = " BrileRo " + AppVersion;
    public static string UAShowBack = " ShowBack";
    public static string AppId = "";
    public static string DisplayName = "";
    public static string LastMenuId;
    public static string AnalyticsKey = string.Empty;
    public static bool LogAnalytics = false;
    public static bool UseTimeDisplay = false;
    public static bool ForceNativeLogin = false;

    public static MobileMenu BASE_PAGE = new MobileMenu();
    public static MobileMenu LOGGED_IN_PAGE = new MobileMenu();
    public static string APP_BASE;

    public static string MenuIcon = "hamenu.png";
    public static string TitleImage = "main_logo.png";
    public static string MenuPageHeaderImage = "home_logo.png";
    public static string MenuPageBackgroundImage = "menu_background.png";
    public static string Loading = "loading.png";
    public static string Background = "background.png";
    public static string About = "translogo.png";
    public static string ContactUs = "translogo.png";
    public static string Mail = "email.png";
    public static string Phone = "phone.png";
    public static string Web = "web.png";
    public static string MenuBackToCarat = "carat_l_backcolor.png";
    public static string MenuBackToHome = "homemenu_backcolor.png";

    public static Color NavigationBarBackground = Color.Default;
    public static Color NavigationBarText = Color.Default;
    public static bool UseLightStatusBar = false;
    public static bool OverrideStatusBarTextColorMode = false;
    public static Color HeaderBackground = Color.White;
    public static Color HeaderText = Color.FromHex("333333");
    public static Color SplashBackground = Color.FromHex("DCD7DB");
    public static Color SplashBusy = Color.Black;
    public static Color PageBackground = Color.White;
    public static Color SubText = Color.FromHex("FF636363");
    public static Color MainMenuHeading = Color.FromHex("0A416C");
    public static Color MainMenuHeadingText = Color.FromHex("FFFFFF");
    public static Color MainMenuSubheading = Color.FromHex("F26122");
    public static Color MainMenuSubheadingText = Color.FromHex("000000");
    public static Color MenuHeading = Color.FromHex("D9D9D9");
    public static Color MenuHeadingText = Color.FromHex("000000");
    public static Color MenuSubheading = Color.FromHex("E6E6E6");
    public static Color MenuSubheadingText = Color.FromHex("000000");
    public static Color MenuPageBackgroundColor = Color.FromHex("FFFFFF");
    public static Color MenuBackToColor = Color.Gray;
    public static Color LinkColor = Color.FromHex("007AFF");
    public static Color MenuIconColor = Color.FromHex("0A416C");
    public static Color NavIconColor = Color.FromHex("0A416C");
    public static Color MenuFooterTextColor = Color.Default;
    public static Color MenuFooterBackgroundColor = Color.Transparent;

    public static string NoAnnouncements = "You have no incoming announcements at this time.";
    public static string NoTargetedMessages = "You have no targeted messages.";
    public static string NoBlog = "You have no new blog items at this time.";
    public static string NoMessages = "You have no messages";

    public static AppMenuType AppMenuType = AppMenuType.FlyOut;
    public static bool DisplayTitleImage = true;
    public static bool DisplayMenuPageHeaderImage = false;
    public static ImageLocaton LoginImageLocation = ImageLocaton.BottomRight;
    public static bool ShowForgotPasswordLink = false;
    public static string PrivacyPolicyUrl = "https://www.portal.example/LanvoDor/BrileRo-PrivacyPolicy.asp";

    public static string ANDROID_PUSH_SENDER_IDS = "YOUR_PUSH_SENDER_ID";
    /// <summary>
    /// Filled on iOS while the push registration is being checked; StartNotifications clears it
    /// first and then reads it.
    /// </summary>
    public static string PushHandle = string.Empty;

    private static bool _notificationsWaiting = false;
    /// <summary>
    /// The setter runs on every assignment, even when the value is unchanged. Setting true shows
    /// the new-notifications icon. Setting false clears the badge, then restores the plain icon;
    /// icon changes are posted to the main thread.
    /// </summary>
    public static bool NotificationsWaiting
    {
      get { return _notificationsWaiting; }
      set
      {
        _notificationsWaiting = value;
        if (value)
        {
          Device.BeginInvokeOnMainThread(() =>
          {
            NotificationItem.Icon = "notificationNew.png";
          });
        }
        else
        {
          Notifier.Current.ClearBadge();
          Device.BeginInvokeOnMainThread(() =>
            {
              NotificationItem.Icon = "notification.png";
            });
        }
      }
    }

    /// <summary>
    /// Shared toolbar item (primary, priority 1). Tapping it pushes the settings page when
    /// notification display is off, or else the notification list, with the back button hidden,
    /// onto App.Navigation.
    /// </summary>
    public static ToolbarItem NotificationItem = new ToolbarItem(
      "Notifications", "notification.png", async () =>
    {
      Page notificationPage;
      if (!DeviceData.DisplayNotifications)
        notificationPage = new SettingsPage();
      else
        notificationPage = new NotificationListPage();
      NavigationPage.SetHasBackButton(notificationPage, false);
      await App.Navigation.PushAsync(notificationPage);
    }, ToolbarItemOrder.Primary, 1);

    #region Custom App and Update global variables

    public static string OrganizationName = "Pribevan University";

    public static string URL_BASE = "http://lanvodor.example/m";
    public static string CONTACT_MESSAGE = "For assistance, please contact";
    public static string CONTACT_NAME = "Alex Sample";
    public static string CONTACT_E_MAIL = "support@vendor.example";
    public static string CONTACT_E_MAIL_TEXT = "Send us an email";
    public static string CONTACT_PHONE = "1-800-555-0100";
    public static string CONTACT_PHONE_TEXT = "Call us";
    public static string CONTACT_WEB_SITE = "http://www.vendor.example";
    public static string CONTACT_WEB_SITE_TEXT = "Visit our website";

    #endregion Custom App and Update global variablesh

    /// <summary>
    /// Runs on first use of AppInfo. The custom client info is applied before URL_BASE is read, so
    /// an override made there is used. Only the scheme and DNS host are registered in
    /// UserInfo.Domains, so the path and any port are dropped. APP_BASE becomes URL_BASE plus "/"
    /// plus the site name (or "d" when there is none) plus "/", fixed at this point.
    /// </summary>
    static AppInfo()
    {
      ClientConfig.CustomAppInfo.SetCustomAppInfo();

      Uri uriBase = new Uri(URL_BASE);
      uriBase = new Uri(uriBase.Scheme + "://" + uriBase.DnsSafeHost);
      UserInfo.Domains.Add(uriBase);

      APP_BASE = URL_BASE + "/" + (String.IsNullOrEmpty(DeviceData.SiteName) ? "d" : DeviceData.SiteName) + "/";
    }
  }

  // encapulates user info (and other ambient context information) has to be static sense it's used in any and all backed code independent of instantiation
  public class UserInfo
  {
    /// <summary>
    /// Process-wide cookie and domain lists shared by all code; AppInfo's static constructor adds
    /// the base domain.
    /// </summary>
    public static IList<DomainCookies> CookieList = new List<DomainCookies>();
    public static IList<Uri> Domains = new List<Uri>();

    private static System.Net.Http.HttpClient _httpClient;

    /// <summary>
    /// Created on first read from the platform service's global instance and cached after that;
    /// assigning a client replaces the cached one.
    /// </summary>
    public static System.Net.Http.HttpClient HttpClient
    {
      get
      {
        if (_httpClient != null)
          return _httpClient;

        _httpClient = DependencyService.Get<IPlatform>(DependencyFetchTarget.GlobalInstance).GetHttpClient();

        return _httpClient;
      }
      set { _httpClient = value; }
    }

    public static bool IsAuthenticated { get; set; }

    private static string _currentUserName;
    /// <summary>
    /// Reads as "Guest" while no name, or an empty one, has been set.
    /// </summary>
    public static string CurrentUserName { get { return string.IsNullOrEmpty(_currentUserName) ? "Guest" : _currentUserName; } set { _currentUserName = value; } }
    public static Guid CurrentUserId { get; set; }
    public static Guid LastLoggedInUserId { get; set; }

    public static UserProfile CurrentUserProfile;
  }

}
