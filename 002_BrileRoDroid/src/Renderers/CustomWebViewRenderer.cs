/*
 * Adapts the Xamarin.Forms web view on Android. The first OnElementChanged subscribes to pause and
 * resume messages from MainActivity. The control then gets a chrome client, a custom web view
 * client, JavaScript, user-agent markers and cookie settings, and is resumed. Bind hands the
 * shared element a delegate that runs script on the native control. ControlPlayback is the one
 * path for pausing and resuming; the message handler, setup and Dispose all use it, and Dispose
 * pauses and unsubscribes while an element is still attached.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using BrileRo.Models;
using BrileRo.Droid.Activities;
using BrileRo.Renderers;
using BrileRo.Droid.Renderers;
using BrileRo.Droid.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.OS;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace BrileRo.Droid.Renderers
{
	class CustomWebViewRenderer : WebViewRenderer
	{
		/// <summary>
		/// Message name heard from MainActivity senders; the int payload is an Enums.WebViewState
		/// value passed on to ControlPlayback.
		/// </summary>
		internal const string ControlWebViewStateSignalName = "Xamarin.ControlWebViewState";

		public CustomWebViewRenderer(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
		{
			// Control is null until the base call below creates it, so the subscription is made on
			// the first call and not on later element changes.
			if (Control == null)
			{
				MessagingCenter.Subscribe<MainActivity, int>(this, ControlWebViewStateSignalName, (sender, playbackType) =>
				{
					ControlPlayback(playbackType);
				}, null);
			}

			base.OnElementChanged(e);

			var webView = Control;

			webView.SetWebChromeClient(new WebChromeClient());
			webView.SetWebViewClient(new CustomWebViewClient());
			webView.Settings.JavaScriptEnabled = true;

			// Below API 19 the app marker is added to the user agent; later versions rely on other
			// means. The markers go on with the first element only, so a control reused for another
			// element does not get them twice.
			if ((int)Build.VERSION.SdkInt < 19 && e.OldElement == null)
			{
				webView.Settings.UserAgentString += AppInfo.UserAgent;
			}

			if (App.Navigation != null && e.OldElement == null)
			{
				// A flyout menu marks any page deeper than the root, while a full-page menu also
				// counts its menu page and needs more than two. Example: a stack of 2 gets
				// UAShowBack under FlyOut but not under FullPage.
				if ((AppInfo.SiteProperties.AppMenuType == AppMenuType.FlyOut && App.Navigation.NavigationStack.Count > 1) ||
					(AppInfo.SiteProperties.AppMenuType == AppMenuType.FullPage && App.Navigation.NavigationStack.Count > 2))
				{
					webView.Settings.UserAgentString += AppInfo.UAShowBack;
				}
			}

			var cookieManager = CookieManager.Instance;
			cookieManager.SetAcceptCookie(true);
			// SetAcceptThirdPartyCookies exists only from API 21, so older versions get no
			// per-view setting.
			if ((int)Build.VERSION.SdkInt >= 21)
			{
				cookieManager.SetAcceptThirdPartyCookies(webView, true);
			}

			// Android's PauseTimers acts on every WebView in the process, so resuming here also
			// undoes a pause left by another renderer's Dispose.
			ControlPlayback((int)Enums.WebViewState.onResume);

			Bind();
		}

		protected override void Dispose(bool disposing)
		{
			if (Element != null)
			{
				//Pause your service/logic
				ControlPlayback((int)Enums.WebViewState.onPause);
				//Unsubscribe from the previous messages
				MessagingCenter.Unsubscribe<MainActivity, int>(this, ControlWebViewStateSignalName);
			}

			//Call base logic
			base.Dispose(disposing);
		}

		/// <summary>
		/// With no element or no control the call does nothing. Values other than onPause and
		/// onResume throw NotSupportedException.
		/// </summary>
		void ControlPlayback(int playbackType)
		{
			if (Element == null || Control == null)
			{
				return;
			}

			switch (playbackType)
			{
				case (int)Enums.WebViewState.onPause:
					Control.OnPause();
					Control.PauseTimers();
					break;
				case (int)Enums.WebViewState.onResume:
					Control.OnResume();
					Control.ResumeTimers();
					break;
				default:
					throw new NotSupportedException();
			}
		}

		void Bind()
		{
			((CustomWebView)Element).RunJavascript = OnRunJavascript;
		}

		/// <summary>
		/// From API 19 the script runs through EvaluateJavascript, and e.Result is set to "1" at
		/// once rather than from the callback. Below 19 the script is loaded as a javascript: URL
		/// and e.Result is left unchanged.
		/// </summary>
		public void OnRunJavascript(object sender, JavascriptEventArgs e)
		{
			if (Control != null)
			{
				if ((int)Build.VERSION.SdkInt >= 19)
				{
					JavascriptResult jsResult = new JavascriptResult();
					Control.EvaluateJavascript(string.Format("javascript: {0}", e.Script), jsResult);
					e.Result = "1";
				}
				else
				{
					Control.LoadUrl(string.Format("javascript: {0}", e.Script));
				}
			}
		}
		/// <summary>
		/// Each property change applies the zoom settings again: pinch zoom is on and the on-screen
		/// zoom buttons are hidden.
		/// </summary>
		protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (Control != null)
			{
				Control.Settings.BuiltInZoomControls = true;
				Control.Settings.DisplayZoomControls = false;
			}
		}
	}

	/// <summary>
	/// Callback for EvaluateJavascript; it stores the value's string form, or null for a null
	/// value, and then sets Complete.
	/// </summary>
	public class JavascriptResult : Java.Lang.Object, IValueCallback
	{
		public string Result;
		public bool Complete;

		public void OnReceiveValue(Java.Lang.Object value)
		{
			Result = value?.ToString();
			Complete = true;
		}
	}
}
