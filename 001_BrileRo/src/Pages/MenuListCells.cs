/*
 * Builds the Xamarin.Forms cells for the menu list and picks one cell type for each MobileMenu
 * row. The selector sends header, subheader and divider rows to fixed cells. It sends every other
 * row to either an icon-font cell or an image cell, and the image cell type is chosen once per
 * selector by its showImages flag. The item cells share ItemCell, whose constructor builds the row
 * through the overridable CreateNameLayout and whose bind handler resets the row and then reshapes
 * it for login and MainMenu items. Subclasses insert their icon at the row's start and add their
 * own bind steps after calling the base. The login bind also writes the row's Action, which the
 * menu page reads when the row is tapped.
 */
using System;
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Utilities;
using Xamarin.Forms;

namespace BrileRo.Pages
{
    /// <summary>
    /// OnSelectTemplate casts each item to MobileMenu without a check, so it must only be used with
    /// lists of MobileMenu items.
    /// </summary>
    public class MenuItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MenuItemCell;
        public DataTemplate HeaderCell = new DataTemplate(typeof(HeaderCell));
        public DataTemplate SubheaderCell = new DataTemplate(typeof(SubheaderCell));
        public DataTemplate RowDividerCell = new DataTemplate(typeof(RowDividerCell));
        public DataTemplate GroupDividerCell = new DataTemplate(typeof(GroupDividerCell));
        public DataTemplate TimeMenuItemCell = new DataTemplate(typeof(TimeMenuItemCell));
        public DataTemplate FontAwsomeMenuItemCell = new DataTemplate(typeof(FontAwsomeMenuItemCell));

