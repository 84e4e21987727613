/*
 * Holds the query callbacks wired in the inspector that ContextBasedModuleSelector invokes, each
 * writing into the shared QueryResult whether its tab should show.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
	public class ContextBasedModuleSelectorQueries : MonoBehaviour
	{
		[Serializable]
		public class QueryResult
		{
			public bool tabEnabled;
		}

		[Serializable]
		public class Query : UnityEvent<QueryResult> {}

		// Called by UI
		public void IsResearchTabEnabled(QueryResult result)
		{
			result.tabEnabled = ManagerBehaviour<TechTreeManager>.instance.isEnabled;
		}

		// Called by UI
		public void IsLoansTabEnabled(QueryResult result)
		{
			// Loans are offered only when the active player's money agent lacks infinite money.
			result.tabEnabled = !Player.activeActor.Get<IMoneyAgent>().infiniteMoney;
		}
	}
}
