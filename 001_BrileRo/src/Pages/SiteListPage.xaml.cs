/*
 * Shows a list of sites on a non-scrolling page with an image background and makes the one the
 * user picks the app's current site. Both constructors pass the list and an authentication flag to
 * LoadSiteListPage, which binds the list and subscribes the selection handler. The handler records
 * the chosen site and opens either that site's logged-in page or its base page.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BrileRo.Utilities;
using BrileRo.Models;
using BrileRo.Helpers;
using BrileRo.Classes;

namespace BrileRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteListPage : HeaderPage
    {
        private bool _isAuthenticated;

        /// <summary>
        /// Without an authentication flag, the page treats the user as not logged in.
        /// </summary>
        public SiteListPage(IList<SitePropMenuDetail> siteList) : base(new HeaderPageParms { ScrollEnabled = false, Background = ViewBackground.Image })
        {
            InitializeComponent();

            LoadSiteListPage(siteList, false);
        }

        public SiteListPage(IList<SitePropMenuDetail> siteList, bool isAuthenticated) : base(new HeaderPageParms { ScrollEnabled = false, Background = ViewBackground.Image })
        {
            InitializeComponent();

            LoadSiteListPage(siteList, isAuthenticated);
        }

        public void LoadSiteListPage(IList<SitePropMenuDetail> siteList, bool isAuthenticated)
        {
            Padding = new Thickness(0, HelperUtilities.OnPlatform(20, 0), 0, 0);

            IsBusy = true;

            _isAuthenticated = isAuthenticated;

            BackgroundColor = Color.Transparent;

            HeaderLabel = Globalization.TXT_SITES;

            SiteListView.ItemsSource = siteList;

            SiteListView.ItemSelected += OnSiteListClicked;

            IsBusy = false;
        }

        private void OnSiteListClicked(object sender, SelectedItemChangedEventArgs e)
        {
            // The selection is checked for null because ItemSelected also fires when the selection
            // is cleared, and the cast below would then fail.
            if (e.SelectedItem == null)
            {
                return;
            }

            MessagingCenter.Send(new MsgCenterMessage(), "NewMenuItemRequested");

            var site = (SitePropMenuDetail)e.SelectedItem;

            DeviceData.SiteName = site.SiteName;

            var app = HelperUtilities.GetApp(this);

            app.InitializeSiteProperties(site);

            // This has to be set before the next line, because the page to open is read back from
            // AppInfo.SiteProperties.
            AppInfo.SiteProperties = site;

            // The flag stored at construction decides the page, so the same list can serve users
            // before and after they log in.
            app.ShowMainPage(_isAuthenticated ? AppInfo.SiteProperties.LoggedInPage : AppInfo.SiteProperties.BasePage);
        }
    }
}
