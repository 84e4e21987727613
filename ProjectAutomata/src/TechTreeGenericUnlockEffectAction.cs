/*
 * Describes one data-driven change to components on a GameObject, picked by type name and index,
 * and applies or reverts it through reflection. Execute gathers the matching components and runs
 * _Execute on one of them or on all of them. _Execute either invokes a named method, or reads a
 * numeric field or property, changes it by the chosen operation and writes it back. Reverting
 * pairs prefab and instance components by position and copies each affected value from prefab to
 * instance, or calls a named revert method. The pooled component lists are returned on every path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    [Serializable]
    public class TechTreeGenericUnlockEffectAction
    {
        /// <summary>
        /// Covers non-public and inherited instance members, so private fields of the component
        /// type are reachable; static members are not.
        /// </summary>
        private readonly BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
        public UnlockEffectActionType actionType;
        /// <summary>
        /// When set, every matching component is changed and componentIndex only serves the count
        /// check.
        /// </summary>
        public bool takeAllComponents;
        public string componentType;
        public int componentIndex;
        public string fieldPropertyName;
        /// <summary>
        /// Amount for ADD and SUBTRACT, fraction for the percentage operations (0.1 means 10%), and
        /// first formula argument for FORMULA.
        /// </summary>
        public double operatorValue;
        [GameDataObjectProperty(typeof(Formula))]
        public Formula formula;
        public string methodName;
        /// <summary>
        /// Invoked on revert of an INVOKE_METHOD action; when empty, reverting such an action does
        /// nothing.
        /// </summary>
        public string revertMethodName;
        /// <summary>
        /// Silences only the missing-component error, not errors for missing members.
        /// </summary>
        public bool ignoreIfComponentIsNotFound;

        /// <summary>
        /// Looks up both a field and a property of the same name, so either or both may be null;
        /// INVOKE_METHOD actions get neither.
        /// </summary>
        public void GetModifiedFieldProperty(Type type, out FieldInfo field, out PropertyInfo property, bool supressErrors = false)
        {
            if (actionType == UnlockEffectActionType.INVOKE_METHOD)
            {
                field = null;
                property = null;
                return;
            }
            field = type.GetField(this.fieldPropertyName, this.bindingFlags);
            property = type.GetProperty(this.fieldPropertyName, this.bindingFlags);
        }

        public void Execute(GameObject go, bool supressErrors = false)
        {
            List<Component> pooledList = ListPool<Component>.Get();
            Utils.GetComponents(go, componentType, pooledList);
            // The check uses componentIndex even when takeAllComponents is set. Example: with
            // index 2 and only two matches, nothing runs, while index 0 needs at least one match.
            if (pooledList.Count <= componentIndex)
            {
                if (!supressErrors && !ignoreIfComponentIsNotFound)
                    Debug.LogError($"Tech tree generic unlock effect action cannot find component on action {this}");
                ListPool<Component>.Return(pooledList);
                return;
            }
            if (takeAllComponents)
            {
                foreach (var c in pooledList)
                    _Execute(c, supressErrors);
            }
            else
            {
                Component c = pooledList[componentIndex];
                _Execute(c, supressErrors);
            }
            ListPool<Component>.Return(pooledList);
        }

        private void _Execute(Component component, bool supressErrors = false)
        {
            if (actionType == UnlockEffectActionType.INVOKE_METHOD)
            {
                // The method is looked up on the component's runtime type and called with no
                // arguments.
                var methodInfo = component.GetType().GetMethod(methodName, bindingFlags);
                if (methodInfo == null)
                {
                    if (!supressErrors)
                        Debug.LogError($"Tech tree generic unlock effect action cannot find method on action {this}");
                    return;
                }

                methodInfo.Invoke(component, null);
                return;
            }

            // Members are resolved on the type named by componentType, not on the component's
            // runtime type.
            GetModifiedFieldProperty(Utils.GetTypeByName(componentType), out FieldInfo fieldInfo, out PropertyInfo propertyInfo, supressErrors);
            if (fieldInfo == null && propertyInfo == null)
            {
                if (!supressErrors)
                    Debug.LogError($"Tech tree generic unlock effect action cannot find field or property on action {this}");
                return;
            }

            bool fieldFound = fieldInfo != null;
            // The value is read as a double and then changed according to actionType; an action
            // type not listed below leaves it unchanged, but it is still written back.
            double value = fieldFound ? ReflectionHelper.ReadNumeric(fieldInfo, component) : ReflectionHelper.ReadNumeric(propertyInfo, component);
            switch (actionType)
            {
                case UnlockEffectActionType.ADD:
                    value += operatorValue;
                    break;
                case UnlockEffectActionType.SUBTRACT:
                    value -= operatorValue;
                    break;
                case UnlockEffectActionType.ADD_PERCENTAGE:
                    // Example: value 200 with operatorValue 0.25 becomes 250; SUBTRACT_PERCENTAGE
                    // would give 150.
                    value += value * operatorValue;
                    break;
                case UnlockEffectActionType.SUBTRACT_PERCENTAGE:
                    value -= value * operatorValue;
                    break;
                case UnlockEffectActionType.FORMULA:
                    // The formula gets operatorValue and the current value, and its result
                    // replaces the value.
                    var args = new UnlockEffectActionFormulaArguments(operatorValue, value);
                    value = formula.Evaluate(args);
                    break;
            }

            if (fieldFound)
            {
                ReflectionHelper.WriteNumeric(fieldInfo, value, component);
            }
            else
            {
                ReflectionHelper.WriteNumeric(propertyInfo, value, component);
            }
        }

        public void RevertAllAffectedFieldsAndProperties(GameObject prefab, GameObject instance, bool supressErrors = false)
        {
            List<Component> pooledInstanceComponentList = ListPool<Component>.Get();
            List<Component> pooledPrefabComponentList = ListPool<Component>.Get();

            Utils.GetComponents(instance, componentType, pooledInstanceComponentList);
            Utils.GetComponents(prefab, componentType, pooledPrefabComponentList);
            // Both prefab and instance need more than componentIndex matches; components are
            // paired by their position in each list.
            if (pooledInstanceComponentList.Count <= componentIndex || pooledPrefabComponentList.Count <= componentIndex)
            {
                if (!supressErrors && !ignoreIfComponentIsNotFound)
                    Debug.LogError($"Tech tree generic unlock effect action cannot find component on reverting action {this}");
                ListPool<Component>.Return(pooledInstanceComponentList);
                ListPool<Component>.Return(pooledPrefabComponentList);
                return;
            }
            if (takeAllComponents)
            {
                // Walks the prefab list and indexes the instance list at the same position.
                for (int i = 0; i < pooledPrefabComponentList.Count; ++i)
                    _RevertAllAffectedFieldsAndProperties(pooledPrefabComponentList[i], pooledInstanceComponentList[i], supressErrors);
            }
            else
            {
                Component prefabComponent = pooledPrefabComponentList[componentIndex];
                Component instanceComponent = pooledInstanceComponentList[componentIndex];

                _RevertAllAffectedFieldsAndProperties(prefabComponent, instanceComponent, supressErrors);
            }
            ListPool<Component>.Return(pooledInstanceComponentList);
            ListPool<Component>.Return(pooledPrefabComponentList);
        }

        private void _RevertAllAffectedFieldsAndProperties(Component prefabComponent, Component instanceComponent, bool supressErrors = false)
        {
            if (actionType == UnlockEffectActionType.INVOKE_METHOD)
            {
                if (string.IsNullOrEmpty(revertMethodName))
                    return;

                var methodInfo = instanceComponent.GetType().GetMethod(revertMethodName, bindingFlags);
                if (methodInfo == null)
                {
                    if (!supressErrors)
                        Debug.LogError($"Tech tree generic unlock effect action cannot find method on action {this}");
                    return;
                }

                methodInfo.Invoke(instanceComponent, null);
                return;
            }

            GetModifiedFieldProperty(Utils.GetTypeByName(componentType), out FieldInfo fieldInfo, out PropertyInfo propertyInfo, supressErrors);
            if (fieldInfo == null && propertyInfo == null)
            {
                if (!supressErrors)
                    Debug.LogError($"Tech tree generic unlock effect action cannot find field or property on reverting action {this}");
                return;
            }

            // Restores the prefab's value rather than undoing the arithmetic; a field and a
            // property with the same name are both copied.
            if (fieldInfo != null)
                fieldInfo.SetValue(instanceComponent, fieldInfo.GetValue(prefabComponent));

            if (propertyInfo != null)
                propertyInfo.SetValue(instanceComponent, propertyInfo.GetValue(prefabComponent, null), null);
        }

        /// <summary>
        /// Used in the error messages above to identify the action.
        /// </summary>
        public override string ToString()
        {
            return $"TechTreeGenericUnlockEffect ({actionType}, {componentType}[{componentIndex}], {fieldPropertyName}, {operatorValue} | {methodName})";
        }
    }
}
