/*
 * Editor asset that maps each notification priority to a colour, all defaulting to white. Any
 * priority outside the four handled values also gets white. GetColorForNotification looks up the
 * colour for a notification's specification priority.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Notification Priority Color Palette", menuName = "Project Automata/Notification Priority Color Palette")]
	public class NotificationPriorityColorPalette : ScriptableObject
	{
		[SerializeField] private Color _lowPriorityColor = Color.white;
		[SerializeField] private Color _mediumPriorityColor = Color.white;
		[SerializeField] private Color _highPriorityColor = Color.white;
		[SerializeField] private Color _criticalPriorityColor = Color.white;
		
		public Color GetColorForPriority(NotificationPriority priority)
		{
			switch (priority)
			{
				case NotificationPriority.Low:
					return _lowPriorityColor;
				case NotificationPriority.Medium:
					return _mediumPriorityColor;
				case NotificationPriority.High:
					return _highPriorityColor;
				case NotificationPriority.Critical:
					return _criticalPriorityColor;
				// Reached by enum values beyond the four named ones, such as a cast integer.
				default:
					return Color.white;
			}
		}
		
		public Color GetColorForNotification(Notification notification)
		{
			return GetColorForPriority(notification.specification.priority);
		}
	}
}
