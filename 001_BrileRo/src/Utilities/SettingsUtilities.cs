/*
 * Wraps the portal's settings and push-registration endpoints. Each method builds a URL from
 * AppInfo.APP_BASE and awaits a single HttpUtilities call: reads use GetResultAsync, and writes
 * use PostContentAsync with the caller's key/value pairs. The outcome comes back as an ApiResponse
 * of the type in the method's signature. The methods keep no shared state, and none of them calls
 * another.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrileRo.Models;
using mobile.Models;

namespace BrileRo.Utilities
{
    /// <summary>
    /// The app, site, user and device settings kept on the portal.
    /// </summary>
    public static class SettingsUtilities
    {
        public static async Task<ApiResponse<int>> GetApiVersionAsync()
        {
            // The portal's API version comes back as a whole number inside the response.
            return await HttpUtilities.GetResultAsync<int>($"{AppInfo.APP_BASE}ApiSettings/GetApiVersion");
        }

        public static async Task<ApiResponse<AppSiteInfo>> GetAppSitePropertiesAsync(string siteName)
        {
            return await HttpUtilities.GetResultAsync<AppSiteInfo>($"{AppInfo.APP_BASE}ApiSettings/GetAppSiteProperties?siteName={siteName}");
        }

        public static async Task<ApiResponse<AppSiteList>> GetAppSiteListAsync()
        {
            return await HttpUtilities.GetResultAsync<AppSiteList>($"{AppInfo.APP_BASE}ApiSettings/GetAppSiteList");
        }

        public static async Task<ApiResponse<UserProfile>> GetUserProfileAsync()
        {
            return await HttpUtilities.GetResultAsync<UserProfile>($"{AppInfo.APP_BASE}ApiSettings/GetUserProfile");
        }

        public static async Task<ApiResponse<UserSettings>> GetUserSettingsAsync()
        {
            return await HttpUtilities.GetResultAsync<UserSettings>($"{AppInfo.APP_BASE}ApiSettings/GetUserSettings");
        }

        /// <summary>
        /// Returns the device id the portal keeps the settings under.
        /// </summary>
        public static async Task<ApiResponse<Guid>> PostUserSettingsAsync(IEnumerable<KeyValuePair<string, string>> data)
        {
            return await HttpUtilities.PostContentAsync<Guid>($"{AppInfo.APP_BASE}ApiSettings/PostUserSettings", data);
        }

        public static async Task<ApiResponse<bool>> PostPushRegistrationAsync(IEnumerable<KeyValuePair<string, string>> data)
        {
            // Unlike the other methods here, this one posts to the ApiNotification controller
            // rather than ApiSettings.
            return await HttpUtilities.PostContentAsync<bool>($"{AppInfo.APP_BASE}ApiNotification/PostPushRegistration", data);
        }
    }
}
