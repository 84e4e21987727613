using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Lets generic unlocks change a building or vehicle. globalEffects hold the
    /// TechTreeGenericUnlockEffects; an effect runs on this object once its owner's agent has the
    /// effect's unlock. An unlock that another unlocked unlock overrides is not applied, and an
    /// overriding unlock first reverts the overridden unlock's effects to the prefab's values.
    /// </summary>
    public class TechTreeUser : MonoBehaviour
    {
        public TechTreeEffectCollection[] globalEffects;

        /// <summary>
        /// The tech tree agent of the object's current owner, or null.
        /// </summary>
        public ITechTreeAgent agent => GetComponent<IActorOwned>()?.GetOwner()?.techTree;

        /// <summary>
        /// Registers this user and replays the owner's unlocks on it; called once the owner is
        /// set.
        /// </summary>
        public void Initialize()
        {
            ManagerBehaviour<TechTreeManager>.instance.RegisterUser(this);
            agent?.OnTechTreeUserRegistered(this);
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<TechTreeManager>.instance)
            {
                ManagerBehaviour<TechTreeManager>.instance.DeregisterUser(this);
            }
        }

        public void OnGenericUnlock(TechTreeGenericUnlock unlock)
        {
            ITechTreeAgent owner = agent;
            if (owner != null && IsOverridden(unlock, owner))
            {
                return;
            }

            GameObject prefab = GetPrefab();
            if (prefab && unlock.overrides != null)
            {
                foreach (TechTreeGenericUnlock overridden in unlock.overrides)
                {
                    foreach (TechTreeGenericUnlockEffect effect in GetEffects(overridden))
                    {
                        effect.RevertAllAffectedFieldsAndProperties(prefab, gameObject);
                    }
                }
            }

            foreach (TechTreeGenericUnlockEffect effect in GetEffects(unlock))
            {
                effect.Execute(gameObject);
            }
        }

        /// <summary>
        /// Runs on target (a preview or a stand-in object) the effects of every unlock the agent
        /// has; effects whose component target lacks are skipped without errors.
        /// </summary>
        public void TryApplyingUnlockEffects(GameObject target, ITechTreeAgent agent)
        {
            if (!target || agent == null)
            {
                return;
            }

            foreach (TechTreeGenericUnlockEffect effect in GetEffects(null))
            {
                TechTreeGenericUnlock unlock = effect.genericUnlock;
                if (unlock && agent.IsUnlocked(unlock) && !IsOverridden(unlock, agent))
                {
                    effect.Execute(target, true);
                }
            }
        }

        private static bool IsOverridden(TechTreeGenericUnlock unlock, ITechTreeAgent agent)
        {
            foreach (TechTreeGenericUnlock other in GameData.instance.GetAssetsRO(typeof(TechTreeGenericUnlock)))
            {
                if (other != unlock && other.overrides != null &&
                    System.Array.IndexOf(other.overrides, unlock) >= 0 && agent.IsUnlocked(other))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The effects of the given unlock, or of every unlock when it is null.
        /// </summary>
        private List<TechTreeGenericUnlockEffect> GetEffects(TechTreeGenericUnlock unlock)
        {
            var effects = new List<TechTreeGenericUnlockEffect>();
            if (globalEffects == null)
            {
                return effects;
            }

            foreach (TechTreeEffectCollection collection in globalEffects)
            {
                if (!collection)
                {
                    continue;
                }

                foreach (TechTreeGenericUnlockEffect effect in collection.GetComponentsInChildren<TechTreeGenericUnlockEffect>(true))
                {
                    if (unlock == null || effect.genericUnlock == unlock)
                    {
                        effects.Add(effect);
                    }
                }
            }

            return effects;
        }

        private GameObject GetPrefab()
        {
            Building building = GetComponent<Building>();
            if (building && building.prefab)
            {
                return building.prefab.gameObject;
            }

            Vehicle vehicle = GetComponent<Vehicle>();
            if (vehicle && vehicle.prefab)
            {
                return vehicle.prefab.gameObject;
            }

            return null;
        }
    }
}
