/*
 * A marker component whose only setting, applyToChildren, defaults to true.
 */
using UnityEngine;


namespace ProjectAutomata
{
    public class TutorialIgnoreInputFiltering : MonoBehaviour
    {
        public bool applyToChildren = true;
    }
}
