/*
 * Instantiates a signal object for a tile by choosing a prefab from the signal state, then placing
 * it at the tile's world position plus a per-direction offset and rotating it by a per-direction
 * Euler angle. In the editor, it draws each direction's offset as a coloured sphere with a facing
 * arrow.
 */
using UnityEngine;
namespace ProjectAutomata
{
    public class SignalPrefabSet : MonoBehaviour
    {
        public GameObject allPassSignalPrefab;
        public GameObject oneWayPassSignalPrefab;
        public GameObject oneWayPassInvertedSignalPrefab;
        public GameObject noPassSignalPrefab;

        /// <summary>
        /// Both arrays share one direction index, and the gizmo loop also uses it to index
        /// Tile.DirectionDebugColors.
        /// </summary>
        public Vector3[] deltaPositions;
        public Vector3[] rotations;

        /// <summary>
        /// Each call creates a new, unparented instance, so the caller must position it in the
        /// hierarchy and destroy it.
        /// </summary>
        public virtual GameObject CreateSignalRepresentation(int tile, Direction facing, SignalState signalState)
        {
            GameObject prefab = null;
            switch (signalState)
            {
                case SignalState.NO_PASS:
                    prefab = noPassSignalPrefab;
                    break;
                case SignalState.ALL_PASS:
                    prefab = allPassSignalPrefab;
                    break;
                case SignalState.ONE_WAY:
                    prefab = oneWayPassSignalPrefab;
                    break;
                case SignalState.ONE_WAY_REVERSED:
                    prefab = oneWayPassInvertedSignalPrefab;
                    break;
            }
            
            // An unhandled signal state leaves prefab null, and Instantiate then fails.
            GameObject instance = Instantiate(prefab);
            Vector3 pos = World.Pos(tile);
            // deltaPositions and rotations are indexed by direction, so each array needs one entry
            // per Direction value.
            pos += deltaPositions[(int) facing];

            instance.transform.position = pos;
            instance.transform.eulerAngles = rotations[(int) facing];
            instance.transform.name = "Signal " + tile + " - " + facing + " - " + signalState;
            return instance;
        }

        public void OnDrawGizmosSelected()
        {
            // The loop length comes from deltaPositions, so rotations must be at least as long.
            for (int i = 0; i < deltaPositions.Length; i++)
            {
                Gizmos.color = Tile.DirectionDebugColors[i];
                Vector3 pos = deltaPositions[i] + transform.position;
                Gizmos.DrawSphere(pos, 0.1f);
                Quaternion q = Quaternion.Euler(rotations[i]);
                // The arrow sits one unit above the sphere and points along the rotated forward
                // axis, showing which way the signal faces.
                GizmosEx.Arrow(pos+Vector3.up, q*Vector3.forward,0.25f,20);
            }
        }
    }
}
