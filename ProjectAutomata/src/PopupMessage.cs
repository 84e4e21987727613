/*
 * Holds per-popup data that TextPopupManager reads and writes: remaining delay, progress state
 * from 0 to 1, the text component to fill, and the world position the popup starts from.
 */
using System;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
    public class PopupMessage : MonoBehaviour
    {
#pragma warning disable CS0649 // Field is never assigned to, and will always have its default value
        public float delay;
        public float state;
        public TextMeshProUGUI text;
        public Vector3 startPosition;
#pragma warning restore CS0649 // Field is never assigned to, and will always have its default value
    }
}
