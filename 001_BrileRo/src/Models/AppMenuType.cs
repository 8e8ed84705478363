/*
 * Two menu presentation modes, flyout or full page, stored as a short.
 */
namespace BrileRo.Models {
	public enum AppMenuType : short {
		FlyOut,
		FullPage
	}
}
