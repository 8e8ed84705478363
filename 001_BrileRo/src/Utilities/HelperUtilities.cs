/*
 * Static helpers for the Xamarin.Forms app: walking an element's Parent chain to a page or the
 * App, turning keypad letters into digits, stripping HTML tags, wrapping HTML for a WebView,
 * parsing color strings and rewriting Font Awesome names. Messages go through DisplayToast, which
 * tries the platform toast service and falls back to a modal alert while reporting the exception
 * through APIUtilities.PostError. DownloadFile fetches bytes through HttpUtilities, takes a file
 * name and extension from the URL and passes them to the platform service to save and open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BrileRo.Interfaces;
using BrileRo.Pages;
using Plugin.Toasts;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrileRo.Utilities
{
    public static class HelperUtilities
    {
        /// <summary>
        /// Only ancestors are checked, starting at element.Parent, and the match is on the exact
        /// App type. If the chain ends before an App is found, the loop exits with parent null and
        /// the method returns null.
        /// </summary>
        public static App GetApp(Element element)
        {
            var parent = element.Parent;
            while (parent != null && parent.GetType() != typeof(App))
                parent = parent.Parent;

            return (App) parent;
        }

        /// <summary>
        /// Needs a MainPage ancestor of exactly that type. The do-while reads the type of each
        /// parent without a null check, so reaching the root raises a NullReferenceException. The
        /// page itself is never tested, only its parents.
        /// </summary>
        public static MainPage GetMainPage(Page page)
        {
            var parent = (Element) page;
            do
            {
                parent = parent.Parent;
            } while (parent.GetType() != typeof(MainPage));

            return (MainPage) parent;
        }

        /// <summary>
        /// Same walk as GetMainPage, stopping at the first ancestor whose type is exactly
        /// NavigationPage, with the same need for such an ancestor.
        /// </summary>
        public static NavigationPage GetNavigationPage(ContentView view)
        {
            var parent = (Element) view;
            do
            {
                parent = parent.Parent;
            } while (parent.GetType() != typeof(NavigationPage));

            return (NavigationPage) parent;
        }

        public static string GetNumeric(string number)
        {
            // Keys are arrays, so each lookup is a linear search with First over the entries
            // rather than a hash lookup.
            var combos = new Dictionary<char[], char>();

            combos.Add(new[] {'a', 'b', 'c', 'A', 'B', 'C',}, '2');
            combos.Add(new[] {'d', 'e', 'f', 'D', 'E', 'F',}, '3');
            combos.Add(new[] {'g', 'h', 'i', 'G', 'H', 'I',}, '4');
            combos.Add(new[] {'j', 'k', 'l', 'J', 'K', 'L',}, '5');
            combos.Add(new[] {'m', 'n', 'o', 'M', 'N', 'O',}, '6');
            combos.Add(new[] {'p', 'q', 'r', 's', 'P', 'Q', 'R', 'S',}, '7');
            combos.Add(new[] {'t', 'u', 'v', 'T', 'U', 'V',}, '8');
            combos.Add(new[] {'w', 'x', 'y', 'z', 'W', 'X', 'Y', 'Z',}, '9');

            // The loop enumerates the original string even though number is reassigned. Replace
            // swaps every copy of a letter at once. Example: "1-800-FLOWERS" becomes
            // "1-800-3569377". A letter outside a–z and A–Z, such as 'é', passes IsLetter but
            // matches no key, and First throws.
            foreach (var c in number)
                if (char.IsLetter(c))
                {
                    var digit = combos.First(d => d.Key.Contains(c)).Value;
                    number = number.Replace(c, digit);
                }

            return number;
        }

        public static string StripHTML(string inputString)
        {
            // Null and empty input both yield an empty string, not null.
            if (string.IsNullOrEmpty(inputString))
                return "";

            // Runs before the general tag pattern so the word Close in a link goes with its
            // closing tag; the opening tag is removed in the next step.
            inputString = Regex.Replace(inputString, "Close</a>", string.Empty);
            // The non-greedy match removes each tag on its own. Since . does not match a newline,
            // a tag split across lines stays. Only &nbsp; is decoded: "<p>Hi&nbsp;there</p>" gives
            // "Hi there".
            inputString = Regex.Replace(inputString, "<.*?>", string.Empty);
            inputString = inputString.Replace("&nbsp;", " ");

            return inputString;
        }

        /// <summary>
        /// Uses the application's current main page for the fallback alert.
        /// </summary>
        public static Task<bool> DisplayToast(ToastNotificationType type, string title, string text, int seconds)
        {
            return DisplayToast(type, title, text, seconds, Application.Current.MainPage);
        }

        /// <summary>
        /// Any failure, including a toast service that Get returns as null, is caught. The same
        /// title and text then appear in a modal alert on the given page, the exception is
        /// reported, and the result is true as if the toast had shown.
        /// </summary>
        public static async Task<bool> DisplayToast(ToastNotificationType type, string title, string text, int seconds,
            Page page)
        {
            try
            {
                return await DependencyService.Get<IToastNotificator>().Notify(type, title, text,
                    TimeSpan.FromSeconds(seconds));
            }
            catch (Exception e)
            {
                await page.DisplayAlert(title, text, "Ok");
                APIUtilities.PostError(e);
                return true;
            }
        }

        public static async Task<int> DoWait()
        {
            return await DoWait(5000);
        }

        /// <summary>
        /// Completes after the delay with the constant 1; the overload without a parameter waits
        /// 5000 ms.
        /// </summary>
        public static async Task<int> DoWait(int milliseconds)
        {
            await Task.Delay(milliseconds);
            return 1;
        }

        public static HtmlWebViewSource FormatHtmlForWebview(string content)
        {
            // The platform file helper supplies the stylesheet, which is placed in a style element
            // directly under html, ahead of the unchanged content in the body.
            var style = DependencyService.Get<IFileHelpers>().GetDefaultStyle();
            var htmlTag = new StringBuilder();

            htmlTag.Append("<html>");
            htmlTag.Append($"<style>{style}</style>");
            htmlTag.Append("<body>");
            htmlTag.Append(content);
            htmlTag.Append("</body>");
            htmlTag.Append("</html>");

            return new HtmlWebViewSource {Html = htmlTag.ToString()};
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its exceptions. A null
        /// download shows an error toast and saves nothing.
        /// </summary>
        public static async void DownloadFile(string url)
        {
            var file = await HttpUtilities.DownloadFileAsync(url);
            if (file == null)
            {
                await DisplayToast(ToastNotificationType.Error, "Download Error",
                    "There was an error downloading this file", 5);
                return;
            }

            // The URL must contain "/icsfs/" followed later by "?target"; the name is the text
            // between them. Example: ".../icsfs/report.pdf?target=1" gives fileWithExt
            // "report.pdf". Without "?target", IndexOf returns -1 and Remove throws.
            var urlStart = url.IndexOf("/icsfs/") + 7;
            var urlEnd = url.IndexOf("?target");
            var fileWithExt = url.Remove(urlEnd).Remove(0, urlStart);
            // Takes the text after the last dot, so "report.pdf" gives "pdf". With no dot,
            // LastIndexOf gives -1, the offset becomes 0 and the whole name serves as the
            // extension.
            var ext = fileWithExt.Remove(0, fileWithExt.LastIndexOf(".") + 1);

            DependencyService.Get<IPlatform>().SaveAndOpenFile(file, fileWithExt, ext);
        }

        public static T OnPlatform<T>(T ios, T android)
        {
            // Every platform other than iOS, not only Android, gets the second value.
            return Device.RuntimePlatform == Device.iOS ? ios : android;
        }

        /// <summary>
        /// Formats are tried in a fixed order: empty, the exact lowercase word transparent, hex,
        /// rgb or rgba, then a named Color field. A parse exception, or a string no branch accepts,
        /// returns defaultColor.
        /// </summary>
        public static Color GetColor(string colorString, Color defaultColor)
        {
            try
            {
                if (string.IsNullOrEmpty(colorString))
                {
                    return defaultColor;
                }

                if (string.Equals(colorString, "transparent"))
                {
                    return Color.Transparent;
                }

                if (colorString.StartsWith("#"))
                {
                    return Color.FromHex(colorString);
                }

                if (colorString.StartsWith("rgb"))
                {
                    // Takes the text between the first '(' and the first ')' and splits it on
                    // commas. Integer and decimal parsing accept the spaces around each part.
                    var openIdx = colorString.IndexOf("(") + 1;
                    var len = colorString.IndexOf(")") - openIdx;
                    var parts = colorString.Substring(openIdx, len).Split(',');

                    if (parts.Length == 4)
                    {
                        // Alpha is a 0–1 fraction scaled to 0–255. Convert.ToInt32 rounds a tie to
                        // the even integer, so "rgba(255, 0, 0, 0.5)" gives 127.5, which becomes
                        // 128. The fraction uses the current culture's decimal separator.
                        return Color.FromRgba(Convert.ToInt32(parts[0]),
                            Convert.ToInt32(parts[1]),
                            Convert.ToInt32(parts[2]),
                            Convert.ToInt32(Convert.ToDecimal(parts[3]) * 255)
                        );
                    }

                    // Any other part count falls through to the name lookup, which no rgb string
                    // matches, so the default is returned.
                    if (parts.Length == 3)
                    {
                        return Color.FromRgb(Convert.ToInt32(parts[0]),
                            Convert.ToInt32(parts[1]),
                            Convert.ToInt32(parts[2])
                        );
                    }
                }

                // Named colors come from reflecting over Color's public static fields and
                // comparing names exactly, case included: "Red" matches Color.Red but "red" does
                // not.
                var fields = typeof(Color).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                foreach (var field in fields)
                {
                    if (Equals(colorString, field.Name))
                    {
                        return (Color) field.GetValue(null);
                    }
                }
            }
            catch (Exception)
            {
                return defaultColor;
            }

            return defaultColor;
        }

        public static string GetDevicePlatformString()
        {
            return DeviceInfo.Name + " - "
                                   + DeviceInfo.Manufacturer + " "
                                   + DeviceInfo.Idiom + " "
                                   + DeviceInfo.Model + " "
                                   + DeviceInfo.Platform + " "
                                   + DeviceInfo.Version;
        }

        public static string ConvertFontAwesomeName(string imageUrl)
        {
            // Only the first matching prefix is rewritten. "fa-home" and "fas fa-home" become
            // "fas-home", "far fa-clock" becomes "far-clock", and "fab fa-apple" becomes
            // "fab-apple". Replace changes every occurrence, not only the prefix. Other input
            // comes back unchanged.
            if (imageUrl.StartsWith("fa-", StringComparison.OrdinalIgnoreCase))
                imageUrl = imageUrl.Replace("fa-", "fas-");

            else if (imageUrl.StartsWith("fas fa-", StringComparison.OrdinalIgnoreCase))
                imageUrl = imageUrl.Replace("fas fa-", "fas-");

            else if (imageUrl.StartsWith("far fa-", StringComparison.OrdinalIgnoreCase))
                imageUrl = imageUrl.Replace("far fa-", "far-");

            else if (imageUrl.StartsWith("fab fa-", StringComparison.OrdinalIgnoreCase))
                imageUrl = imageUrl.Replace("fab fa-", "fab-");

            return imageUrl;
        }
    }
}
