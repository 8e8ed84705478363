/*
 * Builds the about screen by filling in the header, logo and a version string made from the app
 * version and build. It also wires three buttons that each record an analytics event when logging
 * is on and then push a page onto the parent navigation page. The privacy policy button opens a
 * web view of the policy URL with the app's display name in the query.
 */
using Microsoft.AppCenter.Analytics;
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Utilities;
using System;
using Xamarin.Forms;

namespace BrileRo.Pages
{
    public partial class AboutPage : HeaderPage
    {
        public AboutPage()
        {
            InitializeComponent();

            IsBusy = true;

            HeaderLabel = Globalization.TXT_ABOUT;
            LogoImage.Source = AppInfo.About;
            VersionLabel.Text = string.Format(Globalization.TXT_VERSION_STRING, AppInfo.AppVersion, AppInfo.AppBuild);

            PrivacyPolicyButton.Clicked += (sender, e) =>
            {
                if (AppInfo.AppProperties.LogAnalytics)
                {
                    Analytics.TrackEvent(Globalization.TXT_PRIVACYPOLICY);
                }

                // Only spaces are encoded, so "My App" becomes ?appname=My%20App, and any other
                // character that needs escaping passes through unchanged.
                string name = AppInfo.DisplayName.Replace(" ", "%20");
                // The back button appears only when navigation exists and the stack holds more
                // pages than the menu's own. That means one or more pages under a flyout menu, or
                // at least two under a full-page menu, so a full-page stack of 1 gives no back
                // button.
                var webViewPage = new WebViewPage(AppInfo.PrivacyPolicyUrl + "?appname=" + name)
                {
                    ShowHeader = true,
                    HeaderText = PrivacyPolicyButton.Text,
                    ShowBackButton = (App.Navigation != null && ((AppInfo.SiteProperties.AppMenuType == AppMenuType.FlyOut && App.Navigation.NavigationStack.Count > 0) || (AppInfo.SiteProperties.AppMenuType == AppMenuType.FullPage && App.Navigation.NavigationStack.Count > 1)))
                };

                if (AppInfo.DisplayTitleImage)
                {
                    NavigationPage.SetTitleIcon(webViewPage, AppInfo.TitleImage);
                }
                else
                {
                    webViewPage.Title = AppInfo.DisplayName;
                }

                webViewPage.Icon = AppInfo.MenuIcon;
                // Parent is cast directly to NavigationPage, so these handlers need the page to
                // sit straight inside one, or the cast throws.
                PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, webViewPage);
            };

            TermsAndConditionsButton.Clicked += (sender, e) =>
            {
                if (AppInfo.AppProperties.LogAnalytics)
                {
                    Analytics.TrackEvent(Globalization.TXT_TERMS_CONDITIONS);
                }

                PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new TermsAndConditionsPage());
            };

            CopyrightButton.Clicked += (sender, e) =>
            {
                if (AppInfo.AppProperties.LogAnalytics)
                {
                    Analytics.TrackEvent(Globalization.TXT_COPYRIGHT);
                }

                PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new CopyrightPage());
            };

            IsBusy = false;
        }
    }
}
