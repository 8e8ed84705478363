/*
 * View background options: none or an image.
 */
namespace BrileRo {
	public enum ViewBackground {
		None,
		Image
	}
}
