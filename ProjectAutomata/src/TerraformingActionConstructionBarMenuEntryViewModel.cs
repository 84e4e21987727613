/*
 * Backs one construction-bar menu entry with a TerraformingAction. Actions of type
 * ENABLE_RESOURCE_CREATION drive BuildResourceNodeBuildMode with the action's node, while all
 * other types drive TerraformingEditMode with the action's mode. Cost, active state and invoking
 * each branch the same way, and the icon and texts come straight from the action.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class TerraformingActionConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel
	{
		public TerraformingAction action { get; }

		public TerraformingActionConstructionBarMenuEntryViewModel(TerraformingAction action)
		{
			this.action = action;
		}

		/// <summary>
		/// Resource creation costs the node's build cost; any other action shows the edit mode's
		/// cost per height unit. Both are cast to int.
		/// </summary>
		private int GetCost()
		{
			if (action.type == TerraformingAction.Type.ENABLE_RESOURCE_CREATION)
			{
				return (int)action.node.buildCost;
			}
			return (int)TerraformingEditMode.instance.terraformCostPerHeightUnit;
		}

		private bool IsActive()
		{
			if (action.type == TerraformingAction.Type.ENABLE_RESOURCE_CREATION)
			{
				bool enabled = BuildResourceNodeBuildMode.instance.enabled;
				return enabled && action.node == BuildResourceNodeBuildMode.instance.resourceNodePrefab;
			}
			bool editModeEnabled = TerraformingEditMode.instance.enabled;
			return editModeEnabled && action.mode == TerraformingEditMode.instance.mode;
		}

		/// <summary>
		/// The entry is locked only when all three hold: not editing a scenario, not a resource
		/// creation action, and terraforming disabled in the difficulty settings. So in the
		/// scenario editor, and for resource creation, it is never locked.
		/// </summary>
		private bool IsLocked()
		{
			bool locked = !ManagerBehaviour<ScenarioManager>.instance.isEditing;
			if (locked)
			{
				locked = (action.type != TerraformingAction.Type.ENABLE_RESOURCE_CREATION);
				if (locked)
				{
					locked = !ManagerBehaviour<GameParametersManager>.instance.difficulty.terraforming;
				}
			}
			return locked;
		}

		public override Sprite image
		{
			get
			{
				return action.icon;
			}
		}

		public override string name
		{
			get
			{
				return action.name;
			}
		}

		public override string description
		{
			get
			{
				return action.description;
			}
		}

		public override string cost
		{
			get
			{
				return Currency.ToString((float)this.GetCost(), CurrencyFormat.AUTO, null);
			}
		}

		public override bool isActive
		{
			get
			{
				return this.IsActive();
			}
		}

		public override bool isLocked
		{
			get
			{
				return this.IsLocked();
			}
		}

		public override void Invoke()
		{
			// Running edit modes are stopped before the chosen mode is prepared and started.
			EditMode.StopEditModes(null);
			if (action.type == TerraformingAction.Type.ENABLE_RESOURCE_CREATION)
			{
				BuildResourceNodeBuildMode.instance.PrepareMode(action.node);
				BuildResourceNodeBuildMode.instance.StartMode();
				return;
			}
			TerraformingEditMode.instance.mode = action.mode;
			TerraformingEditMode.instance.StartMode();
		}
	}
}
