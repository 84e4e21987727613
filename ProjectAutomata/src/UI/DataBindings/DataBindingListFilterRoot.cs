/*
 * Binding root whose value is whatever currentObject holds, typed by the element type of the
 * linked list leaf.
 */
namespace UI.DataBindings
{
    public class DataBindingListFilterRoot : DataBinding
    {
        public DataBindingListLeafBase listLeaf;
        public object currentObject;
        public string nameHint;

        /// <summary>
        /// Returns currentObject directly on each access, so an assignment shows up on the next
        /// read.
        /// </summary>
        public override object cachedObject
        {
            get { return targetObject; }
        }

        public override string dataBindingName
        {
            get { return listLeaf == null ? "" : "List filter root (" + nameHint + ")"; }
        }

        public override SerializableType targetType
        {
            get { return listLeaf == null ? null : ReflectionSerializableCache<System.Type, SerializableType>.Get(listLeaf.listElementType); }
        }

        protected override object targetObject
        {
            get { return currentObject; }
        }
    }
}
