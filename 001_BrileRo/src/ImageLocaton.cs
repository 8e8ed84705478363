/*
 * Lists four image placement positions, stored as a short.
 */
namespace BrileRo {
	public enum ImageLocaton : short {
		Centered,
		BottomLeft,
		BottomCenter,
		BottomRight
	}
}
