/*
 * Options for page constructors; the header options add scrolling (on by default), a background
 * and the kabob icon.
 */
namespace BrileRo.Pages
{
    public class BusyPageParms
    {
        public bool ShowNotificationIcon { get; set; } = true;
    }

    public class HeaderPageParms : BusyPageParms
    {
        public bool ScrollEnabled { get; set; } = true;
        public ViewBackground Background { get; set; }
        public bool ShowKabobIcon { get; set; }
    }
}
