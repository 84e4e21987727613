/*
 * Shows or hides each MainUIToolButton under this object every frame according to its flags. The
 * buttons are collected once in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class MainUIToolbar : MonoBehaviour
    {
        private List<MainUIToolButton> buttons;

        public bool requestsButtonEnabled => GameOptions.logisticRequestsEnabled;

        void Awake()
        {
            // By default GetComponentsInChildren skips inactive objects, so buttons inactive at
            // Awake are never managed or shown by Update.
            buttons = GetComponentsInChildren<MainUIToolButton>().ToList();
        }

        void Update()
        {
            foreach(var button in buttons)
            {
                button.gameObject.SetActive(IsVisible(button));
            }
        }

        /// <summary>
        /// Each set restriction is checked in order, and a failing one hides the button before the
        /// final test. A button with onlyForScenario and alwaysVisible shows only when a scenario
        /// exists. A button with no flags shows only once the active player has built headquarters.
        /// </summary>
        private bool IsVisible(MainUIToolButton button)
        {
            if(button.onlyForScenario)
                if (!ManagerBehaviour<ScenarioManager>.instance.hasScenario) return false;
            if(button.onlyIfNotEditingScenario)
                if (ManagerBehaviour<ScenarioManager>.instance.isEditing) return false;
            if(button.onlyWhenTechEnabled)
                if (!ManagerBehaviour<TechTreeManager>.instance.isEnabled) return false;
            if(button.onlyWithState)
                if (State.instance.stateConnections.count == 0) return false;
            if(button.alwaysVisible)
            {
                return true;
            }
            else
            {
                return Player.activeActor is IPlayer player ? player.hqBuilt : false;
            }
        }
    }
}
