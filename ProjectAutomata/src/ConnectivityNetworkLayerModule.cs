/*
 * Defines the base for per-layer behaviour plugins: a component on the same GameObject as a
 * ConnectivityNetworkLayer that is offered hooks for validation, placement, removal, tile updates,
 * pathfinding costs, visualization state and savegame data. Every hook here does nothing, returns
 * true, 0, -1 or false, or hands back the cost or value it was given. A subclass therefore
 * overrides only what it changes, and other modules' results pass through untouched. Awake must
 * run before network or layer are read, because both come from the sibling layer component.
 * Offsets stored by SetVisualizationStateOffset are read back unchanged by
 * GetVisualizationStateOffsets.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class ConnectivityNetworkLayerModule : MonoBehaviour
    {
        public abstract void Initialize(bool isLoadedFromSavegame);

        /// <summary>
        /// Read through layer on every access, so it always reflects the layer's current network
        /// and needs Awake to have run first.
        /// </summary>
        public ConnectivityNetwork network => layer.network;

        public ConnectivityNetworkLayer layer { get; private set; }

        public virtual int callOrder => 0;

        /// <summary>
        /// Virtual so subclasses can extend it; an override that does not call base.Awake leaves
        /// layer, and with it network, unset.
        /// </summary>
        public virtual void Awake()
        {
            layer = GetComponent<ConnectivityNetworkLayer>();
        }

        protected virtual void OnDestroy() { }

        /// <summary>
        /// Both bit counts default to 0, so a module reserves no visualization bits unless it
        /// overrides them.
        /// </summary>
        public virtual int visualizationBits => 0;

        public virtual int additionalVisualizationBits => 0;

        public virtual void RegisterVisualizationStates(ConnectivityNetworkLayerVisualizations viz)
        {
        }

        public enum VisualizationOffsetType
        {
            // Visualization type used by the main visualization network
            MAIN = 0,

            // Visualization type used by additional visualization networks
            ADDITIONAL = 1
        }

        /// <summary>
        /// Two slots indexed like VisualizationOffsetType: slot 0 holds the MAIN offset and slot 1
        /// the ADDITIONAL offset, in the order SetVisualizationStateOffset writes them.
        /// </summary>
        protected int[] visualizationStateOffsets = new int[2];

        public virtual void SetVisualizationStateOffset(int main, int additional)
        {
            visualizationStateOffsets[0] = main;
            visualizationStateOffsets[1] = additional;
        }

        public void GetVisualizationStateOffsets(out int main, out int additional)
        {
            main = visualizationStateOffsets[0];
            additional = visualizationStateOffsets[1];
        }

        /// <summary>
        /// Returns value unchanged and leaves additional alone.
        /// ConnectivityNetworkLayerVisualizations calls this for each module in list order, so an
        /// override receives the state already shaped by earlier modules.
        /// </summary>
        public virtual ulong ApplyVisualizationState(ulong value, int tile, ref ulong additional)
        {
            return value;
        }

        public virtual bool ValidatePathPlacement(List<int> path, out string validationError)
        {
            validationError = null;
            return true;
        }

        public virtual bool Validate(int from, int to)
        {
            return true;
        }

        public virtual bool ValidateNonAdjacentPathSegment(int tile1, int tile2)
        {
            return true;
        }

        public virtual bool CanConnect(int tile1, int tile2)
        {
            return true;
        }

        public virtual double GetPathCost(List<int> path)
        {
            return 0;
        }

        public virtual void OnPrePlacePath(ref List<int> path, ref byte[] connectivity, IActor owner = null)
        {
        }

        public virtual void OnPostPlacePath(ref List<int> path, ref byte[] connectivity, IActor owner = null)
        {
        }

        public virtual void OnPrePlace(int tile, byte connectivity, IActor owner = null)
        {
        }

        public virtual void OnPostPlace(int tile, byte connectivity, IActor owner = null)
        {
        }

        public virtual void OnPreRemove(int tile)
        {
        }

        public virtual void OnPostRemove(int tile, byte prevConnectivity)
        {
        }

        public virtual void OnPreUpdateTile(int tile)
        {
        }

        public virtual void OnPostUpdateTile(int tile)
        {
        }

        public virtual void OnPreDoUpdateTile(int tile)
        {
        }

        public virtual void OnPostDoUpdateTile(int tile)
        {
        }

        /// <summary>
        /// The four cost hooks return the incoming cost unchanged, so a module that does not
        /// override them adds nothing to a path's cost.
        /// </summary>
        public virtual int OnVehiclePathfinderGetCost(int from, int to, int currentCost)
        {
            return currentCost;
        }

        public virtual int OnBuildPathfinderGetCost(int from, int to, int currentCost)
        {
            return currentCost;
        }

        public virtual int OnVehiclePathfinderGetAdditionalCost(int from, int to, int approachedFrom, AStarOpenListNode node, int cost)
        {
            return cost;
        }

        public virtual int OnBuildPathfinderGetAdditionalCost(int from, int to, int approachedFrom, AStarOpenListNode node, int cost)
        {
            return cost;
        }

        public virtual void OnVehiclePathfinderGetAdditionalConnections(int tile, List<int> lst)
        {
        }

        public virtual void OnBuildPathfinderGetAdditionalConnections(int tile, List<int> lst)
        {
        }

        public virtual void OnPathfinderInitialize()
        {
        }

        public virtual bool IsTraversable(int fromX, int fromY, int toX, int toY)
        {
            return true;
        }

        public virtual void Serialize(BinaryWriter writer)
        { }

        public virtual void Deserialize(BinaryReader reader)
        { }

        public virtual void AfterSavegameLoad()
        { }

        public virtual void OnGetMovementCoefficient(int tile, byte layer, ref float currentCoeff)
        { }

        /// <summary>
        /// Get reports false for every index and GetOwner reports -1 unless a subclass keeps
        /// per-tile data.
        /// </summary>
        public virtual bool Get(int index)
        { return false; }

        public virtual int GetOwner(int tile)
        { return -1; }

        public virtual void Clear()
        { }
    }
}
