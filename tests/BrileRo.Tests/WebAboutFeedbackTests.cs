using System.Collections.Generic;
using System.Linq;
using Android;
using BrileRo.Models;
using BrileRo.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AWebView = Android.Webkit.WebView;

namespace BrileRo.Tests
{
    /// <summary>Jobs 16 to 19: web pages and downloads, About and Contact, Feedback, the back button and resume.</summary>
    [Collection("Phone")]
    public class WebAboutFeedbackTests
    {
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
        private static void TapMenu(string title)
        {
            var menu = Phone.Find<ListView>(l => l.ItemsSource is IList<MobileMenu> items && items.Any(m => m.Title == title));
            Phone.Run(() => menu.SelectedItem = ((IList<MobileMenu>)menu.ItemsSource).First(m => m.Title == title));
        }

        /// <summary>The device's web view behind the page's CustomWebView, once its page has loaded.</summary>
        private static AWebView WebPage()
        {
            var view = Phone.Find<CustomWebView>();
            var web = Phone.Run(() => ((WebViewRenderer)Platform.GetRenderer(view))?.Control);
            Assert.True(web.Loading.Wait(10000));
            return web;
        }

        [Fact]
        public void PortalPageShowsTheSignedInUserGoesBackThroughThePageAndDownloadsItsFile()
        {
            StartOnMainCampus();
            TapMenu("Sign In");
            DeviceScreen.WaitFor("LoginPage");
            var name = Phone.Find<Entry>(e => !e.IsPassword);
            var password = Phone.Find<Entry>(e => e.IsPassword);
            Phone.Run(() => { name.Text = "bob"; password.Text = "maple-17"; });
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Login"));
            DeviceScreen.WaitFor("TargetedMessagePage");
            TapMenu("More");
            TapMenu("Course Schedule");
            DeviceScreen.WaitFor("WebViewPage");

            var web = WebPage();
            Assert.Contains("<p id=\"user\">Bob Brown</p>", web.Html);

            Phone.Run(() => Android.App.Activity.Running.Last().OnBackPressed());
            DeviceScreen.WaitFor("[Script] javascript: pressBackButton();");

            Phone.Run(() => web.TapLink("handbook.txt"));
            DeviceScreen.WaitFor("[View] android.intent.action.VIEW file://");
        }
    

        private static void TapRow(string text)
        {
            var label = Phone.Find<Label>(l => l.Text == text);
            var row = Phone.Run(() => label.Parent as View);
            Phone.Run(() => ((TapGestureRecognizer)row.GestureRecognizers[0]).SendTapped(row));
        }

        [Fact]
        public void AboutShowsVersionPrivacyPolicyAndCopyright()
        {
            StartOnMainCampus();
            TapMenu("More");
            TapMenu("About");
            DeviceScreen.WaitFor("[Screen] MenuListPage \"Menu\" | AboutPage \"About\"");
            Phone.Find<Label>(l => l.Text == "Version 1.0 Build 100-000000-1");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Privacy Policy"));
            DeviceScreen.WaitFor("WebViewPage");
            Assert.StartsWith("https://www.portal.example/LanvoDor/BrileRo-PrivacyPolicy.asp?appname=BrileRo", WebPage().Url);
            var header = Phone.Find<RelativeLayout>(r => r.IsVisible);
            Phone.Run(() => ((TapGestureRecognizer)header.GestureRecognizers[0]).SendTapped(header));
            DeviceScreen.WaitFor("AboutPage");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Copyright"));
            DeviceScreen.WaitFor("CopyrightPage \"Copyright\"");
            Phone.Find<Label>(l => l.Text != null && l.Text.StartsWith("BrileRo campus portal app\nCopyright © 2015-2019 Pribevan"));
        }

        [Fact]
        public void ContactOpensMailPhoneAndWebAndSendsFeedback()
        {
            StartOnMainCampus();
            TapMenu("More");
            TapMenu("Contact Us");
            DeviceScreen.WaitFor("ContactPage \"Contact Us\"");
            TapRow("Send us an email");
            DeviceScreen.WaitFor("[Open] mailto:support@sample-university.example");
            TapRow("Call us");
            DeviceScreen.WaitFor("[Open] tel:1-555-555-0100");
            TapRow("Visit our website");
            DeviceScreen.WaitFor("[Open] http://www.sample-university.example/administration/tss/tech_support_services.htm");

            Phone.Tap(Phone.Find<Button>(b => b.Text == "Feedback"));
            DeviceScreen.WaitFor("FeedbackPage \"Feedback\"");
            var slider = Phone.Find<Slider>();
            var comments = Phone.Find<Editor>();
            Phone.Run(() => { slider.Value = 3.7; comments.Text = "Handy on the bus."; });
            Phone.Find<Label>(l => l.Text == "4 Stars");
            Phone.Tap(Phone.Find<Button>(b => b.Text == "Save"));

            DeviceScreen.WaitFor("[Toast] Success Thank You!");
            DeviceScreen.WaitFor("ContactPage \"Contact Us\"");
            var sent = Phone.Portal("/state/feedback");
            Assert.Contains("\"Rank\":\"4\"", sent);
            Assert.Contains("\"Comments\":\"Handy on the bus.\"", sent);
        }

        [Fact]
        public void BackOnTheLastPageAsksBeforeClosing()
        {
            StartOnMainCampus();
            var activity = Phone.Run(() => Android.App.Activity.Running.Last());

            Phone.Run(() => activity.OnBackPressed());
            DeviceScreen.WaitFor("[Alert] Exit: Do you want to close this application? [Yes] [No]");
            DeviceScreen.Answer("No");
            Phone.Run(() => activity.OnBackPressed());
            DeviceScreen.WaitFor("[Alert] Exit");
            Assert.False(activity.IsFinishing);

            DeviceScreen.Answer("Yes");
            DeviceScreen.WaitFor("[Activity] finished MainActivity");
        }
    }
}
