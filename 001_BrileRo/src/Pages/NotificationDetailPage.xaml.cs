/*
 * Shows one notification: the header text comes from its type description, the layout binds to it,
 * and the two handlers flip its favorite and seen flags on that same object.
 */
using System;
using BrileRo.Models;
using Plugin.Iconize;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRo.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailPage : HeaderPage
    {
        private readonly NotificationDetailItem _notification;

        /// <summary>
        /// The header's notification icon is turned off for this page.
        /// </summary>
        public NotificationDetailPage(NotificationDetailItem notification) : 
            base(new HeaderPageParms { ShowNotificationIcon = false })
        {
            InitializeComponent();
            _notification = notification;
            HeaderLabel = _notification.NotifyType.Description;
            ItemLayout.BindingContext = _notification;

            // A null or empty author hides the label rather than showing it blank.
            if (string.IsNullOrEmpty(_notification.Author))
            {
                FromLabel.IsVisible = false;
            }
            else
            {
                FromLabel.Text = _notification.Author;
            }

            // Converts to local time and joins the culture's short date and short time with a
            // space.
            DateLabel.Text = _notification.NotificationDate.ToLocalTime().ToString("d") + " " +
                              _notification.NotificationDate.ToLocalTime().ToString("t");

            // ModifiedDate is a string, so it is shown as given after the prefix.
            if (string.IsNullOrEmpty(_notification.ModifiedDate))
            {
                ModifiedDateLabel.IsVisible = false;
            }
            else
            {
                ModifiedDateLabel.Text = "Modified on " + _notification.ModifiedDate;
            }
        }
        
        private void OnToggleFavorite(object sender, EventArgs e)
        {
            _notification.IsFavorite = !_notification.IsFavorite;
        }

        private void OnToggleSeen(object sender, EventArgs e)
        {
            _notification.IsSeen = !_notification.IsSeen;
        }
    }
}
