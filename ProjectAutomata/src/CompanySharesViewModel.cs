/*
 * UI models for a company's shares screen. The company model builds one model per bundle at
 * construction. Each bundle model reads names, prices and flags from the bundle's company agent on
 * every access. Purchase and Sell act for Player.activeActor and pass on to CompanySharesAgent,
 * which repeats its own checks.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class CompanySharesViewModel
	{
		public List<SharesBundleViewModel> bundles { get; }

		public string companyValueCurrencyString =>
			Currency.ToString(_companySharesAgent.GetCompanyValue(), CurrencyFormat.AUTO);
		
		private CompanySharesAgent _companySharesAgent;

		public CompanySharesViewModel(IActor actor)
		{
			_companySharesAgent = actor.Get<CompanySharesAgent>();
			var bundles = _companySharesAgent.bundles;
			
			this.bundles = new List<SharesBundleViewModel>();
			foreach (var bundle in bundles)
			{
				this.bundles.Add(new SharesBundleViewModel(bundle));
			}
		}
	}

	public class SharesBundleViewModel
	{
		public CompanyShareBundle bundle { get; }

		public string company => bundle.company.actorName;
		
		public string owner => bundle.owner.actorName;
		
		public Color ownerColor => bundle.owner.color;

		public string priceCurrencyString =>
			Currency.ToString(_companySharesAgent.GetBundlePurchasePrice(bundle), CurrencyFormat.AUTO);
		
		public string sellPriceCurrencyString =>
			Currency.ToString(_companySharesAgent.GetBundleSellPrice(bundle), CurrencyFormat.AUTO);
		
		public bool owns => bundle.owner == Player.activeActor;
			
		public bool canPurchase => bundle.owner != Player.activeActor;

		/// <summary>
		/// Selling needs at least one AiPlayer, because Sell hands the bundle to a random one. The
		/// minimum-holding check uses the agent of the bundle's company.
		/// </summary>
		public bool canSell => bundle.owner == Player.activeActor && bundle.company != Player.activeActor &&
		                       _companySharesAgent.canSellBundles &&
		                       ManagerBehaviour<ActorManager>.instance.actors.OfType<AiPlayer>().Any();
		
		private CompanySharesAgent _companySharesAgent;

		public SharesBundleViewModel(CompanyShareBundle bundle)
		{
			this.bundle = bundle;
			_companySharesAgent = this.bundle.company.Get<CompanySharesAgent>();
		}

		public void Purchase()
		{
			if (bundle.owner == Player.activeActor) return;
			_companySharesAgent.PurchaseBundle(Player.activeActor, bundle);
		}
		
		/// <summary>
		/// Sells through the active player's own agent to a randomly chosen AI player.
		/// </summary>
		public void Sell()
		{
			if (bundle.owner != Player.activeActor) return;
			if (bundle.company == Player.activeActor) return;
			Player.activeActor.Get<CompanySharesAgent>().SellBundle(bundle,
				Utils.RandomElement(ManagerBehaviour<ActorManager>.instance.actors.OfType<AiPlayer>()));
		}
	}
}
