/*
 * Draws a two-point line from a building to another building or to a world position. Both public
 * Show overloads return early when the line is already visible for the same endpoints; otherwise
 * they record the endpoints and call the private Show, which activates the object and sets the
 * raised endpoints. Hide forgets the endpoints and empties the renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    public class LogisticEndpointConnectionLine : MonoBehaviour
    {
        Building _origin;
        Building _destination;

        Vector3 _destinationPos;

        public LineRenderer lineRenderer;

        public float lineHeight = 1;
        public float startOffset = 0.1f;

        public void Show(Building origin, Building destination)
        {
            // Comparing with the cached endpoints lets callers call Show every frame without
            // rewriting the renderer.
            if (gameObject.activeSelf && origin == _origin && destination == _destination) {
                return;
            }

            _origin = origin;
            _destination = destination;

            Show( GetLinePosition(origin), GetLinePosition( destination ) );
        }

        public void Show(Building origin, Vector3 destinationPos)
        {
            if (gameObject.activeSelf && origin == _origin && destinationPos == _destinationPos) {
                return;
            }

            _origin = origin;
            // Clearing the building destination means a later building-to-building call is never
            // taken for unchanged.
            _destination = null;
            _destinationPos = destinationPos;

            Show( GetLinePosition(origin), destinationPos );
        }

        Vector3 GetLinePosition(Building building)
        {
            var buildingCenter = building.transform.TransformPoint( building.topology.localSpaceCenter );
            // Keeps the footprint center horizontally but drops it to the building's base height,
            // so lineHeight is measured from there.
            buildingCenter.y = building.transform.position.y;

            return buildingCenter;
        }

        void Show(Vector3 originPos, Vector3 destinationPos)
        {
            gameObject.SetActive( true );

            lineRenderer.positionCount = 2;

            var dir = (destinationPos - originPos).normalized;

            // Both ends are raised by lineHeight, and only the start is nudged startOffset toward
            // the destination. If the points coincide, dir is zero and there is no nudge.
            lineRenderer.SetPosition( 0, originPos + Vector3.up * lineHeight + dir * startOffset );
            lineRenderer.SetPosition( 1, destinationPos + Vector3.up * lineHeight );
        }

        public void Hide()
        {
            _destination = null;
            _origin = null;

            gameObject.SetActive( false );
            lineRenderer.positionCount = 0;
        }
    }
}
