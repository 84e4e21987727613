/*
 * Unlocks the recipe for the product in the shared variable, using the first recipe the database
 * lists; that list must not be empty.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
	[TaskCategory("Rise of Industry")]
	[TaskName("Unlock Next Product")]
	public class UnlockNextProductAction : UnlockRecipeAction
	{
		public SharedProductDefinition product;


		protected override Recipe GetRecipeToUnlock()
		{
			return RecipeDatabase.instance.GetRecipes(product.Value)[0];
		}
	}
}
