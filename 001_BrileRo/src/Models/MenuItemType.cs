/*
 * Menu item kinds stored as a short with explicit codes. Unknown is -1, and 1, 2, 17–49 and 53–99
 * have no member.
 */
namespace BrileRo.Models {
	public enum MenuItemType : short {
		Unknown = -1,
		Base = 0,
		Shortcut = 3,
		SubMenu = 4,
		Category = 5,
		SubCategory = 6,
		GroupDivider = 7,
		Login = 8,
		StudentCenter = 9,
		CenterMainCategory = 10,
		FacultyCenter = 11,
		AdmissionsCenter = 12,
		RowDivider = 13,
		CenterFeed = 14,
		CenterQuickLink = 15,
		CenterMainFeed = 16,
		AppPage = 50,
		AppView = 51,
		Dashboard = 52,
		PopPage = 100
	}
}
