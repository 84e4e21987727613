/*
 * Registers LogisticalBuildingWorkingCheck as a content component type whose model has no
 * settings, so loading sets nothing.
 */
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(LogisticalBuildingWorkingCheck))]
    public class CCCLogisticalBuildingWorkingCheckModel : ContentCreationComponentModel<LogisticalBuildingWorkingCheck>
    {
        protected override void _LoadData(LogisticalBuildingWorkingCheck component)
        {

        }
    }
}
