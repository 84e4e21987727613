/*
 * Sets the modifier to initialIndex, 3 by default, when the building is built.
 */
namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class BuildingAoEModifier : UnlockableModifier, IBuildingBuiltCallbackReceiver
	{
		public void OnBuilt(Building building)
		{
			SetIndex(initialIndex);
		}

		public int initialIndex = 3;
	}
}
