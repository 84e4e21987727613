/*
 * Loads a research objective made of a description and one target. The target's unlock and tech
 * tree names are resolved to TechTreeUnlock and TechTree entries, while the tier numbers are
 * handed over unchanged.
 */
using System.Linq;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(ResearchDynamicEventObjective))]
	public class CCResearchDynamicEventObjectiveModel : CCSingleSOModel<ResearchDynamicEventObjective>
	{
		#region Models

		[System.Serializable]
		public class ObjectiveResearchTargetModel
		{
			public string targetName;
			public int amount;

			public string[] fromUnlocks;
			public string[] fromTechTrees;
			public int[] fromTiers;

			/// <summary>
			/// Both name arrays are resolved element by element, in order. fromTiers is assigned as
			/// the same array, not a copy.
			/// </summary>
			public ResearchDynamicEventObjective.ObjectiveResearchTarget Get()
			{
				return new ResearchDynamicEventObjective.ObjectiveResearchTarget()
				{
					targetName = this.targetName,
					amount = this.amount,
					fromUnlocks = this.fromUnlocks.Select(ContentCreationUtil.ResolveGameDataAsset<TechTreeUnlock>).ToArray(),
					fromTechTrees = this.fromTechTrees.Select(ContentCreationUtil.ResolveGameDataAsset<TechTree>).ToArray(),
					fromTiers = this.fromTiers
				};
			}
		}

		#endregion

		#region Fields

		public string descriptionText;
		public ObjectiveResearchTargetModel target;

		#endregion


		public override void LoadData()
		{
			obj.descriptionText = descriptionText;
			// Only one target is loaded here, unlike the array used by the product target
			// objectives.
			obj.target = target.Get();
		}
	}
}
