/*
 * Turns server menu data into pages and tiles. GetMenuAsync loads the root or a sub menu, fills
 * missing icons through UpdateIcon and prepends navigation rows to the list: a category header, a
 * return to the grandparent and a return to the main menu. GetNextPage maps a tapped MobileMenu to
 * a page by its item type, logging an analytics event when enabled. It hands web-backed items to
 * the GetDetailPage overloads, which pick a native page by controller name or fall back to a
 * WebViewPage. Tile builds the view for one menu entry from its image type.
 */
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Renderers;
using BrileRo.ViewModels;
using mobile.Models;
using Microsoft.AppCenter.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BrileRo.Utilities
{
    public static class MenuUtilities
    {
        /// <summary>
        /// A null or empty menuId selects the root menu; any other value is sent to GetSubMenu. A
        /// failed response is returned as it is, without any of the extra rows.
        /// </summary>
        public static async Task<ApiResponse<MenuViewModel>> GetMenuAsync(string menuId)
        {
            string menuMethod = "GetRootMenu";
            if (!string.IsNullOrEmpty(menuId))
            {
                menuMethod = $"GetSubMenu?menuid={menuId}";
            }

            var url = $"{AppInfo.APP_BASE}ApiMenu/{menuMethod}";
            var apiResponse = await HttpUtilities.GetResultAsync<MenuViewModel>(url);
            if (apiResponse.StatusCode != ApiStatusCode.Success)
            {
                return apiResponse;
            }
            var model = apiResponse.Data;

            var menuList = UpdateIcon(model);

            // Add a topic if we have one
            if (!string.IsNullOrEmpty(model.Parent?.Title))
            {
                // Each navigation row is inserted at index 0, so the final order is the reverse of
                // the code: main-menu return, grandparent return, category header, then the
                // server's items.
                menuList.Insert(0, new MobileMenu
                {
                    ItemType = MenuItemType.Category,
                    Title = model.Parent.Title
                });
            }

            // Allow a back option to the grandparent
            if (!string.IsNullOrWhiteSpace(model.Grandparent?.ParentMenuID))
            {
                // In full-page mode the return row is a PopPage item instead of a SubMenu item,
                // but it still carries the grandparent's MenuID.
                MenuItemType currentType = MenuItemType.SubMenu;
                if (AppInfo.AppMenuType == AppMenuType.FullPage)
                {
                    currentType = MenuItemType.PopPage;
                }

                menuList.Insert(0, new MobileMenu
                {
                    ItemType = currentType,
                    Controller = "MainMenu",
                    Title = model.Grandparent != null ? string.Format(Globalization.TXT_RETURN_TO, model.Grandparent.Title) : null,
                    MenuID = model.Grandparent?.MenuID
                });
            }

            // Add a back option to the main menu if we're in a submenu
            if (AppInfo.AppMenuType != AppMenuType.FullPage)
            {
                // && binds tighter than ||, so the row is added when a main menu id is present, or
                // when the grandparent exists and has no parent id of its own. Its null MenuID is
                // what GetMenuAsync reads as a request for the root menu.
                if (model.Main?.MenuID != null || model.Grandparent != null && string.IsNullOrEmpty(model.Grandparent.ParentMenuID))
                {
                    menuList.Insert(0, new MobileMenu
                    {
                        ItemType = MenuItemType.SubMenu,
                        Controller = "MainMenu",
                        Title = string.Format(Globalization.TXT_RETURN_TO, "MainMenu"),
                        MenuID = null
                    });
                }
            }

            model.MenuList = menuList;
            apiResponse.Data = model;
            return apiResponse;
        }

        /// <summary>
        /// The list is a copy, but the loop assigns to its items, so MobileMenu is a reference type
        /// and ImageURL changes also show on the model's own items.
        /// </summary>
        public static IList<MobileMenu> UpdateIcon(MenuViewModel menuModel)
        {
            var result = menuModel.MenuList.ToList();

            // Override the default 48 image if and only if the "default image" override is set
            // Do this on the client not the service for two reasons
            // 1)  Override for all services
            // 2)  Client may not have an override set, in which case we don't want to set the text 
            if (result.Any(m => !string.IsNullOrEmpty(m.ImageURL)))
            {
                foreach (var item in result.Where(m => string.IsNullOrEmpty(m.ImageURL)))
                {
                    item.ImageURL = menuModel.Default48Image;
                }
            }
            return result;

        }

        public static Page GetNextPage(MobileMenu item)
        {
            var newPage = default(Page);

            // For a shortcut opened outside the app newPage keeps its default, so this returns
            // null and callers must allow for that.
            switch (item.ItemType)
            {
                case MenuItemType.Login:
                    if (AppInfo.LogAnalytics)
                    {
                        // The event name is the login text when Action equals login in any letter
                        // case; any other action logs the logout text.
                        Analytics.TrackEvent(item.Action.ToLower() == "login" ? Globalization.TXT_LOGIN : Globalization.TXT_LOGOUT);
                    }

                    // SAML login goes through the detail page for the item's own menu route unless
                    // native login is forced. Without SAML settings, or when native login is
                    // forced, the native LoginPage is used.
                    newPage = (AppInfo.SecuritySettings != null && AppInfo.SecuritySettings.UseSaml && !AppInfo.ForceNativeLogin) ? GetDetailPage(item.MenuID, item.Controller, item.Action, item.Title) : new LoginPage();
                    break;

                case MenuItemType.Shortcut:
                    if (item.OpenShortcutInNewWindow)
                    {
                        Device.OpenUri(new Uri(item.ContentLocation));
                    }
                    else
                    {
                        // A back button shows only when App.Navigation is set and holds a page to
                        // return to: in fly-out mode at least one page, in full-page mode more
                        // than one.
                        newPage = new WebViewPage(item.ContentLocation)
                        {
                            ShowHeader = true,
                            HeaderText = item.Title,
                            ShowBackButton = (App.Navigation != null && ((AppInfo.SiteProperties.AppMenuType == AppMenuType.FlyOut && App.Navigation.NavigationStack.Count > 0) || (AppInfo.SiteProperties.AppMenuType == AppMenuType.FullPage && App.Navigation.NavigationStack.Count > 1)))
                        };

                        if (AppInfo.DisplayTitleImage)
                        {
                            NavigationPage.SetTitleIcon(newPage, AppInfo.TitleImage);
                        }
                        else
                        {
                            newPage.Title = AppInfo.DisplayName;
                        }

                        newPage.Icon = AppInfo.MenuIcon;
                    }
                    break;

                case MenuItemType.AppPage:
                {
                    if (AppInfo.LogAnalytics)
                    {
                        Analytics.TrackEvent(item.Title);
                    }
                    // Controller names that are not recognised fall back to AboutPage. The cast
                    // below relies on each of these pages being a HeaderPage.
                    switch (item.Controller)
                    {
                        case "About":
                            newPage = new AboutPage();
                            break;
                        case "Contact":
                            newPage = new ContactPage();
                            break;
                        case "Settings":
                            newPage = new SettingsPage();
                            break;
                        default:
                            newPage = new AboutPage();
                            break;
                    }

                    ((HeaderPage)newPage).HeaderLabel = item.Title;
                    break;
                }
                case MenuItemType.Dashboard:
                {
                    if (AppInfo.LogAnalytics)
                    {
                        Analytics.TrackEvent(item.Title);
                    }
                    newPage = new DashboardPage(item.MenuID);
                    ((HeaderPage)newPage).HeaderLabel = item.Title;
                    break;
                }

                default:
                {
                    if (AppInfo.LogAnalytics)
                    {
                        Analytics.TrackEvent(item.Title);
                    }
                    // Every other item type is treated as a server route built from MenuID,
                    // Controller and Action.
                    newPage = GetDetailPage(item.MenuID, item.Controller, item.Action, item.Title);
                    break;
                }
            }
            return newPage;
        }

        public static Page GetDetailPage(string url, string title)
        {
            // Example: for m/12/Announcement/Index, startIndex is 2, menuIdEndIndex is 4 and
            // controllerEndIndex is 17. That gives menuId Substring(2, 2) = 12 and controller
            // Substring(5, 12) = Announcement. If m/ is absent, IndexOf returns -1 and startIndex
            // becomes 1.
            int startIndex = url.IndexOf("m/", 0, StringComparison.Ordinal) + 2;
            int menuIdEndIndex = url.IndexOf("/", startIndex + 1, StringComparison.Ordinal);

            int controllerEndIndex = url.IndexOf("/", menuIdEndIndex + 1, StringComparison.Ordinal);

            string menuId = url.Substring(startIndex, menuIdEndIndex - startIndex);
            string controller = url.Substring(menuIdEndIndex + 1, controllerEndIndex - 1 - menuIdEndIndex);

            // The action is left empty, and the full URL is rebuilt as APP_BASE plus the given
            // relative url, so a web page opens that same address.
            return GetDetailPage(menuId, controller, string.Empty, AppInfo.APP_BASE + url, title);
        }

        public static Page GetDetailPage(string menuId, string controller, string action, string title)
        {
            // Example: menuId 12, controller News and action Index give APP_BASE followed by
            // m/12/News/Index.
            string url = AppInfo.APP_BASE + "m/" + menuId + "/" + controller + "/" + action;
            return GetDetailPage(menuId, controller, action, url, title);
        }

        public static Page GetDetailPage(string menuId, string controller, string action, string url, string title)
        {
            // In fly-out mode App.Navigation is cleared on every call, before the page is built.
            if (AppInfo.AppMenuType == AppMenuType.FlyOut)
            {
                App.Navigation = null;
            }

            Page newPage;

            // Controller names match exactly and are case-sensitive. Native pages get the title as
            // HeaderLabel, MenuPage gets none, and any other controller is shown as web content at
            // url.
            switch (controller)
            {
                case "Announcement":
                    newPage = new AnnouncementPage();
                    ((HeaderPage)newPage).HeaderLabel = title;
                    break;

                case "TargetedMessage":
                    newPage = new TargetedMessagePage();
                    ((HeaderPage)newPage).HeaderLabel = title;
                    break;

                case "Messaging":
                    newPage = new MessagingPage();
                    ((HeaderPage)newPage).HeaderLabel = title;
                    break;

                case "CampusMap":
                    newPage = new MapOverviewPage(menuId);
                    ((HeaderPage)newPage).HeaderLabel = title;
                    break;

                case "CampusTour":
                    newPage = new TourOverviewPage(menuId);
                    ((HeaderPage)newPage).HeaderLabel = title;
                    break;

                case "MenuPage":
                    newPage = new MenuPage();
                    break;

                default:
                    newPage = new WebViewPage(url);
                    break;
            }

            // Every page built here gets either the app's title image or its display name, and
            // always the menu icon.
            if (AppInfo.DisplayTitleImage)
            {
                NavigationPage.SetTitleIcon(newPage, AppInfo.TitleImage);
            }
            else
            {
                newPage.Title = AppInfo.DisplayName;
            }

            newPage.Icon = AppInfo.MenuIcon;
            return newPage;
        }

        /// <summary>
        /// Width and height are applied as size requests, and ImageOnly is passed only to the
        /// image-based tiles. None and any unrecognised image type produce a TextTile.
        /// </summary>
        public static View Tile(MobileMenu item, int height, int width, bool imageonly)
        {
            View tile = null;
            switch (item.ImageType)
            {
                case MenuImageType.None:
                    tile = new TextTile
                    {
                        WidthRequest = width,
                        HeightRequest = height,
                        Item = item
                    };
                    break;
                case MenuImageType.UrlImage:
                    tile = new ImageTile
                    {
                        WidthRequest = width,
                        HeightRequest = height,
                        Item = item,
                        ImageOnly = imageonly
                    };
                    break;
                case MenuImageType.FontAwsome:
                    tile = new FaIconTile
                    {
                        WidthRequest = width,
                        HeightRequest = height,
                        Item = item,
                        ImageOnly = imageonly
                    };
                    break;
                case MenuImageType.UrlIcon:
                    tile = new IconTile
                    {
                        WidthRequest = width,
                        HeightRequest = height,
                        Item = item,
                        ImageOnly = imageonly
                    };
                    break;
                default:
                    tile = new TextTile
                    {
                        WidthRequest = width,
                        HeightRequest = height,
                        Item = item
                    };
                    break;
            }
            return tile;
        }
    }
}
