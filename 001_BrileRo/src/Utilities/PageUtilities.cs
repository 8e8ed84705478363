using System.Threading.Tasks;
using BrileRo.Pages;
using Xamarin.Forms;

namespace BrileRo.Utilities
{
    public static class PageUtilities
    {
        /// <summary>
        /// The nearest ancestor of the given type, or null when there is none.
        /// </summary>
        public static T GetPage<T>(this Element element) where T : Element
        {
            var parent = element?.Parent;
            while (parent != null && !(parent is T))
            {
                parent = parent.Parent;
            }
            return parent as T;
        }

        /// <summary>
        /// Pushes the page with the navigation bar's back button hidden; the page's own header
        /// leads back.
        /// </summary>
        public static Task PushPageNoBackAsync(this NavigationPage navigationPage, Page page)
        {
            NavigationPage.SetHasBackButton(page, false);
            return navigationPage.PushAsync(page);
        }

        /// <summary>
        /// Puts the next page in the current page's place on its navigation stack.
        /// </summary>
        public static async Task ChangePageAsync(Page currentPage, Page nextPage)
        {
            NavigationPage.SetHasBackButton(nextPage, false);
            currentPage.Navigation.InsertPageBefore(nextPage, currentPage);
            await currentPage.Navigation.PopAsync();
        }

        public static void SetNewDetailPage(Page page, MainPage mainPage)
        {
            var detail = new NavigationPage(page);
            if (mainPage.Detail is NavigationPage currentDetail)
            {
                detail.BarBackgroundColor = currentDetail.BarBackgroundColor;
                detail.BarTextColor = currentDetail.BarTextColor;
            }
            NavigationPage.SetHasBackButton(detail, false);
            mainPage.Detail = detail;
            mainPage.IsPresented = false;
            App.Navigation = detail.Navigation;
        }

        /// <summary>
        /// Makes the full-page menu the app's root page.
        /// </summary>
        public static void NewFullMenuPage()
        {
            var navigationPage = new NavigationPage(new MenuPage());
            if (AppInfo.NavigationBarBackground != Color.Default)
            {
                navigationPage.BarBackgroundColor = AppInfo.NavigationBarBackground;
            }
            if (AppInfo.NavigationBarText != Color.Default)
            {
                navigationPage.BarTextColor = AppInfo.NavigationBarText;
            }
            Application.Current.MainPage = navigationPage;
            App.Navigation = navigationPage.Navigation;
        }

        public static bool IsLandscape(Page page)
        {
            return page.Width > page.Height;
        }
    }
}
