/*
 * Sets a BuildingHelpProvider's help by resolving the help name to a HelpInfo game data asset, and
 * copies the AI control info flag.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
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
