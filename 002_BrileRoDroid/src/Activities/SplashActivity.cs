/*
 * Launcher activity shown with the splash theme; it starts MainActivity and finishes at once, so
 * it does not stay on the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace BrileRo.Droid.Activities
{
    [Activity(Theme = "@style/Theme.Splash", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = LaunchMode.SingleTask)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            StartActivity(typeof(MainActivity));
            Finish();
        }
    }
}
