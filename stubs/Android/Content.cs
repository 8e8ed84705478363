// Stand-in for Android.Content, Android.Net.Uri and Android.Util.Log: contexts that start activities,
// services and views of a file or link, intents, broadcast receivers and the package manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
        private static readonly List<(BroadcastReceiver receiver, IntentFilter filter)> Receivers = new List<(BroadcastReceiver, IntentFilter)>();
        private static readonly Dictionary<Type, Service> RunningServices = new Dictionary<Type, Service>();

        /// <summary>Creates each system service the first time it is asked for.</summary>
        public static Func<string, object> SystemServiceFactory { get; set; } = name => null;

        public PackageManager PackageManager => PackageManager.Instance;
        public string PackageName => PackageManager.Instance.Info.PackageName;
        public ApplicationInfo ApplicationInfo => new ApplicationInfo();

        public static IReadOnlyCollection<Service> Services => RunningServices.Values;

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
                    SystemServices[name] = service = SystemServiceFactory(name);
                return service;
            }
        }

        public void StartActivity(Type activityType)
        {
            StartActivity(new Intent(this, activityType));
        }

        /// <summary>
        /// An activity intent creates and runs the activity, or hands the intent to the running
        /// single-task one; any other intent (a view of a file or link) is printed.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            if (intent.Component != null)
                Activity.Launch(intent);
            else
                DeviceScreen.Print($"[View] {intent.Action} {intent.Data} {intent.Type}");
        }

        public ComponentName StartService(Intent intent)
        {
            if (!RunningServices.ContainsKey(intent.Component))
            {
                var service = (Service)Activator.CreateInstance(intent.Component);
                RunningServices[intent.Component] = service;
                service.OnCreate();
                DeviceScreen.Print("[Service] started " + intent.Component.Name);
            }
            RunningServices[intent.Component].OnStartCommand(intent, StartCommandFlags.None, 1);
            return new ComponentName();
        }

        public bool StopService(Intent intent)
        {
            if (!RunningServices.TryGetValue(intent.Component, out var service))
                return false;
            RunningServices.Remove(intent.Component);
            service.OnDestroy();
            DeviceScreen.Print("[Service] stopped " + intent.Component.Name);
            return true;
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (Receivers)
                Receivers.Add((receiver, filter));
            return null;
        }

        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers;
            lock (Receivers)
                receivers = Receivers.Where(r => r.filter.Actions.Contains(intent.Action)).Select(r => r.receiver).ToList();
            foreach (var receiver in receivers)
                Looper.MainLooper.Post(() => receiver.OnReceive(this, intent));
        }
    }

    public class ContextWrapper : Context
    {
    }

    public class ComponentName
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000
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
        public ActivityFlags Flags { get; private set; }
        public Bundle Extras { get; private set; }

        public void SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            (Extras ?? (Extras = new Bundle())).Put(name, value);
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (Extras ?? (Extras = new Bundle())).Put(name, value);
            return this;
        }
    }

    public class IntentFilter
    {
        public IntentFilter(string action)
        {
            Actions.Add(action);
        }

        public IList<string> Actions { get; } = new List<string>();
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
        Multiple,
        SingleTop,
        SingleTask,
        SingleInstance
    }

    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class ApplicationInfo
    {
        public string LoadLabel(PackageManager packageManager) => packageManager.Label;
    }

    /// <summary>
    /// Knows the app from its AndroidManifest.xml, found beside the app's assembly.
    /// </summary>
    public class PackageManager
    {
        public static PackageManager Instance { get; } = new PackageManager();

        private PackageInfo _info;
        private string _label;

        internal PackageInfo Info => _info ?? (_info = Read());
        internal string Label => Info != null ? _label : null;

        private PackageInfo Read()
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
            _label = (string)root.Element("application")?.Attribute(android + "label");
            return new PackageInfo
            {
                PackageName = (string)root.Attribute("package"),
                VersionName = (string)root.Attribute(android + "versionName"),
                VersionCode = (int)root.Attribute(android + "versionCode")
            };
        }

        public PackageInfo GetPackageInfo(string packageName, int flags) => Info;
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => _text;
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string format, params object[] args)
        {
            Console.WriteLine($"[{tag}] " + string.Format(format, args));
            return 0;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}
