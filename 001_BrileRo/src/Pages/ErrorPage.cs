using System;
using Xamarin.Forms;
using BrileRo.Utilities;
using BrileRo.Helpers;

namespace BrileRo.Pages
{
    /// <summary>
    /// Styled error page.
    /// </summary>
    internal class ErrorPage : HeaderPage
    {
        /// <summary>
        /// Constructs the ErrorPage header page by calling the base (HeaderPage)
        /// constructor and adding labels for the error text and error code.
        /// </summary>
        /// <param name="errCode">Error code shown below the error text.</param>
        /// <param name="errTitle">Header title of the page; "Error" when empty.</param>
        /// <param name="errText">Body of the error message.</param>
        public ErrorPage(string errCode, string errTitle, string errText)
            : base()
        {
            // Only the top is padded, and the amount depends on the platform through
            // HelperUtilities.OnPlatform(20, 0).
            Padding = new Thickness(0, HelperUtilities.OnPlatform(20, 0), 0, 0);
            // Both a null title and an empty title fall back to the literal "Error".
            HeaderLabel = String.IsNullOrEmpty(errTitle) ? "Error" : errTitle;

            Label errorLabel = new Label
            {
                Text = errText,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Red,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            Label codeLabel = new Label
            {
                Text = String.Format(Globalization.TXT_ERROR_CODE_STRING, errCode),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };


            StackLayout layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 20,
                Spacing = 20,
                Children = { errorLabel, codeLabel },
            };

            HeaderPageContent = layout;
        }
    }
}
