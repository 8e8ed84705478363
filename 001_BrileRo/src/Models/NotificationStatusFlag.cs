/*
 * Sequential notification filter codes from 0 to 5. This is not a [Flags] enum, so the values
 * cannot be combined.
 */
namespace BrileRo.Models {
	public enum NotificationStatusFlag {
		NotSentNotSeen = 0,
		SentNotSeen = 1,
		NotSeen = 2,
		SentSeen = 3,
		NotSeenAndFavorite = 4,
		All = 5
	}
}
