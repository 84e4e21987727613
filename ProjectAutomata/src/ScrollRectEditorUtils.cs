/*
 * Inspector context-menu tools that push the configured scroll direction flags or movement type
 * onto every ScrollRect under this object, including inactive ones when includeInactiveChilds is
 * set.
 */
using UnityEngine;
using ProjectAutomata;
using UnityEngine.UI;

public class ScrollRectEditorUtils : MonoBehaviour
{
    [Header("Scrollbar flags")]
    public bool setScrollBarHorizontal = false;
    public bool setScrollBarVertical = false;

    [Header("Movement type")]
    public ScrollRect.MovementType setMovementType;

    [Header("Config")]
    public bool includeInactiveChilds = true;

    [ContextMenu("Set scrollbar flags")]
    public void ChangeScrollbarFlags()
    {
        var scrollRects = GetComponentsInChildren<ScrollRect>(includeInactiveChilds);
        foreach (var sRect in scrollRects)
        {
            // Settings are written as configured, so a false flag disables scrolling on that axis
            // for every matched ScrollRect.
            sRect.vertical = setScrollBarVertical;
            sRect.horizontal = setScrollBarHorizontal;
        }
    }

    [ContextMenu("Set movement type")]
    public void ChangeMovementMode()
    {
        var scrollRects = GetComponentsInChildren<ScrollRect>(includeInactiveChilds);
        foreach (var sRect in scrollRects)
        {
            sRect.movementType = setMovementType;
        }
    }
}
