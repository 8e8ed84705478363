namespace BrileRo.Pages {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Xamarin.Forms;

    using mobile.Models;

    using Utilities;
    using Helpers;
    using Models;

    public partial class NotificationListPage : HeaderPage {
        #region Fields
        NotificationDetails _notificationDetails;
        NotificationDetailFilter _filter = new NotificationDetailFilter();
        ContentViews.NotificationFilter _menuContent;
        /// <summary>
        /// // NOTE: There can be delays in confirming the see updates.  It can take time for the server to update.
        /// // So these are to make sure that we handle the case that it takes a second to "see" the item.
        /// // We add the updates to the list until all updates are confirmed and then remove the list.
        /// </summary>
        System.Collections.Generic.List<NotificationDetailItem> _seenItems = new System.Collections.Generic.List<NotificationDetailItem>();
        #endregion

        #region Constructor
        public NotificationListPage()
            : base(new HeaderPageParms { ScrollEnabled = false, ShowNotificationIcon = false, ShowKabobIcon = true }) {
            AppInfo.NotificationsWaiting = false;

            InitializeComponent();

            IsBusy = true;

            SetUpPage();

            MessagingCenter.Subscribe<Classes.MsgCenterMessage>(this, "NewMenuItemRequested", async sender => {
                await UpdateNotifications();
            });

            MessagingCenter.Subscribe<Classes.MsgCenterMessage, string>(this, "BackTapped", async (sender, arg) => {
                if(arg.IndexOf("BrileRo.Pages.NotificationListPage", StringComparison.Ordinal) != -1)
                    await UpdateNotifications();
            });

        }
        #endregion

        #region PageSetup
        /// <summary>
        /// Initializes the page.  Calls the API to retrieve the information and then populates the view.
        /// </summary>
        async void SetUpPage() {
            HeaderLabel = Globalization.TXT_NEW_NOTIFICATIONS;
            ApiStatusCode code = await RetrieveNotifications();

            //  we need to do the binding for the filter the first time in.
            if(code == ApiStatusCode.Success || code == ApiStatusCode.NoDataReturned) {
                _menuContent.MinDatePicker.Date = _notificationDetails.MinDate;
                _menuContent.MaxDatePicker.Date = _notificationDetails.MaxDate;
                _menuContent.AuthorPicker.SelectedIndex = 0;
                _menuContent.TypePicker.SelectedIndex = 0;
            }

            KabobMenuContent = _menuContent;
            IsBusy = false;
        }

        /// <summary>
        /// Retrieves the notifications list and processes the results.
        /// </summary>
        async Task<ApiStatusCode> RetrieveNotifications() {
            ApiResponse<NotificationDetails> result = await NotificationUtilities.GetNotificationDetailsListAsync(_filter);
            return await ProcessResults(result);
        }
        /// <summary>
        /// Shared by the first load, filter, refresh and swipe paths, so every status must leave
        /// the page in a visible state. The status is returned so SetUpPage knows whether
        /// _notificationDetails and _menuContent exist before it touches the pickers.
        /// </summary>
        private async Task<ApiStatusCode> ProcessResults(ApiResponse<NotificationDetails> notificationResult) {
            switch(notificationResult.StatusCode) {
                case ApiStatusCode.NetworkFailure:
                    DisplayError("Network Error", notificationResult.StatusText);
                    break;

                case ApiStatusCode.NoPermissions:
                    await App.Navigation.PushAsync(new SettingsPage());
                    break;

                case ApiStatusCode.NoDataReturned:
                case ApiStatusCode.Success:
                    _notificationDetails = notificationResult.Data;
                    try {
                        // The filter menu is built once and reused on later retrieves; creating it
                        // again would attach the Clicked handlers a second time and run the filter
                        // twice per tap.
                        if(_menuContent == null) {
                            //  Create the filter menu
                            _menuContent = new ContentViews.NotificationFilter(_filter);
                            _menuContent.FilterMenu.BindingContext = _filter;
                            _menuContent.FilterButton.Clicked += OnFilterClicked;
                            _menuContent.ClearFilterButton.Clicked += OnClearFilterClicked;
                        }

                        //  Handle the min and max dates for the filters
                        _menuContent.MinDatePicker.MinimumDate = _menuContent.MaxDatePicker.MinimumDate = _notificationDetails.MinDate.Date;
                        // Both pickers share the same bounds, taken from the server's date range
                        // for the current result, so neither date can fall outside the data that
                        // exists.
                        _menuContent.MinDatePicker.MaximumDate = _menuContent.MaxDatePicker.MaximumDate = _notificationDetails.MaxDate.Date;

                        //  load the authors
                        var authorList = System.Linq.Enumerable.ToList(_notificationDetails.Authors);
                        // "All" sits at index 0 in both pickers. The filter and clear handlers
                        // rely on that index and on the literal "All" to mean no restriction.
                        authorList.Insert(0, "All");
                        _menuContent.AuthorPicker.ItemsSource = authorList;

                        //  load the types
                        var typeList =
                            System.Linq.Enumerable.ToList(
                                System.Linq.Enumerable.Select(_notificationDetails.Types, t => t.Description));
                        typeList.Insert(0, "All");
                        _menuContent.TypePicker.ItemsSource = typeList;

                        //  make sure all the updates get cleared. They may not have gotten cleared on the server if the retrieve happened too quickly.
                        foreach(var item in System.Linq.Enumerable.Where(_notificationDetails.Items, n => n.Upddated))
                            item.Upddated = false;

                        // Pending updates have already been collected by GetUpdates before this
                        // point, so resetting Upddated here only keeps them from being sent again
                        // on the next call.
                        PopulatePage();
                    }
                    catch(System.Exception ex) {
                        APIUtilities.PostError(ex);
                        // The error is posted first and then rethrown, so the caller still fails
                        // instead of showing a half-populated page.
                        throw;
                    }

                    break;
                default:
                    DisplayError("Error", notificationResult.StatusText);
                    break;
            }

            return notificationResult.StatusCode;
        }

        /// <summary>
        /// Handle the click event on the filter button.  Update the filter and call the api to get the updated list
        /// </summary>
        private async void OnFilterClicked(object sender, EventArgs e) {
            try {
                await MenuLayout.TranslateTo(Xamarin.Forms.Application.Current.MainPage.Width, 0, 250);
                IsBusy = true;
                Overlay.IsVisible = MenuLayout.IsVisible = false;

                //  pick up the values and set the list
                _filter.MinDate = _menuContent.MinDatePicker.Date.Date == _notificationDetails.MinDate.Date ? DateTime.MinValue : _menuContent.MinDatePicker.Date;
                _filter.MaxDate = _menuContent.MaxDatePicker.Date.Date == _notificationDetails.MaxDate.Date ? DateTime.MaxValue : _menuContent.MaxDatePicker.Date;
                var selectedAuthor = _menuContent.AuthorPicker.SelectedItem.ToString();
                _filter.Author = selectedAuthor == "All" ? string.Empty : selectedAuthor;
                string selectedType = _menuContent.TypePicker.SelectedItem.ToString();
                // The picker only holds descriptions, so the id is found by matching the
                // description. "All" matches no type, and DefaultIfEmpty turns that into an empty
                // string, meaning no type filter.
                _filter.NotifyTypeId =
                    System.Linq.Enumerable.First(
                        System.Linq.Enumerable.DefaultIfEmpty(
                            System.Linq.Enumerable.Select(
                                System.Linq.Enumerable.Where(
                                    this._notificationDetails.Types,
                                    (NotificationType t) => (t.Description == selectedType)),
                                (NotificationType t) => t.NotifyTypeId.ToString()), string.Empty));

                HeaderLabel = _filter.NotificationFlag == NotificationStatusFlag.All
                    ? Globalization.TXT_NOTIFICATIONS
                    : Globalization.TXT_NEW_NOTIFICATIONS;

                // The sliding menu is hidden before this call, so the list and the busy indicator
                // are visible while it waits.
                await UpdateRetrieveNotifications();
                IsBusy = false;
            }
            catch(System.Exception ex) {
                DisplayError("Error", ex.Message);
                APIUtilities.PostError(ex);
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clear the filter values and reset the binding
        /// </summary>
        private void OnClearFilterClicked(object sender, EventArgs e) {
            _menuContent.MinDatePicker.Date = _notificationDetails.MinDate;
            _menuContent.MaxDatePicker.Date = _notificationDetails.MaxDate;
            _menuContent.AuthorPicker.SelectedIndex = 0;
            _menuContent.TypePicker.SelectedIndex = 0;
        }

        /// <summary>
        /// When the menu is shown, we need to pull out the filter settings for actually being applied.
        /// </summary>
        /// <param name="sender"></param>
        protected override void KabobTappedCallback(object sender) {
            if(MenuLayout.IsVisible == false && _menuContent != null) {
                // The pickers are reset to the filter that was last applied, so edits made without
                // pressing Filter are thrown away when the menu opens again. An empty author or an
                // id that matches no type shows as "All". Before a first good load there are none.
                _menuContent.AuthorPicker.SelectedItem = _filter.Author == string.Empty ? "All" : _filter.Author;
                _menuContent.TypePicker.SelectedItem =
                    System.Linq.Enumerable.First(
                        System.Linq.Enumerable.DefaultIfEmpty(
                            System.Linq.Enumerable.Select(
                                System.Linq.Enumerable.Where(
                                    this._notificationDetails.Types,
                                    (NotificationType t) => (t.NotifyTypeId.ToString() == _filter.NotifyTypeId)),
                                (NotificationType t) => t.Description), "All"));
            }

            base.KabobTappedCallback(sender);
        }

        /// <summary>
        /// Handles displaying errors.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        private void DisplayError(string title, string message) {
            ErrorTitle.Text = title;
            ErrorMsg.Text = message;
            // An error hides the list and the login and empty messages, so only the error is
            // shown. PopulatePage hides ErrorLayout again on the next good result.
            NoNotifyLayout.IsVisible = LoginButton.IsVisible = NotifyListView.IsVisible = false;
            ErrorLayout.IsVisible = true;
        }

        /// <summary>
        /// Compile a list of the updates that need to be applied.
        /// </summary>
        /// <returns></returns>
        private NotificationDetailUpdateList GetUpdates() {
            // Swiped items were taken out of Items, so they are sent from _seenItems alongside the
            // items that are still listed and have changed.
            IEnumerable<NotificationDetailUpdate> list = _seenItems?.Select(
                d => new NotificationDetailUpdate { ItemId = d.ItemId, IsFavorite = d.IsFavorite, SeenDate = d.SeenDate, IsSeen = d.IsSeen });

            list = list?.Concat(
                (_notificationDetails?.Items?
                    .Where(n => n.Upddated)
                    .Select(n => new NotificationDetailUpdate { ItemId = n.ItemId, IsFavorite = n.IsFavorite, SeenDate = n.SeenDate, IsSeen = n.IsSeen }))
                ?? new List<NotificationDetailUpdate>());

            // _seenItems is emptied as soon as the updates are built, whether or not the server
            // accepts them. An item removed by a swipe is therefore sent once, even if that call
            // fails.
            _seenItems = new List<NotificationDetailItem>();
            return new NotificationDetailUpdateList { List = list?.ToList() };
        }

        /// <summary>
        /// This runs when leaving the page through a new menu item or a back tap. Both
        /// subscriptions are dropped first, so a second message cannot send the same updates again.
        /// </summary>
        private async Task UpdateNotifications() {
            MessagingCenter.Unsubscribe<Classes.MsgCenterMessage>(this, "NewMenuItemRequested");
            MessagingCenter.Unsubscribe<Classes.MsgCenterMessage, string>(this, "BackTapped");

            // Only a toast is shown on failure, because the user is already moving away from this
            // page.
            ApiResponse<NotificationDetails> result = await NotificationUtilities.UpdateNotificationDetailsListAsync(GetUpdates());
            if(result.StatusCode != ApiStatusCode.Success)
                await HelperUtilities.DisplayToast(Plugin.Toasts.ToastNotificationType.Error, result.StatusCode.ToString(), result.StatusText, 2);
        }

        private async Task UpdateRetrieveNotifications() {
            var result = await NotificationUtilities.UpdateGetNotificationDetailsListAsync(GetUpdates(), _filter);
            await ProcessResults(result);
        }


        /// <summary>
        /// populate the list of notifications.  
        /// </summary>
        void PopulatePage() {
            // If the list is empty but there are private messages, the login button replaces the
            // "no notifications" message. The unread count is cleared only when nothing is hidden
            // behind a login.
            ErrorLayout.IsVisible = NoNotifyLayout.IsVisible = false;
            // Here we need to have two cases.  One is that we don't have anything to show and the other is if we have private messages to show.
            if(System.Linq.Enumerable.Any(_notificationDetails.Items) == false)
                NoNotifyLayout.IsVisible = true;

            NotifyListView.IsVisible = true;
            NotifyListView.ItemsSource = _notificationDetails.Items;
            this.BindingContext = _notificationDetails.Items;

            // We may need to login to see more
            if(_notificationDetails.PrivateMessageCount > 0) {
                NoNotifyLayout.IsVisible = false;
                // The first placeholder takes the private count. The word after it depends on
                // whether some items are already listed.
                LoginButton.Text = string.Format(Globalization.TXT_LOGIN_TO_SEE_STRING, _notificationDetails.PrivateMessageCount, System.Linq.Enumerable.Any(_notificationDetails.Items) ? Globalization.TXT_MORE : Globalization.TXT_ITEMS);
                LoginButton.IsVisible = true;
            }
            else {
                AppInfo.NotificationsWaiting = false;
                App.NotificationCount = 0;
                LoginButton.IsVisible = false;
            }
        }

        #endregion PageSetup

        #region Events

        /// <summary>
        /// Handle the pull to refresh event and call the API to refresh the list
        /// </summary>
        public async void OnRefresh(object sender, EventArgs eventArgs) {
            await UpdateRetrieveNotifications();
            NotifyListView.IsRefreshing = false;
        }

        /// <summary>
        /// Handle Tap on a notification item.
        /// </summary>
        private void OnNotificationClicked(object sender, SelectedItemChangedEventArgs e) {
            // Setting SelectedItem to null below raises this event again, and this check ends that
            // second call.
            if(e.SelectedItem == null)
                return; //  ItemSelected is called on deselection, which results in SelectedItem being set to null
            var item = (NotificationDetailItem)e.SelectedItem;
            NotifyListView.SelectedItem = null; //  de-select the row.
            item.IsSeen = true;

            PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new NotificationDetailPage(item));
        }

        private void OnLoginClicked(object sender, EventArgs e) {
            AppInfo.LoginReturnTo = LoginReturnTo.Notifications;
            PageUtilities.PushPageNoBackAsync((NavigationPage) Parent, new LoginPage(true));
        }

        /// <summary>
        /// Handle tap on the favorite image
        /// </summary>
        private void OnToggleFavorite(object sender, EventArgs e) {
            var item = (NotificationDetailItem)((TappedEventArgs)e).Parameter;
            item.IsFavorite = !item.IsFavorite;
        }

        /// <summary>
        /// Handle pull/swipe action.
        /// </summary>
        private async void OnPullAndSwipe(object sender, Classes.PullAndSwipeEventArgs e) {
            // A swipe right of at least 100 units marks the item seen, a swipe left of the same
            // size marks it unseen, and anything smaller only follows the finger. For example,
            // TotalX = 60 with TotalY = 5 just moves the row to 60.
            const int threshold = 100;
            var itemLayout = sender as Xamarin.Forms.StackLayout;

            // only process the gesture when it comes from an item layout.
            if(itemLayout == null) return;

            //  The handler gets cluttered up and we want the ability to cancel it if they pan it but don't want to see it.  So we won't mark it as seen
            //  till the swipe gets past a threshold.
            if(e.StatusType == Xamarin.Forms.GestureStatus.Completed || e.StatusType == Xamarin.Forms.GestureStatus.Canceled) {
                // snap back to where we should be.
                await itemLayout.TranslateTo(0, 0, 250);
            }
            else {
                // The TotalY limit of 20 lets mostly vertical pans pass through, so scrolling the
                // list does not drag the row sideways.
                if(Math.Abs(e.TotalY) < 20 && Math.Abs(e.TotalX) < threshold) // just handle it by going back esentially where the pull started
                    await itemLayout.TranslateTo(e.TotalX, 0, 250);
                else if(Math.Abs(e.TotalX) >= threshold) {
                    var item = (NotificationDetailItem)e.Parameter;
                    if(e.TotalX >= threshold) {
                        item.IsSeen = true;
                        // Only the new-items view drops a seen item, and favourites stay in the
                        // list. The item is recorded in _seenItems before it is removed, or its
                        // change would be lost from GetUpdates.
                        if(_filter.NotificationFlag != NotificationStatusFlag.All && item.IsSeen && !item.IsFavorite && !_seenItems.Contains(item)) {
                            _seenItems.Add(item); // we add it to the has been seen list until the remove makes it all the way through
                            await itemLayout.TranslateTo(Xamarin.Forms.Application.Current.MainPage.Width, 0, 250);
                            this._notificationDetails.Items.Remove(item);
                            // The layout may be reused for another item by the RecycleElement
                            // caching strategy, so it is snapped back straight away after the
                            // removal.
                            await itemLayout.TranslateTo(0, 0, 1);
                        }
                    }
                    else
                        item.IsSeen = false;
                }
            }
        }

        /// <summary>
        /// Handle tap on the label to mark as seen and go to the details page.
        /// </summary>
        private void OnTapped(object sender, EventArgs e) {
            var item = (NotificationDetailItem)((TappedEventArgs)e).Parameter;
            NotifyListView.SelectedItem = null; //  de-select the row.
            item.IsSeen = true;
            PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new NotificationDetailPage(item));
        }
        #endregion

    }
}
