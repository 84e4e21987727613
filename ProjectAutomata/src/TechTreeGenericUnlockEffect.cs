/*
 * A component pairing a generic unlock with a list of effect actions. Execute runs each action on
 * a GameObject in array order, and RevertAllAffectedFieldsAndProperties has each action restore an
 * instance using its prefab.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class TechTreeGenericUnlockEffect : MonoBehaviour
    {
        [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
        public TechTreeGenericUnlock genericUnlock;

        /// <summary>
        /// Lets values serialized under the old _actions field name load into this field.
        /// </summary>
        [FormerlySerializedAs("_actions")]
        public TechTreeGenericUnlockEffectAction[] actions;

        public void RevertAllAffectedFieldsAndProperties(GameObject prefab, GameObject instance)
        {
            foreach (TechTreeGenericUnlockEffectAction effect in actions)
            {
                effect.RevertAllAffectedFieldsAndProperties(prefab, instance);
            }
        }

        public void Execute(GameObject go, bool supressErrors = false)
        {
            foreach (TechTreeGenericUnlockEffectAction action in actions)
            {
                action.Execute(go, supressErrors);
            }
        }
    }
}
