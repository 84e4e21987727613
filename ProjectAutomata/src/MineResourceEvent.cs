/*
 * Immutable event payload pairing a mined resource node with an owner actor.
 */
namespace ProjectAutomata
{
	public struct MineResourceEvent
	{
		public readonly ResourceNode resourceNode;
		public readonly IActor owner;

		public MineResourceEvent(ResourceNode resourceNode, IActor owner)
		{
			this.resourceNode = resourceNode;
			this.owner = owner;
		}
	}
}
