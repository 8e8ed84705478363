/*
 * Applies the client branding to the shared AppInfo settings: navigation, splash and menu colors,
 * the organization name, the base URL and the support contact details.
 */
using Xamarin.Forms;

namespace BrileRo.ClientConfig {
	public static class CustomAppInfo {
		public static void SetCustomAppInfo() {

			// Color.FromHex parses hex RGB strings given without a leading '#'.
			AppInfo.NavigationBarBackground = Color.FromHex("FFD47D");
			AppInfo.NavigationBarText = Color.Black;
			AppInfo.SplashBackground = Color.FromHex("FFD47D");
			AppInfo.SplashBusy = Color.Black;
			AppInfo.MenuPageBackgroundColor = Color.FromHex("FFFFFF");
			AppInfo.MainMenuHeading = Color.FromHex("FFD47D");
			AppInfo.MainMenuHeadingText = Color.FromHex("000000");
			AppInfo.MainMenuSubheading = Color.FromHex("F2F2F2");
			AppInfo.MainMenuSubheadingText = Color.FromHex("000000");
			AppInfo.MenuIconColor = Color.FromHex("FFD47D");
			AppInfo.MenuHeading = Color.FromHex("D9D9D9");
			AppInfo.MenuHeadingText = Color.FromHex("000000");
			AppInfo.MenuSubheading = Color.FromHex("E6E6E6");

			AppInfo.OrganizationName = "Sample University";
			// The BRILERO_URL_BASE environment variable overrides the base URL. When it is unset,
			// GetEnvironmentVariable returns null and the built-in default address is used
			// instead.
			AppInfo.URL_BASE = System.Environment.GetEnvironmentVariable("BRILERO_URL_BASE") ?? "https://portal.sample-university.example/m";
			AppInfo.CONTACT_NAME = "Technical Support";
			AppInfo.CONTACT_E_MAIL = "support@sample-university.example";
			AppInfo.CONTACT_PHONE = "1-555-555-0100";
			AppInfo.CONTACT_WEB_SITE = "http://www.sample-university.example/administration/tss/tech_support_services.htm";

		}
	}
}
