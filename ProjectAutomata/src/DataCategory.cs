/*
 * Category asset that forms a tree through parentCategory. Membership checks walk upward from a
 * category through each of its ancestors.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Category/Data Category")]
	[System.Serializable]
	public class DataCategory : ScriptableObject, IGameDataObject
	{
		[Header("Category information")]
		public DataCategory parentCategory;
		public string categoryName;
		public ThemedSVGAsset svgIcon;
		public int uiOrder;
		public bool visibleInProductionPanel;
		
		[Header("GameData identification")]
		[NonLocalizedField] public string categoryGroupName;

		public string groupName => categoryGroupName;
		public DataCategory category => null;

		/// <summary>
		/// True when the category is this one or one of its ancestors. The loop ends at the first
		/// parent that is missing or destroyed.
		/// </summary>
		public bool IsInCategory(DataCategory category)
		{
			if (this == category)
			{
				return true;
			}

			for (var p = parentCategory; p; p = p.parentCategory)
			{
				if (p == category)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns false for an empty sequence.
		/// </summary>
		public bool IsInAnyCategory<T>(System.Collections.Generic.IEnumerable<T> categories) where T :DataCategory
		{
			foreach (var cat in categories)
			{
				if (IsInCategory(cat))
				{
					return true;
				}
			}
			
			return false;
		}

		public DataCategory TopLevelCategory()
		{
			// Recurses up the parents. If C's parent is B and B's parent is A, C returns A, and a
			// root category returns itself.
			return this.parentCategory?.TopLevelCategory() ?? this;
		}
	}
}
