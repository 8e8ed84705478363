/*
 * Builds a contact screen entirely from static AppInfo settings inside the constructor, bracketed
 * by IsBusy being set true and then false. Each of the mail, phone and web rows is filled and made
 * tappable only when its configured value is non-empty, and is hidden otherwise. Taps hand a
 * mailto, tel or plain URI to the device. The feedback button optionally logs an analytics event,
 * then pushes a feedback page.
 */
using Microsoft.AppCenter.Analytics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrileRo.Utilities;
using BrileRo.Views;
using BrileRo.Helpers;

namespace BrileRo.Pages
{
	public partial class ContactPage : HeaderPage
	{
		public ContactPage()
		{
			InitializeComponent();
            IsBusy = true;
            HeaderLabel = Globalization.TXT_CONTACT_US;
            LogoImage.Source = AppInfo.ContactUs;
            ContactMessage.Text = AppInfo.CONTACT_MESSAGE;
            ContactName.Text = AppInfo.CONTACT_NAME;
            // A null or empty address hides the whole row rather than leaving a tap that would
            // open a mailto URI with no recipient.
            if (!String.IsNullOrEmpty(AppInfo.CONTACT_E_MAIL))
            {
                // The label shows a separate display text, so what the user reads can differ from
                // the address actually used in the URI.
                ContacteMail.Text = AppInfo.CONTACT_E_MAIL_TEXT;
                ContacteMail.TextColor = AppInfo.LinkColor;
                MailImage.Source = AppInfo.Mail;
                var gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.Tapped += (sender, e) =>
                {
                    Device.OpenUri(new Uri("mailto:" + AppInfo.CONTACT_E_MAIL));
                };
                MailLayout.GestureRecognizers.Add(gestureRecognizer);
            }
            else
            {
                MailLayout.IsVisible = false;
            }
            if (!String.IsNullOrEmpty(AppInfo.CONTACT_PHONE))
            {
                ContactPhone.Text = AppInfo.CONTACT_PHONE_TEXT;
                ContactPhone.TextColor = AppInfo.LinkColor;
                PhoneImage.Source = AppInfo.Phone;
                var gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.Tapped += (sender, e) =>
                {
                    // The configured phone value passes through GetNumeric before being placed
                    // after "tel:".
                    Device.OpenUri(new Uri("tel:" + HelperUtilities.GetNumeric(AppInfo.CONTACT_PHONE)));
                };
                PhoneLayout.GestureRecognizers.Add(gestureRecognizer);
            }
            else
            {
                PhoneLayout.IsVisible = false;
            }
            if (!String.IsNullOrEmpty(AppInfo.CONTACT_WEB_SITE))
            {
                ContactWebSite.Text = AppInfo.CONTACT_WEB_SITE_TEXT;
                ContactWebSite.TextColor = AppInfo.LinkColor;
                WebImage.Source = AppInfo.Web;
                var gestureRecognizer = new TapGestureRecognizer();
                gestureRecognizer.Tapped += (sender, e) =>
                {
                    // The site value is used as the whole URI, so it must include its own scheme;
                    // a relative string makes new Uri throw UriFormatException when tapped.
                    Device.OpenUri(new Uri(AppInfo.CONTACT_WEB_SITE));
                };
                WebLayout.GestureRecognizers.Add(gestureRecognizer);
            }
            else
            {
                WebLayout.IsVisible = false;
            }
            // AppVersion is format argument 0 and AppBuild argument 1.
            VersionLabel.Text = string.Format(Globalization.TXT_VERSION_STRING, AppInfo.AppVersion, AppInfo.AppBuild);
            FeedbackButton.Clicked += (sender, e) =>
            {
                if (AppInfo.LogAnalytics)
                {
                    Analytics.TrackEvent(Globalization.TXT_FEEDBACK);
                }
                // Requires the page's Parent to be a NavigationPage, otherwise the cast throws
                // when the button is clicked.
                PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new FeedbackPage());
            };
            IsBusy = false;
        }
    }
}
