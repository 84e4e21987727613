/*
 * Keeps an undo stack of buildings that the active player builds while the game is paused. Awake
 * subscribes to the build event, and each Update copies the paused state, empties the stack once
 * the game runs, and undoes on the undo button. Undo pops the newest building, refunds its paid
 * amount from the state to the player and demolishes it. A demolish handler attached to each entry
 * removes buildings destroyed by other means, and building something that cannot be undone clears
 * the whole stack.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildModeUndo : ManagerBehaviour<BuildModeUndo>
    {
        /// <summary>
        /// Last element is the most recent building; each entry carries an onDemolish subscription
        /// to OnBuildingDemolished.
        /// </summary>
        List<Building> _buildingStack = new List<Building>();
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent undoAudioEvent;

        /// <summary>
        /// Refreshed every Update; OnSomethingBuilt ignores builds while it is false.
        /// </summary>
        bool _canPushBuildings;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton undoButton;

        public bool canUndo
        {
            get
            {
                return _buildingStack.Count > 0;
            }
        }

        private void Awake()
        {
            BuildBuildingMode.instance.OnSomethingWasBuilt += OnSomethingBuilt;
        }

        private void Update()
        {
            //Only allow to push buildings into the stack when the game is paused.
            _canPushBuildings = ManagerBehaviour<SpeedControls>.instance.isPaused;

            //Empty the stack as soon as the game restarts.
            if (!_canPushBuildings && _buildingStack.Count > 0)
            {
                _buildingStack.Clear();
            }

            if (InputManager.GetButtonDown(undoButton))
            {
                UndoLastAction();
            }
        }

        #region API
        /// <summary>
        /// Moves the demolish subscription to the replacement so the stack keeps tracking it.
        /// </summary>
        public void ReplaceEntry(Building oldEntry, Building newEntry)
        {
            if (_buildingStack.Contains(oldEntry))
            {
                _buildingStack[_buildingStack.IndexOf(oldEntry)] = newEntry;
                oldEntry.onDemolish -= OnBuildingDemolished;
                newEntry.onDemolish += OnBuildingDemolished;
            }
        }

        /// <summary>
        /// Does nothing while an edit mode is active or the stack is empty.
        /// </summary>
        public void UndoLastAction()
        {
            if (EditMode.IsAnyEditModeCurrentlyActive())
            {
                return;
            }

            if (_buildingStack.Count <= 0)
            {
                return;
            }

            Building buildingToDelete = _buildingStack[_buildingStack.Count - 1];
            // Unsubscribing first stops OnBuildingDemolished from removing this entry during
            // OnDemolish, which would make the RemoveAt below drop a different building.
            buildingToDelete.onDemolish -= OnBuildingDemolished;
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.Get<IMoneyAgent>(), Player.activeActor.Get<IMoneyAgent>(), buildingToDelete.paidToBuildAmount, ManagerBehaviour<MoneyManager>.instance.buildingRefundCategory, buildingToDelete.transform.position);
            buildingToDelete.OnDemolish(Player.activeActor);
            _buildingStack.RemoveAt(_buildingStack.Count - 1);
            PlayUndoSound();
        }

        public bool IsInStack(Building building)
        {
            return _buildingStack.Contains(building);
        }

        public void RemoveFromStack(Building building)
        {
            _buildingStack.Remove(building);
        }
        #endregion API

        void PlayUndoSound()
        {
            if (undoAudioEvent)
            {
                SoundManager.instance.PlayOneShot(undoAudioEvent, null, GameOptions.soundEffectsValue);
            }
        }

        /// <summary>
        /// Only the active player's builds made while paused are recorded.
        /// </summary>
        void OnSomethingBuilt(Building building)
        {
            if (building.buildingOwner != Player.activeActor)
            {
                return;
            }

            if (!_canPushBuildings)
            {
                return;
            }

            IBuildModeInfo buildModeInfo = building.GetComponent<IBuildModeInfo>();
            if (buildModeInfo != null && !buildModeInfo.CanBeUndone())
            {
                // Clearing keeps undo from reaching past a building that cannot be reverted.
                _buildingStack.Clear();
                return;
            }

            building.onDemolish += OnBuildingDemolished;
            _buildingStack.Add(building);
        }

        /// <summary>
        /// Removes the first matching entry when a stacked building is demolished outside of undo.
        /// </summary>
        void OnBuildingDemolished(Building building, IActor demolisher, IActor owner)
        {
            if (_buildingStack.Contains(building))
            {
                _buildingStack.Remove(building);
            }
        }
    }
}
