/*
 * Carries the identifier of the map overlay that was shown.
 */
namespace ProjectAutomata
{
    public struct MapOverlayShowedEvent
    {
        public MapOverlayShowedEvent(string overlayID) { this.overlayID = overlayID; }

        public string overlayID;
    }
}
