/*
 * Theme choices stored as a short: default, light or dark.
 */
namespace BrileRo.Models {
	public enum ThemeType : short {
		Default, 
		Light, 
		Dark
	}
}
