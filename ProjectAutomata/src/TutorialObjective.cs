/*
 * Defines the base for tutorial objectives and an attribute that gives an objective type a display
 * name. An objective is a ScriptableObject that receives OnActivated and OnCompleted calls. It
 * reports completion either through PollObjectiveCompleted when pollingEnabled is set, or through
 * CheckCompleted on a game action. The base activation moves and zooms the camera from
 * CameraParameters. Each asset gets a generated guid that click targets compare against.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace ProjectAutomata
{
    /// <summary>
    /// Read by GetDisplayNameForType; a type without it falls back to its class name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TutorialObjectiveNameAttribute : Attribute
    {
        public TutorialObjectiveNameAttribute(string name)
        {
            this.name = name;
        }

        public string name { get; set; }
    }

    public abstract class TutorialObjective : ScriptableObject
    {
        [TextArea(3, 5)]
        public string description;
        public bool pause;
        public bool visibleInTutorialUI;
        public float indicatorDelay;
        
        public string guid;
        public CameraParameters camera;

        /// <summary>
        /// Defaults for subclasses to override: interruption allowed, no polling, and no per-frame
        /// polling.
        /// </summary>
        public virtual bool canBeInterrupted => true;
        public virtual bool pollingEnabled => false;
        public virtual bool pollEveryFrame => false;

        /// <summary>
        /// Moves the camera first, animated unless immediateMovement is set, then applies the zoom.
        /// The zoom needs the active camera mode to be a LockedCameraMode. Otherwise it logs an
        /// error and skips only the zoom, because the move has already happened.
        /// </summary>
        public virtual void OnActivated()
        {
            if (camera.moveToTargetTile)
            {
                Vector3 cameraMoveTarget = World.Pos(camera.targetTile);
                LookAtMovementType movementType = camera.immediateMovement
                                                      ? LookAtMovementType.IMMEDIATE
                                                      : LookAtMovementType.ANIMATED;
                ManagerBehaviour<CameraManager>.instance.LookAt(cameraMoveTarget, movementType);
            }
            if (camera.zoomToTargetLevel)
            {
                LockedCameraMode cameraMode = ManagerBehaviour<CameraManager>.instance.activeMode as LockedCameraMode;
                if (!cameraMode)
                {
                    Debug.LogErrorFormat("Camera mode '{0}' active while playing the tutorial.", cameraMode);
                    return;
                }
                cameraMode.normalizedZoom = camera.targetZoomLevel;
            }
        }

        public virtual void OnCompleted()
        {
        }

        public virtual bool CanInteractWith(GameObject targetGameObject)
        {
            return false;
        }

        /// <summary>
        /// Subclasses may remove entries from the caller's list in place; the base leaves it
        /// unchanged.
        /// </summary>
        public virtual void RemoveInvalidPathTiles(IList<int> ints)
        {
        }

        public virtual bool PollObjectiveCompleted()
        {
            return false;
        }

        /// <summary>
        /// Receives a game action; the base never completes from actions.
        /// </summary>
        public virtual bool CheckCompleted(object action)
        {
            return false;
        }

        [Serializable]
        public class CameraParameters
        {
            [EnumFlags(typeof(CameraLockOptions))]
            public CameraLockOptions lockOptions;
            public bool moveToTargetTile;
            public bool immediateMovement;
            public bool zoomToTargetLevel;
            /// <summary>
            /// Read only when moveToTargetTile is set.
            /// </summary>
            public int targetTile = -1;
            [Range(0, 1)]
            public float targetZoomLevel = 0.2f;
        }
        
        /// <summary>
        /// Generates a guid only when none is stored, so an existing guid is never replaced and
        /// targets keep matching it.
        /// </summary>
        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(guid))
                return;
            guid = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Example: a type marked with TutorialObjectiveName("Wait") shows as Wait, and an unmarked
        /// type shows its class name.
        /// </summary>
        public static string GetDisplayNameForType(Type objectiveType)
        {
            var nameAttribute = (TutorialObjectiveNameAttribute) ReflectionHelper.GetAttribute(objectiveType, typeof(TutorialObjectiveNameAttribute), true);
            return nameAttribute == null ? objectiveType.Name : nameAttribute.name;
        }
    }
}
