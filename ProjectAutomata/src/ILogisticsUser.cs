/*
 * A participant in logistics: user and entity names, connection manager, owner and product
 * storage, the lists of accepted and outgoing products, and options. UpdateLogistics takes new
 * accepted and outgoing lists. Events report accepted, outgoing and overall logistics updates, and
 * optionsChanging passes the user and the options.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ILogisticsUser
	{
		string userName { get; }

		string entityName { get; }

		IConnectionManager connectionManager { get; }

		IActor owner { get; }

		IProductStorage productStorage { get; }

		bool canAcceptAndProvideAll { get; }

		List<ProductDefinition> accepted { get; }

		List<ProductDefinition> outgoing { get; }

		LogisticsUserOptions options { get; set; }

		event Action onAcceptedUpdated;

		event Action onOutgoingUpdated;

		event Action onLogisticsUpdated;

		event Action<ILogisticsUser, LogisticsUserOptions> optionsChanging;

		bool CanAccess(IActor actor);

		bool Accepts(IActor actor, ProductDefinition definition);

		bool Provides(IActor actor, ProductDefinition definition);

		void UpdateLogistics(List<ProductDefinition> acceptedProducts, List<ProductDefinition> outgoingProducts);
	}
}
