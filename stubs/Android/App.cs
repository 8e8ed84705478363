// Stand-in for Android.App: activities and services run through their lifecycles on the main
// looper, the application context, the manifest attributes 002 declares, and the device screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android
{
    /// <summary>What this device shows a person: one printed line per screen change, dialog, toast,
    /// notification and opened link, kept for a test or driver to read.</summary>
    public static class DeviceScreen
    {
        private static readonly List<string> PrintedLines = new List<string>();

        public static IList<string> Lines
        {
            get { lock (PrintedLines) return PrintedLines.ToList(); }
        }

        public static void Print(string line)
        {
            lock (PrintedLines)
                PrintedLines.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>Waits until a printed line contains the text, and returns it.</summary>
        public static string WaitFor(string text, int timeoutMs = 10000)
        {
            for (var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs); DateTime.UtcNow < deadline; Thread.Sleep(20))
            {
                var found = Lines.FirstOrDefault(l => l.Contains(text));
                if (found != null)
                    return found;
            }
            throw new TimeoutException("Nothing printed with: " + text + "\n" + string.Join("\n", Lines));
        }

        public static void Clear()
        {
            lock (PrintedLines)
                PrintedLines.Clear();
            lock (OpenDialogs)
                OpenDialogs.Clear();
        }

        private static readonly List<(string[] buttons, Action<string> answer)> OpenDialogs = new List<(string[], Action<string>)>();

        /// <summary>When set (the launcher sets it), each dialog is dismissed with its cancel button
        /// as soon as it is printed.</summary>
        public static bool DismissUnanswered { get; set; }

        /// <summary>Shows a dialog: prints it and waits for one of its buttons.</summary>
        public static void Ask(string line, string[] buttons, string cancel, Action<string> answer)
        {
            if (DismissUnanswered)
            {
                Print(line);
                Looper.MainLooper.Post(() => answer(cancel));
                return;
            }
            // Open before it is printed, so whoever reads the line can answer it.
            lock (OpenDialogs)
                OpenDialogs.Add((buttons, answer));
            Print(line);
        }

        /// <summary>Taps a button of the latest open dialog that offers it.</summary>
        public static void Answer(string button)
        {
            (string[] buttons, Action<string> answer) dialog;
            lock (OpenDialogs)
            {
                dialog = OpenDialogs.LastOrDefault(d => d.buttons.Contains(button));
                if (dialog.answer == null)
                    throw new InvalidOperationException("No open dialog offers " + button);
                OpenDialogs.Remove(dialog);
            }
            Looper.MainLooper.Post(() => dialog.answer(button));
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BroadcastReceiverAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : ContextWrapper
    {
        private static readonly List<Activity> RunningActivities = new List<Activity>();
        private static readonly HashSet<string> GrantedPermissions = new HashSet<string>();
        private bool _paused, _finishing;

        public static IReadOnlyList<Activity> Running => RunningActivities.ToList();

        public Intent Intent { get; set; }

        /// <summary>Creates the intent's activity and runs it, or hands the intent to the running
        /// single-task one, on the main looper after the caller returns.</summary>
        internal static void Launch(Intent intent)
        {
            Looper.MainLooper.Post(() =>
            {
                var mode = intent.Component.GetCustomAttribute<ActivityAttribute>()?.LaunchMode;
                var running = RunningActivities.FirstOrDefault(a => a.GetType() == intent.Component);
                if (running != null && mode == LaunchMode.SingleTask)
                {
                    // Android keeps returning the first intent from getIntent until the activity
                    // calls setIntent. This stub swaps in the new intent before OnNewIntent runs,
                    // and it skips the pause and resume that Android wraps around that call.
                    running.Intent = intent;
                    running.OnNewIntent(intent);
                    return;
                }
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                RunningActivities.Add(activity);
                DeviceScreen.Print("[Activity] " + intent.Component.Name);
                // OnCreate always gets a null bundle here, because this stub never restores saved
                // state, whereas Android passes the saved bundle when it recreates an activity.
                activity.OnCreate(null);
                activity.OnStart();
                activity.OnResume();
            });
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>The user leaves the app (home button): it pauses and stops.</summary>
        public void PerformPause()
        {
            _paused = true;
            OnPause();
            OnStop();
        }

        /// <summary>The user comes back to the app.</summary>
        public void PerformResume()
        {
            _paused = false;
            OnRestart();
            OnStart();
            OnResume();
        }

        public void Finish()
        {
            if (_finishing)
                return;
            _finishing = true;
            Looper.MainLooper.Post(() =>
            {
                if (!_paused)
                {
                    OnPause();
                    OnStop();
                }
                OnDestroy();
                RunningActivities.Remove(this);
                DeviceScreen.Print("[Activity] finished " + GetType().Name);
                if (RunningActivities.Count == 0)
                    Looper.MainLooper.Quit();
            });
        }

        public void RunOnUiThread(Action action)
        {
            // Android runs the action at once when called on the UI thread. This stub always
            // queues it on the main looper, so it runs only after the caller returns.
            Looper.MainLooper.Post(action);
        }

        public Permission CheckSelfPermission(string permission)
        {
            return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        /// <summary>The person accepts the permission request.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // No prompt is shown here: every requested permission is granted at once, whereas
            // Android lets the person deny it.
            DeviceScreen.Print("[Permission] granted " + string.Join(", ", permissions));
            foreach (var permission in permissions)
                GrantedPermissions.Add(permission);
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }
    }

    public enum StartCommandFlags
    {
        None = 0
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }
    }

    public class AlertDialog
    {
        private string _line;

        /// <summary>
        /// Show only prints the title and message, and no button is drawn.
        /// </summary>
        public void Show() => DeviceScreen.Print(_line);

        public class Builder
        {
            private string _title, _message;

            public Builder(Context context)
            {
            }

            public Builder SetMessage(string message)
            {
                _message = message;
                return this;
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetCancelable(bool cancelable) => this;
            /// <summary>
            /// The neutral button's text and handler are dropped, so the handler never runs.
            /// Android would show the button and call the handler on a tap. The cancelable flag is
            /// ignored as well.
            /// </summary>
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => this;
            public AlertDialog Create() => new AlertDialog { _line = $"[Alert] {_title}: {_message}" };
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        }
    }
}
