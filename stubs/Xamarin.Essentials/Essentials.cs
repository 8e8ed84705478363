// Stand-in for Xamarin.Essentials on this device: connectivity, preferences and secure storage kept
// in a file under the user's local application data, device facts, screen metrics and the maps app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet in this stub, whatever the network; Xamarin.Essentials reports the
        /// device's current access.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    /// <summary>Key and value pairs kept in one file, read and written whole on each call.</summary>
    internal class KeyValueFile
    {
        private readonly string _name;
        private readonly object _lock = new object();

        public KeyValueFile(string name)
        {
            _name = name;
        }

        private string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "BrileRo", _name);

        private Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return values;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var tab = line.IndexOf('\t');
                if (tab > 0) values[Uri.UnescapeDataString(line.Substring(0, tab))] = Uri.UnescapeDataString(line.Substring(tab + 1));
            }
            return values;
        }

        private void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(Uri.EscapeDataString(pair.Key) + "\t" + Uri.EscapeDataString(pair.Value));
            File.WriteAllLines(FilePath, lines);
        }

        public string Get(string key)
        {
            lock (_lock)
            {
                return Read().TryGetValue(key, out var value) ? value : null;
            }
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                var values = Read();
                if (value == null) values.Remove(key); else values[key] = value;
                Write(values);
            }
        }
    }

    public static class Preferences
    {
        private static readonly KeyValueFile Store = new KeyValueFile("preferences");

        private static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            var value = Store.Get(key);
            return value == null ? defaultValue : parse(value);
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, v => v);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, v => int.Parse(v, CultureInfo.InvariantCulture));

        public static void Set(string key, string value) => Store.Set(key, value);
        public static void Set(string key, bool value) => Store.Set(key, value.ToString());
        public static void Set(string key, int value) => Store.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Remove(string key) => Store.Set(key, null);
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are stored unencrypted here, unlike Xamarin.Essentials, which protects them with
        /// the platform's key store.
        /// </summary>
        private static readonly KeyValueFile Store = new KeyValueFile("securestorage");

        /// <summary>
        /// No key check here; Xamarin.Essentials throws ArgumentNullException for a null or blank
        /// key.
        /// </summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(Store.Get(key));

        public static Task SetAsync(string key, string value)
        {
            Store.Set(key, value ?? throw new ArgumentNullException(nameof(value)));
            return Task.CompletedTask;
        }
    }

    public readonly struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => _name ?? string.Empty;
    }

    public readonly struct DeviceIdiom
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public override string ToString() => _name ?? string.Empty;
    }

    /// <summary>This device: an Android phone.</summary>
    public static class DeviceInfo
    {
        /// <summary>
        /// All these values are fixed or taken from the host machine, while Xamarin.Essentials
        /// reads them from the device.
        /// </summary>
        public static string Name => Environment.MachineName;
        public static string Manufacturer => "Stand-in";
        public static string Model => "Headless";
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static Version Version => new Version(10, 0);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    /// <summary>A fixed portrait screen: 1080 by 1920 pixels at density 3 (360 by 640 units).</summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo ScreenMetrics => new DisplayInfo(1080, 1920, 3);
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class MapsLaunchOptions
    {
        public string Name { get; set; }
    }

    /// <summary>Opens the device's maps app at a location; here the launch is printed, on the device's screen
    /// once the device's part (Platform.Init) has joined it.</summary>
    public static class Maps
    {
        public static Action<string> Print { get; set; } = Console.WriteLine;

        public static Task OpenAsync(Location location, MapsLaunchOptions options)
        {
            Print(FormattableString.Invariant($"[Maps] open {location.Latitude},{location.Longitude} {options?.Name}"));
            return Task.CompletedTask;
        }
    }
}
