/*
 * Graphic raycaster that reports itself inactive while the static disableInput flag is set, so one
 * switch turns them all off.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectAutomata
{
public class RoiGraphicRaycaster : GraphicRaycaster
{
    public static bool disableInput { get; set; }

    public override bool IsActive()
    {
        return base.IsActive() && !disableInput;
    }
}
}
