/*
 * Completes a login on the client and handles a few related server calls. ProcessSuccessfulLogin
 * fetches the user profile and copies it into the shared UserInfo state. It then shows any pending
 * login messages one at a time and reports them as viewed. Finally it picks the next page from
 * AppInfo.LoginReturnTo, the user id stored in DeviceData and the menu mode. IsAuthorized and
 * MarkLoginMessagesAsViewed are thin wrappers over HttpUtilities, and LogOutUser resets UserInfo
 * to a guest state before asking HttpUtilities to end the session.
 */
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Pages;
using mobile.Models;
using Newtonsoft.Json;
using Plugin.Toasts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrileRo.Utilities
{
    public static class LoginUtilities
    {
        /// <summary>
        /// Runs after credentials are accepted and makes its own profile request rather than
        /// reading the login reply. Because it is async void, callers cannot await it or catch its
        /// exceptions.
        /// </summary>
        public static async void ProcessSuccessfulLogin(Page page)
        {
            var apiResponse = await SettingsUtilities.GetUserProfileAsync();
            // On any non-success status the shared UserInfo is left untouched and the user stays
            // on the current page.
            if (apiResponse.StatusCode != ApiStatusCode.Success)
            {
                await HelperUtilities.DisplayToast(ToastNotificationType.Warning, "Login not confirmed",
                    "Your login was not confirmed.  Please try again later", 2);

                return;
            }

            // Other code reads these four fields to decide what the signed-in user sees.
            // CurrentUserProfile.UserInfo is dereferenced directly, so a successful reply is
            // expected to carry it.
            UserInfo.IsAuthenticated = apiResponse.IsAuthenticated;
            UserInfo.CurrentUserProfile = apiResponse.Data;
            UserInfo.CurrentUserName = UserInfo.CurrentUserProfile.UserInfo.Username;
            UserInfo.CurrentUserId = UserInfo.CurrentUserProfile.UserInfo.Id;

            if (apiResponse.Data?.LoginMessages != null && apiResponse.Data.LoginMessages.MessagesFound)
            {
                var viewedGuids = new List<LoginMessageViewed>();
                // Each alert is awaited, so the messages appear one after another. The ids are
                // collected so the server is told only once, after the last message is dismissed.
                foreach (var loginMessage in apiResponse.Data.LoginMessages.Messages)
                {
                    await page.DisplayAlert("Login Message", HelperUtilities.StripHTML(loginMessage.MessageContent), "Ok");
                    viewedGuids.Add(new LoginMessageViewed()
                    {
                        MessageId = loginMessage.PageID
                    });
                }
                await MarkLoginMessagesAsViewed(viewedGuids);
            }

            // Routing precedence: a pending return to notifications wins, then a device bound to a
            // different user, then the normal logged-in page.
            if (AppInfo.LoginReturnTo == LoginReturnTo.Notifications)
            {
                await PageUtilities.ChangePageAsync(page, new NotificationListPage());
                // Reset after use so the next login goes through the normal routing.
                AppInfo.LoginReturnTo = LoginReturnTo.Default;
            }
            else if (DeviceData.UserId != Constants.UserIdDefault && DeviceData.UserId != UserInfo.CurrentUserId)
            {
                // We know the user has used this device before (they're not Guest) and that it doesn't match the prior user

                var answer = await page.DisplayActionSheet(Globalization.TXT_CHANGE_USERS, null, null, Globalization.TXT_CHANGE_ACCOUNT_TO_MINE, Globalization.TXT_DONT_CHANGE_ACCOUNT);
                // Taking over the device turns notifications off, binds the device to this user's
                // id and opens the settings page; any other answer keeps the stored id and loads
                // the logged-in menu.
                if (answer == Globalization.TXT_CHANGE_ACCOUNT_TO_MINE)
                {
                    DeviceData.DisplayNotifications = false;
                    // Set the user Id to the current app user
                    DeviceData.UserId = UserInfo.CurrentUserId;

                    await PageUtilities.ChangePageAsync(page, new SettingsPage());
                }
                else
                {
                    // Falls back to AppInfo.LOGGED_IN_PAGE when the profile has no logged-in menu
                    // page or its MenuID is empty.
                    var menuToShow = UserInfo.CurrentUserProfile.LoggedInMenuPage == null || string.IsNullOrEmpty(UserInfo.CurrentUserProfile.LoggedInMenuPage.MenuID) ? AppInfo.LOGGED_IN_PAGE : UserInfo.CurrentUserProfile.LoggedInMenuPage;
                    if (AppInfo.AppMenuType == AppMenuType.FlyOut)
                    {
                        // In FlyOut mode the navigation reference is cleared before the detail
                        // page is built, since GetNextPage reads App.Navigation to decide whether
                        // to show a back button.
                        App.Navigation = null;
                        var nextPage = MenuUtilities.GetNextPage(menuToShow);
                        var mainPage = HelperUtilities.GetMainPage(page);
                        PageUtilities.SetNewDetailPage(nextPage, mainPage);
                        mainPage.Master = new MenuListPage();
                    }
                    else
                    {
                        // In full-page mode a MenuPage is slipped under the current root and the
                        // stack is popped to it. MenuPage becomes the root, and the login page and
                        // anything above it are removed.
                        page.Navigation.InsertPageBefore(new MenuPage(), page.Navigation.NavigationStack[0]);
                        await page.Navigation.PopToRootAsync();
                    }
                }
            }
            else
            {
                // A device still holding the default id is claimed by this user; a matching id is
                // left as it is.
                if (DeviceData.UserId == Constants.UserIdDefault)
                {
                    DeviceData.UserId = UserInfo.CurrentUserId;
                }
                // They don't have a user mismatch, so load their logged in page
                var menuToShow = UserInfo.CurrentUserProfile.LoggedInMenuPage == null || string.IsNullOrEmpty(UserInfo.CurrentUserProfile.LoggedInMenuPage.MenuID) ? AppInfo.LOGGED_IN_PAGE : UserInfo.CurrentUserProfile.LoggedInMenuPage;
                // Same page switch as when the user keeps the other account: clear App.Navigation,
                // build the detail page, set it on the main page and replace the master with a
                // fresh MenuListPage.
                if (AppInfo.AppMenuType == AppMenuType.FlyOut)
                {
                    App.Navigation = null;

                    var nextPage = MenuUtilities.GetNextPage(menuToShow);
                    var mainPage = HelperUtilities.GetMainPage(page);
                    PageUtilities.SetNewDetailPage(nextPage, mainPage);
                    mainPage.Master = new MenuListPage();
                }
                else
                {
                    page.Navigation.InsertPageBefore(new MenuPage(), page.Navigation.NavigationStack[0]);
                    await page.Navigation.PopToRootAsync();
                }
            }
        }

        public static async Task<ApiResponse<bool>> IsAuthorized()
        {
            // Plain GET; the logged-in flag comes back as the Data of the returned ApiResponse.
            string url = AppInfo.APP_BASE + "ApiLogin/GetIsloggedIn";
            return await HttpUtilities.GetResultAsync<bool>(url);
        }

        public static async Task MarkLoginMessagesAsViewed(List<LoginMessageViewed> viewedGuids)
        {
            // The whole list goes to the server as one JSON string in the viewedMessagesJson form
            // field.
            var formContent = new[]
            {
                new KeyValuePair<string, string>("viewedMessagesJson", JsonConvert.SerializeObject(viewedGuids))
            };

            string url = AppInfo.APP_BASE + "ApiLogin/LoginMessagesViewed";
            await HttpUtilities.PostContentAsync<bool>(url, formContent);
        }

        public static async Task LogOutUser()
        {
            // Local state is reset before the server call, so the app already shows the guest
            // identity if the logout request fails; DeviceData is not changed here.
            UserInfo.IsAuthenticated = false;
            UserInfo.CurrentUserName = "Guest";
            UserInfo.CurrentUserProfile = new UserProfile();
            await HttpUtilities.LogOutUser();
        }
    }
}
