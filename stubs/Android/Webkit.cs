// Stand-in for Android.Webkit: a web view that loads pages over HTTP with the cookie manager's cookies
// and keeps the page text and its history (no rendering, no JavaScript engine, no page cache), its
// clients, and the cookie manager, which keeps "name=value" cookies per host and takes every cookie.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Webkit
{
    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public string UserAgentString { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>True when the client handled the URL itself, so the web view loads nothing.</summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    /// <summary>Loads pages on a worker and finishes them on the main looper: the client's OnPageFinished, then PageFinished.</summary>
    public class WebView : Android.Views.View
    {
        private readonly List<string> _history = new List<string>();
        private WebViewClient _client;
        private TaskCompletionSource<bool> _load;

        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Html { get; private set; }

        /// <summary>Completes when the latest load has finished.</summary>
        public Task Loading => _load?.Task ?? Task.CompletedTask;

        public event EventHandler<string> PageFinished;

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void LoadUrl(string url)
        {
            if (_client?.ShouldOverrideUrlLoading(this, url) == true)
                return;
            if (_history.LastOrDefault() != url)
                _history.Add(url);
            Load(url);
        }

        /// <summary>The person taps the link that reads this text on the page shown.</summary>
        public void TapLink(string text)
        {
            var link = Regex.Match(Html, "<a [^>]*href=\"([^\"]*)\"[^>]*>" + Regex.Escape(WebUtility.HtmlEncode(text)) + "</a>");
            LoadUrl(new System.Uri(new System.Uri(Url), WebUtility.HtmlDecode(link.Groups[1].Value)).ToString());
        }

        public bool CanGoBack() => _history.Count > 1;

        public void GoBack()
        {
            _history.RemoveAt(_history.Count - 1);
            Load(_history.Last());
        }

        public void OnPause()
        {
        }

        public void OnResume()
        {
        }

        public void PauseTimers()
        {
        }

        public void ResumeTimers()
        {
        }

        /// <summary>The script is printed; nothing runs it.</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback) => DeviceScreen.Print("[Script] " + script);

        public void ClearCache(bool includeDiskFiles)
        {
        }

        private void Load(string url)
        {
            var load = _load = new TaskCompletionSource<bool>();
            Task.Run(async () =>
            {
                string html;
                try
                {
                    using (var response = await WebRequests.Get(url))
                    {
                        if (response.Headers.TryGetValues("Set-Cookie", out var cookies))
                            foreach (var cookie in cookies)
                                CookieManager.Instance.SetCookie(url, cookie);
                        url = response.RequestMessage.RequestUri.AbsoluteUri;
                        html = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception e)
                {
                    html = e.Message;
                }
                Looper.MainLooper.Post(() =>
                {
                    // Only the latest load shows its page.
                    if (load == _load)
                    {
                        Url = url;
                        Html = html;
                        _client?.OnPageFinished(this, url);
                        PageFinished?.Invoke(this, url);
                    }
                    load.SetResult(true);
                });
            });
        }
    }

    public class CookieManager
    {
        private readonly Dictionary<string, Dictionary<string, string>> _hosts = new Dictionary<string, Dictionary<string, string>>();

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptCookie(bool accept)
        {
        }

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept)
        {
        }

        /// <summary>Sets a cookie ("name=value", its attributes left out) for a URL or host.</summary>
        public void SetCookie(string url, string value)
        {
            var (host, pair) = (HostOf(url), value.Split(';')[0].Split('=', 2));
            lock (_hosts)
            {
                if (!_hosts.TryGetValue(host, out var cookies))
                    _hosts[host] = cookies = new Dictionary<string, string>();
                cookies[pair[0].Trim()] = pair[1];
            }
        }

        /// <summary>The cookies for a URL or host as "a=1; b=2", or null when there are none.</summary>
        public string GetCookie(string url)
        {
            lock (_hosts)
                return _hosts.TryGetValue(HostOf(url), out var cookies) ? string.Join("; ", cookies.Select(c => c.Key + "=" + c.Value)) : null;
        }

        public void RemoveAllCookie()
        {
            lock (_hosts)
                _hosts.Clear();
        }

        private static string HostOf(string url) => url.Contains("://") ? new System.Uri(url).Host : url.TrimStart('.');
    }

    /// <summary>GET requests that carry the cookie manager's cookies. This device's network reaches only
    /// this machine, so any other host is not found.</summary>
    internal static class WebRequests
    {
        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseCookies = false });

        public static Task<HttpResponseMessage> Get(string url)
        {
            if (!new System.Uri(url).IsLoopback)
                return Task.FromException<HttpResponseMessage>(new HttpRequestException("Host not found: " + url));
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            var cookies = CookieManager.Instance.GetCookie(url);
            if (cookies != null)
                request.Headers.Add("Cookie", cookies);
            return Client.SendAsync(request);
        }
    }
}
