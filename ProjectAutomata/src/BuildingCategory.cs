using System;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
	// Token: 0x02000197 RID: 407
	[Serializable]
	[SavegameGameDataObject(gameDataType = "buildingCategories")]
	[CreateAssetMenu(menuName = "Rise of Industry/Category/Building Category")]
	public class BuildingCategory : DataCategory
	{
		// Token: 0x0600298E RID: 10638 RVA: 0x000FA821 File Offset: 0x000F8A21
		public override string ToString()
		{
			return "Building Category " + this.categoryName;
		}

		// Token: 0x0600298F RID: 10639 RVA: 0x000FA834 File Offset: 0x000F8A34
		[CanBeNull]
		public AudioEvent GetToggleOffAudioEvent()
		{
			// If this category has no sound of its own, the parent chain is searched, and null is
			// returned at the root.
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

		// Token: 0x06002990 RID: 10640 RVA: 0x000FA864 File Offset: 0x000F8A64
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

		// Token: 0x06002991 RID: 10641 RVA: 0x000FA894 File Offset: 0x000F8A94
		public PermitType GetRequiredPermit()
		{
			// If no permit is set here, the nearest ancestor's permit is used; null when no
			// category in the chain sets one.
			return requiredPermit ?? (parentCategory as BuildingCategory)?.GetRequiredPermit();
		}

		// Token: 0x04000894 RID: 2196
		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent toggleOnAudioEvent;

		// Token: 0x04000895 RID: 2197
		[GameDataObjectProperty(typeof(AudioEvent))]
		public AudioEvent toggleOffAudioEvent;

		// Token: 0x04000896 RID: 2198
		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType requiredPermit;

		// Token: 0x04000897 RID: 2199
		public int allowedWithoutPermit;
	}
}
