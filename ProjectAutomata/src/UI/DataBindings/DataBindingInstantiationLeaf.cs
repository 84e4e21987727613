/*
 * Keeps one live copy of the bound GameObject prefab under this transform and replaces it when the
 * bound prefab reference changes. AcceptsType limits targets to GameObject types.
 */
using System;
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Instantiation Leaf")]
    public class DataBindingInstantiationLeaf : DataBindingLeaf
    {
        /// <summary>
        /// instantiatedPrefab is the prefab last spawned, and prefabInstance is its live copy.
        /// </summary>
        private GameObject instantiatedPrefab;
        private GameObject prefabInstance;

        protected override void UpdateLeaf()
        {
            // A null binding value leaves the current copy in place.
            if (dataBinding == null || dataBinding.cachedObject == null)
            {
                return;
            }

            // Comparison is by reference, so the same prefab does nothing. A different prefab
            // destroys the old copy, then spawns the new one at local zero.
            if ((object) instantiatedPrefab != cachedObject)
            {
                if (prefabInstance != null)
                {
                    Destroy(prefabInstance);
                }

                instantiatedPrefab = cachedObject == null ? null : (GameObject) cachedObject;
                if (instantiatedPrefab != null)
                {
                    prefabInstance = Instantiate(instantiatedPrefab, transform, false);
                    prefabInstance.transform.localPosition = Vector3.zero;
                }
            }
        }

        public override bool AcceptsType(Type type)
        {
            return typeof(GameObject).IsAssignableFrom(type);
        }
    }
}
