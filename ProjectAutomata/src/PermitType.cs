/*
 * Describes one kind of permit: its cost inputs, the actions it allows and its parent. Once game
 * data has loaded, it also holds every descendant and the root of its parent chain.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Permit Type")]
	[SavegameGameDataObject(gameDataType = "permitTypes")]
	public class PermitType : ScriptableObject, IGameDataLoadedListener
	{
		public string displayName;
		[TextArea]
		public string description;
		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType parent;
		public AuctionDefinition auctionDefinition;
		public int costPerTile = 10;
		public float costModifier = 1;
		public bool canBuildNetworks = true;
		public bool canDemolishNetworks = true;
		public bool canTerraform = true;

		public PermitType topLevelParent { get; private set; }
		/// <summary>
		/// Uses Unity's bool conversion, so a missing or destroyed parent counts as top-level.
		/// </summary>
		public bool isTopLevelPermit => parent == false;
		public List<PermitType> children { get; } = new List<PermitType>();

		/// <summary>
		/// Walks up the parent chain, so a type counts as a subtype of itself and of each ancestor.
		/// </summary>
		public bool IsSubtypeOf(PermitType permitType)
		{
			for (var p = this; p; p = p.parent)
			{
				if (p == permitType)
				{
					return true;
				}
			}

			return false;
		}

		public void OnGameDataLoaded()
		{
			var assets = GameData.instance.GetAssets<PermitType>();

			// Gathers descendants at every depth by testing each other asset with IsSubtypeOf;
			// with A parent of B and B parent of C, A's children are B and C.
			children.Clear();
			foreach (var a in assets)
			{
				if (a == this)
					continue;

				if (a.IsSubtypeOf(this))
				{
					children.Add(a);
				}
			}

			topLevelParent = this;
			while (topLevelParent.parent)
				topLevelParent = topLevelParent.parent;

			// The asset list comes from a pool and goes back to it here, so it must not be kept.
			ListPool<PermitType>.Return(assets);
		}
	}
}
