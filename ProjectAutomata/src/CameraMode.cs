/*
 * Base class for camera modes. Subclasses supply movement, look-at, following, savegame and
 * rendering settings. The base class only handles switching modes: activating a mode sets the
 * camera's culling mask and turns on a global shader keyword, and deactivating it turns the
 * keyword off again. Activation and deactivation are expected to pair up so the keyword does not
 * stay on after a mode is left. The post-processing profile is handed out as a per-instance
 * runtime copy, so changes made during play never touch the serialized asset.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public abstract class CameraMode : MonoBehaviour, ICameraMovement, IRenderingSettingsProvider
    {
        public abstract void UpdateCamera(Camera camera, bool inputEnabled);
        public abstract SavegameCameraData GetSavegameData(Camera targetCamera);
        public abstract void ApplySavegameData(SavegameCameraData savegameCameraData, Camera targetCamera);
        public abstract GameObject GetFollowedGameObject();
        public abstract Vector3 GetLookAtPosition();
        public abstract GameObject followingObject { get; }

        public abstract void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE,
            float speed = 1);

        public abstract void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE,
            float speed = 1);

        public abstract void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1);
        public abstract void Follow(GameObject target);
        public abstract void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings);

        /// <summary>
        /// Subclasses override this to return false when their camera position should not be saved.
        /// </summary>
        public virtual bool canSavePosition => true;
        public CameraModeType type => _type;

        [SerializeField] private CameraModeType _type;
        [SerializeField] private LayerMask _layerMask;
        [SerializeField] private string _shaderKeyword;
        [SerializeField] private PostProcessProfile _postProcessingProfile;
        private PostProcessProfile _runtimePostProcessingProfile;
        

        /// <summary>
        /// The culling mask is applied even when no shader keyword is set. The early return only
        /// skips the keyword.
        /// </summary>
        public virtual void OnModeActivated(Camera targetCamera, CameraModeType previousMode)
        {
            targetCamera.cullingMask = _layerMask;
            if (string.IsNullOrEmpty(_shaderKeyword))
                return;
            Shader.EnableKeyword(_shaderKeyword);
        }

        /// <summary>
        /// Only the keyword is undone here. The culling mask stays as it is until the next mode's
        /// activation overwrites it.
        /// </summary>
        public virtual void OnModeDeactivated(Camera targetCamera)
        {
            if (string.IsNullOrEmpty(_shaderKeyword))
                return;
            Shader.DisableKeyword(_shaderKeyword);
        }

        /// <summary>
        /// The copy is made with Object.Instantiate on the first call and cached, and later calls
        /// return that same copy. Unity's null check also treats a destroyed copy as missing, so a
        /// new copy is made after one is destroyed.
        /// </summary>
        public PostProcessProfile GetPostProcessingProfile()
        {
            if (!_runtimePostProcessingProfile)
                _runtimePostProcessingProfile = Object.Instantiate(_postProcessingProfile);
            return _runtimePostProcessingProfile;
        }

        public virtual void Shake(Vector2 intensity) {}
    }
}
