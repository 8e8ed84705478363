/*
 * Builds a content view that shows an error as a red title and a red message, with a smaller
 * error-code line when a code is given, stacked vertically with padding.
 */
using BrileRo.Helpers;
using BrileRo.Utilities;
using Xamarin.Forms;

namespace BrileRo.ContentViews
{
    public class ErrorView : ContentView
    {
        public ErrorView(string errCode, string errTitle, string errText)
        {
            // Only the top edge gets padding, taken from HelperUtilities.OnPlatform given 0 and
            // 20.
            this.Padding = new Thickness(0, HelperUtilities.OnPlatform<int>(0, 20), 0, 0);

            // A null or empty title falls back to the text "Error".
            var titleLabel = new Label
            {
                Text = string.IsNullOrEmpty(errTitle) ? "Error" : errTitle,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,

            };

            var messageLabel = new Label
            {
                Text = errText,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };

            // When errCode is null or empty, this blank label is kept, so the stack always holds
            // three children.
            Label errCodeLabel = new Label();
            if (string.IsNullOrEmpty(errCode) == false)
            {
                // The code goes into Globalization.TXT_ERROR_CODE_STRING through string.Format;
                // unlike the others, this label keeps the default color and expands vertically.
                errCodeLabel = new Label
                {
                    Text = string.Format(Globalization.TXT_ERROR_CODE_STRING, errCode),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                };
            }

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20),
                Spacing = 20,
                Children =
                {
                   titleLabel,
                   messageLabel,
                   errCodeLabel,
                }
            };
            this.Content = stackLayout;
        }
    }
}
