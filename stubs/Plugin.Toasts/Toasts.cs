// Stand-in for Plugin.Toasts' shared part: the toast interface and its types that BrileRo calls.
// The Android part (ToastNotificatorImplementation) lives in stubs/Android.
using System;
using System.Threading.Tasks;

namespace Plugin.Toasts
{
    public enum ToastNotificationType
    {
        Info,
        Success,
        Warning,
        Error
    }

    public interface IToastNotificator
    {
        Task<bool> Notify(ToastNotificationType type, string title, string description, TimeSpan duration);
    }
}
