/*
 * Declares an empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TechTreeEffectCollection : MonoBehaviour
    {
    }
}
