/*
 * Holds the authored data for a building efficiency objective and copies it onto the target object
 * when LoadData runs. Each building name in possiblePrefabs is resolved through
 * ResolveGameDataAsset<Building>. The nested target model converts itself into the game's
 * efficiency target type.
 */
using System.Linq;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(BuildingEfficiencyDynamicEventObjective))]
	public class CCBuildingEfficiencyDynamicEventObjectiveModel : CCSingleSOModel<BuildingEfficiencyDynamicEventObjective>
	{
		#region Models

		public class ObjectiveEfficiencyTargetModel
		{
			public float target;
			public BuildingEfficiencyDynamicEventObjective.ObjectiveEfficiencyTarget.EfficiencyTargetType targetType;

			/// <summary>
			/// Makes a new target object on each call, so the objective does not share this model
			/// instance.
			/// </summary>
			public BuildingEfficiencyDynamicEventObjective.ObjectiveEfficiencyTarget Get()
			{
				return new BuildingEfficiencyDynamicEventObjective.ObjectiveEfficiencyTarget()
				{
					target = this.target,
					targetType = this.targetType
				};
			}
		}

		#endregion

		#region Fields

		public string descriptionText;
		public string[] possiblePrefabs;
		public ObjectiveEfficiencyTargetModel efficiencyTarget;

		#endregion


		public override void LoadData()
		{
			obj.descriptionText = descriptionText;
			// Keeps input order: two names give two resolved buildings at the same positions.
			obj.possiblePrefabs = possiblePrefabs.Select(ContentCreationUtil.ResolveGameDataAsset<Building>).ToArray();
			obj.efficiencyTarget = efficiencyTarget.Get();
		}
	}
}
