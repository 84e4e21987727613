namespace ProjectAutomata
{
    /// <summary>
    /// Removes the resource node from every tile this layer is placed on, so the network replaces
    /// it. Placing a path reaches here once per tile.
    /// </summary>
    public class RemoveResourceNodeOnPlacementModule : ConnectivityNetworkLayerModule
    {
        public override void Initialize(bool isLoadedFromSavegame)
        {
        }

        public override void OnPostPlace(int tile, byte connectivity, IActor owner = null)
        {
            var resourceNode = World.ResourceNodes.GetResource(tile);
            if (resourceNode)
            {
                ResourceNode.Remove(resourceNode);
            }
        }
    }
}
