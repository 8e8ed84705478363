using Xamarin.Forms;

namespace BrileRo.Renderers
{
    /// <summary>
    /// A label whose Text is HTML; the platform HtmlLabelRenderer renders the markup, its images
    /// and links.
    /// </summary>
    public class HtmlLabel : Label
    {
    }
}
