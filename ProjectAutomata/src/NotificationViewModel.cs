/*
 * Wraps one notification for display. The colour is fixed at construction from the palette entry
 * for the specification's priority. The icon falls back to the specification's icon, and the
 * description is built on first read and cached.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class NotificationViewModel
	{
		public Notification notification { get; private set; }
		public Color color { get; private set; }
		public SVGAsset icon => notification.icon ?? notification.specification.icon;
		public string title => notification.message;

		public string description
		{
			get
			{
				// An empty result is not cached, so an empty description is rebuilt on every read.
				if (string.IsNullOrEmpty(_description))
				{
					_description = notification.GetDescription();
				}

				return _description;
			}
		}

		public NotificationViewModel(Notification notification, NotificationManagerViewModel notificationManagerViewModel)
		{
			this.notification = notification;
			_notificationManagerViewModel = notificationManagerViewModel;
			color = _notificationManagerViewModel.GetColorForPriority(notification.specification.priority);
		}
		
		public void DismissNotification()
		{
			ManagerBehaviour<NotificationManager>.instance.RemoveNotification(notification);
		}

		public void HandleClick()
		{
			_notificationManagerViewModel.HandleNotificationClick(notification);
		}

		private NotificationManagerViewModel _notificationManagerViewModel;
		private string _description;
	}
}
