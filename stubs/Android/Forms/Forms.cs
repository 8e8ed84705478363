// Stand-in for Xamarin.Forms.Platform.Android's start: Forms.Init sets up the headless Forms platform
// of this device (main looper, fixed portrait screen, timers, links, alerts) and registers the
// renderers the app exports.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        /// <summary>A portrait phone screen of 360 by 640 units at density 3.</summary>
        public const double ScreenWidth = 360, ScreenHeight = 640, Density = 3;

        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;
            IsInitialized = true;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            Dialogs.Listen();
        }

        class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(ScreenWidth * Density, ScreenHeight * Density);
            public override Size ScaledScreenSize => new Size(ScreenWidth, ScreenHeight);
            public override double ScalingFactor => Density;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            /// <summary>
            /// An empty dictionary here; Xamarin.Forms on Android fills it with the Device.Styles
            /// text styles.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Runs animations on the main looper about sixty times a second.</summary>
        class LooperTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The app's own files (Forms keeps its image cache there), in a folder of the device's storage.</summary>
        class AppStore : IIsolatedStorageFile
        {
            private static string Full(string path) => Path.Combine(Android.OS.Environment.StorageRoot, "app", path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        class AndroidPlatformServices : IPlatformServices
        {
            private static readonly HttpClient Http = new HttpClient();

            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// Always Light here, whereas Xamarin.Forms on Android follows the device's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                    return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// The cancellation token is ignored here, unlike Xamarin.Forms on Android, which
            /// passes it on to the request.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Http.GetStreamAsync(uri);

            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

            /// <summary>
            /// Only printed here; Xamarin.Forms on Android starts a view intent for the link.
            /// </summary>
            public void OpenUriAction(Uri uri) => global::Android.DeviceScreen.Print("[Open] " + uri);

            /// <summary>Runs the callback on the main looper after each interval while it returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    else
                        timer.Dispose();
                }), null, interval, Timeout.InfiniteTimeSpan);
            }

            public void QuitApplication() => Looper.MainLooper.Quit();

            /// <summary>Leaf views measure as a line of text: eight units a character, twenty high.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Stands in for measuring the native control. For example, "Hello" (5 characters)
                // under a width constraint of 360 gives Math.Max(40, 40) = 40 wide and ceil(40 /
                // 40) = 1 line, so 20 high. A view other than a Label or Button measures as empty
                // text, 40 by 20 when the constraints allow.
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? string.Empty;
                var width = Math.Min(widthConstraint, Math.Max(40, text.Length * 8));
                var lines = Math.Max(1, Math.Ceiling(text.Length * 8 / Math.Max(width, 1)));
                return new SizeRequest(new Size(width, Math.Min(heightConstraint, 20 * lines)));
            }
        }
    }
}
