/*
 * A world data provider that always stores null under the world data key.
 */
using UnityEngine;
namespace ProjectAutomata
{
	[CreateAssetMenu( menuName = "Rise of Industry/WG/Operations/World Data Providers/Scenario" )]
	public class ScenarioWorldDataProviderWGOperation : WorldDataProviderWGOperation
	{
		protected override WorldData GetWorldData()
		{
			return null;
		}
	}
}
