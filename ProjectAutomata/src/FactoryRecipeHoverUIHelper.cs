/*
 * Previews a recipe in a shared view while the pointer is over one list entry. Entering shows that
 * entry's recipe, and leaving asks the list binding to show its current recipe again.
 */
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
  public class FactoryRecipeHoverUIHelper : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
  {
    [Header("Options")]
    public RecipeUIViewHelper view;
    public DataBindingListElement listElement;
    public UIRecipeListBinding recipeListBinding;

    public void OnPointerEnter(PointerEventData eventData)
    {
      // The cast throws unless cachedObject is a RecipeListEntry.
      var entry = (UIRecipeListBinding.RecipeListEntry)listElement.cachedObject;
      view.recipe = entry.recipe;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      recipeListBinding.SetCurrentRecipeToView();
    }
  }
}
