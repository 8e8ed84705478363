using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using BrileRo.Models;
using BrileRo.Renderers;
using Xamarin.Forms;
using Xunit;

namespace BrileRo.Tests
{
    [Collection("Phone")]
    public class SitesAndMenusTests
    {
        private const string FlyOutStart = "[Screen] MenuListPage \"Menu\" | AnnouncementPage \"Announcements\"";

        /// <summary>A fresh portal stand-in that offers the first <paramref name="sites"/> of its seed's sites (all when null).</summary>
        private static void StartPortal(int? sites = null)
        {
            Environment.SetEnvironmentVariable("BRILERO_PORTAL_SITES", sites?.ToString());
            try { Phone.StartPortal(); }
            finally { Environment.SetEnvironmentVariable("BRILERO_PORTAL_SITES", null); }
        }

        /// <summary>Starts the program and goes on behind the licence check, as LoadingPage would.</summary>
        private static void Open(bool newUser = true)
        {
            var app = Phone.Launch(newUser);
            DeviceScreen.WaitFor("[Alert] Licensing Problem");
            DeviceScreen.Answer("OK");
            Phone.PassLicenceCheck(app);
        }

        private static void PickSite(string name) => Phone.TapRow<SitePropMenuDetail>(s => s.FriendlyName == name);

        private static void TapMenu(string title) => Phone.TapRow<MobileMenu>(m => m.Title == title);

        private static IEnumerable<Element> Views(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Views));

        /// <summary>What each row of the fly-out menu shows, its cell made as the screen makes it.</summary>
        private static string[] Rows()
        {
            var list = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            return Phone.Run(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems
                .Select(c => Views(((ViewCell)c).View).OfType<Label>().FirstOrDefault(l => l.IsVisible)?.Text ?? "").ToArray());
        }

        private static void Eventually<T>(T expected, Func<T> read)
        {
            var value = read();
            for (var i = 0; i < 100 && !Equals(value, expected); i++, Thread.Sleep(100))
                value = read();
            Assert.Equal(expected, value);
        }

        private static void AssertRows(params string[] first) =>
            Eventually(string.Join(" | ", first), () => string.Join(" | ", Rows().Take(first.Length)));

        /// <summary>Taps the item of the full-page menu on screen that shows the title: tile, button, springboard or row.</summary>
        private static void TapItem(string title)
        {
            string Shows(Element e) => (e.GetType().GetProperty("Item")?.GetValue(e) as MobileMenu)?.Title ?? (e as Label)?.Text;
            var item = Phone.Find<View>(v => v.GestureRecognizers.Any() && Views(v).Any(e => Shows(e) == title));
            Phone.Run(() => ((TapGestureRecognizer)item.GestureRecognizers[0]).SendTapped(item));
        }

        private static void AssertPages(int count) => Eventually(count, () => Phone.Run(() => App.Navigation.NavigationStack.Count));

        private static void SignIn(string user, string password)
        {
            var name = Phone.Find<Entry>(e => !e.IsPassword);
            var secret = Phone.Find<Entry>(e => e.IsPassword);
            Phone.Run(() => { name.Text = user; secret.Text = password; });
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Login"));
        }

        [Fact]
        public void ANewUserPicksASiteTheNextStartKeepsAndSettingsChanges()
        {
            StartPortal();
            Open();
            DeviceScreen.WaitFor("[Screen] SiteListPage \"Sites\"");
            PickSite("Main Campus");
            DeviceScreen.WaitFor(FlyOutStart);

            Open(newUser: false);
            DeviceScreen.WaitFor(FlyOutStart);
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.Contains("SiteListPage"));

