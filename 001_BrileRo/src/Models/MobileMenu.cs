namespace BrileRo.Models
{
    /// <summary>
    /// One menu entry as the portal sends it. ShowCount and OpenShortcutInNewWindow carry the
    /// matching MenuFlags bits.
    /// </summary>
    public class MobileMenu
    {
        public string MenuID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Controller { get; set; }
        public string Action { get; set; }
        public string ContentLocation { get; set; }
        public string ImageURL { get; set; }
        public string AlternateTitle { get; set; }
        public string AlternateImageURL { get; set; }
        public string ImageColor { get; set; }
        public string BackgroundColor { get; set; }
        public MenuItemType ItemType { get; set; }
        public MenuImageType ImageType { get; set; }
        public MenuStyleType Style { get; set; }
        public MenuSizeType Size { get; set; }
        public bool ShowCount { get; set; }
        public bool OpenShortcutInNewWindow { get; set; }
        public int Count { get; set; }

        /// <summary>
        /// Count as text for the menu list's count label, which is shown only when ShowCount is set.
        /// </summary>
        public string sCount => Count.ToString();
    }
}
