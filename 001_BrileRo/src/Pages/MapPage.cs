/*
 * Shows a campus map entry's URL in a non-scrolling web view, with the entry's description as the
 * header title.
 */
using BrileRo.ContentViews;
using BrileRo.Models;

namespace BrileRo.Pages
{
    public class MapPage : HeaderPage
    {
        // The map entry's own page
        public MapPage(CampusMapDetail mapDetail) : base(new HeaderPageParms { ScrollEnabled = false })
        {
            HeaderLabel = mapDetail.Description;
            HeaderPageContent = new WebViewView(mapDetail.Url);
        }
    }
}
