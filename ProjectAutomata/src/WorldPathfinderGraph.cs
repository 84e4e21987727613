namespace ProjectAutomata
{
	/// <summary>
	/// Precomputed variant holding one node per tile; nodes stay null until BuildGraph or
	/// UpdateTile builds them.
	/// </summary>
	public class WorldPathfinderGraph : WorldJITPathfinderGraph
	{
		protected readonly PathfinderGraphNode[] nodes;

		private readonly ManagedList<int> dataStore = new ManagedList<int>();

		public WorldPathfinderGraph(GetCost costFnc, GetAdditionalConnections addConnectionsFnc, Int2[] adjacentDirs)
			: base(costFnc, addConnectionsFnc, adjacentDirs)
		{
			nodes = new PathfinderGraphNode[World.SizeIndex];
		}

		public void BuildGraph()
		{
			for (int i = 0; i < nodes.Length; i++)
			{
				UpdateTile(i);
			}
		}

		public void UpdateTile(int tile)
		{
			System.Threading.ReaderWriterLockSlim lockObject = GetLockObject();
			// Taking the write lock only when it is not already held lets BuildGraph-style callers
			// hold it across many updates. The finally block releases it only when this call
			// acquired it.
			bool acquiredHere = false;
			if (!lockObject.IsWriteLockHeld)
			{
				lockObject.EnterWriteLock();
				acquiredHere = true;
			}
			try
			{
				GetCoordinates(tile, out var x, out var y);
				if (nodes[tile] == null)
				{
					nodes[tile] = new PathfinderGraphNode(dataStore);
				}
				nodes[tile] = _BuildGraphNode(x, y, nodes[tile]);
			}
			finally
			{
				if (acquiredHere)
				{
					lockObject.ExitWriteLock();
				}
			}
		}

		public override PathfinderGraphNode GetGraphNode(int x, int y)
		{
			return GetGraphNode(GetIndex(x, y));
		}

		public override PathfinderGraphNode GetGraphNode(int index)
		{
			return nodes[index];
		}
	}
}
