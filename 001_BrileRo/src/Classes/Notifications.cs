/*
 * Fetches the notification summary for a status filter and sets AppInfo.NotificationsWaiting. It
 * then updates App.NotificationCount and hands that count to the platform notifier to display.
 */
using BrileRo.Models;
using BrileRo.Utilities;
using System;
using System.Linq;
using mobile.Models;

namespace BrileRo.Classes {
	public static class Notifications {

		public static void CheckForNotifications() {
			CheckForNotifications(NotificationStatusFlag.NotSentNotSeen);
		}

		/// <summary>
		/// Because this is async void, callers cannot await it, so the parameterless overload
		/// returns before the query finishes.
		/// </summary>
		public static async void CheckForNotifications(NotificationStatusFlag notificationFlag) {
			var response = await NotificationUtilities.GetNotificationSummaryListAsync(notificationFlag);

			// When the call fails or returns no items, the waiting flag is cleared and the count
			// is left unchanged.
			if (response.StatusCode != ApiStatusCode.Success || !response.Data.Items.Any()) {
				AppInfo.NotificationsWaiting = false;
				return;
			}

			AppInfo.NotificationsWaiting = true;

			// These two filters replace the count, and every other filter adds to it. For example,
			// a count of 3 plus 2 NotSentNotSeen items becomes 5.
			if (notificationFlag == NotificationStatusFlag.NotSeen || notificationFlag == NotificationStatusFlag.SentNotSeen) {
				App.NotificationCount = response.Data.Items.Count();
			} else {
				App.NotificationCount += response.Data.Items.Count();
			}

			Notifier.Current.Show(App.NotificationCount);
		}

	}
}
