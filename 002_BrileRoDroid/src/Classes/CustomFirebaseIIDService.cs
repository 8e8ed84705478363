using Android.App;
using Firebase.Iid;

namespace BrileRo.Droid.Classes
{
    /// <summary>
    /// Keeps the push token Firebase hands this device.
    /// </summary>
    [Service]
    public class CustomFirebaseIIDService : FirebaseInstanceIdService
    {
        static string _pushHandle = string.Empty;

        public override void OnTokenRefresh()
        {
            _pushHandle = FirebaseInstanceId.Instance.Token ?? string.Empty;
        }

        /// <summary>
        /// The token Firebase gave (asked for when none came through OnTokenRefresh), or empty when
        /// there is none.
        /// </summary>
        public static string GetPushHandle()
        {
            return string.IsNullOrEmpty(_pushHandle) ? FirebaseInstanceId.Instance.Token ?? string.Empty : _pushHandle;
        }
    }
}
