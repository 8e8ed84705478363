/*
 * Calls the notification endpoints for the current user and device. Every call names the user the
 * same way: the device's stored name, except that a stored Guest is replaced by the logged-in name
 * when the user is authenticated. The summary is a GET with query-string values. The detail calls
 * POST form fields with the filter and updates serialized to JSON, and
 * UpdateGetNotificationDetailsListAsync sends both in one request.
 */
using BrileRo.Models;
using mobile.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrileRo.Utilities
{
    public static class NotificationUtilities
    {
        public static async Task<ApiResponse<NotificationSummary>> GetNotificationSummaryListAsync(NotificationStatusFlag notificationFlag)
        {
            // Example: a device stored as Guest with an authenticated user sends the logged-in
            // CurrentUserName, while an unauthenticated Guest is sent as Guest.
            var userName = (DeviceData.UserName == "Guest" && UserInfo.IsAuthenticated) ? UserInfo.CurrentUserName : DeviceData.UserName;

            // The user name is escaped, so characters such as & or # in it stay part of the name.
            var url = $"{AppInfo.APP_BASE}ApiNotification/" +
                     $"GetNotificationSummary?uName={System.Uri.EscapeDataString(userName)}" +
                     $"&deviceId={DeviceData.DeviceId}" +
                     $"&filterFlag={(int)notificationFlag}";
            // The filter flag is sent as its integer value, and the device id uses its default
            // string form.
            return await HttpUtilities.GetResponseAsync<NotificationSummary>(url);
        }

        public static async Task<ApiResponse<NotificationDetails>> GetNotificationDetailsListAsync(NotificationDetailFilter filter)
        {
            // The same identity fields as the summary, sent as a form body; the whole filter
            // object is serialized by Json.NET into the filter field.
            var formContent = new[]
            {
                new KeyValuePair<string, string>("uName",  (DeviceData.UserName == "Guest" && UserInfo.IsAuthenticated) ? UserInfo.CurrentUserName : DeviceData.UserName),
                new KeyValuePair<string, string>("deviceId", DeviceData.DeviceId.ToString()),
                new KeyValuePair<string, string>("filter", JsonConvert.SerializeObject(filter))
            };

            var url = AppInfo.APP_BASE + "ApiNotification/GetNotifications";
            return await HttpUtilities.PostContentAsync<NotificationDetails>(url, formContent);
        }

        public static async Task<ApiResponse<NotificationDetails>> UpdateNotificationDetailsListAsync(NotificationDetailUpdateList updates)
        {
            // Only the updates are sent here, yet the reply is still typed as NotificationDetails.
            var formContent = new[]
            {
                new KeyValuePair<string, string>("uName", (DeviceData.UserName == "Guest" && UserInfo.IsAuthenticated) ? UserInfo.CurrentUserName : DeviceData.UserName),
                new KeyValuePair<string, string>("deviceId", DeviceData.DeviceId.ToString()),
                new KeyValuePair<string, string>("updates", JsonConvert.SerializeObject(updates))
            };

            var url = AppInfo.APP_BASE + "ApiNotification/UpdateNotifications";
            return await HttpUtilities.PostContentAsync<NotificationDetails>(url, formContent);
        }

        public static async Task<ApiResponse<NotificationDetails>> UpdateGetNotificationDetailsListAsync(NotificationDetailUpdateList updates, NotificationDetailFilter filter)
        {
            // Sends the update and the fetch in one POST, using the same field names as the two
            // separate calls, so the server applies the updates and returns the filtered list in a
            // single round trip.
            var formContent = new[]
            {
                new KeyValuePair<string, string>("uName",  (DeviceData.UserName == "Guest" && UserInfo.IsAuthenticated) ? UserInfo.CurrentUserName : DeviceData.UserName),
                new KeyValuePair<string, string>("deviceId", DeviceData.DeviceId.ToString()),
                new KeyValuePair<string, string>("updates", JsonConvert.SerializeObject(updates)),
                new KeyValuePair<string, string>("filter", JsonConvert.SerializeObject(filter))
            };

            var url = AppInfo.APP_BASE + "ApiNotification/UpdateAndGetNotifications";
            return await HttpUtilities.PostContentAsync<NotificationDetails>(url, formContent);
        }

    }
}
