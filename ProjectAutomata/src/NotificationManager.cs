/*
 * Keeps the live notifications, grouped into one NotificationCategory per configured category
 * specification, plus a lookup from an optional context object to its notification. Awake builds
 * the categories and the storage-full and missing-input suppression sets, and caches the two
 * matching game options, which are refreshed whenever options are applied. AddNotification refuses
 * notifications during a tutorial or when they are suppressed. Otherwise it files them and raises
 * notificationAdded and a NotificationAddedEvent. RemoveNotification undoes the filing and raises
 * notificationRemoved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class NotificationManager : ManagerBehaviour<NotificationManager>
	{
		public event Action<NotificationCategory, Notification> notificationAdded;
		public event Action<NotificationCategory, Notification> notificationRemoved;
		
		public Notification AddNotification(NotificationSpecification specification, Building target = null, object context = null)
		{
			var notification = new Notification(specification, target, context);
			AddNotification(notification);
			// The notification is returned whether or not it was accepted; the bool overload tells
			// which.
			return notification;
		}

		public bool AddNotification(Notification notification)
		{
			if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
			{
				return false;
			}

			if (IsNotificationSuppressed(notification.specification))
			{
				return false;
			}

			// Throws if the specification's category is not among _categorySpecifications, since
			// this map is only filled in Awake.
			var category = _categoriesBySpecification[notification.specification.category];
			category.notifications.Add(notification);
			if (notification.context != null)
			{
				// A later notification with the same context replaces the earlier one in this
				// lookup; both stay in their category lists.
				_notificationsByContext[notification.context] = notification;
			}
			notificationAdded?.Invoke(category, notification);
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new NotificationAddedEvent(notification));
			return true;
		}

		public void RemoveNotification(Notification notification)
		{
			var category = _categoriesBySpecification[notification.specification.category];
			if (!category.notifications.Remove(notification))
			{
				// Verify it has not mistakenly ended up on another category
				var realParentCategory = FindNotificationParentCategory(notification);
				// A notification found in no category is ignored: no context cleanup and no
				// notificationRemoved event.
				if (realParentCategory == null)
				{
					return;
				}

				Debug.LogErrorFormat(
					"Notification with specification '{0}' was not found in category '{1}' but in category '{2}'!",
					notification.specification.name,
					category.specification.name,
					realParentCategory.specification.name);

				realParentCategory.notifications.Remove(notification);
			}
			if (notification.context != null)
			{
				_notificationsByContext.Remove(notification.context);
			}
			notificationRemoved?.Invoke(category, notification);
		}

		private NotificationCategory FindNotificationParentCategory(Notification notification)
		{
			foreach (var category in categories)
			{
				if (category.notifications.Contains(notification))
				{
					return category;
				}
			}
			return null;
		}

		public bool IsNotificationSuppressed(NotificationSpecification notificationSpecification)
		{
			// A specification is suppressed when it is in the storage-full set with those alerts
			// off, or in the missing-input set with those alerts off; one set matching is enough.
			return (!_storageFullAlertsCache
			        && _storageFullSpecificationsInternal.Contains(notificationSpecification))
			       || (!_missingInputAlertsCache
			           && _missingInputSpecificationsInternal.Contains(notificationSpecification));
		}

		public Notification GetNotificationForContext(object context)
		{
			if (context == null)
			{
				return null;
			}
			
			Notification result;
			// Context keys use the object's own Equals and GetHashCode, so equal context values
			// find the same notification.
			if (!_notificationsByContext.TryGetValue(context, out result))
			{
				return null;
			}

			return result;
		}

		private void Awake()
		{
			// IsNotificationSuppressed reads these cached values instead of GameOptions, and
			// GameOptionsApplied keeps them current.
			_storageFullAlertsCache = GameOptions.storageFullAlerts;
			_missingInputAlertsCache = GameOptions.missingInputAlerts;
			GameOptions.GameOptionsApplied += GameOptionsApplied;
			foreach (var categorySpecification in _categorySpecifications)
			{
				var category = new NotificationCategory
				{
					specification = categorySpecification,
				};
				// A repeated specification in the array overwrites its map entry but still adds a
				// second category to the list.
				_categoriesBySpecification[categorySpecification] = category;
				categories.Add(category);
			}

			foreach (var storageFullSpecification in storageFullSpecifications)
			{
				_storageFullSpecificationsInternal.Add(storageFullSpecification);
			}

			foreach (var missingInputSpecification in missingInputSpecifications)
			{
				_missingInputSpecificationsInternal.Add(missingInputSpecification);
			}
		}

		private void GameOptionsApplied()
		{
			_storageFullAlertsCache = GameOptions.storageFullAlerts;
			_missingInputAlertsCache = GameOptions.missingInputAlerts;
		}

		protected override void OnDestroy()
		{
			// Unsubscribes from the static options event so the destroyed manager is not called
			// again.
			GameOptions.GameOptionsApplied -= GameOptionsApplied;
			base.OnDestroy();
		}

		public readonly List<NotificationCategory> categories = new List<NotificationCategory>();
		private readonly Dictionary<NotificationCategorySpecification, NotificationCategory> _categoriesBySpecification = new Dictionary<NotificationCategorySpecification, NotificationCategory>();
		private readonly Dictionary<object, Notification> _notificationsByContext = new Dictionary<object, Notification>();
		
		private bool _storageFullAlertsCache;
		private bool _missingInputAlertsCache;

		[SerializeField] private NotificationCategorySpecification[] _categorySpecifications;
		
		[SerializeField]
		[GameDataObjectProperty(typeof(NotificationSpecification))]
		private NotificationSpecification[] storageFullSpecifications;
		
		[SerializeField]
		[GameDataObjectProperty(typeof(NotificationSpecification))]
		private NotificationSpecification[] missingInputSpecifications;
		
		private HashSet<NotificationSpecification> _storageFullSpecificationsInternal = new HashSet<NotificationSpecification>();
		private HashSet<NotificationSpecification> _missingInputSpecificationsInternal = new HashSet<NotificationSpecification>();
	}
}
