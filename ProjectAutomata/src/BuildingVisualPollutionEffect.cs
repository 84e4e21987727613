/*
 * Shows or removes a modifier's visual effect on a building according to whether the building's
 * IKillable reports dead. The component polls on a randomized interval through
 * CustomUpdateManager. It also re-checks when the visualization is replaced, and when a savegame
 * world becomes ready, waiting for PollutionManager's initialized event if needed.
 * hasVisualPollution records what is currently applied, so Apply and Reset each run only on a
 * change of state. Registration for updates happens only when both an IKillable and a
 * visualModifier are present.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingVisualPollutionEffect : BuildingBehaviour, ICustomUpdateble, IBuildingCreatedCallbackReceiver,
        IWorldReadyListener, IVisualizationChangedListener
    {
        private IKillable _killable;

        [GameDataObjectProperty(typeof(BuildingPollutionVisualModifier))]
        public BuildingPollutionVisualModifier visualModifier;

        public RangedFloat _checkInterval = new RangedFloat(2f, 4f);
        private bool hasVisualPollution;
        private float _checkTimer;

        GameObject ICustomUpdateble.gameObject => gameObject;
        bool ICustomUpdateble.isActiveAndEnabled => isActiveAndEnabled;
        /// <summary>
        /// If OnCreated has not run yet, _killable is null and nothing is registered here;
        /// OnCreated registers instead, and this path covers later re-enabling.
        /// </summary>
        private void OnEnable()
        {
            if (_killable != null && visualModifier)
            {
                ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
            }
        }

        private void UpdatePollutionEffect()
        {
            bool isPolluted = _killable.isDead;

            // Edge-triggered: Apply runs once on the change to dead and Reset once on the change
            // back, not on every poll.
            if (isPolluted && !hasVisualPollution)
            {
                visualModifier.Apply(building);
                hasVisualPollution = true;
            }
            else if (!isPolluted && hasVisualPollution)
            {
                visualModifier.Reset(building);
                hasVisualPollution = false;
            }
        }

        public void OnCreated(Building building)
        {
            // Get killable to check later if it needs to activate pollution effect
            _killable = GetComponent<IKillable>();

            if (_killable != null && visualModifier)
            {
                ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
            }
            
            // Each building starts at a random point in the 2 to 4 second range, which spreads the
            // checks of many buildings over different frames.
            _checkTimer = _checkInterval.RandomInRange(false);
        }

        private void OnPollutionInitialized()
        {
            // Unsubscribes first so this handler runs at most once per subscription.
            ManagerBehaviour<PollutionManager>.instance.initialized -= OnPollutionInitialized;
            UpdatePollutionEffect();
        }

        public void CustomUpdate()
        {
            // Unscaled time keeps the check rate in real seconds regardless of game speed,
            // including a time scale of 0.
            _checkTimer -= Time.unscaledDeltaTime;
            if (_checkTimer < 0)
            {
                UpdatePollutionEffect();
                _checkTimer = _checkInterval.RandomInRange(false);
            }
        }

        public void OnVisualizationChanged(GameObject visualization)
        {
            // Lose visual pollution in case new visual doesn't have appereance (colors, lights, etc.)
            hasVisualPollution = false;
            // The flag was cleared above, so if the building is dead the next successful check
            // applies the effect to the new visualization; before PollutionManager is initialized
            // the check waits for the regular poll.
            if (ManagerBehaviour<PollutionManager>.instance.isInitialized)
                UpdatePollutionEffect();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame)
            {
                if (ManagerBehaviour<PollutionManager>.instance.isInitialized)
                {
                    UpdatePollutionEffect();
                }
                else
                {
                    ManagerBehaviour<PollutionManager>.instance.initialized += OnPollutionInitialized;
                }
            }
        }
    }
}
