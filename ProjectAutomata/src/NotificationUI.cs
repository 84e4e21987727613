/*
 * Holds data for a notification list: one filter entry per NotificationSpecification asset, built
 * in Awake with a count of zero, a list of entries that wrap single notifications, and the filter
 * entry chosen through SelectEntry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class NotificationUI : ManagerBehaviour<NotificationUI>
	{
		public string filterType
		{
			get
			{
				return null;
			}
		}

		public void SelectEntry(NotificationUI.NotificationUIFilterEntry select)
		{
			selectedFilterEntry = select;
		}

		public void Awake()
		{
			notifications = new List<NotificationUI.NotificationUIEntry>();
			filterEntries = GameData.instance.GetAssets<NotificationSpecification>(null).Select((NotificationSpecification nt) => new NotificationUI.NotificationUIFilterEntry
			{
				specification = nt,
				count = 0
			}).ToList();
			_lastFilterType = filterType;
		}

		public void Update()
		{
		}

		public void OpenFromCategory(string name)
		{
		}

		/// <summary>
		/// Returns the entry already wrapping this notification, or creates and appends one, so
		/// repeated calls for the same notification give back the same entry; the search is linear
		/// over the list.
		/// </summary>
		private NotificationUI.NotificationUIEntry GetEntry(Notification instance)
		{
			foreach (NotificationUI.NotificationUIEntry notificationUIEntry in notifications)
			{
				if (notificationUIEntry.instance == instance)
				{
					return notificationUIEntry;
				}
			}
			NotificationUI.NotificationUIEntry newEntry = new NotificationUI.NotificationUIEntry
			{
				instance = instance
			};
			notifications.Add(newEntry);
			return newEntry;
		}

		public List<NotificationUI.NotificationUIEntry> notifications;

		public List<NotificationUI.NotificationUIFilterEntry> filterEntries;

		public NotificationUI.NotificationUIFilterEntry selectedFilterEntry;

		private string _lastFilterType;

		[Serializable]
		public class NotificationUIEntry
		{
			public string type
			{
				get
				{
					return null;
				}
			}

			/// <summary>
			/// Reads straight from the wrapped notification, so instance must be set first.
			/// </summary>
			public string message
			{
				get
				{
					return instance.message;
				}
			}

			public Notification instance;

			private Building typeBuilding;
		}

		/// <summary>
		/// Filter row for one notification specification; hasEntries is true only while count is
		/// above zero.
		/// </summary>
		public class NotificationUIFilterEntry
		{
			public bool hasEntries
			{
				get
				{
					return count > 0;
				}
			}

			public NotificationSpecification specification;

			public int count;

			public bool isSelected;
		}
	}
}
