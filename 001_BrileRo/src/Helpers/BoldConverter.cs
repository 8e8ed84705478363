/*
 * Turns a bool into font attributes for Xamarin.Forms bindings, making text bold when the bound
 * flag is false, and turns a string back into a bool.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrileRo.Helpers
{
    public class BoldConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            FontAttributes returnFontAttributes;

            // The cast throws when the value is null or not a boolean; false gives Bold and true
            // gives None.
            if (!(bool) value)
            {
                returnFontAttributes = FontAttributes.Bold;
            }
            else
            {
                returnFontAttributes = FontAttributes.None;
            }

            return returnFontAttributes;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // The value must be a string; the result is false only when it is exactly "Bold", so
            // any other text, including "None", gives true.
            return (string) value != "Bold";
        }
    }
}
