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
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
        public const int SignInRequired = 4;
        public const int InvalidAccount = 5;
        public const int ResolutionRequired = 6;
        public const int NetworkError = 7;
        public const int InternalError = 8;
        public const int ServiceInvalid = 9;
        public const int DeveloperError = 10;
        public const int LicenseCheckFailed = 11;
    }

    /// <summary>Google Play services are installed and current on this device.</summary>
    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        /// <summary>The errors a person can fix by installing, updating or enabling Play services.</summary>
        public bool IsUserResolvableError(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.ServiceMissing:
                case ConnectionResult.ServiceVersionUpdateRequired:
                case ConnectionResult.ServiceDisabled:
                case ConnectionResult.ServiceInvalid:
                    return true;
                default:
                    return false;
            }
        }

        public string GetErrorString(int errorCode)
        {
            switch (errorCode)
            {
                case ConnectionResult.Success: return "SUCCESS";
                case ConnectionResult.ServiceMissing: return "SERVICE_MISSING";
                case ConnectionResult.ServiceVersionUpdateRequired: return "SERVICE_VERSION_UPDATE_REQUIRED";
                case ConnectionResult.ServiceDisabled: return "SERVICE_DISABLED";
                case ConnectionResult.SignInRequired: return "SIGN_IN_REQUIRED";
                case ConnectionResult.InvalidAccount: return "INVALID_ACCOUNT";
                case ConnectionResult.ResolutionRequired: return "RESOLUTION_REQUIRED";
                case ConnectionResult.NetworkError: return "NETWORK_ERROR";
                case ConnectionResult.InternalError: return "INTERNAL_ERROR";
                case ConnectionResult.ServiceInvalid: return "SERVICE_INVALID";
                case ConnectionResult.DeveloperError: return "DEVELOPER_ERROR";
                case ConnectionResult.LicenseCheckFailed: return "LICENSE_CHECK_FAILED";
                default: return "UNKNOWN_ERROR_CODE(" + errorCode + ")";
            }
        }
    }
}

namespace Firebase
{
    /// <summary>No Firebase project is configured on this device.</summary>
    public class FirebaseApp
    {
        private FirebaseApp()
        {
        }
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
