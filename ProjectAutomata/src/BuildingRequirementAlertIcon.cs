/*
 * Overlay icon for a notification: the background takes the palette's colour for it, and the
 * symbol comes from its specification.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class BuildingRequirementAlertIcon : OverlayIcon
	{
		public void SetNotification(Notification notification)
		{
			this._iconBackground.color = this._colors.GetColorForNotification(notification);
			this._icon.vectorGraphics = notification.specification.icon;
		}

		[SerializeField]
		private NotificationPriorityColorPalette _colors;
	}
}
