using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android;
using BrileRo.Models;
using BrileRo.Renderers;
using Xamarin.Forms;
using Xunit;

namespace BrileRo.Tests
{
    /// <summary>Jobs 4 and 5: sign-in, remember me, changing users, forgot password, time-out and sign-out.</summary>
    [Collection("Phone")]
    public class SignInTests
    {
        private const string MenuAnd = "[Screen] MenuListPage \"Menu\" | ";
        private int _seen;

        /// <summary>Waits for the next printed line, after the last one seen, that holds the text.</summary>
        private string Sees(string text)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (true)
            {
                var lines = DeviceScreen.Lines.ToList();
                var i = lines.FindIndex(_seen, l => l.Contains(text));
                if (i >= 0)
                {
                    _seen = i + 1;
                    return lines[i];
                }
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Nothing printed with: " + text + "\n" + string.Join("\n", lines.Skip(_seen)));
                Thread.Sleep(20);
            }
        }

        private static void Type<T>(string text, Func<T, bool> match = null) where T : Entry
        {
            var entry = Phone.Find(match);
            Phone.Run(() => entry.Text = text);
        }

        private static void TapButton(string text) => Phone.Tap(Phone.Find<Button>(b => b.Text == text && b.IsVisible));

        /// <summary>Whether the view and every layout around it are visible.</summary>
        private static bool Seen(Element e) => e == null || e is Page || (!(e is VisualElement v) || v.IsVisible) && Seen(e.Parent);

        private static bool Shows(string text) => Phone.Find<Label>(l => l.Text == text && Seen(l)) != null;

        /// <summary>The program from its start, behind the licence check, on the chosen site.</summary>
        private void StartOn(string site, params string[] portalSettings)
        {
            Phone.StartPortal(portalSettings);
            Phone.PassLicenceCheck(Phone.Launch());
            Phone.TapRow<SitePropMenuDetail>(s => s.FriendlyName == site);
        }

        private void OpenLogin()
        {
            Phone.TapRow<MobileMenu>(m => m.ItemType == MenuItemType.Login);
            Sees(MenuAnd + "LoginPage \"Login\"");
        }

        private void SignIn(string user, string password)
        {
            Type<UnmodifiedEntry>(user);
            Type<Entry>(password, e => e.IsPassword);
            TapButton("Login");
        }

        /// <summary>Signs alice in from the menu's Login row, with the save switch on when asked.</summary>
        private void SignInAsAlice(bool save = false)
        {
            OpenLogin();
            if (save)
            {
                var remember = Phone.Find<Switch>();
                Phone.Run(() => remember.IsToggled = true);
            }
            SignIn("alice", "tulip-42");
            Sees("[Alert] Login Message: Welcome back, Alice! Spring registration opens January 5. [Ok]");
            DeviceScreen.Answer("Ok");
            Sees("[Alert] Login Message: Your library books are due on December 18. [Ok]");
            DeviceScreen.Answer("Ok");
            Sees(MenuAnd + "MessagingPage \"Messages\"");
        }

        /// <summary>Signs out from the Login row and waits for the menu loaded again.</summary>
        private void SignOut()
        {
            var menu = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            Phone.TapRow<MobileMenu>(m => m.ItemType == MenuItemType.Login);
            Sees("[Toast] Success Logged Out: You have been logged out");
            Sees(MenuAnd + "AnnouncementPage \"Announcements\"");
            Phone.Find<ListView>(l => l != menu && l.ItemsSource is IEnumerable<MobileMenu>);
        }

        /// <summary>Taps the full-page menu's tile that shows the text.</summary>
        private static void TapTile(string text)
        {
            Element tile = Phone.Find<Label>(l => l.Text == text);
            while (!(tile is View v && v.GestureRecognizers.Any()))
                tile = tile.Parent;
            Phone.Run(() => ((TapGestureRecognizer)((View)tile).GestureRecognizers[0]).SendTapped((View)tile));
        }

        [Fact]
        public void SignInChecksTheEntriesThenShowsTheLoginMessagesAndTheLoggedInPage()
        {
            StartOn("Main Campus");
            OpenLogin();

            TapButton("Login");
            Sees("[Toast] Error Error Logging In: Username is a required field.  Password is a required field.");
            SignIn("alice", "tulip-4");
            Sees("[Toast] Error Error Logging In: Please check your user id and password and try again");

            SignIn("alice", "tulip-42");
            Sees("[Alert] Login Message: Welcome back, Alice! Spring registration opens January 5. [Ok]");
            Assert.DoesNotContain(DeviceScreen.Lines, l => l.Contains("library books"));
            DeviceScreen.Answer("Ok");
            Sees("[Alert] Login Message: Your library books are due on December 18. [Ok]");
            DeviceScreen.Answer("Ok");
            Sees(MenuAnd + "MessagingPage \"Messages\"");
        }

        [Fact]
        public void SignOutFromTheLoginRowReloadsTheMenuAsGuestAndViewedMessagesStayViewed()
        {
            StartOn("Main Campus");
            SignInAsAlice();

            SignOut();
            OpenLogin();
            SignIn("alice", "tulip-42");
            Sees(MenuAnd + "MessagingPage \"Messages\"");
            Assert.Single(DeviceScreen.Lines, l => l.Contains("library books"));
        }

        [Fact]
        public void OnTheFullPageMenuSignInMakesTheMenuTheRootWithSignOut()
        {
            StartOn("Online Campus");
            Sees("[Screen] MenuPage");
            TapTile("Sign In");
            Sees("[Screen] LoginPage \"Login\"");

            SignIn("bob", "maple-17");

            Sees("[Screen] MenuPage");
            Assert.True(Shows("Sign Out"));
            Assert.Single(Phone.Run(() => Application.Current.MainPage.Navigation.NavigationStack.ToList()));

            TapTile("Sign Out");
            Assert.True(Shows("Sign In"));
        }

