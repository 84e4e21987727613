/*
 * Binding root for one element of a list shown by DataBindingListLeaf. The list leaf sets the
 * element object, its type and its position, and leaves inside the element's prefab read the
 * object through this root.
 */
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Roots/List Element (Root)")]
    public class DataBindingListElement : DataBinding
    {
        private object _targetObject;
        /// <summary>
        /// Element type, usually set through SetListElementType.
        /// </summary>
        public SerializableType _targetType;
        /// <summary>
        /// Position in the source collection as set by the list leaf; -1 when the element was not
        /// found there.
        /// </summary>
        private int _index;
        public string nameHint;

        public override string dataBindingName
        {
            get
            {
                // Until a type is set, the name stays empty and GetParents leaves this root out.
                return targetType == null || targetType.IsNull()
                    ? ""
                    : "ListElement (" + targetType.typeName + ") - " + nameHint;
            }
        }

        protected override object targetObject
        {
            get { return _targetObject; }
        }

        public override SerializableType targetType
        {
            get { return _targetType; }
        }

        public int index
        {
            get { return _index; }
        }

        public void SetListElementType(System.Type t)
        {
            _targetType = ReflectionSerializableCache<System.Type, SerializableType>.Get(t);
        }

        public void SetTargetObject(object obj)
        {
            _targetObject = obj;
        }

        public void SetIndex(int index)
        {
            this._index = index;
        }
    }
}
