/*
 * Passes when the hub has no current recipe, or when its product storage holds every ingredient of
 * that recipe.
 */
namespace ProjectAutomata
{
	public class HubRequirementIngredientsForHarvesters : BuildingRequirement
	{
		protected override void Awake()
		{
			base.Awake();

			_hub = GetComponent<GathererHub>();
			_hubStorage = _hub.productStorage;
		}

		public override bool IsRequirementMet()
		{
			Recipe currentRecipe = _hub.currentRecipe;
			return !currentRecipe || StorageHelper.ContainsAll(_hubStorage, currentRecipe.ingredients);
		}

		private GathererHub _hub;

		private IProductStorage _hubStorage;
	}
}
