/*
 * How the app was started: by default or from a notification.
 */
namespace BrileRo.Models {
	public enum StartType {
		Default,
		Notification
	}
}
