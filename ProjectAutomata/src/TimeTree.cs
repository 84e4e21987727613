/*
 * Stores entries keyed by game date in a list of nodes, kept sorted with one node per distinct
 * date and located by binary search. Each node's entry list comes from a pool that is refilled in
 * batches. With an aggregator, each date holds a single entry folded from all additions. Every
 * change bumps a version so that running enumerators fail. Saving flattens the tree into parallel
 * date and entry lists, and loading replays them through Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    // A sorted tree structure based on a GameDate key having lists as values.
    [DebuggerDisplay("Count = {count}")]
    public class TimeTree<TEntry> :
        IEnumerable<KeyValuePair<GameDate, TEntry>>
    {
        /// <summary>
        /// Combines the entry already stored for a date with a new one. The result replaces the
        /// stored entry.
        /// </summary>
        public delegate TEntry TimeTreeValueAggregator(TEntry total, TEntry newEntry);

        /// <summary>
        /// Lists prewarmed by each GrowPool call.
        /// </summary>
        private const int PREALLOCATED_COLLECTION_AMOUNT = 100;
        private const int ENTRY_COLLECTION_CAPACITY = 10;

        private ObjectPool<List<TEntry>> _listPool;
        /// <summary>
        /// Incremented by every change. Enumerators keep a copy and throw on a mismatch.
        /// </summary>
        private int _version;

        // Serialized
        [SavegameSerialized] protected List<GameDate> _gameDatesSerialized;
        [SavegameSerialized] protected List<TEntry> _entriesSerialized;

        /// <summary>
        /// Counts stored entries, not dates. Aggregated additions leave it unchanged.
        /// </summary>
        public int count { get; private set; }

        /// <summary>
        /// Gives MIN_DATE when empty, the same as endDate, which GetAll turns into an empty range.
        /// </summary>
        public GameDate startingDate
        {
            get
            {
                if (_nodes.Count <= 0)
                {
                    return GameDate.MIN_DATE;
                }

                return _nodes[0].gameDate;
            }
        }

        public GameDate endDate
        {
            get
            {
                if (_nodes.Count <= 0)
                {
                    return GameDate.MIN_DATE;
                }

                return _nodes[_nodes.Count - 1].gameDate;
            }
        }

        public TimeTreeValueAggregator aggregator { get; }

        public TimeTree(TimeTreeValueAggregator aggregator) : this()
        {
            this.aggregator = aggregator;
        }

        /// <summary>
        /// BinarySearch finds an existing node for the date or returns the complement of where one
        /// belongs. With dates 1, 3 and 5, adding at 4 returns ~2, and the new node is inserted at
        /// index 2, keeping the order. A new node always receives an entry, so no node has an empty
        /// list.
        /// </summary>
        public void Add(GameDate gameDate, TEntry entry)
        {
            TreeNode newNode = new TreeNode {gameDate = gameDate};
            int index = _nodes.BinarySearch(newNode);

            // Create a new node
            if (index < 0)
            {
                newNode.entries = _listPool.Get();

                index = ~index;
                _nodes.Insert(index, newNode);
            }

            // Add to the list in the node at index
            List<TEntry> entries = _nodes[index].entries;
            // The aggregator only runs once the node has an entry. The first addition on a date is
            // stored as is.
            if (aggregator != null && entries.Count > 0)
            {
                entries[0] = aggregator(entries[0], entry);
                // Aggregating does not increase the total count
            }
            else
            {
                entries.Add(entry);
                count++;
            }

            // Increase the version so that it invalidates the enumerator
            _version++;
        }

        /// <summary>
        /// Removes whole nodes dated between the bounds, inclusive. Walking from the top index down
        /// keeps the lower indices valid while RemoveAt shifts the list. Each removed list goes
        /// back to the pool.
        /// </summary>
        public void RemoveRange(GameDate fromDate, GameDate toDate)
        {
            GetFromToIndices(fromDate, toDate, out int fromIndex, out int toIndex);

            for (int i = toIndex; i >= fromIndex; i--)
            {
                List<TEntry> entries = _nodes[i].entries;
                count -= entries.Count;
                _listPool.Return(entries);
                _nodes.RemoveAt(i);
            }

            _version++;
        }

        public void Clear()
        {
            for (int i = 0; i < _nodes.Count; i++)
            {
                _listPool.Return(_nodes[i].entries);
            }

            _nodes.Clear();
            count = 0;

            // Increase the version so that it invalidates the enumerator
            _version++;
        }

        /// <summary>
        /// Appends the entries of nodes dated from fromDate through toDate, in date order, to
        /// preAlloc. Callers may pass a list to reuse it.
        /// </summary>
        public List<TEntry> GetInRange(GameDate fromDate, GameDate toDate, List<TEntry> preAlloc = null)
        {
            ListPool<TEntry>.GetIfNull(ref preAlloc);

            GetFromToIndices(fromDate, toDate, out int fromIndex, out int toIndex);

            for (int i = fromIndex; i <= toIndex; i++)
            {
                List<TEntry> entries = _nodes[i].entries;
                for (int j = 0; j < entries.Count; j++)
                {
                    preAlloc.Add(entries[j]);
                }
            }

            return preAlloc;
        }

        public List<TEntry> GetAll(List<TEntry> preAlloc = null)
        {
            return GetInRange(startingDate, endDate, preAlloc);
        }

        /// <summary>
        /// Returning a struct lets foreach over a TimeTree run without boxing the enumerator.
        /// </summary>
        public Enumerator GetEnumerator()
        {
            return new Enumerator(this, _version);
        }

        IEnumerator<KeyValuePair<GameDate, TEntry>> IEnumerable<KeyValuePair<GameDate, TEntry>>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public struct Enumerator : IEnumerator<KeyValuePair<GameDate, TEntry>>
        {
            private readonly TimeTree<TEntry> _tree;
            private readonly int _version;

            private int _nodeIndex;
            private int _entryIndex;

            public Enumerator(TimeTree<TEntry> tree, int version) : this()
            {
                _tree = tree;
                _version = version;

                _nodeIndex = 0;
                _entryIndex = -1;
            }

            public KeyValuePair<GameDate, TEntry> Current { get; private set; }

            object IEnumerator.Current => Current;

            /// <summary>
            /// Walks each node's entries in order and moves to the next node once the index passes
            /// the end. Starting _entryIndex at -1 makes the first call land on entry 0 of node 0.
            /// This relies on every node having at least one entry.
            /// </summary>
            public bool MoveNext()
            {
                if (_version != _tree._version)
                {
                    throw new InvalidOperationException();
                }

                if (_tree._nodes.Count == 0)
                {
                    return false;
                }

                if (++_entryIndex >= _tree._nodes[_nodeIndex].entries.Count)
                {
                    if (++_nodeIndex >= _tree._nodes.Count)
                    {
                        return false;
                    }

                    _entryIndex = 0;
                }

                TreeNode node = _tree._nodes[_nodeIndex];

                GameDate date = node.gameDate;
                TEntry entryAtIndex = node.entries[_entryIndex];

                Current = new KeyValuePair<GameDate, TEntry>(date, entryAtIndex);

                return true;
            }

            /// <summary>
            /// Restarts without rechecking the version. The next MoveNext still performs that
            /// check.
            /// </summary>
            public void Reset()
            {
                _nodeIndex = 0;
                _entryIndex = -1;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Sorted by date with no duplicate dates. Add and GetFromToIndices rely on this for binary
        /// search.
        /// </summary>
        private List<TreeNode> _nodes = new List<TreeNode>();

        /// <summary>
        /// Compares by date only, so a search node built from just a date matches the stored node.
        /// </summary>
        private struct TreeNode : IComparable<TreeNode>
        {
            public GameDate gameDate;
            public List<TEntry> entries;

            public int CompareTo(TreeNode other)
            {
                return gameDate.CompareTo(other.gameDate);
            }
        }

        /// <summary>
        /// The third pool callback prewarms another batch whenever it reports that the pool was
        /// empty. The constructor prewarms the first batch.
        /// </summary>
        public TimeTree()
        {
            _listPool = new ObjectPool<List<TEntry>>(
                () => { return new List<TEntry>(ENTRY_COLLECTION_CAPACITY); },
                l => l.Clear(),
                (l, poolWasEmpty) =>
                {
                    if (poolWasEmpty) GrowPool();
                });

            GrowPool();
        }

        /// <summary>
        /// fromIndex rounds up to the first node on or after fromDate, and toIndex rounds down to
        /// the last node on or before toDate. With dates 1, 3 and 5, the range 2 to 4 gives 1 and
        /// 1, just the node at 3. On an empty tree it gives 0 and -1, so callers' loops do nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void GetFromToIndices(GameDate fromDate, GameDate toDate, out int fromIndex, out int toIndex)
        {
            TreeNode fromNode = new TreeNode {gameDate = fromDate};
            TreeNode toNode = new TreeNode {gameDate = toDate};

            fromIndex = _nodes.BinarySearch(fromNode);
            if (fromIndex < 0)
            {
                fromIndex = ~fromIndex;
            }

            toIndex = _nodes.BinarySearch(toNode);
            if (toIndex < 0)
            {
                toIndex = ~toIndex - 1;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void GrowPool()
        {
            _listPool.Prewarm(PREALLOCATED_COLLECTION_AMOUNT);
        }

        /// <summary>
        /// Writes one date per entry, so a date with three entries appears three times. The list
        /// capacities start at the node count.
        /// </summary>
        public void OnSavegameSerialize()
        {
            _gameDatesSerialized = new List<GameDate>(_nodes.Count);
            _entriesSerialized = new List<TEntry>(_nodes.Count);

            foreach (TreeNode node in _nodes)
            {
                GameDate gameDate = node.gameDate;
                foreach (TEntry entry in node.entries)
                {
                    _gameDatesSerialized.Add(gameDate);
                    _entriesSerialized.Add(entry);
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree through Add in saved order, added to whatever it already holds, then
        /// releases the serialized lists.
        /// </summary>
        public void OnSavegameDeserialize()
        {
            for (int i = 0; i < _gameDatesSerialized.Count; i++)
            {
                GameDate gameDate = _gameDatesSerialized[i];
                TEntry entry = _entriesSerialized[i];
                Add(gameDate, entry);
            }

            _gameDatesSerialized = null;
            _entriesSerialized = null;
        }
    }
}
