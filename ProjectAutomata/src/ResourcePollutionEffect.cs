using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Apply this component to a resource prefab to apply pollution.
    /// </summary>
    public class ResourcePollutionEffect : MonoBehaviour
    {
        /// <summary>
        /// Pollution threshold after which resource is dead (or destroyed if non-respawnable)
        /// </summary>
        [Range(0f, 1f)]
        public float pollutionThreshold;

        /// <summary>
        /// How many days will it take for resource to respawn.
        /// </summary>
        public int daysToRespawn;

        /// <summary>
        /// Range in which resource will respawn after respawn days have been passed (check base resource).
        /// </summary>
        public RangedInt respawnDistance;

        /// <summary>
        /// Tile index of this resource prefab.
        /// </summary>
        private int tileIndex;

        private ResourceNode _node;

        private void Start()
        {
            _node = GetComponent<ResourceNode>();
            
            if (_node == null)
            {
                // A resource effect without a node can't work, so the component removes itself
                // before subscribing to the day event.
                Debug.LogError("ResourcePollutionEffect without resource, destroying");
                Destroy(this);
                return;
            }

            // The tile is fixed in Start, so moving the node later does not change which tile is
            // checked.
            tileIndex = Tile.GetIndex(_node.transform.position);

            ManagerBehaviour<TimeManager>.instance.onDayEnd += ApplyPollutionEffect;
        }
        
        private void ApplyPollutionEffect(GameDate gd)
        {
            // The check runs once a day. The threshold test is strict, so pollution exactly at the
            // threshold doesn't hurt the resource.
            if (ManagerBehaviour<PollutionManager>.instance.GetPollution(tileIndex) > pollutionThreshold)
            {
                // if its respawnable schedule its respawn
                if (_node.generation.respawnable)
                {
                    // Nothing is marked on the node here, so while the tile stays polluted a
                    // respawn is scheduled every day.
                    ManagerBehaviour<ResourceRespawnManager>.instance.ScheduleRespawn(_node, daysToRespawn, respawnDistance);
                }
                else
                {
                    ResourceNode.Remove(_node);
                }
            }
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= ApplyPollutionEffect;
            }
        }

    }
}
