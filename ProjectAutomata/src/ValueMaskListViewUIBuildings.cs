/*
 * Buildings variant of the value mask view. It groups each listed Building by its category into an
 * unselected element with name, SVG icon and description, then hands the groups to the base
 * class's task-based filling.
 */
using System.Linq;
using UnityEngine;
using SVGImporter;
using ProjectAutomata;
using Utils = ProjectAutomata.Utils;

namespace ProjectAutomata
{
    public class ValueMaskListViewUIBuildings : ValueMaskListViewUI
    {
        [GameDataObjectProperty(typeof(DataCategory))]
        public DataCategory[] blacklistedBuildingCategories;
        protected override void Initialize()
        {
            // Grouping is keyed by category, and each group becomes a description named after that
            // category's categoryName.
            var descriptions = Utils.ToMultiValueDictionary(
                GameData.instance.GetAssets<Building>().Where(ShowBuildingInList), v => v.category
            ).Select(p => new CategoryDescription(
                p.Key.categoryName,
                p.Value.Select(v => new MaskElementDescription(
                    new UIContent(v.buildingName, v.svgIcon, v.description), v, false
                    )).ToList())
            ).ToList();
            Initialize(descriptions);
        }
        bool ShowBuildingInList(Building building)
        {
            // A building is kept only if it has a category, is not a module, and its category is
            // not blacklisted; Array.IndexOf needs the blacklist array to be non-null.
            return building.category && !building.isModule && System.Array.IndexOf(blacklistedBuildingCategories, building.category) < 0;
        }
    }
}
