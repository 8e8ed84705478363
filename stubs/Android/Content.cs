// Stand-in for Android.Content, Android.Net.Uri and Android.Util.Log: contexts that start activities,
// services and views of a file or link, hand out system services and send broadcasts; intents; and the
// package manager, which reads the app's AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string DownloadService = "download";

        private static readonly Dictionary<string, object> SystemServices = new Dictionary<string, object>();
        private static readonly List<(BroadcastReceiver receiver, string action)> Receivers = new List<(BroadcastReceiver, string)>();
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();

        public PackageManager PackageManager { get; } = new PackageManager();
        public string PackageName => PackageManager.GetPackageInfo(null, 0).PackageName;
        public ApplicationInfo ApplicationInfo { get; } = new ApplicationInfo();
        public Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        /// <summary>A fresh install: the system services hold nothing of the app's (no notification channels).</summary>
        public static void ClearSystemServices()
        {
            lock (SystemServices)
                SystemServices.Clear();
        }

        public object GetSystemService(string name)
        {
            lock (SystemServices)
            {
                if (!SystemServices.TryGetValue(name, out var service))
                    SystemServices[name] = service = name == NotificationService ? new NotificationManager() : new DownloadManager();
                return service;
            }
        }

        public void StartActivity(Type activityType) => StartActivity(new Intent(this, activityType));

        /// <summary>An activity intent runs the activity; any other intent (a view of a file or link) is printed,
        /// and one with nothing to view finds no activity.</summary>
        public void StartActivity(Intent intent)
        {
            // On Android, a view intent opens whichever activity handles its data. This stub only
            // prints the action, data and type.
            if (intent.Component != null)
                Activity.Launch(intent);
            else if (intent.Data == null)
                throw new ActivityNotFoundException("No Activity found to handle " + intent.Action);
            else
                DeviceScreen.Print($"[View] {intent.Action} {intent.Data} {intent.Type}");
        }

        public void StartService(Intent intent)
        {
            if (!RunningServices.ContainsKey(intent.Component))
            {
                RunningServices[intent.Component] = (Service)Activator.CreateInstance(intent.Component);
                RunningServices[intent.Component].OnCreate();
                DeviceScreen.Print("[Service] started " + intent.Component.Name);
            }
            // Android calls OnCreate and OnStartCommand later on the main thread, with a start id
            // that grows on each start. Here both run at once in the caller, and the start id is
            // always 1.
            RunningServices[intent.Component].OnStartCommand(intent, StartCommandFlags.None, 1);
        }

        public void StopService(Intent intent)
        {
            if (RunningServices.Remove(intent.Component, out var service))
            {
                service.OnDestroy();
                DeviceScreen.Print("[Service] stopped " + intent.Component.Name);
            }
        }

        public void RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => Receivers.Add((receiver, filter.Action));

        /// <summary>Removes every registration of the receiver; throws when it has none, as on Android.</summary>
        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (Receivers.RemoveAll(r => r.receiver == receiver) == 0)
                throw new ArgumentException("Receiver not registered: " + receiver);
        }

        public void SendBroadcast(Intent intent)
        {
            foreach (var (receiver, _) in Receivers.Where(r => r.action == intent.Action).ToList())
                Looper.MainLooper.Post(() => receiver.OnReceive(this, intent));
        }
    }

    public class ContextWrapper : Context
    {
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: the files of its Assets folder, installed beside its assembly.</summary>
    public class AssetManager
    {
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
    }
}

namespace Android.Content
{

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public string Action { get; }
        public Type Component { get; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public Bundle Extras { get; private set; }

        public void SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
        }

        /// <summary>Activities are launched by their LaunchMode alone here.</summary>
        public void SetFlags(ActivityFlags flags)
        {
        }

        public void PutExtra(string name, int value) => (Extras ??= new Bundle()).Put(name, value);
        public void PutExtra(string name, string value) => (Extras ??= new Bundle()).Put(name, value);
        public void PutExtra(string name, long value) => (Extras ??= new Bundle()).Put(name, value);
        public long GetLongExtra(string name, long defaultValue) => long.TryParse(Extras?.GetString(name), out var value) ? value : defaultValue;
    }

    public class IntentFilter
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        public string Action { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class ApplicationInfo
    {
        /// <summary>
        /// The label attribute is returned exactly as written, so a string resource reference is
        /// not resolved as it would be on Android.
        /// </summary>
        public string LoadLabel(PackageManager packageManager) => (string)packageManager.Manifest.Element("application").Attribute(PackageManager.Ns + "label");
    }

    /// <summary>Knows the app from its AndroidManifest.xml, found beside the app's assembly.</summary>
    public class PackageManager
    {
        internal static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";

        internal XElement Manifest => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        /// <summary>
        /// The package name and flags are ignored: any name gets this app's manifest values,
        /// whereas Android throws for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            var manifest = Manifest;
            return new PackageInfo
            {
                PackageName = (string)manifest.Attribute("package"),
                VersionName = (string)manifest.Attribute(Ns + "versionName"),
                VersionCode = (int)manifest.Attribute(Ns + "versionCode")
            };
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        private string _text;

        public static Uri Parse(string uriString) => new Uri { _text = uriString };

        public static Uri FromFile(Java.IO.File file) => Parse("file://" + file.AbsolutePath);

        public override string ToString() => _text;
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Output goes to the console rather than the device log.
        /// </summary>
        public static void Debug(string tag, string format, params object[] args) => Console.WriteLine($"[{tag}] " + string.Format(format, args));
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}
