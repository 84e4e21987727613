/*
 * Applies GenericLocalizer's field walk to MonoBehaviours whose type carries
 * LocalizedTypeAttribute. Keys are prefixed with the component's type name and GameObject name,
 * for example "HudPanel.Top Bar".
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class MonoBehaviourGenericLocalizer : GenericLocalizer
    {
        public override bool CanLocalize(object obj)
        {
            return obj is MonoBehaviour && obj.GetType().
                GetCustomAttributes(typeof(LocalizedTypeAttribute), true).Any();
        }

        protected override string GetKeyPrefix(object target)
        {
            var monoBehaviour = (MonoBehaviour)target;
            return monoBehaviour.GetType().Name + "." + monoBehaviour.name;
        }
    }
}
