// Stand-in for the Android platform's screen: the pages on screen are laid out to the fixed screen
// size, get Appearing and Disappearing, and get the app's exported renderers created and drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AGraphics = Android.Graphics;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    internal static class Screen
    {
        private static Application _application;
        private static Context _context;
        private static List<Page> _visible = new List<Page>();
        private static string _lastLine;
        private static bool _scheduled;
        private static readonly HashSet<Element> Watched = new HashSet<Element>();
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> Renderers =
            new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();

        public static IVisualElementRenderer RendererOf(VisualElement element) =>
            Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        public static void Show(Context context, Application application)
        {
            _context = context;
            _application = application;
            _lastLine = null;
            application.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) Schedule(); };
            application.ModalPushed += (sender, e) => Schedule();
            application.ModalPopped += (sender, e) => Schedule();
            Schedule();
        }

        private static void Schedule()
        {
            if (_scheduled)
                return;
            _scheduled = true;
            Looper.MainLooper.Post(Update);
        }

        private static void Update()
        {
            _scheduled = false;
            var now = new List<Page>();
            Collect(_application?.MainPage, now);
            foreach (var modal in _application?.MainPage?.Navigation.ModalStack ?? Enumerable.Empty<Page>())
                Collect(modal, now);

            foreach (var page in _visible.Except(now))
            {
                page.DescendantAdded -= OnDescendantAdded;
                page.SendDisappearing();
            }
            foreach (var page in now.Except(_visible))
            {
                ((IVisualElementController)page).IsPlatformEnabled = true;
                page.Layout(new Rectangle(0, 0, Forms.ScreenWidth, Forms.ScreenHeight));
                page.SendAppearing();
                Render(page);
                page.DescendantAdded += OnDescendantAdded;
            }
            _visible = now;

            var line = "[Screen] " + string.Join(" | ", now.Where(p => !(p is IPageContainer<Page>) && !(p is MasterDetailPage)).Select(Describe));
            if (line != _lastLine)
                global::Android.DeviceScreen.Print(_lastLine = line);
        }

        private static string Describe(Page page)
        {
            var header = page.GetType().GetProperty("HeaderLabel")?.GetValue(page) as string;
            var title = string.IsNullOrEmpty(header) ? page.Title : header;
            return string.IsNullOrEmpty(title) ? page.GetType().Name : $"{page.GetType().Name} \"{title}\"";
        }

        private static void Collect(Page page, List<Page> pages)
        {
            if (page == null)
                return;
            pages.Add(page);
            if (Watched.Add(page))
                page.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Master"
                        || e.PropertyName == "HeaderLabel" || e.PropertyName == nameof(Page.Title))
                        Schedule();
                };
            switch (page)
            {
                case MasterDetailPage masterDetail:
                    Collect(masterDetail.Master, pages);
                    Collect(masterDetail.Detail, pages);
                    break;
                case IPageContainer<Page> container:
                    Collect(container.CurrentPage, pages);
                    break;
            }
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            var element = e.Element;
            Looper.MainLooper.Post(() => Render(element));
        }

        /// <summary>Puts each view on the platform, and creates and draws the renderer the app exports
        /// for each view that has one.</summary>
        private static void Render(Element element)
        {
            if (element is VisualElement visual && !Renderers.TryGetValue(visual, out _))
            {
                ((IVisualElementController)visual).IsPlatformEnabled = true;
                var handlerType = Registrar.Registered.GetHandlerType(visual.GetType());
                if (handlerType != null && typeof(IVisualElementRenderer).IsAssignableFrom(handlerType))
                {
                    try
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(handlerType, _context);
                        Renderers.Add(visual, renderer);
                        renderer.SetElement(visual);
                        var view = (AView)renderer;
                        view.Layout(0, 0, (int)(Math.Max(visual.Width, 1) * Forms.Density), (int)(Math.Max(visual.Height, 1) * Forms.Density));
                        view.Draw(new AGraphics.Canvas());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[Renderer] {handlerType.Name}: {ex}");
                    }
                }
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                if (!(child is Page))
                    Render(child);
            }
        }
    }
}
