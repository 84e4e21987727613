/*
 * MonoBehaviour that registers itself with CullManager on enable and unregisters on disable. It
 * supplies the radius and local offset of its bounding sphere and stores the index the manager
 * assigns.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class CullObject : MonoBehaviour, ICullObject {
        /// <summary>
        /// -1 means not registered, either because registration was refused or because the object
        /// was removed.
        /// </summary>
        public int cullIndex { get; private set; } = -1;

        [SerializeField]
        private float _radius = 1f;
        [SerializeField]
        private Vector3 _offset;
        
        public float radius {
            get => _radius;
            set => _radius = value;
        }

        public Vector3 offset {
            get => _offset;
            set => _offset = value;
        }

        public void SetCullIndex(int index) {
            cullIndex = index;
        }

        /// <summary>
        /// Unity calls Reset in the editor; the offset defaults to the BoxCollider's center when
        /// one is present.
        /// </summary>
        private void Reset() {
            BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();
            if (boxCollider) {
                _offset = boxCollider.center;
            }
        }

        /// <summary>
        /// The manager copies the radius and offset at registration, so changes to either take
        /// effect only after registering again.
        /// </summary>
        public void ReRegister() {
            if (cullIndex >= 0 && CullManager.instance) {
                CullManager.instance.UnRegister(cullIndex);
            }
            
            if (CullManager.instance) {
                CullManager.instance.Register(this);
            }
        }
        
        private void OnEnable() {
            if (CullManager.instance) {
                CullManager.instance.Register(this);
            }
        }

        private void OnDisable() {
            if (cullIndex >= 0 && CullManager.instance) {
                CullManager.instance.UnRegister(cullIndex);
            }
        }

        private void OnDrawGizmosSelected() {
            // Draws the sphere at the offset passed through the full transform, including scale.
            Gizmos.DrawWireSphere(transform.TransformPoint(_offset), _radius);
        }
    }
}
