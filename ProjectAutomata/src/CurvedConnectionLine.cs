using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// An arched line between two points, drawn as a quadratic bezier curve through a line
    /// renderer.
    /// </summary>
    public class CurvedConnectionLine : MonoBehaviour
    {
        public LineRenderer lineRenderer;

        /// <summary>
        /// Points along the curve, both ends included.
        /// </summary>
        public int samples = 20;

        /// <summary>
        /// How high the middle of the curve rises above the middle of its ends.
        /// </summary>
        public float height = 2f;

        /// <summary>
        /// The highest point of the curve as last shown.
        /// </summary>
        public Vector3 topVerticlePos { get; private set; }

        public void Show(Vector3 from, Vector3 to)
        {
            gameObject.SetActive(true);

            // The control point sits twice as high as the top, which a quadratic curve reaches
            // halfway.
            Vector3 control = Vector3.Lerp(from, to, 0.5f) + Vector3.up * (2f * height);
            int count = Mathf.Max(samples, 2);
            lineRenderer.positionCount = count;
            for (int i = 0; i < count; i++)
            {
                float t = (float) i / (count - 1);
                float u = 1f - t;
                lineRenderer.SetPosition(i, u * u * from + 2f * u * t * control + t * t * to);
            }

            topVerticlePos = 0.25f * from + 0.5f * control + 0.25f * to;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
