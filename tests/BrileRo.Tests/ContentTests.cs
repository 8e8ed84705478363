using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using BrileRo.ContentViews;
using BrileRo.Models;
using BrileRo.Renderers;
using BrileRo.Utilities;
using Xamarin.Forms;
using Xunit;
using ARenderers = Xamarin.Forms.Platform.Android;

namespace BrileRo.Tests
{
    /// <summary>Jobs 8 to 13: announcements, targeted messages, messaging, calendar, blog and dashboard.</summary>
    [Collection("Phone")]
    public class ContentTests
    {
        [Fact]
        public void AnnouncementsListTheCurrentOnesAndARowOpensItsDetail()
        {
            Phone.StartOn();

            // The portal sends only announcements whose start and end dates enclose the present
            // moment, newest start first, so this order is by start date and expired ones are
            // absent.
            Assert.Equal(new[] { "Winter break schedule", "Parking permits" }, Rows<Announcement>(a => a.TitleText));
            Phone.TapRow<Announcement>(a => a.TitleText == "Winter break schedule");

            // Drawn reads the text the Android renderer shows, so the match is on the rendered
            // title rather than on the bound model.
            var view = Phone.Find<AnnouncementView>(v => Drawn(v, "TitleLabel") == "Winter break schedule");
            Assert.Equal("Offices close December 23 and reopen January 4.", Drawn(view, "HtmlDescription"));
            Assert.Equal("From Dana Dean", Text(view, "FromLabel"));
            // The date is compared in the current culture's short date format, and only as a
            // prefix, since the label may show more after it.
            Assert.StartsWith(new DateTime(2026, 12, 1).ToString("d"), Text(view, "DateLabel"));
            Phone.Back();
            Phone.TapRow<Announcement>(a => a.TitleText == "Parking permits");
            // Here FromLabel must be empty, not a bare From prefix, as for the message with no
            // author further down.
            Assert.Equal("", Text(Phone.Find<AnnouncementView>(v => Drawn(v, "TitleLabel") == "Parking permits"), "FromLabel"));
        }

        [Fact]
        public void AnHtmlLabelWhoseTextIsClearedShowsNoTextAndTheAppRunsOn()
        {
            Phone.StartOn();
            Phone.TapRow<Announcement>(a => a.TitleText == "Winter break schedule");
            var view = Phone.Find<AnnouncementView>(v => Drawn(v, "TitleLabel") == "Winter break schedule");

            // Text becomes null only after the view has been shown, so the label's renderer
            // already exists when it meets the change.
            Phone.Run(() => view.FindByName<HtmlLabel>("HtmlDescription").Text = null);

            Assert.Equal("", Phone.Run(() => Drawn(view, "HtmlDescription")));
            // A crash shows as a screen line starting with [Crash]; any such line fails the test.
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.StartsWith("[Crash]"));
        }

        [Fact]
        public void TargetedMessagesShowAlertsInRedAndAnImageOpensItsFile()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42");
            Phone.Menu("Targeted Messages");

            // The portal lists the messages meant for everyone before the signed-in user's own,
            // which puts the general weather alert, also shown to guests on the dashboard, ahead
            // of alice's two.
            Assert.Equal(new[] { "Weather alert", "Advising appointment", "Student handbook" }, Rows<TargetedMessage>(m => m.Subject));
            Phone.TapRow<TargetedMessage>(m => m.Subject == "Weather alert");
            var alert = Phone.Find<TargetedMessageView>(v => Drawn(v, "TitleLabel") == "Weather alert");
            // The model's title keeps the red font markup, while the drawn title matched above is
            // the plain subject.
            Assert.Equal("<font color='red'>Weather alert</font>", alert.FindByName<HtmlLabel>("TitleLabel").Text);
            Assert.Equal("Campus opens at 10 a.m. tomorrow because of snow.", Drawn(alert, "HtmlContent"));
            Phone.Back();
            Phone.TapRow<TargetedMessage>(m => m.Subject == "Student handbook");
            var image = Phone.Find<Image>(i => i.Source is UriImageSource u && u.Uri.AbsolutePath == "/m/img/handbook.png" && Phone.Visible(i));
            Assert.Equal(200, image.HeightRequest);

