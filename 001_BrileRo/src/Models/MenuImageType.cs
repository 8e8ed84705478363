/*
 * Menu image sources: none, a URL icon, a URL image or a font icon.
 */
namespace BrileRo.Models {
	public enum MenuImageType : short {
		None,
		UrlIcon,
		UrlImage,
		FontAwsome
	}
}