        private void SignInAsAliceSaved()
        {
            SignInAsAlice(true);
            SignOut();
            OpenLogin();
        }

        [Fact]
        public void RememberMeSignsInWithTheSavedPasswordAndSwitchingItOffGoesBackToGuest()
        {
            StartOn("Main Campus");
            SignInAsAliceSaved();

            Assert.True(Shows("Remember Me"));
            Assert.True(Shows("You are logging in as Alice Adams"));
            Assert.False(Seen(Phone.Find<UnmodifiedEntry>()));
            TapButton("Login");
            Sees(MenuAnd + "MessagingPage");
            SignOut();

            OpenLogin();
            var remember = Phone.Find<Switch>(w => w.IsToggled);
            Phone.Run(() => remember.IsToggled = false);
            Assert.Equal("a****ce", Phone.Find<UnmodifiedEntry>(Seen).Text);
            Type<Entry>("tulip-42", e => e.IsPassword);
            TapButton("Login");
            Sees(MenuAnd + "MessagingPage");
            SignOut();

            OpenLogin();
            Assert.True(string.IsNullOrEmpty(Phone.Find<UnmodifiedEntry>(Seen).Text));
            Assert.False(Phone.Find<Switch>().IsToggled);
            Assert.False(Seen(Phone.Find<Label>(l => l.Text == "You are logging in as Alice Adams")));
        }

        [Fact]
        public void SaveUserNameShowsTheMaskedNameAndAsksForThePassword()
        {
            StartOn("Main Campus", "--AppProperties:SaveLoginDataMethod=SaveUserName");
            SignInAsAliceSaved();

            Assert.True(Shows("Save Username"));
            Assert.Equal("a****ce", Phone.Find<UnmodifiedEntry>(Seen).Text);
            TapButton("Login");
            Sees("[Toast] Error Error Logging In: Password is a required field.");
            Type<Entry>("tulip-42", e => e.IsPassword);
            TapButton("Login");
            Sees(MenuAnd + "MessagingPage");
        }

        [Fact]
        public void ARejectedSavedLoginGoesBackToTheMaskedName()
        {
            StartOn("Main Campus");
            SignInAsAliceSaved();
            var remember = Phone.Find<Switch>(w => w.IsToggled);
            Phone.Run(() => remember.IsToggled = false);
            TapButton("Forgot Password");
            Sees(MenuAnd + "ForgotPasswordPage");
            Type<Entry>("Biscuit", e => e.IsPassword);
            TapButton("Send New Password");
            Sees("[Toast] Success Forgot Password");
            Sees(MenuAnd + "LoginPage");
            Phone.Run(() => remember.IsToggled = true);
            Assert.True(Shows("You are logging in as Alice Adams"));

            TapButton("Login");

            Sees("[Toast] Error Error Logging In: Please check your user id and password and try again");
            Assert.Equal("a****ce", Phone.Find<UnmodifiedEntry>(Seen).Text);
        }

        [Theory]
        [InlineData("Change all account settings to mine", "SettingsPage")]
        [InlineData("Don't change account settings", "TargetedMessagePage")]
        public void AnotherUserOnAClaimedDeviceIsAskedAboutChangingUsers(string answer, string page)
        {
            StartOn("Main Campus");
            SignInAsAlice();
            SignOut();
            OpenLogin();

            SignIn("bob", "maple-17");
            Sees("[ActionSheet] Changing Users?: [Change all account settings to mine] [Don't change account settings]");
            DeviceScreen.Answer(answer);

            Sees(MenuAnd + page);
        }

        [Fact]
        public void ForgotPasswordAsksTheQuestionAndSendsANewPassword()
        {
            StartOn("Main Campus");
            OpenLogin();
            TapButton("Forgot Password");
            Sees("[Toast] Error Forgot Password Error: Username is a required field.");
            Type<UnmodifiedEntry>("nobody");
            TapButton("Forgot Password");
            Sees("[Toast] Error Forgot Password Error: Could not retrieve information for this user.");

            Type<UnmodifiedEntry>("alice");
            TapButton("Forgot Password");
            Sees(MenuAnd + "ForgotPasswordPage \"Forgot Password\"");
            Assert.True(Shows("What was the name of your first pet?"));
            Type<Entry>("Rex", e => e.IsPassword);
            TapButton("Send New Password");
            Sees("[Toast] Error Forgot Password: That answer is not correct.");
            Type<Entry>("biscuit", e => e.IsPassword);
            TapButton("Send New Password");
            Sees("[Toast] Success Forgot Password: A new password has been e-mailed to you.");
            Sees(MenuAnd + "LoginPage \"Login\"");

            var mail = Phone.Portal("/state/mail");
            var password = mail.Substring(mail.IndexOf("pw-"), 9);
            SignIn("alice", password);
            Sees("[Alert] Login Message");
        }

        [Fact]
        public void WhenThePortalEndsTheSessionTheNextRequestTimesOutToTheLoginPage()
        {
            StartOn("Main Campus");
            SignInAsAlice();
            Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MsgMessage>);
            using (var http = new HttpClient())
                http.DeleteAsync(Phone.PortalUrl + "/state/sessions").Result.EnsureSuccessStatusCode();

            var menu = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            Phone.Run(() => menu.RefreshCommand.Execute(null));

            Sees("[Toast] Info Timed Out: You have timed out, you must log in again");
            Sees(MenuAnd + "LoginPage \"Login\"");
            SignIn("alice", "tulip-42");
            Sees(MenuAnd + "MessagingPage");
        }
    }
}
