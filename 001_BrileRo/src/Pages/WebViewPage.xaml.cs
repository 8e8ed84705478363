/*
 * Shows a URL in a web view under a coloured header and falls back to an error view when there is
 * no internet access. The constructor styles the page and calls LoadPage at once. Back taps step
 * through web history before popping the page. LoadBasePage returns to the base page by replacing
 * the flyout detail or popping to the root.
 */
using System;
using BrileRo.Classes;
using BrileRo.ContentViews;
using BrileRo.Models;
using BrileRo.Utilities;
using Plugin.Iconize;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace BrileRo.Pages
{
    public partial class WebViewPage : BusyPage
    {
        /// <summary>
        /// These properties read and write the XAML controls directly and keep no state of their
        /// own.
        /// </summary>
        public bool ShowHeader { get => HeaderLayout.IsVisible; set => HeaderLayout.IsVisible = value; }
        public bool ShowBackButton { get => BackButton.IsVisible; set => BackButton.IsVisible = value; }
        public string HeaderText { set => HeaderLabel.Text = value; }

        public WebViewPage(string targetUrl)
        {
            InitializeComponent();

            if (AppInfo.SiteProperties.AppMenuType == AppMenuType.FullPage)
            {
                ToolbarItems.Add(new ToolbarItem("Home", "homemenu.png", async () =>
                {
                    MessagingCenter.Send(new MsgCenterMessage(), "NewMenuItemRequested");
                    await App.Navigation.PopToRootAsync();
                    GC.Collect();
                }, ToolbarItemOrder.Primary, 2));
            }

            HeaderLayout.BackgroundColor = AppInfo.HeaderBackground;
            HeaderLabel.TextColor = AppInfo.HeaderText;

            LoadPage(targetUrl);
        }

        public void LoadPage(string targetUrl)
        {
            IsBusy = true;

            // Without internet access, an error view replaces the page content and the busy flag
            // is cleared. Otherwise the busy flag stays set here and the URL becomes the web
            // view's source.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                BusyPageContent = new ErrorView(null, "Network Error", "No Network Connection.  Please connect and try again");
                IsBusy = false;
                return;
            }

            WebViewControl.Source = targetUrl;
        }

        public bool ProcessBackButton()
        {
            // Returns true only when the page's pressBackButton script returns exactly the string
            // "1".
            return WebViewControl.CallJsFunction("pressBackButton", string.Empty) == "1";
        }

        public async void LoadBasePage()
        {
            if (AppInfo.SiteProperties.AppMenuType == AppMenuType.FlyOut)
            {
                // Flyout mode needs a MainPage as the master-detail page, and without one nothing
                // happens.
                if (!(GetMasterDetailPage() is MainPage mainPage))
                {
                    return;
                }

                PageUtilities.SetNewDetailPage(MenuUtilities.GetNextPage(AppInfo.SiteProperties.BasePage), mainPage);
            }
            else
            {
                await Navigation.PopToRootAsync();
            }
        }

        protected override void OnAppearing()
        {
        }

        async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Going back inside the web view also hides the header. The page itself is popped only
            // when another page lies beneath it on the stack.
            if (WebViewControl.CanGoBack)
            {
                WebViewControl.GoBack();
                ShowHeader = false;
            }
            else if (App.Navigation.NavigationStack.Count > 1)
            {
                await App.Navigation.PopAsync();
            }
        }
    }
}
