/*
 * Shows a tooltip over a building's highlighted tile while the pointer rests on it. Start builds
 * the text once from tooltipFormat, replacing %n with the parent building's name and putting it in
 * capitals. Pointer events set a flag. Update then raycasts from the pointer each frame and opens
 * the tooltip at the hit point, but only when the ray hits this object and no resource node
 * tooltip is showing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
public class TileHighlightTooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private const string NAME_FORMAT_PARAM = "%n";
    public string tooltipFormat = string.Empty;

    string tooltipText = string.Empty;
    bool showTooltip = false;
    RaycastHit hit;
    private Building owner;


    void Start()
    {
        // Without a parent building the text stays empty.
        owner = GetComponentInParent<Building>();
        if (owner)
            tooltipText = tooltipFormat.Replace(NAME_FORMAT_PARAM,owner.buildingName).ToUpper();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        showTooltip = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        showTooltip = false;
        SimpleTooltip.CloseTooltip();
    }

    void Update()
    {
        if (showTooltip && ManagerBehaviour<ResourceNodeTooltipCaster>.instance.currentNode == null && Physics.Raycast(ManagerBehaviour<CameraManager>.instance.targetCamera.ScreenPointToRay(InputManager.pointerPosition), out hit) &&
            hit.collider.gameObject == this.gameObject)
        {
            // The tooltip is placed at the offset from this object's position to the hit point.
            SimpleTooltip.OpenTooltip(tooltipText, this.transform, hit.point - this.transform.position, false);
        }
    }
}
}
