/*
 * Tab entry for one building panel module; it reads the name and icon from the module on each
 * access and holds a settable selection flag.
 */
namespace ProjectAutomata
{
    public class BuildingPanelTabViewModel
    {
        public BuildingPanelTabViewModel(BuildingPanelModule module)
        {
            this.module = module;
        }

        public BuildingPanelModule module { get; }
        
        public string name => module.moduleName;

        public SVGImporter.SVGAsset icon => module.icon;
        
        public bool selected { get; set; }
    }
}
