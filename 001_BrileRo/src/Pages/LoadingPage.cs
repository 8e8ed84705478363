/*
 * Splash page that checks the server's API version at startup and either hands control to the App
 * or shows an error. The constructor builds three control groups (logo, busy, error), kept in
 * fields. Each SizeChanged places those same instances into a fresh RelativeLayout for the current
 * orientation, and that is where Content is set. Connect runs once from the constructor and again
 * from the retry button, and its UI changes are marshalled through Device.BeginInvokeOnMainThread.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;

using mobile.Models;

using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Utilities;

namespace BrileRo.Pages
{
    class LoadingPage : ContentPage
    {
        #region Private Fields

        private ActivityIndicator _busyActivity = null;
        private Image _logoImage = null;

        private StackLayout _logoLayout = null;

        /// <summary>
        /// The busy and error groups start hidden; Connect shows one or the other.
        /// </summary>
        private Label _busyLabel = null;
        private StackLayout _busyLayout = null;
        private StackLayout _errorLayout = null;

        private Label _errorLabel = null;
        private Button _retryButton = null;

        #endregion

        #region Public Functions

        /// <summary>
        /// startType is passed to Connect and from there to App.StartNotifications and App.GetSite.
        /// The retry handler captures it, so a retry uses the same value.
        /// </summary>
        public LoadingPage(StartType startType = StartType.Default)
        {
            // Set the background color
            BackgroundColor = AppInfo.SplashBackground;

            // Instantiate the Logo Image and Layout
            _logoImage = new Image { Source = ImageSource.FromFile(AppInfo.Loading), Aspect = Aspect.AspectFit };

            // This layout is built once and re-added to each new orientation layout, so all
            // orientations share the same image instance.
            _logoLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Children =
                {
                    _logoImage
                }
            };

            // Instantiate the progress controls and embedded them in a layout
            _busyActivity = new ActivityIndicator { Color = AppInfo.SplashBusy, Scale = HelperUtilities.OnPlatform(1.5, 1.0) };
            _busyLabel = new Label { TextColor = AppInfo.SplashBusy, Text = Globalization.TXT_LOADING, FontSize = 16.0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };

            _busyLayout = new StackLayout
            {
                Padding = 10.0,
                IsVisible = false,
                Children =
                {
                    _busyActivity, _busyLabel
                }
            };

            // Instantiate the error controls and embedded them in a layout
            _errorLabel = new Label { TextColor = AppInfo.SplashBusy, FontSize = 12.0, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.StartAndExpand };
            // Hidden at first; Connect makes it visible only for the -1 (network) case.
            _retryButton = new Button { Text = "Try Again", TextColor = AppInfo.SplashBusy, IsVisible = false };

            // Connect hides the error group and shows the busy group again before it re-queries,
            // so repeated taps restart the whole check.
            _retryButton.Clicked += (sender, args) =>
            {
                //Restart if requested due to error
                Connect(startType);
            };

            _errorLayout = new StackLayout
            {
                Padding = 10.0,
                IsVisible = false,
                Children =
                {
                    _errorLabel, _retryButton
                }
            };

            // Create an initial layout
            RelativeLayout loadingLayout = new RelativeLayout { BackgroundColor = AppInfo.SplashBackground };

            // Handle changes to the screen orientation
            SizeChanged += (sender, e) => { SetOrientation(this); };

            //Commence connection attempt
            Connect(startType);
        }

        /// <summary>
        /// Awaits the server version and maps it to either a hand-off to the App or an error title
        /// and text. The error case then hides the busy group, shows an alert and fills in the
        /// error group.
        /// </summary>
        private async void Connect(StartType startType)
        {
            //Inform user of connection attempt
            Device.BeginInvokeOnMainThread(() =>
            {
                _errorLayout.IsVisible = false;
                _busyLabel.IsVisible = _busyLayout.IsVisible = _busyActivity.IsRunning = true;
            });

            //Get the Server API version
            int serverVersion;
            string analysis;
            var response = await SettingsUtilities.GetApiVersionAsync();
            // Any non-Success status becomes -1, so every failed request is reported as a network
            // problem with a retry button.
            serverVersion = response.StatusCode == ApiStatusCode.Success ? response.Data : -1;
            analysis = response.StatusText;

            string errText = string.Empty;
            string errTitle = string.Empty;
            bool displayButton = false;
            // 0 and -2 are read as special values from the returned data. Every other number is
            // compared with AppInfo.ApiVersionNumber, and only -1 offers a retry.
            switch (serverVersion)
            {
                case 0:
                    errTitle = Globalization.TXT_API_VERSION_ERROR;
                    errText = Globalization.TXT_API_VERSION_ERROR_STRING;
                    break;
                case -1:
                    errTitle = Globalization.TXT_SERVER_NETWORK_PROBLEM;
                    // If StatusText is "Timeout", errText becomes "Timeout - " followed by the
                    // network problem text; a null StatusText adds nothing.
                    errText = (analysis != null ? $"{analysis} - " : string.Empty) + Globalization.TXT_SERVER_NETWORK_PROBLEM_STRING;
                    displayButton = true;
                    break;
                case -2:
                    errTitle = Globalization.TXT_LICENSING_PROBLEM;
                    errText = string.Format(Globalization.TXT_LICENSING_PROBLEM_STRING, AppInfo.DisplayName);
                    break;
                default:
                    // With ApiVersionNumber 5, a server value of 5 proceeds, 3 reports outdated
                    // APIs and 7 asks for an application update. One of the three branches always
                    // matches, so errTitle is never left empty here.
                    if (serverVersion == AppInfo.ApiVersionNumber)
                    {
                        // Parent must be the App instance at this point, or the casts throw.
                        // Notifications start before GetSite only when DisplayNotifications is
                        // set.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            if (DeviceData.DisplayNotifications)
                            {
                                ((App)Parent).StartNotifications(startType);
                            }

                            ((App)Parent).GetSite(startType);
                        });
                        // Returning here skips the error block, so the busy indicator is left
                        // running while the App takes over.
                        return;
                    }
                    else if (serverVersion < AppInfo.ApiVersionNumber)
                    {
                        errTitle = Globalization.TXT_APIS_OUTDATED;
                        errText = Globalization.TXT_APIS_OUTDATED_STRING;
                    }
                    else if (serverVersion > AppInfo.ApiVersionNumber)
                    {
                        errTitle = Globalization.TXT_APPLICATION_UPDATE_REQUIRED;
                        errText = Globalization.TXT_APPLICATION_UPDATE_REQUIRED_STRING;
                    }
                    break;
            }

            //Advise user of any errors
            Device.BeginInvokeOnMainThread(async () =>
            {
                _busyLabel.IsVisible = _busyLayout.IsVisible = _busyActivity.IsRunning = false;

                // A null accept button with "OK" as cancel shows a single-button alert. The error
                // group is updated only after the user dismisses it.
                await DisplayAlert(errTitle, errText, null, "OK");

                // The alert text is wrapped in the connection-failed format string so it stays on
                // the page after the alert closes.
                _errorLabel.Text = string.Format(Globalization.TXT_CONNECTION_FAILED_STRING, errText);
                _retryButton.IsVisible = displayButton;
                _errorLayout.IsVisible = true;
            });
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds a new RelativeLayout on every size change and chooses a layout from
        /// PageUtilities.IsLandscape. The page argument is used only for that check.
        /// </summary>
        private void SetOrientation(Page page)
        {
            //Create new screen orientation layout
            RelativeLayout loadingLayout = new RelativeLayout { BackgroundColor = AppInfo.SplashBackground };

            // Clear any existing content from the layout
            Content = null;

            // Add the components to the page's layout according to the screen orientation
            if (PageUtilities.IsLandscape(page))
            {
                Content = CreateLandscapeLayout(loadingLayout);
            }
            else
            {
                Content = CreatePortraitLayout(loadingLayout);
            }
        }

        /// <summary>
        /// Each Add takes x, y and width constraints as fractions of the parent. On a 400x800
        /// parent the logo sits at (100,100) with width 200 and the busy group at (100,400) with
        /// width 200. The error group sits at (40,~266.7) with width 320, which leaves 40 on each
        /// side.
        /// </summary>
        private RelativeLayout CreatePortraitLayout(RelativeLayout loadingLayout)
        {
            // Position the components in the layout
            loadingLayout.Children.Add(_logoLayout,
                Constraint.RelativeToParent((parent) => { return parent.Width / 4.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height / 8.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width / 2.0; }));

            loadingLayout.Children.Add(_busyLayout,
                Constraint.RelativeToParent((parent) => { return parent.Width / 4.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height / 2.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width / 2.0; }));

            loadingLayout.Children.Add(_errorLayout,
                Constraint.RelativeToParent((parent) => { return parent.Width / 10.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height / 3.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width - (parent.Width / 5.0); }));

            return loadingLayout;
        }

        /// <summary>
        /// On a 1200x600 parent the logo sits at (100,120) with width 400 and the busy group at
        /// (700,200) with width 400. The error group sits at (660,200) with width 480 and ends at
        /// 1140.
        /// </summary>
        private RelativeLayout CreateLandscapeLayout(RelativeLayout loadingLayout)
        {
            // Position the components in the layout
            loadingLayout.Children.Add(_logoLayout,
                Constraint.RelativeToParent((parent) => { return parent.Width / 12.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height / 5.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width / 3.0; }));

            loadingLayout.Children.Add(_busyLayout,
                Constraint.RelativeToParent((parent) => { return parent.Width * 7.0 / 12.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height / 3.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width / 3.0; }));

            // The error group overlaps the busy group's area. Connect shows only one of them at a
            // time.
            loadingLayout.Children.Add(_errorLayout,
                Constraint.RelativeToParent((parent) => { return parent.Width * 11.0 / 20.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Height / 3.0; }),
                Constraint.RelativeToParent((parent) => { return parent.Width * 2.0 / 5.0; }));

            return loadingLayout;
        }
        #endregion
    }
}
