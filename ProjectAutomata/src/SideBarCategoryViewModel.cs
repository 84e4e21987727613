/*
 * Abstract base for sidebar category entries. Subclasses supply the name, icon and child count,
 * selection is a plain settable flag, and Update does nothing by default.
 */
using SVGImporter;

namespace ProjectAutomata
{
    public abstract class SideBarCategoryViewModel
    {
        public abstract string elementName { get; }
        public bool isSelected { get; set; }
        public abstract SVGAsset svgIcon { get; }
        public abstract int subElementsCount { get; }

        public virtual void Update()
        {
                
        }
    }
}
