/*
 * Base loader for tech tree unlock models. It copies the name, description, flags and tier, and
 * resolves the icon, the required and included unlock names and the two formula names to assets.
 * It also turns each tree placement into its runtime form. The unlock models here call
 * base.LoadData before filling their own fields.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels {
	public class CCTechTreeUnlockModel<T> : CCSingleSOModel<T> where T : TechTreeUnlock {

		[CCMValidationFieldAlias("unlockName")]
		public string displayName;
		public string description;
		[CCMValidationFieldAlias("icon")]
		public string svgIcon;

		public bool isTeaser;
		public bool unlockedByDefault;
		public string[] requiredUnlocks;
		public string[] includedUnlocks;
		/// <summary>
		/// The string is an asset name that LoadData resolves to a Formula, not a value.
		/// </summary>
		public string researchCost; // Formula
		public string researchTime; // Formula
		public int tier;

		[System.Serializable]
		public struct TechTreePlacement {
			public string tree;
			public int column;
			/// <summary>
			/// Resolves the tree name to a TechTree asset and pairs it with the column number.
			/// </summary>
			public TechTreeUnlock.TechTreePlacement Get() {
				return new TechTreeUnlock.TechTreePlacement() {
					tree = ContentCreationUtil.ResolveGameDataAsset<TechTree>(tree),
					column = column
				};
			}
		}
		public TechTreePlacement[] trees;

		public override void LoadData() {
			obj.unlockName = displayName;
			obj.description = description;
			obj.icon = new ThemedSVGAsset(ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon));
			obj.isTeaser = isTeaser;
			obj.unlockedByDefault = unlockedByDefault;
			obj.requiredUnlocks = ContentCreationUtil.ResolveGameDataAssets<TechTreeUnlock>(requiredUnlocks).ToArray();
			obj.includedUnlocks = ContentCreationUtil.ResolveGameDataAssets<TechTreeUnlock>(includedUnlocks).ToArray();
			obj.researchCost = ContentCreationUtil.ResolveGameDataAsset<Formula>(researchCost);
			obj.researchTime = ContentCreationUtil.ResolveGameDataAsset<Formula>(researchTime);
			obj.tier = tier;
			// Each placement is converted on its own. trees must not be null, because Select
			// throws on a null source.
			obj.trees = trees.Select(x => x.Get()).ToList();
		}
	}
}
