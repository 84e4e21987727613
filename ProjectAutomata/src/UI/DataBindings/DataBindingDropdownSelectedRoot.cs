/*
 * Exposes the object currently picked in a DataBindingDropdownLeaf as a binding root, typed by
 * that leaf's list element type; with no leaf set, it has an empty name, a null type and a null
 * value.
 */
namespace UI.DataBindings
{
    public class DataBindingDropdownSelectedRoot : DataBinding
    {
        public DataBindingDropdownLeaf leaf;

        public override string dataBindingName
        {
            get { return leaf == null ? "" : leaf.listElementType.Name; }
        }

        public override SerializableType targetType
        {
            get { return leaf == null ? null : ReflectionSerializableCache<System.Type, SerializableType>.Get(leaf.listElementType); }
        }

        protected override object targetObject
        {
            get { return leaf == null ? null : leaf.selectedObject; }
        }
    }
}
