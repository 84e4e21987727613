/*
 * Notified with the new GameObject when a visualization changes.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public interface IVisualizationChangedListener
    {
        void OnVisualizationChanged( GameObject visualization );
    }
}
