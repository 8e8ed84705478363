using System.Collections.Generic;

namespace BrileRo.Models
{
    /// <summary>
    /// A menu level: its entries, the default images for entries without one, and the submenus
    /// around it (Parent, Grandparent and Main).
    /// </summary>
    public class MenuViewModel
    {
        public IList<MobileMenu> MenuList { get; set; }
        public bool ShowImages { get; set; }
        public string DefaultImage { get; set; }
        public string Default32Image { get; set; }
        public string Default48Image { get; set; }
        public SubMenu Parent { get; set; }
        public SubMenu Grandparent { get; set; }
        public SubMenu Main { get; set; }
    }

    public class SubMenu
    {
        public string MenuID { get; set; }
        public string ParentMenuID { get; set; }
        public string Title { get; set; }
    }

    public class AppMenuModel
    {
        public IList<SubMenu> SubMenus { get; set; }
    }
}
