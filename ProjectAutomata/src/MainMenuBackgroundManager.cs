/*
 * Cross-fades the main menu background between canvas groups. Awake shows one group at full
 * opacity. SetActive puts the chosen group on top at alpha 0, with the outgoing group underneath
 * at alpha 1, and Update raises the new group's alpha until the old one can be switched off.
 * _previous, _new and _fadeTime carry the fade between these calls.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Used to change the background of the main menu.<br/>
    /// All configuration is done in the inspector.
    /// </summary>
    public class MainMenuBackgroundManager : MonoBehaviour
    {
        #region fields

        [SerializeField] private CanvasGroup[] _groups;
        [SerializeField] private bool _random;

        [SerializeField] private float _fadeSpeed = 1f;
        [SerializeField] private EaseType _easeType;

        private CanvasGroup _previous;
        private CanvasGroup _new;
        /// <summary>
        /// Remaining fade, counting down from 1 to 0; zero means no fade is running.
        /// </summary>
        private float _fadeTime;

        #endregion




        #region methods

        private void Awake()
        {
            foreach (CanvasGroup group in _groups)
            {
                group.alpha = 0;
                group.gameObject.SetActive(group);
            }
            // _new is still null here, so in random mode the first pick may be any group;
            // otherwise the last group is shown first.
            _new = GetNewGroup(_groups.Length - 1);
            _new.alpha = 1;
            _new.gameObject.SetActive(true);
            _new.transform.SetAsLastSibling();
        }

        private void Update()
        {
            if (_fadeTime > 0)
            {
                _new.alpha = EasingHelper.Ease(_easeType, 0, 1, 1 - _fadeTime);
                // Unscaled time keeps the fade moving while the in-game menu holds Time.timeScale
                // at 0; with _fadeSpeed 2 the fade takes half a second.
                _fadeTime = Mathf.Max(_fadeTime - Time.unscaledDeltaTime * _fadeSpeed, 0);
                if (_fadeTime <= 0)
                {
                    DisableGroup(_previous);
                    _new.gameObject.SetActive(true);
                    _new.alpha = 1;
                }
            }
        }

        /// <summary>
        /// Called by the <see cref="ProjectAutomata.NavigationMenuUI"/> to indicate that the background needs to change.
        /// </summary>
        /// <param name="id">The id of the new background</param>
        public void SetActive(int id)
        {
            CanvasGroup newGroup = GetNewGroup(id);
            if (_new == newGroup) return;

            // A fade still in progress is cut short: its outgoing group is hidden at once and the
            // partly faded-in group becomes the new outgoing one at full alpha.
            if (_previous) DisableGroup(_previous);
            _previous = _new ? _new : _groups[Random.Range(0, _groups.Length)];

            _new = newGroup;
            _fadeTime = 1;

            if (_previous)
            {
                _previous.gameObject.SetActive(true);
                _previous.alpha = 1;
                _previous.transform.SetAsFirstSibling();
            }

            _new.gameObject.SetActive(true);
            _new.alpha = 0;
            _new.transform.SetAsLastSibling();
        }

        private void DisableGroup(CanvasGroup group)
        {
            group.gameObject.SetActive(false);
            group.alpha = 0;
        }

        private CanvasGroup GetNewGroup(int id)
        {
            if (_random)
            {
                int random = Random.Range(0, _groups.Length);
                // A roll that lands on the group already shown moves to the next one, so with
                // three groups and group 2 shown, a roll of 2 becomes (2 + 1) % 3 = 0.
                if (_new == _groups[random]) random = (random + 1) % _groups.Length;
                return _groups[random];
            }
            // Ids wrap around the group count, so id 7 with three groups selects group 1.
            return _groups[id % _groups.Length];
        }

        #endregion
    }
}
