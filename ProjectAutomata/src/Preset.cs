/*
 * A named preset whose uiOrder sets its place in sorted lists.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Preset")]
    public class Preset : ScriptableObject, IComparable<Preset>
    {
        public string displayName;
        public int uiOrder;

        /// <summary>
        /// The reversed comparison sorts higher uiOrder first: orders 0, 5, 2 sort to 5, 2, 0.
        /// </summary>
        public int CompareTo(Preset other)
        {
            return other.uiOrder.CompareTo(uiOrder);
        }
    }
}
