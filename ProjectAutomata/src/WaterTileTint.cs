/*
 * Tints the water texels under this object once, at Start, either for its own tile or for the 3x3
 * block around it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WaterTileTint : MonoBehaviour
    {
        public Color tintColor;
        public bool tintAdjacent3x3;

        /// <summary>
        /// Needs WaterEffect's texture to exist already, so it must run after the world is
        /// prepared.
        /// </summary>
        public void Start()
        {
            var tile = Tile.GetIndex(transform.position);
            Tile.GetCoordinates(tile, out var x, out var y);
            if (tintAdjacent3x3)
            {
                for (var i = -1; i < 2; i++)
                for (var j = -1; j < 2; j++)
                {
                    var ii = x + i;
                    var jj = y + j;
                    // Neighbours outside the map are skipped, so an edge tile tints only those in
                    // range; a corner tile tints four.
                    if (Tile.IsValid(ii, jj))
                        WaterEffect.instance.Tint(ii, jj, tintColor);
                }
            }
            else
            {
                WaterEffect.instance.Tint(x,y,tintColor);
            }
        }
    }
}
