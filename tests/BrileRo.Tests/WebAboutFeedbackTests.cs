using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android;
using BrileRo.Models;
using BrileRo.Renderers;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Activity = Android.App.Activity;
using AWebView = Android.Webkit.WebView;

namespace BrileRo.Tests
{
    /// <summary>Jobs 16 to 19: web pages and downloads, About and Contact, Feedback, the back button and resume.</summary>
    [Collection("Phone")]
    public class WebAboutFeedbackTests
    {
        /// <summary>A new user starts the app and picks the Main Campus (the fly-out menu).</summary>
        private static App StartOnMainCampus()
        {
            Phone.StartPortal();
            var app = Phone.Launch();
            Phone.PassLicenceCheck(app);
            DeviceScreen.WaitFor("[Screen] SiteListPage");
            var sites = Phone.Find<ListView>();
            Phone.Run(() => sites.SelectedItem = ((IEnumerable<SitePropMenuDetail>)sites.ItemsSource).First(s => s.SiteName == "main"));
            DeviceScreen.WaitFor("AnnouncementPage");
            return app;
        }

        /// <summary>Taps the fly-out menu row with this title.</summary>
        private static void TapMenu(params string[] titles)
        {
            foreach (var title in titles)
            {
                var menu = Phone.Find<ListView>(l => l.ItemsSource is IList<MobileMenu> items && items.Any(m => m.Title == title));
                Phone.Run(() => menu.SelectedItem = ((IList<MobileMenu>)menu.ItemsSource).First(m => m.Title == title));
            }
        }

        private static void SignIn(string user, string password, bool remember = false)
        {
            TapMenu("Sign In");
            var name = Phone.Find<Entry>(e => !e.IsPassword);
            var secret = Phone.Find<Entry>(e => e.IsPassword);
            var rememberMe = Phone.Find<Switch>();
            Phone.Run(() => { name.Text = user; secret.Text = password; rememberMe.IsToggled = remember; });
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Login"));
        }

        /// <summary>The hardware back button.</summary>
        private static void Back() => Phone.Run(() => Activity.Running.Last().OnBackPressed());

        private static string LastScreen() => DeviceScreen.Lines.Last(l => l.StartsWith("[Screen]"));

        private static void Tap(View view) => Phone.Run(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view));

        private static void Eventually(Func<bool> done)
        {
            for (var i = 0; i < 100 && !done(); i++)
                Thread.Sleep(50);
        }

        private static AWebView Loaded(AWebView web)
        {
            Assert.True(web.Loading.Wait(10000));
            return web;
        }

        /// <summary>The device's web view behind the page's CustomWebView, once its page has loaded.</summary>
        private static AWebView WebPage()
        {
            var view = Phone.Find<CustomWebView>();
            return Loaded(Phone.Run(() => ((WebViewRenderer)Platform.GetRenderer(view)).Control));
        }

        private static AWebView OpenLibrary()
        {
            StartOnMainCampus();
            TapMenu("More", "Library");
            DeviceScreen.WaitFor("WebViewPage");
            return WebPage();
        }

        [Fact]
        public void PortalPageShowsTheSignedInUserGoesBackThroughThePageAndDownloadsItsFile()
        {
            StartOnMainCampus();
            SignIn("bob", "maple-17");
            DeviceScreen.WaitFor("TargetedMessagePage");
            TapMenu("More", "Course Schedule");
            DeviceScreen.WaitFor("WebViewPage");

            var web = WebPage();
            Assert.Contains("<p id=\"user\">Bob Brown</p>", web.Html);

            Back();
            DeviceScreen.WaitFor("[Script] javascript: pressBackButton();");
            Assert.EndsWith("| WebViewPage", LastScreen());

            Phone.Run(() => web.TapLink("handbook.txt"));
            var view = DeviceScreen.WaitFor("/Download/handbook.txt */*");
            Assert.StartsWith("Sample University Student Handbook", System.IO.File.ReadAllText(view.Split(' ')[2].Substring("file://".Length)));
            Assert.Contains("Course Schedule", Analytics.Events);
        }

