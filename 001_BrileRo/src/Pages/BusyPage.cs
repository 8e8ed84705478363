/*
 * Provides a content page that lays a translucent overlay with a spinner over caller-supplied
 * content, switched by IsBusy or IsDisabled. DisplayPage builds a one-cell grid in which the
 * content view and the overlay share cell 0,0, and it can add the shared notification toolbar
 * item. TimeOut resets the user to a guest and pushes a login page. NetworkFailure puts an error
 * page either into the flyout detail or in this page's place.
 */
using BrileRo.Models;
using BrileRo.Utilities;
using Plugin.Toasts;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace BrileRo.Pages
{
    public class BusyPage : ContentPage
    {
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                ShowIndicator(value);
            }
        }

        /// <summary>
        /// Shows only the dimming overlay, without the spinner. Because it shares _activityLayout
        /// with IsBusy, clearing either one hides the overlay even if the other is still set.
        /// </summary>
        public bool IsDisabled
        {
            get => _isDisabled;
            set
            {
                _isDisabled = value;
                DisableView(value);
            }
        }

        /// <summary>
        /// Write-only; the view goes inside _busyPageContent, which DisplayPage places in the grid
        /// beneath the overlay.
        /// </summary>
        public View BusyPageContent { set => _busyPageContent.Content = value; }

        /// <summary>
        /// Created with the instance, before any DisplayPage call, so BusyPageContent can be
        /// assigned whether or not the grid exists yet.
        /// </summary>
        private readonly ContentView _busyPageContent = new ContentView();

        public BusyPage()
        {
            var parms = new BusyPageParms
            {
                ShowNotificationIcon = true
            };
            DisplayPage(parms);
        }

        public BusyPage(BusyPageParms pageParms)
        {
            DisplayPage(pageParms);
        }

        public void DisplayPage(BusyPageParms pageParms)
        {
            On<iOS>().SetUseSafeArea(true);

            // The shared toolbar item is added only when all of these hold: the site has
            // notifications, the caller asked for the icon, it isn't already on this page, the
            // user is signed in or the device shows notifications, and the server notification
            // type is not None.
            if (AppInfo.SiteProperties.AppHasNotifications && pageParms.ShowNotificationIcon && !ToolbarItems.Contains(AppInfo.NotificationItem))
            {
                if (UserInfo.IsAuthenticated || DeviceData.DisplayNotifications)
                {
                    if (AppInfo.AppProperties.ServerNotificationType != NotificationTypeCode.None)
                    {
                        ToolbarItems.Add(AppInfo.NotificationItem);
                    }
                }
            }

            // Create the ActivityIndicator and add it to the page.
            _activityIndicator = new ActivityIndicator
            {
                Color = Color.Black,
                Scale = HelperUtilities.OnPlatform(1.5, 1),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            _activityLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                IsVisible = false,
                BackgroundColor = new Color(0, 0, 0, 0.25)
            };

            _activityLayout.Children.Add(_activityIndicator);

            _gridLayout = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = Color.Transparent,
            };

            _gridLayout.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            _gridLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            _gridLayout.Children.Add(_busyPageContent, 0, 0);
            // Added after the content in the same cell, so the overlay is drawn above it when
            // visible.
            _gridLayout.Children.Add(_activityLayout, 0, 0);

            Content = _gridLayout;
        }

        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create
        (
            "IsBusy",
            typeof(bool),
            typeof(BusyPage),
            false,
            BindingMode.OneWay
        );

        private bool _isBusy;
        private bool _isDisabled;
        private Grid _gridLayout;
        private StackLayout _activityLayout;
        private ActivityIndicator _activityIndicator;

        private void ShowIndicator(bool value)
        {
            if (_activityIndicator != null)
            {
                _activityIndicator.IsRunning = value;
                _activityIndicator.IsVisible = value;
            }

            if (_activityLayout != null)
            {
                _activityLayout.IsVisible = value;
            }
        }

        private void DisableView(bool value)
        {
            if (_activityLayout != null)
            {
                _activityLayout.IsVisible = value;
            }
        }

        public void TimeOut()
        {
            HelperUtilities.DisplayToast
                                (ToastNotificationType.Info,
                                 "Timed Out",
                                 "You have timed out, you must log in again", 2,
                                 this);

            // The user is reset to a guest with an empty profile before navigation, so the login
            // page starts from a signed-out state.
            UserInfo.IsAuthenticated = false;
            UserInfo.CurrentUserName = "Guest";
            UserInfo.CurrentUserProfile = new UserProfile();
            var navPage = (Xamarin.Forms.NavigationPage)Parent;
            App.Navigation = navPage.Navigation;
            // With SAML the login page comes from the menu detail-page lookup under the "Login"
            // key; otherwise a LoginPage is built directly.
            Xamarin.Forms.Page page = AppInfo.SecuritySettings.UseSaml ? MenuUtilities.GetDetailPage(string.Empty, "Login", "Login", "Login") : new LoginPage(true);
            PageUtilities.PushPageNoBackAsync(navPage, page);
        }

        public void NetworkFailure()
        {
            var page = new ErrorPage("", "Network Error", "Unable to load this page at this time");

            if (AppInfo.AppMenuType == AppMenuType.FlyOut)
            {
                var masterDetailPage = HelperUtilities.GetMainPage(this);
                masterDetailPage.Detail = page;
            }
            else
            {
                // The error page takes this page's place on the stack, as it takes the detail's
                // place above.
                PageUtilities.ChangePageAsync(this, page);
            }
        }

        /// <summary>
        /// Walks up the parent chain until an element whose type is exactly MainPage is found,
        /// returning null if none is. Subclasses of MainPage don't match because the types are
        /// compared for equality.
        /// </summary>
        protected Element GetMasterDetailPage()
        {
            Element parent = Parent;
            while (parent != null && parent.GetType() != typeof(MainPage))
            {
                parent = parent.Parent;
            }
            return parent;
        }
    }
}
