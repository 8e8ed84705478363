/*
 * Shows the app's local notifications and controls the background NotificationService.
 * StartNotifications prepares the notification channel and push handle through
 * CheckPushRegistration without awaiting it, then starts the service with an intent it keeps so
 * StopNotifications can stop the same one. RegisterPushNotification and CheckPushRegistration do
 * the same work: on Android 8.0 and later they create the channel keyed by AppInfo.AppId, then
 * return CustomFirebaseIIDService's push handle. Show posts a notification whose tap reopens
 * MainActivity with "type" set to "notification".
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using BrileRo.Helpers;
using BrileRo.Interfaces;
using Firebase;
using BrileRo.Utilities;
using BrileRo.Models;
using Microsoft.WindowsAzure.MobileServices;
using Android.Gms.Common;

namespace BrileRo.Droid.Classes
{
    /// <summary>
    /// NOTIFIER SERVICE
    /// </summary>
    public class NotifierService : INotifierService
    {
        #region SyncService
        /// <summary>
        /// Null until StartNotifications runs; StopNotifications uses it to stop the service that
        /// was started.
        /// </summary>
        Intent _intent;

        /// <summary>
        /// START NOTIFICATIONS
        /// </summary>
        public void StartNotifications()
        {
            // Local notifications are posted on the push channel, so it is set up here as well.
            CheckPushRegistration();

            // Create an Intent instance that will start the service
            _intent = new Intent(Application.Context, typeof(NotificationService));

            // Start the services
            Application.Context.StartService(_intent);
        }

        /// <summary>
        /// STOP NOTIFICATIONS
        /// </summary>
        public void StopNotifications()
        {

            // Stopping before any start does nothing.
            if (_intent == null)
                return;

            // stop the service
            Application.Context.StopService(_intent);

        }
        #endregion


        #region REGISTER PUSH NOTIFICATIONS
        /// <summary>
        /// REGISTER PUSH HANDLE
        /// </summary>
        /// <returns></returns>
        public async Task<string> RegisterPushNotification()
        {
            // Channels exist only from API 26 (O); AppInfo.AppId doubles as the channel id, which
            // Show sets on each notification.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(AppInfo.AppId, AppInfo.DisplayName, NotificationImportance.High)
                {
                    LockscreenVisibility = NotificationVisibility.Public

                };

                channel.EnableVibration(true);

                var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);

            }

            // The method has no await, so it runs synchronously and wraps the handle in a
            // completed task.
            return CustomFirebaseIIDService.GetPushHandle();
        }

        /// <summary>
        /// CHECK PUSH NOTIFICATION
        /// </summary>
        /// <returns></returns>
        public async Task<string> CheckPushRegistration()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(AppInfo.AppId, AppInfo.DisplayName, NotificationImportance.High)
                {
                    LockscreenVisibility = NotificationVisibility.Public
                };

                channel.EnableVibration(true);

                var notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }

            return CustomFirebaseIIDService.GetPushHandle();
        }

        /// <summary>
        /// UNREGISTER PUSH NOTIFICATION
        /// </summary>
        /// <returns></returns>
        public bool UnRegisterPushNotification()
        {
            //Not Implemented
            return true;
        }

        #endregion

        #region HANDLE NOTIFICATIONS
        /// <summary>
        /// notificationCount is the shown number, the notification id and the PendingIntent request
        /// code, so Show(3) twice replaces the first notification, while Show(3) then Show(4)
        /// leaves two.
        /// </summary>
        public void Show(int notificationCount)
        {
            var builder = new Notification.Builder(Application.Context);
            builder.SetAutoCancel(true);
            builder.SetContentText(string.Format(Globalization.TXT_YOU_HAVE_NEW_NOTIFICATIONS, notificationCount));
            builder.SetContentIntent(getIntent(notificationCount));
            builder.SetSmallIcon(Resource.Drawable.icon);
            builder.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate);
            // On API 26 and later the notification is tied to the channel created earlier and gets
            // no title; older versions show the app name as title.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                builder.SetChannelId(AppInfo.AppId);
            }
            else
            {
                builder.SetContentTitle(AppInfo.DisplayName);
            }
            
            var notificationManager = Application.Context.GetSystemService(Context.NotificationService) as NotificationManager;
            notificationManager?.Notify(notificationCount, builder.Build());
        }

        public void ClearBadge()
        {
            //iOS Only
        }

        private PendingIntent getIntent(int notificationCount)
        {
            Intent resultIntent = new Intent(Application.Context, typeof(Activities.MainActivity));
            // SingleTop|ClearTop brings back the existing MainActivity and delivers the intent to
            // its OnNewIntent, which checks the "type" extra.
            resultIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            resultIntent.PutExtra("count", notificationCount);
            resultIntent.PutExtra("type", "notification");

            // UpdateCurrent with the count as request code means a later Show with the same count
            // refreshes the extras of the earlier PendingIntent.
            return PendingIntent.GetActivity(Application.Context, notificationCount, resultIntent, PendingIntentFlags.UpdateCurrent);
        }


        #endregion
    }
}
