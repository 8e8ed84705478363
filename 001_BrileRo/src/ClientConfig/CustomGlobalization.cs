/*
 * Provides a globalization setup hook whose method has an empty body.
 */
namespace BrileRo.ClientConfig {
	public static class CustomGlobalization {
			public static void SetCustomGlobalizations() {
			}
	}
}
