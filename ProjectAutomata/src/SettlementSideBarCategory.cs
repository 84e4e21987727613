/*
 * Adapts a settlement into a side bar category, reading its name, shop count and shop list from
 * the settlement on each access rather than copying them.
 */
using System.Collections.Generic;
using SVGImporter;

namespace ProjectAutomata
{
    public class SettlementSideBarCategory : SideBarCategoryViewModel
    {
        private SVGAsset _icon;
        private SettlementBase _settlement;
        public override string elementName => _settlement.settlementName;
        /// <summary>
        /// Gives 0 when the settlement has no shop list.
        /// </summary>
        public override int subElementsCount => _settlement.buildings.shops?.Count ?? 0;
        public override SVGAsset svgIcon => _icon;

        /// <summary>
        /// Unlike subElementsCount, this passes a missing shop list through as null.
        /// </summary>
        public List<Shop> shops => _settlement.buildings.shops;

        /// <summary>
        /// Without an icon, svgIcon returns null.
        /// </summary>
        public SettlementSideBarCategory(SettlementBase settlement, SVGAsset icon = null)
        {
            _icon = icon;
            _settlement = settlement;
        }
    }
}
