/*
 * Debug panel that inspects the path queries of a building picked under the mouse and replays how
 * the search explored them. After StartSelecting, pressing L takes the IPathfindingDebuggable
 * component of the building at the mouse tile and loads its queries. SelectQuery reruns a query
 * with analysis enabled and keeps the recorded frames. IncrementFrame, DecrementFrame and Play
 * step through those frames, and each step rebuilds one coloured cube per recorded tile.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class PathfindingDebugUI : MonoBehaviour
    {
        [Header("Debug")]
        public IPathfindingDebuggable debuggable = null;
        public string selectedText => debuggable != null ? debuggable.ToString() : "NULL";

        [System.Serializable]
        public class PathQueryUI
        {
            public DebugPathQuery pathQuery;
            public string name => pathQuery.name;
        }

        public PathQueryUI[] availableQueries;

        public string pathQueryStateInfo => currentQuery != null ? "Query: " + currentQuery.name + " - Frame " + currentQueryFrame : "";

        public PathQueryUI currentQuery = null;
        public PathfinderAnalysisFrame[] analysisData = null;

        private bool isSelecting = false;
        private int currentQueryFrame = 0;
        GameObject debugVisualizationRoot;

        // Update is called once per frame
        public void Update()
        {
            // Rebuilds the query list every frame while something is selected, which also resets
            // currentQuery to null.
            if (debuggable != null)
                UpdateDebuggable();

            if(isSelecting)
            {
                // While selecting, nothing happens until L is pressed. Selection ends on that
                // press whether or not a building was found.
                if (!Input.GetKeyDown(KeyCode.L))
                    return;

                if(ManagerBehaviour<BuildingManager>.instance.HasBuilding(MousePos.tileIndex))
                {
                    var building = ManagerBehaviour<BuildingManager>.instance.GetBuilding(MousePos.tileIndex);

                    if(building != null)
                    {
                        debuggable = building.GetComponent<IPathfindingDebuggable>();
                        UpdateDebuggable();
                    }
                }
                isSelecting = false;
            }
        }

        void UpdateDebuggable()
        {
            if (debuggable == null)
                availableQueries = new PathQueryUI[0];
            else
                availableQueries = debuggable.GetPathQueries().Select(pq => new PathQueryUI()
                {
                    pathQuery = pq
                }).ToArray();
            currentQuery = null;
        }

        public void StartSelecting()
        {
            isSelecting = true;
        }

        public void SelectQuery(PathQueryUI query)
        {
            currentQuery = query;
            // Starts at -1 so that the IncrementFrame call below lands on frame 0.
            currentQueryFrame = -1;

            var instance = debuggable.GetPathfinderInstance();
            var arguments = instance.standardArguments.Clone();
            // Analysis is added to a clone, so the instance's standard arguments stay unchanged.
            arguments.options |= PathfinderOptions.ANALYSIS;
            var result = instance.FindPath(query.pathQuery.start, query.pathQuery.end, arguments);
            // Blocks the calling thread until the search finishes, which matters when the standard
            // arguments run the search on another thread.
            result.WaitForReady();
            analysisData = result.analysisData;

            IncrementFrame();
        }

        public void IncrementFrame()
        {
            currentQueryFrame++;
            // Clamped to the last frame: with 5 frames, stepping past index 4 stays at 4.
            if (currentQueryFrame >= analysisData.Length)
                currentQueryFrame--;
            UpdateAnalysisVisualization();
        }

        public void DecrementFrame()
        {
            currentQueryFrame--;
            if (currentQueryFrame < 0)
                currentQueryFrame = 0;
            UpdateAnalysisVisualization();
        }

        public void OnDisable()
        {
            if (debugVisualizationRoot != null)
                Destroy(debugVisualizationRoot);
        }

        public void Play()
        {
            StartCoroutine(PlayRoutine());
        }

        IEnumerator PlayRoutine()
        {
            for (int i = 0; i < analysisData.Length; i++)
            {
                currentQueryFrame = i;
                UpdateAnalysisVisualization();
                // A real-time wait, so playback runs at about ten frames per second regardless of
                // Time.timeScale.
                yield return new WaitForSecondsRealtime(.1f);
            }
        }

        void UpdateAnalysisVisualization()
        {
            // The previous frame's cubes are removed before new ones are built; Destroy takes
            // effect at the end of the current frame.
            if (debugVisualizationRoot != null)
                Destroy(debugVisualizationRoot);

            debugVisualizationRoot = new GameObject("DebugVisualizationRoot");
            foreach(var node in analysisData[currentQueryFrame].colorData)
            {
                var dbgNode = GameObject.CreatePrimitive(PrimitiveType.Cube);
                dbgNode.transform.position = World.Pos(node.Key);
                // A property block sets the colour per cube without creating a separate material
                // for each one.
                var pb = new MaterialPropertyBlock();
                pb.SetColor("_Color", node.Value);
                dbgNode.GetComponent<Renderer>().SetPropertyBlock(pb);
                // Parenting every cube to the root lets OnDisable and the next rebuild remove them
                // all at once.
                dbgNode.transform.parent = debugVisualizationRoot.transform;
            }
        }
    }
}
