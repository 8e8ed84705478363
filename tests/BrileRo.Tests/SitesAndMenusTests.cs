using System;
using System.Collections.Generic;
using System.Linq;
using Android;
using BrileRo.Models;
using BrileRo.Renderers;
using Xamarin.Forms;
using Xunit;

namespace BrileRo.Tests
{
    /// <summary>
    /// This class shares the Phone collection with the sign-in tests, so xUnit runs them one at a
    /// time over the single static looper and portal.
    /// </summary>
    [Collection("Phone")]
    public class SitesAndMenusTests
    {
        /// <summary>
        /// Printed once a site with the fly-out menu has loaded, with announcements as the first
        /// page.
        /// </summary>
        private const string FlyOutStart = "[Screen] MenuListPage \"Menu\" | AnnouncementPage \"Announcements\"";

        /// <summary>A fresh portal stand-in that offers the first <paramref name="sites"/> of its seed's sites (all when null).</summary>
        private static void StartPortal(int? sites = null)
        {
            // The child process takes this variable when it starts. A null sites value removes it,
            // and the finally removes it again so later starts offer every seed site.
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

        /// <summary>What each row of the fly-out menu shows, its cell made as the screen makes it.</summary>
        private static string[] Rows()
        {
            var list = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            // Cells are read on the main looper. A row with no visible label gives an empty
            // string, as the last Help row does.
            return Phone.Run(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems
                .Select(c => Phone.OnScreen(((ViewCell)c).View).OfType<Label>().FirstOrDefault(l => l.IsVisible)?.Text ?? "").ToArray());
        }

        /// <summary>
        /// Only the first rows are compared, joined with " | "; Until throws with the last joined
        /// text after ten seconds.
        /// </summary>
        private static void AssertRows(params string[] first) =>
            Phone.Until(() => string.Join(" | ", Rows().Take(first.Length)), rows => rows == string.Join(" | ", first));

        private static void AssertPages(int count) => Phone.Until(() => Phone.Run(() => App.Navigation.NavigationStack.Count), n => n == count);

        [Fact]
        public void ANewUserPicksASiteTheNextStartKeepsAndSettingsChanges()
        {
            StartPortal();
            Open();
            DeviceScreen.WaitFor("[Screen] SiteListPage \"Sites\"");
            PickSite("Main Campus");
            DeviceScreen.WaitFor(FlyOutStart);

            // A restart that keeps preferences is expected to go straight to the stored site.
            // Launch cleared the lines, so any SiteListPage line would come from this start.
            Open(newUser: false);
            DeviceScreen.WaitFor(FlyOutStart);
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.Contains("SiteListPage"));

            Phone.Menu("Settings");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Change Site" && b.IsVisible));
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | SiteListPage \"Sites\"");
            // Moving to a site with the full-page menu is expected to switch SiteName and APP_BASE
            // to that site.
            PickSite("Online Campus");
            DeviceScreen.WaitFor("[Screen] MenuPage");
            Phone.Find<FaIconTile>(t => t.Item.Title == "Campus Tour");
            Assert.Equal("online", Phone.Run(() => DeviceData.SiteName));
            Assert.EndsWith("/m/online/", AppInfo.APP_BASE);
        }

        [Fact]
        public void TheFlyOutMenuOpensSubMenusGoesBackRefreshesAndShowsSignOutWhenSignedIn()
        {
            Phone.StartOn();
            AssertRows("Campus", "Announcements", "My Dashboard");

            Phone.Menu("More");
            AssertRows("Return to MainMenu", "More", "About", "Contact Us");
            Phone.Menu("Help");
            AssertRows("Return to MainMenu", "Return to More", "Help", "Campus Website", "");
            var list = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            // A pull-to-refresh is expected to replace the list with a new instance, which the
            // Until waits for, while staying in the same sub-menu.
            Phone.Run(() => ((IListViewController)list).SendRefreshing());
            Phone.Until(() => Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>) != list);
            AssertRows("Return to MainMenu", "Return to More", "Help");
            Phone.Menu("Return to More");
            AssertRows("Return to MainMenu", "More", "About");
            Phone.Menu("Return to MainMenu");
            AssertRows("Campus", "Announcements");

