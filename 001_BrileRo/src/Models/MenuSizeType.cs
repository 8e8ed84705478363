/*
 * Five menu size options, stored as a short and numbered from 0.
 */
namespace BrileRo.Models {
	public enum MenuSizeType : short {
		Single, 
		Double,
		Triple,
		Half,
		TextLarge
	}
}
