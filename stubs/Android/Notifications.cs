// Stand-in for Android.App's NotificationManager, Notification, NotificationChannel and PendingIntent
// (notifications are printed on the device screen and recorded), the DownloadManager (downloads over
// HTTP into the external storage folders, then broadcasts the completion), and the system services
// that Context.GetSystemService hands out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Webkit;

namespace Android.App
{
    /// <summary>The system services of this device, by Context service name.</summary>
    public static class SystemServices
    {
        public static object Create(string name)
        {
            switch (name)
            {
                case Context.NotificationService:
                    return new NotificationManager();
                case Context.DownloadService:
                    return new DownloadManager();
                default:
                    return null;
            }
        }
    }

    public enum NotificationImportance
    {
        Unspecified = -1000,
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000
    }

    public class NotificationChannel
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; internal set; }
        public NotificationImportance Importance { get; }
        public NotificationVisibility LockscreenVisibility { get; set; } = NotificationVisibility.Private;
        public bool VibrationEnabled { get; private set; }

        public void EnableVibration(bool vibration)
        {
            VibrationEnabled = vibration;
        }
    }

    public class Notification
    {
        private Notification()
        {
        }

        public string ChannelId { get; private set; }
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public int SmallIcon { get; private set; }
        public NotificationDefaults Defaults { get; private set; }
        public bool AutoCancel { get; private set; }

        public class Builder
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetDefaults(NotificationDefaults defaults)
            {
                _notification.Defaults = defaults;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                _notification.ChannelId = channelId;
                return this;
            }

            public Notification Build()
            {
                var built = new Notification();
                built.ChannelId = _notification.ChannelId;
                built.ContentTitle = _notification.ContentTitle;
                built.ContentText = _notification.ContentText;
                built.ContentIntent = _notification.ContentIntent;
                built.SmallIcon = _notification.SmallIcon;
                built.Defaults = _notification.Defaults;
                built.AutoCancel = _notification.AutoCancel;
                return built;
            }
        }
    }

    /// <summary>
    /// Shows notifications: each one posted is printed and recorded. From Android 8.0 a notification
    /// must name a channel that was created, or it is dropped (and only logged), as on Android.
    /// </summary>
    public class NotificationManager
    {
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly List<(int Id, Notification Notification)> _posted = new List<(int, Notification)>();
        private readonly Dictionary<int, Notification> _active = new Dictionary<int, Notification>();

        /// <summary>Every notification posted, in order.</summary>
        public IReadOnlyList<(int Id, Notification Notification)> Posted
        {
            get { lock (_posted) return _posted.ToList(); }
        }

        /// <summary>The notifications still shown, by id (a later one with the same id replaces it).</summary>
        public IReadOnlyDictionary<int, Notification> Active
        {
            get { lock (_posted) return new Dictionary<int, Notification>(_active); }
        }

        public IReadOnlyCollection<NotificationChannel> NotificationChannels
        {
            get { lock (_channels) return _channels.Values.ToList(); }
        }

        /// <summary>Creating a channel that exists only renames it; its other settings stay.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels)
            {
                if (_channels.TryGetValue(channel.Id, out var existing))
                    existing.Name = channel.Name;
                else
                    _channels[channel.Id] = channel;
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_channels)
                return channelId != null && _channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        public void Notify(int id, Notification notification)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && GetNotificationChannel(notification.ChannelId) == null)
            {
                Console.WriteLine("[NotificationService] No Channel found for channel \"" + notification.ChannelId + "\"; notification " + id + " not posted");
                return;
            }
            lock (_posted)
            {
                _posted.Add((id, notification));
                _active[id] = notification;
            }
            DeviceScreen.Print("[Notification] " + notification.ContentText);
        }

        public void Cancel(int id)
        {
            lock (_posted)
                _active.Remove(id);
        }

        public void CancelAll()
        {
            lock (_posted)
                _active.Clear();
        }
    }

    /// <summary>An intent to start an activity later, as when a notification is tapped.</summary>
    public class PendingIntent
    {
        private static readonly Dictionary<(Type, int), PendingIntent> Issued = new Dictionary<(Type, int), PendingIntent>();

        private PendingIntent(Context context, int requestCode, Intent intent)
        {
            Context = context;
            RequestCode = requestCode;
            Intent = intent;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; private set; }

        /// <summary>
        /// One pending intent per activity and request code: asking again returns the one issued,
        /// with its extras replaced under UpdateCurrent, or a new one under CancelCurrent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var key = (intent.Component, requestCode);
            lock (Issued)
            {
                if (Issued.TryGetValue(key, out var existing) && (flags & PendingIntentFlags.CancelCurrent) == 0)
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        existing.Intent = intent;
                    return existing;
                }
                if ((flags & PendingIntentFlags.NoCreate) != 0)
                    return null;
                var created = new PendingIntent(context, requestCode, intent);
                Issued[key] = created;
                return created;
            }
        }

        /// <summary>Starts the activity, as a tap on the notification does.</summary>
        public void Send()
        {
            Context.StartActivity(Intent);
        }
    }

    public enum DownloadVisibility
    {
        Visible = 0,
        VisibleNotifyCompleted = 1,
        Hidden = 2,
        VisibleNotifyOnlyCompletion = 3
    }

    public enum DownloadStatus
    {
        Pending = 1,
        Running = 2,
        Successful = 8,
        Failed = 16
    }

    /// <summary>
    /// Downloads a URL over HTTP (with the cookie manager's cookies) into the external storage folder
    /// the request names, then broadcasts ActionDownloadComplete, whether it succeeded or failed.
    /// </summary>
    public class DownloadManager
    {
        public const string ActionDownloadComplete = "android.intent.action.DOWNLOAD_COMPLETE";
        public const string ExtraDownloadId = "extra_download_id";

        private static long _lastId;

        private readonly Dictionary<long, (Request Request, DownloadStatus Status, string Path)> _downloads =
            new Dictionary<long, (Request, DownloadStatus, string)>();

        public class Request
        {
            public Request(Android.Net.Uri uri)
            {
                Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            }

            public Android.Net.Uri Uri { get; }
            public string DirType { get; private set; }
            public string SubPath { get; private set; }
            public DownloadVisibility NotificationVisibility { get; private set; }
            public string Title { get; private set; }

            public Request SetDestinationInExternalPublicDir(string dirType, string subPath)
            {
                DirType = dirType;
                SubPath = subPath;
                return this;
            }

            public Request SetNotificationVisibility(DownloadVisibility visibility)
            {
                NotificationVisibility = visibility;
                return this;
            }

            public Request SetTitle(string title)
            {
                Title = title;
                return this;
            }
        }

        /// <summary>Starts the download and returns its id.</summary>
        public long Enqueue(Request request)
        {
            var id = Interlocked.Increment(ref _lastId);
            lock (_downloads)
                _downloads[id] = (request, DownloadStatus.Pending, null);
            Task.Run(() => Download(id, request));
            return id;
        }

        public DownloadStatus GetStatus(long id)
        {
            lock (_downloads)
                return _downloads.TryGetValue(id, out var download) ? download.Status : DownloadStatus.Failed;
        }

        /// <summary>The saved file of a successful download; null otherwise.</summary>
        public Android.Net.Uri GetUriForDownloadedFile(long id)
        {
            lock (_downloads)
            {
                if (_downloads.TryGetValue(id, out var download) && download.Status == DownloadStatus.Successful)
                    return Android.Net.Uri.FromFile(new Java.IO.File(download.Path));
                return null;
            }
        }

        private async Task Download(long id, Request request)
        {
            var url = request.Uri.ToString();
            var status = DownloadStatus.Failed;
            string path = null;
            try
            {
                lock (_downloads)
                    _downloads[id] = (request, DownloadStatus.Running, null);
                var dirType = request.DirType ?? Android.OS.Environment.DirectoryDownloads;
                var subPath = request.SubPath ?? System.IO.Path.GetFileName(new System.Uri(url).AbsolutePath);
                var directory = Android.OS.Environment.GetExternalStoragePublicDirectory(dirType).AbsolutePath;
                path = System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, subPath));

                var (response, _) = await WebRequests.GetAsync(url, null, sendCookies: true, storeCookies: false).ConfigureAwait(false);
                using (response)
                {
                    if (response.IsSuccessStatusCode)
                    {
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                        using (var file = File.Create(path))
                            await response.Content.CopyToAsync(file).ConfigureAwait(false);
                        status = DownloadStatus.Successful;
                    }
                    else
                    {
                        Console.WriteLine("[DownloadManager] " + url + " answered " + (int)response.StatusCode);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("[DownloadManager] " + url + " failed: " + e.Message);
            }

            lock (_downloads)
                _downloads[id] = (request, status, status == DownloadStatus.Successful ? path : null);

            if (request.NotificationVisibility == DownloadVisibility.VisibleNotifyCompleted ||
                request.NotificationVisibility == DownloadVisibility.VisibleNotifyOnlyCompletion)
            {
                DeviceScreen.Print("[Download] " + (request.Title ?? url) + (status == DownloadStatus.Successful ? ": complete" : ": unsuccessful"));
            }

            var intent = new Intent(ActionDownloadComplete);
            // Intent keeps int extras only; download ids stay well inside that range here.
            intent.PutExtra(ExtraDownloadId, (int)id);
            // Broadcast from the main looper, so a receiver registered right after Enqueue gets it.
            MainThread.Post(() => Application.Context.SendBroadcast(intent));
        }
    }
}
