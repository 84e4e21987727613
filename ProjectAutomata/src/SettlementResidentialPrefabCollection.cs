/*
 * Asset holding a settlement type, its tiers and a prefab list, with a random pick from that list
 * that yields null when the list itself is null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Settlements/Settlement Residential Prefab Collection")]
    public class SettlementResidentialPrefabCollection : ScriptableObject
    {
	[GameDataObjectProperty(typeof(SettlementType))]
	public SettlementType type;
	[GameDataObjectProperty(typeof(SettlementTier))]
	public List<SettlementTier> tiers;

	[GameDataObjectProperty(typeof(Building))]
	public List<Building> prefabs;

	public Building GetRandomPrefab()
	{
	    return prefabs?[Random.Range(0, prefabs.Count)];
        }
    }
}
