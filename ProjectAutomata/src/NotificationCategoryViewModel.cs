/*
 * Presents one notification category to the UI and mirrors its notifications as view models. The
 * constructor subscribes to the NotificationManager's added and removed events. Each handler
 * ignores other categories, then wraps or unwraps the notification. _viewModelMap lets removal
 * find the view model created for a given notification. The display flags are derived from
 * expanded and the notification count for the view's bindings.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class NotificationCategoryViewModel
	{
		public string categoryName => category.specification.categoryName;
		public IList<NotificationViewModel> notifications => _notifications;
		public NotificationCategory category { get; set; }
		public int count => notifications.Count;
		public bool expanded { get; set; }
		public bool hasNotification => count > 0;
		public bool displayCollapsed => !expanded;
		public bool displayExpanded => expanded;
		public bool displayExpandedAndNoNotifications => hasNotification && expanded;

		public NotificationCategoryViewModel(NotificationCategory category, NotificationManagerViewModel notificationManagerViewModel)
		{
			this.category = category;
			_notificationManagerViewModel = notificationManagerViewModel;
			ManagerBehaviour<NotificationManager>.instance.notificationAdded += OnNotificationAdded;
			ManagerBehaviour<NotificationManager>.instance.notificationRemoved += OnNotificationRemoved;
		}
		
		private void OnNotificationAdded(NotificationCategory category, Notification notification)
		{
			if (this.category != category)
			{
				return;
			}
			
			var viewModel = new NotificationViewModel(notification, _notificationManagerViewModel);
			_notifications.Add(viewModel);
			_viewModelMap[notification] = viewModel;
		}

		private void OnNotificationRemoved(NotificationCategory category, Notification notification)
		{
			if (this.category != category)
			{
				return;
			}
			
			// The notification must have come through OnNotificationAdded first; otherwise the
			// dictionary indexer throws.
			_notifications.Remove(_viewModelMap[notification]);
			_viewModelMap.Remove(notification);
		}
		
		private readonly NotificationManagerViewModel _notificationManagerViewModel;
		private readonly List<NotificationViewModel> _notifications = new List<NotificationViewModel>();
		private readonly Dictionary<Notification, NotificationViewModel> _viewModelMap = new Dictionary<Notification, NotificationViewModel>();
	}
}
