/*
 * Lets private release builds switch the money overview between players. After the world is ready,
 * it creates one button per Player actor, named and labeled after the actor, and highlights the
 * active actor. A click finds the player whose name matches the clicked button, rebinds the panel
 * root and the overview to that player, and moves the highlight. In other release types the button
 * panel is hidden and no buttons are made.
 */
using UnityEngine;
using UI.DataBindings;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class MoneyOverviewPanelPlayerSwitcher : MonoBehaviour, ILateWorldReadyListener
    {
        public DataBindingStaticRoot panelRootWhithPlayerTarget;
        public GameObject buttonsPanel;
        public GameObject playerSelectButtonPrefab;

        public MoneyOverviewUI moneyOverview;

        private bool _isValid;

        private System.Collections.Generic.List<Player> _players;
        private System.Collections.Generic.List<GameObject> _buttons;

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            // Only PRIVATE release builds get the switcher.
            _isValid = GameVersion.Get().releaseType == GameVersion.ReleaseType.PRIVATE;

            if (_isValid)
                Initialize();
            else
                buttonsPanel.SetActive(false);
                
        }

        private void Initialize()
        {
            _players = new System.Collections.Generic.List<Player>();
            _buttons = new System.Collections.Generic.List<GameObject>();

            foreach (var actor in ManagerBehaviour<ActorManager>.instance.actors)
            {
                // Non-player actors are skipped.
                var player = actor as Player;
                if (player == null) continue;

                var button = Instantiate(playerSelectButtonPrefab, buttonsPanel.transform) as GameObject;
                _buttons.Add(button);
                // The GameObject name is the key OnClick uses to find the player. If actors share
                // a name, the first match in _players wins.
                button.name = player.actorName;
                button.GetComponentInChildren<Text>().text = player.actorName;
                // All buttons share one handler. Which button was clicked is read back from the
                // EventSystem selection.
                button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(OnClick);
                button.SetActive(true);

                _players.Add(player);
            }

            // Matching is by name, so if the active actor has no button nothing turns green.
            HighlightButton(Player.activeActor.actorName);
        }

        private void HighlightButton(string buttonName)
        {
            foreach (var button in _buttons)
            {
                var color = Color.black;
                // The selected label turns green and the rest turn black.
                if (button.name == buttonName)
                {
                    color = Color.green;
                }
                button.GetComponentInChildren<Text>().color = color;
            }
        }

        private void OnClick()
        {
            // The selected object's name must equal an actor name, which holds when the Button is
            // on the instance root renamed in Initialize. With no match, nothing changes.
            var buttonName = EventSystem.current.currentSelectedGameObject.name;
            foreach (var player in _players)
            {
                if (player.actorName == buttonName)
                {
                    Debug.Log("Money panel player changed to: " + player.actorName);
                    panelRootWhithPlayerTarget.boundObject = player;
                    moneyOverview.SetPlayer(player);
                    HighlightButton(player.actorName);
                    break;
                }
            }
        }
    }
}
