// Stand-in for Plugin.Iconize's Android renderer of IconImage.
using Android.Content;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Plugin.Iconize.IconImage), typeof(Plugin.Iconize.IconImageRenderer))]

namespace Plugin.Iconize
{
    /// <summary>
    /// Draws no icon, unlike the plugin.
    /// </summary>
    public class IconImageRenderer : ImageRenderer
    {
        public IconImageRenderer(Context context) : base(context)
        {
        }
    }
}
