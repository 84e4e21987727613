/*
 * Previews a GameObject asset by instantiating a copy under a pivot and removing its scripts. It
 * centers the combined renderer bounds on the pivot and sets the camera's field of view to fit.
 * Dragging orbits the pivot, and Hide destroys the copy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class RuntimeGameObjectAssetDrawer : BaseRuntimeAssetDrawer, IDragHandler
    {
        [SerializeField] private Transform  _parent     = null;
        [SerializeField] private Camera     _camera     = null;
        [SerializeField][Tooltip("Speed of which which the game object can be orbited")] private float _rotationSpeed = 0.5f;
        [SerializeField][Tooltip("Additional padding space around the game object")] private float _fovPadding = 5;

        private Vector2    _rotation;
        private GameObject _drawnGo;

        public override RuntimeAssetDrawer.DrawerType drawerType => RuntimeAssetDrawer.DrawerType.GameObject;

        public override void DrawAsset(Object obj)
        {
            if (obj is GameObject)
            {
                gameObject.SetActive(true);

                // A copy is drawn, so the asset itself is never modified by the preview.
                _drawnGo                    = Instantiate(obj as GameObject, _parent);
                _drawnGo.transform.localPosition = Vector3.zero;
                _drawnGo.transform.localRotation = Quaternion.identity;

                // Pivot and stored angles are reset so each new preview starts unrotated.
                _parent.rotation = Quaternion.identity;
                _rotation        = Vector2.zero;

                //Remove components that might interfere with the preview (but keep the renderers)
                foreach (var comp in _drawnGo.GetComponentsInChildren<MonoBehaviour>())
                {
                    // Only MonoBehaviours are removed; renderers are not MonoBehaviours, so they
                    // stay.
                    Destroy(comp);
                }

                //Adjust transform so that the GameObject is centered at global pivot
                var renderers = _drawnGo.GetComponentsInChildren<Renderer>();
                // Starting from the first renderer's bounds keeps the default origin-centered
                // Bounds from being pulled into the result. With no renderers the center stays at
                // zero and no offset is applied.
                var bounds = renderers.Length > 0 ? renderers[0].bounds : new Bounds();
                foreach (var ren in renderers)
                {
                    bounds.Encapsulate(ren.bounds);
                }
                // The bounds are measured while the copy sits at the pivot, so negating the center
                // moves it onto the pivot. Example: a center of (1, 2, 0) gives a local position
                // of (-1, -2, 0).
                _drawnGo.transform.localPosition = new Vector3(-bounds.center.x, -bounds.center.y, -bounds.center.z);

                //Adjust FOV so that the GameObject fills the whole camera view
                var distance = Vector3.Distance(_drawnGo.transform.position, _camera.transform.position);
                // Only the horizontal extent is used. Example: extents.x 1 and distance 10 give
                // atan2 ≈ 0.0997 rad ≈ 5.71°, doubled to 11.42°, plus 5 padding ≈ 16.4°.
                _camera.fieldOfView = _fovPadding + Mathf.Rad2Deg * Mathf.Atan2(bounds.extents.x, distance) * 2;
            }
        }

        public override void Hide()
        {
            Destroy(_drawnGo);
            gameObject.SetActive(false);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Rotation is rebuilt from the accumulated angles on every drag. Example: a delta of
            // (10, 0) at speed 0.5 subtracts 5 from x, which turns the yaw by -5° around the up
            // axis.
            _rotation -= eventData.delta * _rotationSpeed;
            _parent.rotation = Quaternion.AngleAxis(-_rotation.y, Vector3.right) * Quaternion.AngleAxis(_rotation.x, Vector3.up);
        }
    }
}
