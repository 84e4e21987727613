/*
 * Base class for the actor info panels: it exposes the bound actor's id, name, colour and
 * selection state to the UI and lets the user expand the panel, make the actor the active one or
 * remove an AI player.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class ActorInfoViewModel : MonoBehaviour
    {
        public abstract bool canBeDeleted { get; }

        public virtual IActor actor { get; set; }
        /// <summary>
        /// Without an actor these properties fall back to id -1, a null name and white.
        /// </summary>
        public int actorId { get => actor?.id ?? -1; }
        public string actorName { get => actor?.actorName; }
        public Color actorColor { get => actor?.color ?? Color.white; }
        public bool expandInfo { get; private set; }
        public bool scenarioEditingControlsEnabled { get => ScenarioManager.instance.isEditing; }
        public bool isSelected { get => Player.activeActor == actor; }

        public void ToggleExpandInfo()
        {
            expandInfo = !expandInfo;
        }

        public void Select()
        {
            Player.SetActiveActor(actor);
            ConstructionBar.SetDirty(true);
        }

        public void Delete()
        {
            // Only AI players can be removed; if the player is the active actor, it is cleared
            // first so the construction bar is refreshed without it.
            if (!(actor is AiPlayer aiPlayer))
            {
                Debug.LogError($"Attempted to delete player of type {actor.GetType()}");
                return;
            }
            if (aiPlayer == Player.activeActor)
            {
                Player.ClearActiveActor();
                ConstructionBar.SetDirty(true);
            }
            aiPlayer.Kill();
        }

        #region Unity Interface Implementation

        protected virtual void Awake()
        {
        }

        #endregion Unity Interface Implementation
    }
}
