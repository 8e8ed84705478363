using BrileRo.Models;
using Xamarin.Forms;

namespace BrileRo.Renderers
{
    /// <summary>
    /// A menu tile with no image. The Android TextTileRenderer draws the tile, the item's title,
    /// description and count itself, so the label's own Text is left empty.
    /// </summary>
    public class TextTile : Label
    {
        public static readonly BindableProperty ItemProperty =
            BindableProperty.Create(nameof(Item), typeof(MobileMenu), typeof(TextTile), default(MobileMenu));

        /// <summary>
        /// The menu item the tile shows.
        /// </summary>
        public MobileMenu Item
        {
            get { return (MobileMenu)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }
    }
}
