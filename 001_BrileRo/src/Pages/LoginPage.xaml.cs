/*
 * Runs the login screen. It builds the form, decides from the app settings and any stored
 * encrypted password whether to show the username and password entry or a saved-login panel, and
 * submits the credentials. After a successful login it saves or clears the remembered data. Both
 * constructors call LoadLoginPage, which awaits GetPassword before choosing the view, so
 * _encryptedPassword is filled in first. The username field may hold a masked name containing
 * "****". The login and forgot-password handlers spot that marker and use the full
 * DeviceData.UserName instead. The encrypted password is kept in _encryptedPassword and in
 * SecureStorage under EncryptedPasswordKey.
 */
using System.Threading.Tasks;
using Plugin.Toasts;
using Xamarin.Forms;
using mobile.Models;
using BrileRo.Models;
using BrileRo.Utilities;
using BrileRo.Helpers;

namespace BrileRo.Pages
{
    public partial class LoginPage : HeaderPage
    {
        /// <summary>
        /// Storage key for the encrypted password, used with SecureStorage and also with
        /// Preferences, which GetPassword still reads from.
        /// </summary>
        public const string EncryptedPasswordKey = "enctyptedpassword_key";

        /// <summary>
        /// Last width handled by OnSizeAllocated, so orientation is only recomputed when the width
        /// changes; it starts at 0.
        /// </summary>
        double _width;

        /// <summary>
        /// Starts from the device's saved RememberMe value and is bound to the switch. Toggling
        /// only changes this object; DeviceData.RememberMe is updated only after a successful
        /// login.
        /// </summary>
        LoginSettings _loginSettings = new LoginSettings { RememberMe = DeviceData.RememberMe };

        /// <summary>
        /// A non-empty value means a saved login exists. It is sent unchanged, with encrypted set
        /// to true, when the saved-login panel is used.
        /// </summary>
        string _encryptedPassword = string.Empty;
        bool _returnToCallingPage;

        public LoginPage() : base(new HeaderPageParms { ScrollEnabled = false, Background = ViewBackground.Image })
        {
            // LoadLoginPage is async void, so the constructor may return before the setup after
            // its first await has run.
            LoadLoginPage();
        }

        public LoginPage(bool returnToCallingPage) : base(new HeaderPageParms { ScrollEnabled = false, Background = ViewBackground.Image })
        {
            _returnToCallingPage = returnToCallingPage;
            LoadLoginPage();
        }

        public async void LoadLoginPage()
        {
            InitializeComponent();

            HeaderLabel = Globalization.TXT_LOGIN;

            //Setup remember me settings
            RememberMe.BindingContext = _loginSettings;
            // The remember-me row appears for any save method except None, and only the RememberMe
            // method replaces its label text.
            if (AppInfo.AppProperties.SaveLoginDataMethod != SaveLoginDataMethod.None)
            {
                RememberMeLayout.IsVisible = true;
            }
            if (AppInfo.AppProperties.SaveLoginDataMethod == SaveLoginDataMethod.RememberMe)
            {
                RememberMeLabel.Text = Globalization.TXT_REMEMBER_ME;
            }

            //Setup show forgot password button
            ForgotPasswordButton.IsVisible = AppInfo.SiteProperties.ShowForgotPassword;

            // This must finish before the switch below, because the RememberMe case decides between
            // the masked-username view and the saved-login view from _encryptedPassword.
            await GetPassword();

            //Populate username and password fields if info is stored on device for convenience
            if (_loginSettings.RememberMe)
            {
                // SaveUserName only prefills the masked username. RememberMe with a stored
                // password hides the entry fields and shows the saved-login panel. Only in that
                // case is OnRememberMeToggled subscribed, letting the user switch back to typing.
                switch (AppInfo.AppProperties.SaveLoginDataMethod)
                {
                    case SaveLoginDataMethod.SaveUserName:
                        UserNameEntry.Text = MaskUserName(DeviceData.UserName);
                        break;
                    case SaveLoginDataMethod.RememberMe:
                        if (string.IsNullOrEmpty(_encryptedPassword))
                        {
                            UserNameEntry.Text = MaskUserName(DeviceData.UserName);
                        }
                        else
                        {
                            LoginEntryLayout.IsVisible = ForgotPasswordButton.IsVisible = false;
                            LoginInfoLayout.IsVisible = true;
                            RememberMe.Toggled += OnRememberMeToggled;
                        }
                        break;
                    default:
                        //Do nothing, don't display saved data
                        break;
                }
            }

            LoginButton.Clicked += OnLoginClickAsync;
            ForgotPasswordButton.Clicked += OnForgotPasswordClicked;
            // Pressing Enter in the username field moves focus to the password field, and pressing
            // Enter there submits just like the login button.
            UserNameEntry.Completed += (s, e) => PasswordEntry.Focus();
            PasswordEntry.Completed += OnLoginClickAsync;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout can be reallocated many times with the same width, so those calls return
            // early. When width is greater than height (landscape), each label sits beside its
            // entry.
            if (width == _width)
            {
                return;
            }
            _width = width;
            if(width > height)
            {
                UserNameLayout.Orientation = PasswordLayout.Orientation = StackOrientation.Horizontal;
            }
            else
            {
                UserNameLayout.Orientation = PasswordLayout.Orientation = StackOrientation.Vertical;
            }
        }

