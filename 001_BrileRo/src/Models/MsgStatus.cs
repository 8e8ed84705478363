/*
 * Message read state: Unseen is 0 and Seen is 1.
 */
namespace BrileRo.Models {
	public enum MsgStatus {
		Unseen,
		Seen
	}
}
