/*
 * Shared loader for settlement needs: copies the interval, the production flag and the chance onto
 * the target. A subclass that overrides LoadData calls this first, as the trees need does.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public abstract class CCSettlementNeedModel<T> : CCSingleSOModel<T> where T : SettlementNeed
	{
	    public int interval = 1;
		public bool requiresProductionEnabled;
		public float chance = 1f;

		public override void LoadData()
		{
			obj.interval = interval;
			obj.requiresProductionEnabled = requiresProductionEnabled;
			obj.chance = chance;
		}
	}
}
