namespace BrileRo.Models
{
    /// <summary>
    /// One site's settings: its name in the portal's URLs, the name shown in the site list, the
    /// menu layout and the pages shown before and after sign-in.
    /// </summary>
    public class SitePropMenuDetail
    {
        public string SiteName { get; set; }
        public string FriendlyName { get; set; }
        public AppMenuType AppMenuType { get; set; }
        public MobileMenu BasePage { get; set; }
        public MobileMenu LoggedInPage { get; set; }
        public bool ShowForgotPassword { get; set; }
        public bool AppHasNotifications { get; set; }
    }
}
