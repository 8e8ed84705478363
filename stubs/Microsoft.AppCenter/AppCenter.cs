// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes:
// Start records the app secret and services; Analytics keeps the events tracked after a start.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static IList<Type> Services { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            foreach (var service in services)
                if (!Services.Contains(service)) Services.Add(service);
            Console.WriteLine("[AppCenter] started " + appSecret);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static IList<string> Events { get; } = new List<string>();

        public static void TrackEvent(string name)
        {
            if (!AppCenter.Services.Contains(typeof(Analytics))) return;
            // The event is kept in a local list here instead of being sent to the App Center
            // backend, as the real Analytics does.
            Events.Add(name);
            Console.WriteLine("[AppCenter] event " + name);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
