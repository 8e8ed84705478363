/*
 * Shows blog posts in one of three states: a no-posts message, one post in full, or a selectable
 * list. The constructors either fetch posts for a menu id through DisplayView, take a ready list
 * through DisplayList, or show one post through DisplayMessage. DisplayList hands off to
 * DisplayMessage when exactly one post arrives. Dashboard mode, set only by the three-argument
 * constructor, shortens long lists and makes a single post tappable. Choosing a list row or
 * tapping the post pushes a BlogPage onto the enclosing NavigationPage.
 */
using BrileRo.Helpers;
using BrileRo.Models;
using BrileRo.Pages;
using BrileRo.Renderers;
using BrileRo.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace BrileRo.ContentViews
{
    public partial class BlogView : ContentView
    {
        /// <summary>
        /// Set only by the three-argument constructor; the other constructors leave it false, which
        /// turns off list trimming and the single-post tap.
        /// </summary>
        private readonly bool _isDashboard;
        private readonly string _title;
        /// <summary>
        /// Used by OnItemClicked when the "more" entry is chosen; it is null unless the
        /// three-argument constructor ran.
        /// </summary>
        private readonly string _menuIdStr;

        public BlogView()
        {
            InitializeComponent();
            DisplayView(Guid.Empty.ToString());
        }

        public BlogView(string menuIdStr)
        {
            InitializeComponent();
            DisplayView(menuIdStr);
        }

        public BlogView(bool isDashboard, string title, string menuIdStr)
        {
            InitializeComponent();
            _isDashboard = isDashboard;
            _title = title;
            _menuIdStr = menuIdStr;
            DisplayView(menuIdStr);
        }

        public BlogView(IList<Blog> blogList)
        {
            InitializeComponent();
            DisplayList(blogList);
        }

        public BlogView(Blog blog)
        {
            InitializeComponent();
            DisplayMessage(blog);
        }

        /// <summary>
        /// Being async void, it cannot be awaited by the constructors, so the constructor returns
        /// before the fetch ends and Content is filled in later.
        /// </summary>
        public async void DisplayView(string menuIdStr)
        {
            // An empty-guid id shows the empty state at once, but execution still falls through to
            // the fetch, whose result then replaces it.
            if (menuIdStr == Guid.Empty.ToString())
            {
                DisplayList(new List<Blog>());
            }

            var response = await APIUtilities.GetBlogListAsync(menuIdStr);
            if (response.StatusCode == mobile.Models.ApiStatusCode.NetworkFailure)
            {
                Content = new ErrorView(null, "Network Error", response.StatusText);
                return;
            }
            // Any status other than Success or NetworkFailure becomes an empty list, so the user
            // sees the no-posts message rather than an error.
            var result = response.StatusCode == mobile.Models.ApiStatusCode.Success ? response.Data.ToList() : new List<Blog>();
            DisplayList(result);
        }

        public void DisplayList(IList<Blog> blogList)
        {
            if (!blogList.Any())
            {
                NoBlogMsg.Text = AppInfo.NoBlog;
                NoBlogLayout.IsVisible = true;
                OneBlogLayout.IsVisible = false;
                BlogListView.IsVisible = false;
                return;
            }

            // A single post skips the list and is shown in full.
            if (blogList.Count == 1)
            {
                DisplayMessage(blogList.FirstOrDefault());
                return;
            }

            NoBlogLayout.IsVisible = false;
            OneBlogLayout.IsVisible = false;
            BlogListView.IsVisible = true;
            // Example: on the dashboard, 7 posts show the first 4 plus the "more" entry, 5 rows in
            // all; exactly 4 posts are shown unchanged.
            if (_isDashboard && blogList.Count > 4)
            {
                var smallList = blogList.Take(4).ToList();
                // The "more" entry has an empty Id; OnItemClicked relies on that to open the
                // menu's BlogPage instead of a post page.
                smallList.Add(new Blog { Headline = Globalization.TXT_DISPLAY_MORE, Id = Guid.Empty, PortletID = Guid.Empty });
                BlogListView.ItemsSource = smallList;
            }
            else
            {
                BlogListView.ItemsSource = blogList;
            }
        }

        public async void DisplayMessage(Blog blogItem)
        {
            // A signed-in user's authorization is checked again first; only a network failure
            // stops here, and every other status goes on to show the post.
            if (UserInfo.IsAuthenticated)
            {
                var response = await LoginUtilities.IsAuthorized();
                if (response.StatusCode == mobile.Models.ApiStatusCode.NetworkFailure)
                {
                    Content = new ErrorView(null, "Network Error", response.StatusText);
                    return;
                }
            }
            NoBlogLayout.IsVisible = false;
            OneBlogLayout.IsVisible = true;
            BlogListView.IsVisible = false;


            // With no author, the label is left empty.
            var author = blogItem.Author != null
                            ? "From " + blogItem.Author.FirstName + " " + blogItem.Author.LastName
                            : "";

            FromLabel.TextColor = AppInfo.SubText;
            FromLabel.Text = author;
            // Both the date and the time are shown in local time.
            DateLabel.Text = blogItem.LastModified.ToLocalTime().ToString("d") + " " + blogItem.LastModified.ToLocalTime().ToString("t");
            DateLabel.TextColor = AppInfo.SubText;
            HtmlDescription.Text = blogItem.Content;
            TitleLabel.Text = blogItem.Headline;
            // Only in dashboard mode does tapping the single post open it on its own page.
            if (_isDashboard)
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += (sender, e) =>
                {
                    var navigationpage = PageUtilities.GetPage<NavigationPage>(this);
                    if (navigationpage == null)
                    {
                        return;
                    }
                    var page = new BlogPage(blogItem)
                    {
                        HeaderLabel = _isDashboard ? _title : (PageUtilities.GetPage<BlogPage>(this))?.HeaderLabel
                    };
                    PageUtilities.PushPageNoBackAsync(navigationpage, page);
                };
                TapLayout.GestureRecognizers.Add(tapGestureRecognizer);
            }
        }


        void OnItemClicked(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises this event again with null, which this check
            // ignores.
            if (e.SelectedItem == null) return;
            var blog = (Blog)e.SelectedItem;
            var navigationpage = PageUtilities.GetPage<NavigationPage>(this);
            if (navigationpage == null)
            {
                return;
            }
            // A real post opens its own page; the "more" entry, whose Id is empty, opens the blog
            // page for _menuIdStr.
            var page = blog.Id != Guid.Empty ? new BlogPage(blog) : new BlogPage(_menuIdStr);
            page.HeaderLabel = _isDashboard ? _title : (PageUtilities.GetPage<BlogPage>(this))?.HeaderLabel;
            PageUtilities.PushPageNoBackAsync(navigationpage, page);
            // Clearing the selection lets the same row be chosen again later.
            BlogListView.SelectedItem = null;
        }
    }
}
