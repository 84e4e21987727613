/*
 * Turns a scenario definition into name and value rows for display, with localized labels and
 * localized enabled or disabled text for flags. RegisterProperties clears the list and refills it
 * in a fixed order from the scenario's parameters. Clear only empties the list.
 */
namespace ProjectAutomata {
    public class ScenarioPropertiesViewFactory {
        private readonly ScenarioLocalizations scenarioLocalizations;
        private readonly GeneralLocalizations generalLocalizations;
        public System.Collections.Generic.List<ScenarioPropertyUIView> properties = new System.Collections.Generic.List<ScenarioPropertyUIView>();

        public ScenarioPropertiesViewFactory(ScenarioLocalizations scenarioLocalizations, GeneralLocalizations generalLocalizations) {
            this.scenarioLocalizations = scenarioLocalizations;
            this.generalLocalizations = generalLocalizations;
        }

        public void Clear() {
            properties.Clear();
        }

        public void RegisterProperties(ScenarioDefinition scenarioDefinition)
        {
            properties.Clear();
            // Uses the repository's default module when the scenario's module tests false.
            GameModule module = scenarioDefinition.gameModule ? scenarioDefinition.gameModule : GameModuleRepository.instance.defaultModule;
            ScenarioParameters scenarioParams = scenarioDefinition.scenarioParameters;
            WorldParameters worldParams = scenarioDefinition.worldParameters;
            DifficultyParameters difficultyParams = scenarioDefinition.difficultyParameters;

            AddProperty(scenarioLocalizations.scenarioPanel.gameModule, module.displayName);
            AddBoolProperty(scenarioLocalizations.scenarioPanel.demolishing, scenarioParams.demolishing);
            AddBoolProperty(scenarioLocalizations.scenarioPanel.bankruptcy, scenarioParams.bankruptcy);
            AddBoolProperty(scenarioLocalizations.scenarioPanel.loans, scenarioParams.loans);
            // The loan value is scaled by one million before short currency formatting, so 2 is
            // shown as 2,000,000 in short form.
            AddProperty(scenarioLocalizations.scenarioPanel.money, Currency.ToString(difficultyParams.loan * 1000000, CurrencyFormat.SHORT));
            // The "P" format multiplies by 100 and adds a culture-dependent percent sign, so 1.2
            // shows as 120 percent.
            AddProperty(scenarioLocalizations.scenarioPanel.prices, difficultyParams.prices.ToString("P"));
            AddProperty(scenarioLocalizations.scenarioPanel.upkeep, difficultyParams.upkeep.ToString("P"));
            AddBoolProperty(scenarioLocalizations.scenarioPanel.terraforming, difficultyParams.terraforming);
        }

        private void AddBoolProperty(string name, bool val) {
            // Flags are shown with the localized enabled or disabled text, not true or false.
            properties.Add(new ScenarioPropertyUIView(name, val ? generalLocalizations.ui.enabled : generalLocalizations.ui.disabled));
        }

        private void AddProperty(string name, object val) {
            // val must not be null, because ToString is called on it.
            properties.Add(new ScenarioPropertyUIView(name, val.ToString()));
        }
    }
}
