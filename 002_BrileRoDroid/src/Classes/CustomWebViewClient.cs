using Android.Webkit;
using BrileRo.Interfaces;
using Xamarin.Forms;
using WebView = Android.Webkit.WebView;

namespace BrileRo.Droid.Classes
{
    public class CustomWebViewClient : WebViewClient
    {
        /// <summary>
        /// Portal files ("/icsfs/" links) are downloaded and opened instead of shown in the page.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if (!url.Contains("/icsfs/"))
                return false;

            DependencyService.Get<IPlatform>().DownloadFile(url);
            return true;
        }

        /// <summary>
        /// A page can sign the user in or out, so its cookies are handed back to the app's requests.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            DependencyService.Get<IPlatform>().GetCookiesFromWebview();
        }
    }
}
