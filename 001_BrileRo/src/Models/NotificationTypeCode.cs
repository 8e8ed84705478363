/*
 * How a notification is delivered: none, local or push.
 */
namespace BrileRo.Models {
	public enum NotificationTypeCode {
		None,
		Local,
		Push
	}
}
