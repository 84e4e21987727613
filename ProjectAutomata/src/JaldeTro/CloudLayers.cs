/*
 * A ScriptableObject asset, created from the Unity Create menu, that keeps a serialized list of
 * cloud layer data. It exposes the list read-only through three members: an enumerator over the
 * layers, an index lookup and a count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JaldeTro
{
    [CreateAssetMenu(fileName = "CloudLayers", menuName = "JaldeTro/Cloud Shadows/Cloud Layers", order = 1)]
    public class CloudLayers : ScriptableObject
    {
        [SerializeField]
        List<CloudLayerData> m_LayerData = new List<CloudLayerData>();

        public IEnumerable<CloudLayerData> Layers
        {
            get
            {
                // Yielding the items one by one gives callers an iterator rather than the list, so
                // they cannot add or remove layers through it.
                foreach (var layer in m_LayerData)
                {
                    yield return layer;
                }
            }
        }

        public CloudLayerData this[int index]
        {
            get
            {
                CloudLayerData layerData = null;

                // An index out of range returns null instead of throwing. For example, with 3
                // layers, index 3 or -1 yields null.
                if (index >= 0 && index < m_LayerData.Count)
                {
                    layerData = m_LayerData[index];
                }

                return layerData;
            }
        }

        public int LayerCount { get { return m_LayerData.Count; } }
    }
}
