/*
 * Base for hover tooltips that open after a delay. Pointer enter schedules OpenTooltip, which
 * shows the subclass's content, fades it in and starts a loop that rebuilds the content every half
 * second. Pointer exit either cancels the pending open or stops that loop and disables the shared
 * tooltip.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata;

/// <summary>
/// Inherit from this script to create new tooltips. Make sure to implement PrepareContent() (should return the prefab you want to be shown in the tooltip Tooltip.LoadContentPrefab(Tooltip.<YOUR_PREFAB_NAME">) )
/// </summary>
public abstract class OpenTooltipBase : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    // Settings
    [Header("Settings")]
    [Tooltip("The minimum amount of time the user needs to keep his mouse hovering a building to open the tooltip. In seconds.")]
    public float minHoverStayTime = 0.3f;
    
    [Tooltip("When the tooltip gets opened, it will fade in over tooltipFadeTime (this variable) in seconds.")]
    public float tooltipFadeTime = 0.2f;

    private Coroutine updateRoutine;

    protected abstract GameObject PrepareContent();

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Scheduled by method name, so renaming OpenTooltip breaks this without a compile error.
        base.Invoke("OpenTooltip", minHoverStayTime);
    }

    protected void OpenTooltip()
    {
        Tooltip.instance.OpenAndSetContent(gameObject, PrepareContent());
        Tooltip.instance.FadeIn(tooltipFadeTime);
        // The coroutine's first step runs at once, so PrepareContent is called twice when the
        // tooltip opens.
        updateRoutine = StartCoroutine(TooltipUpdateRoutine());
    }

    private IEnumerator TooltipUpdateRoutine()
    {
        while (true) // stop handled externally.
        {
            Tooltip.instance.SetContent(PrepareContent());
            // The wait uses real time, so the refresh continues while the game's time scale is
            // zero.
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving before the delay ends cancels the open and leaves the tooltip untouched.
        if (IsInvoking("OpenTooltip"))
        {
            CancelInvoke("OpenTooltip");
        }
        else
        {
            if (updateRoutine != null)
            {
                StopCoroutine(updateRoutine);
            }
            updateRoutine = null;
            Tooltip.instance.Disable();
        }
    }
}