        [Fact]
        public void AboutShowsVersionPrivacyPolicyCopyrightAndTerms()
        {
            StartOnMainCampus();
            TapMenu("More", "About");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | AboutPage \"About\"");
            Phone.Find<Label>(l => l.Text == "Version 1.0 Build 100-000000-1");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Privacy Policy"));
            DeviceScreen.WaitFor("WebViewPage");
            Assert.StartsWith("https://www.portal.example/LanvoDor/BrileRo-PrivacyPolicy.asp?appname=BrileRo", WebPage().Url);
            Tap(Phone.Find<RelativeLayout>(r => r.IsVisible));
            DeviceScreen.WaitFor("| AboutPage");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Copyright"));
            DeviceScreen.WaitFor("CopyrightPage \"Copyright\"");
            Phone.Find<Label>(l => l.Text?.StartsWith("BrileRo campus portal app\nCopyright © 2015-2019 Pribevan") == true);
            Back();
            Eventually(() => LastScreen().EndsWith("| AboutPage \"About\""));

            // AboutPage.xaml keeps this button hidden; its handler is the only way to the page.
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Terms and Conditions"));
            DeviceScreen.WaitFor("TermsAndConditionsPage \"Terms and Conditions\"");
            Phone.Find<Label>(l => l.Text?.StartsWith("Terms and Conditions\n\nBy using this app") == true);
            Assert.Contains("Privacy Policy", Analytics.Events);
        }

        [Fact]
        public void ContactOpensMailPhoneAndWebAndSendsFeedback()
        {
            StartOnMainCampus();
            TapMenu("More", "Contact Us");
            DeviceScreen.WaitFor("ContactPage \"Contact Us\"");
            foreach (var label in new[] { "Send us an email", "Call us", "Visit our website" }.Select(t => Phone.Find<Label>(l => l.Text == t)))
                Tap(Phone.Run(() => (View)label.Parent));
            DeviceScreen.WaitFor("[Open] mailto:support@sample-university.example");
            DeviceScreen.WaitFor("[Open] tel:1-555-555-0100");
            DeviceScreen.WaitFor("[Open] http://www.sample-university.example/administration/tss/tech_support_services.htm");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Feedback"));
            DeviceScreen.WaitFor("FeedbackPage \"Feedback\"");
            var slider = Phone.Find<Slider>();
            var comments = Phone.Find<Editor>();
            Phone.Run(() => { slider.Value = 3.7; comments.Text = "Handy on the bus."; });
            Phone.Find<Label>(l => l.Text == "4 Stars");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Save"));

            DeviceScreen.WaitFor("[Toast] Success Thank You!");
            Eventually(() => LastScreen().EndsWith("| ContactPage \"Contact Us\""));
            Assert.EndsWith("| ContactPage \"Contact Us\"", LastScreen());
            var sent = Phone.Portal("/state/feedback");
            Assert.Contains("\"Rank\":\"4\"", sent);
            Assert.Contains("\"Comments\":\"Handy on the bus.\"", sent);
        }

        [Fact]
        public void BackOnTheLastPageAsksBeforeClosing()
        {
            StartOnMainCampus();

            Back();
            DeviceScreen.WaitFor("[Alert] Exit: Do you want to close this application? [Yes] [No]");
            DeviceScreen.Answer("No");
            Back();
            Eventually(() => DeviceScreen.Lines.Count(l => l.StartsWith("[Alert] Exit")) == 2);
            Assert.DoesNotContain("[Activity] finished MainActivity", DeviceScreen.Lines);

            DeviceScreen.Answer("Yes");
            DeviceScreen.WaitFor("[Activity] finished MainActivity");
        }

        [Fact]
        public void ResumeRefreshesTheMenuAndChecksNotificationsInLocalMode()
        {
            StartOnMainCampus();
            SignIn("alice", "tulip-42", remember: true);
            DeviceScreen.WaitFor("[Alert] Login Message");
            DeviceScreen.Answer("Ok");
            DeviceScreen.WaitFor("[Alert] Login Message: Your library books");
            DeviceScreen.Answer("Ok");
            DeviceScreen.WaitFor("MessagingPage");
            TapMenu("Settings");
            Phone.Find<ListView>(l => l.ItemsSource is IList<NotificationSettingItem>);
            TapMenu("Announcements");
            DeviceScreen.WaitFor("[Toast] Success Settings Saved");
            var menu = Phone.Find<ListView>(l => l.ItemsSource is IList<MobileMenu>);
            var bell = Phone.Find<ContentPage>(p => p.ToolbarItems.Any(t => t.Text == "Notifications")).ToolbarItems.First(t => t.Text == "Notifications");
            string Bell() => Phone.Run(() => ((FileImageSource)bell.IconImageSource).File);
            Assert.Equal("notification.png", Bell());

            var activity = Activity.Running.Last();
            Phone.Run(() => activity.PerformPause());
            Phone.Run(() => activity.PerformResume());

            Phone.Find<ListView>(l => l != menu && l.ItemsSource is IList<MobileMenu>);
            Eventually(() => Bell() != "notification.png");
            Assert.Equal("notificationNew.png", Bell());
        }

        [Theory]
        [InlineData("/icsfs//etc/handbook.txt?target=download")]
        [InlineData("/icsfs/../handbook.txt?target=download")]
        public void AFileNameOutsideDownloadsIsRefused(string link)
        {
            var web = OpenLibrary();
            Phone.Run(() => web.LoadUrl(Phone.PortalUrl + link));
            DeviceScreen.WaitFor("[Toast] Error Download Issue: The file can not be downloaded because its name is not valid.");
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.StartsWith("[Download]"));
        }

        [Fact]
        public void HeaderBackWalksTheWebHistoryBeforeLeavingThePage()
        {
            var web = OpenLibrary();
            var first = web.Url;
            Phone.Run(() => web.LoadUrl(first.Replace("Shortcut", "Handbook")));
            Loaded(web);

            Tap(Phone.Find<RelativeLayout>(r => r.IsVisible));

            Assert.Equal(first, Loaded(web).Url);
            Phone.Find<RelativeLayout>(r => !r.IsVisible);
            Assert.EndsWith("| WebViewPage", LastScreen());
        }

        [Fact]
        public void ContactRowsWithoutAValueAreHidden()
        {
            var (mail, web) = (AppInfo.CONTACT_E_MAIL, AppInfo.CONTACT_WEB_SITE);
            try
            {
                AppInfo.CONTACT_E_MAIL = null;
                AppInfo.CONTACT_WEB_SITE = "";
                StartOnMainCampus();
                TapMenu("More", "Contact Us");
                var rows = Phone.Find<StackLayout>(l => l.Children.Count == 3 && l.Children.All(c => c is StackLayout)).Children;
                Assert.Equal(new[] { false, true, false }, Phone.Run(() => rows.Select(r => r.IsVisible).ToArray()));
            }
            finally
            {
                (AppInfo.CONTACT_E_MAIL, AppInfo.CONTACT_WEB_SITE) = (mail, web);
            }
        }

        [Fact]
        public void FeedbackThatCannotReachThePortalStaysOnThePage()
        {
            StartOnMainCampus();
            TapMenu("More", "Contact Us");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Feedback"));
            var slider = Phone.Find<Slider>();
            Phone.Run(() => slider.Value = 2);
            Phone.StopPortal();

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Save"));

            DeviceScreen.WaitFor("[Toast] Error Error Saving: There was an error saving your feedback.");
            Assert.EndsWith("| FeedbackPage \"Feedback\"", LastScreen());
        }

        [Fact]
        public void ADownloadCompletionWithoutADownloadReportsItsErrorToThePortal()
        {
            StartOnMainCampus();

            Phone.Run(() => new BrileRo.Droid.Activities.DownloadCompleteBroadcastReciever()
                .OnReceive(Android.App.Application.Context, new Android.Content.Intent(Android.App.DownloadManager.ActionDownloadComplete)));

            DeviceScreen.WaitFor("[Toast] Error Open File Error: There was an error opening this file.");
            Eventually(() => Phone.Portal("/state/errors") != "[]");
            Assert.Contains("\"Type\":\"System.NullReferenceException\"", Phone.Portal("/state/errors"));
        }

        [Theory]
        [InlineData(true, "key", true)]
        [InlineData(true, "", false)]
        [InlineData(false, "key", false)]
        public void AnalyticsRunOnlyWhenThePortalEnablesThemWithAKey(bool enabled, string key, bool logged)
        {
            var app = StartOnMainCampus();
            Phone.Run(() => app.InitializeAppProperties(new AppProperties { LogAnalytics = enabled, AnalyticsKeyAndroid = key }));
            var events = Analytics.Events.Count;

            TapMenu("Targeted Messages");
            DeviceScreen.WaitFor("TargetedMessagePage");

            Assert.Equal(logged, Analytics.Events.Count > events);
        }
    }
}
