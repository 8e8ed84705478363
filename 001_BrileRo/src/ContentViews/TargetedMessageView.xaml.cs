/*
 * A content view that shows targeted messages in one of three layouts: an empty-state notice, one
 * full message, or a list. The parameterless and dashboard constructors fetch the list from the
 * API and pass it to the list display. The other two constructors render a supplied message or
 * model directly. The list display hands a one-item list to the single-message display, so both
 * paths toggle the same three layouts. Taps on the single message, a list row or an image push a
 * new page onto the enclosing navigation page.
 */
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Utilities;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRo.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TargetedMessageView : ContentView
    {
        /// <summary>
        /// Only the two-argument constructor sets these. Every other constructor leaves them false
        /// and null, which turns off dashboard truncation and the tap-to-open handling.
        /// </summary>
        private readonly bool _isDashboard;
        private readonly string _title;

        public TargetedMessageView()
        {
            InitializeComponent();
            DisplayView();
        }

        public TargetedMessageView(bool isDashboard, string title)
        {
            InitializeComponent();
            _isDashboard = isDashboard;
            _title = title;
            DisplayView();
        }

        public TargetedMessageView(TargetedMessage message)
        {
            InitializeComponent();
            DisplayTargetedMessage(message);
        }

        public TargetedMessageView(TargetedMessageModel messageModel)
        {
            InitializeComponent();
            DisplayTargetedMessageList(messageModel);
        }

        /// <summary>
        /// Runs after the constructor has returned, so the view keeps its XAML state until the call
        /// completes. A network failure replaces the whole Content with an error view. Any other
        /// non-success status becomes an empty model, which shows the no-messages notice.
        /// </summary>
        public async void DisplayView()
        {
            var response = await APIUtilities.GetTargetedMessageListAsync();
            if (response.StatusCode == mobile.Models.ApiStatusCode.NetworkFailure)
            {
                Content = new ErrorView(null, "Network Error", response.StatusText);
                return;
            }
            var messageModel = response.StatusCode == mobile.Models.ApiStatusCode.Success ? response.Data : new TargetedMessageModel();
            DisplayTargetedMessageList(messageModel);
        }
        public void DisplayTargetedMessageList(TargetedMessageModel messageModel)
        {
            try
            {
                // A null collection and an empty collection both show the notice and hide the
                // other two layouts.
                if (messageModel.TargetedMessages == null || !messageModel.TargetedMessages.Any())
                {
                    NoMsgMsg.Text = AppInfo.NoTargetedMessages;
                    NoMsgLayout.IsVisible = true;
                    OneMsgLayout.IsVisible = false;
                    MsgListView.IsVisible = false;
                    return;
                }
                // Exactly one message skips the list and shows its full content inline.
                if (messageModel.TargetedMessages.Count() == 1)
                {
                    DisplayTargetedMessage(messageModel.TargetedMessages.FirstOrDefault());
                    return;
                }
                NoMsgLayout.IsVisible = false;
                OneMsgLayout.IsVisible = false;
                MsgListView.IsVisible = true;
                // On the dashboard, a list of more than four entries is cut to the first four,
                // plus a synthetic entry whose ID is Guid.Empty. For example, six messages give
                // five rows, and the last row shows the "more" text. OnListItemClicked reads that
                // empty ID as a request for the page without a message.
                if (_isDashboard && messageModel.TargetedMessages.Count() > 4)
                {
                    var messages = messageModel.TargetedMessages.Take(4)?.ToList();
                    messages.Add(new TargetedMessage { Subject = Globalization.TXT_DISPLAY_MORE, ID = Guid.Empty } );
                    MsgListView.ItemsSource = messages;
                    return;
                }
                MsgListView.ItemsSource = messageModel.TargetedMessages;
            }
            catch (Exception ex)
            {
                // An error while populating is reported and otherwise swallowed, so the layouts
                // keep whatever visibility had been set before the failure.
                APIUtilities.PostError(ex);
            }
        }
        public void DisplayTargetedMessage(TargetedMessage messageDetail)
        {
            NoMsgLayout.IsVisible = false;
            OneMsgLayout.IsVisible = true;
            MsgListView.IsVisible = false;
            var subject = messageDetail.Subject;
            // Alert subjects are wrapped in a red font tag, so the title text carries HTML markup.
            if (messageDetail.IsAlert)
                subject = "<font color='red'>" + subject + "</font>";
            TitleLabel.Text = subject;
            // Only on the dashboard does tapping the message area open its detail page.
            if (_isDashboard)
            {
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => OnItemClicked(sender, e, messageDetail);
                TapLayout.GestureRecognizers.Add(tap);
            }
            if (messageDetail.IsText)
            {
                HtmlContent.Text = messageDetail.Message;
                HtmlContent.IsVisible = true;
                ImageContent.IsVisible = false;
                return;
            }
            HtmlContent.IsVisible = false;
            ImageContent.IsVisible = true;
            ImageContent.Source = messageDetail.Image.Path;
            // A size is applied only when it parses as a number. For example, "120" sets a request
            // of 120, while "auto" leaves the default size.
            if (!string.IsNullOrEmpty(messageDetail.Height) && double.TryParse(messageDetail.Height, out _))
                ImageContent.HeightRequest = Convert.ToDouble(messageDetail.Height);
            if (!string.IsNullOrEmpty(messageDetail.Width) && double.TryParse(messageDetail.Width, out _))
                ImageContent.WidthRequest = Convert.ToDouble(messageDetail.Width);
            // A tap handler on the image is added only when there is a file link to open.
            if (string.IsNullOrEmpty(messageDetail.FileHref)) return;
            var imageTap = new TapGestureRecognizer();
            imageTap.Tapped += (sender, e) => OnImageTapped(sender, e, messageDetail);
            ImageContent.GestureRecognizers.Add(imageTap);
        }
        private void OnItemClicked(object sender, EventArgs e, TargetedMessage messageDetail)
        {
            // Does nothing when the view is not hosted inside a NavigationPage.
            if (!(PageUtilities.GetPage<NavigationPage>(this) is NavigationPage navigationPage)) return;
            var messagePage = new TargetedMessagePage(messageDetail);
            // The dashboard passes on the title given to its constructor. Anywhere else, the
            // header is copied from the enclosing TargetedMessagePage, or is null if there is
            // none.
            messagePage.HeaderLabel = _isDashboard ? _title : PageUtilities.GetPage<TargetedMessagePage>(this)?.HeaderLabel;
            PageUtilities.PushPageNoBackAsync(navigationPage, messagePage);
        }

        private void OnListItemClicked(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem further down raises this handler again with null, and this
            // check ignores that second event.
            if (e.SelectedItem == null) return;
            var msgDetail = (TargetedMessage)e.SelectedItem;
            if (!(PageUtilities.GetPage<NavigationPage>(this) is NavigationPage navigationPage)) return;
            var messagePage = msgDetail.ID == Guid.Empty ? new TargetedMessagePage() : new TargetedMessagePage(msgDetail);
            messagePage.HeaderLabel = _isDashboard ? _title : PageUtilities.GetPage<TargetedMessagePage>(this)?.HeaderLabel;
            PageUtilities.PushPageNoBackAsync(navigationPage, messagePage);
            // Resetting the selection lets the same row be tapped again.
            MsgListView.SelectedItem = null;
        }

        private void OnImageTapped(object sender, EventArgs e, TargetedMessage messageDetail)
        {
            if (!(PageUtilities.GetPage<NavigationPage>(this) is NavigationPage navigationPage)) return;
            // Opens the message's file link in a web view page.
            PageUtilities.PushPageNoBackAsync(navigationPage, new WebViewPage(messageDetail.FileHref));
        }
    }
}
