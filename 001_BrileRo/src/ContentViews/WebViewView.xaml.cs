/*
 * Content view that shows a web view for a URL, or an ErrorView when there is no internet access.
 * Tapping it pushes a full WebViewPage for that URL. LoadView attaches the tap handler and sets
 * the first source. The Url setter checks connectivity again and puts the web view control back as
 * content.
 */
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Renderers;
using BrileRo.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRo.ContentViews {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebViewView : ContentView {
		string _url;

		public string Url {
			set {
				_url = value;

				if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
					Content = new ErrorView(null, "Network Error", "No Network Connection.  Please connect and try again");
				} else {
					// Content is reassigned because an earlier offline check may have replaced the
					// web view with an ErrorView.
					Content = WebViewControl;
					WebViewControl.Source = _url;
				}
			}
		}

		public WebViewView() {
			InitializeComponent();
			// _url is unassigned here, so LoadView gets null. Setting Url later changes the
			// source, but not the URL that the tap handler captured.
			LoadView(_url);
		}

		public WebViewView(string targetUrl) {
			InitializeComponent();
			LoadView(targetUrl);
		}

		public void LoadView(string targetUrl) {
			var tapper = new TapGestureRecognizer();

			tapper.Tapped += (sender, e) => {
				var navPage = PageUtilities.GetPage<NavigationPage>(this);

				// With no enclosing NavigationPage, the tap does nothing.
				if (navPage == null)
					return;

				PageUtilities.PushPageNoBackAsync(navPage, new WebViewPage(targetUrl));
			};
			GestureRecognizers.Add(tapper);

			if (Connectivity.NetworkAccess != NetworkAccess.Internet) {
				Content = new ErrorView(null, "Network Error", "No Network Connection.  Please connect and try again");
			} else {
				WebViewControl.Source = targetUrl;
			}
		}
	}
}
