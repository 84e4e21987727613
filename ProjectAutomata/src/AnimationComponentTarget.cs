/*
 * Empty marker; AnimationComponent.FindTarget takes its target from the nearest object that
 * carries one.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AnimationComponentTarget : MonoBehaviour
    {
    }
}
