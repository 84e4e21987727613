/*
 * A generic unlock does nothing by itself except tell each TechTreeUser registered for the agent,
 * through user.OnGenericUnlock, that it happened.
 */
using UnityEngine;

namespace ProjectAutomata
{
    // Responsible for triggering generic unlocks
    [CreateAssetMenu(fileName = "New Generic Unlock", menuName = "Rise of Industry/Tech Tree/Unlocks/Generic Unlock")]
    public class TechTreeGenericUnlock : TechTreeUnlock
    {
        [Header("Unlock info")]
        [GameDataObjectProperty(typeof(TechTreeGenericUnlock))]
        public TechTreeGenericUnlock[] overrides;

        public override void Unlock(TechTreeAgent unlocker)
        {
            foreach (var techTreeUser in ManagerBehaviour<TechTreeManager>.instance.GetUsersForAgent(unlocker))
            {
                // Goes through the same override as the per-user hook, so a user gets the same
                // OnGenericUnlock call whether it is reached here or through
                // OnTechTreeUserRegistered.
                OnTechTreeUserRegistered(techTreeUser, unlocker);
            }
        }

        public override void OnTechTreeUserRegistered(TechTreeUser user, TechTreeAgent unlocker)
        {
            user.OnGenericUnlock(this);
        }
    }
}
