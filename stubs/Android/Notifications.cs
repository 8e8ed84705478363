// Stand-in for Android.App's notifications (printed on the device screen) and DownloadManager (downloads
// over HTTP with the cookie manager's cookies into the named external storage folder, then broadcasts
// the completion with the download's id).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Webkit;

namespace Android.App
{
    public enum NotificationImportance
    {
        High = 4
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }

        public void EnableVibration(bool vibration)
        {
        }
    }

    public class Notification
    {
        internal string ChannelId, Text;
        internal PendingIntent ContentIntent;

        public class Builder
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetChannelId(string channelId)
            {
                _notification.ChannelId = channelId;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetContentTitle(string title) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetDefaults(NotificationDefaults defaults) => this;
            public Notification Build() => _notification;
        }
    }

    public class NotificationManager
    {
        private readonly HashSet<string> _channels = new HashSet<string>();
        private Notification _shown;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
                _channels.Add(channel.Id);
        }

        /// <summary>As from Android 8 (this device runs 10), a notification whose channel was not created is dropped.</summary>
        public void Notify(int id, Notification notification)
        {
            // The id is ignored, and only the last notification is kept. Android shows one per id
            // and replaces only the one with the same id.
            lock (_channels)
                if (_channels.Contains(notification.ChannelId))
                {
                    _shown = notification;
                    DeviceScreen.Print("[Notification] " + notification.Text);
                }
        }

        /// <summary>The person taps the notification shown last: its intent starts.</summary>
        public void TapShown()
        {
            var intent = _shown?.ContentIntent?.Intent;
            if (intent != null)
                Application.Context.StartActivity(intent);
        }

        public void CancelAll()
        {
            _shown = null;
        }
    }

    public class PendingIntent
    {
        internal Intent Intent;

        /// <summary>
        /// The request code and flags are ignored here; on Android they decide whether an existing
        /// pending intent is reused or updated.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public enum DownloadVisibility
    {
        VisibleNotifyCompleted = 1
    }

    public class DownloadManager
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";

        private readonly ConcurrentDictionary<long, string> _files = new ConcurrentDictionary<long, string>();
        private long _lastId;

        public class Request
        {
            internal readonly Android.Net.Uri Uri;
            internal string Path, Title;

            public Request(Android.Net.Uri uri)
            {
                Uri = uri;
            }

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                // The folder is not created here, so a missing one makes the download
                // unsuccessful; Android's request creates it or throws.
                Path = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(dirType).AbsolutePath, subPath);
                return this;
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility) => this;

            public Request SetTitle(string title)
            {
                Title = title;
                return this;
            }
        }

        public long Enqueue(Request request)
        {
            var id = ++_lastId;
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await WebRequests.Get(request.Uri.ToString()))
                        File.WriteAllBytes(request.Path, await response.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync());
                    _files[id] = request.Path;
                }
                catch (Exception)
                {
                }
                DeviceScreen.Print("[Download] " + request.Title + (_files.ContainsKey(id) ? ": complete" : ": unsuccessful"));
                var completed = new Intent(ActionDownloadComplete);
                completed.PutExtra(ExtraDownloadId, id);
                Looper.MainLooper.Post(() => Application.Context.SendBroadcast(completed));
            });
            return id;
        }

        /// <summary>The saved file of a successful download; null otherwise.</summary>
        public Android.Net.Uri GetUriForDownloadedFile(long id) => _files.TryGetValue(id, out var path) ? Android.Net.Uri.FromFile(new Java.IO.File(path)) : null;
    }
}
