/*
 * Exposes every Recipe asset from GameData as DisplayedRecipes and forwards selections to the
 * OnRecipeSelected callback.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
public class UIRecipeHelper : MonoBehaviour
{
	public List<DataCategory> Categories = new List<DataCategory>();
	public List<Recipe> DisplayedRecipes = new List<Recipe>();

    /// <summary>
    /// Called when a recipe is selected
    /// </summary>
    public System.Action<Recipe> OnRecipeSelected;
	private void OnEnable()
	{
		// The list is rebuilt each time the object is enabled.
		AddAll();
	}

	public void SelectedCategory( DataCategory category )
	{
		AddAll();
	}

	public void SelectedRecipe(Recipe recipe)
    {
        if (OnRecipeSelected != null)
        {
            // With no subscriber, a selection has no effect.
            OnRecipeSelected(recipe);
        }
    }

    void AddAll()
	{
		// Clearing first keeps repeated rebuilds from duplicating entries.
		DisplayedRecipes.Clear();
		foreach (UnityEngine.Object obj in GameData.instance.GetAssetsRO(typeof(Recipe)))
		{
			// The as cast stores null for any object that is not a Recipe.
			DisplayedRecipes.Add(obj as Recipe);	
		}		
	}	
}
}
