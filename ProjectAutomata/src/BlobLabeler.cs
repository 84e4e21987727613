using System;
using System.Collections.Generic;

namespace ProjectAutomata {
    /// <summary>
    /// Splits a square map into connected blobs of tiles whose labels the comparer matches. Contour
    /// tiles are recorded per differing label.
    /// </summary>
    public class BlobLabeler<TLabel> {
        private readonly bool[] _labeled;
        private readonly int[] _directions;
        private readonly int _mapSize;

        private readonly ICollection<int> _toLabel = new HashSet<int>();
        private readonly Queue<int> _toLabelQueue = new Queue<int>();

        private readonly IDictionary<TLabel, ICollection<TileBlob<TLabel>>> _blobsByLabel =
            new Dictionary<TLabel, ICollection<TileBlob<TLabel>>>();

        public BlobLabeler(int mapSize, int[] directions) {
            _directions = directions;
            // Indices are row-major over a mapSize by mapSize grid.
            _labeled = new bool[mapSize * mapSize];
            _mapSize = mapSize;
        }

        public void DoLabel(
            Func<int, TLabel> labeler,
            Func<TLabel, TLabel, bool> comparer
        ) {
            // Each DoLabel call starts from scratch; blobs from any earlier call are discarded.
            Array.Clear(_labeled, 0, _labeled.Length);
            _blobsByLabel.Clear();

            var size = _mapSize * _mapSize;
            for (var index = 0; index < size; index++) {
                if (_labeled[index]) {
                    continue;
                }

                // The blob's label comes from its first unlabeled tile in index order, and the
                // comparer matches neighbours against that label.
                TileBlob<TLabel> blob = AddBlob(labeler(index));
                DoLabelBlob(blob, index, labeler, comparer);
            }
        }

        public IEnumerable<TileBlob<TLabel>> GetBlobs(TLabel label) {
            if (!_blobsByLabel.TryGetValue(label, out ICollection<TileBlob<TLabel>> blobs)) {
                return new TileBlob<TLabel>[0];
            }
            return blobs;
        }

        public int GetBlobCount(TLabel label) {
            if (!_blobsByLabel.TryGetValue(label, out ICollection<TileBlob<TLabel>> blobs)) {
                return 0;
            }
            return blobs.Count;
        }

        private void DoLabelBlob(
            TileBlob<TLabel> blob,
            int origin,
            Func<int, TLabel> labeler,
            Func<TLabel, TLabel, bool> comparer
        ) {
            _toLabel.Clear();
            _toLabelQueue.Clear();

            // Add initial origin to the queue and remember that we will need to label it eventually.
            _toLabel.Add(origin);
            _toLabelQueue.Enqueue(origin);

            while (_toLabelQueue.Count > 0) {
                int current = _toLabelQueue.Dequeue();
                _toLabel.Remove(current);

                // Add the current tile to the list of tiles.
                blob.tiles.Add(current);

                // Process neighbors in all directions.
                foreach (int direction in _directions) {
                    int neighbor = current + direction;

                    // Coordinates are taken from the summed index; a horizontal step past a row
                    // edge wraps to the row's other end, so it is out of bounds as well.
                    Tile.GetCoordinates(neighbor, _mapSize, out int x, out int y);

                    if (!Tile.IsValid(x, y, _mapSize) || Math.Abs(x - current % _mapSize) > 1) {
                        // Skip tiles out of boundaries.
                        blob.touchesWorldBoundaries = true;
                        continue;
                    }

                    if (_toLabel.Contains(neighbor)) {
                        // Skip the rest of the procedure if this tile is already going to evaluated.
                        continue;
                    }

                    TLabel neighborLabel = labeler(neighbor);

                    if (comparer(blob.label, neighborLabel)) {
                        if (!_labeled[neighbor]) {
                            // This neighbor isn't in the blob and wasn't processed. 

                            _toLabel.Add(neighbor);
                            _toLabelQueue.Enqueue(neighbor);
                        }
                    }
                    else {
                        // This tile is in the contour of this blob because its label differs from the blob's.
                        blob.AddContourTile(neighborLabel, neighbor);
                    }
                }

                // A tile is marked only after it is dequeued. Neighbours still waiting are kept
                // out by _toLabel instead.
                _labeled[current] = true;
            }
        }

        private TileBlob<TLabel> AddBlob(TLabel label) {
            var blob = new TileBlob<TLabel>(label);

            if (!_blobsByLabel.TryGetValue(label, out ICollection<TileBlob<TLabel>> list)) {
                list = new List<TileBlob<TLabel>>();
                _blobsByLabel[label] = list;
            }
            
            list.Add(blob);

            return blob;
        }
    }
}
