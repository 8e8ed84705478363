/*
 * Drives the app on a phone harness through Phone and DeviceScreen: each test starts the app,
 * navigates by menu or taps, then waits for the lines the device writes for screens, alerts,
 * toasts, opened links and downloads. Results are checked against those lines, portal state read
 * back as JSON, or recorded analytics events. The private helpers find the Android web view behind
 * the page's custom web view and wait for its page to load, so HTML and URLs are read only after
 * loading. The shared Phone collection keeps these tests from running in parallel with the
 * start-up tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>The hardware back button.</summary>
        private static void HardwareBack() => Phone.Run(() => Activity.Running.Last().OnBackPressed());

        /// <summary>
        /// Screen lines list the page stack separated by "|", so callers check the end of the
        /// latest one for the page on top; Last throws if no screen line exists yet.
        /// </summary>
        private static string LastScreen() => DeviceScreen.Lines.Last(l => l.StartsWith("[Screen]"));

        /// <summary>
        /// Fails the test unless the view's Loading wait finishes within 10000 ms, then returns the
        /// same view so calls can chain.
        /// </summary>
        private static AWebView Loaded(AWebView web)
        {
            Assert.True(web.Loading.Wait(10000));
            return web;
        }

        /// <summary>The device's web view behind the page's CustomWebView, once its page has loaded.</summary>
        private static AWebView WebPage()
        {
            var view = Phone.Find<CustomWebView>();
            // The renderer lookup runs through Phone.Run, which hands back the Android control the
            // renderer holds.
            return Loaded(Phone.Run(() => ((WebViewRenderer)Platform.GetRenderer(view)).Control));
        }

        /// <summary>
        /// Starts the app, opens Library from the More menu and returns its loaded web view; the
        /// download and history tests begin here.
        /// </summary>
        private static AWebView OpenLibrary()
        {
            Phone.StartOn();
            Phone.Menu("More", "Library");
            DeviceScreen.WaitFor("WebViewPage");
            return WebPage();
        }

        [Fact]
        public void PortalPageShowsTheSignedInUserGoesBackThroughThePageAndDownloadsItsFile()
        {
            Phone.StartOn();
            Phone.SignIn("bob", "maple-17");
            DeviceScreen.WaitFor("TargetedMessagePage");
            Phone.Menu("More", "Course Schedule");
            DeviceScreen.WaitFor("WebViewPage");

            var web = WebPage();
            // The portal page renders the signed-in user's full name into its HTML.
            Assert.Contains("<p id=\"user\">Bob Brown</p>", web.Html);

            // Back on a web page is handed to the page's script instead of popping the page, so
            // WebViewPage stays on top.
            HardwareBack();
            DeviceScreen.WaitFor("[Script] javascript: pressBackButton();");
            Assert.EndsWith("| WebViewPage", LastScreen());

            Phone.Run(() => web.TapLink("handbook.txt"));
            var view = DeviceScreen.WaitFor("/Download/handbook.txt */*");
            Assert.StartsWith("Sample University Student Handbook", System.IO.File.ReadAllText(view.Split(' ')[2].Substring("file://".Length)));
            // Opening the menu item records an analytics event with its name.
            Assert.Contains("Course Schedule", Analytics.Events);
        }

        [Fact]
        public void AboutShowsVersionPrivacyPolicyCopyrightAndTerms()
        {
            Phone.StartOn();
            Phone.Menu("More", "About");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | AboutPage \"About\"");
            // The result is unused; only the lookup of the version label matters.
            Phone.Find<Label>(l => l.Text == "Version 1.0 Build 100-000000-1");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Privacy Policy"));
            DeviceScreen.WaitFor("WebViewPage");
            Assert.StartsWith("https://www.portal.example/LanvoDor/BrileRo-PrivacyPolicy.asp?appname=BrileRo", WebPage().Url);
            // The visible RelativeLayout is the web page's header back control, which here leaves
            // the page and returns to About.
            Phone.Tap(Phone.Find<RelativeLayout>(r => r.IsVisible));
            DeviceScreen.WaitFor("| AboutPage");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Copyright"));
            DeviceScreen.WaitFor("CopyrightPage \"Copyright\"");
            Phone.Find<Label>(l => l.Text?.StartsWith("BrileRo campus portal app\nCopyright © 2015-2019 Pribevan") == true);
            HardwareBack();
            Phone.Until(() => LastScreen().EndsWith("| AboutPage \"About\""));

            // AboutPage.xaml keeps this button hidden; its handler is the only way to the page.
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Terms and Conditions"));
            DeviceScreen.WaitFor("TermsAndConditionsPage \"Terms and Conditions\"");
            Phone.Find<Label>(l => l.Text?.StartsWith("Terms and Conditions\n\nBy using this app") == true);
            Assert.Contains("Privacy Policy", Analytics.Events);
        }

        [Fact]
        public void ContactOpensMailPhoneAndWebAndSendsFeedback()
        {
            Phone.StartOn();
            Phone.Menu("More", "Contact Us");
            DeviceScreen.WaitFor("ContactPage \"Contact Us\"");
            // Each label sits inside a row, and the row (its parent) is what gets tapped; the
            // three taps should produce one Open line each for mail, phone and web.
            foreach (var label in new[] { "Send us an email", "Call us", "Visit our website" }.Select(t => Phone.Find<Label>(l => l.Text == t)))
                Phone.Tap(Phone.Run(() => (View)label.Parent));
            DeviceScreen.WaitFor("[Open] mailto:support@sample-university.example");
            DeviceScreen.WaitFor("[Open] tel:1-555-555-0100");
            DeviceScreen.WaitFor("[Open] http://www.sample-university.example/administration/tss/tech_support_services.htm");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Feedback"));
            DeviceScreen.WaitFor("FeedbackPage \"Feedback\"");
            var slider = Phone.Find<Slider>();
            var comments = Phone.Find<Editor>();
            // 3.7 is shown as "4 Stars" and saved as Rank "4", so the slider value is rounded
            // before it is displayed and sent.
            Phone.Run(() => { slider.Value = 3.7; comments.Text = "Handy on the bus."; });
            Phone.Find<Label>(l => l.Text == "4 Stars");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Save"));

            DeviceScreen.WaitFor("[Toast] Success Thank You!");
            // After a successful save the app returns to the contact page.
            Phone.Until(LastScreen, l => l.EndsWith("| ContactPage \"Contact Us\""));
            // The portal's feedback state holds the JSON the app posted.
            var sent = Phone.Portal("/state/feedback");
            Assert.Contains("\"Rank\":\"4\"", sent);
            Assert.Contains("\"Comments\":\"Handy on the bus.\"", sent);
        }

        [Fact]
        public void BackOnTheLastPageAsksBeforeClosing()
        {
            Phone.StartOn();

            // Answering No keeps the app open; a second back press must raise a second exit alert,
            // and no finish line may appear until Yes.
            HardwareBack();
            DeviceScreen.WaitFor("[Alert] Exit: Do you want to close this application? [Yes] [No]");
            DeviceScreen.Answer("No");
            HardwareBack();
            Phone.Until(() => DeviceScreen.Lines.Count(l => l.StartsWith("[Alert] Exit")) == 2);
            Assert.DoesNotContain("[Activity] finished MainActivity", DeviceScreen.Lines);

            DeviceScreen.Answer("Yes");
            DeviceScreen.WaitFor("[Activity] finished MainActivity");
        }

        [Fact]
        public void ResumeRefreshesTheMenuAndChecksNotificationsInLocalMode()
        {
            Phone.StartOn();
            Phone.SignIn("alice", "tulip-42", remember: true);
            Phone.Menu("Settings");
            // Leaving Settings saves the notification settings, which the Settings Saved toast
            // confirms.
            Phone.Find<ListView>(l => l.ItemsSource is IList<NotificationSettingItem>);
            Phone.Menu("Announcements");
            DeviceScreen.WaitFor("[Toast] Success Settings Saved");
            // The current menu list is kept so the list rebuilt on resume can be told apart as a
            // different instance.
            var menu = Phone.Find<ListView>(l => l.ItemsSource is IList<MobileMenu>);
            var bell = Phone.Find<ContentPage>(p => p.ToolbarItems.Any(t => t.Text == "Notifications")).ToolbarItems.First(t => t.Text == "Notifications");
            string Bell() => Phone.Run(() => ((FileImageSource)bell.IconImageSource).File);
            Assert.Equal("notification.png", Bell());

            var activity = Activity.Running.Last();
            // Pausing and resuming the last running activity triggers the resume work: a new menu
            // list and a check that switches the bell to its new-notification icon.
            Phone.Run(() => activity.PerformPause());
            Phone.Run(() => activity.PerformResume());

            Phone.Find<ListView>(l => l != menu && l.ItemsSource is IList<MobileMenu>);
            Assert.Equal("notificationNew.png", Phone.Until(Bell, b => b != "notification.png"));
        }

        [Fact]
        public void AFileThatFailsToDownloadCannotOpenAndTheErrorIsReportedToThePortal()
        {
            var web = OpenLibrary();
            // Loading the download URL directly starts a download that the portal fails; the app
            // then cannot open the file, shows an error toast and posts the exception to the
            // portal.
            Phone.Run(() => web.LoadUrl(Phone.PortalUrl + "/icsfs/withdrawn.pdf?target=download"));
            DeviceScreen.WaitFor("[Download] withdrawn.pdf: unsuccessful");
            DeviceScreen.WaitFor("[Toast] Error Open File Error");
            // The error list starts as an empty JSON array, so polling waits until an error has
            // been posted.
            Assert.Contains("\"Type\":\"Android.Content.ActivityNotFoundException\"", Phone.Until(() => Phone.Portal("/state/errors"), e => e != "[]"));
        }

        /// <summary>
        /// Both links put an absolute path or a parent reference into the file name, which must be
        /// refused before any download starts.
        /// </summary>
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
            // Loading a second page into the same view gives it history to go back through.
            Phone.Run(() => web.LoadUrl(first.Replace("Shortcut", "Handbook")));
            Loaded(web);

            // With history present, the header back tap returns to the first URL instead of
            // leaving, and the header hides again while WebViewPage stays on top.
            Phone.Tap(Phone.Find<RelativeLayout>(r => r.IsVisible));

            Assert.Equal(first, Loaded(web).Url);
            Phone.Find<RelativeLayout>(r => !r.IsVisible);
            Assert.EndsWith("| WebViewPage", LastScreen());
        }

        [Fact]
        public void APageLoadedIntoTheOpenWebViewIsShown()
        {
            var web = OpenLibrary();
            var handbook = web.Url.Replace("Shortcut", "Handbook");

            var page = Phone.Find<Pages.WebViewPage>();
            // LoadPage on the already open page must replace the URL shown in its existing web
            // view.
            Phone.Run(() => page.LoadPage(handbook));

            Phone.Until(() => Loaded(web).Url, url => url == handbook);
        }

        [Fact]
        public void ContactRowsWithoutAValueAreHidden()
        {
            // The contact values are static and shared by every test, so they are saved here and
            // restored in finally.
            var (mail, web) = (AppInfo.CONTACT_E_MAIL, AppInfo.CONTACT_WEB_SITE);
            try
            {
                // Null and empty both count as no value, so only the middle of the three rows, the
                // phone row, stays visible.
                AppInfo.CONTACT_E_MAIL = null;
                AppInfo.CONTACT_WEB_SITE = "";
                Phone.StartOn();
                Phone.Menu("More", "Contact Us");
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
            Phone.StartOn();
            Phone.Menu("More", "Contact Us");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Feedback"));
            var slider = Phone.Find<Slider>();
            Phone.Run(() => slider.Value = 2);
            // The portal stops only after the page has opened, so the save is the call that fails
            // and the page stays on top.
            Phone.StopPortal();

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Save"));

            DeviceScreen.WaitFor("[Toast] Error Error Saving: There was an error saving your feedback.");
            Assert.EndsWith("| FeedbackPage \"Feedback\"", LastScreen());
        }

        [Fact]
        public void EachDownloadOpensItsFileOnceAndACompletionWithoutADownloadOpensNothing()
        {
            var web = OpenLibrary();
            int Views() => DeviceScreen.Lines.Count(l => l.StartsWith("[View]"));
            // Each tap should open its downloaded file once, giving one view line per tap.
            for (var i = 1; i <= 2; i++)
            {
                Phone.Run(() => web.TapLink("handbook.txt"));
                Phone.Until(() => Views() >= i);
            }

            // A completion broadcast sent by hand, with no download behind it, must not add a
            // third view line.
            Phone.Run(() => new BrileRo.Droid.Activities.DownloadCompleteBroadcastReciever()
                .OnReceive(Android.App.Application.Context, new Android.Content.Intent(Android.App.DownloadManager.ActionDownloadComplete)));

            Assert.Equal(2, Phone.Run(Views));
        }

        [Theory]
        [InlineData(true, "key", true)]
        [InlineData(true, "", false)]
        [InlineData(false, "key", false)]
        public void AnalyticsRunOnlyWhenThePortalEnablesThemWithAKey(bool enabled, string key, bool logged)
        {
            // The properties are replaced after start-up, and the event count is taken afterwards,
            // so only the navigation below counts; events are logged only when analytics are
            // enabled and the key is non-empty.
            var app = Phone.StartOn();
            Phone.Run(() => app.InitializeAppProperties(new AppProperties { LogAnalytics = enabled, AnalyticsKeyAndroid = key }));
            var events = Analytics.Events.Count;

            Phone.Menu("Targeted Messages");
            DeviceScreen.WaitFor("TargetedMessagePage");

            Assert.Equal(logged, Analytics.Events.Count > events);
        }
    }
}
