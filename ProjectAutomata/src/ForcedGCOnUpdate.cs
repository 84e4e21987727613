/*
 * Forces a generation-0 garbage collection on every frame that the component is enabled.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class ForcedGCOnUpdate : MonoBehaviour
    {
        private void Update()
        {
            GC.Collect(0, GCCollectionMode.Forced);
        }
    }
}
