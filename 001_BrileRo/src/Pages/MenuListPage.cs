/*
 * Shows the current menu level as a list inside a busy page and handles taps on its rows. Each
 * load fetches a menu by id and remembers that id for pull-to-refresh. It then replaces the page
 * content with a new list, or with an error view whose retry repeats the same load. Tapping a
 * submenu reloads this page in place, and tapping a Login row whose Action is not login signs the
 * user out and resets to the base page. Other rows ask MenuUtilities for a page and show it as the
 * detail of the parent MainPage.
 */
using System;
using System.Threading.Tasks;
using BrileRo.Classes;
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Utilities;
using Microsoft.AppCenter.Analytics;
using Plugin.Toasts;
using Xamarin.Forms;

namespace BrileRo.Pages
{
    class MenuListPage : BusyPage
    {
        private ListView _menuView;
        private MenuViewModel _menuModel;

        public MenuListPage() : base(new BusyPageParms { ShowNotificationIcon = false })
        {
            // Loads the top-level menu by passing a null id.
            GetMenuList();

        }

        public void GetMenuList()
        {
            GetMenuList(null);
        }

        /// <summary>
        /// async void, so callers, including the constructor and the tap handler, do not wait for
        /// the load; IsBusy stays set for the whole fetch.
        /// </summary>
        public async void GetMenuList(string menuId)
        {
            //Helps prevent the menu from hiding behind the iPhone notch
            Padding = new Thickness(0, HelperUtilities.OnPlatform(20,0), 0, 0);

            // Stored before the request, so pull-to-refresh reloads the level asked for last even
            // if that load fails.
            AppInfo.LastMenuId = menuId;

            Title = Globalization.TXT_MENU;
            Icon = AppInfo.MenuIcon;

            IsBusy = true;

            await GetMenuListContent(menuId);

            IsBusy = false;
        }

        public async Task GetMenuListContent(string menuId)
        {
            var apiResp = await MenuUtilities.GetMenuAsync(menuId);

            // A network failure or a response without data shows the error view instead of a list.
            if (apiResp.StatusCode == mobile.Models.ApiStatusCode.NetworkFailure || apiResp.Data == null)
            {
                DisplayError(menuId);
            }
            else
            {
                _menuModel = apiResp.Data;

                // Every successful load, including refreshes and submenu taps, replaces the old
                // ListView with a new one, so the handlers below are attached to each new view.
                _menuView = new ListView(ListViewCachingStrategy.RetainElement) {
                    ItemTemplate = new MenuItemTemplateSelector(_menuModel.ShowImages),
                    HasUnevenRows = true,
                    ItemsSource = _menuModel.MenuList,
                    IsPullToRefreshEnabled = true
                };
                _menuView.ItemSelected += OnMenuClicked;

                //This will run any time a pull-to-refresh event occurs
                _menuView.RefreshCommand = new Command(async () =>
                {
                    // The refresh calls GetMenuListContent directly, so IsBusy is not set, and the
                    // new list replaces the one being pulled.
                    IsRefreshing = true;
                    await GetMenuListContent(AppInfo.LastMenuId);
                    IsRefreshing = false;
                });

                _menuView.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);

                BusyPageContent = _menuView;
            }
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                // Raises the change under the same property name that the list's IsRefreshing
                // binding uses.
                OnPropertyChanged("IsRefreshing");
            }
        }

        void DisplayError(string menuId)
        {
            var detailText = new Label
            {
                Text = "Error Loading Menu",
                FontSize = 16
            };

            var detailText2 = new Label
            {
                Text = "The menu could not be loaded at this time.",
                FontSize = 14
            };

            var retryButton = new Button { Text = "Try again" };
            // Retry reruns the full load for the same id, including the busy state.
            retryButton.Clicked += (sender, e) => GetMenuList(menuId);

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { detailText, detailText2, retryButton }
            };

            BusyPageContent = stackLayout;
            // Also cleared here because the refresh path reaches this method without going through
            // GetMenuList.
            IsBusy = false;
        }

        private async void OnMenuClicked(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null, and this check
            // ignores that second event.
            if (e.SelectedItem == null)
                return;

            var item = (MobileMenu)e.SelectedItem;

            // Cleared at once so the same row can be tapped again.
            _menuView.SelectedItem = null;

            switch (item.ItemType)
            {
                case MenuItemType.SubMenu:

                    if (AppInfo.LogAnalytics)
                    {
                        Analytics.TrackEvent(item.Title);
                    }

                    // Submenus load into this same page and replace the list.
                    GetMenuList(item.MenuID);
                    return;
                case MenuItemType.Category:
                case MenuItemType.SubCategory:
                case MenuItemType.GroupDivider:
                case MenuItemType.RowDivider:
                    _menuView.SelectedItem = null;
                    return;
                case MenuItemType.Login:

                    // Action was set on the item when its cell was bound. Any value other than
                    // login is handled as a logout here, while login breaks out to the normal
                    // navigation below.
                    if (item.Action.ToLower() != "login")
                    {
                        MessagingCenter.Send(new MsgCenterMessage(), "NewMenuItemRequested");

                        if (AppInfo.LogAnalytics)
                        {
                            Analytics.TrackEvent((item.Action.ToLower() == "login") ? Globalization.TXT_LOGIN : Globalization.TXT_LOGOUT);
                        }

                        await LoginUtilities.LogOutUser();

                        await HelperUtilities.DisplayToast(ToastNotificationType.Success, Globalization.TXT_LOGGED_OUT, Globalization.TXT_LOGGED_OUT_STRING, 2, this);

                        GetMenuList();

                        // Parent is cast to MainPage, so this page must be hosted directly by one.
                        PageUtilities.SetNewDetailPage(MenuUtilities.GetNextPage(AppInfo.BASE_PAGE), (MainPage)Parent);
                        
                        _menuView.SelectedItem = null;
                        return;
                    }
                    break;
            }

            MessagingCenter.Send(new MsgCenterMessage(), "NewMenuItemRequested");

            Page page = null;

            App.Navigation = null;

            // The user is asked before Settings opens only when the device's stored user and the
            // signed-in user are both non-default ids and differ. Any choice other than not
            // changing the account continues.
            if (item.Controller == "Settings" && 
                DeviceData.UserId != Constants.UserIdDefault && 
                DeviceData.UserId != UserInfo.CurrentUserId &&
                UserInfo.CurrentUserId != Constants.UserIdDefault)
            {
                var choice = await DisplayActionSheet(Globalization.TXT_SETTINGS_CHANGES_USERS, null, null, Globalization.TXT_CHANGE_ACCOUNT_TO_MINE, Globalization.TXT_DONT_CHANGE_ACCOUNT);

                if (choice == Globalization.TXT_DONT_CHANGE_ACCOUNT)
                {
                    _menuView.SelectedItem = null;
                    return;
                }
            }

            // A null page leaves the current detail page in place.
            page = MenuUtilities.GetNextPage(item);
            if (page != null)
            {
                PageUtilities.SetNewDetailPage(page, (MainPage)Parent);                        
            }
        }
    }
}
