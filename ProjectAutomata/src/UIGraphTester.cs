/*
 * Test harness for the UIGraph on the same object. Start initializes the graph, and pressing Space
 * builds a random point list for each configured color.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class UIGraphTester : MonoBehaviour
    {
        UIGraph graph;

        public float segmentSize;
        public Color[] colors;

        void Start()
        {
            graph = GetComponent<UIGraph>();
            graph.InitializeGraph();
        }

        List<int> dataIndexes = new List<int>();

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Space)) {
                dataIndexes.Clear();
                DrawData();
            }
        }

        void DrawData()
        {
            // segmentSize becomes a tenth of the horizontal span, overriding the inspector value.
            segmentSize = (graph.horizontalRange.maxValue - graph.horizontalRange.minValue ) / 10;

            foreach(var color in colors) {
                List<Vector2> dataPoints = new List<Vector2>();

                float x = graph.horizontalRange.minValue;
                float y = Random.Range( graph.verticalRange.minValue, graph.verticalRange.maxValue );
                // The distance to the nearer bound keeps y plus or minus range inside the vertical
                // range. For range 0..100 and y=30, points fall in 0..60.
                float range = Mathf.Min(graph.verticalRange.maxValue - y, y - graph.verticalRange.minValue);

                while(x < graph.horizontalRange.maxValue) {
                    dataPoints.Add( new Vector2(x, y + Random.Range( -range, range ) ) );
                    // x moves ahead by a random amount of at most segmentSize until it reaches the
                    // horizontal maximum.
                    x += Random.Range( 0, segmentSize );
                }
            }
        }
    }
}
