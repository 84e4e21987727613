/*
 * Splits a tile network into signal blocks, which are runs of tiles lying between two junction
 * tiles (T or cross), and rebuilds them whenever a tile changes. OnPostUpdateTile drives the work:
 * when a tile is a junction, each connected branch is walked with ScanAlongNetwork until another
 * junction is hit, and the run becomes a block. The block is registered in four shared structures:
 * the block list, junction-to-blocks, tile-to-block, and tile-to-end-junction pair. UpdateBlock
 * places signal visuals at both ends of the run and refreshes the pathfinder graph;
 * OnVehiclePathfinderGetCost then reads the same maps to forbid steps against a block's flow or
 * through a closed signal. Only the block list and the tile-to-end-junction map are saved, and
 * Deserialize rebuilds the other two caches from them before running UpdateBlock on every block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    /// <summary>
    /// Implements a signaling system for the connectivity network. Networks can be broken up into so-called blocks that
    /// contain together one or more intersections. Vehicles can only enter these blocks in their rotational direction,
    /// eg. a cross intersection with 1x1 tile size can only be entered in 90 degree steps. On a manually configured
    /// block structure, signals need to be placed down at entrance and exit point of each block, in the correct
    /// direction.
    /// </summary>
    public class SignalingModule : ConnectivityNetworkLayerModule
    {
        [Header("Signaling")]
        public SignalPrefabSet signalPrefabs; //not serialized  

        /// <summary>
        /// Master list of blocks; it is written out by Serialize and is the source from which
        /// Deserialize rebuilds the lookup caches.
        /// </summary>
        [SavegameSerializedAttribute]
        protected List<SignalBlock> blocks;
        /// <summary>
        /// Keyed by junction tile; holds every block that starts or ends at that junction, so all
        /// of them can be destroyed when the junction goes away.
        /// </summary>
        protected Dictionary<int, LinkedList<SignalBlock>> intersections;
        /// <summary>
        /// Maps each tile inside a block's run to that block; junction tiles themselves never get
        /// an entry, because a scan stops before adding a junction tile.
        /// </summary>
        protected Dictionary<int, SignalBlock> tileBlockMappings;

        /// <summary>
        /// Maps each block tile to the shared array {start junction, end junction}; DestroyBlock
        /// leaves these entries in place, and the non-junction branch of OnPostUpdateTile uses them
        /// to find nearby junctions to re-scan.
        /// </summary>
        [SavegameSerializedAttribute]
        protected Dictionary<int, int[]> tileIntersectionMappings; // allows me quick lookups - points to intersection centers

        public virtual void UpdateBlock(SignalBlock block)
        {
            // UpdateBlock runs both when a block is created and again for every block after
            // loading, so the old visuals are cleared before new ones are made.
            block.DestroySignalVisualizations();
            // Signals go on the first and last tile of the run, each facing the flow of its tile;
            // a run of one tile gets both signals on the same tile.
            int lastIndex = block.tiles.Length - 1;

            // Slots 0 and 1 are written here; Deserialize sizes the array by
            // block.intersections.Length, which is two for blocks built in OnPostUpdateTile.
            block.signalVisualizations[0] = signalPrefabs.CreateSignalRepresentation(
                block.tiles[0], block.flow[0],block.signalState);
            block.signalVisualizations[1] = signalPrefabs.CreateSignalRepresentation(
                block.tiles[lastIndex],block.flow[lastIndex],block.signalState);

            block.signalVisualizations[0].transform.parent = transform;
            block.signalVisualizations[1].transform.parent = transform;

            // Both end junctions and every run tile get their pathfinder graph refreshed, so cost
            // changes from OnVehiclePathfinderGetCost take effect for the new signal state.
            for (int i = 0; i < block.intersections.Length; i++)
            {
                layer.UpdatePathfinderGraph(block.intersections[i]);
            }
            
            for (int i = 0; i < block.tiles.Length; i++)
            {
                layer.UpdatePathfinderGraph((block.tiles[i]));
            }
        }

        /// <summary>
        /// returns the signal block object at the specified tile position
        /// </summary>
        /// <param name="tile"></param>
        /// <returns></returns>
        public SignalBlock GetSignalBlockAt(int tile)
        {
            SignalBlock res = null;
            // TryGetValue leaves res null when the tile belongs to no block, including every
            // junction tile.
            tileBlockMappings.TryGetValue(tile, out res);
            return res;
        }
        //debugging
        public void OnDrawGizmosSelected()
        {
            if (!Application.isPlaying)
                return;

            // Blue spheres mark junction centers; the loop below draws each block tile as a flat
            // cube with an arrow for its flow direction.
            foreach (var pair in intersections)
            {
                Vector3 pos = World.Pos(pair.Key);
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(pos + Vector3.up*0.1f,0.25f);
            }

            // One tile wide and deep, very thin; debugOffset lifts each block's cubes so that
            // overlapping blocks stay visible.
            Vector3 size = Vector3.left + Vector3.forward + Vector3.up * 0.1f;
            foreach (SignalBlock block in blocks)
            {
                for (int i = 0; i < block.tiles.Length; i++)
                {
                    Vector3 pos = World.Pos(block.tiles[i]);
                    Gizmos.color = block.debugColor;
                    Vector3 drawPos = pos + Vector3.up*block.debugOffset;
                    Gizmos.DrawCube(drawPos,size);
                    Direction dir = block.flow[i];
                    GizmosEx.Arrow(drawPos+Vector3.up,Tile.GetRotation(dir)*Vector3.forward,0.25f,20);
                }
            }
        }
        
        /// <summary>
        /// destroys a block. As the caches are rebuilt from scratch at loading,
        /// they won't be serialized so no updates are necessary.
        /// </summary>
        /// <param name="block"></param>
        protected virtual void DestroyBlock(SignalBlock block)
        {
            // Tile mappings go first, then the block is unlinked from its end junctions, then its
            // visuals and its list entry are removed.
            foreach (int tile in block.tiles)
            {
                tileBlockMappings.Remove(tile);
            }
            
            foreach (int center in block.intersections)
            {
                // Only junctions that still have an entry are touched.
                if (intersections.ContainsKey(center))
                {
                    intersections[center].Remove(block);
                }
            }
           
            block.DestroySignalVisualizations();
            blocks.Remove(block);
        }

        /// <summary>
        /// this function calculates all the tiles that belongs to the branch we're interested in so we can build a block
        /// </summary>
        /// <param name="startTile"></param>
        /// <param name="comingFromDir"></param>
        /// <param name="foundIntersection"></param>
        /// <returns></returns>
        protected virtual int[] ScanAlongNetwork(int startTile, Direction comingFromDir, out int foundIntersection)
        {
            // The visited set ends the walk on a ring with no junction, since the loop stops on
            // returning to a tile it has already seen.
            var transitedSet = new HashSet<int>();
            var fullList = new List<int>();
            int x, y;
            Tile.GetCoordinates(startTile, out x, out y);
            int current = startTile;

            foundIntersection = -1;
            
            // move while we can
            while (!transitedSet.Contains(current))
            {                
                var connectivity = layer.GetConnectivity(current);
                // The travel direction is the inverse of the entry side. For example, entering
                // from West means travelling East, so the valid exits are East and the two
                // 45-degree turns next to it.
                Direction invertedComingFromDir = Tile.InvertDirection(comingFromDir);
                Direction[] candidates = Tile.GetDirsFromConnectivity(connectivity);
                Direction[] exits = candidates.Where(d => d != comingFromDir
                    && ConnectivityUtils.IsTurn45DegreeOrStraight(invertedComingFromDir,d)).ToArray();

                //deadend
                if (exits.Length == 0 && candidates.Length <= 2)
                {
                    break;
                }
                //intersection wihtout state connection or other block will automatically become a block
                if (candidates.Length > 2)
                {
                    foundIntersection = current;
                    break;
                }
                
                transitedSet.Add(current);
                fullList.Add(current);

                // The first valid exit is taken.
                Direction newDir = exits[0];
                
                // The next tile is entered from the side opposite the step just made.
                comingFromDir = Tile.InvertDirection(newDir);
                current = Tile.Move(current, newDir);
            }
            return fullList.ToArray();
        }

        public override void Initialize(bool isLoadedFromSavegame)
        {
        }

        public override void Awake()
        {
            base.Awake();
            // Allocated here rather than in Initialize, which is empty; Deserialize replaces
            // blocks and tileIntersectionMappings but reuses the other two maps.
            blocks = new List<SignalBlock>();
            intersections = new Dictionary<int, LinkedList<SignalBlock>>();
            tileBlockMappings = new Dictionary<int, SignalBlock>();
            tileIntersectionMappings = new Dictionary<int, int[]>();
        }

        #region serialization

        public override void Serialize(BinaryWriter writer)
        {
            // Layout is block count, each block, then the tile-to-junction map; Deserialize reads
            // them back in the same order.
            Serializer.Serialize(writer, blocks.Count);
            for (int i = 0; i < blocks.Count; i++)
            {
                SignalBlock.Serialize(writer,blocks[i]);
            }
            Serializer.Serialize(writer,tileIntersectionMappings);
        }

        public override void Deserialize(BinaryReader reader)
        {
            blocks = new List<SignalBlock>();
            int count = (int)Serializer.Deserialize(reader);
            for (int i = 0; i < count; i++)
            {
                blocks.Add(SignalBlock.Deserialize(reader));
            }
            tileIntersectionMappings = (Dictionary<int,int[]>)Serializer.Deserialize(reader);
                
            // Both caches are rebuilt from the loaded blocks rather than saved.
            intersections.Clear();
            tileBlockMappings.Clear();
            //rebuild blocksOnTiles structure
            foreach (SignalBlock block in blocks)
            {
                block.connectivityNetworkLayer = layer;
                // Sized by end junction count, which gives the two slots UpdateBlock writes to for
                // blocks built by this module.
                block.signalVisualizations = new GameObject[block.intersections.Length];
                foreach (int tile in block.tiles)
                {
                    // A tile claimed by two blocks is logged and kept by the first block seen.
                    if (tileBlockMappings.ContainsKey(tile))
                    {
                        Debug.LogError("Tile is part of more than one block?! " + tile);
                        continue;
                    }
                    tileBlockMappings.Add(tile,block);
                }
                //add references to intersections
                foreach (int t in block.intersections)
                {
                    LinkedList<SignalBlock> lst = intersections.GetSafe(t);
                    // The Contains check keeps a block from being listed twice under the same
                    // junction.
                    if (!lst.Contains(block))
                        lst.AddLast(block);
                }
            }

            // A separate pass runs after all maps are complete, so the pathfinder graph updates in
            // UpdateBlock see the full caches.
            foreach (SignalBlock block in blocks)
            {
                UpdateBlock(block);
            }
        }
        #endregion
        
        #region event callbacks
        public override int OnVehiclePathfinderGetCost(int tileIndex, int targetIndex, int currentCost)
        {
            // A step that is already impassable stays impassable, and no further checks are made.
            if (currentCost == int.MaxValue)
                return currentCost;
            
            SignalBlock index;
            bool inBlock = tileBlockMappings.TryGetValue(tileIndex, out index);
            
            SignalBlock target;
            bool inTargetBlock = tileBlockMappings.TryGetValue(targetIndex, out target);

            // Three cases are tested in order: stepping from a junction into a block, stepping
            // from a block into a junction, and stepping between two block tiles.
            bool isIntersectionEnter = inTargetBlock && intersections.ContainsKey(tileIndex);
            bool isIntersectionExit = inBlock && intersections.ContainsKey(targetIndex);
            bool isBlock = inBlock && inTargetBlock;

            // The direction of the step from tileIndex to targetIndex.
            Direction dir = (Direction) Tile.GetDirection(tileIndex, targetIndex);
            
            if (isIntersectionEnter)
            {
                if (target == null)
                {
                    Debug.LogError("A* tried to enter a signaling block but there is no tile -> block mapping " +
                                   "existing for the block?! " + tileIndex + " - " + targetIndex);
                    return int.MaxValue;
                }
                // Entry is allowed when the step is straight or a 45-degree turn from the flow of
                // the first tile, unless the signal is ALL_PASS; NO_PASS always blocks. For
                // example, with flow North, a NorthEast step passes and a South step returns
                // int.MaxValue.
                Direction enterDir = target.GetFlowAt(targetIndex);
                if (target.signalState == SignalState.NO_PASS || 
                  (target.signalState != SignalState.ALL_PASS &&
                   !ConnectivityUtils.IsTurn45DegreeOrStraight(enterDir, dir)))
                    return int.MaxValue;
            }
            else if (isIntersectionExit)
            {
                if (index == null)
                {
                    Debug.LogError("A* tried to exit a signaling block but there is no tile -> block mapping " +
                                   "existing for the block?! " + tileIndex + " - " + targetIndex);
                    return int.MaxValue;
                }
                // Exit is checked the same way, against the flow of the tile being left.
                Direction exitDir = index.GetFlowAt(tileIndex);
                if (index.signalState == SignalState.NO_PASS ||
                    (index.signalState != SignalState.ALL_PASS && !ConnectivityUtils.IsTurn45DegreeOrStraight(exitDir, dir)))
                    return int.MaxValue;
            }
            else if (isBlock)
            {
                if (index == null || target == null)
                {
                    Debug.LogError("Index or target block null while A* tried to pathfind in it?! " + tileIndex + " - " + targetIndex);
                    return int.MaxValue;
                }
                // Adjacent tiles belonging to two different blocks are treated as impassable.
                if (index != target)
                {
                    Debug.LogError("Index / target block mismatch while A* tried to pathfind in it?! " + tileIndex + " - " + targetIndex);
                    return int.MaxValue;
                }
                // Inside a block the step must equal the target tile's flow exactly; there is no
                // 45-degree tolerance here.
                if (target.signalState == SignalState.NO_PASS ||
                    (target.signalState != SignalState.ALL_PASS && target.GetFlowAt(targetIndex) != dir))
                    return int.MaxValue;
            }
            
            // Steps that involve no block keep their cost unchanged.
            return currentCost;
        }
        
        public override void OnPostUpdateTile(int tile)
        {
            int x, y;
            Tile.GetCoordinates(tile, out x, out y);
            byte connectivity = layer.GetConnectivity(x, y);
            JunctionState junctionState = ConnectivityUtils.GetJunctionState(connectivity);
            // Only T and cross junctions count; straights, curves and ends do not.
            bool isIntersection = intersectionJunctionStates.Contains(junctionState);

            // Captured before any cleanup: it records whether the tile was a junction center
            // before this update.
            bool removedIntersection = intersections.ContainsKey(tile);

            //cleanupPass
            if (!layer.At(tile))
            {
                if(tileIntersectionMappings.ContainsKey(tile))
                    tileIntersectionMappings.Remove(tile);
                if (tileBlockMappings.ContainsKey(tile))
                {
                    DestroyBlock(tileBlockMappings[tile]);
                }
            }

            // The tile was a junction, so every block ending there is destroyed. The list is
            // copied first because DestroyBlock removes entries from it.
            if (removedIntersection)
            {
                //this destroys the blocks and thus will remove the layers from the intersections
                foreach(var block in intersections[tile].ToArray())
                    DestroyBlock(block);
                
                intersections.Remove(tile);
            }
            
            if (isIntersection)
            {
                // A block tile that becomes a junction ends that block; the branches scanned below replace it.
                if (tileBlockMappings.ContainsKey(tile))
                {
                    tileIntersectionMappings.Remove(tile);
                    DestroyBlock(tileBlockMappings[tile]);
                }

                // Each connected direction of the junction is a branch that may form a block.
                Direction[] directions = Tile.GetDirsFromConnectivity(connectivity);
                
                int currentX = x;
                int currentY = y;
                foreach (Direction dir in directions)
                {
                    //start each direction from the intersection itself
                    currentX = x;
                    currentY = y;
                    //move in direction
                    Tile.Move(ref currentX,ref currentY,(int)dir);
                    
                    //if connection out of bounds, connection cannot be imported
                    if(!Tile.IsValid(currentX,currentY))
                    {
                        // A neighbour outside the map is logged and its branch skipped.
                        Debug.LogError("FATAL ERROR! Signaling connectivity network intersection connected " +
                                       "to an invalid tile!??!");
                        continue;
                    }
                    
                    int nextIndex = Tile.GetIndex(currentX, currentY);
                    int foundIntersection;
                    // The scan starts on the neighbour, entering from the junction's side.
                    var foundBlock = ScanAlongNetwork(nextIndex, Tile.InvertDirection(dir), out foundIntersection);
                    // Branches that end in a dead end, or lead straight into another junction with
                    // no tiles between, produce no block.
                    if (foundIntersection == -1 || foundBlock.Length < 1)
                        continue;
                    
                    //make new block - convention is that the first tile is the intersection the block was scanned
                    //from and the second is the intersection we intersected in the scan direction
                    int startIntersection = tile;
                    int endIntersection = foundIntersection;
                    // One array is shared by every tile of the run in tileIntersectionMappings.
                    int[] chunkIds = new int[] {startIntersection, endIntersection};
                    var block = new SignalBlock(new int[] {startIntersection, endIntersection}, layer);
                    block.tiles = foundBlock;
                    block.Update();

                    //register block in intersections
                    intersections.GetSafe(startIntersection).AddLast(block);
                    // Both end junctions list the block, so destroying either junction destroys
                    // the block.
                    intersections.GetSafe(endIntersection).AddLast(block);
                    
                    blocks.Add(block);
                    //register block in tiles
                    foreach (int t in foundBlock)
                    {
                        tileIntersectionMappings.SetSafe(t,chunkIds);
                        
                        // When the same run is scanned again, for example from the junction at its
                        // other end, the newest block takes over the tile mapping.
                        if (tileBlockMappings.ContainsKey(t))
                        {
                            tileBlockMappings[t] = block;
                        }
                        else
                        {
                            tileBlockMappings.Add(t,block);
                        }
                    }
                    
                    //update block
                    UpdateBlock(block);
                }
                    
            }
            else if(!tileBlockMappings.ContainsKey(tile))
            {
                //cascade call to find intersections connected to the tile and then try to resolve blocks
                Direction[] directions = Tile.GetDirsFromConnectivity(connectivity);
                
                // A plain tile not yet in a block looks through its neighbours for one that
                // carries a stored junction pair.
                int next = 0;
                int[] previousIntersections = null;
                
                foreach (Direction dir in directions)
                {
                    next = Tile.Move(tile, (int)dir);
                    if (tileIntersectionMappings.TryGetValue(next, out previousIntersections))
                    {
                        //re-trigger the intersection update to resolve any blocks that slipped through
                        if (intersectionJunctionStates.Contains(
                            ConnectivityUtils.GetJunctionState(layer.GetConnectivity(previousIntersections[0]))))
                        {
                            layer.UpdateTile(previousIntersections[0],true);
                        }
                        // If the stored end junction is no longer a junction, the method returns
                        // without updating it.
                        if (!intersectionJunctionStates.Contains(
                            ConnectivityUtils.GetJunctionState(layer.GetConnectivity(previousIntersections[1]))))
                        {
                            return; //bail if we have a block junctions down i.e. we're in deadend
                        }   
                        layer.UpdateTile(previousIntersections[1],true);
                        // Only the first neighbour with a stored pair is used.
                        break;
                    }
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Junction states that count as block boundaries in OnPostUpdateTile and in the re-scan
        /// lookup.
        /// </summary>
        private static readonly JunctionState[] intersectionJunctionStates = {JunctionState.T_JUNCTION, JunctionState.CROSS};
    }
}
