/*
 * Asset describing one kind of notification: its category, priority, icon, message and a
 * description template. GetDescription fills the template, replacing %b with the target building's
 * name plus its settlement's name, and %c with the context's ToString; each is empty when absent.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "New Notification Specification", menuName = "Project Automata/Notification Specification")]
	public class NotificationSpecification : ScriptableObject
	{
		public NotificationCategorySpecification category;
		public NotificationPriority priority;
		public SVGAsset icon;
		public string message;
		public string description = "%b";
		public bool dismissWhenClicked;
		
		public string GetDescription(Notification notification)
		{
			var buildingDescription = string.Empty;
			var contextDescription = string.Empty;
			var building = notification.target;
			if (building)
			{
				buildingDescription = building.buildingName;
				// Append settlement name if the building belongs to a settlement
				if (building.settlement)
				{
					buildingDescription = buildingDescription + " / " + building.settlement.actorName;
				}
			}

			if (notification.context != null)
			{
				contextDescription = notification.context.ToString();
			}

			// Example: template "%b is full" for building Mill in settlement Oak gives "Mill / Oak
			// is full".
			return description.Replace("%b", buildingDescription).Replace("%c", contextDescription);
		}
	}
}