        private async void OnForgotPasswordClicked(object sender, System.EventArgs e)
        {
            //Validate
            string userNameOrEmail = UserNameEntry.Text;
            // A masked name such as "j****th" cannot be sent to the server, so the real stored
            // username replaces it.
            if (userNameOrEmail != null && userNameOrEmail.Contains("****"))
            {
                userNameOrEmail = DeviceData.UserName;
            }

            if (string.IsNullOrEmpty(userNameOrEmail))
            {
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, Globalization.TXT_FORGOT_PASSWORD_ERROR, Globalization.TXT_USERNAME_REQUIRED, 2, this);
                return;
            }

            IsBusy = true;
            ApiResponse<ForgotPasswordModel> response = await APIUtilities.GetForgotPasswordModelAsync(userNameOrEmail);
            IsBusy = false;

            if (response.StatusCode == ApiStatusCode.NetworkFailure)
            {
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, "Network Error", response.StatusText, 5);
                return;
            }

            if (response.StatusCode != ApiStatusCode.Success)
            {
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, Globalization.TXT_FORGOT_PASSWORD_ERROR, Globalization.TXT_COULD_NOT_RETRIEVE_USER_INFORMATION, 2, this);
                return;
            }
            // Opens the forgot-password page with the model the server returned. This assumes the
            // page's parent is a NavigationPage.
            PageUtilities.PushPageNoBackAsync((NavigationPage)this.Parent, new ForgotPasswordPage(response.Data));

        }

        protected async void OnLoginClickAsync(object sender, System.EventArgs e)
        {
            //Validate
            string userName = string.Empty;
            string password = string.Empty;
            bool encrypted = false;

            // Saved-login path: it uses the stored username and the stored encrypted password, and
            // passes encrypted = true to LogInUser.
            if (LoginInfoLayout.IsVisible)
            {
                userName = DeviceData.UserName;
                password = _encryptedPassword;
                encrypted = true;
            }
            else
            {
                // Typed path: the username is trimmed but the password is used exactly as entered.
                userName = UserNameEntry.Text?.Trim();
                if (userName != null && userName.Contains("****"))
                {
                    userName = DeviceData.UserName;
                }
                password = PasswordEntry.Text;
            }

            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                string error = string.Empty;
                // If both fields are empty, the message lists both requirements, separated by two
                // spaces.
                error += string.IsNullOrEmpty(userName) ? Globalization.TXT_USERNAME_REQUIRED + "  " : string.Empty;
                error += string.IsNullOrEmpty(password) ? Globalization.TXT_PASSWORD_REQUIRED : string.Empty;
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, Globalization.TXT_ERROR_LOGGING_IN, error, 2, this);
                return;
            }

            IsBusy = true;
            // The button stays disabled while the request runs. Every failure branch below
            // re-enables it and clears IsBusy before returning.
            LoginButton.IsEnabled = false;
            ApiResponse<LoginModel> response = await HttpUtilities.LogInUser(userName, password, encrypted);

            if (response.StatusCode == ApiStatusCode.NetworkFailure)
            {
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, "Network Error", response.StatusText, 5);
                LoginButton.IsEnabled = true;
                IsBusy = false;
                return;
            }

            if (response.StatusCode != ApiStatusCode.Success)
            {
                await HelperUtilities.DisplayToast(ToastNotificationType.Error, Globalization.TXT_ERROR_LOGGING_IN, Globalization.TXT_CHECK_USERNAME_PASSWORD, 2, this);
                // If the saved credentials were rejected, the page falls back to the entry form
                // with the masked username, so the user can type a new password.
                if (LoginInfoLayout.IsVisible)
                {
                    LoginEntryLayout.IsVisible = true;
                    ForgotPasswordButton.IsVisible = AppInfo.SiteProperties.ShowForgotPassword;
                    LoginInfoLayout.IsVisible = false;
                    UserNameEntry.Text = MaskUserName(DeviceData.UserName);
                }
                LoginButton.IsEnabled = true;
                IsBusy = false;
                return;
            }

            //Logged in
            if (_loginSettings.RememberMe != DeviceData.RememberMe)
            {
                DeviceData.RememberMe = _loginSettings.RememberMe;
            }
            if (_loginSettings.RememberMe)
            {
                if (DeviceData.UserName != userName)
                {
                    DeviceData.UserName = userName;
                }
                // The server returns the encrypted password to keep. SavePassword is async void
                // and is not awaited here.
                if (_encryptedPassword != response.Data.EncryptedPassword)
                {
                    SavePassword(response.Data.EncryptedPassword);
                }
                if (DeviceData.UserDisplayName != response.Data.DisplayName)
                {
                    DeviceData.UserDisplayName = response.Data.DisplayName;
                    Globalization.LBL_LOGGING_IN_AS_LABEL = "You are logging in as " + DeviceData.UserDisplayName;
                }
            }
            else if (DeviceData.UserName != "Guest")
            {
                //Since not remembering log user out
                DeviceData.UserName = "Guest";
                DeviceData.UserDisplayName = "Guest";
                await Xamarin.Essentials.SecureStorage.SetAsync(EncryptedPasswordKey, string.Empty);
            }
            LoginUtilities.ProcessSuccessfulLogin(this);
        }

        protected void OnRememberMeToggled(object sender, ToggledEventArgs e)
        {
            // Turning the switch on while the entry holds an unmasked, freshly typed name changes
            // nothing. Otherwise, on shows the saved-login panel and off shows the entry form with
            // the masked name.
            if (e.Value && !UserNameEntry.Text.Contains("****"))
            {
                return;  //User just logged in and doesn't need to make any changes
            }
            LoginEntryLayout.IsVisible = !e.Value;
            ForgotPasswordButton.IsVisible = !e.Value && AppInfo.SiteProperties.ShowForgotPassword;
            LoginInfoLayout.IsVisible = e.Value;
            if(!e.Value)
            {
                UserNameEntry.Text = MaskUserName(DeviceData.UserName);
            }
        }

        private string MaskUserName(string userName)
        {
            // Only the part before '@' is masked. Because the check is index > 0, a name with no
            // '@' or a leading '@' is masked in full. For example, "johnsmith@x" becomes
            // "j****th@x".
            int index = userName.IndexOf('@');
            if (index > 0)
            {
                return MaskName(userName.Substring(0, index)) + userName.Substring(index);
            }
            return MaskName(userName);
        }

        private string MaskName(string name)
        {
            // Names longer than 3 characters keep their first character and last two, so
            // "johnsmith" becomes "j****th". Shorter names keep only the first character, so "abc"
            // becomes "a****".
            if (name.Length > 3)
            {
                return name.Substring(0, 1) + "****" + name.Substring(name.Length - 2);
            }
            return name.Substring(0, 1) + "****";
        }

        private async Task GetPassword()
        {
            // SecureStorage is checked first. If it is empty, Preferences is read, and any value
            // found there is copied into SecureStorage and removed from Preferences. Later loads
            // then read it from SecureStorage.
            _encryptedPassword = await Xamarin.Essentials.SecureStorage.GetAsync(EncryptedPasswordKey);

            if (string.IsNullOrEmpty(_encryptedPassword))
            {
                _encryptedPassword = Xamarin.Essentials.Preferences.Get(EncryptedPasswordKey, string.Empty);
                if (!string.IsNullOrEmpty(_encryptedPassword))
                {
                    // move password to SecureStorage from preferences
                    await Xamarin.Essentials.SecureStorage.SetAsync(EncryptedPasswordKey, _encryptedPassword);
                    Xamarin.Essentials.Preferences.Remove(EncryptedPasswordKey);
                }
            }
        }
        private async void SavePassword(string newPassword)
        {
            // The field is updated right away so later comparisons see the new value, even before
            // the storage write finishes.
            _encryptedPassword = newPassword;
            await Xamarin.Essentials.SecureStorage.SetAsync(EncryptedPasswordKey, _encryptedPassword);
        }
    }
}
