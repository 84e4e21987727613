/*
 * Takes the recipe from the hub building's initial recipe and the search range from the placed
 * harvester's radius.
 */
namespace ProjectAutomata;

using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(fileName = "Harvested Resource Within Range", menuName = "Rise of Industry/Restrictions/Harvested Resource Within Range")]
public class HarvestedResourceWithinRange : ResourceWithinRange
{
    // Methods
    protected override Recipe GetRecipe(Building prefab, ModuleOwner moduleOwnerPrefab)
    {
        // Reached only when the context gives no recipe. It then needs a hub or hub prefab in the
        // context, because moduleOwnerPrefab is null otherwise.
        return moduleOwnerPrefab.building.recipeUser.initialRecipe;
    }

    protected override float GetValidationRange(Building prefab, ModuleOwner moduleOwnerPrefab)
    {
        return prefab.harvester.radius;
    }
}
