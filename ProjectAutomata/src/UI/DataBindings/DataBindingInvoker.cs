/*
 * Calls a chosen method on the object behind targetBinding, with arguments read from bindings
 * through ArgumentLeaf entries. A call can come from an outside Invoke, from enabling, or from a
 * realtime timer run as a coroutine on DataBindingCoroutineRunner. Each call that returns then
 * triggers the invokeAfter invoker and the staticInvoke event, so invokers can be chained. An
 * exception in the call or the chain is logged against this GameObject instead of propagating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = System.Object;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Invoker")]
    public class DataBindingInvoker : MonoBehaviour
    {
        /// <summary>
        /// One method argument, read either as the binding's object itself or as one field or
        /// property of it when isDirectBinding is off.
        /// </summary>
        [Serializable]
        public class ArgumentLeaf
        {
            public DataBinding binding;
            public SerializableFieldPropertyInfo fieldProperty;
            public bool isDirectBinding;

            public string parameterName;
            public SerializableType parameterType;

            public object targetObject
            {
                get
                {
                    if (binding == null)
                    {
                        return null;
                    }

                    if (!isDirectBinding)
                    {
                        return fieldProperty.ExtractValue(binding.cachedObject);
                    }
                    else
                    {
                        return binding.cachedObject;
                    }
                }
            }
        }

        public DataBinding targetBinding;
        public SerializableMethodInfo targetMethod;

        [FormerlySerializedAs("argumentLeafs")]
        public ArgumentLeaf[] argumentLeaves;

        /// <summary>
        /// A positive value turns on periodic calls at that many realtime seconds; zero or less
        /// means none.
        /// </summary>
        public float invokeInterval;
        public bool invokeOnEnable;
        public DataBindingInvoker invokeAfter;
        public Button.ButtonClickedEvent staticInvoke;

        private Coroutine _intervalInvokeRoutine;
        /// <summary>
        /// Argument array reused between calls.
        /// </summary>
        private object[] _cachedParameters;

        bool periodicInvocation
        {
            get { return invokeInterval > 0f; }
        }

        public void OnEnable()
        {
            if (invokeOnEnable)
            {
                Invoke();
            }

            if (!periodicInvocation)
            {
                return;
            }

            // The coroutine runs on the shared runner, not on this behaviour, so disabling this
            // object does not stop it by itself. OnDisable stops it explicitly.
            _intervalInvokeRoutine = DataBindingCoroutineRunner.instance.StartCoroutine(IntervalInvokeRoutine());
        }

        public void OnDisable()
        {
            // With no interval, no coroutine was started here.
            if (!periodicInvocation)
            {
                return;
            }

            if (_intervalInvokeRoutine != null)
            {
                DataBindingCoroutineRunner.instance.StopCoroutine(_intervalInvokeRoutine);
            }
        }

        public IEnumerator IntervalInvokeRoutine()
        {
            // The first timed call waits one frame after enabling, after any invokeOnEnable call
            // has already run.
            yield return null;
            // A realtime wait ignores Time.timeScale, so calls continue while the game is paused.
            // The same wait object is reused on every loop.
            var waitInterval = new WaitForSecondsRealtime(invokeInterval);
            while (true)
            {
                Invoke();
                yield return waitInterval;
            }
        }

        public void Invoke()
        {
            try
            {
                // A null target object or an unset method returns quietly. A missing targetBinding
                // throws, and the catch below logs it.
                if (targetBinding.cachedObject == null || targetMethod == null || targetMethod.IsNull())
                {
                    return;
                }

                UpdateParameters();

                targetMethod.methodInfo.Invoke(targetBinding.cachedObject, _cachedParameters);

                // This runs only after the target method returned, and an exception in it skips
                // staticInvoke.
                invokeAfter?.Invoke();

                staticInvoke?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e, gameObject);
            }
        }

        private void UpdateParameters()
        {
            // The array is resized only when the number of leaves changes. For example, two leaves
            // give a two-slot array filled in leaf order, which must match the method's parameter
            // order.
            if (_cachedParameters == null || _cachedParameters.Length != argumentLeaves.Length)
            {
                _cachedParameters = new object[argumentLeaves.Length];
            }

            for (int i = 0; i < _cachedParameters.Length; i++)
            {
                _cachedParameters[i] = argumentLeaves[i].targetObject;
            }
        }

        public virtual IEnumerable<SerializableMethodInfo> GetTargetBindingTargetMethods()
        {
            // With no known target type, the method list is empty.
            if (targetBinding?.targetType == null || targetBinding.targetType.IsNull())
            {
                return new SerializableMethodInfo[] {};
            }
            else
            {
                // Lists the public instance methods of the binding's target type, inherited ones
                // included, each wrapped through the serializable cache.
                return targetBinding.targetType.type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .Select<MethodInfo, SerializableMethodInfo>(ReflectionSerializableCache<MethodInfo, SerializableMethodInfo>.Get);
            }
        }

        /// <summary>
        /// Only logs problems. A method that fails to resolve is reported, but the argument checks
        /// still run.
        /// </summary>
        public void Validate()
        {
            if (targetMethod.IsNull())
            {
                Debug.LogError("Binding not initialized.", gameObject);
                return;
            }
            else if (targetMethod.methodInfo == null)
            {
                Debug.LogError(
                    "Null method. Method: '" + targetMethod.methodName + "'. Type: '" + targetMethod.declaringTypeFqtn +
                    ".", gameObject);
            }

            foreach (ArgumentLeaf parameter in argumentLeaves)
            {
                if (!parameter.isDirectBinding)
                {
                    // Each field-based argument must have exactly the parameter's type; a subtype
                    // fails this check.
                    parameter.fieldProperty.Validate(gameObject, t => t == parameter.parameterType.type);
                }
            }
        }
    }
}
