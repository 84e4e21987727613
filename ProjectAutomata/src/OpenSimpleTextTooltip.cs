using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata;

/// <summary>
/// Place this script on a UI element that can be hovered with the mouse cursor. It causes a simple bit of text to appear as a tooltip.
/// </summary>
public class OpenSimpleTextTooltip : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    [Header("Static info")]
    [Multiline]
    public string text;

    public Vector3 offset;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The text is always shown in upper case.
        SimpleTooltip.OpenTooltip(text.ToUpper(), base.transform, offset, false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SimpleTooltip.CloseTooltip();
    }
}
