/*
 * An asset holding an ordered list of operations, each with a flag, and enabledOperations yields
 * only the flagged ones in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/WG/Composition")]
	public class WGComposition: ScriptableObject
	{
		[System.Serializable]
		public class OperationEntry
		{
			public bool enabled;
			public WGOperation operation;
		}
		
		public List<OperationEntry> operations;

		public IEnumerable<WGOperation> enabledOperations {
			// This runs lazily on each enumeration, so flag changes show in later loops.
			get {
				foreach (var entry in operations) 
				{
					if (entry.enabled) 
					{
						yield return entry.operation;
					}
				}
			}
		}
	}
}
