/*
 * Type queries and value writes for a view model take separate paths. ViewModel gathers the
 * ViewModelParameter components on its GameObject and routes reads and writes to them by name.
 * ViewModelInstance clones a template ViewModel's GameObject beneath itself in Awake, then seeds
 * the clone with the current value of each ViewModelInstanceParameterLeaf beside it. Later leaf
 * updates go to the clone, while type queries read the template, so type queries also answer
 * before Awake. ViewModelParameter is a DataBinding whose value is whatever SetTargetObject last
 * stored, or else its parsed defaultValue.
 */
using UnityEngine;
using UI.DataBindings;
using UnityEngine.UI;
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

namespace UI.MVVM
{
    [AddComponentMenu("DataBindings/MVVM/View Model")]
    public class ViewModel : MonoBehaviour
    {
        /// <summary>
        /// Only the first parameter whose name matches exactly is set; an unknown name is ignored.
        /// </summary>
        public void SetParameter(string parameterName, object obj)
        {
            var parameter = GetParameters().Where(p => p.parameterName.Equals(parameterName)).FirstOrDefault();
            if (parameter != null)
            {
                parameter.SetTargetObject(obj);
            }
        }

        public IEnumerable<ViewModelParameter> GetParameters()
        {
            return GetComponents<ViewModelParameter>();
        }

        public Type GetParameterType(string parameterName)
        {
            var parameter = GetParameters().Where(p => p.parameterName.Equals(parameterName)).FirstOrDefault();
            // Returns null when no parameter has that name or when its type is unset.
            if (parameter != null && parameter.parameterType != null && !parameter.parameterType.IsNull())
            {
                return parameter.parameterType.type;
            }
            return null;
        }
    }

    [AddComponentMenu("DataBindings/MVVM/View Model Instance")]
    public class ViewModelInstance : MonoBehaviour
    {
        public ViewModel viewModel;
        public ViewModel viewModelInstance = null;


        /// <summary>
        /// viewModel must be assigned before Awake. The clone is parented without keeping world
        /// space, then moved onto this object's position and rotation; its local scale stays as it
        /// is in the template.
        /// </summary>
        public void Awake()
        {
            //https://answers.unity.com/questions/666781/copy-component-programatically.html
            var viewModelGameObjectClone = Instantiate(viewModel.gameObject, this.transform, false);
            viewModelGameObjectClone.transform.position = this.transform.position;
            viewModelGameObjectClone.transform.rotation = this.transform.rotation;
            viewModelInstance = viewModelGameObjectClone.GetComponent<ViewModel>();


            // Leaves are taken from this GameObject only, and each pushes its value once here;
            // UpdateLeaf sends any later changes.
            var viewModelInstanceParamLeaves = GetComponents<ViewModelInstanceParameterLeaf>();
            foreach (ViewModelInstanceParameterLeaf leaf in viewModelInstanceParamLeaves)
            {
                viewModelInstance.SetParameter(leaf.parameterName, leaf.cachedObject);
            }
        }

        public IEnumerable<ViewModelParameter> GetParameters()
        {
            if (viewModel == null)
            {
                return new ViewModelParameter[] { };
            }
            return viewModel.GetParameters();
        }

        public Type GetParameterType(string parameterName)
        {
            if (viewModel == null)
            {
                return null;
            }
            return viewModel.GetParameterType(parameterName);
        }

        public void SetParameter(string parameterName, object obj)
        {
            // Writes made before Awake has created the clone are dropped.
            if (viewModelInstance == null)
            {
                return;
            }
            viewModelInstance.SetParameter(parameterName, obj);
        }
    }

    [AddComponentMenu("DataBindings/MVVM/View Model Instance Parameter Leaf")]
    [RequireComponent(typeof(ViewModelInstance))]
    public class ViewModelInstanceParameterLeaf : DataBindingLeaf
    {
        ViewModelInstance _viewModelInstance = null;
        public ViewModelInstance viewModelInstance
        {
            get
            {
                if (_viewModelInstance == null)
                {
                    _viewModelInstance = GetComponent<ViewModelInstance>();
                }
                return _viewModelInstance;
            }
        }
        public string parameterName;

        protected override void UpdateLeaf()
        {
            viewModelInstance.SetParameter(parameterName, cachedObject);
        }

        /// <summary>
        /// Accepts a source type only when the named parameter's type is assignable from it. For
        /// example, a parameter of type object accepts any source, and an empty name accepts none.
        /// </summary>
        public override bool AcceptsType(Type type)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                return false;
            }
            var parameterType = viewModelInstance.GetParameterType(parameterName);
            return parameterType != null && parameterType.IsAssignableFrom(type);
        }
    }

    [AddComponentMenu("DataBindings/MVVM/View Model Parameter")]
    [RequireComponent(typeof(ViewModel))]
    public class ViewModelParameter : DataBinding
    {
        public string parameterName;
        public SerializableType parameterType;

        /// <summary>
        /// When set, the binding's type becomes List&lt;parameterType&gt;, and SetTargetObject
        /// copies the incoming collection.
        /// </summary>
        public bool isCollection = false;

        public string defaultValue;

        public override string dataBindingName
        { get {
                if (targetType == null || targetType.IsNull())
                    return "";
                return "VM Parameter (" + parameterName + ", " + targetType.typeName + ")";
            }
        }





        object _targetObject = null;

        /// <summary>
        /// A null stored value falls back to GetDefault on every read, so the default is parsed
        /// again each time.
        /// </summary>
        protected override object targetObject
        {
            get
            {
                if (_targetObject == null)
                {
                    return GetDefault();
                }
                return _targetObject;
            }
        }

        System.Type _genericCollectionType;
        public override SerializableType targetType
        {
            get
            {
                if (isCollection)
                {
                    if (_genericCollectionType == null)
                    {
                        // The constructed list type is built on first use and reused afterwards.
                        _genericCollectionType = typeof(List<>).MakeGenericType(parameterType.type); ;
                    }
                    return SerializableType.Get(_genericCollectionType);
                }
                return parameterType;
            }
        }

        /// <summary>
        /// For collections, obj must be a non-null ICollection whose items fit parameterType. Its
        /// items are copied into a new list, so later changes to obj are not seen here.
        /// </summary>
        public void SetTargetObject(object obj)
        {
            if (isCollection)
            {
                var objCollection = (System.Collections.ICollection)obj;
                var genericList = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(parameterType.type));
                foreach (var item in objCollection)
                {
                    genericList.Add(item);
                }
                _targetObject = genericList;
            }
            else
            {
                _targetObject = obj;
            }
        }

        public object GetDefault()
        {
            if(string.IsNullOrEmpty(defaultValue) || "NULL".Equals(defaultValue))
            {
                return null;
            }
            // Looks for a public Parse(string) on the target type and invokes it without an
            // instance; for int, "5" becomes 5. A collection parameter's List type has no such
            // method, so its default is null. A Parse failure surfaces as a
            // TargetInvocationException.
            var parseMethod = targetType.type.GetMethod("Parse", new System.Type[] { typeof(string) });
            if (parseMethod != null)
            {
                return parseMethod.Invoke(null, new object[] { defaultValue });
            }
            return null;
        }
    }
}
