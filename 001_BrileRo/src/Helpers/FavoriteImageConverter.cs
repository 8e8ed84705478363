using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrileRo.Helpers
{
    /// <summary>
    /// Maps a favourite flag to its image file: true gives "favorite.png" and false
    /// "notFavorite.png".
    /// </summary>
    public class FavoriteImageConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return (bool) value ? "favorite.png" : "notFavorite.png";
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return (string) value == "favorite.png";
        }
    }
}
