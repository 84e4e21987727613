/*
 * Swims a fish horizontally in a random direction inside the tile it started on. It picks a new
 * direction whenever the next step would leave that tile. The component disables itself while
 * off-screen, which stops Update, and enables itself again when it becomes visible.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class FishAnimation : MonoBehaviour
    {
        public float movementSpeed = 0.25f;

        private int startTile;
        private Vector3 moveDir;
        private Quaternion moveQuat;

        public void OnBecameInvisible()
        {
            enabled = false;
        }


        public void OnBecameVisible()
        {
            enabled = true;
        }

        public void Start()
        {
            startTile = Tile.GetIndex(transform.position);
            NewDirection();
        }

        public void Update()
        {
            Vector3 pos = transform.position;
            pos += moveDir * Time.deltaTime * movementSpeed;

            // A step that would cross into another tile is dropped, not taken; the fish only turns
            // that frame.
            if (Tile.GetIndex(pos) != startTile)
            {
                NewDirection();
            }
            else
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, moveQuat, 0.1f);
                transform.position = pos;
            }
        }

        private void NewDirection()
        {
            // Flattened before normalizing, so the fish moves at movementSpeed units per second
            // whatever the sampled length.
            moveDir = Random.insideUnitSphere;
            moveDir.y = 0;
            moveDir.Normalize();
            // Faces away from moveDir; Update eases the rotation there by 10% per frame.
            moveQuat = Quaternion.LookRotation(moveDir * -1f);
        }
    }
}
