/*
 * Shows the context object's TileHighlight while the window has focus and hides it when focus is
 * lost, caching the component whenever the context changes.
 */
using UnityEngine;

namespace ProjectAutomata
{
    //When the associated ContextBasedUI is loaded, display the tilehighlights for the context
    public class ContextBasedTilehightlight : ContextBasedUIBehaviour
    {
        TileHighlight _tileHighlight;

        private void Awake()
        {
            master.OnFocus += ShowTilehighlights;
            master.OnFocusLost += HideTilehighlights;
            master.onContextChanged += GetTilehighlight;
        }

        private void GetTilehighlight()
        {
            _tileHighlight = master.context.GetComponent<TileHighlight>();
        }

        /// <summary>
        /// Looks the component up lazily in case focus arrives before onContextChanged has cached
        /// it; contexts without a TileHighlight are skipped.
        /// </summary>
        private void ShowTilehighlights()
        {
            if (master.context != null)
            {
                if(_tileHighlight == null)
                {
                    GetTilehighlight();
                }

                if(_tileHighlight != null)
                {
                    _tileHighlight.ShowTilehighlight();
                }
            }
        }

        /// <summary>
        /// Works only on the cached component, so it hides whatever was last shown.
        /// </summary>
        private void HideTilehighlights()
        {
            if (_tileHighlight)
            {
                _tileHighlight.HideTilehighlight();
            }
        }
    }
}
