/*
 * Asset giving a zoom threshold; CullManager treats the group as visible while the normalized zoom
 * is below maxNormalizedZoom.
 */
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Rise of Industry/Cull Group")]
    public class CullGroupDefinition : ScriptableObject {
        [Range(0, 1)]
        public float maxNormalizedZoom;
    }
}