        public MenuItemTemplateSelector(bool showImages)
        {
            // With showImages false, plain rows get NoImageMenuItemCell, which hides the image
            // except on MainMenu rows; icon-font rows are not affected by this flag.
            MenuItemCell = new DataTemplate(showImages ? typeof(MenuItemCell) : typeof(NoImageMenuItemCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var mobileMenu = (MobileMenu)item;

            switch (mobileMenu.ItemType)
            {
                case MenuItemType.Category:
                    return HeaderCell;
                case MenuItemType.SubCategory:
                    return SubheaderCell;
                case MenuItemType.RowDivider:
                    return RowDividerCell;
                case MenuItemType.GroupDivider:
                    return GroupDividerCell;
                default:
                    // Every item type without its own case, such as SubMenu or Login, lands here;
                    // the row's ImageType alone chooses between the icon-font cell and the image
                    // cell.
                    return mobileMenu.ImageType == MenuImageType.FontAwsome ? FontAwsomeMenuItemCell : MenuItemCell;
            }
        }
    }

    /// <summary>
    /// Category row: a full-width band showing the bound Title in the heading colors.
    /// </summary>
    public class HeaderCell : ViewCell
    {
        public HeaderCell()
        {
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = AppInfo.MainMenuHeadingText,
                FontSize = 14
            };

            nameLabel.SetBinding(Label.TextProperty, "Title");

            var viewLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = AppInfo.MainMenuHeading,
                Padding = new Thickness(8, 2, 0, 2),
                Children = { nameLabel }
            };

            // A fixed Height is set here, unlike the item cells, which size to their content under
            // the list's uneven rows.
            Height = HelperUtilities.OnPlatform(24, 26);

            View = viewLayout;
        }
    }

    /// <summary>
    /// Same structure as HeaderCell, with a smaller font and height and the subheading colors.
    /// </summary>
    public class SubheaderCell : ViewCell
    {
        public SubheaderCell()
        {
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = AppInfo.MainMenuSubheadingText,
                FontSize = 12
            };

            nameLabel.SetBinding(Label.TextProperty, "Title");

            var viewLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = AppInfo.MainMenuSubheading,
                Padding = new Thickness(8, 2, 0, 2),
                Children = { nameLabel }
            };

            Height = HelperUtilities.OnPlatform(20, 22);

            View = viewLayout;
        }
    }

    /// <summary>
    /// Divider row whose only child is a hidden label, so it has no visible content and binds
    /// nothing.
    /// </summary>
    class RowDividerCell : ViewCell
    {
        public RowDividerCell()
        {
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 12,
                IsVisible = false
            };

            var viewLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Children = { nameLabel }
            };

            View = viewLayout;
        }
    }

    /// <summary>
    /// Like RowDividerCell, but it keeps the layout's default spacing and the label's default font
    /// size.
    /// </summary>
    class GroupDividerCell : ViewCell
    {
        public GroupDividerCell()
        {
            var nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };

            var viewLayout = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { nameLabel }
            };

            View = viewLayout;
        }
    }

    /// <summary>
    /// Base for tappable rows, laid out left to right as an optional icon (added by subclasses at
    /// index 0), the title and description column, a bound count and a right carat.
    /// </summary>
    class ItemCell : ViewCell
    {
        /// <summary>
        /// Exposed so subclasses can insert their icon ahead of the name layout after this
        /// constructor has run.
        /// </summary>
        protected StackLayout _viewLayout;
        StackLayout _nameLayout;
        /// <summary>
        /// Set only by MenuItemCell; FontAwsomeMenuItemCell declares its own field of this name, so
        /// this one stays null there.
        /// </summary>
        internal Image _image;
        protected Label _nameLabel;
        protected Label _descriptionLabel;
        Image _carat;

        public ItemCell()
        {
            // Called from the constructor, so an override runs before the subclass constructor
            // body. Any override must assign _nameLabel and _descriptionLabel, which
            // OnBindingContextChanged uses on every bind.
            _nameLayout = CreateNameLayout();

            Label countLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // The count shows the item's sCount text only while ShowCount is true.
            countLabel.SetBinding(Label.TextProperty, "sCount");
            countLabel.SetBinding(Label.IsVisibleProperty, "ShowCount");

            // Hidden until the first bind, which shows it for every row except MainMenu ones.
            _carat = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("carat_r.png"),
                HeightRequest = 20,
                Aspect = Aspect.AspectFit,
                IsVisible = false
            };

            _viewLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(8, 4, 8, 4),
                Children = { _nameLayout, countLabel, _carat }
            };

            if (Device.RuntimePlatform == Device.iOS) {
                // Only on iOS does the row get a light gray background; other platforms keep the
                // default.
                _viewLayout.BackgroundColor = Color.FromHex("F3F3F3");
            }

            View = _viewLayout;
        }

        /// <summary>
        /// Default name column, with the title above a hidden description and no spacing between
        /// them; TimeMenuItemCell replaces it with a horizontal layout.
        /// </summary>
        protected virtual StackLayout CreateNameLayout()
        {
            _nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };

            _nameLabel.SetBinding(Label.TextProperty, "Title");

            _descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 14,
                IsVisible = false
            };

            _descriptionLabel.SetBinding(Label.TextProperty, "Description");

            var nameLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,                
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                Children = { _nameLabel, _descriptionLabel }
            };

            return nameLayout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = (MobileMenu)BindingContext;
            // Shown by default and hidden below for MainMenu rows. It has to be reset on every
            // bind so a reused cell does not keep a stale visibility, as do the bound texts, the
            // description's visibility and the padding set below.
            _carat.IsVisible = true;
            _nameLabel.SetBinding(Label.TextProperty, "Title");
            _descriptionLabel.SetBinding(Label.TextProperty, "Description");
            _descriptionLabel.IsVisible = false;
            _nameLayout.Padding = new Thickness(0);

            // Login rows get vertical padding first. The unauthenticated branch can cancel that
            // padding when a description is present, and the checks after this block settle the
            // final padding and description visibility.
            if (item.ItemType == MenuItemType.Login)
            {
                _nameLayout.Padding = new Thickness(0, HelperUtilities.OnPlatform(8, 3));

                if (!UserInfo.IsAuthenticated)
                {
                    // Action is written onto the shared model, and MenuListPage's tap handler
                    // reads it to choose between the normal login navigation and logging out.
                    item.Action = "login";

                    // At this point the description still holds the bound Description text.
                    // Example: a Description of "Sign in" gives padding 0 and a visible
                    // description, while an empty one leaves the padding at OnPlatform(8, 3).
                    if (!string.IsNullOrEmpty(_descriptionLabel.Text))
                    {
                        _nameLayout.Padding = new Thickness(0);
                    }
                }
                else
                {
                    // When the user is signed in, the title is overwritten with AlternateTitle and
                    // the description is cleared. This replaces the bindings until the next bind.
                    _nameLabel.Text = item.AlternateTitle;
                    item.Action = "logout";
                    _descriptionLabel.Text = null;
                }

            }

            // Applies to every row: a non-empty description is shown and the title sits flush,
            // while without one the title alone gets vertical padding. Example: a signed-in Login
            // row has had its description cleared, so it takes the else branch.
            if (!string.IsNullOrEmpty(_descriptionLabel.Text))
            {
                _descriptionLabel.IsVisible = true;
            }
            else
            {
                _nameLayout.Padding = new Thickness(0, HelperUtilities.OnPlatform(8, 3));
            }

            // Rows whose Controller is MainMenu never show the carat; MenuItemCell also gives them
            // a back icon and italic, colored text.
            if (item.Controller == "MainMenu") {
                _carat.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Row whose icon is an icon-font glyph named by ImageURL, not a picture.
    /// </summary>
    class FontAwsomeMenuItemCell : ItemCell
    {
        /// <summary>
        /// Hides the inherited Image field, so code that reads _image through an ItemCell reference
        /// sees null for this cell.
        /// </summary>
        internal Plugin.Iconize.IconImage _image;

        public FontAwsomeMenuItemCell()
        {
            _image = new Plugin.Iconize.IconImage
            {
                HorizontalOptions = LayoutOptions.Start
            };

            // The bind handler below assigns Icon explicitly on every bind, after converting the
            // name through ConvertFontAwesomeName.
            _image.SetBinding(Plugin.Iconize.IconImage.IconProperty, new Binding("ImageURL"));

            _image.WidthRequest = _image.HeightRequest = 20;
            // Inserted at index 0 so the icon sits before the name column that the base
            // constructor placed.
            _viewLayout.Children.Insert(0, _image);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = (MobileMenu)BindingContext;

            // ImageColor, when set, is parsed as a hex color; otherwise the app's menu icon color
            // is used, and this is reapplied on each bind.
            _image.IconColor = string.IsNullOrEmpty(item.ImageColor) ? AppInfo.MenuIconColor : Color.FromHex(item.ImageColor);

            // Signed-in Login rows switch to AlternateImageURL, matching the AlternateTitle switch
            // in the base handler.
            if (item.ItemType == MenuItemType.Login && UserInfo.IsAuthenticated)
            {
                _image.Icon = HelperUtilities.ConvertFontAwesomeName(item.AlternateImageURL);
            }
            else
            {
                _image.Icon = HelperUtilities.ConvertFontAwesomeName(item.ImageURL);
            }
        }
    }

    /// <summary>
    /// Row with a picture icon; its bind handler turns file names into cached web images and gives
    /// MainMenu rows back icons.
    /// </summary>
    class MenuItemCell : ItemCell
    {
        public MenuItemCell()
        {
            _image = new Image
            {
                HorizontalOptions = LayoutOptions.Start
            };

            _image.SetBinding(Image.SourceProperty, new Binding("ImageURL"));

            _image.WidthRequest = _image.HeightRequest = 20;
            _viewLayout.Children.Insert(0, _image);            
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = (MobileMenu)BindingContext;
            // The source, the italic text and the color are set again on every bind, since the
            // assignments below replace the binding and a reused cell would keep them.
            _image.SetBinding(Image.SourceProperty, new Binding("ImageURL"));
            _nameLabel.FontAttributes = FontAttributes.None;
            _nameLabel.TextColor = Color.Default;

            if (item.ItemType == MenuItemType.Login && UserInfo.IsAuthenticated)
            {
                // Assigning the string converts it to an ImageSource and replaces the binding that
                // was restored above, for this bind only.
                _image.Source = item.AlternateImageURL;
            }

            // Only file sources are rewritten, and names starting with fa- (in any case) are left
            // as they are. Example: a File of ~/img/news.png becomes a UriImageSource for that
            // path with the ~ replaced by AppInfo.URL_BASE.
            var source = _image?.Source as FileImageSource;
            if (source != null && !source.File.StartsWith("fa-", StringComparison.OrdinalIgnoreCase))
            {
                var path = source.File;
                if (!string.IsNullOrEmpty(path))
                {
                    // The web image is cached for five days, from a TimeSpan of 5 days, 0 hours, 0
                    // minutes and 0 seconds.
                    _image.Source = new UriImageSource
                    {
                        Uri = new Uri(path.Replace("~", AppInfo.URL_BASE)),
                        CachingEnabled = true,
                        CacheValidity = new TimeSpan(5, 0, 0, 0)
                    };
                }
            }            

            // Runs last, so a MainMenu row always ends with a back icon whatever the URL logic
            // produced: the home icon when MenuID is empty, the carat icon otherwise.
            if (item.Controller == "MainMenu")
            {
                if (string.IsNullOrEmpty(item.MenuID))
                {
                    _image.Source = AppInfo.MenuBackToHome;                    
                }
                else 
                {
                    _image.Source = AppInfo.MenuBackToCarat;
                }

                _nameLabel.FontAttributes = FontAttributes.Italic;
                _nameLabel.TextColor = AppInfo.MenuBackToColor;
            }
        }
    }

    /// <summary>
    /// Time row that places the title and the description side by side with a dash column between
    /// them; it inherits MenuItemCell's image and bind handling.
    /// </summary>
    class TimeMenuItemCell : MenuItemCell
    {
        StackLayout _titleLayout;
        Label _nameLabel2;
        Label _dashLabel;
        Label _descriptionLabel2;

        /// <summary>
        /// Returns a horizontal layout in place of the base vertical one, so the padding the base
        /// handler sets on _nameLayout now applies to this row of columns.
        /// </summary>
        protected override StackLayout CreateNameLayout()
        {
            _nameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16
            };

            _nameLabel.SetBinding(Label.TextProperty, "Title");

            _nameLabel2 = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16,
                IsVisible = false
            };

            _dashLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 16,
                IsVisible = false,
                Text = "-"
            };

            _titleLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,                
                Orientation = StackOrientation.Vertical,
                Children = { _nameLabel, _nameLabel2 }
            };

            // Assigned here because the base bind handler toggles this label's visibility and may
            // clear its text.
            _descriptionLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16,
                IsVisible = false
            };

            _descriptionLabel.SetBinding(Label.TextProperty, "Description");

            _descriptionLabel2 = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16,
                IsVisible = false
            };

            var descriptionLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                Children = { _descriptionLabel, _descriptionLabel2 }
            };            

            var nameLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,                
                Orientation = StackOrientation.Horizontal,                
                Spacing = 4,
                Children = { _titleLayout, _dashLabel, descriptionLayout }
            };

            return nameLayout;
        }
    }
    /// <summary>
    /// Image cell used when the menu's ShowImages is false; the icon column is kept only for
    /// MainMenu rows, which carry the back icon set by MenuItemCell.
    /// </summary>
    class NoImageMenuItemCell : MenuItemCell
    {
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var item = (MobileMenu)BindingContext;

            _image.IsVisible = item.Controller == "MainMenu";
        }
    }
}
