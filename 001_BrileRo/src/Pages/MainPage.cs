/*
 * Builds the app's root master-detail page. A MenuListPage is the master. The detail is a
 * NavigationPage around either the notification list or the page chosen for a menu item, styled
 * from AppInfo colors and title settings.
 */
using BrileRo.Models;
using BrileRo.Utilities;
using Xamarin.Forms;

namespace BrileRo.Pages
{
    public class MainPage : MasterDetailPage
    {
        public MainPage(MobileMenu menuItem)
        {
            LoadMainPage(StartType.Default, menuItem);
        }

        public MainPage(StartType type)
        {
            LoadMainPage(type, new MobileMenu());
        }

        public void LoadMainPage(StartType type, MobileMenu menuItem)
        {
            Master = new MenuListPage();
            Page page = null;

            // Only a Notification start skips menuItem; any other StartType passes it to
            // MenuUtilities.GetNextPage.
            if (type == StartType.Notification)
            {
                page = new NotificationListPage();
            }
            else
            {
                page = MenuUtilities.GetNextPage(menuItem);
            }

            Detail = new NavigationPage(page);
            // Bar colors are set only when AppInfo holds a non-default value, so otherwise the
            // platform colors stay.
            if (AppInfo.NavigationBarBackground != Color.Default)
            {
                ((NavigationPage)Detail).BarBackgroundColor = AppInfo.NavigationBarBackground;
            }
            if (AppInfo.NavigationBarText != Color.Default)
            {
                ((NavigationPage)Detail).BarTextColor = AppInfo.NavigationBarText;
            }

            NavigationPage.SetHasBackButton(Detail, false);

            if (AppInfo.DisplayTitleImage)
            {
                NavigationPage.SetTitleIcon(this, AppInfo.TitleImage);
            }
            else
            {
                Title = AppInfo.DisplayName;
            }

            // Exposes the detail NavigationPage's navigation through App.Navigation; it is
            // reassigned each time LoadMainPage runs.
            App.Navigation = Detail.Navigation;
        }
    }
}
