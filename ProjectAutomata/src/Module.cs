/*
 * A building part attached to a ModuleOwner, whose progress and owner are saved with the game.
 * Initialize links it to the owner and adds its cost share to the owner's upkeep; destruction
 * removes both again.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    [SavegameEntityComponent]
    public abstract class Module : BuildingBehaviour
    {
        /// <summary>
        /// With a base cost of 1000, the default 0.25 adds 250 to each upkeep payment.
        /// </summary>
        [Range(0, 1)] public float buildingCostPercentage = 0.25f;
        [SavegameSerialized] public float currentProgress;
        [SavegameSerialized] public ModuleOwner moduleOwner;

        LazyComponentRef<Upkeep> _ownerUpkeep;
        public Upkeep ownerUpkeep {
            get { return moduleOwner ? _ownerUpkeep.Get(moduleOwner) : null; }
        }

        public Recipe currentRecipe {
            get { return moduleOwner.currentRecipe; }
        }

        public virtual void Initialize(ModuleOwner owner)
        {
            if (!owner)
            {
                // Modules cannot exist without an owner; the owner must also carry an Upkeep
                // component.
                throw new ArgumentNullException("owner");
            }

            moduleOwner = owner;

            if (!ownerUpkeep)
            {
                throw new InvalidOperationException("No Upkeep component on module owner.");
            }

            ownerUpkeep.RegisterAdditionalUpkeep(ModuleUpkeep);
        }

        // Calculation the money we take each time upkeep is paid by our moduleOwner
        public float ModuleUpkeep()
        {
            return building.baseCost * buildingCostPercentage;
        }

        private void OnDestroy()
        {
            // Undoes Initialize's registration and removes this module from its owner's list.
            ownerUpkeep?.DeregisterAdditionalUpkeep(ModuleUpkeep);

            moduleOwner?.Remove(this);
        }
    }
}
