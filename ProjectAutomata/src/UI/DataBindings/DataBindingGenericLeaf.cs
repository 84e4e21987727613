/*
 * On each leaf update, writes the bound value into a chosen field or property of any Unity object.
 */
using UnityEngine;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Generic Leaf")]
    public class DataBindingGenericLeaf : DataBindingLeaf
    {
        public Object genericTargetObject;
        public SerializableFieldPropertyInfo genericTargetField;

        protected override void UpdateLeaf()
        {
            genericTargetField.SetValue(genericTargetObject, cachedObject);
            // After the write, Behaviour targets get an OnDatabindingUpdated message carrying the
            // member name. Receivers are optional, so objects without that method are unaffected.
            if (typeof(Behaviour).IsAssignableFrom(genericTargetObject.GetType()))
            {
                ((Behaviour) genericTargetObject).SendMessage("OnDatabindingUpdated",
                    genericTargetField.fieldPropertyName,
                    SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
