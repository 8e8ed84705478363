// Stand-in for Android.Webkit: a web view that loads pages over HTTP with the cookie manager's
// cookies (no rendering, no JavaScript engine), keeps the page text, its back and forward history and
// a shared page cache; its clients; and the cookie manager, which keeps cookies per domain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Webkit
{
    public class WebSettings
    {
        public const string DefaultUserAgent =
            "Mozilla/5.0 (Linux; Android 10; BrileRo Device; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/83.0.4103.106 Mobile Safari/537.36";

        public bool JavaScriptEnabled { get; set; }
        public string UserAgentString { get; set; } = DefaultUserAgent;
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
    }

    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>True when the client handled the URL itself, so the web view loads nothing.</summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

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

    /// <summary>
    /// Loads pages on a worker and finishes them on the main looper, as Android does: the client's
    /// OnPageFinished, then PageFinished. Back and forward pages come from the shared page cache when
    /// it still holds them, otherwise from the network.
    /// </summary>
    public class WebView : Android.Views.View
    {
        private static readonly Dictionary<string, string> PageCache = new Dictionary<string, string>();

        private readonly List<string> _history = new List<string>();
        private int _index = -1;
        private int _generation;
        private TaskCompletionSource<bool> _loading;

        public WebView(Context context) : base(context)
        {
            _loading = new TaskCompletionSource<bool>();
            _loading.SetResult(true);
        }

        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient WebViewClient { get; private set; }
        public WebChromeClient WebChromeClient { get; private set; }

        /// <summary>The URL of the page shown (after any redirects).</summary>
        public string Url { get; private set; }

        /// <summary>The text of the page shown.</summary>
        public string Html { get; private set; }

        /// <summary>Completes when the latest load has finished (or was replaced by a newer one).</summary>
        public Task Loading => _loading.Task;

        public bool IsPaused { get; private set; }
        public static bool TimersPaused { get; private set; }

        /// <summary>Pages in the cache shared by every web view.</summary>
        public static int CachedPageCount
        {
            get { lock (PageCache) return PageCache.Count; }
        }

        /// <summary>Raised on the main looper after the client's OnPageFinished.</summary>
        public event EventHandler<string> PageFinished;

        public void SetWebViewClient(WebViewClient client)
        {
            WebViewClient = client;
        }

        public void SetWebChromeClient(WebChromeClient client)
        {
            WebChromeClient = client;
        }

        public void LoadUrl(string url)
        {
            if (url == null)
                return;
            // No JavaScript engine: a javascript: URL runs nothing and leaves the page as it is.
            if (url.TrimStart().StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                return;
            if (WebViewClient?.ShouldOverrideUrlLoading(this, url) ?? false)
                return;
            Navigate(url, useCache: false, historyIndex: null);
        }

        /// <summary>The person taps the link that reads this text on the page shown.</summary>
        public void TapLink(string text)
        {
            var link = System.Text.RegularExpressions.Regex.Match(Html ?? string.Empty, "<a [^>]*href=\"([^\"]*)\"[^>]*>" + System.Text.RegularExpressions.Regex.Escape(WebUtility.HtmlEncode(text)) + "</a>");
            if (!link.Success)
                throw new InvalidOperationException("No link on the page reads " + text);
            LoadUrl(new System.Uri(new System.Uri(Url), WebUtility.HtmlDecode(link.Groups[1].Value)).ToString());
        }

        public void Reload()
        {
            if (Url != null)
                Navigate(Url, useCache: false, historyIndex: _index);
        }

        public bool CanGoBack() => _index > 0;

        public bool CanGoForward() => _index >= 0 && _index < _history.Count - 1;

        public void GoBack()
        {
            if (CanGoBack())
                Navigate(_history[_index - 1], useCache: true, historyIndex: _index - 1);
        }

        public void GoForward()
        {
            if (CanGoForward())
                Navigate(_history[_index + 1], useCache: true, historyIndex: _index + 1);
        }

        public void OnPause()
        {
            IsPaused = true;
        }

        public void OnResume()
        {
            IsPaused = false;
        }

        public void PauseTimers()
        {
            TimersPaused = true;
        }

        public void ResumeTimers()
        {
            TimersPaused = false;
        }

        /// <summary>No JavaScript engine here: the script is printed, runs nothing and the result is "null".</summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            DeviceScreen.Print("[Script] " + script);
            if (resultCallback != null)
                MainThread.Post(() => resultCallback.OnReceiveValue(new JavaScriptValue("null")));
        }

        /// <summary>Empties the page cache that every web view shares.</summary>
        public void ClearCache(bool includeDiskFiles)
        {
            lock (PageCache)
                PageCache.Clear();
        }

        private void Navigate(string url, bool useCache, int? historyIndex)
        {
            var generation = ++_generation;
            var previous = _loading;
            var loading = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _loading = loading;
            previous.TrySetResult(false);

            var userAgent = Settings.UserAgentString;
            var acceptCookies = CookieManager.Instance.AcceptCookie();
            Task.Run(async () =>
            {
                var (finalUrl, html) = await FetchPage(url, useCache, userAgent, acceptCookies);
                MainThread.Post(() => Finish(generation, loading, historyIndex, finalUrl, html));
            });
        }

        private void Finish(int generation, TaskCompletionSource<bool> loading, int? historyIndex, string url, string html)
        {
            // A newer load replaced this one before it finished.
            if (generation != _generation)
            {
                loading.TrySetResult(false);
                return;
            }
            if (historyIndex.HasValue)
            {
                _index = historyIndex.Value;
                _history[_index] = url;
            }
            else
            {
                if (_index < _history.Count - 1)
                    _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                // A redirect or reload of the same address does not add a history entry.
                if (_index < 0 || _history[_index] != url)
                {
                    _history.Add(url);
                    _index++;
                }
            }
            Url = url;
            Html = html;
            try
            {
                WebViewClient?.OnPageFinished(this, url);
                PageFinished?.Invoke(this, url);
            }
            finally
            {
                loading.TrySetResult(true);
            }
        }

        private static async Task<(string url, string html)> FetchPage(string url, bool useCache, string userAgent, bool acceptCookies)
        {
            if (useCache)
            {
                lock (PageCache)
                {
                    if (PageCache.TryGetValue(url, out var cached))
                        return (url, cached);
                }
            }
            try
            {
                if (url.Equals("about:blank", StringComparison.OrdinalIgnoreCase))
                    return (url, string.Empty);
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    return (url, File.ReadAllText(new System.Uri(url).LocalPath));
                if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    return (url, ErrorPage(url, "net::ERR_UNKNOWN_URL_SCHEME"));

                var (response, finalUrl) = await WebRequests.GetAsync(url, userAgent, acceptCookies, acceptCookies);
                using (response)
                {
                    var html = await response.Content.ReadAsStringAsync();
                    lock (PageCache)
                        PageCache[finalUrl] = html;
                    return (finalUrl, html);
                }
            }
            catch (Exception e)
            {
                return (url, ErrorPage(url, e.Message));
            }
        }

        private static string ErrorPage(string url, string error)
        {
            return "<html><body><h2>Webpage not available</h2><p>The webpage at " + WebUtility.HtmlEncode(url) +
                   " could not be loaded because:</p><p>" + WebUtility.HtmlEncode(error) + "</p></body></html>";
        }
    }

    /// <summary>A JavaScript result handed to a value callback.</summary>
    internal sealed class JavaScriptValue : Java.Lang.Object
    {
        private readonly string _json;

        public JavaScriptValue(string json)
        {
            _json = json;
        }

        public override string ToString() => _json;
    }

    /// <summary>
    /// Cookies per domain, as "name=value" pairs. A cookie set for a URL or host belongs to that host
    /// (and is sent to any URL on it, whatever the port or path); one set for ".domain" or with a
    /// Domain attribute also belongs to its subdomains. Expired cookies (Max-Age or Expires in the
    /// past) remove the cookie of that name.
    /// </summary>
    public class CookieManager
    {
        private class StoredCookie
        {
            public string Domain;
            public bool HostOnly;
            public string Name;
            public string Value;
            public DateTimeOffset? Expires;
        }

        private readonly List<StoredCookie> _cookies = new List<StoredCookie>();
        private readonly HashSet<WebView> _thirdPartyAccepted = new HashSet<WebView>();
        private bool _accept = true;

        public static CookieManager Instance { get; } = new CookieManager();

        public void SetAcceptCookie(bool accept)
        {
            _accept = accept;
        }

        public bool AcceptCookie() => _accept;

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept)
        {
            lock (_thirdPartyAccepted)
            {
                if (accept)
                    _thirdPartyAccepted.Add(webview);
                else
                    _thirdPartyAccepted.Remove(webview);
            }
        }

        public bool AcceptThirdPartyCookies(WebView webview)
        {
            lock (_thirdPartyAccepted)
                return _thirdPartyAccepted.Contains(webview);
        }

        /// <summary>Sets a cookie ("name=value", optionally with attributes) for a URL, host or domain.</summary>
        public void SetCookie(string url, string value)
        {
            if (string.IsNullOrEmpty(url) || value == null)
                return;
            var host = HostOf(url, out var isDomain);
            if (string.IsNullOrEmpty(host))
                return;

            var parts = value.Split(';');
            var pair = parts[0].Split(new[] { '=' }, 2);
            var name = pair[0].Trim();
            var cookieValue = pair.Length > 1 ? pair[1].Trim() : string.Empty;
            if (name.Length == 0)
                return;

            var cookie = new StoredCookie { Domain = host, HostOnly = !isDomain, Name = name, Value = cookieValue };
            var expired = false;
            foreach (var attribute in parts.Skip(1))
            {
                var kv = attribute.Split(new[] { '=' }, 2);
                var key = kv[0].Trim().ToLowerInvariant();
                var attributeValue = kv.Length > 1 ? kv[1].Trim() : string.Empty;
                if (key == "domain" && attributeValue.Length > 0)
                {
                    var domain = attributeValue.TrimStart('.').ToLowerInvariant();
                    // A site may only set cookies for itself or a parent domain.
                    if (domain != host && !host.EndsWith("." + domain, StringComparison.Ordinal))
                        return;
                    cookie.Domain = domain;
                    cookie.HostOnly = false;
                }
                else if (key == "max-age" && long.TryParse(attributeValue, out var seconds))
                {
                    if (seconds <= 0)
                        expired = true;
                    else
                        cookie.Expires = DateTimeOffset.UtcNow.AddSeconds(seconds);
                }
                else if (key == "expires" && !cookie.Expires.HasValue && DateTimeOffset.TryParse(attributeValue.Replace("-", " "), out var expires))
                {
                    if (expires <= DateTimeOffset.UtcNow)
                        expired = true;
                    else
                        cookie.Expires = expires;
                }
            }

            lock (_cookies)
            {
                var index = _cookies.FindIndex(c => c.Domain == cookie.Domain && c.Name == cookie.Name);
                if (expired)
                {
                    if (index >= 0)
                        _cookies.RemoveAt(index);
                }
                else if (index >= 0)
                {
                    _cookies[index] = cookie;
                }
                else
                {
                    _cookies.Add(cookie);
                }
            }
        }

        /// <summary>The cookies for a URL or host as "a=1; b=2", or null when there are none.</summary>
        public string GetCookie(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;
            var host = HostOf(url, out _);
            var now = DateTimeOffset.UtcNow;
            lock (_cookies)
            {
                _cookies.RemoveAll(c => c.Expires.HasValue && c.Expires.Value <= now);
                var matching = _cookies
                    .Where(c => c.Domain == host || (!c.HostOnly && host.EndsWith("." + c.Domain, StringComparison.Ordinal)))
                    .Select(c => c.Name + "=" + c.Value)
                    .ToList();
                return matching.Count == 0 ? null : string.Join("; ", matching);
            }
        }

        public bool HasCookies()
        {
            lock (_cookies)
                return _cookies.Count > 0;
        }

        public void RemoveAllCookie()
        {
            lock (_cookies)
                _cookies.Clear();
        }

        /// <summary>
        /// The host of "http://host:port/path", "host:port", "host" or ".domain" (a domain, which also
        /// covers its subdomains), in lower case.
        /// </summary>
        private static string HostOf(string url, out bool isDomain)
        {
            var text = url.Trim();
            var scheme = text.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
                text = text.Substring(scheme + 3);
            var end = text.IndexOfAny(new[] { '/', '?', '#' });
            if (end >= 0)
                text = text.Substring(0, end);
            var at = text.LastIndexOf('@');
            if (at >= 0)
                text = text.Substring(at + 1);
            if (text.StartsWith("[", StringComparison.Ordinal))
            {
                var close = text.IndexOf(']');
                text = close > 0 ? text.Substring(0, close + 1) : text;
            }
            else
            {
                var colon = text.IndexOf(':');
                if (colon >= 0)
                    text = text.Substring(0, colon);
            }
            isDomain = text.StartsWith(".", StringComparison.Ordinal);
            return text.TrimStart('.').ToLowerInvariant();
        }
    }

    /// <summary>GET requests that carry the cookie manager's cookies and follow redirects.</summary>
    internal static class WebRequests
    {
        private static readonly HttpClient Client = new HttpClient(new SocketsHttpHandler
        {
            UseCookies = false,
            AllowAutoRedirect = false,
            AutomaticDecompression = DecompressionMethods.All
        });

        /// <summary>
        /// Sends the cookies for each address (when sendCookies), keeps the Set-Cookie answers in the
        /// cookie manager (when storeCookies), and follows up to 20 redirects. Returns the last answer
        /// and its address.
        /// </summary>
        public static async Task<(HttpResponseMessage response, string url)> GetAsync(string url, string userAgent, bool sendCookies, bool storeCookies)
        {
            for (var redirects = 0; redirects <= 20; redirects++)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, url);
                if (!string.IsNullOrEmpty(userAgent))
                    request.Headers.TryAddWithoutValidation("User-Agent", userAgent);
                var cookies = sendCookies ? CookieManager.Instance.GetCookie(url) : null;
                if (cookies != null)
                    request.Headers.TryAddWithoutValidation("Cookie", cookies);

                var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                if (storeCookies && response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                {
                    foreach (var setCookie in setCookies)
                        CookieManager.Instance.SetCookie(url, setCookie);
                }

                var status = (int)response.StatusCode;
                if ((status == 301 || status == 302 || status == 303 || status == 307 || status == 308) && response.Headers.Location != null)
                {
                    url = new System.Uri(new System.Uri(url), response.Headers.Location).ToString();
                    response.Dispose();
                    continue;
                }
                return (response, url);
            }
            throw new HttpRequestException("net::ERR_TOO_MANY_REDIRECTS");
        }
    }

    /// <summary>Runs work on the main looper, or at once when no looper runs (a test without the launcher).</summary>
    internal static class MainThread
    {
        public static void Post(Action action)
        {
            if (Looper.MainLooper.Thread == null)
                action();
            else
                Looper.MainLooper.Post(action);
        }
    }
}
