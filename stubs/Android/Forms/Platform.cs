// Stand-in for Xamarin.Forms.Platform.Android's application activity and renderer base classes:
// renderers get their element, follow its property changes and draw their native control.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms.Internals;
using AActivity = Android.App.Activity;
using AColor = Android.Graphics.Color;
using ACanvas = Android.Graphics.Canvas;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : AActivity
    {
        private Application _application;
        private bool _paused;

        protected void LoadApplication(Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            Screen.Show(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_paused)
                _application?.SendStart();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _paused = true;
            _application?.SendSleep();
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (_paused)
                _application?.SendResume();
            _paused = false;
        }

        /// <summary>The page goes back when it can; otherwise the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (_application?.MainPage?.SendBackButtonPressed() ?? false)
                return;
            base.OnBackPressed();
        }
    }

    public static class Platform
    {
        /// <summary>The renderer made for a view on screen, or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => Screen.RendererOf(element);
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        public override void Draw(ACanvas canvas)
        {
            if (Control != null)
            {
                Control.Layout(0, 0, Width, Height);
                DrawChild(canvas, Control, 0);
            }
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new global::Android.Widget.TextView(Context));
            if (e.NewElement != null)
                Control.SetText(e.NewElement.Text ?? string.Empty, global::Android.Widget.TextView.BufferType.Normal);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName)
                Control.SetText(Element.Text ?? string.Empty, global::Android.Widget.TextView.BufferType.Normal);
        }
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        public ImageRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
                SetNativeControl(new global::Android.Widget.ImageView(Context));
        }
    }

    /// <summary>Loads the element's URL in the device's web view and follows its history.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement is IWebViewController oldController)
                oldController.GoBackRequested -= OnGoBackRequested;
            if (Control == null)
            {
                var webView = new AWebView(Context);
                webView.PageFinished += (sender, url) => ((IWebViewController)Element).CanGoBack = webView.CanGoBack();
                SetNativeControl(webView);
            }
            if (e.NewElement is IWebViewController controller)
                controller.GoBackRequested += OnGoBackRequested;
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Load();
        }

        private void Load()
        {
            if (Element?.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url))
                Control.LoadUrl(source.Url);
        }

        private void OnGoBackRequested(object sender, EventArgs e)
        {
            Control.GoBack();
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color color)
        {
            return new AColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
