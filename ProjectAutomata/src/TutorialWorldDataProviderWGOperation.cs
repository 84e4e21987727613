/*
 * Supplies the world data of the tutorial TutorialManager currently holds, for the base class to
 * store on the blackboard.
 */
using UnityEngine;
namespace ProjectAutomata
{
	[CreateAssetMenu( menuName = "Rise of Industry/WG/Operations/World Data Providers/Tutorial" )]
	public class TutorialWorldDataProviderWGOperation : WorldDataProviderWGOperation
	{
		protected override WorldData GetWorldData()
		{
			return ManagerBehaviour< TutorialManager >.instance.tutorial.worldData;
		}
	}
}
