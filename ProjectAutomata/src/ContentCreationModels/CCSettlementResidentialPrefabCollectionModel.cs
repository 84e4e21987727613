/*
 * Loads a residential prefab collection from content: one settlement type, plus tier and building
 * names looked up in bulk, stored on the collection as lists.
 */
using System.Linq;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(SettlementResidentialPrefabCollection))]
	public class CCSettlementResidentialPrefabCollectionModel : CCSingleSOModel<SettlementResidentialPrefabCollection>
	{
	    public string type;
	    public string[] tiers;
	    public string[] prefabs;

	    /// <summary>
	    /// The type, tiers and prefabs are resolved by name into lists.
	    /// </summary>
	    public override void LoadData()
		{
			obj.type = ContentCreationUtil.ResolveGameDataAsset<SettlementType>(type);
			// ToList turns the resolved assets into a list, so the collection does not keep a
			// deferred query.
			obj.tiers = ContentCreationUtil.ResolveGameDataAssets<SettlementTier>(tiers).ToList();
			obj.prefabs = ContentCreationUtil.ResolveGameDataAssets<Building>(prefabs).ToList();
	    }
	}
}
