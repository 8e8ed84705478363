using System;
using System.Threading;
using Android.App;
using Android.Content;
using BrileRo.Classes;

namespace BrileRo.Droid.Classes
{
    /// <summary>
    /// Local notifications: while it runs, the portal is asked now and then for notifications not
    /// yet sent or seen, and NotifierService shows them.
    /// </summary>
    [Service]
    public class NotificationService : Service
    {
        /// <summary>How often the portal is asked, from the service's start on.</summary>
        public static TimeSpan CheckInterval = TimeSpan.FromMinutes(15);
        Timer _timer;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            _timer?.Dispose();
            _timer = new Timer(_ => Notifications.CheckForNotifications(), null, CheckInterval, CheckInterval);
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _timer?.Dispose();
            _timer = null;
            base.OnDestroy();
        }
    }
}
