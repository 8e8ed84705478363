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
        /// <summary>
        /// Prefix of the screen line printed while the fly-out menu is shown beside a detail page;
        /// the detail page's name and title follow it.
        /// </summary>
        private const string MenuAnd = "[Screen] MenuListPage \"Menu\" | ";
        /// <summary>
        /// Index in DeviceScreen.Lines just after the last line Sees matched. It starts at 0, in
        /// step with the list that Phone.Launch clears.
        /// </summary>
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
                    // Later calls search only after this line, so one printed line satisfies at
                    // most one wait.
                    _seen = i + 1;
                    return lines[i];
                }
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Nothing printed with: " + text + "\n" + string.Join("\n", lines.Skip(_seen)));
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// With a null match, Phone.Find takes the first entry of type T on screen; the
        /// forgot-password test uses this to fill the UnmodifiedEntry that holds the user name.
        /// </summary>
        private static void Type<T>(string text, Func<T, bool> match = null) where T : Entry
        {
            var entry = Phone.Find(match);
            Phone.Run(() => entry.Text = text);
        }

        /// <summary>
        /// Checks only the button's own IsVisible, not its parents as Phone.Visible does.
        /// </summary>
        private static void TapButton(string text) => Phone.Tap(Phone.Find<Button>(b => b.Text == text && b.IsVisible));

        /// <summary>
        /// Phone.Find throws TimeoutException after ten seconds when nothing matches, so a missing
        /// label fails the test rather than giving false.
        /// </summary>
        private static bool Shows(string text) => Phone.Find<Label>(l => l.Text == text && Phone.Visible(l)) != null;

        private void OpenLogin()
        {
            // The same Login row opens the login page for a guest and signs a signed-in user out,
            // as SignOut relies on.
            Phone.TapRow<MobileMenu>(m => m.ItemType == MenuItemType.Login);
            Sees(MenuAnd + "LoginPage \"Login\"");
        }

        /// <summary>Signs alice in from the menu, with the save switch on when asked.</summary>
        private void SignInAsAlice(bool save = false)
        {
            // Phone.SignIn answers each Login Message alert with Ok, so this reaches the messages
            // page that follows a successful sign-in.
            Phone.SignIn("alice", "tulip-42", save);
            Sees(MenuAnd + "MessagingPage \"Messages\"");
        }

        /// <summary>Signs out from the Login row and waits for the menu loaded again.</summary>
        private void SignOut()
        {
            // The current menu list is kept so the final wait can tell the reloaded list by its
            // being a different instance.
            var menu = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            Phone.TapRow<MobileMenu>(m => m.ItemType == MenuItemType.Login);
            Sees("[Toast] Success Logged Out: You have been logged out");
            Sees(MenuAnd + "AnnouncementPage \"Announcements\"");
            Phone.Find<ListView>(l => l != menu && l.ItemsSource is IEnumerable<MobileMenu>);
        }

        [Fact]
        public void SignInChecksTheEntriesThenShowsTheLoginMessagesAndTheLoggedInPage()
        {
            Phone.StartOn();
            OpenLogin();

            TapButton("Login");
            Sees("[Toast] Error Error Logging In: Username is a required field.  Password is a required field.");
            Phone.Login("alice", "tulip-4");
            Sees("[Toast] Error Error Logging In: Please check your user id and password and try again");

            Phone.Login("alice", "tulip-42");
            // The second login message must not be printed until the first is answered, which the
            // DoesNotContain check proves.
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
            Phone.StartOn();
            SignInAsAlice();

            SignOut();
            OpenLogin();
            Phone.Login("alice", "tulip-42");
            Sees(MenuAnd + "MessagingPage \"Messages\"");
            // DeviceScreen.Lines has been kept since launch. Exactly one library-books line
            // therefore means the message was not shown again on the second sign-in, which answers
            // no alerts.
            Assert.Single(DeviceScreen.Lines, l => l.Contains("library books"));
        }

        [Fact]
        public void OnTheFullPageMenuSignInMakesTheMenuTheRootWithSignOut()
        {
            Phone.StartOn("Online Campus");
            Sees("[Screen] MenuPage");
            Phone.TapItem("Sign In");
            Sees("[Screen] LoginPage \"Login\"");

            Phone.Login("bob", "maple-17");

            Sees("[Screen] MenuPage");
            Assert.True(Shows("Sign Out"));
            // A single page on the navigation stack shows the menu became the root after sign-in
            // rather than being pushed over the login page.
            Assert.Single(Phone.Run(() => Application.Current.MainPage.Navigation.NavigationStack.ToList()));

            Phone.TapItem("Sign Out");
            Assert.True(Shows("Sign In"));
        }

        /// <summary>
        /// Leaves the login page on screen, holding the login saved by a sign-in with the save
        /// switch on.
        /// </summary>
        private void SignInAsAliceSaved()
        {
            SignInAsAlice(true);
            SignOut();
            OpenLogin();
        }

        [Fact]
        public void RememberMeSignsInWithTheSavedPasswordAndSwitchingItOffGoesBackToGuest()
        {
            Phone.StartOn();
            SignInAsAliceSaved();

            Assert.True(Shows("Remember Me"));
            Assert.True(Shows("You are logging in as Alice Adams"));
            // With the password remembered, the user-name entry is expected hidden, and Login is
            // tapped with nothing typed.
            Assert.False(Phone.Visible(Phone.Find<UnmodifiedEntry>()));
            TapButton("Login");
            Sees(MenuAnd + "MessagingPage");
            SignOut();

            OpenLogin();
            // The toggled switch is the remember switch. Turning it off is expected to show the
            // masked user name and to need the password typed.
            var remember = Phone.Find<Switch>(w => w.IsToggled);
            Phone.Run(() => remember.IsToggled = false);
            Assert.Equal("a****ce", Phone.Find<UnmodifiedEntry>(Phone.Visible).Text);
            Type<Entry>("tulip-42", e => e.IsPassword);
            TapButton("Login");
            Sees(MenuAnd + "MessagingPage");
            SignOut();

            OpenLogin();
            // After signing in with the switch off, the saved login is expected gone: the name is
            // empty, the switch is off and the logging-in-as label is hidden.
            Assert.True(string.IsNullOrEmpty(Phone.Find<UnmodifiedEntry>(Phone.Visible).Text));
            Assert.False(Phone.Find<Switch>().IsToggled);
            Assert.False(Phone.Visible(Phone.Find<Label>(l => l.Text == "You are logging in as Alice Adams")));
        }

        [Fact]
        public void SaveUserNameShowsTheMaskedNameAndAsksForThePassword()
        {
            // The portal setting saves only the user name, so the first Login without a password
            // is expected to fail.
            Phone.StartOn("Main Campus", "--AppProperties:SaveLoginDataMethod=SaveUserName");
            SignInAsAliceSaved();

            Assert.True(Shows("Save Username"));
            Assert.Equal("a****ce", Phone.Find<UnmodifiedEntry>(Phone.Visible).Text);
            TapButton("Login");
            Sees("[Toast] Error Error Logging In: Password is a required field.");
            Type<Entry>("tulip-42", e => e.IsPassword);
            TapButton("Login");
            Sees(MenuAnd + "MessagingPage");
        }

        [Fact]
        public void ARejectedSavedLoginGoesBackToTheMaskedName()
        {
            Phone.StartOn();
            SignInAsAliceSaved();
            // This switch is reused after returning from the forgot-password page, so that login
            // page is expected to be the same instance.
            var remember = Phone.Find<Switch>(w => w.IsToggled);
            Phone.Run(() => remember.IsToggled = false);
            TapButton("Forgot Password");
            Sees(MenuAnd + "ForgotPasswordPage");
            // The answer is capitalised here and lower case in the forgot-password test; both are
            // expected to pass.
            Type<Entry>("Biscuit", e => e.IsPassword);
            TapButton("Send New Password");
            Sees("[Toast] Success Forgot Password");
            Sees(MenuAnd + "LoginPage");
            Phone.Run(() => remember.IsToggled = true);
            Assert.True(Shows("You are logging in as Alice Adams"));

            // The new password makes the saved one stale, so this login is expected to be rejected
            // and the entry to show the masked name again.
            TapButton("Login");

            Sees("[Toast] Error Error Logging In: Please check your user id and password and try again");
            Assert.Equal("a****ce", Phone.Find<UnmodifiedEntry>(Phone.Visible).Text);
        }

        [Theory]
        [InlineData("Change all account settings to mine", "SettingsPage")]
        [InlineData("Don't change account settings", "TargetedMessagePage")]
        public void AnotherUserOnAClaimedDeviceIsAskedAboutChangingUsers(string answer, string page)
        {
            Phone.StartOn();
            SignInAsAlice();
            SignOut();
            OpenLogin();

            // Another user signing in on a device already signed in on is expected to be asked
            // about changing users; each answer leads to its own page.
            Phone.Login("bob", "maple-17");
            Sees("[ActionSheet] Changing Users?: [Change all account settings to mine] [Don't change account settings]");
            DeviceScreen.Answer(answer);

            Sees(MenuAnd + page);
        }

        [Fact]
        public void ForgotPasswordAsksTheQuestionAndSendsANewPassword()
        {
            Phone.StartOn();
            OpenLogin();
            TapButton("Forgot Password");
            Sees("[Toast] Error Forgot Password Error: Username is a required field.");
            Type<UnmodifiedEntry>("nobody");
            TapButton("Forgot Password");
            Sees("[Toast] Error Forgot Password Error: Could not retrieve information for this user.");

            Type<UnmodifiedEntry>("alice+portal@sample-university.example");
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
            Phone.Login("alice", password);
            Sees("[Alert] Login Message");
        }

        [Fact]
        public void WhenThePortalEndsTheSessionTheNextRequestTimesOutToTheLoginPage()
        {
            Phone.StartOn();
            SignInAsAlice();
            // Waiting for the messages list makes sure the signed-in page has loaded before the
            // portal's sessions are deleted.
            Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MsgMessage>);
            using (var http = new HttpClient())
                http.DeleteAsync(Phone.PortalUrl + "/state/sessions").Result.EnsureSuccessStatusCode();

            var menu = Phone.Find<ListView>(l => l.ItemsSource is IEnumerable<MobileMenu>);
            // Refreshing the menu sends a request on the deleted session, which is expected to
            // time out to the login page.
            Phone.Run(() => menu.RefreshCommand.Execute(null));

            Sees("[Toast] Info Timed Out: You have timed out, you must log in again");
            Sees(MenuAnd + "LoginPage \"Login\"");
            Phone.Login("alice", "tulip-42");
            Sees(MenuAnd + "MessagingPage");
        }
    }
}
