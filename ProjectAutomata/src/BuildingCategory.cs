/*
 * A building category whose sound events and required permit are inherited. Each getter returns
 * the category's own value when set and otherwise asks the parent, recursing upward while parents
 * are BuildingCategory, and returns null at the top.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	[SavegameGameDataObject(gameDataType = "buildingCategories")]
	[CreateAssetMenu(menuName = "Rise of Industry/Category/Building Category")]
	public class BuildingCategory : DataCategory
	{
		public override string ToString()
		{
			return "Building Category " + this.categoryName;
		}

		[CanBeNull]
		public AudioEvent GetToggleOffAudioEvent()
		{
			if (toggleOffAudioEvent)
			{
				return toggleOffAudioEvent;
			}
			BuildingCategory buildingCategory = parentCategory as BuildingCategory;
			if (buildingCategory != null)
			{
				return buildingCategory.GetToggleOffAudioEvent();
			}
			return null;
		}

		[CanBeNull]
		public AudioEvent GetToggleOnAudioEvent()
		{
			if (toggleOnAudioEvent)
			{
				return toggleOnAudioEvent;
			}
			BuildingCategory buildingCategory = parentCategory as BuildingCategory;
			if (buildingCategory != null)
			{
				return buildingCategory.GetToggleOnAudioEvent();
			}
			return null;
		}

		/// <summary>
		/// Uses C#'s ?? on requiredPermit, a plain reference check, whereas the audio getters use
		/// Unity's bool conversion. Example: child unset, parent unset and grandparent set returns
		/// the grandparent's permit.
		/// </summary>
		public PermitType GetRequiredPermit()
		{
			return requiredPermit ?? (parentCategory as BuildingCategory)?.GetRequiredPermit();
		}

		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent toggleOnAudioEvent;

		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent toggleOffAudioEvent;

		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType requiredPermit;

		public int allowedWithoutPermit;
	}
}
