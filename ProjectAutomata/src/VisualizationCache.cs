/*
 * Cached draw data: mesh info, material, and the position, rotation and scale of the object.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public struct VisualizationCache
    {
        public MeshInfo     meshInfo;
        public Material     material;
        public Vector3      pos;
        public Quaternion   rotation;
        public Vector3      scale;
    }
}
