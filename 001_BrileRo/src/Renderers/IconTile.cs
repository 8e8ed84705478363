using System;
using BrileRo.Models;
using Xamarin.Forms;

namespace BrileRo.Renderers
{
    /// <summary>
    /// A menu tile showing the item's icon from a URL. The Android IconTileRenderer draws the
    /// rounded tile, the label band (unless ImageOnly) and the count badge around the image.
    /// </summary>
    public class IconTile : Image
    {
        public static readonly BindableProperty ItemProperty =
            BindableProperty.Create(nameof(Item), typeof(MobileMenu), typeof(IconTile), default(MobileMenu),
                propertyChanged: OnItemChanged);

        public static readonly BindableProperty ImageOnlyProperty =
            BindableProperty.Create(nameof(ImageOnly), typeof(bool), typeof(IconTile), false);

        /// <summary>
        /// The menu item the tile shows; setting it loads the item's ImageURL as the source.
        /// </summary>
        public MobileMenu Item
        {
            get { return (MobileMenu)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        /// <summary>
        /// True when the tile shows the image without the title and description.
        /// </summary>
        public bool ImageOnly
        {
            get { return (bool)GetValue(ImageOnlyProperty); }
            set { SetValue(ImageOnlyProperty, value); }
        }

        /// <summary>
        /// A "~" in the URL stands for the portal's base address, as in the menu pages.
        /// </summary>
        private static void OnItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tile = (IconTile)bindable;
            var item = newValue as MobileMenu;
            if (string.IsNullOrEmpty(item?.ImageURL))
            {
                tile.Source = null;
                return;
            }

            tile.Source = new UriImageSource
            {
                Uri = new Uri(item.ImageURL.Replace("~", AppInfo.URL_BASE)),
                CachingEnabled = true,
                CacheValidity = new TimeSpan(5, 0, 0, 0)
            };
        }
    }
}
