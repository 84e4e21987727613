/*
 * One graph vertex: grid coordinates, a tile index, and parallel connection and cost lists of 12
 * slots each, carved from a shared ManagedList store.
 */
namespace ProjectAutomata
{
    public class PathfinderGraphNode
    {
        public const int maxConnectionCount = 12;
        public int x;
        public int y;
        public int index;

        public ManagedListPointer<int> connections;
        public ManagedListPointer<int> costs;

        public PathfinderGraphNode(ManagedList<int> dataStore)
        {
            connections = dataStore.Allocate(maxConnectionCount);
            costs = dataStore.Allocate(maxConnectionCount);
        }

        public void Init(int x, int y, int index)
        {
            this.x = x;
            this.y = y;
            this.index = index;
        }
    }
}
