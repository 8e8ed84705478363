/*
 * The constructor builds the whole page once: a header row above a body grid that stacks the
 * content, a dimming overlay and the slide-in menu, all handed to BusyPageContent. Subclasses then
 * fill HeaderPageContent, which is wrapped in a ScrollView when the parms ask for scrolling.
 * OnAppearing shows the back arrow only when there is a page to return to, and the kabob icon and
 * the overlay toggle the same menu.
 */
using System;
using BrileRo.Classes;
using Xamarin.Forms;

namespace BrileRo.Pages
{
    /// <summary>
    /// A busy page with a header bar (back arrow, title and, when asked for, a kabob icon that
    /// slides a menu in from the right) above its content.
    /// </summary>
    public class HeaderPage : BusyPage
    {
        /// <summary>
        /// Bindable, so the header label follows it even when it is set after construction, as
        /// MapPage does.
        /// </summary>
        public static readonly BindableProperty HeaderLabelProperty =
            BindableProperty.Create(nameof(HeaderLabel), typeof(string), typeof(HeaderPage), string.Empty);

        public string HeaderLabel
        {
            get => (string)GetValue(HeaderLabelProperty);
            set => SetValue(HeaderLabelProperty, value);
        }

        /// <summary>
        /// Both HeaderPageContent accessors read it, so it decides for the page's lifetime whether
        /// content sits inside a ScrollView.
        /// </summary>
        private readonly bool _scrollEnabled;
        private readonly ContentView _contentView = new ContentView { VerticalOptions = LayoutOptions.FillAndExpand };
        private readonly ContentView _kabobMenuView = new ContentView();
        private Image _backArrow;

        protected StackLayout MenuLayout { get; private set; }
        protected BoxView Overlay { get; private set; }

        public View HeaderPageContent
        {
            // With scrolling on, the setter always stores a ScrollView, so the cast holds; before
            // any content is set, ?. gives null.
            get => _scrollEnabled ? ((ScrollView)_contentView.Content)?.Content : _contentView.Content;
            set
            {
                if (_scrollEnabled)
                    _contentView.Content = new ScrollView { Content = value };
                else
                    _contentView.Content = value;
            }
        }

        public View KabobMenuContent
        {
            get => _kabobMenuView.Content;
            set => _kabobMenuView.Content = value;
        }

        public HeaderPage() : this(new HeaderPageParms())
        {
        }

        public HeaderPage(HeaderPageParms pageParms) : base(pageParms)
        {
            // Stored first, because derived constructors set HeaderPageContent only after this
            // constructor returns, and the setter reads this flag.
            _scrollEnabled = pageParms.ScrollEnabled;
            BackgroundColor = AppInfo.PageBackground;

            _backArrow = new Image { Source = "back.png", HeightRequest = 25, Margin = new Thickness(10, 0), HorizontalOptions = LayoutOptions.Start };
            var backTap = new TapGestureRecognizer();
            backTap.Tapped += OnBackTapped;
            _backArrow.GestureRecognizers.Add(backTap);

            var headerText = new Label
            {
                TextColor = AppInfo.HeaderText,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            headerText.SetBinding(Label.TextProperty, new Binding(nameof(HeaderLabel), source: this));

            // Both side columns are a fixed 45 wide, so the title stays centred whether or not the
            // kabob fills the right one.
            var header = new Grid { BackgroundColor = AppInfo.HeaderBackground, Padding = new Thickness(0, 10), ColumnSpacing = 0 };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45) });
            header.Children.Add(_backArrow, 0, 0);
            header.Children.Add(headerText, 1, 0);

            if (pageParms.ShowKabobIcon)
            {
                var kabob = new Image { Source = "kabob.png", HeightRequest = 25, Margin = new Thickness(10, 0), HorizontalOptions = LayoutOptions.End };
                var kabobTap = new TapGestureRecognizer();
                kabobTap.Tapped += (sender, e) => KabobTappedCallback(sender);
                kabob.GestureRecognizers.Add(kabobTap);
                header.Children.Add(kabob, 2, 0);
            }

            // Black at a quarter opacity, hidden until the menu opens.
            Overlay = new BoxView { BackgroundColor = new Color(0, 0, 0, 0.25), IsVisible = false };
            var overlayTap = new TapGestureRecognizer();
            // Shares the kabob's toggle, so tapping the dimmed area while the menu is open slides
            // it out again.
            overlayTap.Tapped += (sender, e) => KabobTappedCallback(sender);
            Overlay.GestureRecognizers.Add(overlayTap);

            // Fixed at 280 wide and pinned to the right edge; hidden until the first toggle.
            MenuLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 280,
                IsVisible = false,
                Children = { _kabobMenuView }
            };

            // All three share cell 0,0, and children added later draw on top: content, then
            // overlay, then menu.
            var body = new Grid { RowSpacing = 0 };
            body.Children.Add(_contentView, 0, 0);
            body.Children.Add(Overlay, 0, 0);
            body.Children.Add(MenuLayout, 0, 0);

            var layout = new Grid { RowSpacing = 0 };
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            // Added to row 1 before the body, so the body draws over the background image.
            if (pageParms.Background == ViewBackground.Image)
            {
                var background = new Image { Source = AppInfo.Background, Aspect = Aspect.AspectFill };
                layout.Children.Add(background, 0, 1);
            }
            layout.Children.Add(header, 0, 0);
            layout.Children.Add(body, 0, 1);

            BusyPageContent = layout;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var stack = Navigation.NavigationStack;
            // Visible only when a page lies below this one: a stack of [root, this] has Count 2
            // with this not at index 0, while a lone [this] hides the arrow.
            _backArrow.IsVisible = stack.Count > 1 && stack[0] != this;
        }

        /// <summary>
        /// Tells the pages listening for "BackTapped" which page is being left, then goes back.
        /// </summary>
        private async void OnBackTapped(object sender, EventArgs e)
        {
            // Sent before the pop, with the page's runtime type name, so listeners hear which page
            // is leaving while it is still on the stack.
            MessagingCenter.Send(new MsgCenterMessage(), "BackTapped", GetType().ToString());
            if (Navigation.NavigationStack.Count > 1)
                await Navigation.PopAsync();
        }

        /// <summary>
        /// Slides the kabob menu in from the right over a dimmed page, or out again.
        /// </summary>
        protected virtual async void KabobTappedCallback(object sender)
        {
            if (!MenuLayout.IsVisible)
            {
                // Placed one page width to the right before it is shown, so it slides in to 0 over
                // 250 ms.
                MenuLayout.TranslationX = Width;
                Overlay.IsVisible = MenuLayout.IsVisible = true;
                await MenuLayout.TranslateTo(0, 0, 250);
            }
            else
            {
                // Slides out first and hides afterwards; hiding first would make the menu vanish
                // without the slide.
                await MenuLayout.TranslateTo(Width, 0, 250);
                Overlay.IsVisible = MenuLayout.IsVisible = false;
            }
        }
    }
}
