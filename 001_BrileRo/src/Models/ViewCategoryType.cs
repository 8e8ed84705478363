/*
 * View category codes stored as a short, with no members for 3 or 6–19.
 */
namespace BrileRo.Models {
	public enum ViewCategoryType : short {
		JICSPortlet = 0,
		GoViews = 1,
		MenuFormat = 2,
		SubMenu = 4,
		Feed = 5,
		AppScreen = 20
	}
}
