/*
 * Shows a tech tree unlock as an icon with its name as the tooltip; both are null while no unlock
 * is set.
 */
using SVGImporter;

namespace ProjectAutomata
{
    public class AiDebugPanelUnlockViewModel
    {
        public TechTreeUnlock unlock { get; set; }
        public string tooltip => unlock?.unlockName;
        public SVGAsset icon => (SVGAsset)unlock?.icon;
    }
}
