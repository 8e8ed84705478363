// Does the Android launcher's part and no more: starts the main looper, creates the activity marked
// MainLauncher as Android would, and runs until the app finishes. Nobody answers dialogs here, so
// each is dismissed with its cancel button after it is printed.
using System.Linq;
using System.Reflection;
using Android;
using Android.App;
using Android.OS;

DeviceScreen.DismissUnanswered = true;
var launcherActivity = Assembly.Load("BrileRoDroid").GetTypes()
    .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
Looper.MainLooper.Post(() => Application.Context.StartActivity(launcherActivity));
Looper.Loop();
