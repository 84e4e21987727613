/*
 * Spawns a copy of a scenery prefab at a world grid cell placed by World.Pos. The copy is turned
 * about the vertical axis when the prefab has randomRotation set, and it is parented under the
 * WorldDetails scene folder.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A decorative scenery object. Its placement fields are read by scatter code elsewhere.
    /// </summary>
    public class WorldDetail: MonoBehaviour
    {
        [Header("Placement rules")]
        public bool onlyInWater;
        public int minWaterDepth;
        public bool randomRotation;
        public float placeProbability = 0.05f;

        public static WorldDetail Create(WorldDetail prefab, int x, int y)
        {
            GameObject instance = Instantiate(prefab.gameObject);
            instance.transform.position = World.Pos(x, y);
            // Random.Range with int arguments excludes its upper bound, so the yaw is a whole
            // degree from 0 to 358.
            instance.transform.rotation = prefab.randomRotation
                ? Quaternion.Euler(new Vector3(0, Random.Range(0, 359), 0))
                : Quaternion.identity;
            instance.transform.parent = SceneFolders.GetFolder("WorldDetails");
            return instance.GetComponent<WorldDetail>();
        }
    }
}
