/*
 * Lists every settlement as a side-bar category when enabled and tracks one selected category,
 * whose shops are exposed for display.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public class ShopsOverviewUIView : MonoBehaviour
	{
		public List< SettlementSideBarCategory > settlements { get; } = new List< SettlementSideBarCategory >();

		public List< Shop > selectedShops => _selectedSettlement?.shops;

		SettlementSideBarCategory _selectedSettlement;

		void OnEnable()
		{
			// Rebuilt from scratch on each enable; the first settlement, if any, is then selected.
			settlements.Clear();
			_selectedSettlement = null;

			foreach ( SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements )
			{
				var settlementCategory = new SettlementSideBarCategory( settlement );
				settlements.Add( settlementCategory );
			}

			var sc = settlements.FirstOrDefault();
			if ( sc != null )
			{
				OnSettlementCategorySelected( sc );
			}
		}

		public void OnSettlementCategorySelected( SettlementSideBarCategory category )
		{
			// The previous flag is cleared before the new one is set, so at most one category is
			// marked; passing null leaves none selected.
			if ( _selectedSettlement != null )
			{
				_selectedSettlement.isSelected = false;
			}

			_selectedSettlement = category;
			
			if ( _selectedSettlement != null )
			{
				_selectedSettlement.isSelected = true;
			}
		}
	}
}
