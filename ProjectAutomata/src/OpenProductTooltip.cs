/*
 * Shows the shared product tooltip while the pointer is over a UI element bound to a product; a
 * left click opens the recipe book on that product and fires an optional bound action.
 */
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata;

public class OpenProductTooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler
{
	public ProductDefinition product;

	public Recipe recipe;

	public Shop shop;

	public Vector2 positionOffset;

	public DataBindingInvoker invokeOnClick;

	public bool includeGlobalMarketInfo;

	public bool openRecipeBookOnClick = true;

	private bool _tooltipVisible;

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Without a product nothing opens and _tooltipVisible stays false.
		if (!product)
		{
			return;
		}
		TooltipManager.instance.OpenProductTooltip((RectTransform)base.transform, positionOffset, product, includeGlobalMarketInfo, recipe, shop);
		_tooltipVisible = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		TooltipManager.instance.CloseProductTooltip();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Only the left button acts; right and middle clicks also skip invokeOnClick.
		if (eventData.button != PointerEventData.InputButton.Left)
		{
			return;
		}
		if (openRecipeBookOnClick && product)
		{
			RecipeBookUI.instance.SelectProduct(product);
			TooltipManager.instance.CloseProductTooltip();
		}
		invokeOnClick?.Invoke();
	}

	public void OnPointerDown(PointerEventData eventData)
	{
	}

	private void OnDisable()
	{
		// The manager check covers the case where it was destroyed first; _tooltipVisible limits
		// closing to elements that opened the tooltip.
		if (TooltipManager.instance && _tooltipVisible)
		{
			TooltipManager.instance.CloseProductTooltip();
		}
	}
}
