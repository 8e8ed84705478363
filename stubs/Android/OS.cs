// Stand-in for Android.OS: the main looper that runs posted work in order on one thread (printing a
// crash for an uncaught exception), bundles, the build version and the storage folders of this device.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public static Looper MainLooper { get; } = new Looper();

        public Thread Thread { get; private set; }

        public bool IsCurrentThread => Thread == System.Threading.Thread.CurrentThread;

        private bool _quitting;

        public void Post(Action action)
        {
            _queue.Add(action);
        }

        /// <summary>Runs posted work on the calling thread until Quit.</summary>
        public static void Loop()
        {
            var looper = MainLooper;
            looper.Thread = System.Threading.Thread.CurrentThread;
            looper._quitting = false;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
            while (!looper._quitting)
            {
                var action = looper._queue.Take();
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // On a device an uncaught exception on the main thread stops the app.
                    DeviceScreen.Print("[Crash] " + e.GetType().Name + ": " + e.Message);
                    Console.WriteLine(e);
                }
            }
            looper.Thread = null;
        }

        /// <summary>Ends Loop once the work posted before it has run.</summary>
        public void Quit()
        {
            Post(() => _quitting = true);
        }
    }

    internal class LooperSynchronizationContext : SynchronizationContext
    {
        private readonly Looper _looper;

        public LooperSynchronizationContext(Looper looper)
        {
            _looper = looper;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            _looper.Post(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (_looper.IsCurrentThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                _looper.Post(() =>
                {
                    try { d(state); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }

    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => _values.Keys;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public string GetString(string key) => _values.TryGetValue(key, out var value) ? value?.ToString() : null;
        public void Put(string key, object value) => _values[key] = value;
    }

    public enum BuildVersionCodes
    {
        M = 23,
        O = 26,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>This device runs Android 10.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    /// <summary>External storage lives under a folder in the temp directory.</summary>
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";

        public static string StorageRoot { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "BrileRoDevice", "storage");

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(StorageRoot);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var path = System.IO.Path.Combine(StorageRoot, type);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
