/*
 * Backs the notification UI. It builds one NotificationCategoryViewModel per manager category on
 * first access and exposes only the categories that currently hold notifications. Clicks are
 * routed to the NotificationClickHandler on the same GameObject, and the UI can toggle or clear a
 * category. Once the world is ready it listens for new notifications and plays a sound, at most
 * once per timeBetweenNotificationSounds of unscaled time and only when alert audio is on.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	using UnityEngine;
	using UnityEngine.Serialization;

	public class NotificationManagerViewModel : MonoBehaviour, IWorldReadyListener
	{
		[FormerlySerializedAs("_notificationAddedSound")]
		public ThemedAudioEvent notificationAddedSound;
		public float timeBetweenNotificationSounds = 1f;
		
		[FormerlySerializedAs("_colors")]
		public NotificationPriorityColorPalette colors;
		
		public IList<NotificationCategoryViewModel> categories
		{
			get
			{
				// Lazy initialization
				if (_categories.Count == 0 && ManagerBehaviour<NotificationManager>.instance != null)
				{
					foreach (var category in ManagerBehaviour<NotificationManager>.instance.categories)
					{
						var viewModel = new NotificationCategoryViewModel(category, this);
						_categories.Add(viewModel);
					}
				}

				// The visible list is rebuilt on every get, so a reference kept by a caller
				// changes with each read.
				_visibleCategories.Clear();
				foreach (var category in _categories)
				{
					if (category.notifications.Count > 0)
					{
						_visibleCategories.Add(category);
					}
				}

				return _visibleCategories;
			}
		}
		
		public Color GetColorForPriority(NotificationPriority priority)
		{
			return colors.GetColorForPriority(priority);
		}

		public void ToggleCategory(NotificationCategoryViewModel category)
		{
			foreach (var otherCategory in categories)
			{
				// Only visible categories are touched: the given one flips, and every other one
				// collapses, so clicking an already expanded category leaves all collapsed.
				otherCategory.expanded = otherCategory == category && !otherCategory.expanded;
			}
		}

		public void ClearCategory(NotificationCategoryViewModel category)
		{
			// We need to copy the enumerable since the notification list shrinks while it is being iterated over
			foreach (var notification in new List<NotificationViewModel>(category.notifications))
			{
				notification.DismissNotification();
			}
		}

		public void HandleNotificationClick(Notification notification)
		{
			_notificationClickHandler.HandleNotificationClick(notification);
		}

		private void OnNotificationAdded(NotificationCategory category, Notification notification)
		{
			if (GameOptions.alertsAudio != OnOffSetting.ON)
			{
				return;
			}

			var now = Time.unscaledTime;
			// The timestamp starts at negative infinity, so the first notification always plays;
			// with the 1 s default, a second one 0.4 s later stays silent.
			if (now - _soundPlayedTimestamp >= timeBetweenNotificationSounds)
			{
				SoundManager.instance.PlayOneShot(
					notificationAddedSound,
					volume: GameOptions.soundEffectsValue);

				_soundPlayedTimestamp = now;
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			ManagerBehaviour<NotificationManager>.instance.notificationAdded += OnNotificationAdded;
		}

		private void Awake()
		{
			_notificationClickHandler = GetComponent<NotificationClickHandler>();
		}
		
		private void OnDestroy()
		{
			if (ManagerBehaviour<NotificationManager>.instance)
			{
				ManagerBehaviour<NotificationManager>.instance.notificationAdded -= OnNotificationAdded;
			}
		}

		private readonly List<NotificationCategoryViewModel> _categories = new List<NotificationCategoryViewModel>();
		private readonly List<NotificationCategoryViewModel> _visibleCategories = new List<NotificationCategoryViewModel>();
		private NotificationClickHandler _notificationClickHandler;
		private float _soundPlayedTimestamp = Single.NegativeInfinity;
	}
}
