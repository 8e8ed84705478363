using BrileRo.Models;
using BrileRo.Utilities;
using Plugin.Iconize;
using Xamarin.Forms;

namespace BrileRo.Renderers
{
    /// <summary>
    /// A menu tile showing the item's Font Awesome icon. The Android FaIconTileRenderer draws the
    /// rounded tile, the label band (unless ImageOnly) and the count badge around the icon.
    /// </summary>
    public class FaIconTile : IconImage
    {
        public static readonly BindableProperty ItemProperty =
            BindableProperty.Create(nameof(Item), typeof(MobileMenu), typeof(FaIconTile), default(MobileMenu),
                propertyChanged: OnItemChanged);

        public static readonly BindableProperty ImageOnlyProperty =
            BindableProperty.Create(nameof(ImageOnly), typeof(bool), typeof(FaIconTile), false);

        /// <summary>
        /// The menu item the tile shows; setting it takes the icon name from ImageURL and the
        /// colour from ImageColor.
        /// </summary>
        public MobileMenu Item
        {
            get { return (MobileMenu)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// True when the tile shows the icon without the title and description.
        /// </summary>
        public bool ImageOnly
        {
            get { return (bool)GetValue(ImageOnlyProperty); }
            set { SetValue(ImageOnlyProperty, value); }
        }

        /// <summary>
        /// Icon names and colours are read the way the menu pages read them: "fa-x" style names
        /// are converted, and an unset colour gives the menu icon colour.
        /// </summary>
        private static void OnItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tile = (FaIconTile)bindable;
            var item = newValue as MobileMenu;
            if (item == null)
            {
                return;
            }

            if (!string.IsNullOrEmpty(item.ImageURL))
            {
                tile.Icon = HelperUtilities.ConvertFontAwesomeName(item.ImageURL);
            }
            tile.IconColor = HelperUtilities.GetColor(item.ImageColor, AppInfo.MenuIconColor);
        }
    }
}
