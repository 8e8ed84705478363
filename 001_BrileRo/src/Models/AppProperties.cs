/*
 * Groups app-wide settings, including login-saving and server notification choices, and security
 * options. AppSiteInfo bundles one of each with a single site's menu properties.
 */
using System;

namespace BrileRo.Models
{
    public class AppProperties
    {
        public Guid AppId { get; set; }
        public string AppName { get; set; }
        public bool LogAnalytics { get; set; }
        public string AnalyticsKeyAndroid { get; set; }
        public string AnalyticsKeyiOS { get; set; }
        public SaveLoginDataMethod SaveLoginDataMethod { get; set; }
        public NotificationTypeCode ServerNotificationType { get; set; }
    }

    public class SecuritySettings
    {
        public bool UseSaml { get; set; }
        public string ExternalAuthType { get; set; }
        public string ExternalCookieLocation { get; set; }
    }

    /// <summary>
    /// Pairs the app and security settings with exactly one site, where AppSiteList holds the same
    /// pair for many sites.
    /// </summary>
    public class AppSiteInfo
    {
        public AppProperties AppProperties { get; set; }
        public SitePropMenuDetail SiteProperties { get; set; }
        public SecuritySettings SecuritySettings { get; set; }
    }
}
