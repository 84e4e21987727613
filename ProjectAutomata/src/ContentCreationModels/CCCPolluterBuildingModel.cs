/*
 * Loads a PolluterBuilding. The pollution rate and AI pollution factor are copied as given, and
 * the efficiency formula is found by resolving efficiencyFormulaName to a Formula game data asset.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(PolluterBuilding))]
    public class CCCPolluterBuildingModel : ContentCreationComponentModel<PolluterBuilding>
    {
        public float pollutionRate;
        public float aiPollutionFactor;
        public string efficiencyFormulaName;
        protected override void _LoadData(PolluterBuilding component)
        {
            component.pollutionRate = pollutionRate;
            component.aiPollutionFactor = aiPollutionFactor;
            component.efficiencyFormula = ContentCreationUtil.ResolveGameDataAsset<Formula>(efficiencyFormulaName);
        }
    }
}
