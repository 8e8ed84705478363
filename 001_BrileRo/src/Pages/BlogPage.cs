using BrileRo.ContentViews;
using BrileRo.Models;

namespace BrileRo.Pages
{
    public class BlogPage : HeaderPage
    {
        // Display a single blog entry
        public BlogPage(Blog blog)
        {
            HeaderPageContent = new BlogView(blog);
        }

        // The blog list of the given menu
        public BlogPage(string menuId) : base(new HeaderPageParms { ScrollEnabled = false })
        {
            HeaderPageContent = new BlogView(menuId);
        }
    }
}
