/*
 * Base for building overlays that draw animated lines to connected logistic users and highlight
 * their outlines. Show and Hide switch the display, Update scrolls the line texture each frame and
 * on every interval tick re-reads the users from the subclass and sets each line and outline by
 * IsConnected. UpdateLines keeps exactly one line object per listed user, pairing them by index.
 * OnCreated must run before Show, since it loads the line prefab and material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class LogisticVisualizer : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        // "LogisticConnection"
        LogisticEndpointConnectionLine _linePrefab;

        Material _lineMaterial;
        Vector2 _lineAnimationSpeed;
        bool _isDisplayed;

        bool _forceDisplay;

        List<LogisticEndpointConnectionLine> _lines = new List<LogisticEndpointConnectionLine>();
        List<LogisticNetworkUser> _users = new List<LogisticNetworkUser>();

        public RandomAwait interval;

        public float lineAnimationSpeed;

        protected abstract IEnumerable<LogisticNetworkUser> connectedUsers {
            get;
        }


        protected abstract bool IsConnected(LogisticNetworkUser user);

        public virtual void OnCreated(Building building)
        {
            // Loads the shared line prefab asset by name; every line instance is cloned from it.
            _linePrefab = GameData.instance.GetAsset<LogisticEndpointConnectionLine>("LogisticConnection");
            _lineMaterial = _linePrefab.lineRenderer.sharedMaterial;
            // Scroll step applied to the texture offset once per displayed frame, along the
            // horizontal axis only.
            _lineAnimationSpeed = new Vector2(lineAnimationSpeed, 0);
        }

        public void Show()
        {
            _isDisplayed = true;
            _users.AddRange(connectedUsers);
            UpdateLines();
            // Makes the next Update rebuild lines at once instead of waiting for the interval.
            _forceDisplay = true;
        }

        public void Hide()
        {
            _isDisplayed = false;

            foreach (var user in _users)
            {
                // Clears highlights before the list is emptied, since later updates no longer know
                // these users.
                user.outline?.ToggleHighlight(false);
            }

            _users.Clear();
            UpdateLines();
        }

        protected virtual void Update()
        {

            if (!_isDisplayed)
            {
                return;
            }

            // The material is shared, so this scrolls every line using it, by a fixed amount per
            // frame regardless of frame time.
            _lineMaterial.mainTextureOffset += _lineAnimationSpeed;

            if (interval.Tick(Time.unscaledDeltaTime) || _forceDisplay)
            {
                _forceDisplay = false;

                _users.Clear();
                _users.AddRange(connectedUsers);

                UpdateLines();

                // Lines and users have equal counts after UpdateLines, so index i pairs line i
                // with user i.
                for (int index = 0; index < _lines.Count; index++)
                {
                    var user = _users[index];
                    bool connected = IsConnected(user);

                    _users[index]?.outline?.ToggleHighlight(connected);

                    if (connected)
                    {
                        _lines[index].Show(building, user.building);
                    }
                    else
                    {
                        _lines[index].Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Trims surplus lines from the end or clones new ones so the line count matches the user
        /// count.
        /// </summary>
        private void UpdateLines()
        {
            // delete virtual lines which are not needed anymore
            if (_lines.Count > _users.Count)
            {
                for (int lineName = _users.Count; lineName < _lines.Count; lineName++)
                {
                    _lines[lineName].Hide();
                    Destroy(_lines[lineName].gameObject);
                }
                // With 5 lines and 3 users, the two lines at indexes 3 and 4 are destroyed and
                // removed.
                _lines.RemoveRange(_users.Count, _lines.Count - _users.Count);
            }

            // create new lines if needed
            else if (_lines.Count < _users.Count)
            {
                for (int lineName = _lines.Count; lineName < _users.Count; lineName++)
                {
                    _lines.Add(GameObject.Instantiate(_linePrefab));
                }
            }
        }

        protected virtual void OnDestroy()
        {
            // Line objects are separate instances, so they are destroyed along with this
            // component.
            foreach (var line in _lines)
            {
                if (line)
                {
                    Destroy(line.gameObject);
                }
            }
        }
    }
}