            TapMenu("Settings");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Change Site" && b.IsVisible));
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | SiteListPage \"Sites\"");
            PickSite("Online Campus");
            DeviceScreen.WaitFor("[Screen] MenuPage");
            Phone.Find<FaIconTile>(t => t.Item.Title == "Campus Tour");
            Assert.Equal("online", Phone.Run(() => DeviceData.SiteName));
            Assert.EndsWith("/m/online/", AppInfo.APP_BASE);
        }

        [Fact]
        public void TheFlyOutMenuOpensSubMenusGoesBackRefreshesAndShowsSignOutWhenSignedIn()
        {
            StartPortal();
            Open();
            PickSite("Main Campus");
            DeviceScreen.WaitFor(FlyOutStart);
            AssertRows("Campus", "Announcements", "My Dashboard");

            TapMenu("More");
            AssertRows("Return to MainMenu", "More", "About", "Contact Us");
            TapMenu("Help");
            AssertRows("Return to MainMenu", "Return to More", "Help", "Campus Website", "");
            var list = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            Phone.Run(() => ((IListViewController)list).SendRefreshing());
            Eventually(true, () => Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>) != list);
            AssertRows("Return to MainMenu", "Return to More", "Help");
            TapMenu("Return to More");
            AssertRows("Return to MainMenu", "More", "About");
            TapMenu("Return to MainMenu");
            AssertRows("Campus", "Announcements");

            TapMenu("Sign In");
            SignIn("bob", "maple-17");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | TargetedMessagePage");
            Eventually(true, () => Rows().Contains("Sign Out"));
        }

        [Fact]
        public void TheFullPageMenuLaysOutItsStylesAndPushesAndPopsSubMenus()
        {
            StartPortal();
            Open();
            PickSite("Online Campus");
            DeviceScreen.WaitFor("[Screen] MenuPage");
            Phone.Find<Label>(l => l.Text == "Campus");
            Phone.Find<FaIconTile>(t => t.Item.Title == "Campus Tour");
            Phone.Find<Frame>(f => Views(f).OfType<Label>().Any(l => l.Text == "Sign In"));

            TapItem("More");
            Phone.Find<Label>(l => l.Text == "Contact Us");
            AssertPages(2);
            TapItem("Help");
            Phone.Find<TextTile>(t => t.Item.Title == "Student Handbook");
            Phone.Find<IconTile>(t => t.Item.Title == "Home Screen");
            Phone.Find<Frame>(f => f.Content is Image i && ((UriImageSource)i.Source).Uri.AbsolutePath.EndsWith("/img/banner.png"));
            AssertPages(3);

            TapItem("Return to More");
            AssertPages(2);
            TapItem("Help");
            AssertPages(3);
            Phone.Run(() => ((IMenuItemController)App.Navigation.NavigationStack.Last().ToolbarItems.Single(t => t.Text == "Home")).Activate());
            AssertPages(1);
        }

        [Fact]
        public void TappingAMenuItemOpensItsPage()
        {
            StartPortal();
            Open();
            PickSite("Main Campus");
            DeviceScreen.WaitFor(FlyOutStart);
            void Opens(string title, string page)
            {
                TapMenu(title);
                DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | " + page);
            }
            Opens("Targeted Messages", "TargetedMessagePage \"Targeted Messages\"");
            Opens("Messages", "MessagingPage \"Messages\"");
            Opens("Campus Map", "MapOverviewPage \"Campus Map\"");
            Opens("Campus Tour", "TourOverviewPage");
            Opens("My Dashboard", "DashboardPage \"My Dashboard\"");
            Opens("Settings", "SettingsPage \"Settings\"");
            Opens("Sign In", "LoginPage");
            TapMenu("More");
            Opens("About", "AboutPage \"About\"");
            Opens("Contact Us", "ContactPage \"Contact Us\"");
            TapMenu("Course Schedule");
            Phone.Find<WebView>(w => ((UrlWebViewSource)w.Source).Url == AppInfo.APP_BASE + "m/00000000-0000-0000-0001-000000000015/CourseSchedule/Index");
            TapMenu("Library");
            Phone.Find<WebView>(w => ((UrlWebViewSource)w.Source).Url == Phone.PortalUrl + "/m/d/m/00000000-0000-0000-0001-000000000016/Shortcut/Index");
            TapMenu("Help");
            TapMenu("Campus Website");
            DeviceScreen.WaitFor("[Open] http://www.sample-university.example/");
            TapMenu("Home Screen");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | MenuPage");
        }

        [Theory]
        [InlineData(0, "[Screen] ErrorPage \"No Sites Available\"", "")]
        [InlineData(1, FlyOutStart, "main")]
        public void WithNoSiteAnErrorShowsAndOneSiteIsChosenWithoutAsking(int sites, string screen, string stored)
        {
            StartPortal(sites);
            Open();
            DeviceScreen.WaitFor(screen);
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.Contains("SiteListPage"));
            Assert.Equal(stored, Phone.Run(() => DeviceData.SiteName));
        }

        [Fact]
        public void AStoredSiteThePortalNoLongerHasGoesBackToTheSiteChoice()
        {
            StartPortal();
            Open();
            PickSite("Online Campus");
            DeviceScreen.WaitFor("[Screen] MenuPage");

            StartPortal(1);
            Open(newUser: false);
            DeviceScreen.WaitFor(FlyOutStart);
            Assert.Equal("main", Phone.Run(() => DeviceData.SiteName));
        }

        [Fact]
        public void AMenuThatFailsToLoadOffersTryAgain()
        {
            StartPortal();
            Open();
            PickSite("Main Campus");
            AssertRows("Campus");

            Phone.StopPortal();
            TapMenu("More");
            Phone.Find<Label>(l => l.Text == "Error Loading Menu");
            StartPortal();
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Try again"));
            AssertRows("Return to MainMenu", "More");
        }

        [Fact]
        public void OnTheFullPageMenuSettingsOpensOnceTheNewUserTakesTheDevice()
        {
            StartPortal();
            Open();
            PickSite("Online Campus");
            TapItem("Sign In");
            SignIn("bob", "maple-17");
            TapItem("Sign Out");
            TapItem("Sign In");
            SignIn("alice", "tulip-42");
            DeviceScreen.WaitFor("Welcome back, Alice");
            DeviceScreen.Answer("Ok");
            DeviceScreen.WaitFor("library books are due");
            DeviceScreen.Answer("Ok");
            DeviceScreen.WaitFor("[ActionSheet]");
            DeviceScreen.Answer("Don't change account settings");

            TapItem("Settings");
            Eventually(2, () => DeviceScreen.Lines.Count(l => l.StartsWith("[ActionSheet] Changing Users?")));
            DeviceScreen.Answer("Change all account settings to mine");
            DeviceScreen.WaitFor("[Screen] SettingsPage \"Settings\"");
        }
    }
}
