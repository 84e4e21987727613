/*
 * Data category plus icon and selection flag for a UI list; name reads through dataCategory.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public class ProductionUICategory
    {
        public DataCategory dataCategory;
        public string name => dataCategory.categoryName;
        public SVGImporter.SVGAsset icon;
        public bool selected;

    }
}
