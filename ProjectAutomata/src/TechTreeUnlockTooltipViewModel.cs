/*
 * Moves the tooltip to an anchor's world position; a null or destroyed anchor throws
 * ArgumentNullException instead.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class TechTreeUnlockTooltipViewModel : MonoBehaviour
    {
        public void AnchorTo(RectTransform anchor)
        {
            if (!anchor)
            {
                throw new ArgumentNullException(nameof(anchor));
            }

            transform.position = anchor.position;
        }
    }
}
