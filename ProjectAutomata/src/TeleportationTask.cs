/*
 * Sets the vehicle's position to a fixed point when the task starts. With no UpdateTask override,
 * it ends in that same update.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TeleportationTask : Task
    {
        public Vector3 position;

        public TeleportationTask(Vector3 position)
        {
            this.position = position;
        }

        protected override void StartTask()
        {
            vehicle.transform.position = this.position;
        }
    }
}
