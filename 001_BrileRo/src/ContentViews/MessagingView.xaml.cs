/*
 * Shows messages in one of three states: a no-messages notice, a single message in full, or a
 * list. The parameterless and dashboard constructors fetch messages through DisplayView, which
 * passes the result to DisplayList. The other two constructors skip the fetch and show the given
 * message or list directly. DisplayList picks the state by count and hands a lone message to
 * DisplayMessage. The dashboard flag and title, set only by the two-argument constructor, cap the
 * list and make a single message tappable.
 */
using System.Collections.Generic;
using System.Linq;
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRo.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingView
    {
        /// <summary>
        /// Only the two-argument constructor sets this, so views built from a message or a list get
        /// no tap handler and no list cap.
        /// </summary>
        private bool _isDashboard;
        private readonly string _title;

        public MessagingView()
        {
            InitializeComponent();
            DisplayView();
        }

        public MessagingView(bool isDashboard, string title)
        {
            InitializeComponent();
            _isDashboard = isDashboard;
            _title = title;
            DisplayView();
        }

        public MessagingView(MsgMessage message)
        {
            InitializeComponent();
            DisplayMessage(message);
        }

        public MessagingView(List<MsgMessage> messageList)
        {
            InitializeComponent();
            DisplayList(messageList);
        }

        public async void DisplayView()
        {
            // ConfigureAwait(true) resumes on the captured context, which the UI updates below
            // rely on.
            var result = await APIUtilities.GetMessagesAsync().ConfigureAwait(true);

            // A network failure replaces the whole content with an error view instead of showing a
            // list.
            if (result.StatusCode == mobile.Models.ApiStatusCode.NetworkFailure)
            {
                Content = new ErrorView(null, "Network Error", result.StatusText);
                return;
            }

            // Any other non-success status counts as no messages, so DisplayList shows the empty
            // notice.
            var newMsgList = result.StatusCode == mobile.Models.ApiStatusCode.Success
                ? result.Data.ToList()
                : new List<MsgMessage>();

            DisplayList(newMsgList);
        }

        public void DisplayList(List<MsgMessage> messageList)
        {
            if (!messageList.Any())
            {
                NoMessages.Text = AppInfo.NoMessages;
                NoMsgLayout.IsVisible = true;
                OneMsgLayout.IsVisible = false;
                MsgListView.IsVisible = false;
                return;
            }

            // Exactly one message is shown in full rather than as a one-row list. FirstOrDefault
            // cannot return null here.
            if (messageList.Count == 1)
            {
                DisplayMessage(messageList.FirstOrDefault());
                return;
            }

            NoMsgLayout.IsVisible = false;
            OneMsgLayout.IsVisible = false;
            MsgListView.IsVisible = true;

            // On the dashboard, seven messages become five rows: the first four plus a 'more' row.
            // That row's empty Guid marks it for OnItemClicked.
            if (_isDashboard && messageList.Count > 4)
            {
                var messages = messageList.Take(4).ToList();
                messages.Add(new MsgMessage { Subject = Globalization.TXT_DISPLAY_MORE, MessageId = System.Guid.Empty });
                MsgListView.ItemsSource = messages;
            }
            else
            {
                MsgListView.ItemsSource = messageList;
            }
        }

        public async void DisplayMessage(MsgMessage message)
        {
            // Authorization is rechecked only for signed-in users. A network failure there
            // replaces the content before any message fields are filled.
            if (UserInfo.IsAuthenticated)
            {
                var authResponse = await LoginUtilities.IsAuthorized().ConfigureAwait(true);
                if (authResponse.StatusCode == mobile.Models.ApiStatusCode.NetworkFailure)
                {
                    Content = new ErrorView(null, "Network Error", authResponse.StatusText);
                    return;
                }
            }

            NoMsgLayout.IsVisible = false;
            OneMsgLayout.IsVisible = true;
            MsgListView.IsVisible = false;

            var messageFrom = !message.IsAnonymous ? $"From {message.AuthorName}" : "";
            FromLabel.TextColor = AppInfo.SubText;
            FromLabel.Text = messageFrom;

            // Both the date and the time are shown in local time.
            DateLabel.Text = $"{message.MessageDate.ToLocalTime().ToString("d")} {message.MessageDate.ToLocalTime().ToString("t")}";
            DateLabel.TextColor = AppInfo.SubText;
            HtmlDescription.Text = message.Details;

            Subject.Text = message.Subject;

            // Only dashboard views make the single message tappable.
            if (_isDashboard == false)
            {
                return;
            }

            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                var navPage = PageUtilities.GetPage<NavigationPage>(this);

                if (navPage == null)
                {
                    return;
                }

                // The handler is attached only on the dashboard, so this always picks _title.
                var title = _isDashboard ? _title : PageUtilities.GetPage<MessagingPage>(this)?.HeaderLabel;
                var messagePage = new MessagingPage(message) { HeaderLabel = title };
                PageUtilities.PushPageNoBackAsync(navPage, messagePage);
            };
            TapLayout.GestureRecognizers.Add(tap);
        }

        private void OnItemClicked(object sender, SelectedItemChangedEventArgs e)
        {
            // Resetting SelectedItem at the end raises this event again with null, which stops
            // here.
            if (e.SelectedItem == null)
            {
                return;
            }

            var msg = (MsgMessage)e.SelectedItem;

            var navPage = PageUtilities.GetPage<NavigationPage>(this);

            if (navPage == null)
            {
                return;
            }

            var title = _isDashboard ? _title : PageUtilities.GetPage<MessagingPage>(this)?.HeaderLabel;
            // The empty-Guid 'more' row opens a MessagingPage built without a message. Any other
            // row opens one for that message.
            var messagePage = msg.MessageId == System.Guid.Empty ? new MessagingPage() : new MessagingPage(msg);
            messagePage.HeaderLabel = title;
            PageUtilities.PushPageNoBackAsync(navPage, messagePage);

            // Clearing the selection lets the same row be tapped again.
            MsgListView.SelectedItem = null;
        }
    }
}
