/*
 * Holds the app's user-facing text as public static string fields, with short labels, dialog
 * titles, messages and composite-format templates, plus a helper that turns a word into a label.
 * Because none of the fields is readonly, any code can replace a value at run time. The first
 * touch of any member, including a call to ToLabel, runs the type's initialization. The field
 * initializers run first, then the static constructor, so values assigned during that later step
 * take the place of the defaults listed here. Callers fill the {0} and {1} placeholders with
 * string.Format.
 */
using BrileRo.Models;

namespace BrileRo.Helpers
{
    public static class Globalization
    {
        /// <summary>
        /// Every field is a mutable static, so a reassignment applies to every later reader across
        /// the app, while text copied into a control earlier keeps its old value.
        /// </summary>
        public static string TXT_LOGIN = "Login";
        public static string TXT_LOGOUT = "Logout";
        public static string TXT_FORGOT_PASSWORD = "Forgot Password";
        public static string TXT_COPYRIGHT = "Copyright";
        public static string TXT_PRIVACYPOLICY = "Privacy Policy";
        public static string TXT_TERMS_CONDITIONS = "Terms and Conditions";
        public static string TXT_COPYRIGHT_STRING = "Copyright © 2015-2019 Pribevan, Inc. All rights reserved.";
        public static string TXT_FEEDBACK = "Feedback";
        public static string TXT_OLD_PASSWORD = "Old Password";
        public static string TXT_PASSWORD = "Password";
        public static string TXT_RETYPE_PASSWORD = "Retype Password";
        public static string TXT_SAVE_PASSWORD_CHANGE = "Save Password";
        public static string TXT_ANSWER = "Answer";
        public static string TXT_SEND_NEW_PASSWORD = "Send New Password";
        public static string TXT_SAVE = "Save";
        public static string TXT_SAVE_USERNAME = "Save Username";
        public static string TXT_REMEMBER_ME = "Remember Me";
        public static string TXT_DETAILS = "Details";
        public static string TXT_NAVIGATE = "Navigate";
        public static string TXT_NO_NOTIFICATIONS = "You have no incoming notifications.";
        public static string TXT_LOGIN_FOR_MORE = "Login for more ...";
        public static string TXT_PHOTO = "Photo";
        public static string TXT_MAP = "Map";
        public static string TXT_SWIPE_TO_CHANGE = "(swipe left/right to change tour stops)";
        public static string TXT_JUMP_TO = "Jump To";
        public static string TXT_JUMP_TO_TOUR_STOP = "Tour Stop...";
        public static string TXT_CHANGE_SITE = "Change Site";
        public static string TXT_CLEAR_CACHE = "Clear Cache";
        public static string TXT_DEVICE_DATA = "Device Data";
        /// <summary>
        /// Shown with TXT_GOOGLE_APIS_ERROR_TITLE as its heading, which is why the two are kept as
        /// separate entries.
        /// </summary>
        public static string TXT_DEVICE_NOT_SUPPORTED = "This device does not support Google Play services, so push notifications are not available.";
        public static string TXT_GOOGLE_APIS_ERROR_TITLE = "Google Play Services";
        public static string TXT_LOGIN_MORE_SETTINGS = "If you have a login, more settings may be available";
        public static string TXT_MENU_ITEMS = "Menu Items";
        public static string TXT_LOGGED_IN_PAGE_DESC = "This is the page that will load upon a successful login.";
        public static string TXT_TURN_ON_NOTIFICATIONS = "Turn on the Notifications you wish to receive.";
        public static string TXT_START_TOUR = "Start Tour";
        public static string TXT_POWERED_BY = "Powered by Pribevan Mobile ";
        public static string TXT_RATE_APP = "Rate this app";
        public static string TXT_STARS = "Stars";
        public static string TXT_COMMENTS = "Comments";
        public static string TXT_CHOOSE_SITE = "Choose the site you would like to use from the list below";
        public static string TXT_CHANGE_SITE_ON_SETTINGS = "You can later change the site selection on the settings page";
        public static string TXT_ABOUT = "About";
        /// <summary>
        /// Needs two arguments; for example, string.Format(TXT_VERSION_STRING, "1.2", "34") gives
        /// "Version 1.2 Build 34".
        /// </summary>
        public static string TXT_VERSION_STRING = "Version {0} Build {1}";
        public static string TXT_CONTACT_US = "Contact Us";
        /// <summary>
        /// With one argument, such as 500, the result is "Error Code: 500".
        /// </summary>
        public static string TXT_ERROR_CODE_STRING = "Error Code: {0}";
        /// <summary>
        /// The single placeholder is filled with the recipient of the feedback, and the 1-to-5
        /// range in the text should match any rating control that uses it.
        /// </summary>
        public static string TXT_FEEDBACK_STRING = "Please rate our app using the scale from 1 (poor) to 5 (excellent). Comments are optional. Your feedback is sent directly to {0}";
        public static string TXT_THANK_YOU = "Thank You!";
        public static string TXT_FEEDBACK_THANK_YOU = "Thank you for your feedback!  We appreciate you taking the time to help make us better.";
        public static string TXT_ERROR_SAVING = "Error Saving";
        public static string TXT_FEEDBACK_ERROR_SAVING = "There was an error saving your feedback.  Please try again.  If the problem persists please contact your administrator";
        public static string TXT_FORGOT_PASSWORD_ERROR = "Forgot Password Error";        
        public static string TXT_USERNAME_REQUIRED = "Username is a required field.";
        public static string TXT_COULD_NOT_RETRIEVE_USER_INFORMATION = "Could not retrieve information for this user.";
        public static string TXT_ERROR_LOGGING_IN = "Error Logging In";
        public static string TXT_PASSWORD_REQUIRED = "Password is a required field.";
        public static string TXT_CHECK_USERNAME_PASSWORD = "Please check your user id and password and try again";
        public static string TXT_CHANGE_ACCOUNT_TO_MINE = "Change all account settings to mine";
        public static string TXT_DONT_CHANGE_ACCOUNT = "Don't change account settings";
        public static string TXT_CHANGE_USERS = "Changing Users?";
        public static string TXT_SETTINGS = "Settings";
        public static string TXT_API_VERSION_ERROR = "Server API Version Error";
        public static string TXT_API_VERSION_ERROR_STRING = "The server was unable to determine the API version.";
        public static string TXT_SERVER_NETWORK_PROBLEM = "Server Network Problem";
        public static string TXT_SERVER_NETWORK_PROBLEM_STRING = "Please check your network connection and re-try.";
        public static string TXT_LICENSING_PROBLEM = "Licensing Problem";
        /// <summary>
        /// The placeholder goes first, so an argument of "Tours" yields "Tours App is not currently
        /// licensed."
        /// </summary>
        public static string TXT_LICENSING_PROBLEM_STRING = "{0} App is not currently licensed.";
        public static string TXT_APIS_OUTDATED = "Server APIs Outdated";
        public static string TXT_APIS_OUTDATED_STRING = "The application requires a newer version of the Server APIs.";
        public static string TXT_APPLICATION_UPDATE_REQUIRED = "Application Update Required";
        public static string TXT_APPLICATION_UPDATE_REQUIRED_STRING = "The application needs to be updated. Please visit your app store for the latest version.";
        /// <summary>
        /// A placeholder with no fixed type; a message passed as {0} gives, for instance,
        /// "Connection Failed: timeout".
        /// </summary>
        public static string TXT_CONNECTION_FAILED_STRING = "Connection Failed: {0}";        
        public static string TXT_LOGGED_OUT = "Logged Out";
        public static string TXT_LOGGED_OUT_STRING = "You have been logged out";
        public static string TXT_SETTINGS_CHANGES_USERS = "Opening Settings will change users";
        /// <summary>
        /// Has no placeholder, so a count has to be put in front of it by concatenation, giving "3
        /// item(s) ...".
        /// </summary>
        public static string TXT_ITEMS = "item(s) ...";
        public static string TXT_SITES = "Sites";
        public static string TXT_RETURN_TO = "Return to {0}";
        public static string TXT_DISPLAY_MORE = "Display More ..";
        /// <summary>
        /// Takes two arguments, for example a date and a time, so "Started 5/1 9:00" comes from
        /// "5/1" and "9:00"; TXT_ENDING_STRING below follows the same pattern.
        /// </summary>
        public static string TXT_STARTED_STRING = "Started {0} {1}";
        public static string TXT_ENDING_STRING = "Ending {0} {1}";
        public static string TXT_CALENDAR = "Calendar";
        public static string TXT_ERROR = "Error";
        public static string TXT_ERROR_RETRIEVING_SETTINGS = "There was an error retrieving your settings.  Please try again later.";
        public static string TXT_WARNING = "Warning";
        public static string TXT_WEB_CACHE = "Web Cache";
        public static string TXT_CACHE_CLEARED = "Cache has been cleared";
        public static string TXT_REGISTRATION_FAILED = "Registration Failed";
        public static string TXT_REGISTERING_FOR_LOCAL_NOTIFICATIONS = "Registering for local notifications";
        public static string TXT_OK = "Ok";
        public static string TXT_CANCEL = "Cancel";
        public static string TXT_ERROR_SAVING_SETTINGS = "Error Saving Settings";
        public static string TXT_SETTINGS_SAVED = "Settings Saved";
        public static string TXT_MENU = "Menu";
        public static string TXT_LOADING = "Loading ...";
        public static string TXT_ERROR_CREATING_MOBILE_SERVICE = "There was an error creating the Mobile Service. Verify the URL";
        /// <summary>
        /// Shares its one-argument pattern with TXT_STOP_SERVICE_RESULT; a result of true prints as
        /// "Start Service .. result = True".
        /// </summary>
        public static string TXT_START_SERVICE_RESULT = "Start Service .. result = {0}";
        public static string TXT_STOP_SERVICE_RESULT = "Stop Service .. result = {0}";
        public static string TXT_NOTIFICATION = "Notification";
        public static string TXT_NOTIFICATIONS = "Notifications";
        /// <summary>
        /// Two arguments in order; for example 4 and "notifications" give "Login to see 4
        /// notifications".
        /// </summary>
        public static string TXT_LOGIN_TO_SEE_STRING = "Login to see {0} {1}";
        public static string TXT_MORE = "more ...";
        public static string TXT_NEW_NOTIFICATIONS = "New Notifications";
        /// <summary>
        /// The argument is the count, so 2 gives "You have 2 new notification(s)".
        /// </summary>
        public static string TXT_YOU_HAVE_NEW_NOTIFICATIONS = "You have {0} new notification(s)";
        public static string TXT_ERROR_REGISTERING_PUSH = "Error registering push notifications";
        public static string TXT_VIEW_NOTIFICATIONS = "View Notifications";
        public static string TXT_APPLICATION_PROPERTIES = "Application Properties";
        public static string TXT_ERROR_RETRIEVING_APP_PROPERTIES = "There was an error retrieving the application properties.  Please try again later.";
        public static string TXT_NO_SITES_AVAILABLE = "No Sites Available";
        /// <summary>
        /// Ends in a space so that a count or TXT_TOUR_STOP_COUNT_NONE can be appended directly,
        /// giving "Tour Stops: 7" or "Tour Stops: None".
        /// </summary>
        public static string TXT_TOUR_STOP_COUNT = "Tour Stops: ";
        public static string TXT_TOUR_STOP_COUNT_NONE = "None";
        public static string TXT_MAP_LIST = "List";
        public static string TXT_MAP_OVERVIEW = "Overview Map";
        public static string TXT_NO_MAPS_AVAILABLE = "No maps available for display";
        public static string TXT_NO_TOUR_STOPS_AVAILABLE = "Tour is currently unavailable";
        /// <summary>
        /// The first argument is the application and the second the server, in that order.
        /// </summary>
        public static string FMT_NO_SITES_AVAILABLE_FOR_APP = "There are no sites available for Application: {0}, Server: {1}";
        /// <summary>
        /// Latitude goes in {0} and longitude in {1}; 45.5 and -122.6 give "Lat: 45.5, Long:
        /// -122.6".
        /// </summary>
        public static string FMT_MAP_LAT_LONG_FOR_ADDRESS = "Lat: {0}, Long: {1}";
        public static string LBL_USERNAME = "Username:";
        public static string LBL_PASSWORD = "Password:";
        /// <summary>
        /// The concatenation runs once, at type initialization, so the text holds the display name
        /// read at that moment and misses later changes unless the field is assigned again; a null
        /// name adds nothing and leaves only the prefix.
        /// </summary>
        public static string LBL_LOGGING_IN_AS_LABEL = "You are logging in as " + DeviceData.UserDisplayName;
        public static string LBL_JUMP_TO = "Jump To:";
        public static string LBL_LOGGED_IN_PAGE = "Logged-in Page:";
        public static string LBL_MAP_TYPE = "Map Type:";
        /// <summary>
        /// Both login labels default to empty text and are never set in this class.
        /// </summary>
        public static string TXT_LOGIN_TOP_LABEL = string.Empty;
        public static string TXT_LOGIN_BOTTOM_LABEL = string.Empty;

        /// <summary>
        /// Declaring this constructor makes the runtime run it just before the first access to any
        /// member, and only once. It runs after all the field initializers above, so this call sees
        /// the default text and can overwrite it. An exception thrown here leaves the type unusable
        /// for the rest of the process, and every later access fails with a
        /// TypeInitializationException.
        /// </summary>
        static Globalization()
        {
            ClientConfig.CustomGlobalization.SetCustomGlobalizations();
        }

        /// <summary>
        /// An extension method, so it can be called as TXT_PASSWORD.ToLabel(); calling it also
        /// triggers the static constructor if that has not run yet.
        /// </summary>
        public static string ToLabel(this string text)
        {
            // Appends a colon and nothing else; "Map Type" becomes "Map Type:", text that already
            // ends in a colon gains a second one, and a null input gives just ":".
            return text + ":";
        }
    }
}
