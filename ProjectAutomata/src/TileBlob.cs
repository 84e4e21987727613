/*
 * Describes one connected set of tiles sharing a label. contour maps each neighbouring label to
 * the tiles recorded for it, in lists that keep duplicates. TileMapper reads these counts as
 * contact length.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class TileBlob<TLabel>
    {
        private readonly ICollection<int> _tiles = new HashSet<int>();
        private readonly IDictionary<TLabel, ICollection<int>> _contour = new Dictionary<TLabel, ICollection<int>>();

        public TileBlob(TLabel label)
        {
            this.label = label;
        }

        public TLabel label { get; private set; }

        public ICollection<int> tiles => _tiles;

        public IDictionary<TLabel, ICollection<int>> contour => _contour;

        public bool touchesWorldBoundaries { get; set; }

        /// <summary>
        /// Creates the list for a label on first use.
        /// </summary>
        public void AddContourTile(TLabel contourLabel, int contourTile)
        {
            if (!_contour.TryGetValue(contourLabel, out ICollection<int> contourTiles))
            {
                contourTiles = new List<int>();
                _contour[contourLabel] = contourTiles;
            }

            contourTiles.Add(contourTile);
        }

        /// <summary>
        /// Returns null for an unknown label, unlike the contour indexer, which throws.
        /// </summary>
        public ICollection<int> GetContourTiles(TLabel label)
        {
            return _contour.TryGetValue(label, out ICollection<int> tiles) ? tiles : null;
        }
    }
}
