/*
 * A component that tags an object as the click target of a tutorial objective and registers it
 * with TutorialManager while enabled. Matching first compares the objective guid. It can then
 * narrow the match by list position, or by a value read from the bound object of the nearest
 * data-bound list element. Subclasses add their own checks after the base passes.
 */
using System;
using System.Reflection;
using UI.DataBindings;
using UnityEngine;
using Object = UnityEngine.Object;


namespace ProjectAutomata
{
    public class TutorialObjectiveTarget : MonoBehaviour
    {
        public string objectiveGuid;

        [SerializeField] private Transform _indicatorAnchor;

        /// <summary>
        /// Falls back to this object's transform when no anchor is assigned.
        /// </summary>
        public Transform indicatorAnchor
        {
            get { return _indicatorAnchor == null ? transform : _indicatorAnchor; }
        }

        public Object targetObject;
        public string targetProperty;
        public int siblingIndex = -1;

        /// <summary>
        /// Checks run in order. A guid mismatch rejects. With no sibling index and no target
        /// object, any guid match is accepted, as is a target outside any list element. A set
        /// siblingIndex must equal the element's position, so 2 matches only the third entry.
        /// Otherwise, targetObject must equal the bound object or its targetProperty value.
        /// </summary>
        public virtual bool IsObjectiveTarget(ClickGameObjectTutorialObjective objective)
        {
            if (objectiveGuid != objective.guid)
                return false;

            if (siblingIndex < 0 && targetObject == null)
                return true;

            var listElement = GetComponentInParent<DataBindingListElement>();
            if (listElement == null)
                return true;

            if (siblingIndex >= 0)
                return siblingIndex == listElement.transform.GetSiblingIndex();
            else
            {
                return targetObject == null || Equals(targetObject, ReadTargetProperty(listElement.cachedObject));
            }
        }

        /// <summary>
        /// Returns the object itself when no member is named. Otherwise it returns a public
        /// instance field of that name, then a property of that name, or null when neither exists.
        /// </summary>
        private object ReadTargetProperty(object obj)
        {
            if (string.IsNullOrEmpty(targetProperty))
                return obj;

            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;

            var fieldInfo = obj.GetType().GetField(targetProperty, flags);
            if (fieldInfo != null)
                return fieldInfo.GetValue(obj);

            var propertyInfo = obj.GetType().GetProperty(targetProperty, flags);
            if (propertyInfo != null)
                return propertyInfo.GetValue(obj, null);

            return null;
        }

        /// <summary>
        /// Registration is skipped when no TutorialManager instance exists yet.
        /// </summary>
        private void OnEnable()
        {
            if (ManagerBehaviour<TutorialManager>.instance)
                ManagerBehaviour<TutorialManager>.instance.RegisterTarget(this);
        }

        private void OnDisable()
        {
            if (ManagerBehaviour<TutorialManager>.instance)
                ManagerBehaviour<TutorialManager>.instance.UnregisterTarget(this);
        }
    }
}
