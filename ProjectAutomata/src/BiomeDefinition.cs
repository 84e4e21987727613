/*
 * Serializable class that declares no fields or methods, so it carries no data.
 */
namespace ProjectAutomata
{
	[System.Serializable]
	public class BiomeDefinition
	{
	}
}
