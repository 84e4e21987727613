/*
 * Extension that opens a building's panel through its OpenBuildingPanelOnClick component. When a
 * module is given, it asks the panel's view model to select that module and returns that result;
 * without a module it returns true.
 */
using JetBrains.Annotations;

namespace ProjectAutomata
{
    public static class BuildingPanelHelper
    {
        public static bool OpenBuildingPanel(this Building building, [CanBeNull] BuildingPanelModule module = null)
        {
            OpenBuildingPanelOnClick openBuildingPanelOnClick = building.GetComponent<OpenBuildingPanelOnClick>();
            openBuildingPanelOnClick.Open();
            if (!module)
                return true;
            // Reads alreadyExistingUI only after Open, so the panel UI is expected to exist by
            // this point.
            BuildingPanelViewModel component = openBuildingPanelOnClick.alreadyExistingUI.GetComponent<BuildingPanelViewModel>();
            return component.TrySelectModule(module);
        }
    }
}
