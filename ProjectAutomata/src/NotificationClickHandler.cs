/*
 * Reacts to a clicked notification. A research-completed notification opens the tech tree panel,
 * and any other moves the camera to its target building's tile when it has one. Afterwards the
 * notification is removed from the manager if its specification sets dismissWhenClicked.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class NotificationClickHandler : MonoBehaviour
	{
		[SerializeField] private string _techTreePanelId = "Tech Tree";
		
		[SerializeField]
		[GameDataObjectProperty(typeof(NotificationSpecification))]
		private NotificationSpecification _researchCompletedNotification;
		
		public void HandleNotificationClick(Notification notification)
		{
			if (notification.specification == _researchCompletedNotification)
			{
				HandleResearchCompletedNotificationClick();
			}
			else 
			{
				HandleGenericNotificationClick(notification);
			}

			if (notification.specification.dismissWhenClicked)
			{
				ManagerBehaviour<NotificationManager>.instance.RemoveNotification(notification);
			}
		}

		private void HandleGenericNotificationClick(Notification notification)
		{
			var targetBuilding = notification.target;
			// A notification without a target building only gets the dismiss step.
			if (targetBuilding == null)
			{
				return;
			}

			var tileIndex = Tile.GetIndex(targetBuilding.transform.position);
			ManagerBehaviour<CameraManager>.instance.LookAt(tileIndex, LookAtMovementType.ANIMATED, 1f);
		}

		private void HandleResearchCompletedNotificationClick()
		{
			ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel(_techTreePanelId);
		}
	}
}
