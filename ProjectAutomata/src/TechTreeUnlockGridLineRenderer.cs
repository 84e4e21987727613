/*
 * Precomputes, for every tech tree, the line segments joining each unlock to the unlocks that
 * require it, and swaps the matching set into a UILineRenderer when a tree is shown. Initialize
 * walks every tree of every TechTreeCategory. BuildGraph links each prerequisite to its dependants
 * as children and finds each node's same-column neighbour one row up. InitializePositionsForTree
 * then routes each link as one vertical segment or an elbow of three segments. It offsets
 * attachment points sideways per line and pushes horizontal runs that share a row apart
 * vertically.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ProjectAutomata;

namespace ProjectAutomata
{
    public class TechTreeUnlockGridLineRenderer : MonoBehaviour
    {
        [SerializeField]
        private GridLayoutGroup _grid;

        [SerializeField]
        private float _lineOffsetFromCellCenter = 50f;

        [SerializeField]
        private float _lineSpacing = 10f;

        [SerializeField]
        private UILineRenderer _lineRenderer;

        private readonly Dictionary<TechTree, Vector2[]> _positions = new Dictionary<TechTree, Vector2[]>();

        /// <summary>
        /// Graph node for one unlock at its grid cell. Children are the unlocks that list it as a
        /// requirement; leftChildren and rightChildren hold the ones in lower and higher columns.
        /// </summary>
        private class Node
        {
            public int column { get; }
            public int row { get; }

            public TechTreeUnlock unlock { get; }

            public List<Node> children { get; } = new List<Node>();

            public Node nodeDirectlyAbove { get; set; }
            public List<Node> leftChildren { get; } = new List<Node>();
            public List<Node> rightChildren { get; } = new List<Node>();

            /// <summary>
            /// Counts of lines already attached to this node from each side, raised during layout
            /// so each new side line takes the next slot.
            /// </summary>
            public int enteringFromLeftCount { get; set; }
            public int enteringFromRightCount { get; set; }

            public Node(int column, int row, TechTreeUnlock unlock)
            {
                this.column = column;
                this.row = row;
                this.unlock = unlock;
            }

            public void AddChild(Node node)
            {
                children.Add(node);
                // Children to the right are ordered farthest first, and others by ascending
                // column. With the parent at column 2, children at 5 and 3 sort as 5, 3.
                children.Sort((Node child, Node otherChild) =>
                {
                    if (child.column > column && otherChild.column > column)
                    {
                        return otherChild.column - child.column;
                    }

                    return child.column - otherChild.column;
                });

                // A same-column child joins neither side list. Both side lists keep the nearest
                // child first, which gives it the smallest attachment offset.
                if (column != node.column)
                {
                    if (column > node.column)
                    {
                        leftChildren.Add(node);
                        leftChildren.Sort((child,
                            otherChild) => otherChild.column - child.column);
                    }
                    else
                    {
                        rightChildren.Add(node);
                        rightChildren.Sort((child,
                            otherChild) => child.column - otherChild.column);
                    }
                }
            }
        }

        /// <summary>
        /// Column span of one horizontal line run, plus the vertical shift y it was given to stay
        /// clear of other runs in the same row.
        /// </summary>
        private class Interval
        {

            public Interval(int min, int max)
            {
                this.min = min;
                this.max = max;
            }

            public int min { get; }
            public int max { get; }
            public float y { get; set; }

            public bool Overlaps(Interval other)
            {
                // Only interior overlap or identical spans count. [1,3] and [2,5] overlap, while
                // [1,3] and [3,5], which only touch, do not.
                if (min > other.min && min < other.max)
                {
                    return true;
                }

                if (max > other.min && max < other.max)
                {
                    return true;
                }

                if (other.min > min && other.min < max)
                {
                    return true;
                }

                if (other.max > min && other.max < max)
                {
                    return true;
                }

                if (min == other.min && max == other.max)
                {
                    return true;
                }

                return false;
            }

        }

        public void Initialize()
        {
            List<TechTreeCategory> techTreeCategories = GameData.instance.GetAssets<TechTreeCategory>();
            foreach (TechTreeCategory cat in techTreeCategories)
            {
                foreach (TechTree tree in cat.trees)
                {
                    InitializePositionsForTree(tree);
                }
            }

            ListPool<TechTreeCategory>.Return(techTreeCategories);
        }

        public void UpdatePositions(TechTree tree)
        {
            _lineRenderer.enabled = tree;

            if (tree)
            {
                // Throws if Initialize did not reach the tree, since positions exist only for
                // trees listed in TechTreeCategory assets.
                _lineRenderer.positions = _positions[tree];
            }
        }

        private void InitializePositionsForTree(TechTree tree)
        {
            List<Vector2> positions = new List<Vector2>();

            Dictionary<TechTreeUnlock, Node> graph = BuildGraph(tree);
            Dictionary<int, List<Interval>> intervalMap = new Dictionary<int, List<Interval>>();

            float halfCellHeight = _grid.cellSize.y * 0.5f;

            ForEachUnlock(tree, (int column, int row, TechTreeUnlock unlock) =>
            {
                Node node = graph[unlock];
                foreach (Node child in node.children)
                {
                    float childAttachOffset = 0f;
                    float parentAttachOffset = 0f;

                    if (child.column != node.column)
                    {
                        // Side lines entering the child are pushed further out by the number of
                        // same-side children of the node directly above the child. This keeps them
                        // clear of that node's own outgoing side lines.
                        Node parentOfChild = graph[child.unlock].nodeDirectlyAbove;

                        if (child.column - node.column > 0)
                        {
                            // A line entering from the left attaches left of the child's centre:
                            // the first such line sits one spacing out, the second two, and so on.
                            childAttachOffset = -1 * ++child.enteringFromLeftCount * _lineSpacing;

                            if (parentOfChild != null)
                            {
                                childAttachOffset -= parentOfChild.leftChildren.Count * _lineSpacing;
                            }

                            // The parent end sits right of centre by the child's index in
                            // rightChildren plus one, so the nearest children leave closest to the
                            // centre.
                            parentAttachOffset = (1 + node.rightChildren.IndexOf(child)) * _lineSpacing;
                        }
                        else
                        {
                            childAttachOffset = ++child.enteringFromRightCount * _lineSpacing;

                            if (parentOfChild != null)
                            {
                                childAttachOffset += parentOfChild.rightChildren.Count * _lineSpacing;
                            }

                            parentAttachOffset = -1 * (1 + node.leftChildren.IndexOf(child)) * _lineSpacing;
                        }
                    }

                    // Horizontal runs are grouped by the parent's row. A run that overlaps earlier
                    // ones in that row moves one spacing below the lowest of them; for example,
                    // overlaps at y 0 and -10 with spacing 10 give -20.
                    Interval interval = new Interval(Mathf.Min(node.column, child.column), Mathf.Max(node.column, child.column));

                    List<Interval> intervals = intervalMap.GetSafe(node.row);
                    foreach (Interval other in intervals)
                    {
                        if (interval.Overlaps(other))
                        {
                            interval.y = Mathf.Min(other.y - _lineSpacing, interval.y);
                        }
                    }
                    intervals.Add(interval);

                    // a sits at the child's cell centre, b at the child column in the parent's
                    // row, and c and d at the parent's centre. y is then negated because rows grow
                    // downward.
                    Vector2 a = new Vector2(child.column + 0.5f, child.row + 0.5f) * _grid.cellSize;
                    Vector2 b = new Vector2(child.column + 0.5f, node.row + 0.5f) * _grid.cellSize;
                    Vector2 c = new Vector2(node.column + 0.5f, node.row + 0.5f) * _grid.cellSize;
                    Vector2 d = new Vector2(node.column + 0.5f, node.row + 0.5f) * _grid.cellSize;

                    a.y *= -1f;
                    b.y *= -1f;
                    c.y *= -1f;
                    d.y *= -1f;

                    // a moves up toward the parent and d down from it, while b and c move to the
                    // lower edge of the parent's row plus the interval shift. With 100-unit cells
                    // and the default offset of 50, a parent at row 0 and a child at row 1 put all
                    // four points at y -100 before any interval shift.
                    a.y += _lineOffsetFromCellCenter;
                    b.y += interval.y - halfCellHeight;
                    c.y += interval.y - halfCellHeight;
                    d.y -= _lineOffsetFromCellCenter;

                    a.x += childAttachOffset;
                    b.x += childAttachOffset;
                    c.x += parentAttachOffset;
                    d.x += parentAttachOffset;

                    // Points go in as start and end pairs. A straight link adds one pair and an
                    // elbow adds three, repeating the corners b and c.
                    if (child.column == node.column)
                    {
                        positions.Add(a);
                        positions.Add(d);
                        continue;
                    }

                    positions.Add(a);
                    positions.Add(b);

                    positions.Add(b);
                    positions.Add(c);

                    positions.Add(c);
                    positions.Add(d);
                }
            });

            _positions[tree] = positions.ToArray();
        }

        private Dictionary<TechTreeUnlock, Node> BuildGraph(TechTree tree)
        {
            Dictionary<TechTreeUnlock, Node> graph = new Dictionary<TechTreeUnlock, Node>();

            // first initialize all nodes

            ForEachUnlock(tree, (int column, int row, TechTreeUnlock unlock) =>
            {
                graph[unlock] = new Node(column, row, unlock);
            });

            // then iterate again and connect them to each other

            ForEachUnlock(tree, (int column, int row, TechTreeUnlock unlock) =>
            {
                Node node = graph[unlock];
                foreach (TechTreeUnlock req in unlock.requiredUnlocks)
                {
                    if (!req)
                    {
                        Debug.LogError("Unlock " + unlock.name + " has null requirement!");
                        continue;
                    }

                    // Requirements not placed in this tree are ignored, so no line is drawn to an
                    // unlock outside it.
                    if (!graph.ContainsKey(req))
                    {
                        continue;
                    }

                    graph[req].AddChild(node);
                }
            });

            // assign the node that is actually directly above the node and not just going through it while being on a column next to it
            foreach (Node n in graph.Values)
            {
                // Takes the first node found in the same column exactly one row up. If two unlocks
                // share that cell, dictionary order decides which one is picked.
                foreach (Node otherNode in graph.Values)
                {
                    if (n.column == otherNode.column && n.row - otherNode.row == 1)
                    {
                        n.nodeDirectlyAbove = otherNode;
                        break;
                    }
                }
            }

            return graph;
        }

        private void ForEachUnlock(TechTree tree, Action<int, int, TechTreeUnlock> action)
        {
            foreach (TechTreeUnlock unlock in tree.unlocks)
            {
                int column = unlock.GetColumnForTree(tree);
                action(column, unlock.tier, unlock);
            }
        }
    }
}