            // The tap must print a screen line whose page stack shows the web view page on top of
            // the menu list.
            Expect("[Screen] MenuListPage \"Menu\" | WebViewPage", () => Phone.Tap(image));
            // The file opens through the portal's file route under site d, with target=download in
            // the query.
            Phone.Find<CustomWebView>(w => ((UrlWebViewSource)w.Source).Url == Phone.PortalUrl + "/m/d/icsfs/handbook.txt?target=download");
        }

        [Fact]
        public void MessagesAreTheSignedInUsersWithTheAuthorUnlessAnonymous()
        {
            Phone.StartOn();
            Phone.Menu("Messages");
            // As a guest the portal answers with a sign-in status and an empty list, so the page
            // shows its empty-list text.
            Phone.Find<Label>(l => l.Text == "You have no messages" && Phone.Visible(l));

            Phone.SignIn("alice", "tulip-42");
            // The portal sorts a user's messages by date, newest first, which fixes this order.
            Assert.Equal(new[] { "Study group tonight", "Course evaluation", "Office hours moved" }, Rows<MsgMessage>(m => m.Subject));
            Phone.TapRow<MsgMessage>(m => m.Subject == "Course evaluation");
            var anonymous = Phone.Find<MessagingView>(v => Drawn(v, "Subject") == "Course evaluation");
            Assert.Equal("Please complete your course evaluations.", Drawn(anonymous, "HtmlDescription"));
            // An anonymous message leaves FromLabel empty, while one with an author shows From and
            // the name, as checked next.
            Assert.Equal("", Text(anonymous, "FromLabel"));
            Phone.Back();
            Phone.TapRow<MsgMessage>(m => m.Subject == "Study group tonight");
            Assert.Equal("From Bob Brown", Text(Phone.Find<MessagingView>(v => Drawn(v, "Subject") == "Study group tonight"), "FromLabel"));
        }

        [Fact]
        public void CalendarShowsTodaysEventsAnAssignmentOpensItsCourseworkAndTheDetailItsRecurrence()
        {
            Phone.StartOn();
            Phone.SignIn("bob", "maple-17");
            Phone.Menu("My Dashboard");

            // The tile leaves out today's events that are over (the all-day one); the full page lists them all.
            var tile = Rows<CalendarEvent>(e => e.Title);
            Assert.Contains("Winter Light Exhibit", tile);
            Assert.DoesNotContain("Food Pantry Open", tile);
            Expect("CalendarPage \"Calendar\"", () => Phone.Tap(Title("Calendar")));
            // The page filter picks the calendar page's list rather than the dashboard tile's,
            // whose items are of the same type.
            var today = Rows<CalendarEvent>(e => $"{e.Title} {e.StartTimeString}-{e.EndTimeString}", l => l.GetPage<Pages.CalendarPage>() != null);
            // Assert.Subset takes the rows as the subset: every row shown must be one of these
            // four strings, but a row may be absent without failing.
            Assert.Subset(today.ToHashSet(), new HashSet<string> { "Winter Light Exhibit ongoing-", $"Food Pantry Open {Time(0, 0)}-",
                $"Night Shuttle {Time(20, 0)}-continuing", $"Daily Practice Quiz due {Time(23, 59)}-" });

            // The list recycles its cells: one cell is bound in turn to an event that is over, one without a place and one with.
            var list = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<CalendarEvent> && l.GetPage<Pages.CalendarPage>() != null);
            Phone.Run(() =>
            {
                var cell = (ViewCell)list.ItemTemplate.CreateContent();
                // This cast relies on the template's layout: the grid's second child is the stack
                // of text lines, title first and place second.
                var lines = (StackLayout)((Grid)cell.View).Children[1];
                var events = ((IEnumerable<CalendarEvent>)list.ItemsSource).ToList();
                cell.BindingContext = events.First(e => e.Title == "Food Pantry Open");
                // Binding the quiz after the finished event must leave the title colour at
                // Default, so a colour set for an event that is over does not carry over.
                cell.BindingContext = events.First(e => e.Title == "Daily Practice Quiz due");
                Assert.Equal(Color.Default, ((Label)lines.Children[0]).TextColor);
                // The place line must be visible for the event that has a place, even though the
                // same cell was just bound to one without.
                cell.BindingContext = events.First(e => e.Title == "Night Shuttle");
                Assert.True(lines.Children[1].IsVisible);
            });

            Phone.TapRow<CalendarEvent>(e => e.Title == "Night Shuttle");
            var shuttle = Phone.Find<CalendarView>(v => Drawn(v, "TitleWebview") == "Night Shuttle");
            // Time turns 20:00 UTC today into the local short time the detail shows; the end reads
            // continuing, as in the list row.
            Assert.Equal(Time(20, 0), Text(shuttle, "StartTimeString"));
            Assert.Equal("continuing", Text(shuttle, "EndTimeString"));
            Assert.Equal("Recurrs Every Day", Text(shuttle, "Recurrs"));
            Assert.Equal("Student Center stop", Text(shuttle, "Location"));
            Phone.Back();

            // An assignment row opens its coursework web page instead of the event detail that the
            // Night Shuttle row opened.
            Expect("WebViewPage", () => Phone.TapRow<CalendarEvent>(e => e.Title == "Daily Practice Quiz due"));
            // The portal's page takes as its title the calendar event whose Id equals the aId
            // query value, so this heading shows that the assignment's id reached the portal.
            var coursework = Phone.Find<CustomWebView>(w => Loaded(w)?.Contains("<h1>Daily Practice Quiz due</h1>") == true);
            Assert.Contains("/m/main/m/00000000-0000-0000-0001-000000000006/Coursework/Show?portletId=00000000-0000-0000-0008-000000000002&aId=00000000-0000-0000-0007-000000000310",
                ((UrlWebViewSource)coursework.Source).Url);
        }

        [Fact]
        public void BlogTileShowsFourEntriesAndDisplayMoreOpensTheMenusBlog()
        {
            Phone.StartOn();
            Phone.Menu("My Dashboard");

            // The tile shows four entries and then a Display More row, which is the way to the
            // full blog page.
            Assert.Equal(new[] { "New science wing opens", "Volunteer day recap", "Dining hall menu survey", "Homecoming photos", "Display More .." },
                Rows<Blog>(b => b.Headline));
            Expect("BlogPage \"Campus Blog\"", () => Phone.TapRow<Blog>(b => b.Headline == "Display More .."));
            // The full page shows all five entries, one more than the tile.
            Assert.Equal(5, Rows<Blog>(b => b.Headline, l => l.GetPage<Pages.BlogPage>() != null).Length);

            // This entry is on the page but not on the tile; since the portal sorts entries by
            // creation date, newest first, it is the oldest of the five.
            Phone.TapRow<Blog>(b => b.Headline == "Welcome to the Campus Blog");
            var entry = Phone.Find<BlogView>(v => Drawn(v, "TitleLabel") == "Welcome to the Campus Blog");
            Assert.Equal("News and stories from around campus.", Drawn(entry, "HtmlDescription"));
            Assert.Equal("From Dana Dean", Text(entry, "FromLabel"));
        }

        [Fact]
        public void DashboardShowsATileForEachItemAndEachTitleOpensItsPage()
        {
            Phone.StartOn();
            Phone.Menu("My Dashboard");

            // Guests have several announcements, one targeted message and no messages; the library tile shows its portal page.
            Phone.Find<AnnouncementView>(v => v.FindByName<ListView>("AnnListView").IsVisible);
            Phone.Find<TargetedMessageView>(v => Drawn(v, "TitleLabel") == "Weather alert");
            Phone.Find<MessagingView>(v => Text(v, "NoMessages") == "You have no messages");
            Phone.Find<CustomWebView>(w => Loaded(w)?.Contains("<h1>Library</h1>") == true);
            // Each tile: its title, the content view the tile must hold, and the screen line
            // printed when the title is tapped.
            var tiles = new (string title, Type view, string page)[]
            {
                ("Announcements", typeof(AnnouncementView), "AnnouncementPage \"Announcements\""),
                ("Targeted Messages", typeof(TargetedMessageView), "TargetedMessagePage \"Targeted Messages\""),
                ("Messages", typeof(MessagingView), "MessagingPage \"Messages\""),
                ("Calendar", typeof(CalendarView), "CalendarPage \"Calendar\""),
                ("Campus Blog", typeof(BlogView), "BlogPage \"Campus Blog\""),
                ("Library", typeof(WebViewView), "WebViewPage")
            };
            foreach (var (title, view, page) in tiles)
            {
                var tile = Title(title);
                // The content view is the second child of the stack that holds the title bar.
                Assert.IsType(view, Phone.Run(() => ((StackLayout)tile.Parent).Children[1]));
                Expect("[Screen] MenuListPage \"Menu\" | " + page, () => Phone.Tap(tile));
                // The web view tile is last in the table, so the loop does not go back from its
                // page; every other page must return to the dashboard.
                if (view != typeof(WebViewView))
                    Expect("DashboardPage \"My Dashboard\"", () => Phone.Back());
            }
        }

        [Theory]
        [InlineData("Announcements")]
        [InlineData("Targeted Messages")]
        [InlineData("Messages")]
        [InlineData("Calendar")]
        [InlineData("Campus Blog")]
        public void WithoutThePortalThePageShowsTheNetworkError(string title)
        {
            Phone.StartOn();
            Phone.Menu("My Dashboard");
            var tile = Title(title);
            // Waiting for the calendar tile's list means the dashboard has loaded from the portal
            // before the portal stops.
            Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<CalendarEvent>);
            Phone.StopPortal();

            // Only the page opened by this tap loads after the portal is gone.
            Phone.Tap(tile);

            // The error must be on the opened page, not on the dashboard, and sit inside an
            // ErrorView two levels above its label.
            Phone.Find<Label>(l => l.Text == "Network Error" && l.Parent?.Parent is ErrorView && l.GetPage<Pages.DashboardPage>() == null);
        }

        [Theory]
        [InlineData("D", 1, null, null, "Recurrs Every Day")]
        [InlineData("D", 1, "MO,TU,WE,TH,FR", null, "Recurrs Every Weekday")]
        [InlineData("W", 2, "MO,WE", null, "Recurrs Every Other Week on Monday and Wednesday")]
        [InlineData("M", 3, null, null, "Recurrs Every 3 Month on the 22nd ")]
        [InlineData("M", 1, "TU", "-1", "Recurrs Every Month on the last Tuesday")]
        [InlineData("Y", 1, null, null, "Recurrs Every Year on March 22nd ")]
        [InlineData("Y", 1, "SU", "3", "Recurrs Every Year on the 3rd Sunday in March")]
        public void TheRecurrenceSentenceFollowsTheRule(string frequency, int interval, string weekdays, string offsets, string sentence)
        {
            Phone.Launch();
            // The rules that name no weekday take their day from this start, the 22nd for the
            // monthly one and March 22nd for the yearly one, and the expected sentences keep a
            // trailing space in those cases; the yearly weekday rule takes March from it too.
            var start = new DateTime(2027, 3, 22, 9, 0, 0, DateTimeKind.Utc);
            var calEvent = new CalendarEvent
            {
                Title = "Series", StartDate = start.Date, StartTime = start, EndTime = start.AddHours(1), IsRecurring = true,
                RecurrenceFrequency = frequency, RecurrenceInterval = interval, RecurrenceWeekdays = weekdays, RecurrenceOffsets = offsets
            };

            Assert.Equal(sentence, Phone.Run(() => Text(new CalendarView(calEvent), "Recurrs")));
        }

        /// <summary>Does the work and waits for a screen line with the text printed after it.</summary>
        private static void Expect(string text, Action work)
        {
            // Counting the lines first means only lines printed after the work starts are
            // searched, so a matching line from an earlier screen cannot end the wait.
            var seen = DeviceScreen.Lines.Count;
            work();
            // Checks every 20 ms; after 10 seconds it throws with every screen line so far, which
            // shows what was printed instead.
            for (var deadline = DateTime.UtcNow.AddSeconds(10); !DeviceScreen.Lines.Skip(seen).Any(l => l.Contains(text)); Thread.Sleep(20))
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Nothing printed with: " + text + "\n" + string.Join("\n", DeviceScreen.Lines));
        }

        /// <summary>The rows of the first list on screen of that kind of item, as text.</summary>
        private static string[] Rows<T>(Func<T, string> text, Func<ListView, bool> which = null)
        {
            // A list must be visible and hold items of type T; which then separates two such
            // lists, such as a dashboard tile and its full page.
            var list = Phone.Find<ListView>(l => Phone.Visible(l) && l.ItemsSource is IEnumerable<T> && (which == null || which(l)));
            return Phone.Run(() => ((IEnumerable<T>)list.ItemsSource).Select(text).ToArray());
        }

        /// <summary>A dashboard tile's title bar.</summary>
        private static StackLayout Title(string title) =>
            Phone.Find<StackLayout>(s => s.GestureRecognizers.Any() && s.Children.FirstOrDefault() is Label l && l.Text == title);

        /// <summary>Today's time of day, as the app shows it.</summary>
        private static string Time(int hour, int minute) => DateTime.UtcNow.Date.AddHours(hour).AddMinutes(minute).ToLocalTime().ToString("t");

        private static string Text(Element view, string name) => view.FindByName<Label>(name).Text;

        /// <summary>What the Android renderer shows for the view's HtmlLabel of that name (no blank lines after).</summary>
        private static string Drawn(Element view, string name) =>
            (ARenderers.Platform.GetRenderer(view.FindByName<HtmlLabel>(name)) as ARenderers.LabelRenderer)?.Control.Text.TrimEnd();

        /// <summary>The page the web view's renderer loaded.</summary>
        private static string Loaded(CustomWebView view) =>
            (ARenderers.Platform.GetRenderer(view) as ARenderers.WebViewRenderer)?.Control.Html;
    }
}
