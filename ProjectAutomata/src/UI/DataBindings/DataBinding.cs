/*
 * Base component for a binding that exposes one target object and its type. cachedObject reads the
 * subclass's targetObject at most once per frame while caching is on, but re-reads on every access
 * while the stored value is null. GetTargetFieldProperties lists the target type's public fields
 * and properties as shared SerializableFieldPropertyInfo wrappers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.MVVM;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    public abstract class DataBinding : MonoBehaviour
    {
        //Caching
        // Cache level caches value once per frame.
        private object _cachedObject = null;
        /// <summary>
        /// Starts at int.MinValue so the first read is always older than Time.frameCount and
        /// refreshes.
        /// </summary>
        private int _cachedObjectFrame = int.MinValue;
        public bool cachingEnabled = true;

        public abstract SerializableType targetType { get; }
        protected abstract object targetObject { get; }

        public virtual object cachedObject
        {
            get
            {
                if (!cachingEnabled)
                {
                    return targetObject;
                }
                if (_cachedObject == null || _cachedObjectFrame < Time.frameCount)
                {
                    _cachedObject = targetObject;
                    _cachedObjectFrame = Time.frameCount;
                }
                return _cachedObject;
            }
        }

        public abstract string dataBindingName { get; }

        /// <summary>
        /// Replaces the value but keeps the old frame stamp, so a read in a later frame still
        /// fetches targetObject again.
        /// </summary>
        public virtual void ForceCacheRefresh()
        {
            _cachedObject = targetObject;
        }

        public virtual IEnumerable<SerializableFieldPropertyInfo> GetTargetFieldProperties()
        {
            if (targetType == null)
            {
                return new SerializableFieldPropertyInfo[0];
            }
            return targetType.type.GetFields().Select(f => SerializableFieldPropertyInfo.Get(f))
                .Union(targetType.type.GetProperties().Select(p => SerializableFieldPropertyInfo.Get(p)));
        }
    }
}
