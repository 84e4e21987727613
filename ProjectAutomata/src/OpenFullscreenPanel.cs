using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Add this player cue (for annotating on GameObjects) to open fullscreen panels by calling the public Open method with an id configured in the fullscreen panels config object.
    /// </summary>
    public class OpenFullscreenPanel : MonoBehaviour
    {
        /// <summary>
        /// Opens the panel with the configured id in the specified id parameter, closing the currently open panel (if any) first.
        /// </summary>
        /// <param name="id">Unique identifier of the panel to open.</param>
        public void Open(string id)
        {
            // Always closes any currently open panel first.
            ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel(id);
        }
    }
}
