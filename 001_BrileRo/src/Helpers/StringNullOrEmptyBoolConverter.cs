using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrileRo.Helpers
{
    /// <summary>
    /// Maps a string binding to visibility: true when the string has text, false when it is null
    /// or empty, so labels with no configured text are hidden.
    /// </summary>
    public class StringNullOrEmptyBoolConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
