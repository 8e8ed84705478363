/*
 * Builds request URLs under AppInfo.APP_BASE for the server's dashboard, password, announcement,
 * messaging, calendar, blog and error-logging endpoints. Each call hands the URL to HttpUtilities,
 * and callers get back HttpUtilities' ApiResponse wrapper typed to the expected model. Reads use
 * GetResultAsync. The forgot-password post and PostError send key/value pairs through
 * PostContentAsync. Only the forgot-password username is escaped; the other arguments go into the
 * query text as given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrileRo.Models;
using mobile.Models;

namespace BrileRo.Utilities
{
    public static class APIUtilities
    {
        /// <summary>
        /// menuId becomes the menuId query parameter, and the reply is read as a DashboardItems
        /// model.
        /// </summary>
        public static async Task<ApiResponse<DashboardItems>> GetDashboardItemsAsync(string menuId)
        {
            return await HttpUtilities.GetResultAsync<DashboardItems>($"{AppInfo.APP_BASE}ApiDashboard/GetItems?menuId={menuId}");
        }

        public static async Task<ApiResponse<ForgotPasswordModel>> GetForgotPasswordModelAsync(string username)
        {
            // username is escaped for the query string, so spaces, '+' or '&' reach the server as typed.
            return await HttpUtilities.GetResultAsync<ForgotPasswordModel>($"{AppInfo.APP_BASE}ApiPassword/GetForgotPasswordModel?username={Uri.EscapeDataString(username)}");
        }

        /// <summary>
        /// The pairs in data are posted unchanged as the request body, and the reply is read as a
        /// ChangePasswordResult.
        /// </summary>
        public static async Task<ApiResponse<ChangePasswordResult>> PostForgotPasswordAsync(IEnumerable<KeyValuePair<string, string>> data)
        {
            return await HttpUtilities.PostContentAsync<ChangePasswordResult>($"{AppInfo.APP_BASE}ApiPassword/PostForgotPassword", data);
        }

        public static async Task<ApiResponse<IEnumerable<Announcement>>> GetAnnouncementListAsync()
        {
            return await HttpUtilities.GetResultAsync<IEnumerable<Announcement>>($"{AppInfo.APP_BASE}ApiAnnouncement/GetAnnouncements");
        }

        public static async Task<ApiResponse<TargetedMessageModel>> GetTargetedMessageListAsync()
        {
            return await HttpUtilities.GetResultAsync<TargetedMessageModel>($"{AppInfo.APP_BASE}ApiTargetedMessage/GetMessages");
        }

        public static async Task<ApiResponse<IList<MsgMessage>>> GetMessagesAsync()
        {
            return await HttpUtilities.GetResultAsync<IList<MsgMessage>>($"{AppInfo.APP_BASE}ApiMessaging/GetMessages");
        }

        /// <summary>
        /// portletId is sent as the portletId query parameter, and the events come back as a list.
        /// </summary>
        public static async Task<ApiResponse<IList<CalendarEvent>>> GetCalendarEventsListAsync(string portletId)
        {
            return await HttpUtilities.GetResultAsync<IList<CalendarEvent>>($"{AppInfo.APP_BASE}ApiCalendar/GetEvents?portletId={portletId}");
        }


        /// <summary>
        /// The server's parameter is named menuIdStr, so the argument is sent under that name.
        /// </summary>
        public static async Task<ApiResponse<IEnumerable<Blog>>> GetBlogListAsync(string menuId)
        {
            return await HttpUtilities.GetResultAsync<IEnumerable<Blog>>($"{AppInfo.APP_BASE}ApiBlog/GetBlogByMenuId?menuIdStr={menuId}");
        }

        /// <summary>
        /// The post is not awaited. The method returns before the request finishes, so its
        /// LogResult and any failure never reach the caller.
        /// </summary>
        public static void PostError(Exception error)
        {
            var url = $"{AppInfo.APP_BASE}ApiErrorHandler/LogError";
            // GetType().ToString() gives the full type name, for example
            // System.InvalidOperationException.
            var data = new KeyValuePair<string, string>[]
            {
                new KeyValuePair<string, string>("type", error.GetType().ToString()),
                new KeyValuePair<string, string>("message", error.Message),
                new KeyValuePair<string, string>("source", error.Source)
            };

            HttpUtilities.PostContentAsync<LogResult>(url, data);
        }
    }
}
