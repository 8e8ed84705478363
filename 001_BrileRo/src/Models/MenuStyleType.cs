/*
 * Eight menu layout styles, stored as a short and numbered from 0.
 */
namespace BrileRo.Models {
	public enum MenuStyleType : short {
		Single,
		Center,
		Double,
		Springboard,
		Button,
		Banner,
		Plain,
		Tile
	}
}
