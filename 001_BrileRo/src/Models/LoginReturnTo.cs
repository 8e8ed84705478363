/*
 * Where to go after login: the default destination or notifications.
 */
namespace BrileRo.Models {
	public enum LoginReturnTo {
		Default,
		Notifications
	}
}
