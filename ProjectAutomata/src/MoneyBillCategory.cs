/*
 * Data asset naming why money moved, with an icon; the flag makes EasyMoneySend record bills and
 * change balances even for infinite-money agents.
 */
using System;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable, SavegameGameDataObject(gameDataType = "moneyBillCategories")]
    public class MoneyBillCategory : ScriptableObject
    {
        public SVGAsset svgIcon;
        public string categoryName;
        public bool infiniteMoneyHandleAnyway;

        public override string ToString()
        {
            return "Money Bill Category " + categoryName;
        }
    }
}
