/*
 * Building behaviour that holds a single serialized flag, enableMinRadius.
 */
namespace ProjectAutomata
{
	public class AiPlacementHint : BuildingBehaviour
	{
		public bool enableMinRadius;
	}
}
