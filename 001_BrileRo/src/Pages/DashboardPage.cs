/*
 * Builds a dashboard of tiles, one per menu item, either from a menu fetched by id or from one
 * passed in directly. CreateView gives each item a framed tile with a tappable title bar and, for
 * known controller names, an embedded content view. RotateView then places the tiles in one
 * column, or in a two-by-two layout on tablets and in landscape, and runs again on every size
 * change. Tapping a title opens the matching full page inside the enclosing NavigationPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using BrileRo.Models;
using BrileRo.Utilities;
using BrileRo.ContentViews;
using BrileRo.Helpers;
using mobile.Models;

namespace BrileRo.Pages
{
    /// <summary>
    /// Styled Dashboard grid view page.
    /// </summary>
    public class DashboardPage : HeaderPage
    {
        /// <summary>
        /// Constructs the DashboardPage header page by calling the base (HeaderPage)
        /// constructor, performing an API call to get the list of views, and 
        /// calling RetrieveAndCreateView to populate the individual views.
        /// <param name="menuId">menuId of dashboard page</param>
        /// </summary>
        public DashboardPage(string menuId)
            : base(new HeaderPageParms { ScrollEnabled = false })
        {
            // RetrieveAndCreateView is async void, so the constructor returns before the tiles
            // exist and the page stays empty until the response arrives.
            RetrieveAndCreateView(menuId);
        }

        public DashboardPage(DashboardItems dashboardMenu)
    : base(new HeaderPageParms { ScrollEnabled = false })
        {
            CreateView(dashboardMenu);
        }

        public async void RetrieveAndCreateView(string menuId)
        {
            // If the status is anything other than Success, no view is built and the page keeps no
            // content.
            ApiResponse<DashboardItems> response = await APIUtilities.GetDashboardItemsAsync(menuId);
            if (response.StatusCode == ApiStatusCode.Success)
            {
                CreateView(response.Data);
            }
        }
        public void CreateView(DashboardItems dashboardMenu)
        {
            // The count sizes the initial row definitions, one equal star row per item; RotateView
            // later replaces them.
            int numItems = dashboardMenu.List.Count;

            Grid gridView = new Grid
            {
                Padding = new Thickness(10, 5, 10, 5),
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }
            };

            // With zero items no rows are added, no tiles are added and RotateView returns at
            // once, leaving an empty grid as the content.
            for (var i = 0; i < numItems; i++)
            {
                gridView.RowDefinitions.Add(
                   new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                   );
            }

            int row = 0;

            foreach (MobileMenu item in dashboardMenu.List)
            {
                Xamarin.Forms.StackLayout titleBar = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = AppInfo.MainMenuHeading,
                    Padding = new Thickness(0, 5),
                    Children =
                    {
                        new Label
                        {
                            // The title bar is built for every item, so an item with an unknown
                            // controller still gets a tile that holds only its tappable heading.
                            Text = item.Title,
                            TextColor = AppInfo.MainMenuHeadingText,
                            FontSize = 14,
                            HorizontalOptions = LayoutOptions.CenterAndExpand
                        }
                    }
                };

                var titleTap = new TapGestureRecognizer();
                // The lambda captures the loop's item so each title bar opens the page for its own
                // menu entry.
                titleTap.Tapped += (sender, e) => OnTitleTapped(sender, e, item);
                titleBar.GestureRecognizers.Add(titleTap);

                StackLayout tileStack = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0,
                    Padding = new Thickness(0),
                    Children =
                    {
                        titleBar,
                    },
                };


                // Controller picks the embedded view; the same name also picks the full page in
                // OnTitleTapped, so a new controller needs a case in both switches.
                switch (item.Controller)
                {
                    case "Announcement":
                        tileStack.Children
                          .Add(new AnnouncementView(true, item.Title)
                          {
                              HorizontalOptions = LayoutOptions.FillAndExpand,
                              VerticalOptions = LayoutOptions.FillAndExpand,
                          });
                        break;

                    case "TargetedMessage":
                        tileStack.Children
                          .Add(new TargetedMessageView(true, item.Title)
                          {
                              HorizontalOptions = LayoutOptions.FillAndExpand,
                              VerticalOptions = LayoutOptions.FillAndExpand,
                          });
                        break;
                    case "Messaging":
                        tileStack.Children
                          .Add(new MessagingView(true, item.Title)
                          {
                              HorizontalOptions = LayoutOptions.FillAndExpand,
                              VerticalOptions = LayoutOptions.FillAndExpand,
                          });
                        break;
                    case "Calendar":
                        tileStack.Children
                          .Add(new CalendarView(item, true)
                          {
                              HorizontalOptions = LayoutOptions.FillAndExpand,
                              VerticalOptions = LayoutOptions.FillAndExpand,
                          });
                        break;
                    case "Blog":
                        tileStack.Children
                          .Add(new BlogView(true, item.Title, item.MenuID)
                          {
                              HorizontalOptions = LayoutOptions.FillAndExpand,
                              VerticalOptions = LayoutOptions.FillAndExpand,
                          });
                        break;
                    // These three names share one web view, whose address HttpUtilities.FormatUrl
                    // builds from the menu id, controller and action.
                    case "CustomContent":
                    case "RemoteContent":
                    case "Shortcut":
                        tileStack.Children
                            .Add(new WebViewView(HttpUtilities.FormatUrl(item.MenuID, item.Controller, item.Action))
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand
                            });
                        break;
                    default:
                        break;
                }

                // Each tile goes in column 0 at its item's index, so child order in the grid
                // matches the menu order that RotateView depends on.
                gridView.Children.Add(new Frame
                {
                    Content = tileStack,
                    BorderColor = Color.Black,
                    Padding = new Thickness(1),
                    HasShadow = false,
                    // Column & Row
                }, 0, row);

                row++;
            }

            // The layout is arranged once before the content is set, so the first frame already
            // matches the current orientation.
            RotateView(gridView);

            HeaderPageContent = gridView;

            // Attach an event to rotate device on phones
            SizeChanged += (sender, e) => { RotateView(gridView); };

        }
        /// <summary>
        /// Child 0 is never moved and stays at column 0, row 0; only children 1 to 3 are
        /// repositioned in landscape.
        /// </summary>
        private void RotateView(Grid grid)
        {
            var childCount = grid.Children.Count();
            // A single tile already fills the one-row, one-column grid, so no layout change is
            // needed.
            if (childCount <= 1) return;

            // Tablets always get the two-column layout, whatever their orientation.
            var isLandscape = Device.Idiom == TargetIdiom.Tablet || PageUtilities.IsLandscape(this);

            // Definitions are rebuilt from scratch so repeated calls on size changes don't pile up
            // extra rows or columns.
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();

            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            if (isLandscape)
            {
                if (childCount > 1)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    // Adding an existing child with a column and row moves it to that cell; here
                    // the second tile goes to the right of the first.
                    grid.Children.Add(grid.Children[1], 1, 0);
                }

                if (childCount > 2)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(grid.Children[2], 0, 1);

                    if (childCount > 3)
                    {
                        grid.Children.Add(grid.Children[3], 1, 1);
                    }
                    else
                    {
                        // With exactly three tiles, for example, tile 0 sits at (0,0), tile 2 at
                        // (0,1) and tile 1 spans both rows on the right.
                        Grid.SetRowSpan(grid.Children[1], 2);
                    }
                }
            }
            else
            {
                // In portrait the tiles stack down the single column, tile i going to row i with
                // one equal star row added for each.
                for (int i = 1; i < childCount; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                    grid.Children.Add(grid.Children[i], 0, i);
                }
            }
        }
        private void OnTitleTapped(object sender, EventArgs e, MobileMenu item)
        {
            // Every switch branch replaces this placeholder page.
            Page childPage = new Page();

            switch (item.Controller)
            {
                case "Calendar":
                    // Each named page except MenuPage derives from HeaderPage here, which makes
                    // the cast valid and puts the item's title in its header.
                    childPage = new CalendarPage(item);
                    ((HeaderPage)childPage).HeaderLabel = item.Title;
                    break;
                case "Announcement":
                    childPage = new AnnouncementPage();
                    ((HeaderPage)childPage).HeaderLabel = item.Title;
                    break;
                case "TargetedMessage":
                    childPage = new TargetedMessagePage();
                    ((HeaderPage)childPage).HeaderLabel = item.Title;
                    break;
                case "Messaging":
                    childPage = new MessagingPage();
                    ((HeaderPage)childPage).HeaderLabel = item.Title;
                    break;
                case "Blog":
                    childPage = new BlogPage(item.MenuID);
                    ((HeaderPage)childPage).HeaderLabel = item.Title;
                    break;
                case "CampusMap":
                    childPage = new MapOverviewPage(item.MenuID);
                    ((HeaderPage)childPage).HeaderLabel = item.Title;
                    break;
                case "CampusTour":
                    childPage = new TourOverviewPage(item.MenuID);
                    ((HeaderPage)childPage).HeaderLabel = item.Title;
                    break;
                case "MenuPage":
                    childPage = new MenuPage();
                    break;
                default:
                    // Any other controller opens a web page at a fixed path, so MenuID 12 with
                    // controller Forms gives APP_BASE followed by m/12/Forms/Index.
                    childPage = new WebViewPage(AppInfo.APP_BASE + "m/" + item.MenuID + "/" + item.Controller + "/Index");
                    childPage.IsBusy = false;
                    break;
            }

            // The navigation bar shows either the app's title image or its display name, never
            // both.
            if (AppInfo.DisplayTitleImage)
            {
                NavigationPage.SetTitleIcon(childPage, AppInfo.TitleImage);
            }
            else
            {
                childPage.Title = AppInfo.DisplayName;
            }
            
            childPage.Icon = AppInfo.MenuIcon;

            Xamarin.Forms.View view = (Xamarin.Forms.View)sender;
            // The tapped view's enclosing NavigationPage is looked up; without one the tap is
            // ignored.
            var navPage = PageUtilities.GetPage<NavigationPage>(view);
            if (navPage == null) return;
            // The push is not awaited, so the handler returns before the navigation finishes.
            PageUtilities.PushPageNoBackAsync(navPage, childPage);
        }

    }
}
