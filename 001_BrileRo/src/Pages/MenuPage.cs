/*
 * Builds a menu screen from data. It fetches a menu model for an id, turns each entry into
 * Xamarin.Forms views in one single-column grid, and routes taps to navigation, logout or an
 * account-switch prompt. Both constructors call GetMenuPage, which sets the title and awaits
 * GetMenuContent. That method either shows an error panel with a retry button or stores the model
 * and calls RenderPage. RenderPage walks the entries once, drawing single-row styles at once and
 * buffering runs of buttons, springboards and tiles for RenderButtons, RenderSpringboards and
 * RenderTiles, which build views through the shared CreateMenuItem. All render methods share _tgr,
 * _i and _rowcount: each tappable view takes the next recognizer slot and each drawn row takes the
 * next grid row index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AppCenter.Analytics;
using Plugin.Iconize;
using Refractored.XamForms.PullToRefresh;
using Xamarin.Essentials;

using Xamarin.Forms;
using BrileRo.Classes;
using BrileRo.Helpers;
using BrileRo.Home;
using BrileRo.Models;
using BrileRo.Utilities;
using mobile.Models;

namespace BrileRo.Pages
{
    public class MenuPage : BusyPage
    {
        #region Class Variables

        /// <summary>
        /// Menu from the last successful fetch. RenderPage and CreateMenuItem both read it, so it
        /// must be set before either runs.
        /// </summary>
        private MenuViewModel _menuModel;
        /// <summary>
        /// Next free row index in the page grid. It is reset to 0 at the start of each render and
        /// advanced once for every row that any render method adds.
        /// </summary>
        private int _rowcount;
        /// <summary>
        /// Tap recognizers created during a render, sized to the number of menu entries. Each
        /// tappable view takes one slot; dividers and headings take none.
        /// </summary>
        private TapGestureRecognizer[] _tgr;
        /// <summary>
        /// Next free slot in _tgr. RenderPage and the three group renderers all advance it, so they
        /// must run within the same render pass that reset it.
        /// </summary>
        private int _i;
        /// <summary>
        /// Menu id handed to the fetch. It stays null when the parameterless constructor is used.
        /// </summary>
        private string _menuId;
        /// <summary>
        /// Set at the end of the first full render, so size changes only trigger a re-render once
        /// there is a model to draw.
        /// </summary>
        private bool _pagerendered;
        /// <summary>
        /// Last size seen by OnSizeAllocated, kept so that repeated calls with unchanged dimensions
        /// do nothing.
        /// </summary>
        private double _width;
        private double _height;

        #endregion Class Variables

        #region Constructor

        /// <summary>
        /// Loads the menu without an id, so the fetch receives null for _menuId.
        /// </summary>
        public MenuPage()
        {
            GetMenuPage();
        }

        /// <summary>
        /// Opens the menu for the given id and adds a Home toolbar button, which the root
        /// constructor does not have.
        /// </summary>
        public MenuPage(string menuId)
        {
            _menuId = menuId;
            // The Home button first broadcasts NewMenuItemRequested through MessagingCenter, then
            // pops the app navigation stack back to its root page.
            ToolbarItems.Add(new ToolbarItem("Home", "homemenu.png", async () =>
                        {
                            MessagingCenter.Send(new MsgCenterMessage(), "NewMenuItemRequested");
                            await App.Navigation.PopToRootAsync();
                        }, ToolbarItemOrder.Default, 0));
            GetMenuPage();
        }

        #endregion Constructor

        #region Helper Properties ---
        /// <summary>
        /// Layout can call this many times with the same size; only a real change of width or
        /// height triggers a rebuild, so the menu is laid out again after a rotation or resize.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            //Must call the base method
            base.OnSizeAllocated(width, height);

            //You know your height and width
            if (width != _width || height != _height)
            {
                _width = width;
                _height = height;
                // A size event that arrives before the first render only records the dimensions,
                // because there is no model to draw yet.
                if (_pagerendered)
                {
                    RenderPage();
                }
            }
        }
        #endregion Helper Properties

       
        /// <summary>
        /// Declared async void, so the constructors and the retry button start it without awaiting.
        /// It shows busy, sets either the title icon or the display name, then loads and renders
        /// the content.
        /// </summary>
        public async void GetMenuPage()
        {
            IsBusy = true;
            if (AppInfo.DisplayTitleImage)
            {
                NavigationPage.SetTitleIcon(this, AppInfo.TitleImage);
            }
            else
            {
                Title = AppInfo.DisplayName;
            }

            await GetMenuContent();
        }

        /// <summary>
        /// Fetches the menu for _menuId and renders it. Only a NetworkFailure status switches to
        /// the error panel; any other status goes on to render whatever Data holds.
        /// </summary>
        public async Task GetMenuContent()
        {
            ApiResponse<MenuViewModel> response = await MenuUtilities.GetMenuAsync(_menuId);

            if (response.StatusCode == ApiStatusCode.NetworkFailure)
            {
                // The id is passed on so the retry button reloads this same menu.
                DisplayError(_menuId);
                return;
            }
            _menuModel = response.Data;
            RenderPage();
        }

        /// <summary>
        /// Rebuilds the whole page from _menuModel on every call. Single-row styles go straight
        /// into the grid. Button, Springboard and Tile entries are buffered: menulist holds the row
        /// being filled and buttonlist holds rows already closed. A buffered block is drawn when a
        /// non-matching entry arrives or when the list ends.
        /// </summary>
        public void RenderPage()
        {
            var pagebackground = new Image
            {
                Source = ImageSource.FromFile(AppInfo.MenuPageBackgroundImage),
                BackgroundColor = AppInfo.MenuPageBackgroundColor,
                Aspect = Aspect.AspectFit
            };

            var menulist = new List<MobileMenu>();
            var buttonlist = new List<List<MobileMenu>>();
            // These flags record which kind of group is buffering, so the next entry of another
            // kind knows to flush it first.
            var rendered_button = false;
            var rendered_springboard = false;
            var rendered_tile = false;

            // Drops the old content and shows busy while the new view tree is built.
            BusyPageContent = null;
            IsBusy = true;

            var menustack = new StackLayout
            {
                Padding = new Thickness(0),
                Orientation = StackOrientation.Vertical,
                Spacing = 20,
            };

            if (AppInfo.DisplayMenuPageHeaderImage)
            {
                menustack.Children.Add(new Image
                {
                    Source = ImageSource.FromFile(AppInfo.MenuPageHeaderImage),
                    Aspect = Aspect.AspectFit,
                });
            }

            //Menus contain three content types:  Banners, Categories and Menu Items
            //Menu Items can be Springboard, Button, Centered, Tile, Double or Single

            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.Start,
            };

            // One slot per entry is enough, since every entry takes at most one recognizer.
            _tgr = new TapGestureRecognizer[_menuModel.MenuList.Count];
            _i = 0;
            _rowcount = 0;

            foreach (var item in _menuModel.MenuList)
            {
                // Buttons are collected and drawn as one block. The block ends when an item
                // arrives that is neither a button nor a row divider. Dividers do not end the
                // block, because they only split it into rows; rows they closed are drawn even
                // when the current row is empty.
                if (rendered_button && item.ItemType != MenuItemType.RowDivider && item.Style != MenuStyleType.Button)
                {
                    // The partial row is closed before drawing. Example: buttons A, B, C followed
                    // by a Single entry make [A, B, C] the last row of the block.
                    if (menulist.Any())
                    {
                        buttonlist.Add(menulist);
                        menulist = new List<MobileMenu>();
                    }
                    RenderButtons(buttonlist, grid);
                    buttonlist.Clear();
                    rendered_button = false;
                }

                // Springboards flush the same way, but their rows are passed inside a
                // ButtonViewModel together with the menu's default image.
                if (rendered_springboard && item.ItemType != MenuItemType.RowDivider && item.Style != MenuStyleType.Springboard)
                {
                    if (menulist.Any())
                    {
                        buttonlist.Add(menulist);
                        menulist = new List<MobileMenu>();
                    }
                    var buttonmodel = new ButtonViewModel
                    {
                        RowList = buttonlist,
                        DefaultImage = _menuModel.DefaultImage
                    };
                    RenderSpringboards(buttonmodel, grid);
                    buttonlist.Clear();
                    rendered_springboard = false;
                }

                // Tiles use menulist as one flat list rather than rows, because RenderTiles
                // decides its own wrapping.
                if (rendered_tile && item.Style != MenuStyleType.Tile && menulist.Any())
                {
                    RenderTiles(menulist, grid);
                    menulist = new List<MobileMenu>();
                    rendered_tile = false;
                }


                // Structural types are handled first. Dividers and headings continue to the next
                // entry, so they never reach the style switch.
                switch (item.ItemType)
                {
                    // A GroupDivider adds a fixed blank row 10 units high.
                    case MenuItemType.GroupDivider:
                        grid.RowDefinitions.Add(new RowDefinition() { Height = 10 });
                        _rowcount++;
                        continue;
                    // Closes the current button or springboard row even when it is empty, so two
                    // dividers in a row add an empty row.
                    case MenuItemType.RowDivider:
                        buttonlist.Add(menulist);
                        menulist = new List<MobileMenu>();
                        continue;
                    case MenuItemType.Category:
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        grid.Children.Add(new ContentView
                        {
                            Content = new Label
                            {
                                Text = item.Title,
                                FontSize = 16,
                                TextColor = AppInfo.MainMenuHeadingText,
                            },
                            BackgroundColor = AppInfo.MainMenuHeading,
                            Padding = new Thickness(8, 8, 0, 8),
                        }, 0, _rowcount++);
                        continue;
                    case MenuItemType.SubCategory:
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        grid.Children.Add(new ContentView
                        {
                            BackgroundColor = AppInfo.MainMenuSubheading,
                            Padding = new Thickness(8, 6, 0, 6),
                            Content = new Label
                            {
                                Text = item.Title,
                                FontSize = 14,
                                TextColor = AppInfo.MainMenuSubheadingText,
                            },
                        }, 0, _rowcount++);
                        continue;
                    // Login entries are rewritten in place before styling. Signed-out users get
                    // the action "login". Signed-in users get the alternate title and image, the
                    // action "logout" and an empty description. OnMenuTapped reads Action to
                    // choose what a tap does.
                    case MenuItemType.Login:
                        if (!UserInfo.IsAuthenticated)
                        {
                            item.Action = "login";
                        }
                        else
                        {
                            item.Title = item.AlternateTitle;
                            item.ImageURL = item.AlternateImageURL;
                            item.Action = "logout";
                            item.Description = string.Empty;
                        }
                        break;
                }

                // Picks the visual style. Login entries and any item type not handled above arrive
                // here.
                switch (item.Style)
                {
                    case MenuStyleType.Banner:
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        // The banner URL has every "~" replaced with AppInfo.URL_BASE, and the
                        // downloaded image is cached for five days.
                        Layout banner = new Frame
                        {
                            Content = new Image
                            {
                                Source = new UriImageSource
                                {
                                    Uri = new Uri(item.ImageURL.Replace("~", AppInfo.URL_BASE)),
                                    CachingEnabled = true,
                                    CacheValidity = new TimeSpan(5, 0, 0, 0),
                                }
                            }
                        };
                        _tgr[_i] = new TapGestureRecognizer();
                        // The lambda captures the foreach variable. Each iteration has its own
                        // copy, so each recognizer opens its own entry.
                        _tgr[_i].Tapped += async (sender, e) =>
                        {
                            await OnMenuTapped(item);
                        };
                        banner.GestureRecognizers.Add(_tgr[_i++]);
                        grid.Children.Add(banner, 0, _rowcount++);
                        break;

                    // NOTE -- These menu items and menu styles get popped into lists and rendered together as a group
                    case MenuStyleType.Button:
                    case MenuStyleType.Springboard:
                        // A row holds at most five entries; the sixth entry closes the row before
                        // it is added. Example: seven buttons give rows of 5 and 2.
                        if (menulist.Count == 5)
                        {
                            buttonlist.Add(menulist);
                            menulist = new List<MobileMenu>();
                        }
                        menulist.Add(item);
                        // Buttons and springboards share menulist, so only these flags tell which
                        // renderer receives the rows.
                        if (item.Style == MenuStyleType.Button)
                        {
                            rendered_button = true;
                        }
                        else
                        {
                            rendered_springboard = true;
                        }
                        break;
                    // Tiles are buffered with no row limit; RenderTiles wraps them by screen
                    // width.
                    case MenuStyleType.Tile:
                        menulist.Add(item);
                        rendered_tile = true;
                        break;
                    case MenuStyleType.Plain:
                        // Plain entries show only a bold centered title in their own row.
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        var plain = CreatePlain(item);
                        _tgr[_i] = new TapGestureRecognizer();
                        plain.GestureRecognizers.Add(_tgr[_i++]);
                        grid.Children.Add(plain, 0, _rowcount++);
                        break;
                    case MenuStyleType.Single:
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        Layout single = CreateSingle(item);
                        _tgr[_i] = new TapGestureRecognizer();
                        _tgr[_i].Tapped += async (sender, e) =>
                        {
                            await OnMenuTapped(item);
                        };
                        single.GestureRecognizers.Add(_tgr[_i++]);
                        grid.Children.Add(single, 0, _rowcount++);
                        break;
                    case MenuStyleType.Center:
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        Layout centered = CreateCentered(item);
                        _tgr[_i] = new TapGestureRecognizer();
                        _tgr[_i].Tapped += async (sender, e) =>
                        {
                            await OnMenuTapped(item);
                        };
                        centered.GestureRecognizers.Add(_tgr[_i++]);
                        grid.Children.Add(centered, 0, _rowcount++);
                        break;
                    case MenuStyleType.Double:
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        Layout dbl = CreateDouble(item);
                        _tgr[_i] = new TapGestureRecognizer();
                        _tgr[_i].Tapped += async (sender, e) =>
                        {
                            await OnMenuTapped(item);
                        };
                        dbl.GestureRecognizers.Add(_tgr[_i++]);
                        grid.Children.Add(dbl, 0, _rowcount++);
                        break;
                    // Styles not listed above are drawn like Single.
                    default: // default to simple
                        grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                        Layout simple = CreateSingle(item);
                        _tgr[_i] = new TapGestureRecognizer();
                        _tgr[_i].Tapped += async (sender, e) =>
                        {
                            await OnMenuTapped(item);
                        };
                        simple.GestureRecognizers.Add(_tgr[_i++]);
                        grid.Children.Add(simple, 0, _rowcount++);
                        break;
                }

            }
            // After the loop, any group still buffering is drawn the same way as in the mid-list
            // flushes.
            if (rendered_button)
            {
                if (menulist.Any())
                {
                    buttonlist.Add(menulist);
                    menulist = new List<MobileMenu>();
                }
                RenderButtons(buttonlist, grid);
                buttonlist.Clear();
            }
            if (rendered_springboard)
            {
                if (menulist.Any())
                {
                    buttonlist.Add(menulist);
                }
                var buttonmodel = new ButtonViewModel
                {
                    RowList = buttonlist,
                    DefaultImage = _menuModel.DefaultImage
                };
                RenderSpringboards(buttonmodel, grid);
                buttonlist.Clear();
            }
            // Buffered tiles are drawn only when the list is not empty.
            if (rendered_tile)
            {
                if (menulist.Any())
                {
                    RenderTiles(menulist, grid);
                    menulist = new List<MobileMenu>();
                    rendered_tile = false;
                }
            }

            //Wrap in scrolling panel
            var scroller = new ScrollView { Content = menustack };

            //Wrap in pull-to-referesh
            var refreshview = new PullToRefreshLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = scroller
            };
            // Pulling to refresh refetches the menu and re-renders it, which replaces this whole
            // layout.
            refreshview.RefreshCommand = new Command(async () =>
            {
                await GetMenuContent();
            });
            // The spinner follows a property named IsRefreshing on the binding context, one way
            // only.
            refreshview.SetBinding(PullToRefreshLayout.IsRefreshingProperty, "IsRefreshing", BindingMode.OneWay);

            // Both children are sized to the parent. The refresh view is added later, so it is
            // drawn over the background image.
            var backlayout = new RelativeLayout();
            backlayout.Children.Add(pagebackground,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => { return parent.Width; }),
                Constraint.RelativeToParent(parent => { return parent.Height; })
            );
            backlayout.Children.Add(refreshview,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => { return parent.Width; }),
                Constraint.RelativeToParent(parent => { return parent.Height; })
            );
            // The content is set before the grid and footer are added to menustack. Because
            // menustack is already part of the tree, the children added afterwards still appear.
            BusyPageContent = backlayout;

            menustack.Children.Add(grid);
            // Footer text is the powered-by string followed by the app version.
            menustack.Children.Add(new Label { Text = Helpers.Globalization.TXT_POWERED_BY + AppInfo.AppVersion, HorizontalOptions = LayoutOptions.Center });

            // Marks the page as rendered, so later size changes rebuild it.
            _pagerendered = true;
            IsBusy = false;
        }

        /// <summary>
        /// Each read returns a new Command. Running it shows busy, refetches and re-renders the
        /// menu.
        /// </summary>
        public ICommand OnRefresh
        {
            get
            {
                return new Command(async () =>
                {
                    IsBusy = true;
                    await GetMenuContent();
                    IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Replaces the page content with an error message and a retry button, and clears busy so
        /// the message is visible.
        /// </summary>
        private void DisplayError(string menuId)
        {
            var title = new Label
            {
                Text = "Error Loading Menu",
                FontSize = 16,
            };
            var description = new Label
            {
                Text = "The menu could not be loaded at this time.",
                FontSize = 14,
            };
            var try_again = new Button
            {
                Text = "Try again",
            };
            // Retry puts the same id back and reruns the full load, including the title setup.
            try_again.Clicked += (sender, e) =>
            {
                _menuId = menuId;
                GetMenuPage();
            };

            var error_message = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {title, description, try_again },
            };
            BusyPageContent = error_message;
            IsBusy = false;
        }

        /// <summary>
        /// Handles a tap on any entry; the returned handler is always null, so callers only await
        /// completion. Some item types are settled inside the switch. The rest fall through to the
        /// Settings account check and then to the generic page lookup.
        /// </summary>
        private async Task<EventHandler> OnMenuTapped(MobileMenu menu_item)
        {
            Page page = null;

            IsBusy = true;
            switch (menu_item.ItemType)
            {
                // Opens a new MenuPage for the entry's MenuID on the parent page, logging the
                // title as an analytics event when logging is enabled. The cast requires Parent to
                // be a NavigationPage, and the push is not awaited.
                case MenuItemType.SubMenu:
                    if (AppInfo.AppProperties.LogAnalytics)
                    {
                        Analytics.TrackEvent(menu_item.Title);
                    }
                    PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, new MenuPage(menu_item.MenuID));
                    IsBusy = false;
                    return null;
                // Headings and dividers do nothing when tapped.
                case MenuItemType.Category:
                case MenuItemType.SubCategory:
                case MenuItemType.GroupDivider:
                case MenuItemType.RowDivider:
                    IsBusy = false;
                    return null;
                case MenuItemType.Login:
                    // RenderPage set Action earlier. Any value other than "login"
                    // (case-insensitive) logs the user out and opens a new full menu. "login"
                    // falls through to the generic page lookup below.
                    if (menu_item.Action.ToLower() != "login")
                    {
                        await LoginUtilities.LogOutUser();
                        PageUtilities.NewFullMenuPage();
                        return null;
                    }
                    break;
                case MenuItemType.PopPage:
                    // Pops only when there is a page to pop. A null MenuID pops to the root; any
                    // other value pops a single page.
                    if (App.Navigation.NavigationStack.Count > 1)
                    {
                        if (menu_item.MenuID == null)
                        {
                            await App.Navigation.PopToRootAsync();
                        }
                        else
                        {
                            await App.Navigation.PopAsync();
                        }
                    }
                    IsBusy = false;
                    return null;
                // These center types get no special handling and continue to the generic lookup.
                case MenuItemType.StudentCenter:
                case MenuItemType.CenterMainCategory:
                case MenuItemType.FacultyCenter:
                case MenuItemType.AdmissionsCenter:
                    // Ignore
                    break;
            }

            // Opening Settings while the device's stored user differs from the signed-in user, and
            // neither is the default id, first asks whether to switch accounts. Declining returns
            // without opening Settings.
            if (menu_item.Controller == "Settings" && DeviceData.UserId != Constants.UserIdDefault
                && DeviceData.UserId != UserInfo.CurrentUserId && UserInfo.CurrentUserId != Constants.UserIdDefault)
            {
                var response = await DisplayActionSheet("Changing Users?", null, null,
                        Globalization.TXT_CHANGE_ACCOUNT_TO_MINE, Globalization.TXT_DONT_CHANGE_ACCOUNT);
                if (response == Globalization.TXT_DONT_CHANGE_ACCOUNT)
                {
                    IsBusy = false;
                    return null;
                }
            }

            // MenuUtilities.GetNextPage chooses the target page. A null result simply clears busy
            // without navigating.
            page = MenuUtilities.GetNextPage(menu_item);
            if (page != null)
            {
                PageUtilities.PushPageNoBackAsync((NavigationPage)Parent, page);
            }
            IsBusy = false;
            return null;
        }

        /// <summary>
        /// Draws each buffered row as its own grid in the next row of the page grid. Buttons are
        /// placed by column index within that row.
        /// </summary>
        private void RenderButtons(List<List<MobileMenu>> rowlist, Grid grid)
        {
            //RowDefinitions are added one at a time to simulate a WrappingLayout, which is l
            // shown here:  https://forums.xamarin.com/discussion/76074/create-responsive-menu-for-different-screen-size-in-xamarin

            //create grid for button bar with both rows and columns, adding items to the grid by column/row

            var buttongrid = new Grid { ColumnSpacing = 0 };
            foreach (var buttonlist in rowlist)
            {
                // The font shrinks with the row length, from 16 for one button down to 6 for five.
                var fontsize = GetFontSize(buttonlist);
                int i = 0;

                buttongrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                foreach (var button in buttonlist)
                {
                    var button_layout = CreateButton(button, fontsize);
                    // Each button takes the next shared slot, and its handler captures that
                    // button.
                    _tgr[_i] = new TapGestureRecognizer();
                    _tgr[_i].Tapped += async (sender, e) =>
                    {
                        await OnMenuTapped(button);
                    };
                    button_layout.GestureRecognizers.Add(_tgr[_i++]);

                    buttongrid.Children.Add(button_layout, i++, 0);
                }
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                grid.Children.Add(buttongrid, 0, _rowcount++);
                // A fresh grid is made for each row so that rows do not share columns.
                buttongrid = new Grid { ColumnSpacing = 0 };
            }
        }
        /// <summary>
        /// Works like RenderButtons, but each row also gets equal-width columns and an icon sized
        /// by row length, from 50 for one entry down to 25 for five.
        /// </summary>
        private void RenderSpringboards(ButtonViewModel buttonModel, Grid grid)
        {
            //RowDefinitions are added one at a time to simulate a WrappingLayout, which is l
            // shown here:  https://forums.xamarin.com/discussion/76074/create-responsive-menu-for-different-screen-size-in-xamarin

            //create grid for button bar with both rows and columns, adding items to the grid by column/row
            var buttongrid = new Grid { ColumnSpacing = 0 };
            foreach (var buttonlist in buttonModel.RowList)
            {
                var font_size = GetFontSize(buttonlist);
                int image_size = GetImageSize(buttonlist);
                var i = 0;

                buttongrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                // One star column per entry splits the row evenly; for example, three springboards
                // each get a third of the width.
                for (var col = 0; col < buttonlist.Count; col++)
                {
                    buttongrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                }

                foreach (var button in buttonlist)
                {
                    Layout button_layout = CreateSpringboard(button, image_size, font_size);
                    _tgr[_i] = new TapGestureRecognizer();
                    _tgr[_i].Tapped += async (sender, e) =>
                    {
                        await OnMenuTapped(button);
                    };
                    button_layout.GestureRecognizers.Add(_tgr[_i++]);
                    buttongrid.Children.Add(button_layout, i++, 0);
                }
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                grid.Children.Add(buttongrid, 0, _rowcount++);
                buttongrid = new Grid { ColumnSpacing = 0 };
            }
        }
        /// <summary>
        /// Lays out a run of tiles in horizontal rows. Tile size and tiles per row come from the
        /// current screen width, and each finished row goes into the next row of the page grid.
        /// </summary>
        private void RenderTiles(List<MobileMenu> itemlist, Grid grid)
        {
            var mainInfo = DeviceDisplay.ScreenMetrics;
            var width = mainInfo.Width / mainInfo.Density;  // Convert physical pixels to device independent pixels.

            var max_per_row = 0;
            int buttonsize = 0;
            // The subtracted amount covers the 10-unit row padding on each side plus a 5-unit gap
            // between tiles. Example: width 400 gives (400 - 30) / 3 = 123 with 3 per row; width
            // 800 gives (800 - 40) / 5 = 152 with 5 per row.
            if (width < 480)
            {
                buttonsize = (int)((width - 30) / 3);  // show 3 buttons in a row -  referring to a menu that would be include on screens with width < 480
                max_per_row = 3;
            }
            else if (width < 552) // mid-size phones
            {
                buttonsize = (int)(width - 35) / 4;  // show 4 buttons in a row  
                max_per_row = 4;
            }
            else if (width < 945) // large-size phones, small tablets and foldable phones
            {
                buttonsize = (int)(width - 40) / 5;  // show 5 buttons in a row  
                max_per_row = 5;
            }
            else if (width < 1366) // larger tablets and foldable phones
            {
                buttonsize = (int)(width - 45) / 6;
                max_per_row = 6;
            }
            else if (width < 1520) // large tablets and foldable tablets
            {
                buttonsize = (int)(width - 50) / 7;
                max_per_row = 7;
            }
            else // super-large tabletsv
            {
                buttonsize = (int)(width - 55) / 8;
                max_per_row = 8;
            }

            // One horizontal StackLayout for each visual row of tiles.
            var tilerows = new List<StackLayout>();

            //create stack layout for tiles, adding items to tile by row with two columns, one each for half-width buttons
            int row = 0;
            double widthcheck = 0;

            // test if all items on this page are half width
            var hasAllHalfItems = itemlist.All(t => t.Size == MenuSizeType.Half);

            // create first row
            tilerows.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 5),
                Spacing = 5,
            });

            // center horizontally when all items are half size
            if (hasAllHalfItems)
            {
                tilerows[0].HorizontalOptions = LayoutOptions.CenterAndExpand;
            }

            for (int i = 0; i < itemlist.Count; i++)
            {
                var item = itemlist[i];

                //set the size of tiles for the row in which they appear to allow for 3, 4 and 5 buttons in a row
                var tile_width = buttonsize;
                var height = buttonsize;
                // cntrTiles is the entry's width measured in full-tile units, used for row
                // wrapping.
                var cntrTiles = 1.0;

                // Example with buttonsize 123: a half tile is (123 - 3) / 2 = 60 square, a double
                // is 123 * 2 + 5 = 251 (two tiles plus one gap), and a triple is 123 * 3 + 10 =
                // 379.
                switch (item.Size)
                {
                    case MenuSizeType.Half:
                        tile_width = height = (buttonsize - 3) / 2;
                        cntrTiles = 0.5;
                        break;
                    case MenuSizeType.Double:
                        tile_width = buttonsize * 2 + 5;
                        cntrTiles = 2;
                        break;
                    case MenuSizeType.Triple:
                        tile_width = buttonsize * 3 + 10;
                        cntrTiles = 3;
                        break;
                }

                //create tile and add to stack layout
                var tile = MenuUtilities.Tile(item, height, tile_width, item.Size == MenuSizeType.Half);
                // widthcheck counts full-tile units already in the row, with max_per_row as the
                // cap. When every item is half size, each half counts 0.5, so a row holds twice
                // max_per_row halves. In mixed lists a 2x2 group of halves counts as one unit (see
                // below), so widthcheck stays whole.
                if (widthcheck + cntrTiles > max_per_row)
                {
                    // start a new row
                    tilerows.Add(new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(10, 5),
                        Spacing = 5,
                    });
                    // Later tiles go into the new row until it fills as well.
                    row++;

                    // center horizontally when all items are half size
                    if (hasAllHalfItems)
                    {
                        tilerows[row].HorizontalOptions = LayoutOptions.CenterAndExpand;
                    }


                    widthcheck = 0;
                }

                //if layout is full width with 2 columns and double or single width tiles are next, create a grid with two columns
                if (item.Size == MenuSizeType.Half && !hasAllHalfItems)
                {
                    // In mixed lists, up to four consecutive half tiles share one 2x2 grid. Its
                    // 3-unit gaps make the block as wide as a full tile: 60 * 2 + 3 = 123.
                    var tiles = new Grid
                    {
                        Padding = new Thickness(0, 0, 0, 0),
                        RowSpacing = 3,
                        ColumnSpacing = 3,
                    };

                    var half = (buttonsize - 3) / 2;
                    tiles.RowDefinitions.Add(new RowDefinition { Height = half });
                    tiles.RowDefinitions.Add(new RowDefinition { Height = half });
                    tiles.ColumnDefinitions.Add(new ColumnDefinition { Width = half });
                    tiles.ColumnDefinitions.Add(new ColumnDefinition { Width = half });

                    _tgr[_i] = new TapGestureRecognizer();
                    _tgr[_i].Tapped += async (sender, e) =>
                    {
                        await OnMenuTapped(item);
                    };
                    tile.GestureRecognizers.Add(_tgr[_i++]);
                    tiles.Children.Add(tile, 0, 0);

                    //find the next three so they don't get added as separate buttons
                    for (var next = 0; next < 3; next++)
                    {
                        //check to see if next button is half size, if so put it in the next free cell
                        if (i + 1 < itemlist.Count && itemlist[i + 1].Size == MenuSizeType.Half)
                        {
                            // The ++i consumes the entry here, so the outer loop does not place it
                            // again. The three extra tiles go to cells (1,0), (0,1) and (1,1) in
                            // column, row order.
                            var next_item = itemlist[++i];
                            // height and tile_width still hold the half size computed for the
                            // first tile of the group, and every tile in the group is half by this
                            // test.
                            tile = MenuUtilities.Tile(next_item, height, tile_width, true);
                            _tgr[_i] = new TapGestureRecognizer();
                            _tgr[_i].Tapped += async (sender, e) =>
                            {
                                await OnMenuTapped(next_item);
                            };
                            tile.GestureRecognizers.Add(_tgr[_i++]);
                            tiles.Children.Add(tile, (next + 1) % 2, (next + 1) / 2);
                        }
                        else  // else stop looking for more buttons
                        {
                            // Stops at the first entry that is not half size; the outer loop then
                            // handles that entry.
                            next = 3;
                        }
                    }
                    tilerows[row].Children.Add(tiles);
                    // The whole 2x2 group counts as one full-tile unit toward the row width.
                    widthcheck += 1;
                }
                else  // else create a single button row
                {
                    _tgr[_i] = new TapGestureRecognizer();
                    _tgr[_i].Tapped += async (sender, e) =>
                    {
                        await OnMenuTapped(item);
                    };
                    tile.GestureRecognizers.Add(_tgr[_i++]);
                    tilerows[row].Children.Add(tile);
                    // Adds the entry's full-tile width, for example 2 for a double tile.
                    widthcheck += cntrTiles;
                }
            }
            //add tile rows to grid
            foreach (var tilerow in tilerows)
            {
                // Each tile row becomes its own auto-height row of the page grid.
                grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                grid.Children.Add(tilerow, 0, _rowcount++);
            }
        }

        /// <summary>
        /// Returns an icon size for a springboard row of the given length. Any count outside 1 to
        /// 5, including 0, gets 25.
        /// </summary>
        private int GetImageSize(IList<MobileMenu> list)
        {
            var size = 25;
            switch (list.Count)
            {
                case 1:
                    size = 50;
                    break;
                case 2:
                    size = 40;
                    break;
                case 3:
                    size = 35;
                    break;
                case 4:
                    size = 30;
                    break;
                case 5:
                    size = 25;
                    break;
            }
            return (size);
        }

        /// <summary>
        /// Returns a title font size for a row of the given length. Any count outside 1 to 5,
        /// including 0, gets 10.
        /// </summary>
        private int GetFontSize(IList<MobileMenu> list)
        {
            var font = 10;
            switch (list.Count)
            {
                case 1:
                    font = 16;
                    break;
                case 2:
                    font = 14;
                    break;
                case 3:
                    font = 10;
                    break;
                case 4:
                    font = 8;
                    break;
                case 5:
                    font = 6;
                    break;
            }
            return (font);
        }
        /// <summary>
        /// Single: horizontal row with a 20-unit image and the title, in a bordered frame.
        /// </summary>
        private Layout CreateSingle(MobileMenu item)
        {
            return (CreateMenuItem(item, false, false, true, 20, false, 16, false, false, true));
        }
        /// <summary>
        /// Double: like Single, but with a 40-unit image and the description under the title.
        /// </summary>
        private Layout CreateDouble(MobileMenu item)
        {
            return (CreateMenuItem(item, false, false, true, 40, false, 16, true, false, true));
        }
        /// <summary>
        /// Centered: like Single, but with the content and title centered.
        /// </summary>
        private Layout CreateCentered(MobileMenu item)
        {
            return (CreateMenuItem(item, false, true, true, 20, true, 16, false, false, true));
        }

        /// <summary>
        /// A bold centered title with padding, built without CreateMenuItem.
        /// </summary>
        private Layout CreatePlain(MobileMenu item)
        {
            return (new ContentView
            {
                Content = new Label
                {
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = 16,
                    Text = item.Title,
                    FontAttributes = FontAttributes.Bold
                },
                Padding = new Thickness(5, 10)
            });
        }
        /// <summary>
        /// Button: vertical and centered, title only with no image, in a bordered frame.
        /// </summary>
        private Layout CreateButton(MobileMenu item, int fontsize)
        {
            return (CreateMenuItem(item, true, true, false, 0, true, fontsize, false, false, true));
        }
        /// <summary>
        /// Springboard: vertical and centered, with an image of the given size and a description,
        /// and no border.
        /// </summary>
        private Layout CreateSpringboard(MobileMenu item, int imageSize, int fontsize)
        {
            return (CreateMenuItem(item, true, true, true, imageSize, false, fontsize, true, false, false));
        }
        /// <summary>
        /// Builds a stack of an optional image, the title (optionally above the description) and an
        /// optional carat. The stack is wrapped in a gray Frame when hasBorder is true, or in a
        /// ContentView otherwise. The flags are positional, so argument order in the Create helpers
        /// matters.
        /// </summary>
        private Layout CreateMenuItem(MobileMenu item, bool verticalLayout, bool centerLayout, bool showImage, int imageSize, bool centerTitle, int fontsize, bool showDescription, bool showCarat, bool hasBorder)
        {

            var stack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0),
            };

            if (verticalLayout == true)
            {
                stack.Orientation = StackOrientation.Vertical;
            }
            if (centerLayout == true)
            {
                stack.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            if (showImage == true)
            {
                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.Start,
                    WidthRequest = imageSize,
                    HeightRequest = imageSize
                };
                // Entries whose Controller is "MainMenu" show a back icon: the home icon when
                // MenuID is empty, otherwise the carat icon.
                if (item.Controller == "MainMenu")
                {
                    image.Source = string.IsNullOrEmpty(item.MenuID) ? AppInfo.MenuBackToHome : AppInfo.MenuBackToCarat;
                }
                else
                {
                    // Falls back to the menu's Default32Image. If both are empty, the image keeps
                    // its size but has no source.
                    var itemimage = string.IsNullOrEmpty(item.ImageURL) ? _menuModel.Default32Image : item.ImageURL;
                    if (!string.IsNullOrEmpty(itemimage))
                    {
                        itemimage = HelperUtilities.ConvertFontAwesomeName(itemimage);
                        // Font Awesome icons, chosen by ImageType or by a fas-, far- or fab-
                        // prefix, replace the Image with an IconImage. It is colored from
                        // ImageColor or the default menu icon color, and only its height is set.
                        if (item.ImageType == MenuImageType.FontAwsome
                            || itemimage.StartsWith("fas-", StringComparison.OrdinalIgnoreCase)
                            || itemimage.StartsWith("far-", StringComparison.OrdinalIgnoreCase)
                            || itemimage.StartsWith("fab-", StringComparison.OrdinalIgnoreCase))
                        {
                            var color = HelperUtilities.GetColor(item.ImageColor, AppInfo.MenuIconColor);
                            image = new IconImage
                            {
                                Icon = itemimage,
                                IconColor = color,
                                HorizontalOptions = LayoutOptions.Start,
                                HeightRequest = imageSize
                            };
                            if (centerLayout)
                            {
                                image.HorizontalOptions = LayoutOptions.FillAndExpand;
                            }
                        }
                        else
                        {
                            // Any other name is treated as a URL: every "~" is replaced with
                            // URL_BASE and the image is cached for five days.
                            image.Source = new UriImageSource
                            {
                                Uri = new Uri(itemimage.Replace("~", AppInfo.URL_BASE)),
                                CachingEnabled = true,
                                CacheValidity = new TimeSpan(5, 0, 0, 0),
                            };
                            if (centerLayout)
                            {
                                image.HorizontalOptions = LayoutOptions.Center;
                            }
                        }
                    }
                }
                stack.Children.Add(image);
            }

            //Build Title
            var title = item.Title;
            // Example: title "Inbox" with ShowCount set and sCount 3 becomes "Inbox (3)".
            if (item.ShowCount)
            {
                title += " (" + item.sCount + ")";
            }
            var label = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = fontsize,
                FontAttributes = FontAttributes.Bold,
                Text = title,
            };

            // "MainMenu" entries use an italic title in the back-link color.
            if (item.Controller == "MainMenu")
            {
                label.FontAttributes = FontAttributes.Italic;
                label.TextColor = AppInfo.MenuBackToColor;
            }
            // Both operands are plain bools, so the non-short-circuit | gives the same result as
            // ||.
            if (centerTitle | centerLayout)
            {
                label.HorizontalOptions = LayoutOptions.CenterAndExpand;
            }

            if (showDescription)
            {
                // The description font is two points smaller than the title, for example 14 under
                // a 16 title.
                var desc = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontSize = fontsize - 2,
                    Text = item.Description,
                };
                if (centerTitle | centerLayout)
                {
                    desc.HorizontalOptions = LayoutOptions.CenterAndExpand;
                }
                var titledesc = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Children = { label, desc }
                };
                if (centerLayout)
                {
                    titledesc.HorizontalOptions = LayoutOptions.CenterAndExpand;
                }
                stack.Children.Add(titledesc);
            }
            else
            {
                stack.Children.Add(label);
            }

            if (showCarat)
            {
                stack.Children.Add(new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    Source = ImageSource.FromFile("carat_r.png"),
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                });
            }

            if (hasBorder)
            {
                // The frame is transparent with a gray border and no shadow; its padding is chosen
                // per platform by HelperUtilities.OnPlatform.
                var frame = new Frame
                {
                    Content = stack,
                    BackgroundColor = Color.Transparent,
                    Padding = HelperUtilities.OnPlatform(15, 10),
                    BorderColor = Color.Gray,
                    HasShadow = false,
                };
                return frame;
            }
            else
            {
                return new ContentView
                {
                    Content = stack,
                    Padding = HelperUtilities.OnPlatform(5, 5),
                };
            }
        }

        /// <summary>
        /// Only forwards to the base class; no menu work is done on appearing or disappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
