/*
 * Exposes one component of a chosen GameObject as a binding root. The DataBindingGameObjectRoot
 * holds that GameObject in context, and componentType names the component's type. targetObject
 * looks the component up with GetComponent on every read, and targetType reports componentType so
 * leaves can be typed against it.
 */
using System;
using UnityEngine;

namespace UI.DataBindings
{
    /// <summary>
    /// Unity adds a DataBindingGameObjectRoot alongside when this component is added. The root
    /// field still has to be assigned.
    /// </summary>
    [RequireComponent(typeof(DataBindingGameObjectRoot))]
    [AddComponentMenu("DataBindings/Roots/GameObject Component Root")]
    public class DataBindingGameObjectComponentRoot : DataBinding
    {
        public DataBindingGameObjectRoot root;
        public SerializableType componentType;

        public override string dataBindingName
        {
            get
            {
                // An empty name keeps this root out of DataBindingHelper.GetParents results until
                // both root and type are set.
                if (root == null || componentType == null || componentType.IsNull())
                {
                    return "";
                }
                else
                {
                    return root.name + " (" + componentType.type.Name + ")";
                }
            }
        }

        protected override object targetObject
        {
            get
            {
                if (root == null || componentType == null || componentType.IsNull() ||
                    root.context == null)
                {
                    return null;
                }
                else
                {
                    // A failed lookup is logged against this GameObject and yields null. A missing
                    // component also gives null.
                    try
                    {
                        return root.context.GetComponent(componentType.type);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e, gameObject);
                        return null;
                    }
                }
            }
        }

        public override SerializableType targetType
        {
            get
            {
                return componentType;
            }
        }
    }
}
