/*
 * Platform contract for starting and stopping notifications, registering and checking push
 * delivery, showing a count and clearing the badge.
 */
using System.Threading.Tasks;

namespace BrileRo.Interfaces {
	public interface INotifierService {
		void StartNotifications();
		void StopNotifications();
		Task<string> RegisterPushNotification();
		Task<string> CheckPushRegistration();
		bool UnRegisterPushNotification();
		void Show(int notificationCount);
		void ClearBadge();
	}
}
