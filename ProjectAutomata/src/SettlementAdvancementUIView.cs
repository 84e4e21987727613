/*
 * Presents a settlement's pending advancement inside a building panel. It resolves the
 * SettlementAdvancement from the building's settlement and listens for that component's update
 * event while enabled. On each update it rebuilds the contract views, the image for the
 * settlement's tier and type, and the list of selectable shops. Each ShopToSpawn wraps one
 * candidate shop, builds its tooltip once when constructed, and passes a selection back to the
 * advancement.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Class that handles the Advancing of a settlement
	/// </summary>
	public class SettlementAdvancementUIView : BuildingPanelModuleViewModel
	{
		[ Serializable ]
		public class AdvancementImage
		{
			public Sprite image;
			[GameDataObjectProperty(typeof(SettlementTier))]
			public SettlementTier tier;
			[GameDataObjectProperty(typeof(SettlementType))]
			public SettlementType type;
		}
		[ Serializable ]
		public class ShopToSpawn
		{
			private Shop _shop;
			private SettlementAdvancement _advancement;

			/// <summary>
			/// Read fresh on every access and compared by reference with the advancement's current
			/// choice, so it follows SelectShop without rebuilding this wrapper.
			/// </summary>
			public bool selected => _advancement.selectedShop == _shop;

			public SVGImporter.SVGAsset icon => ( SVGImporter.SVGAsset ) _shop.building.svgIcon;

			public string name => _shop.building.buildingName;

			public string tooltip { get; set; }


			public ShopToSpawn( Shop shop, SettlementAdvancement advancement )
			{
				_shop = shop;
				_advancement = advancement;
				BuildTooltip();
			}

			private void BuildTooltip()
			{
				var sb = new System.Text.StringBuilder();
				sb.AppendLine( "<b>" + _shop.buildingName + ":</b>" );

				// Only the first maxProducts names are listed: five valid products with
				// maxProducts 3 give three lines under the bold header. The list comes from a pool
				// and goes back right after, so no reference to it is kept.
				List< ProductDefinition > products = _shop.GetValidProducts( _advancement.settlement );
				for ( int i = 0; i < Mathf.Min( products.Count, _shop.maxProducts ); i++ )
				{
					sb.AppendLine( "  -" + products[ i ].productName );
				}
				ListPool.Return( products );
				
				tooltip = sb.ToString();
			}

			public void SelectShop()
			{
				_advancement.SelectShop( _shop );
			}
		}

		private LazyComponentRef< SettlementAdvancement > _advancement;

		/// <summary>
		/// Null when the panel has no building; otherwise the lazy reference looks the component up
		/// on the building's settlement.
		/// </summary>
		public SettlementAdvancement advancement => building != null ? _advancement.Get( building.settlement ) : null;

		public string settlementName => building.settlement.settlementName;

		private readonly List< ContractUIView > _contracts = new List< ContractUIView >();

		public List< ContractUIView > contracts => _contracts;

		public bool hasContracts => _contracts.Count > 0;

		public bool showContract => _contracts.Count > 0 && selectedContract != null;

		public ContractUIView selectedContract;

		public string currentTier => building.settlement.tier.tierName;

		public string nextTier => building.settlement.tier.nextTier.tierName;

		public bool canAccept => advancement?.canAccept ?? false;

		public List<ShopToSpawn> possibleShops { get; private set; } = new List<ShopToSpawn>();

		public Shop selectedShop => advancement?.selectedShop;

		[ SerializeField ]
		private AdvancementImage[] advancementImages;

		[ SerializeField ]
		private Sprite defaultAdvancementImage;

		private Sprite _advancementImage;

		public Sprite advancementImage => _advancementImage;

		private void OnEnable()
		{
			_contracts.Clear();
			// Without an advancement no handler is attached, so the contract and shop lists stay
			// empty until the next enable finds one.
			if ( advancement )
			{
				advancement.onAdvancementUpdated += UpdateUIView;
				UpdateUIView( advancement );
			}
		}

		private void OnDisable()
		{
			if ( advancement )
			{
				advancement.onAdvancementUpdated -= UpdateUIView;
			}
		}

		private void UpdateUIView( SettlementAdvancement advancement )
		{
			_contracts.Clear();
			
			foreach ( AdvancementContract contract in advancement.contracts )
			{
				_contracts.Add( new ContractUIView( contract ) );
			}


			// The first entry matching both tier and type wins; with no match, or a matching entry
			// without a sprite, defaultAdvancementImage is shown.
			AdvancementImage image = Array.Find( advancementImages, im =>
				im.tier == advancement.settlement.tier && im.type == advancement.settlement.type );

			_advancementImage = image?.image ?? defaultAdvancementImage;

			possibleShops.Clear();
			foreach ( Shop possibleShop in advancement.possibleShops )
			{
				possibleShops.Add( new ShopToSpawn( possibleShop, advancement ) );
			}
		}

		public void ShowContract( ContractUIView contractView )
		{
			// Only views from the current list are accepted, so a view left over from an earlier
			// rebuild is ignored.
			if ( _contracts.Contains( contractView ) )
			{
				selectedContract = contractView;
			}
		}

		public void HideContract()
		{
			selectedContract = null;
		}

		public void CancelAdvancement()
		{
			advancement.CancelAdvancement();
		}
	}
}
