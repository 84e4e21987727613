/*
 * Base for components that push a bound value into something on screen. A leaf reads its value
 * from dataBinding, either the binding's object itself or one field or property of it, and caches
 * it for the current frame. CustomUpdateManager polls it through CustomUpdate, which runs the
 * subclass's UpdateLeaf once the realtime interval has passed or while forced updates remain.
 * Awake and OnEnable each run one update unless disabled, and ForceUpdate runs one at once.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI.DataBindings
{
    public abstract class DataBindingLeaf : MonoBehaviour, ICustomUpdateble
    {
        public DataBinding dataBinding;
        /// <summary>
        /// Seconds of unscaled time between polled updates.
        /// </summary>
        public float updateInterval = .15f;
        [FormerlySerializedAs("randomUpdateOffset")] 
        [SerializeField] bool _randomUpdateOffset = true;
        public SerializableFieldPropertyInfo targetField;
        public bool isDirectBinding;

        public bool debugUpdate;
        public bool disableAwakeUpdate;
        public bool disableOnEnableUpdate;

        float _nextUpdateTime = 0f;
        /// <summary>
        /// Updates still owed regardless of the timer; Awake sets it to one.
        /// </summary>
        int _forcedUpdateCount;
        /// <summary>
        /// Frame in which _cachedObject was last read; -1 forces a read on first access.
        /// </summary>
        private int _targetObjectReadFrameNumber = -1;
        private object _cachedObject;

        protected abstract void UpdateLeaf();

        public virtual object targetObject
        {
            get
            {
                // A direct binding passes the binding's object through unchanged. Otherwise a set
                // field is read from a non-null object, and anything else gives null.
                if (isDirectBinding)
                {
                    return dataBinding?.cachedObject;
                }
                else if (targetField != null && !targetField.IsNull() &&
                         dataBinding?.cachedObject != null)
                {
                    return targetField.ExtractValue(dataBinding.cachedObject);
                }

                return null;
            }
        }

        public Type targetType
        {
            get
            {
                // Field-based leaves are typed by the field. Direct leaves take the binding's
                // type, or null when no binding is set.
                if (!isDirectBinding)
                {
                    return targetField == null ? null : targetField.fieldPropertyType;
                }
                else
                {
                    return dataBinding?.targetType.type;
                }
            }
        }

        public object cachedObject
        {
            get
            {
                try
                {
                    // The value is re-read once per frame. A null result is never kept, so a null
                    // value is read again on every access.
                    if (_targetObjectReadFrameNumber < Time.frameCount || _cachedObject == null)
                    {
                        _cachedObject = targetObject;
                        _targetObjectReadFrameNumber = Time.frameCount;
                    }

                    return _cachedObject;
                }
                catch (Exception e)
                {
                    // Read errors are logged with this object's name and yield null.
                    Debug.LogError($"Data binding error on '{gameObject.name}' -> {this}!");
                    Debug.LogException(e, gameObject);
                    return null;
                }
            }
        }

        public virtual bool randomUpdateOffset
        {
            get => _randomUpdateOffset;
            set => _randomUpdateOffset = value;
        }

        public virtual void Awake()
        {
            if (disableAwakeUpdate)
            {
                return;
            }

            _Update();
            // The counter makes the first CustomUpdate after Awake update again, whatever the
            // timer says.
            _forcedUpdateCount = 1;
        }

        public virtual void OnEnable()
        {
            // Registration happens on every enable, before the optional update.
            CustomUpdateManager.instance.Register(this);

            if (disableOnEnableUpdate)
            {
                return;
            }

            _Update();
            UpdateUpdateInterval();
        }

        void UpdateUpdateInterval()
        {
            // A zero interval sets the next time to now. Because CustomUpdate compares with
            // strictly greater, it then updates every frame as time advances.
            if (Mathf.Approximately(updateInterval, 0f))
            {
                _nextUpdateTime = Time.unscaledTime;
            }
            else
            {
                // The delay falls between one and two intervals. For example, 0.15 with a random
                // value of 0.4 gives 0.21 seconds, which staggers leaves that share an interval.
                var randomDelta = updateInterval * (1 + (randomUpdateOffset ? UnityEngine.Random.value : 0f));
                _nextUpdateTime = Time.unscaledTime + randomDelta;
            }
        }

        public void CustomUpdate()
        {
            // Unscaled time keeps the timer running when Time.timeScale is zero.
            if (Time.unscaledTime > _nextUpdateTime || _forcedUpdateCount > 0)
            {
                _Update();
                UpdateUpdateInterval();

                if (_forcedUpdateCount > 0)
                {
                    _forcedUpdateCount--;
                }
            }
        }

        /// <summary>
        /// Exceptions from polled, Awake and OnEnable updates stop here. ForceUpdate calls
        /// UpdateLeaf directly, so its exceptions reach the caller.
        /// </summary>
        protected void _Update()
        {
            try
            {
                UpdateLeaf();
            }
            catch (Exception _)
            {
                // We write empty catch statements to check for errors in UI without having the stack trace explode
            }
        }

        public void ForceUpdate(bool includeChildren = false)
        {
            if (includeChildren == false)
            {
                UpdateLeaf();
            }
            else
            {
                // GetComponentsInChildren also returns leaves on this GameObject, this one
                // included. Each is updated once without recursing, and the pooled list is handed
                // back afterwards.
                var comps = ListPool<DataBindingLeaf>.Get();
                GetComponentsInChildren(comps);
                foreach (var comp in comps)
                {
                    comp.ForceUpdate();
                }

                ListPool<DataBindingLeaf>.Return(comps);
            }
        }

        /// <summary>
        /// The default accepts every type. Subclasses narrow it, and Validate checks targetField
        /// against it.
        /// </summary>
        public virtual bool AcceptsType(Type type)
        {
            return true;
        }

        public virtual void Validate()
        {
            if (!isDirectBinding)
            {
                targetField?.Validate(gameObject, AcceptsType);
            }
        }

        GameObject ICustomUpdateble.gameObject => gameObject;
        bool ICustomUpdateble.isActiveAndEnabled => isActiveAndEnabled;
    }
}
