using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrileRo.Helpers
{
    /// <summary>
    /// Maps a seen flag to the image files the notification list uses: true gives "seen.png" and
    /// false "notSeen.png".
    /// </summary>
    public class SeenImageConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return (bool) value ? "seen.png" : "notSeen.png";
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return (string) value == "seen.png";
        }
    }
}
