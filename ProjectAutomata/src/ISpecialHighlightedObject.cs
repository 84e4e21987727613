using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Objects that use mesh-based highlighting supply their mesh and matrix pairs into a
    /// caller-supplied list.
    /// </summary>
    public interface ISpecialHighlightedObject
    {
        bool useMeshBasedHighlightRendering { get; }
        void GetMeshInfo( List<KeyValuePair<Mesh, Matrix4x4>> data);
    }
}
