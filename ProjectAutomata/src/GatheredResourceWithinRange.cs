/*
 * Takes the recipe and range for the resource-in-range check from the placed building itself: its
 * initial recipe and its module owner's radius. The hub argument is ignored.
 */
namespace ProjectAutomata;

using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(fileName = "Gathered Resource Within Range", menuName = "Rise of Industry/Restrictions/Gathered Resource Within Range")]
public class GatheredResourceWithinRange : ResourceWithinRange
{
    // Methods
    protected override Recipe GetRecipe(Building prefab, ModuleOwner moduleOwnerPrefab)
    {
        return prefab.recipeUser.initialRecipe;
    }

    protected override float GetValidationRange(Building prefab, ModuleOwner moduleOwnerPrefab)
    {
        return prefab.moduleOwner.radius;
    }
}
