using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    /// <summary>
    /// The help text is a HelpInfo asset resolved by name.
    /// </summary>
    [ContentCreationComponentModel(componentType = typeof(BuildingHelpProvider))]
    public class CCCBuildingHelpProviderModel : ContentCreationComponentModel<BuildingHelpProvider>
    {
        public string help;
        public bool showAIControlInfo;

        protected override void _LoadData(BuildingHelpProvider component)
        {
            component.help = ContentCreationUtil.ResolveGameDataAsset<HelpInfo>(help);
            component.showAIControlInfo = showAIControlInfo;
        }
    }
}