            Phone.SignIn("bob", "maple-17");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | TargetedMessagePage");
            Phone.Until(() => Rows().Contains("Sign Out"));
        }

        [Fact]
        public void TheFullPageMenuLaysOutItsStylesAndPushesAndPopsSubMenus()
        {
            Phone.StartOn("Online Campus");
            Phone.Find<Label>(l => l.Text == "Campus");
            Phone.Find<FaIconTile>(t => t.Item.Title == "Campus Tour");
            // On this site, Sign In appears as a Frame holding a label, while Campus Tour is an
            // icon tile.
            Phone.Find<Frame>(f => Phone.OnScreen(f).OfType<Label>().Any(l => l.Text == "Sign In"));

            Phone.TapItem("More");
            Phone.Find<Label>(l => l.Text == "Contact Us");
            // Each sub-menu of the full-page menu is pushed, so More gives two pages and Help
            // three.
            AssertPages(2);
            Phone.TapItem("Help");
            Phone.Find<Frame>(f => Phone.OnScreen(f).OfType<Label>().Any(l => l.Text == "Ask a Librarian"));
            Phone.Find<TextTile>(t => t.Item.Title == "Student Handbook");
            Phone.Find<IconTile>(t => t.Item.Title == "Home Screen");
            Phone.Find<Frame>(f => f.Content is Image i && ((UriImageSource)i.Source).Uri.AbsolutePath.EndsWith("/img/banner.png"));
            AssertPages(3);

            Phone.TapItem("Return to More");
            AssertPages(2);
            Phone.TapItem("Help");
            AssertPages(3);
            // The Home toolbar item on the top page is activated directly and is expected to pop
            // back to the root menu.
            Phone.Run(() => ((IMenuItemController)App.Navigation.NavigationStack.Last().ToolbarItems.Single(t => t.Text == "Home")).Activate());
            AssertPages(1);
        }

        [Fact]
        public void TappingAMenuItemOpensItsPage()
        {
            Phone.StartOn();
            void Opens(string title, string page)
            {
                Phone.Menu(title);
                DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | " + page);
            }
            Opens("Targeted Messages", "TargetedMessagePage \"Targeted Messages\"");
            Opens("Messages", "MessagingPage \"Messages\"");
            Opens("Campus Map", "MapOverviewPage \"Campus Map\"");
            Opens("Campus Tour", "TourOverviewPage");
            Opens("My Dashboard", "DashboardPage \"My Dashboard\"");
            Opens("Settings", "SettingsPage \"Settings\"");
            Opens("Sign In", "LoginPage");
            Phone.Menu("More");
            Opens("About", "AboutPage \"About\"");
            Opens("Contact Us", "ContactPage \"Contact Us\"");
            // Course Schedule and Library open web views at different bases: the app's APP_BASE
            // and the portal's /m/d prefix.
            Phone.Menu("Course Schedule");
            Phone.Find<WebView>(w => ((UrlWebViewSource)w.Source).Url == AppInfo.APP_BASE + "m/00000000-0000-0000-0001-000000000015/CourseSchedule/Index");
            Phone.Menu("Library");
            Phone.Find<WebView>(w => ((UrlWebViewSource)w.Source).Url == Phone.PortalUrl + "/m/d/m/00000000-0000-0000-0001-000000000016/Shortcut/Index");
            Phone.Menu("Help");
            // The website item is expected to open outside the app, which DeviceScreen prints as
            // an [Open] line.
            Phone.Menu("Campus Website");
            DeviceScreen.WaitFor("[Open] http://www.sample-university.example/");
            Phone.Menu("Home Screen");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | MenuPage");
        }

        [Fact]
        public void WithNoSiteAnErrorShows()
        {
            // With no sites offered, an error page is expected instead of the site list, and no
            // site name is stored.
            StartPortal(0);
            Open();
            DeviceScreen.WaitFor("[Screen] ErrorPage \"No Sites Available\"");
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.Contains("SiteListPage"));
            Assert.Equal("", Phone.Run(() => DeviceData.SiteName));
        }

        [Fact]
        public void AStoredSiteThePortalNoLongerHasGoesBackToTheSiteChoice()
        {
            Phone.StartOn("Online Campus");

            // The portal restarts with only its first seed site. The kept Online Campus choice is
            // expected to give way to the remaining site, named main, with the fly-out start.
            StartPortal(1);
            Open(newUser: false);
            DeviceScreen.WaitFor(FlyOutStart);
            Assert.Equal("main", Phone.Run(() => DeviceData.SiteName));
        }

        [Fact]
        public void AMenuThatFailsToLoadOffersTryAgain()
        {
            Phone.StartOn();
            AssertRows("Campus");

            // With the portal stopped, the sub-menu fails to load. The restarted portal listens on
            // the same PortalUrl, so Try again can succeed.
            Phone.StopPortal();
            Phone.Menu("More");
            Phone.Find<Label>(l => l.Text == "Error Loading Menu");
            StartPortal();
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Try again"));
            AssertRows("Return to MainMenu", "More");
        }

        [Fact]
        public void OnTheFullPageMenuSettingsOpensOnceTheNewUserTakesTheDevice()
        {
            Phone.StartOn("Online Campus");
            Phone.TapItem("Sign In");
            Phone.Login("bob", "maple-17");
            Phone.TapItem("Sign Out");
            Phone.TapItem("Sign In");
            Phone.Login("alice", "tulip-42");
            DeviceScreen.WaitFor("Welcome back, Alice");
            DeviceScreen.Answer("Ok");
            DeviceScreen.WaitFor("library books are due");
            DeviceScreen.Answer("Ok");
            DeviceScreen.WaitFor("[ActionSheet]");
            DeviceScreen.Answer("Don't change account settings");

            Phone.TapItem("Settings");
            // Two Changing Users sheets in all: the first after sign-in, and the second when
            // Settings is tapped after the first was declined.
            Phone.Until(() => DeviceScreen.Lines.Count(l => l.StartsWith("[ActionSheet] Changing Users?")) == 2);
            DeviceScreen.Answer("Change all account settings to mine");
            DeviceScreen.WaitFor("[Screen] SettingsPage \"Settings\"");
        }
    }
}
