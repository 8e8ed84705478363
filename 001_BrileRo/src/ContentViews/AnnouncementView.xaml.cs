/*
 * Shows announcements in one of three layouts: a "no announcements" message, one announcement's
 * full details, or a selectable list. The parameterless and dashboard constructors fetch the list
 * through DisplayView, while the other two render data they are given. DisplayList picks the
 * layout by count and hands a single item to DisplayMessage. In dashboard mode the list is cut to
 * four rows plus a "more" row, which OnItemClicked turns into a general AnnouncementPage. A
 * network failure in either request replaces the whole Content with an ErrorView.
 */
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Utilities;
using mobile.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BrileRo.ContentViews {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnouncementView : ContentView {
        /// <summary>
        /// Set only by the two-argument constructor; it controls list truncation, whether the
        /// single-announcement layout is tappable, and which header label pushed pages get.
        /// </summary>
        bool _isDashboard;
        readonly string _title;
        public AnnouncementView() {
            InitializeComponent();
            DisplayView();
        }
        public AnnouncementView(bool isDashboard, string title) {
            InitializeComponent();
            _isDashboard = isDashboard;
            _title = title;
            DisplayView();
        }
        public AnnouncementView(Announcement announcement) {
            InitializeComponent();
            DisplayMessage(announcement);
        }
        public AnnouncementView(List<Announcement> announcementList) {
            InitializeComponent();
            DisplayList(announcementList);
        }
        /// <summary>
        /// Because this is async void, the constructor returns before the request completes, and
        /// the layouts change only once the response arrives.
        /// </summary>
        public async void DisplayView() {
            ApiResponse<IEnumerable<Announcement>> apiResponse = await APIUtilities.GetAnnouncementListAsync();
            if (apiResponse.StatusCode == ApiStatusCode.NetworkFailure) {
                Content = new ErrorView(null, "Network Error", apiResponse.StatusText);
                return;
            }
            // Any status other than success or network failure is treated as an empty list, so the
            // "no announcements" message is shown.
            List<Announcement> annList = apiResponse.StatusCode == ApiStatusCode.Success ? apiResponse.Data.ToList() : new List<Announcement>();
            DisplayList(annList);
        }
        public void DisplayList(List<Announcement> announcementList) {
            if (!announcementList.Any()) {
                NoAnnMsg.Text = AppInfo.NoAnnouncements;
                NoAnnLayout.IsVisible = true;
                OneAnnLayout.IsVisible = false;
                AnnListView.IsVisible = false;
            } else if (announcementList.Count == 1) {
                DisplayMessage(announcementList.FirstOrDefault());
            } else {
                NoAnnLayout.IsVisible = false;
                OneAnnLayout.IsVisible = false;
                AnnListView.IsVisible = true;
                // For example, seven announcements on the dashboard give the first four plus one
                // "more" row, five rows in all; four or fewer are shown unchanged.
                if (_isDashboard && announcementList.Count() > 4) {
                    List<Announcement> dashboardList = announcementList.Take(4).ToList();
                    // Guid.Empty marks this row as the placeholder, so OnItemClicked opens the
                    // parameterless AnnouncementPage instead of a specific announcement.
                    dashboardList.Add(new Announcement { TitleText = Helpers.Globalization.TXT_DISPLAY_MORE, AnnId = Guid.Empty });
                    AnnListView.ItemsSource = dashboardList;
                }
                else {
                    AnnListView.ItemsSource = announcementList;
                }
            }
        }
        public async void DisplayMessage(Announcement announcement) {
            // The authorization check runs only for signed-in users; only a network failure stops
            // rendering, and any other status falls through to showing the announcement.
            if (UserInfo.IsAuthenticated) {
                ApiResponse<bool> authResponse = await LoginUtilities.IsAuthorized();
                if (authResponse.StatusCode == ApiStatusCode.NetworkFailure) {
                    Content = new ErrorView(null, "Network Error", authResponse.StatusText);
                    return;
                }
            }
            NoAnnLayout.IsVisible = false;
            OneAnnLayout.IsVisible = true;
            AnnListView.IsVisible = false;
            // Anonymous announcements leave the label empty instead of naming the author.
            string from = (!announcement.IsAnonymous) ? "From " + announcement.Author.FirstName + " " + announcement.Author.LastName : "";
            FromLabel.TextColor = AppInfo.SubText;
            FromLabel.Text = from;
            // StartDate is converted to local time and shown with the current culture's short date
            // and short time patterns.
            DateLabel.Text = announcement.StartDate.ToLocalTime().ToString("d") + " " + announcement.StartDate.ToLocalTime().ToString("t");
            DateLabel.TextColor = AppInfo.SubText;
            HtmlDescription.Text = announcement.Details;
            TitleLabel.Text = announcement.Title;
            // Only on the dashboard does the single-announcement layout get a tap handler that
            // opens the full page.
            if (_isDashboard) {
                TapGestureRecognizer recognizer = new TapGestureRecognizer();
                recognizer.Tapped += (object sender, EventArgs e) => {
                    var parentPage = this.GetPage<NavigationPage>();
                    if (parentPage == null)
                        return;
                    var annPage = new AnnouncementPage(announcement);
                    annPage.HeaderLabel = _isDashboard ? _title : this.GetPage<AnnouncementPage>()?.HeaderLabel;
                    parentPage.PushPageNoBackAsync(annPage);
                };
                TapLayout.GestureRecognizers.Add(recognizer);
            }
        }
        void OnItemClicked(object sender, SelectedItemChangedEventArgs e) {
            // Clearing SelectedItem at the end raises this event again with null, and this guard
            // ignores that second call.
            if (e.SelectedItem == null) {
                return;
            }
            var announcement = (Announcement)e.SelectedItem;
            var parentPage = this.GetPage<NavigationPage>();
            if (parentPage == null)
                return;
            AnnouncementPage annPage = (announcement.AnnId == Guid.Empty) ? new AnnouncementPage() : new AnnouncementPage(announcement);
            annPage.HeaderLabel = _isDashboard ? _title : this.GetPage<AnnouncementPage>()?.HeaderLabel;
            parentPage.PushPageNoBackAsync(annPage);
            // Resetting the selection lets the same row be tapped again to reopen its page.
            AnnListView.SelectedItem = null;
        }
    }
}
