// Test helper: runs the portal stand-in and starts the program the way stubs/Android/Launcher does,
// on a main looper thread of its own, with preferences in a folder of the test run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android;
using Looper = Android.OS.Looper;
using BrileRo.Models;
using Xamarin.Forms;
using Activity = Android.App.Activity;
using AApplication = Android.App.Application;

namespace BrileRo.Tests
{
    public static class Phone
    {
        /// <summary>A free port on this machine, chosen once for the test run.</summary>
        public static readonly string PortalUrl = "http://127.0.0.1:" + FreePort();
        private static readonly string DataHome = Path.Combine(Path.GetTempPath(), "BrileRoTests-" + Environment.ProcessId);
        private static Process _portal;
        private static Thread _looper;

        static Phone()
        {
            Environment.SetEnvironmentVariable("BRILERO_URL_BASE", PortalUrl + "/m");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => StopPortal();
        }

        private static int FreePort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts a fresh portal stand-in, with only its seed data and the settings given (e.g. "--AppProperties:SaveLoginDataMethod=1").</summary>
        public static void StartPortal(params string[] settings)
        {
            StopPortal();
            var dll = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "BrileRo.Tests"), Path.Combine("stubs", "PortalServer")), "PortalServer.dll");
            _portal = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {PortalUrl} {string.Join(" ", settings)}") { RedirectStandardOutput = true });
            _portal.BeginOutputReadLine();
            using (var http = new HttpClient())
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        http.GetStringAsync(PortalUrl + "/m/d/ApiSettings/GetApiVersion").Wait();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            throw new TimeoutException("The portal stand-in did not start");
        }

        public static void StopPortal()
        {
            if (_portal == null)
                return;
            _portal.Kill();
            _portal.WaitForExit();
            _portal = null;
        }

        public static string Portal(string path)
        {
            using (var http = new HttpClient())
                return http.GetStringAsync(PortalUrl + path).Result;
        }

        /// <summary>Starts the program as a new user would: no stored preferences, the launcher's
        /// activity created on the main looper. Returns the app once its first page is on screen.</summary>
        /// <param name="newUser">false: a restart that keeps the stored preferences.</param>
        public static App Launch(bool newUser = true)
        {
            if (_looper != null && Activity.Running.Any())
            {
                Run(() => { foreach (var activity in Activity.Running) activity.Finish(); });
                _looper.Join();
            }
            if (newUser && Directory.Exists(DataHome))
                Directory.Delete(DataHome, true);
            if (newUser)
                Android.Content.Context.ClearSystemServices();
            UserInfo.IsAuthenticated = false;
            UserInfo.HttpClient = null;
            UserInfo.CookieList = new List<DomainCookies>();
            App.NotificationCount = 0;
            AppInfo.NotificationItem.IconImageSource = "notification.png";
            DeviceScreen.Clear();

            _looper = new Thread(Looper.Loop) { IsBackground = true, Name = "main" };
            _looper.Start();
            Looper.MainLooper.Post(() => AApplication.Context.StartActivity(typeof(BrileRo.Droid.Activities.SplashActivity)));
            DeviceScreen.WaitFor("[Screen] LoadingPage");
            return (App)Xamarin.Forms.Application.Current;
        }

        /// <summary>What LoadingPage does once the portal's licence check has passed.</summary>
        public static void PassLicenceCheck(App app)
        {
            Run(() =>
            {
                if (DeviceData.DisplayNotifications)
                    app.StartNotifications(StartType.Default);
                app.GetSite(StartType.Default);
            });
        }

        public static T Run<T>(Func<T> work)
        {
            var done = new TaskCompletionSource<T>();
            Looper.MainLooper.Post(() =>
            {
                try { done.SetResult(work()); }
                catch (Exception e) { done.SetException(e); }
            });
            if (!done.Task.Wait(TimeSpan.FromSeconds(20)))
                throw new TimeoutException("The main looper did not run the work");
            return done.Task.Result;
        }

        public static void Run(Action work)
        {
            Run(() => { work(); return true; });
        }

        /// <summary>The first view on screen of the type that matches, waiting for it to come.</summary>
        public static T Find<T>(Func<T, bool> match = null, int timeoutMs = 10000) where T : Element
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (true)
            {
                var found = Run(() => OnScreen(Xamarin.Forms.Application.Current.MainPage).OfType<T>().FirstOrDefault(match ?? (e => true)));
                if (found != null)
                    return found;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Nothing on screen is a " + typeof(T).Name);
                Thread.Sleep(50);
            }
        }

        /// <summary>The element and all inside it; a page container gives only its current page.</summary>
        public static IEnumerable<Element> OnScreen(Element element)
        {
            if (element == null)
                yield break;
            yield return element;
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is IPageContainer<Page> container)
                children = new[] { container.CurrentPage };
            foreach (var child in children.ToList())
                foreach (var descendant in OnScreen(child))
                    yield return descendant;
        }

        /// <summary>Whether the element and every element around it are visible.</summary>
        public static bool Visible(Element element) =>
            element == null || (!(element is VisualElement v) || v.IsVisible) && Visible(element.Parent);

        public static void Tap(Button button)
        {
            Run(() => ((IButtonController)button).SendClicked());
        }

        /// <summary>Taps the view as a finger does: its first TapGestureRecognizer fires.</summary>
        public static void Tap(View view)
        {
            Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
        }

        /// <summary>Taps the header's back arrow.</summary>
        public static void Back()
        {
            Tap(Find<Image>(i => Visible(i) && i.GestureRecognizers.Any() && i.Source is FileImageSource f && f.File == "back.png"));
        }

        /// <summary>Taps the row whose item matches in the visible list that holds it, as a finger does: the row's cell is made, bound and tapped.</summary>
        public static void TapRow<T>(Func<T, bool> match)
        {
            bool Matches(object item) => item is T t && match(t);
            var list = Find<ListView>(l => Visible(l) && l.ItemsSource is IEnumerable items && items.Cast<object>().Any(Matches));
            Run(() => list.NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().FindIndex(Matches), null));
        }

        /// <summary>Taps the fly-out menu's rows with these titles, one after the other.</summary>
        public static void Menu(params string[] titles)
        {
            foreach (var title in titles)
                TapRow<MobileMenu>(m => m.Title == title);
        }

        /// <summary>Taps the item of the full-page menu on screen that shows the title: tile, button, springboard or row.</summary>
        public static void TapItem(string title)
        {
            string Shows(Element e) => (e.GetType().GetProperty("Item")?.GetValue(e) as MobileMenu)?.Title ?? (e as Label)?.Text;
            Tap(Find<View>(v => v.GestureRecognizers.Any() && OnScreen(v).Any(e => Shows(e) == title)));
        }

        /// <summary>A new user starts the program behind the licence check and picks the site; returns once its menu is on screen.</summary>
        /// <param name="portalSettings">The portal stand-in's settings, as for <see cref="StartPortal"/>.</param>
        public static App StartOn(string site = "Main Campus", params string[] portalSettings)
        {
            StartPortal(portalSettings);
            var app = Launch();
            PassLicenceCheck(app);
            TapRow<SitePropMenuDetail>(s => s.FriendlyName == site);
            DeviceScreen.WaitFor("[Screen] Menu");
            return app;
        }

        /// <summary>Fills in the LoginPage on screen and taps Login.</summary>
        public static void Login(string user, string password, bool remember = false)
        {
            var login = Find<Pages.LoginPage>();
            Run(() =>
            {
                login.FindByName<Entry>("UserNameEntry").Text = user;
                login.FindByName<Entry>("PasswordEntry").Text = password;
                login.FindByName<Xamarin.Forms.Switch>("RememberMe").IsToggled = remember;
            });
            Tap(login.FindByName<Button>("LoginButton"));
        }

        /// <summary>Signs in from the menu's Sign In row, answering the login messages, and waits for the page that follows.</summary>
        public static void SignIn(string user, string password, bool remember = false)
        {
            var seen = DeviceScreen.Lines.Count;
            Menu("Sign In");
            Login(user, password, remember);
            for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline; Thread.Sleep(50))
            {
                var lines = DeviceScreen.Lines.Skip(seen).ToList();
                seen += lines.Count;
                if (lines.Any(l => l.StartsWith("[Screen]") && !l.Contains("LoginPage")))
                    return;
                foreach (var line in lines.Where(l => l.StartsWith("[Alert] Login Message")))
                    DeviceScreen.Answer("Ok");
            }
            throw new TimeoutException("Signing in showed no page");
        }

        /// <summary>Waits until the condition holds; throws when it still does not after ten seconds.</summary>
        public static void Until(Func<bool> done)
        {
            Until(done, ok => ok);
        }

        /// <summary>Reads the value until it is done and returns it; throws when it still is not after ten seconds.</summary>
        public static T Until<T>(Func<T> value, Func<T, bool> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            var last = value();
            while (!done(last))
            {
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("Still " + last);
                Thread.Sleep(50);
                last = value();
            }
            return last;
        }
    }
}
