/*
 * Configured entry naming a building tag to count, with its label and icon.
 */
namespace ProjectAutomata
{
	using System;
	using SVGImporter;
	
	[Serializable]
	[LocalizedType]
	public class PlayerOwnedBuildingInfo
	{
		[GameDataObjectProperty(typeof(BuildingTag), null)]
		public BuildingTag tag;

		public string name;

		public SVGAsset icon;
	}
}
