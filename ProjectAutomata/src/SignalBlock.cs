using System;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// One signaling block: the run of track tiles between two intersections, with its signal
    /// state and the direction traffic flows on each tile.
    /// </summary>
    public class SignalBlock
    {
        /// <summary>
        /// The intersection the block was scanned from comes first, the one it ended at second.
        /// </summary>
        public int[] intersections;

        /// <summary>
        /// Track tiles in scan order, from the first intersection towards the second.
        /// </summary>
        public int[] tiles;

        public SignalState signalState = SignalState.ALL_PASS;

        /// <summary>
        /// Per tile, the direction of the move that enters it, from the first intersection towards
        /// the second; ONE_WAY_REVERSED runs the other way.
        /// </summary>
        public Direction[] flow;

        /// <summary>
        /// The signal objects at the two ends of the block.
        /// </summary>
        public GameObject[] signalVisualizations;

        public ConnectivityNetworkLayer connectivityNetworkLayer;

        public Color debugColor;
        public float debugOffset;

        public SignalBlock(int[] intersections, ConnectivityNetworkLayer layer)
        {
            this.intersections = intersections;
            connectivityNetworkLayer = layer;
            tiles = new int[0];
            flow = new Direction[0];
            signalVisualizations = new GameObject[intersections.Length];
        }

        /// <summary>
        /// Rebuilds the flow from the tiles and the signal state.
        /// </summary>
        public void Update()
        {
            flow = new Direction[tiles.Length];
            bool reversed = signalState == SignalState.ONE_WAY_REVERSED;
            for (int i = 0; i < tiles.Length; i++)
            {
                // Forward, a tile is entered from the tile before it; reversed, from the tile
                // after it. The ends are entered from their intersections.
                int from = reversed
                    ? (i < tiles.Length - 1 ? tiles[i + 1] : intersections[1])
                    : (i > 0 ? tiles[i - 1] : intersections[0]);
                flow[i] = (Direction) Tile.GetDirection(from, tiles[i]);
            }

            // The debug look only depends on the block's first intersection, so it stays the same
            // between updates.
            var random = new System.Random(intersections[0]);
            debugColor = new Color((float) random.NextDouble(), (float) random.NextDouble(), (float) random.NextDouble());
            debugOffset = 0.1f + 0.2f * (float) random.NextDouble();
        }

        /// <summary>
        /// Direction.Invalid when the tile is not part of this block.
        /// </summary>
        public Direction GetFlowAt(int tile)
        {
            int index = Array.IndexOf(tiles, tile);
            return index < 0 || index >= flow.Length ? Direction.Invalid : flow[index];
        }

        public void DestroySignalVisualizations()
        {
            if (signalVisualizations == null)
            {
                return;
            }

            for (int i = 0; i < signalVisualizations.Length; i++)
            {
                if (signalVisualizations[i])
                {
                    UnityEngine.Object.Destroy(signalVisualizations[i]);
                }
                signalVisualizations[i] = null;
            }
        }

        /// <summary>
        /// Writes the intersections, tiles and signal state; the flow is rebuilt on reading.
        /// </summary>
        public static void Serialize(BinaryWriter writer, SignalBlock block)
        {
            Serializer.Serialize(writer, block.intersections);
            Serializer.Serialize(writer, block.tiles);
            writer.Write((uint) block.signalState);
        }

        /// <summary>
        /// The layer and the signal objects are set by the signaling module after reading.
        /// </summary>
        public static SignalBlock Deserialize(BinaryReader reader)
        {
            var intersections = (int[]) Serializer.Deserialize(reader);
            var block = new SignalBlock(intersections, null)
            {
                tiles = (int[]) Serializer.Deserialize(reader),
                signalState = (SignalState) reader.ReadUInt32()
            };
            block.Update();
            return block;
        }
    }
}
