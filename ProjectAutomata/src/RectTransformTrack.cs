/*
 * Each frame, copies a target RectTransform's world position onto this object. It does nothing
 * when no target is set or when this object has no RectTransform.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class RectTransformTrack : MonoBehaviour
    {
        public RectTransform target;

        // Update is called once per frame
        void Update()
        {
            if (!target) return;
            var me = transform as RectTransform;
            if (me)
                me.transform.position = target.transform.position;
        }
    }
}
