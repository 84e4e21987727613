/*
 * Shows one actor entry by switching between a player panel and a state panel. Setting the model,
 * or waking the object, picks the panel that matches the actor type, hides the other panel and
 * hands the chosen one the actor.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ActorInfoElementViewModel : MonoBehaviour
    {
        public PlayerInfoViewModel playerInfo;
        public StateInfoViewModel stateInfo;

        private ActorInfoElement _model;
        private ActorInfoViewModel _viewModel;

        public ActorInfoElement model
        {
            get => _model;
            set
            {
                // Reassigning the same element skips the panel refresh.
                if (_model == value)
                    return;
                _model = value;
                UpdateChildViewModel();
            }
        }

        #region Unity Interface Implementation

        private void Awake()
        {
            UpdateChildViewModel();
        }

        #endregion Unity Interface Implementation

        /// <summary>
        /// IPlayer is tested before State, so an actor matching both gets the player panel; an
        /// actor matching neither returns early, leaving _viewModel null and both panels as they
        /// were.
        /// </summary>
        private void UpdateChildViewModel()
        {
            _viewModel = null;
            if (model == null)
            {
                playerInfo.gameObject.SetActive(false);
                stateInfo.gameObject.SetActive(false);
                return;
            }
            switch(model.actor)
            {
                case IPlayer _:
                    _viewModel = playerInfo;
                    stateInfo.gameObject.SetActive(false);
                    break;
                case State _:
                    _viewModel = stateInfo;
                    playerInfo.gameObject.SetActive(false);
                    break;
                default:
                    return;
            }
            _viewModel.actor = model.actor;
            _viewModel.gameObject.SetActive(true);
        }
    }
}
