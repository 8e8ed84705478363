// Stand-in for the Android-side libraries 002 calls: Google Play services' availability check,
// Firebase (a push token only when one is given), Azure Mobile Services' CurrentPlatform, the Android parts of
// Plugin.Toasts, Xamarin.Essentials, Xamarin.FormsMaps and Refractored PullToRefresh.
using System;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    /// <summary>Google Play services are installed and current on this device.</summary>
    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "Error " + errorCode;
    }
}

namespace Firebase
{
    /// <summary>No Firebase project is configured on this device.</summary>
    public class FirebaseApp
    {
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceIdService : Service
    {
        /// <summary>Called when the instance token changes; this device never gets one.</summary>
        public virtual void OnTokenRefresh()
        {
        }
    }

    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The push token Firebase gave this device: none (null) unless a test or driver gives one.</summary>
        public string Token { get; set; }
    }
}

namespace Microsoft.WindowsAzure.MobileServices
{
    public static class CurrentPlatform
    {
        public static void Init()
        {
        }
    }
}

namespace Plugin.Toasts
{
    /// <summary>Shows a toast: one printed line on the device screen.</summary>
    public class ToastNotificatorImplementation : IToastNotificator
    {
        public static void Init(Context context)
        {
        }

        public Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration)
        {
            DeviceScreen.Print($"[Toast] {type} {title}: {description}");
            return Task.FromResult(true);
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Maps.Print = DeviceScreen.Print;
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Refractored.XamForms.PullToRefresh.Droid
{
    public class PullToRefreshLayoutRenderer
    {
        public static void Init()
        {
        }
    }
}
