/*
 * Shows a label's text as Android HTML with links that respond to taps. This happens on first
 * render and whenever the Text property changes. ImageGetter fetches image sources in the
 * background and returns nothing for them at first. SetHtmlText polls until no fetch is pending,
 * then parses again so the cached drawables are used. The getter is created once per renderer, so
 * its cache spans every text the label shows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Java.Net;
using BrileRo.Renderers;
using BrileRo.Droid.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(HtmlLabel), typeof(HtmlLabelRenderer))]
namespace BrileRo.Droid.Renderers
{
	/// <summary>
	/// Html label renderer.
	/// </summary>
	public class HtmlLabelRenderer : LabelRenderer
	{
		ImageGetter imageGetter;

		public HtmlLabelRenderer(Context context)
			: base(context)
		{
			imageGetter = new ImageGetter();
		}

		protected override async void OnElementChanged(
				ElementChangedEventArgs<Xamarin.Forms.Label> e)
		{
			base.OnElementChanged(e);

			var htmlLabel = (HtmlLabel)Element;
			// A null element or null text leaves whatever the base renderer set.
			if (htmlLabel?.Text == null)
			{
				return;
			}

			await SetHtmlText(htmlLabel.Text);
		}

		protected override async void OnElementPropertyChanged(object sender,
				PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// The property name is matched case-insensitively, and a null text is passed on as
			// empty.
			if (string.Equals(e.PropertyName, "Text",
					StringComparison.CurrentCultureIgnoreCase))
			{
				await SetHtmlText(((HtmlLabel)sender).Text ?? string.Empty);
			}
		}

		private async Task SetHtmlText(string text)
		{
		    Android.Text.ISpanned htmlText;
            bool hasImages = true;
			// From API 24 the overload with OptionUseCssColors is used, so CSS color styles take
			// effect; older versions have only the plain overload.
			if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
			{
				htmlText = Android.Text.Html.FromHtml(text, Android.Text.FromHtmlOptions.OptionUseCssColors, imageGetter, null);
			}
			else
			{
				htmlText = Android.Text.Html.FromHtml(text, imageGetter, null);
			}

			// The first parse queued downloads for images not yet cached. The loop waits in 10 ms
			// steps without blocking the UI thread until no download in this getter is pending,
			// including ones started for other texts.
			if (imageGetter.ImagesDownloading)
			{
				while (hasImages)
				{
					await Task.Delay(10);
					hasImages = imageGetter.ImagesDownloading;
				}

				// A page closed during the wait has taken the control with it.
				if (Control == null)
				{
					return;
				}

				// The second parse finds the images in the cache, or null for sources that failed,
				// and starts no new fetch for them.
				if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
				{
					htmlText = Android.Text.Html.FromHtml(text, Android.Text.FromHtmlOptions.OptionUseCssColors, imageGetter, null);
				}
				else
				{
					htmlText = Android.Text.Html.FromHtml(text, imageGetter, null);
				}
			}

			Control.SetText(htmlText, TextView.BufferType.Spannable);
			// LinkMovementMethod makes links in the spans respond to taps.
			Control.MovementMethod = LinkMovementMethod.Instance;
		}

		private class ImageGetter : Java.Lang.Object, Android.Text.Html.IImageGetter
		{
			// Synchronized, since downloads running at the same time change both.
			Hashtable imageCache = Hashtable.Synchronized(new Hashtable());
			ArrayList imagesDownloading = ArrayList.Synchronized(new ArrayList());

			public bool ImagesDownloading 
			{
				get
				{
					return imagesDownloading.Count > 0;
				}
			}

			/// <summary>
			/// Returns the cached drawable, or null while a source is unknown or still downloading.
			/// A source already pending is not fetched a second time.
			/// </summary>
			public Drawable GetDrawable(string source)
			{
				if (!imageCache.ContainsKey(source))
				{
					if (!imagesDownloading.Contains(source))
					{
						// Marked before the task starts, so the renderer's check right after this
						// parse sees the download.
						imagesDownloading.Add(source);
						Task.Factory.StartNew(() =>
						{
							try
							{
								var url = new URL(source);
								Drawable drawable;
								using (var stream = url.OpenStream())
								{
									drawable = Drawable.CreateFromStream(stream, null);
								}
								var bitmap = ((BitmapDrawable)drawable).Bitmap;
								// Html image spans take their size from the drawable's bounds, so
								// the bounds are set to the bitmap's pixel size.
								drawable.SetBounds(0, 0, bitmap.Width, bitmap.Height);
								// The drawable is cached before the source leaves the pending
								// list, so a poller that sees no pending downloads finds it.
								imageCache.Add(source, drawable);
								imagesDownloading.Remove(source);
							}
							catch (Exception)
							{
								imagesDownloading.Remove(source);
								// A null entry keeps a failed source from being fetched again, and
								// the image is left out of the text.
								imageCache.Add(source, null);
							}
						});
					}
				}
				else
				{
					return (Drawable)imageCache[source];
				}
				return null;
			}
		}
	}
}
